// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, Event...). Not Unity:
// there is no layout engine and no pixels. Each drawn control is recorded for the frame in
// StandIn.Host.Drawn (kind, text, rect where one is given, colour in force), and clicks, typed text
// and slider values queued by the host are handed to the matching control on the next frame.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using StandIn;

namespace UnityEngine
{
    public enum EventType { MouseDown, MouseUp, MouseDrag, KeyDown, KeyUp, Repaint, Layout, Used }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Event
    {
        public EventType type;
        public KeyCode keyCode;
        public Vector2 mousePosition;
        public Vector2 delta;

        /// <summary>The event of this frame's OnGUI pass; a Repaint when the host queued none.</summary>
        public static Event current => Host.guiEvent;

        public void Use() => type = EventType.Used;
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
        internal GUIStyleState Copy() => new GUIStyleState { background = background, textColor = textColor };
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        internal RectOffset Copy() => new RectOffset(left, right, top, bottom);
    }

    public class GUIContent
    {
        public string text;
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        /// <summary>
        /// A new instance on each read, whereas Unity's GUIContent.none is one shared object.
        /// </summary>
        public static GUIContent none => new GUIContent("");
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(),
            focused = new GUIStyleState(), onNormal = new GUIStyleState(), onHover = new GUIStyleState(),
            onActive = new GUIStyleState(), onFocused = new GUIStyleState();
        public RectOffset border = new RectOffset(), padding = new RectOffset(), margin = new RectOffset(), overflow = new RectOffset();
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap, richText;
        public float fixedWidth, fixedHeight;

        public GUIStyle() { }

        /// <summary>A deep copy: changing the copy's states leaves the original as it was.</summary>
        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
            border = other.border.Copy(); padding = other.padding.Copy(); margin = other.margin.Copy(); overflow = other.overflow.Copy();
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
        }

        public static GUIStyle none => new GUIStyle();

        /// <summary>Estimated from the font size: a CJK character is one em wide, others about half.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string text = content?.text ?? "";
            if (richText) text = Regex.Replace(text, "<[^>]*>", "");
            float size = fontSize > 0 ? fontSize : 13f, width = 0f;
            foreach (char ch in text) width += ch >= 0x2E80 ? size : size * 0.55f;
            return new Vector2(width + padding.left + padding.right, size * 1.25f + padding.top + padding.bottom);
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle { fontSize = 13, normal = { textColor = Color.white } };
        public GUIStyle button = new GUIStyle { fontSize = 13, alignment = TextAnchor.MiddleCenter, normal = { textColor = Color.white } };
        public GUIStyle toggle = new GUIStyle { fontSize = 13, normal = { textColor = Color.white } };
        public GUIStyle textField = new GUIStyle { fontSize = 13, normal = { textColor = Color.white } };
        public GUIStyle box = new GUIStyle();
        public GUIStyle window = new GUIStyle();
        public GUIStyle horizontalSlider = new GUIStyle();
        public GUIStyle horizontalSliderThumb = new GUIStyle();
        public GUIStyle verticalScrollbar = new GUIStyle();
        public GUIStyle scrollView = new GUIStyle();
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

        private static GUISkin _skin;
        public static GUISkin skin => _skin ?? (_skin = new GUISkin());
        public static Color color = Color.white;
        public static Color contentColor = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        public static void Label(Rect position, string text, GUIStyle style) => Host.Record("Label", text, position);
        public static void Box(Rect position, GUIContent content, GUIStyle style) => Host.Record("Box", content?.text, position);
        public static void DrawTexture(Rect position, Texture2D image) => Host.Record("Texture", null, position);
        public static bool Button(Rect position, string text, GUIStyle style) => Host.Record("Button", text, position).Clicked();

        /// <summary>The function runs once the calling OnGUI returns; mouse positions inside it are window-local.</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style) =>
            Host.Window(id, clientRect, func, content?.text);

        /// <summary>A mouse drag that starts inside this window-local rect moves the window.</summary>
        public static void DragWindow(Rect position) => Host.DragWindow(position);
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float w) => new GUILayoutOption("Width", w);
        public static GUILayoutOption Height(float h) => new GUILayoutOption("Height", h);
        public static GUILayoutOption ExpandWidth(bool e) => new GUILayoutOption("ExpandWidth", e ? 1 : 0);
        public static GUILayoutOption ExpandHeight(bool e) => new GUILayoutOption("ExpandHeight", e ? 1 : 0);

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Host.Record("Label", text, null);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => Host.Record("Button", text, null).Clicked();

        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            DrawnControl c = Host.Record("Toggle", text, null);
            c.On = value;
            return c.Clicked() ? !value : value;
        }

        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Host.Record("TextField", text, null);
            return Host.TakeTyped() ?? text;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb, params GUILayoutOption[] options)
        {
            Host.Record("Slider", value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture), null);
            float? set = Host.TakeSlider();
            return set.HasValue ? Mathf.Clamp(set.Value, Math.Min(leftValue, rightValue), Math.Max(leftValue, rightValue)) : value;
        }

        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }

        /// <summary>
        /// The position passed in always comes back, so the view never scrolls; Unity returns the
        /// position the user scrolled to.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical,
            GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, GUIStyle background, params GUILayoutOption[] options) => scrollPosition;

        public static void EndScrollView() { }
    }

    public static class GUILayoutUtility
    {
        /// <summary>
        /// Always a rect at 0,0 with the requested size; Unity places the rect by layout.
        /// </summary>
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => new Rect(0f, 0f, width, height);
    }

    public static class GUIUtility
    {
        public static int keyboardControl;
    }
}
