namespace Zalnonex.Platform.Decorators.Office { }
