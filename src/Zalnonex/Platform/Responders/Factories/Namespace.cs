namespace Zalnonex.Platform.Responders.Factories { }
