using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    // Box builders and the meshes made from them.
    public partial class WorldGen
    {
        /// <summary>An axis-aligned coloured box; glow boxes go to the unlit material.</summary>
        public struct Box
        {
            public Vector3 min, max;
            public Color col;
            public bool collide, glow;
        }

        /// <summary>Mesh builder: vertices, colours, normals and triangles.</summary>
        public class MB
        {
            public readonly List<Vector3> v = new List<Vector3>();
            public readonly List<Color> c = new List<Color>();
            public readonly List<Vector3> n = new List<Vector3>();
            public readonly List<int> t = new List<int>();

            /// <summary>Two triangles over the last four vertices added (indices relative to them).</summary>
            public void Quad(int a, int b, int c2, int d)
            {
                int o = v.Count - 4;
                t.Add(o + a); t.Add(o + c2); t.Add(o + b);
                t.Add(o + b); t.Add(o + c2); t.Add(o + d);
            }

            /// <summary>A flat quad a-b-c-d (clockwise seen from the side it faces) with one colour.</summary>
            public void Quad(Vector3 a, Vector3 b, Vector3 c2, Vector3 d, Vector3 normal, Color col)
            {
                int o = v.Count;
                v.Add(a); v.Add(b); v.Add(c2); v.Add(d);
                for (int k = 0; k < 4; k++) { n.Add(normal); c.Add(col); }
                t.Add(o); t.Add(o + 1); t.Add(o + 2);
                t.Add(o); t.Add(o + 2); t.Add(o + 3);
            }
        }

        // The magic-forest cap colours (mushrooms, droplets, gems).
        static readonly string[] forestCaps = { "ff5ac8", "b46bff", "3fe0c0", "63e6ff", "ffb04a", "8aff6a" };

        static Color C(string h) { return VoxelFactory.Hex(h); }

        /// <summary>Wind sway weight 0..1 carried in the colour's alpha (1 = still).</summary>
        static Color Sw(Color c, float k) { c.a = 1f - Mathf.Clamp01(k); return c; }

        // The frame of the current landmark for LeanCube/FrameCube: base point, orientation and lean.
        [System.ThreadStatic] static Vector3 frameBase;
        [System.ThreadStatic] static bool frameAlongX;
        [System.ThreadStatic] static float frameTan;
        static void SetFrame(float x, float g, float z, bool alongX, float tan) { frameBase = new Vector3(x, g, z); frameAlongX = alongX; frameTan = tan; }

        /// <summary>A box in the landmark frame with lean: u across the blade, v along it.</summary>
        void LeanCube(float u, float y, float v, float su, float sy, float sv, Color col, bool solid = false, bool lit = false)
        {
            float du = (y - frameBase.y) * frameTan;
            if (frameAlongX) Cube(frameBase.x + v, y, frameBase.z + u + du, sv, sy, su, col, solid, lit);
            else Cube(frameBase.x + u + du, y, frameBase.z + v, su, sy, sv, col, solid, lit);
        }

        /// <summary>A box in the landmark frame: u along the body, v across it.</summary>
        void FrameCube(float u, float y, float v, float su, float sy, float sv, Color col, bool solid = false, bool lit = false)
        {
            if (frameAlongX) Cube(frameBase.x + u, y, frameBase.z + v, su, sy, sv, col, solid, lit);
            else Cube(frameBase.x + v, y, frameBase.z + u, sv, sy, su, col, solid, lit);
        }

        /// <summary>
        /// A box standing on y, centred on (x, z). Structures built during generation go to the
        /// static boxes; decoration goes to the tile being filled. Scaled about heroC by heroK.
        /// </summary>
        void Cube(float x, float y, float z, float sx, float sy, float sz, Color col, bool solid = false, bool lit = false)
        {
            if (heroK != 1f)
            {
                x = heroC.x + (x - heroC.x) * heroK; y = heroC.y + (y - heroC.y) * heroK; z = heroC.z + (z - heroC.z) * heroK;
                sx *= heroK; sy *= heroK; sz *= heroK;
            }
            var b = new Box
            {
                min = new Vector3(x - sx * 0.5f, y, z - sz * 0.5f),
                max = new Vector3(x + sx * 0.5f, y + sy, z + sz * 0.5f),
                col = col, collide = solid, glow = lit
            };
            long k = Key2(FloorDiv(Mathf.FloorToInt(x), ChunkSize), FloorDiv(Mathf.FloorToInt(z), ChunkSize));
            Tile t = curTile;
            if (t != null && !buildingStatic)
            {
                if (!t.boxes.TryGetValue(k, out var tl)) t.boxes[k] = tl = new List<Box>();
                tl.Add(b);
                return;
            }
            lock (staticBoxes)
            {
                if (!staticBoxes.TryGetValue(k, out var l)) staticBoxes[k] = l = new List<Box>();
                l.Add(b);
            }
        }

        /// <summary>The faces of a box (bottom and top can be left out), outward, clockwise.</summary>
        public static void BoxFaces(MB m, Vector3 a, Vector3 b, Color col, bool skipBottom, bool skipTop)
        {
            Vector3 p000 = new Vector3(a.x, a.y, a.z), p100 = new Vector3(b.x, a.y, a.z);
            Vector3 p010 = new Vector3(a.x, b.y, a.z), p110 = new Vector3(b.x, b.y, a.z);
            Vector3 p001 = new Vector3(a.x, a.y, b.z), p101 = new Vector3(b.x, a.y, b.z);
            Vector3 p011 = new Vector3(a.x, b.y, b.z), p111 = new Vector3(b.x, b.y, b.z);
            if (!skipTop) m.Quad(p010, p011, p111, p110, Vector3.up, col);
            if (!skipBottom) m.Quad(p000, p100, p101, p001, Vector3.down, col);
            m.Quad(p000, p010, p110, p100, Vector3.back, col);
            m.Quad(p101, p111, p011, p001, Vector3.forward, col);
            m.Quad(p001, p011, p010, p000, Vector3.left, col);
            m.Quad(p100, p110, p111, p101, Vector3.right, col);
        }

        static Mesh ToMesh(MB m, string name)
        {
            var mesh = new Mesh { name = name };
            if (m.v.Count > 65000) mesh.indexFormat = IndexFormat.UInt32;
            mesh.SetVertices(m.v);
            mesh.SetColors(m.c);
            mesh.SetTriangles(m.t, 0);
            if (m.n.Count == m.v.Count) mesh.SetNormals(m.n); else mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>An object holding the lit mesh, with a child for the glowing one if it has any.</summary>
        public static GameObject MakeObject(Transform parent, string name, MB lit, MB glow, Material litMat, Material glowMat)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<MeshFilter>().sharedMesh = ToMesh(lit, name);
            go.AddComponent<MeshRenderer>().sharedMaterial = litMat;
            if (glow != null && glow.v.Count > 0)
            {
                var g = new GameObject(name + "_Glow");
                g.transform.SetParent(go.transform, false);
                g.AddComponent<MeshFilter>().sharedMesh = ToMesh(glow, name + "_Glow");
                var r = g.AddComponent<MeshRenderer>();
                r.sharedMaterial = glowMat;
                r.shadowCastingMode = ShadowCastingMode.Off;
            }
            return go;
        }

        /// <summary>One object for a list of boxes (boxes given in the parent's space).</summary>
        public static GameObject BuildBoxMesh(Transform parent, string name, List<Box> boxes, Material lit, Material glow, bool collide, bool shadows = true)
        {
            MB ml = new MB(), mg = new MB();
            foreach (Box b in boxes) BoxFaces(b.glow ? mg : ml, b.min, b.max, b.col, false, false);
            GameObject go = MakeObject(parent, name, ml, mg, lit, glow);
            if (!shadows) go.GetComponent<MeshRenderer>().shadowCastingMode = ShadowCastingMode.Off;
            if (collide)
                foreach (Box b in boxes)
                    if (b.collide)
                    {
                        var bc = go.AddComponent<BoxCollider>();
                        bc.center = (b.min + b.max) * 0.5f;
                        bc.size = b.max - b.min;
                    }
            return go;
        }

        /// <summary>BuildBoxMesh split into square chunks of the given side (by box centre).</summary>
        public static void BuildBoxMeshChunked(Transform parent, string name, List<Box> boxes, Material lit, Material glow, bool collide, float chunk)
        {
            var parts = new Dictionary<long, List<Box>>();
            var order = new List<long>();
            foreach (Box b in boxes)
            {
                Vector3 c = (b.min + b.max) * 0.5f;
                long k = Key2(Mathf.FloorToInt(c.x / chunk), Mathf.FloorToInt(c.z / chunk));
                if (!parts.TryGetValue(k, out var l)) { parts[k] = l = new List<Box>(); order.Add(k); }
                l.Add(b);
            }
            foreach (long k in order) BuildBoxMesh(parent, name, parts[k], lit, glow, collide);
        }
    }
}
