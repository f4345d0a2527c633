/*
 * String constants for the four theme button directions: down, left, right and up.
 */
namespace Zalnonex.Platform {
	public class ThemeButtonDirectionValue : IValue {
		private ThemeButtonDirectionValue() {}

		public const string DOWN = "down";
		public const string LEFT = "left";
		public const string RIGHT = "right";
		public const string UP = "up";
	}
}
