namespace Zalnonex.Platform.Helpers { }
