namespace Zalnonex.Platform.UserInterface.Messages { }
