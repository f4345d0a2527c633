namespace Zalnonex.Platform.Resizing { }
