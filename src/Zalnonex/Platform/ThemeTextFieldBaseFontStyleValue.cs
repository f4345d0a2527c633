/*
 * String constants for theme text field font styles: bold, italic or underline.
 */
namespace Zalnonex.Platform {
	public class ThemeTextFieldBaseFontStyleValue : IValue {
		private ThemeTextFieldBaseFontStyleValue() {}

        public const string BOLD = "bold";
        public const string ITALIC = "italic";
        public const string UNDERLINE = "underline";
    }
}
