namespace Zalnonex.Platform.Utility { }
