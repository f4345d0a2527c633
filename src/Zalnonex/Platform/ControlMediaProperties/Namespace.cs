namespace Zalnonex.Platform.ControlMediaProperties { }
