namespace Zalnonex.Platform.Localization { }
