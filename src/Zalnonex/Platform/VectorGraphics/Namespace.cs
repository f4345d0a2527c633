namespace Zalnonex.Platform.VectorGraphics { }
