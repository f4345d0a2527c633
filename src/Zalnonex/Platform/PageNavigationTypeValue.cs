/*
 * String constants for the eight page navigation types, as an IValue type; none is included as an
 * ordinary option.
 */
namespace Zalnonex.Platform {
	public class PageNavigationTypeValue : IValue {
		private PageNavigationTypeValue() {}

		public const string ARROWS = "arrows";
		public const string BAR = "bar";
		public const string FULL = "full";
		public const string MINIMAL = "minimal";
		public const string NONE = "none";
		public const string NUMBERS = "numbers";
		public const string QUESTIONS = "questions";
		public const string WHEEL = "wheel";
	}
}
