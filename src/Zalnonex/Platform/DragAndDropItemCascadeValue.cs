/*
 * String constants for drag-and-drop item cascade directions; each shrink variant contains a
 * space, such as diagonal shrink.
 */
namespace Zalnonex.Platform {
	public class DragAndDropItemCascadeValue : IValue {
		private DragAndDropItemCascadeValue() {}

		public const string DIAGONAL = "diagonal";
		public const string DIAGONAL_SHRINK = "diagonal shrink";
		public const string HORIZONTAL = "horizontal";
		public const string HORIZONTAL_SHRINK = "horizontal shrink";
		public const string VERTICAL = "vertical";
		public const string VERTICAL_SHRINK = "vertical shrink";
	}
}
