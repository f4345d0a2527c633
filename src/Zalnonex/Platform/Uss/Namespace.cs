namespace Zalnonex.Platform.Uss { }
