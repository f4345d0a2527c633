/*
 * String constants for theme text field horizontal alignment: left, right or center.
 */
namespace Zalnonex.Platform {
	public class ThemeTextFieldBaseHalignValue : IValue {
		private ThemeTextFieldBaseHalignValue() {}

        public const string LEFT = "left";
        public const string RIGHT = "right";
        public const string CENTER = "center";
    }
}
