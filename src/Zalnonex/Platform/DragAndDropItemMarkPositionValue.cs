/*
 * String constants for where a drag-and-drop item mark is placed, as an IValue type.
 */
namespace Zalnonex.Platform {
	public class DragAndDropItemMarkPositionValue : IValue {
		private DragAndDropItemMarkPositionValue() {}


		public const string HCENTER = "hcenter";
		public const string LEFT = "left";
		public const string RIGHT = "right";
		public const string VCENTER = "vcenter";
		public const string TOP = "top";
		public const string BOTTOM = "bottom";
		/// <summary>
		/// Corner values join two words with a space, such as top left.
		/// </summary>
		public const string TOP_LEFT = "top left";
		public const string TOP_RIGHT = "top right";
		public const string BOTTOM_LEFT = "bottom left";
		public const string BOTTOM_RIGHT = "bottom right";
	}
}
