/*
 * String constants for the media srg loc setting: left or right.
 */
namespace Zalnonex.Platform {
	public class MediaSrgLocValue : IValue {
		private MediaSrgLocValue() {}

		public const string LEFT = "left";
		public const string RIGHT = "right";
	}
}
