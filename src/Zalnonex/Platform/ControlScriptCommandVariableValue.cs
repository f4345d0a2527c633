/*
 * String constants naming control script command variables, as an IValue type.
 */
namespace Zalnonex.Platform {
	public class ControlScriptCommandVariableValue : IValue {
		private ControlScriptCommandVariableValue() {}

		public const string ALPHA = "alpha";
		/// <summary>
		/// The lerp values are camelCase strings, so they must be written exactly as alphaLerp,
		/// xLerp and yLerp.
		/// </summary>
		public const string ALPHA_LERP = "alphaLerp";
		public const string INSTRUCTIONS = "instructions";
		public const string INTERACTIVE = "interactive";
		public const string VISIBLE = "visible";
		public const string X = "x";
		public const string X_LERP = "xLerp";
		public const string Y = "y";
		public const string Y_LERP = "yLerp";
	}
}
