using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace SelvaNex
{
    // The raw surface: height, zone and flags of each cell, stamps, and the cached tiles.
    public partial class WorldGen
    {
        // World half-size in cells and the layout warp; both set per realm by the constructor.
        public static int Half = 20480;
        public static float WarpK = 10f;

        /// <summary>Deterministic 2D gradient noise in 0..1, like the engine's PerlinNoise.</summary>
        static class WorldNoise
        {
            static readonly int[] perm = MakePerm();

            static int[] MakePerm()
            {
                var r = new System.Random(Seed);
                int[] p = new int[256];
                for (int i = 0; i < 256; i++) p[i] = i;
                for (int i = 255; i > 0; i--) { int j = r.Next(i + 1); int t = p[i]; p[i] = p[j]; p[j] = t; }
                int[] pp = new int[512];
                for (int i = 0; i < 512; i++) pp[i] = p[i & 255];
                return pp;
            }

            static float Fade(float t) { return t * t * t * (t * (t * 6f - 15f) + 10f); }
            static float Grad(int h, float x, float y)
            {
                switch (h & 7)
                {
                    case 0: return x + y;
                    case 1: return -x + y;
                    case 2: return x - y;
                    case 3: return -x - y;
                    case 4: return x;
                    case 5: return -x;
                    case 6: return y;
                    default: return -y;
                }
            }

            public static float Perlin(float x, float y)
            {
                int xf = (int)System.Math.Floor(x), yf = (int)System.Math.Floor(y);
                float dx = x - xf, dy = y - yf;
                int xi = xf & 255, yi = yf & 255;
                float u = Fade(dx), v = Fade(dy);
                int aa = perm[perm[xi] + yi], ab = perm[perm[xi] + yi + 1];
                int ba = perm[perm[xi + 1] + yi], bb = perm[perm[xi + 1] + yi + 1];
                float x1 = Grad(aa, dx, dy) + u * (Grad(ba, dx - 1f, dy) - Grad(aa, dx, dy));
                float x2 = Grad(ab, dx, dy - 1f) + u * (Grad(bb, dx - 1f, dy - 1f) - Grad(ab, dx, dy - 1f));
                float n = x1 + v * (x2 - x1);
                // n lies roughly in -1..1; mapped so that the middle is 0.5.
                float r = 0.5f + n * 0.5f;
                return r < 0f ? 0f : r > 1f ? 1f : r;
            }
        }

        // A levelled disc: full height y inside r0, blending back to the raw ground by r1.
        sealed class Stamp
        {
            public float x, z, y, r0, r1;
        }

        /// <summary>Heights come in half-block steps.</summary>
        public static float Quantize(float h) { return Mathf.Round(h * 2f) * 0.5f; }

        /// <summary>Levels the ground around (x, z) to y; applied to every cell computed afterwards.</summary>
        void Flatten(float x, float z, float y, float r0, float r1)
        {
            var s = new Stamp { x = x, z = z, y = y, r0 = r0, r1 = r1 };
            lock (stamps)
            {
                int idx = stamps.Count;
                stamps.Add(s);
                int x0 = FloorDiv(Mathf.FloorToInt(x - r1), StampCell), x1 = FloorDiv(Mathf.FloorToInt(x + r1), StampCell);
                int z0 = FloorDiv(Mathf.FloorToInt(z - r1), StampCell), z1 = FloorDiv(Mathf.FloorToInt(z + r1), StampCell);
                for (int gz = z0; gz <= z1; gz++)
                    for (int gx = x0; gx <= x1; gx++)
                    {
                        long k = Key2(gx, gz);
                        if (!stampGrid.TryGetValue(k, out var l)) stampGrid[k] = l = new List<int>();
                        l.Add(idx);
                    }
            }
        }

        float ApplyStamps(int x, int z, float fx, float fz, float h)
        {
            if (stamps.Count == 0) return h;
            List<int> l;
            if (!stampGrid.TryGetValue(Key2(FloorDiv(x, StampCell), FloorDiv(z, StampCell)), out l)) return h;
            foreach (int i in l)
            {
                Stamp s = stamps[i];
                float dx = fx - s.x, dz = fz - s.z;
                float d = Mathf.Sqrt(dx * dx + dz * dz);
                if (d >= s.r1) continue;
                h = Mathf.Lerp(s.y, h, Smooth(s.r0, s.r1, d));
            }
            return h;
        }

        /// <summary>The procedural ground height at a world point, before stamps and steps.</summary>
        public float RawHeight(float wx, float wz)
        {
            if (realm == 1) return ValharHeight(wx, wz);
            Vector2 l = ToLayout(wx, wz);
            float R = l.magnitude;
            float cx = l.x / S, cz = l.y / S, cr = R / S;
            float roll = Fbm(wx * 0.004f + 300f, wz * 0.004f + 300f, 3) * 2f - 1f;
            float detail = Fbm(wx * 0.02f + 330f, wz * 0.02f + 330f, 2) * 2f - 1f;
            float h = 3.2f + roll * 2.6f + detail * 0.8f;
            // The outer ring takes the relief of its sector, with the same band noise as LayoutZone.
            float band = cr + (Perlin(cx * 0.02f + 100f, cz * 0.02f + 100f) - 0.5f) * 24f;
            float outer = Smooth(150f, 166f, band);
            float ang = SectorAngle(cx, cz);
            if (outer > 0f)
            {
                float desert = Mathf.Max(SectorW(ang, 0f, 58f), SectorW(ang, 360f, 58f));
                float ice = SectorW(ang, 90f, 32f), ruins = SectorW(ang, 153f, 31f);
                float swamp = SectorW(ang, 214f, 30f), jungle = SectorW(ang, 273f, 29f);
                float dunes = desert > 0f ? Ridged(wx * 0.012f + 50f, wz * 0.018f + 50f) * 3f : 0f;
                float spires = ice > 0f ? IceSpires(wx, wz) + 1.5f : 0f;
                float ridge = ruins > 0f ? Mathf.Max(0f, Ridged(wx * 0.006f + 70f, wz * 0.006f + 70f) - 0.55f) * 14f : 0f;
                h += outer * (desert * dunes + ice * spires + ruins * ridge + jungle * (roll + 1f) * 1.5f - swamp * 1.4f);
                if (swamp > 0f)
                {
                    // Swamp pools sink below the water line.
                    float pool = Perlin(wx * 0.03f + 600f, wz * 0.03f + 600f);
                    h = Mathf.Lerp(h, 0.2f, swamp * outer * Smooth(0.56f, 0.62f, pool));
                }
            }
            // Mountain massifs inland on the ice side, clear of the hub and of the coast.
            float inland = Smooth(70f, 100f, cr) * (1f - Smooth(coastIn / S - 40f, coastIn / S - 5f, cr)) * SectorW(ang, 90f, 50f);
            if (inland > 0f) h += Alps(wx, wz, AlpsMask(wx, wz) * inland);
            // The hub is level ground at 2.
            h = Mathf.Lerp(2f, h, Smooth(HubRadius, HubRadius + 60f, R));
            // Past the noisy coast the ground sinks to the sea shelf, then to the deep floor.
            float coast = cr + (Perlin(cx * 0.012f + 40f, cz * 0.012f + 40f) - 0.5f) * 20f;
            h = Mathf.Lerp(h, SeaFloorY - 0.9f, Smooth(coastIn / S, coastOut / S, coast));
            h = Mathf.Lerp(h, -4f, Smooth(coastOut / S, (coastOut + 180f) / S, cr));
            foreach (Island isl in isles)
            {
                float d = Vector2.Distance(l, isl.c);
                if (d >= isl.r * 1.05f) continue;
                float w = 1f - Smooth(isl.r * 0.6f, isl.r * 1.05f, d);
                float top = 2.6f + roll * 1.4f;
                if (isl.alpine) top += Alps(wx, wz, 1f) * 0.8f;
                if (isl.zone == Zone.Volcano) top += Mathf.Max(0f, 1f - d / (isl.r * 0.7f)) * 26f;
                if (w > 0f) h = Mathf.Max(h, Mathf.Lerp(-0.8f, top, w));
            }
            return h;
        }

        /// <summary>Height, zone and flags of one cell, computed from scratch (stamps included).</summary>
        void CellBase(int x, int z, out float h, out Zone zn, out byte f)
        {
            float fx = x + 0.5f, fz = z + 0.5f;
            if (realm == 0 && OpenSea(fx, fz))
            {
                // Open sea: deep water over a flat floor, without the land terms.
                zn = Zone.Ocean;
                h = -4f;
                f = FWater | FDeep;
                return;
            }
            zn = ComputeZone(fx, fz);
            float raw = ApplyStamps(x, z, fx, fz, RawHeight(fx, fz));
            h = Quantize(raw);
            f = 0;
            if (h < WaterLevel) f |= FWater;
            if (realm == 1 && zn == Zone.Ocean && raw < -0.5f) f |= FDeep;
            if (realm == 0)
            {
                float r2 = fx * fx + fz * fz;
                if (r2 < 30f * 30f) f |= FPlaza;
                else if (r2 < HubRadius * HubRadius && (Mathf.Abs(fx) < 4f || Mathf.Abs(fz) < 4f)) f |= FRoad;
            }
            else
            {
                float r = Mathf.Sqrt(fx * fx + fz * fz);
                Vector2 p = new Vector2(fx, fz);
                bool plaza = Vector2.Distance(p, ValharPort) < 40f;
                foreach (Vector2 cap in Capitals) if (Vector2.Distance(p, cap) < CapitalWall - 3f) plaza = true;
                if (plaza) f |= FPlaza;
                else if (ValharRoad(fx, fz, r)) f |= FRoad;
            }
        }

        /// <summary>The cached raw surface of one TileSize x TileSize tile.</summary>
        sealed class Tile
        {
            public readonly int X0, Z0;
            public readonly float[] h = new float[TileSize * TileSize];
            public readonly Zone[] zn = new Zone[TileSize * TileSize];
            public readonly byte[] fl = new byte[TileSize * TileSize];
            public volatile bool ready;
            // Decoration boxes, by chunk.
            public readonly Dictionary<long, List<Box>> boxes = new Dictionary<long, List<Box>>();
            public Tile(int tx, int tz) { X0 = tx * TileSize; Z0 = tz * TileSize; }
            public bool Contains(int x, int z) { return x >= X0 && x < X0 + TileSize && z >= Z0 && z < Z0 + TileSize; }
            public int Local(int x, int z) { return (z - Z0) * TileSize + (x - X0); }
        }

        /// <summary>The ready tile (tx, tz), or null; a missing tile starts building on a worker.</summary>
        Tile EnsureTile(int tx, int tz)
        {
            long k = Key2(tx, tz);
            Tile t;
            lock (tiles)
            {
                if (!tiles.TryGetValue(k, out t))
                {
                    t = new Tile(tx, tz);
                    tiles[k] = t;
                    Tile nt = t;
                    Task.Run(() => FillTile(nt, k));
                }
            }
            return t.ready ? t : null;
        }

        /// <summary>Fills a tile's cells, decorates it and marks what its solid boxes cover.</summary>
        void FillTile(Tile t, long key)
        {
            curTile = t;
            try
            {
                for (int z = 0; z < TileSize; z++)
                    for (int x = 0; x < TileSize; x++)
                    {
                        int i = z * TileSize + x;
                        CellBase(t.X0 + x, t.Z0 + z, out t.h[i], out t.zn[i], out t.fl[i]);
                    }
                Decorate(t);
                PlaceBiomeTrees(t);
                PlaceGiantTrees(t);
                PlaceLandmarks(t);
                for (int cz = 0; cz < TileChunks; cz++)
                    for (int cx = 0; cx < TileChunks; cx++)
                    {
                        long ck = Key2(t.X0 / ChunkSize + cx, t.Z0 / ChunkSize + cz);
                        List<Box> l;
                        lock (staticBoxes) { if (staticBoxes.TryGetValue(ck, out l)) MarkBlocked(t, l); }
                        if (t.boxes.TryGetValue(ck, out l)) MarkBlocked(t, l);
                    }
            }
            finally { curTile = null; }
            t.ready = true;
            readyTiles[key] = t;
        }

        // Solid boxes standing on the ground block the cells under them.
        static void MarkBlocked(Tile t, List<Box> boxes)
        {
            foreach (Box b in boxes)
            {
                if (!b.collide || b.max.y - b.min.y < 0.9f) continue;
                int x0 = Mathf.FloorToInt(b.min.x + 0.5f), x1 = Mathf.FloorToInt(b.max.x - 0.5f);
                int z0 = Mathf.FloorToInt(b.min.z + 0.5f), z1 = Mathf.FloorToInt(b.max.z - 0.5f);
                for (int z = z0; z <= z1; z++)
                    for (int x = x0; x <= x1; x++)
                    {
                        if (!t.Contains(x, z)) continue;
                        int i = t.Local(x, z);
                        if (b.min.y <= t.h[i] + 0.5f && b.max.y > t.h[i] + 0.5f) t.fl[i] |= FBlocked;
                    }
            }
        }
    }
}
