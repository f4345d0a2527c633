/*
 * String constants for the zoom border animation: draw, fade or zoom.
 */
namespace Zalnonex.Platform {
	public class ControlZoomBorderAnimationValue : IValue {
		private ControlZoomBorderAnimationValue() {}

		public const string DRAW = "draw";
		public const string FADE = "fade";
		public const string ZOOM = "zoom";
	}
}
