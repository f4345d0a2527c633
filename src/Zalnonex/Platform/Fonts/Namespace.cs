namespace Zalnonex.Platform.Fonts { }
