/*
 * Builds sky landmarks out of boxes: tiered tree decorations, a descent circle with spinning
 * vortex rings, torches, halo, beam, light and an interactable, a library tower whose upper boxes
 * become a separate roof mesh, a training yard, and a colosseum with seats and a gated wall.
 * UpdateDescentFx is meant to run every frame and throttles itself with the portalFxT timer to
 * spawn motes near SkyDescend. TB, TP and TYaw share one mapping that turns a local layout (lx
 * sideways, lz outward) into world space for one of four facings around an origin, so boxes,
 * points and yaws built with them stay aligned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Stacks a trunk and two canopy layers, each starting at the previous top (trunk 0 to
        /// 3.5s, canopy 3.5s to 4.9s, crown above). For a non-negative seed the two layers always
        /// take different colours, e.g. seed 4 gives cols[1] then cols[2].
        /// </summary>
        private void ElvenTreeDeco(float x, float y0, float z, float s, int seed)
        {
            string[] cols = { "a8e0c0", "f0d880", "ffc8e0" };
            SB(x, y0, z, 0.8f * s, 3.5f * s, 0.8f * s, C("6b4a2e"), false, false);
            SB(x, y0 + 3.5f * s, z, 4f * s, 1.4f * s, 4f * s, C(cols[seed % 3]), false, false);
            SB(x, y0 + 4.9f * s, z, 2.4f * s, 1.2f * s, 2.4f * s, C(cols[(seed + 1) % 3]), false, false);
        }

        private void BuildDescentCircle()
        {
            Vector3 o = SkyDescend;
            // rune disk on the firmament
            for (float z = -7.5f; z <= 7.5f; z += 1.5f)
            for (float x = -7.5f; x <= 7.5f; x += 1.5f)
            {
                // An 11 by 11 grid of 1.5 cells from -7.5 to 7.5; cells whose centre lies beyond
                // 7.6 are skipped, leaving a disc.
                float d = Mathf.Sqrt(x * x + z * z);
                if (d > 7.6f) continue;
                // Checkerboard by parity of the cell indices; a negative odd sum gives -1 in C#,
                // which is still not 0, so it correctly stays light (x=-1.5, z=0 gives -1).
                bool dark = (Mathf.FloorToInt(x / 1.5f) + Mathf.FloorToInt(z / 1.5f)) % 2 == 0;
                SB(o.x + x, 0f, o.z + z, 1.5f, 0.25f, 1.5f, C(dark ? "2b3060" : "ece6d8"));
                // Cells within 5.3 get a second layer on top, so the middle is raised 0.25.
                if (d < 5.3f) SB(o.x + x, 0.25f, o.z + z, 1.5f, 0.25f, 1.5f, C(dark ? "5e6ca8" : "f4eee2"));
            }
            // The gold rings sit just outside the disc edge (7.6) and the raised layer edge (5.3),
            // the second one at the raised height.
            RingBoxes(o.x, o.z, 7.9f, 48, 0.9f, 0f, 0.32f, C("d9b75a"), false, false);
            RingBoxes(o.x, o.z, 5.5f, 36, 0.7f, 0.25f, 0.32f, C("d9b75a"), false, false);
            for (float z = -4.2f; z <= 4.2f; z += 0.7f)
            for (float x = -4.2f; x <= 4.2f; x += 0.7f)
            {
                float d = Mathf.Sqrt(z * z + x * x);
                if (d > 4.3f) continue;
                // Tiles fade from gold at the centre to ivory at radius 4.3, laid at 0.5, the top
                // of the two 0.25 layers.
                Color st = Color.Lerp(C("d9b75a"), C("f8f4ec"), Mathf.Clamp01(d / 4.3f));
                SB(o.x + x, 0.5f, o.z + z, 0.72f, 0.03f, 0.72f, st, false, true);
            }
            // swirling vortex marks the way down
            var vortex = VoxelFactory.Pivot(skyRoot, o + new Vector3(0f, 0.56f, 0f), "DescentVortex");
            // Places n cubes evenly round a circle, alternating the two colours, on their own
            // pivot so the Spinner turns the whole ring.
            void VortexRing(float r, int n, float size, string col, string emis, float spin, float y)
            {
                var ring = VoxelFactory.Pivot(vortex, new Vector3(0f, y, 0f), "VortexRing");
                for (int i = 0; i < n; i++)
                {
                    float an = i / (float)n * Mathf.PI * 2f;
                    VoxelFactory.Cube(ring, new Vector3(Mathf.Cos(an) * r, 0f, Mathf.Sin(an) * r),
                        new Vector3(size, size, size), C(i % 2 == 0 ? col : emis), true, false, false, "v");
                }
                ring.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, spin, 0f);
            }
            // Radii shrink inward, spin alternates direction and grows faster, and each ring is
            // lifted 0.01 above the last.
            VortexRing(4.2f, 64, 0.2f, "4ab8e0", "e8fcff", 28f, 0.01f);
            VortexRing(3.3f, 48, 0.16f, "8a6ad8", "e0c8ff", -40f, 0.02f);
            VortexRing(2.3f, 34, 0.14f, "63c8ee", "ffffff", 60f, 0.03f);
            var arms = VoxelFactory.Pivot(vortex, new Vector3(0f, 0.04f, 0f), "Arms");
            // Four spiral arms 90 degrees apart; each step adds 0.33 radius and 0.32 radians, so
            // cube 11 sits at radius 4.13 and shrinks from 0.14 to 0.074 wide while its colour
            // shifts.
            for (int a = 0; a < 4; a++)
            for (int i = 0; i < 12; i++)
            {
                float r = 0.5f + i * 0.33f;
                float an = a * Mathf.PI / 2f + i * 0.32f;
                VoxelFactory.Cube(arms, new Vector3(Mathf.Cos(an) * r, 0f, Mathf.Sin(an) * r),
                    new Vector3(0.14f - i * 0.006f, 0.04f, 0.14f - i * 0.006f),
                    Color.Lerp(C("63c8ee"), C("e8d8ff"), i / 11f), true, false, false, "v");
            }
            arms.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, -110f, 0f);

            // firmament torches marking the descent approach
            for (int t = 0; t < 6; t++)
            {
                // Six torches at 30, 90 ... 330 degrees on radius 6.6, between the 5.5 and 7.9
                // gold rings.
                float an = (t * 60f + 30f) * Mathf.Deg2Rad;
                float tx = o.x + Mathf.Cos(an) * 6.6f, tz = o.z + Mathf.Sin(an) * 6.6f;
                SB(tx, 0.25f, tz, 1.3f, 0.5f, 1.3f, C("6f7490"));
                SB(tx, 0.75f, tz, 0.85f, 4.2f, 0.85f, C("f8f4ec"));
                SB(tx, 0.75f, tz, 0.95f, 0.25f, 0.95f, C("d9b75a"), false, false);
                SB(tx, 4.95f, tz, 1.15f, 0.3f, 1.15f, C("d9b75a"), false, false);
                SB(tx, 2.6f, tz, 0.9f, 0.14f, 0.9f, C("63e6ff"), false, true);
                // This pivot's height is given from SkyY directly rather than relative like the SB
                // heights.
                var tower = VoxelFactory.Pivot(skyRoot, new Vector3(tx, SkyY + 6.3f, tz), "PortalCrystal");
                var pennant = VoxelFactory.Cube(tower, Vector3.zero, new Vector3(0.22f, 0.44f, 0.22f),
                    C(t % 2 == 0 ? "8af0ff" : "c8a8ff"), true, false, true, "v");
                for (int u = 0; u < 3; u++)
                {
                    float un = u / 3f * Mathf.PI * 2f;
                    VoxelFactory.Cube(tower, new Vector3(Mathf.Cos(un) * 0.36f, 0f, Mathf.Sin(un) * 0.36f),
                        Vector3.one * 0.07f, C("e8d8ff"), true, false, false, "v");
                }
                // Turning the pennant 45 degrees shows it as a diamond.
                pennant.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                var tsp = tower.gameObject.AddComponent<Spinner>();
                tsp.speed = new Vector3(0f, 70f, 0f);
                tsp.bobAmount = 0.3f;
                // Each torch bobs at a slightly different speed, so the crystals drift out of
                // step.
                tsp.bobSpeed = 1.2f + t * 0.15f;
            }
            // Descent halo: cast rim crystals
            var halo = VoxelFactory.Pivot(skyRoot, o + new Vector3(0f, 8.5f, 0f), "PortalHalo");
            // 28 rim crystals on radius 3.6, alternating pale blue and gold.
            for (int i = 0; i < 28; i++)
            {
                float an = i / 28f * Mathf.PI * 2f;
                VoxelFactory.Cube(halo, new Vector3(Mathf.Cos(an) * 3.6f, 0f, Mathf.Sin(an) * 3.6f),
                    new Vector3(0.12f, 0.06f, 0.12f), C(i % 2 == 0 ? "bff6ff" : "d9b75a"), true, false, false, "v");
            }
            var hsp = halo.gameObject.AddComponent<Spinner>();
            hsp.speed = new Vector3(0f, -30f, 0f);
            hsp.bobAmount = 0.4f;
            hsp.bobSpeed = 0.7f;
            // Descent pillar: a beam of cast light descends to the disk
            ShrineBeam.Create(skyRoot, o + new Vector3(0f, 0.3f, 0f), true, 40f, C("63c8ee"), 0.4f);
            var pl = new GameObject("PortalLight");
            pl.transform.SetParent(skyRoot, false);
            pl.transform.position = o + new Vector3(0f, 3f, 0f);
            Light vL = pl.AddComponent<Light>(); vL.type = LightType.Point; vL.color = C("8af0ff"); vL.range = 16f; vL.intensity = 1.4f;
            // Standing within 5 of the circle centre offers the prompt, and using it calls
            // GoSky(false).
            interactables.Add(new Interactable
            {
                pos = o,
                radius = 5f,
                prompt = "Descer para Drazyg",
                use = () => GoSky(false)
            });
        }

        /// <summary>Rising mote particles around the descent circle.</summary>
        private void UpdateDescentFx(Vector3 pp)
        {
            // The timer keeps counting down while the player is far away, so motes start at once
            // on approach.
            portalFxT -= Time.deltaTime;
            // Compares squared distance with 60*60 to avoid a square root; nothing spawns beyond
            // 60 units.
            if (portalFxT > 0f || (pp - SkyDescend).sqrMagnitude > 60f * 60f) return;
            // Resetting to 0.06 caps spawning at roughly 16 bursts a second.
            portalFxT = 0.06f;
            using (NetSync.Local())
            {
                float ang = UnityEngine.Random.value * Mathf.PI * 2f;
                // Spawns on a 4.4 ring; velocity aims at a point 0.6 above the centre scaled by
                // 0.9, plus a tangential push of 3, so motes spiral inward.
                Vector3 spawn = SkyDescend + new Vector3(Mathf.Cos(ang) * 4.4f, 0.7f, Mathf.Sin(ang) * 4.4f);
                Vector3 tan = new Vector3(-Mathf.Sin(ang), 0f, Mathf.Cos(ang));
                Fx.Mote(spawn, (SkyDescend + Vector3.up * 0.6f - spawn) * 0.9f + tan * 3f, Color.white, C("63e6ff"), 0.12f, 1.0f, 0f);
                // Half the bursts also add a mote near the centre rising at 3 to 6 upward.
                if (UnityEngine.Random.value < 0.5f)
                {
                    Vector2 c = UnityEngine.Random.insideUnitCircle * 0.7f;
                    Fx.Mote(SkyDescend + new Vector3(c.x, 0.8f, c.y), Vector3.up * (3f + UnityEngine.Random.value * 3f),
                        Color.white, C("8cdcff"), 0.1f, 1.6f, -0.5f);
                }
            }
        }

        private void BuildLibrary()
        {
            float lx = -30f, lz = -40f;
            SB(lx, 0f, lz, 9f, 0.4f, 9f, C("f8f4ec"));
            // ivory columns
            for (int i = 0; i < 20; i++)
            {
                float an = i / 20f * Mathf.PI * 2f;
                // Columns at 0, 18 and 342 degrees are within 20 of 0 and are skipped, leaving 17
                // columns and an opening on the +x side.
                if (Mathf.Abs(Mathf.DeltaAngle(i * 18f, 0f)) < 20f) continue;
                SB(lx + Mathf.Cos(an) * 3.8f, 0.4f, lz + Mathf.Sin(an) * 3.8f, 1.5f, 12f, 1.5f, i % 2 == 0 ? C("f8f4ec") : C("ece6d8"));
            }
            // These boxes are collected into one list and built into a single roof mesh for the
            // tavern entry instead of being placed one by one.
            var ladd = new List<WorldGen.Box>();
            // SBList takes glow before collide, so false, true here means solid and unlit; the tip
            // at 19 is the only glowing piece. Layers stack from 12.4, the column tops, up to 20.
            SBList(ladd, lx, 12.4f, lz, 9.4f, 0.6f, 9.4f, C("d9b75a"), false, true);
            SBList(ladd, lx, 13.0f, lz, 7f, 1f, 7f, C("3a3e68"), false, true);
            SBList(ladd, lx, 14.0f, lz, 5f, 1f, 5f, C("52567e"), false, true);
            SBList(ladd, lx, 15.0f, lz, 3f, 1f, 3f, C("765684"), false, true);
            SBList(ladd, lx, 16f, lz, 0.6f, 3f, 0.6f, C("d9b75a"), false, true);
            SBList(ladd, lx, 19f, lz, 1f, 1f, 1f, C("63e6ff"), true, true);
            // The 6.6 square area is centred on the tower and lies inside the 3.8 column ring.
            taverns.Add(new TavernInfo { name = "Torre do Sábio", tavern = false, area = new Rect(lx - 3.3f, lz - 3.3f, 6.6f, 6.6f),
                roof = WorldGen.BuildBoxMesh(skyRoot, "Roof_Torre", ladd, gen.LitMat, gen.GlowMat, false, false) });
            // Four glowing windows step across x at -3, -1, 1, 3 and rise from 4 to 10 near the +z
            // side of the ring.
            for (int i = 0; i < 4; i++)
                SB(lx + (i - 1.5f) * 2f, 4f + i * 2f, lz + 3.85f, 0.7f, 1.2f, 0.2f, C("e8d8ff"), false, true);
        }

        private void BuildTrainingYard()
        {
            float tx = -44f, tz = 50f;
            // dummies in a ring
            for (int i = 0; i < 24; i++)
            {
                float an = i / 24f * Mathf.PI * 2f;
                // Indices 0, 1 and 23 fall within 16 degrees of 0 and are skipped, giving 21
                // dummies with a gap facing +x.
                if (Mathf.Abs(Mathf.DeltaAngle(i * 15f, 0f)) < 16f) continue;
                SB(tx + Mathf.Cos(an) * 8f, 0f, tz + Mathf.Sin(an) * 8f, 0.4f, 1f, 0.4f, C("8a6040")); // post
                SB(tx + Mathf.Cos(an) * 8f, 0.8f, tz + Mathf.Sin(an) * 8f, 2.2f, 0.18f, 2.2f, C("c8cedc"), false, false); // target board
            }
            // walkway
            for (float z = tz - 7f; z <= tz + 7f; z += 2f)
            for (float x = tx - 7f; x <= tx + 7f; x += 2f)
                if ((x - tx) * (x - tx) + (z - tz) * (z - tz) < 49f)
                    SB(x, 0.005f, z, 2f, 0.03f, 2f, (((int)(x + z)) & 2) == 0 ? C("d9b75a") : C("dcc490"), false);
        }

        private void BuildColosseum()
        {
            Vector3 c = ColoCenter;
            float gateAng = 270f;
            // tiered arena
            RingBoxes(c.x, c.z, 15.1f, 56, 1.8f, 0f, 1.4f, C("f8f4ec"), true, false, -999f, 0f, C("ece6d8"));
            RingBoxes(c.x, c.z, 15.1f, 56, 2.0f, 1.4f, 0.16f, C("d9b75a"), false);
            // Six tiers at radii 16.9 to 26.9 with height 0.5 per tier; the count keeps about 1.9
            // spacing, e.g. 2*pi*16.9/1.9 rounds to 56.
            for (int k = 0; k < 6; k++)
            {
                float rad = 16.9f + k * 2f;
                int n = Mathf.RoundToInt(Mathf.PI * 2f * rad / 1.9f);
                RingBoxes(c.x, c.z, rad, n, 2.5f, 0f, 0.5f * (k + 1), k % 2 == 0 ? C("f8f4ec") : C("efe9dc"), true, false, gateAng, 9f, null);
                // Only odd tiers get seats: ten angles from 18 every 36 degrees, minus 270 which
                // is within 22 of the gate, so 9 seats per tier and 27 in all.
                if (k % 2 == 1)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        float an = i * 36f + 18f;
                        if (Mathf.Abs(Mathf.DeltaAngle(an, gateAng)) < 22f) continue;
                        float rr = an * Mathf.Deg2Rad;
                        float sr = rad - 0.2f;
                        // The yaw is Atan2 of the direction to the centre in Unity's x,z order, so
                        // each seated player faces the arena.
                        seats.Add(new Seat { pos = new Vector3(c.x + Mathf.Cos(rr) * (sr - 1.2f), SkyY + 0.5f * k, c.z + Mathf.Sin(rr) * (sr - 1.2f)),
                            yaw = Mathf.Atan2(-Mathf.Cos(rr), -Mathf.Sin(rr)) * Mathf.Rad2Deg, height = 0.5f, label = "Sentar na arquibancada" });
                    }
                }
            }
            // outer wall with a gap at the gate
            float wallR = 30.3f;
            // 72 segments of 5 degrees; 265, 270 and 275 fall within 9 of the gate and become
            // lintel blocks from 5.2 to 9.2, leaving the passage open below.
            int segs = 72;
            for (int i = 0; i < segs; i++)
            {
                float deg = i * 360f / segs;
                float an = deg * Mathf.Deg2Rad;
                float wx = c.x + Mathf.Cos(an) * wallR, wz = c.z + Mathf.Sin(an) * wallR;
                if (Mathf.Abs(Mathf.DeltaAngle(deg, gateAng)) < 9f)
                    SB(wx, 5.2f, wz, 2.6f, 4f, 2.6f, C("f8f4ec"));
                else
                {
                    SB(wx, 0f, wz, 2.6f, 9.2f, 2.6f, i % 2 == 0 ? C("f8f4ec") : C("efe9dc"));
                    // Every third solid segment gets a buttress pushed out to 1.04 of the wall
                    // radius.
                    if (i % 3 == 1)
                        SB(Mathf.LerpUnclamped(c.x, wx, 1.04f), 3f, Mathf.LerpUnclamped(c.z, wz, 1.04f), 1.2f, 3.4f, 1.2f, C("e2dacb"), false);
                }
                SB(wx, 9.2f, wz, 2.9f, 0.4f, 2.9f, C("d9b75a"), false);
                // Every sixth segment (12 in all) gets a spire and flag, cycling four colours;
                // segment 54 is 270 degrees, so one spire stands on the gate lintel.
                if (i % 6 == 0)
                {
                    SB(wx, 9.6f, wz, 0.9f, 2.4f, 0.9f, C("f8f4ec"), false);
                    SB(wx, 12f, wz, 1.2f, 0.4f, 1.2f, C("d9b75a"), false);
                    string[] flags = { "c0453c", "3d6fb5", "2f8a7a", "d9b75a" };
                    SB(wx, 12.4f, wz, 0.15f, 2.4f, 0.15f, C("8a6040"), false);
                    SB(wx + 0.6f, 13.6f, wz, 1.1f, 0.8f, 0.1f, C(flags[i / 6 % 4]), false);
                }
            }
            float gr = gateAng * Mathf.Deg2Rad;
            // The booth point lies 1.6 beyond the wall in the gate direction; at 270 degrees that
            // is the -z side, so offsetting the pillars along x places them on either side of the
            // opening.
            Vector2 booth = new Vector2(c.x + Mathf.Cos(gr) * (wallR + 1.6f), c.z + Mathf.Sin(gr) * (wallR + 1.6f));
            // gate pillars and lintel
            for (int side = -1; side <= 1; side += 2)
            {
                SB(booth.x + side * 3.6f, 0f, booth.y, 1.6f, 11f, 1.6f, C("f8f4ec"));
                SB(booth.x + side * 3.6f, 11f, booth.y, 2f, 0.5f, 2f, C("d9b75a"), false, false);
                SB(booth.x + side * 3.6f, 11.5f, booth.y, 0.7f, 0.7f, 0.7f, C("63e6ff"), false, true);
            }
            SB(booth.x, 9f, booth.y, 8.8f, 1.2f, 1.6f, C("f8f4ec"), false, false);
            SB(booth.x, 10.2f, booth.y, 5f, 0.9f, 0.4f, C("d9b75a"), false, true);
            float crownR = 28.5f;
            // The crown dais uses +z, opposite the gate.
            SB(c.x, 3f, c.z + crownR, 8f, 0.4f, 2.4f, C("d9b75a"), false);
            SB(c.x, 3.4f, c.z + crownR + 0.8f, 7f, 2.6f, 0.3f, C("c0453c"), false);
            // Eight lamp posts on the 15.1 arena rim start on its cap at 1.56; every second one
            // adds a night light, four in all.
            for (int i = 0; i < 8; i++)
            {
                float an = (i * 45f + 22.5f) * Mathf.Deg2Rad;
                float sx = c.x + Mathf.Cos(an) * 15.1f, sz = c.z + Mathf.Sin(an) * 15.1f;
                SB(sx, 1.56f, sz, 0.4f, 1.6f, 0.4f, C("d9b75a"), false);
                SB(sx, 3.16f, sz, 0.6f, 0.6f, 0.6f, C("ffd070"), false, true);
                if (i % 2 == 0) AddNightLight(new Vector3(sx, SkyY + 3.6f, sz), C("ffc070"), 14f, 1.4f);
            }
            BuildColosseumLife();
        }

        /// <summary>
        /// Maps local lx (sideways) and lz (outward) to world offsets so the layout faces the given
        /// side; east and west turn it 90 degrees, so the x and z sizes swap to keep the footprint
        /// rotated. SBList takes glow before collide, which is why the two calls pass them in
        /// different orders.
        /// </summary>
        private void TB(Vector2 o, int side, float lx, float y0, float lz, float sx, float sy, float sz, Color col, bool collide = true, bool glow = false, List<WorldGen.Box> list = null)
        {
            // side: 0=east (+x) 1=west (-x) 2=south (+z) 3=north (-z)
            Vector2 d;
            bool swap = false;
            switch (side)
            {
                case 0: d = new Vector2(lz, -lx); swap = true; break;
                case 1: d = new Vector2(-lz, lx); swap = true; break;
                case 2: d = new Vector2(lx, lz); break;
                default: d = new Vector2(-lx, -lz); break;
            }
            float wx = o.x + d.x, wz = o.y + d.y;
            float vsx = swap ? sz : sx, vsz = swap ? sx : sz;
            if (list != null) SBList(list, wx, y0, wz, vsx, sy, vsz, col, glow, collide);
            else SB(wx, y0, wz, vsx, sy, vsz, col, collide, glow);
        }
        /// <summary>
        /// Uses the same mapping as TB, so a point built from the same lx, lz lands on the matching
        /// box, at height SkyY.
        /// </summary>
        private Vector3 TP(Vector2 o, int side, float lx, float lz)
        {
            switch (side)
            {
                case 0: return new Vector3(o.x + lz, SkyY, o.y - lx);
                case 1: return new Vector3(o.x - lz, SkyY, o.y + lx);
                case 2: return new Vector3(o.x + lx, SkyY, o.y + lz);
                default: return new Vector3(o.x - lx, SkyY, o.y - lz);
            }
        }
        /// <summary>
        /// Adds the side's turn to a local yaw: 0 for south (+z), 90 for east, -90 for west and 180
        /// for north, matching the facings in TB.
        /// </summary>
        private float TYaw(int side, float localYaw)
        {
            float a = side == 0 ? 90f : side == 1 ? -90f : side == 2 ? 0f : 180f;
            return localYaw + a;
        }
    }
}
