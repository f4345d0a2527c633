// Stand-in for Unity's UnityEngine.TextCore.LowLevel: glyph placement/advance adjustments (kerning pairs) as
// plain data, as FontAssets builds them.
namespace UnityEngine.TextCore.LowLevel
{
	public struct GlyphValueRecord
	{
		public GlyphValueRecord(float xPlacement, float yPlacement, float xAdvance, float yAdvance)
			=> (this.xPlacement, this.yPlacement, this.xAdvance, this.yAdvance) = (xPlacement, yPlacement, xAdvance, yAdvance);

		public float xPlacement { get; set; }
		public float yPlacement { get; set; }
		public float xAdvance { get; set; }
		public float yAdvance { get; set; }
	}

	public struct GlyphAdjustmentRecord
	{
		public GlyphAdjustmentRecord(uint glyphIndex, GlyphValueRecord glyphValueRecord) => (this.glyphIndex, this.glyphValueRecord) = (glyphIndex, glyphValueRecord);

		public uint glyphIndex { get; set; }
		public GlyphValueRecord glyphValueRecord { get; set; }
	}

	public struct GlyphPairAdjustmentRecord
	{
		public GlyphPairAdjustmentRecord(GlyphAdjustmentRecord firstAdjustmentRecord, GlyphAdjustmentRecord secondAdjustmentRecord)
			=> (this.firstAdjustmentRecord, this.secondAdjustmentRecord) = (firstAdjustmentRecord, secondAdjustmentRecord);

		public GlyphAdjustmentRecord firstAdjustmentRecord { get; set; }
		public GlyphAdjustmentRecord secondAdjustmentRecord { get; set; }
	}
}
