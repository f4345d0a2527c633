namespace Zalnonex.Platform.UserInterface.Panels { }
