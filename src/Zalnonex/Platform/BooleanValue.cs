/*
 * String constants for the two boolean setting values, as an IValue type.
 */
namespace Zalnonex.Platform {
	public class BooleanValue : IValue {
		private BooleanValue() {}

		public const string FALSE = "false";
		public const string TRUE = "true";
	}
}
