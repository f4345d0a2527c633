namespace Zalnonex.Platform.Networking { }
