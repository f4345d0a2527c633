namespace Zalnonex.Platform.UserInterface.Keyboards { }
