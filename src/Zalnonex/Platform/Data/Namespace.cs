namespace Zalnonex.Platform.Data { }
