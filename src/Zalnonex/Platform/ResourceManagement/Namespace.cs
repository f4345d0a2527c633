namespace Zalnonex.Platform.ResourceManagement { }
