namespace Zalnonex.Platform.UserInterface.ButtonGroups.Configurations { }
