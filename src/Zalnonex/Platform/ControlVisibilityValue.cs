/*
 * String constants for when a control is visible: always, hovered or zone.
 */
namespace Zalnonex.Platform {
	public class ControlVisibilityValue : IValue {
		private ControlVisibilityValue() {}

		public const string ALWAYS = "always";
		public const string HOVERED = "hovered";
		public const string ZONE = "zone";
	}
}
