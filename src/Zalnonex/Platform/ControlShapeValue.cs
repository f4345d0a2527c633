/*
 * String constants for control shapes; the button variants are camelCase, as buttonCircle and
 * buttonSquare.
 */
namespace Zalnonex.Platform {
	public class ControlShapeValue : IValue {
		private ControlShapeValue() {}

		public const string BUTTON_CIRCLE = "buttonCircle";
		public const string BUTTON_SQUARE = "buttonSquare";
		public const string CIRCLE = "circle";
		public const string POLYGON = "polygon";
		public const string SQUARE = "square";
	}
}
