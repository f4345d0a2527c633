/*
 * String constants naming label script command variables, as an IValue type.
 */
namespace Zalnonex.Platform {
	public class LabelsScriptCommandVariableValue : IValue {
		private LabelsScriptCommandVariableValue() {}

		public const string ALPHA = "alpha";
		public const string ALPHA_LERP = "alphaLerp";
		public const string TEXT = "text";
		/// <summary>
		/// textColor and the lerp values are camelCase and must be matched exactly.
		/// </summary>
		public const string TEXT_COLOR = "textColor";
		public const string VISIBLE = "visible";
		public const string X = "x";
		public const string X_LERP = "xLerp";
		public const string Y = "y";
		public const string Y_LERP = "yLerp";
	}
}
