/*
 * String constants for table alignment: center, left or right.
 */
namespace Zalnonex.Platform {
	public class TableAlignValue : IValue {
		private TableAlignValue() {}

        public const string CENTER = "center";
        public const string LEFT = "left";
        public const string RIGHT = "right";
    }
}
