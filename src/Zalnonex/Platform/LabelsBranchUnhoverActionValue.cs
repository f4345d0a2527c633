/*
 * String constants for the action taken on unhovering a label branch: hide or show.
 */
namespace Zalnonex.Platform {
	public class LabelsBranchUnhoverActionValue : IValue {
		private LabelsBranchUnhoverActionValue() {}

		public const string HIDE = "hide";
		public const string SHOW = "show";
	}
}
