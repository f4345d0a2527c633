namespace Zalnonex.Platform.HTTP { }
