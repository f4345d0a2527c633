namespace Zalnonex.Platform.Internal { }
