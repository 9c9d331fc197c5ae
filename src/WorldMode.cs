/*
 * Drives cosmetic wildlife around the player. UpdateAmbientLife runs each frame with the player
 * position, creates the container on demand and, about once a second, calls ManageAmbient, which
 * culls far critters and refills each kind toward a cap that depends on zone and night. Between
 * passes it steers every flock's shared center and heading and ticks each critter according to its
 * kind. Birds find their flock through an index into the flocks list, so a flock slot is reused
 * only once no live bird points at it. AmbientGround and AmbientSpot give height and spawn queries
 * that also work on the flat sky disc, where there is no terrain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Environmental ambience: bird flocks, the odd gliding eagle, ground animals and butterflies.
    /// Ambient critters are purely cosmetic. They follow the player, despawn beyond
    /// 95m horizontally or 60m vertically, and are capped per zone.
    /// </summary>
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Created on demand by UpdateAmbientLife and destroyed with all its children by
        /// ClearAmbient. CritterPivot parents every new critter here, so it must exist before any
        /// spawn call.
        /// </summary>
        private Transform ambientRoot;   // container for all ambient critters
        /// <summary>
        /// Counts down by frame time and is reset to 1 second when it reaches zero, so culling and
        /// spawning run about once a second rather than every frame.
        /// </summary>
        private float ambientTimer;                 // periodic despawn + refill pass
        private float airFxT;
        private const int AscMax = 30;
        private const int AscStatCap = 10;
        private const int AscWeaponGold = 15000;
        private const int SwordArtGold = 20000;
        private Transform towerBook;
        private Transform towerCrystal;
        private float towerFxT;
        private Transform bookCoverL;
        private Transform bookCoverR;
        private Transform bookHolder;
        private float bookOpen;
        private float glyphSpawn;
        private Sprite[] glyphSprites;
        private GUIStyle tipStyle;
        private Action pendingTip;
        private float climateTimer;
        private float coldNear;
        private float swampNear;
        private float heatNear;
        private float breathTimer;
        private Vector2 collScroll;
        private List<int>[] collLooks;
        private int coloMode;
        private int betAmount;
        private int duelDifficulty;
        private float crowdTimer;
        private bool duelLost;
        private PetFollower myPet;
        private MountRig myMount;
        private bool showCompanions;
        private bool petNameFocused;
        private int compTab;
        private int compSel;
        private Transform compStage;
        private Transform compHolder;
        private Camera compCam;
        private RenderTexture compRT;
        private int swordPrevModel;
        private int swordPrevGlow;
        private int swordPrevAura;
        private const byte BBoat = 36;
        private const byte BRide = 37;
        private const byte BSong = 38;
        private int mySeat;
        private uint rideOwner;
        private float boatNetT;
        private float rideNetT;
        private bool boatWasShared;
        public bool diving;
        private float airHurtT;
        private float diveBubbleT;
        private float diveSpawnT;
        private float diveEnterT;
        private const float AirSeconds = 90f;
        private GameObject oceanPlane;
        private bool oceanSearched;
        private Transform diveRoot;
        private Light diveLight;
        private Vector3 godCenter;
        /// <summary>
        /// BedN cells of BedCell units each give 24 × 2 = 48, which matches BedSize.
        /// </summary>
        private const float BedSize = 48f;
        private const float BedCell = 2f;
        private const int BedN = 24;
        private float bedStreamT;
        private float underScan;
        public bool inDungeon;
        public const float DungeonY = -260f;
        private const float DeepStep = 90f;
        /// <summary>
        /// With Cell at 2, a run of 192 cells covers 384 units.
        /// </summary>
        private const int GridN = 192;
        private const float Cell = 2f;
        private const float RockH = 8f;
        private Transform dungeonRoot;
        private Zone dungeonZone;
        private int dungeonDepth;
        private Vector3 dungeonStart;
        private Vector3 dungeonExitReturn;
        private Fighter dungeonBoss;
        private int bossPhase;
        private int dungeonBossLvl;
        private bool bossAnnounced;
        private List<MonsterDef> dungeonBossDefs;
        private bool dungeonCleared;
        private bool dungeonChestOpen;
        private Texture2D dungeonMap;
        private Vector3 dungeonBossRoom;
        private bool[] dFloor;
        private uint dungeonOwner;
        private Vector3 dungeonOrigin;
        private const byte SDungeonCall = 73;
        private bool pendingBySea;
        private bool arriveBySea;
        private float realmAskCd;
        private float factionTimer;
        private const byte SPropose = 52;
        private const byte SWedAccept = 53;
        private const byte SWedDecline = 54;
        private const byte SFamInvite = 55;
        private const byte SFamAccept = 56;
        private const byte SFamSync = 57;
        private const byte SFamLeave = 58;
        private const int FamilyMax = 8;
        private uint proposalFrom;
        private const float CathGarden = 58f;
        private float cathFxT;
        private Vector3 cathSunPos;
        private GameObject cathSunRoot;
        private Light[] cathLights;
        private Vector3 kOrigin;
        private const float BoostCd = 7f;
        private const float BoostTime = 3.2f;
        private const float EvadeCd = 2.5f;
        private const float RollTime = 0.7f;
        private const float SeaGrace = 2.5f;
        private float evadeCd;
        private float boostCd;
        private float boostT;
        private float evadeSpdT;
        private float seaT;
        private float flyBank;
        private float flyPitch;
        private Vector3 lastFacing;
        private Transform stableRoot;
        private SwordRig mySword;
        private float stepClean;
        private bool showForge;
        private bool showRuneTable;
        private int forgeType;
        private int[,] forgeGrid;
        private bool forgePainting;
        private bool forgeErasing;
        private Transform forgePreviewRoot;
        private Transform forgePreviewHolder;
        private Camera forgeCam;
        private RenderTexture forgeRT;
        private const byte SFriendReq = 40;
        private const byte SFriendAccept = 41;
        private const byte SWhisper = 42;
        private const byte SPartyInvite = 43;
        private const byte SPartyAccept = 44;
        private const byte SPartyDecline = 45;
        private const byte SPartyState = 46;
        private const byte SPartyLeave = 47;
        private const byte SPartyDisband = 48;
        private const byte SPartyXp = 49;
        private const byte SPartyChat = 50;
        private const byte SSupport = 51;
        public const int GuildCost = 1000;
        private GuildInfo myGuild;
        private uint partyLeader;
        private float whoTimer;
        private bool showSocial;
        private int socialTab;
        private int gEmblem;
        private float guildMsgUntil;
        private Vector2 onlineScroll;
        private List<CosmeticEntry> hatEntries;
        private const int LotPrice = 5000;
        private const int SkyLotPrice = 9000;
        private const float HouseFloorY = 0.34f;
        private LotView buildLot;
        private int buildSel;
        private float buildRot;
        private Transform buildGhost;
        private bool ghostOk;
        private Vector3 buildLocal;
        private Material ghostMatOk;
        private Material ghostMatBad;
        private Rect buildUi;
        private int buildEnterFrame;
        private Dictionary<Transform, List<WorldGen.Box>> buildRec;
        private GUIStyle wrap;
        private GUIStyle wrapSmall;
        private string toastTitle;
        private string toastSub;
        private float hudLevelPop;
        private float hpHealGlow;
        private float hpHitFlash;
        private float xpGlow;
        private Fighter bossChipOf;
        private const float EmblemSize = 110f;
        private GUIStyle chatField;
        private GUIStyle bubbleStyle;
        private GUIStyle chatLine;
        private GUIStyle chatShadow;
        private int invTab;
        private Vector2 invScroll;
        private GUIStyle descStyle;
        private int equipSlotSel;
        private static Material[] beamMats;
        private float lootFullMsg;
        private const byte BLoot = 64;
        private uint lootSeq;
        private bool mapCompact;
        private Vector2 mapCenter;
        private Vector2 mapTargetCenter;
        private bool mapDragging;
        private bool mapDragMoved;
        private Vector2 mapDragLast;
        private float mapListScroll;
        private bool mapSkyView;
        private Vector2 skyCenter;
        private Vector2 skyTargetCenter;
        private bool skyDragging;
        private Vector2 skyDragLast;
        private bool mapOtherRealm;
        private bool orDragging;
        private bool orDragMoved;
        private Vector2 orCenter;
        private Vector2 orTargetCenter;
        private Vector2 orDragLast;
        private List<MapRegion> mapRegions;
        private Texture2D instBoundsOf;
        private Rect instBounds;
        private const float MementoCast = 3f;
        private const float MementoCooldown = 300f;
        private float mementoHp;
        private float mementoFx;
        private bool mining;
        private const float VeinRegrow = 300f;
        private const byte BVein = 4;
        private const byte SMobHit = 30;
        private const byte SMobAttack = 31;
        private const byte SMobKill = 32;
        private const byte BMobs = 2;
        private const byte BSpotTimer = 3;
        private const byte BTelegraph = 34;
        private const byte BMobWarn = 35;
        private uint mobCounter;
        private float claimTimer;
        private float mobSendTimer;
        public static WorldMode I;
        public bool running;
        public bool loading;
        private float loadProgress;
        public Fighter player;
        public WorldGen gen;
        private Transform root;
        private Camera cam;
        public Action<bool> onExit;
        private bool showTree;
        private bool showMap;
        private bool menuOpen;
        private bool showControls;
        private Dialog dialog;
        private bool dead;
        private float deadTimer;
        private float potionCd;
        private float spawnTimer;
        private float visTimer;
        private Interactable nearest;
        private Fighter boss;
        private bool bossEngaged;
        private bool boatCam;
        private float boatCamOffset;
        private float isoPitchOfs;
        private bool wasInSky;
        private const float LairRSafe = 38f;
        private float musicTimer;
        private float duelInviteUntil;
        private const float MountCast = 1.6f;
        private float mountCastHp;
        private float mountCastFx;
        private static Sprite haloSprite;
        private static Material haloMat;
        private float nightCheck;
        private float lightSweep;
        private static Material poolMat;
        private Light playerFill;
        private GameObject waveObj;
        private Mesh waveMesh;
        private Vector3[] waveVerts;
        private byte[] waveWet;
        private Color32[] waveCols;
        private const int WaveN = 90;
        private const float WaveCell = 2f;
        private Material waveMat;
        private Transform seaRoot;
        private float seaCheck;
        private float netStateTimer;
        private float netAppTimer;
        private byte[] lastApp;
        private Vector3 netLastPos;
        private Vector2 treePan;
        private Vector2 treeTargetPan;
        private bool treeDrag;
        private bool treeDragMoved;
        private Vector2 treeDragLast;
        private int buffSlotSel;
        private float pkFxT;
        private static Texture2D pkTex;
        private uint cardId;
        private Vector2 cardMouse;
        private bool cardAtMouse;
        private float cardOpenAt;
        private Rect cardRect;
        private const byte SDuelInvite = 1;
        private const byte SDuelAccept = 2;
        private const byte SDuelDecline = 3;
        private const byte SDuelEnd = 4;
        private const byte STradeInvite = 10;
        private const byte STradeAccept = 11;
        private const byte STradeDecline = 12;
        private const byte STradeOffer = 13;
        private const byte STradeLock = 14;
        private const byte STradeCancel = 15;
        private const byte BDuelFlag = 1;
        public uint duelWith;
        private Vector3 duelCenter;
        private float duelStart;
        private Transform duelMark;
        private bool showTrade;
        private uint tradeWith;
        private int tradeGold;
        private int tradeTheirGold;
        private bool tradeLockMine;
        private bool tradeLockTheirs;
        public bool inRaid;
        public const float RaidY = -720f;
        private const int RN = 360;
        private const int RSlot = 40;
        private const float RWallH = 7.5f;
        public const int RaidLevel = 20;
        private uint raidOwner;
        private Vector3 raidOrigin;
        private Vector3 raidBossHall;
        private bool[] rFloor;
        private byte[] rWing;
        private Texture2D raidMap;
        private bool raidCleared;
        private bool raidChestOpen;
        private bool raidBossSpawned;
        private Fighter raidBoss;
        private float raidCheckTimer;
        private int raidPhaseShown;
        private const byte BTomb = 63;
        private const byte SRevive = 72;
        private const float ReviveWait = 600f;
        private Tomb myTomb;
        private bool canBeRevived;
        private float tombResend;
        private float reviveT;
        private uint revivingId;
        private Transform boat;
        private Transform boatSail;
        private Transform boatWheel;
        private Transform[] extraSails;
        public bool onBoat;
        private float boatSpeed;
        private float boatYaw;
        private float wakeTimer;
        private float landTimer;
        private Vector3 lastLandPos;
        private float lastBoatSpeed;
        private float boatAccelPitch;
        private float boatHeel;
        private float lastBowH;
        private float slamCd;
        private float cannonCd;
        private Interactable boatInteract;
        private const int GalleonPrice = 20000;
        private bool wasSwimming;
        private float swimFx;
        private float farMsgT;
        private float seaSpin;
        private Vector3 seaPull;
        private const float KrakenSink = 8f;
        private const float SinkDepth = 9f;
        private Transform surfRoot;
        private float surfScan;
        public const int ShipSlots = 4;
        private float shipScanT;
        private bool boatSinking;
        private Interactable seaSummonIt;
        private string shipWarn;
        private float shipWarnUntil;
        public const int ShipLookN = 6;
        private int[] buildLook;
        private bool showShipyard;
        private int yardType;
        private int[] yardPending;
        private Vector3 yardPos;
        private bool showWardrobe;
        private int wardrobeTab;
        private Vector2 shopScroll;
        private bool hatShop;
        private float wardrobeYaw;
        private bool wardrobeDrag;
        private bool wardrobeLocked;
        private Vector3 wardrobeFacing;
        /// <summary>
        /// AmbientGround returns this height as the ground whenever inSky is set, so sky flocks and
        /// spawn spots are measured from y = 170.
        /// </summary>
        public const float SkyY = 170f;
        /// <summary>
        /// AmbientSpot keeps sky candidates at least 8 units inside this radius. A candidate 370
        /// units from the vertical axis through the origin is rejected, because the limit is 365.
        /// </summary>
        public const float SkyRadius = 373f;
        public const float SkyInner = 118f;
        public const float ColoArena = 14.5f;
        private const int SkyMapSize = 768;
        public bool inSky;
        private Transform skyRoot;
        public Texture2D skyMinimap;
        private List<WorldGen.Box> canopyTarget;
        private List<int>[] navEdges;
        private System.Random srng;
        private Transform skyCrystal;
        private Vector3 fountainTop;
        private float fountainTimer;
        private TavernInfo curTavern;
        private float portalFxT;
        private float celestialT;
        public Vector3 portalPos;
        private float barrierFx;
        private Transform skyDecor;
        private Transform serpentRoot;
        private Transform serpentWingL;
        private Transform serpentWingR;
        private Shader skyObjShader;
        private const float SerpentR = 330f;
        private Material planetMat;
        public bool chatOpen;
        private int chatOpenFrame;
        public string playerBubble;
        public float playerBubbleUntil;
        private Seat sittingSeat;
        private int sitFrame;
        private float emoteTime;
        private bool consuming;
        private bool showInv;
        private const byte BStatus = 61;
        private const byte SInspectReq = 70;
        private const byte SInspectData = 71;
        private float statusTimer;
        private InspectData inspect;
        private Vector2 inspectScroll;
        private const byte BFx = 62;
        private float fxSendTimer;
        private const float StageH = 1.8f;
        private Npc stageIdol;
        private bool showStarter;
        private float starterPickT;
        private static float starterMaxHp;
        private static float starterMinRange;
        private static float starterMaxRange;
        private bool showStorage;
        private Vector2 storageScrollL;
        private Vector2 storageScrollR;
        private float[] rippleH;
        private const float RippleSpeed = 3.6f;
        private float wetScan;
        private static Material wakeMat;
        private const float WakeLife = 7f;
        private float windSpawnT;

        /// <summary>
        /// In the update switch, Bird goes to TickBird and Butterfly to TickButterfly, while Rabbit
        /// and Deer both fall through to TickGround. ManageAmbient counts any critter that is not a
        /// bird, rabbit or deer as a butterfly.
        /// </summary>
        private enum CritterKind { Bird, Butterfly, Rabbit, Deer }

        /// <summary>
        /// One live ambient animal. The fields are shared by all kinds, and each tick method reads
        /// only those its kind uses. An entry whose t has been destroyed is removed by the next
        /// update loop or cull pass.
        /// </summary>
        private class Critter
        {
            public CritterKind kind;
            public Transform t;        // root pivot, its origin sits on the ground
            public Transform body;     // bob/roll child
            public Transform[] parts;  // bird: wing pivots
            /// <summary>
            /// TickBird destroys any bird whose index falls outside the flocks list.
            /// </summary>
            public int flock = -1;     // index into `flocks`, -1 = ground animal
            /// <summary>
            /// A random value, 0 to 10 for birds, added inside the sine terms so birds of one flock
            /// don't wobble and flap in step.
            /// </summary>
            public float phase;
            public Vector3 offset;     // bird: offset from the flock center
            /// <summary>
            /// For birds, vel is eased each frame toward 1.6 times the gap to the goal point and
            /// then integrated into the position.
            /// </summary>
            public Vector3 vel, target;
            public float timer, speed;
            /// <summary>
            /// Birds from SpawnFlock keep the default 0 and use the fast flap. ManageAmbient counts
            /// style 1 birds to hold eagles below 2.
            /// </summary>
            public int style;          // bird: 1 = gliding eagle
        }

        /// <summary>
        /// SpawnFlock overwrites an unused entry in place instead of removing entries, which keeps
        /// the indexes held by other birds valid.
        /// </summary>
        private class Flock // shared heading + center, followers ease toward it
        {
            public Vector3 center;
            public Vector3 dir;
            public float height;  // target fly height above ground, per flock
            /// <summary>
            /// Clamped to ±0.5 and multiplied by 40 degrees, so a flock's heading turns at most 20
            /// degrees per second.
            /// </summary>
            public float turn;    // slowly drifting turn rate
        }

        /// <summary>
        /// Ground queries must work in the sky too — the sky disc is a flat plane at
        /// y=170 with no terrain, so without this flocks and critters can't find a
        /// valid spawn spot and simply never appear.
        /// </summary>
        private float AmbientGround(float x, float z)
        {
            // The sky check runs before the gen check, so sky queries return the disc height even
            // when gen is null.
            if (inSky) return SkyY;
            if (gen == null) return 0f;
            return gen.Ground(x, z);
        }

        /// <summary>
        /// Destroying the root takes every critter object with it. Both lists are then cleared so
        /// no entry keeps a destroyed transform, and the next UpdateAmbientLife call outside a
        /// dungeon rebuilds the root.
        /// </summary>
        private void ClearAmbient()
        {
            if (ambientRoot != null) Destroy(ambientRoot.gameObject);
            ambientRoot = null;
            critters.Clear(); flocks.Clear();
        }

        private void UpdateAmbientLife(Vector3 pp)
        {
            // No ambient life in dungeons or before the world is generated.
            if (inDungeon || gen == null)
            {
                // Clears only while critters remain, so on later frames inside a dungeon this is
                // just a count check.
                if (critters.Count > 0) ClearAmbient();
                return;
            }
            // Rebuilt here after ClearAmbient or on the first call, before ManageAmbient can spawn
            // anything under it.
            if (ambientRoot == null) ambientRoot = new GameObject("AmbientLife").transform;
            ambientTimer -= Time.deltaTime;
            // The timer starts at its default of 0, so the very first call runs a spawn pass at
            // once.
            if (ambientTimer <= 0f) { ambientTimer = 1f; ManageAmbient(pp); }

            float dt = Time.deltaTime, time = Time.time;

            // ---- flocks: gentle shared wander, each bird eases around its center ----
            for (int gi = 0; gi < flocks.Count; gi++)
            {
                Flock fl = flocks[gi];
                // The turn rate does a random walk, drifting by up to ±0.4 per second and then
                // clamped. For example, at turn 0.5 the heading rotates 0.5 × 40 = 20 degrees per
                // second.
                fl.turn += UnityEngine.Random.Range(-0.4f, 0.4f) * dt;   // drifting, wandering heading
                fl.turn = Mathf.Clamp(fl.turn, -0.5f, 0.5f);
                fl.dir = Quaternion.Euler(0f, fl.turn * 40f * dt, 0f) * fl.dir;
                // Turn back toward the player if it wanders too far — but ease in, not snap.
                Vector3 toP = new Vector3(pp.x - fl.center.x, 0f, pp.z - fl.center.z);
                // More than 45 units from the player on the ground plane, the heading is slerped
                // toward the player at rate 0.6 per second, so the flock curves back over a few
                // seconds. Normalizing keeps the 7 units per second on the next line exact.
                if (toP.magnitude > 45f) fl.dir = Vector3.Slerp(fl.dir, toP.normalized, dt * 0.6f).normalized;
                fl.center += fl.dir * 7f * dt;
                float g = AmbientGround(fl.center.x, fl.center.z);
                // Only the height follows the terrain. The center closes half its gap per second
                // toward ground plus this flock's height, so a flock crossing a ridge rises
                // smoothly instead of jumping.
                fl.center.y = Mathf.Lerp(fl.center.y, g + fl.height, dt * 0.5f);   // ease toward this flock's height
            }

            // Runs backward so RemoveAt doesn't skip the next entry. Entries whose transform is
            // gone, destroyed by a cull or by TickBird, are dropped here.
            for (int i = critters.Count - 1; i >= 0; i--)
            {
                Critter c = critters[i];
                if (c.t == null) { critters.RemoveAt(i); continue; }
                switch (c.kind)
                {
                    case CritterKind.Bird: TickBird(c, time, dt); break;
                    case CritterKind.Butterfly: TickButterfly(c, time, dt); break;
                    default: TickGround(c, pp, time, dt); break;
                }
            }
        }

        /// <summary>
        /// Despawns ambient life that's drifted out of range, then spawns more until it's back
        /// at the species' per-zone cap. Deliberately dumb — it just counts what's currently
        /// alive and tops it up, rather than tracking any spawn state of its own.
        /// </summary>
        private void ManageAmbient(Vector3 pp)
        {
            // Runs backward for the same reason as the update loop. Entries with a missing
            // transform fall straight through to RemoveAt.
            for (int i = critters.Count - 1; i >= 0; i--)
            {
                Critter c = critters[i];
                if (c.t != null)
                {
                    // Cull anything too far away horizontally or vertically.
                    Vector3 d = Combat.Flat(c.t.position - pp);
                    // Both limits must hold to keep a critter. A bird 90 units away on the ground
                    // plane but 70 units above the player fails the height test and is removed.
                    if (d.magnitude <= 95f && Mathf.Abs(c.t.position.y - pp.y) <= 60f) continue;
                }
                if (c.t != null) Destroy(c.t.gameObject);
                critters.RemoveAt(i);
            }

            // When the player is in no zone, the Hub caps apply.
            Zone z = curZone == Zone.None ? Zone.Hub : curZone;
            // These two flags sort zones into three groups for the caps below: the fewBirds zones,
            // the fewBees zones, and every other zone, including Ocean.
            bool fewBirds = z == Zone.Hub || z == Zone.Sky || z == Zone.Meadow;
            bool fewBees = z == Zone.Forest || z == Zone.Jungle || z == Zone.Swamp || z == Zone.Ice || z == Zone.Desert || z == Zone.Crystal;

            // With no Background instance, the pass treats the time as full day (night 0).
            float night = Background.I != null ? Background.I.Night : 0f;
            int birds = 0, rabbits = 0, deer = 0, butterflies = 0;
            foreach (Critter c in critters)
            {
                if (c.kind == CritterKind.Bird) birds++;
                else if (c.kind == CritterKind.Rabbit) rabbits++;
                else if (c.kind == CritterKind.Deer) deer++;
                else butterflies++;
            }

            // Both named groups get a bird cap of 14 and all other zones get 4, and any night
            // value above 0.6 multiplies the cap down to 0. For example, Forest by day with 10
            // birds allows a flock of min(6, 14 − 10) = 4.
            int birdCap = (fewBirds ? 14 : (fewBees ? 14 : 4)) * (night > 0.6f ? 0 : 1);
            // Ocean never gets flocks. Each pass adds at most one flock of up to 6 birds, so a
            // large cap fills over several passes.
            if (birds < birdCap && z != Zone.Ocean) SpawnFlock(pp, z, Mathf.Min(6, birdCap - birds));

            // Occasionally a gliding eagle over open land, never in the sky or at night.
            int eagles = 0; foreach (Critter c in critters) if (c.kind == CritterKind.Bird && c.style == 1) eagles++;
            // Eagles also count toward the bird total above. By day in one of these zones, Ocean
            // included, with fewer than 2 eagles, each pass has a 30 percent chance to add one.
            if (!inSky && night < 0.5f && eagles < 2
                && (z == Zone.Meadow || z == Zone.Forest || z == Zone.Jungle || z == Zone.Swamp || z == Zone.Ocean || z == Zone.Ice)
                && UnityEngine.Random.value < 0.30f)
                SpawnEagle(pp, z);

            // Ground critters don't live in the sky.
            if (inSky) return;
            // Rabbits: 7 in the fewBirds zones, 3 in Forest, none elsewhere. Deer: 3 in Meadow and
            // Forest, 1 in Hub, none elsewhere. Butterflies: 12 in Jungle, 14 in Swamp and Forest,
            // and in the fewBirds zones 8 by day, rising to 12 once night reaches 0.5.
            int rabbitCap = fewBirds ? 7 : (z == Zone.Forest ? 3 : 0);
            int deerCap = z == Zone.Meadow || z == Zone.Forest ? 3 : (z == Zone.Hub ? 1 : 0);
            int butterflyCap = z == Zone.Jungle ? 12 : (z == Zone.Swamp || z == Zone.Forest ? 14 : (fewBirds ? (night < 0.5f ? 8 : 12) : 0));
            // At most one of each ground kind is added per pass, so a cap of 7 rabbits takes at
            // least 7 passes to fill.
            if (rabbits < rabbitCap) SpawnGround(pp, CritterKind.Rabbit, z);
            if (deer < deerCap) SpawnGround(pp, CritterKind.Deer, z);
            if (butterflies < butterflyCap) SpawnButterfly(pp);
        }

        /// <summary>
        /// Picks a ground spot between <paramref name="minD"/> and <paramref name="maxD"/> away from <paramref name="pp"/>,
        /// avoiding water, the ocean and cliffs. In the sky it only keeps the spot on the disc.
        /// </summary>
        private bool AmbientSpot(Vector3 pp, float minD, float maxD, out Vector3 at)
        {
            // Makes up to 8 random tries. If every one fails, the method returns false with at set
            // to zero, and SpawnFlock skips that pass.
            for (int tries = 0; tries < 8; tries++)
            {
                float a = UnityEngine.Random.value * Mathf.PI * 2f;
                // The angle is uniform around the player and the radius is uniform between minD
                // and maxD, so candidates fall on a ring. SpawnFlock asks for a ring from 30 to 60
                // units.
                float r = UnityEngine.Random.Range(minD, maxD);
                Vector3 cand = pp + new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r);
                // The sky has no water/cliff under it and lives 170 above the origin — the
                // generic spawn filters must not apply there.
                if (!inSky && (gen.IsWater(cand.x, cand.z) || gen.ZoneAt(cand.x, cand.z) == Zone.Ocean)) continue;
                // Keeps an 8 unit margin inside the disc edge. Distance is measured from the
                // vertical axis through the origin, not from the player.
                if (inSky && new Vector2(cand.x, cand.z).magnitude > SkyRadius - 8f) continue;
                // The height is filled in only after the water test. In the sky every candidate
                // sits at SkyY, so the cliff test below is skipped there.
                cand.y = AmbientGround(cand.x, cand.z);
                if (!inSky && Mathf.Abs(cand.y - pp.y) > 10f) continue;   // skip cliff descents/jumps
                at = cand;
                return true;
            }
            at = Vector3.zero;
            return false;
        }

        /// <summary>Pivot under ambientRoot at a given spawn point — all critter species share this setup.</summary>
        private Transform CritterPivot(Vector3 at, string name)
        {
            GameObject go = new GameObject(name);
            // Parenting without keeping the world position and then setting the world position
            // places the pivot exactly at the spawn point, whatever the root's transform is.
            go.transform.SetParent(ambientRoot, false);
            go.transform.position = at;
            return go.transform;
        }

        /// <summary>
        /// Builds n voxel birds that share one new Flock above a spot 30 to 60 units from the
        /// player. Nothing spawns when AmbientSpot finds no spot.
        /// </summary>
        private void SpawnFlock(Vector3 pp, Zone z, int n)
        {
            if (!AmbientSpot(pp, 30f, 60f, out Vector3 at)) return;
            Flock fl = new Flock();
            fl.center = at + Vector3.up * 16f;   // high overhead — off in the distance, not brushing the player
            fl.dir = Quaternion.Euler(0f, UnityEngine.Random.value * 360f, 0f) * Vector3.forward;
            // The center starts 16 units above the ground. UpdateAmbientLife then eases it toward
            // the ground plus this height of 12 to 22 units.
            fl.height = UnityEngine.Random.Range(12f, 22f);   // a band above the ground
            // Reuses the first flock index that no live bird points to, and appends a new entry
            // only when every index is in use. For example, with flocks 0 and 1 and only flock 1's
            // birds alive, the new flock takes index 0.
            int slot = -1;
            for (int fi = 0; fi < flocks.Count && slot < 0; fi++)
            {
                bool inUse = false;
                foreach (Critter c in critters) if (c.flock == fi && c.t != null) { inUse = true; break; }
                if (!inUse) slot = fi;
            }
            if (slot >= 0) flocks[slot] = fl;
            else { flocks.Add(fl); slot = flocks.Count - 1; }

            // The color is chosen by checks made in order: Ice, Swamp, Desert, then the sky,
            // otherwise a coin flip between two tones. Every bird in this flock shares it.
            Color col = z == Zone.Ice ? VoxelFactory.Hex("f4f6fa")
                : z == Zone.Swamp ? VoxelFactory.Hex("2a2a33")
                : z == Zone.Desert ? VoxelFactory.Hex("9a6a4a")
                : inSky ? VoxelFactory.Hex("ffffff")
                : (UnityEngine.Random.value < 0.5f ? VoxelFactory.Hex("5a6a8a") : VoxelFactory.Hex("8a5a3a"));
            // Each bird is a main cube on a Body pivot with smaller cubes in front and behind,
            // plus one wing pivot on each side.
            for (int i = 0; i < n; i++)
            {
                Transform t = CritterPivot(fl.center, "Bird");
                Transform body = VoxelFactory.Pivot(t, Vector3.zero, "Body");
                VoxelFactory.Cube(body, Vector3.zero, new Vector3(0.22f, 0.2f, 0.5f), col, false, false, false, "v");
                VoxelFactory.Cube(body, new Vector3(0f, 0.08f, 0.3f), new Vector3(0.16f, 0.16f, 0.16f), col, false, false, false, "v");
                VoxelFactory.Cube(body, new Vector3(0f, 0.06f, 0.42f), new Vector3(0.06f, 0.05f, 0.1f), VoxelFactory.Hex("ffb84a"), false, false, false, "v");
                VoxelFactory.Cube(body, new Vector3(0f, 0.02f, -0.32f), new Vector3(0.2f, 0.04f, 0.18f), Color.Lerp(col, Color.black, 0.2f), false, false, false, "v");
                Transform wl = VoxelFactory.Pivot(body, new Vector3(-0.1f, 0.05f, 0.02f), "WingL");
                // Each wing cube is 0.6 wide and offset 0.3 outward from its pivot, so it spans
                // from the pivot out to 0.6 and rotates about its inner edge.
                VoxelFactory.Cube(wl, new Vector3(-0.3f, 0f, 0f), new Vector3(0.6f, 0.04f, 0.3f), Color.Lerp(col, Color.white, 0.15f), false, false, false, "v");
                Transform wr = VoxelFactory.Pivot(body, new Vector3(0.1f, 0.05f, 0.02f), "WingR");
                VoxelFactory.Cube(wr, new Vector3(0.3f, 0f, 0f), new Vector3(0.6f, 0.04f, 0.3f), Color.Lerp(col, Color.white, 0.15f), false, false, false, "v");
                // parts lists the left wing first and then the right, which matches the indexes
                // TickBird rotates. offset spreads birds up to 4 units around the center on the
                // ground plane and 1.5 units up or down.
                critters.Add(new Critter
                {
                    kind = CritterKind.Bird, t = t, body = body, parts = new[] { wl, wr }, flock = slot,
                    phase = UnityEngine.Random.value * 10f,
                    offset = new Vector3(UnityEngine.Random.Range(-4f, 4f), UnityEngine.Random.Range(-1.5f, 1.5f), UnityEngine.Random.Range(-4f, 4f)),
                });
            }
        }

        /// <summary>
        /// Moves one bird toward its flock center plus its own offset and a slow wobble, turns it
        /// toward its travel direction, and then flaps its wings.
        /// </summary>
        private void TickBird(Critter c, float t, float dt)
        {
            if (c.flock < 0 || c.flock >= flocks.Count) { Destroy(c.t.gameObject); return; }
            // The wobble reaches ±1.5 units across and ±0.6 units up and down, at different
            // frequencies, so each bird traces a slow loop around its slot.
            Vector3 flyTo = flocks[c.flock].center + c.offset + new Vector3(
                Mathf.Sin(t * 0.7f + c.phase) * 1.5f, Mathf.Sin(t * 1.3f + c.phase) * 0.6f, Mathf.Cos(t * 0.6f + c.phase) * 1.5f);
            Vector3 toTarget = flyTo - c.t.position;
            // A damped follow that closes the velocity gap at rate 2 per second. A bird 5 units
            // behind its goal aims for 8 units per second and slows as it closes in.
            c.vel = Vector3.Lerp(c.vel, toTarget * 1.6f, dt * 2f);
            c.t.position += c.vel * dt;
            // Skipping near-zero velocity avoids feeding LookRotation a near-zero direction, so a
            // hovering bird keeps its last facing.
            if (c.vel.sqrMagnitude > 0.2f) c.t.rotation = Quaternion.Slerp(c.t.rotation, Quaternion.LookRotation(c.vel), dt * 4f);   // turns gently toward travel dir

            // For eagles, the slow sine minus 0.6 is positive only near its peaks, peaking at 0.4,
            // so 22 × 0.4 × 2.5 gives a brief flap of up to 22 degrees around a steady 4 degree
            // droop. Other birds flap at 14 radians per second up to 45 degrees, scaled between 50
            // and 100 percent by a slow beat.
            float flap = c.style == 1
                // Gliding raptor: a slow wing droop on long arcs, the odd slow flap between.
                ? Mathf.Sin(t * 5f + c.phase) * 22f * Mathf.Max(0f, Mathf.Sin(t * 0.25f + c.phase) - 0.6f) * 2.5f + 4f
                : Mathf.Sin(t * 14f + c.phase) * 45f * (0.5f + 0.5f * Mathf.Abs(Mathf.Sin(t * 0.4f + c.phase)));
            // The two wings get opposite Z rotations, so they rise and fall together as a mirrored
            // pair.
            c.parts[0].localRotation = Quaternion.Euler(0f, 0f, flap);
            c.parts[1].localRotation = Quaternion.Euler(0f, 0f, -flap);
        }
    }
}
