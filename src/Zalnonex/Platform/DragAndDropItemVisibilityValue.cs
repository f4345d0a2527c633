/*
 * String constants for the states in which a drag-and-drop item is visible.
 */
namespace Zalnonex.Platform {
	public class DragAndDropItemVisibilityValue : IValue {
		private DragAndDropItemVisibilityValue() {}

		public const string ALWAYS = "always";
		public const string ACTIVE = "active";
		public const string INACTIVE = "inactive";
		public const string DRAGGING = "dragging";
		public const string HOVERED = "hovered";
		public const string UNHOVERED = "unhovered";
		public const string OCCUPIED = "occupied";
		public const string UNOCCUPIED = "unoccupied";
		public const string FILLED = "filled";
		public const string UNFILLED = "unfilled";
		/// <summary>
		/// Most states come in opposite pairs, such as occupied and unoccupied; always, dragging
		/// and never stand alone.
		/// </summary>
		public const string NEVER = "never";
	}
}
