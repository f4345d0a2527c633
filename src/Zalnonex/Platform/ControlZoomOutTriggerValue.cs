/*
 * String constants for what triggers a control zoom out, each mirroring a zoom-in trigger with
 * unhovered in place of hovered.
 */
namespace Zalnonex.Platform {
	public class ControlZoomOutTriggerValue : IValue {
		private ControlZoomOutTriggerValue() {}

		public const string CLICKED = "clicked";
		public const string CONTROL_UNHOVERED = "control_unhovered";
		public const string FRAME = "frame";
		public const string LINK_UNHOVERED = "link_unhovered";
		public const string UNHOVERED = "unhovered";
	}
}
