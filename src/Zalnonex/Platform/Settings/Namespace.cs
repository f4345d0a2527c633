namespace Zalnonex.Platform.Settings { }
