// Stand-in for Unity: the IMGUI Event. Event.current is the event being handled in OnGUI (the host sets it for
// each queued event and calls OnGUI once per event); mousePosition is in GUI coordinates (y down from the top of
// the screen). Event.PopEvent hands out the key events of the current frame once each (text input reads it).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7,
		Layout = 8, DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14,
		DragExited = 15, ContextClick = 16, MouseEnterWindow = 20, MouseLeaveWindow = 21,
		TouchDown = 30, TouchUp = 31, TouchMove = 32, TouchEnter = 33, TouchLeave = 34, TouchStationary = 35,
	}

	[System.Flags]
	public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }

	public sealed partial class Event
	{
		internal static readonly Queue<Event> s_popQueue = new Queue<Event>();

		EventType _type;

		public Event() { }

		public Event(Event other)
		{
			if (other == null) return;
			_type = other._type;
			rawType = other.rawType;
			mousePosition = other.mousePosition;
			button = other.button;
			modifiers = other.modifiers;
			character = other.character;
			keyCode = other.keyCode;
		}

		public static Event current { get; set; }

		public EventType type
		{
			get => _type;
			set { _type = value; if (value != EventType.Used) rawType = value; }
		}
		public EventType rawType { get; private set; }
		public Vector2 mousePosition { get; set; }
		public int button { get; set; }
		public EventModifiers modifiers { get; set; }
		public char character { get; set; }
		public KeyCode keyCode { get; set; }

		public bool shift { get => Has(EventModifiers.Shift); set => Set(EventModifiers.Shift, value); }
		public bool control { get => Has(EventModifiers.Control); set => Set(EventModifiers.Control, value); }
		public bool alt { get => Has(EventModifiers.Alt); set => Set(EventModifiers.Alt, value); }
		public bool command { get => Has(EventModifiers.Command); set => Set(EventModifiers.Command, value); }

		public bool isKey => _type == EventType.KeyDown || _type == EventType.KeyUp;
		public bool isMouse => _type == EventType.MouseDown || _type == EventType.MouseUp || _type == EventType.MouseMove || _type == EventType.MouseDrag || _type == EventType.ContextClick;
		public bool isScrollWheel => _type == EventType.ScrollWheel;

		bool Has(EventModifiers m) => (modifiers & m) != 0;
		void Set(EventModifiers m, bool on) => modifiers = on ? modifiers | m : modifiers & ~m;

		public void Use()
		{
			if (_type == EventType.Repaint || _type == EventType.Layout)
				Debug.LogWarning("Event.Use() should not be called for events of type " + _type);
			_type = EventType.Used;
		}

		// Copies the next key event of this frame into outEvent; false when there is none left.
		public static bool PopEvent(Event outEvent)
		{
			if (s_popQueue.Count == 0) return false;
			Event e = s_popQueue.Dequeue();
			outEvent._type = e._type;
			outEvent.rawType = e.rawType;
			outEvent.keyCode = e.keyCode;
			outEvent.character = e.character;
			outEvent.modifiers = e.modifiers;
			outEvent.mousePosition = e.mousePosition;
			return true;
		}
	}
}
