/*
 * String constants for the action taken on hovering a label branch: hide or show.
 */
namespace Zalnonex.Platform {
	public class LabelsBranchHoverActionValue : IValue {
		private LabelsBranchHoverActionValue() {}

		public const string HIDE = "hide";
		public const string SHOW = "show";
	}
}
