/*
 * Holds the catalogues of pets, pet accessories and mounts, and turns one entry into a tree of
 * coloured cubes under Unity transforms. BuildPet and BuildMount each make a root pivot under the
 * given parent and pick a builder from the entry's kind or variant. They return a Rig whose fields
 * point at the pivots that builder made: body, head, legs, ears, wings, and the neck and tail
 * chains. Builders fill the shared Rig step by step, and later steps depend on earlier ones: legs,
 * head and wings are built under rig.body, and AddAccessory does nothing unless rig.head is set.
 * Every cube and pivot goes through the B and P helpers, so each position is local to the pivot it
 * is placed under.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SelvaNex
{
    public static class Companions
    {
        /// <summary>
        /// Passes a hex colour string to VoxelFactory.Hex and returns the resulting Color; every
        /// hex literal in the tables and builders goes through here.
        /// </summary>
        static Color C(string h) { return VoxelFactory.Hex(h); }
        public const int FlyLevel = 50;
        public const int MountLevel = 30;
        /// <summary>
        /// Range-checked before indexing, so a negative or too-large index returns false instead of
        /// throwing; otherwise it reports the entry's fly flag.
        /// </summary>
        public static bool IsFlying(int i) { return i >= 0 && i < Mounts.Length && Mounts[i].fly; }

        /// <summary>
        /// The kind of an entry picks the builder in BuildPet, and variant picks the shape inside
        /// that builder, so variant numbers only mean something per kind. Here birds, cats and dogs
        /// each use 0–2 and the capybara uses 0. An entry without a size keeps PetDef's default for
        /// that field, and BuildPet applies the value as the uniform root scale.
        /// </summary>
        public static readonly PetDef[] Pets = new PetDef[]{
            new PetDef{name="Papagaio",kind=PetKind.Bird,body=C("2f8f3e"),body2=C("e8433f"),belly=C("ffd54a"),detail=C("24c6e0"),eye=C("1a1420"),price=0,variant=0},
            new PetDef{name="Bem-te-vi",kind=PetKind.Bird,body=C("ffd54a"),body2=C("1a1420"),belly=C("ffe98a"),detail=C("c0433f"),eye=C("1a1420"),price=250,variant=1},
            new PetDef{name="Corvo",kind=PetKind.Bird,body=C("15131b"),body2=C("26304a"),belly=C("201d2c"),detail=C("f0c040"),eye=C("f0c040"),price=300,variant=2,size=1.12f},
            new PetDef{name="Gato Laranja",kind=PetKind.Cat,body=C("f08a2a"),body2=C("c0601a"),belly=C("fbe2c0"),detail=C("ff9aa8"),eye=C("5cae28"),price=0,variant=0},
            new PetDef{name="Gato Frajola",kind=PetKind.Cat,body=C("c4c4c8"),body2=C("3a3740"),belly=C("f8f4ec"),detail=C("ff9aa8"),eye=C("5cae28"),price=250,variant=1},
            new PetDef{name="Gato Preto",kind=PetKind.Cat,body=C("16141c"),body2=C("24202e"),belly=C("24202e"),detail=C("ff9aa8"),eye=C("f0c040"),price=250,variant=2},
            new PetDef{name="Spitz",kind=PetKind.Dog,body=C("f4ece0"),body2=C("e2d6c4"),belly=C("f0e8dc"),detail=C("1a1420"),eye=C("1a1420"),price=400,variant=0,size=0.9f},
            new PetDef{name="Caramelo",kind=PetKind.Dog,body=C("d9944a"),body2=C("b87a38"),belly=C("eadcb8"),detail=C("1a1420"),eye=C("3a2418"),price=0,variant=1},
            new PetDef{name="Salsicha",kind=PetKind.Dog,body=C("8a5040"),body2=C("6e3e30"),belly=C("c08050"),detail=C("1a1420"),eye=C("1a1420"),price=350,variant=2},
            new PetDef{name="Capivara",kind=PetKind.Capybara,body=C("a8794a"),body2=C("8a6038"),belly=C("c09060"),detail=C("3a2418"),eye=C("1a1420"),price=500,variant=0,size=1.1f},
        };

        /// <summary>
        /// Indexed by the acc argument of BuildPet. Index 0 makes AddAccessory return without
        /// building anything, and indices 1–9 each have a case in AddAccessory's switch, so a name
        /// added here needs a matching case there.
        /// </summary>
        public static readonly string[] PetAccessories = new string[]{
            "Nenhum","Laço","Chapéu de festa","Coleira com sino","Cachecol","Coroa","Óculos escuros","Flor","Bandana","Mexerica"
        };

        /// <summary>
        /// The variant field, not the array position, picks the builder in BuildMount: 1
        /// BuildTurtle, 2 BuildCatMount, 3 BuildGriffin, 4 and 5 BuildDragon, anything else
        /// BuildHorse. In this table the variants equal the positions 0–5. IsFlying reads the fly
        /// flag.
        /// </summary>
        public static readonly MountDef[] Mounts = new MountDef[]{
            new MountDef{name="Cavalo",desc="Rápido e confiável. +85% de velocidade.",body=C("8a5a2f"),body2=C("5c3a1e"),detail=C("f2ece0"),speed=1.85f,seat=0.62f,variant=0},
            new MountDef{name="Tartaruga Gigante",desc="Lenta, mas resistente: +45% de velocidade e -15% de dano recebido.",body=C("8ab060"),body2=C("5a7c28"),detail=C("d9c27a"),speed=1.45f,taken=0.85f,seat=0.6f,variant=1},
            new MountDef{name="Leopardo",desc="O mais veloz. +110% de velocidade.",body=C("e8b84a"),body2=C("1a1420"),detail=C("c08a20"),speed=2.1f,seat=0.42f,variant=2},
            new MountDef{name="Grifo Imperial",desc="Montaria voadora da guarda imperial: águia e leão de armadura dourada. Voa em Himmelstor.",body=C("c8a060"),body2=C("2a2430"),detail=C("e8b84a"),wing=C("f8f0e0"),glow=C("ffe9b0"),speed=2f,seat=2.05f,variant=3,fly=true,price=60000},
            new MountDef{name="Dragão Escarlate",desc="Escamas de rubi e asas de fogo. Voa em Himmelstor.",body=C("c8202a"),body2=C("e8b84a"),detail=C("e8b84a"),wing=C("8a1020"),glow=C("ffb060"),speed=2.05f,seat=2.3f,variant=4,fly=true,price=90000},
            new MountDef{name="Dragão Noturno",desc="Escamas da cor da noite com runas que brilham. Voa em Himmelstor.",body=C("242030"),body2=C("161424"),detail=C("63e6ff"),wing=C("2a2050"),glow=C("8af0ff"),speed=2.05f,seat=2.3f,variant=5,fly=true,price=90000},
        };
        public static int PetCount { get { return Pets.Length; } }
        /// <summary>
        /// Clamps instead of throwing: Pet(-1) returns Pets[0] and Pet(25) returns the last of the
        /// ten entries; Mount does the same over its six entries.
        /// </summary>
        public static PetDef Pet(int i) { return Pets[Mathf.Clamp(i, 0, Pets.Length - 1)]; }
        public static MountDef Mount(int i) { return Mounts[Mathf.Clamp(i, 0, Mounts.Length - 1)]; }

        /// <summary>
        /// Filled in by one builder call. A field stays null when its builder never makes that
        /// part: jaw comes only from BuildBird and BuildDragon, tongue only on dogs, wingL and
        /// wingR only from birds and Wing, wing tips only from Wing, and prop and prop2 only from
        /// BuildQuad's default head case.
        /// </summary>
        public class Rig
        {
            public Transform root, body, head, tail, wingL, wingR, accessory;
            public Transform earL, earR, jaw, tongue, prop, prop2;
            public Transform wingTipL, wingTipR;
            /// <summary>
            /// Height of the body pivot above root, before root scaling. BuildQuad derives it so
            /// the torso's underside sits at legLen, BuildBird uses 0, and the mount builders use
            /// fixed values from 0.75 to 2.1.
            /// </summary>
            public float bodyY;
            /// <summary>
            /// BuildBird never assigns this, so for birds it keeps the float default of 0.
            /// </summary>
            public float legLen;
            /// <summary>
            /// Neck pivots in chain order from body to head: four from BuildDragon, one from
            /// BuildGriffin, none from the other builders.
            /// </summary>
            public readonly List<Transform> neck = new List<Transform>();
            /// <summary>
            /// BuildDragon adds seven chained segments and rig.tail is the first of them;
            /// BuildGriffin adds its single tail pivot; the other builders leave this empty.
            /// </summary>
            public readonly List<Transform> tailSegs = new List<Transform>();
            /// <summary>
            /// Quadrupeds and mounts add four pivots in the order front-left, front-right,
            /// back-left, back-right, with front being +z where heads go. Birds add two, -x side
            /// first.
            /// </summary>
            public readonly List<Transform> legs = new List<Transform>();
        }
        /// <summary>
        /// All cubes in this class come from here, so they share the fixed trailing arguments
        /// false, true and "v" to VoxelFactory.Cube. Only position, size, colour and the glow flag
        /// change per call. Callers rotate the returned GameObject's transform when a cube must be
        /// tilted.
        /// </summary>
        static GameObject B(Transform p, Vector3 pos, Vector3 size, Color c, bool glow = false) { return VoxelFactory.Cube(p, pos, size, c, glow, false, true, "v"); }
        /// <summary>
        /// Makes a named pivot under p at a local position via VoxelFactory.Pivot. Rotating or
        /// scaling that pivot later moves everything built under it, which is how the rig's parts
        /// animate as units.
        /// </summary>
        static Transform P(Transform p, Vector3 pos, string n) { return VoxelFactory.Pivot(p, pos, n); }

        public static Rig BuildPet(Transform parent, PetDef d, int acc)
        {
            var rig = new Rig();
            rig.root = P(parent, Vector3.zero, "Pet");
            // BuildQuad takes length, width, height and leg length. A variant-2 dog is long and
            // low (0.62 long on 0.08 legs), variant 0 is short (0.36) and gets extra fur inside
            // BuildQuad, and other dogs are 0.46 long on 0.2 legs. Cats and any other kind fall to
            // the default proportions.
            switch (d.kind)
            {
                case PetKind.Bird: BuildBird(rig, d); break;
                case PetKind.Capybara: BuildQuad(rig, d, 0.62f, 0.4f, 0.36f, 0.14f); break;
                case PetKind.Dog:
                    if (d.variant == 2) BuildQuad(rig, d, 0.62f, 0.2f, 0.22f, 0.08f);
                    else if (d.variant == 0) BuildQuad(rig, d, 0.36f, 0.26f, 0.26f, 0.12f);
                    else BuildQuad(rig, d, 0.46f, 0.24f, 0.26f, 0.2f);
                    break;
                default: BuildQuad(rig, d, 0.42f, 0.2f, 0.22f, 0.16f); break;
            }
            // Scaling the root after building scales every local offset under it as well. With
            // size 1.1 the capybara's 0.62 torso becomes 0.682 long and its body pivot rises from
            // 0.32 to 0.352.
            rig.root.localScale = Vector3.one * d.size;
            // Runs last because it needs rig.head. Its pivot sits under the head, so it inherits
            // the root scale too.
            AddAccessory(rig, d, acc);
            return rig;
        }

        /// <summary>
        /// Shared builder for four-legged pets; len, wid and hgt size the torso along z, x and y.
        /// The flags set first switch on extra fur, stripes and head shapes. In the head switch,
        /// Cat and Dog have their own cases and the default case builds the head for every other
        /// kind, which in the shown table is only Capybara.
        /// </summary>
        static void BuildQuad(Rig rig, PetDef d, float len, float wid, float hgt, float legLen)
        {
            bool spitz = d.kind == PetKind.Dog && d.variant == 0;
            bool capy = d.kind == PetKind.Capybara;
            bool cat = d.kind == PetKind.Cat;
            rig.legLen = legLen;
            // Puts the torso's underside at legLen. For a cat (len 0.42, wid 0.2, hgt 0.22, leg
            // 0.16), bodyY = 0.16 + 0.11 = 0.27 and the torso spans 0.16 to 0.38.
            rig.bodyY = legLen + hgt * 0.5f;
            rig.body = P(rig.root, new Vector3(0, rig.bodyY, 0), "Body");
            B(rig.body, Vector3.zero, new Vector3(wid, hgt, len), d.body);
            // The belly slab spans -0.52·hgt to -0.12·hgt, so only its bottom 0.02·hgt reaches
            // past the torso's underside.
            B(rig.body, new Vector3(0, -hgt * 0.32f, 0.02f), new Vector3(wid * 0.8f, hgt * 0.4f, len * 0.7f), d.belly);
            // Three thin bars across the back at z = -0.25, -0.03 and +0.19 times len. They are 2%
            // wider than the torso so they show on the flanks.
            if (cat && d.variant == 0)
                for (int i = 0; i < 3; i++) B(rig.body, new Vector3(0, hgt * 0.5f, -len * 0.25f + i * len * 0.22f), new Vector3(wid * 1.02f, 0.03f, 0.05f), d.body2);
            if (spitz)
            {
                // A shell 24% wider and 14% taller than the torso wraps it; the tufts, ruff and
                // bib that follow are placed around this larger outline.
                B(rig.body, new Vector3(0, hgt * 0.08f, -0.01f), new Vector3(wid * 1.24f, hgt * 1.14f, len * 0.94f), d.body);
                // Three rows of side tufts step down and forward. Row 0 sits at y 0.12·hgt, z
                // -0.24·len, and row 2 at y -0.16·hgt, z 0.16·len. Even rows use body colour and
                // row 1 uses belly colour.
                for (int row = 0; row < 3; row++)
                    foreach (float sgn in new float[] { -1f, 1f })
                        B(rig.body, new Vector3(sgn * wid * 0.62f, hgt * (0.12f - row * 0.14f), -len * 0.24f + row * len * 0.2f), new Vector3(0.07f, 0.1f, 0.12f), row % 2 == 0 ? d.body : d.belly);
                for (int r = 0; r < 3; r++)
                    B(rig.body, new Vector3((r - 1) * wid * 0.25f, hgt * 0.66f, -len * 0.15f + r * len * 0.12f), new Vector3(0.1f, 0.06f, 0.12f), d.body);
                // Chest ruff at the front of the torso, 1.7 times its width, with a smaller bib
                // below and side panels that frame the neck.
                B(rig.body, new Vector3(0, hgt * 0.22f, len * 0.4f), new Vector3(wid * 1.7f, hgt * 1.4f, 0.17f), d.belly);
                B(rig.body, new Vector3(0, -hgt * 0.1f, len * 0.5f), new Vector3(wid * 1.25f, hgt * 0.95f, 0.12f), d.belly);
                foreach (float sgn in new float[] { -1f, 1f })
                    B(rig.body, new Vector3(sgn * wid * 0.82f, hgt * 0.1f, len * 0.38f), new Vector3(0.08f, hgt * 0.9f, 0.14f), d.belly);
            }
            // Twelve thin slivers placed 0.004 outside each flank, repeating in three heights
            // (0.25, 0.05, -0.15 times hgt). The colour flips between sides: for i = 0 the left
            // sliver takes body2 and the right one the lightened body colour.
            if (capy)
                for (int i = 0; i < 6; i++)
                    foreach (float sgn in new float[] { -1f, 1f })
                        B(rig.body, new Vector3(sgn * (wid * 0.5f + 0.004f), hgt * (0.25f - (i % 3) * 0.2f), -len * 0.38f + i * len * 0.15f), new Vector3(0.01f, hgt * 0.16f, len * 0.11f), (i + (sgn > 0 ? 1 : 0)) % 2 == 0 ? d.body2 : Color.Lerp(d.body, Color.white, 0.1f));
            // Four strips across the back alternate to the left and right of the centre line at x
            // ±0.18·wid, stepping back to front by 0.18·len from -0.3·len.
            if (capy)
                for (int i = 0; i < 4; i++)
                    B(rig.body, new Vector3((i % 2 == 0 ? -1f : 1f) * wid * 0.18f, hgt * 0.52f, -len * 0.3f + i * len * 0.18f), new Vector3(wid * 0.34f, 0.035f, 0.09f), d.body2);
            // Legs are inset to 34% of the width and 36% of the length. The order of the list
            // below fixes rig.legs order and li, so indices 2 and 3 are the back (-z) legs.
            float hx = wid * 0.34f;
            float hz = len * 0.36f;
            int li = 0;
            foreach (var lp in new Vector2[] { new Vector2(-hx, hz), new Vector2(hx, hz), new Vector2(-hx, -hz), new Vector2(hx, -hz) })
            {
                var leg = P(rig.body, new Vector3(lp.x, -hgt * 0.35f, lp.y), "Leg");
                // Each leg cube hangs from its pivot and is 0.02 taller than legLen. The variant-1
                // cat takes belly colour for its legs.
                B(leg, new Vector3(0, -legLen * 0.5f, 0), new Vector3(wid * 0.26f, legLen + 0.02f, wid * 0.26f), cat ? (d.variant == 1 ? d.belly : d.body) : d.body);
                B(leg, new Vector3(0, -legLen, 0.01f), new Vector3(wid * 0.28f, 0.03f, wid * 0.32f), capy ? d.detail : d.belly);
                if (spitz)
                {
                    // Spitz fluff: back legs (li ≥ 2) get body-coloured fluff pushed slightly
                    // back, front legs get belly-coloured fluff pushed slightly forward.
                    B(leg, new Vector3(0, -legLen * 0.25f, li >= 2 ? -0.02f : 0.01f), new Vector3(wid * 0.4f, legLen * 0.7f, wid * 0.42f), li >= 2 ? d.body : d.belly);
                    B(leg, new Vector3(0, -legLen * 0.92f, 0.015f), new Vector3(wid * 0.36f, 0.05f, wid * 0.4f), d.belly);
                }
                rig.legs.Add(leg);
                li++;
            }
            // Head cube size. AddAccessory sizes its items with its own r (0.3 for the capybara,
            // 0.24 for other quadrupeds), so for the spitz it works from 0.24 while this head is
            // 0.26.
            float h = capy ? 0.3f : (spitz ? 0.26f : 0.24f);
            // The head pivot sits at the top front edge of the torso. The head cube's front face
            // ends at 0.65·h ahead of it, which the face parts below are placed against.
            rig.head = P(rig.body, new Vector3(0, hgt * 0.45f, len * 0.5f), "Head");
            B(rig.head, new Vector3(0, h * 0.3f, h * 0.2f), new Vector3(h, h * 0.9f, h * 0.9f), d.body);
            switch (d.kind)
            {
                case PetKind.Cat:
                    B(rig.head, new Vector3(0, h * 0.12f, h * 0.62f), new Vector3(h * 0.5f, h * 0.3f, 0.06f), d.belly);
                    B(rig.head, new Vector3(0, h * 0.22f, h * 0.67f), new Vector3(0.04f, 0.03f, 0.02f), d.detail);
                    foreach (float sgn in new float[] { -1f, 1f })
                    {
                        // The ear pivot sits at the ear's base and is rolled 12° in opposite
                        // directions per side so the pair mirror. The -x ear is stored as earL.
                        var ear = P(rig.head, new Vector3(sgn * h * 0.32f, h * 0.7f, h * 0.15f), sgn < 0 ? "EarL" : "EarR");
                        ear.localRotation = Quaternion.Euler(0, 0, sgn * -12f);
                        B(ear, new Vector3(0, h * 0.12f, 0), new Vector3(h * 0.28f, h * 0.32f, 0.05f), d.body);
                        B(ear, new Vector3(0, h * 0.08f, 0.03f), new Vector3(h * 0.14f, h * 0.18f, 0.02f), d.detail);
                        if (sgn < 0) rig.earL = ear; else rig.earR = ear;
                        // Cat eyes pass the glow flag. The white whisker lines at x ±0.42·h reach
                        // past the sides of the head.
                        B(rig.head, new Vector3(sgn * h * 0.24f, h * 0.4f, h * 0.66f), new Vector3(0.05f, 0.06f, 0.02f), d.eye, true);
                        B(rig.head, new Vector3(sgn * h * 0.42f, h * 0.12f, h * 0.62f), new Vector3(h * 0.4f, 0.01f, 0.01f), Color.white);
                    }
                    break;
                case PetKind.Dog:
                    // The nose is placed from snoutLen, so it follows the snout. For a non-spitz
                    // dog with h 0.24, the snout centre is at z 0.132 + 0.065 = 0.197 and the nose
                    // at 0.144 + 0.13 = 0.274, just past the snout's front at 0.282.
                    float snoutLen = spitz ? 0.07f : 0.13f;
                    // The snout takes belly colour for variant 1 and the spitz, body2 otherwise.
                    B(rig.head, new Vector3(0, h * 0.1f, h * 0.55f + snoutLen * 0.5f), new Vector3(h * 0.5f, h * 0.4f, snoutLen + 0.04f), (d.variant == 1 || spitz) ? d.belly : d.body2);
                    B(rig.head, new Vector3(0, h * 0.22f, h * 0.6f + snoutLen), new Vector3(0.05f, 0.04f, 0.03f), d.detail);
                    if (spitz)
                    {
                        foreach (float sgn in new float[] { -1f, 1f })
                            B(rig.head, new Vector3(sgn * h * 0.5f, h * 0.12f, h * 0.22f), new Vector3(0.08f, h * 0.55f, h * 0.55f), d.belly);
                        B(rig.head, new Vector3(0, h * 0.76f, h * 0.22f), new Vector3(h * 0.7f, 0.06f, h * 0.5f), d.body);
                    }
                    foreach (float sgn in new float[] { -1f, 1f })
                    {
                        Transform ear;
                        // Ear shape depends on variant. Variant 0 stands up with a tinted inner
                        // panel. Variant 2 has its cube hanging below a pivot at the side of the
                        // head, so rotating the pivot swings the whole ear. Any other variant uses
                        // a pitched and rolled pivot with the cube centred on it.
                        if (d.variant == 0)
                        {
                            ear = P(rig.head, new Vector3(sgn * h * 0.28f, h * 0.76f, h * 0.1f), sgn < 0 ? "EarL" : "EarR");
                            ear.localRotation = Quaternion.Euler(0, 0, sgn * -10f);
                            B(ear, new Vector3(0, h * 0.1f, 0), new Vector3(h * 0.24f, h * 0.3f, 0.06f), d.body);
                            B(ear, new Vector3(0, h * 0.08f, 0.03f), new Vector3(h * 0.12f, h * 0.18f, 0.02f), C("c8514e"));
                        }
                        else if (d.variant == 2)
                        {
                            ear = P(rig.head, new Vector3(sgn * h * 0.55f, h * 0.4f, h * 0.1f), sgn < 0 ? "EarL" : "EarR");
                            B(ear, new Vector3(0, -h * 0.35f, 0), new Vector3(0.06f, h * 0.75f, h * 0.4f), d.body2);
                        }
                        else
                        {
                            ear = P(rig.head, new Vector3(sgn * h * 0.4f, h * 0.7f, h * 0.05f), sgn < 0 ? "EarL" : "EarR");
                            ear.localRotation = Quaternion.Euler(-20, 0, sgn * -35f);
                            B(ear, Vector3.zero, new Vector3(h * 0.22f, h * 0.26f, 0.06f), d.body2);
                        }
                        if (sgn < 0) rig.earL = ear; else rig.earR = ear;
                        // Unlike the cats, dogs set the glow flag on the small white highlight,
                        // not on the eye; the highlight is nudged 0.012 towards -x and slightly
                        // up.
                        B(rig.head, new Vector3(sgn * h * 0.22f, h * 0.42f, h * 0.66f), new Vector3(0.05f, 0.05f, 0.02f), d.eye);
                        B(rig.head, new Vector3(sgn * h * 0.22f - 0.012f, h * 0.46f, h * 0.675f), new Vector3(0.015f, 0.015f, 0.01f), Color.white, true);
                    }
                    // The tongue gets its own pivot under the muzzle so it can be moved apart from
                    // the head.
                    rig.tongue = P(rig.head, new Vector3(0, -h * 0.04f, h * 0.6f), "Tongue");
                    B(rig.tongue, new Vector3(0, -0.01f, 0.02f), new Vector3(0.06f, 0.02f, 0.05f), C("e8433f"));
                    break;
                default:
                    // Default head. The muzzle colour lies 35% of the way from body2 to body.
                    Color muzzle = Color.Lerp(d.body2, d.body, 0.35f);
                    B(rig.head, new Vector3(0, h * 0.2f, h * 0.78f), new Vector3(h * 0.86f, h * 0.58f, h * 0.36f), muzzle);
                    B(rig.head, new Vector3(0, h * 0.47f, h * 0.72f), new Vector3(h * 0.72f, h * 0.08f, h * 0.3f), d.body);
                    foreach (float sgn in new float[] { -1f, 1f })
                    {
                        // The muzzle's front face is at 0.78·h + 0.18·h = 0.96·h, so these
                        // 0.012-deep marks at 0.965·h sit just on that surface.
                        B(rig.head, new Vector3(sgn * h * 0.17f, h * 0.36f, h * 0.965f), new Vector3(h * 0.12f, h * 0.07f, 0.012f), d.detail);
                    }
                    B(rig.head, new Vector3(0, h * 0.14f, h * 0.965f), new Vector3(0.012f, h * 0.16f, 0.012f), d.detail);
                    B(rig.head, new Vector3(0, h * 0.06f, h * 0.965f), new Vector3(h * 0.36f, 0.012f, 0.012f), d.detail);
                    foreach (float sgn in new float[] { -1f, 1f })
                        B(rig.head, new Vector3(sgn * h * 0.44f, h * 0.2f, h * 0.7f), new Vector3(0.012f, h * 0.32f, h * 0.3f), d.body2);
                    foreach (float sgn in new float[] { -1f, 1f })
                    {
                        var ear = P(rig.head, new Vector3(sgn * h * 0.36f, h * 0.78f, -h * 0.05f), sgn < 0 ? "EarL" : "EarR");
                        B(ear, new Vector3(0, 0.02f, 0), new Vector3(0.07f, 0.06f, 0.05f), d.body2);
                        B(ear, new Vector3(0, 0.018f, 0.026f), new Vector3(0.04f, 0.035f, 0.005f), d.detail);
                        if (sgn < 0) rig.earL = ear; else rig.earR = ear;
                        B(rig.head, new Vector3(sgn * h * 0.33f, h * 0.6f, h * 0.655f), new Vector3(0.05f, 0.045f, 0.012f), C("1a1210"));
                        B(rig.head, new Vector3(sgn * h * 0.33f - 0.01f, h * 0.63f, h * 0.664f), new Vector3(0.015f, 0.015f, 0.006f), Color.white, true);
                        B(rig.head, new Vector3(sgn * h * 0.33f, h * 0.69f, h * 0.655f), new Vector3(0.06f, 0.012f, 0.012f), d.body2);
                    }
                    // Four crown plates at x = -0.3, -0.1, 0.1, 0.3 times h. Their z alternates
                    // between 0.05·h and 0.27·h, and their colour alternates between body2 and a
                    // lightened body colour.
                    for (int i = 0; i < 4; i++)
                        B(rig.head, new Vector3((i - 1.5f) * h * 0.2f, h * 0.755f, h * 0.05f + (i % 2) * h * 0.22f), new Vector3(h * 0.16f, 0.012f, h * 0.18f), (i % 2 == 0 ? d.body2 : Color.Lerp(d.body, Color.white, 0.12f)));
                    // A pair of crossed blades in front of the mouth under its own pivot. The
                    // pivot is made inactive once built, so it stays hidden until something
                    // enables rig.prop.
                    rig.prop = P(rig.head, new Vector3(0, h * 0.08f, h * 0.74f), "Grass");
                    foreach (float sgn in new float[] { -1f, 1f })
                        B(rig.prop, new Vector3(sgn * 0.08f, 0, 0), new Vector3(0.12f, 0.018f, 0.018f), C("62c428")).transform.localRotation = Quaternion.Euler(0, sgn * 15f, sgn * -20f);
                    B(rig.prop, new Vector3(0.03f, 0.01f, 0.01f), new Vector3(0.1f, 0.02f, 0.02f), C("8fd860"));
                    rig.prop.gameObject.SetActive(false);
                    // Parented to root, not head, so head motion does not move it. For the
                    // capybara it sits at z 0.31 + 0.33 = 0.64; like prop it starts inactive.
                    rig.prop2 = P(rig.root, new Vector3(0, 0, len * 0.5f + h * 1.1f), "GrassTuft");
                    for (int i = 0; i < 5; i++)
                    {
                        // Five blades spaced 1.26 rad apart, nearly a full turn over five, on a
                        // 0.05 circle. Each is tilted by up to 18° from its angle's sine and
                        // cosine, and odd blades are 0.05 taller.
                        float a = i * 1.26f;
                        B(rig.prop2, new Vector3(Mathf.Cos(a) * 0.05f, 0.05f, Mathf.Sin(a) * 0.05f), new Vector3(0.025f, 0.1f + (i % 2) * 0.05f, 0.025f), i % 2 == 0 ? C("62c428") : C("8fd860")).transform.localRotation = Quaternion.Euler(Mathf.Sin(a) * 18f, 0, Mathf.Cos(a) * 18f);
                    }
                    rig.prop2.gameObject.SetActive(false);
                    break;
            }
            // The tail pivot sits on the rear face. Kinds other than cat and dog add no cubes, so
            // the capybara's tail pivot stays empty.
            rig.tail = P(rig.body, new Vector3(0, hgt * 0.2f, -len * 0.5f), "Tail");
            if (cat)
            {
                // Cat tail stands upright from the pivot, 0.26 tall, with a tip cube above;
                // variant 1 tips it with belly colour.
                B(rig.tail, new Vector3(0, 0.12f, -0.04f), new Vector3(0.05f, 0.26f, 0.05f), d.body);
                B(rig.tail, new Vector3(0, 0.26f, 0), new Vector3(0.05f, 0.06f, 0.05f), d.variant == 1 ? d.belly : d.body2);
            }
            else if (d.kind == PetKind.Dog && spitz)
            {
                // Spitz tail: blocks climb and move forward over the rump (positive z from the
                // rear face), with side tufts.
                B(rig.tail, new Vector3(0, 0.08f, -0.01f), new Vector3(0.15f, 0.14f, 0.14f), d.belly);
                B(rig.tail, new Vector3(0, 0.18f, 0.06f), new Vector3(0.19f, 0.13f, 0.18f), d.body);
                B(rig.tail, new Vector3(0, 0.21f, 0.16f), new Vector3(0.15f, 0.09f, 0.12f), d.belly);
                foreach (float sgn in new float[] { -1f, 1f })
                    B(rig.tail, new Vector3(sgn * 0.1f, 0.15f, 0.08f), new Vector3(0.05f, 0.1f, 0.12f), d.belly);
            }
            else if (d.kind == PetKind.Dog)
                B(rig.tail, new Vector3(0, 0.08f, -0.06f), new Vector3(0.05f, 0.05f, 0.2f), d.body);
        }

        /// <summary>
        /// Birds sit with the body pivot at root (bodyY 0), so the two legs hang below root.
        /// Variant 2 takes its own body, head, beak, eye, wing and tail shapes; variants 0 and 1
        /// share the rest, and variant 1 adds overlays.
        /// </summary>
        static void BuildBird(Rig rig, PetDef d)
        {
            bool crow = d.variant == 2;
            rig.bodyY = 0f;
            rig.body = P(rig.root, Vector3.zero, "Body");
            if (crow)
            {
                B(rig.body, new Vector3(0, 0f, -0.01f), new Vector3(0.19f, 0.2f, 0.3f), d.body);
                B(rig.body, new Vector3(0, 0.07f, 0f), new Vector3(0.17f, 0.06f, 0.24f), d.body2);
                B(rig.body, new Vector3(0, -0.05f, 0.07f), new Vector3(0.15f, 0.11f, 0.12f), d.belly);
            }
            else
            {
                B(rig.body, Vector3.zero, new Vector3(0.18f, 0.2f, 0.26f), d.body);
                B(rig.body, new Vector3(0, -0.04f, 0.06f), new Vector3(0.15f, 0.12f, 0.12f), d.belly);
                // Variant 1 gets a wider belly overlay that covers most of the front.
                if (d.variant == 1) B(rig.body, new Vector3(0, -0.015f, 0.065f), new Vector3(0.185f, 0.17f, 0.15f), d.belly);
            }
            rig.head = P(rig.body, new Vector3(0, 0.12f, crow ? 0.13f : 0.1f), "Head");
            if (crow)
            {
                B(rig.head, new Vector3(0, 0.045f, 0.03f), new Vector3(0.14f, 0.13f, 0.16f), d.body);
                B(rig.head, new Vector3(0, 0.1f, 0.02f), new Vector3(0.12f, 0.03f, 0.13f), d.body2);
                for (int i = 0; i < 3; i++)
                    B(rig.head, new Vector3((i - 1) * 0.035f, -0.035f, 0.07f - (i % 2) * 0.01f), new Vector3(0.035f, 0.05f, 0.04f), d.body);
            }
            else
                B(rig.head, new Vector3(0, 0.05f, 0.03f), new Vector3(0.15f, 0.15f, 0.15f), d.variant == 0 || d.variant == 1 ? d.body2 : d.body);
            // Variant 1 stacks bands over the head cube, slightly larger than it, alternating
            // body2 and detail, plus a small patch on top.
            if (d.variant == 1)
            {
                B(rig.head, new Vector3(0, 0.12f, 0.03f), new Vector3(0.155f, 0.04f, 0.15f), d.body2);
                B(rig.head, new Vector3(0, 0.07f, 0.03f), new Vector3(0.16f, 0.025f, 0.155f), d.detail);
                B(rig.head, new Vector3(0, 0.035f, 0.03f), new Vector3(0.158f, 0.03f, 0.152f), d.body2);
                B(rig.head, new Vector3(0, -0.02f, 0.07f), new Vector3(0.1f, 0.04f, 0.04f), d.detail);
                B(rig.head, new Vector3(0, 0.143f, 0.04f), new Vector3(0.05f, 0.012f, 0.05f), d.belly);
            }
            // Variant 2 gets its own beak colour string; the other variants share one.
            Color bk = d.variant == 0 ? C("1a1420") : (crow ? C("17151c") : C("1a1420"));
            if (crow)
            {
                B(rig.head, new Vector3(0, 0.055f, 0.15f), new Vector3(0.06f, 0.045f, 0.12f), bk);
                B(rig.head, new Vector3(0, 0.04f, 0.215f), new Vector3(0.035f, 0.035f, 0.03f), bk);
                B(rig.head, new Vector3(0, 0.08f, 0.11f), new Vector3(0.05f, 0.02f, 0.05f), d.body2);
                // The lower beak hangs under a jaw pivot at the beak's base while the upper beak
                // is fixed to the head, so rotating the jaw opens the beak.
                rig.jaw = P(rig.head, new Vector3(0, 0.035f, 0.1f), "Jaw");
                B(rig.jaw, new Vector3(0, -0.005f, 0.05f), new Vector3(0.05f, 0.02f, 0.1f), bk);
            }
            else
            {
                B(rig.head, new Vector3(0, d.variant == 0 ? 0.045f : 0.035f, 0.13f), new Vector3(0.05f, d.variant == 0 ? 0.06f : 0.03f, 0.08f), bk);
                if (d.variant == 0)
                    B(rig.head, new Vector3(0, 0.02f, 0.17f), new Vector3(0.03f, 0.04f, 0.02f), bk);
                rig.jaw = P(rig.head, new Vector3(0, 0.015f, 0.1f), "Jaw");
                B(rig.jaw, new Vector3(0, -0.005f, 0.03f), new Vector3(0.04f, 0.018f, 0.06f), bk);
            }
            // Eye style per variant: variant 2 uses a fixed colour with a glowing highlight,
            // variant 1 a dark eye with a glowing highlight, and the others a single cube in
            // d.eye.
            foreach (float sgn in new float[] { -1f, 1f })
            {
                if (crow)
                {
                    B(rig.head, new Vector3(sgn * 0.071f, 0.07f, 0.07f), new Vector3(0.01f, 0.03f, 0.03f), C("e8433f"));
                    B(rig.head, new Vector3(sgn * 0.073f, 0.08f, 0.078f), new Vector3(0.008f, 0.01f, 0.01f), Color.white, true);
                }
                else if (d.variant == 1)
                {
                    B(rig.head, new Vector3(sgn * 0.078f, 0.045f, 0.07f), new Vector3(0.01f, 0.028f, 0.028f), C("1a1420"));
                    B(rig.head, new Vector3(sgn * 0.08f, 0.052f, 0.076f), new Vector3(0.006f, 0.009f, 0.009f), Color.white, true);
                }
                else
                    B(rig.head, new Vector3(sgn * 0.076f, 0.07f, 0.06f), new Vector3(0.01f, 0.035f, 0.035f), d.eye);
            }
            // Wing pivots sit at the shoulders, x ±0.09, and the wing cubes extend outwards from
            // them along the side's sign.
            rig.wingL = P(rig.body, new Vector3(-0.09f, 0.06f, 0), "WingL");
            rig.wingR = P(rig.body, new Vector3(0.09f, 0.06f, 0), "WingR");
            foreach (var w in new Transform[] { rig.wingL, rig.wingR })
            {
                // Compares references to find the side, so s is -1 for the -x wing and mirrors
                // every x offset.
                float s = w == rig.wingL ? -1f : 1f;
                if (crow)
                {
                    B(w, new Vector3(s * 0.13f, 0, -0.03f), new Vector3(0.26f, 0.03f, 0.2f), d.body);
                    B(w, new Vector3(s * 0.12f, 0.012f, -0.03f), new Vector3(0.2f, 0.012f, 0.14f), d.body2);
                    for (int i = 0; i < 3; i++)
                        B(w, new Vector3(s * (0.27f + i * 0.025f), 0, -0.04f - i * 0.04f), new Vector3(0.07f, 0.02f, 0.03f), d.body);
                }
                else
                {
                    B(w, new Vector3(s * 0.12f, 0, -0.02f), new Vector3(0.24f, 0.03f, 0.18f), d.body);
                    // Wing tip accent: detail for variant 0, a fixed colour for variant 1, body2
                    // otherwise. The tail below uses the same rule.
                    B(w, new Vector3(s * 0.2f, 0, -0.06f), new Vector3(0.1f, 0.025f, 0.14f), d.variant == 0 ? d.detail : (d.variant == 1 ? C("c0703a") : d.body2));
                }
            }
            rig.tail = P(rig.body, new Vector3(0, 0.02f, -0.15f), "Tail");
            if (crow)
            {
                // Three tail feathers fanned at yaw -14°, 0° and 14°, the middle one in body
                // colour.
                for (int i = -1; i <= 1; i++)
                    B(rig.tail, new Vector3(i * 0.035f, -0.02f, -0.1f), new Vector3(0.05f, 0.025f, 0.2f), i == 0 ? d.body : d.body2).transform.localRotation = Quaternion.Euler(0, i * 14f, 0);
            }
            else
                B(rig.tail, new Vector3(0, -0.02f, -0.1f), new Vector3(0.1f, 0.03f, d.variant == 0 ? 0.28f : 0.18f), d.variant == 0 ? d.detail : (d.variant == 1 ? C("c0703a") : d.body2));
            foreach (float lx in new float[] { -0.04f, 0.04f })
            {
                // Leg pivots sit 0.1 below the body centre and the feet end about 0.18 below root,
                // before root scaling.
                var leg = P(rig.body, new Vector3(lx, -0.1f, 0.02f), "Leg");
                B(leg, new Vector3(0, -0.04f, 0), new Vector3(0.02f, 0.08f, 0.02f), crow ? C("1a1820") : C("e8a040"));
                B(leg, new Vector3(0, -0.08f, 0.02f), new Vector3(0.03f, 0.012f, 0.05f), crow ? C("1a1820") : C("e8a040"));
                rig.legs.Add(leg);
            }
        }

        static void AddAccessory(Rig rig, PetDef d, int acc)
        {
            // acc goes through CharacterLook.Mod with the accessory count first. A result of 0, or
            // a rig without a head, ends the call before any Acc pivot is made.
            acc = CharacterLook.Mod(acc, PetAccessories.Length);
            if (acc == 0 || rig.head == null) return;
            bool bird = d.kind == PetKind.Bird;
            // r stands in for head size per kind. The anchor at sits just above the head. For the
            // capybara, r 0.3 gives at = (0, 0.246, 0.036), while the head cube's top is at 0.225.
            float r = bird ? 0.15f : (d.kind == PetKind.Capybara ? 0.3f : 0.24f);
            Vector3 at = new Vector3(0, bird ? 0.14f : r * 0.82f, bird ? 0.03f : r * 0.12f);
            // All accessory cubes go under one pivot at the head origin, stored in rig.accessory.
            // Any result not matched by a case leaves that pivot empty.
            var a = P(rig.head, Vector3.zero, "Acc");
            rig.accessory = a;
            switch (acc)
            {
                // Case numbers are PetAccessories indices. Case 1: a centre cube offset r·0.25 to
                // +x from the anchor, flanked by two wider cubes rolled ±20°.
                case 1:
                    B(a, at + new Vector3(r * 0.25f, 0.02f, 0), new Vector3(0.04f, 0.04f, 0.04f), C("e8433f"));
                    foreach (float sgn in new float[] { -1f, 1f })
                        B(a, at + new Vector3(r * 0.25f + sgn * 0.05f, 0.02f, 0), new Vector3(0.07f, 0.06f, 0.03f), C("e8433f")).transform.localRotation = Quaternion.Euler(0, 0, sgn * 20f);
                    break;
                // Case 2: four cubes stacked upward from the anchor, shrinking from 0.12 to 0.04
                // and topping out 0.19 above it.
                case 2:
                    B(a, at + new Vector3(0, 0.04f, 0), new Vector3(0.12f, 0.06f, 0.12f), C("2a56c4"));
                    B(a, at + new Vector3(0, 0.1f, 0), new Vector3(0.08f, 0.06f, 0.08f), C("e8433f"));
                    B(a, at + new Vector3(0, 0.15f, 0), new Vector3(0.04f, 0.05f, 0.04f), C("f0c040"));
                    B(a, at + new Vector3(0, 0.19f, 0), new Vector3(0.04f, 0.04f, 0.04f), Color.white);
                    break;
                case 3:
                    // Cases 3, 4 and 8 ignore the anchor and place a slab around the head origin
                    // with a piece hanging at the front; birds use fixed sizes, the others scale
                    // with r. Case 3 sets the glow flag on its front cube.
                    if (bird)
                    {
                        B(a, new Vector3(0, -0.02f, 0.04f), new Vector3(0.12f, 0.025f, 0.12f), C("e8433f"));
                        B(a, new Vector3(0, -0.05f, 0.1f), new Vector3(0.03f, 0.03f, 0.03f), C("f0c040"), true);
                    }
                    else
                    {
                        B(a, new Vector3(0, 0, r * 0.1f), new Vector3(r * 0.95f, 0.04f, r * 0.85f), C("e8433f"));
                        B(a, new Vector3(0, -0.04f, r * 0.55f), new Vector3(0.05f, 0.05f, 0.05f), C("f0c040"), true);
                    }
                    break;
                case 4:
                    B(a, new Vector3(0, bird ? -0.02f : 0, bird ? 0.04f : r * 0.05f), new Vector3(bird ? 0.13f : r * 1.05f, 0.05f, bird ? 0.13f : r * 0.95f), C("8a4020"));
                    // The hanging piece is offset sideways by r·0.3 (0.04 for birds).
                    B(a, new Vector3(bird ? 0.04f : r * 0.3f, bird ? -0.06f : -0.07f, bird ? 0.08f : r * 0.45f), new Vector3(0.04f, 0.1f, 0.03f), C("8a4020"));
                    break;
                case 5:
                    // Case 5: a band on the anchor, four points at x and z ±0.04 from it, and a
                    // glowing cube on the front.
                    B(a, at + new Vector3(0, 0.025f, 0), new Vector3(0.11f, 0.04f, 0.11f), C("e8b84a"));
                    for (int i = 0; i < 4; i++)
                        B(a, at + new Vector3((i % 2 == 0 ? -1 : 1) * 0.04f, 0.065f, (i < 2 ? -1 : 1) * 0.04f), new Vector3(0.025f, 0.04f, 0.025f), C("e8b84a"));
                    B(a, at + new Vector3(0, 0.05f, 0.056f), new Vector3(0.025f, 0.025f, 0.01f), C("e8433f"), true);
                    break;
                case 6:
                    // Case 6 places two dark lenses ahead of the face at depth ex, spread ±sp,
                    // with a bridge 2·sp wide. For r 0.24: ex 0.1608, ey 0.1008, sp 0.0528, bridge
                    // 0.1056.
                    float ex = bird ? 0.11f : r * 0.67f, ey = bird ? 0.07f : r * 0.42f, sp = bird ? 0.05f : r * 0.22f;
                    foreach (float sgn in new float[] { -1f, 1f })
                        B(a, new Vector3(sgn * sp, ey, ex), new Vector3(bird ? 0.05f : 0.08f, 0.045f, 0.015f), C("1a1420"));
                    B(a, new Vector3(0, ey + 0.01f, ex), new Vector3(sp * 2f, 0.01f, 0.012f), C("1a1420"));
                    break;
                case 7:
                    // Case 7: a centre cube offset r·0.25 towards -x, with four cubes 0.04 away
                    // up, down, left and right in the x-y plane.
                    B(a, at + new Vector3(-r * 0.25f, 0.02f, 0), new Vector3(0.05f, 0.05f, 0.03f), C("e8433f"));
                    foreach (var dp in new Vector2[] { new Vector2(1, 0), new Vector2(-1, 0), new Vector2(0, 1), new Vector2(0, -1) })
                        B(a, at + new Vector3(-r * 0.25f + dp.x * 0.04f, 0.02f + dp.y * 0.04f, 0), new Vector3(0.04f, 0.04f, 0.025f), C("e8433f"));
                    break;
                case 8:
                    B(a, new Vector3(0, bird ? -0.02f : -0.01f, bird ? 0.05f : r * 0.2f), new Vector3(bird ? 0.13f : r * 1f, 0.06f, bird ? 0.13f : r * 0.9f), C("d0433a"));
                    B(a, new Vector3(0, bird ? -0.07f : -0.06f, bird ? 0.11f : r * 0.6f), new Vector3(0.08f, 0.06f, 0.03f), C("d0433a"));
                    break;
                case 9:
                    // Case 9: a 0.09 cube on the anchor with a small cube on top, shifted 0.01 to
                    // +x.
                    B(a, at + new Vector3(0, 0.04f, 0), new Vector3(0.09f, 0.08f, 0.09f), C("f09020"));
                    B(a, at + new Vector3(0.01f, 0.09f, 0), new Vector3(0.04f, 0.02f, 0.02f), C("5a9c30"));
                    break;
            }
        }

        /// <summary>
        /// Unlike BuildPet, this applies no root scale and no accessory; the builder's fixed sizes
        /// are final.
        /// </summary>
        public static Rig BuildMount(Transform parent, MountDef d)
        {
            var rig = new Rig();
            rig.root = P(parent, Vector3.zero, "Mount");
            switch (d.variant)
            {
                case 1: BuildTurtle(rig, d); break;
                case 2: BuildCatMount(rig, d); break;
                case 3: BuildGriffin(rig, d); break;
                case 4: case 5: BuildDragon(rig, d, d.variant == 5); break;
                default: BuildHorse(rig, d); break;
            }
            return rig;
        }

        /// <summary>
        /// Adds four leg pivots at (±lx, y, ±lz) under rig.body, so rig.body must exist first. Each
        /// leg cube hangs len below its pivot, and a 0.09-tall hoof sits at the bottom.
        /// </summary>
        static void Legs(Rig rig, Color c, Color hoof, float lx, float lz, float len, float w, float y)
        {
            rig.legLen = len;
            foreach (var p in new Vector2[] { new Vector2(-lx, lz), new Vector2(lx, lz), new Vector2(-lx, -lz), new Vector2(lx, -lz) })
            {
                var leg = P(rig.body, new Vector3(p.x, y, p.y), "Leg");
                B(leg, new Vector3(0, -len * 0.5f, 0), new Vector3(w, len, w), c);
                B(leg, new Vector3(0, -len + 0.04f, 0.01f), new Vector3(w * 1.12f, 0.09f, w * 1.2f), hoof);
                rig.legs.Add(leg);
            }
        }

        /// <summary>
        /// Ground check: the body pivot is at 1.0 and legs start at -0.22, so hips are at 0.78. The
        /// leg bottom reaches 0.03 and the hoof bottom 0.025.
        /// </summary>
        static void BuildHorse(Rig rig, MountDef d)
        {
            rig.bodyY = 1.0f;
            rig.body = P(rig.root, new Vector3(0, rig.bodyY, 0), "Body");
            B(rig.body, Vector3.zero, new Vector3(0.62f, 0.62f, 1.6f), d.body);
            // Underside strip is the body colour moved 12% towards black.
            B(rig.body, new Vector3(0, -0.24f, 0), new Vector3(0.56f, 0.16f, 1.3f), Color.Lerp(d.body, Color.black, 0.12f));
            B(rig.body, new Vector3(0, 0.34f, 0), new Vector3(0.66f, 0.08f, 0.6f), C("26201c"));
            B(rig.body, new Vector3(0, 0.40f, 0.26f), new Vector3(0.3f, 0.12f, 0.08f), C("26201c"));
            B(rig.body, new Vector3(0, 0.36f, -0.02f), new Vector3(0.68f, 0.03f, 0.5f), C("d9b75a"));
            foreach (float sgn in new float[] { -1, 1 })
            {
                B(rig.body, new Vector3(sgn * 0.36f, 0f, 0.02f), new Vector3(0.04f, 0.30f, 0.06f), C("26201c"));
            }
            Legs(rig, d.body, C("2a2020"), 0.20f, 0.6f, 0.75f, 0.16f, -0.22f);
            rig.head = P(rig.body, new Vector3(0, 0.35f, 0.82f), "Head");
            // The first head cube is pitched 30° and starts at the top front of the body; the
            // cubes that follow sit above and ahead of it.
            B(rig.head, new Vector3(0, 0.22f, 0.04f), new Vector3(0.32f, 0.6f, 0.36f), d.body).transform.localRotation = Quaternion.Euler(30, 0, 0);
            B(rig.head, new Vector3(0, 0.52f, 0.34f), new Vector3(0.30f, 0.30f, 0.58f), d.body);
            B(rig.head, new Vector3(0, 0.48f, 0.64f), new Vector3(0.26f, 0.24f, 0.08f), Color.Lerp(d.body, Color.black, 0.3f));
            B(rig.head, new Vector3(0, 0.62f, 0.50f), new Vector3(0.08f, 0.14f, 0.32f), d.detail);
            foreach (float sgn in new float[] { -1, 1 })
            {
                B(rig.head, new Vector3(sgn * 0.16f, 0.58f, 0.38f), new Vector3(0.02f, 0.06f, 0.06f), C("1a1420"));
                B(rig.head, new Vector3(sgn * 0.09f, 0.78f, 0.16f), new Vector3(0.07f, 0.14f, 0.06f), d.body);
            }
            // Six blocks step down 0.1 and back 0.07 each from the top of the head.
            for (int i = 0; i < 6; i++)
                B(rig.head, new Vector3(0, 0.66f - i * 0.1f, 0.12f - i * 0.07f), new Vector3(0.08f, 0.14f, 0.1f), d.body2);
            // The tail cube hangs below and behind its pivot, so rotating the pivot swings it.
            rig.tail = P(rig.body, new Vector3(0, 0.2f, -0.82f), "Tail");
            B(rig.tail, new Vector3(0, -0.3f, -0.08f), new Vector3(0.14f, 0.66f, 0.14f), d.body2);
        }

        static void BuildTurtle(Rig rig, MountDef d)
        {
            // Legs start at 0.75 - 0.2 = 0.55 and are 0.55 long, so their bottoms land exactly at
            // root height.
            rig.bodyY = 0.75f;
            rig.body = P(rig.root, new Vector3(0, rig.bodyY, 0), "Body");
            B(rig.body, new Vector3(0, -0.15f, 0), new Vector3(1.5f, 0.3f, 1.8f), d.detail);
            B(rig.body, new Vector3(0, 0.15f, 0), new Vector3(1.4f, 0.36f, 1.7f), d.body2);
            B(rig.body, new Vector3(0, 0.42f, 0), new Vector3(1.1f, 0.24f, 1.35f), d.body2);
            // Grid of six shell plates: i%3 - 1 gives x -1, 0, 1 (times 0.36), and integer i/3 -
            // 0.5 gives z ∓0.25. For example, i = 4 gives x 0, z 0.25.
            for (int i = 0; i < 6; i++)
            {
                B(rig.body, new Vector3((i % 3 - 1) * 0.36f, 0.56f, (i / 3 - 0.5f) * 0.5f), new Vector3(0.30f, 0.06f, 0.40f), Color.Lerp(d.body2, d.detail, 0.35f));
            }
            B(rig.body, new Vector3(0, 0.60f, -0.05f), new Vector3(0.55f, 0.08f, 0.50f), C("678a3c"));
            Legs(rig, d.body, Color.Lerp(d.body, Color.black, 0.25f), 0.62f, 0.62f, 0.55f, 0.34f, -0.2f);
            // The head sits at body height 0.95 forward, just past the shell's half-length of 0.9.
            rig.head = P(rig.body, new Vector3(0, 0, 0.95f), "Head");
            B(rig.head, new Vector3(0, 0.08f, 0.15f), new Vector3(0.42f, 0.38f, 0.50f), d.body);
            B(rig.head, new Vector3(0, -0.02f, 0.42f), new Vector3(0.36f, 0.08f, 0.04f), Color.Lerp(d.body, Color.black, 0.4f));
            foreach (float sgn in new float[] { -1, 1 })
                B(rig.head, new Vector3(sgn * 0.2f, 0.16f, 0.30f), new Vector3(0.04f, 0.07f, 0.07f), C("1a1420"));
            rig.tail = P(rig.body, new Vector3(0, -0.1f, -0.95f), "Tail");
            B(rig.tail, new Vector3(0, 0, -0.1f), new Vector3(0.14f, 0.12f, 0.24f), d.body);
        }

        static void BuildCatMount(Rig rig, MountDef d)
        {
            // Legs start at 0.85 - 0.18 = 0.67 and are 0.62 long, reaching 0.05 above root.
            rig.bodyY = 0.85f;
            rig.body = P(rig.root, new Vector3(0, rig.bodyY, 0), "Body");
            B(rig.body, Vector3.zero, new Vector3(0.62f, 0.50f, 1.55f), d.body);
            B(rig.body, new Vector3(0, -0.20f, 0), new Vector3(0.50f, 0.14f, 1.2f), d.detail);
            for (int i = 0; i < 14; i++)
            {
                // Scatters 14 top spots with modular arithmetic. x = ((37i)%7 - 3)·0.08 stays
                // within ±0.24, and z = ((53i)%11 - 5)·0.13 stays within ±0.65, inside the 0.775
                // half-length. For i = 1: x -0.08, z 0.52.
                float sx = ((i * 37) % 7 - 3) * 0.08f;
                float sz = ((i * 53) % 11 - 5) * 0.13f;
                B(rig.body, new Vector3(sx, 0.255f, sz), new Vector3(0.08f, 0.02f, 0.08f), d.body2);
                // Even i also gets a flank spot: i%4 picks the side, and x ±0.315 sits just
                // outside the 0.31 half-width.
                if (i % 2 == 0)
                    B(rig.body, new Vector3(i % 4 == 0 ? 0.315f : -0.315f, 0.05f, sz),
                        new Vector3(0.02f, 0.08f, 0.08f), d.body2);
            }
            B(rig.body, new Vector3(0, 0.30f, 0.02f), new Vector3(0.56f, 0.08f, 0.56f), C("26201c"));
            Legs(rig, d.body, d.detail, 0.2f, 0.58f, 0.62f, 0.15f, -0.18f);
            rig.head = P(rig.body, new Vector3(0, 0.22f, 0.82f), "Head");
            B(rig.head, new Vector3(0, 0.08f, 0.12f), new Vector3(0.44f, 0.38f, 0.40f), d.body);
            B(rig.head, new Vector3(0, -0.02f, 0.34f), new Vector3(0.26f, 0.18f, 0.12f), d.detail);
            B(rig.head, new Vector3(0, 0.04f, 0.41f), new Vector3(0.08f, 0.05f, 0.02f), C("1a1420"));
            foreach (float sgn in new float[] { -1, 1 })
            {
                B(rig.head, new Vector3(sgn * 0.15f, 0.36f, 0.04f), new Vector3(0.10f, 0.12f, 0.05f), d.body);
                // Eyes take a fixed colour with the glow flag set.
                B(rig.head, new Vector3(sgn * 0.12f, 0.14f, 0.32f), new Vector3(0.06f, 0.05f, 0.02f), C("e8b84a"), true);
            }
            rig.tail = P(rig.body, new Vector3(0, 0.12f, -0.78f), "Tail");
            // Four tail blocks rise 0.06 and move back 0.18 each, alternating body and body2.
            for (int i = 0; i < 4; i++)
                B(rig.tail, new Vector3(0, i * 0.06f, -0.12f - i * 0.18f), new Vector3(0.10f, 0.10f, 0.2f), i % 2 == 0 ? d.body : d.body2);
        }

        /// <summary>
        /// Builds one wing on rig.body, mirrored by s. Its outer half sits under a Tip pivot so it
        /// can fold apart from the inner half. feathers picks the feathered layout (f1–f3) or the
        /// membrane layout (membrane and edge); bone is used in both.
        /// </summary>
        static void Wing(Rig rig, float s, Vector3 at, Color bone, Color membrane, Color edge, bool feathers, Color f1, Color f2, Color f3)
        {
            var wing = P(rig.body, new Vector3(s * at.x, at.y, at.z), s < 0 ? "WingL" : "WingR");
            // The inner bone spans 0 to 2.4 outward. The tip pivot is at its end, and its own bone
            // reaches 3 further, so a wing reaches 5.4 from its shoulder.
            B(wing, new Vector3(s * 1.2f, 0f, 0f), new Vector3(2.4f, 0.24f, 0.30f), bone);
            var tip = P(wing, new Vector3(s * 2.4f, 0, 0), "Tip");
            B(tip, new Vector3(s * 1.5f, 0.02f, 0f), new Vector3(3f, 0.18f, 0.22f), bone);
            if (feathers)
            {
                // Six inner feather columns, 0.38 apart, each with a short front feather and a
                // longer one behind. Every other long feather sits 0.1 further back.
                for (int i = 0; i < 6; i++)
                {
                    B(wing, new Vector3(s * (0.3f + i * 0.38f), -0.02f, -0.45f), new Vector3(0.40f, 0.10f, 0.8f), f1);
                    B(wing, new Vector3(s * (0.3f + i * 0.38f), -0.06f, -1.2f - (i % 2) * 0.1f), new Vector3(0.38f, 0.08f, 1.2f), f2);
                }
                for (int i = 0; i < 8; i++)
                {
                    // Eight outer feathers on the tip grow from 1.6 to 2.86 long (1.6 + 0.18i).
                    // Each ends in an f3 cube at z -0.25 - len, so the caps trace a slanted
                    // trailing edge.
                    float len = 1.6f + i * 0.18f;
                    B(tip, new Vector3(s * (0.2f + i * 0.36f), -0.04f, -0.2f - len * 0.5f), new Vector3(0.34f, 0.08f, len), i % 2 == 0 ? f2 : f1);
                    B(tip, new Vector3(s * (0.2f + i * 0.36f), -0.05f, -0.25f - len), new Vector3(0.30f, 0.07f, 0.30f), f3);
                }
            }
            else
            {
                // Membrane layout: one inner panel, then four finger bones on the tip shortening
                // from 2.6 to 1.55 by 0.35, each with a membrane strip beside it.
                B(wing, new Vector3(s * 1.2f, -0.02f, -1.1f), new Vector3(2.4f, 0.06f, 2.2f), membrane);
                for (int i = 0; i < 4; i++)
                {
                    float len = 2.6f - i * 0.35f;
                    B(tip, new Vector3(s * (0.4f + i * 0.8f), 0f, -len * 0.5f), new Vector3(0.12f, 0.12f, len), bone);
                    B(tip, new Vector3(s * (0.8f + i * 0.8f), -0.03f, -len * 0.5f), new Vector3(0.8f, 0.05f, len), membrane);
                }
                // A trailing-edge strip and a block at the outer end (s·3.1) in the edge colour.
                B(tip, new Vector3(s * 1.6f, -0.03f, -2.5f), new Vector3(3.2f, 0.07f, 0.2f), edge);
                B(tip, new Vector3(s * 3.1f, 0.1f, 0.15f), new Vector3(0.3f, 0.3f, 0.4f), edge);
            }
            // The -x wing fills wingL and wingTipL; the +x wing fills the right pair.
            if (s < 0) { rig.wingL = wing; rig.wingTipL = tip; }
            else { rig.wingR = wing; rig.wingTipR = tip; }
        }

        /// <summary>
        /// The night flag swaps body2 for detail on spikes and fins, sets their glow flag, adds
        /// glowing side runes, and changes horn colours. Everything else is shared.
        /// </summary>
        static void BuildDragon(Rig rig, MountDef d, bool night)
        {
            rig.bodyY = 2.1f;
            rig.body = P(rig.root, new Vector3(0, rig.bodyY, 0), "Body");
            Color belly = d.body2;
            // Darker shade for side scales, leg lowers, feet and wing bones: the body colour 35%
            // towards black.
            Color scaleB = Color.Lerp(d.body, Color.black, 0.35f);
            B(rig.body, new Vector3(0, 0f, -0.1f), new Vector3(1.6f, 1.3f, 3.2f), d.body);
            B(rig.body, new Vector3(0, 0.1f, 1.1f), new Vector3(1.8f, 1.5f, 1.3f), d.body);
            B(rig.body, new Vector3(0, -0.6f, 0.1f), new Vector3(1.3f, 0.3f, 3.0f), belly);
            // Six belly ridges from z -1.2 to 1.3, 0.5 apart, slightly below the belly slab.
            for (int i = 0; i < 6; i++)
                B(rig.body, new Vector3(0, -0.76f, -1.2f + i * 0.5f), new Vector3(1.1f, 0.04f, 0.08f), Color.Lerp(belly, Color.black, 0.25f));
            // Seven spine spikes from z 1.5 back to -1.5. They shrink from 0.45 tall by 0.03 each,
            // and every other one is raised 0.05. Each has a scale cube on either flank.
            for (int i = 0; i < 7; i++)
            {
                float z = 1.5f - i * 0.5f;
                B(rig.body, new Vector3(0f, 0.75f + (i % 2) * 0.05f, z), new Vector3(0.22f, 0.45f - i * 0.03f, 0.3f), night ? d.detail : d.body2, night);
                B(rig.body, new Vector3(0.6f, 0.45f, z), new Vector3(0.3f, 0.12f, 0.35f), scaleB);
                B(rig.body, new Vector3(-0.6f, 0.45f, z), new Vector3(0.3f, 0.12f, 0.35f), scaleB);
            }
            // Five glowing runes on the +x flank only, at x 0.81, just outside the body's 0.8
            // half-width.
            if (night)
                for (int i = 0; i < 5; i++)
                    B(rig.body, new Vector3(0.81f, 0.1f, 1.0f - i * 0.55f), new Vector3(0.02f, 0.25f, 0.18f), d.detail, true);
            B(rig.body, new Vector3(0, 0.7f, 0.4f), new Vector3(1.1f, 0.18f, 1.0f), C("26201c"));
            B(rig.body, new Vector3(0, 0.84f, 0.85f), new Vector3(0.6f, 0.3f, 0.14f), C("26201c"));
            B(rig.body, new Vector3(0, 0.76f, 0.4f), new Vector3(1.14f, 0.05f, 0.9f), C("d9b75a"));
            // Leg pivots are at 2.1 - 0.45 = 1.65. Claw bottoms reach -1.58 below that, so the
            // feet stop about 0.07 above root. legLen is set to 1.5 after the loop.
            foreach (var lp in new Vector2[] { new Vector2(-0.75f, 1f), new Vector2(0.75f, 1f), new Vector2(-0.75f, -1.1f), new Vector2(0.75f, -1.1f) })
            {
                var leg = P(rig.body, new Vector3(lp.x, -0.45f, lp.y), "Leg");
                B(leg, new Vector3(0, -0.4f, 0), new Vector3(0.55f, 0.9f, 0.6f), d.body);
                B(leg, new Vector3(0, -1.1f, 0.08f), new Vector3(0.42f, 0.7f, 0.45f), scaleB);
                B(leg, new Vector3(0, -1.5f, 0.2f), new Vector3(0.6f, 0.15f, 0.7f), scaleB);
                for (int c = -1; c <= 1; c++)
                    B(leg, new Vector3(c * 0.18f, -1.53f, 0.6f), new Vector3(0.1f, 0.1f, 0.2f), C("e0d8c4"));
                rig.legs.Add(leg);
            }
            rig.legLen = 1.5f;
            // The neck is a chain, each segment parented to the last, so rotations add up along
            // it. The first offset is from the body, then each step rises 0.32 and moves 0.45
            // forward. Segment sizes shrink 0.9, 0.82, 0.74, 0.66.
            Transform prevN = rig.body;
            Vector3 np = new Vector3(0, 0.45f, 1.7f);
            for (int i = 0; i < 4; i++)
            {
                var nk = P(prevN, np, "Neck");
                float sz = 0.9f - i * 0.08f;
                B(nk, new Vector3(0, 0.18f, 0.25f), new Vector3(sz, sz * 0.95f, 0.65f), d.body);
                B(nk, new Vector3(0, -0.2f, 0.25f), new Vector3(sz * 0.75f, 0.12f, 0.6f), belly);
                B(nk, new Vector3(0, 0.62f, 0.2f), new Vector3(0.14f, 0.3f, 0.2f), night ? d.detail : d.body2, night);
                rig.neck.Add(nk);
                prevN = nk;
                np = new Vector3(0, 0.32f, 0.45f);
            }
            // The head hangs off the last neck segment, so it moves with the whole chain.
            rig.head = P(prevN, new Vector3(0, 0.35f, 0.6f), "Head");
            B(rig.head, new Vector3(0, 0.15f, 0.2f), new Vector3(0.95f, 0.75f, 1.0f), d.body);
            B(rig.head, new Vector3(0, 0f, 0.9f), new Vector3(0.62f, 0.42f, 0.8f), d.body);
            B(rig.head, new Vector3(0, 0.22f, 1.25f), new Vector3(0.12f, 0.08f, 0.1f), C("1a1420"));
            foreach (float sgn in new float[] { -1, 1 })
            {
                B(rig.head, new Vector3(sgn * 0.4f, 0.32f, 0.5f), new Vector3(0.12f, 0.12f, 0.22f), d.detail, true);
                B(rig.head, new Vector3(sgn * 0.18f, 0.12f, 1.28f), new Vector3(0.08f, 0.06f, 0.04f), C("1a1420"));
                // Horn pivots are pitched -35° and yawed ±12°; the horn cubes extend along -z from
                // them, so the horns sweep back.
                var horn = P(rig.head, new Vector3(sgn * 0.32f, 0.5f, 0f), "Horn");
                horn.localRotation = Quaternion.Euler(-35, sgn * 12f, 0);
                B(horn, new Vector3(0, 0, -0.4f), new Vector3(0.18f, 0.18f, 0.8f), C(night ? "c8c0e8" : "f2e2b0"));
                B(horn, new Vector3(0, 0.05f, -0.9f), new Vector3(0.12f, 0.12f, 0.4f), C(night ? "e0e8ff" : "fff0c8"));
                B(rig.head, new Vector3(sgn * 0.5f, 0.05f, 0), new Vector3(0.1f, 0.4f, 0.5f), night ? d.body2 : d.detail);
            }
            // The lower jaw has its own pivot. The white teeth are built on the head, not the jaw,
            // so they stay in place when the jaw moves.
            rig.jaw = P(rig.head, new Vector3(0, -0.2f, 0.4f), "Jaw");
            B(rig.jaw, new Vector3(0, -0.06f, 0.4f), new Vector3(0.56f, 0.18f, 0.8f), belly);
            for (int i = 0; i < 3; i++)
            {
                foreach (float sgn in new float[] { -1, 1 })
                    B(rig.head, new Vector3(sgn * 0.24f, -0.24f, 0.7f + i * 0.2f), new Vector3(0.06f, 0.1f, 0.06f), Color.white);
            }
            // Seven tail segments chained the same way as the neck. They start 1.75 behind the
            // body and then step 0.6 back and 0.02 down, shrinking from 0.8 to 0.2. Even segments
            // get a spike.
            Transform prevT = rig.body;
            Vector3 tp = new Vector3(0, 0.05f, -1.75f);
            for (int i = 0; i < 7; i++)
            {
                var tl = P(prevT, tp, "TailSeg");
                float sz = 0.8f - i * 0.10f;
                B(tl, new Vector3(0, 0, -0.3f), new Vector3(sz, sz * 0.85f, 0.65f), d.body);
                if (i % 2 == 0)
                    B(tl, new Vector3(0, sz * 0.5f, -0.3f), new Vector3(0.12f, 0.24f, 0.20f), night ? d.detail : d.body2, night);
                rig.tailSegs.Add(tl);
                prevT = tl;
                tp = new Vector3(0, -0.02f, -0.6f);
            }
            // A wide fin is added to the last segment, so it follows the tip of the chain.
            B(prevT, new Vector3(0, 0, -0.75f), new Vector3(0.9f, 0.1f, 0.6f), night ? d.detail : d.body2, night);
            // The first segment is the tail handle, so turning it swings all seven.
            rig.tail = rig.tailSegs[0];
            foreach (float s in new float[] { -1, 1 })
                Wing(rig, s, new Vector3(0.8f, 0.55f, 0.9f), scaleB, d.wing, night ? d.detail : d.body2, false, default, default, default);
        }

        static void BuildGriffin(Rig rig, MountDef d)
        {
            rig.bodyY = 1.9f;
            rig.body = P(rig.root, new Vector3(0, rig.bodyY, 0), "Body");
            // Local aliases for the MountDef colours; glow and wing are used as mane and fDark,
            // and fDark also serves as wing bone and tail tip.
            Color gold = d.body, feath = d.body2, goldM = d.detail, mane = d.glow, fDark = d.wing;
            B(rig.body, new Vector3(0, 0f, -0.3f), new Vector3(1.35f, 1.15f, 2.6f), gold);
            B(rig.body, new Vector3(0, 0.1f, 1.0f), new Vector3(1.5f, 1.4f, 1.1f), feath);
            // Four chest bands stepping down 0.12 and narrowing 0.2 each, tinted 20% towards gold.
            for (int i = 0; i < 4; i++)
                B(rig.body, new Vector3(0, -0.2f - i * 0.12f, 1.58f), new Vector3(1.2f - i * 0.2f, 0.14f, 0.1f), Color.Lerp(feath, gold, 0.2f));
            B(rig.body, new Vector3(0, 0.05f, 1.6f), new Vector3(1.1f, 0.6f, 0.08f), goldM);
            B(rig.body, new Vector3(0, 0.1f, 1.66f), new Vector3(0.4f, 0.4f, 0.06f), mane, true);
            foreach (float sgn in new float[] { -1, 1 })
            {
                B(rig.body, new Vector3(sgn * 0.7f, -0.05f, -0.2f), new Vector3(0.08f, 0.9f, 1.6f), mane);
                B(rig.body, new Vector3(sgn * 0.72f, -0.52f, -0.2f), new Vector3(0.08f, 0.1f, 1.7f), goldM);
                B(rig.body, new Vector3(sgn * 0.74f, 0f, -0.2f), new Vector3(0.04f, 0.34f, 0.34f), goldM);
            }
            B(rig.body, new Vector3(0, 0.62f, 0.3f), new Vector3(1.0f, 0.16f, 1.0f), C("3a2418"));
            B(rig.body, new Vector3(0, 0.75f, 0.75f), new Vector3(0.5f, 0.3f, 0.12f), goldM);
            B(rig.body, new Vector3(0, 0.7f, 0.3f), new Vector3(1.04f, 0.05f, 0.9f), goldM);
            int gi = 0;
            foreach (var lp in new Vector2[] { new Vector2(-0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(-0.5f, -1.2f), new Vector2(0.5f, -1.2f) })
            {
                // The first two positions (z = +1) are front legs. They get feathered uppers and
                // three talons; the back pair gets a broader lower leg and a flat paw. Feet end
                // about 0.08 above root.
                bool front = gi++ < 2;
                var leg = P(rig.body, new Vector3(lp.x, -0.4f, lp.y), "Leg");
                B(leg, new Vector3(0, -0.45f, 0), new Vector3(0.42f, 0.9f, 0.48f), front ? feath : gold);
                B(leg, new Vector3(0, -1.05f, 0.05f), new Vector3(front ? 0.26f : 0.34f, 0.6f, front ? 0.28f : 0.38f), front ? goldM : gold);
                if (front)
                    for (int c = -1; c <= 1; c++)
                        B(leg, new Vector3(c * 0.12f, -1.38f, 0.22f), new Vector3(0.08f, 0.08f, 0.26f), C("2a2020"));
                else
                    B(leg, new Vector3(0, -1.38f, 0.12f), new Vector3(0.4f, 0.12f, 0.46f), Color.Lerp(gold, Color.black, 0.20f));
                rig.legs.Add(leg);
            }
            rig.legLen = 1.4f;
            // A single neck pivot, added to rig.neck; the head is built under it.
            var neck = P(rig.body, new Vector3(0, 0.5f, 1.45f), "Neck");
            B(neck, new Vector3(0, 0.3f, 0.15f), new Vector3(0.85f, 0.9f, 0.70f), feath);
            rig.neck.Add(neck);
            rig.head = P(neck, new Vector3(0, 0.75f, 0.3f), "Head");
            B(rig.head, new Vector3(0, 0.15f, 0.15f), new Vector3(0.80f, 0.75f, 0.85f), feath);
            B(rig.head, new Vector3(0, 0.05f, 0.72f), new Vector3(0.32f, 0.30f, 0.40f), goldM);
            B(rig.head, new Vector3(0, -0.12f, 0.88f), new Vector3(0.18f, 0.20f, 0.14f), goldM);
            B(rig.head, new Vector3(0, -0.12f, 0.6f), new Vector3(0.26f, 0.08f, 0.26f), Color.Lerp(goldM, Color.black, 0.25f));
            foreach (float sgn in new float[] { -1, 1 })
            {
                B(rig.head, new Vector3(sgn * 0.38f, 0.3f, 0.4f), new Vector3(0.06f, 0.12f, 0.14f), C("ffb020"), true);
                B(rig.head, new Vector3(sgn * 0.39f, 0.31f, 0.43f), new Vector3(0.04f, 0.06f, 0.06f), C("1a1420"));
                B(rig.head, new Vector3(sgn * 0.3f, 0.42f, 0.36f), new Vector3(0.12f, 0.06f, 0.30f), Color.Lerp(feath, Color.black, 0.15f));
            }
            // Five crest blocks run back over the head, alternating goldM and mane and shrinking
            // 0.03 each.
            for (int i = 0; i < 5; i++)
                B(rig.head, new Vector3(0, 0.55f + (i % 2) * 0.08f, -0.05f - i * 0.16f), new Vector3(0.16f, 0.28f - i * 0.03f, 0.22f), i % 2 == 0 ? goldM : mane);
            B(rig.head, new Vector3(0, 0.5f, 0.1f), new Vector3(0.5f, 0.08f, 0.5f), goldM);
            rig.tail = P(rig.body, new Vector3(0, 0.25f, -1.6f), "Tail");
            B(rig.tail, new Vector3(0, -0.2f, -0.5f), new Vector3(0.2f, 0.2f, 1.1f), gold);
            B(rig.tail, new Vector3(0, -0.35f, -1.1f), new Vector3(0.4f, 0.4f, 0.4f), fDark);
            // The single tail pivot also goes into tailSegs, so both flying mounts have a
            // non-empty tail chain.
            rig.tailSegs.Add(rig.tail);
            foreach (float s in new float[] { -1, 1 })
                Wing(rig, s, new Vector3(0.62f, 0.5f, 0.85f), fDark, default, default, true, fDark, feath, goldM);
        }
    }
}
