namespace Zalnonex.Platform.UserInterface.Screens { }
