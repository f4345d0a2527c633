/*
 * String constants for theme text field alignment; justified is the one value the halign set
 * lacks.
 */
namespace Zalnonex.Platform {
	public class ThemeTextFieldBaseAlignValue : IValue {
		private ThemeTextFieldBaseAlignValue() {}

        public const string LEFT = "left";
        public const string RIGHT = "right";
        public const string CENTER = "center";
        public const string JUSTIFIED = "justified";
    }
}
