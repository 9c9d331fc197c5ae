/*
 * Builds the arena's pre-match screen and hands its choices to the match. Open creates a fresh
 * object carrying this component and seeds player 1's weapon from the profile's favourite. OnGUI
 * then redraws the panel every frame. The picks live in the instance fields between frames.
 * "Lutar" saves the favourite weapon, starts the match through MatchManager.Begin with a
 * MatchConfig, and destroys the menu. "Voltar" destroys the menu and runs onBack.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// The arena's menu, reached through the sky realm's portal: the mode (the local ones), the
    /// player's weapon (and the second local player's, with its keys) and the bots' difficulty;
    /// "Lutar" keeps the player's weapon and starts the match, "Voltar" goes back.
    /// </summary>
    public class ArenaMenu : MonoBehaviour
    {
        /// <summary>
        /// Modes and ModeNames are parallel arrays indexed by modeIndex, so they must keep the same
        /// length and order.
        /// </summary>
        static readonly MatchMode[] Modes = { MatchMode.Duel1v1Local, MatchMode.Team2v2Bot, MatchMode.Team2v2Local };
        static readonly string[] ModeNames = { "Duelo 1x1 local", "2x2 contra bots", "2x2 local" };
        static readonly string[] Levels = { "Fácil", "Normal", "Difícil", "Mestre" };

        /// <summary>Back to the slot list (from the menu, or from the match's results).</summary>
        public System.Action onBack;
        /// <summary>
        /// Defaults: mode 1 is the 2x2 against bots, difficulty 1 is "Normal", and player 2 starts
        /// on weapon 1. Open overwrites weapon with the profile's favourite.
        /// </summary>
        int modeIndex = 1, weapon, weapon2 = 1, difficulty = 1;

        public static ArenaMenu Open(System.Action onBack)
        {
            var m = new GameObject("ArenaMenu").AddComponent<ArenaMenu>();
            m.onBack = onBack;
            m.weapon = Profile.Current.favoriteWeapon;
            return m;
        }

        void OnGUI()
        {
            Gui.Begin();
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.4f));
            Gui.Text(new Rect(0, 90, Gui.W, 80), "Modo Arena", 60, Gui.Electric, TextAnchor.MiddleCenter, 3);
            Rect p = new Rect(Gui.W / 2f - 300, 180, 600, 716);
            Gui.GlassPanel(p, 18);
            float x = p.x + 40, w = p.width - 80, y = p.y + 30;

            Gui.Text(new Rect(x, y, w, 24), "Modo", 16, Gui.GlassSub);
            // Each mode button sits 56 px below the previous one. The picked mode is drawn
            // highlighted, and a click makes it the pick.
            for (int i = 0; i < Modes.Length; i++)
                if (Gui.Button(new Rect(x, y + 28 + i * 56, w, 48), ModeNames[i], i == modeIndex ? Gui.Accent * 0.8f : Gui.PanelLight, 20, i == modeIndex)) modeIndex = i;

            // 210 px clears the label and the three mode rows (28 + 3 × 56 = 196).
            y += 210;
            Gui.Text(new Rect(x, y, w, 24), WorldMode.MyName, 16, Gui.GlassSub);
            Gui.Text(new Rect(x, y, w, 24), "WASD, mouse, Q / E / R, Shift, Espaço", 14, Gui.GlassSub, TextAnchor.MiddleRight);
            weapon = WeaponRow(x, y + 28, w, weapon, true);
            y += 96;
            // A throwaway MatchConfig is built only to ask whether the picked mode has a second
            // local player. The y step after this block runs either way, so the difficulty row
            // never moves.
            if (new MatchConfig { mode = Modes[modeIndex] }.HasP2)
            {
                Gui.Text(new Rect(x, y, w, 24), "Jogador 2", 16, Gui.GlassSub);
                Gui.Text(new Rect(x, y, w, 24), "setas, Ctrl dir., vírgula / ponto / barra, Shift dir., Enter", 14, Gui.GlassSub, TextAnchor.MiddleRight);
                weapon2 = WeaponRow(x, y + 28, w, weapon2, false);
            }

            y += 96;
            Gui.Text(new Rect(x, y, w, 24), "Dificuldade dos bots", 16, Gui.GlassSub);
            // Four buttons share the width minus three 6 px gaps. For example, w = 520 gives (520
            // − 18) / 4 = 125.5 px each.
            float bw = (w - 18) / Levels.Length;
            for (int i = 0; i < Levels.Length; i++)
                if (Gui.Button(new Rect(x + i * (bw + 6), y + 28, bw, 44), Levels[i], i == difficulty ? Gui.Accent * 0.8f : Gui.PanelLight, 18, i == difficulty)) difficulty = i;

            // The favourite weapon is stored before the match begins. onBack goes to the match so
            // its results screen can return to the slot list.
            if (Gui.Button(new Rect(x, p.yMax - 150, w, 60), "Lutar", Gui.Accent * 0.8f, 24))
            {
                Profile.Current.favoriteWeapon = weapon;
                Profile.Save();
                MatchManager.Begin(new MatchConfig { mode = Modes[modeIndex], p1Weapon = weapon, p2Weapon = weapon2, botDifficulty = difficulty }, onBack);
                Destroy(gameObject);
            }
            if (Gui.Button(new Rect(x, p.yMax - 76, w, 48), "Voltar", Gui.PanelLight, 18))
            {
                Destroy(gameObject);
                onBack?.Invoke();
            }
        }

        /// <summary>"<", the weapon (with the player's mastery of it) and ">"; returns the pick.</summary>
        static int WeaponRow(float x, float y, float w, int weapon, bool mastery)
        {
            int n = WeaponRegistry.Names.Length;
            // Adding n before subtracting keeps the index non-negative. With n = 5, weapon 0 steps
            // back to 4.
            if (Gui.Button(new Rect(x, y, 56, 48), "<", Gui.PanelLight, 22)) weapon = (weapon + n - 1) % n;
            // Mastery is shown only on player 1's row, because it is read from the current
            // profile.
            string m = mastery ? "  (maestria " + Profile.Current.MasteryLevel(weapon) + ")" : "";
            Gui.Text(new Rect(x + 60, y, w - 120, 48), WeaponRegistry.Names[weapon] + m, 20, Color.white, TextAnchor.MiddleCenter, 2);
            if (Gui.Button(new Rect(x + w - 56, y, 56, 48), ">", Gui.PanelLight, 22)) weapon = (weapon + 1) % n;
            return weapon;
        }
    }
}
