using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// IMGUI helpers that every panel uses: a 1080-line virtual screen (Begin, Scale, W, H),
    /// filled and framed shapes, text, buttons and fields in the game's look.
    /// </summary>
    public static class Gui
    {
        public static readonly Color Accent = new Color(1f, 0.83f, 0.3f);
        public static readonly Color Danger = new Color(1f, 0.35f, 0.25f);
        public static readonly Color Electric = new Color(0.39f, 0.9f, 1f);
        public static readonly Color Panel = new Color(0.08f, 0.08f, 0.12f, 0.92f);
        public static readonly Color PanelLight = new Color(0.2f, 0.2f, 0.28f, 0.95f);
        public static readonly Color GlassSub = new Color(1f, 1f, 1f, 0.6f);
        public static readonly Color GlassHint = new Color(1f, 1f, 1f, 0.42f);

        /// <summary>Screen pixels per virtual pixel: the virtual screen is 1080 high.</summary>
        public static float Scale => Screen.height / 1080f;
        public static float W => Screen.width / Scale;
        public static float H => Screen.height / Scale;

        static Texture2D white;
        static Texture2D White
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(1, 1);
                    white.SetPixel(0, 0, Color.white);
                    white.Apply();
                }
                return white;
            }
        }

        /// <summary>Starts a frame's drawing in virtual pixels.</summary>
        public static void Begin()
        {
            GUI.matrix = Matrix4x4.Scale(new Vector3(Scale, Scale, 1f));
        }

        public static void Rect(Rect r, Color c)
        {
            var old = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(r, White);
            GUI.color = old;
        }

        /// <summary>A filled rect with its corners cut by the radius.</summary>
        public static void RoundRect(Rect r, Color c, float radius)
        {
            float rad = Mathf.Min(radius, r.width / 2f, r.height / 2f);
            if (rad < 1f) { Rect(r, c); return; }
            Rect(new Rect(r.x + rad, r.y, r.width - rad * 2f, r.height), c);
            Rect(new Rect(r.x, r.y + rad, rad, r.height - rad * 2f), c);
            Rect(new Rect(r.xMax - rad, r.y + rad, rad, r.height - rad * 2f), c);
        }

        public static void Frame(Rect r, Color c, float t)
        {
            Rect(new Rect(r.x, r.y, r.width, t), c);
            Rect(new Rect(r.x, r.yMax - t, r.width, t), c);
            Rect(new Rect(r.x, r.y + t, t, r.height - t * 2f), c);
            Rect(new Rect(r.xMax - t, r.y + t, t, r.height - t * 2f), c);
        }

        /// <summary>The outline of a RoundRect, t thick.</summary>
        public static void RoundFrame(Rect r, Color c, float t, float radius)
        {
            float rad = Mathf.Min(radius, r.width / 2f, r.height / 2f);
            Rect(new Rect(r.x + rad, r.y, r.width - rad * 2f, t), c);
            Rect(new Rect(r.x + rad, r.yMax - t, r.width - rad * 2f, t), c);
            Rect(new Rect(r.x, r.y + rad, t, r.height - rad * 2f), c);
            Rect(new Rect(r.xMax - t, r.y + rad, t, r.height - rad * 2f), c);
        }

        /// <summary>A filled panel with a 2-pixel border.</summary>
        public static void Box(Rect r, Color fill, Color border)
        {
            Rect(r, fill);
            if (border.a > 0f) Frame(r, border, 2f);
        }

        public static void GlassPanel(Rect r, float radius = 18f)
        {
            RoundRect(r, new Color(0.06f, 0.06f, 0.1f, 0.9f), radius);
            RoundFrame(r, new Color(1f, 1f, 1f, 0.14f), 1f, radius);
        }

        public static void GlassInset(Rect r, float radius = 12f)
        {
            RoundRect(r, new Color(0f, 0f, 0f, 0.3f), radius);
            RoundFrame(r, new Color(1f, 1f, 1f, 0.08f), 1f, radius);
        }

        /// <summary>A list row: brighter under the mouse, outlined in gold when it is the highlighted one.</summary>
        public static void GlassRow(Rect r, bool hover, bool highlight, float radius = 10f)
        {
            RoundRect(r, new Color(1f, 1f, 1f, hover ? 0.1f : 0.05f), radius);
            if (highlight) RoundFrame(r, new Color(Accent.r, Accent.g, Accent.b, 0.6f), 1.5f, radius);
        }

        public static void Bar(Rect r, float frac, Color fill, Color back)
        {
            Rect(r, back);
            Rect(new Rect(r.x, r.y, r.width * Mathf.Clamp01(frac), r.height), fill);
        }

        // One label style, set afresh for each text: every caller draws with it at once.
        static GUIStyle style;
        static GUIStyle Style(int size, Color c, TextAnchor a, FontStyle f, bool wrap = false)
        {
            if (style == null) style = new GUIStyle(GUI.skin.label) { richText = true };
            style.fontSize = size; style.alignment = a; style.fontStyle = f; style.wordWrap = wrap;
            style.normal.textColor = c;
            return style;
        }

        /// <summary>A text; weight 2 and up draws it bold.</summary>
        public static void Text(Rect r, string text, int size, Color c, TextAnchor a = TextAnchor.UpperLeft, int weight = 1)
        {
            GUI.Label(r, text, Style(size, c, a, weight >= 2 ? FontStyle.Bold : FontStyle.Normal));
        }

        public static void Text(Rect r, string text, int size)
        {
            Text(r, text, size, Color.white);
        }

        public static void Text(Rect r, string text, int size, Color c, TextAnchor a, FontStyle f)
        {
            GUI.Label(r, text, Style(size, c, a, f));
        }

        /// <summary>Wrapped text.</summary>
        public static void Para(Rect r, string text, int size, Color c)
        {
            GUI.Label(r, text, Style(size, c, TextAnchor.UpperLeft, FontStyle.Normal, true));
        }

        /// <summary>
        /// A one-line text whose font shrinks until it fits the rect's width (down to half the
        /// size, at least 8). Returns the size used.
        /// </summary>
        public static int TextFit(Rect r, string text, int size, Color c, TextAnchor a = TextAnchor.UpperLeft, int weight = 1)
        {
            var s = Style(size, c, a, weight >= 2 ? FontStyle.Bold : FontStyle.Normal);
            int min = Mathf.Max(8, size / 2);
            var content = new GUIContent(text);
            while (s.fontSize > min && s.CalcSize(content).x > r.width) s.fontSize--;
            GUI.Label(r, text, s);
            return s.fontSize;
        }

        /// <summary>A button over a rounded fill; selected or hovered ones are lighter. Clicks click.</summary>
        public static bool Button(Rect r, string label, Color bg, int size, bool selected = false)
        {
            bool hover = Event.current != null && r.Contains(Event.current.mousePosition);
            Color fill = selected ? Color.Lerp(bg, Color.white, 0.25f) : hover ? Color.Lerp(bg, Color.white, 0.12f) : bg;
            RoundRect(r, fill, 10f);
            if (selected) RoundFrame(r, new Color(1f, 1f, 1f, 0.7f), 2f, 10f);
            var s = Style(size, Color.white, TextAnchor.MiddleCenter, FontStyle.Bold);
            if (!GUI.Button(r, label, s)) return false;
            Sfx.Play(Snd.Click, 0.5f, 1f, 0.05f);
            return true;
        }

        /// <summary>A text field of at most maxLength characters; password ones show dots.</summary>
        public static string Field(Rect r, string text, int maxLength, bool password, string name)
        {
            RoundRect(r, new Color(0f, 0f, 0f, 0.45f), 8f);
            RoundFrame(r, new Color(1f, 1f, 1f, 0.25f), 1f, 8f);
            var s = new GUIStyle(GUI.skin.textField) { fontSize = 20, alignment = TextAnchor.MiddleLeft, padding = new RectOffset(12, 12, 0, 0) };
            s.normal.textColor = Color.white;
            if (password) return GUI.PasswordField(r, text ?? "", '•', maxLength, s);
            return GUI.TextField(r, text ?? "", maxLength, s);
        }

        /// <summary>A small key cap with its key's name.</summary>
        public static void KeyCap(Rect r, string key)
        {
            RoundRect(r, new Color(0.92f, 0.92f, 0.95f, 0.95f), 4f);
            Text(r, key, Mathf.Max(9, Mathf.RoundToInt(r.height * 0.6f)), new Color(0.1f, 0.1f, 0.14f), TextAnchor.MiddleCenter, 2);
        }

        /// <summary>An amount of gold: a coin and the number.</summary>
        public static void Gold(Rect r, int amount, int size, TextAnchor a)
        {
            float d = size * 0.9f;
            RoundRect(new Rect(r.x, r.y + (r.height - d) / 2f, d, d), Accent, d / 2f);
            Text(new Rect(r.x + d + 8f, r.y, r.width - d - 8f, r.height), amount.ToString("N0"), size, Accent, a, 2);
        }
    }
}
