// Stand-in for Unity: Input (keys, mouse buttons, mouse position and wheel of the current frame, as the host fed
// them through Host.MoveMouse/Click/Drag/Key/Type/Scroll; no touch screen) and Cursor (the cursor texture and its
// hotspot are kept; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Input
	{
		internal static Vector2 s_mousePosition, s_mouseDelta, s_scrollDelta;
		internal static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();

		public static Vector3 mousePosition => s_mousePosition;
		public static Vector3 mousePositionDelta => s_mouseDelta;
		public static Vector2 mouseScrollDelta => s_scrollDelta;
		public static bool anyKey => s_held.Count > 0;
		public static bool anyKeyDown => s_down.Count > 0;
		public static int touchCount => 0;

		public static bool GetKey(KeyCode key) => s_held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

		// Mouse X/Y follow the mouse movement (Unity's default sensitivity 0.1); other axes have no input here.
		public static float GetAxis(string axisName)
		{
			switch (axisName)
			{
				case "Mouse X": return s_mouseDelta.x * 0.1f;
				case "Mouse Y": return s_mouseDelta.y * 0.1f;
				default: return 0f;
			}
		}

		// A new frame: what went down or up last frame no longer does, the mouse has not moved yet.
		internal static void BeginFrame()
		{
			s_down.Clear();
			s_up.Clear();
			s_mouseDelta = Vector2.zero;
			s_scrollDelta = Vector2.zero;
		}

		internal static void Press(KeyCode key)
		{
			if (s_held.Add(key)) s_down.Add(key);
		}

		internal static void Release(KeyCode key)
		{
			if (s_held.Remove(key)) s_up.Add(key);
		}

		internal static void MoveMouse(Vector2 position)
		{
			s_mouseDelta += position - s_mousePosition;
			s_mousePosition = position;
		}

		internal static void Reset()
		{
			BeginFrame();
			s_held.Clear();
			s_mousePosition = Vector2.zero;
		}
	}

	public enum CursorMode { Auto = 0, ForceSoftware = 1 }

	public static partial class Cursor
	{
		internal static Texture2D s_texture;
		internal static Vector2 s_hotspot;
		internal static CursorMode s_mode;

		public static bool visible { get; set; } = true;

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
			s_texture = texture;
			s_hotspot = hotspot;
			s_mode = cursorMode;
		}

		internal static void Reset()
		{
			SetCursor(null, Vector2.zero, CursorMode.Auto);
			visible = true;
		}
	}
}
