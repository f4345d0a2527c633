/*
 * String constants for page layout: bottom, left, right, top or vertical.
 */
namespace Zalnonex.Platform {
	public class PageLayoutValue : IValue {
		private PageLayoutValue() {}

		public const string BOTTOM = "bottom";
		public const string LEFT = "left";
		public const string RIGHT = "right";
		public const string TOP = "top";
		public const string VERTICAL = "vertical";
	}
}
