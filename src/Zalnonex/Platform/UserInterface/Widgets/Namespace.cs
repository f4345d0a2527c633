namespace Zalnonex.Platform.UserInterface.Widgets { }
