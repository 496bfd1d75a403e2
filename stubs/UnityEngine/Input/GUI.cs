// Stand-in for UnityEngine's IMGUI (GUI, GUILayout, GUIStyle, GUIContent, GUISkin): draws nothing; a Button is true in the frame the host's GUI.HostClick named its text.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
		public GUIStyleState onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
		public TextAnchor alignment;
		public bool wordWrap, richText = true, stretchWidth = true, stretchHeight;
		public int fontSize;
		public float fixedWidth, fixedHeight;

		public GUIStyle() { }
		/// <summary>
		/// Copies only the normal state's background and text color, leaving hover, active, focused
		/// and the on-states fresh; Unity's copy constructor copies the whole style.
		/// </summary>
		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			name = other.name; alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText;
			fontSize = other.fontSize; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
			stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
			normal.background = other.normal.background; normal.textColor = other.normal.textColor;
		}
		public static GUIStyle none { get { return new GUIStyle(); } }
	}

	public class GUIContent
	{
		public string text = "", tooltip = "";
		public Texture image;
		public static GUIContent none = new GUIContent("");
		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
		public GUIContent(Texture image) { this.image = image; }
	}

	public class GUISkin : ScriptableObject
	{
		public GUIStyle box = new GUIStyle(), label = new GUIStyle(), button = new GUIStyle(), textField = new GUIStyle(), toggle = new GUIStyle(), window = new GUIStyle();
	}

	public sealed class GUILayoutOption
	{
		internal readonly string kind; internal readonly float value;
		internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
	}

	public class GUI
	{
		static GUISkin s_Skin;
		static readonly List<string> s_Pending = new List<string>();
		static List<string> s_Clicks = new List<string>();

		public static GUISkin skin { get { if (s_Skin == null) s_Skin = new GUISkin(); return s_Skin; } set { s_Skin = value; } }
		public static Color color = Color.white, contentColor = Color.white, backgroundColor = Color.white;
		public static bool enabled = true, changed;
		public static int depth;
		public static string tooltip = "";
		public static Matrix4x4 matrix = Matrix4x4.identity;

		// Host hook: a GUI.Button / GUILayout.Button (or toolbar entry) with this text is clicked during the next frame's OnGUI.
		public static void HostClick(string text)
		{
			lock (s_Pending) s_Pending.Add(text ?? "");
		}

		internal static void BeginFrame()
		{
			lock (s_Pending) { s_Clicks = new List<string>(s_Pending); s_Pending.Clear(); }
		}
		internal static void EndFrame() { s_Clicks.Clear(); }

		// The first button drawn this frame with a clicked text takes the click.
		internal static bool TakeClick(string text)
		{
			if (!enabled || text == null) return false;
			return s_Clicks.Remove(text);
		}
		internal static int TakeToolbar(int selected, string[] texts)
		{
			if (texts == null) return selected;
			for (int i = 0; i < texts.Length; i++)
				if (TakeClick(texts[i])) { changed = true; return i; }
			return selected;
		}

		/// <summary>
		/// Label and Box draw nothing in this stub.
		/// </summary>
		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Label(Rect position, GUIContent content) { }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { }
		public static void Box(Rect position, string text) { }
		public static void Box(Rect position, string text, GUIStyle style) { }
		public static void Box(Rect position, GUIContent content) { }
		public static void Box(Rect position, GUIContent content, GUIStyle style) { }
		public static bool Button(Rect position, string text) { return TakeClick(text); }
		public static bool Button(Rect position, string text, GUIStyle style) { return TakeClick(text); }
		public static bool Button(Rect position, GUIContent content) { return TakeClick(content != null ? content.text : null); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return TakeClick(content != null ? content.text : null); }
		public static bool Toggle(Rect position, bool value, string text) { return TakeClick(text) ? !value : value; }
		/// <summary>
		/// Returns the text unchanged; Unity's text field returns the user's edit.
		/// </summary>
		public static string TextField(Rect position, string text) { return text; }
		public static int Toolbar(Rect position, int selected, string[] texts) { return TakeToolbar(selected, texts); }
	}

	public class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void Label(GUIContent content, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.TakeClick(text); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.TakeClick(text); }
		public static bool Button(GUIContent content, params GUILayoutOption[] options) { return GUI.TakeClick(content != null ? content.text : null); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.TakeClick(text) ? !value : value; }
		public static string TextField(string text, params GUILayoutOption[] options) { return text; }
		public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) { return GUI.TakeToolbar(selected, texts); }
		/// <summary>
		/// Layout groups and spaces do nothing here, and these methods do not read their layout
		/// options.
		/// </summary>
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void Space(float pixels) { }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption("ExpandWidth", expand ? 1 : 0); }
	}
}
