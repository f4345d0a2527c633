namespace Zalnonex.Platform.UserInterface.Sliders { }
