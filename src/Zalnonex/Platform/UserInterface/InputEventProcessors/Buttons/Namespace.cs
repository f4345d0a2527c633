namespace Zalnonex.Platform.UserInterface.InputEventProcessors.Buttons { }
