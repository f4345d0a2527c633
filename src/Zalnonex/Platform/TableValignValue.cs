/*
 * String constants for table vertical alignment: bottom, middle or top.
 */
namespace Zalnonex.Platform {
	public class TableValignValue : IValue {
		private TableValignValue() {}

        public const string BOTTOM = "bottom";
        public const string MIDDLE = "middle";
        public const string TOP = "top";
    }
}
