/*
 * String constants for the calculation default tab setting, exposed as an IValue type.
 */
namespace Zalnonex.Platform {
	public class CalculationDefaultTabValue : IValue {
		private CalculationDefaultTabValue() {}

		public const string DEFINITIONS = "definitions";
		public const string GIVENS = "givens";
		public const string IMAGE = "image";
	}
}
