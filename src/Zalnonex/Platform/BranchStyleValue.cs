/*
 * String constants for the branch style setting, exposed as an IValue type.
 */
namespace Zalnonex.Platform {
	public class BranchStyleValue : IValue {
		private BranchStyleValue() {}

		public const string ANIMATED = "animated";
		public const string CLASSIC = "classic";
		public const string FULLSCREEN = "fullscreen";
	}
}
