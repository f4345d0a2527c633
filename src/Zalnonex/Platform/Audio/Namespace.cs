namespace Zalnonex.Platform.Audio { }
