/*
 * Builds landmark and decor geometry out of boxes placed by Cube, LeanCube and FrameCube calls.
 * BuildHeroSword puts the hero sword at ground height, with its stone ring, blade, guard, chains
 * and hilt, and then calls HeroCracks to draw cracks, a ring and floating shards around the same
 * point. GiantSword and GiantSkeleton call SetFrame first and then place parts relative to that
 * frame, so the frame call has to come before their cubes. Oak, Palm, Birch and Cypress build
 * scaled trees from stacked boxes, and BeachDecor chooses at most one small beach prop, or a palm,
 * from the roll r. The sword and its cracks draw from System.Random generators with fixed seeds,
 * so those layouts repeat on each build.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldGen
    {
        void BuildHeroSword()
        {
            // Returns without placing anything or touching HeroSword, heroC or heroK when
            // hasHeroSword is false.
            if (!hasHeroSword) return;
            float cx = HeroSword.x, cz = HeroSword.z;
            // Snaps HeroSword's y to the ground height at its x,z. From here on g is the base for
            // every height, including the blade's 22-unit rise.
            float g = Ground(cx, cz); HeroSword.y = g;
            // heroC keeps the sword's base point. heroK is 1.85 while every sword cube is placed
            // and is set back to 1 just before HeroCracks.
            heroC = new Vector3(cx, g, cz); heroK = 1.85f;

            // Palette
            Color coral = C("ff6b5c"), apex = C("ff8a7c"), shadow = C("e84a3c");
            Color rock = C("7c879c"), gold = C("d9a92e"), goldD = C("a87a1c");
            Color gripWood = C("c4895a"), gripDark = C("6b4430");
            Color water = C("63e6ff");
            Color kelp = C("1e7a5e"), kelp2 = C("3fb594");
            Color rockD = C("5a6274"), railC = C("8a8478");
            Color stoneDark = C("6e685e");

            // === STANDING STONES — ring around the blade ===
            System.Random heroRng = new System.Random(911);
            // R01 draws from the one generator seeded with 911, shared in order by the stones,
            // confetti and blade kelp. Adding or removing a draw anywhere shifts every later
            // value.
            Func<float> R01 = () => (float)heroRng.NextDouble();
            for (int r = 0; r < 22; r++)
            {
                // Spaces 22 stones evenly around the circle and nudges each angle by up to 0.15
                // rad. Their radius falls between 6.5 and 8.7.
                float a = r / 22f * Mathf.PI * 2f + R01() * 0.15f;
                float rd = 6.5f + R01() * 2.2f;
                float sh = 0.6f + R01() * 1.6f;
                // Each stone sinks 0.3 below the ground. Every third stone (r = 0, 3, 6, ...) uses
                // the darker colour.
                Cube(cx + Mathf.Cos(a)*rd, g - 0.3f, cz + Mathf.Sin(a)*rd, 1.2f + R01()*1.2f, sh, 1.1f + R01()*1.1f, r%3==0?stoneDark:railC, true);
                // Only r = 0, 4, 8, 12, 16, 20 get the small block 1.2 farther out, which makes
                // six blocks.
                if (r % 4 == 0)
                    Cube(cx + Mathf.Cos(a)*(rd + 1.2f), g, cz + Mathf.Sin(a)*(rd + 1.2f), 0.6f, 0.35f, 0.6f, stoneDark);
            }
            // Glowing spokes
            for (int r = 0; r < 8; r++)
            {
                // Eight spokes start at an offset of 0.2 rad.
                float a = r / 8f * Mathf.PI * 2f + 0.2f;
                for (int j = 1; j < 6; j++)
                {
                    // Each spoke gets five tiles at radii 2.7 through 6.3. Each tile is turned
                    // 0.08 rad more than the one before, so the spoke curves.
                    float rd = 1.8f + j * 0.9f;
                    Cube(cx + Mathf.Cos(a + j * 0.08f) * rd, g + 0.01f, cz + Mathf.Sin(a + j * 0.08f) * rd,
                         0.35f, 0.04f, 0.35f, water, false, true);
                }
            }
            // Confetti
            string[] cols = { "ffffff", "ffd84a", "ff9ab8", "c8a0ff" };
            for (int p = 0; p < 28; p++)
            {
                // Places 28 confetti pieces evenly at radius 10 to 12. The colours cycle through
                // the four entries of cols.
                float a = p / 28f * Mathf.PI * 2f; float rd = 10f + R01() * 2f;
                Cube(cx + Mathf.Cos(a)*rd, g, cz + Mathf.Sin(a)*rd, 0.22f, 0.3f, 0.22f, C(cols[p % cols.Length]));
            }
            // Posts with glowing caps
            for (int p = 0; p < 4; p++)
            {
                // Places four posts 90 degrees apart at radius 4.4, starting at 0.6 rad. Each post
                // stacks a base, a shaft and a cap at g, g+0.7 and g+1.2.
                float a = p * Mathf.PI/2 + 0.6f, px = cx + Mathf.Cos(a)*4.4f, pz = cz + Mathf.Sin(a)*4.4f;
                Cube(px, g, pz, 0.9f, 0.7f, 0.9f, railC, true);
                Cube(px, g+0.7f, pz, 0.35f, 0.5f, 0.35f, C("8a8a78"));
                Cube(px, g+1.2f, pz, 0.2f, 0.25f, 0.2f, C("f7f0e6"), false, true);
            }

            // === BLADE — standing upright ===
            float bx = cx, bz = cz;
            float bladeW = 4.4f;
            float bladeD = 1.1f;
            // The blade runs from one unit below the ground (segY) up to yBase. This yields unit
            // slabs with k from 0 to 22.
            float yBase = g + 22f;
            float segY = g - 1.0f;
            int k = 0;
            while (segY < yBase)
            {
                // hh is 1 except where less than a unit is left below yBase, so the last slab
                // stops exactly at yBase.
                float hh = Mathf.Min(1f, yBase - segY);
                // InverseLerp clamps to 0..1, so slab width grows from 0.92 × 4.4 = 4.048 at and
                // below the ground to the full 4.4 at yBase.
                float w = bladeW * (0.92f + 0.08f * Mathf.InverseLerp(g, yBase, segY));
                Cube(bx, segY, bz, w, hh, bladeD, k % 2 == 0 ? coral : apex, true);
                // Shadow strips sit 0.15 inside each edge. The rock core is 0.06 deeper than the
                // blade, so it shows on both faces.
                Cube(bx - w/2f + 0.15f, segY, bz, 0.3f, hh, bladeD*0.55f, shadow);
                Cube(bx + w/2f - 0.15f, segY, bz, 0.3f, hh, bladeD*0.55f, shadow);
                Cube(bx, segY, bz, 0.55f, hh, bladeD+0.06f, rock);
                // k = 3, 6, 9, ... get a glowing vein and a side dot. The dot's side follows k's
                // parity: k = 6 puts it at +0.9 and k = 3 at −0.9.
                if (k >= 3 && k % 3 == 0)
                {
                    Cube(bx, segY + 0.3f, bz, 0.32f, 0.4f, bladeD + 0.16f, water, false, true); // dye vein
                    Cube(bx + (k % 2 == 0 ? 0.9f : -0.9f), segY + 0.5f, bz, 0.25f, 0.25f, bladeD + 0.12f, water, false, true);
                }
                // Kelp only grows on slabs starting below g+3.5. Those are segY = g−1 through g+3,
                // which is k = 0 to 4. The back strand mirrors the front offset at 0.7 of its
                // size.
                if (segY < g + 3.5f)
                {
                    float xo = (k % 2 == 0 ? -1f : 1f) * (0.6f + R01());
                    Cube(bx + xo, segY, bz + bladeD/2f + 0.02f, 0.9f + R01(), hh*0.8f, 0.12f, k%2==0?kelp:kelp2);
                    Cube(bx - xo*0.7f, segY, bz - bladeD/2f - 0.02f, 0.8f, hh*0.7f, 0.12f, C("16694c"));
                }
                segY += hh; k++;
            }
            // 26-light spiral climbing the blade
            for (int i = 0; i < 26; i++)
            {
                float t = i / 26f;
                // Places 26 lights over t from 0 to 25/26. They rise from the ground to about 11.5
                // above it while making 1.5 turns (3π).
                float yy = g + t * 12f;
                float a = t * Mathf.PI * 3f;
                // The spiral follows an ellipse matching the blade's width and depth plus a 0.15
                // margin, so the cubes hug the flat blade rather than a circle.
                float wBlade = bladeW / 2f + 0.15f, dBlade = bladeD / 2f + 0.15f;
                float xo = Mathf.Cos(a) * wBlade, zo = Mathf.Sin(a) * dBlade;
                Cube(bx + xo, yy, bz + zo, 0.32f, 0.55f, 0.32f, rockD);
                // Kelp tufts go on i = 1, 5, ..., 25, which makes seven. Pink dots go on i = 3,
                // 10, 17, 24.
                if (i % 4 == 1)
                    Cube(bx + xo*1.1f, yy+0.3f, bz + zo*1.6f, 0.45f, 0.18f, 0.35f, kelp);
                if (i % 7 == 3)
                    Cube(bx + xo*1.15f, yy+0.5f, bz + zo*1.8f, 0.2f, 0.2f, 0.2f, C("ff9ab8"));
            }
            // Crossguard
            float top = yBase;
            // Layers the crossguard at yBase. Each inner layer is deeper than the one before, so
            // the glowing core and the white centre stick out front and back.
            Cube(bx, top, bz, 5.2f, 1.6f, 2f, gold, true);
            Cube(bx, top+0.2f, bz, 5.4f, 0.3f, 2.1f, goldD);
            Cube(bx, top+0.4f, bz, 1.4f, 1.2f, 2.3f, water, false, true);
            Cube(bx, top+0.55f, bz, 0.8f, 0.8f, 2.45f, Color.white, false, true);
            // Curved guard arms and chains down to the ground
            for (int side = -1; side <= 1; side += 2)
            {
                for (int j = 0; j < 6; j++)
                {
                    // Arm segments step out by 1.05 and rise with j². For j = 5 that gives an x
                    // offset of 7.85 and a y of top+3.2, and each segment shrinks by 0.08 in
                    // height and depth.
                    float ax = bx + side * (2.6f + j * 1.05f);
                    float ay = top + 0.2f + j * j * 0.12f;
                    Cube(ax, ay, bz, 1.15f, 1.2f - j * 0.08f, 1.5f - j * 0.08f, j % 2 == 0 ? gold : C("e3b73a"), true);
                    Cube(ax, ay + 1.1f - j * 0.08f, bz, 1.15f, 0.18f, 1.6f - j * 0.08f, goldD);
                }
                // Adds a glowing cube beyond the last arm segment, at 8.9 out and top+4.2.
                Cube(bx + side * 8.9f, top + 4.2f, bz, 0.9f, 0.9f, 0.9f, water, false, true);
                // Each chain runs from just below the guard, 4.2 out, down to 7.5 out and 0.2
                // above the ground.
                float x0 = bx + side * 4.2f, y0 = top, x1 = bx + side * 7.5f, y1 = g + 0.2f;
                for (int j = 0; j < 18; j++)
                {
                    // t = j/17 makes links 0 and 17 land exactly on the two ends.
                    float t = j / 17f;
                    float sag = Mathf.Sin(t * Mathf.PI) * 2.2f;
                    float lx = Mathf.Lerp(x0, x1, t);
                    // The sin sag is scaled by (1−t)·0.4, so the dip leans toward the upper end
                    // and is zero at both ends. At t = 0.5 the chain hangs 0.44 below the straight
                    // line.
                    float ly = Mathf.Lerp(y0, y1, t) - sag * (1f - t) * 0.4f;
                    // Links alternate between flat along x and flat along z. Each side's chain is
                    // shifted ±0.3 in z.
                    Cube(lx, ly, bz + side * 0.3f, j % 2 == 0 ? 0.42f : 0.18f, 0.42f, j % 2 == 0 ? 0.18f : 0.42f, C("5a5868"));
                }
            }
            // Ribbon hanging below the guard
            for (int i = 0; i < 7; i++)
            {
                // The first five ribbon pieces are 1.9 wide, and pieces i = 5 and 6 narrow to 1.5
                // and 1.1. Pieces i = 2 and 5 take the darker red.
                float rw = 1.9f - (i > 4 ? (i - 4) * 0.4f : 0f);
                Cube(bx + 1.6f, top - 0.9f - i * 0.9f, bz + 1.05f, rw, 0.9f, 0.08f, i % 3 == 2 ? C("a8323a") : C("c0453c"));
            }
            // The gold tag sits 0.05 farther out in z than the ribbon, so it lies in front of it.
            Cube(bx + 1.6f, top - 2.6f, bz + 1.1f, 0.7f, 0.7f, 0.08f, gold);

            // === HILT — wrapped grip, gold bands, pommel ===
            float thy = top + 1.6f;
            // The grip stacks seven unit segments starting above the 1.6-tall crossguard. thy
            // increments in the loop header, so it ends at top+8.6, where the pommel goes.
            for (int i = 0; i < 7; i++, thy++)
            {
                Cube(bx, thy, bz, 1.25f, 1f, 1.25f, i % 2 == 0 ? gripWood : gripDark, true);
                Cube(bx, thy+0.35f, bz, 1.32f, 0.22f, 1.32f, i%2==0?gripDark:gripWood);
                // Gold bands go only on segments 0, 3 and 6.
                if (i == 0 || i == 3 || i == 6)
                    Cube(bx, thy+0.1f, bz, 1.45f, 0.3f, 1.45f, gold);
            }
            Cube(bx, thy, bz, 2.4f, 2f, 2.4f, gold, true);
            Cube(bx, thy+0.25f, bz, 2.55f, 0.35f, 2.55f, goldD);
            // Two glowing bars cross in x and z through the pommel. The finial pieces stack at +2
            // and +2.6.
            Cube(bx, thy+0.6f, bz, 2.62f, 1f, 1f, water, false, true);
            Cube(bx, thy+0.6f, bz, 1f, 1f, 2.62f, water, false, true);
            Cube(bx, thy+2f, bz, 1.2f, 0.6f, 1.2f, gold);
            Cube(bx, thy+2.6f, bz, 0.5f, 0.7f, 0.5f, goldD);

            // Restores heroK before the crack pass.
            heroK = 1f;
            HeroCracks(bx, g, bz);
        }

        void HeroCracks(float x, float g, float z)
        {
            // HeroCracks uses its own generator seeded with 4321, separate from the sword's. This
            // keeps the cracks, branches, ring colours and shards the same on every build.
            System.Random rnd = new System.Random(4321);
            Func<float> r0 = () => (float)rnd.NextDouble();
            Color dark = C("2a2420"), dark2 = C("3a332c"), gl = C("63e6ff"), glS = C("ff9aa2");
            // Eleven cracks start on radius 5.5 at evenly spaced angles, each with up to 0.3 rad
            // of jitter.
            for (int b = 0; b < 11; b++)
            {
                float u = b / 11f * Mathf.PI * 2f + r0() * 0.3f;
                float rd = 5.5f;
                float w = 1f;
                float cx = x + Mathf.Cos(u) * rd, cz = z + Mathf.Sin(u) * rd;
                bool branched = false;
                // The 24-to-30 limit is drawn again on each check, so a crack stops the first time
                // its distance passes that step's draw. Each check also uses up one random value.
                while (rd < 24f + r0() * 6f)
                {
                    // Each step turns by up to ±0.175 rad and moves 1.1.
                    u += (r0() - 0.5f) * 0.35f;
                    float step = 1.1f;
                    float nx = cx + Mathf.Cos(u) * step, nz = cz + Mathf.Sin(u) * step;
                    float yy = g - 0.05f;
                    // Each step draws at the midpoint between the old and new points: a wide dark
                    // base, then a narrower inlay 0.01 higher whose colour is cyan or pink by a
                    // coin flip.
                    Cube((cx + nx) * 0.5f, yy, (cz + nz) * 0.5f, w + 0.25f, 0.12f, w + 0.25f, b % 2 == 0 ? dark : dark2);
                    Cube((cx + nx) * 0.5f, yy + 0.01f, (cz + nz) * 0.5f, w * 0.45f, 0.13f, w * 0.45f, r0() < 0.5f ? gl : glS, false, true);
                    cx = nx; cz = nz;
                    // rd is the straight distance back to the centre. A crack that curls inward
                    // therefore keeps going longer.
                    rd = Vector2.Distance(new Vector2(cx, cz), new Vector2(x, z));
                    // Width narrows by 0.035 per step down to a floor of 0.3, which takes 20 steps
                    // from 1.
                    w = Mathf.Max(0.3f, w - 0.035f);
                    // Past radius 12, each step has a 25% chance of one side branch, and branched
                    // limits it to one per crack. Short-circuiting means the chance is only drawn
                    // once both earlier tests pass.
                    if (!branched && rd > 12f && r0() < 0.25f)
                    {
                        branched = true;
                        // The branch veers ±0.7 rad and then takes six 1-unit steps. Its width
                        // starts at 0.8 of the crack's and drops by 0.05 per step to a floor of
                        // 0.25, and its inlay is always cyan.
                        float bu = u + (r0() < 0.5f ? 0.7f : -0.7f);
                        float ccx = cx, ccz = cz, bw2 = w * 0.8f;
                        for (int q = 0; q < 6; q++)
                        {
                            bu += (r0() - 0.5f) * 0.4f;
                            float nnx = ccx + Mathf.Cos(bu) * 1f, nnz = ccz + Mathf.Sin(bu) * 1f;
                            Cube((ccx + nnx) * 0.5f, g - 0.05f, (ccz + nnz) * 0.5f, bw2 + 0.2f, 0.12f, bw2 + 0.2f, dark2);
                            Cube((ccx + nnx) * 0.5f, g - 0.04f, (ccz + nnz) * 0.5f, bw2 * 0.4f, 0.13f, bw2 * 0.4f, gl, false, true);
                            ccx = nnx; ccz = nnz; bw2 = Mathf.Max(0.25f, bw2 - 0.05f);
                        }
                    }
                }
            }
            // Glowing ring
            for (int q = 0; q < 96; q++)
            {
                // Places 96 cyan tiles at radius 19. Every other q adds a pink tile at 21.5, which
                // makes 48, and every 12th q adds a white tile at 20.25, which makes 8.
                float a = q / 96f * Mathf.PI * 2f;
                Cube(x + Mathf.Cos(a)*19f, g - 0.04f, z + Mathf.Sin(a)*19f, 0.9f, 0.12f, 0.9f, gl, false, true);
                if (q % 2 == 0) Cube(x + Mathf.Cos(a)*21.5f, g-0.04f, z + Mathf.Sin(a)*21.5f, 0.6f, 0.12f, 0.6f, glS, false, true);
                if (q % 12 == 0) Cube(x + Mathf.Cos(a)*20.25f, g-0.03f, z + Mathf.Sin(a)*20.25f, 1.4f, 0.14f, 1.4f, Color.white, false, true);
            }
            // Floating shards
            for (int s = 0; s < 14; s++)
            {
                // Places 14 shards with up to 1 rad of angle jitter, radius 9 to 18, height 2.5 to
                // 9.5 and size 0.8 to 2.4. Each gets a glowing underside and a red top cap.
                float a = s / 14f * Mathf.PI * 2f + r0();
                float rd = 9f + r0() * 9f; float yy = 2.5f + r0()*7f;
                float sz = 0.8f + r0()*1.6f;
                float px = x + Mathf.Cos(a)*rd, pz = z + Mathf.Sin(a)*rd;
                Cube(px, g + yy, pz, sz, sz*0.7f, sz*0.9f, s%2==0?C("8a8478"):C("6e685e"));
                Cube(px, g + yy - 0.12f, pz, sz*0.6f, 0.12f, sz*0.6f, gl, false, true);
                Cube(px, g + yy + sz*0.7f, pz, sz*0.8f, 0.15f, sz*0.7f, C("e84a3c"));
            }
        }

        // === LANDMARKS ===
        void GiantSword(float x, float g, float z, float s, bool alongX, float lean)
        {
            Color steel = C("a8b0bc"), edge = C("eef3fa"), band = C("c8741f"), tip = C("e8dcc0"), guard = C("d4a72c"), guardD = C("9c5a14"), grip = C("63e6ff");
            // lean scales the slope of a 16° tilt, so lean = 1 gives about 0.287. SetFrame
            // receives this slope, and the LeanCube calls below pass 0 or offsets for their first
            // and third coordinates, relying on that frame.
            float tan = Mathf.Tan(16f * Mathf.Deg2Rad) * lean;
            SetFrame(x, g, z, alongX, tan);
            float headW = 1f * s, headLen = 3.2f * s, tipLen = 0.9f * s;
            int n = 24;
            // Seven rubble stones ring the base at 3.2·s using plain world-space Cube. Their
            // heights cycle through 0.5, 0.8 and 1.1.
            for (int i = 0; i < 7; i++)
            {
                float a = i / 7f * Mathf.PI * 2f;
                Cube(x + Mathf.Cos(a) * 3.2f * s, g, z + Mathf.Sin(a) * 3.2f * s, 1.2f * s, 0.5f + i % 3 * 0.3f, 1.1f * s, C("7a7268"));
            }
            // The blade starts 1.5 below the ground. It stacks 24 slabs, each headW = s thick, so
            // the guard sits at g − 1.5 + 24·s.
            float pos = g - 1.5f;
            for (int i = 0; i < n; i++)
            {
                // Slabs 0 to 2 are shortened to 0.55, 0.70 and 0.85 of headLen, tapering the end
                // nearest the ground. Colour fades from tip to steel over the first four slabs.
                float len = i < 3 ? headLen * (0.55f + i * 0.15f) : headLen;
                Color c = i < 4 ? Color.Lerp(tip, steel, i / 4f) : steel;
                LeanCube(0, pos, 0, tipLen, headW, len, c, i < 10);
                // Edge strips sit at both ends of each slab's length, 0.12 in from the end.
                LeanCube(0, pos, len / 2f - 0.12f, tipLen * 0.6f, headW, 0.25f, edge, false);
                LeanCube(0, pos, -len / 2f + 0.12f, tipLen * 0.6f, headW, 0.25f, edge, false);
                if (i > 2) LeanCube(0, pos, 0, tipLen + 0.08f, headW, 0.35f * s, band, false);
                // Glowing inserts go only on slabs 5, 10, 15 and 20.
                if (i > 4 && i % 5 == 0) LeanCube(0, pos + 0.3f, 0, tipLen + 0.12f, 0.35f, 0.5f * s, grip, false, true);
                pos += headW;
            }
            // The guard is 11·s long, with knobs at ±5.6·s. pos then moves up by the guard's 1.3·s
            // height before the grip.
            LeanCube(0, pos, 0, 1.6f * s, 1.3f * s, 11f * s, guard, true);
            LeanCube(0, pos + 0.2f, 5.6f * s, 1.8f * s, 1.8f * s, 1.2f * s, guard);
            LeanCube(0, pos + 0.2f, -5.6f * s, 1.8f * s, 1.8f * s, 1.2f * s, guard);
            LeanCube(0, pos + 0.3f, 0, 1.7f * s, 0.7f * s, 0.8f * s, grip, false, true);
            pos += 1.3f * s;
            // The grip is five slabs of alternating colour, each headW tall, capped by the pommel
            // and a glowing band.
            for (int i = 0; i < 5; i++) { LeanCube(0, pos, 0, 1.1f * s, headW, 1.1f * s, i % 2 == 0 ? guardD : C("7a5236"), false); pos += headW; }
            LeanCube(0, pos, 0, 2f * s, 1.8f * s, 2f * s, guard);
            LeanCube(0, pos + 0.5f * s, 0, 2.1f * s, 0.8f * s, 0.8f * s, grip, false, true);
        }

        void GiantSkeleton(float x, float g, float z, float s, bool alongX, bool desert)
        {
            Color bone = C("efe6cf"), boneD = C("d4c8ab"), dark = C("2a2228");
            // Uses a frame with zero slope. FrameCube coordinates below are relative to it.
            SetFrame(x, g, z, alongX, 0f);
            int ribCount = 15; float spine = 2.3f * s;
            // Centres 15 vertebrae spaced 2.3·s on the frame origin, so startX is −17.25·s.
            float startX = -ribCount * spine / 2f;
            for (int i = 0; i < ribCount; i++)
            {
                // The spine arches to 1.4·s above its base at the middle vertebra (i = 7) and
                // falls back to zero at both ends.
                float px = startX + i * spine, py = g + 0.6f + Mathf.Sin(i / (float)(ribCount - 1) * Mathf.PI) * 1.4f * s;
                FrameCube(px, py, 0, 1.6f * s, 1.3f * s, 1.3f * s, i % 2 == 0 ? bone : boneD, true);
                FrameCube(px, py + 1.2f * s, 0, 0.5f * s, 1f * s, 0.5f * s, boneD);
                if (i >= 3 && i <= 10)
                {
                    // Only vertebrae 3 to 10 get ribs. Rib reach h peaks at about 4.98·s for i = 6
                    // and 7 and drops to 3.63·s for i = 3 and 10.
                    float h = (5.2f - Mathf.Abs(i - 6.5f) * 0.45f) * s;
                    foreach (float sd in new[] { -1f, 1f })
                        for (int q = 0; q < 7; q++)
                        {
                            // yo is passed as the third coordinate and zo as the height. Each
                            // side's seven cubes swing out to about 0.9 + 0.95·h and then curve
                            // down from the tt² term.
                            float tt = q / 6f; float yo = sd * (0.9f + Mathf.Sin(tt * Mathf.PI * 0.6f) * h);
                            float zo = py + 0.6f + Mathf.Sin(tt * Mathf.PI * 0.85f) * 4.2f * s - tt * tt * 5.5f * s;
                            // The Max clamp stops rib ends from going below g−0.3. At tt = 1 the
                            // raw height is about py + 0.6 − 3.6·s, which gets clamped for most s.
                            // Only the first two cubes of each rib pass true.
                            FrameCube(px, Mathf.Max(g - 0.3f, zo), yo, 0.55f * s, 0.9f * s, 0.75f * s, q % 2 == 0 ? bone : boneD, q < 2);
                        }
                }
            }
            // The block group at hipX starts one spacing past the last vertebra plus 3.2·s.
            float hipX = startX + ribCount * spine + 3.2f * s;
            FrameCube(hipX, g, 0, 6f * s, 4.2f * s, 5f * s, bone, true);
            FrameCube(hipX + 3.6f * s, g, 0, 3.4f * s, 2.4f * s, 3.6f * s, boneD, true);
            FrameCube(hipX + 3.2f * s, g - 0.2f, 0, 4f * s, 0.9f * s, 3.4f * s, boneD, true);
            foreach (float sd in new[] { -1f, 1f })
            {
                FrameCube(hipX + 1.6f * s, g + 2.2f * s, sd * 1.4f * s, 1.3f * s, 1.3f * s, 1.2f * s, dark);
                FrameCube(hipX + 4.6f * s, g + 1.7f * s, sd * 0.8f * s, 0.6f * s, 0.6f * s, 0.6f * s, dark);
                // Per side this adds two dark cubes, four white cubes stepping back 0.9·s, and a
                // six-cube chain.
                for (int q = 0; q < 4; q++) FrameCube(hipX + 4.4f * s - q * 0.9f * s, g + 0.7f * s, sd * 1.5f * s, 0.4f * s, 0.7f * s, 0.4f * s, Color.white);
                // The chain steps back 0.9·s, out 0.5·s and up 0.9·s per cube, minus q²·0.12·s.
                for (int q = 0; q < 6; q++) FrameCube(hipX - 1.6f * s - q * 0.9f * s, g + 4f * s + q * 0.9f * s - q * q * 0.12f * s, sd * (2f + q * 0.5f) * s, 0.9f * s, 0.9f * s, 0.9f * s, q % 2 == 0 ? boneD : bone);
            }
            for (int q = 0; q < 9; q++)
            {
                // Nine cubes trail away from startX in steps of 1.9·s, swaying sideways by
                // sin(q·0.6)·1.6·s and shrinking as they go. Only the first three pass true.
                float bx = startX - (q + 1) * 1.9f * s, by = Mathf.Sin(q * 0.6f) * 1.6f * s;
                FrameCube(bx, g + 0.1f, by, (1.3f - q * 0.1f) * s, (1.1f - q * 0.08f) * s, (1.1f - q * 0.08f) * s, q % 2 == 0 ? bone : boneD, q < 3);
            }
            // Two long flat pieces lie beside the spine, one along the spine's axis at +7.5·s and
            // one across it at −7·s.
            FrameCube(startX + 4f * s, g, 7.5f * s, 7f * s, 1f * s, 1.1f * s, boneD, true);
            FrameCube(startX + 12f * s, g, -7f * s, 1.1f * s, 1f * s, 6.5f * s, boneD, true);
            // With desert set, six patches run along the spine on alternating sides. Their 0.6
            // height is not scaled by s.
            if (desert) for (int q = 0; q < 6; q++) FrameCube(startX + q * 5f * s, g, (q % 2 == 0 ? 2.5f : -2.8f) * s, 3f * s, 0.6f, 2.4f * s, C("e2c08f"));
        }

        // === ISLAND DECOR ===
        void Oak(float x, float g, float z, float s, Color leaf, Color leaf2)
        {
            // Scales s up by 1.45 before any size is derived. The trunk is 2.4·s tall, and the
            // four canopy blocks stack from its top.
            s *= 1.45f;
            float hh = 2.4f * s;
            Cube(x, g, z, 0.45f + 0.25f * s, hh, 0.45f + 0.25f * s, C("6b4430"), true);
            Cube(x, g, z, 0.8f + 0.3f * s, 0.4f, 0.8f + 0.3f * s, C("8a6040"));
            Cube(x, g + hh, z, 3.2f * s, 1.8f * s, 3.2f * s, Sw(leaf, 0.5f));
            Cube(x + 0.3f, g + hh + 1.8f * s, z - 0.2f, 2.2f * s, 1.2f * s, 2.2f * s, Sw(leaf2, 0.6f));
            Cube(x - 0.9f * s, g + hh + 0.4f, z + 0.8f * s, 1.4f * s, 1.2f * s, 1.4f * s, Sw(leaf2, 0.55f));
            Cube(x + 1.1f * s, g + hh + 0.6f, z - 0.7f * s, 1.2f * s, 1f * s, 1.2f * s, Sw(leaf, 0.55f));
        }

        void BeachDecor(int x, int z, float cx, float cz, float g, float r, float s)
        {
            // v is an extra H01 roll with salt 9, used only for the cross's colour and the last
            // prop's gate.
            float v = H01(x, z, 9);
            // Palm
            if (r < 0.08f)
            {
                Palm(cx, g, cz, s * TreeVar(x, z));
                return;
            }
            if (r < 0.13f)
            {
                string[] shell = { "ffb4c8", "f8f4ec", "ffe08a", "ffcfa8" };
                for (int i = 0; i < 3; i++)
                {
                    // Salts 20+i and 30+i keep each shell's x and z rolls apart. With H01 in 0..1,
                    // the offsets span ±1.2.
                    float ox = (H01(x, z, 20 + i) - 0.5f) * 2.4f, oz = (H01(x, z, 30 + i) - 0.5f) * 2.4f;
                    // The trailing % shell.Length keeps the index inside the four entries even if
                    // the roll reaches 1.
                    Color c = C(shell[(int)(H01(x, z, 40 + i) * shell.Length) % shell.Length]);
                    Cube(cx + ox, g, cz + oz, 0.22f, 0.1f, 0.18f, c);
                    Cube(cx + ox, g + 0.1f, cz + oz, 0.12f, 0.06f, 0.1f, Color.Lerp(c, Color.white, 0.4f));
                }
                return;
            }
            if (r < 0.16f)
            {
                Color c = v < 0.5f ? C("ff9ab8") : C("ffd84a");
                Cube(cx, g, cz, 0.5f, 0.07f, 0.14f, c); // horizontal
                Cube(cx, g, cz, 0.14f, 0.07f, 0.5f, c); // vertical
                Cube(cx, g + 0.05f, cz, 0.12f, 0.05f, 0.12f, Color.Lerp(c, Color.white, 0.35f));
                return;
            }
            // Driftwood
            if (r < 0.19f)
            {
                Cube(cx, g, cz, 1.1f * s, 0.45f * s, 0.9f * s, C("9a9690"), true);
                Cube(cx + 0.5f, g, cz - 0.4f, 0.6f, 0.3f, 0.5f, C("b0aca4"));
                Cube(cx - 0.1f, g + 0.42f * s, cz, 0.5f, 0.12f, 0.4f, C("9a9690"));
                return;
            }
            // Log
            if (r < 0.21f)
            {
                Cube(cx, g, cz, 2.2f * s, 0.35f, 0.4f, C("b8a088"));
                Cube(cx + 0.9f * s, g + 0.3f, cz + 0.1f, 0.3f, 0.35f, 0.3f, C("a08a70"));
                return;
            }
            if (r < 0.27f)
            {
                for (int i = 0; i < 4; i++)
                {
                    float ox = (H01(x, z, 50 + i) - 0.5f) * 1.2f, oz = (H01(x, z, 60 + i) - 0.5f) * 1.2f;
                    Cube(cx + ox, g, cz + oz, 0.12f, 0.45f + H01(x, z, 70 + i) * 0.4f, 0.12f, C(i % 2 == 0 ? "a8b860" : "8aa050"));
                }
                return;
            }
            if (r < 0.28f && v < 0.35f)
            {
                Cube(cx, g, cz, 1f, 0.4f, 1f, C("e0c890"));
                Cube(cx, g + 0.4f, cz, 0.5f, 0.4f, 0.5f, C("e8d49e"));
                Cube(cx, g + 0.8f, cz, 0.06f, 0.4f, 0.06f, C("3a3634"));
                Cube(cx + 0.12f, g + 1.1f, cz, 0.2f, 0.12f, 0.03f, C("e8433f"));
            }
        }

        void Palm(float x, float g, float z, float s)
        {
            s *= 1.5f;
            Color trnk = C("a07a4a"), trnkd = C("8a6438");
            float trunkLen = 4.6f * s;
            int segs = 8; float slen = trunkLen / segs;
            // curD depends on the remainder of the scaled size, so nearby scales can bend
            // differently. An input scale of 1.1 gives s = 1.65 and curD of about 0.31.
            float curD = 0.16f + s % 0.3f;
            float cxx = x, cyy = g, czz = z;
            // phase sets both the bend direction and the frond and coconut rotation from the
            // position. Negative coordinates give a negative remainder, which is still a valid
            // angle.
            float phase = (x * 0.37f + z * 0.73f) % 6.283f;
            float cd = Mathf.Cos(phase), sd = Mathf.Sin(phase);
            for (int i = 0; i < segs; i++)
            {
                // Segment width tapers by 0.03 each and widens only when s·0.7 exceeds 1.
                float w = (0.55f - i * 0.03f) * Mathf.Max(1f, s * 0.7f);
                Cube(cxx, cyy, czz, w, slen + 0.02f, w, Sw((i%2==0?trnk:trnkd), i<3?0f:(i-2)*0.05f), i<2);
                // Offsets grow by a factor of 1 + 0.3·i, so the curve steepens toward the top.
                // Total drift is curD·16.4.
                cxx += cd * curD * (1f + i * 0.3f);
                czz += sd * curD * (1f + i * 0.3f);
                cyy += slen;
            }
            float topX = cxx, topY = cyy, topZ = czz;
            Color cDark = C("3fa84a"), cCrown = C("8a6b2a"), cLight = C("5cc25a");
            Cube(topX, topY - 0.1f, topZ, 1f * s*0.8f, 0.5f, 1f * s*0.8f, Sw(cCrown, 0.5f));
            for (int f = 0; f < 8; f++)
            {
                // Eight fronds sit 45° apart, all turned by phase.
                float a = f * 45f * Mathf.Deg2Rad + phase;
                float fcd = Mathf.Cos(a), fsd = Mathf.Sin(a);
                for (int i = 0; i < 6; i++)
                {
                    float len = (0.5f + i * 0.62f) * s;
                    // Fronds droop with i². At i = 5 the height is topY + 0.25 + 0.25·s − 2.125·s.
                    float fy = topY + 0.25f + i * 0.05f * s - i * i * 0.085f * s;
                    float w = (0.72f - i * 0.09f) * s;
                    Cube(topX + fcd * len, fy, topZ + fsd * len, w, 0.16f, w, Sw(i == 0 ? cCrown : (i % 2 == 0 ? cDark : cLight), 0.55f + i * 0.09f));
                    // Leaflets i = 1 to 4 sit beside the frond along its perpendicular (−fsd,
                    // fcd), at 0.6 of its width.
                    if (i > 0 && i < 5)
                        Cube(topX + fcd * len - fsd * w * 0.6f, fy - 0.1f, topZ + fsd * len + fcd * w * 0.6f, w * 0.5f, 0.1f, w * 0.5f, Sw(cLight, 0.6f + i * 0.09f));
                }
            }
            // Coconuts
            string[] coco = { "6b4a2f", "5a3d2a", "7a8a3a", "6b4a2f", "8a9a40", "5a3d2a" };
            {
                // The coconut count comes from a float remainder. For x = 1 and z = 1, 20 % 3 = 2
                // gives 6, and negative coordinates can bring it as low as 2.
                int nc = 4 + (int)((x * 13 + z * 7) % 3);
                for (int i = 0; i < nc; i++)
                {
                    // Coconuts spread evenly around the crown at 0.38·s and alternate between two
                    // heights.
                    float a = i / (float)nc * 6.283f + phase;
                    float ns = 0.38f * Mathf.Max(1f, s * 0.75f);
                    Cube(topX + Mathf.Cos(a) * 0.38f * s, topY - 0.55f - (i % 2) * 0.25f, topZ + Mathf.Sin(a) * 0.38f * s,
                        ns, ns, ns, Sw(C(coco[i % coco.Length]), 0.45f));
                }
            }
        }

        void Birch(float x, float g, float z, float s, Color leaf)
        {
            // Scales s by 1.4. Four marks go on the +x face of the trunk and three on the −z face.
            s *= 1.4f;
            float h = 4.2f * s;
            Color bark = C("ece8e0"), mark = C("3a3434");
            Cube(x, g, z, 0.45f * s, h, 0.45f * s, bark, true);
            for (int k = 0; k < 4; k++) Cube(x + 0.23f * s, g + 0.7f + k * h / 4.5f, z, 0.02f, 0.18f, 0.24f * s, mark);
            for (int k = 0; k < 3; k++) Cube(x, g + 1.2f + k * h / 3.5f, z - 0.23f * s, 0.2f * s, 0.15f, 0.02f, mark);
            // The canopy alternates between the given leaf colour and a version lifted 12% toward
            // white.
            Color hiA = Color.Lerp(leaf, Color.white, 0.12f), lo = leaf;
            Cube(x, g + h - 1.2f * s, z, 2.4f * s, 1.6f * s, 2.4f * s, Sw(lo, 0.5f));
            Cube(x + 0.3f * s, g + h + 0.3f * s, z + 0.2f * s, 1.9f * s, 1.5f * s, 1.9f * s, Sw(hiA, 0.6f));
            Cube(x - 0.2f * s, g + h + 1.6f * s, z - 0.1f * s, 1.2f * s, 1.1f * s, 1.2f * s, Sw(lo, 0.7f));
            Cube(x - 1.1f * s, g + h - 0.4f * s, z + 0.6f * s, 0.9f * s, 0.9f * s, 0.9f * s, Sw(hiA, 0.6f));
        }

        void Cypress(float x, float g, float z, float s, Color leaf)
        {
            // Scales s by 1.4. The trunk is 0.5 taller than h, so the first foliage layer at g+h
            // overlaps it.
            s *= 1.4f;
            float h = 1.6f * s;
            Cube(x, g, z, 0.4f * s, h + 0.5f, 0.4f * s, C("6b4430"), true);
            float cy = g + h;
            for (int k = 0, n = 6; k < n; k++)
            {
                // Six layers step up by s. Width eases from 1.5·s to 0.5·s along t², so t = 0.5
                // gives 1.25·s.
                float t = k / (float)(n - 1), w = Mathf.Lerp(1.5f, 0.5f, t * t) * s;
                Cube(x, cy, z, w, 1.1f * s, w, Sw(k % 2 == 0 ? leaf : Color.Lerp(leaf, Color.white, 0.1f), 0.3f + t * 0.5f));
                cy += 1f * s;
            }
        }
    }
}
