using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    // The world's life cycle: entering a realm (generation, building, the player), realm travel,
    // clearing a realm, leaving the world; spawn points and the guards that keep the player in it.
    public partial class WorldMode : MonoBehaviour
    {
        // Realm 1 (Valhar) keeps its shrines from WorldGen's ShrineBase 64 up, so the last shrine
        // of a save also tells in which realm it was left.
        const int ValharShrineBase = 64;
        Vector3 lastSpot;
        bool hasLastSpot;
        float waterGuardT;

        /// <summary>The realm a save was left in: its last shrine belongs to Valhar, or not.</summary>
        public static int RealmOfSave(int lastShrine) => lastShrine >= ValharShrineBase ? 1 : 0;

        /// <summary>Where the player arrives in the sky city: the plaza south of the fountain.</summary>
        Vector3 SkySpawn => new Vector3(0.5f, SkyY, -20f);

        /// <summary>Enters the world of the current save slot (WorldSave.Slot).</summary>
        public void Begin()
        {
            I = this;
            StartCoroutine(EnterRealm(RealmOfSave(Save.lastShrine)));
        }

        IEnumerator EnterRealm(int realm)
        {
            loading = true; running = false; loadProgress = 0f;
            cam = Camera.main;
            root = new GameObject(realm == 0 ? "Midgard" : "Valhar").transform;
            root.SetParent(transform, false);
            gen = new WorldGen(realm);
            IEnumerator job = gen.GenerateRoutine(root);
            while (job.MoveNext())
            {
                loadProgress = gen.Progress * 0.9f;
                yield return job.Current;
            }
            loadProgress = 0.9f;
            yield return null;
            BuildRealm();
            loadProgress = 1f;
            if (realm == 1 && RealmOfSave(Save.lastShrine) == 0) Save.lastShrine = gen.ShrineBase;
            if (realm == 0 && RealmOfSave(Save.lastShrine) == 1) Save.lastShrine = -1;
            Vector3 spawn = ArrivalSpot(realm, arriveBySea, Save.lastShrine - gen.ShrineBase);
            inSky = realm == 0 && !arriveBySea && (Save.lastShrine < 0 || Save.lastShrine - gen.ShrineBase >= gen.shrines.Length);
            if (inSky) spawn = SkySpawn + Vector3.up * 0.2f;
            arriveBySea = false;
            SpawnPlayer(spawn);
            if (skyRoot != null) SetSkyVisible(inSky);
            gen.Stream(spawn, 190f, 64);
            gen.UpdateVisibility(spawn, inSky ? 1f : 190f);
            gen.UpdateLocalMap(spawn);
            curZone = (Zone)255;
            LoadCamMode();
            loading = false; running = true;
            RefreshMusic();
            CheckStarter();
            WorldSave.Save();
        }

        /// <summary>
        /// Where a realm is entered: by sea at its first dock, in Valhar at the faction capital or
        /// the port, in Midgard at the last shrine (the caller sends the player to the sky city when
        /// there is none).
        /// </summary>
        Vector3 ArrivalSpot(int realm, bool bySea, int shrine)
        {
            if (bySea && gen.docks.Count > 0) return SafeSpot(gen.docks[0].land + Vector3.up * 0.2f);
            if (realm == 1) return RealmSpawn();
            if (shrine >= 0 && shrine < gen.shrines.Length) return SafeSpot(gen.shrines[shrine] + new Vector3(0f, 0.6f, -3.5f));
            return SkySpawn;
        }

        // Everything of a realm that is not terrain: shrines, the sky city (Midgard), lots, docks and
        // boat, the faction life (Valhar).
        void BuildRealm()
        {
            BuildShrines();
            if (gen.realm == 0)
            {
                BuildSky();
                BuildCathedralSun();
            }
            BuildLots();
            BuildLowerRealmLife();
            if (gen.realm == 1) BuildFactionLife();
        }

        /// <summary>Valhar's spawn: the capital of the player's faction, or the port without one.</summary>
        Vector3 RealmSpawn()
        {
            Vector2 c = Save.faction >= 1 && Save.faction <= 3
                ? WorldGen.Capitals[Save.faction - 1]
                : WorldGen.ValharPort + new Vector2(12f, 0f);
            return SafeSpot(new Vector3(c.x, 0f, c.y));
        }

        /// <summary>The nearest walkable cell to p (spiral search), standing on its ground.</summary>
        Vector3 SafeSpot(Vector3 p)
        {
            int x0 = Mathf.FloorToInt(p.x), z0 = Mathf.FloorToInt(p.z);
            for (int r = 0; r <= 24; r++)
                for (int dx = -r; dx <= r; dx++)
                    for (int dz = -r; dz <= r; dz++)
                    {
                        if (Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dz)) != r) continue;
                        int x = x0 + dx, z = z0 + dz;
                        if (!gen.Walkable(x, z)) continue;
                        return new Vector3(x + 0.5f, gen.Height(x, z) + 0.1f, z + 0.5f);
                    }
            return new Vector3(p.x, gen.Ground(p.x, p.z) + 0.1f, p.z);
        }

        /// <summary>Creates the local player at spawn with the save's look, weapon and stats.</summary>
        void SpawnPlayer(Vector3 spawn)
        {
            var go = new GameObject("Jogador");
            go.transform.SetParent(root, true);
            go.transform.position = spawn;
            player = go.AddComponent<Fighter>();
            player.Init(Save.charName, PlayerTeam, Gui.Accent, Save.look, Save.weapon, new KeyboardBrain());
            player.isLocal = true;
            player.facing = Vector3.forward;
            fighters.Add(player);
            ApplyStats(true);
            RefreshEquipment();
            lastSpot = spawn; hasLastSpot = true;
            dead = false;
            if (CameraRig.I != null)
            {
                CameraRig.I.follow = player.transform;
                CameraRig.I.SnapTo(spawn + Vector3.up, CameraRig.I.followDist);
            }
        }

        /// <summary>
        /// Level and permanent stats of the save on the player: damage grows 10% a level and hp
        /// 15% (as a monster's); the tree, the celestial points, the equipped item's bonus and
        /// runes add to hp and to the fighter's lasting stats, with the world's timed buffs; heal
        /// fills the bar, else the fraction of hp is kept.
        /// </summary>
        void ApplyStats(bool heal)
        {
            if (player == null) return;
            float frac = player.maxHp > 0f ? player.hp / player.maxHp : 1f;
            player.level = Save.level;
            // Damage and life grow with the level as a monster's do (Fighter.InitMonster).
            player.damageMult = 1f + 0.1f * (Save.level - 1);
            Item eq = EquippedItem;
            float Bonus(PStat s)
            {
                float v = TreeStat(s, Save.passives, Save.weapon);
                int slot = System.Array.IndexOf(BranchStat, s);
                if (slot >= 0 && Save.ascSpent != null && slot < Save.ascSpent.Length) v += AscStatVal[slot] * Save.ascSpent[slot];
                if (eq == null) return v;
                if (eq.stat == s) v += eq.value;
                foreach (Item r in eq.runes) if (r.stat == s) v += r.value;
                return v;
            }
            // Each fighter stat takes the bonus of the same name and the world's buff of that name
            // (the Xp buff is GainXp's).
            foreach (Fighter.BuffStat b in System.Enum.GetValues(typeof(Fighter.BuffStat)))
                player.baseStat[(int)b] = Bonus((PStat)System.Enum.Parse(typeof(PStat), b.ToString()))
                    + (System.Enum.TryParse(b.ToString(), out BuffKind k) ? BuffVal(k) : 0f);
            float baseHp = player.weapon != null ? player.weapon.MaxHp : 100f;
            player.maxHp = baseHp * (1f + 0.15f * (Save.level - 1) + Bonus(PStat.Hp));
            player.hp = heal ? player.maxHp : Mathf.Clamp(frac, 0f, 1f) * player.maxHp;
        }

        // Records the last spot where the player stood on dry walkable ground (the water guard's
        // way back).
        void RecordLastSpot()
        {
            if (player == null || dead || onBoat || inSky || inDungeon || inRaid || diving || !player.IsAlive) return;
            Vector3 p = player.transform.position;
            if (!player.Grounded || !gen.Walkable(Mathf.FloorToInt(p.x), Mathf.FloorToInt(p.z))) return;
            lastSpot = p; hasLastSpot = true;
        }

        /// <summary>True past the sea at the world's edge, where a ship sails on to the other realm.</summary>
        public static bool AtWorldEdge(Vector3 p, int half) => Mathf.Max(Mathf.Abs(p.x), Mathf.Abs(p.z)) > half - 160f;

        /// <summary>
        /// Keeps the player in the world: a fall far below the ground or a walk past the edge puts
        /// them back on the last safe spot; a ship at the edge is offered the voyage to the other
        /// realm.
        /// </summary>
        void UpdateWaterGuard(Vector3 pp)
        {
            if (inSky || inDungeon || inRaid || dead) return;
            realmAskCd -= Time.deltaTime;
            bool edge = AtWorldEdge(pp, WorldGen.Half);
            if (onBoat && edge)
            {
                if (realmAskCd <= 0f && dialog == null)
                {
                    realmAskCd = 12f;
                    AskRealmTravel(1 - gen.realm, true);
                }
                return;
            }
            waterGuardT -= Time.deltaTime;
            if (waterGuardT > 0f) return;
            waterGuardT = 0.25f;
            bool fell = !onBoat && !diving && pp.y < gen.Ground(pp.x, pp.z) - 25f;
            if ((fell || (edge && !onBoat)) && hasLastSpot)
            {
                player.Teleport(lastSpot + Vector3.up * 0.3f);
                CameraRig.I?.SnapTo(lastSpot + Vector3.up, CameraRig.I.followDist);
            }
        }

        /// <summary>Offers the voyage to the other realm; the travel runs on the next frame.</summary>
        void AskRealmTravel(int to, bool bySea)
        {
            string name = to == 1 ? "Terras de Valhar" : "Midgard";
            var d = new Dialog { title = "Viajar para " + name, color = Gui.Accent };
            d.text = to == 1
                ? "Além deste mar ficam as Terras de Valhar, onde três facções disputam o território (monstros a partir do nível 15)."
                : "De volta a Midgard e à Árvore Mãe de Drazyg.";
            d.Add("Navegar para " + name, () => { dialog = null; pendingRealm = to; pendingBySea = bySea; });
            d.Add("Ficar aqui", Close);
            dialog = d;
        }

        /// <summary>Runs a requested realm change: the realm is cleared, the other one is entered.</summary>
        void DoRealmTravel()
        {
            int to = pendingRealm;
            arriveBySea = pendingBySea;
            pendingBySea = false;
            WorldSave.Save();
            ClearRealm();
            StartCoroutine(EnterRealm(to));
        }

        // Destroys the realm's objects and forgets everything that pointed into them.
        void ClearRealm()
        {
            running = false;
            ClearFactions();
            ClearHousing();
            ClearOcean();
            ClearAmbient();
            DespawnAllMonsters();
            onBoat = false; inSky = false; boat = null; boatInteract = null;
            player = null; nearest = null; dialog = null; boss = null; stageIdol = null;
            fighters.Clear(); interactables.Clear(); npcs.Clear();
            shrineCrystals.Clear(); shrineBeams.Clear(); builtChests.Clear(); builtVeins.Clear();
            chestLids = new Transform[0]; chestObjs = new GameObject[0]; chestInter = new Interactable[0];
            veinObjs = new GameObject[0]; veinInter = new Interactable[0];
            nightLights.Clear(); nightNear.Clear(); nightNearSet.Clear(); nightLit.Clear();
            liveSpots.Clear(); seats.Clear(); citizens.Clear(); navNodes.Clear(); reserved.Clear();
            taverns.Clear(); tavernSpots.Clear(); tavernYaw.Clear(); skyLots.Clear(); canopies.Clear();
            skyBoxes.Clear(); skyDeco.Clear(); serpentSegs.Clear(); planetSprites.Clear();
            occluders.Clear(); occluding.Clear();
            skyRoot = null;
            if (root != null) Destroy(root.gameObject);
            root = null;
            gen = null;
        }

        /// <summary>Leaves the world: saves, clears it and hands over to the title (or the arena).</summary>
        void Exit(bool arena)
        {
            WorldSave.Save();
            ClearRealm();
            if (I == this) I = null;
            onExit?.Invoke(arena);
            Destroy(gameObject);
        }

        /// <summary>A revivable death given up: the tomb goes and the player respawns.</summary>
        void GiveUpAndRespawn()
        {
            canBeRevived = false;
            if (myTomb != null)
            {
                if (myTomb.it != null) interactables.Remove(myTomb.it);
                if (myTomb.go != null) Destroy(myTomb.go);
                myTomb = null;
            }
            Respawn();
        }

        /// <summary>Input goes to an open layer (menu, chat, dialog, panel) rather than the world.</summary>
        internal bool InputLocked => menuOpen || chatOpen || dead || dialog != null || BigPanel || showTree || showMap
                            || showStarter || showControls || inspect != null || Options.Open;

        /// <summary>A panel that takes the whole screen is open.</summary>
        bool BigPanel => showInv || showForge || showWardrobe || showRuneTable || showCompanions || showSocial
                         || showStorage || showShipyard || showTrade;

        /// <summary>The ship look used while building a ship: the preview's, or the saved one.</summary>
        int[] CurLook(int type) => buildLook ?? ShipLook(type);

        Color HatColor => new Color(1f, 0.72f, 0.35f);

        static void ClearChildren(Transform t)
        {
            if (t == null) return;
            foreach (Transform c in t) Destroy(c.gameObject);
        }
    }
}
