/*
 * String constants for drag-and-drop item text position: bottom, center or top.
 */
namespace Zalnonex.Platform {
	public class DragAndDropItemTextPositionValue : IValue {
		private DragAndDropItemTextPositionValue() {}

		public const string BOTTOM = "bottom";
		public const string CENTER = "center";
		public const string TOP = "top";
	}
}
