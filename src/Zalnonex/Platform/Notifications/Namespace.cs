namespace Zalnonex.Platform.Notifications { }
