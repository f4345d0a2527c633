namespace Zalnonex.Platform.PageContentObjects.Extras { }
