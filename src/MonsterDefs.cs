/*
 * Builds the whole table of monster definitions once, in the static constructor, together with the
 * lookups the rest of the game reads. Each definition is appended to All with an id equal to its
 * index there. Add also files it into at most one pool: byZone for ordinary spawns, eliteByZone
 * for elites, Abyss for abyss monsters, or none for bosses and raid entries. The constructor runs
 * in a fixed order: base monsters, giants derived from them, the training dummy, more monsters and
 * name-based elites, then RemapLevels, and only after that AddRaidMonsters and AddDungeonElites.
 * The public methods below only read these tables.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Holds only static state, so every table is filled by the static constructor the first time
    /// any member is touched.
    /// </summary>
    public static class MonsterDefs
    {
        /// <summary>
        /// Creation order is identity. Add, Giant and the dummy setup each set id to All.Count
        /// right before appending, so All[id] is that definition and ids run densely from 0.
        /// </summary>
        public static readonly List<MonsterDef> All = new List<MonsterDef>();
        /// <summary>
        /// Filled by Add when abyss is set and raid is not. Entries here never reach byZone or
        /// eliteByZone, and that includes the Megalodonte, which is flagged elite as well.
        /// </summary>
        public static readonly List<MonsterDef> Abyss = new List<MonsterDef>();
        /// <summary>
        /// Id of Raijorn, read after Add has assigned it.
        /// </summary>
        public static int BossId;
        /// <summary>
        /// Id of the training dummy, which exists only in All.
        /// </summary>
        public static int DummyId;
        /// <summary>
        /// Ids of the two sea bosses. Both have boss set, so Add keeps them only in All and they
        /// are reached through these ids or Get.
        /// </summary>
        public static int KrakenId, DavyId;
        /// <summary>
        /// Set in AddRaidMonsters. Every one is raid-flagged and therefore in no zone pool, so
        /// these ids are how callers reach them rather than through ForZone or ElitesFor.
        /// </summary>
        public static int CryptGuardId, CryptArcherId, GhoulId, RotterId, AbominationId, WraithId, BoneWardenId, AbominationBossId, WailQueenId, NecroId;
        /// <summary>
        /// Ordinary spawn pools per zone: definitions that are not raid, abyss, boss or elite. Add
        /// creates each list on the zone's first entry.
        /// </summary>
        static readonly Dictionary<Zone, List<MonsterDef>> byZone = new Dictionary<Zone, List<MonsterDef>>();
        /// <summary>
        /// Elite pools per zone, filled by Add for elite definitions that are neither raid nor
        /// abyss. Dungeon elites are raid-flagged, so they never land here.
        /// </summary>
        static readonly Dictionary<Zone, List<MonsterDef>> eliteByZone = new Dictionary<Zone, List<MonsterDef>>();

        /// <summary>
        /// Returns the shared list itself, not a copy, or null for a zone with no elites. Unlike
        /// ForZone there is no fallback, so callers must handle null.
        /// </summary>
        public static List<MonsterDef> ElitesFor(Zone z)
        {
            return eliteByZone.TryGetValue(z, out var l) ? l : null;
        }
        /// <summary>
        /// Zone to giant id, written only by Giant. A second giant for the same zone would
        /// overwrite the first. AddDungeonElites derives one dungeon boss for each entry.
        /// </summary>
        static readonly Dictionary<Zone, int> regionBoss = new Dictionary<Zone, int>();
        /// <summary>
        /// Shorthand that turns a hex string into a Color through VoxelFactory.Hex.
        /// </summary>
        static Color C(string h) { return VoxelFactory.Hex(h); }

        /// <summary>
        /// Static field initializers, including eliteOf and dungeonBossOf declared further down,
        /// run before this body, so the helpers called at its end can write to them. The order of
        /// the steps matters because ids come from position in All, and Giant and Elite look up
        /// earlier entries by index or by name.
        /// </summary>
        static MonsterDefs()
        {
            // ===== Ar Aberto =====
            Add(new MonsterDef
            {
                name = "Slime Verde", drop = 0, zone = Zone.Meadow, lvMin = 1, lvMax = 3,
                model = MModel.Blob, color = C("6fd65a"),
                hp = 42, dmg = 6, speed = 3.2f, range = 1.5f,
                basic = MAttack.Bite, special = MSpecial.Leap, specialCd = 7f, scale = 0.85f, radius = 0.5f, packMin = 2, packMax = 3,
                attackRate = 1.8f
            });
            // Index 1. It is the base that the Javali Chifre-de-Ferro elite further down copies by
            // exact name.
            Add(new MonsterDef
            {
                name = "Javali", drop = 1, zone = Zone.Meadow, lvMin = 2, lvMax = 5,
                model = MModel.Boar, hp = 70, dmg = 9, speed = 4.4f, range = 1.8f,
                basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 6f, radius = 0.6f, packMin = 1, packMax = 2
            });

            // ===== Floresta =====
            Add(new MonsterDef
            {
                name = "Lobo Sombrio", drop = 2, zone = Zone.Forest, lvMin = 5, lvMax = 8,
                model = MModel.Wolf, hp = 85, dmg = 11, speed = 5.8f, range = 1.8f, aggro = 13f,
                basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 5f, radius = 0.55f, packMin = 2, packMax = 3,
                attackRate = 1.3f
            });
            // Index 3. Name lookups compare whole strings, so this entry and Goblin da Selva never
            // match each other.
            Add(new MonsterDef
            {
                name = "Goblin", drop = 2, zone = Zone.Forest, lvMin = 6, lvMax = 10,
                model = MModel.Goblin, color = C("6aa84f"), hp = 95, dmg = 12, speed = 4.8f, range = 2.0f,
                basic = MAttack.Slash, special = MSpecial.Leap, specialCd = 6f, scale = 0.8f, packMin = 2, packMax = 4,
                attackRate = 1.4f
            });

            // ===== Deserto =====
            Add(new MonsterDef
            {
                name = "Escorpião", drop = 3, zone = Zone.Desert, lvMin = 10, lvMax = 13,
                model = MModel.Scorpion, color = C("c4482c"), hp = 150, dmg = 16, speed = 4.2f, range = 2.0f,
                basic = MAttack.Bite, special = MSpecial.Volley, specialCd = 6f, radius = 0.7f, packMin = 1, packMax = 2
            });
            // Index 5, the numeric base of Giant(5, ...): hp 320 × 14 gives 4480 and dmg 24 × 1.7
            // gives 40.8 for Colosso das Areias.
            Add(new MonsterDef
            {
                name = "Golem de Areia", drop = 3, zone = Zone.Desert, lvMin = 11, lvMax = 14,
                model = MModel.Golem, color = C("d9b06a"), color2 = C("a8834b"), hp = 320, dmg = 24, speed = 2.9f, range = 2.6f,
                basic = MAttack.Smash, special = MSpecial.Slam, specialCd = 7f, scale = 1.55f, radius = 0.95f, knockResist = 0.6f, xpMult = 1.8f, packMin = 1, packMax = 1,
                attackRate = 2.1f
            });

            // ===== Pântano =====
            Add(new MonsterDef
            {
                name = "Cogumelo Venenoso", drop = 4, zone = Zone.Swamp, lvMin = 12, lvMax = 15,
                model = MModel.Mushroom, fx = C("d18aff"), hp = 140, dmg = 14, speed = 3.0f, range = 9f,
                basic = MAttack.Spit, special = MSpecial.SporeRing, specialCd = 7f, radius = 0.6f, packMin = 2, packMax = 3,
                attackRate = 1.9f, projSpeed = 12f
            });
            // Index 7, the base of Giant(7, ...). Its range 3.2 × scaleMul 3.0 × 0.75 gives the
            // giant a range of 7.2.
            Add(new MonsterDef
            {
                name = "Sapo Gigante", drop = 4, zone = Zone.Swamp, lvMin = 13, lvMax = 16,
                model = MModel.Frog, color = C("4fa86b"), color2 = C("f0e08a"), fx = C("aaff8a"), hp = 220, dmg = 18, speed = 3.8f, range = 3.2f,
                basic = MAttack.Bite, special = MSpecial.Leap, specialCd = 5f, scale = 1.3f, radius = 0.85f, knockResist = 0.3f, xpMult = 1.3f, packMin = 1, packMax = 2
            });

            // ===== Montanha =====
            Add(new MonsterDef
            {
                name = "Yeti", drop = 5, zone = Zone.Ice, lvMin = 15, lvMax = 19,
                model = MModel.Yeti, color = C("eef2f8"), fx = C("bfe6ff"), hp = 420, dmg = 28, speed = 3.9f, range = 2.6f,
                basic = MAttack.Smash, special = MSpecial.Slam, specialCd = 6f, scale = 1.65f, radius = 1.0f, knockResist = 0.5f, xpMult = 1.8f, packMin = 1, packMax = 1,
                attackRate = 1.9f
            });
            // Index 9. The Yeti just above is index 8 and is the base of Giant(8, ...). Adding or
            // removing any entry before this point shifts those indices and changes which monster
            // each numeric giant copies.
            Add(new MonsterDef
            {
                name = "Espírito de Gelo", drop = 5, zone = Zone.Ice, lvMin = 16, lvMax = 19,
                model = MModel.IceSpirit, color = C("dff0ff"), fx = C("bfeaff"), hp = 180, dmg = 20, speed = 4.5f, range = 10f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 5f, radius = 0.6f, packMin = 1, packMax = 2,
                attackRate = 1.6f, projSpeed = 16f
            });

            // ===== Ruínas =====
            Add(new MonsterDef
            {
                name = "Cavaleiro do Trovão", drop = 6, zone = Zone.Ruins, lvMin = 18, lvMax = 22,
                model = MModel.Knight, color = C("2d3561"), color2 = C("63e6ff"), fx = C("63e6ff"), hp = 480, dmg = 30, speed = 4.3f, range = 2.5f,
                basic = MAttack.Smash, special = MSpecial.Leap, specialCd = 6f, scale = 1.15f, radius = 0.6f, knockResist = 0.4f, xpMult = 1.6f, packMin = 1, packMax = 2,
                attackRate = 1.7f
            });
            // Index 11. Ruins has no elite derived from this entry, but AddDungeonElites later
            // derives a dungeon elite from it like every other plain zone monster.
            Add(new MonsterDef
            {
                name = "Sentinela Rúnica", drop = 6, zone = Zone.Ruins, lvMin = 19, lvMax = 23,
                model = MModel.Sentinel, color = C("4a4660"), color2 = C("63e6ff"), fx = C("63e6ff"), hp = 260, dmg = 26, speed = 3.6f, range = 11f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 5f, radius = 0.7f, packMin = 1, packMax = 2,
                attackRate = 1.5f, projSpeed = 18f
            });
            // Built in a variable so its id can be read once Add has assigned it. With boss set,
            // Add files it into no pool, so BossId is the handle for it.
            var raijorn = new MonsterDef
            {
                name = "Raijorn, o Dragão do Trovão", drop = 7, zone = Zone.Ruins, lvMin = 25, lvMax = 25,
                model = MModel.Dragon, color = C("3a3f8e"), color2 = C("63e6ff"), fx = C("63e6ff"),
                hp = 9000, dmg = 46, speed = 5.2f, range = 9f, aggro = 42f, leash = 70f,
                basic = MAttack.Bite, special = MSpecial.Breath, specialCd = 6f, special2 = MSpecial.Strikes, special2Cd = 8f,
                scale = 5.6f, radius = 4.6f, knockResist = 1f, xpMult = 80f, attackRate = 1.5f, projSpeed = 20f,
                boss = true, set = "dragon"
            };
            Add(raijorn);
            // Read only after Add, because id is assigned inside Add.
            BossId = raijorn.id;

            // ===== Selva =====
            Add(new MonsterDef
            {
                name = "Sapo Venenoso", drop = 10, zone = Zone.Jungle, lvMin = 24, lvMax = 28,
                model = MModel.Frog, color = C("3aa86b"), color2 = C("f0e08a"), fx = C("d18aff"), hp = 260, dmg = 30, speed = 4.0f, range = 3.2f,
                basic = MAttack.Bite, special = MSpecial.Leap, specialCd = 5f, scale = 1.35f, radius = 0.85f, knockResist = 0.3f, xpMult = 1.3f, packMin = 1, packMax = 2
            });
            // Base of the Chefe Goblin Tribal elite, which Elite finds by this exact name.
            Add(new MonsterDef
            {
                name = "Goblin da Selva", drop = 10, zone = Zone.Jungle, lvMin = 24, lvMax = 28,
                model = MModel.Goblin, color = C("3fa89a"), fx = C("7affd8"), hp = 200, dmg = 30, speed = 5.0f, range = 2.0f,
                basic = MAttack.Slash, special = MSpecial.Leap, specialCd = 5f, scale = 0.85f, packMin = 2, packMax = 3,
                attackRate = 1.3f
            });

            // ===== Vulcão =====
            Add(new MonsterDef
            {
                name = "Golem de Magma", drop = 8, zone = Zone.Volcano, lvMin = 26, lvMax = 30,
                model = MModel.Golem, color = C("c43a1a"), fx = C("ff8a4a"), hp = 560, dmg = 40, speed = 3.0f, range = 2.6f,
                basic = MAttack.Smash, special = MSpecial.Slam, specialCd = 6f, scale = 1.6f, radius = 0.95f, knockResist = 0.6f, xpMult = 1.8f, packMin = 1, packMax = 1,
                attackRate = 2.0f
            });
            // Base of Salamandra Infernal. That elite uses the default scale multiplier, so its
            // radius becomes 0.55 × 1.55, about 0.85.
            Add(new MonsterDef
            {
                name = "Salamandra", drop = 8, zone = Zone.Volcano, lvMin = 26, lvMax = 30,
                model = MModel.Wolf, color = C("d9541f"), fx = C("ff8a4a"), hp = 240, dmg = 33, speed = 6.0f, range = 1.8f, aggro = 13f,
                basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 5f, radius = 0.55f, packMin = 2, packMax = 3,
                attackRate = 1.3f
            });

            // ===== Cristal =====
            Add(new MonsterDef
            {
                name = "Golem de Cristal", drop = 9, zone = Zone.Crystal, lvMin = 28, lvMax = 32,
                model = MModel.Golem, color = C("7fd6ff"), fx = C("9fe6ff"), hp = 620, dmg = 42, speed = 3.0f, range = 2.6f,
                basic = MAttack.Smash, special = MSpecial.Slam, specialCd = 6f, scale = 1.6f, radius = 0.95f, knockResist = 0.6f, xpMult = 1.8f, packMin = 1, packMax = 1,
                attackRate = 2.0f
            });
            // Base of the Espírito Estelar elite. Its projSpeed 17 becomes 18.7 there.
            Add(new MonsterDef
            {
                name = "Espírito Prismático", drop = 9, zone = Zone.Crystal, lvMin = 28, lvMax = 32,
                model = MModel.IceSpirit, color = C("a8e0ff"), fx = C("d3eaff"), hp = 300, dmg = 36, speed = 4.6f, range = 10f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 5f, radius = 0.6f, packMin = 1, packMax = 2,
                attackRate = 1.5f, projSpeed = 17f
            });

            // ===== Abismo dos Piratas =====
            Add(new MonsterDef
            {
                name = "Esqueleto Pirata", drop = 11, zone = Zone.Pirate, lvMin = 30, lvMax = 35,
                model = MModel.Skeleton, color = C("eadfc8"), color2 = C("c0a040"), hp = 420, dmg = 44, speed = 5.0f, range = 2.1f,
                basic = MAttack.Slash, special = MSpecial.Charge, specialCd = 5f, packMin = 2, packMax = 3,
                attackRate = 1.3f, xpMult = 1.3f
            });
            // Last plain entry before the giants, at index 20. With all ten giant bases found, the
            // giants take ids 21 to 30 and the dummy becomes 31.
            Add(new MonsterDef
            {
                name = "Fantasma do Mar", drop = 11, zone = Zone.Pirate, lvMin = 30, lvMax = 35,
                model = MModel.IceSpirit, color = C("9fe6d8"), fx = C("7affe8"), hp = 360, dmg = 42, speed = 4.8f, range = 11f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 5f, radius = 0.6f, packMin = 1, packMax = 2,
                attackRate = 1.4f, projSpeed = 18f
            });

            // The numeric bases read All by position: 0 is Slime Verde, 2 Lobo Sombrio, 5 Golem de
            // Areia, 7 Sapo Gigante, 8 Yeti. For Rei Gosma, hp 42 × 14 gives 588 and range 1.5 ×
            // 3.4 × 0.75 gives 3.825. Its model and colors are replaced later by the name loop.
            Giant(0, "Rei Gosma", Zone.Meadow, 8, 3.4f);
            Giant(2, "Lobo Ancião", Zone.Forest, 13, 3.0f);
            Giant(5, "Colosso das Areias", Zone.Desert, 18, 3.0f);
            Giant(7, "Matriarca dos Sapos", Zone.Swamp, 20, 3.0f);
            Giant(8, "Yeti Ancestral", Zone.Ice, 23, 2.8f);
            // These pass -1 together with a base name, so Giant finds the base by exact name
            // rather than by position. Each base must already be in All, and every one was added
            // above.
            Giant(-1, "Rainha da Selva", Zone.Jungle, 31, 3.0f, "Sapo Venenoso"); Giant(-1, "Titã de Magma", Zone.Volcano, 34, 2.8f, "Golem de Magma"); Giant(-1, "Golem Prismático Supremo", Zone.Crystal, 36, 2.8f, "Golem de Cristal"); Giant(-1, "Capitão Fantasma", Zone.Pirate, 38, 3.0f, "Esqueleto Pirata"); Giant(-1, "Cavaleiro do Trovão Caído", Zone.Ruins, 28, 2.6f, "Cavaleiro do Trovão");

            // treino
            var dummy = new MonsterDef
            {
                name = "Boneco de Treino", zone = Zone.Sky, lvMin = 1, lvMax = 1,
                model = MModel.Dummy, color = C("c9a46a"), fx = Color.white, hp = 5000, dmg = 0, speed = 0, aggro = 0, range = 0,
                basic = MAttack.Bite, special = MSpecial.None, scale = 1f, radius = 0.5f, knockResist = 1f, dummy = true
            };
            // Bypasses Add, so the dummy sits only in All and in no zone pool. RemapLevels and
            // AddDungeonElites skip it by its dummy flag.
            dummy.id = All.Count; All.Add(dummy); DummyId = dummy.id;

            // ===== Mais um monstro por zona =====
            // Ar Aberto
            Add(new MonsterDef { name = "Goro", drop = 0, zone = Zone.Meadow, lvMin = 1, lvMax = 4,
                model = MModel.Goro, color2 = C("e8a81f"), hp = 50, dmg = 7, speed = 3.4f, range = 1.5f,
                basic = MAttack.Bite, special = MSpecial.Leap, specialCd = 6f, scale = 0.85f, radius = 0.5f, packMin = 2, packMax = 3, attackRate = 1.7f });
            // Floresta (madira)
            Add(new MonsterDef { name = "Arvoredo", drop = 2, zone = Zone.Forest, lvMin = 6, lvMax = 10,
                model = MModel.Treant, color = C("7a5434"), color2 = C("4e3420"), hp = 150, dmg = 13, speed = 3.7f, range = 2.2f,
                basic = MAttack.Smash, special = MSpecial.Charge, specialCd = 7f, scale = 1.1f, radius = 0.75f, knockResist = 0.3f, xpMult = 1.3f, packMin = 1, packMax = 2, attackRate = 1.8f });
            // Deserto
            Add(new MonsterDef { name = "Cacto Andante", drop = 3, zone = Zone.Desert, lvMin = 10, lvMax = 14,
                model = MModel.Cactus, hp = 160, dmg = 15, speed = 3.4f, range = 9f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 6f, radius = 0.55f, packMin = 1, packMax = 2, attackRate = 1.6f, projSpeed = 16f });
            // Pântano
            Add(new MonsterDef { name = "Olhudo", drop = 4, zone = Zone.Swamp, lvMin = 12, lvMax = 16,
                model = MModel.Eye, color = C("f2ece4"), fx = C("ff6ad8"), hp = 130, dmg = 16, speed = 4.2f, range = 10f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 5f, radius = 0.55f, packMin = 1, packMax = 2, attackRate = 1.5f, projSpeed = 15f });
            // Montanha
            Add(new MonsterDef { name = "Floquinho", drop = 5, zone = Zone.Ice, lvMin = 15, lvMax = 19,
                model = MModel.Puff, color2 = C("cfe8ff"), fx = C("bfeaff"), hp = 165, dmg = 18, speed = 4.6f, range = 1.6f,
                basic = MAttack.Bite, special = MSpecial.Leap, specialCd = 5f, scale = 0.9f, radius = 0.55f, packMin = 2, packMax = 4, attackRate = 1.4f });
            // Ruínas
            Add(new MonsterDef { name = "Mímico", drop = 6, zone = Zone.Ruins, lvMin = 18, lvMax = 23,
                model = MModel.Mimic, hp = 330, dmg = 30, speed = 4.8f, range = 2f,
                basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 5f, special2 = MSpecial.Leap, special2Cd = 7f, radius = 0.7f, packMin = 1, packMax = 1, xpMult = 1.6f, attackRate = 1.4f });

            // Rei Gosma: usa o modelo do Goro, em vermelho.
            foreach (var d in All) if (d.name == "Rei Gosma") { d.model = MModel.Goro; d.color = C("e8402a"); d.color2 = C("a8201a"); d.fx = Color.white; }

            // ===== Elite Boss em toda zona principal (5X HP) =====
            Elite("Goro", "Goro Dourado", Zone.Meadow, 1.7f);
            // Each Elite call needs its base already in All under the exact name; without a match
            // it adds nothing. Calls without a scale multiplier use 1.55. Here Javali hp 70
            // becomes 350, dmg 9 becomes 13.95 and levels 2–5 become 4–7, which RemapLevels then
            // rescales.
            Elite("Javali", "Javali Chifre-de-Ferro", Zone.Meadow);
            Elite("Arvoredo", "Arvoredo Ancião", Zone.Forest);
            Elite("Lobo Sombrio", "Lobo Alfa Sombrio", Zone.Forest);
            Elite("Escorpião", "Escorpião Rubro", Zone.Desert);
            Elite("Olhudo", "Olhudo Abissal", Zone.Swamp);
            Elite("Yeti", "Yeti Glacial", Zone.Ice, 1.4f);
            Elite("Mímico", "Mímico Voraz", Zone.Ruins);
            Elite("Goblin da Selva", "Chefe Goblin Tribal", Zone.Jungle);
            Elite("Salamandra", "Salamandra Infernal", Zone.Volcano);
            Elite("Espírito Prismático", "Espírito Estelar", Zone.Crystal);
            // Esqueleto Pirata was added before this line, so the lookup succeeds. Scale 1.4 gives
            // a smaller elite than the default 1.55.
            Elite("Esqueleto Pirata", "Contramestre Maldito", Zone.Pirate, 1.4f);

            // ===== O Abismo: mar aberto e monstros marinhos raros =====
            var kraken = new MonsterDef { name = "Kraken, o Terror do Norte", drop = 10, zone = Zone.Ocean, lvMin = 32, lvMax = 32,
                model = MModel.Kraken, color = C("8a5a6a"), color2 = C("e08aa0"), hp = 1900f, dmg = 30f, speed = 7.0f, range = 30f,
                aggro = 90f, leash = 160f, scale = 1f, radius = 7f, knockResist = 1f, xpMult = 40f, boss = true, sea = true };
            // Boss set and abyss unset, so Add returns before any pool and the Kraken stays
            // reachable only through KrakenId or Get. sea and Ocean also exclude it from dungeon
            // elites.
            Add(kraken); KrakenId = kraken.id;
            var davy = new MonsterDef { name = "Davy Jones, o Holandês Fantasma", drop = 10, zone = Zone.Ocean, lvMin = 34, lvMax = 34,
                model = MModel.GhostShip, color = C("26383a"), hp = 2000f, dmg = 30f, speed = 9.0f, range = 34f,
                aggro = 95f, leash = 170f, scale = 1f, radius = 8f, knockResist = 1f, xpMult = 42f, boss = true, sea = true };
            // Same filing as the Kraken: All only, found through DavyId.
            Add(davy); DavyId = davy.id;

            // ===== Mais monstros por zona =====
            // Ar Aberto
            Add(new MonsterDef { name = "Orvalho", drop = 0, zone = Zone.Meadow, lvMin = 2, lvMax = 5,
                model = MModel.Dew, hp = 55f, dmg = 7f, speed = 3.6f, range = 9f,
                basic = MAttack.Spit, special = MSpecial.SporeRing, specialCd = 7f, scale = 0.85f, radius = 0.5f, packMin = 2, packMax = 3, attackRate = 1.7f, projSpeed = 13f });
            // Floresta
            Add(new MonsterDef { name = "Orc Machadeiro", drop = 2, zone = Zone.Forest, lvMin = 7, lvMax = 10,
                model = MModel.Orc, hp = 140f, dmg = 16f, speed = 4.2f, range = 2.2f,
                basic = MAttack.Slash, special = MSpecial.Charge, specialCd = 6f, scale = 1.2f, radius = 0.6f, knockResist = 0.3f, xpMult = 1.3f, packMin = 1, packMax = 2, attackRate = 1.6f });
            // Shares the Orc model with Orc Machadeiro, but only the Machadeiro is used below as
            // an elite base, by name.
            Add(new MonsterDef { name = "Orc Brigão", drop = 2, zone = Zone.Forest, lvMin = 6, lvMax = 9,
                model = MModel.Orc, color = C("6aa84a"), hp = 125f, dmg = 14f, speed = 4.6f, range = 1.8f,
                basic = MAttack.Smash, special = MSpecial.Slam, specialCd = 6f, scale = 1.15f, radius = 0.58f, knockResist = 0.2f, xpMult = 1.2f, packMin = 2, packMax = 3, attackRate = 1.3f });
            Add(new MonsterDef { name = "Esqueleto Guerreiro", drop = 2, zone = Zone.Forest, lvMin = 6, lvMax = 10,
                model = MModel.Bones, hp = 100f, dmg = 13f, speed = 4.4f, range = 2f,
                basic = MAttack.Slash, special = MSpecial.Leap, specialCd = 6f, packMin = 2, packMax = 3, attackRate = 1.4f, fx = C("7af0ff") });
            // Pântano
            Add(new MonsterDef { name = "Morto-vivo", drop = 4, zone = Zone.Swamp, lvMin = 12, lvMax = 16,
                model = MModel.Undead, color = C("8fa486"), hp = 190f, dmg = 17f, speed = 3.0f, range = 1.8f,
                basic = MAttack.Bite, special = MSpecial.SporeRing, specialCd = 8f, packMin = 2, packMax = 3, attackRate = 1.7f, projSpeed = 11f });
            Add(new MonsterDef { name = "Corrompido", drop = 4, zone = Zone.Swamp, lvMin = 13, lvMax = 16,
                model = MModel.Corrupted, hp = 200f, dmg = 19f, speed = 4.4f, range = 2f,
                basic = MAttack.Slash, special = MSpecial.Leap, specialCd = 5f, packMin = 1, packMax = 2, attackRate = 1.4f, color2 = C("2aff8a") });
            // Deserto
            Add(new MonsterDef { name = "Baro", drop = 3, zone = Zone.Desert, lvMin = 11, lvMax = 14,
                model = MModel.Goro, hp = 150f, dmg = 16f, speed = 4.0f, range = 8f,
                basic = MAttack.Spit, special = MSpecial.Breath, specialCd = 7f, color = C("e8402a"), color2 = C("a8201a"), radius = 0.5f, packMin = 1, packMax = 3, attackRate = 1.6f, projSpeed = 15f });
            // Ruínas
            Add(new MonsterDef { name = "Esqueleto Ancestral", drop = 6, zone = Zone.Ruins, lvMin = 19, lvMax = 24,
                model = MModel.Bones, hp = 300f, dmg = 29f, speed = 4.6f, range = 2.1f,
                basic = MAttack.Slash, special = MSpecial.Leap, specialCd = 5f, special2 = MSpecial.Charge, special2Cd = 8f, fx = C("63e6ff"), color2 = C("2d3561"), packMin = 2, packMax = 3, xpMult = 1.2f, attackRate = 1.3f });
            // Base of Corrompido Primordial. It already has special2 Leap, so the elite keeps Leap
            // instead of the Slam fallback, with special2Cd reset to 7.
            Add(new MonsterDef { name = "Corrompido Voraz", drop = 6, zone = Zone.Ruins, lvMin = 20, lvMax = 25,
                model = MModel.Corrupted, hp = 330f, dmg = 32f, speed = 4.8f, range = 2.1f,
                basic = MAttack.Slash, special = MSpecial.Strikes, specialCd = 7f, special2 = MSpecial.Leap, special2Cd = 6f, fx = C("c07aff"), color = C("2bd16b"), color2 = C("3aff9a"), packMin = 1, packMax = 2, xpMult = 1.4f, attackRate = 1.3f });

            // Elite de prestígio para os grandes tipos novos
            Elite("Orc Machadeiro", "Chefe de Guerra Orc", Zone.Forest, 1.4f);
            // Scale multiplier 1.6 replaces the default, so Baro's radius 0.5 becomes 0.8 on the
            // elite. hp 150 becomes 750.
            Elite("Baro", "Baro Flamejante", Zone.Desert, 1.6f);
            Elite("Corrompido Voraz", "Corrompido Primordial", Zone.Ruins, 1.4f);
            // The Orvalho elite copies Orvalho's Spit attack and projSpeed, scaled by 1.1 to 14.3.
            Elite("Orvalho", "Orvalho Cristalino", Zone.Meadow, 1.6f);

            // ===== Monstros com especiais (explosão, teia, cura, toca, teleporte) =====
            // Ar Aberto — slime explosivo
            Add(new MonsterDef { name = "Gosma Explosiva", drop = 0, zone = Zone.Meadow, lvMin = 2, lvMax = 5,
                model = MModel.Blob, color = C("d98a3a"), color2 = C("c0451a"), hp = 38f, dmg = 16, speed = 4.6f, range = 1.6f,
                basic = MAttack.Bite, special = MSpecial.Explode, specialCd = 3f, scale = 0.8f, radius = 0.5f, packMin = 1, packMax = 2, attackRate = 1.8f });
            // Floresta
            Add(new MonsterDef { name = "Aranha da Mata", drop = 2, zone = Zone.Forest, lvMin = 6, lvMax = 9,
                model = MModel.Spider, color = C("6b4a30"), hp = 110f, dmg = 13f, speed = 5.2f, range = 1.9f,
                basic = MAttack.Bite, special = MSpecial.Web, specialCd = 6f, radius = 0.7f, packMin = 2, packMax = 3, attackRate = 1.3f });
            // packMin and packMax of 1 mean it spawns alone. Its Mend special sets it apart from
            // the other Forest Goblin entry.
            Add(new MonsterDef { name = "Xamã Goblin", drop = 2, zone = Zone.Forest, lvMin = 7, lvMax = 10,
                model = MModel.Goblin, color = C("7ab84f"), fx = C("8affc0"), hp = 90f, dmg = 12f, speed = 4.2f, range = 9f,
                basic = MAttack.Spit, special = MSpecial.Mend, specialCd = 7f, scale = 0.85f, packMin = 1, packMax = 1, attackRate = 1.7f, projSpeed = 13f });
            // Pântano
            Add(new MonsterDef { name = "Verme do Pântano", drop = 4, zone = Zone.Swamp, lvMin = 13, lvMax = 16,
                model = MModel.Worm, color = C("8a4a6a"), fx = C("d18aff"), hp = 230f, dmg = 20f, speed = 3.6f, range = 2.4f,
                basic = MAttack.Bite, special = MSpecial.Burrow, specialCd = 7f, scale = 1.2f, radius = 0.75f, knockResist = 0.4f, xpMult = 1.3f, packMin = 1, packMax = 1, attackRate = 1.6f });
            Add(new MonsterDef { name = "Fada Sombria", drop = 4, zone = Zone.Swamp, lvMin = 12, lvMax = 16,
                model = MModel.Imp, color = C("6a3aa8"), fx = C("ff6ad8"), hp = 150f, dmg = 18f, speed = 5.0f, range = 8f,
                basic = MAttack.Spit, special = MSpecial.Blink, specialCd = 5f, scale = 0.8f, radius = 0.45f, packMin = 1, packMax = 2, attackRate = 1.4f, projSpeed = 15f });
            // Deserto
            Add(new MonsterDef { name = "Verme da Areia", drop = 3, zone = Zone.Desert, lvMin = 11, lvMax = 14,
                model = MModel.Worm, color = C("c9945a"), fx = C("d8a050"), hp = 260f, dmg = 22f, speed = 3.8f, range = 2.6f,
                basic = MAttack.Bite, special = MSpecial.Burrow, specialCd = 6f, special2 = MSpecial.Slam, special2Cd = 9f, scale = 1.45f, radius = 0.9f, knockResist = 0.5f, xpMult = 1.5f, packMin = 1, packMax = 1, attackRate = 1.7f });
            // Montanha
            Add(new MonsterDef { name = "Aranha Glacial", drop = 5, zone = Zone.Ice, lvMin = 15, lvMax = 18,
                model = MModel.Spider, color = C("cfe6ff"), hp = 220f, dmg = 22f, speed = 5.2f, range = 2f,
                basic = MAttack.Bite, special = MSpecial.Web, specialCd = 5f, special2 = MSpecial.Leap, special2Cd = 7f, scale = 1.15f, radius = 0.8f, packMin = 1, packMax = 2, attackRate = 1.3f });
            // Ruínas
            Add(new MonsterDef { name = "Diabrete do Trovão", drop = 6, zone = Zone.Ruins, lvMin = 19, lvMax = 23,
                model = MModel.Imp, color = C("2d3561"), color2 = C("1c2033"), fx = C("63e6ff"), hp = 240f, dmg = 27f, speed = 5.4f, range = 9f,
                basic = MAttack.Spit, special = MSpecial.Blink, specialCd = 4f, special2 = MSpecial.Volley, special2Cd = 7f, scale = 0.85f, radius = 0.45f, packMin = 2, packMax = 3, attackRate = 1.3f, projSpeed = 18f });
            // Selva (variações)
            Add(new MonsterDef { name = "Planta Carnívora", drop = 10, zone = Zone.Jungle, lvMin = 24, lvMax = 28,
                model = MModel.Plant, color = C("3fa84a"), color2 = C("e8403a"), hp = 320f, dmg = 32f, speed = 1.2f, range = 3.2f,
                basic = MAttack.Bite, special = MSpecial.Volley, specialCd = 4f, scale = 1.3f, radius = 0.8f, knockResist = 0.9f, xpMult = 1.3f, packMin = 1, packMax = 2, attackRate = 1.4f, projSpeed = 14f });
            // Vulcão (variações)
            Add(new MonsterDef { name = "Diabrete de Fogo", drop = 8, zone = Zone.Volcano, lvMin = 26, lvMax = 30,
                model = MModel.Imp, color = C("a8241a"), color2 = C("5a1008"), fx = C("ffaa40"), hp = 260f, dmg = 34f, speed = 5.6f, range = 9f,
                basic = MAttack.Spit, special = MSpecial.Blink, specialCd = 4f, special2 = MSpecial.SporeRing, special2Cd = 8f, scale = 0.85f, radius = 0.45f, packMin = 2, packMax = 3, attackRate = 1.3f, projSpeed = 17f });
            Add(new MonsterDef { name = "Gosma de Magma", drop = 8, zone = Zone.Volcano, lvMin = 26, lvMax = 30,
                model = MModel.Blob, color = C("2a2228"), color2 = C("3a3340"), fx = C("ff8a4a"), hp = 200f, dmg = 60, speed = 5.0f, range = 1.6f,
                basic = MAttack.Bite, special = MSpecial.Explode, specialCd = 3f, scale = 1.0f, radius = 0.55f, packMin = 1, packMax = 3, attackRate = 1.6f });
            // Cristal (variação)
            Add(new MonsterDef { name = "Aranha de Cristal", drop = 9, zone = Zone.Crystal, lvMin = 28, lvMax = 32,
                model = MModel.Spider, color = C("a8dcff"), fx = C("c8f0ff"), hp = 340f, dmg = 38f, speed = 5.4f, range = 2f,
                basic = MAttack.Bite, special = MSpecial.Web, specialCd = 5f, special2 = MSpecial.Blink, special2Cd = 8f, scale = 1.2f, radius = 0.8f, packMin = 1, packMax = 2, attackRate = 1.3f });
            // Pirata (variação)
            Add(new MonsterDef { name = "Caranguejo Couraçado", drop = 11, zone = Zone.Pirate, lvMin = 30, lvMax = 35,
                model = MModel.Crab, color = C("d9452a"), fx = C("ff6a3a"), hp = 560f, dmg = 46f, speed = 3.8f, range = 2.6f,
                basic = MAttack.Smash, special = MSpecial.Charge, specialCd = 6f, special2 = MSpecial.Slam, special2Cd = 8f, scale = 1.4f, radius = 1f, knockResist = 0.7f, xpMult = 1.6f, packMin = 1, packMax = 2, attackRate = 1.8f });
            // ELITES de alto escalão
            Elite("Aranha da Mata", "Rainha Aranha", Zone.Forest, 1.8f);
            // Verme da Areia already has special2 Slam with a 9-second cooldown. The elite keeps
            // Slam but sets special2Cd to 7, and specialCd 6 becomes 4.8.
            Elite("Verme da Areia", "Devorador das Dunas", Zone.Desert, 1.6f);
            // knockResist is Max(0.5, 0.7), so the elite keeps the base's 0.7. Its xpMult becomes
            // 1.6 × 5 = 8.
            Elite("Caranguejo Couraçado", "Caranguejo Rei", Zone.Pirate, 1.4f);

            // o Abismo dos Mares: monstros exclusivos do OCEANO
            Add(new MonsterDef { name = "Tubarão Abissal", drop = 11, zone = Zone.Ocean, lvMin = 20, lvMax = 30,
                model = MModel.Shark, color = C("4a5670"), color2 = C("e8eef4"), fx = C("ff5555"), abyss = true,
                hp = 300, dmg = 30, speed = 6.4f, range = 2.4f, aggro = 14f, leash = 40f,
                basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 5f, scale = 1.15f, radius = 0.8f, knockResist = 0.4f, xpMult = 1.4f, packMin = 1, packMax = 2,
                attackRate = 1.3f
            });
            // abyss set, so Add puts it in Abyss only. Zone Ocean also makes AddDungeonElites skip
            // it.
            Add(new MonsterDef
            {
                name = "Peixe-Lanterna", drop = 9, zone = Zone.Ocean, lvMin = 20, lvMax = 30,
                model = MModel.Angler, color = C("2a1d44"), fx = C("8af0ff"), abyss = true, hp = 220, dmg = 24, speed = 3.8f, range = 9f,
                basic = MAttack.Spit, special = MSpecial.Volley, specialCd = 6f, scale = 1.0f, radius = 0.7f, xpMult = 1.2f, packMin = 1, packMax = 2,
                attackRate = 1.6f, projSpeed = 13f
            });
            Add(new MonsterDef
            {
                name = "Água-viva Elétrica", drop = 9, zone = Zone.Ocean, lvMin = 20, lvMax = 30,
                model = MModel.Jelly, color = C("7a5cc8"), fx = C("63e6ff"), abyss = true, hp = 160, dmg = 20, speed = 2.6f, range = 2.2f,
                basic = MAttack.Bite, special = MSpecial.SporeRing, specialCd = 6f, scale = 1.0f, radius = 0.7f, xpMult = 1.0f, packMin = 2, packMax = 3,
                attackRate = 1.8f, projSpeed = 10f
            });
            Add(new MonsterDef
            {
                name = "Enguia Trovejante", drop = 11, zone = Zone.Ocean, lvMin = 20, lvMax = 30,
                model = MModel.Eel, color = C("2a3a2a"), fx = C("ffe24a"), abyss = true, hp = 260, dmg = 27, speed = 5.4f, range = 2.4f,
                basic = MAttack.Bite, special = MSpecial.Strikes, specialCd = 8f, scale = 1.0f, radius = 0.6f, xpMult = 1.3f, packMin = 1, packMax = 2,
                attackRate = 1.4f
            });
            // Last plain abyss entry. The Megalodonte after it has both abyss and elite set, and
            // because Add tests abyss first it lands in Abyss, not eliteByZone.
            Add(new MonsterDef
            {
                name = "Caranguejo Abissal", drop = 11, zone = Zone.Ocean, lvMin = 20, lvMax = 30,
                model = MModel.Crab, color = C("3a2a4a"), color2 = C("8af0ff"), fx = C("63e6ff"), abyss = true, hp = 420, dmg = 32, speed = 3.6f, range = 2.6f,
                basic = MAttack.Smash, special = MSpecial.Charge, specialCd = 6f, special2 = MSpecial.Slam, special2Cd = 8f, scale = 1.3f, radius = 0.95f, knockResist = 0.7f, xpMult = 1.5f, packMin = 1, packMax = 1,
                attackRate = 1.8f
            });

            // ELITE DO ABISMO: o Megalodonte
            Add(new MonsterDef
            {
                name = "Megalodonte", drop = 11, zone = Zone.Ocean, lvMin = 22, lvMax = 32,
                model = MModel.Shark, color = C("3a4458"), color2 = C("d8dce4"), fx = C("ff4a4a"), abyss = true, elite = true,
                hp = 1500, dmg = 48, speed = 6.6f, range = 3.4f, aggro = 18f, leash = 50f,
                basic = MAttack.Bite, special = MSpecial.Charge, specialCd = 4f, special2 = MSpecial.Slam, special2Cd = 7f,
                scale = 2.2f, radius = 1.6f, knockResist = 0.8f, xpMult = 7f, packMin = 1, packMax = 1,
                attackRate = 1.4f
            });

            // Runs after every zone monster, giant and elite exists but before the raid and
            // dungeon steps. The raid monsters keep their written levels, and dungeon elites and
            // bosses copy the already-remapped levels of their bases.
            RemapLevels();
            // Runs before AddDungeonElites so the raid flag makes that step skip these entries
            // instead of deriving elites from them.
            AddRaidMonsters();
            AddDungeonElites();
        }

        /// <summary>
        /// Maps each level range linearly from its zone's OldMinLv..OldMaxLv band onto
        /// MinLv..MaxLv. With an old band of 10–14 and a new band of 20–28, scale is 8/4 = 2, so
        /// lvMin 11 becomes 20 + 1·2 = 22 and lvMax 14 becomes 28. Levels outside the old band
        /// extrapolate past the new one.
        /// </summary>
        static void RemapLevels()
        {
            foreach (var d in All)
            {
                int zi = (int)d.zone;
                // The zone enum value is used as the array index, and the bound check uses
                // MinLv.Length for all four arrays.
                if (zi < 0 || zi >= Zones.MinLv.Length || d.dummy) continue;
                int oldMin = Zones.OldMinLv[zi], oldMax = Zones.OldMaxLv[zi];
                int newMin = Zones.MinLv[zi], newMax = Zones.MaxLv[zi];
                // A zone whose OldMaxLv is zero or negative, or whose band is unchanged, keeps its
                // levels as written.
                if (oldMax <= 0 || (oldMin == newMin && oldMax == newMax)) continue;
                // Max(1, ...) keeps the divisor at least 1 when the old band is a single level, so
                // nothing is divided by zero.
                float scale = (float)(newMax - newMin) / Mathf.Max(1, oldMax - oldMin);
                d.lvMin = Mathf.RoundToInt(newMin + (d.lvMin - oldMin) * scale);
                // Clamping to lvMin keeps the range ordered after rounding, even for a fixed-level
                // boss whose two ends map to the same value.
                d.lvMax = Mathf.Max(d.lvMin, Mathf.RoundToInt(newMin + (d.lvMax - oldMin) * scale));
            }
        }

        // Cria um ELITE boss de um monstro base (referência pelo nome)
        static void Elite(string baseName, string name, Zone zone, float scaleMul = 1.55f)
        {
            // Takes the first definition whose name matches exactly. That can be any earlier
            // entry, elites included.
            MonsterDef b = null;
            foreach (var d in All) if (d.name == baseName) { b = d; break; }
            // With no base found it returns without adding, so a renamed base drops its elite and
            // changes every later id.
            if (b == null) return;
            // 5X HP, dano maior; aggro/leash levemente maiores tb
            Add(new MonsterDef
            {
                name = name, drop = b.drop, zone = zone, lvMin = b.lvMin + 2, lvMax = b.lvMax + 2,
                model = b.model, color = Color.Lerp(b.color, b.fx, 0.22f), color2 = b.color2,
                fx = Color.Lerp(b.fx, Color.white, 0.35f),
                hp = b.hp * 5f, dmg = b.dmg * 1.55f, speed = b.speed * 1.05f,
                aggro = b.aggro + 3f, leash = b.leash + 8f,
                range = b.range, basic = b.basic, special = b.special, specialCd = b.specialCd * 0.8f,
                special2 = b.special2 == MSpecial.None ? MSpecial.Slam : b.special2, special2Cd = 7f,
                scale = b.scale * scaleMul, radius = b.radius * scaleMul, knockResist = Mathf.Max(0.5f, b.knockResist),
                attackRate = b.attackRate * 0.9f, projSpeed = b.projSpeed * 1.1f, xpMult = b.xpMult * 5f,
                packMin = 1, packMax = 1, elite = true
            });
        }

        // Cria um GIGANTE boss derivado de um monstro base
        static void Giant(int baseIndex, string name, Zone zone, int level, float scaleMul, string baseName = null)
        {
            // The base is resolved before anything is built, so a missing base leaves All and
            // regionBoss untouched.
            MonsterDef b = null;
            // A given baseName wins over baseIndex. Otherwise the index must lie inside All, and
            // -1 with no name finds nothing.
            if (baseName != null) { foreach (var d in All) if (d.name == baseName) { b = d; break; } }
            else if (baseIndex >= 0 && baseIndex < All.Count) b = All[baseIndex];
            if (b == null) return;
            // The level is fixed to the given value. hp ×14, dmg ×1.7, range × scaleMul × 0.75,
            // knockResist 1, xpMult 16 and fixed aggro and leash turn an ordinary monster into a
            // zone boss. A base with no special gets Slam.
            var g = new MonsterDef
            {
                name = name, drop = b.drop, zone = zone, lvMin = level, lvMax = level,
                model = b.model, color = Color.Lerp(b.color, Color.black, 0.18f), color2 = b.color2,
                fx = b.fx,
                hp = b.hp * 14f, dmg = b.dmg * 1.7f, speed = b.speed * 1.05f,
                range = b.range * scaleMul * 0.75f, aggro = 26f, leash = 48f,
                basic = b.basic, special = b.special == MSpecial.None ? MSpecial.Slam : b.special, specialCd = 8f,
                special2 = MSpecial.Slam, special2Cd = 13f,
                scale = b.scale * scaleMul, radius = b.radius * scaleMul, knockResist = 1f, xpMult = 16f,
                attackRate = b.attackRate, projSpeed = b.projSpeed * 1.2f,
                boss = true, giant = true
            };
            // Appends directly instead of through Add so it can record the zone boss. The boss
            // flag would keep it out of the pools either way.
            g.id = All.Count; All.Add(g);
            // The giant becomes the zone's region boss, and later the source of its dungeon boss.
            regionBoss[zone] = g.id;
        }
        /// <summary>
        /// -1 when the zone has no giant, including zones whose giant base was not found.
        /// </summary>
        public static int RegionBoss(Zone z) { return regionBoss.TryGetValue(z, out var v) ? v : -1; }

        /// <summary>
        /// The single entry point for most definitions: it assigns the id, appends to All, then
        /// files the definition by the first matching flag.
        /// </summary>
        static void Add(MonsterDef d)
        {
            d.id = All.Count;
            All.Add(d);
            // raid is tested first, so raid-flagged elites and bosses never reach any pool.
            if (d.raid) return;
            // abyss is tested before boss and elite, so an abyss elite goes to Abyss alone.
            if (d.abyss) { Abyss.Add(d); return; }
            if (d.boss) return;
            if (d.elite)
            {
                // Creates the zone's elite list on first use, then appends to it.
                if (!eliteByZone.TryGetValue(d.zone, out var el)) eliteByZone[d.zone] = el = new List<MonsterDef>(); el.Add(d); return;
            }
            // Only plain monsters reach here.
            if (!byZone.TryGetValue(d.zone, out var l)) byZone[d.zone] = l = new List<MonsterDef>(); l.Add(d);
        }
        /// <summary>
        /// An unknown zone falls back to the Meadow pool rather than null. It returns the shared
        /// list, so changes made by a caller alter spawning for everyone.
        /// </summary>
        public static List<MonsterDef> ForZone(Zone z) { return byZone.TryGetValue(z, out var l) ? l : byZone[Zone.Meadow]; }
        /// <summary>
        /// Clamps instead of throwing: Get(-5) returns All[0] and an id past the end returns the
        /// last definition.
        /// </summary>
        public static MonsterDef Get(int id) { return All[Mathf.Clamp(id, 0, All.Count - 1)]; }
        /// <summary>
        /// Rounds (12 + 9·level) × xpMult. At level 10 with xpMult 1.8 that is 102 × 1.8 = 183.6,
        /// so 184.
        /// </summary>
        public static int Xp(MonsterDef d, int level) { return Mathf.RoundToInt((12 + 9 * level) * d.xpMult); }
        /// <summary>
        /// Rounds (2 + 1.5·level) × Max(1, 0.6·xpMult), then adds r.Next(0, 4), which is 0 to 3.
        /// Level 10 with xpMult 1 gives 17 to 20. Raijorn at level 25 gives 39.5 × 48 = 1896, plus
        /// 0 to 3.
        /// </summary>
        public static int Gold(MonsterDef d, int level, System.Random r) { return Mathf.RoundToInt((2 + level * 1.5f) * Mathf.Max(1, d.xpMult * 0.6f)) + r.Next(0, 4); }
        /// <summary>
        /// Base definition id to the id of its dungeon elite, filled by AddDungeonElites.
        /// </summary>
        static readonly Dictionary<int, int> eliteOf = new Dictionary<int, int>();
        /// <summary>
        /// Returns the base id itself when no elite was derived, so callers always get a valid
        /// definition.
        /// </summary>
        public static int DungeonElite(int baseId)
        {
            return eliteOf.TryGetValue(baseId, out var v) ? v : baseId;
        }
        /// <summary>
        /// Zone to dungeon boss id, one for each region boss.
        /// </summary>
        static readonly Dictionary<Zone, int> dungeonBossOf = new Dictionary<Zone, int>();
        /// <summary>
        /// -1 when the zone has no region boss.
        /// </summary>
        public static int DungeonBoss(Zone z)
        {
            return dungeonBossOf.TryGetValue(z, out var v) ? v : -1;
        }

        /// <summary>
        /// Derives a dungeon elite for each plain zone monster and a dungeon boss for each region
        /// giant. Every result is raid-flagged, so Add keeps it out of all pools and it is reached
        /// only through these two maps.
        /// </summary>
        static void AddDungeonElites()
        {
            // Walks a copy because Add appends to All inside the loop, and changing a List while a
            // foreach walks it throws.
            foreach (var b in new List<MonsterDef>(All))
            {
                // Skips bosses, raid entries, earlier elites, abyss and sea monsters, the dummy,
                // and the Ocean and Sky zones.
                if (b.boss || b.raid || b.abyss || b.elite || b.dummy || b.sea || b.zone==Zone.Ocean || b.zone==Zone.Sky) continue;
                // Slime Verde gives hp 42 × 3.2 = 134.4, dmg 6 × 1.4 = 8.4, scale and radius ×1.25
                // and xpMult ×3, with levels copied unchanged. A base without special2 gets Slam
                // with a 9-second cooldown.
                var e = new MonsterDef{
                    name = b.name + " Elite", drop = b.drop, zone = b.zone, lvMin = b.lvMin, lvMax = b.lvMax,
                    model = b.model, color = Color.Lerp(b.color,b.fx,0.18f), color2 = b.color2, fx = Color.Lerp(b.fx,Color.white,0.3f),
                    hp = b.hp * 3.2f, dmg = b.dmg * 1.4f, speed = b.speed * 1.05f, aggro = b.aggro + 3f, leash = b.leash + 10f,
                    range = b.range, basic = b.basic, special = b.special, specialCd = b.specialCd * 0.85f,
                    special2 = b.special2 == MSpecial.None ? MSpecial.Slam : b.special2, special2Cd = b.special2 == MSpecial.None ? 9f : b.special2Cd,
                    scale = b.scale * 1.25f, radius = b.radius * 1.25f, knockResist = Mathf.Max(0.4f,b.knockResist),
                    attackRate = b.attackRate * 0.92f, projSpeed = b.projSpeed, xpMult = b.xpMult * 3f,
                    packMin=1, packMax=1, elite=true, raid=true, dungeonElite=true
                };
                // Maps the base id to the new one for DungeonElite.
                Add(e); eliteOf[b.id] = e.id;
            }
            // Iterates a copy of regionBoss, one pass per zone that has a giant.
            foreach (var kv in new List<KeyValuePair<Zone,int>>(regionBoss))
            {
                // The stored value is a giant id, so it indexes All directly.
                var b = All[kv.Value];
                // Keeps the giant's name, hp and dmg and shrinks scale and radius to 0.85. xpMult
                // is ×1.5 and cooldowns are shortened. A name lookup would still find the giant
                // first, since it was added earlier.
                var db = new MonsterDef{
                    name = b.name, drop = b.drop, zone = b.zone, lvMin=b.lvMin, lvMax=b.lvMax,
                    model=b.model, color=Color.Lerp(b.color,b.fx,0.12f), color2=b.color2, fx=Color.Lerp(b.fx,Color.white,0.2f),
                    hp=b.hp, dmg=b.dmg, speed=b.speed, range=b.range, aggro=30f, leash=90f,
                    basic=b.basic, special=b.special, specialCd=b.specialCd*0.8f, special2=b.special2, special2Cd=b.special2Cd*0.75f,
                    scale=b.scale*0.85f, radius=b.radius*0.85f, knockResist=1f, xpMult=b.xpMult*1.5f,
                    attackRate=b.attackRate*0.9f, projSpeed=b.projSpeed, packMin=1,packMax=1, raid=true, dungeonBoss=true
                };
                // Records the dungeon boss for DungeonBoss.
                Add(db); dungeonBossOf[kv.Key]=db.id;
            }
        }

        /// <summary>
        /// Adds the crypt raid roster and stores each id in its static field. All entries are set
        /// to the Ruins zone and added after RemapLevels, so their levels stay as written.
        /// </summary>
        static void AddRaidMonsters()
        {
            // Sets raid and zone before Add, so Add returns right after appending and the entry
            // joins no pool. It returns the definition so each caller can read the new id.
            MonsterDef Raid(MonsterDef d){ d.raid = true; d.zone = Zone.Ruins; Add(d); return d; }
            // The zone left out of this initializer does not matter, because Raid overwrites it
            // with Ruins.
            CryptGuardId = Raid(new MonsterDef{ name="Sentinela da Cripta", drop=6, lvMin=19, lvMax=21, model=MModel.CryptBones,
                color=C("e6dfca"), fx=C("7affc8"), hp=300, dmg=24, speed=4.3f, range=2.2f, aggro=14f,
                basic=MAttack.Slash, special=MSpecial.Charge, specialCd=7f, scale=1.05f, radius=0.5f, knockResist=0.3f, xpMult=1.4f, attackRate=1.5f }).id;
            CryptArcherId = Raid(new MonsterDef{ name="Arqueiro Ossudo", drop=6, lvMin=19, lvMax=21, model=MModel.CryptArcher,
                fx=C("c07aff"), hp=190, dmg=22, speed=4.0f, range=12f, aggro=16f,
                basic=MAttack.Spit, special=MSpecial.Volley, specialCd=6f, scale=1.0f, radius=0.45f, xpMult=1.3f, attackRate=1.6f, projSpeed=21f }).id;
            GhoulId = Raid(new MonsterDef{ name="Carniçal", drop=4, lvMin=19, lvMax=21, model=MModel.Ghoul,
                hp=220, dmg=20, speed=6.2f, range=1.9f, aggro=15f,
                basic=MAttack.Bite, special=MSpecial.Leap, specialCd=5f, scale=1.0f, radius=0.5f, xpMult=1.3f, attackRate=1.1f }).id;
            RotterId = Raid(new MonsterDef{ name="Zumbi Pútrido", drop=4, lvMin=19, lvMax=21, model=MModel.Rotter,
                color2=C("c8bfa0"), fx=C("8aff3a"), hp=420, dmg=26, speed=2.8f, range=2.0f,
                basic=MAttack.Smash, special=MSpecial.SporeRing, specialCd=8f, special2=MSpecial.Explode, special2Cd=16f, scale=1.1f, radius=0.6f, knockResist=0.4f, xpMult=1.5f, attackRate=1.9f, projSpeed=10f }).id;
            // Fixed level 21. Its knockResist 0.85 and xpMult 6 set it above the other crypt
            // monsters.
            AbominationId = Raid(new MonsterDef{ name="Abominação Costurada", drop=4, lvMin=21, lvMax=21, model=MModel.Abomination,
                color=C("c9a89a"), color2=C("2c2a2a"), fx=C("8aff3a"), hp=1400, dmg=36, speed=3.4f, range=2.8f, aggro=15f,
                basic=MAttack.Smash, special=MSpecial.Charge, specialCd=8f, special2=MSpecial.Slam, special2Cd=10f, scale=1.35f, radius=0.95f, knockResist=0.85f, xpMult=6f, attackRate=2f }).id;
            WraithId = Raid(new MonsterDef{ name="Espectro Lamentoso", drop=6, lvMin=19, lvMax=21, model=MModel.Wraith,
                color=C("1c2433"), color2=C("a37be7"), fx=C("8affc0"), hp=260, dmg=25, speed=4.8f, range=11f, aggro=16f,
                basic=MAttack.Spit, special=MSpecial.Blink, specialCd=7f, special2=MSpecial.Volley, special2Cd=9f, scale=1.05f, radius=0.5f, xpMult=1.5f, attackRate=1.5f, projSpeed=16f }).id;
            // Has leash set like the other crypt bosses but not boss. Its raid flag already keeps
            // it out of the pools.
            BoneWardenId = Raid(new MonsterDef{ name="Carcereiro dos Ossos", drop=6, lvMin=22, lvMax=22, model=MModel.CryptBones,
                color=C("f2f2ea"), fx=C("63e6ff"), hp=3200, dmg=40, speed=4.0f, range=2.6f, aggro=20f, leash=50f,
                basic=MAttack.Smash, special=MSpecial.Slam, specialCd=9f, special2=MSpecial.Charge, special2Cd=8f, scale=2.2f, radius=1.2f, knockResist=1f, xpMult=14f, attackRate=1.8f }).id;
            AbominationBossId = Raid(new MonsterDef{ name="Gorgoth, a Carne Costurada", drop=4, lvMin=22, lvMax=22, model=MModel.Abomination,
                color=C("b89080"), color2=C("2c2a2a"), fx=C("aaff3a"), hp=3600, dmg=44, speed=3.6f, range=3.0f, aggro=20f, leash=50f,
                basic=MAttack.Smash, special=MSpecial.Charge, specialCd=7f, special2=MSpecial.SporeRing, special2Cd=9f, scale=2f, radius=1.4f, knockResist=1f, xpMult=15f, attackRate=2f, projSpeed=11f }).id;
            WailQueenId = Raid(new MonsterDef{ name="Rainha dos Lamentos", drop=6, lvMin=22, lvMax=22, model=MModel.Wraith,
                color=C("201a33"), color2=C("a37be7"), fx=C("c07aff"), hp=3000, dmg=40, speed=4.6f, range=12f, aggro=22f, leash=50f,
                basic=MAttack.Spit, special=MSpecial.Blink, specialCd=6f, special2=MSpecial.SporeRing, special2Cd=8f, scale=2f, radius=1f, knockResist=1f, xpMult=14f, attackRate=1.4f, projSpeed=17f }).id;
            // The only raid entry with boss set. Raid still returns early in Add, so the flag
            // changes nothing in filing here.
            NecroId = Raid(new MonsterDef{ name="Morthak, o Necromante", drop=7, lvMin=23, lvMax=23, model=MModel.Necromancer,
                color=C("2b1d5a"), color2=C("c9a24a"), fx=C("8affc0"), hp=14000, dmg=52, speed=3.6f, range=2.8f, aggro=40f, leash=90f,
                basic=MAttack.Slash, special=MSpecial.Summon, specialCd=18f, special2=MSpecial.Reap, special2Cd=9f, scale=2.2f, radius=1.3f, knockResist=1f, xpMult=120f, attackRate=1.6f, projSpeed=16f, boss=true }).id;
        }
    }
}
