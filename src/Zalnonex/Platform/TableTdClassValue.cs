/*
 * String constants for the table td class setting: default, highlight or lowlight.
 */
namespace Zalnonex.Platform {
	public class TableTdClassValue : IValue {
		private TableTdClassValue() {}

        public const string DEFAULT = "default";
        public const string HIGHLIGHT = "highlight";
        public const string LOWLIGHT = "lowlight";
    }
}
