namespace Zalnonex.Platform.Branching { }
