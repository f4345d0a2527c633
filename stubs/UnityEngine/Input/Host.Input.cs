// NOT part of Unity's API: the host's input and screen entry points of the Unity stand-in. Each call queues one or
// more frames of input; every Host.Frame takes the next queued frame: at its start (beforeUpdate) Input's state is
// set (the EventSystem delivers pointer events in its Update); in the OnGUI phase each of the frame's IMGUI
// events (between a Layout and a Repaint event) is made Event.current and OnGUI runs once per event.
// DescribeScreen tells what the canvases show, one visible graphic a line, in draw order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public static partial class Host
	{
		sealed class InputFrame
		{
			public Vector2? mouse;
			public readonly List<KeyCode> press = new List<KeyCode>(), release = new List<KeyCode>();
			public readonly List<Event> events = new List<Event>();
			public Vector2 scroll;
		}

		static readonly Queue<InputFrame> s_input = new Queue<InputFrame>();
		static readonly List<KeyCode> s_releaseNextFrame = new List<KeyCode>();
		static List<Event> s_frameEvents = new List<Event>();

#pragma warning disable CA2255 // the stand-in hooks itself into Host when the assembly loads
		[System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
		internal static void HookInput()
		{
			beforeUpdate += BeginInputFrame;
			onGUI += DeliverGUIEvents;
			onReset += ResetInput;
		}

		//------------------------- Entry points

		public static void MoveMouse(Vector2 screenPoint) => Queue(new InputFrame { mouse = screenPoint });

		// Down at the point, then up a frame later.
		public static void Click(Vector2 screenPoint, int button = 0)
		{
			Queue(Down(screenPoint, button));
			Queue(Up(screenPoint, button));
		}

		// A click at the centre of the object's rect on the screen.
		public static void Click(GameObject target, int button = 0)
		{
			if (target == null || !(target.transform is RectTransform rt)) throw new ArgumentException("Host.Click needs a live object with a RectTransform.");
			Canvas.ForceUpdateCanvases();
			Vector3 centre = rt.TransformPoint(rt.rect.center);
			Canvas canvas = target.GetComponentInParent<Canvas>();
			Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
			Click(RectTransformUtility.WorldToScreenPoint(cam, centre), button);
		}

		// Down at from, moves towards to over the given number of frames, up at to.
		public static void Drag(Vector2 from, Vector2 to, int steps = 5)
		{
			Queue(Down(from, 0));
			for (int i = 1; i <= Math.Max(1, steps); i++)
			{
				Vector2 p = Vector2.Lerp(from, to, i / (float)Math.Max(1, steps));
				var f = new InputFrame { mouse = p };
				f.events.Add(MouseEvent(EventType.MouseDrag, p, 0));
				Queue(f);
			}
			Queue(Up(to, 0));
		}

		// The key (and the modifier keys) go down this frame, with a KeyDown and a KeyUp IMGUI event, and up the next.
		public static void Key(KeyCode key, EventModifiers modifiers = EventModifiers.None)
		{
			var f = new InputFrame();
			if ((modifiers & EventModifiers.Shift) != 0) f.press.Add(KeyCode.LeftShift);
			if ((modifiers & EventModifiers.Control) != 0) f.press.Add(KeyCode.LeftControl);
			if ((modifiers & EventModifiers.Alt) != 0) f.press.Add(KeyCode.LeftAlt);
			if ((modifiers & EventModifiers.Command) != 0) f.press.Add(KeyCode.LeftCommand);
			f.press.Add(key);
			f.events.Add(KeyEvent(EventType.KeyDown, key, '\0', modifiers));
			f.events.Add(KeyEvent(EventType.KeyUp, key, '\0', modifiers));
			Queue(f);
		}

		// In one frame: a KeyDown IMGUI event per character (character set, keyCode the character's key), the keys
		// pressed. Text input reads the events with Event.PopEvent.
		public static void Type(string text)
		{
			var f = new InputFrame();
			foreach (char c in text ?? "")
			{
				KeyCode key = KeyOf(c);
				EventModifiers mods = char.IsUpper(c) ? EventModifiers.Shift : EventModifiers.None;
				if (key != KeyCode.None && !f.press.Contains(key)) f.press.Add(key);
				f.events.Add(KeyEvent(EventType.KeyDown, key, c, mods));
			}
			Queue(f);
		}

		// The mouse moves to the point and the wheel turns by delta (positive = away from the user: towards the top).
		public static void Scroll(Vector2 point, float delta)
		{
			var f = new InputFrame { mouse = point, scroll = new Vector2(0f, delta) };
			f.events.Add(MouseEvent(EventType.ScrollWheel, point, 0));
			Queue(f);
		}

		// One line per visible graphic in draw order: name, world rect rounded (x, y, width, height; screen pixels,
		// origin bottom left) and what it shows; then the IMGUI boxes of the last frame.
		public static string DescribeScreen()
		{
			Canvas.ForceUpdateCanvases();
			var sb = new StringBuilder();
			foreach (Graphic g in CanvasDraw.Order())
			{
				if (CanvasGroup.CumulativeAlpha(g.transform) <= 0f || Hidden(g)) continue;
				Rect r = g.rectTransform.WorldRect();
				Rect? clip = ClipOf(g.transform);
				if (clip is Rect c)
				{
					r = Rect.MinMaxRect(Mathf.Max(r.xMin, c.xMin), Mathf.Max(r.yMin, c.yMin), Mathf.Min(r.xMax, c.xMax), Mathf.Min(r.yMax, c.yMax));
					if (r.width <= 0f || r.height <= 0f) continue;
				}
				string what = g.Describe();
				sb.Append(g.name).Append(' ').Append(Format(r));
				if (!string.IsNullOrEmpty(what)) sb.Append(' ').Append(what.Replace("\n", "\\n"));
				sb.Append('\n');
			}
			foreach (Rect box in GUI.s_boxes)
				sb.Append("[GUI box] ").Append(Format(new Rect(box.x, Screen.height - box.yMax, box.width, box.height))).Append('\n');
			return sb.ToString();
		}

		//------------------------- Frames of input

		static void Queue(InputFrame f) => s_input.Enqueue(f);

		static InputFrame Down(Vector2 p, int button)
		{
			var f = new InputFrame { mouse = p };
			f.press.Add(KeyCode.Mouse0 + button);
			f.events.Add(MouseEvent(EventType.MouseDown, p, button));
			return f;
		}

		static InputFrame Up(Vector2 p, int button)
		{
			var f = new InputFrame { mouse = p };
			f.release.Add(KeyCode.Mouse0 + button);
			f.events.Add(MouseEvent(EventType.MouseUp, p, button));
			return f;
		}

		static Event MouseEvent(EventType type, Vector2 screenPoint, int button)
			=> new Event { type = type, button = button, mousePosition = new Vector2(screenPoint.x, Screen.height - screenPoint.y) };

		static Event KeyEvent(EventType type, KeyCode key, char character, EventModifiers modifiers)
			=> new Event { type = type, keyCode = key, character = character, modifiers = modifiers, mousePosition = new Vector2(Input.s_mousePosition.x, Screen.height - Input.s_mousePosition.y) };

		static EventModifiers HeldModifiers()
		{
			EventModifiers m = EventModifiers.None;
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) m |= EventModifiers.Shift;
			if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) m |= EventModifiers.Control;
			if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) m |= EventModifiers.Alt;
			return m;
		}

		static KeyCode KeyOf(char c)
		{
			if (c == '\n' || c == '\r') return KeyCode.Return;
			int code = char.ToLowerInvariant(c);
			return code < 128 && Enum.IsDefined(typeof(KeyCode), code) ? (KeyCode)code : KeyCode.None;
		}

		static void BeginInputFrame()
		{
			Input.BeginFrame();
			Event.s_popQueue.Clear();
			GUI.s_boxes.Clear();
			foreach (KeyCode k in s_releaseNextFrame) Input.Release(k);
			s_releaseNextFrame.Clear();
			s_frameEvents = new List<Event>();
			if (s_input.Count > 0)
			{
				InputFrame f = s_input.Dequeue();
				if (f.mouse is Vector2 p) Input.MoveMouse(p);
				foreach (KeyCode k in f.press)
				{
					Input.Press(k);
					if (k < KeyCode.Mouse0) s_releaseNextFrame.Add(k);
				}
				foreach (KeyCode k in f.release) Input.Release(k);
				Input.s_scrollDelta = f.scroll;
				s_frameEvents = f.events;
				foreach (Event e in f.events)
					if (e.isKey) Event.s_popQueue.Enqueue(new Event(e));
			}
		}

		// Layout, each queued event, Repaint: OnGUI runs once per event with Event.current set.
		static void DeliverGUIEvents()
		{
			var events = new List<Event> { new Event { type = EventType.Layout } };
			foreach (Event e in s_frameEvents) events.Add(new Event(e));
			events.Add(new Event { type = EventType.Repaint });
			try
			{
				foreach (Event e in events)
				{
					if (e.isMouse || e.isScrollWheel) e.modifiers = HeldModifiers();
					Event.current = e;
					DispatchOnGUI();
				}
			}
			finally { Event.current = null; }
		}

		static void ResetInput()
		{
			s_input.Clear();
			s_releaseNextFrame.Clear();
			s_frameEvents = new List<Event>();
			Event.s_popQueue.Clear();
			Event.current = null;
			GUI.s_boxes.Clear();
			Input.Reset();
			Cursor.Reset();
			EventSystem.ResetAll();
			BaseRaycaster.s_raycasters.Clear();
		}

		//------------------------- Screen description helpers

		static bool Hidden(Graphic g)
		{
			Mask m = g.GetComponent<Mask>();
			return m != null && m.isActiveAndEnabled && !m.showMaskGraphic;
		}

		// What masks above the graphic leave visible: its RectMask2Ds and the rects of its Masks.
		static Rect? ClipOf(Transform t)
		{
			Rect? clip = Clipping.ClipRect(t, false);
			for (Transform p = t._parent; p != null; p = p._parent)
			{
				Mask m = p.GetComponent<Mask>();
				if (m == null || !m.MaskEnabled()) continue;
				Rect r = m.rectTransform.WorldRect();
				clip = clip is Rect k ? Rect.MinMaxRect(Mathf.Max(k.xMin, r.xMin), Mathf.Max(k.yMin, r.yMin), Mathf.Min(k.xMax, r.xMax), Mathf.Min(k.yMax, r.yMax)) : r;
			}
			return clip;
		}

		static string Format(Rect r)
			=> string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2}, {3})", Mathf.RoundToInt(r.x), Mathf.RoundToInt(r.y), Mathf.RoundToInt(r.width), Mathf.RoundToInt(r.height));
	}
}
