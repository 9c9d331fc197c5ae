/*
 * Builds a one-off voxel forest scene at a fixed point and spawns ambient motes over it each
 * frame. Show creates the single instance on first request and afterwards only switches its active
 * state. Build lays out terrain, props and trees through Cube, which only records boxes in a
 * shared list; the tree helpers add to the same list, and the whole list is then passed to
 * WorldGen.BuildBoxMesh in one call and cleared. A fixed-seed System.Random drives all placement,
 * so the layout is the same every time, while Update uses UnityEngine.Random for the motes.
 */
using System.Collections.Generic;
using UnityEngine;
namespace SelvaNex
{
    public class LoginScenery : MonoBehaviour
    {
        public static readonly Vector3 Origin = new Vector3(900f, 0f, 900f);
        /// <summary>
        /// Sits 4 units in front of Origin and just above it, over the centre of the stone ring and
        /// slab that Build places at local (0, *, 4).
        /// </summary>
        public static Vector3 Spot => Origin + new Vector3(0f, 0.02f, 4f);
        public static void Show(bool on)
        {
            // The scene is built only once; later calls just toggle it, and Show(false) before any
            // Show(true) does nothing.
            if (on && inst == null)
            {
                inst = new GameObject("LoginScenery").AddComponent<LoginScenery>();
                inst.transform.position = Origin;
                inst.Build();
            }
            if (inst != null && inst.gameObject.activeSelf != on) { inst.gameObject.SetActive(on); }
        }
        static LoginScenery inst;
        System.Random rng;
        static Color C(string h) => VoxelFactory.Hex(h);
        /// <summary>
        /// Scales all three channels by one random factor in [1 - amt/2, 1 + amt/2), e.g. amt 0.12
        /// gives 0.94 to 1.06, then clamps each to 0..1; alpha comes out as 1.
        /// </summary>
        Color Vary(Color c, float amt)
        {
            float k = 1f + ((float)rng.NextDouble() - 0.5f) * amt;
            return new Color(Mathf.Clamp01(c.r * k), Mathf.Clamp01(c.g * k), Mathf.Clamp01(c.b * k));
        }
        readonly List<WorldGen.Box> boxes = new List<WorldGen.Box>();
        /// <summary>
        /// Converts a centre and size to min/max corners, e.g. centre (0, 0.05, 4) with size (1.4,
        /// 0.1, 1.4) gives min (-0.7, 0, 3.3) and max (0.7, 0.1, 4.7).
        /// </summary>
        void Cube(Vector3 local, Vector3 size, Color c, bool glow = false, bool shadows = true)
        {
            boxes.Add(new WorldGen.Box { min = local - size / 2f, max = local + size / 2f, col = c, glow = glow });
        }
        void Build()
        {
            // Fixed seed: every rng draw below is taken in a set order, so adding, removing or
            // reordering a draw shifts every later placement and colour.
            rng = new System.Random(77);
            var grass = C("3c7432");
            // Near grid of 2-unit tiles, 31 columns by 35 rows.
            for (int x = -30; x <= 30; x += 2)
                for (int z = -8; z <= 60; z += 2)
                {
                    // Base height 0.25 ± 0.25 from noise, plus a rise past z = 40, reaching +1.6
                    // at z = 60; the tile below spans from y -0.5 up to this height.
                    float hill = 0.25f + (Mathf.PerlinNoise(x * 0.08f + 3f, z * 0.08f) - 0.5f) * 0.5f
                        + (z > 40 ? Mathf.Min(z - 40, 20) * 0.08f : 0f);
                    // Tiles within 1.6 of a sine line wandering around x = 7 (for z > 8) become a
                    // stream: a bed from y -0.4 to -0.1 and a thin glowing water surface from -0.1
                    // to -0.06.
                    if (Mathf.Abs(x - 7f - Mathf.Sin(z * 0.18f) * 3f) < 1.6f && z > 8)
                    {
                        Cube(new Vector3(x, -0.25f, z), new Vector3(2f, 0.3f, 2f), C("4a3a2a"), false, false);
                        Cube(new Vector3(x, -0.08f, z), new Vector3(2f, 0.04f, 2f), new Color(0.55f, 0.85f, 1f), true, false);
                    }
                    else
                    {
                        Cube(new Vector3(x, hill / 2f - 0.25f, z), new Vector3(2f, hill + 0.5f, 2f),
                            Vary(Color.Lerp(grass, C("557f30"), Mathf.PerlinNoise(x * 0.15f, z * 0.15f)), 0.12f), false, true);
                    }
                }
            // Nine stones evenly spaced on a 1.4-unit circle around the central slab at (0, 4).
            for (int i = 0; i < 9; i++)
            {
                float a = i / 9f * Mathf.PI * 2f;
                Cube(new Vector3(Mathf.Cos(a) * 1.4f, 0.03f, 4f + Mathf.Sin(a) * 1.4f), new Vector3(0.9f, 0.12f, 0.9f), Vary(C("6b4a2c"), 0.15f));
            }
            Cube(new Vector3(0f, 0.05f, 4f), new Vector3(1.4f, 0.1f, 1.4f), C("7a5a36"), false, true);
            var flowers = new[] { "ffd34d", "ff8cc6", "ffffff", "8ad8ff", "ff7a5a", "c89bff" };
            // 220 attempts, not 220 plants: samples inside the 5-by-5 square around the slab are
            // skipped; 55% become a stem with a coloured head, the rest a grass blade 0.35 to 0.65
            // tall.
            for (int i = 0; i < 220; i++)
            {
                float x = (float)rng.NextDouble() * 50f - 25f, z = (float)rng.NextDouble() * 40f - 4f;
                if (Mathf.Abs(x) < 2.5f && Mathf.Abs(z - 4f) < 2.5f) continue;
                if (rng.NextDouble() < 0.55)
                {
                    Cube(new Vector3(x, 0.32f, z), new Vector3(0.06f, 0.3f, 0.06f), C("2e5a2a"), false, false);
                    Cube(new Vector3(x, 0.5f, z), new Vector3(0.16f, 0.12f, 0.16f), C(flowers[rng.Next(flowers.Length)]));
                }
                else Cube(new Vector3(x, 0.3f, z), new Vector3(0.12f, 0.35f + (float)rng.NextDouble() * 0.3f, 0.12f), Vary(C("325f33"), 0.3f), false, false);
            }
            // 26 attempts at rocks or mushrooms, skipping the area just in front of the origin;
            // mushroom caps are red or cyan and glow 30% of the time.
            for (int i = 0; i < 26; i++)
            {
                float x = (float)rng.NextDouble() * 44f - 22f, z = (float)rng.NextDouble() * 34f;
                if (Mathf.Abs(x) < 3f && z < 8f) continue;
                if (rng.NextDouble() < 0.5) Cube(new Vector3(x, 0.25f, z), new Vector3(0.6f + (float)rng.NextDouble(), 0.5f, 0.7f), Vary(C("848c9a"), 0.2f), false, true);
                else
                {
                    Cube(new Vector3(x, 0.25f, z), new Vector3(0.12f, 0.3f, 0.12f), C("f2ece0"), false, false);
                    Cube(new Vector3(x, 0.45f, z), new Vector3(0.4f, 0.15f, 0.4f), rng.NextDouble() < 0.5 ? C("e8433f") : C("63e6ff"), rng.NextDouble() < 0.3);
                }
            }
            // Even indices place trees on the left, odd on the right, 6 to 26 units out; a tree
            // within 3 units of x = 7 is pushed 4 further out, e.g. x = 8 becomes 12, which can
            // only happen on the right side.
            for (int i = 0; i < 46; i++)
            {
                float side = i % 2 == 0 ? -1f : 1f;
                float x = side * (6f + (float)rng.NextDouble() * 20f), z = 2f + (float)rng.NextDouble() * 44f;
                if (Mathf.Abs(x - 7f) < 3f) x += 4f * side;
                if (rng.NextDouble() < 0.5) Oak(new Vector3(x, 0f, z), 0.8f + (float)rng.NextDouble() * 0.6f);
                else Pine(new Vector3(x, 0f, z), 0.8f + (float)rng.NextDouble() * 0.7f);
            }
            // Far backdrop of 4-unit tiles, 49 by 44, around height 1.85 ± 0.3, built without the
            // shadows flag.
            for (int x = -96; x <= 96; x += 4)
                for (int z = 62; z <= 236; z += 4)
                {
                    float hill = 1.85f + (Mathf.PerlinNoise(x * 0.04f + 7f, z * 0.04f) - 0.5f) * 0.6f;
                    Cube(new Vector3(x, hill / 2f - 0.25f, z), new Vector3(4f, hill + 0.5f, 4f), Vary(Color.Lerp(grass, C("557f30"), Mathf.PerlinNoise(x * 0.07f, z * 0.07f)), 0.1f), false, false);
                }
            // Placed at y 1.85, the backdrop's base height, so its root plinths sit on the far
            // tiles.
            Yggdrasil(new Vector3(-4f, 1.85f, 104f), 0.7f);
            MotherTree(new Vector3(-10f, 0f, 24f));
            // Resources.Load returns null when a shader is missing, so each material falls back to
            // a VoxelFactory one.
            var lit = Resources.Load<Shader>("RennemexVertexLit");
            var glow = Resources.Load<Shader>("RennemexVertexGlow");
            var mLit = lit != null ? new Material(lit) : new Material(VoxelFactory.Lit(Color.white));
            var mGlow = glow != null ? new Material(glow) : new Material(VoxelFactory.Unlit(Color.white));
            WorldGen.BuildBoxMesh(transform, "Floresta", boxes, mLit, mGlow, false, true);
            // Clearing keeps the box data from being held after the mesh is built.
            boxes.Clear();
            var glowLight = new GameObject("Glow").AddComponent<Light>();
            glowLight.transform.SetParent(transform, false);
            glowLight.transform.localPosition = new Vector3(0f, 4f, 6f);
            glowLight.type = LightType.Point; glowLight.color = C("ffe2a8"); glowLight.range = 16f; glowLight.intensity = 1.1f;
        }
        void Oak(Vector3 p, float s)
        {
            // One bark and one leaf tint per tree; each leaf block is then varied again so the
            // crown is not flat in colour.
            var wood = Vary(C("5a3a20"), 0.15f);
            float h = 3.2f * s;
            // Trunk centred at half height so its base rests on p.
            Cube(p + new Vector3(0f, h / 2f, 0f), new Vector3(0.7f * s, h, 0.7f * s), wood, false, true);
            var leaf = Vary(C("3e7d36"), 0.25f);
            for (int i = 0; i < 7; i++)
            {
                // Leaf blocks scatter ±1.5·s sideways and from -0.48·s to +1.12·s vertically
                // around a point 0.6·s above the trunk top.
                var off = new Vector3(((float)rng.NextDouble() - 0.5f) * 3f, ((float)rng.NextDouble() - 0.3f) * 1.6f, ((float)rng.NextDouble() - 0.5f) * 3f) * s;
                float e = (1.6f + (float)rng.NextDouble() * 1.2f) * s;
                Cube(p + new Vector3(0f, h + 0.6f * s, 0f) + off, new Vector3(e, e * 0.85f, e), Vary(leaf, 0.15f), false, true);
            }
        }

        void Pine(Vector3 p, float s)
        {
            Cube(p + new Vector3(0f, 1.2f * s, 0f), new Vector3(0.5f * s, 2.4f * s, 0.5f * s), C("4a3220"), false, true);
            var leaf = Vary(C("2f5e32"), 0.2f);
            for (int i = 0; i < 5; i++)
            {
                // Five tiers narrowing from 3.2·s to 0.8·s wide, centred from 1.8·s up to 6.0·s,
                // topped by a small tip block.
                float e = (3.2f - i * 0.6f) * s;
                Cube(p + new Vector3(0f, (1.8f + i * 1.05f) * s, 0f), new Vector3(e, 0.9f * s, e), Vary(leaf, 0.12f), false, true);
            }
            Cube(p + new Vector3(0f, 7.05f * s, 0f), new Vector3(0.5f * s, 0.6f * s, 0.5f * s), Vary(leaf, 0.12f), false, true);
        }

        void Yggdrasil(Vector3 p, float s)
        {
            var bark = new[] { "6b4a35", "5e4030", "7a5640" };
            const int rings = 10;
            for (int ring = 0; ring < rings; ring++)
            {
                // Rings rise 7.4·s apart while each block is 7.5·s tall, so they overlap slightly;
                // the radius shrinks from 11.8·s to 7.75·s over the ten rings.
                float ry = (ring * 7.4f) * s;
                float r = (11.8f - ring * 0.45f) * s;
                for (int i = 0; i < 28; i++)
                {
                    float a = i * Mathf.PI * 2f / 28f;
                    Cube(p + new Vector3(Mathf.Cos(a) * r, ry + 3.75f * s, Mathf.Sin(a) * r),
                        new Vector3(4.2f * s, 7.5f * s, 4.2f * s), C(bark[(i + ring) % 3]), false, true);
                    // Adds a glowing strip outside roughly every fifth block, the pattern shifting
                    // each ring.
                    if ((i + ring * 3) % 5 == 0)
                        Cube(p + new Vector3(Mathf.Cos(a) * (r + 2.15f * s), ry + 3.75f * s, Mathf.Sin(a) * (r + 2.15f * s)),
                            new Vector3(0.6f * s, 5.5f * s, 0.6f * s), C("63e6ff"), true, false);
                }
            }
            float trunkTop = 74f * s;
            // Ten root directions, none at 0° or 180°; each root has seven segments stepping out
            // from 13·s to 28.6·s while getting lower and narrower.
            foreach (float deg in new[] { 30f, 60f, 120f, 150f, 210f, 240f, 300f, 330f, 270f, 90f })
            {
                float a = deg * Mathf.Deg2Rad;
                for (int seg = 0; seg < 7; seg++)
                {
                    float dist = (13f + seg * 2.6f) * s;
                    float h = Mathf.Max(0.5f, 3.6f - seg * 0.5f) * s;
                    Cube(p + new Vector3(Mathf.Cos(a) * dist, h / 2f - 0.3f, Mathf.Sin(a) * dist),
                        new Vector3((3f - seg * 0.2f) * s, h + 0.6f, (3f - seg * 0.2f) * s), C(bark[seg % 3]), false, true);
                }
            }
            for (int branch = 0; branch < 8; branch++)
            {
                float a = (branch * 45f + 22.5f) * Mathf.Deg2Rad;
                // Branch start heights cycle through 48·s, 54·s and 60·s; each of the nine
                // segments steps 4.2·s outward and 2.2·s upward.
                float baseY = (48f + (branch % 3) * 6f) * s;
                for (int k = 0; k < 9; k++)
                {
                    float dist = (9f + k * 4.2f) * s;
                    Cube(p + new Vector3(Mathf.Cos(a) * dist, baseY + k * 2.2f * s, Mathf.Sin(a) * dist),
                        new Vector3((3.2f - k * 0.2f) * s, 2.6f * s, (3.2f - k * 0.2f) * s), C(bark[k % 3]), false, true);
                }
            }
            var canopy = new[] { C("5fae52"), C("4f9a45"), C("7cc45f"), C("6ab858") };
            for (int i = 0; i < 130; i++)
            {
                float a = (float)rng.NextDouble() * Mathf.PI * 2f;
                // The square root of a uniform value spreads blocks evenly over the disc instead
                // of bunching them at the centre; lowering y by a quarter of the distance makes
                // the edge droop.
                float dist = Mathf.Sqrt((float)rng.NextDouble()) * 58f * s;
                float y = trunkTop - 14f * s + (float)rng.NextDouble() * 26f * s - dist * 0.25f;
                float e = (8f + (float)rng.NextDouble() * 8f) * s;
                Cube(p + new Vector3(Mathf.Cos(a) * dist, y, Mathf.Sin(a) * dist),
                    new Vector3(e, e * 0.6f, e), canopy[i % canopy.Length], false, true);
                // A glowing fruit on every fourth canopy block, alternating pink and cyan.
                if (i % 4 == 0)
                    Cube(p + new Vector3(Mathf.Cos(a) * dist + 1f, y - e * 0.35f, Mathf.Sin(a) * dist),
                        Vector3.one * 0.9f, i % 8 == 0 ? C("d98ee0") : C("8af0ff"), true, false);
            }
            for (int i = 0; i < 16; i++)
            {
                // Sixteen posts with glowing tops on a 27.5·s circle, offset half a step from the
                // 22.5° spacing.
                float a = (11.25f + 22.5f * i) * Mathf.Deg2Rad;
                Vector3 knot = p + new Vector3(Mathf.Cos(a) * 27.5f * s, 0f, Mathf.Sin(a) * 27.5f * s);
                Cube(knot + new Vector3(0f, 1.5f, 0f), new Vector3(0.3f, 3f, 0.3f), C("3a3440"), false, true);
                Cube(knot + new Vector3(0f, 3.1f, 0f), Vector3.one * 0.7f, C("2cd8f5"), true, false);
            }
            var glow = new GameObject("YggGlow").AddComponent<Light>();
            glow.transform.SetParent(transform, false);
            glow.transform.localPosition = p + new Vector3(0f, 12f, -14f);
            glow.type = LightType.Point; glow.color = C("8af0ff"); glow.range = 40f; glow.intensity = 1.4f;
        }
        void MotherTree(Vector3 p)
        {
            var dark = C("2f4a52");
            Cube(p + new Vector3(0f, 7f, 0f), new Vector3(4f, 14f, 4f), dark, false, true);
            Cube(p + new Vector3(0f, 1f, 0f), new Vector3(7f, 2f, 7f), C("223b45"), false, true);
            for (int i = 0; i < 6; i++)
            {
                float ang = i / 6f * Mathf.PI * 2f;
                Cube(p + new Vector3(Mathf.Cos(ang) * 4f, 0.5f, Mathf.Sin(ang) * 4f), new Vector3(2.2f, 1f, 2.2f), C("385a63"), false, true);
            }
            for (int i = 0; i < 14; i++)
            {
                var off = new Vector3(((float)rng.NextDouble() - 0.5f) * 16f, 13f + (float)rng.NextDouble() * 6f, ((float)rng.NextDouble() - 0.5f) * 10f);
                float e = 4f + (float)rng.NextDouble() * 4f;
                Cube(p + off, new Vector3(e, e * 0.7f, e), Vary(C("3f6168"), 0.2f), false, true);
            }
            // Four glowing panels just in front of the trunk's -z face, whose half-depth is 2,
            // from y 3 to 10.2.
            for (int i = 0; i < 4; i++)
                Cube(p + new Vector3(0f, 3f + i * 2.4f, -2.05f), new Vector3(0.6f, 1.2f, 0.1f), C("63e6ff"), true, false);
            for (int i = 0; i < 9; i++)
            {
                // Nine glowing strands hung below the crown blocks, which start at y 13.
                var off = new Vector3(((float)rng.NextDouble() - 0.5f) * 14f, 10.5f + (float)rng.NextDouble() * 2f, ((float)rng.NextDouble() - 0.5f) * 8f);
                Cube(p + off, new Vector3(0.25f, 0.9f, 0.25f), C("8af0ff"), true, false);
            }
            var glow = new GameObject("TreeGlow").AddComponent<Light>();
            glow.transform.SetParent(transform, false);
            glow.transform.localPosition = p + new Vector3(0f, 6f, -4f);
            glow.type = LightType.Point; glow.color = C("8af0ff"); glow.range = 22f; glow.intensity = 1.6f;
        }
        float fireflyTimer;
        void Update()
        {
            // Unscaled time keeps motes spawning while the time scale is 0.
            fireflyTimer -= Time.unscaledDeltaTime;
            // While Fx.I is null the timer stays at or below zero, so the check repeats each
            // frame.
            if (fireflyTimer > 0f || Fx.I == null) return;
            fireflyTimer = 0.12f;
            using (NetSync.Local())
            {
                // Roughly eight motes a second in a box over the scene; Origin is added here
                // because Mote takes world positions, not ones relative to this object.
                Fx.Mote(Origin + new Vector3(Random.Range(-12f, 12f), Random.Range(0.4f, 4f), Random.Range(0f, 26f)),
                    Random.insideUnitSphere * 0.4f + Vector3.up * 0.15f, C("c8f07a"), C("e0c060"), 0.07f, 2.6f, -0.05f);
                // A quarter of the ticks also release a mote from height 7.
                if (Random.value < 0.25f)
                    Fx.Mote(Origin + new Vector3(Random.Range(-10f, 10f), 7f, Random.Range(4f, 24f)),
                        new Vector3(0.6f, -0.6f, 0f), C("8bd16a"), C("e0c060"), 0.1f, 4f, 0.05f);
            }
        }
    }
}
