namespace Zalnonex.Platform.Serialization.Settings { }
