/*
 * Builds the galleon model from voxel cubes and runs the ship actions: the galleon's broadside,
 * the two shop dialogs, placing a ship at a dock or on the water near the player, and boarding and
 * leaving it. BuildGalleon fills the shared boat transform, the sail and wheel references, and the
 * ship dimension fields that placement and disembarking read. CallBoat is the one placement path,
 * used by both dialogs and by SummonShip, and it refuses while the current ship type is on
 * cooldown. Buying or switching sets Save.shipType and calls BuildBoat before CallBoat, so the
 * type change takes effect before the boat is placed. Board and TryDisembark toggle onBoat, freeze
 * or release the player, and move the camera between boat and player.
 */
using System; using UnityEngine;
namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {

        // ---------- o galeão (construído em código, voxels) --------------------
        void BuildGalleon()
        {
            // These fields are read by the placement and disembark code below. shipHalfLen 9.2
            // sets the dock reach in TryDisembark (16 + 9.2 = 25.2 m) and its shore scan radius
            // (ceil(14.2) = 15 cells). shipSink 1.1 puts the hull at y = 1 - 1.1 = -0.1 in
            // CallBoat.
            boatMax = 40f; shipHalfLen = 9.2f; shipHalfW = 3.4f; shipSink = 1.1f; shipTurn = 18f;
            // This is the top of the stern-castle deck (3.36 + 0.12 / 2 = 3.42), aft of the wheel
            // at z -5.4.
            helmLocal = new Vector3(0f, 3.42f, -6.2f);
            // Every part below is placed in this local space: x runs across the ship, +z points to
            // the bow, and the main deck sits at about y 2.
            boat = new GameObject("Galeao").transform; boat.SetParent(root, false);
            // The look indices are used below as: 0 hull palette, 1 sail, 2 trim, 3 flag, 4 passed
            // to SailCloth for the lower sails, 5 passed to Figurehead.
            int[] lk = CurLook(1);
            // deep is the hull colour darkened by 30%. It is reused for the keel, gunwales, masts,
            // yards and wheel post.
            Color hull = PalC(HullPal, lk[0], "6b3f24"), deep = Color.Lerp(hull, Color.black, 0.3f), wood = C("b08050"), gold = C("d9b75a"), trim = PalC(TrimPal, lk[2], "a8322f");
            Color sail = PalC(SailPal, lk[1], "f2ece0"), flag = PalC(TrimPal, lk[3], "a8322f"), rigging = C("c8a070"),
                  rope = C(""), metal = C("");

            // quilha e casco (bojo flutua sob o convés)
            VoxelFactory.Cube(boat, new Vector3(0, 0.4f, 0), new Vector3(4.6f, .8f, 14f), deep, false, false, true, "v");
            // The hull block spans z -8.2 to 8.2 and sits over the narrower keel, which gives the
            // bulge below the deck.
            VoxelFactory.Cube(boat, new Vector3(0, 1.3f, 0), new Vector3(6.4f, 1.2f, 16.4f), hull, false, false, true, "v");

            // proa e gurupés
            VoxelFactory.Cube(boat, new Vector3(0, 1.3f, 8.8f), new Vector3(4.2f, 1.2f, 1.6f), hull, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0, 1.5f, 10f), new Vector3(2.2f, .9f, 1.2f), hull, false, false, true, "v");
            // The bowsprit is centred at z 11.2 and is 3.2 long, so it ends near z 12.8. The
            // forestay is anchored there later, at z 12.7.
            VoxelFactory.Cube(boat, new Vector3(0, 2f, 11.2f), new Vector3(.3f, .3f, 3.2f), deep, false, false, true, "v");

            // convés
            VoxelFactory.Cube(boat, new Vector3(0, 1.95f, 0), new Vector3(6.8f, .2f, 16.8f), gold, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0, 2.05f, 0), new Vector3(6.2f, 0.1f, 16.2f), wood, false, true, true, "v");
            // There are 12 plank seams, 1.3 apart, from z -7.4 to 6.9. They are drawn slightly
            // above the deck top so they show.
            for (int ti = 0; ti < 12; ti++) VoxelFactory.Cube(boat, new Vector3(0, 2.11f, -7.4f + ti * 1.3f), new Vector3(6.1f, .02f, .05f), Color.Lerp(wood, Color.black, .2f), false, false, false, "v");
            VoxelFactory.Cube(boat, new Vector3(0, 1.3f, 0), new Vector3(6.5f, .25f, 16.5f), trim, false, false, true, "v"); // cinta
            VoxelFactory.Cube(boat, new Vector3(0, 0.82f, 0), new Vector3(6.45f, .08f, 16.2f), gold, false, false, true, "v");

            // portinholas dos dois flancos (6 por lado)
            for (int side = -1; side <= 1; side += 2)
                for (int gi = 0; gi < 6; gi++)
                {
                    // This gives six ports per side, at z -5.6, -3.5, -1.4, 0.7, 2.8 and 4.9.
                    float gz = -5.6f + gi * 2.1f;
                    VoxelFactory.Cube(boat, new Vector3(side * 3.21f, 0.98f, gz), new Vector3(0.04f, .3f, .3f), gold, false, false, false, "v");
                    // The dark port sits at x 3.23, just outside its gold frame at 3.21, so its
                    // face lies in front of the frame.
                    VoxelFactory.Cube(boat, new Vector3(side * 3.23f, 0.98f, gz), new Vector3(.03f, .2f, .2f), metal, true, false, false, "v");
                }

            // amurada
            VoxelFactory.Cube(boat, new Vector3(3.2f, 2.45f, 0), new Vector3(.3f, .7f, 16f), deep, false, true, true, "v");
            VoxelFactory.Cube(boat, new Vector3(-3.2f, 2.45f, 0), new Vector3(.3f, .7f, 16f), deep, false, true, true, "v");
            VoxelFactory.Cube(boat, new Vector3(3.2f, 2.84f, 0), new Vector3(.38f, .08f, 16.1f), gold, false, false, false, "v");
            VoxelFactory.Cube(boat, new Vector3(-3.2f, 2.84f, 0), new Vector3(.38f, .08f, 16.1f), gold, false, false, false, "v");

            // castelo de popa
            VoxelFactory.Cube(boat, new Vector3(0, 2.7f, -6.4f), new Vector3(6.2f, 1.3f, 3.8f), hull, false, true, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0, 3.36f, -6.4f), new Vector3(6.4f, .12f, 4f), wood, false, true, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0, 2.5f, -8.32f), new Vector3(5.6f, 1f, .06f), gold, false, false, false, "v");
            // This places four stern windows at x -2.1, -0.7, 0.7 and 2.1 on the transom.
            for (int i = 0; i < 4; i++) VoxelFactory.Cube(boat, new Vector3(-2.1f + i * 1.4f, 2.5f, -8.36f), new Vector3(.9f, 0.7f, 0.04f), metal, true, false, false, "v");
            VoxelFactory.Cube(boat, new Vector3(0, 1.5f, -8.36f), new Vector3(5.2f, .18f, .08f), trim, false, false, false, "v");

            VoxelFactory.Cube(boat, new Vector3(0, 0.6f, -8.5f), new Vector3(.3f, 1.6f, .9f), deep, false, false, true, "v");
            // The step heights are w = 0.33, 0.66, 0.99 and 1.32, each centred at 2.1 + w/2 so
            // every step stands on y 2.1. The steps climb aft toward the castle and alternate two
            // wood tones.
            for (int i = 0; i < 4; i++) { float w = (i + 1) * .33f; VoxelFactory.Cube(boat, new Vector3(1.6f, 2.1f + w * .5f, -2.95f - i * .38f), new Vector3(1.3f, w, .4f), i % 2 == 0 ? wood : C("a07040"), false, true, true, "v"); }
            VoxelFactory.Cube(boat, new Vector3(0, 3.7f, -8.35f), new Vector3(6.4f, .6f, .2f), deep, false, true, true, "v");
            // Nine balusters stand 0.75 apart, from x -3 to x 3, along the stern rail.
            for (int i = 0; i < 9; i++) VoxelFactory.Cube(boat, new Vector3(-3f + i * .75f, 3.7f, -8.2f), new Vector3(.1f, .5f, .1f), gold, false, false, false, "v");
            VoxelFactory.Cube(boat, new Vector3(0, 2.7f, -4.45f), new Vector3(2f, 1.2f, .1f), C("3a2418"), false, false, true, "v");
            // The same lantern post and lamp are mirrored to x -3 and x +3 on the stern.
            for (int side = -1; side <= 1; side += 2)
            {
                VoxelFactory.Cube(boat, new Vector3(side * 1.8f, 2.9f, -8.35f), new Vector3(.8f, .6f, .1f), metal, true, false, true, "v");
                VoxelFactory.Cube(boat, new Vector3(side * 3f, 4.5f, -8.2f), new Vector3(.1f, 1.2f, .1f), rope, false, false, true, "v");
                VoxelFactory.Cube(boat, new Vector3(side * 3f, 5.25f, -8.2f), new Vector3(.4f, .5f, .4f), metal, true, false, true, "v");
                VoxelFactory.Cube(boat, new Vector3(side * 3f, 5.55f, -8.2f), new Vector3(.48f, .1f, .48f), rope, false, false, true, "v");
            }

            // timão
            boatWheel = VoxelFactory.Pivot(boat, new Vector3(0, 4.3f, -5.4f), "Wheel");
            VoxelFactory.Cube(boatWheel, Vector3.zero, new Vector3(1.3f, .14f, .14f), gold, false, false, true, "v");
            VoxelFactory.Cube(boatWheel, Vector3.zero, new Vector3(.14f, 1.3f, .14f), gold, false, false, true, "v");
            VoxelFactory.Cube(boatWheel, Vector3.zero, new Vector3(.95f, .95f, .08f), Color.Lerp(gold, Color.black, .3f), false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0, 3.8f, -5.4f), new Vector3(.25f, 1f, .25f), deep, false, false, true, "v");

            // três mastros + gávea + velas trapezoidais
            float[] mx = { 4.8f, -.2f, -4.2f }, mh = { 10, 12, 8.5f };
            // extraSails keeps the lower-sail pivot of each mast. Index 1, the main mast, also
            // becomes boatSail.
            extraSails = new Transform[3];
            for (int mast = 0; mast < 3; mast++)
            {
                // The mast is centred at 2 + mh/2, so it stands on the deck at y 2. For the main
                // mast that runs from y 2 to y 14.
                VoxelFactory.Cube(boat, new Vector3(0, 2 + mh[mast] / 2, mx[mast]), new Vector3(.45f, mh[mast], .45f), deep, false, false, true, "v");
                // Main-mast trace: yard 0 is at 2 + 12 * 0.45 + 1.3 = 8.7 and is 6.4 wide. Yard 1
                // is at 2 + 12 * 0.8 + 1.3 = 12.9 and is 4.8 wide.
                for (int yard = 0; yard < 2; yard++) { float ty = 2 + mh[mast] * (.45f + yard * .35f); VoxelFactory.Cube(boat, new Vector3(0, ty + 1.3f, mx[mast]), new Vector3(6.4f - yard * 1.6f, .2f, .2f), deep, false, false, true, "v"); }
                Transform ys = VoxelFactory.Pivot(boat, new Vector3(0, 2 + mh[mast] * .6f, mx[mast] + .25f), "Sail" + mast);
                SailCloth(ys, 6f, mh[mast] * .5f, .15f, sail, lk[4], trim, 5);
                extraSails[mast] = ys;
                Transform topSail = VoxelFactory.Pivot(boat, new Vector3(0, 2 + mh[mast] * .86f, mx[mast] + .22f), "SailTop" + mast);
                // Top sails pass look 0 and plain sail colour as the trim, so only the lower sails
                // follow lk[4].
                SailCloth(topSail, 4.4f, mh[mast] * .2f, .12f, sail, 0, sail, 2);
                // Flags fly 0.4 above each mast top. The main mast gets the larger 2.2 by 1.1
                // flag.
                MastFlag(boat, new Vector3(0, 2.4f + mh[mast], mx[mast]), mast == 1 ? 2.2f : 1.4f, mast == 1 ? 1.1f : 0.8f, flag, Color.Lerp(flag, Color.white, .45f));
                // gav is where the shrouds meet the mast, for example 2 + 12 * 0.82 = 11.84 on the
                // main mast.
                float gav = 2 + mh[mast] * .82f;
                for (int side = -1; side <= 1; side += 2)
                {
                    // Three shrouds fan from z ±0.2 at the mast to z ±0.7 at the rail (x ±3.25, y
                    // 2.85), just above the gold rail cap at y 2.84.
                    for (int ri = -1; ri <= 1; ri++) Rope(boat, new Vector3(0, gav, mx[mast] + ri * .2f), new Vector3(side * 3.25f, 2.85f, mx[mast] + ri * 0.7f), .05f, rigging);
                    for (int t = 1; t < 6; t++)
                    {
                        // The ratlines sit at f = 1/6 to 5/6, so five rungs join the two outer
                        // shrouds without touching their ends.
                        float f = t / 6f;
                        Vector3 p = Vector3.Lerp(new Vector3(0, gav, mx[mast] - .2f), new Vector3(side * 3.25f, 2.85f, mx[mast] - 0.7f), f);
                        Vector3 q = Vector3.Lerp(new Vector3(0, gav, mx[mast] + .2f), new Vector3(side * 3.25f, 2.85f, mx[mast] + 0.7f), f);
                        Rope(boat, p, q, .035f, rigging);
                    }
                }
                // Stays join only neighbouring masts, so mast + 1 is indexed only when mast < 2.
                // Fore to main runs from y 11.5 to 10.4. Main to mizzen runs from y 13.4 to 7.95.
                if (mast < 2) Rope(boat, new Vector3(0, 2 + mh[mast] * .95f, mx[mast]), new Vector3(0, 2 + mh[mast + 1] * 0.7f, mx[mast + 1]), .04f, rigging);
                VoxelFactory.Cube(boat, new Vector3(0, 2 + mh[mast] * .3f, mx[mast] + .3f), new Vector3(.25f, .35f, .25f), metal, true, false, true, "v");
            }
            boatSail = extraSails[1];
            // The fighting top sits on the main mast at 2 + 12 * 0.93 = 13.16, with four low walls
            // 0.75 out on each side.
            float top = 2 + mh[1] * .93f;
            VoxelFactory.Cube(boat, new Vector3(0, top, mx[1]), new Vector3(1.6f, .15f, 1.6f), deep, false, false, true, "v");
            for (int side = -1; side <= 1; side += 2)
            {
                VoxelFactory.Cube(boat, new Vector3(side * .75f, top + .35f, mx[1]), new Vector3(.1f, .6f, 1.6f), hull, false, false, true, "v");
                VoxelFactory.Cube(boat, new Vector3(0, top + .35f, mx[1] + side * .75f), new Vector3(1.6f, .6f, .1f), hull, false, false, true, "v");
            }
            // The forestay runs from the bowsprit tip to the fore mast at 2 + 10 * 0.9 = 11.
            Rope(boat, new Vector3(0, 2.1f, 12.7f), new Vector3(0, 2 + mh[0] * .9f, mx[0]), .05f, rigging);
            Transform jib = VoxelFactory.Pivot(boat, new Vector3(0, 6.6f, 9f), "SailJib");
            // The -28° pitch about x leans the whole jib forward along the forestay.
            jib.localRotation = Quaternion.Euler(-28, 0, 0);
            // Each strip hangs from its own pivot, 0.9 lower and 0.15 further aft than the last.
            // Strip depth grows 0.6, 1.35, 2.1, 2.85, which builds a stepped triangle.
            for (int f = 0; f < 4; f++) VoxelFactory.Cube(VoxelFactory.Pivot(jib, new Vector3(0, 1.6f - f * 0.9f, -f * .15f), "Strip"), new Vector3(0, -.45f, 0), new Vector3(.12f, .92f, .6f + f * .75f), sail, false, false, true, "v");

            // canhões com rodas
            for (int side = -1; side <= 1; side += 2)
                for (int i = 0; i < 3; i++) { float cz = -2.6f + i * 3.2f; VoxelFactory.Cube(boat, new Vector3(side * 3.35f, 1.55f, cz), new Vector3(.5f, .5f, 0.7f), rope, false, false, true, "v"); VoxelFactory.Cube(boat, new Vector3(side * 3.75f, 1.55f, cz), new Vector3(.5f, .32f, .32f), C(""), false, false, true, "v"); VoxelFactory.Cube(boat, new Vector3(side * 3.27f, 1.55f, cz), new Vector3(.06f, 0.7f, .9f), trim, false, false, false, "v"); VoxelFactory.Cube(boat, new Vector3(side * 2.6f, 2.35f, cz), new Vector3(.9f, .5f, .6f), C(""), false, false, true, "v"); }
            // âncoras
            foreach (float xs in new[] { -1f, 1f })
            { VoxelFactory.Cube(boat, new Vector3(xs * 2.35f, 1.4f, 8.3f), new Vector3(.12f, 1.4f, .12f), rope, false, false, true, "v"); VoxelFactory.Cube(boat, new Vector3(xs * 2.35f, .75f, 8.3f), new Vector3(.12f, .12f, .9f), rope, false, false, true, "v"); VoxelFactory.Cube(boat, new Vector3(xs * 2.35f, .85f, 8.75f), new Vector3(.12f, .3f, .1f), rope, false, false, true, "v"); VoxelFactory.Cube(boat, new Vector3(xs * 2.35f, .85f, 7.85f), new Vector3(.12f, .3f, .1f), rope, false, false, true, "v"); }
            // carga no convés
            VoxelFactory.Cube(boat, new Vector3(-2.2f, 2.5f, 2.2f), new Vector3(0.7f, .85f, 0.7f), C(""), false, false, true, "v"); VoxelFactory.Cube(boat, new Vector3(-2.2f, 2.62f, 2.2f), new Vector3(.75f, .06f, .75f), rope, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(-2.2f, 2.5f, 3.1f), new Vector3(0.7f, .85f, 0.7f), C(""), false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(2.1f, 2.45f, 6.4f), new Vector3(1f, .75f, 1f), C("a87a50"), false, false, true, "v"); VoxelFactory.Cube(boat, new Vector3(2.1f, 3f, 6.4f), new Vector3(0.7f, .4f, 0.7f), C("8a6040"), false, false, true, "v");
            for (int i = 0; i < 3; i++) VoxelFactory.Cube(boat, new Vector3(-2.3f + i * .28f, 2.25f, -2), Vector3.one * .26f, rope, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(-2.02f, 2.48f, -2), Vector3.one * .26f, rope, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(1, 2.17f, 1.6f), new Vector3(.9f, .14f, .9f), rigging, false, false, true, "v");
            // ferragem na proa + figura de proa
            VoxelFactory.Cube(boat, new Vector3(0, 3.2f, 9.6f), new Vector3(.45f, .5f, .45f), metal, true, false, true, "v");
            // lk[5] picks the figurehead, tinted with the gold and hull colours.
            Figurehead(boat, lk[5], gold, hull);
        }
        /// <summary>
        /// Fires the three guns on one side (side = 1 along boat.right, -1 the opposite way). It
        /// then sets a 2.5 s cooldown, which blocks further calls until cannonCd drops to zero.
        /// </summary>
        void FireCannons(int side)
        {
            // Calls on the sailboat, without a player, or during the cooldown do nothing and do
            // not reset the cooldown.
            if (!IsGalleon || player == null || cannonCd > 0f) return;
            cannonCd = 2.5f;
            Vector3 dir0 = boat.right * side;
            for (int i = 0; i < 3; i++)
            {
                // The muzzles use the same z values as the gun carriages (-2.6, 0.6, 3.8) at x
                // 4.1, just past the barrels.
                Vector3 muzzle = boat.TransformPoint(new Vector3(side * 4.1f, 1.55f, -2.6f + i * 3.2f));
                // A small random forward or backward tilt spreads the three shots. Zeroing y
                // afterwards keeps each shot level even when the boat leans.
                Vector3 v = (dir0 + boat.forward * UnityEngine.Random.Range(-.08f, .08f)).normalized; v.y = 0f;
                // A direct hit deals 18 + level damage, for example 28 at level 10. The shot
                // leaves the muzzle at speed 30.
                var proj = Projectile.Spawn(player, muzzle, v * 30f, .45f,
                    Combat.Hit(18f + Save.level, .5f, VoxelFactory.Hex("ffb060"), 3f, true, false),
                    14f, VoxelFactory.Hex("3a3440"), .45f, 1.1f);
                // Each shell also deals radius-3 splash damage of 10 + level * 0.5, which is 15 at
                // level 10.
                proj.onExplode = e =>
                {
                    Combat.Radial(player, e, 3f, Combat.Hit(10f + Save.level * .5f, .4f, VoxelFactory.Hex("ffb060"), 4f, true, false), 12f, null);
                    // The explosion burst and sound play only over land or at y ≥ 2.8. Low hits on
                    // water get no explosion effect here.
                    if (!gen.IsWater(e.x, e.z) || e.y >= 2.8f) { Fx.Burst(e, VoxelFactory.Hex("ff9a40"), 26, 9f, 0.16f, 0.7f, 2f, .6f); Sfx.Play(Snd.Explosion, 0.7f, 0.9f, 0.06f); }
                };
                Fx.Burst(muzzle, VoxelFactory.Hex("8a8478"), 14, 5f, 0.25f, 0.9f, -1f, .6f); Fx.Sparks(muzzle, v, VoxelFactory.Hex("ffd37a"), 8, 12f);
            }
            // One volley sound and one camera shake play per call, not one per gun.
            Sfx.Play(Snd.Explosion, 0.9f, 0.7f); Sfx.Play(Snd.Shot, 1f, 0.4f, 0.06f); Fx.Shake(0.4f, 0.25f);
        }
        /// <summary>
        /// Shows a two-choice dialog. The first choice calls GoSky(true, true); the second closes
        /// the dialog.
        /// </summary>
        void OpenSentinelDialog()
        {
            Dialog d = new Dialog { title = "Sentinela Aldric", color = Gui.Electric };
            d.text = "Esta é a Árvore Mãe de Drazyg, a árvore que segura o céu. No coração dela há um círculo mágico: quem pisa nele sobe a Himmelstor, a grande cidade dos aventureiros. A energia vem do Cristal na praça lá de cima.";
            d.Add("Subir agora", () => { GoSky(true, true); });
            d.Add("Até mais", Close); dialog = d;
        }

        /// <summary>
        /// Builds the captain's shop. The choices on offer depend on Save.hasBoat and
        /// Save.hasGalleon.
        /// </summary>
        void OpenCaptainDialog()
        {
            Dialog d = new Dialog { title = "Capitã Mara", color = VoxelFactory.Hex("63b0ff") };
            if (!Save.hasBoat)
            {
                d.text = "Quer conhecer o mar? Vendo um veleiro firme por 150 de ouro.\nW/S acelera e freia, A/D vira, F desembarca perto de terra ou de um cais.";
                // If gold is short, it beeps and returns, so the dialog stays open. On success it
                // pays, grants the boat, places it at the first dock, saves and closes.
                d.Add("Comprar veleiro (150)", () => { if (Save.gold < 150) { Sfx.Play(Snd.Beep, .6f, .6f, 0f); return; } Save.gold -= 150; Save.hasBoat = true; CallBoat(gen.docks[0]); Sfx.Play(Snd.Coin, .8f, 1f, .06f); Fx.Banner("VELEIRO COMPRADO!", "F1 perto do mar invoca o veleiro", VoxelFactory.Hex("63b0ff"), 2.6f); WorldSave.Save(); Close(); });
            }
            else
            {
                d.text = "As ilhas ficam longe da costa: Ilha da Selva (sudeste, Nv 24+), Ilha Vulcânica (nordeste, Nv 26+), Ilha de Cristal (noroeste, Nv 28+) e a Enseada Pirata (sudoeste, Nv 30+). Cada uma tem um cais.\nSeus barcos ficam na barra de construções no alto da tela: F1 veleiro, F2 galeão. Perto do mar é só apertar para invocar.\n"
                    + (Save.hasGalleon ? "Seu galeão tem canhões: Q dispara a bateria da esquerda, E a da direita." : "Para os mares mais longe tenho um GALEÃO de três mastros, casco reforçado e canhões. É o único navio que enfrenta o Kraken e o Holandês Fantasma. Não é barato: 20.000 de ouro.");
                // This re-places the current ship at the first dock, subject to CallBoat's
                // cooldown check.
                d.Add("Chamar o " + ShipName + " aqui", () => { CallBoat(gen.docks[0]); Close(); });
                // Buying sets shipType to 1 and calls BuildBoat before CallBoat, so the galleon is
                // what gets placed. The switch option that follows is refused while aboard and
                // toggles the type the same way.
                if (!Save.hasGalleon)
                    d.Add("Comprar galeão (20.000)", () => { if (Save.gold < GalleonPrice) { Sfx.Play(Snd.Beep, .6f, .6f, 0f); Fx.Text("Faltam " + (GalleonPrice - Save.gold) + " de ouro", player.transform.position + Vector3.up * 2.6f, Gui.Accent, 0.9f, 1.4f); return; } Save.gold -= GalleonPrice; Save.hasGalleon = true; Save.shipType = 1; BuildBoat(); CallBoat(gen.docks[0]); Sfx.Play(Snd.Coin, .8f, 1f, .06f); Fx.Banner("GALEÃO COMPRADO!", "F2 perto do mar invoca o galeão  •  Q / E disparam os canhões", VoxelFactory.Hex("63b0ff"), 2.8f); WorldSave.Save(); Close(); });
                else
                    d.Add(IsGalleon ? "Trocar para o veleiro" : "Trocar para o galeão", () => { if (onBoat) return; Save.shipType = IsGalleon ? 0 : 1; BuildBoat(); CallBoat(gen.docks[0]); WorldSave.Save(); Close(); });
            }
            d.Add("Até mais", Close); dialog = d;
        }
        /// <summary>
        /// Moves the current boat to a dock and resets its heading and speed. It also records the
        /// position in Save, which is written to disk by the callers, not here. The dialog is
        /// cleared on both success and refusal.
        /// </summary>
        void CallBoat(Dock d)
        {
            if (boat == null) return;
            // While the current type is being rebuilt, it shows the seconds left, rounded up, and
            // places nothing.
            if (ShipCooldown(CurShipType) > 0f) { Fx.Text("O " + ShipName + " ainda está sendo reconstruído (" + Mathf.CeilToInt(ShipCooldown(CurShipType)) + " s)", player.transform.position + Vector3.up * 2.6f, new Color(1f, .8f, .6f), 0.85f, 1.6f); Sfx.Play(Snd.Beep, .5f, RollTime, 0f); dialog = null; return; }
            boat.gameObject.SetActive(true);
            // posiciona no cais; o galeão fica mais afastado da terra
            Vector3 offV = Combat.Flat(d.boat - d.land).normalized;
            // offV points from land toward the water. The galleon is pushed 6 m further out, and
            // the sailboat uses the dock point itself.
            Vector3 spot = d.boat + offV * (IsGalleon ? 6f : 0f);
            // The hull is sunk by shipSink below the reference height of 1.
            boat.position = new Vector3(spot.x, 1f - shipSink, spot.z);
            boatYaw = d.yaw; boat.rotation = Quaternion.Euler(0f, boatYaw, 0f); boatSpeed = 0f;
            Save.boatX = spot.x; Save.boatZ = spot.z; Save.boatYaw = boatYaw;
            Fx.Burst(boat.position + Vector3.up, VoxelFactory.Hex("bfeaff"), 20, 6f, 0.14f, 0.7f, 3f, .6f); Sfx.Play(Snd.Splash, 0.8f, 0.9f, 0.06f);
            dialog = null;
        }
        /// <summary>F1 / F2 near the sea: the sailboat or the galleon comes to the water beside the player.</summary>
        void SummonShip(int type)
        {
            // Nothing happens in the sky, in a dungeon or raid, or if the requested ship isn't
            // owned.
            if (player == null || inSky || inDungeon || inRaid || !(type == 0 ? Save.hasBoat : Save.hasGalleon)) return;
            // If no water is found, spot keeps the last probe but sea stays false, so the method
            // returns.
            Vector3 pp = player.transform.position, spot = pp;
            bool sea = false;
            // the first water on two rings, 25 and 50 m around the player
            for (int k = 0; k < 16 && !sea; k++)
            {
                // Probes k = 0 to 7 lie at 25 m and k = 8 to 15 at 50 m, in the same eight 45°
                // directions. The first probe is k = 0 along +x, and the first water hit wins.
                spot = pp + new Vector3(Mathf.Cos(k * Mathf.PI / 4f), 0f, Mathf.Sin(k * Mathf.PI / 4f)) * (k < 8 ? 25f : 50f);
                sea = gen.IsWater(spot.x, spot.z);
            }
            if (!sea) return;
            // The ship is rebuilt only when the requested type differs from the current one.
            if (CurShipType != type) { Save.shipType = type; BuildBoat(); }
            Vector3 off = Combat.Flat(spot - pp);
            // A temporary dock is built from the player and the water spot. Its yaw atan2(x, z)
            // turns the bow away from the player. For a galleon, CallBoat then moves the ship 6 m
            // further along the same line.
            CallBoat(new Dock { land = pp, boat = spot, yaw = Mathf.Atan2(off.x, off.z) * Mathf.Rad2Deg });
            WorldSave.Save();
        }
        /// <summary>
        /// This is the player's world seat position for the current ship, seat index and heading.
        /// </summary>
        Vector3 HelmPos { get { return SeatWorld(boat, CurShipType, mySeat, boatYaw); } }
        /// <summary>
        /// Puts the player at seat 0 on the boat, freezes them, and sets the camera to follow the
        /// boat from at least 24 m.
        /// </summary>
        void Board()
        {
            // Boarding is ignored while already aboard or while riding.
            if (player == null || boat == null || onBoat || Riding) return;
            mySeat = 0; StopEmote(); StandUp(false); onBoat = true; boatSpeed = 0f;
            player.frozen = true; player.cc.enabled = false;
            player.transform.position = HelmPos;
            if (CameraRig.I != null) { CameraRig.I.follow = boat; CameraRig.I.followDist = Mathf.Max(CameraRig.I.followDist, 24f); }
            Sfx.Play(Snd.Creak, 0.7f, 0.9f, 0.06f);
            Fx.Banner("NAVEGANDO", IsGalleon ? "W/S velocidade  •  A/D leme  •  Q/E canhões  •  F desembarcar" : "W/S velocidade  •  A/D leme  •  F desembarcar", VoxelFactory.Hex("63b0ff"), 2.4f);
        }
        /// <summary>
        /// Lands the player from the boat. A nearby dock is preferred, then the nearest walkable
        /// shore cell. If neither is found, the player is sent to the deck instead.
        /// </summary>
        void TryDisembark()
        {
            if (!onBoat || boat == null) return;
            Vector3 b = boat.position; Vector3? spot = null;
            // A dock counts when its boat point is within 16 + shipHalfLen metres horizontally,
            // which is 25.2 for the galleon. The first match in the dock list wins.
            foreach (Dock dk in gen.docks) { if (Combat.Flat(dk.boat - b).magnitude < 16f + shipHalfLen) { spot = dk.land + Vector3.up * .2f; break; } }
            if (spot == null)
            {
                // The scan covers a square of ceil(shipHalfLen + 5) cells each way, for example 15
                // cells, a 31 by 31 area, for the galleon.
                int bx = Mathf.FloorToInt(b.x), bz = Mathf.FloorToInt(b.z); float best = float.MaxValue; int rs = Mathf.CeilToInt(shipHalfLen + 5f);
                for (int dz = -rs; dz <= rs; dz++) for (int dx = -rs; dx <= rs; dx++)
                    {
                        // Cells that aren't walkable or lie below height 1 are skipped as unfit
                        // landing ground.
                        int x = bx + dx, z = bz + dz; if (!gen.Walkable(x, z) || gen.Height(x, z) < 1f) continue;
                        // The closest cell wins by squared grid distance. On a tie, the first cell
                        // in scan order is kept because the test is strict. The player is placed
                        // at the cell centre, 0.2 above the ground.
                        float dd = dx * dx + dz * dz; if (dd < best) { best = dd; spot = new Vector3(x + .5f, gen.Height(x, z) + .2f, z + .5f); }
                    }
            }
            // If no landing spot is found, the player stays aboard and LeaveHelmToDeck handles it.
            if (spot == null) { LeaveHelmToDeck(); return; }
            // lastLandPos records where the player stepped ashore.
            onBoat = false; boatSpeed = 0f; player.frozen = false; player.Teleport(spot.Value); lastLandPos = spot.Value;
            // The boat's current position and heading are stored so it stays where it was left.
            Save.boatX = b.x; Save.boatZ = b.z; Save.boatYaw = boatYaw;
            // The camera returns to the player at 18 m and snaps there instead of easing over.
            if (CameraRig.I != null) { CameraRig.I.follow = player.transform; CameraRig.I.followDist = 18f; CameraRig.I.SnapTo(player.transform.position + Vector3.up, CameraRig.I.followDist); }
            Sfx.Play(Snd.Land, 0.6f, 1.1f, 0.06f); WorldSave.Save();
        }
    }
}
