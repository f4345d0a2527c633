namespace Zalnonex.Platform.UserInterface.Buttons.Types { }
