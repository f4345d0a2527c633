/*
 * String constants for the dropdown type: combo or input.
 */
namespace Zalnonex.Platform {
	public class DropdownTypeValue : IValue {
		private DropdownTypeValue() {}

		public const string COMBO = "combo";
		public const string INPUT = "input";
	}
}
