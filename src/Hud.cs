using UnityEngine;

namespace SelvaNex
{
    /// <summary>HUD pieces drawn over the world: the floating texts and the skill squares with their tips.</summary>
    public static class Hud
    {
        /// <summary>While true, tips are queued in Deferred to be drawn last, over the rest of the HUD.</summary>
        public static bool DeferTips;
        public static System.Action Deferred;

        /// <summary>Floating texts (Fx.Text) over their world points, rising and fading out.</summary>
        public static void DrawPopups(Camera cam)
        {
            float now = Time.time;
            for (int i = Fx.Popups.Count - 1; i >= 0; i--)
            {
                var p = Fx.Popups[i];
                float age = now - p.born;
                if (age >= p.life || age < 0f) { Fx.Popups.RemoveAt(i); continue; }
                if (cam == null) continue;
                Vector3 sp = cam.WorldToScreenPoint(p.pos + Vector3.up * (age * 0.8f));
                if (sp.z <= 0f) continue;
                float x = sp.x / Gui.Scale, y = (Screen.height - sp.y) / Gui.Scale;
                float a = Mathf.Clamp01((p.life - age) / (p.life * 0.3f)) * p.color.a;
                int size = Mathf.Max(10, Mathf.RoundToInt(30f * p.size));
                Gui.Text(new Rect(x - 300f, y - size, 600f, size * 1.5f), p.text, size, new Color(p.color.r, p.color.g, p.color.b, a), TextAnchor.MiddleCenter, 2);
            }
        }

        /// <summary>Skill 1, skill 2 and the ultimate as squares centred on cx at y, with cooldowns, keys and tips.</summary>
        public static void DrawSkillSquares(Fighter f, float cx, float y)
        {
            var w = f != null ? f.weapon : null;
            if (w == null || w.skills == null) return;
            const float size = 64f, gap = 12f;
            string[] keys = { "Q", "E", "R" };
            float x0 = cx - (size * 3f + gap * 2f) / 2f;
            for (int k = 0; k < 3; k++)
            {
                var s = w.skills[k + 1];
                if (s == null) continue;
                Rect r = new Rect(x0 + k * (size + gap), y, size, size);
                bool ult = k == 2;
                Color col = ult ? Gui.Accent : w.FxColor;
                Gui.GlassInset(r, 10f);
                var icon = SkillIcons.Get(s.name, col);
                if (icon != null) GUI.DrawTexture(new Rect(r.x + 8f, r.y + 8f, size - 16f, size - 16f), icon, ScaleMode.ScaleToFit, true);
                // the dark cover shrinks from the top as the skill comes back; the ultimate fills with charge
                float left = ult ? 1f - Mathf.Clamp01(w.ultCharge) : (s.cd > 0f ? Mathf.Clamp01(w.cooldown[k] / s.cd) : 0f);
                if (left > 0f)
                {
                    Gui.Rect(new Rect(r.x, r.yMax - size * left, size, size * left), new Color(0f, 0f, 0f, 0.6f));
                    string t = ult ? Mathf.FloorToInt(w.ultCharge * 100f) + "%" : Mathf.CeilToInt(w.cooldown[k]).ToString();
                    Gui.Text(r, t, 20, Color.white, TextAnchor.MiddleCenter, 2);
                }
                else Gui.RoundFrame(r, new Color(col.r, col.g, col.b, 0.9f), 2f, 10f);
                Gui.KeyCap(new Rect(r.x - 4f, r.yMax - 16f, 20f, 20f), keys[k]);
                if (Event.current != null && r.Contains(Event.current.mousePosition))
                {
                    Rect tip = new Rect(Mathf.Clamp(r.center.x - 170f, 10f, Gui.W - 350f), r.y - 110f, 340f, 100f);
                    string name = s.name, desc = s.desc;
                    System.Action draw = () =>
                    {
                        Gui.GlassPanel(tip, 12f);
                        Gui.TextFit(new Rect(tip.x + 14f, tip.y + 10f, tip.width - 28f, 26f), name, 18, col, TextAnchor.UpperLeft, 2);
                        Gui.Para(new Rect(tip.x + 14f, tip.y + 40f, tip.width - 28f, 56f), desc, 14, new Color(1f, 1f, 1f, 0.8f));
                    };
                    if (DeferTips) Deferred += draw; else draw();
                }
            }
        }
    }
}
