/*
 * Places the world's fixed scenery as boxes through Cube. Almost every piece is set on circles
 * around a centre using cos and sin, and the loops skip angles or lanes that must stay open.
 * Cube's y argument is a block's base, as the House stack shows: a 0.35-tall plate at g with walls
 * from g+0.35. BuildYggdrasil, BuildHubCity, BuildCapitals, BuildLair and BuildBossArenas share
 * the House, Garden, Stall, Fountain and Lamp builders. Only Lamp records a light position, in
 * lampSpots. The canopy and lair shards draw from rng, so their shapes depend on how many draws
 * came before.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldGen
    {
        /// <summary>
        /// The tree and everything around it are centred near (0.5, 0.5), with the floor at h0. The
        /// trunk is built first, then the floor inlay, roots, branches, canopy, and finally the
        /// ring of houses, lamps, chests and gates.
        /// </summary>
        void BuildYggdrasil()
        {
            // Ten stacked rings of bark around the trunk; the lowest ring leaves an opening over the doorway.
            float h0 = 2f; string[] bark = { "6b4a35", "5e4030", "7a5640" };
            for (int lv = 0; lv < 10; lv++)
            {
                // Rings start 7.4 apart but are 7.5 tall, so each overlaps the one below by 0.1.
                // The radius shrinks by 0.45 per ring, from 11.8 at ring 0 to 7.75 at ring 9.
                float yl = h0 + lv * 7.4f;
                float rr = 11.8f - lv * 0.45f;
                // Segments are 9 degrees apart. At radius 11.8 that is a chord of about 1.85
                // units, well under the 3.6 block width, so the wall has no gaps.
                int seg = 40;
                for (int i = 0; i < seg; i++)
                {
                    float ang = i * 360f / seg;
                    // With a 9-degree step, only the segments at 261, 270 and 279 degrees fall
                    // within 15 degrees of 270. At 270 degrees sin is -1, giving z = -11.3, next
                    // to the door frame at z = -11.5.
                    bool window = Mathf.Abs(Mathf.DeltaAngle(ang, 270f)) < 15f;
                    float ra = ang * Mathf.Deg2Rad;
                    float x = Mathf.Cos(ra) * rr + 0.5f, z = Mathf.Sin(ra) * rr + 0.5f;
                    float yy = yl, hh = 7.5f;
                    // On ring 0, those three segments shrink to a 0.5-tall block starting at y =
                    // 9. This leaves an opening from 2 to 9 that matches the 7.5-tall frame posts.
                    if (window && lv == 0) { yy = h0 + 7f; hh = 0.5f; }        // lintel over the doorway
                    // Offsetting the colour index by the ring number keeps neighbouring segments
                    // and stacked rings from sharing a bark shade.
                    Cube(x, yy, z, 3.6f, hh, 3.6f, C(bark[(i + lv) % 3]), true);
                    // About one segment in seven gets a thin 5.5-tall strip placed 1.85 outside
                    // the ring. The lv*3 term shifts which segments are picked from ring to ring.
                    if ((i + lv * 3) % 7 == 0) Cube(Mathf.Cos(ra) * (rr + 1.85f) + 0.5f, yl + 1f, Mathf.Sin(ra) * (rr + 1.85f) + 0.5f, 0.35f, 5.5f, 0.35f, C("63e6ff"), false, true);
                }
            }
            // Ring 9 tops out at 2 + 9·7.4 + 7.5 = 76.1, so yt = 76 sits at the crown of the
            // trunk.
            float yt = h0 + 74f;
            // The posts at x = -2.9 and 3.9 lie 3.4 either side of the 0.5 centre. This leaves a
            // clear width of 5.6 under the 8-wide lintel.
            Cube(-2.9f, h0, -11.5f, 1.2f, 7.5f, 1.6f, C("d9b75a"), true);  // doorway frame at the trunk's opening
            Cube(3.9f, h0, -11.5f, 1.2f, 7.5f, 1.6f, C("d9b75a"), true);
            Cube(0.5f, h0 + 7f, -11.5f, 8f, 1f, 1.6f, C("d9b75a"), true);
            // glowing rune circle on the floor inside the trunk
            Cube(0.5f, h0, 0.5f, 18f, 0.08f, 18f, C(""), false, false);
            // Each of the 36 tiles sits 10 degrees apart on radius 5. Every third step also adds a
            // smaller tile on radius 3.2, giving 12 inner tiles.
            for (int i = 0; i < 36; i++)
            {
                float t = i / 36f * Mathf.PI * 2f;
                Cube(Mathf.Cos(t) * 5f + 0.5f, h0 + 0.08f, Mathf.Sin(t) * 5f + 0.5f, 0.9f, 0.06f, 0.9f, C("8af0ff"), false, true);
                if (i % 3 == 0) Cube(Mathf.Cos(t) * 3.2f + 0.5f, h0 + 0.08f, Mathf.Sin(t) * 3.2f + 0.5f, 0.5f, 0.06f, 0.5f, C("d9b75a"), false, true);
            }
            Cube(0.5f, h0 + 0.08f, 0.5f, 7f, 0.05f, 0.4f, C("8af0ff"), false, true);
            Cube(0.5f, h0 + 0.08f, 0.5f, 0.4f, 0.05f, 7f, C("8af0ff"), false, true);
            // The column starts 0.1 above the floor and is 166 - h0 tall, so its top lands at y =
            // 166.1, far above the trunk rings.
            Cube(0.5f, h0 + 0.1f, 0.5f, 0.9f, 166f - h0, 0.9f, C(""), false, true);   // glowing pith column up the trunk
            // roots spreading out at the foot
            foreach (float ang0 in new float[] { 30f, 60f, 120f, 150f, 210f, 240f, 300f, 330f })
            {
                // The root angles are 30 degrees off each axis, so no root lands on the 270-degree
                // doorway or on an axis lane.
                float a0 = ang0 * Mathf.Deg2Rad;
                for (int h = 0; h < 7; h++)
                {
                    // Here y is a distance from the centre, running from 13 to 28.6 in 2.6 steps.
                    // Height falls from 3.6 at h = 0 to 0.6 at h = 6.
                    float y = 13f + h * 2.6f; float s = Mathf.Max(0.5f, 3.6f - h * 0.5f);
                    Cube(Mathf.Cos(a0) * y + 0.5f, h0, Mathf.Sin(a0) * y + 0.5f, 3f - h * 0.2f, s, 3f - h * 0.2f, C(bark[h % 3]), true);
                }
            }
            for (int k = 0; k < 8; k++)                                    // branches, rising and thinning outward
            {
                // Branch directions sit halfway between axes. Their base heights cycle through 50,
                // 56 and 62 with k % 3. Each step moves 4.2 outward and 2.2 up, so the last block
                // of a branch is 17.6 higher than the first.
                float a0 = (k * 45 + 22.5f) * Mathf.Deg2Rad;
                float by = h0 + 48f + (k % 3) * 6f;
                for (int s = 0; s < 9; s++)
                {
                    float r = 9f + s * 4.2f;
                    Cube(Mathf.Cos(a0) * r + 0.5f, by + s * 2.2f, Mathf.Sin(a0) * r + 0.5f, 3.2f - s * 0.2f, 2.6f, 3.2f - s * 0.2f, C(bark[s % 3]), false);
                }
            }
            string[] leaves = { "5fae52", "4f9a45", "7cc45f", "6ab858" };
            for (int i = 0; i < 150; i++)                                // canopy blocks scattered across the crown
            {
                float th = (float)rng.NextDouble() * Mathf.PI * 2f;
                // Example: with a draw of 0.25 the radius is 0.5·58 = 29.
                float rad = Mathf.Sqrt((float)rng.NextDouble()) * 58f;          // area-uniform
                // Height is drawn from 62 to 88, then lowered by a quarter of the radius. At the
                // 58 rim the range becomes 47.5 to 73.5, so the canopy droops toward its edge.
                float y = yt - 14f + (float)rng.NextDouble() * 26f - rad * 0.25f;
                float sw = 8f + (float)rng.NextDouble() * 8f;
                Cube(Mathf.Cos(th) * rad, y, Mathf.Sin(th) * rad, sw, sw * 0.6f, sw, C(leaves[i % leaves.Length]), false, false);
                // Every fourth leaf block gets a small light cube. The i % 8 test alternates its
                // colour between i = 0, 8, … and i = 4, 12, ….
                if (i % 4 == 0) Cube(Mathf.Cos(th) * rad + 1f, y - 0.8f, Mathf.Sin(th) * rad, 0.8f, 0.8f, 0.8f, i % 8 == 0 ? C("ffe080") : C("9affb0"), false, true);
            }
            // Houses around the tree, facing it.
            string[] walls = { "efe6d2", "e6d6b8", "f2ece0", "d9c6a5" };
            string[] roofs = { "2f8a7a", "3d6fb5", "c0453c", "8a4fb0" };
            for (int i = 0; i < 8; i++)
            {
                float dir = (22.5f + 45 * i) * Mathf.Deg2Rad;
                float px = Mathf.Cos(dir) * 40f, pz = Mathf.Sin(dir) * 40f;
                // Each house faces the negated, normalized direction of its own position, so its
                // door side points at the tree. The 22.5-degree offset keeps all eight houses off
                // the axis lanes.
                House(px, h0, pz, C(walls[i % 4]), C(roofs[i % 4]), -new Vector2(px, pz).normalized);
            }
            // A ring of lamps around the tree.
            for (int i = 0; i < 16; i++)
            {
                // These lamps are built directly with Cube rather than Lamp, so they add nothing
                // to lampSpots. The 11.25-degree offset keeps each one off an axis.
                float dir = (11.25f + 22.5f * i) * Mathf.Deg2Rad;
                float rx = Mathf.Cos(dir) * 27.5f, rz = Mathf.Sin(dir) * 27.5f;
                Cube(rx, h0, rz, 0.3f, 3f, 0.3f, C("3a3440"), true);
                Cube(rx, h0 + 3f, rz, 0.6f, 0.6f, 0.6f, C("ffe080"), false, true);
            }
            // Chests on a ring around the tree.
            for (int i = 0; i < 150; i++)
            {
                // The 150 chests are 2.4 degrees apart on radius 54, the same radius as the gate
                // posts.
                float dir = i / 150f * Mathf.PI * 2f;
                float x = Mathf.Cos(dir) * 54f, z = Mathf.Sin(dir) * 54f;
                if (Mathf.Abs(x) < S || Mathf.Abs(z) < S) continue;        // the four walkway lanes get no obstacles
                Cube(x, h0, z, 1.6f, 1.1f, 1.6f, i % 2 == 0 ? C("9aff9a") : C("ffe080"), true, false);
                // Every fifth chest gets a small block at h0 + 1.1, the chest's own height, so it
                // rests on the lid.
                if (i % 5 == 0) Cube(x, h0 + 1.1f, z, 0.5f, 0.3f, 0.5f, C("ffffff"), false, false);
            }
            // gate posts flanking each walkway
            foreach (Vector2 d in new[] { new Vector2(1, 0), new Vector2(-1, 0), new Vector2(0, 1), new Vector2(0, -1) })
            {
                // side is d turned 90 degrees. Posts go 54 out along d and 4 to either side,
                // giving two posts 8 apart across each axis.
                Vector2 side = new Vector2(-d.y, d.x);
                for (int sg = -1; sg <= 1; sg += 2)
                {
                    Vector2 p = d * 54f + side * 4f * sg;
                    Cube(p.x, h0, p.y, 1.2f, 4f, 1.2f, C("e8e4da"), true);
                    Cube(p.x, h0 + 4f, p.y, 1.5f, 0.5f, 1.5f, C("9affb0"), true);
                }
            }
        }
        /// <summary>
        /// The hub is laid out in this order: house rings, market stalls, fountains, lamps, the
        /// outer street with its eight gates, and the tree grove. Spacing and axis checks keep the
        /// avenues open.
        /// </summary>
        void BuildHubCity()
        {
            // Three rings of houses and gardens, leaving the cardinal avenues clear.
            bool NearAxis(Vector2 p, float half) => Mathf.Abs(p.x) < half || Mathf.Abs(p.y) < half;
            float h0 = 2f;
            string[] walls = { "efe6d2", "e6d6b8", "f2ece0", "d9c6a5", "f0e0d0" };
            string[] roofs = { "2f8a7a", "3d6fb5", "c0453c", "8a4fb0", "d08a2a" };
            float[] rr = { 92f, 118f, 142f };
            for (int ring = 0; ring < rr.Length; ring++)
            {
                float rad = rr[ring];
                // The house count keeps about 15 units of arc between houses: radius 92 gives
                // round(38.5) = 39, 118 gives 49, and 142 gives 59.
                int n = Mathf.RoundToInt(Mathf.PI * 2f * rad / 15f);
                for (int i = 0; i < n; i++)
                {
                    // Each ring is rotated by half a step times its index, so houses on
                    // neighbouring rings do not line up radially.
                    Vector2 p = Dir((i + 0.5f * ring) * (360f / n)) * rad;
                    if (NearAxis(p, 9f)) continue;
                    // In the middle ring, every sixth index that survives the avenue check becomes
                    // a Garden instead of a House.
                    if (ring == 1 && i % 6 == 0) Garden(p.x, h0, p.y);
                    else House(p.x, h0, p.y, C(walls[(i + ring) % walls.Length]), C(roofs[(i * 3 + ring) % roofs.Length]), -p.normalized);
                }
            }
            // 4 market lanes (off the avenues), five stalls each.
            for (int lane = 0; lane < 4; lane++)
            {
                // The lanes sit on the diagonals. Five stalls span baseAng ± 14 degrees in
                // 7-degree steps, which is about 7.1 units apart at radius 58.
                float baseAng = 45f + lane * 90f;
                for (int j = -2; j <= 2; j++)
                {
                    Vector2 p = Dir(baseAng + j * 7f) * 58f;
                    // Adding 5 keeps the index non-negative when j = -2. For example, lane 0 with
                    // j = -2 uses roof 3.
                    Stall(p.x, h0, p.y, C(roofs[(lane + j + 5) % roofs.Length]));
                }
            }
            // squares between the market and the wall
            for (int k = 0; k < 4; k++)
            {
                Vector2 p = Dir(45f + k * 90f) * 74f;
                Fountain(p.x, h0, p.y);
            }
            // lighting: a street lamp every 16 units along the four avenue arms and around the inner ring
            for (int a0 = 0; a0 < 4; a0++)
            {
                Vector2 d = Dir(a0 * 90f);
                Vector2 s = new Vector2(-d.y, d.x);
                // Lamps start 30 out and repeat every 16 units up to HubRadius on both sides of
                // each avenue, 9.2 apart. Unlike the fixed h0 used elsewhere, each lamp takes its
                // height from Ground.
                for (float rad = 30f; rad < HubRadius; rad += 16f)
                    foreach (int side in new[] { -1, 1 })
                    {
                        Vector2 p = d * rad + s * 4.6f * side;
                        Lamp(p.x, Ground(p.x, p.y), p.y);
                    }
            }
            for (int i = 0; i < 36; i++)
            {
                Vector2 p = Dir(i * 10f + 5f) * 163.5f;
                if (!NearAxis(p, 6f)) Lamp(p.x, h0, p.y);
            }

            // The outer shopping street: a parade of market houses along the outer ring.
            const float outerR = 244f;
            // round(2π·244 / 3) = 511 blocks, about 3 units apart. At 3.2 wide, neighbouring
            // blocks overlap slightly.
            int outerN = Mathf.RoundToInt(Mathf.PI * 2f * outerR / 3f);
            for (int i = 0; i < outerN; i++)
            {
                float ang = i * 360f / outerN;
                // Gives the angle in degrees to the nearest multiple of 45, so the diagonals count
                // as avenues along with the cardinal directions.
                float toAvenue = Mathf.Abs(Mathf.DeltaAngle(ang, Mathf.Round(ang / 45f) * 45f));
                Vector2 p = Dir(ang) * outerR;
                float yO = Ground(p.x, p.y);
                // The angle is turned into arc length at radius 244, and blocks within 7 units are
                // skipped. This cuts a 14-wide gap at each of the eight gates, about 1.64 degrees
                // either side.
                if (toAvenue * Mathf.Deg2Rad * outerR < 7f) continue;
                Cube(p.x, yO, p.y, 3.2f, 2.2f, 3.2f, i % 2 == 0 ? C("ddd0ba") : C("efe4cf"), true);
                if (i % 2 == 0) Cube(p.x, yO + 2.2f, p.y, 1.2f, 0.6f, 1.2f, C("ffe2a8"), true);
            }
            // Eight grand gates on the outer ring: paired towers with lanterns and a lintel.
            for (int i = 0; i < 8; i++)
            {
                // Gates use the same 45-degree directions as the street gaps. The towers stand 7.5
                // to either side, just past the 7-unit half gap.
                Vector2 ndir = Dir(i * 45f), side = new Vector2(-ndir.y, ndir.x);
                foreach (int s in new[] { -1, 1 })
                {
                    Vector2 p = ndir * outerR + side * 7.5f * s;
                    float y = Ground(p.x, p.y);
                    Cube(p.x, y, p.y, 2.6f, 9f, 2.6f, C("e8e4da"), true);
                    Cube(p.x, y + 9f, p.y, 3.4f, 0.8f, 3.4f, C("efe6d2"), true);
                    Cube(p.x, y + 9.8f, p.y, 0.8f, 1.4f, 0.8f, C("ffe080"), false, true);
                }
                Vector2 g = ndir * outerR;
                // The lintel's long side runs along z whenever |ndir.x| > 0.5, and along x
                // otherwise. Because cos 45° ≈ 0.71, all four diagonal gates take the z-long form.
                Cube(g.x, Ground(g.x, g.y) + 7.6f, g.y, Mathf.Abs(ndir.x) > 0.5f ? 2.4f : 15f, 1.4f, Mathf.Abs(ndir.x) > 0.5f ? 15f : 2.4f, C("d9b75a"), false);
            }
            // A grove of trees inside the wall — the scale against the towers, and some greenery.
            for (int i = 0; i < 10; i++)
            {
                // The trees sit at 18 + 36i degrees, alternating between radius 196 and 218. Their
                // scale cycles through 1.1, 1.22 and 1.34.
                Vector2 p = Dir(i * 36f + 18f) * (196f + (i % 2) * 22f);
                if (NearAxis(p, 14f)) continue;
                GiantTree(p.x, Ground(p.x, p.y), p.y, 1.1f + (i % 3) * 0.12f, 3);
            }
        }
        void Garden(float x, float g, float z)
        {
            // The 0.3 plate and the 0.25 lawn on top of it put the lawn surface at g + 0.55, where
            // the flowers sit.
            Cube(x, g, z, 9f, 0.3f, 9f, C("a89f8f"), true);
            Cube(x, g + 0.3f, z, 8f, 0.25f, 8f, C("5fae52"), false);
            string[] flw = { "ff8fc0", "ffd34d", "ffffff", "b88aff", "ff7a5a" };
            // The 16 flowers form a circle of radius 3 inside the 8-wide lawn.
            for (int i = 0; i < 16; i++)
            {
                float a = i / 16f * Mathf.PI * 2f;
                Cube(x + Mathf.Cos(a) * 3f, g + 0.55f, z + Mathf.Sin(a) * 3f, 0.6f, 0.4f, 0.6f, C(flw[i % flw.Length]), false);
            }
            Oak(x, g + 0.3f, z, 0.9f, C("9affb0"), C("c0453c"));
        }
        void Stall(float x, float g, float z, Color roof)
        {
            // The counter's half-extents are 1.6 by 1.0. The posts at ±1.5 and ±0.9 therefore sit
            // just inside its corners, and their 2.6 height carries the roof.
            Cube(x, g, z, 3.2f, 1.0f, 2f, C("8a6040"), true);                 // counter
            foreach (Vector2 c in new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(-1, 1), new Vector2(1, 1) })
                Cube(x + c.x * 1.5f, g, z + c.y * 0.9f, 0.18f, 2.6f, 0.18f, C("c8ab84"), true);
            Cube(x, g + 2.6f, z, 3.8f, 0.25f, 2.6f, roof, false);
            // The top layer is the roof colour moved 35 percent toward white.
            Cube(x, g + 2.85f, z, 3.2f, 0.2f, 1.6f, Color.Lerp(roof, Color.white, 0.35f), false);
            string[] wares = { "ff7a5a", "ffd34d", "7cc45f", "ff8fc0", "8ad8ff" };
            // The four wares start at x - 1.1 and step by 0.72, ending at x + 1.06. They rest on
            // the 1.0-tall counter.
            for (int i = 0; i < 4; i++)
                Cube(x - 1.1f + i * 0.72f, g + 1.0f, z, 0.5f, 0.35f, 0.5f, C(wares[(i + (int)x) & 3]), false);
        }
        void Fountain(float x, float g, float z)
        {
            Cube(x, g, z, 9f, 0.8f, 9f, C("a9a39a"), true);
            // The water sheet lies on top of the 0.8-tall basin and is 0.7 narrower on each side.
            Cube(x, g + 0.8f, z, 7.6f, 0.08f, 7.6f, C("63e6ff"), false, true);
            Cube(x, g, z, 1.6f, 3.4f, 1.6f, C("bfc5cc"), true);
            Cube(x, g + 3.4f, z, 3f, 0.4f, 3f, C("cfd3da"), true);
            Cube(x, g + 3.8f, z, 0.9f, 1.4f, 0.9f, C("8ad8ff"), false, true);
        }
        void Lamp(float x, float g, float z)
        {
            // The light point is at g + 3.5, inside the lamp head that spans 3.2 to 3.8. The lock
            // serialises access to lampSpots with any other code that locks on it.
            lock (lampSpots) lampSpots.Add(new Vector3(x, g + 3.5f, z));
            Cube(x, g, z, 0.3f, 3.2f, 0.3f, C("3a3440"), true);
            Cube(x, g + 3.2f, z, 0.6f, 0.6f, 0.6f, C("ffe2a8"), false, true);
        }
        /// Walled faction capitals: a wall ring with gates and towers, a keep, two rings of houses and lamps.
        void BuildCapitals()
        {
            // Capitals stand on a base at 2.5, compared with 2 for the hub and tree.
            float h0 = 2.5f;
            for (int c = 0; c < Capitals.Length; c++)
            {
                Vector2 ctr = Capitals[c];
                // FactionColors is indexed in parallel with Capitals, so it needs at least
                // Capitals.Length entries or this throws.
                Color accent = FactionColors[c];
                Color wall = c == 0 ? C("") : c == 1 ? C("") : C("");
                // plinth is the wall colour darkened by 20 percent toward black.
                Color plinth = Color.Lerp(wall, Color.black, 0.2f);
                // 96 segments put a block every 3.75 degrees on the CapitalWall radius.
                int n = 96;                                                    // a polygon wall: no flat faces to seam on
                for (int i = 0; i < n; i++)
                {
                    float a = i * 360f / n;
                    bool gate = IsGateDeg(c, a, 7f);
                    Vector2 p = ctr + Dir(a) * CapitalWall;
                    // Gate segments keep only a block from h0 + 5 to h0 + 6.6, leaving a passage
                    // beneath it.
                    if (gate) { Cube(p.x, h0 + 5f, p.y, 4.4f, 1.6f, 4.4f, plinth, true); continue; }  // lintel only
                    Cube(p.x, h0, p.y, 4.4f, 6f, 4.4f, i % 2 == 0 ? wall : plinth, true);
                    // Even segments get a small block on top of the 6-tall wall, alternating the
                    // wall colour with plinth.
                    if (i % 2 == 0) Cube(p.x, h0 + 6f, p.y, 1.4f, 1.0f, 1.4f, wall, true);
                }
                for (int t = 0; t < 12; t++)                                   // twelve towers along the wall
                {
                    float a = CapitalBaseDeg(c) + t * 30f + 15f;
                    // A tower whose 30-degree slot falls within 6 degrees of a gate is shifted 10
                    // degrees along the wall.
                    if (IsGateDeg(c, a, 6f)) a += 10f;
                    Vector2 p = ctr + Dir(a) * CapitalWall;
                    // Each tower is 10 tall and capped at 10, with a pole rising from 11 to 15.
                    // The accent panel hangs at 13.4, offset +1 in x.
                    Cube(p.x, h0, p.y, 6f, 10f, 6f, plinth, true);
                    Cube(p.x, h0 + 10f, p.y, 7f, 1.0f, 7f, wall, true);
                    Cube(p.x, h0 + 11f, p.y, 0.3f, 4f, 0.3f, C("3a3440"), false);
                    Cube(p.x + 1, h0 + 13.4f, p.y, 2f, 1.4f, 0.1f, accent, false);
                }
                // keep: pedestal, pavilion, crown — the castle at the centre
                Cube(ctr.x, h0, ctr.y, 14f, 9f, 14f, wall, true);
                Cube(ctr.x, h0 + 9f, ctr.y, 15f, 1f, 15f, plinth, true);
                Cube(ctr.x, h0 + 10f, ctr.y, 8f, 7f, 8f, wall, true);          // pavilion
                Cube(ctr.x, h0 + 17f, ctr.y, 9f, 1f, 9f, accent, true);          // eaves
                Cube(ctr.x, h0 + 18f, ctr.y, 1f, 6f, 1f, C("d9b75a"), false);
                Cube(ctr.x + 1.8f, h0 + 21.8f, ctr.y, 3f, 2f, 0.12f, accent, false, true);
                // keep door, facing the hub
                Vector2 toHub = -ctr.normalized, door = ctr + toHub * 7.1f;
                Cube(door.x, h0, door.y, 3f, 4f, 3f, C("3a2418"), false);
                // two rings of houses facing the keep, clear of the gates
                for (int q = 0; q < 2; q++)
                {
                    // The inner ring has 10 houses at radius 30 with 13 degrees of gate clearance.
                    // The outer ring has 16 at radius 46 with 9 degrees. The 180 / count term
                    // shifts each ring by half a step.
                    int count = q == 0 ? 10 : 16;
                    float rad = q == 0 ? 30f : 46f;
                    for (int t = 0; t < count; t++)
                    {
                        float a = CapitalBaseDeg(c) + t * (360f / count) + 180f / count;
                        if (IsGateDeg(c, a, q == 0 ? 13f : 9f)) continue;
                        Vector2 p = ctr + Dir(a) * rad;
                        // Inner roofs are the accent colour darkened 25 percent and outer roofs 35
                        // percent. Each house faces the keep.
                        House(p.x, h0, p.y, C("f2ece0"), Color.Lerp(accent, Color.black, 0.25f + 0.1f * q), (ctr - p).normalized);
                    }
                }
                // a ring of lamps around the keep
                for (int i = 0; i < 8; i++)
                {
                    // Like the tree's lamps, these are plain Cubes and are not recorded in
                    // lampSpots.
                    Vector2 p2 = ctr + Dir(i * 45f) * 20f;
                    Cube(p2.x, h0, p2.y, 0.3f, 3f, 0.3f, C("3a3440"), true);
                    Cube(p2.x, h0 + 3f, p2.y, 0.6f, 0.6f, 0.6f, accent, false, true);
                }
            }
        }
        /// <summary>
        /// The footprint is always 7 along x and 6 along z, whatever toCenter is. toCenter only
        /// decides which face gets the door, shutters and lantern.
        /// </summary>
        void House(float x, float g, float z, Color wall, Color roof, Vector2 toCenter)
        {
            float s = 7f, d = 6f, wh = 3.2f;
            Cube(x, g, z, s + 0.6f, 0.35f, d + 0.6f, C("a89f8f"), true);                                 // base plate
            Cube(x, g + 0.35f, z, s, wh, d, wall, true);
            Color light = C("ffe2a8");
            // timber beam frame at the corners + a mid rail
            foreach (Vector2 cc in new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(-1, 1), new Vector2(1, 1) })
                Cube(x + cc.x * (s / 2f), g + 0.35f, z + cc.y * (d / 2f), 0.45f, wh + 0.1f, 0.45f, light, true);
            Cube(x, g + 0.35f + wh * 0.55f, z, s + 0.1f, 0.25f, d + 0.1f, light, false);
            // ey is the top of the walls at g + 3.55, where the roof tiers begin.
            float ey = g + 0.35f + wh;
            // tiered roof + finial
            Cube(x, ey, z, s + 1.2f, 0.6f, d + 1.2f, roof, true);
            Cube(x, ey + 0.6f, z, s + 0.4f, 0.6f, d - 1.0f, roof, true);
            Cube(x, ey + 1.2f, z, s - 0.4f, 0.6f, d - 3f, Color.Lerp(roof, Color.black, 0.15f), true);
            Cube(x, ey + 1.8f, z, s - 1.2f, 0.4f, 1.0f, Color.Lerp(roof, Color.black, 0.3f), true);
            Cube(x + s * 0.3f, ey + 0.6f, z + 0.8f, 0.7f, 2f, 0.7f, C("8a8070"), true);                  // chimney
            // a door with two glowing windows on the side facing the centre
            var roadsideX = Mathf.Abs(toCenter.x) > Mathf.Abs(toCenter.y);
            float sx = roadsideX ? Mathf.Sign(toCenter.x) : Mathf.Sign(toCenter.y);
            Color glow = C("ffe8a8");
            if (roadsideX)
            {
                // The door panel sits 0.05 outside the wall face, and the two windows are 2 units
                // to either side of it.
                float ex = x + sx * (s / 2f + 0.05f);
                Cube(ex, g + 0.35f, z, 0.2f, 2.1f, 1.3f, C("4a3020"), false);
                Cube(ex, g + 1.6f, z - 2f, 0.15f, 0.9f, 0.9f, glow, false, true);
                Cube(ex, g + 1.6f, z + 2f, 0.15f, 0.9f, 0.9f, glow, false, true);
            }
            else
            {
                float ez = z + sx * (d / 2f + 0.05f);
                Cube(x, g + 0.35f, ez, 1.3f, 2.1f, 0.2f, C("4a3020"), false);
                Cube(x - 2.2f, g + 1.6f, ez, 0.9f, 0.9f, 0.15f, glow, false, true);
                Cube(x + 2.2f, g + 1.6f, ez, 0.9f, 0.9f, 0.15f, glow, false, true);
            }
            // lived-in little things: shutters, sills and flower boxes, plus windows on the other sides
            Color shutter = C("6b4a35");
            Color[] boxes = { C("c89408"), C("8a4fb0"), C("7cc45f"), C("d08a2a") };
            // Gives a position-based choice of 0 to 3 so nearby houses differ. Example: x = 40, z
            // = 0 gives 292, and 292 % 4 = 0.
            int bi = (int)Mathf.Abs(x * 7.3f + z * 3.1f) % boxes.Length;
            // sg = -1 and 1 place a shutter, sill and flower box at each front window, layered
            // 0.12, 0.24 and 0.28 out from the face. Adding 4 keeps (bi + sg) % 4 non-negative.
            for (int sg = -1; sg <= 1; sg += 2)
            {
                if (roadsideX)
                {
                    float ex = x + sx * (s / 2f + 0.12f), zz = z + sg * 2f;
                    Cube(ex, g + 1.5f, zz, 0.12f, 1.1f, 1.15f, shutter, false);
                    Cube(ex + sx * 0.12f, g + 1.38f, zz, 0.35f, 0.18f, 1.2f, C("7a5236"), false);
                    Cube(ex + sx * 0.16f, g + 1.56f, zz, 0.25f, 0.16f, 1.0f, boxes[(bi + sg + 4) % boxes.Length], false);
                    // Each pass adds one back window and one on each side face, so the loop adds
                    // six windows in total.
                    Cube(x - sx * (s / 2f + 0.05f), g + 1.6f, z + sg * 1.6f, 0.15f, 0.8f, 0.8f, glow, false, true);
                    Cube(x + sg * 1.8f, g + 1.6f, z + (d / 2f + 0.05f), 0.8f, 0.8f, 0.15f, glow, false, true);
                    Cube(x + sg * 1.8f, g + 1.6f, z - (d / 2f + 0.05f), 0.8f, 0.8f, 0.15f, glow, false, true);
                }
                else
                {
                    float ez = z + sx * (d / 2f + 0.12f), xx = x + sg * 2.2f;
                    Cube(xx, g + 1.5f, ez, 1.15f, 1.1f, 0.12f, shutter, false);
                    Cube(xx, g + 1.38f, ez + sx * 0.12f, 1.2f, 0.18f, 0.35f, C("7a5236"), false);
                    Cube(xx, g + 1.56f, ez + sx * 0.16f, 1.0f, 0.16f, 0.25f, boxes[(bi + sg + 4) % boxes.Length], false);
                    Cube(x + sg * 1.6f, g + 1.6f, z - sx * (d / 2f + 0.05f), 0.8f, 0.8f, 0.15f, glow, false, true);
                    Cube(x + (s / 2f + 0.05f), g + 1.6f, z + sg * 1.4f, 0.15f, 0.8f, 0.8f, glow, false, true);
                    Cube(x - (s / 2f + 0.05f), g + 1.6f, z + sg * 1.4f, 0.15f, 0.8f, 0.8f, glow, false, true);
                }
            }
            // The eaves band is slightly wider than the lowest roof tier and sits 0.05 below it.
            Cube(x, ey - 0.05f, z, s + 1.3f, 0.12f, d + 1.3f, Color.Lerp(roof, Color.black, 0.35f), false);  // eaves band
            // The lantern hangs 0.25 in front of the door face at g + 2.3, offset 1.1 along the
            // face.
            if (roadsideX) Cube(x + sx * (s / 2f + 0.25f), g + 2.3f, z + 1.1f, 0.3f, 0.4f, 0.3f, glow, false, true);
            else Cube(x + 1.1f, g + 2.3f, z + sx * (d / 2f + 0.25f), 0.3f, 0.4f, 0.3f, glow, false, true);
        }
        void BuildShrineBases()
        {
            for (int i = 0; i < shrines.Length; i++)
            {
                // Each shrine's y component is used directly as its ground height; Ground is not
                // consulted.
                var p = shrines[i]; float gy = p.y;
                Cube(p.x, gy, p.z, 5f, 0.4f, 5f, C("9a97ab"), true);
                foreach (Vector2 c in new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(-1, 1), new Vector2(1, 1) })
                {
                    // The corner pillars sit at ±2 within the 5-wide base and rise from 0.4 to
                    // 3.0, where the caps sit.
                    Cube(p.x + c.x * 2f, gy + 0.4f, p.z + c.y * 2f, 0.5f, 2.6f, 0.5f, C("cfd3da"), true);
                    Cube(p.x + c.x * 2f, gy + 3f, p.z + c.y * 2f, 0.7f, 0.3f, 0.7f, C("63e6ff"), false, true);
                }
                Cube(p.x, gy + 0.4f, p.z, 1.1f, 0.6f, 1.1f, C("d9b75a"), true);
                Cube(p.x, gy + 1f, p.z, 0.7f, 3.2f, 0.7f, C("8af0ff"), true);
                Cube(p.x, gy + 4.2f, p.z, 1f, 0.25f, 1f, C("d9b75a"), false);
                Cube(p.x, gy + 4.6f, p.z, 0.8f, 1.4f, 0.8f, C("8af0ff"), false, true);
            }
        }
        void BuildLair()
        {
            // A ring of standing rock shards with blue lights marking the arena edge.
            float y = 2.5f;
            // This writes the lair height back into bossPos, so any later reader of bossPos.y gets
            // 2.5.
            bossPos.y = y;
            Color rock = C("4a4660"), rock2 = C("5a5670");
            for (int i = 0; i < 20; i++)
            {
                float a = i / 20f * Mathf.PI * 2f;
                // With 18-degree steps, only i = 0 falls within 12 degrees of 0. That leaves 19
                // shards, and the skipped one opens the ring toward +x.
                if (Mathf.Abs(Mathf.DeltaAngle(a * Mathf.Rad2Deg, 0f)) < 12f) continue;      // gap toward the port
                float px = bossPos.x + Mathf.Cos(a) * LairR, pz = bossPos.z + Mathf.Sin(a) * LairR;
                // Each placed shard consumes one rng draw, giving a height between 7 and 16.
                float hh = 7f + (float)rng.NextDouble() * 9f;
                Cube(px, y, pz, 3f, hh, 3f, i % 2 == 0 ? rock : rock2, true);
                Cube(px, y + hh, pz, 3.6f, 0.6f, 3.6f, C("3a3450"), true);
                if (i % 2 == 0) Cube(px, y + hh + 0.6f, pz, 1f, 2.4f, 1f, C("63e6ff"), false, true);
            }
            // inner ring: seven standing bone-white arches
            for (int i = 0; i < 7; i++)
            {
                // The arches stand 51 degrees apart starting at 20, which covers 20 to 326
                // degrees. Each one is built along +x no matter its angle.
                float a = (i * 51f + 20f) * Mathf.Deg2Rad;
                float r = 29.9f;
                float px = bossPos.x + Mathf.Cos(a) * r, pz = bossPos.z + Mathf.Sin(a) * r;
                Cube(px, y, pz, 0.8f, 3.5f, 0.8f, C("efe6d2"), true);
                Cube(px + 1.2f, y, pz + 0.4f, 0.7f, 2.6f, 0.7f, C("dcd7cf"), true);
                Cube(px + 0.6f, y + 3.2f, pz + 0.2f, 2.4f, 0.5f, 0.6f, C("efe6d2"), false);
            }
            // A ruined shrine with a glowing rune-lamp.
            Cube(bossPos.x - 25.3f, y, bossPos.z, 7f, 1.6f, 10f, C("3a3450"), true);
            Cube(bossPos.x - 25.3f, y + 1.6f, bossPos.z, 2f, 6f, 2f, C("63e6ff"), false, true);
            // A gateway arch on the port side of the lair.
            Cube(bossPos.x + LairR + 4f, y, bossPos.z - 6f, 2.4f, 13f, 2.4f, rock, true);
            Cube(bossPos.x + LairR + 4f, y, bossPos.z + 6f, 2.4f, 13f, 2.4f, rock, true);
            Cube(bossPos.x + LairR + 4f, y + 13f, bossPos.z, 3.4f, 2f, 15f, rock2, true);
            Cube(bossPos.x + LairR + 4f, y + 11.4f, bossPos.z, 0.6f, 1f, 9f, C("63e6ff"), false, true);
        }
        void BuildBossArenas()
        {
            // A ritual ring around each world boss, coloured in its own signature light.
            foreach (var w in worldBosses)
            {
                // p is a copy taken before the height is written back, but only its x and z are
                // used afterwards.
                var p = w.pos;
                float gy = Ground(p.x, p.z);
                // This assignment compiles only because w is a reference type with a pos field, so
                // the boss's own position is updated to ground level.
                w.pos.y = gy;
                Color edge = MonsterDefs.Get(w.def).fx;
                // Twelve stones stand on radius 19 with heights 2.5, 3.7 and 4.9 repeating.
                // Even-numbered stones get a light cube on top.
                for (int i = 0; i < 12; i++)
                {
                    float a = i / 12f * Mathf.PI * 2f;
                    float px = p.x + Mathf.Cos(a) * 19f, pz = p.z + Mathf.Sin(a) * 19f;
                    float hh = 2.5f + (i % 3) * 1.2f;
                    Cube(px, gy, pz, 1.6f, hh, 1.6f, C("6a6680"), true);
                    if (i % 2 == 0) Cube(px, gy + hh, pz, 0.7f, 0.7f, 0.7f, edge, false, true);
                }
                for (int i = 0; i < 24; i++)
                {
                    float a = i / 24f * Mathf.PI * 2f;
                    Cube(p.x + Mathf.Cos(a) * 7f, gy, p.z + Mathf.Sin(a) * 7f, 1.2f, 0.06f, 1.2f, edge, false, true);
                }
            }
        }

        void BuildDocks()
        {
            // In realm 1, only the single dock is built and the method returns before the main
            // port and island docks.
            if (realm == 1) { MakeDock("Porto de Valhar", ValharPort + new Vector2(10f, 0), new Vector2(-1, 0), true); return; }
            MakeDock("Porto do Sol", PortPos, new Vector2(1, 0), true);
            foreach (var isl in isles)
                if (isl.big)
                {
                    // d is the axis unit vector of the larger component of -isl.c. A tie picks the
                    // y axis. Example: c = (-3, 1) gives to = (3, -1) and d = (1, 0).
                    Vector2 to = -isl.c, d = Mathf.Abs(to.x) > Mathf.Abs(to.y) ? new Vector2(Mathf.Sign(to.x), 0) : new Vector2(0, Mathf.Sign(to.y));
                    // The name falls back to Zones.Name(isl.zone) when isl.name is null. Position
                    // goes through ToWorld, but the direction uses the raw isl.c.
                    MakeDock("Cais da " + (isl.name ?? Zones.Name(isl.zone)), ToWorld(isl.c), d, false);
                }
        }
    }
}
