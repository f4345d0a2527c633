/*
 * String constants for what triggers a control zoom in; multiword values use underscores, as
 * control_hovered.
 */
namespace Zalnonex.Platform {
	public class ControlZoomInTriggerValue : IValue {
		private ControlZoomInTriggerValue() {}

		public const string CLICKED = "clicked";
		public const string CONTROL_HOVERED = "control_hovered";
		public const string FRAME = "frame";
		public const string HOVERED = "hovered";
		public const string LINK_HOVERED = "link_hovered";
	}
}
