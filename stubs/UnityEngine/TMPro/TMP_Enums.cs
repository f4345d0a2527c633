// Stand-in for TextMesh Pro: the enums of its text component, with TMP's numeric values (alignment values are
// a horizontal bit 0x01..0x20 or'ed with a vertical bit 0x100..0x2000: the program builds them from ints, so only
// the values it names are declared).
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
		TopLeft = 0x101, Left = 0x201, Center = 0x202, Right = 0x204, Justified = 0x208, CenterGeoAligned = 0x220, MidlineLeft = 0x1001,
	}

	public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3 }

	public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2 }

	// OpenType layout feature tags: the four tag letters as a big-endian number.
	public enum OTL_FeatureTag : uint { kern = 0x6B65726E }

	[Flags]
	public enum TMP_VertexDataUpdateFlags { None = 0, Vertices = 1, Colors32 = 16, All = 255 }
}
