namespace Zalnonex.Platform.Events { }
