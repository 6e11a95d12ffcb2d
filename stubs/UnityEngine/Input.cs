// Stand-in for Unity's Input and IMGUI (UnityEngine): input is state the host or a test sets; GUI draws nothing,
// and a Button answers true only in the frame whose click the host named by its label.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public int fingerId, tapCount;
		public Vector2 position, deltaPosition;
		public TouchPhase phase;
	}

	public static class Input
	{
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly HashSet<string> keys = new HashSet<string>(), keysDown = new HashSet<string>();
		static readonly bool[] buttons = new bool[3], buttonsDown = new bool[3], buttonsUp = new bool[3];
		public static Vector3 mousePosition;
		public static Vector3 acceleration;
		public static Touch[] touches = new Touch[0];
		public static int touchCount { get { return touches.Length; } }
		public static Touch GetTouch(int i) { return touches[i]; }
		public static bool anyKey { get { return keys.Count > 0 || buttons.Any(b => b); } }
		public static float GetAxis(string name) { float v; return axes.TryGetValue(name, out v) ? v : 0; }
		public static bool GetMouseButton(int b) { return buttons[b]; }
		public static bool GetMouseButtonDown(int b) { return buttonsDown[b]; }
		public static bool GetMouseButtonUp(int b) { return buttonsUp[b]; }
		public static bool GetKey(string key) { return keys.Contains(key); }
		public static bool GetKeyDown(string key) { return keysDown.Contains(key); }

		// What the host feeds in.
		public static void SetAxis(string name, float value) { axes[name] = value; }
		public static void SetKey(string key, bool pressed)
		{
			if (pressed && keys.Add(key)) keysDown.Add(key);
			if (!pressed) keys.Remove(key);
		}
		public static void SetMouseButton(int b, bool pressed)
		{
			if (pressed && !buttons[b]) buttonsDown[b] = true;
			if (!pressed && buttons[b]) buttonsUp[b] = true;
			buttons[b] = pressed;
		}
		internal static void EndFrame()
		{
			keysDown.Clear();
			for (int i = 0; i < 3; i++) buttonsDown[i] = buttonsUp[i] = false;
		}
	}

	public enum FontStyle { Normal }
	public class RectOffset
	{
		public int left, right, top, bottom;
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
	}
	public class GUIStyle
	{
		public GUIStyle() { }
		/// <summary>
		/// Copies only fontSize, font and alignment, while Unity's copy constructor copies every
		/// setting, so wordWrap, fontStyle, padding and normal keep their defaults here.
		/// </summary>
		public GUIStyle(GUIStyle other) { if (other != null) { fontSize = other.fontSize; font = other.font; alignment = other.alignment; } }
		public int fontSize;
		public Font font;
		public TextAnchor alignment;
		public bool wordWrap;
		public FontStyle fontStyle;
		public RectOffset padding = new RectOffset(0, 0, 0, 0);
		public GUIStyleState normal = new GUIStyleState();
	}
	public class GUIStyleState { public Color textColor = Color.white; public Texture2D background; }
	public class GUISkin : Object
	{
		public Font font;
		public GUIStyle label = new GUIStyle(), button = new GUIStyle(), box = new GUIStyle(), textField = new GUIStyle();
	}
	public class GUIContent { public string text; public GUIContent(string text) { this.text = text; } }
	public class GUILayoutOption { }

	public static class GUI
	{
		static string clicked;
		public static GUISkin skin = new GUISkin();
		public static bool enabled = true;
		public static Color color = Color.white;
		public static int depth;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		/// <summary>The host clicks the IMGUI button with this label in the next frame.</summary>
		public static void Click(string label) { clicked = label; }
		internal static bool Clicked(string label) { return enabled && label == clicked; }
		static List<string> drawing = new List<string>();
		/// <summary>The texts of the labels and boxes the last frame drew, for the host to read.</summary>
		public static List<string> Shown { get; private set; } = new List<string>();
		internal static void EndFrame() { clicked = null; Shown = drawing; drawing = new List<string>(); }
		public static void Label(Rect r, string text) { drawing.Add(text); }
		public static void Label(Rect r, string text, GUIStyle style) { drawing.Add(text); }
		public static void Box(Rect r, string text) { drawing.Add(text); }
		public static void Box(Rect r, string text, GUIStyle style) { drawing.Add(text); }
		public static bool Button(Rect r, string text) { return Clicked(text); }
		public static bool Button(Rect r, string text, GUIStyle style) { return Clicked(text); }
	}
	public static class GUILayoutUtility
	{
		/// <summary>
		/// Always an empty Rect here, whereas Unity gives the rectangle of the last layout control.
		/// </summary>
		public static Rect GetLastRect() { return new Rect(); }
	}
	public static class GUILayout
	{
		/// <summary>
		/// Records nothing, unlike GUI.Label in this stub, so GUILayout text never reaches Shown;
		/// Unity draws it.
		/// </summary>
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Clicked(text); }
	}
}
