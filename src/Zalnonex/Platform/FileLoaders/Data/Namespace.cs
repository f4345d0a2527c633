namespace Zalnonex.Platform.FileLoaders.Data { }
