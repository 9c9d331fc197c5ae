using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// The small named icons of the maps and cards ("sword", "heart", "shrine"...). The art is
    /// missing: each one is drawn as a plain placeholder mark in its colour.
    /// </summary>
    public static class MapIcons
    {
        public static void Glyph(Rect r, string icon, Color c)
        {
            Gui.RoundRect(r, c, r.height / 2f);
        }
    }
}
