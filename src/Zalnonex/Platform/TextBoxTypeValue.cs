/*
 * String constants for the nine text box types, as an IValue type; devnote is written as one word.
 */
namespace Zalnonex.Platform {
	public class TextBoxTypeValue : IValue {
		private TextBoxTypeValue() {}

		public const string CAUTION = "caution";
		public const string CORRECT = "correct";
		public const string DEVNOTE = "devnote";
		public const string INCORRECT = "incorrect";
		public const string NOTE = "note";
		public const string OUTLINE = "outline";
		public const string SCENARIO = "scenario";
		public const string SOLUTION = "solution";
		public const string WARNING = "warning";
	}
}
