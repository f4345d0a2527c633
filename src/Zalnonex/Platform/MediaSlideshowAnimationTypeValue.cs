/*
 * String constants for the media slideshow animation type: corner_zoom, crossfade, none or slide.
 */
namespace Zalnonex.Platform {
	public class MediaSlideshowAnimationTypeValue : IValue {
		private MediaSlideshowAnimationTypeValue() {}

		public const string CORNER_ZOOM = "corner_zoom";
		public const string CROSSFADE = "crossfade";
		public const string NONE = "none";
		public const string SLIDE = "slide";
	}
}
