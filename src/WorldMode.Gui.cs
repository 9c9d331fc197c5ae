/*
 * Builds the box-made props for placeable items and draws the world mode's whole IMGUI layer.
 * BuildItemBoxes picks a shape by kind and calls HC once per box under parent p, passing solid on
 * to base pieces and false to the rest. For kind 9 it adds a point light only when solid is set.
 * OnGUI draws world-space labels first, then the HUD with its deferred tips while mouse and scroll
 * events are masked under open panels, then the panels, menu, death screen and options on top.
 * Toast records a message and its start time, which DrawToast fades in and out over three seconds.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode
    {
        // Monta os objetos de cenário/mobília a partir de caixas; só a peça de base ganha colisão (solid).
        void BuildItemBoxes(Transform p, int kind, bool solid)
        {
            // Kinds with no case of their own, such as 17, anything above 29 or any negative
            // value, fall through to the default build at the end.
            switch (kind)
            {
                case 0:
                    // The base column is 2.8 tall and centered at y 1.4, so its bottom sits at
                    // local y 0. The two upper boxes span about 2.5 to 5.2, and the top one is
                    // nudged off-center by (0.3, -0.2).
                    HC(p, new Vector3(0f, 1.4f, 0f), new Vector3(0.6f, 2.8f, 0.6f), C(""), false, solid, true);
                    HC(p, new Vector3(0f, 3.4f, 0f), new Vector3(3.2f, 1.8f, 3.2f), C(""), false, false, true);
                    HC(p, new Vector3(0.3f, 4.6f, -0.2f), new Vector3(2.2f, 1.2f, 2.2f), C("5fae52"), false, false, true);
                    break;
                case 1:
                    // A smaller variant of kind 0, with its top box offset the opposite way, by
                    // (-0.3, 0.2).
                    HC(p, new Vector3(0f, 1.3f, 0f), new Vector3(0.5f, 2.6f, 0.5f), C(""), false, solid, true);
                    HC(p, new Vector3(0f, 3.1f, 0f), new Vector3(3.2f, 1.6f, 3.2f), C(""), false, false, true);
                    HC(p, new Vector3(-0.3f, 4.2f, 0.2f), new Vector3(2.2f, 1.1f, 2.2f), C(""), false, false, true);
                    break;
                case 2:
                    HC(p, new Vector3(0f, 1.2f, 0f), new Vector3(0.45f, 2.4f, 0.45f), C(""), false, solid, true);
                    for (int tier = 0; tier < 4; tier++)
                    {
                        // Each tier shrinks by 0.65 and rises by 1, giving sides 2.8, 2.15, 1.5
                        // and 0.85 at y 2.4 to 5.4. Colors alternate between even and odd tiers.
                        float side = 2.8f - tier * 0.65f;
                        HC(p, new Vector3(0f, 2.4f + tier, 0f), new Vector3(side, 1f, side), C(tier % 2 == 0 ? "2e6a3a" : "3a7a44"), false, false, true);
                    }
                    break;
                case 3:
                    HC(p, new Vector3(0f, 1.6f, 0f), new Vector3(0.4f, 3.2f, 0.4f), C("ece8e0"), false, solid, true);
                    for (int mark = 0; mark < 3; mark++)
                        HC(p, new Vector3(0.21f, 0.8f + mark * 0.9f, 0f), new Vector3(0.02f, 0.15f, 0.2f), C("3a3434"), false, false, true);
                    HC(p, new Vector3(0f, 3.6f, 0f), new Vector3(2.2f, 1.6f, 2.2f), C("8ac850"), false, false, true);
                    HC(p, new Vector3(0f, 4.7f, 0f), new Vector3(1.3f, 1f, 1.3f), C("9ad860"), false, false, true);
                    break;
                case 4:
                    for (int seg = 0; seg < 5; seg++)
                        HC(p, new Vector3(seg * 0.12f, 0.5f + seg * 0.8f, 0f), new Vector3(0.4f, 0.82f, 0.4f), C(seg % 2 == 0 ? "a07a4a" : "8a6438"), false, solid && seg < 2, true);
                    for (int frond = 0; frond < 6; frond++)
                    {
                        // Six fronds sit 60 degrees apart, each made of three boxes at reach 0.5,
                        // 1.1 and 1.7 from the pivot at x 0.6. The drop of step*step*0.15 gives
                        // heights 4.2, 4.05 and 3.6, so each frond bends down faster toward its
                        // tip.
                        float ang = frond * 60f * Mathf.Deg2Rad;
                        for (int step = 0; step < 3; step++)
                        {
                            float reach = 0.5f + step * 0.6f;
                            HC(p, new Vector3(0.6f + Mathf.Cos(ang) * reach, 4.2f - step * step * 0.15f, Mathf.Sin(ang) * reach), new Vector3(0.6f, 0.12f, 0.6f), C("3fa84a"), false, false, true);
                        }
                    }
                    for (int nut = 0; nut < 3; nut++)
                        HC(p, new Vector3(0.6f + (nut - 1) * 0.25f, 3.75f, 0.15f), Vector3.one * 0.28f, C(""), false, false, true);
                    break;
                case 5:
                    HC(p, new Vector3(0f, 0.35f, 0f), new Vector3(1.3f, 0.7f, 1.2f), C(""), false, solid, true);
                    HC(p, new Vector3(0.1f, 0.8f, 0f), new Vector3(0.8f, 0.4f, 0.8f), C("5fae52"), false, false, true);
                    break;
                case 6:
                    {
                        HC(p, new Vector3(0f, 0.15f, 0f), new Vector3(1.6f, 0.3f, 1f), C("8a6040"), false, solid, true);
                        HC(p, new Vector3(0f, 0.31f, 0f), new Vector3(1.45f, 0.04f, 0.85f), C(""), false, false, true);
                        string[] flowers = { "ff5a6a", "ffd23f", "ffffff", "ff8fc0", "8a6bff" };
                        for (int i = 0; i < 8; i++)
                            HC(p, new Vector3(-0.6f + i % 4 * 0.4f, 0.5f, -0.2f + i / 4 * 0.4f), new Vector3(0.18f, 0.25f, 0.18f), C(flowers[i % flowers.Length]), false, false, true);
                        break;
                    }
                case 7:
                    HC(p, new Vector3(0f, 0.3f, 0f), new Vector3(1f, 0.6f, 0.8f), C("9a9690"), false, solid, true);
                    HC(p, new Vector3(0.2f, 0.65f, 0f), new Vector3(0.6f, 0.3f, 0.5f), C("b0aca4"), false, false, true);
                    break;
                case 8:
                    HC(p, new Vector3(0f, 0.45f, 0f), new Vector3(1.8f, 0.12f, 0.5f), C("8a6040"), false, solid, true);
                    HC(p, new Vector3(0f, 0.8f, 0.22f), new Vector3(1.8f, 0.5f, 0.08f), C("8a6040"), false, false, true);
                    // side steps by 2 from -1, so only -1 and 1 occur, placing the two side boxes
                    // at x -0.8 and 0.8.
                    for (int side = -1; side <= 1; side += 2)
                        HC(p, new Vector3(side * 0.8f, 0.22f, 0f), new Vector3(0.1f, 0.45f, 0.45f), C("3a3440"), false, false, true);
                    break;
                case 9:
                    HC(p, new Vector3(0f, 1.4f, 0f), new Vector3(0.18f, 2.8f, 0.18f), C("3a3440"), false, solid, true);
                    HC(p, new Vector3(0f, 2.95f, 0f), new Vector3(0.45f, 0.5f, 0.45f), C("ffe8a0"), true, false, true);
                    HC(p, new Vector3(0f, 3.25f, 0f), new Vector3(0.55f, 0.1f, 0.55f), C("3a3440"), false, false, true);
                    // The light is created only for solid builds, so a non-solid build of this
                    // kind gets the boxes alone. It sits at 2.9, inside the 0.45 box at 2.95,
                    // reaches 8 units and casts no shadows.
                    if (solid)
                    {
                        GameObject glow = new GameObject("Luz");
                        // worldPositionStays is false, so the localPosition set next is measured
                        // from p.
                        glow.transform.SetParent(p, false);
                        glow.transform.localPosition = new Vector3(0f, 2.9f, 0f);
                        Light light = glow.AddComponent<Light>();
                        light.type = LightType.Point;
                        light.color = C("ffe0a0");
                        light.range = 8f;
                        light.intensity = 1.1f;
                        light.shadows = LightShadows.None;
                    }
                    break;
                case 10:
                    for (int post = -1; post <= 1; post++)
                        HC(p, new Vector3(post * 0.95f, 0.5f, 0f), new Vector3(0.14f, 1f, 0.14f), C(""), false, solid, true);
                    HC(p, new Vector3(0f, 0.75f, 0f), new Vector3(2f, 0.1f, 0.08f), C(""), false, false, true);
                    HC(p, new Vector3(0f, 0.4f, 0f), new Vector3(2f, 0.1f, 0.08f), C(""), false, false, true);
                    break;
                case 11:
                    HC(p, new Vector3(0f, 0.3f, 0f), new Vector3(2.8f, 0.6f, 2.8f), C(""), false, solid, true);
                    HC(p, new Vector3(0f, 0.58f, 0f), new Vector3(2.4f, 0.06f, 2.4f), C("63b6ff"), true, false, true);
                    HC(p, new Vector3(0f, 1.2f, 0f), new Vector3(0.4f, 1.2f, 0.4f), C(""), false, false, true);
                    HC(p, new Vector3(0f, 1.85f, 0f), new Vector3(1.2f, 0.2f, 1.2f), C(""), false, false, true);
                    HC(p, new Vector3(0f, 1.97f, 0f), new Vector3(1f, 0.05f, 1f), C("8ad0ff"), true, false, true);
                    break;
                case 12:
                    // None of the four tiles takes solid, whatever the caller passed, and these
                    // are the only boxes that pass false as the last argument. Tiles with the same
                    // color argument sit on the diagonals.
                    HC(p, new Vector3(-0.45f, 0.03f, -0.45f), new Vector3(0.85f, 0.06f, 0.85f), C(""), false, false, false);
                    HC(p, new Vector3(0.45f, 0.03f, -0.45f), new Vector3(0.85f, 0.06f, 0.85f), C("a8a090"), false, false, false);
                    HC(p, new Vector3(-0.45f, 0.03f, 0.45f), new Vector3(0.85f, 0.06f, 0.85f), C("a8a090"), false, false, false);
                    HC(p, new Vector3(0.45f, 0.03f, 0.45f), new Vector3(0.85f, 0.06f, 0.85f), C(""), false, false, false);
                    break;
                case 13:
                    // Only the top takes solid here; the pedestal and the four chairs pass false.
                    HC(p, new Vector3(0f, 0.75f, 0f), new Vector3(1.2f, 0.1f, 1.2f), C("8a6040"), false, solid, true);
                    HC(p, new Vector3(0f, 0.38f, 0f), new Vector3(0.15f, 0.7f, 0.15f), C(""), false, false, true);
                    for (int chair = 0; chair < 4; chair++)
                    {
                        // Rotating forward by 0, 90, 180 and 270 degrees gives unit directions +z,
                        // +x, -z and -x. Seats therefore sit 1 unit out on each side at height
                        // 0.45, and backrests sit 1.2 out at 0.75.
                        Vector3 dir = Quaternion.Euler(0f, chair * 90f, 0f) * Vector3.forward;
                        // Chairs 0 and 2 lie on the z axis, so their backrests are wide in x and
                        // thin in z. Chairs 1 and 3 swap those sizes, so every back runs parallel
                        // to its table edge.
                        bool alongX = chair % 2 == 0;
                        HC(p, dir + Vector3.up * 0.45f, new Vector3(0.45f, 0.08f, 0.45f), C(""), false, false, true);
                        HC(p, dir * 1.2f + Vector3.up * 0.75f, new Vector3(alongX ? 0.45f : 0.08f, 0.6f, alongX ? 0.08f : 0.45f), C(""), false, false, true);
                    }
                    break;
                case 14:
                    HC(p, new Vector3(0f, 0.4f, 0f), new Vector3(1.2f, 0.8f, 1.2f), C(""), false, solid, true);
                    HC(p, new Vector3(0f, 1.4f, 0f), new Vector3(0.6f, 1.2f, 0.4f), C(""), false, false, true);
                    HC(p, new Vector3(0f, 2.25f, 0f), new Vector3(0.45f, 0.45f, 0.45f), C(""), false, false, true);
                    HC(p, new Vector3(0.45f, 1.9f, 0f), new Vector3(0.15f, 1.6f, 0.15f), C("d9b75a"), false, false, true);
                    HC(p, new Vector3(0.45f, 2.75f, 0f), new Vector3(0.4f, 0.12f, 0.12f), C("d9b75a"), false, false, true);
                    break;
                case 15:
                    HC(p, new Vector3(0f, 0.55f, 0f), new Vector3(0.12f, 1.1f, 0.12f), C(""), false, solid, true);
                    HC(p, new Vector3(0f, 1.2f, 0f), new Vector3(0.4f, 0.35f, 0.6f), C(""), false, false, true);
                    HC(p, new Vector3(0.22f, 1.35f, 0.1f), new Vector3(0.04f, 0.25f, 0.08f), C("d9433f"), false, false, true);
                    break;
                case 16:
                    for (int blade = 0; blade < 7; blade++)
                    {
                        // Stepping 2.4 radians per blade scatters the seven blades around a 0.3
                        // circle. Heights cycle 0.7, 1.0 and 1.3, and y = tall / 2 keeps every
                        // base at ground level. No blade receives solid.
                        float ang = blade * 2.4f;
                        float tall = 0.7f + blade % 3 * 0.3f;
                        HC(p, new Vector3(Mathf.Cos(ang) * 0.3f, tall / 2f, Mathf.Sin(ang) * 0.3f), new Vector3(0.07f, tall, 0.07f), C(blade % 2 == 0 ? "5fae52" : "a8d070"), false, false, true);
                    }
                    break;
                case 18:
                    HC(p, new Vector3(0f, 0.25f, 0f), new Vector3(1.9f, 0.5f, 2.3f), C(""), false, solid, true);
                    HC(p, new Vector3(0f, 0.6f, 0.05f), new Vector3(1.8f, 0.2f, 2.1f), C("f2ece0"), false, false, true);
                    HC(p, new Vector3(0f, 0.66f, -0.25f), new Vector3(1.82f, 0.14f, 1.4f), C(""), false, false, true);
                    HC(p, new Vector3(-0.45f, 0.78f, 0.8f), new Vector3(0.7f, 0.2f, 0.4f), Color.white, false, false, true);
                    HC(p, new Vector3(0.45f, 0.78f, 0.8f), new Vector3(0.7f, 0.2f, 0.4f), Color.white, false, false, true);
                    HC(p, new Vector3(0f, 0.9f, 1.12f), new Vector3(1.9f, 1.3f, 0.12f), C(""), false, false, true);
                    HC(p, new Vector3(0f, 1.6f, 1.12f), new Vector3(1.2f, 0.12f, 0.14f), C("d9b75a"), false, false, true);
                    break;
                case 19:
                    HC(p, new Vector3(0f, 0.75f, 0f), new Vector3(2f, 0.1f, 1.1f), C("8a6040"), false, solid, true);
                    // Four legs sit at every sign combination of x 0.85 and z 0.42, near the
                    // corners of the 2 by 1.1 top.
                    foreach (int lx in new[] { -1, 1 })
                        foreach (int lz in new[] { -1, 1 })
                            HC(p, new Vector3(lx * 0.85f, 0.35f, lz * 0.42f), new Vector3(0.1f, 0.7f, 0.1f), C(""), false, false, true);
                    // end picks the short side at z -0.85 or 0.85, and seat picks the x offset
                    // -0.5 or 0.5, giving four seats. Each backrest sits 0.2 further out, at z
                    // -1.05 or 1.05.
                    for (int end = -1; end <= 1; end += 2)
                        for (int seat = -1; seat <= 1; seat += 2)
                        {
                            HC(p, new Vector3(seat * 0.5f, 0.45f, end * 0.85f), new Vector3(0.45f, 0.08f, 0.45f), C(""), false, false, true);
                            HC(p, new Vector3(seat * 0.5f, 0.75f, end * 1.05f), new Vector3(0.45f, 0.6f, 0.06f), C(""), false, false, true);
                        }
                    HC(p, new Vector3(0f, 0.84f, 0f), new Vector3(0.25f, 0.12f, 0.25f), C(""), false, false, true);
                    HC(p, new Vector3(0f, 0.96f, 0f), new Vector3(0.1f, 0.18f, 0.1f), C("ff7ab0"), false, false, true);
                    break;
                case 20:
                    HC(p, new Vector3(0f, 0.25f, 0f), new Vector3(2.2f, 0.5f, 0.9f), C("a8322f"), false, solid, true);
                    HC(p, new Vector3(0f, 0.75f, 0.38f), new Vector3(2.2f, 0.6f, 0.2f), C(""), false, false, true);
                    HC(p, new Vector3(-1.05f, 0.6f, 0f), new Vector3(0.2f, 0.4f, 0.9f), C(""), false, false, true);
                    HC(p, new Vector3(1.05f, 0.6f, 0f), new Vector3(0.2f, 0.4f, 0.9f), C(""), false, false, true);
                    HC(p, new Vector3(-0.5f, 0.56f, -0.05f), new Vector3(0.9f, 0.12f, 0.7f), C("c8403a"), false, false, true);
                    HC(p, new Vector3(0.5f, 0.56f, -0.05f), new Vector3(0.9f, 0.12f, 0.7f), C("c8403a"), false, false, true);
                    break;
                case 21:
                    {
                        HC(p, new Vector3(0f, 1.3f, 0f), new Vector3(1.5f, 2.6f, 0.5f), C(""), false, solid, true);
                        string[] spines = { "a8322f", "3d6fb5", "2f8a5a", "d9b75a" };
                        // Four shelves at y 0.45, 1.05, 1.65 and 2.25 hold five books each, 20 in
                        // all, running from x -0.55 to 0.53. spines[book % 4] makes the fifth book
                        // on each shelf repeat the first color.
                        for (int shelf = 0; shelf < 4; shelf++)
                            for (int book = 0; book < 5; book++)
                                HC(p, new Vector3(-0.55f + book * 0.27f, 0.45f + shelf * 0.6f, -0.2f), new Vector3(0.2f, 0.42f, 0.14f), C(spines[book % 4]), false, false, true);
                        break;
                    }
                case 22:
                    HC(p, new Vector3(0f, 0.9f, 0f), new Vector3(2f, 1.8f, 0.7f), C("8a8478"), false, solid, true);
                    HC(p, new Vector3(0f, 1.85f, -0.05f), new Vector3(2.3f, 0.15f, 0.85f), C("6a6458"), false, false, true);
                    HC(p, new Vector3(0f, 0.55f, -0.33f), new Vector3(1f, 0.7f, 0.08f), C(""), true, false, true);
                    HC(p, new Vector3(0f, 0.3f, -0.36f), new Vector3(0.8f, 0.2f, 0.06f), C(""), true, false, true);
                    HC(p, new Vector3(0f, 2.6f, 0.1f), new Vector3(0.7f, 1.4f, 0.5f), C("8a8478"), false, false, true);
                    break;
                case 23:
                    // Three flat layers, each raised 0.01 above the last and smaller, so the upper
                    // ones stay visible over the lower. None receives solid.
                    HC(p, new Vector3(0f, 0.02f, 0f), new Vector3(2.4f, 0.03f, 1.6f), C("a8322f"), false, false, true);
                    HC(p, new Vector3(0f, 0.03f, 0f), new Vector3(2f, 0.03f, 1.2f), C("d9b75a"), false, false, true);
                    HC(p, new Vector3(0f, 0.04f, 0f), new Vector3(1.7f, 0.03f, 0.9f), C(""), false, false, true);
                    break;
                case 24:
                    HC(p, new Vector3(0f, 0.3f, 0f), new Vector3(1f, 0.6f, 0.6f), C("8a6040"), false, solid, true);
                    HC(p, new Vector3(0f, 0.66f, 0f), new Vector3(1.04f, 0.14f, 0.64f), C(""), false, false, true);
                    HC(p, new Vector3(0f, 0.45f, -0.31f), new Vector3(0.2f, 0.2f, 0.04f), C("d9b75a"), false, false, true);
                    break;
                case 25:
                    // Only the small 0.4 base takes solid, not the pole or the top box above it.
                    HC(p, new Vector3(0f, 0.05f, 0f), new Vector3(0.4f, 0.1f, 0.4f), C("3a3440"), false, solid, true);
                    HC(p, new Vector3(0f, 0.8f, 0f), new Vector3(0.08f, 1.5f, 0.08f), C("3a3440"), false, false, true);
                    HC(p, new Vector3(0f, 1.65f, 0f), new Vector3(0.45f, 0.35f, 0.45f), C("ffe8a0"), true, false, true);
                    break;
                case 26:
                    HC(p, new Vector3(0f, 0.25f, 0f), new Vector3(0.45f, 0.5f, 0.45f), C("c8704a"), false, solid, true);
                    HC(p, new Vector3(0f, 0.75f, 0f), new Vector3(0.6f, 0.5f, 0.6f), Leafy(C("")), false, false, true);
                    HC(p, new Vector3(0.1f, 1.1f, -0.05f), new Vector3(0.35f, 0.35f, 0.35f), Leafy(C("6fbf62")), false, false, true);
                    break;
                case 27:
                    HC(p, new Vector3(0f, 1.1f, 0f), new Vector3(1.4f, 2.2f, 0.6f), C(""), false, solid, true);
                    HC(p, new Vector3(0f, 1.1f, -0.31f), new Vector3(0.04f, 2f, 0.04f), C("3a2418"), false, false, true);
                    HC(p, new Vector3(-0.12f, 1.1f, -0.33f), new Vector3(0.06f, 0.2f, 0.04f), C("d9b75a"), false, false, true);
                    HC(p, new Vector3(0.12f, 1.1f, -0.33f), new Vector3(0.06f, 0.2f, 0.04f), C("d9b75a"), false, false, true);
                    HC(p, new Vector3(0f, 2.25f, 0f), new Vector3(1.5f, 0.12f, 0.66f), C(""), false, false, true);
                    break;
                case 28:
                    // Only the left post takes solid; the right post and the panel boxes pass
                    // false.
                    HC(p, new Vector3(-0.3f, 0.8f, 0.15f), new Vector3(0.08f, 1.6f, 0.08f), C(""), false, solid, true);
                    HC(p, new Vector3(0.3f, 0.8f, 0.15f), new Vector3(0.08f, 1.6f, 0.08f), C(""), false, false, true);
                    HC(p, new Vector3(0f, 1.3f, 0f), new Vector3(1.1f, 0.9f, 0.08f), C("d9b75a"), false, false, true);
                    HC(p, new Vector3(0f, 1.3f, -0.05f), new Vector3(0.95f, 0.75f, 0.04f), C(""), false, false, true);
                    HC(p, new Vector3(0f, 1.08f, -0.08f), new Vector3(0.95f, 0.3f, 0.03f), C(""), false, false, true);
                    HC(p, new Vector3(0.25f, 1.5f, -0.08f), new Vector3(0.18f, 0.18f, 0.03f), C(""), false, false, true);
                    break;
                case 29:
                    HC(p, new Vector3(0f, 0.55f, 0f), new Vector3(1.6f, 1.1f, 0.6f), C("1a1820"), false, solid, true);
                    HC(p, new Vector3(0f, 1.3f, 0.15f), new Vector3(1.6f, 0.4f, 0.3f), C("1a1820"), false, false, true);
                    HC(p, new Vector3(0f, 0.82f, -0.35f), new Vector3(1.4f, 0.06f, 0.2f), Color.white, false, false, true);
                    // Six keys spaced 0.24 apart run from x -0.6 to 0.6, resting on the 1.4-wide
                    // white strip.
                    for (int key = 0; key < 6; key++)
                        HC(p, new Vector3(-0.6f + key * 0.24f, 0.86f, -0.32f), new Vector3(0.08f, 0.04f, 0.12f), C("1a1820"), false, false, true);
                    HC(p, new Vector3(0f, 0.25f, -0.75f), new Vector3(0.8f, 0.5f, 0.35f), C(""), false, false, true);
                    break;
                // Default build, used for every kind without its own case.
                default:
                    HC(p, new Vector3(0f, 1.2f, 0f), new Vector3(0.5f, 2.4f, 0.5f), C(""), false, solid, true);
                    HC(p, new Vector3(0f, 3f, 0f), new Vector3(2.8f, 1.6f, 2.8f), C(""), false, false, true);
                    for (int fruit = 0; fruit < 6; fruit++)
                    {
                        // 1.05 radians is close to 60 degrees, so six fruits ring the canopy at
                        // radius 1.3. Heights alternate between 2.4 and 3.0 by parity, as do the
                        // colors.
                        float ang = fruit * 1.05f;
                        HC(p, new Vector3(Mathf.Cos(ang) * 1.3f, 2.4f + fruit % 2 * 0.6f, Mathf.Sin(ang) * 1.3f), Vector3.one * 0.26f, C(fruit % 2 == 0 ? "e8402a" : "ffb020"), false, false, true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Unity calls OnGUI once per IMGUI event, not once per frame, so everything below,
        /// including the event masking, is redone for each layout, repaint, mouse and scroll event.
        /// </summary>
        void OnGUI()
        {
            // Nothing is drawn unless the world is running or loading.
            if (!running && !loading) return;
            // Gui.Begin runs before any drawing, including the loading screen.
            Gui.Begin();
            if (wrap == null)
            {
                // The styles are built on the first call because GUI.skin can only be read inside
                // OnGUI. wrapSmall copies wrap and changes only the font size, to 16.
                wrap = new GUIStyle(GUI.skin.label) { wordWrap = true, richText = true, fontSize = 22 };
                wrap.normal.textColor = Color.white;
                wrapSmall = new GUIStyle(wrap) { fontSize = 16 };
            }
            // Loading takes priority and returns before the camera check, so the loading screen
            // shows even with no camera.
            if (loading) { DrawLoading(); return; }
            // Everything after this needs cam, so without it nothing else is drawn.
            if (cam == null) return;

            // World-anchored overlays go first, so every HUD element drawn after them covers them.
            DrawDiveOverlay();
            DrawNameplates();
            DrawLootOwners();
            DrawLotLabels();
            DrawBuffMarks();
            DrawPetName();
            DrawMyName();
            DrawBubbles();
            Hud.DrawPopups(cam);

            // Telas de texto grande: engole scroll e cliques pra nada rolar junto por baixo
            Event evBlock = Event.current;
            EventType evt = evBlock.type;
            // Only mouse and scroll events are masked. Layout, Repaint and key events pass, so the
            // HUD still lays out and paints under an open panel.
            bool blockScroll = (BigPanel || dialog != null || inspect != null || showWardrobe || showTree || showMap || showInv || showForge
                                || showRuneTable || showStarter || showTrade || showCompanions || showSocial || menuOpen || showControls || dead || Options.Open)
                               && (evt == EventType.ScrollWheel || evt == EventType.MouseDown || evt == EventType.MouseUp || evt == EventType.MouseDrag);
            // With the type set to Ignore, the HUD widgets drawn before the restore do not react
            // to this event.
            if (blockScroll) evBlock.type = EventType.Ignore;

            // Dicas de controle do HUD adiadas: saem por ÚLTIMO neste frame.
            Hud.DeferTips = true; Hud.Deferred = null;
            if (player != null)
            {
                DrawFrame();
                // On a boat, the boat and ship HP HUDs replace the skill squares, and riding shows
                // the ride HUD instead. Potion, memento and mount slot are drawn whenever a player
                // exists.
                if (onBoat) { DrawBoatHud(); DrawShipHpHud(); }
                else if (!Riding)
                {
                    // The skill squares are centered horizontally, 92 units above the bottom of
                    // the Gui area.
                    Hud.DrawSkillSquares(player, Gui.W / 2f, Gui.H - 92f);
                    DrawBuffBar(); DrawWeaponBar();
                }
                else DrawRideHud();
                DrawPotion();
                DrawMemento();
                DrawMountSlot();
            }
            // The compact map is used only when mapCompact is set outside the sky and dungeon; in
            // every other case the minimap is drawn.
            if (mapCompact && !inSky && !inDungeon) DrawCompactMap(); else DrawMinimap();
            DrawClock();
            DrawZoneTitle();
            DrawRealmTag();
            DrawQuest();
            DrawBossBar();
            DrawColosseumHud();
            DrawHudButtons();
            DrawChat();
            DrawToast();
            // A tip queued during the earlier draws runs once and is cleared, so it does not
            // repeat on the next event.
            if (pendingTip != null) { pendingTip(); pendingTip = null; }
            // The prompt needs a nearest target, unlocked input, a target usable from a boat when
            // aboard, and a player neither riding nor seated. Otherwise the seated hint, then the
            // boat hint, take the slot.
            if (nearest != null && !InputLocked && (!onBoat || nearest.boatUse) && !Riding && !(player != null && player.sitting))
            {
                DrawSeaSummonCard(); DrawPrompt();
            }
            else if (player != null && player.sitting && !InputLocked)
                DrawHint("Sentado  -  Insert, F, WASD ou Espaço para levantar  •  5-8 emotes");
            else if (onBoat && !InputLocked)
                DrawHint(mySeat != 0 ? "PgUp / PgDn trocar de assento (o leme é o assento 1)  •  F desembarcar / soltar"
                         : IsGalleon ? "W/S velocidade  •  A/D leme  •  Q/E canhões  •  PgUp/PgDn assento  •  F soltar o leme / desembarcar"
                         : "W/S velocidade  •  A/D leme  •  PgUp/PgDn assento  •  F soltar o leme / desembarcar");
            if (KeyboardBrain.AutoRun && player != null) DrawAutoRun();
            VoiceChat.DrawHud(cam);
            // Tips deferred while DeferTips was true run here, after every HUD element. Both
            // values are then reset so the panels drawn later do not defer.
            if (Hud.Deferred != null) { Hud.Deferred(); Hud.Deferred = null; }
            Hud.DeferTips = false;

            // Restoring the original type lets the panels below receive the click or scroll that
            // the HUD ignored.
            if (blockScroll) evBlock.type = evt;

            DrawPlayerCard();       // vem antes dos paineis, que desenham por cima
            DrawInspect();          // abaixo dos paineis principais
            // Later calls paint over earlier ones, so the order of these panels is their stacking
            // order.
            if (dialog != null) DrawDialog();
            if (showTree) DrawTree();
            if (showMap) DrawMap();
            if (showInv) DrawInventory();
            if (showForge) DrawForge();
            if (showWardrobe) DrawWardrobe();
            if (showRuneTable) DrawRuneTable();
            if (showStarter) DrawStarter();
            if (showTrade) DrawTrade();
            if (showCompanions) DrawCompanions();
            if (showSocial) DrawSocialPanel();
            if (showStorage) DrawStorage();
            if (showShipyard) DrawShipyard();
            DrawBuildBar();
            // Under the options or the controls the menu is shown but takes no clicks.
            if (menuOpen) { GUI.enabled = !Options.Open && !showControls; DrawMenu(); GUI.enabled = true; }
            if (showControls) DrawControlsBox();
            // The death screen comes after the menu and controls, so it covers them. Options.Draw
            // is last and covers everything.
            if (dead) DrawDeath();
            Options.Draw();
        }

        /// <summary>
        /// Uses unscaled time, so the toast still runs out while Time.timeScale is 0 or slowed. A
        /// new call replaces any toast on screen and restarts its timer.
        /// </summary>
        void Toast(string title, string sub, Color accent) { toastTitle = title; toastSub = sub; toastAt = Time.unscaledTime; toastCol = accent; }
        void DrawToast()
        {
            float age = Time.unscaledTime - toastAt;
            // A null title means no toast. Past 3 seconds it stays hidden until Toast is called
            // again.
            if (toastTitle == null || age > 3f) return;
            // The alpha fades in over 0.2 s and out over the last 0.5 s: age 0.1 gives 0.5, age 1
            // gives 1, and age 2.75 gives 0.5.
            float a = Mathf.Clamp01(age * 5f) * Mathf.Clamp01((3f - age) * 2f);
            float w = 380f, h = 60f;
            // The box slides down 12 units while fading in: y is 138 at age 0 and settles at 150
            // from age 0.2 on.
            Rect r = new Rect(Gui.W / 2f - w / 2f, 150f - (1f - Mathf.Clamp01(age * 5f)) * 12f, w, h);
            Gui.Rect(r, new Color(1, 1, 1, 0.13f * a));
            // A 2-unit strip in the accent color runs along the top edge at 0.8 of the fade.
            Gui.Rect(new Rect(r.x, r.y, r.width, 2f), new Color(toastCol.r, toastCol.g, toastCol.b, 0.8f * a));
            Gui.Frame(r, new Color(1, 1, 1, 0.35f * a), 1f);
            // The title sits in the top 26 units at size 20. The subtitle sits below it at size 14
            // and 0.75 of the alpha.
            Gui.Text(new Rect(r.x, r.y + 6f, r.width, 26f), toastTitle, 20, new Color(1, 1, 1, a), TextAnchor.MiddleCenter, FontStyle.Bold);
            Gui.Text(new Rect(r.x, r.y + 32f, r.width, 22f), toastSub, 14, new Color(1, 1, 1, 0.75f * a), TextAnchor.MiddleCenter, FontStyle.Bold);
        }
    }
}
