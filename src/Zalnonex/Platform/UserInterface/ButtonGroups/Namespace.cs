namespace Zalnonex.Platform.UserInterface.ButtonGroups { }
