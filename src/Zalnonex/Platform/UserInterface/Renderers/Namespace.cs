namespace Zalnonex.Platform.UserInterface.Renderers { }
