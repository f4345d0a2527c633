namespace Zalnonex.Platform.Constant { }
