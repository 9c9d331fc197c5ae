/*
 * Draws short-lived particle feedback above fighters and on the ground. HealMark and BuffMark
 * first pass Throttle, so each fighter and kind gets at most one glyph per gap. They then take a
 * per-frame Slot and turn it into a SideOffset so that same-frame glyphs do not overlap. Glyph
 * emits one Fx.Mote per '#' cell of a 7x7 pattern. AreaGlow throttles on a quantized position and
 * radius in the same lastShown map before Ripples draws rings through Fx.Ring. Recorded runs an
 * action while NetSync.worldRec is raised.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Cosmetic support feedback: pixel glyphs above fighters for heals and buffs, and ground ripples for support areas.
    /// </summary>
    public static class SupportFx
    {
        static readonly string[] HealPat =
        {
            "..###..",
            "..###..",
            "#######",
            "#######",
            "#######",
            "..###..",
            "..###..",
        };
        static readonly Dictionary<Fighter.BuffStat, string[]> Pats = new Dictionary<Fighter.BuffStat, string[]>
        {
            { Fighter.BuffStat.Damage, new[] { "...#...", "..###..", "..###..", "..###..", "#######", "...#...", "..###.." } },
            { Fighter.BuffStat.Defense, new[] { "#######", "#######", "##...##", "#######", ".#####.", "..###..", "...#..." } },
            { Fighter.BuffStat.Move, new[] { "...#...", "..###..", ".##.##.", "##.#.##", "..###..", ".##.##.", "##...##" } },
            { Fighter.BuffStat.Lifesteal, new[] { "...#...", "..###..", ".#####.", "#######", "#######", ".#####.", "..###.." } },
            { Fighter.BuffStat.Haste, new[] { "....##.", "...##..", "..##...", ".######", "...##..", "..##...", ".##...." } },
            { Fighter.BuffStat.Crit, new[] { "#..#..#", ".#.#.#.", "..###..", "#######", "..###..", ".#.#.#.", "#..#..#" } },
            { Fighter.BuffStat.Skill, new[] { "...#...", "..#.#..", ".#.#.#.", "#.###.#", ".#.#.#.", "..#.#..", "...#..." } },
            { Fighter.BuffStat.Cdr, new[] { "#######", ".#####.", "..###..", "...#...", "..###..", ".#####.", "#######" } },
            { Fighter.BuffStat.Luck, new[] { ".##.##.", "#######", ".#####.", "#######", ".##.##.", "...#...", "...#..." } },
            { Fighter.BuffStat.Exp, new[] { "...#...", "...#...", "#######", ".#####.", "..###..", ".##.##.", "##...##" } },
        };
        static readonly string[] DebuffPat =
        {
            "#.....#",
            ".#...#.",
            "..#.#..",
            "...#...",
            "..#.#..",
            ".#...#.",
            "#.....#",
        };

        // at most one glyph per (target, kind) within the gap
        static readonly Dictionary<long, float> lastShown = new Dictionary<long, float>();
        // glyphs spawned on the same fighter in the same frame are spread sideways
        static readonly Dictionary<Fighter, int> perFrame = new Dictionary<Fighter, int>();
        static int frame = -1;

        static bool Throttle(Fighter f, int key, float gap)
        {
            // Identity hash shifted left 8 bits, XORed with the kind key; e.g. hash 5, key 200
            // gives 1480.
            var k = ((long)RuntimeHelpers.GetHashCode(f) << 8) ^ (uint)key;
            // A throttled call leaves the stored time unchanged, so the gap counts from the last
            // glyph actually shown.
            if (lastShown.TryGetValue(k, out var last) && Time.time - last < gap) return false;
            lastShown[k] = Time.time;
            // Clearing the whole map also resets AreaGlow entries, which share it.
            if (lastShown.Count > 400) lastShown.Clear();
            return true;
        }
        static int Slot(Fighter f)
        {
            // The counts reset on the first call of each new frame, so slots restart at 0 every
            // frame.
            if (Time.frameCount != frame) { frame = Time.frameCount; perFrame.Clear(); }
            // Returns the count before incrementing: the first call for a fighter gets 0, the next
            // 1, and so on.
            perFrame.TryGetValue(f, out var n); perFrame[f] = n + 1; return n;
        }
        /// <summary>
        /// Height of the fighter's cc plus 0.55, or 2.4 when there is none.
        /// </summary>
        static float HeadY(Fighter f) => f.cc != null ? f.cc.height + 0.55f : 2.4f;

        public static void Glyph(Vector3 center, string[] pat, Color c, float px = 0.1f, float life = 1.3f)
        {
            // pixel columns follow the camera's horizontal right so the glyph faces the camera
            var cam = Camera.main;
            // Flattened onto the ground plane so the glyph stays upright.
            Vector3 right = cam != null ? Vector3.ProjectOnPlane(cam.transform.right, Vector3.up).normalized : Vector3.right;
            // A camera looking straight down or up projects to nearly zero, so world right is used
            // instead.
            if (right.sqrMagnitude < 0.01f) right = Vector3.right;
            int H = pat.Length, W = pat[0].Length;
            Color bright = Color.Lerp(c, Color.white, 0.35f);
            for (int r = 0; r < H; r++)
                for (int q = 0; q < W; q++)
                {
                    if (pat[r][q] != '#') continue;
                    // Cells are centred on center; with W = H = 7 and px 0.1, column 0 sits 0.3
                    // left and row 0 sits 0.3 up. Each mote drifts up, fades from the brightened
                    // colour to c, and is 5% wider than px so neighbours touch.
                    Fx.Mote(center + right * ((q - (W - 1) / 2f) * px) + Vector3.up * (((H - 1) / 2f - r) * px),
                            Vector3.up * 0.45f, bright, c, px * 1.05f, life, 0f);
                }
        }
        public static void HealMark(Fighter f, Color c)
        {
            // Heals use kind 200, away from the BuffStat values BuffMark uses.
            if (f == null || !Throttle(f, 200, 1.2f)) return;
            int s = Slot(f);
            Glyph(f.transform.position + Vector3.up * HeadY(f) + SideOffset(s), HealPat, c);
        }
        public static void BuffMark(Fighter f, Fighter.BuffStat stat, float value)
        {
            // A negative value adds 50 to the key, so a debuff and a buff of the same stat
            // throttle separately.
            if (f == null || !Throttle(f, (int)stat + (value < 0 ? 50 : 0), 1.5f)) return;
            int s = Slot(f);
            // Any debuff uses the shared cross pattern; a stat with no pattern falls back to
            // HealPat.
            string[] pat = value < 0 ? DebuffPat : (Pats.TryGetValue(stat, out var p) ? p : HealPat);
            Glyph(f.transform.position + Vector3.up * HeadY(f) + SideOffset(s), pat, Fighter.StatColor(stat, value < 0));
        }
        static Vector3 SideOffset(int slot)
        {
            if (slot == 0) return Vector3.zero;
            var cam = Camera.main;
            Vector3 right = cam != null ? Vector3.ProjectOnPlane(cam.transform.right, Vector3.up).normalized : Vector3.right;
            // Slots alternate right and left in growing steps: 1 is right 0.85, 2 is left 0.85, 3
            // is right 1.7, each step 0.12 higher.
            int k = (slot + 1) / 2;
            float side = slot % 2 == 1 ? 1 : -1;
            return right * (side * k * 0.85f) + Vector3.up * (k * 0.12f);
        }
        /// <summary>Soft support zone on the ground, throttled per position and radius.</summary>
        public static void AreaGlow(Vector3 center, float radius, Color c)
        {
            // x and z rounded to 0.5 units and radius to 0.1 units; e.g. center (3.2, y, 1.1),
            // radius 4 gives 6, 2 and 40.
            long k = ((long)Mathf.RoundToInt(center.x * 2) << 32) ^ (uint)Mathf.RoundToInt(center.z * 2) ^ ((long)Mathf.RoundToInt(radius * 10) << 20);
            if (lastShown.TryGetValue(k, out var last) && Time.time - last < 1f) return;
            lastShown[k] = Time.time;
            Ripples(center, radius, c);
        }
        /// <summary>Outline ring at the radius plus expanding waves from the center.</summary>
        public static void Ripples(Vector3 center, float radius, Color c, int waves = 3, float life = 1.2f)
        {
            // Radii below 0.5 draw nothing.
            if (radius < 0.5f) return;
            Color bright = Color.Lerp(c, Color.white, 0.25f);
            // About 6 segments per unit of radius, clamped to 20..80; radius 5 gives 30.
            int seg = Mathf.Clamp(Mathf.RoundToInt(radius * 6), 20, 80);
            Fx.Ring(center, radius, c, seg, 0f, 0.04f, 0.06f, life * 0.9f);
            for (int w = 0; w < waves; w++)
            {
                // Later waves last longer but target smaller radii. With life 1.2, the durations
                // are 0.66, 1.02 and 1.38 and the radii 0.95, 0.83 and 0.71 of the radius.
                float d = life * (0.55f + w * 0.3f);
                float rr = radius * (0.95f - w * 0.12f);
                // Growth rises with rr and falls with d; radius 4, wave 0 gives rr 3.8, d 0.66 and
                // g about 11.8.
                float g = rr * 2.5f / (1 - Mathf.Exp(-2.5f * d));
                int waveSeg = Mathf.Clamp(Mathf.RoundToInt(rr * 6), 16, 72);
                // Every wave starts from radius 0.3 at the center.
                Fx.Ring(center, 0.3f, bright, waveSeg, g, 0.05f, 0.07f, d);
            }
        }

        public static void Recorded(System.Action a)
        {
            // WorldOn is read once so the decrement always matches the increment, even if the flag
            // changes inside a, and the finally block restores the counter on exceptions.
            bool set = NetSync.WorldOn;
            if (set) NetSync.worldRec++;
            try { a(); }
            finally { if (set) NetSync.worldRec--; }
        }
    }
}
