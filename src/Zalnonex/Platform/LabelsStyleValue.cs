/*
 * String constants for label text styles, as an IValue type.
 */
namespace Zalnonex.Platform {
	public class LabelsStyleValue : IValue {
		private LabelsStyleValue() {}

		public const string REGULAR = "regular";
		public const string BOLD = "bold";
		public const string ITALIC = "italic";
		public const string UNDERLINE = "underline";
		/// <summary>
		/// Combined styles list words in the fixed order bold, italic, underline, separated by
		/// spaces.
		/// </summary>
		public const string BOLD_ITALIC = "bold italic";
		public const string BOLD_UNDERLINE = "bold underline";
		public const string ITALIC_UNDERLINE = "italic underline";
		public const string BOLD_ITALIC_UNDERLINE = "bold italic underline";
	}
}
