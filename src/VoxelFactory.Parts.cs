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
            if (h != null && h.StartsWith("#")) h = h.Substring(1);
            if (h == null || (h.Length != 6 && h.Length != 8)
                || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
                return new Color(0.5f, 0.5f, 0.5f, 1f);
            if (h.Length == 6) v = (v << 8) | 0xff;
            return new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }

        // ---------------- boxes, pivots, materials ----------------

        /// <summary>Scale of every character's head pivot (the rig's big-head proportions).</summary>
        public const float HeadScale = 1.1f;

        static Mesh boxMesh;
        // A unit cube centred on its origin; each box scales it by its size.
        static Mesh BoxMesh
        {
            get
            {
                if (boxMesh != null) return boxMesh;
                var v = new List<Vector3>(); var n = new List<Vector3>(); var t = new List<int>();
                Vector3[] dirs = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
                foreach (var d in dirs)
                {
                    // two axes across the face, ordered so the winding faces outward
                    Vector3 a = d.x != 0f ? Vector3.forward * d.x : Vector3.right * (d.y != 0f ? d.y : -d.z);
                    Vector3 b = Vector3.Cross(a, d);
                    int i0 = v.Count;
                    foreach (var c in new[] { -a - b, -a + b, a + b, a - b }) { v.Add((d + c) * 0.5f); n.Add(d); }
                    t.AddRange(new[] { i0, i0 + 1, i0 + 2, i0, i0 + 2, i0 + 3 });
                }
                boxMesh = new Mesh { name = "VoxelBox" };
                boxMesh.SetVertices(v); boxMesh.SetNormals(n); boxMesh.SetTriangles(t, 0);
                boxMesh.RecalculateBounds();
                return boxMesh;
            }
        }

        static Material unlitBase, litBase;
        /// <summary>The plain unlit material that every glowing colour is copied from.</summary>
        public static Material UnlitBase => unlitBase ??= new Material(Shader.Find("Unlit/Color")) { name = "VoxelUnlit" };
        static Material LitBase => litBase ??= new Material(Shader.Find("Standard")) { name = "VoxelLit" };

        static readonly Dictionary<(Color32, bool), Material> litCache = new Dictionary<(Color32, bool), Material>();
        static readonly Dictionary<Color32, Material> unlitCache = new Dictionary<Color32, Material>();

        /// <summary>Shared lit material of one colour; emis adds a faint glow of the same colour so
        /// the box still reads in the dark.</summary>
        public static Material Lit(Color c, bool emis = true)
        {
            var key = ((Color32)c, emis);
            if (litCache.TryGetValue(key, out var m) && m != null) return m;
            m = new Material(LitBase) { color = c };
            if (emis)
            {
                m.EnableKeyword("_EMISSION");
                m.SetColor("_EmissionColor", c * 0.12f);
            }
            litCache[key] = m;
            return m;
        }

        /// <summary>Shared unlit (glowing) material of one colour.</summary>
        public static Material Unlit(Color c)
        {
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
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localScale = size;
            go.AddComponent<MeshFilter>().sharedMesh = BoxMesh;
            var r = go.AddComponent<MeshRenderer>();
            r.sharedMaterial = glow ? Unlit(c) : Lit(c, emis);
            r.shadowCastingMode = shadows ? ShadowCastingMode.On : ShadowCastingMode.Off;
            r.enabled = visible;
            if (collider) go.AddComponent<BoxCollider>();
            return go;
        }

        /// <summary>An empty transform under parent at pos, to move a group of boxes together.</summary>
        public static Transform Pivot(Transform parent, Vector3 pos, string name)
        {
            var t = new GameObject(name).transform;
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
            float w = width / steps;
            Cube(head, new Vector3(0f, y - 0.02f, z - 0.01f), new Vector3(width, 0.05f, 0.05f), hair);
            for (int i = 0; i < steps; i++)
            {
                float t = (i + 0.5f) / steps * 2f - 1f;          // -1 at the left temple, 1 at the right
                float x = t * width * 0.5f;
                float h = len * (1f + 0.6f * Mathf.Abs(t)) + (i % 2 == 0 ? 0.015f : 0f);
                bool mid = centerGap && Mathf.Abs(x) < w;
                if (mid) h = len * 0.35f;
                var s = Cube(head, new Vector3(x, y - 0.03f - h * 0.5f, z), new Vector3(w * 1.02f, h, 0.04f), i % 3 == 1 ? shine : hair);
                if (mid) s.transform.localRotation = Quaternion.Euler(0f, 0f, x < 0f ? -25f : 25f);
            }
        }
    }
}
