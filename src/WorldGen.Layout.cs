using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace SelvaNex
{
    // The realms' layout (islands, capitals, port, tree) and the generation entry.
    public partial class WorldGen
    {
        /// <summary>An island of the layout: centre and radius in layout units.</summary>
        sealed class Island
        {
            public Vector2 c;
            public float r;
            public Zone zone;
            public bool big, alpine;
            public string name;
        }

        // Midgard's islands, out in the ocean past the coast (layout 1026).
        static readonly Island[] Islands =
        {
            new Island { c = new Vector2(1500f, 320f), r = 70f, zone = Zone.Volcano, big = true, name = "Ilha do Fogo" },
            new Island { c = new Vector2(-320f, 1540f), r = 66f, zone = Zone.Crystal, big = true, name = "Ilha de Cristal" },
            new Island { c = new Vector2(-1460f, -560f), r = 62f, zone = Zone.Pirate, big = true, name = "Ilha dos Piratas" },
            new Island { c = new Vector2(520f, -1500f), r = 58f, zone = Zone.Ice, big = true, alpine = true, name = "Ilha Alpina" },
            new Island { c = new Vector2(1240f, -940f), r = 24f, zone = Zone.Jungle },
            new Island { c = new Vector2(-1160f, 1080f), r = 22f, zone = Zone.Meadow },
            new Island { c = new Vector2(920f, 1280f), r = 20f, zone = Zone.Forest },
            new Island { c = new Vector2(-1620f, 420f), r = 20f, zone = Zone.Desert },
        };

        // Valhar's islets, in its outer sea (coast 1719..1863).
        static readonly Island[] ValharIslets =
        {
            new Island { c = new Vector2(1960f, 700f), r = 60f, zone = Zone.Pirate, name = "Ilhota dos Piratas" },
            new Island { c = new Vector2(-600f, 2000f), r = 48f, zone = Zone.Crystal },
            new Island { c = new Vector2(700f, -1990f), r = 44f, zone = Zone.Jungle },
        };

        /// <summary>Valhar's three faction capitals (world = layout there).</summary>
        public static readonly Vector2[] Capitals = { Polar(90f, 120f), Polar(210f, 120f), Polar(330f, 120f) };
        public static readonly string[] FactionNames = { "Ordem do Sol", "Legião Rubra", "Irmandade da Lua" };
        public static readonly Color[] FactionColors = { VoxelFactory.Hex("e8b84a"), VoxelFactory.Hex("d8453c"), VoxelFactory.Hex("4a8ae8") };
        /// <summary>Valhar's port on the west coast, reached by the road from capital 1.</summary>
        public static readonly Vector2 ValharPort = new Vector2(-1660f, 0f);
        /// <summary>Midgard's Porto do Sol, on the east coast where the land meets the sea (layout 990, between coastIn and coastOut).</summary>
        public static Vector2 PortPos { get { return ToWorld(new Vector2(220f * S, 0f)); } }
        /// <summary>The rune circle inside the Mother Tree's trunk, its doorway and its guard.</summary>
        public static readonly Vector3 TreeCircle = new Vector3(0.5f, 2f, 0.5f);
        public static readonly Vector3 TreeDoor = new Vector3(0.5f, 2f, -15f);
        public static readonly Vector3 SentinelPos = new Vector3(6f, 2f, -16f);

        /// <summary>Loading progress 0..1 of Generate.</summary>
        public float Progress { get { return Mathf.Clamp01(0.05f + 0.55f * spotProgress + 0.4f * mapProgress); } }

        /// <summary>Builds the world under parent; data work may run on a worker (see GenerateRoutine).</summary>
        public void Generate(Transform parent)
        {
            Setup(parent);
            GenerateData();
            FinishMaps();
        }

        /// <summary>Generate for a loading screen: the data work runs on a worker, Progress tracks it.</summary>
        public IEnumerator GenerateRoutine(Transform parent)
        {
            Setup(parent);
            Task job = Task.Run(() => GenerateData());
            while (!job.IsCompleted) yield return null;
            if (job.IsFaulted) throw job.Exception.InnerException;
            FinishMaps();
        }

        void Setup(Transform parent)
        {
            // The statics follow the realm being built.
            Zones.LevelOffset = realm == 0 ? 0 : 14; Zones.Realm = realm;
            WarpK = realm == 0 ? 10f : 1f;
            Half = realm == 0 ? 20480 : 2304;
            this.parent = parent != null ? parent : new GameObject(realm == 0 ? "Midgard" : "Valhar").transform;
            litMat = new Material(Shader.Find("RennemexVertexLit"));
            glowMat = new Material(Shader.Find("RennemexVertexGlow"));
            rng = new System.Random(Seed + realm * 7919);
            spotProgress = 0f; mapProgress = 0f;
        }

        // Everything that needs no engine object: layout, stamps, structures, spots, map pixels.
        void GenerateData()
        {
            buildingStatic = true;
            // Lots first: their Flatten stamps and ValharZone's Hub pads come before anything reads the ground.
            PlaceLots();
            if (realm == 0) Flatten(bossPos.x, bossPos.z, 2.5f, LairR + 6f, LairR + 26f);
            else Flatten(ValharPort.x, ValharPort.y, 2f, 44f, 60f);
            PlaceShrines();
            PlaceWorldBosses();
            // The hero sword keeps clear of the bosses and shrines placed above.
            PlaceHeroSword();
            spotProgress = 0.05f;
            // Structures stand on the final ground, so they come after every stamp.
            if (realm == 0) { BuildYggdrasil(); BuildHubCity(); }
            else BuildCapitals();
            BuildLair();
            BuildShrineBases();
            BuildBossArenas();
            BuildDocks();
            BuildHeroSword();
            // Entrances freeze the special places that spots, chests and veins keep clear of.
            PlaceDungeonEntrances();
            PlaceSpotsChestsVeins();
            buildingStatic = false;
            PaintMap();
        }

        // Shrines: the hub (or each capital) and rings of the layout, on dry levelled ground.
        void PlaceShrines()
        {
            var cand = new List<Vector2>();
            if (realm == 0)
            {
                cand.Add(new Vector2(0f, -70f));
                foreach (float r in new float[] { 80f, 130f, 185f })
                    for (int k = 0; k < 8; k++) cand.Add(ToWorld(Polar(k * 45f + (r == 130f ? 22.5f : 10f), r)));
                foreach (Island isl in isles) if (isl.big) cand.Add(ToWorld(isl.c));
            }
            else
            {
                for (int c = 0; c < Capitals.Length; c++) cand.Add(Capitals[c] + Dir(CapitalBaseDeg(c)) * 38f);
                foreach (float r in new float[] { 60f, 140f, 230f, 330f })
                    for (int k = 0; k < 6; k++) cand.Add(Polar(k * 60f + (r == 140f || r == 330f ? 30f : 0f), r));
            }
            foreach (Vector2 p in cand)
            {
                if (!InWorld(Mathf.FloorToInt(p.x), Mathf.FloorToInt(p.y))) continue;
                float y = Mathf.Max(2f, Quantize(RawHeight(p.x, p.y)));
                if (RawHeight(p.x, p.y) < WaterLevel + 0.5f || !DryLand(p.x, p.y)) continue;
                Zone z = ComputeZone(p.x, p.y);
                if (z == Zone.Ocean) continue;
                Flatten(p.x, p.y, y, 6f, 11f);
                shrineList.Add(new Vector3(p.x, y, p.y));
                shrineZoneList.Add(z);
            }
            shrines = shrineList.ToArray();
            shrineZones = shrineZoneList.ToArray();
        }

        // One world boss per zone that has a region boss, on open ground of that zone.
        void PlaceWorldBosses()
        {
            float reach = realm == 0 ? WorldRadius(coastIn) : coastIn;
            for (Zone z = Zone.Meadow; z <= Zone.Pirate; z++)
            {
                int id = MonsterDefs.RegionBoss(z);
                if (id < 0) continue;
                // The mainland first; a zone found only on a big island is searched around it.
                Vector2 centre = Vector2.zero; float rad = reach;
                for (int tries = 0; tries < 24000; tries++)
                {
                    if (tries == 12000)
                    {
                        bool isle = false;
                        foreach (Island isl in isles)
                            if (isl.big && isl.zone == z) { centre = ToWorld(isl.c); rad = WorldRadius(isl.c.magnitude + isl.r * 0.5f) - centre.magnitude; isle = true; }
                        if (!isle) break;
                    }
                    uint ha = Mix(tries, (byte)z, 81), hr = Mix(tries, (byte)z, 82);
                    float a = (ha & 0xFFFFu) / 65536f * Mathf.PI * 2f;
                    float r = Mathf.Sqrt((hr & 0xFFFFu) / 65536f) * rad;
                    Vector2 p = centre + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r;
                    if (!InWorld(Mathf.FloorToInt(p.x), Mathf.FloorToInt(p.y))) continue;
                    if (ComputeZone(p.x, p.y) != z || ComputeZone(p.x + 20f, p.y) != z || ComputeZone(p.x - 20f, p.y) != z) continue;
                    float raw = RawHeight(p.x, p.y);
                    if (raw < WaterLevel + 0.6f || raw > 12f) continue;
                    bool clear = p.magnitude > HubRadius + 60f;
                    foreach (Vector3 s in shrineList) if (Vector2.Distance(p, new Vector2(s.x, s.z)) < 60f) clear = false;
                    foreach (WorldBoss o in worldBosses) if (Vector2.Distance(p, new Vector2(o.pos.x, o.pos.z)) < 200f) clear = false;
                    if (realm == 1) { float cd; NearestCapital(p.x, p.y, out cd); if (cd < 120f) clear = false; }
                    if (!clear) continue;
                    float y = Mathf.Max(2f, Quantize(raw));
                    Flatten(p.x, p.y, y, 22f, 30f);
                    MonsterDef d = MonsterDefs.Get(id);
                    worldBosses.Add(new WorldBoss { def = id, zone = z, level = d.lvMin + Zones.LevelOffset, pos = new Vector3(p.x, y, p.y) });
                    break;
                }
            }
        }
    }
}
