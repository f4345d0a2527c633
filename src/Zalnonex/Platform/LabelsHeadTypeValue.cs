/*
 * String constants for the thirteen label head types, as an IValue type.
 */
namespace Zalnonex.Platform {
	public class LabelsHeadTypeValue : IValue {
		private LabelsHeadTypeValue() {}

		public const string ARROW = "arrow";
		public const string BOX = "box";
		public const string BRACKET = "bracket";
		public const string BRACE = "brace";
		public const string CIRCLE = "circle";
		public const string DIMENSION = "dimension";
		public const string DOT = "dot";
		public const string FENCE = "fence";
		public const string HBRACKET = "hbracket";
		/// <summary>
		/// NONE is an ordinary constant, so a dropdown built from this type includes it as an
		/// option.
		/// </summary>
		public const string NONE = "none";
		public const string SQUARE = "square";
		public const string STEALTH = "stealth";
		public const string VBRACKET = "vbracket";
	}
}
