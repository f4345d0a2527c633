/*
 * String constants for how a page background is filled; multiword values use underscores, as
 * most_used_color.
 */
namespace Zalnonex.Platform {
	public class PageBackgroundFillValue : IValue {
		private PageBackgroundFillValue() {}

		public const string AMBIENT_COLOR = "ambient_color";
		public const string AMBIENT_TEXTURE = "ambient_texture";
		public const string COLOR = "color";
		public const string MOST_USED_COLOR = "most_used_color";
		public const string NONE = "none";
	}
}
