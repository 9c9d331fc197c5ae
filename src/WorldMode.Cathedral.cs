/*
 * Lays out a cathedral compound through a long series of K calls after setting kOrigin to
 * CathedralPos, then adds warm daytime lighting for it. BuildCathedral works through the building
 * in a fixed order: floor and steps, the two mirrored sides of nave bays and transept, apse, west
 * facade and towers, a stepped roof canopy, the central spire, interior furnishings, and then the
 * surrounding garden, benches, lamps, trees, flower beds and two characters. Along the way it
 * appends to shared collections such as cathBeams, seats and canopyLists, and it sets cathSunPos.
 * BuildCathedralSun reads cathSunPos, so it has to run after BuildCathedral for its beams and
 * lights to sit over the spire.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ==================== CATEDRAL GÓTICA (morada do Padre Aurélio) ====================

        private void BuildCathedral()
        {
            // Both lists are emptied first so a rebuild does not keep entries from an earlier
            // call. kOrigin is set before any K call, while the seats, night lights, benches,
            // fountains and characters below add CathedralPos to their own positions.
            cathFountains.Clear();
            cathBeams.Clear();
            kOrigin = CathedralPos;

            // The palette is fetched once into locals and reused by name in the calls below.
            Color cream = C("f2ece0");
            Color off = C("b0acc4");
            Color stone = C("cfc4ae");
            Color gold = C("d9b75a");
            Color gem = C("eae8ff");
            Color glass = C("b8d8ff");
            Color carpet = C("a8322f");

            // After this base, the tile loop keeps a 2-unit cell only when FloorToInt(x/2) +
            // FloorToInt(z/2) is even. C#'s % returns -1 for odd negative sums, so x=-39, z=-12.6
            // gives -20 + -7 = -27 and is skipped, while x=-37 gives -19 + -7 = -26 and is kept.
            K(0, 0, 0, 80f, 0.05f, 41.2f, off, true); // base de pedra
            // Lajes do térreo (xadrez)
            for (float x = -39f; x < 38f; x += 2f)
                for (float z = -12.6f; z < 13.6f; z += 2f)
                    if ((Mathf.FloorToInt(x / 2) + Mathf.FloorToInt(z / 2)) % 2 == 0) K(x, 0.05f, z, 2f, 0.02f, 2f, C("c9c0ad"));
            // Each step moves 1 east, rises 0.2 and narrows by 2: step 0 sits at x=-46.5 with
            // depth 40, and step 2 sits at x=-44.5, y=0.4 with depth 36. Colors alternate off,
            // cream, off.
            for (int step = 0; step < 3; step++) // 3 degraus
                K(-46.5f + step * 1f, step * 0.2f, 0, 1.2f, 0.2f, 40f - step * 2f, step % 2 == 0 ? off : cream, true);

            // side is -1 and then 1, and every z offset in this block is multiplied by it,
            // mirroring the block across z=0.
            for (int side = -1; side <= 1; side += 2)
            {
                // x0 takes 13 values from -40 to 32 in steps of 6, and x1 is the bay center 3
                // further east.
                for (float x0 = -40f; x0 < 37.9f; x0 += 6)
                {
                    float x1 = x0 + 3;
                    // Only x1=5 and x1=11 (x0=2 and 8) fall in this range. Those two bays get
                    // pillars and capitals, but none of the windows, floor tints or balcony pieces
                    // below.
                    bool pz = x1 > 4 && x1 < 16; // vão da escadaria central
                    // Pilares + capitéis
                    K(x0 + 2, 0, side * 13.6f, 1.6f, 11, 1.6f, off, true); K(x0 + 2, 0, side * 13.6f, 2.1f, 0.7f, 2.1f, stone);
                    K(x0 + 2, 10.2f, side * 13.6f, 2.2f, 0.8f, 2.2f, gold);
                    if (!pz)
                    {
                        // (int)((x1 + 40) / 6) is the bay number: x1=-37 gives 0 and x1=35 gives
                        // 12. The upper window uses that index and the lower one uses the index
                        // plus 3, both wrapped by GlassArt.Length.
                        K(x1, 10.4f, side * 13.6f, 6f, 0.6f, 1.6f, stone);
                        // Vitrais
                        Vitral(x1, 13f, side * 13.6f, true, GlassArt[(int)((x1 + 40f) / 6) % GlassArt.Length]);
                        Vitral(x1, 2.2f, side * 20.6f, true, GlassArt[((int)((x1 + 40f) / 6) + 3) % GlassArt.Length], 0.36f);
                        // cathBeams records the lower window's position with the bay number in w.
                        // The floor patch beside it moves a base color 42% toward GlassCol of
                        // element [8][3] of the lower window's art, so the tint follows that
                        // window's glass.
                        cathBeams.Add(new Vector4(x1, 0, side * 20.6f, (int)((x1 + 40f) / 6))); K(x1 + 1.2f, 0.07f, side * 16.6f, 2.2f, 0.01f, 2.6f, Color.Lerp(C("d8d4e0"), GlassCol(GlassArt[((int)((x1 + 40f) / 6) + 3) % GlassArt.Length][8][3]), 0.42f));
                        // This inner patch samples element [9][3] of the upper window's art
                        // instead, mixed at 36%.
                        K(x1 + 2, 0.075f, side * 8.6f, 2.6f, 0.01f, 3.0f, Color.Lerp(C("d8d4e0"), GlassCol(GlassArt[(int)((x1 + 40f) / 6) % GlassArt.Length][9][3]), 0.36f));
                        // side * 34.2f / 2f evaluates to ±17.1.
                        K(x1, 11, side * 34.2f / 2f, 6.4f, 0.5f, 8.6f, gem);
                        // Varandas: pilares externos + fileiras escalonadas
                        K(x0 + 2, 0, side * 23.8f, 1.6f, 15, 2.2f, off, true);
                        K(x0 + 2, 0, side * 23.8f, 2.2f, 1.0f, 2.8f, stone);
                        K(x0 + 2, 15, side * 23.8f, 0.7f, 2.2f, 0.7f, off);
                        K(x0 + 2, 17.2f, side * 23.8f, 0.3f, 0.6f, 0.3f, gold);
                        // The five rows step up 1.4 and inward 2 per row, from z=±22.8 at height
                        // 13.5 to z=±14.8 at 19.1.
                        for (int row = 0; row < 5; row++) K(x0 + 2, 13.5f + row * 1.4f, side * (22.8f - row * 2f), 0.9f, 0.9f, 2.0f, off);
                    }
                }
                // Paredes norte/sul corridas
                K(-18, 11, side * 13.6f, 44.4f, 13f, 1.2f, cream, true);
                // The west wall runs are centered at -18 and the east runs at 27, on either side
                // of the transept centered at x=10.
                K(27, 11, side * 13.6f, 22.4f, 13f, 1.2f, cream, true);
                K(-18, 0, side * 20.6f, 44.6f, 11f, 1.2f, cream, true);
                K(27, 0, side * 20.6f, 23.2f, 11f, 1.2f, cream, true);
                // Entradas das varandas
                K(10, 0, side * 26, 14f, 24f, 1.2f, cream, true);

                // Transepto central
                K(3.4f, 0, side * 46.6f / 2f, 1.2f, 24f, 6.6f, cream, true);
                // 46.6f/2f and 39.6f/2f give z offsets of ±23.3 and ±19.8. The transept walls at
                // x=3.4 and 16.6 are symmetric about its center at x=10.
                K(16.6f, 0, side * 46.6f / 2f, 1.2f, 24f, 6.6f, cream, true);
                K(10, 0.06f, side * 39.6f / 2f, 13f, 0.02f, 13.4f, off);
                // The north end (side 1) takes GlassArt[0] for its lower window, and the south end
                // takes GlassArt[4].
                RoseWindow(10f, 16f, side * 26f, false, 9); Vitral(10f, 2.5f, side * 26f, true, GlassArt[side > 0 ? 0 : 4]);
                foreach (float bx in new[] { 3.4f, 16.6f }) { K(bx, 0, side * 26.6f, 1.8f, 27f, 1.8f, off, true); K(bx, 27, side * 26.6f, 0.8f, 3f, 0.8f, off); K(bx, 30, side * 26.6f, 0.3f, 0.8f, 0.3f, gold); }
            }
            // Abside leste
            K(38.6f, 0f, 0f, 1.2f, 24f, 42.4f, cream, true);
            // zi = -1, 0 and 1 places three windows 4.6 apart, choosing GlassArt 0, 2 and 4 in
            // that order.
            for (int zi = -1; zi <= 1; zi++) Vitral(38.6f, 3.5f, zi * 4.6f, false, GlassArt[zi == 0 ? 2 : zi < 0 ? 0 : 4]);
            RoseWindow(38.6f, 17.5f, 0f, true, 6);
            // Degraus do presbitério
            for (int step = 0; step < 3; step++)
            {
                // Each step moves 2.5 east and shrinks: step 0 is x=40.5 with hy 14 and sz 30,
                // step 1 is 43, 11.5 and 21, and step 2 is 45.5, 9 and 12. The gem cap is placed
                // at hy so it sits on that step's own value.
                float x = 40.5f + step * 2.5f, sz = 30 - step * 9f, hy = 14f - step * 2.5f;
                K(x, 0, 0, 2.6f, hy, sz, off, true);
                K(x, hy, 0, 3f, 0.5f, sz + 0.6f, gem);
            }
            // Fachada oeste
            float facadeX = -40.6f;
            K(facadeX, 0, -7.5f, 2.0f, 30, 7f, cream, true);
            K(facadeX, 0, 7.5f, 2, 30, 7, cream, true);
            K(facadeX, 9.5f, 0, 2, 20.5f, 8f, cream, true);
            for (int step = 0; step < 4; step++) // 4 arquivoltas do portal
            {
                // Each archivolt widens by 1.2 and moves 0.5 further out. Step 0 has hw=8 at
                // x=-41.7 and step 3 has hw=11.6 at x=-43.2, with the crossbar rising from 9.5 to
                // 11.3 and spanning ±hw/2.
                float hw = 8f + step * 1.2f, ox = facadeX - 1.1f - step * 0.5f;
                K(ox, 0, -hw / 2, 0.6f, 9.5f + step * 0.6f, 0.6f, step % 2 == 0 ? off : stone);
                K(ox, 0, hw / 2, 0.6f, 9.5f + step * 0.6f, 0.6f, step % 2 == 0 ? off : stone);
                K(ox, 9.5f + step * 0.6f, 0, 0.6f, 0.6f, hw + 0.6f, step % 2 == 0 ? off : stone);
            }
            // Tímpano do portal
            K(facadeX - 1.4f, 9.6f, 0, 0.3f, 2.4f, 6f, gem, false, true);
            // gemI from -2 to 2 spaces five pieces 1.1 apart in z and drops them 0.3 per step away
            // from the middle, from 10.6 at the center to 10.0 at the ends.
            for (int gemI = -2; gemI <= 2; gemI++) K(facadeX - 1.6f, 10.6f + Mathf.Abs(gemI) * -0.3f, gemI * 1.1f, 0.1f, 0.4f, 0.4f, gold, false, true);
            K(facadeX + 2.4f, 0.1f, -3.7f, 2.2f, 8.8f, 0.25f, glass);
            K(facadeX + 2.4f, 0.1f, 3.7f, 2.2f, 8.8f, 0.25f, glass);
            // Galeria de arcos da fachada
            K(facadeX - 1.1f, 13f, 0, 0.6f, 0.4f, 21f, stone);
            // The nine columns sit at rx*2.2, from -8.8 to 8.8. Each has a shaft plus a set of
            // three pieces offset 1.1 to one side.
            for (int rx = -4; rx <= 4; rx++)
            {
                K(facadeX - 1.15f, 13.4f, rx * 2.2f, 0.5f, 2.4f, 0.3f, off);
                K(facadeX - 1.25f, 13.4f, rx * 2.2f + 1.1f, 0.6f, 1.6f, 0.7f, C("aab0c0"));
                K(facadeX - 1.25f, 15.0f, rx * 2.2f + 1.1f, 0.5f, 0.5f, 0.5f, C("6aaad0"));
                K(facadeX - 1.3f, 15.5f, rx * 2.2f + 1.1f, 0.5f, 0.15f, 0.5f, gold);
            }
            K(facadeX - 1.1f, 15.9f, 0, 0.7f, 0.4f, 21f, stone); // moldura do peitoril
            RoseWindow(facadeX, 21.5f, 0, true, 9, 0.5f, 2f);
            K(facadeX - 1.1f, 26.5f, 0, 0.8f, 0.5f, 21f, stone);
            // t from -9 to 9 gives 19 posts, 1.1 apart, between the stone bands at 26.5 and 28.6.
            for (int t = -9; t <= 9; t++) K(facadeX - 1.1f, 27f, t * 1.1f, 0.4f, 1.6f, 0.4f, off);
            K(facadeX - 1.1f, 28.6f, 0f, 0.8f, 0.4f, 21f, stone);
            // Torres da fachada (norte/sul)
            for (int side = -1; side <= 1; side += 2)
            {
                // Each tower is centered at x=-38, z=±16.5, and every call below is offset from
                // wallX and wallZ.
                float wallZ = side * 16.5f; float wallX = -38f;
                K(wallX, 0, wallZ, 12f, 44f, 11f, cream, true);
                foreach (int di in new[] { -1, 1 })
                    foreach (int dz in new[] { -1, 1 }) K(wallX + di * 5.8f, 0, wallZ + dz * 5.3f, 1.6f, 44.0f, 1.6f, off);
                // Bands are spaced 9 apart starting at 10, giving rows at 10, 19, 28 and 37.
                for (int row = 0; row < 4; row++) K(wallX, 10 + row * 9f, wallZ, 12.6f, 0.5f, 11.6f, stone);
                // The three portal rings each step 0.35 further west, and their values grow by 0.5
                // and 1.0 per ring.
                for (int r = 0; r < 3; r++) K(wallX - 6.1f - r * 0.35f, 0, wallZ, 0.4f, 7.0f + r * 0.5f, 5.0f + r * 1.0f, r % 2 == 0 ? stone : off);
                K(wallX - 6.05f, 0.1f, wallZ, 0.2f, 6.2f, 3.6f, glass);
                Vitral(wallX - 6.0f, 19f, wallZ, false, GlassArt[side > 0 ? 1 : 3], 0.5f, 0.3f);
                // Openings on the two z faces sit ±5.55 from the tower center, and the next line
                // adds two on the west face at wallX - 6.05. Each opening starts at 32 and has a
                // stone lintel piece at 40.5.
                foreach (float gz in new[] { -1f, 1f }) for (int e = -1; e <= 1; e += 2) { K(wallX + e * 2.4f, 32f, wallZ + gz * 5.55f, 1.4f, 8.5f, 0.2f, C("2a2838")); K(wallX + e * 2.4f, 40.5f, wallZ + gz * 5.6f, 1.8f, 0.4f, 0.4f, stone); }
                for (int gz = -1; gz <= 1; gz += 2) { K(wallX - 6.05f, 32f, wallZ + gz * 2.4f, 0.2f, 8.5f, 1.4f, C("2a2838")); K(wallX - 6.1f, 40.5f, wallZ + gz * 2.4f, 0.4f, 0.4f, 1.8f, stone); }
                K(wallX, 44f, wallZ, 12.8f, 0.6f, 11.8f, stone);
                // fz from -5 to 5 gives 11 merlons on each of the four parapet edges, spaced 1.15
                // on the z faces and 1 on the x faces.
                for (int fz = -5; fz <= 5; fz++) { K(wallX + fz * 1.15f, 44.6f, wallZ - 5.6f, 0.35f, 1.1f, 0.35f, off); K(wallX + fz * 1.15f, 44.6f, wallZ + 5.6f, 0.35f, 1.1f, 0.35f, off); K(wallX - 6.1f, 44.6f, wallZ + fz * 1, 0.35f, 1.1f, 0.35f, off); K(wallX + 6.1f, 44.6f, wallZ + fz * 1, 0.35f, 1.1f, 0.35f, off); }
                K(wallX, 45.7f, wallZ, 12.8f, 0.3f, 11.8f, stone);
                foreach (int sx in new[] { -1, 1 }) foreach (int sz in new[] { -1, 1 }) { K(wallX + sx * 5.8f, 46f, wallZ + sz * 5.3f, 0.9f, 2.6f, 0.9f, off); K(wallX + sx * 5.8f, 48.6f, wallZ + sz * 5.3f, 0.3f, 0.7f, 0.3f, gold); }
                // The light sits 7 west of the tower center, just outside the west face at -6.1,
                // at SkyY + 8 in absolute coordinates.
                AddNightLight(new Vector3(CathedralPos.x + wallX - 7f, SkyY + 8f, CathedralPos.z + wallZ), C("ffe0a0"), 14f, 1.1f);
            }

            // ==================== DOSSEL SUPERIOR DA CATEDRAL ====================
            canopyTarget = new List<WorldGen.Box>(); canopyLists.Add(canopyTarget);
            // Every K call made between assigning canopyTarget a fresh list (registered in
            // canopyLists) and resetting it to null belongs to this canopy group. The eight levels
            // rise 1.2 each, from 24 to 32.4. The nave band narrows by 3.6 per level, from 29.6 to
            // 4.4, and the transept band narrows by 1.6, from 14.4 to 3.2.
            for (int lvl = 0; lvl < 8; lvl++)
            {
                Color band = lvl % 2 == 0 ? gem : Color.Lerp(gem, Color.white, 0.12f);
                K(-1, 24 + lvl * 1.2f, 0, 79.6f, 1.2f, 29.6f - lvl * 3.6f, band);
                K(10, 24 + lvl * 1.2f, 0, 14.4f - lvl * 1.6f, 1.2f, 53.6f, band);
            }
            // The ridge at 33.6 sits on the top level, since 32.4 + 1.2 = 33.6.
            K(-1, 33.6f, 0, 79.6f, 0.3f, 0.6f, gold); // cumeeira dourada
            // rib runs from -38 to 34 in steps of 6, giving 13 ribs.
            for (float rib = -38f; rib < 38f; rib += 6f) K(rib, 22.8f, 0, 0.6f, 0.6f, 27.2f, stone); // nervuras
            // Resetting to null stops the later calls in this method from being collected into the
            // canopy list.
            canopyTarget = null;

            // Agulha central sobre o cruzeiro
            float spireX = 10f;
            // cathSunPos marks the crossing under the spire in world space at SkyY.
            // BuildCathedralSun places its beams, ground halo and top light from this position.
            cathSunPos = new Vector3(CathedralPos.x + spireX, SkyY, CathedralPos.z);
            foreach (int s in new[] { -1, 1 })
            {
                K(spireX + s * 2.5f, 33.5f, 0, 0.12f, 2.2f, 3.4f, C("ffe8a0"), false, true);
                K(spireX, 33.5f, s * 2.5f, 3.4f, 2.2f, 0.12f, C("ffe8a0"), false, true);
            }
            // The nine tiers shrink 0.5 per level, from 5 to 1, and stack 2.6 apart, from 33 to
            // 53.8. The cross post at 56.4 starts where tier 8 ends (53.8 + 2.6).
            for (int lvl = 0; lvl < 9; lvl++)
            {
                float size = 5f - lvl * 0.5f;
                K(spireX, 33f + lvl * 2.6f, 0, size, 2.6f, size, lvl % 2 == 0 ? gem : Color.Lerp(gem, Color.white, 0.18f));
                K(spireX, 33f + lvl * 2.6f, 0, size + 0.2f, 0.2f, size + 0.2f, gold);
            }
            K(spireX, 56.4f, 0, 0.3f, 3f, 0.3f, gold); // cruz
            K(spireX, 58.2f, 0, 1.4f, 0.3f, 0.3f, gold);

            // Tapete da nave
            K(-1, 0.08f, 0, 58f, 0.04f, 3.2f, carpet);
            K(-1, 0.09f, 0, 58f, 0.04f, 2.6f, C("c8403a")); // rota central
            // Bancos da nave
            for (float bx = -33; bx <= 0; bx += 2.8f)
                foreach (int s in new[] { -1, 1 })
                {
                    // bz is ±7.2. The loop visits bx = -33, -30.2, … -2.2, which is 12 positions
                    // and 24 pews.
                    float bz = s * 7.2f;
                    K(bx, 0.42f, bz, 0.8f, 0.14f, 8.4f, glass); K(bx - 0.42f, 0.56f, bz, 0.12f, 0.95f, 8.4f, Color.Lerp(glass, Color.black, 0.12f));
                    K(bx, 0, bz - s * 4.1f, 1f, 1.55f, 0.18f, Color.Lerp(glass, Color.black, 0.25f), true); K(bx, 0, bz + s * 4.1f, 1f, 1.55f, 0.18f, Color.Lerp(glass, Color.black, 0.25f), true);
                    K(bx + 0.45f, 0.15f, bz, 0.25f, 0.12f, 8.2f, Color.Lerp(glass, Color.black, 0.3f));
                    // Each pew gets three seats at z offsets -2.6, 0 and 2.6, for 72 in all.
                    // Positions use CathedralPos and SkyY + 0.1 directly, and each seat has yaw
                    // 90.
                    for (int row = -1; row <= 1; row++) seats.Add(new Seat { pos = new Vector3(CathedralPos.x + bx, SkyY + 0.1f, CathedralPos.z + bz + row * 2.6f), yaw = 90f, label = "Sentar no banco" });
                }
            // Bancos das varandas
            for (float bx = -32f; bx <= 0f; bx += 4f)
                foreach (int s in new[] { -1, 1 })
                {
                    // bx runs from -32 to 0 in steps of 4, giving nine positions per side. Each
                    // balcony pew registers a single seat at its center.
                    float bz = s * 17.2f;
                    K(bx, 0.42f, bz, 0.8f, 0.14f, 4.4f, glass); K(bx - 0.42f, 0.56f, bz, 0.12f, 0.95f, 4.4f, Color.Lerp(glass, Color.black, 0.12f));
                    seats.Add(new Seat { pos = new Vector3(CathedralPos.x + bx, SkyY + 0.1f, CathedralPos.z + bz), yaw = 90f, label = "Sentar no banco" });
                }

            // Presbitério: degraus, cadeiras do coro e altar
            float altarX = 30f;
            // The steps sit at x=30, 30.8 and 31.6, and each rises 0.25 while its two size values
            // shrink by 1.6 and 2.
            for (int step = 0; step < 3; step++)
                K(22f + step * 0.8f + 8f, step * 0.25f, 0, 18f - step * 1.6f, 0.25f, 22f - step * 2f, step % 2 == 0 ? off : C(""), true);
            foreach (int s in new[] { -1, 1 })
                for (int i = 0; i < 5; i++)
                {
                    // There are five stalls per side at x=23 to 29.4, with the seat at z=±9.5 and
                    // the back at ±10.2.
                    K(23f + i * 1.6f, 0.75f, s * 9.5f, 1.2f, 0.5f, 1.2f, glass);
                    K(23f + i * 1.6f, 1.25f, s * 10.2f, 1.2f, 1.6f, 0.2f, Color.Lerp(glass, Color.black, 0.15f));
                }
            // The altar block is centered 2.5 east of altarX, at x=32.5, while the candlesticks
            // and the character use altarX itself.
            K(altarX + 2.5f, 0.75f, 0, 2.2f, 1.3f, 5.6f, gold, true);
            K(altarX + 2.5f, 2.05f, 0, 2.4f, 0.14f, 5.8f, C(""));
            K(altarX + 2.5f, 2.19f, 0, 1f, 0.04f, 2f, carpet);
            K(36.8f, 3f, 0, 0.3f, 9f, 0.8f, gold, false, true);
            K(36.8f, 8.5f, 0, 0.3f, 0.8f, 4.4f, gold, false, true);
            // Tubos do órgão
            for (int p = 0; p < 15; p++)
            {
                // Pipes with p below 7 step 0.9 and later ones step 1, and from p=8 on 10.5 is
                // added. So p=0 gives -12, p=6 gives -6.6, p=7 gives -5, p=8 gives 6.5 and p=14
                // gives 12.5, leaving a gap around z=0 behind the altar cross.
                float pipeZ = -12f + p * (p < 7 ? 0.9f : 1f) + (p >= 8 ? 10.5f : 0f);
                if (Mathf.Abs(pipeZ) < 4f) continue;
                // Height follows half a sine wave over p: 4 at p=0 and p=14, and 10 at p=7.
                float pipeH = 4f + Mathf.Sin(p / 14f * Mathf.PI) * 6f;
                K(37f, 2.2f, pipeZ, 0.6f, pipeH, 0.6f, p % 2 == 0 ? C("") : gold);
            }
            // Castiçais do altar
            foreach (int s in new[] { -1, 1 })
                for (int i = 0; i < 3; i++)
                {
                    // Candlesticks stand at |z| = 3.8, 5.1 and 6.4, with stem values 1.2, 1.5 and
                    // 1.8. Each cup starts at 0.75 plus that stem value, which is 1.95 + i*0.3.
                    float cz = s * (3.8f + i * 1.3f);
                    K(altarX, 0.75f, cz, 0.25f, 1.2f + i * 0.3f, 0.25f, gold, true);
                    K(altarX, 1.95f + i * 0.3f, cz, 0.16f, 0.4f, 0.16f, C(""));
                    K(altarX, 2.35f + i * 0.3f, cz, 0.1f, 0.18f, 0.1f, C(""), false, true);
                }
            // Lustres da nave
            for (int i = 0; i < 6; i++)
            {
                // The six chandeliers sit at x=-34, -23, -12, -1, 10 and 21. Each has eight
                // candles on a 1.6 radius at 45-degree steps, plus a night light at SkyY + 14.5.
                float lx = -34f + i * 11f;
                K(lx, 15.5f, 0, 0.1f, 8.5f, 0.1f, gold);
                K(lx, 15.2f, 0, 3.6f, 0.2f, 3.6f, gold);
                for (int c = 0; c < 8; c++)
                {
                    float ang = c / 8f * Mathf.PI * 2f;
                    K(lx + Mathf.Cos(ang) * 1.6f, 15.4f, Mathf.Sin(ang) * 1.6f, 0.12f, 0.35f, 0.12f, C(""), false, true);
                }
                AddNightLight(new Vector3(CathedralPos.x + lx, SkyY + 14.5f, CathedralPos.z), C("ffe0a0"), 18f, 1.3f);
            }
            AddNightLight(new Vector3(CathedralPos.x + altarX, SkyY + 3.5f, CathedralPos.z), C("ffe0a0"), 12f, 1.4f);
            // Coro alto sobre a entrada
            K(-37.5f, 11f, 0, 4f, 0.5f, 24f, glass);
            // p from -8 to 8, skipping -1, 0 and 1, leaves 14 pipes. Height 3 + (8 - |p|) * 0.5
            // runs from 6 beside the gap down to 3 at the ends.
            for (int p = -8; p <= 8; p++)
            {
                if (Mathf.Abs(p) < 2) continue;
                float pipeH = 3f + (8 - Mathf.Abs(p)) * 0.5f;
                K(-38.5f, 11.5f, p * 1.3f, 0.6f, pipeH, 0.6f, p % 2 == 0 ? C("") : gold);
            }

            // Fontes e bancos do jardim
            GardenFountain(CathedralPos.x - 51f, CathedralPos.z - 14f, 3.2f);
            GardenFountain(CathedralPos.x - 51f, CathedralPos.z + 14f, 3.2f);
            // Fountain positions are absolute. The tree pass below keeps trees at least 7 away
            // from every entry in cathFountains.
            GardenFountain(CathedralPos.x + 52f, CathedralPos.z, 2.6f);
            foreach (int s in new[] { -1, 1 })
            {
                // Benches take absolute positions and a yaw in degrees. Each west fountain gets
                // one bench 5.5 further from the axis and one at x -56.5, and each side gets three
                // benches near the transept axis at |z| 34, 39 and 44.
                Bench(CathedralPos.x - 51f, CathedralPos.z + s * 14f + s * 5.5f, s > 0 ? 180f : 0f, glass);
                Bench(CathedralPos.x - 56.5f, CathedralPos.z + s * 14f, 90f, glass);
                for (int i = 0; i < 3; i++)
                    Bench(CathedralPos.x + 10f + s * 3.6f, CathedralPos.z + s * (34f + i * 5f), s > 0 ? -90f : 90f, glass);
            }
            // Anel de bancos e postes ao redor do templo
            for (int i = 0; i < 28; i++)
            {
                // The half-slot offset keeps the angles off the axes, so slot 0 sits at about 6.4
                // degrees.
                float ang = (i + 0.5f) / 28f * Mathf.PI * 2f;
                float cos = Mathf.Cos(ang), sin = Mathf.Sin(ang);
                float x = cos * 54.5f, z = sin * 54.5f;
                // A slot is skipped for both bench and lamp if it lies within 5 of z=0, within 5
                // of x=10, or in the forecourt west of -44 with |z| < 26.
                if (Mathf.Abs(z) < 5f || Mathf.Abs(x - 10f) < 5f) continue;
                if (x < -44f && Mathf.Abs(z) < 26f) continue;
                // The bench uses radius 48.3 with CathedralPos added, while the lamp calls use the
                // bare x and z at radius 54.5. Atan2(-cos, -sin) gives about -96.4 degrees for
                // slot 0.
                Bench(CathedralPos.x + cos * 48.3f, CathedralPos.z + sin * 48.3f, Mathf.Atan2(-cos, -sin) * Mathf.Rad2Deg, glass);
                // Only even slots that pass the filters get a lamp post and a night light.
                if (i % 2 == 0)
                {
                    K(x, 0, z, 0.35f, 3.4f, 0.35f, gold, true);
                    K(x, 3.4f, z, 0.6f, 0.6f, 0.6f, C("ffe8a0"), false, true);
                    AddNightLight(new Vector3(CathedralPos.x + x, SkyY + 3.6f, CathedralPos.z + z), C("ffe0a0"), 10f, 1.1f);
                }
            }
            // Árvores ao redor (fora do templo, longe das fontes)
            int placed = 0;
            // Up to 400 candidates are tried, and placement stops at 46 trees. SkyHash keyed by i
            // with seeds 501, 502 and 503 makes the layout repeat on every build. A hash of 0.5
            // gives radius 40.
            for (int i = 0; i < 400 && placed < 46; i++)
            {
                float ang = SkyHash(i, 501) * Mathf.PI * 2f;
                float rad = 33f + SkyHash(i, 502) * 14f;
                float x = Mathf.Cos(ang) * rad, z = Mathf.Sin(ang) * rad;
                // These tests reject the building footprint, the two axis paths within 5, and the
                // forecourt.
                if (x > -50f && x < 52f && Mathf.Abs(z) < 31f) continue;
                if (Mathf.Abs(z) < 5f || Mathf.Abs(x - 10f) < 5f) continue;
                if (x < -44f && Mathf.Abs(z) < 27f) continue;
                bool nearFountain = false;
                // The distance check compares CathedralPos-based positions, so cathFountains
                // entries are read as world x and z.
                foreach (Vector3 f in cathFountains)
                    if (Vector2.Distance(new Vector2(f.x, f.z), new Vector2(CathedralPos.x + x, CathedralPos.z + z)) < 7f) nearFountain = true;
                if (nearFountain) continue;
                // Scale is 0.8 plus 0.9 times the hash, and i*13 + 5 gives each tree a different
                // seed value.
                ElvenTree(CathedralPos.x + x, CathedralPos.z + z, 0.8f + SkyHash(i, 503) * 0.9f, i * 13 + 5, false);
                placed++;
            }
            // Canteiros de flores
            for (int i = 0; i < 40; i++)
            {
                // Flower beds use the same filters as the trees, with seeds 601 and 602, radius 31
                // plus 16 times the hash, and narrower margins (4 for the axes, 25 for the
                // forecourt). There is no cap, so at most 40 beds appear.
                float ang = SkyHash(i, 601) * Mathf.PI * 2f;
                float rad = 31f + SkyHash(i, 602) * 16f;
                float x = Mathf.Cos(ang) * rad, z = Mathf.Sin(ang) * rad;
                if (x > -50f && x < 52f && Mathf.Abs(z) < 31f) continue;
                if (Mathf.Abs(z) < 4f || Mathf.Abs(x - 10f) < 4f) continue;
                if (x < -44f && Mathf.Abs(z) < 25f) continue;
                string[] flowers = { "ff8fc0", "ffd23f", "ffffff", "b88aff", "ff5a6a" };
                K(x, 0, z, 2.6f, 0.35f, 1.6f, C("8a6040"));
                K(x, 0.35f, z, 2.4f, 0.3f, 1.4f, C(""));
                // Four blooms are spaced 0.6 apart and alternate ±0.3 in z. (i + f) % 5 shifts the
                // color sequence by one per bed.
                for (int f = 0; f < 4; f++)
                    K(x - 0.9f + f * 0.6f, 0.65f, z + (f % 2 == 0 ? -0.3f : 0.3f), 0.35f, 0.3f, 0.35f, C(flowers[(i + f) % flowers.Length]));
            }
            // Sebes na entrada
            foreach (int s in new[] { -1, 1 })
                for (float hx = -54f; hx < -44f; hx += 2.2f)
                    K(hx, 0, s * 24.5f, 2f, 1.1f, 1f, Leafy(C("")));

            // This character stands at altarX at SkyY + 0.75, and each character gets its own
            // dialog method as the last argument.
            MakeNpc("Padre Aurélio", "Catedral", new Vector3(CathedralPos.x + altarX, SkyY + 0.75f, CathedralPos.z), new CharacterLook { gender = 0, hairStyle = 1, skin = 1, eyeStyle = 1, outfitStyle = 14, accessory = 0, hairO = C(""), outfitO = C(""), accentO = C("d9b75a"), eyeO = C("6a8aff") }, OpenPriestDialog);
            // This character stands at x -50, z -22 from CathedralPos, 1.5 west of the desk placed
            // next at -48.5.
            MakeNpc("Arquiteta Celina", "Projetos de casa", new Vector3(CathedralPos.x - 50f, SkyY, CathedralPos.z - 22f), new CharacterLook { gender = 1, hairStyle = 6, skin = 0, eyeStyle = 3, outfitStyle = 5, accessory = 0, hairO = C(""), outfitO = C(""), accentO = C("8ad0ff"), eyeO = C("") }, OpenArchitectDialog);
            // Mesa de projetos da arquiteta
            K(-48.5f, 0, -22f, 1.6f, 1f, 1f, C("8a6040"), true);
            K(-48.5f, 1f, -22f, 1.8f, 0.08f, 1.2f, C("f2ece0"));
            K(-48.5f, 1.09f, -22f, 1.2f, 0.02f, 0.8f, C(""));
        }

        // ==================== ILUMINAÇÃO QUENTE DIURNA (Catedral) ====================
        private void BuildCathedralSun()
        {
            // Builds the light shafts and three point lights under a root parented to skyRoot. It
            // reads cathSunPos, so BuildCathedral must have run first.
            cathSunRoot = new GameObject("CatedralLuz"); cathSunRoot.transform.SetParent(skyRoot, false);
            // Feixes falsos: 3 sprites radiais rotacionados + mancha de sol no chão
            Material mat = PoolMat();
            // When PoolMat returns null the sprites are skipped, but the point lights below are
            // still created.
            if (mat != null)
            {
                Texture2D texBase = new Texture2D(32, 64, TextureFormat.RGBA32, false);
                texBase.wrapMode = TextureWrapMode.Clamp;
                // HideAndDontSave keeps the generated texture out of the hierarchy and out of
                // saved scenes.
                texBase.hideFlags = HideFlags.HideAndDontSave;
                for (int y = 0; y < 64; y++)
                    for (int x = 0; x < 32; x++)
                    {
                        // cross is near 0 in the middle columns and near 1 at the edges, and
                        // length goes from near 0 in row 0 to near 1 in row 63. SmoothStep on
                        // length*4 fades in the first quarter of rows, so a center pixel gets
                        // about 0.0007 alpha in row 0 and about 0.95 in row 63.
                        float cross = Mathf.Abs(x + 0.5f - 16) / 16f, length = (y + 0.5f) / 64f;
                        float alpha = Mathf.Pow(1 - cross, 1.6f) * Mathf.Lerp(0.25f, 1f, length) * Mathf.SmoothStep(0, 1, length * 4);
                        texBase.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                    }
                texBase.Apply();
                // The pivot is at the bottom center, so each beam rises from its position. At 16/3
                // pixels per unit, the 32x64 sprite is 6 by 12 units, and the 2.95 y scale below
                // stretches it to about 35.4.
                Sprite beamBase = Sprite.Create(texBase, new Rect(0, 0, 32, 64), new Vector2(0.5f, 0f), 16f / 3f);
                for (int i = 0; i < 3; i++)
                {
                    var go = new GameObject("Feixe");
                    go.transform.SetParent(cathSunRoot.transform, false); go.transform.position = cathSunPos + new Vector3(0, 0.1f, 0);
                    // The three beams are turned 0, 60 and 120 degrees about Y and each tilted 8
                    // degrees about Z, which spreads the flat sprites around the vertical axis.
                    // Their tint has alpha 0.16.
                    go.transform.rotation = Quaternion.Euler(0, i * 60f, 0) * Quaternion.Euler(0, 0, 8f); go.transform.localScale = new Vector3(1f, 2.95f, 1f);
                    var s = go.AddComponent<SpriteRenderer>(); s.sprite = beamBase; s.sharedMaterial = mat; s.color = new Color(1f, 0.86f, 0.55f, 0.16f);
                }
                var halo = new GameObject("SolNoChao");
                halo.transform.SetParent(cathSunRoot.transform, false); halo.transform.position = cathSunPos + new Vector3(0.8f, 0.09f, 0);
                // Rotating 90 degrees about X lays the halo flat. It sits 0.09 above cathSunPos
                // and 0.8 east of it, scaled by 9.
                halo.transform.rotation = Quaternion.Euler(90, 0, 0); halo.transform.localScale = Vector3.one * 9f;
                var hr = halo.AddComponent<SpriteRenderer>(); hr.sprite = HaloSprite(); hr.sharedMaterial = mat; hr.color = new Color(1f, 0.85f, 0.55f, 0.35f);
            }
            // One light sits 14 above cathSunPos, and two sit 9 up over the nave, 24 west and 26
            // east of CathedralPos.
            Vector3[] at = { cathSunPos + Vector3.up * 14f, CathedralPos + new Vector3(-24, 9, 0), CathedralPos + new Vector3(26, 9, 0) };
            cathLights = new Light[at.Length];
            for (int i = 0; i < at.Length; i++)
            {
                var go = new GameObject("LuzQuente"); go.transform.SetParent(cathSunRoot.transform, false); go.transform.position = at[i];
                var l = go.AddComponent<Light>(); l.type = LightType.Point; l.color = C(i == 0 ? "ffd890" : "ffc878");
                // The first light has range 30 and the other two have 26. ForcePixel renders them
                // per pixel with shadows off, and they are stored in cathLights in the same order
                // as the at array.
                l.range = i == 0 ? 30f : 26f; l.shadows = LightShadows.None; l.renderMode = LightRenderMode.ForcePixel; cathLights[i] = l;
            }
        }
    }
}
