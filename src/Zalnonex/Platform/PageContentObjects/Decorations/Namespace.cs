namespace Zalnonex.Platform.PageContentObjects.Decorations { }
