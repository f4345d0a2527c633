namespace Zalnonex.Platform.Core { }
