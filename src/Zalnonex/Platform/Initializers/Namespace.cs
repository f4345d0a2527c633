namespace Zalnonex.Platform.Initializers { }
