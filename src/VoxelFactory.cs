/*
 * Builds a character's hair out of coloured boxes attached to a head transform, choosing the
 * layout from a style number. BuildHairShape first reduces the style index with CharacterLook.Mod,
 * derives a lighter and a darker tint from the base colour, and handles two styles (52 and 16)
 * that return early with layouts of their own. Every other style first gets a shared crown and
 * nape shell (side panels too, unless the style is in the bald list), and a shared fringe when the
 * style is below 36 and not on an exclusion list. A switch then adds the style's own pieces, and a
 * final step adds side locks to three styles when fem is set. Every piece goes through Cube, and
 * some go through Fringe; Cube's result is rotated through its transform where a piece must tilt.
 */
using UnityEngine;

namespace SelvaNex
{
    public static partial class VoxelFactory
    {
        /// <summary>
        /// Adds every hair piece for one style under head. hair is the base colour from which the
        /// lighter and darker tints are derived. fem is read only at the end, to add side locks for
        /// styles 0, 3 and 4. skin is read only by style 52; when it is null a fixed hex colour is
        /// used. Nothing is returned: the pieces exist only through the Cube and Fringe calls made
        /// along the way.
        /// </summary>
        static void BuildHairShape(Transform head, int style, Color hair, bool fem, Color? skin = null)
        {
            // style indexes CharacterLook.HairStyleNames. Every hairstyle emits
            // voxels directly and manages its own front parting, so we only apply a
            // generic crown/back shell + an optional shared fringe for the styles that
            // need one (no skullcap cap here - the cap was bloating every cut).
            // Palette: simple two-tone (base + shadow) with one subtle highlight - kept
            // flat and plain so the cuts read as the same blocky painted-block style as
            // the rest of the rig rather than finely shaded.
            Color shine = Color.Lerp(hair, Color.white, 0.13f);
            // Every style comparison below sees this reduced value rather than the caller's raw
            // index, so the reduction has to run before the bald test and the early returns.
            style = CharacterLook.Mod(style, CharacterLook.HairStyleNames.Length);

            // Styles in this list skip the two shared side panels drawn after the crown. Some of
            // them then draw thinner, darker sides of their own inside their case.
            bool bald = style == 9 || style == 16 || style == 14 || style == 39;
            // Tint example: with a base of (0.4, 0.2, 0.1), shine comes out as about (0.478,
            // 0.304, 0.217), moved 13% toward white, and shadow as (0.28, 0.14, 0.07), moved 30%
            // toward black. Both tints follow any base colour the caller passes in.
            Color shadow = Color.Lerp(hair, Color.black, 0.3f);

            // Style 52 draws bare scalp in the skin colour instead of hair, so it is handled
            // before any hair-coloured shell is created.
            if (style == 52)
            { // Egg Bald - bare scalp with a small highlight.
                // skin falls back to this hex value only when the caller passed null. The base
                // hair colour is never used for this style.
                Color skn = skin ?? Hex("f5c9a3");
                // The two skin slabs are stacked, a wide one at 0.535 and a narrower one at 0.570,
                // so the top of the head steps inward. The small piece on the next-but-one line
                // sits slightly above the upper slab.
                Cube(head, new Vector3(0f, 0.535f, -0.010f), new Vector3(0.38f, 0.06f, 0.42f), skn);
                Cube(head, new Vector3(0f, 0.570f, -0.020f), new Vector3(0.26f, 0.02f, 0.30f), skn);
                // The highlight is the skin colour moved 22% toward white. It is the only piece
                // here that gets the extra false and emis: false arguments.
                Cube(head, new Vector3(0.07f, 0.581f, 0.04f), new Vector3(0.08f, 0.006f, 0.08f), Color.Lerp(skn, Color.white, 0.22f), false, emis: false);
                // Returning here skips the shared crown, the shared fringe, the switch and the fem
                // side locks, so style 52 consists of exactly three pieces.
                return;
            }
            // Style 16 replaces the whole shared shell with its own thinner version: a 0.05-tall
            // top slab, and back and side walls in the shadow tint instead of the base colour.
            if (style == 16)
            { // Bob + bangs (same taper/flare as the cap cut).
                // This top slab is only 0.05 tall, compared with the 0.10-tall shared crown it
                // stands in for.
                Cube(head, new Vector3(0f, 0.515f, 0f), new Vector3(0.54f, 0.050f, 0.54f), hair);
                // Same centre as the shared nape, but only 0.04 deep and shaded with shadow.
                Cube(head, new Vector3(0, 0.360f, -0.260f), new Vector3(0.54f, 0.30f, 0.04f), shadow);
                // The side walls are 0.030 wide at x = ±0.262, which is thinner and further in
                // than the shared 0.06-wide walls at ±0.270.
                Cube(head, new Vector3(-0.262f, 0.420f, -0.02f), new Vector3(0.030f, 0.16f, 0.46f), shadow);
                Cube(head, new Vector3( 0.262f, 0.420f, -0.02f), new Vector3(0.030f, 0.16f, 0.46f), shadow);
                // tight flush fringe with a clean face-framing gap
                Cube(head, new Vector3(0f, 0.500f, 0.255f), new Vector3(0.46f, 0.040f, 0.03f), hair);
                // Returning skips the shared fringe and the fem side locks. The hand-placed fringe
                // just above takes the fringe's place for this style.
                return;
            }

            // crown + nape for every style; the sides are skipped for the bald styles
            Cube(head, new Vector3(0, 0.530f, -0.02f), new Vector3(0.56f, 0.10f, 0.54f), hair);
            // A narrower second layer (0.44 × 0.44) sits on the 0.56-wide crown, so the top of the
            // head steps inward instead of ending flat.
            Cube(head, new Vector3(0, 0.595f, -0.03f), new Vector3(0.44f, 0.06f, 0.44f), hair);
            // The shared nape panel is drawn for every style that reaches this point, bald ones
            // included.
            Cube(head, new Vector3(0, 0.360f, -0.260f), new Vector3(0.56f, 0.38f, 0.10f), hair);
            // For the bald styles only the crown layers and the nape remain, so a case can supply
            // its own thinner sides without overlapping the shared ones.
            if (!bald)
            {
                // Left and right walls are mirror images: the same size at x = -0.270 and x =
                // +0.270.
                Cube(head, new Vector3(-0.270f, 0.380f, -0.02f), new Vector3(0.06f, 0.30f, 0.50f), hair);
                Cube(head, new Vector3( 0.270f, 0.380f, -0.02f), new Vector3(0.06f, 0.30f, 0.50f), hair);
            }
            // Shared fringe for the styles that want one (everything except the ones
            // that build their own bangs/sidewall into their cap or long hair below).
            if (style < 36 && style != 12 && style != 11 && style != 15 && style != 17 &&
                style != 23 && style != 14 && style != 25 && style != 28 && style != 35 &&
                style != 26 && style != 7 && style != 31)
                Fringe(head, hair, shine, 0.46f, 0.085f, 0.53f, 0.255f, false, 7);

            // At this point the shared crown and nape exist, and the shared fringe exists for
            // styles below 36 that are not excluded. Each case only adds pieces on top. A style
            // with no case of its own, such as 13, falls to default.
            switch (style)
            {
                // Style 0 is in the fem list at the end, so with fem set it also gets the two side
                // locks.
                case 0:
                { // Bun up top
                    for (int i = 0; i < 7; i++)
                    {
                        // The seven bun pieces are spaced 2π/7 apart. For i = 0: ang = 0, so p =
                        // (0.19, 0.62, -0.04) and the rotation is Euler(0, 0, 50).
                        float ang = i / 7f * Mathf.PI * 2f;
                        Vector3 p = new Vector3(Mathf.Cos(ang) * 0.19f, 0.62f, Mathf.Sin(ang) * 0.19f - 0.04f);
                        // Even pieces use the base colour and odd pieces use shine. Because 7 is
                        // odd, pieces 0 and 6 sit next to each other and are both base colour.
                        var c = Cube(head, p, new Vector3(0.15f, 0.18f, 0.15f), i % 2 == 0 ? hair : shine);
                        // Pitch is sin(ang)·-50 and roll is cos(ang)·50, so each piece's tilt
                        // changes with its place around the ring.
                        c.transform.localRotation = Quaternion.Euler(Mathf.Sin(ang) * -50f, 0f, Mathf.Cos(ang) * 50f);
                    }
                    // A shine block sits in the middle of the ring, slightly above the ring height
                    // (0.650 against 0.62).
                    Cube(head, new Vector3(0, 0.650f, -0.05f), new Vector3(0.22f, 0.12f, 0.22f), shine);
                    break;
                }
                case 1:
                { // Straight long
                    // The back panel spans y from -0.25 to 0.35 (centre 0.05, height 0.60), far
                    // below the shared nape.
                    Cube(head, new Vector3(0, 0.05f, -0.28f), new Vector3(0.58f, 0.60f, 0.10f), hair);
                    Cube(head, new Vector3(-0.29f, 0.1f, -0.08f), new Vector3(0.08f, 0.50f, 0.30f), hair);
                    Cube(head, new Vector3(0.29f, 0.1f, -0.08f), new Vector3(0.08f, 0.50f, 0.30f), hair);
                    // The shine strip at y = -0.24 lies along the bottom edge of the back panel.
                    Cube(head, new Vector3(0, -0.24f, -0.30f), new Vector3(0.40f, 0.20f, 0.08f), shine);
                    break;
                }
                case 2:
                { // Ponytail
                    Cube(head, new Vector3(0.0f, 0.5f, -0.33f), new Vector3(0.16f, 0.16f, 0.10f), shine);
                    // The tail is tilted 18° about x through the transform of the piece Cube
                    // returns.
                    Cube(head, new Vector3(0f, 0.2f, -0.42f), new Vector3(0.16f, 0.55f, 0.14f), hair).transform.localRotation = Quaternion.Euler(-18f, 0, 0);
                    // A shine cap sits at the lower end of the tail, further back (z = -0.50) than
                    // the tail's centre.
                    Cube(head, new Vector3(0, -0.08f, -0.50f), new Vector3(0.12f, 0.20f, 0.12f), shine);
                    break;
                }
                case 3:
                { // Ridge of blocks along the crown - shallow so it stays on the head.
                    for (int i = 0; i < 5; i++)
                    {
                        // The height follows a sine across the five blocks: about 0.660, 0.696,
                        // 0.710, 0.694 and 0.657. z steps from 0.18 down to -0.26 in 0.11
                        // increments.
                        Cube(head, new Vector3(0f, 0.66f + Mathf.Sin(i * 0.8f) * 0.05f, 0.18f - i * 0.11f),
                            new Vector3(0.12f, 0.26f, 0.10f), i % 2 == 0 ? hair : shine);
                    }
                    break;
                }
                case 4:
                { // Bob
                    // Two small top blocks, one shine and one base colour, placed at diagonal
                    // offsets. Style 4 also gets the fem side locks.
                    Cube(head, new Vector3(0.12f, 0.62f, 0.05f), new Vector3(0.20f, 0.1f, 0.2f), shine);
                    Cube(head, new Vector3(-0.1f, 0.62f, -0.1f), new Vector3(0.20f, 0.12f, 0.20f), hair);
                    break;
                }
                case 5:
                { // Messy bun
                    Cube(head, new Vector3(0.0f, 0.7f, -0.12f), new Vector3(0.24f, 0.22f, 0.24f), hair);
                    // The pencil uses a fixed hex colour rather than the hair colours. It is
                    // rotated by yaw 30 and roll 20.
                    Cube(head, new Vector3(0, 0.72f, -0.12f), new Vector3(0.36f, 0.04f, 0.04f), Hex("e8c070")).transform.localRotation = Quaternion.Euler(0, 30, 20); // pencil
                    break;
                }
                case 6:
                { // Pigtails - short pull-throughs at the ear so the pigtail springs from under each lug
                    // The loop runs once with side = -1 and once with 1, mirroring each x offset
                    // and the roll.
                    foreach (float side in new[] { -1f, 1f })
                    {
                        // The tie uses a fixed hex colour and sits at x = ±0.31, where the tail
                        // starts.
                        Cube(head, new Vector3(side * 0.31f, 0.50f, -0.10f), new Vector3(0.10f, 0.10f, 0.1f), Hex("ff5a8a")); // tie
                        // The tail's roll is side·12°, so the two tails tilt in mirrored
                        // directions.
                        Cube(head, new Vector3(side * 0.40f, 0.22f, -0.12f), new Vector3(0.15f, 0.55f, 0.15f), hair).transform.localRotation = Quaternion.Euler(0, 0, side * 12f);
                        Cube(head, new Vector3(side * 0.45f, -0.06f, -0.12f), new Vector3(0.12f, 0.14f, 0.12f), shine);
                    }
                    break;
                }
                case 7:
                { // Straight with thick fringe - sleek with a clean middle part (7)
                    // long flat-ish side curtains framing the front
                    Cube(head, new Vector3(-0.29f, 0.22f, 0.02f), new Vector3(0.08f, 0.36f, 0.46f), hair);
                    // The right curtain mirrors the left one at x = -0.29.
                    Cube(head, new Vector3(0.29f, 0.22f, 0.02f), new Vector3(0.08f, 0.36f, 0.46f), hair);
                    // This back panel is 0.62 wide, wider than the 0.56 shared nape.
                    Cube(head, new Vector3(0, 0.2f, -0.29f), new Vector3(0.62f, 0.40f, 0.10f), hair);
                    // Style 7 is excluded from the shared fringe, so this call is its only fringe.
                    // Its values differ from the shared call: 0.50 instead of 0.46, 0.08 instead
                    // of 0.085 and 0.258 instead of 0.255.
                    Fringe(head, hair, shine, 0.50f, 0.08f, 0.53f, 0.258f, false, 7); // straight bangs (7)
                    break;
                }
                case 8:
                { // Tied-back
                    Cube(head, new Vector3(0, 0.3f, -0.32f), new Vector3(0.2f, 0.2f, 0.1f), hair);
                    // The six segments alternate x between -0.02 and 0.02. y drops by 0.15 per
                    // segment (from 0.12 to -0.63) and z moves back from -0.36 to -0.435.
                    for (int i = 0; i < 6; i++)
                        Cube(head, new Vector3(i % 2 == 0 ? -0.02f : 0.02f, 0.12f - i * 0.15f, -0.36f - i * 0.015f), new Vector3(0.14f, 0.15f, 0.12f), i % 2 == 0 ? hair : shine);
                    // The end tie uses a fixed hex colour and hangs below the last segment.
                    Cube(head, new Vector3(0, -0.80f, -0.45f), new Vector3(0.08f, 0.06f, 0.08f), Hex("ff5a8a"));
                    break;
                }
                case 9:
                { // Buzz - close to the head, glossy top
                    // Style 9 is in the bald list, so the shared sides are missing. The thin 0.04
                    // sides below are moved 40% toward black, darker than shadow. The style is
                    // below 36 and not excluded, so it still gets the shared fringe.
                    Cube(head, new Vector3(0f, 0.62f, 0.06f), new Vector3(0.50f, 0.12f, 0.46f), hair);
                    Cube(head, new Vector3(0.08f, 0.66f, 0.16f), new Vector3(0.40f, 0.1f, 0.30f), shine)
                        .transform.localRotation = Quaternion.Euler(-10f, 0, -12f);
                    // darker shaved sides over the ears
                    Cube(head, new Vector3(-0.27f, 0.38f, -0.02f), new Vector3(0.04f, 0.24f, 0.46f), Color.Lerp(hair, Color.black, 0.4f));
                    // This mirrors the left shaved side at x = -0.27.
                    Cube(head, new Vector3(0.27f, 0.38f, -0.02f), new Vector3(0.04f, 0.24f, 0.46f), Color.Lerp(hair, Color.black, 0.4f));
                    break;
                }
                case 10:
                { // Space buns - wild
                    // Eleven pieces are spaced 2π/11 apart at radius 0.22. Their pitch has an
                    // extra -10° on top of the angle-based term.
                    for (int i = 0; i < 11; i++)
                    {
                        float ang = i / 11f * Mathf.PI * 2f;
                        Vector3 p = new Vector3(Mathf.Cos(ang) * 0.22f, 0.64f, Mathf.Sin(ang) * 0.22f - 0.08f);
                        Cube(head, p, new Vector3(0.15f, 0.28f, 0.15f), i % 2 == 0 ? hair : shine)
                            .transform.localRotation = Quaternion.Euler(Mathf.Sin(ang) * -55f - 10f, 0f, Mathf.Cos(ang) * 55f);
                    }
                    // A shine block above the ring centre closes the gap between the ring pieces.
                    Cube(head, new Vector3(0, 0.70f, -0.1f), new Vector3(0.26f, 0.16f, 0.26f), shine);      // cradle merges both puffs
                    // Three tails at x = -0.15, 0 and 0.15 get rolls of -18°, 0° and 18° from
                    // (i-1)·18.
                    for (int i=0;i<3;i++)
                        Cube(head, new Vector3(-0.15f + i*0.15f, 0.04f, -0.34f), new Vector3(0.14f,0.5f,0.12f), hair)
                            .transform.localRotation = Quaternion.Euler(-20, 0, (i-1)*18);                 // wild tails
                    break;
                }
                case 11:
                { // Straight with long side bangs (11)
                    // straight hair that flows over the shoulders, with long
                    // curtains framing a (near-straight) fringe
                    Fringe(head, hair, shine, 0.52f, 0.09f, 0.53f, 0.255f, centerGap: true, steps: 8);
                    // Style 11 is excluded from the shared fringe because its own Fringe call just
                    // above, with centerGap and 8 steps, takes its place. The two narrow pieces
                    // here hang beside the face.
                    Cube(head, new Vector3(-0.25f, 0.14f, 0.18f), new Vector3(0.10f, 0.42f, 0.10f), hair);
                    Cube(head, new Vector3( 0.25f, 0.14f, 0.18f), new Vector3(0.10f, 0.42f, 0.10f), hair);
                    // The back panel spans y from about -0.425 to 0.325.
                    Cube(head, new Vector3(0, -0.05f, -0.29f), new Vector3(0.60f, 0.75f, 0.10f), hair);
                    // The shine strip sits at y = -0.40, along the bottom of the back panel.
                    Cube(head, new Vector3(0, -0.40f, -0.30f), new Vector3(0.60f, 0.08f, 0.08f), shine);
                    break;
                }
                case 12:
                { // Side sweep - shaved left with long right sweep (12)
                    // thick swept fringe spanning the forehead
                    Cube(head, new Vector3(-0.06f, 0.44f, 0.25f), new Vector3(0.44f, 0.14f, 0.07f), hair)
                        .transform.localRotation = Quaternion.Euler(0f, 0f, -14f);
                    // Style 12 is excluded from the shared fringe. The tilted slab above (roll
                    // -14°) and this tip together take the fringe's place.
                    Cube(head, new Vector3(-0.20f, 0.30f, 0.24f), new Vector3(0.10f, 0.18f, 0.06f), shine);  // sweep tip over the ear
                    // A shine slab on top, offset toward +x.
                    Cube(head, new Vector3(0.1f, 0.62f, -0.04f), new Vector3(0.36f, 0.08f, 0.40f), shine);  // side sweep
                    break;
                }
                case 14:
                { // Flat top with pick comb
                    // Style 14 is bald, so these 0.03-wide shadow walls replace the shared sides.
                    // The style is also excluded from the shared fringe.
                    Cube(head, new Vector3(-0.27f, 0.40f, -0.02f), new Vector3(0.03f, 0.20f, 0.46f), shadow);
                    Cube(head, new Vector3( 0.27f, 0.40f, -0.02f), new Vector3(0.03f, 0.20f, 0.46f), shadow);
                    // The shine top at 0.62 is narrower in x (0.30) than it is deep (0.50).
                    Cube(head, new Vector3(0, 0.62f, -0.02f), new Vector3(0.30f, 0.08f, 0.50f), shine); // flatter higher top
                    // The comb uses a fixed hex colour, independent of the hair colour. The handle
                    // on the next line is base colour.
                    Cube(head, new Vector3(0, 0.70f, -0.14f), new Vector3(0.14f, 0.10f, 0.12f), Hex("f0f0f0")); // paddle comb
                    Cube(head, new Vector3(0, 0.76f, 0.02f), new Vector3(0.11f, 0.08f, 0.30f), hair)
                        .transform.localRotation = Quaternion.Euler(-12, 0, 0);                           // pick handle
                    // This flat band at z = 0.255 is the only piece at the fringe depth, since the
                    // shared fringe is skipped for this style.
                    Cube(head, new Vector3(0, 0.490f, 0.255f), new Vector3(0.40f, 0.06f, 0.04f), hair);    // hat line
                    break;
                }
                case 15:
                { // Sunken crown - rings the whole head with one flat side part.
                    // The shine cap is pitched 8° about x.
                    Cube(head, new Vector3(0.0f, 0.600f, 0f), new Vector3(0.54f, 0.12f, 0.52f), shine)
                        .transform.localRotation = Quaternion.Euler(8f, 0, 0);
                    Cube(head, new Vector3(0f, 0.580f, 0.22f), new Vector3(0.50f, 0.12f, 0.10f), hair);
                    Cube(head, new Vector3(0f, 0.440f, -0.31f), new Vector3(0.50f, 0.20f, 0.06f), shine);
                    // Four thin shadow lines sit at x = -0.18, -0.06, 0.06 and 0.18. Their z
                    // alternates between 0.05 and -0.03 through (i % 2).
                    for (int i = 0; i < 4; i++)
                        Cube(head, new Vector3(-0.18f + i * 0.12f, 0.665f, 0.05f - (i % 2) * 0.08f), new Vector3(0.05f, 0.02f, 0.30f), shadow);
                    break;
                }
                case 17:
                { // Sea breeze - full crown swept back from a clean forehead.
                    // Five swept blocks: x runs from -0.2 to 0.2, height alternates between 0.62
                    // and 0.66, z steps back from 0.14 to 0.02, and roll goes from -28° to -12° in
                    // steps of 4°.
                    for (int i = 0; i < 5; i++)
                        Cube(head, new Vector3(-0.2f + i * 0.1f, 0.620f + (i % 2) * 0.04f, 0.14f - i * 0.03f), new Vector3(0.16f, 0.16f, 0.36f), i % 2 == 0 ? hair : shine)
                            .transform.localRotation = Quaternion.Euler(-20, 0, -28 + i * 4);
                    // Style 17 is excluded from the shared fringe, so this rolled slab and the two
                    // small pieces after it form the front.
                    Cube(head, new Vector3(0.12f, 0.48f, 0.27f), new Vector3(0.34f, 0.16f, 0.08f), hair).transform.localRotation = Quaternion.Euler(0, 0, 18);
                    Cube(head, new Vector3(-0.2f, 0.43f, 0.27f), new Vector3(0.12f, 0.12f, 0.06f), shine);
                    Cube(head, new Vector3(0.22f, 0.32f, 0.22f), new Vector3(0.08f, 0.20f, 0.08f), hair);
                    break;
                }
                case 18:
                { // Tousled - fringe ring + forward coils, crown left bare.
                    // Four blocks at x = -0.15 to 0.15, each pitched -25°, with rolls of -15°,
                    // -5°, 5° and 15° from (i-1.5)·10.
                    for (int i = 0; i < 4; i++)
                        Cube(head, new Vector3(-0.15f + i * 0.1f, 0.630f, 0.04f), new Vector3(0.12f, 0.16f, 0.20f), i % 2 == 0 ? shine : hair)
                            .transform.localRotation = Quaternion.Euler(-25, 0, (i - 1.5f) * 10);
                    // The back panel reaches down to y = -0.14.
                    Cube(head, new Vector3(0f, 0.06f, -0.30f), new Vector3(0.50f, 0.40f, 0.10f), hair);
                    // Three lower pieces at y = -0.18 with rolls of -14°, 0° and 14°. Only the
                    // middle one uses shine.
                    for (int i = 0; i < 3; i++)
                        Cube(head, new Vector3(-0.16f + i * 0.16f, -0.18f, -0.32f), new Vector3(0.14f, 0.16f, 0.08f), i == 1 ? shine : hair)
                            .transform.localRotation = Quaternion.Euler(-10, 0, (i - 1) * 14);
                    break;
                }
                case 19:
                { // Heart pleat - tied bun + braid, heart band on the bun.
                    // The band uses a fixed hex colour and sits in front of the bun that follows.
                    Cube(head, new Vector3(0f, 0.66f, -0.22f), new Vector3(0.18f, 0.12f, 0.14f), Hex("ff5a8a"));
                    // The bun is pitched 30° about x, and the braid below it is pitched -12°.
                    Cube(head, new Vector3(0f, 0.62f, -0.40f), new Vector3(0.20f, 0.22f, 0.26f), hair).transform.localRotation = Quaternion.Euler(30, 0, 0);
                    Cube(head, new Vector3(0f, 0.30f, -0.55f), new Vector3(0.17f, 0.50f, 0.15f), shine)
                        .transform.localRotation = Quaternion.Euler(-12, 0, 0);
                    // A base-colour end block sits below the braid at z = -0.60.
                    Cube(head, new Vector3(0f, -0.02f, -0.60f), new Vector3(0.12f, 0.20f, 0.12f), hair);
                    break;
                }
                case 20:
                { // Stacked layers down the sides and back.
                    // Five tiers from y = 0.20 down to -0.40, each with a left piece, a right
                    // piece and a back piece.
                    for (int i = 0; i < 5; i++)
                    {
                        // s alternates between +0.03 and -0.03. The left piece uses -0.30+s and
                        // the right uses 0.30-s, so the two sides step in and out as mirror
                        // images.
                        float s = (i % 2 == 0) ? 0.03f : -0.03f;
                        Cube(head, new Vector3(-0.30f + s, 0.20f - i * 0.15f, -0.06f), new Vector3(0.10f, 0.17f, 0.36f), i % 2 == 0 ? hair : shine);
                        Cube(head, new Vector3( 0.30f - s, 0.20f - i * 0.15f, -0.06f), new Vector3(0.10f, 0.17f, 0.36f), i % 2 == 0 ? hair : shine);
                        // The back piece moves by s itself and is drawn 0.04 lower than the side
                        // pieces of the same tier.
                        Cube(head, new Vector3(s, 0.16f - i * 0.15f, -0.30f), new Vector3(0.60f, 0.17f, 0.10f), i % 2 == 0 ? hair : shine);
                    }
                    break;
                }
                case 21:
                { // Puffball tassels - bun tip dressed with a string puff.
                    // Each side gets a puff, a shine cap above it, a hex-coloured ring below it
                    // and a thin strand near the face.
                    foreach (float side in new[] { -1f, 1f })
                    {
                        // The puffs are centred at x = ±0.20 and y = 0.70, above the shared crown.
                        Cube(head, new Vector3(side * 0.20f, 0.70f, -0.08f), new Vector3(0.22f, 0.22f, 0.22f), hair);
                        Cube(head, new Vector3(side * 0.20f, 0.79f, -0.08f), new Vector3(0.14f, 0.06f, 0.14f), shine);
                        // The ring at y = 0.60 is wider (0.24) than the 0.22 puff above it.
                        Cube(head, new Vector3(side * 0.20f, 0.60f, -0.08f), new Vector3(0.24f, 0.04f, 0.24f), Hex("ff5a8a"));
                        Cube(head, new Vector3(side * 0.26f, 0.12f, 0.16f), new Vector3(0.06f, 0.30f, 0.06f), hair);
                    }
                    break;
                }
                case 22:
                { // Yarn braids - blunt pixel blocks draping to both shoulders.
                    // sign takes only -1 and 1, mirroring each braid.
                    for (int sign = -1; sign <= 1; sign += 2)
                    {
                        // Six segments per braid. x alternates between 0.30 and 0.32 times sign, y
                        // drops from 0.16 to -0.49 and z moves back from 0.06 to 0.01.
                        for (int i = 0; i < 6; i++)
                            Cube(head, new Vector3(sign * (0.30f + (i % 2) * 0.02f), 0.16f - i * 0.13f, 0.06f - i * 0.01f),
                                new Vector3(0.13f, 0.14f, 0.13f), i % 2 == 0 ? hair : shine);
                        // The end caps use a fixed hex colour and sit at y = -0.66, below the last
                        // segment.
                        Cube(head, new Vector3(sign * 0.31f, -0.66f, 0f), new Vector3(0.08f, 0.06f, 0.08f), Hex("ffd34d"));
                    }
                    // One shared back panel sits behind both braids.
                    Cube(head, new Vector3(0f, 0.20f, -0.29f), new Vector3(0.56f, 0.30f, 0.08f), hair);
                    break;
                }
                case 23:
                { // Undercut cool - right sweep swooping right, left shaved flat
                    // Style 23 is excluded from the shared fringe. This shine slab, rolled -12°,
                    // takes the fringe's place.
                    Cube(head, new Vector3(-0.04f,0.46f,0.255f), new Vector3(0.46f,0.12f,0.06f), shine).transform.localRotation=Quaternion.Euler(0f,0f,-12f);
                    // A shine slab on top, offset toward +x.
                    Cube(head, new Vector3(0.08f,0.62f,0.02f), new Vector3(0.42f,0.08f,0.44f), shine);
                    // The two sideburns at x = ±0.27 are the only side pieces this style draws.
                    Cube(head, new Vector3(-0.27f,0.28f,0.12f), new Vector3(0.05f,0.16f,0.08f), hair); // sideburn nub - undercut reads before the ear
                    Cube(head, new Vector3(0.27f,0.28f,0.12f), new Vector3(0.05f,0.16f,0.08f), hair); // right sideburn
                    break;
                }
                case 24:
                { // High round volume
                    // Nine tall pieces at radius 0.18 and height 0.72. Each has pitch sin(a)·-28-6
                    // and roll cos(a)·28, so every piece tilts according to its place on the ring.
                    for(int i=0;i<9;i++){float a=i/9f*Mathf.PI*2f;
                        Cube(head,new Vector3(Mathf.Cos(a)*0.18f,0.72f,Mathf.Sin(a)*0.18f-0.06f),new Vector3(0.14f,0.36f,0.14f), i%2==0?hair:shine).transform.localRotation=Quaternion.Euler(Mathf.Sin(a)*-28f-6f,0,Mathf.Cos(a)*28f);}
                    // The tall shine block at y = 0.82 sits in the middle of the ring.
                    Cube(head, new Vector3(0f,0.82f,-0.08f), new Vector3(0.18f,0.34f,0.18f), shine); // mound merges the puff crown
                    // A single front lock rolled 18°, offset to +x.
                    Cube(head, new Vector3(0.06f, 0.40f, 0.27f), new Vector3(0.08f, 0.24f, 0.05f), hair).transform.localRotation = Quaternion.Euler(0, 0, 18);
                    break;
                }
                case 25:
                { // Backcomb quiff - roots raised forward, lumps over the fringe
                    // Style 25 is excluded from the shared fringe. This slab, rolled 12°, together
                    // with the two small pieces after it forms the front.
                    Cube(head, new Vector3(0.08f, 0.36f, 0.26f), new Vector3(0.38f, 0.34f, 0.06f), hair).transform.localRotation = Quaternion.Euler(0, 0, 12);
                    Cube(head, new Vector3(0.16f, 0.17f, 0.26f), new Vector3(0.14f, 0.14f, 0.05f), shine);
                    Cube(head, new Vector3(-0.18f, 0.48f, 0.25f), new Vector3(0.18f, 0.08f, 0.05f), hair);
                    // Three back blocks at x = -0.12, 0 and 0.12. The middle one uses shine.
                    for (int i = 0; i < 3; i++)
                        Cube(head, new Vector3(-0.12f + i * 0.12f, 0.64f, -0.18f), new Vector3(0.12f, 0.12f, 0.2f), i == 1 ? shine : hair);
                    break;
                }
                case 26:
                { // Bantu knots - head knots, stubby curtains at the temples
                    for (int i = 0; i < 6; i++)
                    {
                        // a takes the values -70, -42, -14, 14, 42 and 70 degrees, symmetric about
                        // zero.
                        float a = -70f + i * 28f;
                        // x = sin(a)·0.24 reaches about ±0.226 at the ends. z = -0.06 -
                        // cos(a)·0.08 is about -0.087 at ±70° and -0.139 near the centre.
                        Cube(head, new Vector3(Mathf.Sin(a * Mathf.Deg2Rad) * 0.24f, 0.64f, -0.06f - Mathf.Cos(a * Mathf.Deg2Rad) * 0.08f),
                            new Vector3(0.15f, 0.16f, 0.42f), i % 2 == 0 ? hair : shine).transform.localRotation = Quaternion.Euler(-22f, a * 0.5f, a * -0.2f);
                    }
                    // Style 26 is excluded from the shared fringe. These two rolled knots and the
                    // shine piece on the next line form the front.
                    foreach (float side in new[] { -1f, 1f }) // temple knots
                        Cube(head, new Vector3(side * 0.20f, 0.42f, 0.25f), new Vector3(0.14f, 0.22f, 0.06f), hair).transform.localRotation = Quaternion.Euler(0, 0, side * 20);
                    Cube(head, new Vector3(0f, 0.44f, 0.27f), new Vector3(0.12f, 0.16f, 0.05f), shine);
                    break;
                }
                case 27:
                { // Long ribbon tail
                    // The knot uses a fixed hex colour. The long tail below it is pitched -8°.
                    Cube(head, new Vector3(0f, 0.28f, -0.31f), new Vector3(0.18f, 0.12f, 0.08f), Hex("d0433a")); // knot
                    // long tail reaching past the shoulders
                    Cube(head, new Vector3(0f, -0.12f, -0.36f), new Vector3(0.16f, 0.7f, 0.12f), hair).transform.localRotation = Quaternion.Euler(-8f, 0, 0);
                    // A shine cap at y = -0.50 sits at the bottom of the tail.
                    Cube(head, new Vector3(0f, -0.50f, -0.40f), new Vector3(0.12f, 0.16f, 0.10f), shine);
                    // Two narrow side strands at x = ±0.28.
                    foreach (float side in new[] { -1f, 1f })
                        Cube(head, new Vector3(side * 0.28f, 0.14f, 0.16f), new Vector3(0.06f, 0.32f, 0.08f), hair);
                    break;
                }
                case 28:
                { // Center part volume - raised top tilted forward over the forehead,
                    // with flat dark sides.
                    Cube(head, new Vector3(0f, 0.66f, 0.2f), new Vector3(0.44f, 0.22f, 0.5f), hair).transform.localRotation = Quaternion.Euler(-14, 0, 0);
                    // Style 28 is excluded from the shared fringe. The pitched top slab and this
                    // shine block sit furthest forward at z = 0.44.
                    Cube(head, new Vector3(0f, 0.7f, 0.44f), new Vector3(0.36f, 0.16f, 0.14f), shine);
                    // Both sides use the base colour moved 35% toward black, and they are thinner
                    // (0.030) than the shared 0.06 walls they overlap.
                    Cube(head, new Vector3(-0.27f, 0.40f, -0.02f), new Vector3(0.030f, 0.22f, 0.46f), Color.Lerp(hair, Color.black, 0.35f)); // split curtains flatter/tighter to the head
                    Cube(head, new Vector3(0.27f, 0.40f, -0.02f), new Vector3(0.030f, 0.22f, 0.46f), Color.Lerp(hair, Color.black, 0.35f));
                    break;
                }
                case 29:
                { // Wolf cut - messy spikes
                    // A thin shine layer sits on the shared crown, and the two small rotated
                    // pieces after it stick up above it.
                    Cube(head, new Vector3(0f, 0.6f, 0.02f), new Vector3(0.5f, 0.08f, 0.48f), shine);
                    Cube(head, new Vector3(0.02f, 0.72f, 0.06f), new Vector3(0.05f, 0.18f, 0.05f), hair).transform.localRotation = Quaternion.Euler(-20, 0, -25);
                    Cube(head, new Vector3(0.08f, 0.82f, 0.1f), new Vector3(0.04f, 0.12f, 0.04f), hair).transform.localRotation = Quaternion.Euler(-30, 0, 40);
                    foreach (float side in new[] { -1f, 1f })
                        Cube(head, new Vector3(side * 0.28f, 0.2f, 0.12f), new Vector3(0.06f, 0.3f, 0.10f), hair); // short jawline cut
                    break;
                }
                case 30:
                { // Twin twists - thick pillars that do not merge
                    foreach (float side in new[] { -1f, 1f })
                    {
                        // The ties use a fixed hex colour and sit at x = ±0.30, y = 0.6.
                        Cube(head, new Vector3(side * 0.30f, 0.6f, -0.12f), new Vector3(0.12f, 0.12f, 0.12f), Hex("63e6ff"));
                        // The tails are 0.95 tall at x = ±0.46 with a roll of side·14°, so the two
                        // tails lean apart.
                        Cube(head, new Vector3(side * 0.46f, 0.14f, -0.16f), new Vector3(0.18f, 0.95f, 0.18f), hair).transform.localRotation = Quaternion.Euler(0, 0, side * 14);
                        // The end caps sit further out at x = ±0.58.
                        Cube(head, new Vector3(side * 0.58f, -0.38f, -0.16f), new Vector3(0.14f, 0.22f, 0.14f), shine);
                    }
                    Cube(head, new Vector3(0f, 0.1f, -0.29f), new Vector3(0.50f, 0.30f, 0.08f), hair);
                    break;
                }
                case 31:
                { // Middle bow - bow on top, straight back and sides
                    // The back panel spans y from -0.395 to 0.355. The side panels below reach
                    // from -0.20 to 0.36.
                    Cube(head, new Vector3(0f, -0.02f, -0.29f), new Vector3(0.60f, 0.75f, 0.1f), hair);
                    foreach (float side in new[] { -1f, 1f })
                        Cube(head, new Vector3(side * 0.29f, 0.08f, -0.04f), new Vector3(0.08f, 0.56f, 0.34f), hair);
                    // The bow centre and both wings use the same fixed hex colour. The wings are
                    // rolled side·-18°.
                    Cube(head, new Vector3(0f, 0.72f, -0.18f), new Vector3(0.12f, 0.12f, 0.10f), Hex("ff4a6a")); // bun
                    foreach (float side in new[] { -1f, 1f })
                        Cube(head, new Vector3(side * 0.18f, 0.74f, -0.18f), new Vector3(0.26f, 0.20f, 0.06f), Hex("ff4a6a")).transform.localRotation = Quaternion.Euler(0, 0, side * -18); // wings
                    // Style 31 is excluded from the shared fringe, so this call is its only
                    // fringe, 0.48 wide instead of 0.46.
                    Fringe(head, hair, shine, 0.48f, 0.08f, 0.53f, 0.255f, false, 7);
                    break;
                }
                case 32:
                { // Loose curls
                    foreach (float side in new[] { -1f, 1f })
                    {
                        // Each side gets a top puff at x = ±0.22 and a tall shine strand at x =
                        // ±0.32, rolled side·6°.
                        Cube(head, new Vector3(side * 0.22f, 0.72f, -0.06f), new Vector3(0.20f, 0.20f, 0.20f), hair);
                        Cube(head, new Vector3(side * 0.32f, 0.30f, -0.08f), new Vector3(0.10f, 0.70f, 0.10f), shine).transform.localRotation = Quaternion.Euler(0, 0, side * 6);
                    }
                    break;
                }
                case 33:
                { // Space twists - tapered spirals
                    foreach (float side in new[] { -1f, 1f })
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            // The width shrinks from 0.20 to 0.12 over the five stacked pieces.
                            // Each piece is also yawed 30° more than the one above it, from 0° to
                            // 120°.
                            float width = 0.20f - i * 0.02f;
                            Cube(head, new Vector3(side * 0.38f, 0.32f - i * 0.16f, -0.08f), new Vector3(width, 0.15f, width), i % 2 == 0 ? hair : shine).transform.localRotation = Quaternion.Euler(0, i * 30, 0);
                        }
                    }
                    // A back panel fills the space between the two twists.
                    Cube(head, new Vector3(0f, 0.22f, -0.29f), new Vector3(0.56f, 0.34f, 0.08f), hair);
                    // A small hex-coloured accent sits on top of the head.
                    Cube(head, new Vector3(0f, 0.62f, 0.1f), new Vector3(0.10f, 0.08f, 0.1f), Hex("ffd34d"));
                    break;
                }
                case 34:
                { // Ponytail with scarf - vertical fan
                    // The scarf knot and the tilted strip after it share one fixed hex colour.
                    Cube(head, new Vector3(0f, 0.70f, -0.20f), new Vector3(0.16f, 0.12f, 0.14f), Hex("e8433f"));   // scarf knot
                    Cube(head, new Vector3(0.08f, 0.60f, -0.28f), new Vector3(0.04f, 0.30f, 0.06f), Hex("e8433f")).transform.localRotation = Quaternion.Euler(20, 0, -20);
                    // Six tail pieces: y drops from 0.62 to -0.38, z moves back from -0.36 to
                    // -0.61, width narrows from 0.18 to 0.105, and pitch goes from -10° to -20°.
                    for (int i = 0; i < 6; i++)
                        Cube(head, new Vector3(0f, 0.62f - i * 0.20f, -0.36f - i * 0.05f), new Vector3(0.18f - i * 0.015f, 0.24f, 0.16f), i % 2 == 0 ? hair : shine).transform.localRotation = Quaternion.Euler(-10 - i * 2, 0, 0);
                    break;
                }
                case 35:
                { // Barrel curl - short bob with one giant curl
                    // Style 35 is excluded from the shared fringe. Only the -x side gets the long
                    // curtain and the shine curl below it.
                    Cube(head, new Vector3(-0.29f, 0.10f, 0.04f), new Vector3(0.08f, 0.62f, 0.36f), hair);
                    Cube(head, new Vector3(-0.29f, -0.24f, 0.08f), new Vector3(0.07f, 0.14f, 0.20f), shine);
                    // A front slab rolled -10° takes the fringe's place.
                    Cube(head, new Vector3(-0.08f, 0.45f, 0.26f), new Vector3(0.42f, 0.14f, 0.06f), hair).transform.localRotation = Quaternion.Euler(0, 0, -10);
                    // The +x side gets only a thin dark wall, the base colour moved 35% toward
                    // black.
                    Cube(head, new Vector3(0.27f, 0.42f, -0.02f), new Vector3(0.030f, 0.18f, 0.44f), Color.Lerp(hair, Color.black, 0.35f));
                    break;
                }
                case 36:
                { // Sugar coils - curl buns around an open sidewall
                    for (int i = 0; i < 6; i++)
                    {
                        // a takes the values -60, -36, -12, 12, 36 and 60. The roll is -a·0.6,
                        // which runs from 36° down to -36°, and odd pieces sit 0.04 higher.
                        float a = -60f + i * 24f;
                        Cube(head, new Vector3(Mathf.Sin(a * Mathf.Deg2Rad) * 0.20f, 0.62f + (i % 2) * 0.04f, -0.12f),
                            new Vector3(0.15f, 0.30f, 0.15f), i % 2 == 0 ? hair : shine).transform.localRotation = Quaternion.Euler(-72 + (i % 2) * 8, 0, -a * 0.6f);
                    }
                    // Three front puffs at x = -0.15, 0 and 0.15 with rolls of -22°, 0° and 22°.
                    // Style 36 gets no shared fringe because it is not below 36.
                    for (int i = 0; i < 3; i++) // front curtain puffs, visibly separated comma curls
                        Cube(head, new Vector3(-0.15f + i * 0.15f, 0.45f, 0.27f), new Vector3(0.11f, 0.18f, 0.06f), i == 1 ? shine : hair).transform.localRotation = Quaternion.Euler(-12, 0, (i - 1) * 22);
                    // Each side strand is rolled s·12°, in opposite directions on the two sides.
                    foreach (float s in new[] { -1f, 1f })
                        Cube(head, new Vector3(s * 0.30f, 0.36f, 0.06f), new Vector3(0.07f, 0.30f, 0.12f), hair).transform.localRotation = Quaternion.Euler(0, 0, s * 12); // long side curtain - open sidewall
                    break;
                }
                case 37:
                { // Plushy fan - 3D puffs over a fanned back
                    for (int i = 0; i < 7; i++)
                    {
                        // a runs from -72 to 72 in 24° steps. i = 3 gives a = 0, the centre of the
                        // back.
                        float a = -72f + i * 24f;
                        // The height drops by 0.05 per step away from the centre: 0.30 in the
                        // middle and 0.15 at the two outer pieces.
                        Cube(head, new Vector3(Mathf.Sin(a * Mathf.Deg2Rad) * 0.22f, 0.30f - Mathf.Abs(i - 3) * 0.05f, -0.34f),
                            new Vector3(0.16f, 0.62f, 0.14f), i % 2 == 0 ? hair : shine).transform.localRotation = Quaternion.Euler(28, 0, a * 0.5f);
                    }
                    // Four top pieces at x = -0.18 to 0.18, each pitched -55°, with rolls from
                    // -21° to 21°.
                    for (int i = 0; i < 4; i++) // round 3D fan bunches, not flat slabs
                        Cube(head, new Vector3(-0.18f + i * 0.12f, 0.63f, 0.02f), new Vector3(0.13f, 0.18f, 0.16f), i % 2 == 0 ? shine : hair).transform.localRotation = Quaternion.Euler(-55, 0, (i - 1.5f) * 14);
                    // Styles 36 and above get no shared fringe, so this call is this style's only
                    // fringe.
                    Fringe(head, hair, shine, 0.42f, 0.08f, 0.53f, 0.262f, centerGap: false, steps: 6);
                    break;
                }
                case 38:
                { // Flame - fan wisps + side tufts.
                    // flame is the base colour moved 45% toward a fixed hex colour, so it follows
                    // the chosen hair colour.
                    Color flame = Color.Lerp(hair, Hex("c0321c"), 0.45f);
                    // This crown (0.60 × 0.58) is wider than the shared one it overlaps.
                    Cube(head, new Vector3(0f, 0.63f, -0.06f), new Vector3(0.60f, 0.14f, 0.58f), hair);     // crown
                    Cube(head, new Vector3(0f, 0.12f, -0.30f), new Vector3(0.62f, 0.62f, 0.12f), hair);     // nape
                    // fan wisps in three rings: each base sits on the crown circle, then
                    // each wisp projects out and down along its ring's direction.
                    {
                        // Three rings of wisps: ring 0 is high and swept back, ring 1 is at mid
                        // height and spreads outward, and ring 2 is low and hangs mostly down.
                        // Each wisp gets one flame-coloured tip, 23 wisps and 23 tips in all.
                        for (int ring = 0; ring < 3; ring++)
                        {
                            // Ring 0 has 7 wisps over ±80°, ring 1 has 9 over ±120°, and ring 2
                            // has 7 over ±70°. cnt is never below 7, so the division by cnt-1 is
                            // never by zero.
                            int cnt = ring == 0 ? 7 : ring == 1 ? 9 : 7;
                            float span = ring == 0 ? 80f : ring == 1 ? 120f : 70f;
                            for (int i = 0; i < cnt; i++)
                            {
                                // Ring 1 example: i = 0 gives -120° and i = 4 gives 0°, with steps
                                // of 30°.
                                float ang = Mathf.Lerp(-span, span, i / (cnt - 1f)) * Mathf.Deg2Rad;
                                // At 0° outDir is (0, 0, -1), straight back. At ±90° it is (±1, 0,
                                // 0), to the side. Beyond ±90° it turns toward +z.
                                Vector3 outDir = new Vector3(Mathf.Sin(ang), 0f, -Mathf.Cos(ang));
                                float baseY = ring == 0 ? 0.62f : ring == 1 ? 0.44f : 0.20f;
                                // The bases lie on an ellipse with radius 0.27 in x and 0.26 in z,
                                // shifted 0.04 back.
                                Vector3 baseP = new Vector3(outDir.x * 0.27f, baseY, outDir.z * 0.26f - 0.04f);
                                // Each ring mixes outDir, back and down in different amounts. Ring
                                // 1 at 0° gives (0, -0.8, -1.05) before normalising.
                                Vector3 dir = ring == 0 ? (outDir * 0.45f + Vector3.back * 0.75f + Vector3.down * 0.35f)
                                    : ring == 1 ? (outDir * 0.85f + Vector3.down * 0.8f + Vector3.back * 0.2f)
                                    : (outDir * 0.35f + Vector3.down * 1.0f + Vector3.back * 0.30f);
                                // After normalising, that ring 1 example becomes about (0, -0.606,
                                // -0.795).
                                dir.Normalize();
                                // alternating lengths per wisp
                                float len = (ring == 0 ? 0.34f : ring == 1 ? 0.44f : 0.50f) + (i % 2) * 0.08f;
                                // The cube's local y axis is turned onto dir, and the cube's
                                // length is set along y, so each wisp points along its direction.
                                Quaternion rot = Quaternion.FromToRotation(Vector3.up, dir);
                                // The centre is placed half a length along dir from the base, so
                                // the wisp starts at baseP. Example: ring 1 at i = 4 has len 0.44
                                // and a centre of about (0, 0.307, -0.475). The colour alternates
                                // with i+ring, so neighbouring rings start on different tones.
                                var w = Cube(head, baseP + dir * (len * 0.5f), new Vector3(0.16f, len, 0.13f), (i + ring) % 2 == 0 ? hair : shine);
                                w.transform.localRotation = rot;
                                // flame-coloured tip flick that shoots further out along the wisp
                                Vector3 tipDir = (dir + outDir * 0.5f + Vector3.up * 0.25f); tipDir.Normalize();
                                // The tip is placed just beyond the wisp's end (len + 0.02 along
                                // dir) and pushed 0.05 further along tipDir, which leans outward
                                // and up.
                                var tip = Cube(head, baseP + dir * (len + 0.02f) + tipDir * 0.05f, new Vector3(0.10f, 0.14f, 0.09f), flame);
                                tip.transform.localRotation = Quaternion.FromToRotation(Vector3.up, tipDir);
                            }
                        }
                    }
                    for (int i = 0; i < 4; i++) // comma side tufts (inner colored)
                    {
                        // i = 0 and 1 are on the left and i = 2 and 3 on the right. Within a side,
                        // i % 2 picks the inner position (0.08) or the outer one (0.18).
                        float side = i < 2 ? -1f : 1f;
                        Cube(head, new Vector3(side * (0.08f + (i % 2) * 0.10f), 0.47f, 0.265f), new Vector3(0.10f, 0.14f, 0.06f), i % 2 == 0 ? shine : hair).transform.localRotation = Quaternion.Euler(0, 0, side * (16 + (i % 2) * 10));
                        // The flame dots at y = 0.385 sit just below the tufts, at x = ±0.11 or
                        // ±0.23.
                        Cube(head, new Vector3(side * (0.11f + (i % 2) * 0.12f), 0.385f, 0.262f), new Vector3(0.06f, 0.06f, 0.05f), flame).transform.localRotation = Quaternion.Euler(0, 0, side * 20);
                    }
                    // side locks with flame-coloured ends
                    foreach (float side in new[] { -1f, 1f })
                    {
                        Cube(head, new Vector3(side * 0.29f, 0.24f, 0.14f), new Vector3(0.07f, 0.36f, 0.12f), hair);
                        // The flame end sits at y = 0.03, overlapping the bottom of the 0.36-tall
                        // lock centred at 0.24.
                        Cube(head, new Vector3(side * 0.29f, 0.03f, 0.14f), new Vector3(0.06f, 0.08f, 0.10f), flame);
                    }
                    break;
                }
                case 39:
                { // Earrings - cropped tufted top, dark trimmed sides.
                    // Style 39 is bald, so these shadow walls replace the shared sides. Being 36
                    // or above, it also gets no shared fringe.
                    foreach (float side in new[] { -1f, 1f })
                        Cube(head, new Vector3(side * 0.27f, 0.36f, -0.02f), new Vector3(0.030f, 0.22f, 0.48f), shadow);
                    // i % 3 gives three columns (x = -0.15, 0, 0.15) and the integer division i /
                    // 3 gives two rows (z = 0.12 and -0.08), a 3×2 grid with yaw rising 12° per
                    // piece.
                    for (int i = 0; i < 6; i++)
                        Cube(head, new Vector3(-0.15f + (i % 3) * 0.15f, 0.64f, 0.12f - (i / 3) * 0.20f), new Vector3(0.16f, 0.12f, 0.16f), i % 2 == 0 ? hair : shine).transform.localRotation = Quaternion.Euler(-8, i * 12, 4);
                    // This band at z = 0.25 is the only piece at the fringe depth.
                    Cube(head, new Vector3(0.04f, 0.50f, 0.25f), new Vector3(0.36f, 0.10f, 0.06f), hair);
                    break;
                }
                case 40:
                { // Frizzy puffball - stubby sidewall + flat wrap.
                    foreach (float side in new[] { -1f, 1f })
                    {
                        // Two front pieces rolled side·18° take the fringe's place. A shine strip
                        // sits on each side.
                        Cube(head, new Vector3(side * 0.14f, 0.44f, 0.26f), new Vector3(0.20f, 0.17f, 0.06f), hair).transform.localRotation = Quaternion.Euler(0, 0, side * 18);
                        Cube(head, new Vector3(side * 0.28f, 0.28f, 0.10f), new Vector3(0.06f, 0.26f, 0.14f), shine);
                    }
                    // A thin shine layer covers the top at y = 0.62.
                    Cube(head, new Vector3(0f, 0.62f, 0.02f), new Vector3(0.50f, 0.06f, 0.50f), shine); // full wrap, no tied bow
                    break;
                }
                case 41:
                { // Feather ruffle - small top bun + thin sidewall.
                    // The shadow disc is slightly wider (0.22) than the bun (0.20) and sits at its
                    // base.
                    Cube(head, new Vector3(0f, 0.68f, -0.20f), new Vector3(0.20f, 0.18f, 0.20f), hair);
                    Cube(head, new Vector3(0f, 0.62f, -0.20f), new Vector3(0.22f, 0.04f, 0.22f), shadow);
                    // A single front band takes the fringe's place. The narrow pieces at x = ±0.27
                    // follow after it.
                    Cube(head, new Vector3(0.06f, 0.48f, 0.26f), new Vector3(0.30f, 0.08f, 0.05f), hair);
                    foreach (float side in new[] { -1f, 1f })
                        Cube(head, new Vector3(side * 0.27f, 0.30f, 0.12f), new Vector3(0.05f, 0.18f, 0.08f), hair);
                    break;
                }
                case 42:
                { // Long straight hair with a thin part line on top
                    // The part line is only 0.012 thick and wide, uses the base colour moved 30%
                    // toward black, and gets the same extra arguments as the style 52 highlight.
                    Cube(head, new Vector3(0f, 0.60f, 0.20f), new Vector3(0.012f, 0.012f, 0.14f), Color.Lerp(hair, Color.black, 0.30f), false, emis: false); // part, clean stripe across the slope
                    // The back panel is 1.30 tall and spans y from -1.0 to 0.30. The shine strip
                    // at -0.90 lies within its lower end.
                    Cube(head, new Vector3(0f, -0.35f, -0.30f), new Vector3(0.60f, 1.30f, 0.10f), hair);
                    Cube(head, new Vector3(0f, -0.90f, -0.32f), new Vector3(0.46f, 0.30f, 0.08f), shine);
                    foreach (float side in new[] { -1f, 1f })
                        Cube(head, new Vector3(side * 0.29f, -0.05f, 0.06f), new Vector3(0.07f, 0.80f, 0.14f), hair);
                    break;
                }
                case 43:
                { // Ring of long strands around the back and sides, tied at the nape
                    for (int i = 0; i < 10; i++)
                    {
                        // Ten strands spread over 1.4π radians. i = 0 gives about 2.513 rad, i = 5
                        // about 4.712 rad (x = 0, z = -0.31, centre back) and i = 9 about 6.471
                        // rad, so the ring runs from one side around the back to the other.
                        float ang = i / 10f * Mathf.PI * 1.4f + 2.5132742f;
                        // At i = 0 the strand sits at about (-0.218, 0.10, 0.119). At i = 9 it
                        // sits at about (0.265, 0.10, 0.011).
                        Cube(head, new Vector3(Mathf.Cos(ang) * 0.27f, 0.10f, Mathf.Sin(ang) * 0.27f - 0.04f),
                            new Vector3(0.09f, 0.66f, 0.09f), i % 2 == 0 ? hair : shine)
                            .transform.localRotation = Quaternion.Euler(Mathf.Sin(ang) * -12f, 0f, Mathf.Cos(ang) * 12f);
                    }
                    // A top slab sits on the crown above the ring.
                    Cube(head, new Vector3(0f, 0.64f, -0.02f), new Vector3(0.50f, 0.10f, 0.50f), hair);
                    // The tie uses a fixed hex colour and sits on the back of the head at y =
                    // 0.36.
                    Cube(head, new Vector3(0f, 0.36f, -0.30f), new Vector3(0.16f, 0.06f, 0.06f), Hex("ffd34d")); // tie
                    break;
                }
                case 44:
                { // Clip tails - front wisps + sidewalls + a layered tail falling
                  // from a clip on each side of the crown.
                    Fringe(head, hair, shine, 0.50f, 0.14f, 0.54f, 0.262f, false, 8); // tiny front wisps
                    // Each side gets a face strand, a clip with a thin piece on its outer face,
                    // and a six-piece tail.
                    foreach (float side in new[] { -1f, 1f })
                    {
                        Cube(head, new Vector3(side * 0.25f, 0.32f, 0.19f), new Vector3(0.075f, 0.38f, 0.08f), hair);
                        // The clip body and the thin piece beside it use fixed hex colours. Only
                        // the thin piece gets an extra true argument.
                        Cube(head, new Vector3(side * 0.30f, 0.60f, -0.16f), new Vector3(0.10f, 0.16f, 0.16f), Hex("2b2b38")); // clip body
                        Cube(head, new Vector3(side * 0.36f, 0.60f, -0.16f), new Vector3(0.03f, 0.10f, 0.10f), Hex("ff4a9a"), true); // candy spine
                        for (int i = 0; i < 6; i++) // layered tail curving outward as it falls
                        {
                            // t runs from 0 to 1 over the six tail pieces in steps of 0.2.
                            float t = i / 5f;
                            // As t goes from 0 to 1, x moves out from 0.44 to 0.60, y drops from
                            // 0.48 to -1.17, width narrows from 0.22 to 0.16, and the roll grows
                            // from 10° to 14° times side.
                            Cube(head, new Vector3(side * (0.44f + t * 0.16f), 0.48f - i * 0.33f, -0.18f - t * 0.06f),
                                new Vector3(0.22f - t * 0.06f, 0.36f, 0.20f - t * 0.05f), i % 2 == 0 ? hair : shine)
                                .transform.localRotation = Quaternion.Euler(-4f, 0, side * (10 + t * 4f));
                        }
                    }
                    // The nape panel sits behind and between the two tails.
                    Cube(head, new Vector3(0f, 0.10f, -0.29f), new Vector3(0.50f, 0.42f, 0.08f), hair); // nape under the tails
                    break;
                }
                // Style 58 comes between 44 and 45 in the source, but switch case order has no
                // effect on which case runs. Being 36 or above, it gets no shared fringe, so the
                // next call is its only fringe.
                case 58:
                { // Amaterasu - two-tone side bands on a full flare, with paper charms.
                    Fringe(head, hair, shine, 0.55f, 0.10f, 0.53f, 0.26f, centerGap: false, steps: 9);
                    foreach (float side in new[] { -1f, 1f })
                    {
                        Cube(head, new Vector3(side * 0.285f, 0.12f, 0.12f), new Vector3(0.09f, 0.62f, 0.18f), hair);
                        // side < 0 picks shine, so only the -x band is light and the +x band stays
                        // base colour.
                        Cube(head, new Vector3(side * 0.27f, -0.42f, 0.14f), new Vector3(0.10f, 0.62f, 0.12f), side < 0f ? shine : hair); // two-tone sash band
                        Cube(head, new Vector3(side * 0.26f, -0.75f, 0.14f), new Vector3(0.07f, 0.12f, 0.08f), hair);
                    }
                    // The back panel spans y from -1.25 to 0.35. The inner shine layer sits just
                    // behind it at z = -0.355.
                    Cube(head, new Vector3(0f, -0.45f, -0.30f), new Vector3(0.66f, 1.60f, 0.11f), hair);
                    Cube(head, new Vector3(0f, -0.20f, -0.355f), new Vector3(0.50f, 1.1f, 0.04f), shine);    // sash band through the nape
                    // Five pieces along the bottom edge at x = -0.26 to 0.26, with odd ones 0.06
                    // lower and in shadow.
                    for (int i = 0; i < 5; i++)
                        Cube(head, new Vector3(-0.26f + i * 0.13f, -1.28f - (i % 2) * 0.06f, -0.30f), new Vector3(0.11f, 0.12f, 0.10f), i % 2 == 0 ? hair : shadow);
                    // paper is one fixed hex colour shared by the cross pieces and the strips
                    // below.
                    Color paper = Hex("dfe3ea");
                    // The two paper pieces share a centre, one tall and one wide, forming a cross.
                    Cube(head, new Vector3(0.21f, 0.47f, 0.28f), new Vector3(0.03f, 0.16f, 0.02f), paper, visible: true); // paper ofuda
                    Cube(head, new Vector3(0.21f, 0.47f, 0.28f), new Vector3(0.16f, 0.03f, 0.02f), paper, visible: true);
                    // This hex-coloured square sits 0.005 in front of the cross.
                    Cube(head, new Vector3(0.21f, 0.47f, 0.285f), new Vector3(0.05f, 0.05f, 0.02f), Hex("ff3a4a")); // red seal
                    // Four small pieces at x = 0.335 run from y = 0.20 down to 0.02. The two
                    // pieces after the loop continue below them.
                    for (int i = 0; i < 4; i++) // paper strips down that side
                        Cube(head, new Vector3(0.335f, 0.20f - i * 0.06f, 0.06f), new Vector3(0.025f, 0.035f, 0.025f), paper);
                    Cube(head, new Vector3(0.335f, -0.04f, 0.06f), new Vector3(0.020f, 0.09f, 0.02f), paper);
                    Cube(head, new Vector3(0.335f, -0.02f, 0.06f), new Vector3(0.02f, 0.02f, 0.06f), paper);
                    break;
                }
                case 45:
                { // Maegami - long blunt cut with side curtains - face is the hero here.
                    // Style 45 is 36 or above, so this centre-gapped call is its only fringe.
                    Fringe(head, hair, shine, 0.54f, 0.09f, 0.53f, 0.26f, centerGap: true, steps: 8);
                    foreach (float side in new[] { -1f, 1f })
                        Cube(head, new Vector3(side * 0.28f, 0.16f, 0.14f), new Vector3(0.08f, 0.50f, 0.16f), hair);
                    // The back panel spans y from -0.90 to 0.30, and the shine hem at -0.88 sits
                    // at its bottom.
                    Cube(head, new Vector3(0f, -0.30f, -0.29f), new Vector3(0.60f, 1.2f, 0.10f), hair);
                    Cube(head, new Vector3(0, -0.88f, -0.30f), new Vector3(0.60f, 0.06f, 0.09f), shine); // blunt hem
                    // The pin uses a fixed hex colour and sits on top at x = 0.18.
                    Cube(head, new Vector3(0.18f, 0.620f, 0.08f), new Vector3(0.12f, 0.06f, 0.12f), Hex("ff6a8a")); // pin
                    break;
                }
                case 46:
                { // Straight with face frame.
                    // One deep block (0.26 in z) fills the back instead of a thin panel.
                    Cube(head, new Vector3(0f, 0.22f, -0.20f), new Vector3(0.62f, 0.44f, 0.26f), hair);
                    foreach (float side in new[] { -1f, 1f })
                        Cube(head, new Vector3(side * 0.30f, 0.20f, 0.06f), new Vector3(0.08f, 0.44f, 0.30f), hair);
                    // A shine front slab rolled -8° takes the fringe's place, since styles 36 and
                    // above get no shared fringe.
                    Cube(head, new Vector3(-0.06f,0.48f, 0.26f), new Vector3(0.46f, 0.09f, 0.06f), shine)
                        .transform.localRotation = Quaternion.Euler(0, 0, -8);
                    break;
                }
                case 47:
                { // Cool OL - side ponytail with a bow.
                    // Style 47 is 36 or above, so this call is its only fringe.
                    Fringe(head, hair, shine, 0.48f, 0.08f, 0.53f, 0.26f, centerGap: false, steps: 7);
                    Cube(head, new Vector3(0.30f, 0.50f, -0.12f), new Vector3(0.14f, 0.14f, 0.14f), shine);
                    // Both bow halves sit at x = 0.36. side only moves them ±0.10 in z and flips
                    // their pitch by ±25°, so the whole bow is on the +x side.
                    foreach (float side in new[] { -1f, 1f })
                        Cube(head, new Vector3(0.36f, 0.62f, -0.12f + side * 0.10f), new Vector3(0.06f, 0.14f, 0.16f), Hex("ff5a7a")).transform.localRotation = Quaternion.Euler(side * 25, 0, 0);
                    // Four tail pieces: x moves from 0.42 to 0.54, y drops from 0.30 to -0.42, and
                    // width narrows from 0.18 to 0.12. All are rolled 8°.
                    for (int i = 0; i < 4; i++)
                        Cube(head, new Vector3(0.42f + i * 0.04f, 0.30f - i * 0.24f, -0.12f), new Vector3(0.18f - i * 0.02f, 0.28f, 0.18f - i * 0.02f), i % 2 == 0 ? hair : shine).transform.localRotation = Quaternion.Euler(0, 0, 8);
                    Cube(head, new Vector3(0, 0.12f, -0.29f), new Vector3(0.54f, 0.40f, 0.08f), hair);
                    break;
                }
                case 48:
                { // Princess cut - layered tiers + mini princess crown.
                    // Five back tiers from y = 0.30 down to -0.74. Width narrows from 0.62 to
                    // 0.50, and a small sine term shifts each tier's x.
                    for (int i = 0; i < 5; i++)
                        Cube(head, new Vector3(Mathf.Sin(i * 1.4f) * 0.04f, 0.30f - i * 0.26f, -0.30f), new Vector3(0.62f - i * 0.03f, 0.28f, 0.10f), i % 2 == 0 ? hair : shine);
                    // Each side gets four layered pieces from y = 0.22 down to -0.44. x alternates
                    // between 0.30 and 0.33 times side.
                    foreach (float side in new[] { -1f, 1f })
                        for (int i = 0; i < 4; i++)
                            Cube(head, new Vector3(side * (0.30f + (i % 2) * 0.03f), 0.22f - i * 0.22f, -0.02f), new Vector3(0.08f, 0.24f, 0.30f), i % 2 == 0 ? hair : shine);
                    // The band and the front gem use fixed hex colours. The gem is passed visible:
                    // true.
                    Cube(head, new Vector3(0f, 0.62f, 0.12f), new Vector3(0.50f, 0.050f, 0.060f), Hex("ffd34d"));
                    Cube(head, new Vector3(0f, 0.66f, 0.15f), new Vector3(0.08f, 0.08f, 0.04f), Hex("ff6ad5"), visible: true);
                    // A front slab rolled 6° takes the fringe's place.
                    Cube(head, new Vector3(0.04f, 0.48f, 0.26f), new Vector3(0.44f, 0.085f, 0.05f), hair).transform.localRotation = Quaternion.Euler(0, 0, 6);
                    break;
                }
                case 49:
                { // Long back hair with a white bow at the back.
                    // The back panel spans y from -0.70 to 0.30.
                    Cube(head, new Vector3(0f, -0.20f, -0.30f), new Vector3(0.60f, 1.0f, 0.10f), hair);
                    // The bow centre and its two wings, rolled side·-15°, share one fixed hex
                    // colour.
                    Cube(head, new Vector3(0, 0.50f, -0.36f), new Vector3(0.20f, 0.12f, 0.08f), Hex("ffffff"));
                    foreach (float side in new[] { -1f, 1f })
                        Cube(head, new Vector3(side * 0.14f, 0.52f, -0.37f), new Vector3(0.16f, 0.12f, 0.04f), Hex("ffffff")).transform.localRotation = Quaternion.Euler(0, 0, side * -15);
                    foreach (float side in new[] { -1f, 1f })
                        Cube(head, new Vector3(side * 0.29f, 0.04f, 0.04f), new Vector3(0.07f, 0.66f, 0.2f), hair);
                    // A shine front slab rolled 8° takes the fringe's place.
                    Cube(head, new Vector3(0.05f, 0.48f, 0.26f), new Vector3(0.44f, 0.085f, 0.05f), shine).transform.localRotation = Quaternion.Euler(0, 0, 8);
                    break;
                }
                case 50:
                { // Dreadlocks - the crown + dreads read as one strong band, with
                  // forehead locks and side hair kept tight to the head.
                    Cube(head, new Vector3(0f, 0.66f, -0.02f), new Vector3(0.50f, 0.14f, 0.48f), hair);     // crown - wide + low so no parting line shows
                    // Nine pieces at radius 0.18. Height cycles 0.72, 0.74, 0.76 through (i % 3),
                    // and each is tilted by ±30° according to its angle.
                    for (int i = 0; i < 9; i++)
                    {
                        float a = i / 9f * Mathf.PI * 2f;
                        Cube(head, new Vector3(Mathf.Cos(a) * 0.18f, 0.72f + (i % 3) * 0.02f, Mathf.Sin(a) * 0.18f - 0.02f), new Vector3(0.14f, 0.22f, 0.14f), i % 2 == 0 ? hair : shine)
                            .transform.localRotation = Quaternion.Euler(Mathf.Sin(a) * 30f, 0, -Mathf.Cos(a) * 30f); // the real dreads
                    }
                    // The shine block at y = 0.78 sits in the middle of the ring.
                    Cube(head, new Vector3(0f, 0.78f, -0.04f), new Vector3(0.20f, 0.18f, 0.20f), shine);      // big root ball
                    foreach (float s in new[] { -1f, 1f }) // side locks: tight to the head
                    {
                        // Each side gets an upper lock at x = ±0.08 and a side piece at x = ±0.29.
                        // The rolls are mirrored by -s.
                        Cube(head, new Vector3(s*0.08f,0.76f,0.07f), new Vector3(0.13f,0.20f,0.13f), hair).transform.localRotation = Quaternion.Euler(-8f, 0, -s * 10f);
                        Cube(head, new Vector3(s*0.29f, 0.50f, -0.04f), new Vector3(0.08f, 0.20f, 0.30f), hair).transform.localRotation = Quaternion.Euler(0, 0, -s * 20f);
                    }
                    // Four forehead locks at x = -0.15 to 0.15 and z = 0.20, with rolls of 18°,
                    // 6°, -6° and -18°.
                    for (int i=0;i<4;i++) // forehead locks
                        Cube(head,new Vector3(-0.15f+i*0.10f,0.600f,0.20f),new Vector3(0.12f,0.18f,0.10f), i % 2 == 0 ? shine : hair).transform.localRotation=Quaternion.Euler(-20,0,-(i-1.5f)*12);
                    // One small shine piece rolled 10° sits at the front.
                    Cube(head, new Vector3(0.06f, 0.47f, 0.26f), new Vector3(0.07f, 0.13f, 0.05f), shine).transform.localRotation = Quaternion.Euler(0, 0, 10);
                    break;
                }
                case 51:
                { // Soft curls - short top with tufts and nubs
                    // The flat crown is followed by a forward slab pitched -25° and five curl
                    // rows.
                    Cube(head, new Vector3(0f, 0.62f, -0.04f), new Vector3(0.50f, 0.10f, 0.50f), hair); // smooth crown
                    Cube(head, new Vector3(0f, 0.58f, 0.20f), new Vector3(0.48f, 0.10f, 0.12f), hair).transform.localRotation=Quaternion.Euler(-25f, 0, 0); // fringe clears the crown
                    // Five rows at x = -0.18 to 0.18. Odd rows sit 0.03 higher, and the yaw is
                    // -(i-2)·12, which fans from 24° to -24°.
                    for (int i = 0; i < 5; i++) // larger soft tufts, so the crown reads as curls
                        Cube(head, new Vector3(-0.18f+i*0.09f, 0.630f + (i % 2)*0.030f, -0.14f), new Vector3(0.13f, 0.13f, 0.40f), i % 2 == 0 ? hair : shine).transform.localRotation=Quaternion.Euler(15, -(i-2)*12, 0);
                    // Three front nubs at x = -0.12, 0.01 and 0.14 take the fringe's place, with
                    // rolls of 14°, 0° and -14°.
                    for (int i = 0; i < 3; i++) // temple nubs
                        Cube(head, new Vector3(-0.12f+i*0.13f, 0.45f, 0.26f),new Vector3(0.07f,0.18f,0.05f), i == 1 ? shine : hair)
                            .transform.localRotation=Quaternion.Euler(0, 0, (i-1)*-14);
                    // A short back panel, with three nubs below it at y = 0.04.
                    Cube(head, new Vector3(0f, 0.18f, -0.28f), new Vector3(0.44f, 0.20f, 0.08f), hair);
                    for (int i = 0; i < 3; i++) // backing nubs
                        Cube(head, new Vector3(-0.13f+i*0.13f, 0.04f, -0.29f), new Vector3(0.10f,0.14f,0.07f), i == 1 ? shine : hair)
                            .transform.localRotation=Quaternion.Euler(-10, 0, (i-1)*15);
                    break;
                }
                case 53:
                { // Coiled side tails with a red jewel at each root
                    // Four front nubs at x = -0.18 to 0.18, with rolls of -12°, -4°, 4° and 12°,
                    // take the fringe's place.
                    for (int i = 0; i < 4; i++) // forehead nubs
                        Cube(head, new Vector3(-0.18f+i*0.120f,0.450f,0.260f), new Vector3(0.13f,0.16f,0.06f), i % 2 == 0 ? hair : shine).transform.localRotation=Quaternion.Euler(0, 0, (i-1.5f)*8);
                    foreach (float side in new[] { -1f, 1f })
                    {
                        Cube(head, new Vector3(side*0.270f,0.26f,0.160f), new Vector3(0.070f,0.30f,0.100f), hair); // stem up the head
                        // The root piece uses a fixed hex colour and sits at x = ±0.31 where the
                        // coil starts.
                        Cube(head, new Vector3(side*0.31f, 0.46f, -0.08f), new Vector3(0.10f, 0.10f, 0.12f), Hex("d9334f")); // red jewel at the root
                        for (int i = 0; i < 7; i++) // coil: tapered so it reads as a twist, not a ball
                        {
                            // t = i/6 runs from 0 to 1 over seven pieces, so width falls from 0.30
                            // to 0.10. y drops from 0.34 to -0.44 in steps of 0.13.
                            float t = i / 6f; float width = 0.30f - t * 0.20f; // biggest at the head, tapering outward
                            // The yaw grows by 25° per piece and is mirrored by side, so the two
                            // coils twist in opposite directions.
                            Cube(head, new Vector3(side*(0.44f + t*0.03f),0.34f-i*0.130f,-0.10f), new Vector3(width, 0.14f, width), i%2==0?hair:shine).transform.localRotation=Quaternion.Euler(0, side*i*25, 0);
                        }
                        // The small shine cap at y = -0.53 sits just below the last coil piece,
                        // which spans -0.51 to -0.37.
                        Cube(head, new Vector3(side*0.47f,-0.53f,-0.10f), new Vector3(0.06f,0.08f,0.06f), shine);
                    }
                    // A back panel fills the space between the two coils.
                    Cube(head, new Vector3(0f, 0.22f, -0.290f), new Vector3(0.50f, 0.360f, 0.080f), hair); // back fill - one unified outline
                    break;
                }
                case 54:
                { // Twin ponytails - strong center-back bar, straight long tails,
                  // bottom cuff and red bow at the back.
                    Fringe(head, hair, shine, 0.50f, 0.09f, 0.53f, 0.26f, centerGap: true, steps: 8);
                    // The centre-back bar spans y from -0.80 to 0.30. The cuff pieces at -0.86
                    // overlap its lower end.
                    Cube(head, new Vector3(0f, -0.25f, -0.30f), new Vector3(0.62f, 1.1f, 0.10f), hair); // center-back bar, under the fringe
                    // Four cuff pieces at x = -0.24, -0.08, 0.08 and 0.24, with rolls of 15°, 5°,
                    // -5° and -15°.
                    for (int k = 0; k < 4; k++) // cuff pieces gathering the hair at the bottom
                        Cube(head, new Vector3(-0.24f + k * 0.16f, -0.860f, -0.31f), new Vector3(0.16f, 0.18f, 0.080f), k % 2 == 0 ? shine : hair).transform.localRotation=Quaternion.Euler(0, 0, (k-1.5f)*-10);
                    foreach (float side in new[] { -1f, 1f })
                    {
                        // Each side gets a side panel 0.70 tall, reaching from -0.35 to 0.35.
                        Cube(head, new Vector3(side * 0.30f, 0f, -0.08f), new Vector3(0.08f, 0.70f, 0.320f), hair); // flat fan down each side
                        // subtle comb-ridge plates on the OUTER face only - the inner
                        // band stays clean so the strands read as one unified block
                        for (int k = 0; k < 4; k++)
                            Cube(head, new Vector3(side * (0.315f + (k % 2) * 0.012f), 0.26f - k * 0.080f, 0.170f), new Vector3(0.060f, 0.080f, 0.06f), k % 2 == 0 ? hair : shine);
                        // A hex-coloured ring sits at y = -0.07, below the four plates, which run
                        // from y = 0.26 to 0.02.
                        Cube(head, new Vector3(side * 0.315f, -0.070f, 0.170f), new Vector3(0.070f, 0.035f, 0.070f), Hex("d9334f"));
                    }
                    // The back bow centre and its two wings, rolled side·-15°, use the same hex
                    // colour as the side rings.
                    Cube(head, new Vector3(0f, 0.46f, -0.36f), new Vector3(0.10f, 0.10f, 0.06f), Hex("d9334f"));
                    foreach (float side in new[] { -1f, 1f })
                        Cube(head, new Vector3(side * 0.12f, 0.47f, -0.37f), new Vector3(0.16f, 0.12f, 0.04f), Hex("d9334f")).transform.localRotation = Quaternion.Euler(0, 0, side * -15);
                    break;
                }
                case 55:
                { // Full back with side curtains and a light band near each end.
                    // Style 55 is 36 or above, so this centre-gapped call is its only fringe.
                    Fringe(head, hair, shine, 0.54f, 0.09f, 0.53f, 0.26f, centerGap: true, steps: 8);
                    // One deep block (0.22 in z) fills the upper back instead of a thin panel.
                    Cube(head, new Vector3(0f, 0.20f, -0.22f), new Vector3(0.62f, 0.46f, 0.22f), hair);  // top-back spine: wide, flat, reaches the back of the head
                    foreach (float side in new[] { -1f, 1f })
                    {
                        Cube(head, new Vector3(side * 0.30f, 0.240f, 0.07f), new Vector3(0.08f, 0.440f, 0.34f), hair); // body down the side
                        // A shine ring at y = 0.02 sits at the bottom of each 0.44-tall side
                        // panel, which spans 0.02 to 0.46.
                        Cube(head, new Vector3(side * 0.300f, 0.02f, 0.10f), new Vector3(0.09f, 0.040f, 0.28f), shine); // end rings
                    }
                    // This very thin shine layer sits just above the 0.62 crown height.
                    Cube(head, new Vector3(0f, 0.628f, 0.040f), new Vector3(0.36f, 0.020f, 0.36f), shine); // top highlight
                    break;
                }
                case 56:
                { // Soft waves - forehead sweep + flat-cut top locks with
                  // one loose wave strand over each cheek, crown kept clear.
                    Color waveHi = Color.Lerp(hair, Color.white, 0.08f); // top-lit waves
                    // The forward slab is pitched -22° and takes the fringe's place, since styles
                    // 36 and above get no shared fringe.
                    Cube(head, new Vector3(0f, 0.585f, 0.19f), new Vector3(0.50f, 0.100f, 0.14f), hair).transform.localRotation= Quaternion.Euler(-22f,0,0); // sweep hugging the forehead
                    // Five top locks at x = -0.2 to 0.2. y drops by 0.015 per step away from the
                    // centre (0.635 down to 0.605), and the roll runs from 6° to -6°.
                    for (int i = 0; i < 5; i++) // flat-cut top locks, lighter every other one
                        Cube(head, new Vector3(-0.2f+i*0.10f,0.635f - Mathf.Abs(i - 2) * 0.015f,-0.04f), new Vector3(0.11f,0.060f,0.54f), i % 2 == 0 ? hair : waveHi).transform.localRotation=Quaternion.Euler(8, 0, (i-2)*-3);
                    // The back panel is pitched 8°, and the three pieces after it sit in front of
                    // it at z = -0.34.
                    Cube(head, new Vector3(0f, 0.36f, -0.315f), new Vector3(0.58f, 0.46f, 0.08f), hair).transform.localRotation = Quaternion.Euler(8, 0, 0); // full low back
                    // Three back pieces at x = -0.18, 0 and 0.18. The middle one is 0.03 lower and
                    // uses the base colour.
                    for (int i = 0; i < 3; i++)
                        Cube(head, new Vector3(-0.18f+i*0.18f,0.16f - (i%2)*0.030f,-0.34f), new Vector3(0.2f,0.22f,0.060f), i % 2 == 0 ? waveHi : hair).transform.localRotation=Quaternion.Euler(12, 0, (i-1)*-5);
                    foreach (float side in new[] { -1f, 1f })
                    {
                        // Each side gets a fold pitched -10° and a lighter strand pitched -25°
                        // behind it.
                        Cube(head, new Vector3(side * 0.29f, 0.42f, -0.06f), new Vector3(0.06f, 0.24f, 0.42f), hair).transform.localRotation = Quaternion.Euler(-10, 0, 0); // wave folds over the sides - retreat from the eyes
                        Cube(head, new Vector3(side * 0.30f, 0.360f, -0.20f), new Vector3(0.05f, 0.22f, 0.20f), waveHi).transform.localRotation = Quaternion.Euler(-25, 0, 0); // loose strand - bundled, not fanned into cards
                    }
                    break;
                }
                case 57:
                { // Center part - clean flat top, side frames, layered back and a
                  // fringe over the forehead.
                    Color hi = Color.Lerp(hair, Color.white, 0.08f);
                    // The top slab spans x from -0.27 to 0.27 at y = 0.625. The locks above it use
                    // hi, a subtler highlight than shine.
                    Cube(head, new Vector3(0f, 0.625f, 0f), new Vector3(0.54f, 0.070f, 0.50f), hair); // clean flat top cap
                    // Four top locks at x = -0.18 to 0.18, each pitched -6°, with rolls from -6°
                    // to 6°.
                    for (int i = 0; i < 4; i++) // top locks, brighter every other one
                        Cube(head, new Vector3(-0.18f+i*0.12f, 0.640f, 0.04f), new Vector3(0.13f,0.040f,0.40f), i % 2 == 0 ? hi:hair).transform.localRotation=Quaternion.Euler(-6, 0, (i-1.5f)*4);
                    foreach (float side in new[] { -1f, 1f }) // sides frame the face
                    {
                        // The side panels at x = ±0.295 are 0.070 wide, slightly wider than the
                        // shared 0.06 walls.
                        Cube(head, new Vector3(side * 0.295f, 0.36f, 0f), new Vector3(0.070f, 0.34f, 0.46f), hair);
                        Cube(head, new Vector3(side * 0.30f, 0.22f, 0.08f), new Vector3(0.060f,0.14f,0.2f), hi).transform.localRotation=Quaternion.Euler(0,0,side*-6); // temple flick
                    }
                    // The back has two layers, the upper one pitched 6° and the lower, lighter one
                    // pitched 10°. Two pieces at x = ±0.20 overlap the lower layer.
                    Cube(head, new Vector3(0f, 0.30f, -0.315f), new Vector3(0.60f, 0.56f, 0.090f), hair).transform.localRotation = Quaternion.Euler(6,0,0); // back layer
                    Cube(head, new Vector3(0f, -0.02f, -0.34f), new Vector3(0.50f, 0.30f, 0.07f), hi).transform.localRotation = Quaternion.Euler(10, 0, 0); // lower back layer
                    foreach (float side in new[] { -1f, 1f })
                        Cube(head, new Vector3(side * 0.20f, -0.06f, -0.33f), new Vector3(0.16f, 0.30f, 0.07f), hair).transform.localRotation = Quaternion.Euler(10, 0, side * 6);
                    // hi is passed where the other calls pass shine, so this fringe uses the
                    // subtler highlight.
                    Fringe(head, hair, hi, 0.44f, 0.11f, 0.54f, 0.262f, false, 6);
                    break;
                }
                // Besides 13, any style with no case of its own lands here.
                default: // Pompadour (13)
                {
                    for (int i = 0; i < 14; i++)
                    {
                        // Fourteen pieces spaced 2π/14 apart. The radius alternates between 0.28
                        // (even i) and 0.20 (odd i), so the ring has an uneven edge.
                        float a = (i / 14f) * Mathf.PI * 2f;
                        float r = i % 2 == 0 ? 0.28f : 0.20f;
                        // The height cycles 0.56, 0.62, 0.68 through (i % 3). For i = 1: a ≈ 0.449
                        // rad, p ≈ (0.180, 0.62, 0.047).
                        Vector3 p = new Vector3(Mathf.Cos(a) * r, 0.56f + (i % 3) * 0.06f, Mathf.Sin(a) * r - 0.04f);
                        // Shine is used when i % 3 == 0, which is 5 of the 14 pieces (i = 0, 3, 6,
                        // 9, 12).
                        Cube(head, p, Vector3.one * 0.20f, i % 3 == 0 ? shine : hair);
                    }
                    // A slab on top of the ring at y = 0.70.
                    Cube(head, new Vector3(0f, 0.70f, -0.04f), new Vector3(0.4f, 0.16f, 0.4f), hair);
                    break;
                }
            }
            // Styles 52 and 16 have already returned, so only the switch path reaches this step.
            if (fem)
            {
                // Only styles 0, 3 and 4 get these two side locks, and only when fem is true.
                if (style == 0 || style == 4 || style == 3)
                {
                    // Each lock is 0.30 tall at x = ±0.280 and centred at y = 0.16.
                    Cube(head, new Vector3(-0.280f, 0.160f, 0.100f), new Vector3(0.070f, 0.300f, 0.100f), hair);
                    Cube(head, new Vector3( 0.280f, 0.160f, 0.100f), new Vector3(0.070f, 0.300f, 0.100f), hair);
                }
            }
        }
    }
}
