// Stand-in for UnityEngine's IMGUI Event: Event.current holds this frame's first key (or mouse) event, fed from the host's key presses.
namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8,
		DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14, DragExited = 15,
		ContextClick = 16, MouseEnterWindow = 20, MouseLeaveWindow = 21
	}

	[System.Flags]
	public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }

	public class Event
	{
		public static Event current = new Event { type = EventType.Layout };

		public EventType type;
		public KeyCode keyCode;
		public char character;
		public EventModifiers modifiers;
		public Vector2 mousePosition;
		public Vector2 delta;
		public int button;
		public int clickCount;

		public EventType rawType { get { return type; } }
		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
		public bool isMouse { get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag; } }
		public bool shift { get { return (modifiers & EventModifiers.Shift) != 0; } }
		public bool control { get { return (modifiers & EventModifiers.Control) != 0; } }
		public bool alt { get { return (modifiers & EventModifiers.Alt) != 0; } }
		public bool command { get { return (modifiers & EventModifiers.Command) != 0; } }
		public bool capsLock { get { return (modifiers & EventModifiers.CapsLock) != 0; } }
		/// <summary>
		/// Tests the key code range here; Unity's functionKey reads the FunctionKey modifier flag
		/// instead.
		/// </summary>
		public bool functionKey { get { return keyCode >= KeyCode.UpArrow && keyCode <= KeyCode.F15; } }

		public void Use() { type = EventType.Used; }
		public override string ToString() { return "Event:" + type + (isKey ? " " + keyCode : ""); }
	}
}
