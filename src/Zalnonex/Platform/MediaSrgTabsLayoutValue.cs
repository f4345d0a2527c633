/*
 * String constants for the media srg tabs layout, each in a plain and a _rows form.
 */
namespace Zalnonex.Platform {
	public class MediaSrgTabsLayoutValue : IValue {
		private MediaSrgTabsLayoutValue() {}

		public const string BEST = "best";
		public const string BEST_ROWS = "best_rows";
		public const string SEQUENTIAL = "sequential";
		public const string SEQUENTIAL_ROWS = "sequential_rows";
	}
}
