/*
 * Shows ground warnings of coming attacks. Circle, Cone and Line fill in the Danger colour and
 * sharing, then call Spawn. Spawn drops tiny or brief telegraphs, raises OnSpawn when sharing, and
 * builds a GameObject whose TelegraphFx draws the shape. Ground and Mat are helpers for a clamped
 * ground height and a lazily built shared material.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    public static class Telegraph
    {
        public enum Shape : byte { Circle, Cone, Line }

        public static readonly Color Danger = new Color(1f, 0.16f, 0.1f);
        public static readonly Color Heavy = new Color(1f, 0.05f, 0.35f);
        public static readonly Color Soft = new Color(1f, 0.72f, 0.3f, 0.42f);

        public static void Circle(Vector3 center, float radius, float seconds, Color? c = null, Fighter src = null)
            => Spawn(Shape.Circle, center, Vector3.forward, radius, 0, seconds, c ?? Danger, src, share: true);
        /// <summary>
        /// For cones a is the range and b the full angle in degrees; for lines they are length and
        /// width; circles pass radius and 0.
        /// </summary>
        public static void Cone(Vector3 origin, Vector3 dir, float range, float angleDeg, float seconds, Color? c = null, Fighter src = null)
            => Spawn(Shape.Cone, origin, dir, range, angleDeg, seconds, c ?? Danger, src, share: true);
        public static void Line(Vector3 origin, Vector3 dir, float length, float width, float seconds, Color? c = null, Fighter src = null)
            => Spawn(Shape.Line, origin, dir, length, width, seconds, c ?? Danger, src, share: true);

        public static Action<Shape, Vector3, Vector3, float, float, float, Color, Fighter> OnSpawn;

        /// <summary>
        /// With share false the shape is drawn without notifying OnSpawn subscribers.
        /// </summary>
        public static void Spawn(Shape s, Vector3 p, Vector3 dir, float a, float b, float seconds, Color c, Fighter src, bool share)
        {
            // too short or too small telegraphs are skipped
            if (seconds <= 0.02f || a <= 0.05f) return;
            if (share) OnSpawn?.Invoke(s, p, dir, a, b, seconds, c, src);
            var go = new GameObject("Telegraph");
            go.AddComponent<TelegraphFx>().Init(s, p, dir, a, b, seconds, c);
        }
        // without a ground lookup, or when the ground is far from the fallback height, the fallback is used
        internal static float Ground(float x, float z, float fallback)
        {
            var g = GameBounds.GroundAt;
            if (g == null) return fallback;
            float gy = g(x, z);
            // Fallback 10 with ground at 12 returns 12; ground at 14, or NaN, returns 10.
            return !float.IsNaN(gy) && Mathf.Abs(gy - fallback) <= 3.5f ? gy : fallback;
        }
        static Material mat;
        internal static Material Mat
        {
            get
            {
                if (mat == null)
                {
                    // Falls back to the built-in sprite shader when the named one is absent from
                    // Resources.
                    var sh = Resources.Load<Shader>("RennemexTelegraph");
                    if (sh == null) sh = Shader.Find("Sprites/Default");
                    // Queue 2990 draws just before Unity's default transparent queue of 3000. The
                    // material is shared by every telegraph and rebuilt if it has been destroyed.
                    mat = new Material(sh) { renderQueue = 2990 };
                }
                return mat;
            }
        }
    }
}
