/*
 * Builds the sky-level town out of coloured boxes: taverns with seats, a hearth, a notice board
 * and a separate roof mesh; a row of market stalls with a forge, a clock and a bazaar; a walk
 * graph of nodes and edges; and randomly dressed citizens. Results other code reads are appended
 * to WorldMode fields shared across its parts: seats, interactables, taverns, tavernSpots and
 * tavernYaw from taverns, navNodes and navEdges from the graph, and citizens from spawning. Point
 * lights, the roof mesh and citizens are parented under skyRoot. Citizen names, looks and walk
 * speeds all draw from the one srng, so the order of spawning decides what each citizen gets.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Every piece is given in a local frame: x runs across the width w centred on zero, z runs
        /// along the depth d with the back wall at -d/2 and the doorway at +d/2, and heights start
        /// at the floor. o and side pass unchanged to every placement and conversion call, so the
        /// same layout serves any placement.
        /// </summary>
        TavernInfo BuildTavern(string name, Vector2 o, float w, float d, int side, Color roofCol, float door = 3.8f)
        {
            var info = new TavernInfo { name = name };
            var wood = C("8a6040"); var woodD = C("5a3a22"); var wall = C("f2ece0");
            // h is the fixed wall height that the eaves, sign clamp and roof slabs all derive
            // from. The floor boards below step bx by 2 from -d/2+1, and their colour alternates
            // on bit 1 of the truncated bx: for d = 12 the boards at -5, -3, -1, 1, 3, 5 come out
            // wall colour, plank, wall, plank, wall, plank.
            float h = 5.6f;
            // floor boards
            for (float bx = -d / 2 + 1f; bx < d / 2; bx += 2f)
                TB(o, side, 0, 0.005f, bx, w - 0.8f, 0.04f, 1.95f, ((int)bx & 2) == 0 ? C("a87a50") : wall);
            // walls (back and two sides whole, front with a door)
            TB(o, side, 0, 0, -d / 2, w, h, 0.8f, wall);
            TB(o, side, -w / 2, 0, 0, 0.8f, h, d, wall);
            TB(o, side, w / 2, 0, 0, 0.8f, h, d, wall);
            // Doorways wider than 4 get a higher lintel; the default door of 3.8 gives 3.4.
            float lintel = door > 4f ? 4.3f : 3.4f;
            // partW is the width of each front wall piece beside the door. With w = 16 and door =
            // 3.8 it is 6.1, centred at ±4.95, so each piece spans from the door edge at 1.9 to
            // the side wall at 8.
            float partW = (w - door) / 2;
            TB(o, side, -(door / 2 + partW / 2), 0, d / 2, partW, h, 0.8f, wall);
            TB(o, side, door / 2 + partW / 2, 0, d / 2, partW, h, 0.8f, wall);
            // The piece over the door fills from the lintel up to h and is 0.2 wider than the gap,
            // overlapping each front piece by 0.1.
            TB(o, side, 0, lintel, d / 2, door + 0.2f, h - lintel, 0.8f, wall);
            // door frames
            foreach (float s in new float[] { -1, 1 })
                TB(o, side, s * (door / 2 + 0.2f), 0, d / 2 + 0.1f, 0.4f, lintel + 0.3f, 1f, woodD, false, false);
            // The frame beam is 0.8 wider than the doorway so it rests on both frame posts, which
            // stand at ±(door/2+0.2).
            TB(o, side, 0, lintel, d / 2 + 0.1f, door + 0.8f, 0.35f, 1f, woodD, false, false);
            // corner struts
            foreach (float cx in new float[] { -w / 2, w / 2 })
                foreach (float cz in new float[] { -d / 2, d / 2 })
                    TB(o, side, cx, 0, cz, 1f, h + 0.2f, 1f, woodD);
            // eaves trim
            TB(o, side, 0, h - 0.4f, -d / 2, w + 0.2f, 0.35f, 1f, C("d9b75a"), false, false);
            TB(o, side, 0, h - 0.4f, d / 2, w + 0.2f, 0.35f, 1f, C("d9b75a"), false, false);
            TB(o, side, -w / 2, h - 0.4f, 0, 1f, 0.35f, d + 0.2f, C("d9b75a"), false, false);
            TB(o, side, w / 2, h - 0.4f, 0, 1f, 0.35f, d + 0.2f, C("d9b75a"), false, false);
            // window sills either side of the door
            TB(o, side, -(door / 2 + partW / 2), 1f, d / 2 + 0.02f, partW, 0.25f, 0.9f, wood, false, false);
            TB(o, side, door / 2 + partW / 2, 1f, d / 2 + 0.02f, partW, 0.25f, 0.9f, wood, false, false);
            // glowing lamps on the walls
            for (int s = -1; s <= 1; s += 2)
            {
                // For s = -1 and 1 the lamps sit at a quarter of the depth on both side walls. The
                // third call puts them on the front wall at ±(w/4+1.2), which for w = 16 is ±5.2,
                // inside the front pieces.
                TB(o, side, -w / 2, 1.8f, s * d / 4, 1f, 1.3f, 1.6f, C("8a8478"), false, true);
                TB(o, side, w / 2, 1.8f, s * d / 4, 1f, 1.3f, 1.6f, C("8a8478"), false, true);
                TB(o, side, s * w / 4 + s * 1.2f, 1.8f, d / 2, 1.6f, 1.3f, 1f, C("8a8478"), false, true);
            }
            // sign over the door and lanterns either side of the doorway
            float hy = Mathf.Min(lintel + 0.35f, h - 1.05f);
            // hy lifts the sign 0.35 above the lintel but never above h-1.05, so the 1-high board
            // stays under the wall top. A lintel of 3.4 gives 3.75, while 4.3 would give 4.65 and
            // is clamped to 4.55.
            TB(o, side, 0, hy, d / 2 + 0.55f, 4.4f, 1f, 0.2f, C("8a8478"), false, false);   // sign board
            TB(o, side, 0, hy + 0.2f, d / 2 + 0.68f, 3.6f, 0.55f, 0.08f, C("2a2228"), false, true); // lit sign face
            TB(o, side, -(door / 2 + 0.7f), 2.6f, d / 2 + 0.6f, 0.4f, 0.6f, 0.4f, C("ff5a6a"), false, true); // lanterns
            TB(o, side, (door / 2 + 0.7f), 2.6f, d / 2 + 0.6f, 0.4f, 0.6f, 0.4f, C("ff5a6a"), false, true);
            // seats and table along the back wall: a tall bar counter under running wares, three round tables
            float backZ = -d / 2 + 3.4f;
            // The counter stands 3.4 in from the back wall and is 0.55 of the width. The shelves
            // 0.9 from the back leave the strip that behindCounter uses further down.
            TB(o, side, 0, 0, backZ, w * 0.55f, 1.1f, 1f, C("7a5236"), true, false);
            TB(o, side, 0, 1.1f, backZ, w * 0.55f + 0.2f, 0.12f, 1.2f, C("8a6040"), false, false); // counter top
            TB(o, side, 0, 0, -d / 2 + 0.9f, w * 0.6f, 3f, 0.8f, woodD, true, false);        // shelves behind it
            string[] bottles = { "5cff9a", "ff5a6a", "8a6bff", "ffd23f", "63e6ff" };
            for (int i = 0; i < 12; i++)
            {
                // The 12 bottles are spread evenly from -0.27w to +0.27w in 11 gaps, so i = 11
                // lands exactly on +0.27w. Their colours cycle through the five in bottles.
                float bx = -w * 0.27f + i * (w * 0.54f / 11f);
                // Even and odd bottles alternate between heights 1.4 and 2.3, giving two rows on
                // the shelves.
                TB(o, side, bx, 1.4f + (i % 2) * 0.9f, -d / 2 + 1.35f, 0.25f, 0.5f, 0.25f,
                    C(bottles[i % bottles.Length]), false, true);
            }
            // The two round tables sit in the back corners, 1.6 in from the side and back walls.
            foreach (float tx in new float[] { -w / 2 + 1.6f, w / 2 - 1.6f }) // snug round tables at the back
            {
                TB(o, side, tx, 0, -d / 2 + 1.6f, 1.3f, 1.4f, 1.3f, C("8a6040"), true, false);
                TB(o, side, tx, 0.35f, -d / 2 + 1.6f, 1.4f, 0.12f, 1.4f, C("3a3440"), false, false);
                TB(o, side, tx, 0.95f, -d / 2 + 1.6f, 1.4f, 0.12f, 1.4f, C("3a3440"), false, false);
                TB(o, side, tx, 1.4f, -d / 2 + 1.6f, 1.2f, 1.2f, 1.2f, C("8a6040"), false, false); // candle centerpiece
            }
            // stools facing the counter
            int nStools = Mathf.Max(3, Mathf.RoundToInt(w * 0.55f / 2.2f));
            // nStools is w/4 rounded, but at least 3. For w = 16 that gives 4 stools at x = -4,
            // -1.33, 1.33 and 4, spread over the middle half of the width 1.5 in front of the
            // counter.
            for (int i = 0; i < nStools; i++)
            {
                float sx = -w * 0.25f + i * (w * 0.5f / Mathf.Max(1, nStools - 1));
                float sz = backZ + 1.5f;
                TB(o, side, sx, 0, sz, 0.25f, 0.5f, 0.25f, woodD, false, false);            // stool leg
                TB(o, side, sx, 0.45f, sz, 0.7f, 0.12f, 0.7f, C("c0453c"), false, false);    // cushion
                // Each stool registers a seat at its own position with a fixed yaw of 180 through
                // TYaw and a sitting height of 0.5.
                seats.Add(new Seat
                {
                    pos = TP(o, side, sx, sz),
                    yaw = TYaw(side, 180), height = 0.5f, label = "Sentar no balcão"
                });
            }
            // tables: one or two rows of two, each with a low seat on all four of its sides
            // and a goblet, a die and a candle set out
            float tz0 = backZ + 4.6f;
            // Rooms deeper than 15 get a second row of tables, 4.8 further toward the door than
            // the first row at backZ+4.6.
            int nRows = d > 15f ? 2 : 1;
            // Rooms wider than 20 push the two table columns 1 further out from w/4.
            float[] tableXs = w > 20f ? new float[] { -w / 4 - 1f, w / 4 + 1f } : new float[] { -w / 4, w / 4 };
            for (int row = 0; row < nRows; row++)
            {
                foreach (float tx in tableXs)
                {
                    float tz = tz0 + row * 4.8f;
                    TB(o, side, tx, 0, tz, 0.5f, 0.85f, 0.5f, woodD);                 // pedestal
                    TB(o, side, tx, 0.85f, tz, 2.0f, 0.15f, 2.0f, C("8a6040"));         // round tabletop
                    TB(o, side, tx + 0.3f, 1.0f, tz - 0.2f, 0.22f, 0.3f, 0.22f, C("5cff9a"), false, false); // goblet
                    TB(o, side, tx - 0.4f, 1.0f, tz + 0.3f, 0.3f, 0.12f, 0.3f, C("f0d090"), false, false);  // die
                    TB(o, side, tx, 1.0f, tz, 0.15f, 0.35f, 0.15f, C("ffe8a0"), false, true);        // candle nub
                    // Each triple is a local x offset, a local z offset and the yaw handed to
                    // TYaw, putting one seat 1.7 from the table centre on each of its four sides.
                    float[][] offs = { new[] { 1.7f, 0f, 270f }, new[] { -1.7f, 0f, 90f }, new[] { 0f, 1.7f, 180f }, new[] { 0f, -1.7f, 0f } };
                    foreach (var off in offs)
                    {
                        float sx = tx + off[0], sz = tz + off[1];
                        TB(o, side, sx, 0, sz, 0.75f, 0.5f, 0.75f, wood, false, false);                      // seat cube
                        // The back is offset 0.32 along the same axis as the seat's offset, so it
                        // lands on the far side from the table. For the seat at (+1.7, 0) the back
                        // goes to x+0.32 and is thin in x but a full 0.75 in z.
                        float bx = off[0] != 0 ? Mathf.Sign(off[0]) * 0.32f : 0f;
                        float bz = off[1] != 0 ? Mathf.Sign(off[1]) * 0.32f : 0f;
                        TB(o, side, sx + bx, 0.5f, sz + bz,  // seat back, on the side away from the table
                            off[0] != 0 ? 0.12f : 0.75f, 0.8f, off[1] != 0 ? 0.12f : 0.75f, woodD, false, false);
                        // Every table adds four seats, so a tavern registers nStools + nRows × 2 ×
                        // 4 seats in all.
                        seats.Add(new Seat
                        {
                            pos = TP(o, side, sx, sz),
                            yaw = TYaw(side, off[2]), height = 0.5f, label = "Sentar à mesa"
                        });
                    }
                }
            }
            // the hearth: a stone chimney breast against the side wall with the fire in a recess at its foot
            float hsx = -w / 2 + 1.0f;
            float hsz = d > 15f ? 3.5f : 1.5f;   // deeper rooms set the hearth further forward
            // hsx sets the hearth 1 in from the -x side wall. The chimney stack further down
            // reuses hsx and hsz so it rises straight above it.
            TB(o, side, hsx, 0, hsz, 1.4f, 3.4f, 3.2f, C("8a8478"), true, false); // chimney breast of rough stone
            TB(o, side, hsx + 0.45f, 0.3f, hsz, 0.6f, 1.0f, 1.8f, C("2a2228"), false, true); // the fire, in a dark recess
            TB(o, side, hsx + 0.5f, 0.3f, hsz, 0.5f, 0.5f, 1.2f, C("ffb060"), false, true);
            // firePos sits 0.8 off the hearth toward the room and 0.8 up. It is stored in info and
            // also anchors the fire light.
            info.firePos = TP(o, side, hsx + 0.8f, hsz) + Vector3.up * 0.8f;
            { var lg = new GameObject("FireLight"); lg.transform.SetParent(skyRoot, false);
              lg.transform.position = info.firePos + Vector3.up * 0.6f;
              var lt = lg.AddComponent<Light>(); lt.type = LightType.Point;
              lt.color = C("ffb060"); lt.range = 14f; lt.intensity = 1.5f; }
            // notice board beside the door with two pinned sheets
            TB(o, side, -door / 2 - 2.2f, 1.2f, d / 2 - 0.5f, 2f, 1.4f, 0.15f, C("a87a50"), false, false); // oak frame
            TB(o, side, -door / 2 - 2.6f, 1.5f, d / 2 - 0.58f, 0.6f, 0.7f, 0.05f, C("f8f4ec"), false, false);    // a pinned sheet
            TB(o, side, -door / 2 - 1.8f, 1.4f, d / 2 - 0.58f, 0.5f, 0.6f, 0.05f, C("ffe8a0"), false, false);
            // The interaction point sits 1.4 inside the front wall in front of the board, and the
            // player gets the prompt within radius 1.8 of it.
            var board = TP(o, side, -door / 2 - 2.2f, d / 2 - 1.4f);
            interactables.Add(new Interactable { pos = board, radius = 1.8f, prompt = "Ler o quadro de avisos", use = OpenNoticeBoard });
            // stepped roof, chimney stack and cowl
            var roofBoxes = new List<WorldGen.Box>();
            // Each offset is added to d to give a slab's depth, and each slab sits 0.7 higher than
            // the last. For d = 12 the depths are 13.6, 12, 9.4, 6.8, 4.2 and 1.6, then -1 falls
            // under 1.2 and stops the loop, leaving six slabs.
            float[] slabs = { 1.6f, 0f, -2.6f, -5.2f, -7.8f, -10.4f, -13f };
            for (int i = 0; i < slabs.Length; i++)
            {
                float sd = d + slabs[i];
                if (sd < 1.2f) break;
                // The first slab overhangs the walls by 0.8 on each side and the rest by 0.5. Odd
                // slabs are lightened 12% toward white to show the steps.
                TB(o, side, 0, h + i * 0.7f, 0, w + 1.6f - (i == 0 ? 0 : 0.6f), 0.7f, sd, i % 2 == 0 ? roofCol : Color.Lerp(roofCol, Color.white, 0.12f), false, false, roofBoxes);
            }
            // The stack starts at the wall top h, so it rises out of the roof rather than the
            // room, and the cowl caps it at h+6.
            TB(o, side, hsx, h, hsz, 1.2f, 6f, 1.2f, C("8a8478"), false, false, roofBoxes); // chimney stack
            TB(o, side, hsx, h + 6f, hsz, 1.5f, 0.3f, 1.5f, C("5a5450"), false, false, roofBoxes);  // cowl
            // info.roof holds the roof boxes, stack and cowl together as one object, built with
            // the lit and glow materials.
            info.roof = WorldGen.BuildBoxMesh(skyRoot, "Roof_" + name, roofBoxes,
                gen.LitMat, gen.GlowMat, false, false);
            // area rect (world XZ)
            var c1 = TP(o, side, -w / 2 + 0.4f, -d / 2 + 0.4f);
            var c2 = TP(o, side, w / 2 - 0.4f, d / 2 - 0.4f);
            // The inset corners are converted to world XZ and sorted with min and max, because the
            // side transform can swap or flip their order.
            info.area = Rect.MinMaxRect(Mathf.Min(c1.x, c2.x), Mathf.Min(c1.z, c2.z), Mathf.Max(c1.x, c2.x), Mathf.Max(c1.z, c2.z));
            // Each call appends exactly one entry to each of taverns, tavernSpots and tavernYaw,
            // so the entries it adds share one index.
            taverns.Add(info);
            // behindCounter lies between the shelves and the counter, and byDoor lies just inside
            // the front wall toward the +x side.
            Vector3 behindCounter = TP(o, side, 0, -d / 2 + 2.15f);
            Vector3 byDoor = TP(o, side, w / 2 - 2.2f, d / 2 - 2.6f);
            tavernSpots.Add(new KeyValuePair<Vector3, Vector3>(behindCounter, byDoor));
            tavernYaw.Add(TYaw(side, 0));
            return info;
        }

        /// <summary>
        /// Places the market stalls, then the forge with its light, then the clock, its stands and
        /// the bazaar, all at fixed coordinates.
        /// </summary>
        void BuildMarket()
        {
            string[] awn = { "c0453c", "2f8a7a", "d9b75a", "3d6fb5", "8a4fb0", "e07a3a" };
            int c = 0;
            // x takes 46, 55, … 100 for seven columns, and each column gets a stall on both sides
            // of z = 0, giving 14 stalls.
            for (float x = 46; x <= 100; x += 9)
                for (int side = -1; side <= 1; side += 2)
                {
                    float z = side * 9.5f;
                    // c counts stalls, so awning colours cycle through the six in awn stall by
                    // stall.
                    Color aw = C(awn[c % awn.Length]);
                    // stall: posts, a counter, a striped awning and wares
                    foreach (var off in new[] { new Vector2(-1.8f, -1.4f), new Vector2(1.8f, -1.4f), new Vector2(-1.8f, 1.4f), new Vector2(1.8f, 1.4f) })
                        SB(x + off.x, 0, z + off.y, 0.25f, 3.0f, 0.25f, C("8a6040"));
                    // The counter is moved 0.6 toward z = 0, the aisle side, for both rows.
                    SB(x, 0, z - side * 0.6f, 3.8f, 1f, 1.2f, C("a87a50"));
                    // Five layers, each 0.18 higher and narrower, stack into a peaked awning
                    // striped in the stall colour and white.
                    for (int r = 0; r < 5; r++) // striped awning
                        SB(x, 3.0f + r * 0.18f, z, 4.6f - r * 0.5f, 0.18f, 3.4f - r * 0.3f, r % 2 == 0 ? aw : Color.white, false, false);
                    // The ware colours use indices c+2 to c+5 mod 6, so none of the four wares on
                    // a stall ever matches its awning colour.
                    for (int j = 0; j < 4; j++) // wares
                        SB(x - 1.3f + j * 0.85f, 1f, z - side * 0.6f, 0.45f, 0.4f, 0.45f, C(awn[(c + j + 2) % awn.Length]), false, j % 2 == 0);
                    c++;
                }
            // the forge and the clock
            {
                float fx = 66f, fz = -16f;
                SB(fx, 0, fz, 7f, 0.3f, 5f, C("8a8478"), true, false);            // stone plinth
                SB(fx - 2f, 0.3f, fz - 1f, 2.2f, 2.6f, 2f, C("6a6460"));           // forge block
                SB(fx - 2f, 0.9f, fz, 1.2f, 1.0f, 0.3f, C("ff5a6a"), false, true); // the fire
                SB(fx - 2f, 2.9f, fz - 1f, 0.8f, 3.4f, 0.8f, C("5a5450"), false, false); // flue
                SB(fx + 1.5f, 0.3f, fz, 1.0f, 0.8f, 0.7f, C("3a3440"), true, false); // anvil
                SB(fx + 1.5f, 1.1f, fz, 1.6f, 0.3f, 0.6f, C("2a2228"), false, false);
                var fl = new GameObject("ForgeLight"); fl.transform.SetParent(skyRoot, false);
                // The light's height is given as SkyY plus 1.5, the same base height that the nav
                // nodes are placed at.
                fl.transform.position = new Vector3(fx - 2f, SkyY + 1.5f, fz + 0.8f);
                var lt = fl.AddComponent<Light>(); lt.type = LightType.Point; lt.color = C("ff9a40"); lt.range = 10f; lt.intensity = 1.4f;
                var ck = new Vector3(42, 0, -24);
                SB(ck.x, 0, ck.z, 9f, 0.3f, 7f, C("f8f4ec"), true, false);        // clock tower foot
                foreach (var o in new[] { new Vector2(-4, -3), new Vector2(4, -3), new Vector2(-4, 3), new Vector2(4, 3) })
                    SB(ck.x + o.x, 0.3f, ck.z + o.y, 0.4f, 3.6f, 0.4f, C("d9b75a"));
                // Four layers shrink by 1.2 by 1.0 each to step the canopy, alternating gold and
                // white, on top of the four 3.6-high posts.
                for (int r = 0; r < 4; r++)
                    SB(ck.x, 3.9f + r * 0.2f, ck.z, 9.6f - r * 1.2f, 0.2f, 7.6f - r * 1.0f, r % 2 == 0 ? C("d9b75a") : Color.white, false, false);
                SB(ck.x - 3f, 0.3f, ck.z - 2.6f, 1.6f, 2.6f, 0.25f, C("d9b75a"), true, false);   // frame
                SB(ck.x - 3f, 0.5f, ck.z - 2.45f, 1.2f, 2.2f, 0.06f, C("bfe8ff"), false, true);  // face
                // three coloured stands on posts by the clock, and a stone block
                {
                    // The three stands sit 1.6 apart in front of the clock face, each a base, a
                    // post, a coloured body and a white top.
                    var cols = new[] { "b46bff", "3a7bd5", "ff8cc6" };
                    for (int i = 0; i < 3; i++)
                    {
                        float x = ck.x - 0.5f + i * 1.6f, z = ck.z - 2.4f;
                        SB(x, 0.3f, z, 0.5f, 0.15f, 0.5f, C("8a6040"), false, false);
                        SB(x, 0.45f, z, 0.12f, 0.9f, 0.12f, C("8a6040"), false, false);
                        SB(x, 1.3f, z, 0.55f, 0.6f, 0.32f, C(cols[i]), false, false);
                        SB(x, 1.95f, z, 0.3f, 0.3f, 0.3f, C("ffffff"), false, false);
                    }
                    SB(ck.x + 3.2f, 0.3f, ck.z + 1.5f, 1.4f, 1.0f, 1.0f, C("8a8478"), true, false);

                    // elf bazaar: a table of goods and a firework launcher
                    {
                        // The bazaar table has three glowing goods on it and a launcher block
                        // beside it at x+2.6.
                        var bz = new Vector3(84, 0, 16);
                        SB(bz.x, 0, bz.z, 4f, 1.0f, 1.4f, C("8a6040"), true, false);          // table
                        SB(bz.x - 1f, 1, bz.z, 0.5f, 0.7f, 0.5f, C("f8f4ec"), false, true); // hat
                        SB(bz.x, 1, bz.z, 0.4f, 0.9f, 0.4f, C("3fd6a4"), false, true);       // acid vial
                        SB(bz.x + 1.1f, 1, bz.z, 0.6f, 0.5f, 0.6f, C("b46bff"), false, true);// candy bag
                        SB(bz.x + 2.6f, 0, bz.z, 1.4f, 1.0f, 1.4f, C("3a3440"), true, false); // firework launcher
                        SB(bz.x + 2.6f, 1, bz.z, 1.0f, 0.3f, 1.0f, C("63e6ff"), false, true);
                        BuildHatStand();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a walk graph at height SkyY: an inner ring, an outer ring with one gap, and four
        /// straight spokes, stored as navNodes with one adjacency list per node in navEdges.
        /// </summary>
        void BuildSkyNav()
        {
            // Clearing first keeps the index that AddNode returns equal to the node's index in
            // edges, which starts empty too.
            navNodes.Clear();
            var edges = new List<List<int>>();
            int AddNode(Vector3 p)
            {
                navNodes.Add(p);
                edges.Add(new List<int>());
                return navNodes.Count - 1;
            }
            // Every link is added in both directions, so the graph is undirected.
            void Link(int a, int b)
            {
                edges[a].Add(b);
                edges[b].Add(a);
            }
            // ring of pillars at radius 17.5
            int n = 16;
            var ringIdx = new int[n];
            for (int i = 0; i < n; i++)
            {
                // The 16 inner nodes are 22.5° apart at radius 17.5, so ring index 4q lies at q ×
                // 90°.
                float a = (float)i / n * Mathf.PI * 2;
                ringIdx[i] = AddNode(new Vector3(Mathf.Cos(a) * 17.5f, SkyY, Mathf.Sin(a) * 17.5f));
            }
            // The modulo joins node 15 back to node 0 and closes the ring.
            for (int i = 0; i < n; i++) Link(ringIdx[i], ringIdx[(i + 1) % n]);
            // outer ring of 32 at radius 60
            int outer = 32;
            var outerIdx = new int[outer];
            for (int i = 0; i < outer; i++)
            {
                // The outer nodes are 11.25° apart. Indices 5 to 11 (56.25° to 123.75°) fall
                // strictly inside the 55–125 gap and are marked -1, leaving 25 nodes.
                float a = i * 360f / outer * Mathf.Deg2Rad;
                // leave a gap between 55 and 125 degrees
                if (i * 360f / outer > 55 && i * 360f / outer < 125)
                {
                    outerIdx[i] = -1; continue;
                }
                outerIdx[i] = AddNode(new Vector3(Mathf.Cos(a) * 60f, SkyY, Mathf.Sin(a) * 60f));
            }
            // Pairs touching a -1 are skipped, so the outer ring is an open arc from index 12
            // round to index 4.
            for (int i = 0; i < outer; i++)
            {
                int a = outerIdx[i], b = outerIdx[(i + 1) % outer];
                if (a >= 0 && b >= 0) Link(a, b);
            }
            // four spokes out from the pillar ring, joined to the outer ring where they cross it
            var spokeEnds = new[] { 108f, 44f, 64, 108 };
            // The directions match ring angles 0°, 90°, 180° and 270° in XZ, so each spoke starts
            // from the inner node it leaves.
            var bridgeDirs = new[] { new Vector2(1, 0), new Vector2(0, 1), new Vector2(-1, 0), new Vector2(0, -1) };
            for (int q = 0; q < 4; q++)
            {
                int prev = ringIdx[q * 4];
                // Nodes are placed every 10 from t = 30 up to spokeEnds. That gives spokes of 8,
                // 2, 4 and 8 nodes, for 63 nodes in the graph.
                for (float t = 30; t <= spokeEnds[q]; t += 10f)
                {
                    var pt = bridgeDirs[q] * t;
                    // Spoke nodes are shifted 1.5 in both x and z off the exact axis.
                    int cur = AddNode(new Vector3(pt.x + 1.5f, SkyY, pt.y + 1.5f));
                    Link(prev, cur); prev = cur;
                    // At t = 60 a spoke meets outer index 8q, which is at the same angle. Spokes
                    // 0, 2 and 3 join there. Spoke 1 stops at 40, and its outer node at 90° lies
                    // in the gap anyway.
                    if (Mathf.Abs(t - 60) < 0.1f && outerIdx[q * 8] >= 0) Link(cur, outerIdx[q * 8]);
                }
            }
            // navEdges[i] lists the neighbours of navNodes[i].
            navEdges = edges.ToArray();
        }

        // ===================================================================== CITIZENS

        CharacterLook RandomElfLook(System.Random r)
        {
            // Every pick draws from r in a fixed order, so a given r state always produces the
            // same look.
            string[] hair = { "f2ecdc", "e8edf5", "f2d16b", "d9b75a", "c8d8f0", "8b5a35", "2b2233", "ff8cc6", "3fd6a4" };
            string[] skin = { "ffe0c7", "f5c9a3", "dca27a", "a86f4c", "f8e0d0" };
            string[] outfit = { "f8f4ec", "2f8a7a", "3d6fb5", "d9b75a", "7a6ab8", "c0453c", "4aa88a", "e6dfcf" };
            string[] eyes = { "3fb6ff", "5cff9a", "ffd23f", "b46bff", "63e6ff", "8b5a35" };
            var look = new CharacterLook();
            // gender is 0 or 1, since the upper bound of Next is exclusive.
            look.gender = r.Next(0, 2);
            look.hairStyle = r.Next(0, CharacterLook.HairStyleNames.Length);
            look.eyeStyle = r.Next(0, CharacterLook.EyeStyleNames.Length);
            // Style 0 appears twice in the table, so it comes up twice as often as each of the
            // others.
            look.outfitStyle = new[] { 0, 2, 3, 5, 8, 4, 0, 6 }[r.Next(8)];
            look.hairO = C(hair[r.Next(hair.Length)]);
            look.skinO = C(skin[r.Next(skin.Length)]);
            look.eyeO = C(eyes[r.Next(eyes.Length)]);
            look.outfitO = C(outfit[r.Next(outfit.Length)]);
            look.accentO = C(r.NextDouble() < 0.5 ? "d9b75a" : "f8f4ec");
            // Accessory 4 has a 0.4 chance. Otherwise a second draw gives 0.3 for one of 6, 8, 9
            // or 11 (0.045 each), and the rest, 0.42, is split over 0, 1 and 2 (0.14 each). The
            // branch uses one to three values from r, which shifts every later draw.
            look.accessory = r.NextDouble() < 0.4 ? 4
                : r.NextDouble() < 0.3 ? new[] { 6, 8, 9, 11 }[r.Next(4)]
                : r.Next(0, 3);
            return look;
        }

        Citizen SpawnCitizen(Vector3 pos, float yaw, bool seated, bool drinker, string[] lines)
        {
            // Names are drawn independently, so two citizens can share a name and a GameObject
            // name.
            string citizenName = CitizenNames[srng.Next(CitizenNames.Length)];
            var go = new GameObject("Citizen_" + citizenName);
            go.transform.SetParent(skyRoot, false);
            // The parent is set first with worldPositionStays false, and then pos is applied as a
            // world position.
            go.transform.position = pos;
            var cit = go.AddComponent<Citizen>();
            cit.citizenName = citizenName;
            cit.model = VoxelFactory.BuildCharacter(go.transform, RandomElfLook(srng), Gui.Accent);
            // The yaw turns the model's root, not the citizen's own transform.
            cit.model.root.rotation = Quaternion.Euler(0, yaw, 0);
            cit.seated = seated;
            cit.drinker = drinker;
            cit.lines = lines;
            // Speed falls in [1.8, 2.6). It is drawn after the name and look, so all three come
            // from consecutive srng values.
            cit.speed = 1.8f + (float)srng.NextDouble() * 0.8f;
            citizens.Add(cit);
            return cit;
        }
    }
}
