/*
 * String constants for the control interactive-when setting: playing or stopped.
 */
namespace Zalnonex.Platform {
	public class ControlInteractiveWhenValue : IValue {
		private ControlInteractiveWhenValue() {}

		public const string PLAYING = "playing";
		public const string STOPPED = "stopped";
	}
}
