/*
 * String constants for where branch text is positioned: bottom, center or top.
 */
namespace Zalnonex.Platform {
	public class BranchTextPositionValue : IValue {
		private BranchTextPositionValue() {}

		public const string BOTTOM = "bottom";
		public const string CENTER = "center";
		public const string TOP = "top";
	}
}
