namespace Zalnonex.Platform.Xml { }
