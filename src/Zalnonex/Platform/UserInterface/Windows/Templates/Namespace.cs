namespace Zalnonex.Platform.UserInterface.Windows.Templates { }
