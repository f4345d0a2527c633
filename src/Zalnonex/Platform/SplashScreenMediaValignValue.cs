/*
 * String constants for splash screen media vertical alignment, using middle rather than center.
 */
namespace Zalnonex.Platform {
	public class SplashScreenMediaValignValue : IValue {
		private SplashScreenMediaValignValue() {}

		public const string BOTTOM = "bottom";
		public const string MIDDLE = "middle";
		public const string TOP = "top";
	}
}
