/*
 * Builds the lower realm's NPCs, portals and dock points, builds the player's ship, and draws the
 * overlay shown after the player falls. BuildLowerRealmLife places the captain, the shipyard, one
 * call-boat interactable per dock and a boarding interactable, with BuildBoat called between the
 * last two. BuildBoat removes any previous ship, picks the galleon or sailboat builder from the
 * save, then restores the saved position and yaw. Each builder sets hull size, sink depth, top
 * speed and turn rate before making geometry, so BuildBoat reads shipSink only after the builder
 * returns.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Dims the whole screen with a translucent rectangle, then draws a centered panel; when
        /// Gui.Button reports a click, the player stops waiting for a revive and respawns through
        /// GiveUpAndRespawn.
        /// </summary>
        void DrawDeathRevive()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.12f, 0.1f, 0.2f, 0.35f));
            // The panel is 660 wide and starts at W/2 - 330, so it is horizontally centered; for W
            // = 1920 its x is 630, and its top sits at 56% of the screen height.
            Rect panel = new Rect(Gui.W / 2f - 330, Gui.H * 0.56f, 660, 200);
            Gui.Box(panel, new Color(0.06f, 0.05f, 0.1f, 0.92f), new Color(1f, 0.92f, 0.6f, 0.6f));
            Gui.Text(new Rect(panel.x, panel.y + 16, panel.width, 40), "VOCÊ CAIU", 32, new Color(1f, 0.55f, 0.5f), TextAnchor.MiddleCenter, 1);
            Gui.Text(new Rect(panel.x + 20, panel.y + 58, panel.width - 40, 50),
                "Um anjo guarda o seu túmulo. Um aliado pode te reviver chegando perto (F).",
                18, new Color(1f, 1f, 1f, 0.85f), TextAnchor.MiddleCenter, 0);
            if (Gui.Button(new Rect(panel.x + panel.width / 2f - 170, panel.y + 122, 340, 56), "VOLTAR AO SANTUÁRIO", Gui.Accent, 20))
                GiveUpAndRespawn();
        }

        /// <summary>
        /// Both conditions are required, so a save with shipType 1 but no galleon still gets the
        /// sailboat, and ShipName follows the same choice.
        /// </summary>
        bool IsGalleon => Save.shipType == 1 && Save.hasGalleon;
        string ShipName => IsGalleon ? "galeão" : "veleiro";

        void BuildTreeLife(float groundY)
        {
            MakeNpc("Sentinela Aldric", "Guardião da Árvore Mãe", WorldGen.SentinelPos,
                new CharacterLook { hairStyle = 4, hairO = C("e8edf5"), skinO = C("dca27a"), eyeO = C("63e6ff"),
                                    outfitO = C("f8f4ec"), accentO = C("d9b75a"), accessory = 0 }, OpenSentinelDialog);
            Vector3 tp = WorldGen.TreeCircle;
            Transform circ = VoxelFactory.Pivot(root, new Vector3(tp.x, groundY + 0.3f, tp.z), "TreeRunes");
            // Eight glowing cubes are placed on a circle of radius 4 around the pivot; for i = 2
            // the angle is π/2, which puts the cube at local (0, 0.5, 4).
            for (int i = 0; i < 8; i++)
            {
                float a = i / 8f * Mathf.PI * 2f;
                VoxelFactory.Cube(circ, new Vector3(Mathf.Cos(a) * 4f, 0.5f, Mathf.Sin(a) * 4f),
                    new Vector3(0.35f, 0.35f, 0.35f), C("63e6ff"), true, false, true, "v");
            }
            // The runes are children of circ, so the Spinner turns the whole ring about the
            // vertical axis at once.
            circ.gameObject.AddComponent<Spinner>().speed = new Vector3(0, -45f, 0);
            GameObject lightGo = new GameObject("TreeLight");
            lightGo.transform.SetParent(root, false);
            lightGo.transform.position = new Vector3(tp.x, groundY + 4f, tp.z);
            Light light = lightGo.AddComponent<Light>(); light.type = LightType.Point; light.color = C("8af0ff"); light.range = 16f; light.intensity = 1.6f;
            // The interactable sits at ground level at the circle's center with radius 5, roughly
            // covering the rune ring, and its use calls GoSky(true, true).
            interactables.Add(new Interactable { pos = new Vector3(tp.x, groundY, tp.z), radius = 5f, prompt = "Entrar no círculo mágico (Himmelstor)",
                use = () => GoSky(true, true) });
        }
        void BuildLowerRealmLife()
        {
            // Only realm 0 gets the rune circle and sentinel. docks[0] is treated as the home
            // dock, so gen.docks must hold at least one dock.
            if (gen.realm == 0) BuildTreeLife(2f);
            Dock homeDock = gen.docks[0];
            // Negating the landing position gives the direction from the dock toward the world
            // origin. Crossing it with up gives a sideways axis, and the captain stands 4 units
            // along the first and 3 along the second, with height resampled from gen.Ground.
            Vector3 outward = Combat.Flat(-homeDock.land).normalized;
            Vector3 perp = Vector3.Cross(Vector3.up, outward);
            Vector3 cap = homeDock.land + outward * 4f + perp * 3f;
            Vector3 cp = new Vector3(cap.x, gen.Ground(cap.x, cap.z), cap.z);
            MakeNpc("Capitã Mara", "Veleiros", cp,
                new CharacterLook { gender = 1, eyeStyle = 1, outfitStyle = 4, hairStyle = 8, hairO = C("2b2233"), skinO = C("a86f4c"),
                                    eyeO = C(""), outfitO = C(""), accentO = C("d9433f"), accessory = 10 },
                () => OpenCaptainDialog());
            // Estaleiro para escolher o navio (Veleiro / Galeão)
            BuildShipyard();
            // Each foreach iteration has its own dk, so every lambda below calls and tests its own
            // dock, not the last one.
            foreach (Dock dk in gen.docks)
            {
                // Calling is offered only when a boat is owned, the player is not aboard, the ship
                // exists, the current ship type's cooldown has run out, and the ship is either
                // hidden or more than 6 units horizontally from this dock's mooring point.
                interactables.Add(new Interactable { pos = dk.land, radius = 4.5f,
                    prompt = "Chamar o veleiro (" + dk.name + ")", use = () => CallBoat(dk),
                    available = () => Save.hasBoat && !onBoat && boat != null && ShipCooldown(CurShipType) <= 0f && (!boat.gameObject.activeSelf || Combat.Flat(boat.position - dk.boat).magnitude > 6f) });
            }
            BuildBoat();
            // Boarding uses a wider radius than calling (8.5 against 4.5) and is offered only
            // while the ship object is active.
            boatInteract = new Interactable { pos = Vector3.zero, radius = 8.5f,
                prompt = "Embarcar no veleiro", use = Board, available = () => Save.hasBoat && !onBoat && boat != null && boat.gameObject.activeSelf };
            interactables.Add(boatInteract);
        }

        // ===========================================================
        //  BARCO — navegável, chamado nos portos.
        // ===========================================================
        void BuildBoat()
        {
            // Destroying the old ship first keeps repeated builds from leaving a second hull in
            // the scene; extraSails is cleared so it can't keep pointing at parts of the destroyed
            // ship.
            if (boat != null) Destroy(boat.gameObject);
            extraSails = null;
            if (IsGalleon) BuildGalleon(); else BuildSailboat();
            boatYaw = Save.boatYaw;
            // Height is 1 minus the builder's sink depth; for the sailboat 1 - 0.55 gives 0.45.
            Vector3 bp = new Vector3(Save.boatX, 1f - shipSink, Save.boatZ);
            // A saved position that is not deep water is replaced by the home dock's mooring point
            // and yaw, so the ship is never restored onto shallow ground.
            if (!gen.IsDeep(bp.x, bp.z)) { Dock homeDock = gen.docks[0]; bp = homeDock.boat; bp.y = 1f - shipSink; boatYaw = homeDock.yaw; }
            boat.position = bp;
            boat.rotation = Quaternion.Euler(0, boatYaw, 0);
            // The ship is always built but stays hidden until the save says a boat is owned.
            boat.gameObject.SetActive(Save.hasBoat);
        }

        void BuildSailboat()
        {
            // These fields describe the ship for the rest of WorldMode: top speed, half length and
            // half width, sink depth and turn rate.
            boatMax = 46f; shipHalfLen = 4.4f; shipHalfW = 1.8f; shipSink = 0.55f; shipTurn = 28f;
            helmLocal = new Vector3(0f, 1.32f, -1f);
            boat = new GameObject("Veleiro").transform;
            boat.SetParent(root, false);
            // Entries 0 to 4 of the look array pick, in order, the hull, sail, trim, pennon and
            // sail-pattern options used below.
            int[] look = CurLook(0);
            Color hw = PalC(HullPal, look[0], "8a5a32");
            // The darker hull tone is the chosen hull color moved 22% toward black.
            Color hd = Color.Lerp(hw, Color.black, 0.22f);
            Color wood = C("c09060"), brass = PalC(TrimPal, look[2], "d9b75a");
            Color sail = PalC(SailPal, look[1], "f8f4ec"), pennon = PalC(TrimPal, look[3], "d9433f");
            Color rope = C("c8a070");
            // CASCO submerso + NÍVEL SUPERIOR mais largo
            VoxelFactory.Cube(boat, new Vector3(0, 0.3f, 0), new Vector3(2.2f, 0.6f, 6.4f), hd, false, false, true, "v");
            // The upper hull is wider and longer than the submerged one (3.2 by 7.6 against 2.2 by
            // 6.4), which gives the stepped two-level shape.
            VoxelFactory.Cube(boat, new Vector3(0, 0.85f, 0), new Vector3(3.2f, 0.6f, 7.6f), hw, false, false, true, "v"); // nível superior largo
            VoxelFactory.Cube(boat, new Vector3(0, 0.85f, 4.2f), new Vector3(2.0f, 0.6f, 1.2f), hw, false, false, true, "v"); // união (afunila a proa)
            VoxelFactory.Cube(boat, new Vector3(0, 0.95f, 5.0f), new Vector3(1.0f, 0.5f, 0.8f), hw, false, false, true, "v"); // pé da proa
            // CONVÉS
            VoxelFactory.Cube(boat, new Vector3(0, 0.62f, 0), new Vector3(3.24f, 0.12f, 7.4f), brass, false, false, true, "v"); // cinta
            VoxelFactory.Cube(boat, new Vector3(0, 1.2f, 0), new Vector3(3.4f, 0.15f, 7.8f), brass, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0, 1.28f, 0), new Vector3(3f, 0.08f, 7.4f), wood, false, true, true, "v");
            // tábuas do convés
            for (int i = 0; i < 6; i++)
                VoxelFactory.Cube(boat, new Vector3(0, 1.33f, -3f + i * 1.2f), new Vector3(2.9f, 0.02f, 0.04f),
                    Color.Lerp(wood, Color.black, 0.2f), false, false, false, "v");
            // AMURADAS (paredes)
            VoxelFactory.Cube(boat, new Vector3(1.6f, 1.55f, 0), new Vector3(0.2f, 0.5f, 7.4f), hd, false, true, true, "v");
            VoxelFactory.Cube(boat, new Vector3(-1.6f, 1.55f, 0), new Vector3(0.2f, 0.5f, 7.4f), hd, false, true, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0, 1.55f, -3.7f), new Vector3(3.4f, 0.5f, 0.2f), hd, false, true, true, "v");
            // amurada do nível superior + luzes nos costados
            VoxelFactory.Cube(boat, new Vector3(1.6f, 1.82f, 0), new Vector3(0.26f, 0.06f, 7.5f), brass, false, false, false, "v");
            VoxelFactory.Cube(boat, new Vector3(-1.6f, 1.82f, 0), new Vector3(0.26f, 0.06f, 7.5f), brass, false, false, false, "v");
            // side takes only the values -1 and 1, and each side gets three lights at z = -1.6, 0
            // and 1.6, six lights in all.
            for (int side = -1; side <= 1; side += 2)
            {
                for (int hi = 0; hi < 3; hi++)
                {
                    VoxelFactory.Cube(boat, new Vector3(side * 1.61f, 0.9f, -1.6f + hi * 1.6f), new Vector3(0.04f, 0.22f, 0.22f), C("ffe0a0"), true, false, false, "v");
                }
            }
            // SOBRADO do timão (castelo de popa elevado)
            VoxelFactory.Cube(boat, new Vector3(0, 1.8f, -2.6f), new Vector3(2.4f, 1.0f, 1.6f), C("f2ece0"), false, true, true, "v");
            // The awning uses the trim color only when trim option look[2] is above zero.
            VoxelFactory.Cube(boat, new Vector3(0, 2.35f, -2.6f), new Vector3(2.8f, 0.2f, 2f), look[2] > 0 ? brass : C(""), false, false, true, "v"); // toldinho
            foreach (float s in new[] { -0.6f, 0.6f }) // escotilhas de ré
                VoxelFactory.Cube(boat, new Vector3(s, 1.85f, -1.79f), new Vector3(0.4f, 0.35f, 0.04f), C(""), true, false, false, "v");
            // TIMÃO de roda
            boatWheel = VoxelFactory.Pivot(boat, new Vector3(0, 2.2f, -1.6f), "Wheel");
            // Both spoke bars are children of the boatWheel pivot, so rotating the pivot turns the
            // whole wheel.
            VoxelFactory.Cube(boatWheel, Vector3.zero, new Vector3(0.9f, 0.12f, 0.12f), brass, false, false, true, "v");
            VoxelFactory.Cube(boatWheel, Vector3.zero, new Vector3(0.12f, 0.9f, 0.12f), brass, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0, 1.75f, -1.6f), new Vector3(0.2f, 0.9f, 0.2f), hd, false, false, true, "v"); // coluna
            // MASTRO + VELA
            VoxelFactory.Cube(boat, new Vector3(0, 4.8f, 0.8f), new Vector3(0.3f, 7.2f, 0.3f), hd, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0, 6.6f, 0.8f), new Vector3(4.2f, 0.18f, 0.18f), hd, false, false, true, "v"); // verga
            VoxelFactory.Cube(boat, new Vector3(0, 2.55f, 0.8f), new Vector3(4.2f, 0.16f, 0.16f), hd, false, false, true, "v"); // retranca
            // The cloth hangs from its own boatSail pivot, so the sail can be moved apart from the
            // mast and yards.
            boatSail = VoxelFactory.Pivot(boat, new Vector3(0, 4.6f, 1f), "Sail");
            SailCloth(boatSail, 4f, 3.8f, 0.12f, sail, look[4], look[4] > 0 ? brass : C("d9b75a"), 4);
            Rope(boat, new Vector3(0, 8.3f, 0.8f), new Vector3(0, 1.4f, 4.9f), 0.05f, rope);   // estai proa-topo
            Rope(boat, new Vector3(0, 8.3f, 0.8f), new Vector3(0, 2.3f, -3.6f), 0.05f, rope); // brandal
            Rope(boat, new Vector3(0, 7.6f, 0.8f), new Vector3(1.55f, 1.8f, 0.8f), 0.04f, rope);
            Rope(boat, new Vector3(0, 7.6f, 0.8f), new Vector3(-1.55f, 1.8f, 0.8f), 0.04f, rope);
            // The flag's anchor at 8.7 sits just above the mast top at 8.4.
            MastFlag(boat, new Vector3(0, 8.7f, 0.8f), 1.1f, 0.6f, pennon, Color.Lerp(pennon, Color.white, 0.4f));
            // lanterna de proa
            VoxelFactory.Cube(boat, new Vector3(0, 1.9f, 4.6f), new Vector3(0.35f, 0.4f, 0.35f), C(""), true, false, true, "v");
            // baú
            VoxelFactory.Cube(boat, new Vector3(1.0f, 1.65f, 2.6f), new Vector3(0.55f, 0.7f, 0.55f), C(""), false, false, true, "v");
            // A thin dark slab slightly wider than the chest forms its lid.
            VoxelFactory.Cube(boat, new Vector3(1.0f, 1.75f, 2.6f), new Vector3(0.6f, 0.06f, 0.6f), C("3a3440"), false, false, true, "v");
            // barril
            VoxelFactory.Cube(boat, new Vector3(-1.0f, 1.4f, 2.8f), new Vector3(0.6f, 0.15f, 0.6f), rope, false, false, true, "v");
        }
    }
}
