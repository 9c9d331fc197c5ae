/*
 * Holds the per-instance state of the WorldMode MonoBehaviour as field declarations only, with no
 * methods. Most collections are readonly and are created once with the object, so their contents
 * change but the references never do. Many scalars start at negative, NaN or minimum values, and
 * several arrays start empty, so their starting state differs from an ordinary default. Entities
 * from outside are tracked in dictionaries keyed by uint ids, and per-character effects in
 * dictionaries keyed by Fighter instances.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Each readonly list here is allocated when the component is created, so any code can Add,
        /// Remove or Clear it but can never swap it for another list or set it to null.
        /// </summary>
        private readonly List<Critter> critters = new List<Critter>();
        private readonly List<Flock> flocks = new List<Flock>();
        private readonly List<Transform> flyBooks = new List<Transform>();
        /// <summary>
        /// flyBooks, flyBookPivots and flyBookCovers are three separate lists, and nothing in these
        /// declarations keeps their counts or orders matched.
        /// </summary>
        private readonly List<Vector2> flyBookPivots = new List<Vector2>();
        private readonly List<Transform[]> flyBookCovers = new List<Transform[]>();
        private readonly List<Glyph> glyphs = new List<Glyph>();
        /// <summary>
        /// The array has a fixed length of four and starts with every slot at 0f. An index outside
        /// 0–3 throws IndexOutOfRangeException.
        /// </summary>
        private readonly float[] buffCd = new float[4];
        private float temperature = 21f;
        /// <summary>
        /// temperature and tempShown both start at 21f, so the two values agree before either one
        /// is changed.
        /// </summary>
        private float tempShown = 21f;
        private float collHeight = 800f;
        /// <summary>
        /// collLooksGender and collLooksAt start at -99 and -999f rather than at the zero default.
        /// </summary>
        private int collLooksGender = -99;
        private float collLooksAt = -999f;
        private readonly List<Fighter> gladiators = new List<Fighter>();
        private int betTeam = -1;
        private float coloEndTimer = -1f;
        /// <summary>
        /// remotePets and remotePetKey are two dictionaries with the same key type, uint. Adding or
        /// removing an id in one does not touch the other.
        /// </summary>
        private readonly Dictionary<uint, PetFollower> remotePets = new Dictionary<uint, PetFollower>();
        private readonly Dictionary<uint, int> remotePetKey = new Dictionary<uint, int>();
        /// <summary>
        /// Starts at int.MinValue, the lowest value an int can hold.
        /// </summary>
        private int compPreviewKey = int.MinValue;
        private readonly Dictionary<uint, RemoteBoat> remoteBoats = new Dictionary<uint, RemoteBoat>();
        /// <summary>
        /// Each value is an unnamed (uint, int, float) tuple, so its parts are read as Item1, Item2
        /// and Item3.
        /// </summary>
        private readonly Dictionary<uint, (uint, int, float)> seatClaims = new Dictionary<uint, (uint, int, float)>();
        private float air = 1f;
        private readonly List<Transform> godRays = new List<Transform>();
        private readonly List<Material> godMats = new List<Material>();
        /// <summary>
        /// beds, bedQueue, lootedBed and coastCache all use long keys. The HashSet ignores a second
        /// Add of a key it already holds, and the Dictionary indexer overwrites an existing entry.
        /// </summary>
        private readonly Dictionary<long, BedChunk> beds = new Dictionary<long, BedChunk>();
        private readonly List<long> bedQueue = new List<long>();
        private readonly HashSet<long> lootedBed = new HashSet<long>();
        private readonly Dictionary<long, float> coastCache = new Dictionary<long, float>();
        private readonly List<UnderFish> under = new List<UnderFish>();
        private readonly List<Fighter> abyss = new List<Fighter>();
        private int dungeonIndex = -1;
        private float dungeonFloorY = -260f;
        private readonly List<Fighter> dungeonMonsters = new List<Fighter>();
        private readonly List<Interactable> dungeonInteract = new List<Interactable>();
        private int pendingRealm = -1;
        private readonly List<SoldierSlot> soldierSlots = new List<SoldierSlot>();
        private readonly List<Vector3> cathFountains = new List<Vector3>();
        private readonly List<Vector4> cathBeams = new List<Vector4>();
        private float rollT = -1f;
        private float rollDir = 1f;
        /// <summary>
        /// Keyed by Fighter instances. The dictionary keeps each entry and its reference until the
        /// entry is removed, even if the Fighter's GameObject is destroyed.
        /// </summary>
        private readonly Dictionary<Fighter, Vector3> stepLast = new Dictionary<Fighter, Vector3>();
        private readonly Dictionary<Fighter, float> stepNext = new Dictionary<Fighter, float>();
        private int forgeMat = 13;
        private string forgeName = "";
        private bool forgeDirty = true;
        private int runeElement = 1;
        private int runeFuseSel = -1;
        private readonly List<uint> partyIds = new List<uint>();
        private readonly Dictionary<uint, string> partyNames = new Dictionary<uint, string>();
        private readonly Dictionary<string, int> onlineWho = new Dictionary<string, int>();
        private string friendText = "";
        private string guildInviteText = "";
        private string gName = "";
        private string gTag = "";
        private int gColA = 2;
        private int gColB = 11;
        private string guildMsg = "";
        private readonly List<LotView> lotViews = new List<LotView>();
        private readonly List<Vector3> skyLots = new List<Vector3>();
        private int buildCat = 1;
        private int ghostKind = -999;
        private float toastAt = -99f;
        private Color toastCol = Color.white;
        private int hudLastLevel = -1;
        private float hpShown = -1f;
        private float hpChip = -1f;
        private float hpLastHurt = -99f;
        private float xpShown = -1f;
        private int xpLastLevel = -1;
        private float bossChip = 1f;
        private int invSel = -1;
        private int socketTarget = -1;
        private readonly List<GroundLoot> groundLoot = new List<GroundLoot>();
        private float mapMpp = 4f;
        private float mapTargetMpp = 4f;
        private int mapSelected = -1;
        private float skyZoom = 1f;
        private float skyTargetZoom = 1f;
        private float orZoom = 1f;
        private float orTargetZoom = 1f;
        /// <summary>
        /// A Stack, so Pop returns the most recently pushed MapView first. Popping an empty stack
        /// throws InvalidOperationException.
        /// </summary>
        private readonly Stack<MapView> mapHistory = new Stack<MapView>();
        private readonly HashSet<int> openedChestSet = new HashSet<int>();
        /// <summary>
        /// Starts at -1 even though openedChestSet starts with a Count of 0, so the two differ
        /// until this field is assigned.
        /// </summary>
        private int openedChestCount = -1;
        private float mementoT = -1f;
        /// <summary>
        /// Starts as a zero-length array rather than null, so reading Length or looping over it
        /// works before the first assignment instead of throwing NullReferenceException.
        /// </summary>
        private GameObject[] veinObjs = new GameObject[0];
        private Interactable[] veinInter = new Interactable[0];
        private readonly HashSet<int> builtVeins = new HashSet<int>();
        private readonly List<int> veinNear = new List<int>();
        private readonly List<int> veinDrop = new List<int>();
        private readonly Dictionary<uint, Fighter> ownedMobs = new Dictionary<uint, Fighter>();
        private readonly Dictionary<uint, HashSet<uint>> mobContrib = new Dictionary<uint, HashSet<uint>>();
        private readonly Dictionary<uint, MobPuppet> mobPuppets = new Dictionary<uint, MobPuppet>();
        private readonly List<int> claimList = new List<int>();
        private readonly List<int> claimNear = new List<int>();
        private readonly Dictionary<uint, int> spotOfMob = new Dictionary<uint, int>();
        private readonly List<Vector3> relevantNear = new List<Vector3>();
        /// <summary>
        /// Public readonly, so other classes can change the list's contents but cannot replace the
        /// list.
        /// </summary>
        public readonly List<Fighter> fighters = new List<Fighter>();
        private float saveTimer = 30f;
        /// <summary>
        /// Starts as a cast of the number 255 to Zone. C# allows any value of the underlying type
        /// in an enum, whether or not a named member matches it.
        /// </summary>
        private Zone curZone = (Zone)255;
        private readonly List<Interactable> interactables = new List<Interactable>();
        private readonly List<Renderer> shrineCrystals = new List<Renderer>();
        private readonly List<ShrineBeam> shrineBeams = new List<ShrineBeam>();
        /// <summary>
        /// chestLids, chestObjs and chestInter each start as an empty array. Because they are not
        /// readonly, they can later be replaced by arrays of any length.
        /// </summary>
        private Transform[] chestLids = new Transform[0];
        private GameObject[] chestObjs = new GameObject[0];
        private Interactable[] chestInter = new Interactable[0];
        private readonly HashSet<int> builtChests = new HashSet<int>();
        private readonly List<int> chestNear = new List<int>();
        private readonly List<int> chestDrop = new List<int>();
        /// <summary>
        /// Fully qualified because only UnityEngine is imported, so a plain Random would resolve to
        /// UnityEngine.Random. This instance has its own sequence, separate from Unity's global
        /// generator.
        /// </summary>
        private readonly System.Random rng = new System.Random();
        private float pitch3D = 13f;
        private readonly List<int> nearSpots = new List<int>();
        private readonly HashSet<int> liveSpots = new HashSet<int>();
        private readonly List<int> liveTmp = new List<int>();
        public readonly List<Npc> npcs = new List<Npc>();
        private float mountCastT = -1f;
        private readonly List<NightLight> nightLights = new List<NightLight>();
        private readonly List<NightLight> nightNear = new List<NightLight>();
        private readonly HashSet<NightLight> nightNearSet = new HashSet<NightLight>();
        private readonly HashSet<NightLight> nightLit = new HashSet<NightLight>();
        private readonly List<NightLight> nightKeep = new List<NightLight>();
        /// <summary>
        /// waveWetX and waveWetZ start as NaN. Every ==, &lt; or &gt; comparison with NaN is false,
        /// and even NaN == NaN is false, so a test against these values fails until they are
        /// assigned.
        /// </summary>
        private float waveWetX = float.NaN;
        private float waveWetZ = float.NaN;
        private readonly List<Swimmer> sea = new List<Swimmer>();
        private readonly List<FloatTreasure> treasures = new List<FloatTreasure>();
        private float treasureTimer = 40f;
        private float treeZoom = 0.5f;
        private float treeTargetZoom = 0.5f;
        private int loadoutWeaponTab = -1;
        private readonly Dictionary<uint, bool> remotePvp = new Dictionary<uint, bool>();
        private readonly Dictionary<Fighter, bool> pkRingState = new Dictionary<Fighter, bool>();
        private readonly Dictionary<string, GameObject> duelFlags = new Dictionary<string, GameObject>();
        private readonly Dictionary<uint, Interactable> remoteInter = new Dictionary<uint, Interactable>();
        private readonly List<int> tradeMine = new List<int>();
        private string tradeGoldText = "0";
        /// <summary>
        /// Unlike tradeMine, this list is not readonly, so the whole list can be replaced rather
        /// than only edited.
        /// </summary>
        private List<Item> tradeTheirs = new List<Item>();
        private readonly List<RaidRoom> raidRooms = new List<RaidRoom>();
        private readonly List<Fighter> raidSummons = new List<Fighter>();
        private readonly List<RaidRoom> linkFrom = new List<RaidRoom>();
        private readonly Dictionary<uint, Tomb> tombs = new Dictionary<uint, Tomb>();
        /// <summary>
        /// Top speed of the current ship; BuildSailboat and BuildGalleon set it.
        /// </summary>
        private float boatMax = 46f;
        /// <summary>
        /// shipHalfLen, shipHalfW, shipSink, shipTurn and helmLocal start with fixed values and are
        /// not readonly, so any of them can be reassigned later.
        /// </summary>
        private float shipHalfLen = 4.4f;
        private float shipHalfW = 1.8f;
        private float shipSink = 0.55f;
        private float shipTurn = 28f;
        private Vector3 helmLocal = new Vector3(0f, 1.32f, -1f);
        private float unstuckT = -99f;
        private readonly List<SeaBoss> seaBosses = new List<SeaBoss>();
        private readonly List<SeaEvt> seaEvts = new List<SeaEvt>();
        private readonly List<Fighter> seaTmp = new List<Fighter>();
        private readonly List<SurfaceCritter> surf = new List<SurfaceCritter>();
        /// <summary>
        /// shipSunkUntil, seaSpotOk, seaSpot and seaSpotYaw each have a fixed length of two. Their
        /// zero defaults are 0f, false and Vector3.zero.
        /// </summary>
        private readonly float[] shipSunkUntil = new float[2];
        private float shipLastHurt = -99f;
        private float shipBarUntil = -99f;
        private float shipChip = 1f;
        private readonly bool[] seaSpotOk = new bool[2];
        private readonly Vector3[] seaSpot = new Vector3[2];
        private readonly float[] seaSpotYaw = new float[2];
        private float wardrobeDist = -1f;
        private readonly List<WorldGen.Box> skyBoxes = new List<WorldGen.Box>();
        private readonly List<WorldGen.Box> skyDeco = new List<WorldGen.Box>();
        /// <summary>
        /// A list of lists. The outer list starts empty, and each inner list is a separate object
        /// that has to be created before it is added.
        /// </summary>
        private readonly List<List<WorldGen.Box>> canopyLists = new List<List<WorldGen.Box>>();
        private readonly List<MeshRenderer> canopies = new List<MeshRenderer>();
        private readonly List<Seat> seats = new List<Seat>();
        public readonly List<Citizen> citizens = new List<Citizen>();
        private readonly List<Vector3> navNodes = new List<Vector3>();
        /// <summary>
        /// Stores Vector2 and float pairs in a List rather than a Dictionary, so the same Vector2
        /// can appear more than once.
        /// </summary>
        private readonly List<KeyValuePair<Vector2, float>> reserved = new List<KeyValuePair<Vector2, float>>();
        public readonly List<TavernInfo> taverns = new List<TavernInfo>();
        private readonly List<KeyValuePair<Vector3, Vector3>> tavernSpots = new List<KeyValuePair<Vector3, Vector3>>();
        private readonly List<float> tavernYaw = new List<float>();
        private readonly List<Transform> serpentSegs = new List<Transform>();
        private readonly Dictionary<int, Material> skyMats = new Dictionary<int, Material>();
        private readonly List<SpriteRenderer> planetSprites = new List<SpriteRenderer>();
        private float skyFadeLast = -1f;
        private readonly List<Comet> comets = new List<Comet>();
        private float cometTimer = 8f;
        /// <summary>
        /// Public and readonly like fighters, npcs, citizens, taverns and buffs, so other classes
        /// can change its contents but cannot replace it.
        /// </summary>
        public readonly List<ChatLine> chat = new List<ChatLine>();
        private string chatText = "";
        private int emote = -1;
        public readonly List<Buff> buffs = new List<Buff>();
        private float chatClosedAt = -9f;
        private readonly Dictionary<uint, RemoteStatus> remoteStatus = new Dictionary<uint, RemoteStatus>();
        private int starterPick = -1;
        private readonly List<FoodSpot> foods = new List<FoodSpot>();
        private readonly List<Ripple> ripples = new List<Ripple>();
        /// <summary>
        /// wetNext, wetLast and wetIn are all keyed by Fighter but are separate collections, so
        /// removing a Fighter from one does not remove it from the others.
        /// </summary>
        private readonly Dictionary<Fighter, float> wetNext = new Dictionary<Fighter, float>();
        private readonly Dictionary<Fighter, Vector3> wetLast = new Dictionary<Fighter, Vector3>();
        private readonly HashSet<Fighter> wetIn = new HashSet<Fighter>();
        /// <summary>
        /// Keyed by Transform. An entry stays until it is removed, even after the Transform's
        /// object is destroyed.
        /// </summary>
        private readonly Dictionary<Transform, WakeTrail> wakes = new Dictionary<Transform, WakeTrail>();
        private readonly List<WindStreak> windStreaks = new List<WindStreak>();
        /// <summary>
        /// Each value is a List of Transforms keyed by another Transform. The inner lists start out
        /// absent until an entry is added for that key.
        /// </summary>
        private readonly Dictionary<Transform, List<Transform>> sailStrips = new Dictionary<Transform, List<Transform>>();
    }
}
