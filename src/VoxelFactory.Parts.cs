/*
 * Builds blocky characters and props out of scaled unit boxes. Every box made by Cube shares one
 * lazily built cube mesh and takes its material from a per-colour cache, so boxes of one colour
 * share a material, and changing that material's colour would repaint them all. BuildCharacter
 * lays down a tree of pivots (model root, hips, legs, torso, head, arms, hands) and hangs boxes on
 * it; the face, makeup, outfit and accessory helpers add more boxes to those pivots, so the hand
 * and leg pivots must exist before Outfit runs. Hex turns the colour strings used throughout into
 * colours.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    // The voxel builder's shared parts: colours, boxes, pivots and materials.
    public static partial class VoxelFactory
    {
        /// <summary>"rrggbb" or "rrggbbaa" to a colour; text that is not one gives plain grey.</summary>
        public static Color Hex(string h)
        {
            // The '#' is removed before the length check, so "#rrggbb" is accepted as well.
            if (h != null && h.StartsWith("#")) h = h.Substring(1);
            // Null, a length other than 6 or 8, or any non-hex character all fall back to grey.
            if (h == null || (h.Length != 6 && h.Length != 8)
                || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
                return new Color(0.5f, 0.5f, 0.5f, 1f);
            // Six digits get alpha ff appended as the low byte, so both lengths share the rrggbbaa
            // layout. "ff8000" becomes 0xff8000ff: red 255, green 128, blue 0, alpha 255.
            if (h.Length == 6) v = (v << 8) | 0xff;
            // Each byte cast keeps only the low 8 bits of its shift, which picks out one channel.
            return new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }

        // ---------------- boxes, pivots, materials ----------------

        /// <summary>Scale of every character's head pivot (the rig's big-head proportions).</summary>
        public const float HeadScale = 1.1f;

        /// <summary>
        /// Built on first use and then shared by every box. If it has been destroyed, the null
        /// check builds it again.
        /// </summary>
        static Mesh boxMesh;
        // A unit cube centred on its origin; each box scales it by its size.
        static Mesh BoxMesh
        {
            get
            {
                if (boxMesh != null) return boxMesh;
                var v = new List<Vector3>(); var n = new List<Vector3>(); var t = new List<int>();
                // Each of the six faces gets its own four vertices and normal, so normals never
                // blend across edges and the faces shade flat. The mesh has 24 vertices and 36
                // indices.
                Vector3[] dirs = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
                foreach (var d in dirs)
                {
                    // two axes across the face, ordered so the winding faces outward
                    Vector3 a = d.x != 0f ? Vector3.forward * d.x : Vector3.right * (d.y != 0f ? d.y : -d.z);
                    Vector3 b = Vector3.Cross(a, d);
                    int i0 = v.Count;
                    // Corners are (d ± a ± b) / 2, so every coordinate is ±0.5. The cube is one
                    // unit wide and centred, which makes a box's localScale equal to its size.
                    foreach (var c in new[] { -a - b, -a + b, a + b, a - b }) { v.Add((d + c) * 0.5f); n.Add(d); }
                    // Two triangles per face, sharing the diagonal from corner 0 to corner 2.
                    t.AddRange(new[] { i0, i0 + 1, i0 + 2, i0, i0 + 2, i0 + 3 });
                }
                boxMesh = new Mesh { name = "VoxelBox" };
                boxMesh.SetVertices(v); boxMesh.SetNormals(n); boxMesh.SetTriangles(t, 0);
                // Bounds cover the ±0.5 extent, which culling and a BoxCollider added later rely
                // on.
                boxMesh.RecalculateBounds();
                return boxMesh;
            }
        }

        static Material unlitBase, litBase;
        /// <summary>The plain unlit material that every glowing colour is copied from.</summary>
        public static Material UnlitBase => unlitBase ??= new Material(Shader.Find("Unlit/Color")) { name = "VoxelUnlit" };
        static Material LitBase => litBase ??= new Material(Shader.Find("Standard")) { name = "VoxelLit" };

        /// <summary>
        /// Keyed by Color32, so colours closer than one 8-bit step share a material. The lit key
        /// also carries emis, so the glowing and plain versions of a colour stay apart.
        /// </summary>
        static readonly Dictionary<(Color32, bool), Material> litCache = new Dictionary<(Color32, bool), Material>();
        static readonly Dictionary<Color32, Material> unlitCache = new Dictionary<Color32, Material>();

        /// <summary>Shared lit material of one colour; emis adds a faint glow of the same colour so
        /// the box still reads in the dark.</summary>
        public static Material Lit(Color c, bool emis = true)
        {
            var key = ((Color32)c, emis);
            // A destroyed material compares equal to null, so it is built again instead of being
            // returned.
            if (litCache.TryGetValue(key, out var m) && m != null) return m;
            m = new Material(LitBase) { color = c };
            if (emis)
            {
                // The Standard shader uses _EmissionColor only when this keyword is on.
                m.EnableKeyword("_EMISSION");
                // The glow is 12% of the base colour, just enough to keep the box from going black
                // in the dark.
                m.SetColor("_EmissionColor", c * 0.12f);
            }
            litCache[key] = m;
            return m;
        }

        /// <summary>Shared unlit (glowing) material of one colour.</summary>
        public static Material Unlit(Color c)
        {
            // Converting to Color32 rounds the colour to 8-bit channels, which is what merges
            // near-identical colours into one material.
            Color32 key = c;
            if (unlitCache.TryGetValue(key, out var m) && m != null) return m;
            m = new Material(UnlitBase) { color = c };
            unlitCache[key] = m;
            return m;
        }

        /// <summary>
        /// One voxel box under parent: centred at pos, size in local units. glow draws it unlit;
        /// collider adds a box collider; shadows lets it cast them; visible false keeps only its
        /// collider and transform; emis as in Lit.
        /// </summary>
        public static GameObject Cube(Transform parent, Vector3 pos, Vector3 size, Color c, bool glow = false,
            bool collider = false, bool shadows = true, string name = "v", bool visible = true, bool emis = true)
        {
            var go = new GameObject(name);
            // Passing false keeps the given local values. The size scales the unit mesh in the
            // parent's local units, so the head's 1.1 scale also enlarges every box built under
            // it.
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localScale = size;
            go.AddComponent<MeshFilter>().sharedMesh = BoxMesh;
            var r = go.AddComponent<MeshRenderer>();
            // Glow boxes take the unlit material, and emis is ignored for them.
            r.sharedMaterial = glow ? Unlit(c) : Lit(c, emis);
            r.shadowCastingMode = shadows ? ShadowCastingMode.On : ShadowCastingMode.Off;
            // A hidden box keeps its GameObject and any collider; only drawing stops.
            r.enabled = visible;
            // The collider is added after the mesh, so it fits the mesh's unit bounds, which the
            // box's scale then stretches to size.
            if (collider) go.AddComponent<BoxCollider>();
            return go;
        }

        /// <summary>An empty transform under parent at pos, to move a group of boxes together.</summary>
        public static Transform Pivot(Transform parent, Vector3 pos, string name)
        {
            var t = new GameObject(name).transform;
            // Passing false places the pivot at pos in the parent's local space, whatever the
            // parent's world transform is.
            t.SetParent(parent, false);
            t.localPosition = pos;
            return t;
        }

        /// <summary>
        /// Front hair strands across the forehead: a band under the crown at height y, face z,
        /// cut into steps strands of width/steps that hang len below it, longer towards the temples
        /// and alternating hair and shine. centerGap parts the middle: the strands at the centre are
        /// kept short and swept to each side.
        /// </summary>
        static void Fringe(Transform head, Color hair, Color shine, float width, float len, float y, float z,
            bool centerGap = false, int steps = 7)
        {
            // w is the width of one strand.
            float w = width / steps;
            // The band spans the full width, 0.02 above the strands' tops, and ties them together.
            Cube(head, new Vector3(0f, y - 0.02f, z - 0.01f), new Vector3(width, 0.05f, 0.05f), hair);
            for (int i = 0; i < steps; i++)
            {
                float t = (i + 0.5f) / steps * 2f - 1f;          // -1 at the left temple, 1 at the right
                float x = t * width * 0.5f;
                // With 7 steps, strand 0 has t = -0.857 and h = len * 1.51 + 0.015. The centre
                // strand 3 has t = 0 and h = len. Even strands get the extra 0.015, so the lower
                // edge is jagged.
                float h = len * (1f + 0.6f * Mathf.Abs(t)) + (i % 2 == 0 ? 0.015f : 0f);
                // With an odd step count the centre strand has x = 0, so it is always treated as
                // middle when centerGap is on. Its neighbours count only if their offset is less
                // than one strand width.
                bool mid = centerGap && Mathf.Abs(x) < w;
                if (mid) h = len * 0.35f;
                // Each strand hangs from y - 0.03. It is drawn 2% wider than its slot so
                // neighbours overlap with no gaps. With 7 steps, strands 1 and 4 take the shine
                // colour.
                var s = Cube(head, new Vector3(x, y - 0.03f - h * 0.5f, z), new Vector3(w * 1.02f, h, 0.04f), i % 3 == 1 ? shine : hair);
                // Strands left of centre tilt -25 degrees. All the others, including the one at x
                // = 0, tilt +25.
                if (mid) s.transform.localRotation = Quaternion.Euler(0f, 0f, x < 0f ? -25f : 25f);
            }
        }

        // ---------------- characters ----------------

        // Per outfit style: sleeves (0 bare arms, 1 short, 2 long), whether the shirt under it is
        // white rather than the outfit colour, and the legs (0 dark trousers, 1 outfit colour,
        // 2 bare, 3 denim, 4 red hakama).
        static readonly int[] OutfitSleeves = { 1, 1, 2, 2, 2, 1, 2, 2, 1, 2, 2, 2, 2, 2, 2, 0, 2, 1, 2, 2, 1, 0, 2 };
        /// <summary>
        /// All three tables are read with the same outfit index and hold 23 entries each, matching
        /// Outfit's cases 0 to 22. A new outfit style needs an entry in every table and a case in
        /// Outfit.
        /// </summary>
        static readonly bool[] OutfitShirt = { false, false, false, false, true, true, false, false, false, false, false, true, false, false, false, false, false, true, false, false, true, false, true };
        static readonly int[] OutfitLegs = { 0, 3, 0, 0, 0, 1, 3, 0, 2, 0, 0, 0, 1, 1, 0, 0, 0, 1, 1, 0, 2, 2, 4 };

        /// <summary>
        /// Builds a character from a look under parent and returns its pivots. team colours the
        /// belt buckle (the arena's side, or the menu accent for NPCs).
        /// </summary>
        public static CharacterModel BuildCharacter(Transform parent, CharacterLook look, Color team)
        {
            var m = new CharacterModel();
            bool fem = look.Female;
            Color skin = look.SkinC, hair = look.HairC, eye = look.EyeC, cloth = look.OutfitC, accent = look.AccentC;
            // The stored style goes through CharacterLook.Mod with the count of outfit names
            // before use. Every table lookup and Outfit's switch read this one value.
            int outfit = CharacterLook.Mod(look.outfitStyle, CharacterLook.OutfitStyleNames.Length);
            Color shirt = OutfitShirt[outfit] ? Hex("f2ece0") : cloth;
            // dark is the outfit colour taken 45% toward black. It is the default trouser colour
            // and is passed on to Outfit for armour and trim.
            Color dark = Color.Lerp(cloth, Color.black, 0.45f);
            Color legC;
            // Leg codes 1 to 4 are handled here, and any other code gives dark trousers.
            switch (OutfitLegs[outfit])
            {
                case 1: legC = cloth; break;
                case 2: legC = skin; break;
                case 3: legC = Hex("3a4a6a"); break;
                case 4: legC = Hex("c8202a"); break;
                default: legC = dark; break;
            }
            float sw = fem ? 0.40f : 0.46f;   // torso width

            m.root = Pivot(parent, Vector3.zero, "Model");
            // The hips pivot sits 0.8 above the model root. Legs, the torso and the hips' own
            // boxes all hang from it.
            m.hips = Pivot(m.root, new Vector3(0f, 0.8f, 0f), "Hips");
            // Outfits with bare legs (code 2) draw the hip block in the outfit colour, so the skin
            // tone stays on the legs only.
            Cube(m.hips, Vector3.zero, new Vector3(sw - 0.02f, 0.16f, 0.26f), OutfitLegs[outfit] == 2 ? cloth : legC);
            // The buckle sits on the hips' front face, which is at z 0.13. Drawing it unlit keeps
            // the team colour readable in any light.
            Cube(m.hips, new Vector3(0f, 0.04f, 0.135f), new Vector3(0.08f, 0.06f, 0.02f), team, true);
            m.legL = Leg(m.hips, -1f, legC, skin);
            m.legR = Leg(m.hips, 1f, legC, skin);

            m.torso = Pivot(m.hips, new Vector3(0f, 0.06f, 0f), "Torso");
            Cube(m.torso, new Vector3(0f, 0.27f, 0f), new Vector3(sw, 0.54f, 0.26f), shirt);
            // Female looks get an extra chest block standing out from the front of the torso.
            if (fem) Cube(m.torso, new Vector3(0f, 0.36f, 0.13f), new Vector3(sw - 0.08f, 0.14f, 0.04f), shirt);
            Cube(m.torso, new Vector3(0f, 0.57f, 0f), new Vector3(0.16f, 0.06f, 0.16f), skin);   // neck

            m.head = Pivot(m.torso, new Vector3(0f, 0.58f, 0f), "Head");
            // Every box and accessory under the head pivot grows with this scale.
            m.head.localScale = Vector3.one * HeadScale;
            // The head cube spans 0.02 to 0.50 in height, and its front face is at z 0.24, which
            // the eye, mouth and makeup depths build on.
            Cube(m.head, new Vector3(0f, 0.26f, 0f), new Vector3(0.48f, 0.48f, 0.48f), skin);
            foreach (float s in new[] { -1f, 1f })
                Cube(m.head, new Vector3(s * 0.25f, 0.27f, 0f), new Vector3(0.04f, 0.1f, 0.08f), Color.Lerp(skin, Color.black, 0.08f)); // ears
            BuildHairShape(m.head, look.hairStyle, hair, fem, skin);
            Eyes(m.head, look.eyeStyle, eye, accent, skin, fem);
            Mouth(m.head, look.mouthStyle, skin);
            // Makeup is built only for female looks.
            if (fem) Makeup(m.head, look.makeup, skin, accent);

            int sleeves = OutfitSleeves[outfit];
            // Outfits 7 and 9 get dark iron sleeves to match their armour; the rest use the shirt
            // colour.
            Color sleeveC = outfit == 7 || outfit == 9 ? Hex("3a3440") : shirt;
            // The arms and their hand pivots are built before Outfit, which hangs cuffs and wide
            // sleeves on handL and handR.
            m.armL = Arm(m.torso, -1f, sw, sleeves, sleeveC, skin, out m.handL);
            m.armR = Arm(m.torso, 1f, sw, sleeves, sleeveC, skin, out m.handR);

            Outfit(m, outfit, cloth, dark, accent, skin, sw, fem);
            Accessory(m.head, look.accessory, accent, hair, skin);
            // Called last, after every box of the character has been built.
            m.CollectRenderers();
            return m;
        }

        static Transform Leg(Transform hips, float s, Color c, Color skin)
        {
            // The pivot is at the hip joint, 0.11 to each side. In world height that is 0.74, and
            // the shoe's bottom at -0.73 ends 0.01 above the model root.
            var leg = Pivot(hips, new Vector3(s * 0.11f, -0.06f, 0f), s < 0 ? "LegL" : "LegR");
            Cube(leg, new Vector3(0f, -0.32f, 0f), new Vector3(0.18f, 0.64f, 0.2f), c);
            // The shoe is pushed 0.03 forward and is deeper than the leg, so the toes show past
            // it.
            Cube(leg, new Vector3(0f, -0.68f, 0.03f), new Vector3(0.2f, 0.1f, 0.27f), Hex("2a2020"));   // shoe
            return leg;
        }

        static Transform Arm(Transform torso, float s, float sw, int sleeves, Color sleeve, Color skin, out Transform hand)
        {
            // The shoulder sits just outside the torso. With the male width of 0.46, x is ±0.305.
            var arm = Pivot(torso, new Vector3(s * (sw * 0.5f + 0.075f), 0.5f, 0f), s < 0 ? "ArmL" : "ArmR");
            // Sleeve code 1 covers the upper arm and code 2 also covers the forearm. Code 0 leaves
            // both in skin.
            Cube(arm, new Vector3(0f, -0.12f, 0f), new Vector3(0.14f, 0.24f, 0.16f), sleeves > 0 ? sleeve : skin);
            Cube(arm, new Vector3(0f, -0.34f, 0f), new Vector3(0.13f, 0.22f, 0.15f), sleeves > 1 ? sleeve : skin);
            // The hand has its own pivot at -0.48 so outfits can attach cuffs and sleeves to it.
            hand = Pivot(arm, new Vector3(0f, -0.48f, 0f), s < 0 ? "HandL" : "HandR");
            Cube(hand, new Vector3(0f, 0.02f, 0f), new Vector3(0.13f, 0.1f, 0.14f), skin);
            return arm;
        }

        // Both sides of a symmetric part: pos is the right one, mirrored on x for the left.
        static void Pair(Transform p, Vector3 pos, Vector3 size, Color c, bool glow = false)
        {
            Cube(p, pos, size, c, glow);
            // Only the position is mirrored. Pair sets no rotation, so it suits only unrotated
            // parts.
            Cube(p, new Vector3(-pos.x, pos.y, pos.z), size, c, glow);
        }

        static void Eyes(Transform head, int style, Color eye, Color accent, Color skin, bool fem)
        {
            // The stored style goes through CharacterLook.Mod with the count of eye style names,
            // so it lands on a valid case.
            style = CharacterLook.Mod(style, CharacterLook.EyeStyleNames.Length);
            Color ink = Hex("1a1420"), white = Color.white;
            // At z 0.245 the eyes stand just in front of the face at 0.24. Details are set 0.002
            // to 0.004 further forward so they sit in front of the iris.
            const float y = 0.27f, z = 0.245f, x = 0.11f;
            foreach (float s in new[] { -1f, 1f })
            {
                Color iris = style == 13 && s > 0 ? accent : eye;     // heterochromia: the right eye in the accent colour
                // Eight styles have their own shapes. Every other style uses the default branch
                // and differs only by the extras inside it.
                switch (style)
                {
                    case 1: // calm: half-closed under a lid line
                        Cube(head, new Vector3(s * x, y - 0.02f, z), new Vector3(0.08f, 0.05f, 0.02f), iris);
                        Cube(head, new Vector3(s * x, y + 0.015f, z + 0.002f), new Vector3(0.09f, 0.02f, 0.02f), ink);
                        break;
                    case 2: // big
                        Cube(head, new Vector3(s * x, y, z), new Vector3(0.1f, 0.13f, 0.02f), iris);
                        // The two highlights use the same offsets on both eyes, since these
                        // offsets are not multiplied by s, so both eyes catch light from the same
                        // side.
                        Cube(head, new Vector3(s * x + 0.025f, y + 0.035f, z + 0.003f), new Vector3(0.03f, 0.03f, 0.02f), white, true);
                        Cube(head, new Vector3(s * x - 0.025f, y - 0.035f, z + 0.003f), new Vector3(0.015f, 0.015f, 0.02f), white, true);
                        break;
                    case 5: // closed, smiling arcs
                        // Two ink bars tilted in opposite directions form an arc over each eye.
                        Cube(head, new Vector3(s * x - 0.02f, y, z), new Vector3(0.05f, 0.02f, 0.02f), ink).transform.localRotation = Quaternion.Euler(0f, 0f, 25f);
                        Cube(head, new Vector3(s * x + 0.02f, y, z), new Vector3(0.05f, 0.02f, 0.02f), ink).transform.localRotation = Quaternion.Euler(0f, 0f, -25f);
                        break;
                    case 8: // stars
                        // A horizontal and a vertical bar cross to make the star, with a white
                        // centre in front.
                        Cube(head, new Vector3(s * x, y, z), new Vector3(0.1f, 0.035f, 0.02f), iris, true);
                        Cube(head, new Vector3(s * x, y, z), new Vector3(0.035f, 0.1f, 0.02f), iris, true);
                        Cube(head, new Vector3(s * x, y, z + 0.003f), new Vector3(0.025f, 0.025f, 0.02f), white, true);
                        break;
                    case 9: // happy carets
                        Cube(head, new Vector3(s * x - 0.02f, y - 0.01f, z), new Vector3(0.05f, 0.022f, 0.02f), ink).transform.localRotation = Quaternion.Euler(0f, 0f, -35f);
                        Cube(head, new Vector3(s * x + 0.02f, y - 0.01f, z), new Vector3(0.05f, 0.022f, 0.02f), ink).transform.localRotation = Quaternion.Euler(0f, 0f, 35f);
                        break;
                    case 10: // sleepy
                        Cube(head, new Vector3(s * x, y - 0.01f, z), new Vector3(0.09f, 0.025f, 0.02f), ink);
                        Cube(head, new Vector3(s * x, y - 0.03f, z), new Vector3(0.05f, 0.02f, 0.02f), iris);
                        break;
                    case 12: // plain square dots
                        Cube(head, new Vector3(s * x, y, z), new Vector3(0.06f, 0.06f, 0.02f), ink);
                        break;
                    default:
                        // Styles 7 and 14 draw a glowing iris and therefore skip the white
                        // highlight.
                        bool glow = style == 7 || style == 14;
                        float h = style == 11 ? 0.13f : 0.1f;
                        Cube(head, new Vector3(s * x, y, z), new Vector3(0.075f, h, 0.02f), iris, glow);
                        if (style == 4) Cube(head, new Vector3(s * x, y, z + 0.003f), new Vector3(0.02f, h * 0.8f, 0.02f), ink);   // slit pupil
                        if (style == 11) Cube(head, new Vector3(s * x, y - 0.035f, z + 0.002f), new Vector3(0.075f, 0.04f, 0.02f), Color.Lerp(iris, Color.black, 0.4f));
                        // The highlight is shifted outward by s, toward each eye's outer side.
                        if (!glow) Cube(head, new Vector3(s * x + s * 0.02f, y + 0.025f, z + 0.004f), new Vector3(0.025f, 0.025f, 0.02f), white, true);
                        if (style == 11) Cube(head, new Vector3(s * x - s * 0.02f, y - 0.02f, z + 0.004f), new Vector3(0.015f, 0.015f, 0.02f), white, true);
                        // This lighter, larger box sits behind the iris at z - 0.004, so it shows
                        // only as a glowing rim around it.
                        if (style == 14) Cube(head, new Vector3(s * x, y, z - 0.004f), new Vector3(0.1f, 0.12f, 0.02f), Color.Lerp(iris, Color.white, 0.5f), true);
                        if (style == 3 || (fem && style == 0)) // lashes on the outer corner
                            Cube(head, new Vector3(s * (x + 0.045f), y + 0.045f, z), new Vector3(0.035f, 0.02f, 0.02f), ink).transform.localRotation = Quaternion.Euler(0f, 0f, s * 30f);
                        if (style == 6 || style == 7) // brows angled down to the nose
                            Cube(head, new Vector3(s * x, y + 0.08f, z), new Vector3(0.1f, 0.025f, 0.02f), Color.Lerp(skin, Color.black, 0.6f)).transform.localRotation = Quaternion.Euler(0f, 0f, s * 15f);
                        break;
                }
            }
        }

        static void Mouth(Transform head, int style, Color skin)
        {
            style = CharacterLook.Mod(style, CharacterLook.MouthStyleNames.Length);
            // The lip colour is the skin tone taken 60% toward a dark red.
            Color lip = Color.Lerp(skin, Hex("8a2a2a"), 0.6f), red = Hex("e8433f");
            const float y = 0.12f, z = 0.245f;
            // Style 0 and any style not listed fall to the default smile.
            switch (style)
            {
                case 1: Cube(head, new Vector3(0f, y, z), new Vector3(0.08f, 0.018f, 0.02f), lip); break;
                case 2:
                    Cube(head, new Vector3(0f, y, z), new Vector3(0.1f, 0.05f, 0.02f), Hex("3a1418"));
                    Cube(head, new Vector3(0f, y - 0.012f, z + 0.002f), new Vector3(0.06f, 0.02f, 0.02f), red);
                    break;
                case 3: Cube(head, new Vector3(0f, y, z), new Vector3(0.04f, 0.04f, 0.02f), Color.Lerp(lip, red, 0.4f)); break;
                case 4:
                    Cube(head, new Vector3(0f, y, z), new Vector3(0.09f, 0.02f, 0.02f), lip);
                    // A small white tooth shows off centre under the lip line.
                    Cube(head, new Vector3(0.015f, y - 0.018f, z), new Vector3(0.025f, 0.02f, 0.02f), Color.white);
                    break;
                case 5:
                    Cube(head, new Vector3(0f, y, z), new Vector3(0.06f, 0.02f, 0.02f), lip);
                    Pair(head, new Vector3(0.035f, y + 0.01f, z), new Vector3(0.015f, 0.02f, 0.02f), lip);
                    break;
                case 6:
                    Cube(head, new Vector3(0f, y, z), new Vector3(0.09f, 0.02f, 0.02f), lip);
                    // A red square below the lip line, set slightly forward.
                    Cube(head, new Vector3(0.015f, y - 0.025f, z + 0.002f), new Vector3(0.04f, 0.04f, 0.02f), red);
                    break;
                case 7: Cube(head, new Vector3(0f, y - 0.005f, z), new Vector3(0.1f, 0.015f, 0.02f), Color.Lerp(lip, Color.black, 0.3f)); break;
                default: // smile: a line with raised corners
                    Cube(head, new Vector3(0f, y, z), new Vector3(0.08f, 0.018f, 0.02f), lip);
                    Pair(head, new Vector3(0.045f, y + 0.012f, z), new Vector3(0.018f, 0.02f, 0.02f), lip);
                    break;
            }
        }

        static void Makeup(Transform head, int style, Color skin, Color accent)
        {
            style = CharacterLook.Mod(style, CharacterLook.MakeupNames.Length);
            // At z 0.243 the makeup lies just behind the eye and mouth depth of 0.245.
            const float z = 0.243f;
            if (style == 1 || style == 5) // blush
                Pair(head, new Vector3(0.15f, 0.19f, z), new Vector3(0.07f, 0.035f, 0.02f), Color.Lerp(skin, Hex("ff6a8a"), 0.45f));
            if (style == 2) // winged liner
                foreach (float s in new[] { -1f, 1f })
                    Cube(head, new Vector3(s * 0.165f, 0.3f, z), new Vector3(0.04f, 0.015f, 0.02f), Hex("1a1420")).transform.localRotation = Quaternion.Euler(0f, 0f, s * 20f);
            if (style == 3 || style == 5) // lipstick
                Cube(head, new Vector3(0f, 0.12f, z + 0.004f), new Vector3(0.085f, 0.028f, 0.02f), Hex("d0203a"));
            if (style == 4) // eyeshadow in the accent colour
                Pair(head, new Vector3(0.11f, 0.335f, z), new Vector3(0.09f, 0.03f, 0.02f), Color.Lerp(accent, skin, 0.3f));
        }

        static void Outfit(CharacterModel m, int style, Color cloth, Color dark, Color accent, Color skin, float sw, bool fem)
        {
            Transform t = m.torso, h = m.hips;
            Color brown = Hex("6b4a2f"), white = Hex("f2ece0"), metal = Hex("c8d0dc"), iron = Hex("3a3440"), gold = Hex("d9b75a");
            float f = sw * 0.5f + 0.005f;   // the torso's side face
            const float fz = 0.135f;        // the torso's front face
            // Cases 0 to 22 match the outfit tables. Any other value adds no extra boxes.
            switch (style)
            {
                case 0: // adventurer: belt, collar, tunic hem
                    // The belt sits at the bottom of the torso and the hem hangs on the hips, both
                    // slightly wider than the body so they cover it.
                    Cube(t, new Vector3(0f, 0.04f, 0f), new Vector3(sw + 0.02f, 0.06f, 0.28f), brown);
                    Cube(t, new Vector3(0f, 0.52f, 0.02f), new Vector3(sw - 0.1f, 0.06f, 0.26f), accent);
                    Cube(h, new Vector3(0f, -0.1f, 0f), new Vector3(sw + 0.02f, 0.1f, 0.28f), cloth);
                    break;
                case 1: // t-shirt with a print
                    Cube(t, new Vector3(0f, 0.34f, fz), new Vector3(0.14f, 0.12f, 0.01f), accent);
                    break;
                case 2: // doublet: sash across the chest, trimmed hem
                    // A single bar turned 35 degrees reads as a diagonal sash.
                    Cube(t, new Vector3(0f, 0.3f, fz), new Vector3(0.1f, 0.6f, 0.015f), accent).transform.localRotation = Quaternion.Euler(0f, 0f, 35f);
                    Cube(h, new Vector3(0f, -0.08f, 0f), new Vector3(sw + 0.03f, 0.1f, 0.29f), cloth);
                    Cube(h, new Vector3(0f, -0.13f, 0f), new Vector3(sw + 0.04f, 0.025f, 0.3f), accent);
                    break;
                case 3: // mystic tunic: skirt to the knees, hood, cuffs
                    // The skirt is 0.36 tall and centred at -0.2 on the hips, so it reaches down
                    // to -0.38.
                    Cube(h, new Vector3(0f, -0.2f, 0f), new Vector3(sw + 0.06f, 0.36f, 0.3f), cloth);
                    Cube(h, new Vector3(0f, -0.37f, 0f), new Vector3(sw + 0.07f, 0.03f, 0.31f), accent);
                    Cube(t, new Vector3(0f, 0.5f, -0.15f), new Vector3(sw - 0.04f, 0.14f, 0.08f), cloth);
                    // These cuffs ride on the hand pivots, so they move with the hands.
                    Cube(m.handL, new Vector3(0f, 0.08f, 0f), new Vector3(0.17f, 0.05f, 0.19f), accent);
                    Cube(m.handR, new Vector3(0f, 0.08f, 0f), new Vector3(0.17f, 0.05f, 0.19f), accent);
                    break;
                case 4: // leather vest over a shirt
                    // The two front panels leave a gap in the middle, where the white shirt shows.
                    // The side pieces sit on f and the back piece on -fz.
                    Pair(t, new Vector3(sw * 0.28f, 0.28f, fz), new Vector3(sw * 0.4f, 0.5f, 0.015f), cloth);
                    Pair(t, new Vector3(f, 0.28f, 0f), new Vector3(0.01f, 0.5f, 0.27f), cloth);
                    Cube(t, new Vector3(0f, 0.28f, -fz), new Vector3(sw + 0.01f, 0.5f, 0.015f), cloth);
                    Cube(t, new Vector3(0f, 0.04f, 0f), new Vector3(sw + 0.02f, 0.06f, 0.28f), brown);
                    break;
                case 5: // overalls: bib and straps
                    Cube(t, new Vector3(0f, 0.2f, fz), new Vector3(sw * 0.6f, 0.36f, 0.015f), cloth);
                    // The straps run front to back over each shoulder, 0.28 deep.
                    Pair(t, new Vector3(sw * 0.25f, 0.44f, 0f), new Vector3(0.06f, 0.04f, 0.28f), cloth);
                    Pair(t, new Vector3(sw * 0.2f, 0.36f, fz + 0.008f), new Vector3(0.04f, 0.04f, 0.01f), gold);
                    break;
                case 6: // open jacket over an accent shirt, collar up
                    Cube(t, new Vector3(0f, 0.27f, fz), new Vector3(0.12f, 0.52f, 0.01f), accent);
                    Pair(t, new Vector3(0.1f, 0.52f, 0.1f), new Vector3(0.08f, 0.1f, 0.06f), cloth);
                    break;
                case 7: // knight: breastplate, pauldrons, tabard, greaves
                    // The breastplate is wider and deeper than the torso, so it hides it entirely.
                    Cube(t, new Vector3(0f, 0.32f, 0.01f), new Vector3(sw + 0.04f, 0.42f, 0.3f), metal);
                    Cube(t, new Vector3(0f, 0.3f, 0.16f), new Vector3(0.12f, 0.4f, 0.015f), cloth);
                    // The pauldrons sit 0.08 beyond the torso's half width, out over the
                    // shoulders.
                    Pair(t, new Vector3(sw * 0.5f + 0.08f, 0.52f, 0f), new Vector3(0.2f, 0.1f, 0.22f), metal);
                    Cube(h, new Vector3(0f, -0.14f, 0.14f), new Vector3(0.16f, 0.3f, 0.02f), cloth);
                    // The greaves hang on the leg pivots, so they follow the legs' movement.
                    Cube(m.legL, new Vector3(0f, -0.45f, 0.01f), new Vector3(0.2f, 0.3f, 0.22f), metal);
                    Cube(m.legR, new Vector3(0f, -0.45f, 0.01f), new Vector3(0.2f, 0.3f, 0.22f), metal);
                    break;
                case 8: // dress: flared skirt and a ribbon at the waist
                    Cube(h, new Vector3(0f, -0.16f, 0f), new Vector3(sw + 0.1f, 0.36f, 0.34f), cloth);
                    Cube(h, new Vector3(0f, -0.33f, 0f), new Vector3(sw + 0.12f, 0.04f, 0.36f), Color.Lerp(cloth, Color.white, 0.3f));
                    Cube(t, new Vector3(0f, 0.05f, 0f), new Vector3(sw + 0.02f, 0.06f, 0.28f), accent);
                    Cube(t, new Vector3(0f, 0.05f, -0.16f), new Vector3(0.14f, 0.08f, 0.04f), accent);
                    break;
                case 9: // thunder armour: dark plates, gold trim, glowing lines
                    Cube(t, new Vector3(0f, 0.32f, 0.01f), new Vector3(sw + 0.04f, 0.42f, 0.3f), iron);
                    // A glowing vertical line down the chest plate.
                    Cube(t, new Vector3(0f, 0.32f, 0.165f), new Vector3(0.03f, 0.36f, 0.01f), Hex("63e6ff"), true);
                    Cube(t, new Vector3(0f, 0.5f, 0.165f), new Vector3(sw, 0.03f, 0.01f), gold);
                    Pair(t, new Vector3(sw * 0.5f + 0.08f, 0.53f, 0f), new Vector3(0.22f, 0.12f, 0.24f), iron);
                    Pair(t, new Vector3(sw * 0.5f + 0.08f, 0.6f, 0f), new Vector3(0.06f, 0.06f, 0.2f), Hex("63e6ff"), true);
                    Cube(h, new Vector3(0f, -0.1f, 0f), new Vector3(sw + 0.04f, 0.12f, 0.3f), iron);
                    break;
                case 10: // ninja: wraps and a sash
                    Cube(t, new Vector3(0f, 0.06f, 0f), new Vector3(sw + 0.02f, 0.08f, 0.28f), accent);
                    // A sash tail hangs at the back, offset to the right.
                    Cube(t, new Vector3(0.1f, 0.0f, -0.16f), new Vector3(0.06f, 0.16f, 0.03f), accent);
                    Cube(m.legL, new Vector3(0f, -0.5f, 0f), new Vector3(0.19f, 0.16f, 0.21f), Color.Lerp(dark, Color.white, 0.1f));
                    Cube(m.legR, new Vector3(0f, -0.5f, 0f), new Vector3(0.19f, 0.16f, 0.21f), Color.Lerp(dark, Color.white, 0.1f));
                    break;
                case 11: // pirate: long coat over a white shirt, red sash
                    // The coat is built like the vest in case 4, but with wider panels that reach
                    // the full torso height.
                    Pair(t, new Vector3(sw * 0.32f, 0.27f, fz), new Vector3(sw * 0.36f, 0.54f, 0.015f), cloth);
                    Pair(t, new Vector3(f, 0.27f, 0f), new Vector3(0.01f, 0.54f, 0.27f), cloth);
                    Cube(t, new Vector3(0f, 0.27f, -fz), new Vector3(sw + 0.01f, 0.54f, 0.015f), cloth);
                    // The coat tail hangs from the back of the hips.
                    Cube(h, new Vector3(0f, -0.22f, -0.12f), new Vector3(sw + 0.04f, 0.4f, 0.04f), cloth);
                    Cube(t, new Vector3(0f, 0.05f, 0f), new Vector3(sw + 0.03f, 0.07f, 0.29f), Hex("c0453c"));
                    break;
                case 12: // samurai: crossed collar, shoulder plates, wide hakama
                    Cube(t, new Vector3(0.04f, 0.36f, fz), new Vector3(0.05f, 0.36f, 0.015f), accent).transform.localRotation = Quaternion.Euler(0f, 0f, 25f);
                    Cube(t, new Vector3(-0.04f, 0.36f, fz + 0.004f), new Vector3(0.05f, 0.36f, 0.015f), accent).transform.localRotation = Quaternion.Euler(0f, 0f, -25f);
                    Pair(t, new Vector3(sw * 0.5f + 0.08f, 0.48f, 0f), new Vector3(0.18f, 0.16f, 0.22f), dark);
                    // The hakama is 0.46 tall on the hips, wider than the legs.
                    Cube(h, new Vector3(0f, -0.26f, 0f), new Vector3(sw + 0.1f, 0.46f, 0.32f), dark);
                    break;
                case 13: // suit: white shirt, tie, lapels
                    Cube(t, new Vector3(0f, 0.38f, fz), new Vector3(0.1f, 0.32f, 0.01f), white);
                    Cube(t, new Vector3(0f, 0.36f, fz + 0.006f), new Vector3(0.035f, 0.26f, 0.01f), accent);
                    // The lapels frame the shirt and tie and sit slightly in front of them.
                    Pair(t, new Vector3(0.07f, 0.44f, fz + 0.004f), new Vector3(0.04f, 0.18f, 0.01f), dark);
                    break;
                case 14: // robe down to the feet, trim and rope belt
                    // The robe is 0.72 tall and centred at -0.36 on the hips, so its hem is about
                    // 0.08 above the model root.
                    Cube(h, new Vector3(0f, -0.36f, 0f), new Vector3(sw + 0.08f, 0.72f, 0.32f), cloth);
                    Cube(h, new Vector3(0f, -0.7f, 0f), new Vector3(sw + 0.09f, 0.04f, 0.33f), accent);
                    Cube(t, new Vector3(0f, 0.3f, fz), new Vector3(0.05f, 0.56f, 0.015f), accent);
                    Cube(t, new Vector3(0f, 0.05f, 0f), new Vector3(sw + 0.02f, 0.04f, 0.28f), gold);
                    break;
                case 15: // open vest on a bare chest
                    // A skin panel on the chest shows through the open vest.
                    Cube(t, new Vector3(0f, 0.28f, fz), new Vector3(sw * 0.5f, 0.46f, 0.01f), skin);
                    Cube(t, new Vector3(0f, 0.04f, 0f), new Vector3(sw + 0.02f, 0.06f, 0.28f), brown);
                    break;
                case 16: // hoodie: hood on the back, front pocket
                    Cube(t, new Vector3(0f, 0.52f, -0.15f), new Vector3(sw - 0.06f, 0.16f, 0.08f), cloth);
                    // The pocket is the outfit colour darkened by 15%.
                    Cube(t, new Vector3(0f, 0.14f, fz), new Vector3(sw * 0.6f, 0.12f, 0.015f), Color.Lerp(cloth, Color.black, 0.15f));
                    Pair(t, new Vector3(0.05f, 0.4f, fz), new Vector3(0.015f, 0.14f, 0.01f), accent);
                    break;
                case 17: // school uniform: sailor collar, bow, skirt or trousers
                    Cube(t, new Vector3(0f, 0.5f, 0f), new Vector3(sw + 0.02f, 0.08f, 0.28f), cloth);
                    Cube(t, new Vector3(0f, 0.42f, fz + 0.005f), new Vector3(0.1f, 0.06f, 0.02f), accent);
                    // Only female looks get the skirt; the others keep the trouser legs.
                    if (fem) Cube(h, new Vector3(0f, -0.14f, 0f), new Vector3(sw + 0.08f, 0.26f, 0.32f), cloth);
                    break;
                case 18: // jumpsuit: zip and belt
                    Cube(t, new Vector3(0f, 0.28f, fz), new Vector3(0.02f, 0.5f, 0.01f), accent);
                    Cube(t, new Vector3(0f, 0.04f, 0f), new Vector3(sw + 0.02f, 0.05f, 0.28f), dark);
                    break;
                case 19: // sweater: stripes and a turtleneck
                    // Three stripes, at heights 0.14, 0.28 and 0.42.
                    for (int i = 0; i < 3; i++)
                        Cube(t, new Vector3(0f, 0.14f + i * 0.14f, 0f), new Vector3(sw + 0.01f, 0.035f, 0.27f), accent);
                    Cube(t, new Vector3(0f, 0.57f, 0f), new Vector3(0.2f, 0.08f, 0.2f), cloth);
                    break;
                case 20: // pleated skirt under a blouse
                    // Six strips together span sw + 0.1, centred. With sw 0.40 each strip is about
                    // 0.083 wide, and alternate strips are darkened by 15%.
                    for (int i = 0; i < 6; i++)
                        Cube(h, new Vector3(-sw * 0.5f + (i + 0.5f) * (sw + 0.1f) / 6f - 0.05f, -0.13f, 0f), new Vector3((sw + 0.1f) / 6f, 0.3f, 0.32f),
                            i % 2 == 0 ? cloth : Color.Lerp(cloth, Color.black, 0.15f));
                    Cube(t, new Vector3(0f, 0.44f, fz + 0.005f), new Vector3(0.08f, 0.06f, 0.02f), accent);
                    break;
                case 21: // beach: shorts
                    Cube(h, new Vector3(0f, -0.12f, 0f), new Vector3(sw + 0.03f, 0.18f, 0.29f), cloth);
                    // A skin band from 0.35 to 0.55 covers the upper torso, leaving the shoulders
                    // bare above the shorts.
                    Cube(t, new Vector3(0f, 0.45f, 0f), new Vector3(sw + 0.005f, 0.2f, 0.265f), skin);
                    break;
                case 22: // Koerai: white top, wide sleeves, red hakama and a bow at the back
                    // A red strap across the white top, in the same red as the hakama and the bow.
                    Cube(t, new Vector3(0.04f, 0.38f, fz), new Vector3(0.04f, 0.32f, 0.015f), Hex("c8202a")).transform.localRotation = Quaternion.Euler(0f, 0f, 25f);
                    Cube(h, new Vector3(0f, -0.24f, 0f), new Vector3(sw + 0.12f, 0.44f, 0.34f), Hex("c8202a"));
                    Cube(t, new Vector3(0f, 0.06f, -0.16f), new Vector3(0.22f, 0.1f, 0.04f), Hex("c8202a"));
                    // Large white blocks on the hand pivots form wide sleeves that hang around the
                    // hands.
                    Cube(m.handL, new Vector3(0f, 0.16f, -0.02f), new Vector3(0.2f, 0.24f, 0.2f), Color.white);
                    Cube(m.handR, new Vector3(0f, 0.16f, -0.02f), new Vector3(0.2f, 0.24f, 0.2f), Color.white);
                    break;
            }
        }

        static void Accessory(Transform head, int style, Color accent, Color hair, Color skin)
        {
            // The stored style goes through CharacterLook.Mod with the count of accessory names.
            // Style 0 returns before the pivot is made, so no-accessory characters get no empty
            // pivot.
            style = CharacterLook.Mod(style, CharacterLook.AccessoryNames.Length);
            if (style == 0) return;
            // The pivot sits at the head's origin and inherits its 1.1 scale.
            var a = Pivot(head, Vector3.zero, "Accessory");
            Color ink = Hex("1a1420"), gold = Hex("e8b84a"), red = Hex("d0433a"), straw = Hex("e8c878");
            const float top = 0.62f;        // over the crown of most hair styles
            switch (style)
            {
                case 1: // headband
                    // At 0.56 the band is wider than the 0.48 head, so it wraps around it.
                    Cube(a, new Vector3(0f, 0.45f, 0f), new Vector3(0.56f, 0.06f, 0.56f), accent);
                    break;
                case 2: // bandana knotted at the back
                    Cube(a, new Vector3(0f, 0.47f, 0f), new Vector3(0.57f, 0.09f, 0.57f), red);
                    Pair(a, new Vector3(0.05f, 0.4f, -0.31f), new Vector3(0.06f, 0.14f, 0.03f), red);
                    break;
                case 3: // glasses
                    // The lenses sit a little in front of the frames, over the eyes.
                    Pair(a, new Vector3(0.11f, 0.27f, 0.26f), new Vector3(0.13f, 0.1f, 0.02f), ink);
                    Pair(a, new Vector3(0.11f, 0.27f, 0.268f), new Vector3(0.09f, 0.06f, 0.01f), Hex("bfe8ff"));
                    Cube(a, new Vector3(0f, 0.29f, 0.26f), new Vector3(0.1f, 0.02f, 0.02f), ink);
                    break;
                case 4: // pointed elf ears
                    foreach (float s in new[] { -1f, 1f })
                    {
                        Cube(a, new Vector3(s * 0.27f, 0.28f, -0.01f), new Vector3(0.05f, 0.1f, 0.1f), skin);
                        // The ear tips tilt up, out and back.
                        Cube(a, new Vector3(s * 0.31f, 0.37f, -0.05f), new Vector3(0.04f, 0.14f, 0.05f), skin).transform.localRotation = Quaternion.Euler(-20f, 0f, s * -35f);
                    }
                    break;
                case 5: // eye patch on the right eye
                    Cube(a, new Vector3(0.11f, 0.27f, 0.258f), new Vector3(0.11f, 0.1f, 0.02f), ink);
                    // The strap runs tilted around the head.
                    Cube(a, new Vector3(0f, 0.36f, 0f), new Vector3(0.5f, 0.02f, 0.5f), ink).transform.localRotation = Quaternion.Euler(0f, 0f, -15f);
                    break;
                case 6: // round glasses in gold wire
                    foreach (float s in new[] { -1f, 1f })
                    {
                        Cube(a, new Vector3(s * 0.11f, 0.315f, 0.26f), new Vector3(0.08f, 0.015f, 0.015f), gold);
                        Cube(a, new Vector3(s * 0.11f, 0.225f, 0.26f), new Vector3(0.08f, 0.015f, 0.015f), gold);
                        Cube(a, new Vector3(s * 0.155f, 0.27f, 0.26f), new Vector3(0.015f, 0.08f, 0.015f), gold);
                        Cube(a, new Vector3(s * 0.065f, 0.27f, 0.26f), new Vector3(0.015f, 0.08f, 0.015f), gold);
                    }
                    break;
                case 7: // crown
                    // Crown draws the ring, the points and the gem.
                    Crown(a, top, 0.36f, gold, red);
                    break;
                case 8: // flower over the ear
                    Cube(a, new Vector3(0.24f, 0.5f, 0.1f), new Vector3(0.06f, 0.06f, 0.06f), Hex("ffd34d"));
                    // Four petals around a yellow centre, over the right ear.
                    foreach (var d in new[] { new Vector2(0f, 1f), new Vector2(0f, -1f), new Vector2(-1f, 0f), new Vector2(1f, 0f) })
                        Cube(a, new Vector3(0.25f, 0.5f + d.y * 0.05f, 0.1f + d.x * 0.05f), new Vector3(0.05f, 0.05f, 0.05f), Hex("ff8cc6"));
                    break;
                case 9: // tiara
                    Cube(a, new Vector3(0f, 0.56f, 0.14f), new Vector3(0.44f, 0.03f, 0.05f), Hex("e8eef8"));
                    Cube(a, new Vector3(0f, 0.6f, 0.16f), new Vector3(0.05f, 0.06f, 0.02f), accent, true);
                    break;
                case 10: // tricorn
                    Cube(a, new Vector3(0f, top, 0f), new Vector3(0.7f, 0.05f, 0.62f), ink);
                    Cube(a, new Vector3(0f, top + 0.1f, -0.02f), new Vector3(0.46f, 0.16f, 0.42f), ink);
                    Cube(a, new Vector3(0f, top + 0.03f, 0f), new Vector3(0.72f, 0.02f, 0.64f), gold);
                    // The turned-up sides of the brim.
                    Pair(a, new Vector3(0.3f, top + 0.07f, 0f), new Vector3(0.06f, 0.12f, 0.5f), ink);
                    break;
                case 11: // bow on top
                    Cube(a, new Vector3(0f, top, -0.08f), new Vector3(0.07f, 0.07f, 0.06f), accent);
                    Pair(a, new Vector3(0.09f, top + 0.01f, -0.08f), new Vector3(0.12f, 0.1f, 0.05f), accent);
                    break;
                case 12: // headphones
                    Cube(a, new Vector3(0f, top, 0f), new Vector3(0.62f, 0.05f, 0.08f), ink);
                    Pair(a, new Vector3(0.3f, 0.3f, 0f), new Vector3(0.08f, 0.16f, 0.14f), ink);
                    Pair(a, new Vector3(0.345f, 0.3f, 0f), new Vector3(0.01f, 0.08f, 0.08f), accent, true);
                    break;
                case 13: // demon horns
                    foreach (float s in new[] { -1f, 1f })
                    {
                        Cube(a, new Vector3(s * 0.18f, top, 0.02f), new Vector3(0.08f, 0.14f, 0.08f), Hex("3a1418")).transform.localRotation = Quaternion.Euler(0f, 0f, s * -20f);
                        Cube(a, new Vector3(s * 0.22f, top + 0.12f, 0.02f), new Vector3(0.05f, 0.1f, 0.05f), red).transform.localRotation = Quaternion.Euler(0f, 0f, s * -35f);
                    }
                    break;
                case 14: // beanie with a pompom
                    Cube(a, new Vector3(0f, top - 0.02f, -0.02f), new Vector3(0.58f, 0.18f, 0.56f), accent);
                    Cube(a, new Vector3(0f, top - 0.1f, -0.02f), new Vector3(0.6f, 0.06f, 0.58f), Color.Lerp(accent, Color.white, 0.3f));
                    Cube(a, new Vector3(0f, top + 0.12f, -0.02f), new Vector3(0.1f, 0.1f, 0.1f), Color.white);
                    break;
                case 15: // halo
                    foreach (float s in new[] { -1f, 1f })
                    {
                        // Two bars in each direction form a square glowing ring at height 0.86,
                        // well above the head.
                        Cube(a, new Vector3(0f, 0.86f, s * 0.16f), new Vector3(0.36f, 0.03f, 0.04f), Hex("fff1a8"), true);
                        Cube(a, new Vector3(s * 0.16f, 0.86f, 0f), new Vector3(0.04f, 0.03f, 0.36f), Hex("fff1a8"), true);
                    }
                    break;
                case 16: // cat ears
                    foreach (float s in new[] { -1f, 1f })
                    {
                        // Cat ears take the hair colour, with pink insides set slightly forward.
                        Cube(a, new Vector3(s * 0.17f, top + 0.03f, -0.02f), new Vector3(0.12f, 0.14f, 0.06f), hair).transform.localRotation = Quaternion.Euler(0f, 0f, s * -12f);
                        Cube(a, new Vector3(s * 0.17f, top + 0.02f, 0.015f), new Vector3(0.06f, 0.08f, 0.01f), Hex("ff9aa8"));
                    }
                    break;
                case 17: // ninja mask over the lower face
                    // The mask covers the lower half of the head, over the mouth.
                    Cube(a, new Vector3(0f, 0.14f, 0.01f), new Vector3(0.52f, 0.16f, 0.5f), Hex("2a2433"));
                    break;
                case 18: // thunder horns
                    foreach (float s in new[] { -1f, 1f })
                    {
                        Cube(a, new Vector3(s * 0.22f, 0.56f, -0.04f), new Vector3(0.08f, 0.08f, 0.18f), gold).transform.localRotation = Quaternion.Euler(-30f, 0f, 0f);
                        Cube(a, new Vector3(s * 0.24f, 0.66f, -0.16f), new Vector3(0.06f, 0.06f, 0.16f), Hex("63e6ff"), true).transform.localRotation = Quaternion.Euler(-50f, 0f, 0f);
                    }
                    break;
                case 19: // cap with a visor
                    Cube(a, new Vector3(0f, top - 0.02f, -0.02f), new Vector3(0.56f, 0.14f, 0.54f), accent);
                    Cube(a, new Vector3(0f, top - 0.07f, 0.34f), new Vector3(0.42f, 0.03f, 0.2f), Color.Lerp(accent, Color.black, 0.25f));
                    break;
                case 20: // boss helm: closed with a visor slit and a crest
                    Cube(a, new Vector3(0f, 0.36f, 0f), new Vector3(0.58f, 0.5f, 0.58f), Hex("8a8fa0"));
                    Cube(a, new Vector3(0f, 0.3f, 0.295f), new Vector3(0.4f, 0.05f, 0.02f), ink);
                    Cube(a, new Vector3(0f, 0.7f, -0.04f), new Vector3(0.06f, 0.18f, 0.5f), red);
                    break;
                case 21: // ice crown
                    for (int i = 0; i < 5; i++)
                        Cube(a, new Vector3(-0.2f + i * 0.1f, top + 0.04f + (i % 2) * 0.05f, 0.1f), new Vector3(0.06f, 0.14f + (i % 2) * 0.08f, 0.06f), Hex("bff6ff"), true);
                    Cube(a, new Vector3(0f, top - 0.03f, 0f), new Vector3(0.5f, 0.04f, 0.5f), Hex("8af0ff"));
                    break;
                case 22: // witch hat, its tip bent back
                    Cube(a, new Vector3(0f, top, 0f), new Vector3(0.8f, 0.04f, 0.8f), Hex("2a2433"));
                    for (int i = 0; i < 4; i++)
                        Cube(a, new Vector3(0f, top + 0.1f + i * 0.12f, -i * 0.03f), new Vector3(0.44f - i * 0.1f, 0.14f, 0.44f - i * 0.1f), Hex("2a2433"));
                    Cube(a, new Vector3(0f, top + 0.05f, 0f), new Vector3(0.46f, 0.05f, 0.46f), Hex("b46bff"));
                    break;
                case 23: // skull helm
                    Cube(a, new Vector3(0f, 0.4f, -0.01f), new Vector3(0.58f, 0.46f, 0.56f), Hex("e8e0cc"));
                    Pair(a, new Vector3(0.11f, 0.3f, 0.27f), new Vector3(0.1f, 0.08f, 0.02f), ink);
                    Cube(a, new Vector3(0f, 0.22f, 0.27f), new Vector3(0.04f, 0.04f, 0.02f), ink);
                    break;
                case 24: // crown of flames
                    for (int i = 0; i < 6; i++)
                    {
                        float ang = i / 6f * Mathf.PI * 2f;
                        // Six flames on a ring of radius 0.2, every 60 degrees, alternating tall
                        // pale flames and short orange ones.
                        Cube(a, new Vector3(Mathf.Cos(ang) * 0.2f, top + 0.06f + (i % 2) * 0.05f, Mathf.Sin(ang) * 0.2f), new Vector3(0.08f, 0.16f + (i % 2) * 0.06f, 0.08f), i % 2 == 0 ? Hex("ffb23a") : Hex("ffe680"), true);
                    }
                    break;
                case 25: // big round hat with a ribbon
                    Cube(a, new Vector3(0f, top, 0f), new Vector3(0.92f, 0.04f, 0.92f), accent);
                    Cube(a, new Vector3(0f, top + 0.1f, 0f), new Vector3(0.46f, 0.18f, 0.46f), accent);
                    Cube(a, new Vector3(0f, top + 0.04f, 0f), new Vector3(0.48f, 0.05f, 0.48f), Color.Lerp(accent, Color.white, 0.5f));
                    break;
                case 26: // top hat
                    Cube(a, new Vector3(0f, top, 0f), new Vector3(0.6f, 0.04f, 0.6f), ink);
                    Cube(a, new Vector3(0f, top + 0.2f, 0f), new Vector3(0.4f, 0.36f, 0.4f), ink);
                    Cube(a, new Vector3(0f, top + 0.06f, 0f), new Vector3(0.42f, 0.06f, 0.42f), accent);
                    break;
                case 27: // cowboy hat, brim turned up at the sides
                    Cube(a, new Vector3(0f, top, 0f), new Vector3(0.56f, 0.04f, 0.8f), Hex("8a6040"));
                    Pair(a, new Vector3(0.34f, top + 0.05f, 0f), new Vector3(0.14f, 0.04f, 0.7f), Hex("8a6040"));
                    Cube(a, new Vector3(0f, top + 0.12f, 0f), new Vector3(0.44f, 0.2f, 0.46f), Hex("8a6040"));
                    Cube(a, new Vector3(0f, top + 0.04f, 0f), new Vector3(0.46f, 0.04f, 0.48f), accent);
                    break;
                case 28: // beret
                    Cube(a, new Vector3(0.04f, top, 0f), new Vector3(0.6f, 0.08f, 0.58f), accent).transform.localRotation = Quaternion.Euler(0f, 0f, -8f);
                    Cube(a, new Vector3(0.04f, top + 0.06f, 0f), new Vector3(0.04f, 0.05f, 0.04f), accent);
                    break;
                case 29: // wizard hat with stars
                    Cube(a, new Vector3(0f, top, 0f), new Vector3(0.8f, 0.04f, 0.8f), Hex("2a56c4"));
                    for (int i = 0; i < 5; i++)
                        Cube(a, new Vector3(0f, top + 0.08f + i * 0.1f, -i * 0.02f), new Vector3(0.46f - i * 0.09f, 0.1f, 0.46f - i * 0.09f), Hex("2a56c4"));
                    Cube(a, new Vector3(0.1f, top + 0.14f, 0.22f), new Vector3(0.05f, 0.05f, 0.02f), Hex("ffd34d"), true);
                    Cube(a, new Vector3(-0.06f, top + 0.3f, 0.15f), new Vector3(0.04f, 0.04f, 0.02f), Hex("ffd34d"), true);
                    break;
                case 30: // samurai kasa: a flat straw cone
                    for (int i = 0; i < 3; i++)
                        Cube(a, new Vector3(0f, top + i * 0.05f, 0f), new Vector3(0.95f - i * 0.3f, 0.05f, 0.95f - i * 0.3f), i % 2 == 0 ? straw : Color.Lerp(straw, Color.black, 0.15f));
                    break;
                case 31: // straw hat with a red band
                    Cube(a, new Vector3(0f, top, 0f), new Vector3(0.84f, 0.04f, 0.84f), straw);
                    Cube(a, new Vector3(0f, top + 0.1f, 0f), new Vector3(0.46f, 0.16f, 0.46f), straw);
                    Cube(a, new Vector3(0f, top + 0.05f, 0f), new Vector3(0.48f, 0.05f, 0.48f), red);
                    break;
                case 32: // imperial crown on a velvet cap
                    // A velvet cap fills the inside of the crown ring.
                    Cube(a, new Vector3(0f, top + 0.06f, 0f), new Vector3(0.36f, 0.16f, 0.36f), Hex("8a1020"));
                    Crown(a, top, 0.46f, gold, Hex("63e6ff"));
                    Cube(a, new Vector3(0f, top + 0.2f, 0f), new Vector3(0.06f, 0.1f, 0.06f), gold);
                    break;
            }
        }

        // A gold ring of width w with four points and a glowing gem at the front.
        static void Crown(Transform parent, float y, float w, Color gold, Color gem)
        {
            // The ring is w wide and 0.08 tall at height y.
            Cube(parent, new Vector3(0f, y, 0f), new Vector3(w, 0.08f, w), gold);
            for (int i = 0; i < 4; i++)
                Cube(parent, new Vector3((i % 2 == 0 ? -1f : 1f) * w * 0.4f, y + 0.08f, (i < 2 ? -1f : 1f) * w * 0.4f), new Vector3(0.06f, 0.1f, 0.06f), gold);
            // The gem sits just past the ring's front face at w / 2.
            Cube(parent, new Vector3(0f, y + 0.01f, w * 0.5f + 0.01f), new Vector3(0.06f, 0.06f, 0.02f), gem, true);
        }
    }
}
