namespace Zalnonex.Platform.Screenshotting { }
