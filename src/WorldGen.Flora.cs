/*
 * Builds procedural vegetation, rocks and small ground details out of stacked, tinted boxes, and
 * keeps coarse spatial buckets for finding nearby spots, chests and veins. Each prop method works
 * from a base position and ground height, usually with a scale, and places every box with Cube, so
 * a piece resting on another starts at the lower one's height plus its own. Per-cell choices come
 * from H01 and Hash seeded by the cell coordinates and a per-feature salt, so the same cell always
 * rebuilds the same way. The bucket helpers share one key scheme: AddBucket fills a dictionary and
 * Near reads back every bucket a query square touches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldGen
    {
        private void Willow(float x, float g, float z, float s, Color leaf, Color leaf2)
        {
            // The willow is drawn 1.5 times the requested scale; every size below, including the
            // trunk height h, is derived from this widened s.
            s *= 1.5f;
            float h = 4.6f * s;
            var wood = C("5a4028");
            Cube(x, g, z, 0.7f * s, h, 0.7f * s, wood, true);
            Cube(x, g, z, 1.2f * s, 0.6f, 1.2f * s, C("3e2a1c"));
            // Leafy crown with hanging strands.
            Cube(x, g + h, z, 4.4f * s, 1.2f * s, 4.4f * s, Sw(leaf, 0.45f));
            // The second crown slab starts 1.1s above the first, which is 1.2s tall, so the two
            // overlap slightly instead of leaving a seam.
            Cube(x, g + h + 1.1f * s, z, 3.0f * s, 0.9f * s, 3.0f * s, Sw(leaf2, 0.55f));
            // Fourteen strands are spaced evenly around a ring of radius 2s, and the whole ring is
            // turned by s so trees of different sizes are not aligned alike.
            for (int i = 0; i < 14; i++)
            {
                float a = i / 14f * 6.283f + s;
                float rr = 2.0f * s;
                // Strand length cycles through 2.2, 3.1 and 4.0 times s, so neighbouring strands
                // differ in length.
                float len = (2.2f + (i % 3) * 0.9f) * s;
                // Each strand is positioned by its bottom, so its top always sits 0.2 above the
                // crown base. With s = 1 (1.5 after scaling), h = 6.9, and the longest strand (len
                // 6.0) hangs down to 1.1.
                Cube(x + Mathf.Cos(a) * rr, g + h + 0.2f - len,
                     z + Mathf.Sin(a) * rr, 0.18f, len, 0.18f,
                     Sw(i % 2 == 0 ? leaf2 : leaf, 0.85f));
            }
        }

        private void Acacia(float x, float g, float z, float s)
        {
            s *= 1.4f;
            var wood = C("4a362a");
            float h = 3.4f * s;
            // The trunk is two pieces: a straight lower 60% and an upper 40% shifted 0.4s
            // sideways, which gives the bent acacia silhouette; a third, shorter branch leans the
            // other way.
            Cube(x, g, z, 0.5f * s, h * 0.6f, 0.5f * s, wood, true);
            Cube(x + 0.4f * s, g + h * 0.6f, z, 0.4f * s, h * 0.4f, 0.4f * s, wood, true);
            Cube(x - 0.5f * s, g + h * 0.5f, z + 0.3f * s, 0.35f * s, h * 0.45f, 0.35f * s, wood);
            var leaf = C("3f6e34");
            // The wide, flat canopy is nudged +0.2s in x to sit over the shifted upper trunk, with
            // a smaller, lighter slab above and a darker lobe hung lower on the far side.
            Cube(x + 0.2f * s, g + h, z, 5.2f * s, 0.55f * s, 4.4f * s, Sw(leaf, 0.4f));
            Cube(x + 0.2f * s, g + h + 0.5f * s, z, 3.6f * s, 0.4f * s, 3.0f * s,
                 Sw(Color.Lerp(leaf, Color.white, 0.12f), 0.5f));
            Cube(x - 0.9f * s, g + h - 0.3f * s, z + 0.8f * s, 2.0f * s, 0.4f * s, 1.6f * s,
                 Sw(Color.Lerp(leaf, Color.black, 0.12f), 0.45f));
        }

        private void Banana(float x, float g, float z, float s)
        {
            s *= 1.4f;
            float h = 2.4f * s;
            Cube(x, g, z, 0.45f * s, h, 0.45f * s, C("5a8038"), true);
            var frond = C("4fb04a");
            var dark = C("3f8e38");
            for (int i = 0; i < 6; i++)
            {
                // Six fronds are spread evenly around the stem; the s * 3 term turns the whole
                // rosette by an amount that depends on size.
                float a = i / 6f * 6.283f + s * 3f;
                float cx = Mathf.Cos(a), cz = Mathf.Sin(a);
                for (int k = 0; k < 4; k++)
                {
                    // Each frond has four segments stepping outward by 0.55s, dropping by k
                    // squared times 0.1s and shrinking 12% per step, so the leaf droops. With s =
                    // 1.4 the last segment sits 2.87 out, 1.26 lower, and is about 0.81 wide.
                    float r = (0.4f + k * 0.55f) * s;
                    Cube(x + cx * r, g + h + 0.4f * s - k * k * 0.1f * s, z + cz * r,
                         0.9f * s * (1f - k * 0.12f), 0.08f, 0.9f * s * (1f - k * 0.12f),
                         Sw(k % 2 == 0 ? frond : dark, 0.5f + k * 0.12f));
                }
            }
            // Small bananas.
            Cube(x + 0.35f * s, g + h - 0.4f * s, z, 0.35f * s, 0.6f * s, 0.35f * s, C("e8d040"));
        }

        // Varied trunk/canopy scale: 0.65-0.9 saplings up to rare 1.5-2.4x giants.
        private float TreeVar(int x, int z)
        {
            // Salt 401 keeps this size roll independent of the other hashes taken for the same
            // cell.
            float h = H01(x, z, 401);
            // The three bands are each linear in h. For example, h = 0.1 gives 0.79, h = 0.5 gives
            // about 1.14, and h = 0.9 gives 1.8. Between the bands, values near 0.9 to 0.95 and
            // 1.35 to 1.5 are never produced.
            if (h < 0.18f) return 0.65f + h * 1.4f;        // sapling
            if (h < 0.85f) return 0.95f + (h - 0.18f) * 0.6f; // ordinary
            return 1.5f + (h - 0.85f) * 6.0f;               // ancient giant
        }

        // Vertical trunk with tiered conifer foliage; optional snow caps.
        private void Pine(float x, float g, float z, float s, Color dark, Color light, bool snow)
        {
            // The pine works at 1.6 times the requested scale, and its trunk is never shorter than
            // 4.2, so small pines still keep a visible trunk.
            s *= 1.6f;
            float trunkH = Mathf.Max(4.2f, 2.4f * s);
            var wood = C("3f2e24");
            // The trunk runs 0.4 above trunkH, into the first foliage tier, so there is no gap
            // where the foliage starts.
            Cube(x, g, z, 0.35f + 0.2f * s, trunkH + 0.4f, 0.35f + 0.2f * s, wood, true);
            float baseY = g + trunkH;
            // Tiers overlap heavily (<=0.9 factor) so no needle-rings/holes.
            float[] widths = { 2.8f, 2.1f, 1.4f, 0.6f };
            // Tiers alternate dark and light and narrow from 2.8s to 0.6s. Each tier is one s tall
            // except the top one, which is 0.7s.
            for (int t = 0; t < widths.Length; t++)
            {
                float h = t == 3 ? 0.7f : 1.0f; // top bud
                Cube(x, baseY, z, widths[t] * s, h * s, widths[t] * s,
                     Sw(t % 2 == 0 ? dark : light, 0.25f + t * 0.12f));
                // A snow cap sits on each tier's top at 80% of its width; the next, narrower tier
                // starts lower than that top, so the cap shows as a ring around it.
                if (snow)
                    Cube(x, baseY + h * s, z, widths[t] * s * 0.8f, 0.15f,
                         widths[t] * s * 0.8f, C("f4f9ff")); // snow cap
                // Advancing by only 90% of the tier height makes consecutive tiers overlap by 10%.
                baseY += h * s * 0.9f;
            }
        }

        // Big multi-layer conifer: trunk base with root buttress, 7+
        // overlapping foliage cone tiers, optional hanging snow.
        private void GiantPine(float x, float g, float z, float s,
                               Color dark, Color light, bool snow)
        {
            var trunk = C("4a3226");
            var buttress = C("3a2620");
            // Trunk width and height grow linearly with s; with s = 1 the base is 1.8 wide and the
            // foliage starts 15 up.
            float baseW = 1.1f + 0.7f * s;
            float trunkH = 9f + 6f * s;
            Cube(x, g, z, baseW, trunkH + 1f, baseW, trunk, true);
            // Two crossed flat slabs form a plus-shaped buttress at the foot, and four blocks at
            // quarter turns (1.5708 rad), offset 0.4 rad, fill the diagonals.
            Cube(x, g, z, baseW + 0.5f, 1.8f, baseW * 0.6f, buttress, true);
            Cube(x, g, z, baseW * 0.6f, 1.8f, baseW + 0.5f, buttress, true);
            for (int i = 0; i < 4; i++)
            {
                float a = i * 1.5708f + 0.4f;
                Cube(x + Mathf.Cos(a) * baseW * 0.8f, g,
                     z + Mathf.Sin(a) * baseW * 0.8f, 0.8f * s + 0.4f, 1.1f,
                     0.8f * s + 0.4f, buttress, true);
            }
            // Bigger pines get more layers: s = 1 gives 8, and s = 2 gives 9.
            int layers = 7 + (int)(s * 1.2f);
            float y = g + trunkH;
            float startW = 5.5f * s + 2.0f;
            for (int l = 0; l < layers; l++)
            {
                // f runs from 0 on the lowest layer to 1 on the top one, and drives the width
                // taper, the height taper and the tint.
                float f = l / (float)(layers - 1);
                // Width tapers from startW (7.5 at s = 1) down to 0.7 at the top.
                float w = Mathf.Lerp(startW, 0.7f, f);
                float h = Mathf.Lerp(1.6f, 1.0f, f) * (0.8f + s * 0.25f);
                // Foliage cone: square slabs overlap heavily (0.92) so the
                // conifer is solid, plus branch arms fanning out.
                Cube(x, y, z, w, h, w, Sw(l % 2 == 0 ? dark : light, 0.15f + f * 0.6f));
                // Branch arms are skipped on the two topmost layers, which are too narrow to carry
                // them.
                if (l < layers - 2)
                {
                    for (int a = 0; a < 4; a++)
                    {
                        // Adding l * 0.7 to the angle rotates each layer's four arms relative to
                        // the one below, so the arms spiral instead of lining up in columns.
                        float aa = a * 1.5708f + l * 0.7f;
                        Cube(x + Mathf.Cos(aa) * w * 0.55f, y - 0.25f,
                             z + Mathf.Sin(aa) * w * 0.55f, w * 0.3f, h * 0.6f,
                             w * 0.3f, Sw(light, 0.3f + f * 0.6f));
                    }
                }
                if (snow)
                {
                    Cube(x, y + h, z, w * 0.82f, 0.22f, w * 0.82f,
                         Sw(C("f4f9ff"), 0.15f + f * 0.6f)); // cap
                    // Hanging snow tongues are added only on even layers and only on the +x side.
                    if (l % 2 == 0)
                        Cube(x + w * 0.45f, y - 0.35f, z, 0.12f, 0.35f, 0.12f,
                             C("f4f9ff")); // hanging tongue
                }
                // The spire starts at the final y, which has already advanced past the last layer.
                y += h * 0.92f;
            }
            // Spire tip.
            Cube(x, y, z, 0.35f, 1.2f, 0.35f, snow ? C("f4f9ff") : dark);
        }

        // Scattered decorative wildflowers around a forest floor cell.
        private void Flowers(int x, int z, float g)
        {
            // Colours are picked by Hash with salts 30 to 32, while positions use salts 10 to 22,
            // so a flower's colour does not follow its placement.
            string[] pal = { "ff5a6a", "ffd23f", "ffffff", "ff8fc0", "8a6bff" };
            for (int i = 0; i < 3; i++)
            {
                // Offsets from 0.2 plus up to 0.6 keep the flowers in the middle of the cell.
                float lx = x + 0.2f + H01(x, z, 10 + i) * 0.6f;
                float lz = z + 0.2f + H01(x, z, 20 + i) * 0.6f;
                Cube(lx, g, lz, 0.18f, 0.3f, 0.18f,
                    C(pal[(int)(Hash(x, z, 30 + i) % pal.Length)]));
            }
        }

        // Tall saguaro cactus with two arms.
        private void Cactus(float x, float g, float z, float s)
        {
            var c = C("4f8b3a");
            // The right arm is a short horizontal connector plus an upright at x + 0.75; the left
            // arm is an upright placed higher, against the trunk.
            Cube(x, g, z, 0.6f, 2.4f * s, 0.6f, c, true);
            Cube(x + 0.55f, g + 0.9f * s, z, 0.5f, 0.4f, 0.4f, c);
            Cube(x + 0.75f, g + 0.9f * s, z, 0.4f, 1.0f * s, 0.4f, c);
            Cube(x - 0.5f, g + 1.3f * s, z, 0.4f, 0.8f * s, 0.4f, c);
        }

        // Giant mushroom: pale stem, wide colored cap (glowing).
        private void GiantMushroom(float x, float g, float z, float s, Color cap)
        {
            float stemH = 3.0f * s;
            var stem = C("d8cfe0");
            // Stem width grows with s but starts at 0.5, so small mushrooms keep a sturdy stem.
            float w = 0.5f + 0.35f * s; // thick stem: let the cap breathe around it
            Cube(x, g, z, w, stemH, w, stem, true);
            Cube(x, g, z, w * 1.5f, 0.6f * s, w * 1.5f, C("c8bed4"), true);
            // A darker, narrower slab 0.3s below the cap's base forms the underside rim.
            Cube(x, g + stemH - 0.3f * s, z, 2.6f * s, 0.3f * s, 2.6f * s,
                 Color.Lerp(cap, Color.black, 0.35f));
            Cube(x, g + stemH, z, 3.5f * s, 0.9f * s, 3.5f * s, cap, false, true);
            Cube(x, g + stemH + 0.9f * s, z, 2.2f * s, 0.5f * s, 2.2f * s,
                 Color.Lerp(cap, Color.white, 0.25f), false, true);
            // Only mushrooms larger than 1.2 get five pale spots, placed evenly on the top layer
            // at radius 1.2s.
            if (s > 1.2f)
                for (int i = 0; i < 5; i++)
                {
                    float a = i / 5f * Mathf.PI * 2f + s;
                    Cube(x + Mathf.Cos(a) * 1.2f * s, g + stemH + 0.9f * s,
                         z + Mathf.Sin(a) * 1.2f * s, 0.5f * s, 0.12f, 0.5f * s,
                         Color.Lerp(cap, Color.white, 0.6f), false, true);
                }
        }

        // Dry spindly tree for the wasteland: bare trunk + forked branches.
        private void DeadTree(float x, float g, float z, float s)
        {
            var d = C("5a5048");
            // The two forked branches sit at different heights (1.8s and 2.3s), one pointing along
            // x and the other along z.
            Cube(x, g, z, 0.5f, 2.8f * s, 0.5f, d, true);
            Cube(x + 0.5f, g + 1.8f * s, z, 1.0f, 0.3f, 0.3f, d);
            Cube(x - 0.4f, g + 2.3f * s, z + 0.3f, 0.3f, 0.3f, 0.9f, d);
        }

        // Picks one of the magic-forest cap colours from a 0..1 hash.
        private static Color ForestCap(float pick) =>
            C(forestCaps[Mathf.Clamp((int)(pick * forestCaps.Length), 0, forestCaps.Length - 1)]);

        // Cluster of tiny glowing shrooms straddling a 1-unit tile
        // (hash-only, no RNG).
        private void GlowShrooms(int x, int z, float g)
        {
            // Two to four shrooms are placed, and all of them in one cell share a single cap
            // colour.
            int n = 2 + (int)(Hash(x, z, 121) % 3);
            Color cap = ForestCap(H01(x, z, 122));
            for (int i = 0; i < n; i++)
            {
                float lx = x + 0.2f + H01(x, z, 123 + i) * 0.6f;
                float lz = z + 0.2f + H01(x, z, 133 + i) * 0.6f;
                // Height is 0.2 plus up to 0.35, and the cap widens with height, so taller shrooms
                // get broader caps.
                float h = 0.2f + H01(x, z, 143 + i) * 0.35f;
                Cube(lx, g, lz, 0.1f, h, 0.1f, C("ece4f4"));
                Cube(lx, g + h, lz, 0.26f + h * 0.4f, 0.1f,
                     0.26f + h * 0.4f, cap, false, true);
            }
        }

        // Glowing magic flower: stem + pulsing light head.
        private void MagicFlower(int x, int z, float g)
        {
            // The flower is centred in its tile, and its head colour comes from the shared
            // forest-cap palette with salt 151.
            float px = x + 0.5f, pz = z + 0.5f;
            Color cap = ForestCap(H01(x, z, 151));
            Cube(px, g, pz, 0.08f, 0.55f, 0.08f, Sw(C("3f8e3f"), 0.4f));
            Cube(px, g + 0.55f, pz, 0.32f, 0.12f, 0.32f,
                 Color.Lerp(cap, Color.white, 0.3f), false, true);
            // The small bright core overlaps the head (0.62 against 0.55 plus 0.12), so it sits
            // embedded in it.
            Cube(px, g + 0.62f, pz, 0.12f, 0.1f, 0.12f, C("fff6b0"), false, true);
        }

        // Big magic plant on its 1x1 tile: tapered stalk with tilted leaf
        // slabs and a glowing bud on top. Reads as one chunky plant.
        private void MagicPlant(int x, int z, float g)
        {
            float px = x + 0.5f, pz = z + 0.5f;
            // Plant height ranges from 1.6 up to 3.8, and lean is centred on zero, so the stalk
            // tilts either way.
            float h = 1.6f + H01(x, z, 181) * 2.2f;
            var stem = C("2e7e3f");
            Color cap = ForestCap(H01(x, z, 182));
            float lean = (H01(x, z, 183) - 0.5f) * 0.6f;
            // Each of the four stalk segments is shifted lean * 0.25 further than the one below
            // and is 0.02 taller than its step, so the segments overlap and no seams show.
            for (int i = 0; i < 4; i++) // slight lean like the root fern
                Cube(px + lean * i * 0.25f, g + i * h / 4f, pz, 0.18f,
                     h / 4f + 0.02f, 0.18f, Sw(stem, 0.08f * i));
            // The bud is placed at px + lean, a quarter step beyond the top segment's offset,
            // continuing the tilt.
            float ty = g + h, tx = px + lean;
            Cube(tx, ty, pz, 0.7f, 0.6f, 0.7f, cap, false, true);
            Cube(tx, ty + 0.6f, pz, 0.35f, 0.25f, 0.35f,
                 Color.Lerp(cap, Color.white, 0.5f), false, true);
            for (int a = 0; a < 4; a++) // tilted leaf slabs
            {
                // The four leaves sit at quarter turns around the stalk, all turned by one hash,
                // and each sits 0.08 higher than the previous, so they fan out instead of
                // stacking.
                float ang = a * Mathf.PI * 0.5f + H01(x, z, 184);
                Cube(px + Mathf.Cos(ang) * 0.6f, g + 0.1f + a * 0.08f,
                     pz + Mathf.Sin(ang) * 0.6f, 0.9f, 0.08f, 0.45f,
                     Sw(a % 2 == 0 ? C("3fae7a") : C("2e9e68"), 0.35f));
            }
        }

        // Cluster of glowing gem crystals erupting from one tile.
        private void GroundCrystals(int x, int z, float g)
        {
            float px = x + 0.5f, pz = z + 0.5f;
            Color gem = ForestCap(H01(x, z, 191));
            // Two to four crystals are scattered up to 0.45 either side of the tile centre.
            int n = 2 + (int)(Hash(x, z, 192) % 3);
            for (int i = 0; i < n; i++)
            {
                float lx = (H01(x, z, 193 + i) - 0.5f) * 0.9f;
                float lz = (H01(x, z, 203 + i) - 0.5f) * 0.9f;
                float h = 0.5f + H01(x, z, 213 + i) * 1.4f;
                // Thickness grows with height, so tall crystals are also stout.
                float r = 0.2f + h * 0.15f;
                // Crystal bodies alternate between the base gem colour and a lighter tint.
                Cube(px + lx, g, pz + lz, r, h, r, i % 2 == 0 ? gem : Color.Lerp(gem, Color.white, 0.35f),
                     false, true);
                Cube(px + lx, g + h, pz + lz, r * 0.5f, h * 0.25f, r * 0.5f,
                     Color.Lerp(gem, Color.white, 0.6f), false, true); // glowing tip
            }
        }
        private void MossRock(float cx, float g, float cz, float s, int x, int z)
        {
            // Mostly-hidden boulder, tufts of moss slabs on its top, with a
            // piece poking out the slope, plus a glowing mushroom in the moss.
            var stone = C("5e6460");
            // The boulder's moss slab is placed at 0.9s, exactly on top of the stone, and a
            // smaller, lighter tuft is stacked on that.
            Cube(cx, g, cz, 1.5f * s, 0.9f * s, 1.2f * s, stone, true);
            Cube(cx, g + 0.9f * s, cz, 1.3f * s, 0.22f, 1.05f * s, C("3aa35a"));
            Cube(cx + 0.3f * s, g + 0.9f * s + 0.2f, cz - 0.1f, 0.6f * s, 0.15f, 0.5f * s, C("4fb06a"));
            // The mushroom appears on about a third of the range of salt 161.
            if (H01(x, z, 161) < 0.35f) // a mushroom in the moss
                Cube(cx, g + 0.3f * s, cz - 0.6f * s - 0.02f, 0.5f, 0.35f, 0.06f,
                     C(""), false, true);
        }

        private void TallGrass(int x, int z, float g, Color dark, Color light, float hMul)
        {
            // Four to seven blades are placed in each cell.
            int n = 4 + (int)(Hash(x, z, 171) % 4);
            for (int i = 0; i < n; i++)
            {
                float px = x + 0.1f + H01(x, z, 172 + i) * 0.8f;
                float pz = z + 0.1f + H01(x, z, 182 + i) * 0.8f;
                // Blade height varies from 0.75 to 1.5 times hMul, so IslandJungle's 1.15 gives
                // taller grass.
                float h = (0.75f + H01(x, z, 192 + i) * 0.75f) * hMul;
                Color col = Color.Lerp(dark, light, H01(x, z, 202 + i));
                // Each blade is split 55/45 into a darker lower part and a lighter upper part,
                // with the upper part starting where the lower one ends.
                Cube(px, g, pz, 0.07f, h * 0.55f, 0.07f,
                    Sw(Color.Lerp(col, Color.black, 0.12f), 0.3f));
                Cube(px, g + h * 0.55f, pz, 0.06f, h * 0.45f, 0.06f,
                    Sw(Color.Lerp(col, Color.white, 0.08f), 0.85f));
                // About one blade in four ends in a seed head set on its tip.
                if (H01(x, z, 212 + i) < 0.25f)
                    Cube(px, g + h, pz, 0.1f, 0.18f, 0.1f, Sw(C("d8c880"), 1f)); // seed head
            }
        }

        // Savanna dry grass: sparse straw clumps with a colourful flower
        // sprig just now and then.
        private void DryGrass(int x, int z, float g)
        {
            // Three to five straw blades are tinted somewhere between two straw shades by salt
            // 252.
            int n = 3 + (int)(Hash(x, z, 221) % 3);
            for (int i = 0; i < n; i++)
            {
                float px = x + 0.15f + H01(x, z, 222 + i) * 0.7f;
                float pz = z + 0.15f + H01(x, z, 232 + i) * 0.7f;
                float h = 0.3f + H01(x, z, 242 + i) * 0.35f;
                Cube(px, g, pz, 0.07f, h, 0.07f,
                    Sw(Color.Lerp(C("c8a860"), C("e8d090"), H01(x, z, 252 + i)), 0.5f));
            }
            // The bloom sits at the cell centre, apart from the scattered blades.
            if (H01(x, z, 260) < 0.25f) // rare savanna bloom
            {
                Cube(x + 0.5f, g, z + 0.5f, 0.3f, 0.18f, 0.3f, C("3f8e3f"));
                Cube(x + 0.5f, g + 0.18f, z + 0.5f, 0.1f, 0.08f, 0.1f, C("ff7aa8"));
            }
        }

        // Snow-field grass: frost-tipped blades.
        private void FrostGrass(int x, int z, float g)
        {
            // Every blade gets a frost cap on its tip, slightly wider than the blade.
            int n = 3 + (int)(Hash(x, z, 271) % 3);
            for (int i = 0; i < n; i++)
            {
                float px = x + 0.15f + H01(x, z, 272 + i) * 0.7f;
                float pz = z + 0.15f + H01(x, z, 282 + i) * 0.7f;
                float h = 0.35f + H01(x, z, 292 + i) * 0.4f;
                Cube(px, g, pz, 0.07f, h, 0.07f, Sw(C("7eb09e"), 0.25f));
                Cube(px, g + h, pz, 0.09f, 0.07f, 0.09f, C("eefaff")); // frost
            }
        }

        // Waste ash-grass: charred blades with the odd ember tip.
        private void AshGrass(int x, int z, float g)
        {
            // Two to four blades per cell, each topped with an ember tip.
            int n = 2 + (int)(Hash(x, z, 301) % 3);
            for (int i = 0; i < n; i++)
            {
                float px = x + 0.15f + H01(x, z, 302 + i) * 0.7f;
                float pz = z + 0.15f + H01(x, z, 312 + i) * 0.7f;
                float h = 0.3f + H01(x, z, 322 + i) * 0.4f;
                Cube(px, g, pz, 0.07f, h, 0.07f, Sw(C("3a3034"), 0.35f));
                Cube(px, g + h, pz, 0.07f, 0.08f, 0.07f, C("ffb04a"), false, true);
            }
        }

        // Mountain crystal grass: needles of the earth/moss gems; one in
        // two glows (glow is per-vertex so cluster-wide glow is free).
        private void CrystalGrass(int x, int z, float g)
        {
            int n = 3 + (int)(Hash(x, z, 331) % 3);
            for (int i = 0; i < n; i++)
            {
                float px = x + 0.15f + H01(x, z, 332 + i) * 0.7f;
                float pz = z + 0.15f + H01(x, z, 342 + i) * 0.7f;
                float h = 0.3f + H01(x, z, 352 + i) * 0.5f;
                // Each needle picks one of two gem colours independently, while glow follows even
                // index only.
                Color m = H01(x, z, 362 + i) < 0.5f ? C("9a7050") : C("4fae60");
                Cube(px, g, pz, 0.08f, h, 0.08f, m, false, i % 2 == 0);
            }
        }

        // Tropical-isle land cover: palms/jungle trees/fern/flower/bush/
        // taller+lush grass.
        private void IslandJungle(int x, int z, float cx, float cz, float g,
                                  float r, float s)
        {
            // Sparse: landmark trees, tall lush grass, a few ferns —
            // open glade islands.
            float tv = TreeVar(x, z);
            // The branches split r into bands: 6% palms, 4% jungle trees, 0.5% giant trees, 1.5%
            // bananas, 10% ferns, 5% flowers, 3% bushes, 22% tall grass and 18% tufts. Anything
            // from 0.70 upward stays bare, which is why these islands read as open.
            if (r < 0.06f) Palm(cx, g, cz, tv * s * 1.6f);
            else if (r < 0.10f) JungleTree(cx, g, cz, tv * s * 1.7f);
            else if (r < 0.105f) GiantTree(cx, g, cz, 0.6f + H01(x, z, 14) * 0.4f, 2);
            else if (r < 0.12f) Banana(cx, g, cz, tv * s);
            else if (r < 0.22f) Fern(cx, g, cz, s * 1.7f);
            else if (r < 0.27f) TropicalFlower(cx, g, cz, H01(x, z, 12));
            else if (r < 0.30f) Bush(cx, g, cz, s * 1.5f, C("4aa060"), x, z);
            else if (r < 0.52f)
                TallGrass(x, z, g, C("3aae50"), C("8ad060"), 1.15f);
            else if (r < 0.70f)
                GrassTuft(x, z, g, C("4fa848"), C("7cc25a"));
        }

        // Ordinary grass: two-color tufts (shortest of all biomes).
        private void GrassTuft(int x, int z, float g, Color dark, Color light)
        {
            // Two to four tufts, each with a side blade offset by (0.12, 0.05) that is 70% as
            // tall, so every tuft shows two blades.
            int n = 2 + (int)(Hash(x, z, 71) % 3);
            for (int i = 0; i < n; i++)
            {
                float px = x + 0.15f + H01(x, z, 72 + i) * 0.7f;
                float pz = z + 0.15f + H01(x, z, 82 + i) * 0.7f;
                float h = 0.28f + H01(x, z, 92 + i) * 0.38f;
                Cube(px, g, pz, 0.09f, h, 0.09f, Sw(i % 2 == 0 ? dark : light, 0.35f));
                Cube(px + 0.12f, g, pz + 0.05f, 0.08f, h * 0.7f, 0.08f, Sw(light, 0.3f));
            }
        }

        // Small round bush: big slab + rounded top slab, possibly berries.
        private void Bush(float cx, float g, float cz, float s, Color leaf, int x, int z)
        {
            // The dark base, mid-tone middle and light top are all derived from the one leaf
            // colour.
            var dark = Color.Lerp(leaf, Color.black, 0.15f);
            var light = Color.Lerp(leaf, Color.white, 0.12f);
            Cube(cx, g, cz, 1.3f * s, 0.55f * s, 1.2f * s, dark);
            Cube(cx + 0.1f, g + 0.5f * s, cz - 0.05f, 1.0f * s, 0.4f * s, 0.95f * s, Sw(leaf, 0.2f));
            Cube(cx - 0.05f, g + 0.85f * s, cz + 0.05f, 0.6f * s, 0.25f * s, 0.6f * s, Sw(light, 0.3f));
            // Berries appear with a 0.4 chance and come in one of two colours, and all three
            // berries on a bush share that colour.
            if (H01(x, z, 101) < 0.4f)
            {
                // Berries live ON the bush (edge positions), never beyond
                // its footprint (ground pickups spawn at tile centers).
                var fc = H01(x, z, 102) < 0.5f ? C("e0404a") : C("6a4aff");
                Cube(cx + 0.45f * s, g + 0.6f * s, cz + 0.3f * s, 0.14f, 0.14f, 0.14f, fc);
                Cube(cx - 0.35f * s, g + 0.75f * s, cz - 0.4f * s, 0.14f, 0.14f, 0.14f, fc);
                Cube(cx + 0.1f, g + 0.95f * s, cz + 0.42f * s, 0.14f, 0.14f, 0.14f, fc);
            }
        }

        // Boulder: rough stone block with a couple of slabs on top.
        private void Rock(float cx, float g, float cz, float s, int x, int z)
        {
            var stone = C("8a8478");
            // The main block, the slabs on it and the side stone are placed from fixed offsets and
            // s; no hash is used here.
            Cube(cx, g, cz, 1.3f * s, 0.75f * s, 1.05f * s, stone, true);
            Cube(cx + 0.15f, g + 0.75f * s, cz, 0.8f * s, 0.3f * s, 0.7f * s, C("9a948a"));
            Cube(cx - 0.1f, g + 0.95f * s, cz + 0.05f, 0.6f * s, 0.1f, 0.5f * s, C("6e675c"));
            // a smaller stone next to it
            Cube(cx + 0.9f * s, g, cz - 0.5f, 0.35f, 0.25f, 0.3f, C("7a7468"));
        }

        // Fallen mossy log + a mushroom.
        private void FallenLog(float cx, float g, float cz, int x, int z)
        {
            // A single hash decides whether the log runs along x or along z; the two branches are
            // mirror images with the x and z sizes swapped.
            bool ew = H01(x, z, 111) < 0.5f;
            float len = 2.4f + H01(x, z, 112) * 1.4f;
            if (ew)
            {
                Cube(cx, g, cz, len, 0.6f, 0.6f, C("4a3226"), true);
                // The thin pale slab sits at the log's +end, 0.05 inside it, showing the cut face.
                Cube(cx + len / 2f - 0.05f, g + 0.05f, cz, 0.1f, 0.5f, 0.5f, C("c8a070"));
                Cube(cx - 0.3f, g + 0.6f, cz, len * 0.5f, 0.08f, 0.45f, C("5e8a4a"));
                Cube(cx + 0.5f, g + 0.6f, cz + 0.2f, 0.15f, 0.2f, 0.15f, C(""));
                Cube(cx + 0.5f, g + 0.8f, cz + 0.2f, 0.3f, 0.1f, 0.3f, C("d0443a"));
            }
            else
            {
                Cube(cx, g, cz, 0.6f, 0.6f, len, C("4a3226"), true);
                Cube(cx, g + 0.05f, cz + len / 2f - 0.05f, 0.5f, 0.5f, 0.1f, C("c8a070"));
                Cube(cx, g + 0.6f, cz - 0.3f, 0.45f, 0.08f, len * 0.5f, C("5e8a4a"));
                Cube(cx + 0.2f, g + 0.6f, cz + 0.5f, 0.15f, 0.2f, 0.15f, C(""));
                Cube(cx + 0.2f, g + 0.8f, cz + 0.5f, 0.3f, 0.1f, 0.3f, C("d0443a"));
            }
        }

        // Reeds in a swamp cell (local 0.15-0.85 per blade).
        private void Reeds(int x, int z, float g)
        {
            // Exactly four reeds per cell, each between 0.8 and 1.4 tall.
            for (int i = 0; i < 4; i++)
            {
                float px = x + 0.15f + H01(x, z, 40 + i) * 0.7f;
                float pz = z + 0.15f + H01(x, z, 50 + i) * 0.7f;
                float h = 0.8f + H01(x, z, 60 + i) * 0.6f;
                Cube(px, g, pz, 0.1f, h, 0.1f, C("a89a5a"));
            }
        }

        // Wasteland crystal formation.
        private void Crystals(float x, float g, float z, float s, Color col)
        {
            // Only the central crystal passes true for the first flag; the two smaller ones pass
            // false.
            Cube(x, g, z, 0.6f, 2.0f * s, 0.6f, col, true, true);
            Cube(x + 0.6f, g, z + 0.3f, 0.4f, 1.2f * s, 0.4f,
                Color.Lerp(col, Color.white, 0.3f), false, true);
            Cube(x - 0.4f, g, z - 0.5f, 0.35f, 0.9f * s, 0.35f, col, false, true);
        }

        // Coarse spatial buckets: 256m cells in a Dictionary, no fixed world
        // size.
        private static void AddBucket(Dictionary<long, List<int>> b,
                                      Vector3 p, int idx)
        {
            // The key is built from the bucket indices that FloorDiv gives for the floored x and
            // z, so each point lands in one bucket.
            long k = Key2(FloorDiv(Mathf.FloorToInt(p.x), Bucket),
                          FloorDiv(Mathf.FloorToInt(p.z), Bucket));
            // A bucket's list is created the first time an index lands in it. Adding the same
            // index twice stores it twice.
            if (!b.TryGetValue(k, out var l))
                b[k] = l = new List<int>();
            l.Add(idx);
        }

        private static void Near(Dictionary<long, List<int>> b, Vector3 p, float radius, List<int> into)
        {
            // The list is cleared first, so it holds only this query's results.
            into.Clear();
            // The scan covers every bucket that touches the square from p - radius to p + radius.
            // With Bucket = 256, p.x = 300 and radius 50, x runs from 250 to 350 and covers
            // buckets 0 and 1. Results are whole buckets, so they can include entries farther than
            // radius, and callers must check distance themselves.
            int x0 = FloorDiv(Mathf.FloorToInt(p.x - radius), Bucket);
            int x1 = FloorDiv(Mathf.FloorToInt(p.x + radius), Bucket);
            int z0 = FloorDiv(Mathf.FloorToInt(p.z - radius), Bucket);
            int z1 = FloorDiv(Mathf.FloorToInt(p.z + radius), Bucket);
            for (int z = z0; z <= z1; z++)
                for (int x = x0; x <= x1; x++)
                    if (b.TryGetValue(Key2(x, z), out var l))
                        into.AddRange(l);
        }

        /// <summary>
        /// Each wrapper queries its own bucket dictionary and clears the caller's list before
        /// filling it.
        /// </summary>
        public void SpotsNear(Vector3 p, float radius, List<int> into) =>
            Near(spotBuckets, p, radius, into);
        public void ChestsNear(Vector3 p, float radius, List<int> into) =>
            Near(chestBuckets, p, radius, into);
        public void VeinsNear(Vector3 p, float radius, List<int> into) =>
            Near(veinBuckets, p, radius, into);

        // A cell fit for a resource: not volcano/sky, no blocking flags,
        // clear of spawn (and of capitals in realm 1), and level with its
        // four neighbours.
        private bool GoodSpot(int x, int z, out float h, out Zone zn)
        {
            // h and zn describe this cell and are set even when the method returns false.
            CellBase(x, z, out h, out zn, out byte f);
            if (zn == Zone.Volcano || zn == Zone.Sky) return false;
            if ((f & (FRoad | FWater | FDeep)) != 0) return false;
            float fx = x + 0.5f, fz = z + 0.5f;
            // Squared distances avoid a square root. In realm 0 the cell must lie at least 264
            // from the origin.
            if (realm == 0 && fx * fx + fz * fz < 264f * 264f)
                return false;
            if (realm == 1)
            {
                // In realm 1 the cell must be at least 90 from the nearest capital and 153 from
                // the origin.
                NearestCapital(fx, fz, out float capD);
                if (capD < 90f || fx * fx + fz * fz < 153f * 153f)
                    return false;
            }
            // The four orthogonal neighbours are checked: i = 0 is x+1, 1 is x-1, 2 is z+1 and 3
            // is z-1. A neighbour with water or deep water, or one more than 0.5 higher or lower,
            // rejects the cell; roads on neighbours are not checked.
            for (int i = 0; i < 4; i++)
            {
                CellBase(x + (i == 0 ? 1 : i == 1 ? -1 : 0),
                         z + (i == 2 ? 1 : i == 3 ? -1 : 0), out float nh, out Zone nz, out byte nf);
                if ((nf & (FWater | FDeep)) != 0 || Mathf.Abs(nh - h) > 0.5f)
                    return false;
            }
            return !NearSpecial(x, z);
        }

        private static uint Mix(int a, int b, int s)
        {
            // The three inputs are multiplied by separate constants and XORed together; int
            // multiplication wraps on overflow instead of failing.
            int h = a * 73856093 ^ b * 19349663 ^ s * 83492791 ^ unchecked((int)0x9e3779b9);
            // The shifts are done on the uint view, so zeros, not sign bits, come in from the left
            // before each XOR mix.
            h = (h ^ (int)((uint)h >> 13)) * 0x5bd1e995;
            return (uint)(h ^ (int)((uint)h >> 15));
        }
    }
}
