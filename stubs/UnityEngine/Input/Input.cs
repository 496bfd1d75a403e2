// Stand-in for UnityEngine's Input: keys, mouse buttons and axes set by the host's verbs, advanced once per frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly object s_Lock = new object();
		static readonly HashSet<KeyCode> s_HostHeld = new HashSet<KeyCode>();
		static readonly Dictionary<KeyCode, double> s_PressUntil = new Dictionary<KeyCode, double>();
		static readonly Dictionary<string, float> s_HostAxes = new Dictionary<string, float>();
		static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();

		static HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Prev = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
		static Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		static string s_InputString = "";

		/// <summary>
		/// A writable field that starts at the screen center; Unity's mousePosition is read-only.
		/// </summary>
		public static Vector3 mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
		public static bool mousePresent { get { return true; } }
		public static string inputString { get { return s_InputString; } }
		public static bool anyKey { get { return s_Held.Count > 0; } }
		public static bool anyKeyDown { get { return s_Down.Count > 0; } }

		// ---- host hooks ----

		// Holds (down = true) or releases a key from the next frame on.
		public static void HostSetKey(KeyCode key, bool down)
		{
			lock (s_Lock)
			{
				s_PressUntil.Remove(key);
				if (down) s_HostHeld.Add(key); else s_HostHeld.Remove(key);
			}
		}

		// Presses a key for `seconds` of real time; it is seen down for at least one frame.
		public static void HostPressKey(KeyCode key, float seconds)
		{
			lock (s_Lock)
			{
				s_HostHeld.Add(key);
				s_PressUntil[key] = s_Clock.Elapsed.TotalSeconds + seconds;
			}
		}

		// Sets an axis ("Mouse X", "Mouse Y", "Mouse ScrollWheel", "Horizontal", "Vertical", ...). Mouse axes are
		// movement deltas and so last one frame; other axes hold their value until set again.
		public static void HostSetAxis(string name, float value)
		{
			lock (s_Lock) s_HostAxes[name] = value;
		}

		// Clears every held key and axis (EngineLoop.Reset).
		internal static void Reset()
		{
			lock (s_Lock)
			{
				s_HostHeld.Clear(); s_PressUntil.Clear(); s_HostAxes.Clear();
				s_Held.Clear(); s_Prev.Clear(); s_Down.Clear(); s_Up.Clear(); s_Axes.Clear(); s_InputString = "";
			}
		}

		// ---- player loop hooks ----

		internal static void BeginFrame()
		{
			lock (s_Lock)
			{
				double now = s_Clock.Elapsed.TotalSeconds;
				List<KeyCode> done = new List<KeyCode>();
				foreach (KeyValuePair<KeyCode, double> kv in s_PressUntil)
					if (now >= kv.Value && s_Held.Contains(kv.Key)) done.Add(kv.Key);
				foreach (KeyCode k in done) { s_PressUntil.Remove(k); s_HostHeld.Remove(k); }
				s_Held = new HashSet<KeyCode>(s_HostHeld);
				s_Axes = new Dictionary<string, float>(s_HostAxes);
				foreach (string name in new List<string>(s_HostAxes.Keys))
					if (name.StartsWith("Mouse ")) s_HostAxes.Remove(name);
			}
			s_Down = new HashSet<KeyCode>(s_Held); s_Down.ExceptWith(s_Prev);
			s_Up = new HashSet<KeyCode>(s_Prev); s_Up.ExceptWith(s_Held);

			bool shift = s_Held.Contains(KeyCode.LeftShift) || s_Held.Contains(KeyCode.RightShift);
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Unity sends OnGUI a separate event for each input, plus layout and repaint passes.
			// Here one event per frame becomes Event.current: a key down first, then a key up,
			// then a mouse button, and Repaint otherwise.
			Event ev = null;
			foreach (KeyCode k in s_Down)
			{
				char ch = CharOf(k, shift);
				if (ch != '\0') sb.Append(ch);
				if (ev == null && (k < KeyCode.Mouse0 || k > KeyCode.Mouse6))
					ev = new Event { type = EventType.KeyDown, keyCode = k, character = ch };
			}
			s_InputString = sb.ToString();
			if (ev == null)
			{
				foreach (KeyCode k in s_Up)
					if (k < KeyCode.Mouse0 || k > KeyCode.Mouse6) { ev = new Event { type = EventType.KeyUp, keyCode = k }; break; }
			}
			if (ev == null)
			{
				for (int b = 0; b < 7 && ev == null; b++)
				{
					if (s_Down.Contains(KeyCode.Mouse0 + b)) ev = new Event { type = EventType.MouseDown, button = b };
					else if (s_Up.Contains(KeyCode.Mouse0 + b)) ev = new Event { type = EventType.MouseUp, button = b };
				}
			}
			if (ev == null) ev = new Event { type = EventType.Repaint };
			ev.mousePosition = new Vector2(mousePosition.x, Screen.height - mousePosition.y);
			EventModifiers m = EventModifiers.None;
			if (shift) m |= EventModifiers.Shift;
			if (s_Held.Contains(KeyCode.LeftControl) || s_Held.Contains(KeyCode.RightControl)) m |= EventModifiers.Control;
			if (s_Held.Contains(KeyCode.LeftAlt) || s_Held.Contains(KeyCode.RightAlt)) m |= EventModifiers.Alt;
			if (s_Held.Contains(KeyCode.LeftCommand) || s_Held.Contains(KeyCode.RightCommand)) m |= EventModifiers.Command;
			if (s_Held.Contains(KeyCode.CapsLock)) m |= EventModifiers.CapsLock;
			ev.modifiers = m;
			Event.current = ev;
			GUI.BeginFrame();
		}

		internal static void EndFrame()
		{
			s_Prev = s_Held;
			GUI.EndFrame();
		}

		static char CharOf(KeyCode k, bool shift)
		{
			if (k >= KeyCode.A && k <= KeyCode.Z) return (char)((shift ? 'A' : 'a') + (k - KeyCode.A));
			if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) return (char)('0' + (k - KeyCode.Alpha0));
			if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9) return (char)('0' + (k - KeyCode.Keypad0));
			if (k >= KeyCode.Space && k <= KeyCode.BackQuote && (k < KeyCode.Alpha0 || k > KeyCode.Alpha9)) return (char)(int)k;
			switch (k)
			{
				case KeyCode.Return: case KeyCode.KeypadEnter: return '\n';
				case KeyCode.Backspace: return '\b';
				case KeyCode.Tab: return '\t';
				case KeyCode.KeypadPeriod: return '.';
			}
			return '\0';
		}

		// ---- queries ----

		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
		public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }

		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		// Unity's default Input Manager buttons.
		static KeyCode ButtonKey(string name)
		{
			switch (name)
			{
				// Each button maps to one key here; Unity's default Input Manager also binds
				// alternates, such as left ctrl for Fire1 and joystick buttons for Submit and
				// Cancel.
				case "Fire1": return KeyCode.Mouse0;
				case "Fire2": return KeyCode.Mouse1;
				case "Fire3": return KeyCode.Mouse2;
				case "Jump": return KeyCode.Space;
				case "Submit": return KeyCode.Return;
				case "Cancel": return KeyCode.Escape;
			}
			throw new System.ArgumentException("Input Button " + name + " is not setup.");
		}
		public static bool GetButton(string buttonName) { return GetKey(ButtonKey(buttonName)); }
		public static bool GetButtonDown(string buttonName) { return GetKeyDown(ButtonKey(buttonName)); }
		public static bool GetButtonUp(string buttonName) { return GetKeyUp(ButtonKey(buttonName)); }

		public static float GetAxis(string axisName)
		{
			float v;
			if (s_Axes.TryGetValue(axisName, out v)) return v;
			// The keyboard fallback jumps straight to -1, 0 or 1; Unity's Horizontal and Vertical
			// axes ease toward the target with gravity and sensitivity.
			if (axisName == "Horizontal") return Pair(KeyCode.D, KeyCode.RightArrow) - Pair(KeyCode.A, KeyCode.LeftArrow);
			if (axisName == "Vertical") return Pair(KeyCode.W, KeyCode.UpArrow) - Pair(KeyCode.S, KeyCode.DownArrow);
			// An unknown axis gives 0 here, where Unity throws an ArgumentException saying the
			// axis is not set up.
			return 0f;
		}
		static float Pair(KeyCode a, KeyCode b) { return GetKey(a) || GetKey(b) ? 1f : 0f; }

		// ---- key names ("a", "left shift", "mouse 0", ...) as Unity's string forms; KeyCode names are accepted too ----

		static Dictionary<string, KeyCode> s_Names;

		public static KeyCode KeyFromName(string name)
		{
			if (s_Names == null) s_Names = BuildNames();
			KeyCode k;
			if (name != null && s_Names.TryGetValue(name.ToLowerInvariant(), out k)) return k;
			if (name != null && System.Enum.TryParse(name, true, out k) && !char.IsDigit(name[0])) return k;
			throw new System.ArgumentException("Input Key named: " + name + " is unknown");
		}

		static Dictionary<string, KeyCode> BuildNames()
		{
			Dictionary<string, KeyCode> d = new Dictionary<string, KeyCode>();
			for (KeyCode k = KeyCode.A; k <= KeyCode.Z; k++) d[((char)k).ToString()] = k;
			for (int i = 0; i <= 9; i++) { d[i.ToString()] = KeyCode.Alpha0 + i; d["[" + i + "]"] = KeyCode.Keypad0 + i; }
			for (KeyCode k = KeyCode.Exclaim; k <= KeyCode.BackQuote; k++)
				if ((k < KeyCode.Alpha0 || k > KeyCode.Alpha9) && System.Enum.IsDefined(typeof(KeyCode), k)) d[((char)k).ToString()] = k;
			for (int i = 1; i <= 15; i++) d["f" + i] = KeyCode.F1 + (i - 1);
			for (int i = 0; i <= 6; i++) d["mouse " + i] = KeyCode.Mouse0 + i;
			for (int i = 0; i < 20; i++)
			{
				d["joystick button " + i] = KeyCode.JoystickButton0 + i;
				for (int j = 1; j <= 8; j++) d["joystick " + j + " button " + i] = KeyCode.JoystickButton0 + 20 * j + i;
			}
			string[] names = { "backspace", "tab", "clear", "return", "pause", "escape", "space", "delete", "[.]", "[/]", "[*]", "[-]", "[+]", "enter", "equals",
				"up", "down", "right", "left", "insert", "home", "end", "page up", "page down", "numlock", "caps lock", "scroll lock",
				"right shift", "left shift", "right ctrl", "left ctrl", "right alt", "left alt", "right cmd", "left cmd", "left super", "right super",
				"alt gr", "help", "print", "sys req", "break", "menu" };
			KeyCode[] codes = { KeyCode.Backspace, KeyCode.Tab, KeyCode.Clear, KeyCode.Return, KeyCode.Pause, KeyCode.Escape, KeyCode.Space, KeyCode.Delete,
				KeyCode.KeypadPeriod, KeyCode.KeypadDivide, KeyCode.KeypadMultiply, KeyCode.KeypadMinus, KeyCode.KeypadPlus, KeyCode.KeypadEnter, KeyCode.KeypadEquals,
				KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.Insert, KeyCode.Home, KeyCode.End, KeyCode.PageUp, KeyCode.PageDown,
				KeyCode.Numlock, KeyCode.CapsLock, KeyCode.ScrollLock, KeyCode.RightShift, KeyCode.LeftShift, KeyCode.RightControl, KeyCode.LeftControl,
				KeyCode.RightAlt, KeyCode.LeftAlt, KeyCode.RightCommand, KeyCode.LeftCommand, KeyCode.LeftWindows, KeyCode.RightWindows,
				KeyCode.AltGr, KeyCode.Help, KeyCode.Print, KeyCode.SysReq, KeyCode.Break, KeyCode.Menu };
			for (int i = 0; i < names.Length; i++) d[names[i]] = codes[i];
			return d;
		}
	}
}
