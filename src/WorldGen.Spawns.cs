/*
 * Places the world's content deterministically: creature spawn spots, treasure chests and ore
 * veins on jittered grids, then dungeon entrances, the raid portal and their block-built
 * structures. Each grid cell or placement try hashes its own indices with Mix and a fixed channel
 * number, so results repeat without shared random state. Spawn rows are computed in parallel and
 * merged in row order, and spawns, chests and veins are then indexed into spatial buckets. Chests
 * must be placed before veins, which avoid them, and dungeon entrances before the raid portal,
 * which keeps its distance from them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace SelvaNex
{
    // Deterministic world generation — a seed per spawn slot (no global Random): the same slot gives the same kind and level.
    public partial class WorldGen
    {
        // Spawn spots — one per grid cell (26×26), deterministic (if the zone fits)
        private void PlaceSpotsChestsVeins()
        {
            // Realm 0 also drops cells over open sea and, for spawns, blends levels toward a
            // distance-based ring.
            bool midgard = realm == 0;
            int limit = Half - 8, grid = SpotGrid;
            // With s = FloorDiv(-limit, grid), the row count -2s gives row indices j running from
            // s up to -s - 1, which mirrors the column range below so the spawn area is square.
            int rows = -2 * FloorDiv(-limit, grid); // as many rows as the column loop has cells
            // One list per row, so each parallel worker writes only its own slot and needs no
            // lock.
            var rowSpots = new List<SpawnSpot>[rows];
            int done = 0;
            // Rows run concurrently; done is bumped atomically so spotProgress climbs from 0 to
            // 0.75 as rows finish, in whatever order they finish.
            Parallel.For(0, rows, row =>
            {
                var local = new List<SpawnSpot>();
                int j = FloorDiv(-limit, grid) + row;
                for (int i = FloorDiv(-limit, grid); i * grid < limit; i++)
                {
                    // The offset of 3 to 22 jitters the spot within its cell while keeping it
                    // clear of the cell edges; channels 1 and 2 give x and z independent offsets.
                    int x = i * grid + 3 + (int)(Mix(i, j, 1) % 20);
                    int z = j * grid + 3 + (int)(Mix(i, j, 2) % 20);
                    if (!InWorld(x, z)) continue;
                    if (midgard && OpenSea(x + 0.5f, z + 0.5f)) continue;
                    uint seed = Mix(i, j, 3);
                    if (!GoodSpot(x, z, out float hy, out Zone bz)) continue;
                    // Keep-chance per zone: a spot survives when the seed fraction is below thr,
                    // so Forest and Meadow keep about 96% of cells, Ocean about 40%, and zones not
                    // listed 82%.
                    float thr = bz == Zone.Ocean ? 0.40f : bz == Zone.Volcano ? 0.6f : bz == Zone.Crystal ? 0.6f : (bz == Zone.Swamp || bz == Zone.Ice || bz == Zone.Pirate) ? 0.7f : (bz == Zone.Forest || bz == Zone.Meadow) ? 0.96f : 0.82f;
                    // The low 16 bits of seed, scaled to [0, 1), decide presence; the high 16 bits
                    // are left free to pick the creature below.
                    if ((seed & 0xFFFFu) / 65536f >= thr) continue;

                    var pool = MonsterDefs.ForZone(bz);
                    if (pool == null || pool.Count == 0) continue;
                    // (seed >> 16) % Count picks the zone's normal creature, so the same cell
                    // always yields the same kind.
                    var d = pool[(int)((seed >> 16) % (uint)pool.Count)];
                    var elites = MonsterDefs.ElitesFor(bz);
                    uint ex = Mix(i, j, 4);
                    // A separate hash gives roughly a 6% chance (ex % 100 below 6) to swap in one
                    // of the zone's elites, chosen from the bits above the lowest 8.
                    if (elites != null && elites.Count > 0 && ex % 100 < 6) d = elites[(int)((ex >> 8) % (uint)elites.Count)];
                    // The creature's level range, shifted by LevelOffset, is clipped to the zone
                    // band; if the two ranges do not overlap, hi collapses to lo and the level is
                    // fixed.
                    int lo = Mathf.Max(d.lvMin + Zones.LevelOffset, Zones.Min(bz));
                    int hi = Mathf.Min(d.lvMax + Zones.LevelOffset, Zones.Max(bz));
                    if (hi < lo) hi = lo;
                    uint ls = Mix(i, j, 5);
                    // Example: lvMin 3, lvMax 8, offset 0, zone band 5 to 10 gives lo 5, hi 8, so
                    // the level is 5 + ls % 4, between 5 and 8.
                    int level = lo + (int)(ls % (uint)(hi - lo + 1));
                    if (midgard && bz != Zone.Ocean)
                    {
                        // borderLvl maps the layout radius from 56 to 200 onto 0 to 1; ringLevel
                        // then rises from 1 to 30 with up to 2 of jitter, and ringBlend eases from
                        // the ring level toward the zone level as borderLvl goes from 0.35 to
                        // 0.85.
                        float border = LayoutRadius(Mathf.Sqrt(x * x + z * z)) / S;
                        float borderLvl = Mathf.Clamp01(Mathf.InverseLerp(56f, 200f, border));
                        float ringLevel = 1f + Mathf.Pow(borderLvl, 1.15f) * 29f + ((ls >> 12) % 3);
                        float ringBlend = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.35f, 0.85f, borderLvl));
                        // Example: borderLvl 0.5 gives ringLevel about 14.07 with zero jitter and
                        // ringBlend about 0.216; with a zone level of 20 the lerp gives about
                        // 15.35, rounded to 15. Elites add 2 and the result is never below 1.
                        level = Mathf.Max(1, Mathf.RoundToInt(Mathf.Lerp(ringLevel, level, ringBlend)) + (d.elite ? 2 : 0));
                    }

                    var spot = new SpawnSpot { pos = new Vector3(x + 0.5f, hy, z + 0.5f), zone = bz, def = d.id, level = level };
                    // Pack size ranges over packMin to packMax inclusive, drawn from the bits of
                    // ls above the lowest 8.
                    int cnt = d.packMin + (int)((ls >> 8) % (uint)(d.packMax - d.packMin + 1));
                    if ((bz == Zone.Meadow || bz == Zone.Forest) && !d.elite) cnt += 1; // Meadow/Forest normal field: +1 monster
                    spot.count = cnt;
                    local.Add(spot);
                }
                rowSpots[row] = local;
                int sd = Interlocked.Increment(ref done);
                spotProgress = 0.75f * sd / rows;
            });
            // Merging in row order keeps the spawn list order the same on every run, whatever the
            // thread timing.
            foreach (var list in rowSpots) if (list != null) spawns.AddRange(list);
            // The dragon boss is appended after the field spots, 4 units along -x from bossPos, at
            // a fixed level of 30 plus the offset.
            spawns.Add(new SpawnSpot { pos = new Vector3(bossPos.x - 4f, bossPos.y, bossPos.z), zone = Zone.Ruins, def = MonsterDefs.BossId, level = 30 + Zones.LevelOffset, count = 1, boss = true, dragon = true });
            foreach (var wb in worldBosses) spawns.Add(new SpawnSpot { pos = wb.pos, zone = wb.zone, def = wb.def, level = wb.level, count = 1, boss = true });
            // Buckets store list indices, so they are filled only after every spawn, bosses
            // included, has been added.
            for (int i = 0; i < spawns.Count; i++) AddBucket(spotBuckets, spawns[i].pos, i);

            for (int j = FloorDiv(-limit, ChestGrid); j * ChestGrid < limit; j++)
                for (int i = FloorDiv(-limit, ChestGrid); i * ChestGrid < limit; i++)
                {
                    // Chest cells use their own hash channels (11 to 13), with an offset of 10 to
                    // 139 inside each ChestGrid cell.
                    int x = i * ChestGrid + 10 + (int)(Mix(i, j, 11) % 130);
                    int z = j * ChestGrid + 10 + (int)(Mix(i, j, 12) % 130);
                    if (!InWorld(x, z)) continue;
                    if (midgard && OpenSea(x + 0.5f, z + 0.5f)) continue;
                    // The same channel-13 fraction is tested twice: this cheap 0.5 cut runs before
                    // GoodSpot, and the zone-specific cut below then leaves Ocean chests at 0.5
                    // and all other zones at 0.33.
                    if ((Mix(i, j, 13) & 0xFFFFu) / 65536f > 0.5f) continue;
                    if (!GoodSpot(x, z, out float hy, out Zone bz)) continue;
                    if ((Mix(i, j, 13) & 0xFFFFu) / 65536f > (bz == Zone.Ocean ? 0.50f : 0.33f)) continue;
                    // The bucket gets the index chests.Count before the Add, so it points at the
                    // chest appended next; the bucket key is the cell corner at y 0, while the
                    // chest sits at the cell centre.
                    AddBucket(chestBuckets, new Vector3(x, 0, z), chests.Count);
                    chests.Add(new Vector3(x + 0.5f, hy, z + 0.5f));
                    chestZones.Add(bz);
                }
            spotProgress = 0.85f;

            for (int j = FloorDiv(-limit, VeinGrid); j * VeinGrid < limit; j++)
                for (int i = FloorDiv(-limit, VeinGrid); i * VeinGrid < limit; i++)
                {
                    // Veins use their own channels (21 to 24) with an offset of 6 to 49 inside
                    // each VeinGrid cell; about 55% of cells pass the first cut.
                    int x = i * VeinGrid + 6 + (int)(Mix(i, j, 21) % 44);
                    int z = j * VeinGrid + 6 + (int)(Mix(i, j, 22) % 44);
                    if (!InWorld(x, z)) continue;
                    if (midgard && OpenSea(x + 0.5f, z + 0.5f)) continue;
                    if ((Mix(i, j, 23) & 0xFFFFu) / 65536f > 0.55f) continue;
                    if (!GoodSpot(x, z, out float hy, out Zone bz)) continue;
                    if (bz == Zone.Ocean) continue;
                    bool nearChest = false;
                    var nb = new List<int>();
                    // The bucket search uses radius 4, and a vein is then dropped if any chest
                    // lies closer than 3 on both x and z, keeping ore off chest tiles. This needs
                    // the chest pass to have run first.
                    Near(chestBuckets, new Vector3(x, 0, z), 4f, nb);
                    foreach (int ci in nb)
                        if (Mathf.Abs(chests[ci].x - x) < 3f && Mathf.Abs(chests[ci].z - z) < 3f) nearChest = true;
                    if (nearChest) continue;
                    // A per-cell seed makes the ore choice repeat for the same cell.
                    var r = new System.Random((int)Mix(i, j, 24));
                    AddBucket(veinBuckets, new Vector3(x, 0, z), veins.Count);
                    veins.Add(new Vein { pos = new Vector3(x + 0.5f, hy, z + 0.5f), mat = OreFor(bz, r), zone = bz });
                }

            spotProgress = 1f;
        }

        /// <summary>
        /// Maps a zone to one of at most two material ids, taking the first id with the stated
        /// probability. Meadow, Desert and the default case return a fixed id and draw nothing from
        /// r; each other zone draws exactly one NextDouble.
        /// </summary>
        public static int OreFor(Zone z, System.Random r)
        {
            switch (z)
            {
                case Zone.Meadow: return 12;
                case Zone.Forest: return r.NextDouble() < 0.6 ? 12 : 13;
                case Zone.Desert: return 13;
                case Zone.Swamp: return r.NextDouble() < 0.6 ? 13 : 14;
                case Zone.Ice: return r.NextDouble() < 0.6 ? 14 : 15;
                case Zone.Ruins: return r.NextDouble() < 0.6 ? 15 : 16;
                case Zone.Jungle: return r.NextDouble() < 0.7 ? 15 : 14;
                case Zone.Volcano: return r.NextDouble() < 0.6 ? 16 : 20;
                case Zone.Crystal: return r.NextDouble() < 0.7 ? 17 : 15;
                case Zone.Pirate: return r.NextDouble() < 0.5 ? 16 : 15;
                default: return 12;
            }
        }

        private void PlaceDungeonEntrances()
        {
            // Each of these seven zones gets at most one entrance from the mainland search;
            // Meadow, Jungle, Pirate and Ocean get none.
            var zones = new[] { Zone.Forest, Zone.Desert, Zone.Swamp, Zone.Ice, Zone.Ruins, Zone.Volcano, Zone.Crystal };
            bool midgard = realm == 0;
            // In realm 0 the search disc is capped at Half - 20 as well as the coast-derived
            // radius; other realms use coastIn directly.
            float reach = midgard ? Mathf.Min(Half - 20f, WorldRadius(coastIn)) : coastIn;
            foreach (var wanted in zones)
            {
                // Each try hashes its index with the zone, so the tries form a fixed sequence and
                // the first one that passes every check is kept. If all 400000 fail, that zone
                // gets no entrance here.
                for (int tries = 0; tries < 400000; tries++)
                {
                    uint hh = Mix(tries, (byte)wanted, 91); uint hg = Mix(tries, (byte)wanted, 92);
                    float a = (hh & 0xFFFFu) / 65536f * Mathf.PI * 2f;
                    // Taking the square root of the uniform fraction spreads tries evenly over the
                    // disc's area instead of bunching them at its centre.
                    float rad = Mathf.Sqrt((hg & 0xFFFFu) / 65536f) * reach;
                    int x = Mathf.FloorToInt(Mathf.Cos(a) * rad), z = Mathf.FloorToInt(Mathf.Sin(a) * rad);
                    if (!InWorld(x, z)) continue;
                    if (ComputeZone(x + 0.5f, z + 0.5f) != wanted) continue;
                    if (!GoodSpot(x, z, out float hy, out Zone _)) continue;
                    // Requires a 9×9 patch of dry, unblocked ground within 0.6 of the centre
                    // height.
                    if (!FlatAround(x, z, 4)) continue;
                    var p = new Vector3(x + 0.5f, hy, z + 0.5f);
                    dungeonEntrances.Add(p); dungeonZones.Add(wanted);
                    BuildDungeonEntrance(p, wanted);
                    break;
                }
            }
            // A fallback for zones with no mainland entrance: a big island of such a zone gets
            // one. Because dungeonZones grows as entrances are added, later islands of the same
            // zone are skipped.
            if (midgard) foreach (var isl in isles)
            {
                if (!isl.big) continue;
                if (Array.IndexOf(zones, isl.zone) < 0) continue;
                if (dungeonZones.Contains(isl.zone)) continue;
                Vector2 c2 = ToWorld(isl.c);
                for (int tries = 0; tries < 20000; tries++)
                {
                    uint hk = Mix(tries, (byte)isl.zone, 93);
                    float a = (hk & 0xFFFFu) / 65536f * Mathf.PI * 2f;
                    // The radius here is linear in the hash fraction, up to 900, so tries cluster
                    // toward the island centre; FlatAround also rejects points whose 9×9 patch
                    // leaves the world.
                    float rr = ((hk >> 16) & 0xFFFFu) / 65536f * 900f;
                    int x = Mathf.FloorToInt(c2.x + Mathf.Cos(a) * rr), z = Mathf.FloorToInt(c2.y + Mathf.Sin(a) * rr);
                    if (ComputeZone(x + 0.5f, z + 0.5f) != isl.zone) continue;
                    if (!GoodSpot(x, z, out float hy, out Zone _)) continue;
                    if (!FlatAround(x, z, 4)) continue;
                    var p = new Vector3(x + 0.5f, hy, z + 0.5f);
                    dungeonEntrances.Add(p); dungeonZones.Add(isl.zone);
                    BuildDungeonEntrance(p, isl.zone);
                    break;
                }
            }
            // Runs after every dungeon entrance exists, since the raid search keeps its distance
            // from them.
            if (midgard) PlaceRaidEntrance(reach);
            FreezeSpecials();
        }

        // Raid portal (desert only) — placed on flat ground at least 266 from the boss base and at least 150 from dungeon entrances
        private void PlaceRaidEntrance(float reach)
        {
            // The constant 777 stands in for a zone index in the hash, giving the raid its own
            // fixed sequence of tries. If all of them fail, the method returns without setting
            // raidEntrance or hasRaid.
            for (int tries = 0; tries < 600000; tries++)
            {
                uint hh = Mix(tries, 777, 95); uint hg = Mix(tries, 777, 96);
                float a = (hh & 0xFFFFu) / 65536f * Mathf.PI * 2f;
                float rad = Mathf.Sqrt((hg & 0xFFFFu) / 65536f) * reach;
                int x = Mathf.FloorToInt(Mathf.Cos(a) * rad), z = Mathf.FloorToInt(Mathf.Sin(a) * rad);
                if (!InWorld(x, z) || ComputeZone(x + 0.5f, z + 0.5f) != Zone.Desert) continue;
                // Three extra probes at +15 on z, and at +12 and -11 on x with +5 on z, must also
                // be desert, so the portal and the entrance building placed 10 further along z
                // stay inside the zone.
                if (ComputeZone(x + 0.5f, z + 15.5f) != Zone.Desert || ComputeZone(x + 12.5f, z + 5.5f) != Zone.Desert || ComputeZone(x - 11.5f, z + 5.5f) != Zone.Desert) continue;
                if (Vector2.Distance(new Vector2(x, z), new Vector2(bossPos.x, bossPos.z)) < 266f) continue;
                bool okSafe = true;
                foreach (var dg in dungeonEntrances) if (Vector2.Distance(new Vector2(x, z), new Vector2(dg.x, dg.z)) < 150f) okSafe = false;
                if (!okSafe) continue;
                if (!GoodSpot(x, z, out float hy, out Zone _)) continue;
                // The flat check is centred 5 along +z with radius 11, a 23×23 patch that covers
                // both the portal and the entrance building.
                if (!FlatAround(x, z + 5, 11)) continue;
                raidEntrance = new Vector3(x + 0.5f, hy, z + 0.5f);
                hasRaid = true;
                BuildRaidPortal(raidEntrance);
                BuildRaidEntrance(raidEntrance + new Vector3(0, 0, 10f));
                return; // fixed at the first valid spot
            }
        }

        private void BuildRaidEntrance(Vector3 p)
        {
            // Every piece is placed relative to p, with b2 as the base height that vertical
            // offsets are added to.
            float b2 = p.y;
            Color deep = C("4a4652"), mc = C("5c5866"), dv = C("2c2834");
            Color lampg = C(""), lampc = C(""), glowC = C("7affc8"), lampgly = C("");
            // A solid base slab, with its centre 3.4 along +z, sits under the whole building.
            Cube(p.x, b2 - 0.3f, p.z + 3.4f, 15f, 0.8f, 13f, dv, solid: true);
            Cube(p.x - 3f, b2 + 0.5f, p.z - 1.5f, 3f, 0.03f, 2f, lampg);
            for (int i = 0; i < 3; i++)
                Cube(p.x, b2, p.z - 4.6f + i * 0.6f, 6.4f - i * 0f, 0.17f * (i + 1), 0.6f, (i % 2 == 0 ? mc : deep), solid: true);
            // The main block stands behind the steps at +5.2 on z; the thin dv strips just in
            // front of its face add horizontal banding every 1.2 in height.
            Cube(p.x, b2 + 0.5f, p.z + 5.2f, 11f, 7f, 7f, deep, solid: true);
            for (int i = 0; i < 6; i++) Cube(p.x, b2 + 0.5f + i * 1.2f, p.z + 1.66f, 11.02f, 0.08f, 0.02f, dv);
            Cube(p.x, b2 + 0.5f, p.z + 1.6f, 3.4f, 4.6f, 0.1f, lampc);
            // The lit glow panel sits slightly in front of the doorway panel so it shows through
            // the frame.
            Cube(p.x, b2 + 0.55f, p.z + 1.52f, 2.8f, 4f, 0.04f, glowC, lit: true);
            Cube(p.x, b2 + 5.1f, p.z + 1.5f, 3.8f, 0.4f, 0.3f, mc);
            foreach (float s in new[] { -1.85f, 1.85f }) Cube(p.x + s, b2 + 0.5f, p.z + 1.5f, 0.3f, 4.6f, 0.3f, mc);
            foreach (float s in new[] { -1.5f, -0.9f, 0.9f, 1.5f }) Cube(p.x + s, b2 + 0.5f, p.z + 1.3f, 0.08f, 4f, 0.08f, C(""));
            // Four solid columns, each made of a base, a shaft and a cap, flank the doorway at
            // ±2.4 and ±4.6 on x.
            foreach (float s in new[] { -4.6f, -2.4f, 2.4f, 4.6f })
            {
                Cube(p.x + s, b2 + 0.5f, p.z - 0.4f, 1.2f, 0.4f, 1.2f, mc, solid: true);
                Cube(p.x + s, b2 + 0.9f, p.z - 0.4f, 0.8f, 5.4f, 0.8f, deep, solid: true);
                Cube(p.x + s, b2 + 6.3f, p.z - 0.4f, 1.15f, 0.35f, 1.15f, mc);
            }
            Cube(p.x, b2 + 6.65f, p.z + 0.6f, 11.6f, 0.8f, 3.4f, mc);
            // Roof tiers shrink by 2.7 in width per step, from 11 down to 2.9, and alternate
            // between two colours.
            for (int i = 0; i < 4; i++) Cube(p.x, b2 + 7.45f + i * 0.5f, p.z + 0.6f, 11f - i * 2.7f, 0.5f, 3.2f, (i % 2 == 0 ? deep : mc));
            Cube(p.x, b2 + 7.6f, p.z - 1.02f, 1.1f, 1f, 0.12f, lampgly);
            foreach (float s in new[] { -0.25f, 0.25f }) { Cube(p.x + s, b2 + 8f, p.z - 1.1f, 0.3f, 0.28f, 0.04f, lampc); Cube(p.x + s, b2 + 8.07f, p.z - 1.13f, 0.12f, 0.12f, 0.02f, glowC, lit: true); }
            Cube(p.x, b2 + 7.68f, p.z - 1.1f, 0.6f, 0.12f, 0.04f, lampc);
            Cube(p.x, b2 + 7.5f, p.z + 5.2f, 11.6f, 0.6f, 7.6f, dv);
            Cube(p.x, b2 + 8.1f, p.z + 5.2f, 7.4f, 1.1f, 5.4f, deep);
            Cube(p.x, b2 + 9.2f, p.z + 5.2f, 4.6f, 1f, 3.4f, mc);
            Cube(p.x, b2 + 10.2f, p.z + 5.2f, 1.2f, 3.6f, 1.2f, dv);
            // A lit cube tops the spire, about 13.8 above the base.
            Cube(p.x, b2 + 13.8f, p.z + 5.2f, 0.6f, 0.6f, 0.6f, glowC, lit: true);
            // Mirrored stacks at ±6.2 on x, each with two small lit cubes on its front face;
            // Mathf.Sign pushes the last block outward on each side.
            foreach (float s in new[] { -6.2f, 6.2f })
            {
                Cube(p.x + s, b2 + 0.5f, p.z - 1.6f, 1.4f, 1.4f, 1.4f, deep, solid: true);
                Cube(p.x + s, b2 + 1.9f, p.z - 1.6f, 0.9f, 0.9f, 1f, dv);
                Cube(p.x + s, b2 + 2.6f, p.z - 1.9f, 0.6f, 0.6f, 0.7f, dv);
                Cube(p.x + s - 0.15f, b2 + 2.85f, p.z - 2.26f, 0.1f, 0.1f, 0.04f, glowC, lit: true);
                Cube(p.x + s + 0.15f, b2 + 2.85f, p.z - 2.26f, 0.1f, 0.1f, 0.04f, glowC, lit: true);
                Cube(p.x + s - 0.25f, b2 + 3.2f, p.z - 1.8f, 0.1f, 0.4f, 0.1f, lampgly);
                Cube(p.x + s + 0.25f, b2 + 3.2f, p.z - 1.8f, 0.1f, 0.4f, 0.1f, lampgly);
                Cube(p.x + s + Mathf.Sign(s) * 0.7f, b2 + 2.2f, p.z - 1.4f, 0.9f, 0.9f, 0.12f, dv);
            }
            foreach (float s in new[] { -3.8f, 3.8f })
            { Cube(p.x + s, b2, p.z - 4.4f, 0.25f, 1.6f, 0.25f, C("3a3440"), solid: true); Cube(p.x + s, b2 + 1.6f, p.z - 4.4f, 0.8f, 0.3f, 0.8f, C("3a3440"), solid: true); Cube(p.x + s, b2 + 1.9f, p.z - 4.4f, 0.5f, 0.6f, 0.5f, glowC, lit: true); }
            // Twelve markers on a circle around the building, centred 3 along +z. The hash inputs
            // do not depend on p, so every raid entrance gets the same radius pattern of 11 to 15.
            for (int i = 0; i < 12; i++)
            {
                uint hk = Mix(i, 31, 97);
                float a = i / 12f * Mathf.PI * 2f, dfs = 11f + (hk % 5);
                float xs = p.x + Mathf.Cos(a) * dfs, zs = p.z + 3f + Mathf.Sin(a) * dfs;
                // Markers that would land in front of the building, within 9 of its centre line,
                // are skipped so the approach stays open.
                if (zs < p.z - 3.5f && Mathf.Abs(xs - p.x) < 9f) continue;
                // Each marker is set on the terrain height of its own cell, not on b2, and is
                // non-solid.
                float yy = Height(Mathf.FloorToInt(xs), Mathf.FloorToInt(zs));
                Cube(xs, yy, zs, 0.8f, 1f, 0.25f, i % 3 == 0 ? mc : deep, solid: false);
                Cube(xs, yy + 1f, zs, 0.55f, 0.2f, 0.25f, i % 3 == 0 ? mc : deep, solid: false);
                Cube(xs, yy + 0.6f, zs - 0.13f, 0.3f, 0.06f, 0.02f, dv);
            }
        }

        // Raid portal — glowing ring portal on a plinth + towers on both sides
        private void BuildRaidPortal(Vector3 p)
        {
            float b2 = p.y;
            Color deep = C("3c3846"), mc = C("4c4858"), dv = C("24202c");
            Color glowC = C("7affc8"), lampgly = C("");
            // plinth + steps
            Cube(p.x, b2 - 0.3f, p.z, 13f, 0.6f, 7f, dv, solid: true);
            // The plinth is built as three stacked layers that narrow from 13×7 to 9×3.4, with
            // steps on the -z side.
            Cube(p.x, b2 + 0.3f, p.z, 11f, 0.3f, 5f, deep, solid: true);
            Cube(p.x, b2 + 0.6f, p.z + 0.2f, 9f, 0.25f, 3.4f, mc, solid: true);
            for (int i = 0; i < 3; i++)
                Cube(p.x, b2 - 0.3f, p.z - 4.2f + i * 0.45f, 6f, 0.45f + i * 0.3f, 0.45f, (i % 2 == 0 ? mc : deep), solid: true);
            // portal ring
            const int SEG = 30; const float R = 4.4f;
            // The ring is SEG blocks on a circle of radius R centred 5.4 above the base,
            // alternating between two colours.
            for (int k = 0; k < SEG; k++)
            {
                float a = (float)k / SEG * Mathf.PI * 2f;
                float lx = Mathf.Cos(a) * R, ly = Mathf.Sin(a) * R;
                if (5.4f + ly < 0.9f) continue;
                // Every third block (k divisible by 3), 10 of the 30, gets a lit inset on its -z
                // face.
                bool glow = (k % 3 == 0);
                Cube(p.x + lx, b2 + 5.4f + ly - 0.55f, p.z + 0.2f, 1.1f, 1.1f, 1.5f, k % 2 == 0 ? deep : mc, solid: true);
                if (glow) Cube(p.x + lx, b2 + 5.4f + ly - 0.2f, p.z - 0.58f, 0.42f, 0.42f, 0.08f, glowC, solid: false, lit: true);
            }
            // Keystone block above the top of the ring, with lit accents on its front.
            Cube(p.x, b2 + 5.4f + R + 0.3f, p.z + 0.2f, 1.8f, 1.6f, 1.8f, mc, solid: true);
            Cube(p.x, b2 + 5.4f + R + 0.6f, p.z - 0.72f, 1.0f, 0.9f, 0.1f, lampgly); Cube(p.x - 0.25f, b2 + 5.4f + R + 0.95f, p.z - 0.78f, 0.26f, 0.24f, 0.04f, C(""), solid: false); Cube(p.x + 0.25f, b2 + 5.4f + R + 0.95f, p.z - 0.78f, 0.26f, 0.24f, 0.04f, C(""), solid: false); Cube(p.x - 0.25f, b2 + 5.4f + R + 1f, p.z - 0.8f, 0.1f, 0.1f, 0.02f, glowC, lit: true); Cube(p.x + 0.25f, b2 + 5.4f + R + 1f, p.z - 0.8f, 0.1f, 0.1f, 0.02f, glowC, lit: true);
            // For each side: a post beside the keystone and a tower at ±6.3 on x with lit bands
            // and a lit top. Five small cubes run from the tower toward the ring, dropping by
            // i×0.18 + i²×0.04, so they trace a curve downward.
            foreach (float s in new[] { -1f, 1f }) { Cube(p.x + s * 1.1f, b2 + 5.4f + R + 1.4f, p.z + 0.2f, 0.3f, 1.2f, 0.3f, lampgly); float tm = p.x + s * 6.3f; Cube(tm, b2 + 0.3f, p.z + 0.2f, 1.6f, 0.6f, 1.6f, mc, solid: true); Cube(tm, b2 + 0.9f, p.z + 0.2f, 1.1f, 4.6f, 1.1f, deep, solid: true); Cube(tm, b2 + 5.5f, p.z + 0.2f, 1.5f, 0.4f, 1.5f, mc); Cube(tm, b2 + 5.9f, p.z + 0.2f, 0.7f, 0.6f, 0.7f, lampgly); Cube(tm, b2 + 6.5f, p.z + 0.2f, 0.5f, 0.7f, 0.5f, glowC, lit: true); for (int i = 0; i < 3; i++) Cube(tm, b2 + 1.6f + i * 1.2f, p.z - 0.37f, 0.5f, 0.12f, 0.04f, glowC, solid: false, lit: true); for (int i = 0; i < 5; i++) Cube(tm - s * (0.8f + i * 0.42f), b2 + 5.2f - i * 0.18f - i * i * 0.04f, p.z - 0.4f, 0.16f, 0.16f, 0.16f, C(""), solid: false); }
            // Ten lit dots on the plinth top trace a half-ellipse (radii 3.2 by 1.4) in front of
            // the ring, at angles from 0 to 0.9π.
            for (int i = 0; i < 10; i++) { float a2 = i / 10f * Mathf.PI; Cube(p.x + Mathf.Cos(a2) * 3.2f, b2 + 0.61f, p.z - 0.4f - Mathf.Sin(a2) * 1.4f, 0.3f, 0.03f, 0.3f, glowC, solid: false, lit: true); }
        }

        /// <summary>
        /// Checks the (2r+1)×(2r+1) square around (x, z): r = 4 covers 81 cells and r = 11 covers
        /// 529. It fails on the first cell that is outside the world, carries a blocked, deep or
        /// water flag, or differs from the centre height by more than 0.6.
        /// </summary>
        private bool FlatAround(int x, int z, int r)
        {
            float h = Height(x, z);
            for (int dz = -r; dz <= r; dz++) for (int dx = -r; dx <= r; dx++)
            {
                if (!InWorld(x + dx, z + dz)) return false;
                Cell(x + dx, z + dz, out float hh, out _, out byte fl);
                if ((fl & (FBlocked | FDeep | FWater)) != 0) return false;
                if (Mathf.Abs(hh - h) > 0.6f) return false;
            }
            return true;
        }

        /// <summary>
        /// Gives the accent colour for a dungeon entrance; BuildDungeonEntrance uses it for every
        /// lit trim piece, and zones not listed share the default.
        /// </summary>
        public static Color DungeonGlow(Zone zn)
        {
            switch (zn)
            {
                case Zone.Forest: return C("8aff6a");
                case Zone.Desert: return C("");
                case Zone.Swamp: return C("");
                case Zone.Ice: return C("9fe8ff");
                case Zone.Ruins: return C("63e6ff");
                case Zone.Volcano: return C("");
                case Zone.Crystal: return C("");
                default: return C("");
            }
        }

        // Dungeon entrance structure — plinth, steps, entrance frame, black entrance face (no collider) + torches on both sides
        private void BuildDungeonEntrance(Vector3 p, Zone zn)
        {
            float b = p.y;
            Color deep = C("4a4660");
            Color mc = C("5a5670");
            Color dv = C("3a3650");
            Color hi = C("6c6884");
            Color glow = DungeonGlow(zn);
            Color gold = C("d9b75a");
            // The plinth is three solid tiers, each raised 0.3 to 0.7 and shifted toward +z so
            // they step back from the front.
            Cube(p.x, b - 0.4f, p.z + 0.6f, 9.2f, 0.7f, 8.4f, dv, solid: true);
            Cube(p.x, b + 0.3f, p.z + 1f, 7.4f, 0.3f, 6.2f, deep, solid: true);
            Cube(p.x, b + 0.6f, p.z + 1.4f, 5.6f, 0.3f, 4.2f, mc, solid: true);
            // Seven lit trim strips per edge, along the front and both sides of the middle tier.
            for (int i = -3; i <= 3; i++)
            {
                Cube(p.x + i * 1.0f, b + 0.42f, p.z - 2.12f, 0.3f, 0.06f, 0.04f, glow, solid: false, lit: true);
                Cube(p.x + 3.72f, b + 0.42f, p.z + 1f + i * 0.8f, 0.04f, 0.06f, 0.3f, glow, solid: false, lit: true);
                Cube(p.x - 3.72f, b + 0.42f, p.z + 1f + i * 0.8f, 0.04f, 0.06f, 0.3f, glow, solid: false, lit: true);
            }
            // Three steps lead up from -z, each taller and 0.2 narrower than the one before.
            for (int i = 0; i < 3; i++)
                Cube(p.x, b, p.z - 3.6f + i * 0.55f, 3.6f - i * 0.2f, 0.3f * (i + 1), 0.55f, (i % 2 == 0 ? mc : hi), solid: true);
            foreach (float s in new[] { -1f, 1f })
                Cube(p.x + s * 2.0f, b, p.z - 3.0f, 0.4f, 0.75f, 1.8f, dv, solid: true);
            float lv = b + 0.9f;
            // Door pillars at ±2.4 on x, each with four lit bands on its front face spaced 0.95
            // apart.
            foreach (float s in new[] { -2.4f, 2.4f })
            {
                Cube(p.x + s, lv, p.z + 1.8f, 1.5f, 0.5f, 1.5f, hi, solid: true);
                Cube(p.x + s, lv + 0.5f, p.z + 1.8f, 1.1f, 4.3f, 1.1f, deep, solid: true);
                for (int k = 0; k < 4; k++) Cube(p.x + s, lv + 1.0f + k * 0.95f, p.z + 1.23f, 0.5f, 0.1f, 0.04f, glow, solid: false, lit: true);
                Cube(p.x + s, lv + 4.8f, p.z + 1.8f, 1.5f, 0.4f, 1.5f, hi);
            }
            Cube(p.x, lv + 5.2f, p.z + 1.8f, 6.4f, 0.8f, 1.5f, mc);
            Cube(p.x, lv + 6.0f, p.z + 1.8f, 4.6f, 0.5f, 1.3f, deep);
            Cube(p.x, lv + 6.5f, p.z + 1.8f, 2.6f, 0.45f, 1.1f, mc);
            // A gold plate with a lit centre, flanked by four lit dashes (i = 0 is skipped), sits
            // on the front of the lintel.
            Cube(p.x, lv + 5.35f, p.z + 1.02f, 0.7f, 0.5f, 0.06f, gold);
            Cube(p.x, lv + 5.42f, p.z + 0.98f, 0.38f, 0.36f, 0.04f, glow, solid: false, lit: true);
            for (int i = -2; i <= 2; i++)
                if (i != 0) Cube(p.x + i * 1.1f, lv + 5.55f, p.z + 1.03f, 0.3f, 0.1f, 0.04f, glow, solid: false, lit: true);
            // Eight lit strips per side line the inside edges of the doorway.
            for (int i = 0; i < 8; i++)
            {
                Cube(p.x - 1.78f, lv + 0.6f + i * 0.55f, p.z + 1.3f, 0.08f, 0.3f, 0.06f, glow, solid: false, lit: true);
                Cube(p.x + 1.78f, lv + 0.6f + i * 0.55f, p.z + 1.3f, 0.08f, 0.3f, 0.06f, glow, solid: false, lit: true);
            }
            for (int i = -3; i <= 3; i++)
                Cube(p.x + i * 0.5f, lv + 4.95f, p.z + 1.3f, 0.3f, 0.08f, 0.06f, glow, solid: false, lit: true);
            // The entrance face is non-solid, so nothing stops a player from walking into it.
            Cube(p.x, lv, p.z + 2.0f, 3.6f, 5.2f, 0.12f, C(""), solid: false);
            // Front torches at ±3 on x: a solid base and post, a non-solid holder, and two lit
            // flame blocks, the upper one blended halfway to white.
            foreach (float s in new[] { -3f, 3f })
            {
                Cube(p.x + s, b + 0.6f, p.z - 1.4f, 0.7f, 0.25f, 0.7f, hi, solid: true);
                Cube(p.x + s, b + 0.85f, p.z - 1.4f, 0.28f, 1.3f, 0.28f, C("3a3440"), solid: true);
                Cube(p.x + s, b + 2.15f, p.z - 1.4f, 0.85f, 0.3f, 0.85f, C("3a3440"), solid: false);
                Cube(p.x + s, b + 2.45f, p.z - 1.4f, 0.55f, 0.45f, 0.55f, glow, solid: false, lit: true);
                Cube(p.x + s, b + 2.9f, p.z - 1.4f, 0.28f, 0.35f, 0.28f, Color.Lerp(glow, Color.white, 0.5f), solid: false, lit: true);
            }
            // Rear posts at ±3.6 on x with lit tops mark the back corners of the plinth.
            foreach (float s in new[] { -3.6f, 3.6f })
            {
                Cube(p.x + s, b + 0.6f, p.z + 3.4f, 0.8f, 0.3f, 0.8f, hi, solid: true);
                Cube(p.x + s, b + 0.9f, p.z + 3.4f, 0.5f, 2.4f, 0.5f, deep, solid: true);
                Cube(p.x + s, b + 3.3f, p.z + 3.4f, 0.32f, 0.7f, 0.32f, glow, solid: false, lit: true);
            }
        }
    }
}
