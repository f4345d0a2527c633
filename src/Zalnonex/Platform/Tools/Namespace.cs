namespace Zalnonex.Platform.Tools { }
