/*
 * String constants for splash screen media horizontal alignment: left, right or center.
 */
namespace Zalnonex.Platform {
	public class SplashScreenMediaHalignValue : IValue {
		private SplashScreenMediaHalignValue() {}

		public const string LEFT = "left";
		public const string RIGHT = "right";
		public const string CENTER = "center";
	}
}
