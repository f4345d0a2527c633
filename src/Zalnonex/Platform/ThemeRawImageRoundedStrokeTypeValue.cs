/*
 * String constants for the rounded raw image stroke type: center, inner, none or outer.
 */
namespace Zalnonex.Platform {
	public class ThemeRawImageRoundedStrokeTypeValue : IValue {
		private ThemeRawImageRoundedStrokeTypeValue() {}

		public const string CENTER = "center";
		public const string INNER = "inner";
		public const string NONE = "none";
		public const string OUTER = "outer";
	}
}
