// Stand-in for Unity's UnityEngine.TextCore: glyphs and their metrics as plain data (what TMP_FontAsset keeps
// and FontAssets reads).
namespace UnityEngine.TextCore
{
	public struct GlyphMetrics
	{
		public float width, height, horizontalBearingX, horizontalBearingY, horizontalAdvance;

		public GlyphMetrics(float width, float height, float bearingX, float bearingY, float advance)
		{
			this.width = width;
			this.height = height;
			horizontalBearingX = bearingX;
			horizontalBearingY = bearingY;
			horizontalAdvance = advance;
		}
	}

	public class Glyph
	{
		public Glyph() { }
		public Glyph(uint index, GlyphMetrics metrics) { this.index = index; this.metrics = metrics; }

		public uint index { get; set; }
		public GlyphMetrics metrics { get; set; }
	}
}
