/*
 * Declares WorldMode's nested data types and a few helpers used while building the world. Small
 * context structs passed by ref carry shared state into the helpers. Box appends axis-aligned
 * boxes raised by a base height. AddSkyFloorTile keeps only floor tiles inside a circle, groups
 * them by a cell key and adds side geometry at the rim. AddNavNode and LinkNav grow a node list
 * and a parallel adjacency list that must stay the same length, and AddPlanet places sprites on a
 * sphere of radius 388 that share one lazily created material.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Holds the base height that Box adds to every y0.
        /// </summary>
        struct BoxCtx
        {
            public float Y;
        }

        /// <summary>
        /// Shared state for AddSkyFloorTile. R2 is compared against squared distances from the
        /// origin, so it acts as a squared radius. parts collects tiles by cell key, and sides
        /// receives rim geometry. The dictionary and sides are references, so anything added
        /// through them outlives the call.
        /// </summary>
        struct SkyFloorCtx
        {
            public float R2;
            public WorldMode owner;
            public Dictionary<long, WorldGen.MB> parts;
            public float y;
            public WorldGen.MB sides;
        }

        /// <summary>
        /// edges is indexed like navNodes: entry i lists the indices of the nodes linked to node i.
        /// </summary>
        struct NavCtx
        {
            public WorldMode owner;
            public List<List<int>> edges;
        }

        /// <summary>
        /// c fixes only the x/z centre, and c.y is ignored. The box rises from a.Y + y0 by size.y.
        /// For example, c=(0,_,0), size=(2,3,4), y0=1 and a.Y=5 give min (-1,6,-2) and max (1,9,2).
        /// </summary>
        private static void Box(List<WorldGen.Box> list, Vector3 c, Vector3 size, float y0, Color col, bool collide, [Optional, DefaultParameterValue(false)] bool glow, ref BoxCtx a)
        {
            list.Add(new WorldGen.Box
            {
                min = new Vector3(c.x - size.x / 2, a.Y + y0, c.z - size.z / 2),
                max = new Vector3(c.x + size.x / 2, a.Y + y0 + size.y, c.z + size.z / 2),
                col = col,
                collide = collide,
                glow = glow
            });
        }

        void AddSkyFloorTile(float x, float z, float t, ref SkyFloorCtx a)
        {
            // (mx, mz) is the centre of the tile spanning x..x+t and z..z+t.
            float mx = x + t / 2, mz = z + t / 2;
            // A tile whose centre lies outside the circle is dropped whole, so the floor's outline
            // steps by tile size.
            if (mx * mx + mz * mz > a.R2) return;
            Color col = SkyFloorColor(mx, mz);
            // Tiles whose centre is within 130 of the origin group into 24-unit cells, and farther
            // ones into 48-unit cells.
            float cell = Mathf.Sqrt(mx * mx + mz * mz) < 130 ? 24f : 48f;
            int u = Mathf.FloorToInt(mx / cell), v = Mathf.FloorToInt(mz / cell);
            // For example, mx=10 and mz=-5 (cell 24) give u=0 and v=-1. (uint)v is 4294967295, so
            // the key is 4294967295. For 48-unit cells, bit 30 is XORed in, so they never share a
            // key with a 24-unit cell of the same u and v.
            long key = ((long)u << 32) ^ (uint)v ^ (cell > 30f ? 1L << 30 : 0);
            // The entry is created on the first use of its key, and later tiles in the same cell
            // reuse it.
            if (!a.parts.TryGetValue(key, out WorldGen.MB m)) a.parts[key] = m = new WorldGen.MB();
            m.Quad(new Vector3(x, a.y, z), new Vector3(x, a.y, z + t), new Vector3(x + t, a.y, z + t), new Vector3(x + t, a.y, z),
                Vector3.up, col);
            bool border = false;
            // Tests the centres of the four neighbouring tiles (±t in x, then ±t in z). For
            // example, with R2=10000, t=4 and x=96, z=0, the centre is (98,2) at 9608, so the tile
            // is kept. Its +x neighbour at (102,2) gives 10408 > R2, so the tile counts as a
            // border tile.
            for (int s = 0; s < 4; s++)
            {
                float dx = mx + (s == 0 ? t : s == 1 ? -t : 0);
                float dz = mz + (s == 2 ? t : s == 3 ? -t : 0);
                if (dx * dx + dz * dz > a.R2) { border = true; break; }
            }
            // Border tiles add a box covering the tile footprint, from 2.2 below the floor height
            // to 0.01 below it, to sides.
            if (border) WorldGen.BoxFaces(a.sides, new Vector3(x, a.y - 2.2f, z), new Vector3(x + t, a.y - 0.01f, z + t), C("dfc294"), false, true);
        }

        int AddNavNode(Vector3 p, ref NavCtx a)
        {
            // Appending to both lists keeps their indices aligned. This holds only if navNodes and
            // a.edges have equal length on entry.
            navNodes.Add(p);
            a.edges.Add(new List<int>());
            return navNodes.Count - 1;
        }

        void LinkNav(int a, int b, ref NavCtx c)
        {
            // A negative index is silently ignored, so a -1 result can be passed without a check.
            // An index at or past the count throws from the List indexer.
            if (a < 0 || b < 0) return;
            // Links are stored in both directions with no duplicate check. Linking the same pair
            // twice adds two entries to each list, and a == b adds the node to its own list twice.
            c.edges[a].Add(b);
            c.edges[b].Add(a);
        }

        void AddPlanet(float yaw, float elev, float size, int style, string a, string b, string glow, bool ring = false)
        {
            // A negative pitch about x tilts forward upward, so a positive elev puts the planet
            // above the horizon. For example, yaw=90 and elev=0 give (1,0,0), a local position of
            // (388,0,0).
            Vector3 d = Quaternion.Euler(-elev, yaw, 0) * Vector3.forward;
            var go = new GameObject("Planeta");
            go.transform.SetParent(skyDecor, false);
            go.transform.localPosition = d * 388f;
            go.transform.localScale = Vector3.one * size;
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = PlanetSprite(style, C(a), C(b), C(glow), ring);
            // The shared material is created on the first call only. If the shader is not found,
            // planetMat stays null, the renderer keeps its default material, and the lookup is
            // retried on the next call.
            if (planetMat == null)
            {
                Shader sh = Shader.Find("Sprites/Default");
                if (sh != null) planetMat = new Material(sh) { hideFlags = HideFlags.HideAndDontSave };
            }
            if (planetMat != null) sr.sharedMaterial = planetMat;
            // Order -50 draws these sprites beneath any sprite in the same sorting layer with a
            // higher order.
            sr.sortingOrder = -50;
            planetSprites.Add(sr);
        }

        class Glyph
        {
            public SpriteRenderer sr;
            public Vector3 from, to;
            public float t, dur, arc;
            public Color c;
        }

        class RemoteBoat
        {
            public uint owner;
            public Transform t;
            public Vector3 pos;
            public float yaw, seen;
            public bool active;
            public int type = -1;
            public string look = "";
            public bool captain;
            public int captainSeat;
            public Interactable it;
        }

        class BedChunk
        {
            public long key;
            public int cx, cz;
            public GameObject ground, deco;
            public Mesh mesh;
            public Vector3[] v;
            public Color32[] baseCol, col;
            /// <summary>
            /// readonly only fixes the list references, and their contents are still changed in
            /// place.
            /// </summary>
            public readonly List<GameObject> extras = new List<GameObject>();
            public readonly List<Interactable> its = new List<Interactable>();
        }

        class UnderFish
        {
            public Transform t;
            public Vector3 center, flee;
            public float radius, speed, phase, y, bob;
            public int kind;
        }

        class GiantChest
        {
            public Transform root, body, lid, inner, orbit;
            public Light light;
        }

        class GuildMember
        {
            public string name;
            public int role;
            public bool online;
        }

        class GuildInfo
        {
            public int colA, colB, emblem;
            public string name = "";
            public string tag = "";
            public string leader = "";
            public readonly List<GuildMember> members = new List<GuildMember>();
        }

        class BuildItemDef
        {
            public string name;
            public int price;
            public int cat;
            public float radius;
        }

        class LotView
        {
            public string key;
            public Vector3 c;
            public bool sky;
            public Transform root, content, roof;
            public Interactable it;
            public Vector3 signPos;
            /// <summary>
            /// Looked up again on every access rather than cached. It is null when WorldMode.I is
            /// null or FindPlot finds nothing for key.
            /// </summary>
            public PlotData Data => WorldMode.I != null ? WorldMode.I.FindPlot(key) : null;
        }

        class GroundLoot
        {
            public Item item;
            public Transform root, gem, beam;
            public Vector3 pos;
            public float born, popT;
            public Vector3 from;
            public uint id, owner;
            public string ownerName;
            public bool remote;
        }

        class MapRegion
        {
            public string name;
            public Zone zone;
            public Vector3 pos;
            public float span;
            public string extra;
        }

        class MobPuppet
        {
            public Fighter f;
            public float seen;
            public uint owner;
        }

        class Dialog
        {
            public string title, text;

            /// <summary>
            /// Returns the same dialog so calls can be chained, and buttons keep the order they
            /// were added in.
            /// </summary>
            public Dialog Add(string label, Action a)
            {
                buttons.Add(new KeyValuePair<string, Action>(label, a));
                return this;
            }

            public Color color = Color.white;
            public readonly List<KeyValuePair<string, Action>> buttons = new List<KeyValuePair<string, Action>>();
        }

        class NightLight
        {
            public Transform tr;
            public Color col;
            public Light light;
            public float baseIntensity;
            public bool sky;
            public SpriteRenderer halo, pool;
            public float flicker, cur;
            public float haloAlpha = 0.7f;
            public float poolAlpha = 0.55f;
        }

        [Serializable]
        class ItemList
        {
            public List<Item> items = new List<Item>();
        }

        class RaidRoom
        {
            public Vector2Int c;
            public int hw, hh, shape, wing, index;
            public bool boss, miniboss, branch, entrance, active;
            public Vector3 center;
        }

        class Tomb { public GameObject go; public Vector3 pos; public Interactable it; public string name; }

        public class TombAngel : MonoBehaviour
        {
            public Transform angel, wingL, wingR;
            Vector3 basePos;
            float t;

            void Start()
            {
                // angel, wingL and wingR must be assigned before Start runs, because Start and
                // Update use them directly.
                basePos = angel.localPosition;
                // A random phase in 0..5 keeps several angels from moving in step.
                t = UnityEngine.Random.value * 5f;
            }

            void Update()
            {
                t += Time.deltaTime;
                // Offsets sway up to ±0.15 in x and ±0.18 in y around the cached start position.
                angel.localPosition = basePos + new Vector3(Mathf.Sin(t * 0.6f) * 0.15f, Mathf.Sin(t * 1.4f) * 0.18f, 0);
                // Yaw swings between -50 and -10 degrees.
                angel.localRotation = Quaternion.Euler(0, Mathf.Sin(t * 0.5f) * 20f - 30f, 0);
                // The wings mirror each other, each swinging ±22 degrees around ±25.
                float flap = Mathf.Sin(t * 3f) * 22f;
                wingL.localRotation = Quaternion.Euler(0, -25f + flap, 0);
                wingR.localRotation = Quaternion.Euler(0, 25f - flap, 0);
                // The chance per frame of deltaTime*4 averages about four motes a second. At 60
                // fps it is about 0.067 per frame.
                if (UnityEngine.Random.value < Time.deltaTime * 4f)
                {
                    // The scope from NetSync.Local() is disposed when the block exits, even if
                    // Fx.Mote throws.
                    using (NetSync.Local())
                    {
                        Fx.Mote(angel.position + UnityEngine.Random.insideUnitSphere * 0.5f, Vector3.down * 0.3f, Color.white,
                            new Color(1f, 0.95f, 0.7f), 0.06f, 1.2f, 0f);
                    }
                }
            }
        }

        // Tentáculos del kraken: cordón articulado de segmentos con golpe (slam) telegrafiado.
        class SeaTentacle
        {
            public Transform yaw;
            public Transform[] segs;
            public float phase, restYaw, slamYaw;
            public float slamT = -1f;
            public float windup = 1.3f;
        }

        class SeaBoss
        {
            public MonsterDef def;
            public Vector3 home;
            public Fighter f;
            public Transform vis, captain, claw;
            public bool kraken, awake;
            public float respawnAt, atkCd, specialCd, callCd, visY, yaw, orbitAng, flipCd, hitShake, lastHp, fogT, clawUp;
            public int divesDone;
            public readonly List<Transform> beard = new List<Transform>();
            public readonly List<SeaTentacle> tents = new List<SeaTentacle>();
            public float dive = -1f;
            public float orbitDir = 1f;
        }

        class SeaEvt
        {
            public float at;
            public Action strike;
            public SeaBoss sb;
        }

        class SurfaceCritter
        {
            public Transform t;
            public Vector3 center, dir;
            public float phase, speed, radius, timer, seed;
            public int kind;
            public bool airborne;
        }

        public class TavernInfo
        {
            public string name;
            public Rect area;
            public GameObject roof;
            public Vector3 firePos;
            public bool normalCam;
            public GameObject upper;
            public float upperY;
            public bool tavern = true;
        }

        class Comet
        {
            public Transform root;
            public SpriteRenderer head;
            public SpriteRenderer[] tail;
            public Vector3[] hist;
            public Vector3 a, b;
            public float t, dur;
            public Color c;
        }

        class RemoteStatus
        {
            public float hp, maxHp, time;
            public int power;
        }

        class InspectData
        {
            public uint id;
            public string name;
            public int level, power, bestWeapon, bestWeaponLv;
            public string bestWeaponItem;
            public readonly List<Item> equipped = new List<Item>();
            public readonly List<Item> bag = new List<Item>();
        }

        class FoodSpot
        {
            public string name;
            public BuffKind buff;
            public float heal, readyAt;
            public GameObject visual;
            public bool upper;
        }

        class Ripple
        {
            public Vector3 p;
            public float t0, amp, maxR;
        }

        class WakePt
        {
            public Vector3 p, right;
            public float t, k;
        }

        class WakeTrail
        {
            public Transform src;
            public float halfW, halfLen;
            public Mesh mesh;
            public GameObject go;
            public Vector3 last;
            public float sampleT, rippleT, speed;
            public readonly List<WakePt> pts = new List<WakePt>();
            public readonly List<Vector3> v = new List<Vector3>();
            public readonly List<Color32> c = new List<Color32>();
            public readonly List<int> tri = new List<int>();
        }

        class WindStreak
        {
            public Transform t;
            public Material m;
            public Vector3 p, v;
            public float age, life, len, a;
        }

        struct CardAction
        {
            public string icon;
            public string label;
            public Color color;
            public Action run;
        }

        struct MapView
        {
            public bool sky;
            public Vector2 c;
            public float z;
            public int sel;
        }
    }

}
