namespace Zalnonex.Platform.Config { }
