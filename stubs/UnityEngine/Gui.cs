// The engine's stand-in: Input, Event, GUI and Screen, fed by the player's console device
// (Device). Every text that OnGUI draws is kept with its screen rect for the player's `screen`.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, Equals, Minus, Comma, Period, Slash, BackQuote,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, KeypadEnter, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Mouse0, Mouse1, Mouse2
    }
    public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, ScrollWheel, Repaint, Layout, Ignore, Used }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public static class Screen
    {
        /// <summary>
        /// Starts at 1920x1080 and can be set, unlike Unity, where Screen.width and Screen.height
        /// report the window's real size and cannot be assigned.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    /// <summary>The player's console device: keys, typed text and clicks for the next frames.</summary>
    public static class Device
    {
        internal static readonly Dictionary<KeyCode, int> held = new Dictionary<KeyCode, int>();
        internal static readonly List<Event> pending = new List<Event>();
        internal static Vector2 mouse = new Vector2(Screen.width / 2f, Screen.height / 2f); // GUI space, y down
        /// <summary>Holds a key down for the given number of frames.</summary>
        public static void Hold(KeyCode k, int frames)
        {
            held[k] = Math.Max(frames, 1);
            pending.Add(new Event { type = EventType.KeyDown, keyCode = k, character = KeyChar(k) });
        }
        public static void Type(string text)
        {
            foreach (char ch in text) pending.Add(new Event { type = EventType.KeyDown, character = ch });
        }
        /// <summary>A left click at a screen point (y down, as GUI rects are).</summary>
        public static void Click(Vector2 p)
        {
            mouse = p;
            held[KeyCode.Mouse0] = 1;
            pending.Add(new Event { type = EventType.MouseDown, screenPos = p });
            pending.Add(new Event { type = EventType.MouseUp, screenPos = p });
        }
        /// <summary>The left button pressed at a, dragged to b and let go there, in one frame.</summary>
        public static void Drag(Vector2 a, Vector2 b)
        {
            mouse = b;
            pending.Add(new Event { type = EventType.MouseDown, screenPos = a });
            pending.Add(new Event { type = EventType.MouseDrag, screenPos = b, delta = b - a });
            pending.Add(new Event { type = EventType.MouseUp, screenPos = b });
        }
        static char KeyChar(KeyCode k)
        {
            if (k == KeyCode.Space) return ' ';
            if (k == KeyCode.Return || k == KeyCode.KeypadEnter) return '\n';
            if (k == KeyCode.Backspace) return '\b';
            return '\0';
        }
        /// <summary>The texts drawn on the last frame, in drawing order, with their screen rects.</summary>
        public static IReadOnlyList<(string text, Rect rect)> Texts => GUI.shown;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), now = new HashSet<KeyCode>();
        public static Vector3 mousePosition => new Vector3(Device.mouse.x, Screen.height - Device.mouse.y, 0f);
        /// <summary>
        /// Always zero in this stub, unlike Unity, which reports how far the wheel moved this
        /// frame.
        /// </summary>
        public static Vector2 mouseScrollDelta => Vector2.zero;
        internal static void BeginFrame()
        {
            down.Clear();
            var was = new HashSet<KeyCode>(now);
            now.Clear();
            foreach (var k in Device.held.Keys) now.Add(k);
            foreach (var k in now) if (!was.Contains(k)) down.Add(k);
        }
        internal static void EndFrame()
        {
            foreach (var k in new List<KeyCode>(Device.held.Keys))
                if (--Device.held[k] <= 0) Device.held.Remove(k);
        }
        public static bool GetKey(KeyCode k) => now.Contains(k);
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool GetMouseButton(int b) => now.Contains(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => down.Contains(KeyCode.Mouse0 + b);
    }

    public class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public int button { get; set; }
        public Vector2 delta { get; set; }
        internal Vector2 screenPos = Device.mouse;
        /// <summary>The mouse in the current GUI.matrix's space.</summary>
        public Vector2 mousePosition
        {
            get => GUI.ToLocal(screenPos);
            set => screenPos = GUI.ToScreen(value);
        }
        public void Use() { type = EventType.Used; }

        /// <summary>This frame's events: the device's input, then layout and repaint.</summary>
        internal static List<Event> Queue()
        {
            var list = new List<Event>(Device.pending);
            Device.pending.Clear();
            list.Insert(0, new Event { type = EventType.Layout });
            list.Add(new Event { type = EventType.Layout });
            list.Add(new Event { type = EventType.Repaint });
            return list;
        }
    }

    public class GUIContent
    {
        public string text;
        public Texture image;
        public static GUIContent none => new GUIContent();
        public GUIContent() { text = ""; }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(Texture image) { this.image = image; text = ""; }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.white;
        public Texture2D background;
    }
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int l, int r, int t, int b) { left = l; right = r; top = t; bottom = b; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap, richText, clipping;
        public RectOffset padding = new RectOffset(), margin = new RectOffset(), border = new RectOffset();
        public float fixedWidth, fixedHeight;
        public static GUIStyle none => new GUIStyle();
        public GUIStyle() { }
        public GUIStyle(GUIStyle o)
        {
            if (o == null) return;
            normal = new GUIStyleState { textColor = o.normal.textColor, background = o.normal.background };
            hover = new GUIStyleState { textColor = o.hover.textColor, background = o.hover.background };
            active = new GUIStyleState { textColor = o.active.textColor, background = o.active.background };
            focused = new GUIStyleState { textColor = o.focused.textColor, background = o.focused.background };
            fontSize = o.fontSize; fontStyle = o.fontStyle; alignment = o.alignment;
            wordWrap = o.wordWrap; richText = o.richText; clipping = o.clipping;
            padding = o.padding; margin = o.margin; border = o.border;
            fixedWidth = o.fixedWidth; fixedHeight = o.fixedHeight;
        }
        float Size => fontSize > 0 ? fontSize : 14f;
        /// <summary>A monospace estimate: each character is about half the font size wide.</summary>
        public Vector2 CalcSize(GUIContent c)
        {
            float w = 0f; int lines = 1;
            // Unity measures the font's glyphs. Here width is the longest line's length times half
            // the size, and height is the line count times 1.25 of the size, plus padding. For
            // example, "ab\nabcd" at the default 14 gives 4 * 7 = 28 wide and 2 * 17.5 = 35 high.
            foreach (var l in (c?.text ?? "").Split('\n')) { w = Mathf.Max(w, l.Length * Size * 0.5f); }
            lines = (c?.text ?? "").Split('\n').Length;
            return new Vector2(w + padding.left + padding.right, lines * Size * 1.25f + padding.top + padding.bottom);
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle(), button = new GUIStyle { alignment = TextAnchor.MiddleCenter },
            box = new GUIStyle { alignment = TextAnchor.UpperCenter }, textField = new GUIStyle(), textArea = new GUIStyle { wordWrap = true };
    }

    public static class GUIUtility
    {
        public static int keyboardControl { get; set; }
        public static void RotateAroundPivot(float angle, Vector2 pivot)
        {
            Vector3 p = new Vector3(pivot.x, pivot.y, 0f);
            GUI.matrix = Matrix4x4.Translate(p) * Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 0, angle), Vector3.one) * Matrix4x4.Translate(-p) * GUI.matrix;
        }
    }

    public static class GUI
    {
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static GUISkin skin { get; set; } = new GUISkin();
        static readonly Stack<Vector2> scroll = new Stack<Vector2>();
        static Vector2 offset;
        static int nextId;
        internal static List<(string, Rect)> shown = new List<(string, Rect)>();
        static List<(string, Rect)> drawing = new List<(string, Rect)>();

        internal static void BeginFrame() { drawing = new List<(string, Rect)>(); }
        internal static void BeginPass() { nextId = 0; }
        internal static void BeginCall()
        {
            matrix = Matrix4x4.identity; color = Color.white; enabled = true;
            scroll.Clear(); offset = Vector2.zero;
        }
        internal static void EndFrame()
        {
            shown = drawing;
        }
        internal static Vector2 ToScreen(Vector2 p) => matrix.MultiplyPoint3x4(new Vector3(p.x + offset.x, p.y + offset.y, 0f));
        internal static Vector2 ToLocal(Vector2 s)
        {
            // Inverse of the 2D part of the matrix.
            float a = matrix.m00, b = matrix.m01, c = matrix.m10, d = matrix.m11, det = a * d - b * c;
            if (Mathf.Abs(det) < 1e-9f) return s;
            float x = s.x - matrix.m03, y = s.y - matrix.m13;
            return new Vector2((d * x - b * y) / det - offset.x, (-c * x + a * y) / det - offset.y);
        }
        static Rect ScreenRect(Rect r)
        {
            Vector2 p0 = ToScreen(r.position), p1 = ToScreen(new Vector2(r.xMax, r.yMax));
            return Rect.MinMaxRect(Mathf.Min(p0.x, p1.x), Mathf.Min(p0.y, p1.y), Mathf.Max(p0.x, p1.x), Mathf.Max(p0.y, p1.y));
        }
        static void Keep(Rect r, string text)
        {
            if (Event.current == null || Event.current.type != EventType.Repaint || string.IsNullOrEmpty(text)) return;
            drawing.Add((text, ScreenRect(r)));
        }
        static bool Clicked(Rect r)
        {
            var e = Event.current;
            // Returns true on any MouseUp inside the rect, wherever the press began. Unity's
            // button needs the press and the release on the same control.
            if (e == null || !enabled || e.type != EventType.MouseUp || !r.Contains(e.mousePosition)) return false;
            e.Use();
            return true;
        }

        public static void Label(Rect r, string text) => Keep(r, text);
        /// <summary>
        /// Every Label, Box and Button overload here ignores its style argument, while Unity lays
        /// the text out with it.
        /// </summary>
        public static void Label(Rect r, string text, GUIStyle s) => Keep(r, text);
        public static void Label(Rect r, GUIContent c) => Keep(r, c?.text);
        public static void Label(Rect r, GUIContent c, GUIStyle s) => Keep(r, c?.text);
        /// <summary>
        /// Draws and records nothing, unlike Unity, which draws the texture. The DrawTexture
        /// overloads below are likewise empty.
        /// </summary>
        public static void Label(Rect r, Texture t) { }
        public static void Box(Rect r, string text) => Keep(r, text);
        public static void Box(Rect r, string text, GUIStyle s) => Keep(r, text);
        public static void Box(Rect r, GUIContent c, GUIStyle s) => Keep(r, c?.text);
        public static bool Button(Rect r, string text) { Keep(r, text); return Clicked(r); }
        public static bool Button(Rect r, string text, GUIStyle s) { Keep(r, text); return Clicked(r); }
        public static bool Button(Rect r, GUIContent c) { Keep(r, c?.text); return Clicked(r); }
        public static bool Button(Rect r, GUIContent c, GUIStyle s) { Keep(r, c?.text); return Clicked(r); }
        /// <summary>
        /// Keeps no text, so a texture button never appears among Device.Texts and can only be
        /// clicked by coordinates.
        /// </summary>
        public static bool Button(Rect r, Texture t, GUIStyle s) => Clicked(r);
        public static string TextField(Rect r, string text) => TextField(r, text, -1, skin.textField);
        public static string TextField(Rect r, string text, GUIStyle s) => TextField(r, text, -1, s);
        public static string TextField(Rect r, string text, int maxLength) => TextField(r, text, maxLength, skin.textField);
        /// <summary>
        /// The style is dropped. Unlike Unity's field, which has a movable cursor and selection,
        /// this one edits only at the end of the text.
        /// </summary>
        public static string TextField(Rect r, string text, int maxLength, GUIStyle s) => Field(r, text, maxLength, '\0');
        public static string PasswordField(Rect r, string text, char mask, int maxLength, GUIStyle s) => Field(r, text, maxLength, mask);
        static string nextName, focusName;
        /// <summary>Names the next text field, so that FocusControl can give it the keyboard.</summary>
        public static void SetNextControlName(string name) { nextName = name; }
        public static void FocusControl(string name) { focusName = name; }
        static string Field(Rect r, string text, int maxLength, char mask)
        {
            int id = ++nextId;
            // Only text fields read or clear the name. Unity's SetNextControlName names the next
            // control of any kind, so here a name set before a button carries over to the next
            // field drawn. A pending focus name is spent on the first match.
            if (nextName != null && nextName == focusName) { GUIUtility.keyboardControl = id; focusName = null; }
            nextName = null;
            text = text ?? "";
            var e = Event.current;
            // The id counts fields in drawing order within one event pass, because BeginPass
            // resets it. Keyboard focus therefore follows a field's position in that order, not
            // its rect.
            if (e != null && e.type == EventType.MouseDown && r.Contains(e.mousePosition)) { GUIUtility.keyboardControl = id; e.Use(); }
            if (e != null && e.type == EventType.KeyDown && GUIUtility.keyboardControl == id && e.character != '\0')
            {
                // Backspace drops the last character and Return is swallowed without editing. Any
                // other character is appended only while under maxLength, where a negative value
                // means no limit. With maxLength 3 and "abc", a typed 'd' is consumed but not
                // added.
                if (e.character == '\b') { if (text.Length > 0) text = text.Substring(0, text.Length - 1); }
                else if (e.character != '\n' && (maxLength < 0 || text.Length < maxLength)) text += e.character;
                e.Use();
            }
            // A password field records the mask repeated to the text's length. An empty field that
            // holds the keyboard records "|", so the screen dump shows where typing goes.
            Keep(r, text.Length > 0 ? (mask != '\0' ? new string(mask, text.Length) : text) : (GUIUtility.keyboardControl == id ? "|" : ""));
            return text;
        }
        public static void DrawTexture(Rect r, Texture t) { }
        public static void DrawTexture(Rect r, Texture t, ScaleMode m) { }
        public static void DrawTexture(Rect r, Texture t, ScaleMode m, bool alphaBlend) { }
        public static Vector2 BeginScrollView(Rect pos, Vector2 scrollPos, Rect view)
        {
            var e = Event.current;
            if (e != null && e.type == EventType.ScrollWheel && pos.Contains(e.mousePosition))
            {
                // Only ScrollWheel events scroll, at 20 pixels per unit of delta, clamped to the
                // content's overflow. A view 500 high inside a pos 200 high clamps y to 0..300.
                // Device queues no ScrollWheel events.
                scrollPos.y = Mathf.Clamp(scrollPos.y + e.delta.y * 20f, 0f, Mathf.Max(0f, view.height - pos.height));
                e.Use();
            }
            scroll.Push(offset);
            // Later rects are shifted by pos's corner minus the scroll position until
            // EndScrollView pops. Unlike Unity, nothing is clipped to pos and no scrollbars are
            // drawn.
            offset += pos.position - scrollPos;
            return scrollPos;
        }
        public static void EndScrollView() { if (scroll.Count > 0) offset = scroll.Pop(); }
    }
}
