/*
 * String constants for theme text field vertical alignment: bottom, middle or top.
 */
namespace Zalnonex.Platform {
	public class ThemeTextFieldBaseValignValue : IValue {
		private ThemeTextFieldBaseValignValue() {}

        public const string BOTTOM = "bottom";
        public const string MIDDLE = "middle";
        public const string TOP = "top";
    }
}
