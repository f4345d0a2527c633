/*
 * String constants for the media zoom mode: fullscreen, in_place, micro or standard.
 */
namespace Zalnonex.Platform {
	public class MediaZoomModeValue : IValue {
		private MediaZoomModeValue() {}

		public const string FULLSCREEN = "fullscreen";
		public const string IN_PLACE = "in_place";
		public const string MICRO = "micro";
		public const string STANDARD = "standard";
	}
}
