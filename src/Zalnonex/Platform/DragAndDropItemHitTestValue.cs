/*
 * String constants for the drag-and-drop item hit test: intersect, point or snap.
 */
namespace Zalnonex.Platform {
	public class DragAndDropItemHitTestValue : IValue {
		private DragAndDropItemHitTestValue() {}

		public const string INTERSECT = "intersect";
		public const string POINT = "point";
		public const string SNAP = "snap";
	}
}
