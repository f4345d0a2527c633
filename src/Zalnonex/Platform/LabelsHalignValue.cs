/*
 * String constants for label horizontal alignment: left, right or center.
 */
namespace Zalnonex.Platform {
	public class LabelsHalignValue : IValue {
		private LabelsHalignValue() {}

		public const string LEFT = "left";
		public const string RIGHT = "right";
		public const string CENTER = "center";
	}
}
