namespace Zalnonex.Platform.Accessibility { }
