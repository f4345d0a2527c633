namespace Zalnonex.Platform.PageSupport { }
