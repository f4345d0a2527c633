// Stand-in for TextMesh Pro: the enums of its text component, with TMP's numeric values (alignment values are
// a horizontal bit 0x01..0x20 or'ed with a vertical bit 0x100..0x2000: the program builds them from ints).
using System;

namespace TMPro
{
	[Flags]
	public enum FontStyles
	{
		Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32,
		Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512,
	}

	public enum TextAlignmentOptions
	{
		TopLeft = 0x101, Top = 0x102, TopRight = 0x104, TopJustified = 0x108, TopFlush = 0x110, TopGeoAligned = 0x120,
		Left = 0x201, Center = 0x202, Right = 0x204, Justified = 0x208, Flush = 0x210, CenterGeoAligned = 0x220,
		BottomLeft = 0x401, Bottom = 0x402, BottomRight = 0x404, BottomJustified = 0x408, BottomFlush = 0x410, BottomGeoAligned = 0x420,
		BaselineLeft = 0x801, Baseline = 0x802, BaselineRight = 0x804, BaselineJustified = 0x808, BaselineFlush = 0x810, BaselineGeoAligned = 0x820,
		MidlineLeft = 0x1001, Midline = 0x1002, MidlineRight = 0x1004, MidlineJustified = 0x1008, MidlineFlush = 0x1010, MidlineGeoAligned = 0x1020,
		CaplineLeft = 0x2001, Capline = 0x2002, CaplineRight = 0x2004, CaplineJustified = 0x2008, CaplineFlush = 0x2010, CaplineGeoAligned = 0x2020,
	}

	public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

	public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }

	// OpenType layout feature tags: the four tag letters as a big-endian number.
	public enum OTL_FeatureTag : uint { kern = 0x6B65726E }

	[Flags]
	public enum TMP_VertexDataUpdateFlags { None = 0, Vertices = 1, Uv0 = 2, Uv2 = 4, Uv4 = 8, Colors32 = 16, All = 255 }
}
