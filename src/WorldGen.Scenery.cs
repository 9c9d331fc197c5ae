/*
 * Builds voxel-style scenery out of box placements and decides where large landmarks may stand.
 * Each builder takes a ground point (x, g, z) and a scale s, then places boxes at offsets from it,
 * picking sizes and colours per kind. GiantTree returns early for kinds 6, 5 and 2, and the others
 * go on to a shared canopy. A coarse boolean grid marks cells near shrines, world bosses, docks,
 * dungeon entrances, the raid, the hero sword, lots and the boss position, so NearSpecial can
 * reject most points before its exact distance tests. PlaceHeroSword has to run before the grid is
 * first built, or the sword's area is never marked and the grid check lets points near it through.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldGen
    {
        // ---------------- voxel-art scenery kit ----------------
        private void GiantTree(float x, float g, float z, float s, int kind)
        {
            // trunk + root buttresses + lobe ring + canopy, shaped per kind.
            var tC = kind == 6 ? C("4a4040") : kind == 4 ? C("") : kind == 3 ? C("") : kind == 7 ? C("") : kind == 1 ? C("") : C("5e4030");
            // Roots use the trunk colour darkened by 15% toward black.
            var rootC = Color.Lerp(tC, Color.black, 0.15f);
            // Trunk width is 2.2 for kind 5, 2.6 for kind 2 and 3.2 otherwise, times s; for
            // example, s = 1.5 on a default tree gives 4.8.
            float trunkW = (kind == 5 ? 2.2f : kind == 2 ? 2.6f : 3.2f) * s;
            // Height per kind: 16 for kind 6, 26 for kind 5, 30 for kind 2 and 20 otherwise, all
            // scaled by s. Later tiers, lobes and the canopy are placed as fractions of this
            // value.
            float Th = (kind == 6 ? 16f : kind == 5 ? 26f : kind == 2 ? 30f : 20f) * s;
            Cube(x, g, z, trunkW, Th, trunkW, tC, true);
            // Two crossed low slabs form a plus-shaped footing that sticks out 0.4 past the trunk
            // on one axis each.
            Cube(x, g, z, trunkW + 0.4f, 2.5f * s, trunkW * 0.6f, rootC, true); Cube(x, g, z, trunkW * 0.6f, 2.5f * s, trunkW + 0.4f, rootC, true);
            for (int i = 0; i < 6; i++) // root buttresses
            {
                // Six roots are spaced 60° apart, and the ring is rotated by s so trees of
                // different scale don't line up. The inner block sits at 0.75 trunk widths from
                // the centre.
                float th = i / 6f * Mathf.PI * 2f + s, rr = trunkW * 0.75f;
                Cube(x + Mathf.Cos(th) * rr, g, z + Mathf.Sin(th) * rr, 1.4f * s, 1.6f * s, 1.4f * s, rootC, true);
                // A smaller, lower block at 1.6 times the radius tapers each root outward.
                Cube(x + Mathf.Cos(th) * rr * 1.6f, g, z + Mathf.Sin(th) * rr * 1.6f, 1f * s, 0.8f * s, 1f * s, rootC);
                if (kind == 1) // root collar + a tendril with an emissive droplet on every other root
                {
                    Cube(x + Mathf.Cos(th) * rr, g + 1.6f * s, z + Mathf.Sin(th) * rr, 1.5f * s, 0.18f, 1.5f * s, C("8a8690"));
                    // Only roots 0, 2 and 4 get a tendril, so ForestCap receives 0, 1/3 and 2/3.
                    if (i % 2 == 0)
                    {
                        // The tendril stands at 2.1 times the root radius, beyond the outer root
                        // block.
                        float px = x + Mathf.Cos(th) * rr * 2.1f, pz = z + Mathf.Sin(th) * rr * 2.1f;
                        Cube(px, g, pz, 0.18f, 0.35f, 0.18f, C("353b44"), false, false); // hair tendril
                        Cube(px, g + 0.35f, pz, 0.5f, 0.16f, 0.5f, ForestCap(i / 6f), false, true); // emissive droplet
                    }
                }
            }
            if (kind == 1) // trunk cuff rings + stone lanterns
            {
                // The two cuffs sit at 30% and 62% of the trunk height, and their long axes are
                // crossed.
                Cube(x, g + Th * 0.30f, z, trunkW + 0.12f, Th * 0.08f, trunkW * 0.5f, C("8a8690")); // spiral cuff rings
                Cube(x, g + Th * 0.62f, z, trunkW * 0.5f, Th * 0.06f, trunkW + 0.12f, C("c4c2cc"));
                Color lanC = C("8a8690");
                for (int q = 0; q < 4; q++) // stone lantern column system
                {
                    // Four lanterns start at 0.4 rad and step 90°, each 0.9·s higher than the
                    // last. Each is pushed 0.03 past the trunk face and widened along the axis
                    // that runs across its radial direction.
                    float an = q * Mathf.PI * 0.5f + 0.4f,
                        lx = Mathf.Cos(an), lz = Mathf.Sin(an), ly = g + 2.6f * s + q * 0.9f * s;
                    Cube(x + lx * (trunkW * 0.5f + 0.03f), ly, z + lz * (trunkW * 0.5f + 0.03f), 0.18f + Mathf.Abs(lz) * 0.5f, 0.7f * 1f,
                        0.18f + Mathf.Abs(lx) * 0.5f, lanC, false, true);
                }
            }
            if (kind == 6) // weeping willow
            {
                for (int i = 0; i < 5; i++) // each branch steps outward and up
                {
                    // Five branches sit 72° apart, starting at 15°.
                    float th = (i * 72f + 15f) * Mathf.Deg2Rad;
                    // Each successive branch starts 10% of the height higher, from 45% up to 85%.
                    float h0 = g + Th * (0.45f + i * 0.1f);
                    for (int q = 1; q <= 4; q++)
                    {
                        // Each of the four steps moves 1.6·s outward and 0.9·s up, so a tip ends
                        // 6.4·s from the trunk.
                        Cube(x + Mathf.Cos(th) * q * 1.6f * s, h0 + q * 0.9f * s, z + Mathf.Sin(th) * q * 1.6f * s,
                            1f * s, 1f * s, 1f * s, tC);
                    }
                }
                Cube(x, g + Th, z, trunkW * 0.7f, 1.2f, trunkW * 0.7f, C("8fb878"));
                // Returning here skips the palette, the lobe ring and the canopy clusters.
                return; // willow has no lobe ring
            }
            if (kind == 5) // baobab: stacked tiers
            {
                for (int i = 0; i < 7; i++)
                {
                    // Tier widths shrink from 14·s to 3.2·s (14 − 6·1.8). Tiers start at 30% of
                    // the height and are 3.2·s apart.
                    float w = (14f - i * 1.8f) * s, yy = g + Th * 0.3f + i * 3.2f * s;
                    Cube(x, yy, z, w, 3f * s, w, i % 2 == 0 ? C("b88a4e") : C("38665a"));
                    // The 0.5·s rim on a 3·s tier reaches 3.5·s, which overlaps the next tier by
                    // 0.3·s.
                    Cube(x, yy + 3f * s, z, w * 0.85f, 0.5f * s, w * 0.85f, C("a9adbf"));
                }
                return;
            }
            // Three canopy colours are chosen: o and i2 alternate on lobes, and a2 accents
            // clusters, the mesa top and kind 7 droplets.
            Color o, i2, a2;
            switch (kind)
            {
                case 1: o = C("d9dde8"); i2 = C("8a8690"); a2 = C("26592f"); break;
                case 2: o = C("c96b3f"); i2 = C("3fa84a"); a2 = C("4fb85a"); break;
                case 3: o = C("ff9ccf"); i2 = C("ffc8e0"); a2 = C("ff86b8"); break;
                case 4: o = C(""); i2 = C(""); a2 = C(""); break;
                case 7: // rainbow per-tree
                    // The hash of the floored position, taken mod 4, picks one of the four rows. A
                    // tree at the same spot therefore always gets the same colours.
                    int ch = (int)(Hash(Mathf.FloorToInt(x), Mathf.FloorToInt(z), 171) % 4);
                    string[][] pal = {
                new[] { "3a7aff", "5a9aff", "8ac0ff" }, new[] { "2ac0a8", "3fe0c0", "8af0dc" },
                new[] { "8a4aff", "b46bff", "d8a8ff" }, new[] { "ff5ac0", "ff86d8", "ffc0ec" } };
                    o = C(pal[ch][0]); i2 = C(pal[ch][1]); a2 = C(pal[ch][2]); break;
                default: o = C("5fae52"); i2 = C("7ccc5f"); a2 = C("7cc45f"); break;
            }
            // lobe ring
            int branches = kind == 2 ? 4 : 6;
            // Kind 2 uses four branches and the others use six, spread evenly from 20°.
            for (int i = 0; i < branches; i++)
            {
                // Kind 2 branches start at 85% of the height. The others cycle through 55%, 65%
                // and 75% by i % 3.
                float th = (i * (360f / branches) + 20) * Mathf.Deg2Rad, bh = g + Th * (kind == 2 ? 0.85f : 0.55f + (i % 3) * 0.1f);
                // Three branch blocks step 2.4·s outward and 0.8·s up toward the lobe.
                for (int q = 1; q <= 3; q++) Cube(x + Mathf.Cos(th) * q * 2.4f * s,
                    bh + q * 0.8f * s, z + Mathf.Sin(th) * q * 2.4f * s, 1.4f * s, 1.2f * s, 1.4f * s, tC);
                // The lobe sits 9·s from the trunk and 2.6·s above its branch base, alternating
                // between o and i2.
                Cube(x + Mathf.Cos(th) * 9f * s, bh + 2.6f * s, z + Mathf.Sin(th) * 9f * s, 6f * s, 3.2f * s, 6f * s, Sw(i % 2 == 0 ? o : i2, 0.45f));
                // Blades hang from lobes 1, 3 and 5, starting 4·s below the lobe.
                if (kind == 1 && i % 2 == 1) // every other lobe hangs a silver blade
                    Cube(x + Mathf.Cos(th) * 9f * s, bh + 2.6f * s - 4f * s, z + Mathf.Sin(th) * 9f * s, 0.22f, 4f * s, 0.22f, Sw(C("e8f0ff"), 0.7f));
            }
            // The canopy is built from the trunk top.
            float lcY = g + Th;
            if (kind == 2) // mesa: wide plateau
            {
                // Three stacked tiers, 22·s, 16·s and 8·s wide, form the plateau; the top tier is
                // shifted off centre.
                Cube(x, lcY, z, 22f * s, 3f * s, 22f * s, o);
                Cube(x, lcY + 3f * s, z, 16f * s, 2.4f * s, 16f * s, i2);
                Cube(x + 3f * s, lcY + 5.4f * s, z - 2f * s, 8f * s, 1.8f * s, 8f * s, a2);
                for (int i = 0; i < 10; i++) // hanging strands under the plateau
                {
                    // Strand radii cycle through 6, 8.5 and 11·s, and lengths through 4, 6, 8 and
                    // 10·s.
                    float th = i / 10f * Mathf.PI * 2f, rr = (6f + (i % 3) * 2.5f) * s, len = (4f + (i % 4) * 2f) * s;
                    Cube(x + Mathf.Cos(th) * rr, lcY - len, z + Mathf.Sin(th) * rr, 0.25f, len, 0.25f, C("a86f3c"));
                }
                // Mesa trees stop here and skip the round canopy below.
                return;
            }
            for (int i = 0; i < 14; i++) // outer clusters
            {
                // Fourteen clusters alternate between radius 6·s and 3.5·s, with sizes cycling
                // through 7, 9 and 11·s.
                float th = i / 14f * Mathf.PI * 2f + s * 3f, rr = (i % 2 == 0 ? 6f : 3.5f) * s, hh = (7f + (i % 3) * 2f) * s;
                // Every third cluster (i % 3 == 0) takes a2; the rest take o on even i and i2 on
                // odd i.
                Color cl = i % 3 == 0 ? a2 : i % 2 == 0 ? o : i2;
                // Heights are stepped by i % 4. For kind 4 only clusters 0, 5 and 10 get the last
                // flag set.
                Cube(x + Mathf.Cos(th) * rr, lcY - 1.5f * s + (i % 4) * 1.4f * s, z + Mathf.Sin(th) * rr, hh, hh * 0.6f, hh, Sw(cl, 0.35f), false, kind == 4 && i % 5 == 0);
            }
            // a flat wide slab near the top of the canopy
            Cube(x, lcY + 3.5f * s, z, 10f * s, 4f * s, 10f * s, Sw(i2, 0.3f));
            if (kind == 7) // hanging strands with emissive droplets + deadfall sticks
            {
                for (int i = 0; i < 10; i++) // shadow overhang strands
                {
                    // Strands are offset by 0.3 rad, radii cycle through 4, 6 and 8·s, and lengths
                    // through 1.2 to 3.6·s.
                    float th = i / 10f * Mathf.PI * 2f + 0.3f, rr = (4f + (i % 3) * 2f) * s, len = (1.2f + (i % 4) * 0.8f) * s;
                    Cube(x + Mathf.Cos(th) * rr, lcY - 1.5f * s - len, z + Mathf.Sin(th) * rr, 0.12f, len, 0.12f, Sw(o, 0.7f));
                    // Each droplet hangs 0.6·s below the bottom of its strand.
                    Cube(x + Mathf.Cos(th) * rr, lcY - 1.5f * s - len - 0.6f * s, z + Mathf.Sin(th) * rr, 0.6f * s, 0.6f * s, 0.6f * s, a2, false, true); // emissive droplet
                }
                for (int i = 0; i < 6; i++) // deadfall sticks (dead branches)
                {
                    float th = i / 6f * Mathf.PI * 2f + s;
                    // Six sticks lie at 1.25 trunk widths from the centre, 1.7·s above the ground.
                    Cube(x + Mathf.Cos(th) * trunkW * 1.25f, g + 1.7f * s, z + Mathf.Sin(th) * trunkW * 1.25f, 0.25f, 0.12f, 0.6f * s, i2, false, true);
                }
            }
            if (kind == 3) // small dangling lights on a few branch tips
            {
                for (int i = 0; i < 6; i++)
                {
                    // x steps from −2.5 to 2.5 times 2.4·s. (i·7 % 5) − 2 gives z offsets of −2,
                    // 0, 2, −1, 1, −2, which scatters the lights.
                    Cube(x + (i - 2.5f) * 2.4f * s, lcY - 2.2f * s, z + ((i * 7 % 5) - 2) * 2f * s, 0.7f, 0.7f, 0.7f, C("ffe0ef"), false, true);
                }
            }
        }
        // Jungle tree — crown pads + block trunk with ridge ribs
        private void JungleTree(float x, float g, float z, float s)
        {
            // Trunk height grows with s; for example, s = 1 gives 7.
            float th = 4.5f + s * 2.5f;
            Cube(x, g, z, 0.6f, th, 0.6f, C("86d0c4"), true);          // trunk column
            Cube(x, g + th, z, 4.6f * s, 0.9f, 4.6f * s, Sw(C("5fae96"), 0.45f)); // crown pad under burst
            Cube(x + 0.4f, g + th + 0.9f, z - 0.3f, 3.2f * s, 0.8f, 3.2f * s, Sw(C("3fa84a"), 0.55f));
            // The ribs hang from below the crown pad down the trunk, at opposite corners.
            Cube(x - 1.6f * s, g + th - 2.2f, z + 1.2f * s, 0.15f, 2.2f, 0.15f, C("86d0c4")); // ridge rib
            Cube(x + 1.8f * s, g + th - 1.6f, z - 1f * s, 0.15f, 1.6f, 0.15f, C("86d0c4"));
        }
        // low fern tuft: four leaf blocks around the centre
        private void Fern(float x, float g, float z, float s)
        {
            for (int i = 0; i < 4; i++)
            {
                // Four leaves sit at 90° steps, rotated by s.
                float th = i * 90f * Mathf.Deg2Rad + s;
                // Using |cos| and |sin| stretches each leaf along its own radial axis; for
                // example, at θ = 0 it is 1.05 wide in x and 0.25 in z.
                Cube(x + Mathf.Cos(th) * 0.45f, g, z + Mathf.Sin(th) * 0.45f,
                    Mathf.Abs(Mathf.Cos(th)) * 0.8f + 0.25f, 0.35f + s * 0.2f, Mathf.Abs(Mathf.Sin(th)) * 0.8f + 0.25f,
                    Sw(i % 2 == 0 ? C("4f9d51") : C("4fb058"), 0.3f));
            }
        }
        // tropical flower: stem + bloom + centre
        private void TropicalFlower(float x, float g, float z, float pick)
        {
            string[] tropical = { "ff4a6a", "ff9a2a", "ffd34d", "c86aff", "ff6ad0" };
            Cube(x, g, z, 0.12f, 0.7f, 0.12f, C("3fa84a"));                                   // thin stem
            // pick is scaled to an index from 0 to 4. The modulo wraps pick = 1 (index 5) back to
            // the first colour.
            Cube(x, g + 0.7f, z, 0.5f, 0.2f, 0.5f, C(tropical[((int)(pick * tropical.Length)) % tropical.Length])); // bloom = color
            Cube(x, g + 0.82f, z, 0.16f, 0.1f, 0.16f, C("ffd34d"));                            // flower centre
        }
        // sandstone arch: two pillars under a lintel
        private void SandArch(float x, float g, float z, float s)
        {
            var sa = C("c9693f"); var sb = C("b5523b");
            // The pillar centres are 8·s apart, and the 10·s lintel on top spans both.
            Cube(x - 4f * s, g, z, 2f * s, 7f * s, 2.4f * s, sa, true);
            Cube(x + 4f * s, g, z, 2f * s, 7f * s, 2.4f * s, sb, true);
            Cube(x, g + 7f * s, z, 10f * s, 2f * s, 2.4f * s, sa, true); // overhang lintel (no sag)
        }

        /// <summary>
        /// Number of grid cells along one side of the world.
        /// </summary>
        int SpecialSide => Size / SpecialCell;
        /// <summary>
        /// Rebuilds the coarse grid. Mark shifts world coordinates by Half, divides by the cell
        /// size, clamps to the grid and sets every cell the padded square covers.
        /// </summary>
        void RebuildSpecialGrid()
        {
            int k = SpecialSide;
            void Mark(float px, float pz, float rad)
            {
                rad += SpecialCell; // outer halo = one grid cell beyond the radius
                int x0 = Mathf.Max(0, Mathf.FloorToInt((px - rad + Half) / SpecialCell)), x1 = Mathf.Min(k - 1, Mathf.FloorToInt((px + rad + Half) / SpecialCell));
                int z0 = Mathf.Max(0, Mathf.FloorToInt((pz - rad + Half) / SpecialCell)), z1 = Mathf.Min(k - 1, Mathf.FloorToInt((pz + rad + Half) / SpecialCell));
                for (int zz = z0; zz <= z1; zz++) for (int xx = x0; xx <= x1; xx++) specialGrid[zz * k + xx] = true;
            }
            // A fresh array drops marks from any earlier build before everything is marked again.
            specialGrid = new bool[k * k];
            foreach (var s in shrineList) Mark(s.x, s.z, 14);
            foreach (var wb in worldBosses) Mark(wb.pos.x, wb.pos.z, 24);
            foreach (var d in docks) Mark(d.land.x, d.land.z, 9);
            foreach (var e in dungeonEntrances) Mark(e.x, e.z, 9);
            // The raid centre is shifted 5 along z, matching the exact test in NearSpecial.
            if (hasRaid) Mark(raidEntrance.x, raidEntrance.z + 5, 22);
            if (hasHeroSword) Mark(HeroSword.x, HeroSword.z, 40);
            foreach (var l in lots) Mark(l.x, l.z, 17);
            // The boss position is always marked, with the largest radius.
            Mark(bossPos.x, bossPos.z, 54);
        }
        /// <summary>
        /// The version is derived only from list counts, so moving a site without changing any
        /// count leaves it unchanged.
        /// </summary>
        void FreezeSpecials() { RebuildSpecialGrid(); specialVersion = shrineList.Count + worldBosses.Count * 1000 + docks.Count * 100000 + dungeonEntrances.Count * 10000000; }
        /// <summary>
        /// Checks the coarse grid first, and for an unmarked or out-of-range cell returns false
        /// without any distance work. It then repeats the exact tests with the same radii, measured
        /// from the cell centre.
        /// </summary>
        bool NearSpecial(int x, int z)
        {
            if (specialGrid == null) FreezeSpecials(); // lazy first-use freeze
            // Integer division maps the shifted coordinate to its grid cell.
            int gx = (x + Half) / SpecialCell, gy = (z + Half) / SpecialCell, k = SpecialSide;
            if (gx < 0 || gy < 0 || gx >= k || gy >= k || !specialGrid[gy * k + gx]) return false;
            var cell = new Vector2(x + 0.5f, z + 0.5f);
            foreach (var s in shrineList) if (Vector2.Distance(cell, new Vector2(s.x, s.z)) < 14) return true;
            foreach (var wb in worldBosses) if (Vector2.Distance(cell, new Vector2(wb.pos.x, wb.pos.z)) < 24) return true;
            foreach (var d in docks) if (Vector2.Distance(cell, new Vector2(d.land.x, d.land.z)) < 9) return true;
            foreach (var e in dungeonEntrances) if (Vector2.Distance(cell, new Vector2(e.x, e.z)) < 9) return true;
            if (hasRaid && Vector2.Distance(cell, new Vector2(raidEntrance.x, raidEntrance.z + 5)) < 22) return true;
            if (hasHeroSword && Vector2.Distance(cell, new Vector2(HeroSword.x, HeroSword.z)) < 40) return true;
            // Lots use a square of half-size LotHalf + 2 rather than the 17-unit circle used for
            // grid marking.
            foreach (var l in lots) if (Mathf.Abs(cell.x - l.x) < LotHalf + 2 && Mathf.Abs(cell.y - l.z) < LotHalf + 2) return true;
            return Vector2.Distance(cell, new Vector2(bossPos.x, bossPos.z)) < 54; // stone-boss arena footprint
        }

        private void TallOak(float x, float g, float z, float s, Color leaf, Color leaf2)
        {
            // single trunk + tiered lobes around it:
            float trunkW = 0.6f + 0.35f * s, trunkH = Mathf.Max(3.2f, 2.6f * s); var trunkC = C("2fb4e8");
            // The trunk is at least 3.2 high and reaches 2.6·s once s is above about 1.23.
            Cube(x, g, z, trunkW, trunkH, trunkW, trunkC, true);                  // trunk column
            Cube(x, g, z, trunkW + 0.5f, 0.5f, trunkW + 0.5f, C("089cca")); // base root flare
            // The first lobe starts 0.4 below the trunk top so the two overlap.
            Cube(x, g + trunkH - 0.4f, z, 3.8f * s, 1.6f * s, 3.8f * s, Sw(leaf, 0.45f)); // lobe 1 (lower tier)
            Cube(x + 0.4f * s, g + trunkH + 1.2f * s, z - 0.3f * s, 3.0f * s, 1.4f * s, 3.0f * s, Sw(leaf2, 0.55f)); // lobe 2
            Cube(x - 0.2f * s, g + trunkH + 2.4f * s, z + 0.2f * s, 1.9f * s, 1.1f * s, 1.9f * s, Sw(leaf, 0.65f)); // lobe 3 (tip)
            Cube(x - 1.3f * s, g + trunkH + 0.2f * s, z + 1.0f * s, 1.6f * s, 1.2f * s, 1.6f * s, Sw(leaf2, 0.55f));
            Cube(x + 1.4f * s, g + trunkH + 0.5f * s, z + 0.9f * s, 1.3f * s, 1.0f * s, 1.3f * s, Sw(leaf, 0.55f));
        }

        // roadside saguaro cactus: 1 trunk + 2 small arms
        private void Saguaro(float x, float g, float z, float s)
        {
            var green = C("4fb058"); var leaf = C("5fa04a");
            // The arm heights below are all fractions of this value, scaled by s.
            float H = 4.5f * s;
            Cube(x, g, z, 0.9f * s, H, 0.9f * s, green, true);        // main trunk
            Cube(x, g + H, z, 0.7f * s, 0.30f, 0.7f * s, leaf);          // crown tip
            // Each arm is a short horizontal stub plus a vertical block farther out. The right arm
            // is lower and taller than the left.
            Cube(x + 0.75f * s, g + 1.6f * s, z, 0.70f * s, 0.5f * s, 0.6f * s, green); // right arm base
            Cube(x + 1.05f * s, g + 1.6f * s, z, 0.60f * s, 1.9f * s, 0.6f * s, green); // right arm vertical
            Cube(x - 0.75f * s, g + 2.4f * s, z, 0.7f * s, 0.5f * s, 0.6f * s, green); // left arm base
            Cube(x - 1.05f * s, g + 2.4f * s, z, 0.60f * s, 1.4f * s, 0.6f * s, green); // left arm vertical
            // 40% of the time: a tiny prickle on top
            if (H01(Mathf.FloorToInt(x), Mathf.FloorToInt(z), 41) < 0.4f)
                Cube(x, g + H + 0.30f, z, 0.35f, 0.25f, 0.35f, C(""), false, false);
        }

        void PlaceLandmarks(Tile t)
        {
            // Walks every 190-unit cell that overlaps the tile. FloorMod snaps the start to a cell
            // boundary at or below the tile origin, negative coordinates included.
            for (int rz = t.Z0 - FloorMod(t.Z0, 190); rz < t.Z0 + TileSize; rz += 190) for (int rx = t.X0 - FloorMod(t.X0, 190); rx < t.X0 + TileSize; rx += 190)
                {
                    // One candidate per cell, 30 to 159 units from the cell corner, so it keeps at
                    // least 30 from every cell edge. The hash depends only on the cell, so every
                    // tile computes the same point.
                    int lx = rx + 30 + (int)(Hash(rx, rz, 51) % 130), lz = rz + 30 + (int)(Hash(rx, rz, 52) % 130);
                    // A candidate outside this tile is left to the tile that contains it, so each
                    // landmark is placed once.
                    if (!t.Contains(lx, lz)) continue;
                    int idx = t.Local(lx, lz); if ((t.fl[idx] & (FRoad | FWater | FBlocked | FPlaza | FDeep)) != 0) continue;
                    var zn = t.zn[idx];
                    float[] h = t.h;
                    float t_sword, t_skel; // biome-weighted landmark shares
                    switch (zn)
                    {
                        // The two shares set the chances per biome; for example, in Desert v <
                        // 0.12 gives a sword, v from 0.12 to 0.54 a skeleton, and anything higher
                        // nothing.
                        case Zone.Desert: t_sword = 0.12f; t_skel = 0.42f; break;
                        case Zone.Ruins: t_sword = 0.30f; t_skel = 0.2f; break;
                        case Zone.Volcano: t_sword = 0.25f; t_skel = 0.3f; break;
                        case Zone.Swamp: t_sword = 0.12f; t_skel = 0.25f; break;
                        case Zone.Ice: t_sword = 0.18f; t_skel = 0.2f; break;
                        case Zone.Meadow: case Zone.Forest: case Zone.Jungle: t_sword = 0.08f; t_skel = 0.03f; break; // ultra-rare
                        default: t_sword = 0f; t_skel = 0f; break;
                    }
                    // In realm 1 every zone except Ice gets 0.10 added to each share.
                    if (realm == 1 && zn != Zone.Ice) { t_sword += 0.10f; t_skel += 0.10f; }
                    float v = H01(rx, rz, 53);
                    // The cheap threshold test runs before the flatness and special-site checks.
                    if (v >= t_sword + t_skel || !FlatAround(lx, lz, 3) || NearSpecial(lx, lz)) continue;
                    float cy = h[idx]; var cx = lx + 0.5f; var cz = lz + 0.5f;
                    bool face = H01(rx, rz, 54) < 0.5f;
                    float sc = 0.85f + H01(rx, rz, 55) * 0.50f;
                    // The last argument is +1 or −1, chosen by a separate hash.
                    if (v < t_sword) GiantSword(cx, cy, cz, sc, face, H01(rx, rz, 56) < 0.5f ? 1f : -1f);
                    else GiantSkeleton(cx, cy, cz, sc, face, zn == Zone.Desert);
                }
        }

        // The hero sword: the first meadow point on a ring around the centre that keeps clear of
        // world bosses and shrines; the ground around it is flattened.
        void PlaceHeroSword()
        {
            // Only realm 0 gets a hero sword.
            if (realm != 0) return;
            // 48 points 7.5° apart, starting at 15°, cover the whole ring at distance 100.
            for (int i = 0; i < 48; i++)
            {
                var p = ToWorld(Polar(i * 7.5f + 15, 100));
                if (ComputeZone(p.x, p.y) != Zone.Meadow) continue;
                bool ok = true;
                // A point must be at least 70 from every world boss and 45 from every shrine.
                foreach (var wb in worldBosses) if (Vector2.Distance(p, new Vector2(wb.pos.x, wb.pos.z)) < 70) { ok = false; break; }
                foreach (var s in shrineList) if (Vector2.Distance(p, new Vector2(s.x, s.z)) < 45) { ok = false; break; }
                if (!ok) continue;
                HeroSword = new Vector3(p.x, 0, p.y); hasHeroSword = true;
                Flatten(p.x, p.y, Mathf.Max(2, Quantize(RawHeight(p.x, p.y))), 30, 42);
                // The first point that qualifies wins. If none does, hasHeroSword is left as it
                // was.
                break;
            }
        }
    }
}
