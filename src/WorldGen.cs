/*
 * Answers terrain questions for one realm deterministically: world coordinates are unwarped into a
 * layout space, zones are chosen by layered radius, noise and sector rules, and each cell's
 * height, zone and flag byte come from a ready tile or are recomputed on a miss. The constructor
 * writes realm-specific static values (WarpK, Half, Zones settings) that every static helper
 * reads, so constructing a WorldGen for one realm changes warping and world bounds for all
 * instances. PlaceLots fills lots, which ValharZone then reads, so lot pads only turn cells into
 * Hub after it has run. Worker threads see tiles through readyTiles and their own thread-static
 * current tile.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Procedural, seed-determined terrain.
    public partial class WorldGen
    {
        // ===== Geometry =====
        public const float S = 4.5f;
        public const int ChunkSize = 32;          // cells per chunk side
        public const int TileSize = 256;          // cells per terrain tile side
        public const int TileChunks = TileSize / ChunkSize;   // 8
        /// <summary>
        /// Size and Chunks follow Half, which the constructor sets per realm: Half 20480 gives Size
        /// 40960 and Chunks 1280, while Half 2304 gives Size 4608 and Chunks 144.
        /// </summary>
        public static int Size { get { return Half * 2; } }
        public static int Chunks { get { return Size / ChunkSize; } }
        public const float WarpR0 = 330f;              // inside this, world = layout
        public const float WaterLevel = 1f;
        public const float SeaFloorY = 0.35f;         // ocean shelf
        public const float HubRadius = 252f;
        public const int MapRes = 2048;
        public const int Seed = 1337;           // change to get a different world
        public const float SkyY = 170f;

        // Cell flags
        const byte FRoad = 1;
        /// <summary>
        /// Each flag is its own bit, so one cell byte can hold several; a cell that is both water
        /// and deep stores 2 | 32 = 34, and queries test it with &amp; against one flag or an OR of
        /// several.
        /// </summary>
        const byte FWater = 2;
        const byte FBlocked = 4;
        const byte FPlaza = 8;
        const byte FGlow = 16;
        const byte FDeep = 32;

        public Vector3[] shrines; // world-column world positions
        public Zone[] shrineZones; // their biomes
        public const float LairR = 46f;
        public bool hasRaid; public Vector3 raidEntrance;

        /// <summary>
        /// The two functions invert each other beyond WarpR0. With WarpK 10, a world radius of 1330
        /// maps to layout 330 + 1000 / 10 = 430, and WorldRadius(430) = 330 + 100 * 10 = 1330.
        /// </summary>
        public static float LayoutRadius(float R) { return R <= WarpR0 ? R : WarpR0 + (R - WarpR0) / WarpK; }
        public static float WorldRadius(float rho) { return rho <= WarpR0 ? rho : WarpR0 + (rho - WarpR0) * WarpK; }
        public static Vector2 ToLayout(float wx, float wz)
        {
            float R = Mathf.Sqrt(wx * wx + wz * wz);
            // Scaling both axes by one factor keeps the direction and changes only the radius. The
            // early return avoids dividing by a near-zero R and skips work when no warp applies.
            if (R < 1e-4f || R <= WarpR0 || WarpK == 1f) return new Vector2(wx, wz);
            float s = LayoutRadius(R) / R;
            return new Vector2(wx * s, wz * s);
        }
        public static Vector2 ToWorld(Vector2 p)
        {
            float rho = p.magnitude;
            // Mirrors ToLayout with the same guards, so a round trip through both returns the
            // starting point up to float rounding.
            if (rho < 1e-4f || rho <= WarpR0 || WarpK == 1f) return p;
            return p * (WorldRadius(rho) / rho);
        }
        public static Vector3 ToWorld3(Vector2 p) { Vector2 q = ToWorld(p); return new Vector3(q.x, 0, q.y); }

        bool buildingStatic;
        public Material LitMat { get { return litMat; } }
        public Material GlowMat { get { return glowMat; } }
        Transform parent;
        Vector3 heroC;
        public Texture2D minimap;
        System.Random rng;
        Material litMat, glowMat;
        public readonly int realm;
        readonly Island[] isles;
        /// <summary>
        /// Set in the constructor in layout units, already multiplied by S: realm 0 gets 909 and
        /// 1026, other realms 1719 and 1863. Zone and height code divide them by S again and
        /// compare them against noisy cell radii.
        /// </summary>
        readonly float coastIn, coastOut;
        public const float CapitalR = 66f;
        public const float CapitalWall = 60f;
        public const float LotHalf = 10f;

        // Per-thread evaluation context.
        [System.ThreadStatic] static Tile curTile;
        const int StampCell = 128;

        public readonly List<SpawnSpot> spawns = new List<SpawnSpot>();
        bool[] specialGrid;
        const int SpecialCell = 64;
        public Vector3 HeroSword;
        public bool hasHeroSword;

        public readonly List<Zone> shrineZoneList = new List<Zone>();
        public readonly List<Vector3> shrineList = new List<Vector3>();
        volatile float spotProgress, mapProgress;
        const int SpotGrid = 26;
        public readonly List<Vector3> chests = new List<Vector3>();
        public readonly List<Zone> chestZones = new List<Zone>();
        const int ChestGrid = 150, VeinGrid = 56;
        const int Bucket = 256;
        Color32[] mapPx;
        const int DetailRes = 768;
        Color32[] detailPx;
        volatile int detailState;
        public const int LocalMapSize = 256;
        Color32[] localPx;
        public Texture2D localMap;
        public Vector2 localMapOrigin;
        int builtCount;

        public readonly List<Dock> docks = new List<Dock>();
        public readonly List<Vein> veins = new List<Vein>();

        readonly Dictionary<long, List<int>> chestBuckets = new Dictionary<long, List<int>>();
        readonly Dictionary<long, List<int>> veinBuckets = new Dictionary<long, List<int>>();

        public float detailStep = 999f;
        public Texture2D detailMap;
        public Rect detailRect;
        readonly Texture2D[] detailTex = new Texture2D[2];
        Vector4 detailLastAsk;
        Rect detailPending;
        float detailPendingStep;
        int detailCur;
        float detailStableAt;
        public Texture2D detailPrev;
        public Rect detailPrevRect;
        public float detailShownAt = -99f, detailPrevStep = 999f;

        readonly Dictionary<long, GameObject> built = new Dictionary<long, GameObject>();
        readonly HashSet<long> emptyChunks = new HashSet<long>();
        readonly List<long> streamQueue = new List<long>();
        readonly List<long> killList = new List<long>();

        public readonly List<Vector3> dungeonEntrances = new List<Vector3>();
        public readonly List<Zone> dungeonZones = new List<Zone>();
        /// <summary>
        /// Field initializers run before the constructor body, so this uses whatever WarpK is
        /// current at that moment; the constructor reassigns bossPos once WarpK has been set.
        /// </summary>
        public Vector3 bossPos = ToWorld3(new Vector2(-819, 0));
        public readonly List<Vector3> lots = new List<Vector3>();

        // Cache of raw surface data, built once per tile and then read by every query.
        readonly Dictionary<long, Tile> tiles = new Dictionary<long, Tile>();
        // Ready-only mirror read from worker threads.
        readonly ConcurrentDictionary<long, Tile> readyTiles = new ConcurrentDictionary<long, Tile>();
        readonly List<Stamp> stamps = new List<Stamp>();
        readonly Dictionary<long, List<int>> stampGrid = new Dictionary<long, List<int>>();
        public readonly List<WorldBoss> worldBosses = new List<WorldBoss>();
        readonly Dictionary<long, List<Box>> staticBoxes = new Dictionary<long, List<Box>>();
        float heroK = 1f;
        public readonly List<Vector3> lampSpots = new List<Vector3>();
        int specialVersion = -1;

        readonly Dictionary<long, List<int>> spotBuckets = new Dictionary<long, List<int>>();

        static Vector2 Polar(float deg, float r)
        {
            // Angle is in degrees and radius in cell units, which are multiplied by S into layout
            // coordinates: Polar(0, 10) gives (45, 0).
            return new Vector2(Mathf.Cos(deg * Mathf.Deg2Rad) * r * S, Mathf.Sin(deg * Mathf.Deg2Rad) * r * S);
        }

        public int ShrineBase { get { return realm == 0 ? 0 : 64; } }
        public int ChestBase { get { return realm == 0 ? 100000 : 1000; } }
        public int VeinBase { get { return realm == 0 ? 500000 : 10000; } }

        // Flattened building pads: around the hub in Midgard, beside each capital in Valhar.
        void PlaceLots()
        {
            // Clearing first means a repeat call rebuilds the pad list instead of appending
            // duplicates.
            lots.Clear();
            List<Vector2> cand = new List<Vector2>();
            if (realm == 0)
            {
                // Four quadrants times five offsets give 20 candidates on a circle of radius 200.
                // Offsets run from 15 to 75, so no candidate lies on an axis.
                for (int q = 0; q < 4; q++)
                    foreach (float off in new float[] { 15f, 30f, 45f, 60f, 75f })
                        cand.Add(Dir(q * 90f + off) * 200f);
            }
            else
            {
                // Each capital gets up to four pads 86 units out, on the diagonals between its
                // base direction and the right angles to it; a diagonal is dropped when it falls
                // within 25 degrees of a gate direction.
                for (int c = 0; c < Capitals.Length; c++)
                    for (int k = 0; k < 4; k++)
                    {
                        float deg = CapitalBaseDeg(c) + 45f + k * 90f;
                        if (!IsGateDeg(c, deg, 25f)) cand.Add(Capitals[c] + Dir(deg) * 86f);
                    }
            }
            foreach (Vector2 p in cand)
            {
                if (realm == 0 && ComputeZone(p.x, p.y) != Zone.Hub) continue;
                // The pad is rejected if its centre or either point LotHalf to the side along x
                // lies on a Valhar road; all three tests pass the centre's radius as r.
                if (realm == 1 && (ValharRoad(p.x, p.y, p.magnitude) || ValharRoad(p.x + LotHalf, p.y, p.magnitude) || ValharRoad(p.x - LotHalf, p.y, p.magnitude))) continue;
                // The pad height is the quantized raw height, raised to at least 2. Flatten is
                // called with that height before the pad is recorded, and the stored Vector3
                // carries the height as y.
                float y = Mathf.Max(2f, Quantize(RawHeight(p.x, p.y)));
                Flatten(p.x, p.y, y, 13f, 20f);
                lots.Add(new Vector3(p.x, y, p.y));
            }
        }

        static Vector2 Dir(float deg) { return new Vector2(Mathf.Cos(deg * Mathf.Deg2Rad), Mathf.Sin(deg * Mathf.Deg2Rad)); }

        /// <summary>
        /// Angle from a capital toward the origin: a capital at (100, 0) gives atan2(0, -100) = 180
        /// degrees.
        /// </summary>
        public static float CapitalBaseDeg(int f) { return Mathf.Atan2(-Capitals[f].y, -Capitals[f].x) * Mathf.Rad2Deg; }
        public static float PortDeg { get { return Mathf.Atan2(ValharPort.y - Capitals[1].y, ValharPort.x - Capitals[1].x) * Mathf.Rad2Deg; } }
        /// <summary>
        /// A point 70 units from capital 1 along the direction to ValharPort; ValharRoad uses it as
        /// the joint between the port road and the capital road.
        /// </summary>
        public static Vector2 PortGate { get { return Capitals[1] + (ValharPort - Capitals[1]).normalized * 70f; } }
        /// <summary>
        /// True when deg is within tol of the base angle or any multiple of 90 degrees from it.
        /// With base 180, deg 95 and tol 25, the distance to 90 is 5, so it matches. Capital 1 also
        /// treats the port direction as a gate.
        /// </summary>
        public static bool IsGateDeg(int f, float deg, float tol)
        { float b = CapitalBaseDeg(f); for (int k = 0; k < 4; k++) if (Mathf.Abs(Mathf.DeltaAngle(deg, b + k * 90f)) < tol) return true;
            return f == 1 && Mathf.Abs(Mathf.DeltaAngle(deg, PortDeg)) < tol; }

        /// <summary>
        /// The order of steps matters: Zones, WarpK and Half are static, and bossPos is recomputed
        /// only after WarpK is set.
        /// </summary>
        public WorldGen(int realm = 0) {
            this.realm = realm;
            isles = realm == 0 ? Islands : ValharIslets;
            coastIn = (realm == 0 ? 202f : 382f) * S; coastOut = (realm == 0 ? 228f : 414f) * S;
            Zones.LevelOffset = realm == 0 ? 0 : 14; Zones.Realm = realm;
            // Midgard stretches the outer layout by 10; Valhar keeps world equal to
            // layout. WarpK must be set before ToWorld3 on the next lines reads it.
            WarpK = realm == 0 ? 10f : 1f;
            Half = realm == 0 ? 20480 : 2304;
            bossPos = realm == 0 ? ToWorld3(new Vector2(-819, 0)) : Vector3.zero;
        }

        // Nearest capital, -1 outside Valhar.
        public int NearestCapital(float x, float z, out float dist)
        {
            // Outside realm 1 the result is -1 with dist left at float.MaxValue. The strict
            // comparison keeps the lower index when two capitals are equally close.
            int best = -1;
            dist = float.MaxValue;
            if (realm != 1) return -1;
            for (int i = 0; i < Capitals.Length; i++)
            {
                float d = Vector2.Distance(Capitals[i], new Vector2(x, z));
                if (d < dist) { dist = d; best = i; }
            }
            return best;
        }

        // ===== Tile coordinate helpers =====
        static bool InWorld(int x, int z) { return x >= -Half && x < Half && z >= -Half && z < Half; }
        /// <summary>
        /// Rounds toward negative infinity, unlike C# division, which truncates. FloorDiv(-1, 256)
        /// = -((1 + 255) / 256) = -1 and FloorDiv(-256, 256) = -(511 / 256) = -1, so cells -256 to
        /// -1 share tile -1 instead of joining tile 0.
        /// </summary>
        static int FloorDiv(int a, int b) { return a < 0 ? -((-a + b - 1) / b) : a / b; }
        /// <summary>
        /// FloorMod(-1, 256) is 255, the local index that matches FloorDiv's tile choice.
        /// </summary>
        static int FloorMod(int a, int b) { int m = a % b; return m < 0 ? m + b : m; }
        /// <summary>
        /// Casting b to uint stops sign extension of a negative b from overwriting a's high 32
        /// bits, so every pair of ints gives a distinct key.
        /// </summary>
        static long Key2(int a, int b) { return ((long)a << 32) ^ (uint)b; }

        // ===== Deterministic hashing =====
        static uint Hash(int x, int z, int s)
        {
            // The products wrap on overflow under C#'s default unchecked arithmetic. The unsigned
            // right shifts mix high bits into low ones without copying the sign bit.
            int h = x * 374761393 + z * 668265263 + s * 1442695041;
            h = (h ^ (int)((uint)h >> 13)) * 1274126177;
            h = h ^ (int)((uint)h >> 16);
            return (uint)h;
        }
        /// <summary>
        /// The low 24 bits divided by 2^24 give a value in [0, 1) that a float holds exactly.
        /// </summary>
        static float H01(int x, int z, int s) { return (Hash(x, z, s) & 0xFFFFFFu) / 16777216f; }

        // ===== Procedural surface =====
        static float Perlin(float x, float z) { return WorldNoise.Perlin(x + 1000f, z + 1000f); }
        static float Fbm(float x, float z, int oct)   // 0..1
        {
            // Octave weights halve while frequency doubles, and dividing by their sum keeps the
            // result in the range of one Perlin sample. Three octaves weigh 1, 0.5 and 0.25, for a
            // total of 1.75. With oct 0 the total stays 0 and the result is 0 / 0.
            float v = 0, amp = 1f, tot = 0, f = 1f;
            for (int o = 0; o < oct; o++)
            {
                // The per-octave offsets shift each octave to a different region of the noise
                // field.
                v += Perlin(x * f + o * 31.7f, z * f + o * 17.3f) * amp;
                tot += amp; amp *= 0.5f; f *= 2f;
            }
            return v / tot;
        }
        /// <summary>
        /// Folds the noise around 0.5: a sample of 0.5 gives 1, while 0 or 1 gives 0, producing
        /// sharp crests along the mid-value contours.
        /// </summary>
        static float Ridged(float x, float z) { return 1f - Mathf.Abs(Perlin(x, z) * 2f - 1f); }
        static float Smooth(float a, float b, float v)
        {
            float t = Mathf.Clamp01((v - a) / (b - a));
            // Smoothstep between a and b: Smooth(0, 10, 5) has t = 0.5 and returns 0.25 * 2 = 0.5.
            // Values outside [a, b] clamp to 0 or 1.
            return t * t * (3f - 2f * t);
        }
        static float SectorW(float angDeg, float center, float half = 45f)
        {
            float d = Mathf.Abs(Mathf.DeltaAngle(angDeg, center));
            // With the default half of 45, the weight is 1 up to 32 degrees from center and falls
            // to 0 at 58 degrees, giving a 26-degree soft border.
            return 1f - Smooth(half - 13f, half + 13f, d);
        }

        Tile ReadyTileAt(int x, int z)
        {
            // curTile is thread-static and returned without checking ready, so a thread working on
            // its own tile reads that tile's data. Other threads see only tiles marked ready in
            // readyTiles; anything else returns null and callers recompute.
            Tile t = curTile;
            if (t != null && t.Contains(x, z)) return t;
            if (readyTiles.TryGetValue(Key2(FloorDiv(x, TileSize), FloorDiv(z, TileSize)), out t) && t.ready) return t;
            return null;
        }

        void Cell(int x, int z, out float h, out Zone zn, out byte f)
        {
            // Cells outside the world read as deep ocean at height 0, so every water and deep test
            // reports true there.
            if (!InWorld(x, z)) { h = 0f; zn = Zone.Ocean; f = FDeep; return; }
            Tile t = ReadyTileAt(x, z);
            if (t != null)
            {
                int i = t.Local(x, z);
                h = t.h[i]; zn = t.zn[i]; f = t.fl[i];
                return;
            }
            // On a miss, the values come from CellBase rather than a cache, so repeated queries in
            // unbuilt areas redo that work.
            CellBase(x, z, out h, out zn, out f);
        }

        byte FlagsAt(int x, int z) { float h; Zone zn; byte f; Cell(x, z, out h, out zn, out f); return f; }
        public float Height(int x, int z) { float h; Zone zn; byte f; Cell(x, z, out h, out zn, out f); return h; }
        /// <summary>
        /// Floors both coordinates, so any point in [3, 4) on an axis reads cell 3.
        /// </summary>
        public float Ground(float wx, float wz) { return Height(Mathf.FloorToInt(wx), Mathf.FloorToInt(wz)); }

        /// <summary>The opposite of IsWater for cells inside the world.</summary>
        public bool DryLand(float wx, float wz) { byte f = FlagsAt(Mathf.FloorToInt(wx), Mathf.FloorToInt(wz)); return (f & (FWater | FDeep)) == 0; }

        public Zone ZoneAt(float wx, float wz)
        {
            int x = Mathf.FloorToInt(wx), z = Mathf.FloorToInt(wz);
            if (!InWorld(x, z)) return Zone.Ocean;
            Tile t = ReadyTileAt(x, z);
            if (t != null) return t.zn[t.Local(x, z)];
            // On a miss, the zone is computed at the cell centre (x + 0.5, z + 0.5), not at its
            // corner.
            return ComputeZone(x + 0.5f, z + 0.5f);
        }
        public bool IsWater(float wx, float wz)
        {
            int x = Mathf.FloorToInt(wx), z = Mathf.FloorToInt(wz);
            return !InWorld(x, z) || (FlagsAt(x, z) & (FWater | FDeep)) != 0;
        }
        public bool IsRoadAt(float wx, float wz)
        {
            int x = Mathf.FloorToInt(wx), z = Mathf.FloorToInt(wz);
            // Plaza cells count as road here.
            return InWorld(x, z) && (FlagsAt(x, z) & (FRoad | FPlaza)) != 0;
        }
        public bool IsDeep(float wx, float wz)
        {
            int x = Mathf.FloorToInt(wx), z = Mathf.FloorToInt(wz);
            return !InWorld(x, z) || (FlagsAt(x, z) & FDeep) != 0;
        }

        // Dry, unblocked, and no step above half a block to any of the four neighbours.
        public bool Walkable(int x, int z)
        {
            if (!InWorld(x, z)) return false;
            float h; Zone zn; byte f;
            Cell(x, z, out h, out zn, out f);
            if ((f & (FWater | FBlocked | FDeep)) != 0) return false;
            for (int d = 0; d < 4; d++)
            {
                int nx = x + (d == 0 ? 1 : d == 1 ? -1 : 0);
                int nz = z + (d == 2 ? 1 : d == 3 ? -1 : 0);
                // Neighbour heights go through Height, so a neighbour outside the world reads 0.
                // From h 2, a neighbour at 2.5 passes, while one at 2.6 makes the cell unwalkable.
                if (Mathf.Abs(Height(nx, nz) - h) > 0.5f) return false;
            }
            return true;
        }

        public Zone ComputeZone(float wx, float wz)
        {
            // Realm 1 classifies world coordinates directly; realm 0 unwarps them to layout first,
            // because its zone rules are written in layout space.
            if (realm == 1) return ValharZone(wx, wz);
            Vector2 l = ToLayout(wx, wz);
            return LayoutZone(l.x, l.y);
        }

        bool OpenSea(float wx, float wz)
        {
            Vector2 l = ToLayout(wx, wz);
            // Open sea starts 180 layout units past coastOut and excludes any point within 1.45
            // island radii. The island margin is wider than the 1.15 used by LayoutZone, leaving a
            // band of ordinary ocean around each island.
            if (l.magnitude < coastOut + 180f) return false;
            foreach (Island isl in isles)
                if (Vector2.Distance(l, isl.c) < isl.r * 1.45f) return false;
            return true;
        }

        Zone LayoutZone(float fx, float fz)
        {
            float R = Mathf.Sqrt(fx * fx + fz * fz);
            // The tests run in priority order: hub disc, islands, ocean, then radial bands and
            // sectors. An island inside the coastline therefore overrides the band zone.
            if (R < HubRadius) return Zone.Hub;
            foreach (Island isl in isles)
                if (Vector2.Distance(new Vector2(fx, fz), isl.c) < isl.r * 1.15f) return isl.zone;
            float cx = fx / S, cz = fz / S, cr = R / S;
            // Radii are compared in cell units (divided by S) after noise jitter of plus or minus
            // 10. In realm 0, a point at cr 220 becomes ocean only where the noise pushes it past
            // 228.
            if (cr + (Perlin(cx * 0.012f + 40f, cz * 0.012f + 40f) - 0.5f) * 20f > coastOut / S) return Zone.Ocean;
            // The band radius gets its own jitter of plus or minus 12: a jittered band below 105
            // is Meadow, 105 to 157 Forest, and beyond that one of the five outer sectors.
            float band = cr + (Perlin(cx * 0.02f + 100f, cz * 0.02f + 100f) - 0.5f) * 24f;
            if (band < 105f) return Zone.Meadow;
            if (band < 157f) return Zone.Forest;
            return OuterZone(SectorAngle(cx, cz));
        }

        static Zone OuterZone(float ang)
        {
            // Desert wraps through 0 degrees, covering 302 to 360 and 0 to 58; the other sectors
            // follow in counterclockwise order.
            if (ang < 58f || ang >= 302f) return Zone.Desert;
            if (ang < 122f) return Zone.Ice;
            if (ang < 184f) return Zone.Ruins;
            if (ang < 244f) return Zone.Swamp;
            return Zone.Jungle;
        }

        static float SectorAngle(float fx, float fz)
        {
            // Noise bends sector borders by up to plus or minus 20 degrees. C# % keeps the sign of
            // a negative angle, so one turn is added to bring it into [0, 360).
            float a = Mathf.Atan2(fz, fx) * Mathf.Rad2Deg + (Perlin(fx * 0.015f + 300f, fz * 0.015f + 300f) - 0.5f) * 40f;
            a %= 360f;
            if (a < 0f) a += 360f;
            return a;
        }

        Zone ValharZone(float fx, float fz)
        {
            Vector2 p = new Vector2(fx, fz);
            // Priority runs capital discs of 72, then 16-unit boxes around each lot, islands, the
            // port disc of 60, ocean, and finally bands. Lots count only once PlaceLots has filled
            // them.
            foreach (Vector2 cap in Capitals)
                if (Vector2.Distance(cap, p) < 72f) return Zone.Hub;
            foreach (Vector3 lot in lots)
                if (Mathf.Abs(lot.x - fx) < 16f && Mathf.Abs(lot.z - fz) < 16f) return Zone.Hub;
            foreach (Island isl in isles)
                if (Vector2.Distance(p, isl.c) < isl.r * 1.15f) return isl.zone;
            if (Vector2.Distance(p, ValharPort) < 60f) return Zone.Hub;
            float cx = fx / S, cz = fz / S;
            float cr = Mathf.Sqrt(cx * cx + cz * cz);
            if (cr + (Perlin(cx * 0.01f + 70f, cz * 0.01f + 70f) - 0.5f) * 30f > coastOut / S) return Zone.Ocean;
            float band = cr + (Perlin(cx * 0.02f + 100f, cz * 0.02f + 100f) - 0.5f) * 30f;
            if (band < 110f) return Zone.Ruins;
            // Six 60-degree sectors alternate Volcano and Crystal in the inner band and cycle
            // three zones outside it: sector 4 at band 200 gives 4 % 3 = 1, which is Ice.
            int sector = Mathf.FloorToInt(SectorAngle(cx, cz) / 60f) % 6;
            if (band < 170f) return sector % 2 == 0 ? Zone.Volcano : Zone.Crystal;
            if (band < 300f) return sector % 3 == 0 ? Zone.Swamp : sector % 3 == 1 ? Zone.Ice : Zone.Jungle;
            return sector % 3 == 0 ? Zone.Meadow : sector % 3 == 1 ? Zone.Forest : Zone.Desert;
        }

        float ValharHeight(float fx, float fz)
        {
            float cx = fx / S, cz = fz / S;
            float cr = Mathf.Sqrt(cx * cx + cz * cz);
            float roll = Fbm(cx * 0.012f + 300f, cz * 0.012f + 300f, 3) * 2f - 1f;
            float detail = Fbm(fx * 0.012f + 330f, fz * 0.012f + 330f, 3) * 2f - 1f;
            float choppy = Fbm(fx * 0.045f + 350f, fz * 0.045f + 350f, 2) * 2f - 1f;
            float h = 3f + roll * 3.6f + detail * 1.6f + choppy * 0.6f;
            float ridge = Ridged(cx * 0.014f + 500f, cz * 0.014f + 500f);
            // Ridges fade in only between cr 120 and 160, keeping the middle ring low; the sharp
            // threshold noise adds 4-unit plateaus.
            h += Mathf.Max(0f, ridge - 0.62f) * 44f * Smooth(120f, 160f, cr);
            h += Perlin(cx * 0.03f + 77f, cz * 0.03f + 77f) > 0.74f ? 4f : 0f;
            // Terrain is pinned to 2.5 inside cr 28 and within 64 units of each capital, blending
            // fully back to noise by 46 and 96.
            h = Mathf.Lerp(2.5f, h, Smooth(28f, 46f, cr));
            foreach (Vector2 cap in Capitals)
                h = Mathf.Lerp(2.5f, h, Smooth(64f, 96f, Vector2.Distance(cap, new Vector2(fx, fz))));
            float coast = cr + (Perlin(cx * 0.01f + 70f, cz * 0.01f + 70f) - 0.5f) * 30f;
            // Uses the same jittered coast radius as ValharZone, so height falls to -0.8 across
            // the coastIn to coastOut band where zones turn to Ocean.
            h = Mathf.Lerp(h, -0.8f, Smooth(coastIn / S, coastOut / S, coast));
            foreach (Island isl in isles)
            {
                float d = Vector2.Distance(new Vector2(fx, fz), isl.c);
                float w = 1f - Smooth(isl.r * 0.6f, isl.r * 1.05f, d);
                // Max lets an island raise the seabed but never lower land, so islands that reach
                // the mainland merge without cutting into it.
                if (w > 0f) h = Mathf.Max(h, Mathf.Lerp(-0.8f, 2.2f + roll, w));
            }
            return h;
        }

        bool ValharRoad(float fx, float fz, float r)
        {
            // Within radius 135 no road is reported. Each capital road runs from 68 units inward
            // of the capital out to radius 32 * S = 144 along the capital's direction, with a
            // half-width of 2.4.
            if (r < 135f) return false;
            Vector2 p = new Vector2(fx, fz);
            foreach (Vector2 cap in Capitals)
                if (SegDist(p, cap - cap.normalized * 68f, cap.normalized * 32f * S) < 2.4f) return true;
            return SegDist(p, ValharPort + new Vector2(14f, 0f), PortGate) < 2.4f || SegDist(p, PortGate, Capitals[1]) < 2.4f;
        }

        static float SegDist(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            // Projects p onto the segment and clamps to its ends. The Max keeps a zero-length
            // segment from dividing by zero, so that case measures distance to a.
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / Mathf.Max(0.001f, ab.sqrMagnitude));
            return Vector2.Distance(p, a + ab * t);
        }

        static float Alps(float wx, float wz, float mask)
        {
            if (mask <= 0f) return 0f;
            float big = Ridged(wx * 0.0011f + 11f, wz * 0.0011f + 7f);
            float small = Ridged(wx * 0.0042f + 31f, wz * 0.0042f + 19f);
            // The large ridge above 0.42 is rescaled to 0..1 and smoothstepped, giving peaks up to
            // 82 plus detail from the small ridge and a low 6-unit swell.
            float m = Mathf.Max(0f, big - 0.42f) / 0.58f;
            m = m * m * (3f - 2f * m);
            float h = m * 82f + Mathf.Max(0f, small - 0.55f) * m * 40f + Mathf.Max(0f, big - 0.2f) * 6f;
            float lake = Perlin(wx * 0.0024f + 300f, wz * 0.0024f + 300f);
            // Lakes form only in flat areas where m is below 0.08, easing toward -3 as the lake
            // noise goes from 0.66 to 0.72. The whole result is then scaled by mask, so a mask of
            // 0 returns early with no mountains.
            if (m < 0.08f && lake > 0.66f) h = Mathf.Lerp(h, -3f, Smooth(0.66f, 0.72f, lake));
            return h * mask;
        }

        static float IceSpires(float wx, float wz)
        {
            float spike = Perlin(wx * 0.021f + 90f, wz * 0.021f + 90f);
            float ridge = Ridged(wx * 0.008f + 140f, wz * 0.008f + 140f);
            // Spikes add up to (1 - 0.78) * 160 = 35.2 above the threshold, and the ridge adds up
            // to 0.4 * 30 = 12.
            return (spike > 0.78f ? (spike - 0.78f) * 160f : 0f) + Mathf.Max(0f, ridge - 0.6f) * 30f;
        }

        public static float AlpsMask(float wx, float wz)
        {
            // The very low frequency gives broad regions: noise below 0.42 gives mask 0, above
            // 0.58 gives 1, with a smooth blend between.
            return Smooth(0.42f, 0.58f, Perlin(wx * 0.00045f + 70f, wz * 0.00045f + 70f));
        }
    }
}
