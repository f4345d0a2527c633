/*
 * String constants for page navigation location: bottom, left or right.
 */
namespace Zalnonex.Platform {
	public class PageNavigationLocationValue : IValue {
		private PageNavigationLocationValue() {}

		public const string BOTTOM = "bottom";
		public const string LEFT = "left";
		public const string RIGHT = "right";
	}
}
