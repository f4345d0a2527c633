/*
 * String constants for theme button caption position: left, right or center.
 */
namespace Zalnonex.Platform {
	public class ThemeButtonCaptionPositionValue : IValue {
		private ThemeButtonCaptionPositionValue() {}

		public const string LEFT = "left";
		public const string RIGHT = "right";
		public const string CENTER = "center";
	}
}
