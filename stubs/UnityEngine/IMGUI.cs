// Stands in for the Unity engine: the immediate-mode GUI (GUI, GUILayout, styles). It draws nothing and nothing is ever clicked.
using System;

namespace UnityEngine
{
	public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

	public sealed class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; } = Color.black;
	}

	public sealed class GUIStyle
	{
		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			fontSize = other.fontSize;
			alignment = other.alignment;
			normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
			onNormal = new GUIStyleState { background = other.onNormal.background, textColor = other.onNormal.textColor };
		}

		/// <summary>A style named after a skin entry ("button", "label", ...) starts as a copy of it.</summary>
		public static implicit operator GUIStyle(string str) { return new GUIStyle(GUI.skin.Find(str)) { name = str }; }

		public string name { get; set; } = "";
		public int fontSize { get; set; }
		public TextAnchor alignment { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public GUIStyleState onNormal { get; set; } = new GUIStyleState();
	}

	public sealed class GUISkin : Object
	{
		public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
		public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
		public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
		public GUIStyle window { get; set; } = new GUIStyle { name = "window" };

		internal GUIStyle Find(string styleName)
		{
			switch (styleName.ToLowerInvariant())
			{
				case "box": return box;
				case "button": return button;
				case "window": return window;
				// Any other name gives the label style here; Unity warns that the style is not
				// found and gives its error style.
				default: return label;
			}
		}
	}

	public sealed class GUILayoutOption
	{
		internal readonly string kind;
		internal readonly float value;
		internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);

		public static GUISkin skin { get; set; } = new GUISkin();
		public static Color contentColor { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;

		public static void Label(Rect position, string text) { }
		public static bool Button(Rect position, string text) { return false; }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return selected; }
		/// <summary>
		/// func is never called here, so no window contents run; Unity calls it to draw the window.
		/// </summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) { return clientRect; }
		public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text) { return clientRect; }
		public static void DragWindow() { }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
		public static void EndScrollView(bool handleScrollWheel) { }
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption("MaxWidth", maxWidth); }
		public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption("MaxHeight", maxHeight); }

		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return false; }
		public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options) { return selected; }
		public static void FlexibleSpace() { }
		public static void Space(float pixels) { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
	}
}
