/*
 * String constants for the zoom image animation; show_at_start uses underscores, unlike the other
 * values.
 */
namespace Zalnonex.Platform {
	public class ControlZoomImageAnimationValue : IValue {
		private ControlZoomImageAnimationValue() {}

		public const string CROSSFADE = "crossfade";
		public const string FADE = "fade";
		public const string SHOW = "show";
		public const string SHOW_AT_START = "show_at_start";
	}
}
