/*
 * Draws a dimmed, centred options panel whenever Open is set, with one row for the effects volume,
 * one for the music volume, and a close button. Each row reads the current Sfx value and shows it
 * rounded to a step of 10%. A click writes the new value into Sfx and saves it at once. Closing
 * clears Open and saves again.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>The options panel: sound effects and music volumes, in steps of 10%.</summary>
    public static class Options
    {
        public static bool Open;

        public static void Draw()
        {
            if (!Open) return;
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.5f));
            Rect p = new Rect(Gui.W / 2f - 300f, Gui.H / 2f - 170f, 600f, 340f);
            Gui.GlassPanel(p);
            Gui.Text(new Rect(p.x, p.y + 20f, p.width, 44f), "OPÇÕES", 32, Gui.Accent, TextAnchor.MiddleCenter, 2);
            Sfx.sfxVolume = Volume(new Rect(p.x + 40f, p.y + 90f, p.width - 80f, 50f), "Efeitos sonoros", Sfx.sfxVolume);
            Sfx.musicVolume = Volume(new Rect(p.x + 40f, p.y + 160f, p.width - 80f, 50f), "Música", Sfx.musicVolume);
            // SaveVolumes also clamps both values and applies the music volume to the playing
            // source.
            if (Gui.Button(new Rect(p.x + p.width / 2f - 110f, p.yMax - 76f, 220f, 52f), "FECHAR", Gui.PanelLight, 20))
            {
                Open = false;
                Sfx.SaveVolumes();
            }
        }

        /// <summary>One volume row: its name, - and + buttons and the percentage; changes apply at once.</summary>
        static float Volume(Rect r, string label, float v)
        {
            Gui.Text(new Rect(r.x, r.y, 240f, r.height), label, 20, Color.white, TextAnchor.MiddleLeft, 1);
            // The stored value is clamped first and rounded to a step, so 0.84 shows as 80% and
            // 1.3 shows as 100%.
            int pct = Mathf.RoundToInt(Mathf.Clamp01(v) * 10f) * 10;
            int was = pct;
            if (Gui.Button(new Rect(r.xMax - 230f, r.y, 60f, r.height), "-", Gui.PanelLight, 24)) pct = Mathf.Max(0, pct - 10);
            Gui.Text(new Rect(r.xMax - 165f, r.y, 100f, r.height), pct + "%", 22, Gui.Accent, TextAnchor.MiddleCenter, 2);
            if (Gui.Button(new Rect(r.xMax - 60f, r.y, 60f, r.height), "+", Gui.PanelLight, 24)) pct = Mathf.Min(100, pct + 10);
            // With no click, the stored value comes back unrounded, so 0.84 stays 0.84 even though
            // the row shows 80%.
            if (pct == was) return v;
            // Clicking + on 0.84 moves pct from 80 to 90, so nv becomes 0.9.
            float nv = pct / 100f;
            // The label decides which field is written; any label other than "Música" writes the
            // effects volume.
            if (label == "Música") Sfx.musicVolume = nv; else Sfx.sfxVolume = nv;
            Sfx.SaveVolumes();
            return nv;
        }
    }
}
