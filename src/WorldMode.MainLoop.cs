/*
 * Runs the world mode's per-frame loop for the local player. Update exits early while not running
 * or loading, and pending realm travel takes the whole frame; otherwise it ticks input, camera,
 * buffs, zone, spawning, streaming and many subsystems, most of them only while a player exists.
 * Experience gain and respawn change the shared Save record and call WorldSave.Save, and a
 * 30-second timer also saves. Spawning works over generator spawn spots, tracking live spots so
 * that spots left behind are still tidied, and each new monster joins the shared fighters list.
 * The camera switches between isometric, third-person, tavern, dungeon and boat framings, and
 * ApplyCamMode resets rig values when the mode changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Turns an experience gain into levels up to the cap of 50. Once the player is at or past
        /// the cap, every gain goes to GainAscXp instead.
        /// </summary>
        void GainXp(int amount)
        {
            // Zero or negative gains are dropped before scaling, so a multiplier can never turn
            // them into a gain.
            if (amount <= 0) return;
            // XP scales by the XP buff and the player's ExpMult; e.g. 100 base with a
            // 0.2 buff and ExpMult 1.5 gives round(100*1.2*1.5) = 180.
            amount = Mathf.RoundToInt(amount * (1f + BuffVal(BuffKind.Xp)) * (player != null ? player.ExpMult : 1f));
            // At the cap the scaled amount goes to ascension XP and Save.xp is left untouched.
            if (Save.level >= 50) { GainAscXp(amount); return; }
            Save.xp += amount;
            bool up = false;
            // Handles a gain large enough for several levels: each pass subtracts the current
            // level's requirement before incrementing, and the loop stops at 50 even if XP is left
            // over.
            while (Save.level < 50 && Save.xp >= WorldSave.XpToNext(Save.level))
            { Save.xp -= WorldSave.XpToNext(Save.level); Save.level++; up = true; }
            // Any remainder left on reaching level 50 is discarded, so the bar reads empty at the
            // cap.
            if (Save.level >= 50) Save.xp = 0;
            if (up && player != null)
            {
                // Stats, effects and the save run once after the loop, however many levels were
                // gained, and only when at least one was.
                ApplyStats(true);
                Vector3 p = player.transform.position;
                Toast("Nível " + Save.level, "+1 ponto de habilidade  (K)", Gui.Accent);
                Fx.Pillar(p, Gui.Accent, 12f, 1.4f, 0.9f);
                Fx.Ring(p, 0.4f, Gui.Accent, 40, 8f, 0.2f, 0.25f, 0.6f);
                Sfx.Play(Snd.Victory, 0.8f, 1f, 0f);
                WorldSave.Save();
            }
        }

        /// <summary>
        /// Brings the player back after death. It clears dungeon, boat, ride, seat and emote state,
        /// destroys the old player object, picks a spawn point and builds a fresh player there.
        /// </summary>
        void Respawn()
        {
            dead = false;
            if (inDungeon) LeaveDungeon(false);
            // The old player is removed from fighters before it is destroyed, so the list keeps no
            // destroyed entry.
            if (player != null) { fighters.Remove(player); Destroy(player.gameObject); }
            onBoat = false;
            // While riding, the seat fields are zeroed before SendRide runs, so the cleared ride
            // state is what gets sent.
            if (Riding) { rideOwner = 0; mySeat = 0; SendRide(); }
            sittingSeat = null; emote = -1; consuming = false;
            int loss = 0;
            Vector3 spawn;
            // A lost duel skips the gold penalty and spawns the player in the sky, 3 units back
            // along z from ColoGate.
            if (duelLost)
            {
                duelLost = false;
                inSky = true; spawn = ColoGate + new Vector3(0f, 0.2f, -3f);
            }
            else
            {
                // Death penalty: gold is integer-divided by 10, so a balance below
                // 10 loses nothing and the banner shows no loss line.
                loss = Save.gold / 10; Save.gold -= loss;
                // Converts the stored shrine id to an index into this generator's shrines; a
                // negative or too-large result falls through to the sky spawn.
                int shrine = Save.lastShrine - gen.ShrineBase;
                // In realm 1 the shrine is ignored and RealmSpawn chooses the point.
                if (gen.realm == 1) { inSky = false; spawn = RealmSpawn(); }
                else if (shrine >= 0 && shrine < gen.shrines.Length)
                { inSky = false; spawn = SafeSpot(gen.shrines[shrine] + new Vector3(0f, 0.6f, -3.5f)); }
                else { inSky = true; spawn = SkySpawn + Vector3.up * 0.2f; }
            }
            SpawnPlayer(spawn);
            // 255 matches no zone, so the next UpdateZone sees a change and treats it as a first
            // load: it restores the mood without showing a zone banner.
            curZone = (Zone)255;
            if (CameraRig.I != null)
            {
                CameraRig.I.follow = player.transform;
                // Follow distance is capped at 30, and SnapTo places the camera at the new player
                // rather than at the death spot.
                CameraRig.I.followDist = Mathf.Min(CameraRig.I.followDist, 30f);
                CameraRig.I.SnapTo(player.transform.position + Vector3.up, CameraRig.I.followDist);
            }
            Fx.Banner("DE VOLTA À LUTA", loss > 0 ? "você perdeu " + loss + " de ouro" : "", Color.white, 2f);
            WorldSave.Save();
        }

        /// <summary>
        /// Drinks a potion only with a living player and an elapsed cooldown. It refuses with
        /// floating text when there are no potions or health is near full; otherwise it spends one,
        /// starts a 1.5 s cooldown and heals 45% of max health.
        /// </summary>
        void UsePotion()
        {
            if (player == null || !player.IsAlive || potionCd > 0f) return;
            if (Save.potions <= 0)
            { Fx.Text("Sem poções!", player.transform.position + Vector3.up * 2.4f, Color.white, 0.9f, 0.8f); return; }
            // The 0.5 margin treats a player within half a point of max as full, so no potion is
            // wasted on a near-zero heal.
            if (player.hp >= player.maxHp - 0.5f)
            { Fx.Text("Vida cheia", player.transform.position + Vector3.up * 2.4f, Color.white, 0.9f, 0.8f); return; }
            Save.potions--;
            potionCd = 1.5f;
            float heal = player.maxHp * 0.45f;
            // The heal is capped at maxHp, but the floating number shows the full 45%: with maxHp
            // 200 at 180 hp, the player heals 20 and sees +90.
            player.hp = Mathf.Min(player.maxHp, player.hp + heal);
            Vector3 p = player.transform.position;
            Fx.Text("+" + Mathf.RoundToInt(heal), p + Vector3.up * 2.4f, new Color(0.4f, 1f, 0.5f), 1.2f, 1f);
            Fx.Burst(p + Vector3.up, new Color(0.4f, 1f, 0.5f), 16, 4f, 0.1f, 0.6f, -2f, 0.6f);
            Sfx.Play(Snd.Blink, 0.7f, 1.4f, 0.06f);
        }


        /// <summary>
        /// A pending realm travel takes the whole frame, so nothing else ticks on that frame.
        /// </summary>
        void Update()
        {
            if (!running || loading) return;
            if (pendingRealm >= 0) { DoRealmTravel(); return; }
            // Unscaled dt drives the camera, death, save and visibility timers. Playtime,
            // cooldowns and gameplay ticks use scaled Time.deltaTime, so they freeze when the time
            // scale is zero.
            float dt = Time.unscaledDeltaTime;
            Save.playTime += Time.deltaTime;
            potionCd -= Time.deltaTime;
            HandleInput();
            UpdateCompanions();
            UpdateBuffSkills(Time.deltaTime);
            UpdateCamera(dt);
            // Effects pause only while the menu is open offline; online they keep playing behind
            // the menu.
            if (Fx.I != null) Fx.I.paused = menuOpen && !WorldNet.Online;
            UpdateBuffs();
            UpdateBoat(Time.deltaTime);
            UpdateEmote(Time.deltaTime);
            UpdateColosseum();
            if (player != null)
            {
                Vector3 pp = player.transform.position;
                if (Background.I != null) Background.I.center = pp;
                UpdateZone(pp);
                UpdateClimate(pp);
                // Spawning and chest and vein streaming run on a 0.5 s timer rather than every
                // frame, and never in the sky or a dungeon.
                spawnTimer -= Time.deltaTime;
                if (spawnTimer <= 0f)
                {
                    spawnTimer = 0.5f;
                    if (!inSky && !inDungeon) { UpdateSpawns(pp); StreamChests(pp); StreamVeins(pp); }
                }
                UpdateInteract(pp);
                UpdateBoss(pp);
                UpdateSky(pp);
                UpdateAmbientLife(pp);
                UpdateAirParticles(pp);
                UpdateFootsteps(pp);
                UpdateHousing(pp);
                UpdateSocialLife();
                UpdateGroundLoot();
                UpdateWaterGuard(pp);
                UpdateDive(pp);
                UpdateNight(pp);
                UpdateComets();
                UpdateDungeon();
                UpdateOcean(pp);
                UpdateSeaBosses(Time.deltaTime);
                UpdateShips(Time.deltaTime);
                UpdateMemento(Time.deltaTime);
                UpdateWardrobeSpin();
                UpdateCrew(Time.deltaTime);
                UpdateMountCast(Time.deltaTime);
                UpdateFlight(Time.deltaTime);
                UpdateFactions(pp);
                UpdateOnline();
                // Music is re-evaluated every 0.5 s; UpdateBoss also calls RefreshMusic directly
                // when boss engagement flips.
                musicTimer -= Time.deltaTime;
                if (musicTimer <= 0f) { musicTimer = 0.5f; RefreshMusic(); }
                UpdateDuelSong();
            }
            if (dead)
            {
                deadTimer -= dt;
                // When the death countdown ends, a player who can still be revived goes through
                // GiveUpAndRespawn; otherwise Respawn runs.
                if (deadTimer <= 0f) { if (canBeRevived) GiveUpAndRespawn(); else Respawn(); }
            }
            UpdateTombs();
            if (player != null) UpdatePkFx(player.transform.position);
            RecordLastSpot();
            saveTimer -= dt;
            // Autosaves every 30 s of unscaled time, on top of the saves after level-ups and
            // respawns.
            if (saveTimer <= 0f) { saveTimer = 30f; WorldSave.Save(); }
            UpdateOcclusion();
            // On the frame the player enters the sky, all monsters and mob puppets are cleared;
            // wasInSky makes this fire once per entry.
            if (inSky && !wasInSky) { DespawnAllMonsters(); ClearMobPuppets(); }
            wasInSky = inSky;
            if (cam != null && !inDungeon)
            {
                Vector3 cc = player != null ? player.transform.position : cam.transform.position;
                // Third-person sees farther, so terrain streams and shows out to 300 units instead
                // of 190.
                float reveal = ThirdPerson ? 300f : 190f;
                if (!inSky) gen.Stream(cc, reveal, 3);
                visTimer -= dt;
                // Visibility refreshes every 0.4 s. In the sky its radius drops to 1, and
                // streaming and the local map are skipped.
                if (visTimer <= 0f)
                {
                    visTimer = 0.4f;
                    gen.UpdateVisibility(cc, inSky ? 1f : reveal);
                    if (!inSky) gen.UpdateLocalMap(cc);
                    // The sky root is toggled only when its active state disagrees with inSky.
                    if (skyRoot != null && skyRoot.gameObject.activeSelf != inSky) SetSkyVisible(inSky);
                }
            }
        }

        /// <summary>
        /// Reads keys in priority order. Chat owns the keyboard first; Escape then closes one UI
        /// layer per press; panel keys come next, then action keys. Riding, boat and sitting states
        /// claim F and end the handler early.
        /// </summary>
        void HandleInput()
        {
            // With chat open only Escape is handled, so typed letters don't fire hotkeys.
            if (chatOpen) { if (InputUtil.KeyDown(KeyCode.Escape)) CloseChat(); return; }

            // Escape unwinds the top open layer in this order, and it toggles the game menu only
            // when no layer is open.
            if (InputUtil.KeyDown(KeyCode.Escape))
            {
                if (Options.Open) { Options.Open = false; Sfx.SaveVolumes(); return; }
                // The starter screen can't be dismissed with Escape.
                if (showStarter) return;
                if (BigPanel)
                {
                    if (showWardrobe) CloseWardrobe();
                    if (showTrade) CloseTrade(true);
                    showInv = showForge = showRuneTable = showCompanions = showSocial = showStorage = showShipyard = false;
                    socketTarget = -1;
                    // Clearing keyboardControl drops IMGUI focus from any text field in the panels
                    // just closed.
                    GUIUtility.keyboardControl = 0;
                    return;
                }
                if (showControls) { showControls = false; return; }
                if (inspect != null) { inspect = null; return; }
                if (cardId != 0) { cardId = 0; return; }
                if (dialog != null) { dialog = null; return; }
                if (showTree) { showTree = false; return; }
                if (showMap) { showMap = false; return; }
                if (buildLot != null) { ExitBuild(); return; }
                menuOpen = !menuOpen;
                return;
            }
            // Being dead or having the menu open blocks every key after Escape.
            if (dead || menuOpen) return;

            // Tree, map and inventory keys are ignored while a dialog or one of these panels is
            // open; each key opens its own view and closes the other two.
            bool bigPanelOpen = showForge || showWardrobe || showRuneTable || showTrade || showCompanions;
            if (InputUtil.KeyDown(KeyCode.K) && dialog == null && !bigPanelOpen) { showTree = !showTree; showMap = false; showInv = false; }
            // M cycles: with the big map shown it closes and sets mapCompact unless the player is
            // in the sky; the next press clears mapCompact; the next opens the big map again.
            if (InputUtil.KeyDown(KeyCode.M) && dialog == null && !bigPanelOpen)
            {
                if (showMap) { showMap = false; mapCompact = !inSky; }
                else if (mapCompact) mapCompact = false;
                else OpenBigMap();
                showTree = false; showInv = false;
            }
            if (InputUtil.KeyDown(KeyCode.I) && dialog == null && !bigPanelOpen) { showInv = !showInv; showTree = false; showMap = false; }
            if (InputUtil.KeyDown(KeyCode.Equals) && !chatOpen && dialog == null && !bigPanelOpen)
            {
                KeyboardBrain.AutoRun = !KeyboardBrain.AutoRun;
                Sfx.Play(Snd.Click, 0.5f, KeyboardBrain.AutoRun ? 1.3f : 0.9f);
            }
            // Autorun is cancelled every frame in states where running can't apply, even on the
            // frame = was pressed.
            if (dead || onBoat || Riding || (player != null && player.sitting)) KeyboardBrain.AutoRun = false;

            if (InputLocked) return;

            // The 0.3 s gap after chat closes keeps a Return press that follows right after from
            // reopening chat.
            if (InputUtil.KeyDown(KeyCode.Return) && Time.unscaledTime - chatClosedAt > 0.3f)
            { OpenChat(); return; }
            if (InputUtil.KeyDown(KeyCode.Tab) && !BigPanel && dialog == null) CycleWeapon();
            if (InputUtil.KeyDown(KeyCode.H)) UsePotion();
            if (InputUtil.KeyDown(KeyCode.Alpha5)) StartEmote(0);
            if (InputUtil.KeyDown(KeyCode.Alpha6)) StartEmote(1);
            if (InputUtil.KeyDown(KeyCode.Alpha7)) StartEmote(2);
            if (InputUtil.KeyDown(KeyCode.Alpha8)) StartEmote(3);

            // While riding, F leaves the ride and all later action keys are skipped.
            if (Riding)
            {
                if (InputUtil.KeyDown(KeyCode.F)) LeaveRide(false);
                return;
            }
            if (onBoat)
            {
                if (InputUtil.KeyDown(KeyCode.F))
                {
                    // On a boat, F first uses a nearby interactable that allows boat use, and only
                    // otherwise tries to disembark.
                    if (nearest != null && nearest.boatUse) { nearest.use?.Invoke(); return; }
                    TryDisembark();
                }
                return;
            }
            if (player != null && player.sitting)
            {
                // The sitFrame check ignores an F press on the same frame the player sat down, so
                // the player doesn't stand straight back up.
                bool pressF = InputUtil.KeyDown(KeyCode.F) && Time.frameCount != sitFrame;
                if (pressF || InputUtil.WASD().sqrMagnitude > 0.05f || InputUtil.KeyDown(KeyCode.Space))
                    StandUp(true);
                return;
            }

            // Ship summons and the F interaction are reached only on foot and not seated.
            if (InputUtil.KeyDown(KeyCode.F1)) SummonShip(0);
            if (InputUtil.KeyDown(KeyCode.F2)) SummonShip(1);
            if (InputUtil.KeyDown(KeyCode.F) && nearest != null) nearest.use?.Invoke();
        }

        static bool ThirdPerson { get { return KeyboardBrain.ThirdPerson; } }

        /// <summary>
        /// Restores the camera mode from the stored preference, where the default 0 means
        /// isometric, and snaps the rig into place.
        /// </summary>
        void LoadCamMode()
        {
            KeyboardBrain.ThirdPerson = PlayerPrefs.GetInt("Obsanix.Cam3D", 0) == 1;
            ApplyCamMode(snap: true);
        }

        /// <summary>
        /// Flips the mode, stores it, applies it without snapping and shows the mode name above the
        /// player.
        /// </summary>
        public void ToggleCamMode()
        {
            KeyboardBrain.ThirdPerson = !KeyboardBrain.ThirdPerson;
            PlayerPrefs.SetInt("Obsanix.Cam3D", ThirdPerson ? 1 : 0);
            ApplyCamMode(false);
            if (player != null)
                Fx.Text(ThirdPerson ? "Visão 3D" : "Visão isométrica", player.transform.position + Vector3.up * 2.6f, Gui.Electric, 1f, 1f);
        }

        /// <summary>
        /// Fog scale and shadow distance are set even without a rig; rig values are changed only
        /// when one exists.
        /// </summary>
        void ApplyCamMode(bool snap)
        {
            CameraRig rig = CameraRig.I;
            if (Background.I != null) Background.I.fogScale = ThirdPerson ? 1.85f : 1f;
            QualitySettings.shadowDistance = ThirdPerson ? 170f : 140f;
            if (rig == null) return;
            if (ThirdPerson)
            {
                rig.followDist = 8.5f;
                rig.followHeight = 1.8f;
                rig.followPitch = pitch3D;
                // Third-person yaw starts behind the player's facing. Atan2(x, z) gives degrees
                // from +z, so facing (1,0,0) gives 90.
                if (player != null && player.facing.sqrMagnitude > 0.01f)
                    rig.followYaw = Mathf.Atan2(player.facing.x, player.facing.z) * Mathf.Rad2Deg;
            }
            else
            {
                rig.followDist = 18f;
                rig.followHeight = 1f;
            }
            // fovBoost is reset here; UpdateCamera raises it again each frame in third-person or
            // on a boat.
            rig.fovBoost = 0f;
            if (snap && player != null) rig.SnapTo(player.transform.position + Vector3.up * rig.followHeight, rig.followDist);
        }

        void UpdateCamera(float dt)
        {
            CameraRig rig = CameraRig.I;
            if (rig == null) return;
            if (!chatOpen && !InputLocked && InputUtil.KeyDown(KeyCode.V) && dialog == null) ToggleCamMode();

            bool tavern = curTavern != null && !curTavern.normalCam;
            // Taverns without normalCam, and dungeons, override third-person and fall through to
            // the isometric path below.
            bool third = ThirdPerson && !tavern && !inDungeon;

            if (!InputLocked)
            {
                float scroll = InputUtil.Scroll();
                if (Mathf.Abs(scroll) > 0.01f)
                {
                    // Zoom runs 3.5–18 at 1.1 per scroll unit in third-person; otherwise it runs
                    // 9–30 (40 on a boat) at 1.6.
                    if (third && !onBoat) rig.followDist = Mathf.Clamp(rig.followDist - scroll * 1.1f, 3.5f, 18f);
                    else rig.followDist = Mathf.Clamp(rig.followDist - scroll * 1.6f, 9f, onBoat ? 40f : 30f);
                }
                if (InputUtil.MouseHeld(2) || InputUtil.MouseHeld(1))
                {
                    Vector2 d = InputUtil.MouseDelta();
                    rig.followYaw += d.x * 0.25f;
                    // Vertical drag changes a pitch value kept per mode, so each mode keeps its
                    // own tilt.
                    if (third) pitch3D = Mathf.Clamp(pitch3D - d.y * 0.2f, -12f, 62f);
                    else isoPitchOfs = Mathf.Clamp(isoPitchOfs - d.y * 0.2f, -30f, 22f);
                }
            }
            if (!chatOpen)
            {
                if (InputUtil.KeyHeld(KeyCode.Z)) rig.followYaw += 90f * dt;
                if (InputUtil.KeyHeld(KeyCode.C)) rig.followYaw -= 90f * dt;
            }

            // Boat framing returns before the normal modes. On the first frame aboard it sets the
            // distance for the hull type, then follows the boat heading plus a drag offset that
            // decays back to zero at 25 degrees per second once released.
            if (onBoat && boat != null)
            {
                if (!boatCam)
                {
                    boatCam = true;
                    boatCamOffset = 0f;
                    rig.followDist = IsGalleon ? 26f : 17f;
                }
                float want = 0f;
                if (!InputLocked && (InputUtil.MouseHeld(2) || InputUtil.MouseHeld(1)))
                { boatCamOffset += InputUtil.MouseDelta().x * 0.25f; }
                else boatCamOffset = Mathf.MoveTowards(boatCamOffset, want, dt * 25f);
                rig.followDist = Mathf.Clamp(rig.followDist, IsGalleon ? 16f : 10f, 40f);
                // 1 - exp(-dt*2.5) is a frame-rate-independent smoothing factor, about 0.041 per
                // frame at 60 fps.
                rig.followYaw = Mathf.LerpAngle(rig.followYaw, boatYaw + boatCamOffset, 1f - Mathf.Exp(-dt * 2.5f));
                // Pitch rises with distance: 10 gives 11°, 25 gives 17.5° and 40 gives 24°.
                rig.followPitch = Mathf.Lerp(11f, 24f, Mathf.InverseLerp(10f, 40f, rig.followDist));
                rig.followHeight = IsGalleon ? 5.5f : 3.2f;
                float spd01 = Mathf.Clamp01(Mathf.Abs(boatSpeed) / boatMax);
                // FOV widens by up to 14 with speed; at half of boatMax it adds 7.
                rig.fovBoost = spd01 * 14f;
                return;
            }
            // On leaving the boat, the normal mode's rig values are restored once.
            if (boatCam) { boatCam = false; ApplyCamMode(false); }

            if (third)
            {
                rig.followHeight = 1.8f;
                // Pitch adds up to 8 degrees as the camera zooms out; distance 18 gives pitch3D +
                // 8.
                rig.followPitch = pitch3D + Mathf.InverseLerp(3.5f, 18f, rig.followDist) * 8f;
                if (player != null && !InputUtil.MouseHeld(2) && !InputUtil.MouseHeld(1))
                {
                    Vector2 wd = InputUtil.WASD();
                    Vector3 planar = Combat.Flat(player.cc != null ? player.cc.velocity : Vector3.zero);
                    // The camera turns slowly behind the motion only when moving forward faster
                    // than 2 units/s (sqrMagnitude > 4) with no mouse button held.
                    if (wd.y > 0.1f && planar.sqrMagnitude > 4f)
                    {
                        float want = Mathf.Atan2(planar.x, planar.z) * Mathf.Rad2Deg;
                        rig.followYaw = Mathf.LerpAngle(rig.followYaw, want, 1f - Mathf.Exp(-dt * 1.4f));
                    }
                }
                rig.fovBoost = 4f;
                return;
            }
            // A followHeight above 1 means third-person or boat values are still set; back in
            // isometric they are reset once, with distance at least 14.
            if (rig.followHeight > 1.01f)
            {
                rig.followHeight = 1f;
                rig.followDist = Mathf.Max(rig.followDist, 14f);
                rig.fovBoost = 0f;
            }
            // Isometric pitch runs from 46° at distance 9 to 60° at 30, plus the drag offset,
            // clamped to 16–82. Distance 19.5 with offset -10 gives 43.
            rig.followPitch = Mathf.Clamp(Mathf.Lerp(46f, 60f, Mathf.InverseLerp(9f, 30f, rig.followDist)) + isoPitchOfs, 16f, 82f);
            // Taverns fix pitch at 74 whatever the offset; dungeons use 64 plus the offset,
            // clamped to 44–84.
            if (tavern) { rig.followPitch = 74f; return; }
            if (inDungeon) rig.followPitch = Mathf.Clamp(64f + isoPitchOfs, 44f, 84f);
        }

        /// <summary>
        /// Acts only on a zone change. It applies the zone's fog, sky, storm, petals and weather
        /// flags to the background, then shows a banner unless this is the first load or the sky
        /// zone.
        /// </summary>
        void UpdateZone(Vector3 p)
        {
            Zone z = ZoneHere(p);
            if (z == curZone) return;
            bool firstLoad = curZone == (Zone)255;
            curZone = z;
            // The Zones tables are indexed by the zone's integer value.
            Background.I?.SetMood(Zones.Fog[(int)z], Zones.Sky[(int)z], Zones.Storm[(int)z]);
            if (Background.I != null)
            {
                Background.I.petals = Zones.Petals[(int)z];
                Background.I.sunScale = z == Zone.Sky ? 0.85f : 1f;
                Background.I.celestial = z == Zone.Sky;
                Background.I.regionSnow = z == Zone.Ice ? 1f : 0f;
                Background.I.regionDust = z == Zone.Desert ? 1f : 0f;
            }
            if (firstLoad) return;
            string lv = Zones.LevelText(z);
            if (z != Zone.Sky)
            {
                // Warns when the player is more than two levels under the zone's minimum: a
                // minimum of 20 warns at level 17 or lower.
                if (!Zones.Safe(z) && Save.level < Zones.Min(z) - 2) lv += "  -  cuidado: monstros fortes!";
                Fx.Banner(Zones.Name(z).ToUpperInvariant(), lv, Zones.Safe(z) ? Gui.Accent : Color.white, 2.2f);
            }
        }

        /// <summary>
        /// Remote mobs are excluded, so the spawn cap counts only monsters simulated here.
        /// </summary>
        int ActiveMonsters()
        {
            int n = 0;
            foreach (Fighter f in fighters)
                if (f != null && f.isMonster && !f.remoteMob && f.IsAlive) n++;
            return n;
        }

        /// <summary>
        /// Walks spots within 130 units plus spots still tracked as live, so a spot the player has
        /// left still gets cleaned up or timed. Spots held by another owner lose their local
        /// monsters. Owned spots start a respawn timer when emptied, despawn when far away and
        /// idle, or spawn their group when in range.
        /// </summary>
        void UpdateSpawns(Vector3 pp)
        {
            int alive = ActiveMonsters();
            gen.SpotsNear(pp, 130f, nearSpots);
            liveTmp.Clear();
            // Tracked live spots missing from the nearby query are appended to this pass's list.
            foreach (int k in liveSpots) if (!nearSpots.Contains(k)) liveTmp.Add(k);
            nearSpots.AddRange(liveTmp);
            for (int i = 0; i < nearSpots.Count; i++)
            {
                int idx = nearSpots[i];
                SpawnSpot s = gen.spawns[idx];
                // liveSpots is updated before dead monsters are pruned. A spot whose last monster
                // just died therefore stays tracked for one more pass, and that pass starts its
                // respawn timer.
                if (s.active || s.alive.Count > 0) liveSpots.Add(idx); else liveSpots.Remove(idx);
                s.alive.RemoveAll(f => f == null || !f.IsAlive);
                // When another owner holds the spot, any local monsters for it are destroyed and
                // the spot is marked inactive.
                if (!SpotIsMine(idx))
                {
                    if (s.alive.Count > 0)
                    {
                        foreach (Fighter f in s.alive)
                        {
                            ForgetOwnedMob(f);
                            fighters.Remove(f);
                            Destroy(f.gameObject);
                        }
                        s.alive.Clear();
                    }
                    s.active = false;
                    continue;
                }
                float d = Combat.Flat(s.pos - pp).magnitude;
                if (s.active)
                {
                    if (s.alive.Count == 0)
                    {
                        s.active = false;
                        // A cleared spot waits 600 s for a boss or 45 s otherwise, and
                        // ShareSpotTimer receives the same delay.
                        s.respawnAt = Time.time + (s.boss ? 600f : 45f);
                        ShareSpotTimer(idx, s.boss ? 600f : 45f);
                    }
                    else if (d > 115f && !Engaged(s))
                    {
                        // Beyond 115 units with no monster chasing a target, the group is removed;
                        // setting respawnAt to now lets it spawn again as soon as the player is
                        // back in range.
                        foreach (Fighter f in s.alive) { fighters.Remove(f); Destroy(f.gameObject); }
                        s.alive.Clear(); s.active = false; s.respawnAt = Time.time;
                    }
                    continue;
                }
                if (Time.time < s.respawnAt) continue;
                // Spawns happen only inside 70 units for dragons, 52 for bosses and 62 otherwise.
                // Non-boss spots also need more than 16 units, so monsters don't pop in beside the
                // player.
                if (d >= (s.dragon ? 70f : s.boss ? 52f : 62f)) continue;
                if (d <= 16f && !s.boss) continue;
                // The cap of 42 is checked before a group and alive grows by its count afterwards,
                // so one group can push the total past 42; bosses ignore the cap.
                if (alive >= 42 && !s.boss) continue;
                if (s.boss) BossArrival(s);
                MonsterDef def = MonsterDefs.Get(s.def);
                for (int c = 0; c < s.count; c++)
                {
                    // Group members scatter within ±2.5 on x and z, a single monster sits on the
                    // spot, and an unwalkable offset falls back to the spot itself.
                    Vector3 o = s.count == 1 ? Vector3.zero : new Vector3((float)rng.NextDouble() * 5f - 2.5f, 0f, (float)rng.NextDouble() * 5f - 2.5f);
                    Vector3 at = s.pos + o;
                    if (!gen.Walkable(Mathf.FloorToInt(at.x), Mathf.FloorToInt(at.z))) at = s.pos;
                    if (s.dragon) at += Vector3.up * 30f;
                    Fighter m = SpawnMonster(def, s.level, at, s.pos);
                    RegisterOwnedMob(m, idx);
                    s.alive.Add(m);
                    // The last member spawned at a boss spot becomes the boss that UpdateBoss
                    // watches.
                    if (s.boss) boss = m;
                }
                s.active = true;
                alive += s.count;
            }
        }

        /// <summary>
        /// True when any monster of the spot has a target, which keeps a distant group alive during
        /// a chase.
        /// </summary>
        static bool Engaged(SpawnSpot s)
        {
            foreach (Fighter f in s.alive)
                if (f != null && f.brain is MonsterBrain mb && mb.target != null) return true;
            return false;
        }

        /// <summary>
        /// Creates a monster at ground height plus 0.15 under root, with a MonsterBrain homed on
        /// the spot and a random facing, and adds it to fighters; boss definitions also get a
        /// pillar and thunder.
        /// </summary>
        Fighter SpawnMonster(MonsterDef def, int level, Vector3 pos, Vector3 home)
        {
            pos.y = gen.Ground(pos.x, pos.z) + 0.15f;
            GameObject go = new GameObject(def.name);
            go.transform.SetParent(root, true);
            go.transform.position = pos;
            Fighter f = go.AddComponent<Fighter>();
            f.InitMonster(def, level, new MonsterBrain(def, home));
            float a = (float)rng.NextDouble() * Mathf.PI * 2f;
            f.facing = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
            fighters.Add(f);
            if (def.boss)
            {
                Fx.Pillar(pos, def.fx, 20f, 3f, 1.2f);
                Sfx.Play(Snd.Thunder, 1f, 0.7f);
            }
            return f;
        }

        /// <summary>
        /// Returns the live target of the first monster in fighters order, within radius of self,
        /// that has one, so a monster can join a nearby ally's fight; returns null when there is
        /// none. Squared distances avoid a square root.
        /// </summary>
        public Fighter AllyTarget(Fighter self, float radius)
        {
            Vector3 sp = self.transform.position;
            foreach (Fighter f in fighters)
            {
                if (f == null || f == self || !f.isMonster || !f.IsAlive) continue;
                if ((f.transform.position - sp).sqrMagnitude > radius * radius) continue;
                if (f.brain is MonsterBrain mb && mb.target != null && mb.target.IsAlive) return mb.target;
            }
            return null;
        }

        /// <summary>
        /// Acts only when boss engagement flips. It refreshes music, and when a non-sea boss
        /// becomes engaged it shows a banner; the dragon model also switches the background to the
        /// Ruins mood with full storm.
        /// </summary>
        void UpdateBoss(Vector3 pp)
        {
            bool engaged = boss != null && boss.IsAlive && boss.brain is MonsterBrain b && b.target != null;
            if (engaged == bossEngaged) return;
            bossEngaged = engaged;
            RefreshMusic();
            if (engaged && boss.monsterDef != null && !boss.monsterDef.sea)
            {
                MonsterDef m = boss.monsterDef;
                Fx.Banner(m.name.ToUpperInvariant(), m.model == MModel.Dragon
                    ? "o Dragão do Trovão  •  chame seus amigos!"
                    : "chefe da região  •  chame seus amigos!", m.fx, 3f);
                if (m.model == MModel.Dragon) Background.I?.SetMood(Zones.Fog[(int)Zone.Ruins], Zones.Sky[(int)Zone.Ruins], 1f);
            }
        }

        /// <summary>
        /// The dragon gets eight lightning strikes within ±22.8 units of home, a flash, shake and
        /// sounds, then a landing after 1.3 s with radius 14. Other bosses get a shorter show with
        /// a landing after 0.2 s at radius 9, and both post a chat message.
        /// </summary>
        void BossArrival(SpawnSpot s)
        {
            MonsterDef def = MonsterDefs.Get(s.def);
            Vector3 home = s.pos;
            if (s.dragon)
            {
                Fx.Banner("RAIJORN DESCE DOS CÉUS", "o Dragão do Trovão despertou  •  junte um grupo!", def.fx, 3.6f);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 q = home + new Vector3(UnityEngine.Random.Range(-38f, 38f), 0f, UnityEngine.Random.Range(-38f, 38f)) * 0.6f;
                    q.y = gen.Ground(q.x, q.z);
                    Fx.Lightning(q + Vector3.up * 40f, q, def.fx, 0.5f, 12, 0.3f);
                }
                Fx.Pillar(home, def.fx, 40f, 5f, 1.6f);
                Fx.Flash(def.fx, 0.5f);
                Fx.Shake(1.4f, 0.8f);
                Sfx.Play(Snd.Thunder, 1f, 0.6f);
                Sfx.Play(Snd.UltBoom, 0.9f, 0.6f);
                StartCoroutine(BossLanding(home, def.fx, 1.3f, 14f));
            }
            else
            {
                Fx.Banner(def.name.ToUpperInvariant(), "um chefe gigante surgiu!", def.fx, 3f);
                Fx.Pillar(home, def.fx, 22f, 3f, 1.2f);
                Fx.Shake(0.8f, 0.5f);
                Sfx.Play(Snd.WallSlam, 1f, 0.6f);
                StartCoroutine(BossLanding(home, def.fx, 0.2f, 9f));
            }
            AddChat("Sistema", def.name + " surgiu! Chefes têm muita vida: chame outros jogadores.", def.fx);
        }

        /// <summary>
        /// After the delay it draws four rings alternating the boss color and white, growing per
        /// index (ring 3 starts at 2.9 with radius + 12), then a dust burst, a shake and an
        /// explosion sound.
        /// </summary>
        IEnumerator BossLanding(Vector3 p, Color c, float delay, float radius)
        {
            yield return new WaitForSeconds(delay);
            for (int i = 0; i < 4; i++)
                Fx.Ring(p, 0.5f + i * 0.8f, i % 2 == 0 ? c : Color.white, 64, radius + i * 4f, 0.25f + i * 0.2f, 0.4f, 0.8f);
            Fx.Burst(p, VoxelFactory.Hex("4a4660"), 50, 16f, 0.3f, 1.2f, 26f, 1.4f);
            Fx.Shake(1.6f, 0.6f);
            Sfx.Play(Snd.Explosion, 1f, 0.6f);
        }

        /// <summary>
        /// The overlay plays during a duel or an open invite window, while the player is alive and
        /// arena music isn't already playing; Overlay gets the current flag every frame.
        /// </summary>
        void UpdateDuelSong()
        {
            bool fighting = (duelWith != 0 || Time.time < duelInviteUntil) && !dead && Sfx.Current != Music.Arena;
            BardSong.Overlay("OutOfBreath", fighting, 0.7f);
        }
    }
}
