/*
 * Converts a TextFieldFontStyle to TextMeshPro FontStyles flags, combining flags for compound
 * styles, for example BoldItalic gives Bold | Italic. Any value not listed falls back to Normal.
 */
using TMPro;

namespace Zalnonex.Platform.TextField
{
	public static class TextFieldFontStyleExtensions
	{
		public static FontStyles ToFontStyles (this TextFieldFontStyle instance)
		{
			switch (instance)
			{
				case TextFieldFontStyle.Bold: return FontStyles.Bold;
				case TextFieldFontStyle.Italic: return FontStyles.Italic;
				case TextFieldFontStyle.Normal: return FontStyles.Normal;
				case TextFieldFontStyle.Strikethrough: return FontStyles.Strikethrough;
				case TextFieldFontStyle.Subscript: return FontStyles.Subscript;
				case TextFieldFontStyle.Superscript: return FontStyles.Superscript;
				case TextFieldFontStyle.Underline: return FontStyles.Underline;
				case TextFieldFontStyle.BoldItalic: return FontStyles.Bold | FontStyles.Italic;
				case TextFieldFontStyle.BoldItalicUnderline: return FontStyles.Bold | FontStyles.Italic | FontStyles.Underline;
				case TextFieldFontStyle.BoldUnderline: return FontStyles.Bold | FontStyles.Underline;
				case TextFieldFontStyle.ItalicUnderline: return FontStyles.Italic | FontStyles.Underline;
			}

			return FontStyles.Normal;
		}
	}
}
