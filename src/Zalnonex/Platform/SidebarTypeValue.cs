/*
 * String constants for sidebar types: caution, note or warning.
 */
namespace Zalnonex.Platform {
	public class SidebarTypeValue : IValue {
		private SidebarTypeValue() {}

		public const string CAUTION = "caution";
		public const string NOTE = "note";
		public const string WARNING = "warning";
	}
}
