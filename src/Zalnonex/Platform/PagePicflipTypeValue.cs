/*
 * String constants for the page picflip type: crossfade, flip or none.
 */
namespace Zalnonex.Platform {
	public class PagePicflipTypeValue : IValue {
		private PagePicflipTypeValue() {}

		public const string CROSSFADE = "crossfade";
		public const string FLIP = "flip";
		public const string NONE = "none";
	}
}
