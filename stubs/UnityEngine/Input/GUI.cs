// Stand-in for Unity: the bits of IMGUI drawing the program uses. Nothing is drawn: GUI.Box only records the
// boxes drawn in the frame's Repaint pass (GUI coordinates), which Host.DescribeScreen lists.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class GUIStyleState
	{
		public Texture2D background { get; set; }
	}

	public partial class GUIStyle
	{
		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
			normal = new GUIStyleState { background = other.normal.background };
		}

		public static GUIStyle none => new GUIStyle();
		public RectOffset border { get; set; } = new RectOffset();
		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	public static partial class GUI
	{
		internal static readonly List<Rect> s_boxes = new List<Rect>();

		public static void Box(Rect position, string text, GUIStyle style)
		{
			if (Event.current != null && Event.current.type == EventType.Repaint) s_boxes.Add(position);
		}
	}
}
