namespace Zalnonex.Platform.UserInterface.EventMessageProcessors { }
