/*
 * String constant for the single table th class value, subheading.
 */
namespace Zalnonex.Platform {
	public class TableThClassValue : IValue {
		private TableThClassValue() {}

        public const string SUBHEADING = "subheading";
    }
}
