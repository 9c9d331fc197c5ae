/*
 * Builds scenery out of Cube calls and prop helpers: a pier with piles and a mooring post,
 * optional port stalls, decoration per tile and biome, and two passes of large trees. Each
 * per-tile pass walks a grid anchored to world multiples of its spacing and jitters each cell with
 * Hash, so a tile built later, or its neighbour, derives the same points; a point that falls in
 * another tile is skipped here rather than placed twice. Placement reads the tile's flag, zone and
 * height arrays, then uses H01 rolls with cumulative thresholds to pick one prop per point.
 * PlaceBiomeTrees recomputes the giant-tree candidates of PlaceGiantTrees to keep clear of them,
 * so the two passes share grid size, offsets and hash seeds.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldGen
    {
        // ===================== MUELLE + BARCO VIKING =====================
        void MakeDock(string name, Vector2 from, Vector2 dir, bool port)
        {
            // Walks from the start along dir one step at a time, for up to 6000 steps, to find
            // where the pier ends; last keeps the furthest visited point that is dry and at least
            // 1.5 high, and stays at from if no point qualifies.
            Vector2 last = from, a = from;
            for (int i = 0; i < 6000; i++)
            {
                // A dock that is not a port ignores shallow water and stops only at deep water, so
                // its pier can run out over the shallows.
                if (IsDeep(a.x, a.y) || port && IsWater(a.x, a.y)) break;   // a port's pier ends where the sea begins
                if (Ground(a.x, a.y) >= 1.5f && !IsWater(a.x, a.y)) last = a;
                a += dir;
            }
            float lvl = 1.7f;          // tablazon al nivel de muelle
            Color wood = C("8a6040"), dark = C("6a4a30");
            // side is dir turned a quarter turn, which gives the direction across the pier used to
            // place the piles.
            Vector2 side = new Vector2(-dir.y, dir.x);
            // The deck starts 2 units back on land and runs 14 units past the stopping point; for
            // last=(10,0), a=(20,0) and dir=(1,0) it spans x 8 to 34, so planks = 13 and the
            // inclusive loop lays 14 planks.
            Vector2 s = last - dir * 2f, e = a + dir * 14f;
            int planks = Mathf.CeilToInt(Vector2.Distance(s, e) / 2f);
            for (int i = 0; i <= planks; i++)                // tablazon + pilotes
            {
                Vector2 p = s + dir * (i * 2f);
                // Each plank is 2.05 long on a 2-unit step, so neighbours overlap slightly, and
                // 4.4 wide; the code picks which axis gets the width by whether dir.x is zero. The
                // two wood colours alternate from plank to plank.
                Cube(p.x, lvl - 0.3f, p.y, dir.x != 0 ? 2.05f : 4.4f, 0.3f,
                    dir.x != 0 ? 4.4f : 2.05f, i % 2 == 0 ? wood : dark, true);
                // Every second plank gets a pair of piles 2.1 to each side of the centre line,
                // near the edges of the 4.4-wide deck.
                if (i % 2 == 0)
                {
                    Vector2 q1 = p + side * 2.1f, q2 = p - side * 2.1f;
                    Cube(q1.x, -0.5f, q1.y, 0.4f, lvl + 1.2f, 0.4f, dark);
                    Cube(q2.x, -0.5f, q2.y, 0.4f, lvl + 1.2f, 0.4f, dark);
                }
            }
            // poste de amarre
            Cube(e.x, lvl, e.y, 0.3f, 2.5f, 0.3f, C("3a3440"), true);
            // The post and the cube on top of it stand at e, the far end of the deck, just short
            // of where the boat is placed.
            Cube(e.x, lvl + 2.5f, e.y, 0.5f, 0.5f, 0.5f, C("ffd97a"), false, true);   // bitacora
            // taquilla del muelle: dos puestos a los lados del puente
            if (port)
            {
                // The two stalls stand 4 units behind from, against dir.x, and 12 units to each
                // side in z; each faces back toward the pier line, so the stall at +12 gets facing
                // (0,-1) and the one at -12 gets (0,1).
                foreach (float off in new float[] { -12f, 12f })
                    House(from.x - dir.x * 4f, 2f, from.y + off,
                        C("f2ece0"), C("7cc8f0"),
                        new Vector2(0f, -Mathf.Sign(off)));
                // altar del amarre
                Cube(from.x - dir.x * 10f, 2f, from.y - 4f, 1.2f, 1.2f, 1.2f,
                    C("a87a50"), true);
                // The altar is two stacked cubes 10 units behind from and 4 units off in z, with a
                // third cube 1.6 units further back.
                Cube(from.x - dir.x * 10f, 3.2f, from.y - 4f, 1f, 1f, 1f,
                    C("8a6040"), true);
                Cube(from.x - dir.x * 11.6f, 2f, from.y - 4.3f, 1f, 1.3f, 1f,
                    C("cfc9c4"), true);
            }
            Vector2 bs = e + dir * 6f;                       // el barco sale flotando
            // The yaw is measured from +z toward +x: dir (0,1) gives 0 degrees, (1,0) gives 90 and
            // (-1,0) gives -90.
            float yaw = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
            // The landing point is the last dry spot at its ground height, and the boat point is
            // at height 1, six units past the post.
            docks.Add(new Dock { name = name,
                land = new Vector3(last.x, Ground(last.x, last.y), last.y),
                boat = new Vector3(bs.x, 1f, bs.y), yaw = yaw });
        }
        // --------- accesorios de bioma (pase por tile) ---------
        void Decorate(Tile t)
        {
            // The 3-unit grid starts at the largest multiple of 3 not above the tile origin, so it
            // lines up across tiles; for X0=10, FloorMod gives 1 and x0=9, which is outside the
            // tile but can still jitter into it.
            int z0 = t.Z0 - FloorMod(t.Z0, 3), x0 = t.X0 - FloorMod(t.X0, 3);
            for (int z = z0; z < t.Z0 + TileSize; z += 3)
                for (int x = x0; x < t.X0 + TileSize; x += 3)
                {
                    // Each cell moves its point by 0 to 2 on each axis using Hash, so a 3×3 cell
                    // gets at most one prop; points that land in another tile are left to that
                    // tile, which derives the same point.
                    int wx = x + (int)(Hash(x, z, 1) % 3), wz = z + (int)(Hash(x, z, 2) % 3);
                    if (!t.Contains(wx, wz)) continue;
                    int li = t.Local(wx, wz);
                    byte f = t.fl[li];
                    // Deep cells get nothing, and other water only gets a floating leaf on about
                    // 15% of swamp points.
                    if ((f & FDeep) != 0) continue;
                    Zone zn = t.zn[li];
                    if ((f & FWater) != 0)                                  // agua: hoja flotante en el pantano
                    {
                        if (zn == Zone.Swamp && H01(wx, wz, 3) < .15f)
                            Cube(wx + .5f, 1f, wz + .5f, .9f, .06f, .9f, C(""), false);
                        continue;
                    }
                    // Road, blocked and plaza cells stay bare.
                    if ((f & (FRoad | FBlocked | FPlaza)) != 0) continue;
                    // la laguna del huevo (y el hub fuera del reino 0) no lleva decoracion
                    if (zn == Zone.Hub && (realm != 0 ||
                        (wx + .5f) * (wx + .5f) + (wz + .5f) * (wz + .5f) < 172f * 172f)) continue;
                    // Points near a special spot or on ground that is not walkable get nothing.
                    if (NearSpecial(wx, wz) || !Walkable(wx, wz)) continue;

                    // r is the single roll that picks the prop in every zone below; s scales props
                    // between 0.8 and 1.3, and tv, from TreeVar, multiplies tree sizes.
                    float r = H01(wx, wz, 4), h = t.h[li];
                    float bx = wx + .5f, bz = wz + .5f, s = .8f + H01(wx, wz, 5) * .5f;
                    float tv = TreeVar(wx, wz);

                    // ISLAS dentro del mar abierto: vegetacion propia, sin
                    // corales ni piedras.
                    float reM = Mathf.Sqrt(bx * bx + bz * bz);
                    // A point no higher than 1.5 counts as an open-sea islet when its distance
                    // from the origin, put through LayoutRadius in realm 0, is more than coastIn
                    // minus 12; such points get beach decor whatever their zone.
                    bool openIsle = h <= 1.5f &&
                        (realm == 0 ? LayoutRadius(reM) : reM) > coastIn - 12f;
                    // Ocean ground above 2.2 that is not such an islet is treated as island
                    // interior and gets jungle; lower ocean ground falls through to the beach
                    // branch.
                    if (zn == Zone.Ocean && !openIsle && h > 2.2f)
                    {
                        IslandJungle(wx, wz, bx, bz, h, r, s);
                        continue;
                    }
                    if (openIsle || zn == Zone.Ocean)
                    {
                        BeachDecor(wx, wz, bx, bz, h, r, s);
                        continue;
                    }

                    // Each case tests r against rising thresholds, so the width of a band is its
                    // chance: in the hub a roll of .03 lies between .026 and .035 and gives a
                    // light oak, and any roll of .80 or more gives nothing.
                    switch (zn)
                    {
                        case Zone.Hub:
                            if (r < .020f) TallOak(bx, h, bz, tv * (1.2f + H01(wx, wz, 14) * 1.3f), C("2d8c4e"), C("1f6b3e"));
                            else if (r < .026f) Cypress(bx, h, bz, tv * (1f + H01(wx, wz, 15) * .6f), C("1f5236"));
                            else if (r < .035f) TallOak(bx, h, bz, tv * (1.1f + H01(wx, wz, 14) * 1.4f), C("6ab858"), C("5fae52"));
                            else if (r < .400f) Flowers(wx, wz, h);
                            else if (r < .460f) Bush(bx, h, bz, s, C("4a7c44"), wx, wz);
                            else if (r < .80f) GrassTuft(wx, wz, h, C("5fae52"), C("7cc25a"));
                            break;

                        case Zone.Meadow:
                            // A roll of .02 passes .016 but not .024, so it makes a birch; rocks
                            // take the narrow band from .45 to .48, 3% of points, and rolls of .88
                            // or more stay bare.
                            if (r < .016f) TallOak(bx, h, bz, tv * (1.3f + H01(wx, wz, 14) * 1.6f),
                                H01(wx, wz, 15) < .3f ? C("7cc25a") : C("5fae52"), C("8a5a34"));
                            else if (r < .024f) Birch(bx, h, bz, tv * (.9f + H01(wx, wz, 16) * .5f), C("8ac850"));
                            else if (r < .028f) Cypress(bx, h, bz, tv * (.9f + H01(wx, wz, 16) * .5f), C("2a6a3e"));
                            else if (r < .070f) Bush(bx, h, bz, s, C("7cc25a"), wx, wz);
                            else if (r < .450f) Flowers(wx, wz, h);
                            else if (r < .48f) Rock(bx, h, bz, s, wx, wz);
                            else if (r < .600f) TallGrass(wx, wz, h, C("5fae52"), C("a8d070"), 0.85f);
                            else if (r < .88f) GrassTuft(wx, wz, h, C("5fae52"), C("86c95e"));
                            break;

                        case Zone.Forest:
                            // Forest props are mostly ground cover; glow mushrooms take 3%, giant
                            // mushrooms 1%, and rolls from .66 up leave the point bare.
                            if (r < .030f) GlowShrooms(wx, wz, h);
                            else if (r < .040f) GiantMushroom(bx, h, bz, 1.5f + H01(wx, wz, 15) * 1.8f,
                                ForestCap(H01(wx, wz, 16)));
                            else if (r < .048f) FallenLog(bx, h, bz, wx, wz);
                            else if (r < .062f) MossRock(bx, h, bz, s, wx, wz);
                            else if (r < .200f) Fern(bx, h, bz, s * 1.1f);
                            else if (r < .215f) Bush(bx, h, bz, s * 1.2f, C("24502c"), wx, wz);
                            else if (r < .235f) MagicFlower(wx, wz, h);
                            else if (r < .420f) TallGrass(wx, wz, h, C("2e5c38"), C("3f8044"), 1.1f);
                            else if (r < .66f) GrassTuft(wx, wz, h, C("2e5c38"), C("3f8044"));
                            break;

                        case Zone.Desert:
                            // An oasis point never falls through to the dry-desert props below,
                            // and rolls of .45 or more there leave it bare.
                            if (NearWater(wx, wz, 4))                // oasis
                            {
                                if (r < .14f) Palm(bx, h, bz, tv * (s * 1.1f));
                                else if (r < .22f) Acacia(bx, h, bz, tv * s);
                                else if (r < .45f) Cube(bx, h, bz, 1.2f, .7f, 1.2f, C("2d8c4e"), false);  // matorral verde
                                break;
                            }
                            // The arch band is .004 wide, so about one dry-desert point in 250
                            // gets one.
                            if (r < .004f) SandArch(bx, h, bz, s);
                            else if (r < .060f) Cactus(bx, h, bz, .8f + H01(wx, wz, 16) * 1.1f);
                            else if (r < .085f) Saguaro(bx, h, bz, 1.0f + H01(wx, wz, 16) * 1.2f);
                            else if (r < .100f) // termitero
                            {
                                // The cap sits at h + th on top of the body, and th runs from 4.6
                                // to 5.6 as s goes from .8 to 1.3.
                                float th = 3f + s * 2f;
                                Cube(bx, h, bz, 1.4f, th, 1.4f, C("b5523b"), true);
                                Cube(bx, h + th, bz, .9f, .8f, .9f, C("c9693f"), true);
                            }
                            else if (r < .13f)                       // hueso
                            {
                                // A flat bar with a small upright cube beside it.
                                Cube(bx, h, bz, .9f, .2f, .25f, C("f0ead8"), false);
                                Cube(bx + .3f, h, bz + .4f, .2f, .4f, .2f, C("f0ead8"), false);
                            }
                            else if (r < .24f) DryGrass(wx, wz, h);
                            break;

                        case Zone.Swamp:
                            // The giant tree uses variant 7 at a scale between .75 and 1.35.
                            if (r < .011f) GiantTree(bx, h, bz, .75f + H01(wx, wz, 14) * .6f, 7);
                            else if (r < .020f) Willow(bx, h, bz, tv * (.9f + H01(wx, wz, 16) * .5f), C("2a3318"), C("5ab89a"));
                            else if (r < .030f) GiantMushroom(bx, h, bz, 2.2f + H01(wx, wz, 15) * 2.6f,
                                ForestCap(H01(wx, wz, 6)));
                            else if (r < .050f) MagicPlant(wx, wz, h);
                            else if (r < .070f) GroundCrystals(wx, wz, h);
                            else if (r < .100f) GlowShrooms(wx, wz, h);
                            else if (r < .260f) Reeds(wx, wz, h);
                            else if (r < .440f) TallGrass(wx, wz, h, C("25562c"), C("5ab89a"), 1.25f);
                            else if (r < .58f) GrassTuft(wx, wz, h, C("25562c"), C("46684e"));
                            break;

                        case Zone.Ice:
                            // Alpine ice below height 14 is handled entirely in this block and
                            // then breaks, so it never gets crystals or spikes; above height 6
                            // only a 5% chance of a boulder remains.
                            if (IsAlpine(bx, bz) && h < 14f)   // alpine greenery under the snow
                            {
                                if (h < 6f)                  // meadow on the lower flanks
                                {
                                    if (r < .34f) AlpineFlowers(wx, wz, h);
                                    else if (r < .37f) Cube(bx, h, bz, 1.2f, .7f, 1.0f, C("7a8088"), true);
                                    else if (r < .52f) TallGrass(wx, wz, h, C("5ac060"), C("9ad070"), 0.8f);
                                    else if (r < .70f) GrassTuft(wx, wz, h, C("5ac060"), C("6ab45a"));
                                }
                                else if (r < .05f)                      // boulder above the meadow line
                                    Cube(bx, h, bz, 1.3f, .9f, 1.1f, C("7a8088"), true);
                                break;
                            }
                            // On plain ice, crystals, boulders and spikes share the rolls below
                            // .105, and frost grass covers .33 to .50.
                            if (r < .04f) Crystals(bx, h, bz, s, C("9fe8ff"));
                            else if (r < .100f) Cube(bx, h, bz, 1.3f, .9f, 1.1f, C("aab8bf"), true);
                            else if (r < .105f) IceSpike(bx, h, bz, s);
                            else if (r < .33f) { /* vacio */ }
                            else if (r < .50f) FrostGrass(wx, wz, h);
                            break;

                        case Zone.Ruins:
                            if (r < .08f)
                            {
                                // The pillar is between 3.5 and 4.75 tall for s from .8 to 1.3,
                                // with a low slab 1.2 to its side in x.
                                float th = 1.5f + s * 2.5f;
                                Cube(bx, h, bz, 1f, th, 1f, C("6a6680"), true);
                                Cube(bx + 1.2f, h, bz, 1f, .8f, 2f, C("5a5670"), true);
                            }
                            else if (r < .16f)
                            {
                                Cube(bx, h, bz, .7f, .4f, .6f, C("6a6680"), false);
                                Cube(bx + .6f, h, bz - .4f, .4f, .3f, .5f, C("5a5670"), false);
                            }
                            else if (r < .21f) Crystals(bx, h, bz, s, C("63e6ff"));
                            else if (r < .25f) DeadTree(bx, h, bz, tv * s);
                            else if (r < .45f) TallGrass(wx, wz, h, C("7e7280"), C("a8987a"), 0.8f);
                            break;

                        case Zone.Jungle:
                            // Tree sizes here multiply s by factors up to 1.9, so jungle trees are
                            // larger than the same species in other zones.
                            if (r < .100f) Palm(bx, h, bz, tv * (s * 1.9f));
                            else if (r < .19f) JungleTree(bx, h, bz, tv * (s * 1.6f));
                            else if (r < .23f) Oak(bx, h, bz, tv * (s * 1.7f), C("2e8545"), C("3fa84a"));
                            else if (r < .28f) Banana(bx, h, bz, tv * s);
                            else if (r < .40f) Fern(bx, h, bz, s * 1.6f);
                            else if (r < .44f) TallGrass(wx, wz, h, C("2f7a36"), C("6ac25a"), 1.2f);
                            else if (r < .50f) TropicalFlower(bx, h, bz, H01(wx, wz, 12));
                            else if (r < .56f)                    // bloque de terracotta
                                Cube(bx, h, bz, 1.4f, 1f, 1.4f, C("b96a3c"), false);
                            break;

                        case Zone.Volcano:
                            if (r < .08f)
                            {
                                // The column is 3.9 to 5.4 tall, with a small orange cube at h +
                                // th on top of it.
                                float th = 1.5f + s * 3f;
                                Cube(bx, h, bz, 1.2f, th, 1.2f, C("2a2228"), true);
                                Cube(bx, h + th, bz, .6f, .4f, .6f, C("ff8030"), false, true);
                            }
                            else if (r < .14f) DeadTree(bx, h, bz, tv * s);
                            else if (r < .26f) AshGrass(wx, wz, h);
                            break;

                        case Zone.Crystal:
                            // A second roll picks between the two crystal colours half and half.
                            if (r < .20f) Crystals(bx, h, bz, s * 1.3f, H01(wx, wz, 8) < .5f ? C("c28bff") : C("ff9edf"));
                            else if (r < .28f) Pine(bx, h, bz, tv * s, C("4a3a5e"), C("b66dff"), false);
                            else if (r < .46f) CrystalGrass(wx, wz, h);
                            break;

                        case Zone.Pirate:
                            if (r < .12f)                            // palmera
                                Palm(bx, h, bz, tv * s);
                            else if (r < .16f)                       // bolardo
                            {
                                // A 1-unit block with a thin, wider cap resting at h + 1.
                                Cube(bx, h, bz, 1f, 1f, 1f, C("8a523c"), true);
                                Cube(bx, h + 1f, bz, 1.1f, .12f, 1.1f, C("3a3440"), true);
                            }
                            else if (r < .19f)                       // hueso
                                Cube(bx, h, bz, .9f, .2f, .25f, C("f0ead8"), false);
                            else if (r < .40f) TallGrass(wx, wz, h, C("8aa858"), C("d8c880"), .9f);
                            break;
                    }
                }
        }

        /// <summary>
        /// Checks every second cell in a square of half-width rad around (x, z): for rad 4 that is
        /// offsets -4, -2, 0, 2 and 4 on each axis, 25 samples. Cells outside the world are
        /// skipped, and it returns true at the first water flag found.
        /// </summary>
        bool NearWater(int x, int z, int rad)
        {
            for (int dz = -rad; dz <= rad; dz += 2)
                for (int dx = -rad; dx <= rad; dx += 2)
                {
                    int wx = x + dx, wz = z + dz;
                    if (InWorld(wx, wz) && (FlagsAt(wx, wz) & FWater) != 0) return true;
                }
            return false;
        }

        // los macizos solo existen en el reino del hub.
        bool IsAlpine(float wx, float wz)
        {
            if (realm != 0) return false;
            // A point is alpine if the alps mask is above 0.5, or if in layout space it lies
            // within 1.2 radii of an isle marked alpine; an alpine isle of radius 50 covers layout
            // points less than 60 from its centre.
            if (AlpsMask(wx, wz) > 0.5f) return true;
            Vector2 L = ToLayout(wx, wz);
            foreach (var o in isles)
                if (o.alpine && Vector2.Distance(L, o.c) < o.r * 1.2f) return true;
            return false;
        }

        /// <summary>
        /// Picks one of five colours for the main flower by Hash mod 5, and on half the points adds
        /// a second, smaller flower offset by (.4, -.3) with its own colour hash, so the two
        /// colours can differ.
        /// </summary>
        void AlpineFlowers(int x, int z, float g)      // flor blanca/amarilla/lila, muy de alta montaña
        {
            string[] cols = { "ffffff", "ffd84a", "c8a0ff", "ff9ab8", "8ac8ff" };
            float bx = x + .5f, bz = z + .5f;
            Cube(bx, g, bz, .22f, .32f, .22f, C(cols[(int)(Hash(x, z, 61) % (uint)cols.Length)]), false);
            if (H01(x, z, 62) < .5f) Cube(bx + .4f, g, bz - .3f, .2f, .26f, .2f,
                C(cols[(int)(Hash(x, z, 63) % (uint)cols.Length)]), false);
        }

        /// <summary>
        /// Builds a three-tier spike whose height th grows with s; the tiers start at g, g + .5th
        /// and g + .85th and are .5th, .35th and .3th tall, so they overlap. With s = 1, th = 7 and
        /// the tiers start at g, g + 3.5 and g + 5.95.
        /// </summary>
        void IceSpike(float x, float g, float z, float s)
        {
            float th = 3f + s * 4f;
            Cube(x, g, z, 1.3f * s, th * .5f, 1.3f * s, C("bfe6ff"), true);
            Cube(x, g + th * .5f, z, .9f * s, th * .35f, .9f * s, C("dff4ff"), true);
            Cube(x, g + th * .85f, z, .45f * s, th * .3f, .45f * s, C("eefaff"), true);
        }

        // ===================== ARBOLES GIGANTES =====================
        // Fuera de los caminos y del lago, en casillas de la malla clavada a su
        // posición para no repetirse al entrar nuevos chunks.
        void PlaceGiantTrees(Tile t)
        {
            // There is one candidate per 40-unit cell of a world-anchored grid, placed 6 to 33
            // units into its cell, so candidates in cells next to each other along an axis are at
            // least 13 units apart on that axis.
            for (int gz = t.Z0 - FloorMod(t.Z0, 40); gz < t.Z0 + TileSize; gz += 40)
                for (int gx = t.X0 - FloorMod(t.X0, 40); gx < t.X0 + TileSize; gx += 40)
                {
                    int wx = gx + 6 + (int)(Hash(gx, gz, 31) % 28), wz = gz + 6 + (int)(Hash(gx, gz, 32) % 28);
                    if (!t.Contains(wx, wz)) continue;
                    int li = t.Local(wx, wz);
                    if ((t.fl[li] & (FRoad | FWater | FBlocked | FPlaza | FDeep)) != 0) continue;
                    Zone z = t.zn[li];
                    float[] h = t.h;
                    float chance; int vr;
                    float x0 = wx + .5f, z0 = wz + .5f;
                    // chance is the probability of a tree in this cell and vr the variant passed
                    // to GiantTree; the roll is keyed on the cell corner, so the outcome is fixed
                    // per cell. A chance of 0 rules out unlisted zones, and the hub outside realm
                    // 0 or within 175 of the origin.
                    switch (z)
                    {
                        case Zone.Forest:  chance = .70f; vr = 1; break;
                        case Zone.Jungle:  chance = .80f; vr = 2; break;
                        case Zone.Ocean:   chance = .45f; vr = 2; break;
                        case Zone.Meadow:  chance = .28f; vr = 0; break;
                        case Zone.Ice:     chance = IsAlpine(x0, z0) ? .40f : .60f; vr = 5; break;
                        case Zone.Swamp:   chance = .75f; vr = 7; break;
                        case Zone.Ruins:   chance = .10f; vr = 6; break;
                        case Zone.Crystal: chance = .3f;  vr = 4; break;
                        case Zone.Hub:     chance = realm == 0 && x0 * x0 + z0 * z0 > 175f * 175f ? .18f : 0f; vr = 3; break;
                        default:           chance = 0f; vr = 0;  break;
                    }
                    if (H01(gx, gz, 33) >= chance) continue;
                    // The tree needs flat ground within 2 cells and no special spot nearby, and
                    // plain ice over open lake water stays clear.
                    if (!FlatAround(wx, wz, 2)) continue;
                    if (NearSpecial(wx, wz)) continue;
                    if (z == Zone.Ice && !IsAlpine(x0, z0) && IceOpen(x0, z0)) continue;
                    // Some zones get their own large kinds: 45% of swamp cells take a giant
                    // mushroom, 70% of ice cells a giant pine, which is snowy unless it stands on
                    // alpine ground at height 6 or below, and 40% of forest cells a pine;
                    // everything else falls through to GiantTree.
                    if (z == Zone.Swamp && H01(gx, gz, 34) < .45f)
                        GiantMushroom(x0, h[li], z0, 6f + H01(gx, gz, 35) * 5f,
                            ForestCap(H01(gx, gz, 36)));
                    else if (z == Zone.Ice && H01(gx, gz, 38) < .7f)
                        GiantPine(x0, h[li], z0, 3f + H01(gx, gz, 39) * 1.8f, C("244e5c"), C("38665a"),
                            !IsAlpine(x0, z0) || h[li] > 6f);
                    else if (z == Zone.Forest && H01(gx, gz, 38) < .4f)
                        GiantPine(x0, h[li], z0, 3f + H01(gx, gz, 39) * 1.6f, C("244e2e"), C("d9b840"), false);
                    else
                    {
                        // A gh under .1 gives a rare large tree of 2.2 to 2.8, otherwise the scale
                        // is .75 to about 1.8; forest and ice replace it, and swamp, jungle and
                        // ocean raise and enlarge it. With gh = .5 in jungle, s = .75 + .525 =
                        // 1.275, times 1.4 = 1.785.
                        float gh = H01(gx, gz, 37);
                        float s = gh < .1f ? 2.2f + gh * 6f : .75f + gh * 1.05f;
                        if (z == Zone.Forest) s = 2.6f + gh * 1.8f;
                        else if (z == Zone.Ice) s = 2.4f + gh * 1.6f;
                        else if (z == Zone.Swamp || z == Zone.Jungle) s = Mathf.Max(s, 1f) * 1.4f;
                        else if (z == Zone.Ocean) s = Mathf.Max(s, .9f) * 1.2f;
                        GiantTree(x0, h[li], z0, s, vr);
                    }
                }
        }

        // lago helado abierto: donde el ruido cae bajo un umbral es agua libre
        public bool IceOpen(float wx, float wz)
        {
            // Samples slow-varying Perlin noise, one noise unit per 200 world units, at a fixed
            // offset; points below .56 count as open water, and both tree passes leave those
            // points empty on plain ice.
            return Perlin(wx * .005f + 11f, wz * .005f + 77f) < .56f;
        }

        // ===================== BOSQUE Y NEVADO REALES =====================
        // Pasada propia con malla mas cerrada, aparte de la dispersa de arriba,
        // para rellenar bosque y nevado. En la montaña los arboles escasean
        // con la altura.
        void PlaceBiomeTrees(Tile t)
        {
            // Uses a denser 22-unit grid anchored the same way, with each candidate 6 to 15 units
            // into its cell; only forest and ice points go on.
            for (int gz = t.Z0 - FloorMod(t.Z0, 22); gz < t.Z0 + TileSize; gz += 22)
                for (int gx = t.X0 - FloorMod(t.X0, 22); gx < t.X0 + TileSize; gx += 22)
                {
                    int wx = gx + 6 + (int)(Hash(gx, gz, 131) % 10), wz = gz + 6 + (int)(Hash(gx, gz, 132) % 10);
                    if (!t.Contains(wx, wz)) continue;
                    int li = t.Local(wx, wz);
                    if ((t.fl[li] & (FRoad | FWater | FBlocked | FPlaza | FDeep)) != 0) continue;
                    Zone z = t.zn[li];
                    if (z != Zone.Forest && z != Zone.Ice) continue;
                    float x0 = wx + .5f, z0 = wz + .5f;
                    float hs = t.h[li];
                    bool alp = z == Zone.Ice && IsAlpine(x0, z0);
                    // Forest cells roll against .50 and plain ice against .45; alpine ice thins
                    // with height, .40 below 6, .30 below 16 and nothing from 16 up.
                    float chance = z == Zone.Forest ? .50f : alp ? hs < 6f ? .40f : hs < 16f ? .30f : 0f : .45f;
                    if (H01(gx, gz, 133) >= chance) continue;
                    if (z == Zone.Ice && !alp && IceOpen(x0, z0)) continue;
                    if (!Walkable(wx, wz) || NearSpecial(wx, wz)) continue;
                    // Recomputes the giant-tree candidate of the 40-unit cell that holds this
                    // point, with the same offsets and seeds 31 and 32 as PlaceGiantTrees, and
                    // drops this tree if it lies within 16 units of that candidate, whether or not
                    // a giant tree was placed there. Changing either formula on its own breaks the
                    // match.
                    int cx = FloorDiv(wx, 40) * 40, cz = FloorDiv(wz, 40) * 40;
                    float cax = cx + 6 + (int)(Hash(cx, cz, 31) % 28) + .5f;
                    float caz = cz + 6 + (int)(Hash(cx, cz, 32) % 28) + .5f;
                    if ((cax - x0) * (cax - x0) + (caz - z0) * (caz - z0) < 16 * 16) continue;
                    float h = t.h[li];
                    float s = H01(gx, gz, 134);
                    if (z == Zone.Forest)
                    {
                        // Forest splits 55% giant trees of variant 1 and 45% pines, both smaller
                        // than in the giant pass.
                        if (H01(gx, gz, 135) < .55f) GiantTree(x0, h, z0, 1.5f + s * 1.3f, 1);
                        else GiantPine(x0, h, z0, 1.8f + s * 1.5f, C("244e2e"), C("d9b840"), false);
                    }
                    else
                    {
                        // Pines are snowy on plain ice or above height 6, and green on the lower
                        // alpine slopes; 20% of ice points get a variant-5 tree instead.
                        bool snow = !alp || h > 6f;
                        if (H01(gx, gz, 135) < .8f) GiantPine(x0, h, z0, 1.8f + s * 1.7f,
                            snow ? C("cfe8ff") : C("244e5c"), snow ? C("38665a") : C("2e6c78"), snow);
                        else GiantTree(x0, h, z0, 1.4f + s * 1f, 5);
                    }
                }
        }
    }
}
