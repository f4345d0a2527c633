namespace Zalnonex.Platform.UserInterface.EventMessages { }
