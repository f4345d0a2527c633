namespace Zalnonex.MessageHandling { }
