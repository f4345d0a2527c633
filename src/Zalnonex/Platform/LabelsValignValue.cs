/*
 * String constants for label vertical alignment: top, bottom or center.
 */
namespace Zalnonex.Platform {
	public class LabelsValignValue : IValue {
		private LabelsValignValue() {}

		public const string TOP = "top";
		public const string BOTTOM = "bottom";
		public const string CENTER = "center";
	}
}
