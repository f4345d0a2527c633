/*
 * String constants naming the four table border sides: bottom, left, right and top.
 */
namespace Zalnonex.Platform {
	public class TableBorderSideValue : IValue {
		private TableBorderSideValue() {}

        public const string BOTTOM = "bottom";
        public const string LEFT = "left";
        public const string RIGHT = "right";
        public const string TOP = "top";
    }
}
