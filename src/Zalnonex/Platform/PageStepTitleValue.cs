/*
 * String constants for the page step title setting; none sits beside five title words such as
 * step.
 */
namespace Zalnonex.Platform {
	public class PageStepTitleValue : IValue {
		private PageStepTitleValue() {}

		public const string NONE = "none";
		public const string PART = "part";
		public const string RULE = "rule";
		public const string SLIDE = "slide";
		public const string STAGE = "stage";
		public const string STEP = "step";
	}
}
