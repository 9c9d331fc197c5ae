using UnityEngine;

namespace SelvaNex
{
    /// <summary>The small icons of the maps and cards: a glyph centred in its rect.</summary>
    public static class MapIcons
    {
        public static void Glyph(Rect r, string icon, Color c)
        {
            Gui.Text(r, icon, Mathf.Max(8, Mathf.RoundToInt(r.height)), c, TextAnchor.MiddleCenter, 2);
        }
    }
}
