namespace Zalnonex.Platform.Extensions.Internal { }
