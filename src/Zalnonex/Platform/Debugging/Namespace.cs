namespace Zalnonex.Platform.Debugging { }
