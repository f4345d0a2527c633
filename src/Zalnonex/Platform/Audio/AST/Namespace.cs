namespace Zalnonex.Platform.Audio.AST { }
