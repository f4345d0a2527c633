namespace Zalnonex.Platform.Presentation { }
