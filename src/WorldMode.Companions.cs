/*
 * Manages what travels with the player: the pet follower, the mount summoned under the player, the
 * flying sword board, free flight, another player's seat and the Companheiros panel.
 * UpdateCompanions and UpdateFlight run each frame and keep the player's mounted, flying and
 * surfing flags matched to whether myMount or mySword exists. The toggles, Dismount and StopSword
 * set and clear those flags. Online, SendRide and WriteCompanionApp publish this player's state,
 * and SyncRemoteCompanions rebuilds other players' pets, mounts and swords from the received
 * values. Saved choices live in Save and are written with WorldSave.Save after each change.
 */
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Companions: the pet that follows the player, the mount (N), the flying sword (-), flight,
    /// riding on another player's seat, the Companheiros panel (P) and other players' pets,
    /// mounts and swords.
    /// </summary>
    public partial class WorldMode : MonoBehaviour
    {
        static readonly string[] CompTabs = { "Mascotes", "Montarias", "Espada Voadora" };
        /// <summary>
        /// Climb or descent speed in units per second while flying, and the highest altitude above
        /// the ground beneath the player.
        /// </summary>
        const float FlySpeedUp = 7f, FlyCeiling = 120f;

        /// <summary>On someone else's seat (rideOwner is the owner's network id).</summary>
        bool Riding => rideOwner != 0;

        /// <summary>Tells the others which ride and seat this player is on (0 = none).</summary>
        void SendRide()
        {
            if (!WorldNet.Online) return;
            // The message carries the owner id and the seat as a byte. LeaveRide clears both
            // before calling, so others receive 0 for off the seat.
            WorldNet.I.SendBroadcast(Payload(BRide, w => { w.Write(rideOwner); w.Write((byte)mySeat); }));
        }

        void LeaveRide(bool quiet)
        {
            if (!Riding) return;
            rideOwner = 0; mySeat = 0;
            SendRide();
            if (player == null) return;
            player.frozen = false; player.sitting = false;
            // The player is stepped 1.5 units back along its flat facing.
            player.transform.position += Combat.Flat(player.facing).normalized * -1.5f;
            if (!quiet) Fx.Text("Desceu", player.transform.position + Vector3.up * 2.4f, Color.white, 0.8f, 1f);
        }

        bool CanMount(out string why)
        {
            why = null;
            // The checks run in order and the first failure gives the message, so level gates are
            // reported before the dungeon or situational ones.
            if (Save.level < Companions.MountLevel) why = "Montarias liberam no nível " + Companions.MountLevel;
            else if (Save.mount < 0) why = "Nenhuma montaria equipada";
            else if (Companions.IsFlying(Save.mount) && Save.level < Companions.FlyLevel) why = "Montarias voadoras liberam no nível " + Companions.FlyLevel;
            else if (inDungeon) why = "Não dá para montar aqui dentro";
            else if (player == null || onBoat || Riding || player.swimming || diving || player.sitting) why = "Não dá para montar agora";
            return why == null;
        }

        void ToggleMount()
        {
            if (player == null) return;
            if (myMount != null) { Dismount(); return; }
            if (!CanMount(out string why)) { Fx.Text(why, player.transform.position + Vector3.up * 2.6f, new Color(1f, 0.7f, 0.6f), 0.9f, 1.2f); return; }
            // The mount rig is parented under the player, so it moves with it. Its def supplies
            // the damage-taken multiplier and the seat height.
            myMount = MountRig.Preview(player.transform, Save.mount);
            player.mounted = true;
            player.mount = myMount.def;
            player.damageTakenMult = myMount.def.taken;
            // Flying mounts fly only in Himmelstor.
            player.flying = myMount.def.fly && inSky;
            // Raising the model by the seat height puts the rider on the saddle; Dismount passes 0
            // to put it back.
            SeatRider(player, myMount.def.seat);
            Fx.Burst(player.transform.position + Vector3.up, myMount.def.detail, 24, 5f, 0.14f, 0.7f, 2f, 1f);
            Sfx.Play(Snd.Victory, 0.5f, 1.4f);
        }

        void Dismount()
        {
            if (myMount != null) Destroy(myMount.gameObject);
            myMount = null;
            if (player == null) return;
            player.mount = null;
            player.damageTakenMult = 1f;
            // Mounted and flying stay set while the sword is out, since the sword board uses the
            // same flags.
            if (mySword == null) { player.mounted = false; player.flying = false; player.flyTilt = Quaternion.identity; }
            SeatRider(player, 0f);
            Sfx.Play(Snd.Click, 0.5f, 0.8f);
        }

        /// <summary>Lifts the rider's model onto the mount's seat (0 = back on its feet).</summary>
        static void SeatRider(Fighter f, float seat)
        {
            if (f.model != null && f.model.root != null) f.model.root.localPosition = new Vector3(0f, seat, 0f);
        }

        void ToggleSword()
        {
            if (player == null) return;
            if (mySword != null) { StopSword(); return; }
            // Reasons are checked in order: art not learned, a place where flight is barred, then
            // a summoned mount. Any reason aborts with floating text.
            string why = !Save.swordArt ? "Aprenda a Arte da Espada Voadora com o Ancião"
                : inDungeon || onBoat || Riding || player.swimming ? "Não dá para voar aqui"
                : myMount != null ? "Desmonte primeiro (N)" : null;
            if (why != null) { Fx.Text(why, player.transform.position + Vector3.up * 2.6f, new Color(1f, 0.7f, 0.6f), 0.9f, 1.2f); return; }
            mySword = SwordRig.Build(player.model.root, Save.swordModel, Save.swordColor, Save.swordGlowLv, Save.swordAuraLv);
            // The board sets mounted, flying and surfing together and lifts the player 1.2 units.
            player.mounted = player.flying = player.surfing = true;
            player.transform.position += Vector3.up * 1.2f;
            Fx.Ring(player.transform.position, 0.4f, SwordRig.ColorOf(Save.swordColor), 40, 8f, 0.2f, 0.25f, 0.6f);
            Sfx.Play(Snd.UltCharge, 0.5f, 1.5f);
        }

        void StopSword()
        {
            if (mySword != null) Destroy(mySword.gameObject);
            mySword = null;
            boostT = 0f;
            if (player == null) return;
            // mounted stays true if a mount is still summoned. The tilt is reset so the model
            // stands upright.
            player.mounted = myMount != null;
            player.flying = player.surfing = false;
            player.flyTilt = Quaternion.identity;
        }

        /// <summary>Keys P (panel), the pet's presence and the mount under the player.</summary>
        void UpdateCompanions()
        {
            // P is ignored while typing in chat or the pet name field, in a dialog or in the menu.
            // Opening the panel closes the inventory, social, tree and map panels.
            if (!chatOpen && !petNameFocused && dialog == null && !menuOpen && InputUtil.KeyDown(KeyCode.P))
            {
                showCompanions = !showCompanions;
                if (showCompanions) { showInv = showSocial = showTree = showMap = false; }
                GUIUtility.keyboardControl = 0;
            }
            // Death drops both mount and sword. A living player loses only the mount, at sea, in a
            // dungeon, while swimming or on a seat.
            if (player == null || dead || !player.IsAlive)
            {
                if (myMount != null) Dismount();
                if (mySword != null) StopSword();
            }
            else if (myMount != null && (onBoat || inDungeon || player.swimming || Riding)) Dismount();
            // The pet: rebuilt when the choice or accessory changes or the player is new.
            bool wantPet = Save.pet >= 0 && player != null && !inDungeon;
            // The pet is rebuilt when it is no longer wanted, or when its index, accessory or
            // followed transform differs from the save and the current player, as with a new
            // player object.
            if (myPet != null && (!wantPet || myPet.index != Save.pet || myPet.accessory != Save.petAcc || myPet.target != player.transform))
            { Destroy(myPet.gameObject); myPet = null; }
            // PetFollower.Spawn is given the player transform to follow.
            if (myPet == null && wantPet) myPet = PetFollower.Spawn(root, Save.pet, Save.petAcc, player.transform);
            if (myPet != null)
            {
                // Out of sight while the player is at sea, on a seat or in the air (birds still fly along).
                bool show = !onBoat && !Riding && (!player.flying || myPet.IsBird);
                if (myPet.gameObject.activeSelf != show) myPet.gameObject.SetActive(show);
                // The name is copied every frame so edits in the panel show at once.
                myPet.petName = Save.petName;
            }
            if (myMount != null)
            {
                Vector3 f = Combat.Flat(player.facing);
                // The mount faces the flat facing with the flight tilt on top; a near-zero facing
                // keeps the last rotation.
                if (f.sqrMagnitude > 1e-4f) myMount.transform.rotation = Quaternion.LookRotation(f) * player.flyTilt;
                myMount.flying = player.flying;
            }
        }

        /// <summary>
        /// Flight on the sword or a flying mount: Space climbs, Ctrl descends, X boosts for
        /// BoostTime, Shift rolls aside; the body banks into turns.
        /// </summary>
        void UpdateFlight(float dt)
        {
            if (player == null) return;
            // The sword toggle on the minus key is read here, before the flight checks, so it also
            // works while walking.
            if (!InputLocked && InputUtil.KeyDown(KeyCode.Minus)) ToggleSword();
            // All four timers count down every frame and may go negative; only their sign is
            // tested.
            boostCd -= dt; evadeCd -= dt; boostT -= dt; evadeSpdT -= dt;
            // A flying mount only flies in the sky. It lands when the player leaves and takes off
            // again on return.
            if (myMount != null && myMount.def.fly && !inSky && player.flying) player.flying = false;
            if (myMount != null && myMount.def.fly && inSky) player.flying = true;
            if (mySword != null) mySword.boost = boostT > 0f;
            // Out of the air, bank and pitch are reset so the next flight starts level.
            if (!player.flying) { flyBank = flyPitch = 0f; return; }
            bool keys = !InputLocked;
            float climb = 0f;
            if (keys && InputUtil.KeyHeld(KeyCode.Space)) climb += 1f;
            if (keys && InputUtil.KeyHeld(KeyCode.LeftControl)) climb -= 1f;
            // Boost lasts BoostTime, and its cooldown is twice that, counted from the press, so
            // the boost itself uses half the wait.
            if (keys && InputUtil.KeyDown(KeyCode.X) && boostCd <= 0f)
            { boostT = BoostTime; boostCd = BoostTime * 2f; Sfx.Play(Snd.Blink, 0.6f, 0.8f); }
            if (keys && InputUtil.KeyDown(KeyCode.LeftShift) && evadeCd <= 0f) { evadeCd = EvadeCd; evadeSpdT = RollTime; }
            Vector3 p = player.transform.position;
            // The facing falls back to world forward when it has no flat length.
            Vector3 fw = Combat.Flat(player.facing).sqrMagnitude > 1e-4f ? Combat.Flat(player.facing).normalized : Vector3.forward;
            p.y += climb * FlySpeedUp * dt;
            // The boost pushes forward on top of the walk speed.
            if (boostT > 0f) p += fw * 14f * dt;
            float g = GroundHere(p.x, p.z);
            // Altitude is clamped between 0.3 and FlyCeiling units above the ground at the new
            // x,z, so rising terrain lifts the player.
            p.y = Mathf.Clamp(p.y, g + 0.3f, g + FlyCeiling);
            player.transform.position = p;
            // Bank into turns: the side the move points to, relative to the facing.
            Vector3 mv = Combat.Flat(player.cmd.move);
            // (fw.z, 0, -fw.x) is the right-hand vector of the facing. For forward (0,0,1) it is
            // (1,0,0), so moving right gives side 1 and a bank target of -25 degrees.
            float side = Vector3.Dot(mv, new Vector3(fw.z, 0f, -fw.x));
            // Bank and pitch ease toward their targets at rate 4 per second. Pitch dips 15 degrees
            // per climb unit and adds 12 while boosting.
            flyBank = Mathf.Lerp(flyBank, -side * 25f, dt * 4f);
            flyPitch = Mathf.Lerp(flyPitch, -climb * 15f + (boostT > 0f ? 12f : 0f), dt * 4f);
            // The evade roll spins from 0 to 360 degrees as evadeSpdT runs out; halfway through
            // RollTime it is at 180.
            float roll = evadeSpdT > 0f ? 360f * (1f - evadeSpdT / RollTime) : 0f;
            player.flyTilt = Quaternion.Euler(flyPitch, 0f, flyBank + roll);
        }

        // ---------------- online ----------------

        /// <summary>This player's pet, accessory and the mount under it (-1 if none), for the appearance.</summary>
        void WriteCompanionApp(BinaryWriter w)
        {
            // Three fields in this order. The pet is a short clamped to -1..PetCount-1, the
            // accessory a byte clamped to 0..255, and the summoned mount index a signed byte that
            // is -1 with no mount.
            w.Write((short)Mathf.Clamp(Save.pet, -1, Companions.PetCount - 1));
            w.Write((byte)Mathf.Clamp(Save.petAcc, 0, 255));
            w.Write((sbyte)(myMount != null ? myMount.index : -1));
        }

        /// <summary>Shows another player's pet beside its puppet, and its mount or sword under it.</summary>
        void SyncRemoteCompanions(WorldNet.Remote rm)
        {
            Fighter f = rm.f;
            if (f == null) return;
            // Pet and accessory are folded into one key: pet 3 with accessory 2 gives 770, and -1
            // means the remote has no pet.
            int key = rm.pet < 0 ? -1 : rm.pet * 256 + rm.petAcc;
            remotePets.TryGetValue(rm.id, out PetFollower pet);
            int had = remotePetKey.TryGetValue(rm.id, out int k) ? k : -1;
            // A missing follower or a changed key drops the old one and spawns a new one that
            // follows the puppet's transform.
            if (pet == null || had != key)
            {
                ForgetRemoteCompanions(rm.id);
                if (key >= 0)
                {
                    remotePets[rm.id] = PetFollower.Spawn(root, rm.pet, rm.petAcc, f.transform);
                    remotePetKey[rm.id] = key;
                }
            }
            // Mount and sword live under the puppet, so they go with it.
            MountRig mr = f.GetComponentInChildren<MountRig>();
            // An existing mount rig is replaced when its index differs from the remote's, and one
            // is created when a mount is wanted.
            if (mr != null && mr.index != rm.mount) { Destroy(mr.gameObject); mr = null; }
            if (mr == null && rm.mount >= 0) mr = MountRig.Preview(f.transform, rm.mount);
            if (mr != null)
            {
                Vector3 fw = Combat.Flat(f.facing);
                if (fw.sqrMagnitude > 1e-4f) mr.transform.rotation = Quaternion.LookRotation(fw) * f.flyTilt;
                mr.flying = f.flying;
            }
            // The puppet's flags mirror the received values: mounted with either a mount or the
            // sword, surfing only with the sword.
            f.mounted = mr != null || rm.swordOn;
            f.surfing = rm.swordOn;
            if (f.model == null) return;
            SeatRider(f, mr != null ? mr.def.seat : 0f);
            // The sword is looked up under the model root and removed or built to match swordOn;
            // remote rigs get netTilt set, unlike the one ToggleSword builds.
            SwordRig sw = f.model.root.GetComponentInChildren<SwordRig>();
            if (sw != null && !rm.swordOn) Destroy(sw.gameObject);
            else if (sw == null && rm.swordOn) SwordRig.Build(f.model.root, rm.swordModel, rm.swordColor, rm.swordGlow, rm.swordAura).netTilt = true;
        }

        void ForgetRemoteCompanions(uint id)
        {
            // Both dictionaries are cleared for the id, and the follower object is destroyed if it
            // still exists.
            if (remotePets.TryGetValue(id, out PetFollower pet) && pet != null) Destroy(pet.gameObject);
            remotePets.Remove(id);
            remotePetKey.Remove(id);
        }

        // ---------------- HUD ----------------

        void DrawPetName()
        {
            if (myPet == null || !myPet.gameObject.activeSelf || string.IsNullOrEmpty(Save.petName)) return;
            // The label sits higher over non-bird pets; nothing is drawn when ToGui returns false.
            if (!ToGui(myPet.transform.position + Vector3.up * (myPet.IsBird ? 0.6f : 0.9f), out Vector2 g)) return;
            Gui.Text(new Rect(g.x - 100, g.y - 18, 200, 18), Save.petName, 13, Color.white, TextAnchor.MiddleCenter, 1);
        }

        void DrawRideHud()
        {
            Rect r = new Rect(Gui.W / 2f - 180, Gui.H - 96, 360, 44);
            Gui.RoundRect(r, new Color(0f, 0f, 0f, 0.5f), 12);
            Gui.KeyCap(new Rect(r.x + 12, r.y + 11, 22, 22), "F");
            Gui.Text(new Rect(r.x + 44, r.y, r.width - 54, r.height), "Na garupa (assento " + (mySeat + 1) + ")  •  descer", 16, Color.white, TextAnchor.MiddleLeft, 1);
        }

        /// <summary>The mount slot (N) with its summoning bar; the sword slot (-) and the flight cooldowns.</summary>
        void DrawMountSlot()
        {
            if (Save.level >= Companions.MountLevel)
            {
                Rect r = new Rect(Gui.W / 2f + 362f, Gui.H - 92f, 52f, 52f);
                Gui.GlassInset(r, 12);
                Color c = Save.mount >= 0 ? Companions.Mount(Save.mount).body : new Color(0.4f, 0.4f, 0.45f);
                Gui.RoundRect(new Rect(r.x + 10, r.y + 14, 32, 24), myMount != null ? Color.Lerp(c, Color.white, 0.3f) : c, 6);
                Gui.KeyCap(new Rect(r.x - 4, r.yMax - 16, 20, 20), "N");
                // A mountCastT at or above zero means a summon is in progress; the bar fills as
                // mountCastT / MountCast.
                if (mountCastT >= 0f)
                {
                    Rect bar = new Rect(Gui.W / 2f - 160f, Gui.H * 0.62f, 320f, 14f);
                    Gui.Text(new Rect(bar.x, bar.y - 26f, bar.width, 24f), "Invocando " + Companions.Mount(Save.mount).name, 16, Color.white, TextAnchor.MiddleCenter, 1);
                    Gui.Bar(bar, mountCastT / MountCast, Gui.Accent, new Color(1, 1, 1, 0.12f));
                }
            }
            if (!Save.swordArt) return;
            Rect s = new Rect(Gui.W / 2f + 424f, Gui.H - 92f, 52f, 52f);
            Gui.GlassInset(s, 12);
            Gui.RoundRect(new Rect(s.x + 22, s.y + 8, 8, 36), mySword != null ? Color.white : SwordRig.ColorOf(Save.swordColor), 3);
            Gui.KeyCap(new Rect(s.x - 4, s.yMax - 16, 20, 20), "-");
            // The boost hint shows only while flying: BOOST! during a boost, whole seconds left
            // during the cooldown, otherwise the key.
            if (player == null || !player.flying) return;
            string boost = boostT > 0f ? "BOOST!" : boostCd > 0f ? "boost " + Mathf.CeilToInt(boostCd) + " s" : "X boost";
            Gui.Text(new Rect(s.x - 60, s.y - 26, 172, 22), boost + "  •  Espaço/Ctrl altura", 13, Gui.Electric, TextAnchor.MiddleCenter, 1);
        }

        // ---------------- Companheiros (P) ----------------

        void DrawCompanions()
        {
            Rect r = new Rect(Gui.W / 2f - 460, Gui.H / 2f - 300, 920, 600);
            Gui.GlassPanel(r);
            Gui.Text(new Rect(r.x + 24, r.y + 16, 400, 34), "Companheiros", 26, Gui.Accent, TextAnchor.UpperLeft, 2);
            if (Gui.Button(new Rect(r.xMax - 54, r.y + 14, 38, 34), "X", Gui.PanelLight, 16)) { showCompanions = false; return; }
            // Switching tab resets the selection to the first entry.
            for (int i = 0; i < CompTabs.Length; i++)
                if (Gui.Button(new Rect(r.x + 24 + i * 190, r.y + 60, 180, 36), CompTabs[i], Gui.PanelLight, 15, compTab == i)) { compTab = i; compSel = 0; }
            Rect list = new Rect(r.x + 24, r.y + 112, 360, r.height - 136);
            Rect side = new Rect(r.x + 404, r.y + 112, r.width - 428, r.height - 136);
            // Cleared each frame and set only by DrawPetTab, so the flag drops whenever the pet
            // tab is not drawn.
            petNameFocused = false;
            if (compTab == 0) DrawPetTab(list, side);
            else if (compTab == 1) DrawMountTab(list, side);
            else DrawSwordTab(side);
            DrawCompPreview(new Rect(side.x, side.yMax - 250, 250, 250));
        }

        void DrawPetTab(Rect list, Rect side)
        {
            // The selection is clamped, since compSel may carry over from a tab with more entries.
            compSel = Mathf.Clamp(compSel, 0, Companions.PetCount - 1);
            for (int i = 0; i < Companions.PetCount; i++)
            {
                PetDef d = Companions.Pets[i];
                // Tags mark the pet that is with you, nothing for owned ones, and the price
                // otherwise.
                string tag = Save.pet == i ? "  (com você)" : PetOwned(i) ? "" : "  •  " + d.price + " ouro";
                if (Gui.Button(new Rect(list.x, list.y + i * 42, list.width, 38), d.name + tag, Gui.PanelLight, 15, compSel == i)) compSel = i;
            }
            PetDef sel = Companions.Pets[compSel];
            Gui.Text(new Rect(side.x, side.y, side.width, 30), sel.name, 22, Color.white, TextAnchor.UpperLeft, 2);
            float y = side.y + 40;
            if (!PetOwned(compSel))
            {
                if (Gui.Button(new Rect(side.x, y, 220, 38), "Comprar  (" + sel.price + " ouro)", Gui.PanelLight, 15))
                {
                    // Buying deducts the price, records ownership, equips the pet and saves.
                    if (Save.gold < sel.price) Toast("Ouro insuficiente", "precisa de " + sel.price + " de ouro", C("ff8a5c"));
                    else { Save.gold -= sel.price; Save.pets.Add(compSel); Save.pet = compSel; WorldSave.Save(); Toast(sel.name + " é seu!", "ele vai te seguir por aí", Gui.Accent); }
                }
            }
            else if (Save.pet == compSel)
            {
                if (Gui.Button(new Rect(side.x, y, 220, 38), "Guardar mascote", Gui.PanelLight, 15)) { Save.pet = -1; WorldSave.Save(); }
            }
            else if (Gui.Button(new Rect(side.x, y, 220, 38), "Levar comigo", Gui.PanelLight, 15)) { Save.pet = compSel; WorldSave.Save(); }
            y += 52;
            int acc = Mathf.Clamp(Save.petAcc, 0, Companions.PetAccessories.Length - 1);
            Gui.Text(new Rect(side.x, y, 120, 36), "Acessório", 16, Gui.GlassSub, TextAnchor.MiddleLeft, 1);
            // Accessory arrows wrap: from 0 the left arrow goes to the last entry.
            if (Gui.Button(new Rect(side.x + 120, y, 36, 36), "<", Gui.PanelLight, 16)) { Save.petAcc = (acc + Companions.PetAccessories.Length - 1) % Companions.PetAccessories.Length; WorldSave.Save(); }
            Gui.Text(new Rect(side.x + 160, y, 180, 36), Companions.PetAccessories[acc], 16, Color.white, TextAnchor.MiddleCenter, 1);
            if (Gui.Button(new Rect(side.x + 344, y, 36, 36), ">", Gui.PanelLight, 16)) { Save.petAcc = (acc + 1) % Companions.PetAccessories.Length; WorldSave.Save(); }
            y += 48;
            Gui.Text(new Rect(side.x, y, 120, 40), "Nome", 16, Gui.GlassSub, TextAnchor.MiddleLeft, 1);
            GUI.SetNextControlName("PetName");
            string nm = Gui.Field(new Rect(side.x + 120, y, 260, 40), Save.petName, 16, false, "PetName");
            // Any keyboard focus counts as editing the name here, which blocks the P key in
            // UpdateCompanions.
            petNameFocused = GUIUtility.keyboardControl != 0;
            // The name is saved on every change, so each keystroke writes the save.
            if (nm != Save.petName) { Save.petName = nm; WorldSave.Save(); }
        }

        /// <summary>
        /// Free pets (price 0) count as owned without being in the list.
        /// </summary>
        bool PetOwned(int i) { return Companions.Pets[i].price == 0 || Save.pets.Contains(i); }

        void DrawMountTab(Rect list, Rect side)
        {
            compSel = Mathf.Clamp(compSel, 0, Companions.Mounts.Length - 1);
            for (int i = 0; i < Companions.Mounts.Length; i++)
            {
                MountDef d = Companions.Mounts[i];
                string tag = Save.mount == i ? "  (equipada)" : d.fly ? "  •  guarda imperial" : "";
                if (Gui.Button(new Rect(list.x, list.y + i * 42, list.width, 38), d.name + tag, Gui.PanelLight, 15, compSel == i)) compSel = i;
            }
            MountDef sel = Companions.Mounts[compSel];
            Gui.Text(new Rect(side.x, side.y, side.width, 30), sel.name, 22, Color.white, TextAnchor.UpperLeft, 2);
            Gui.Text(new Rect(side.x, side.y + 36, side.width, 60), sel.desc, 15, Gui.GlassSub, TextAnchor.UpperLeft, 1);
            float y = side.y + 104;
            // The flying mounts belong to the imperial guard: not for sale.
            if (sel.fly) { Gui.Text(new Rect(side.x, y, side.width, 30), "Ainda não está à venda.", 16, Gui.GlassSub, TextAnchor.MiddleLeft, 1); return; }
            if (Save.level < Companions.MountLevel) { Gui.Text(new Rect(side.x, y, side.width, 30), "Libera no nível " + Companions.MountLevel, 16, Gui.GlassSub, TextAnchor.MiddleLeft, 1); return; }
            if (Save.mount == compSel) Gui.Text(new Rect(side.x, y, side.width, 30), "Equipada  •  N para invocar", 16, Gui.Accent, TextAnchor.MiddleLeft, 1);
            else if (Gui.Button(new Rect(side.x, y, 220, 38), "Equipar", Gui.PanelLight, 15))
            {
                // A summoned mount is dismissed first, so the live rig cannot stay a different
                // mount from the equipped one.
                if (myMount != null) Dismount();
                Save.mount = compSel; WorldSave.Save();
            }
        }

        void DrawSwordTab(Rect side)
        {
            if (!Save.swordArt)
            {
                Gui.Text(new Rect(side.x, side.y, side.width, 80), "Aprenda a Arte da Espada Voadora com o Ancião da Torre Celestial, em Himmelstor (nível 50).", 16, Gui.GlassSub, TextAnchor.UpperLeft, 1);
                return;
            }
            // The four settings are packed into decimal digits to detect a change after the
            // buttons: model 2, colour 3, glow 1, aura 0 gives 2310.
            int before = Save.swordModel * 1000 + Save.swordColor * 100 + Save.swordGlowLv * 10 + Save.swordAuraLv;
            float y = side.y;
            Save.swordModel = Cycle(new Rect(side.x, y, side.width, 36), "Modelo", SwordRig.ModelNames, Save.swordModel); y += 46;
            Save.swordColor = Cycle(new Rect(side.x, y, side.width, 36), "Cor", SwordRig.ColorNames, Save.swordColor); y += 46;
            Save.swordGlowLv = Upgrade(new Rect(side.x, y, side.width, 36), "Brilho", Save.swordGlowLv); y += 46;
            Save.swordAuraLv = Upgrade(new Rect(side.x, y, side.width, 36), "Aura", Save.swordAuraLv);
            // Nothing changed, so there is no save and no rebuild.
            if (Save.swordModel * 1000 + Save.swordColor * 100 + Save.swordGlowLv * 10 + Save.swordAuraLv == before) return;
            WorldSave.Save();
            // An active board is rebuilt with the new look.
            if (mySword != null && player != null)
            {
                Destroy(mySword.gameObject);
                mySword = SwordRig.Build(player.model.root, Save.swordModel, Save.swordColor, Save.swordGlowLv, Save.swordAuraLv);
            }
        }

        int Cycle(Rect r, string label, string[] names, int cur)
        {
            // cur is clamped, then the arrows wrap around the names list both ways.
            cur = Mathf.Clamp(cur, 0, names.Length - 1);
            Gui.Text(new Rect(r.x, r.y, 120, r.height), label, 16, Gui.GlassSub, TextAnchor.MiddleLeft, 1);
            if (Gui.Button(new Rect(r.x + 120, r.y, 36, r.height), "<", Gui.PanelLight, 16)) cur = (cur + names.Length - 1) % names.Length;
            Gui.Text(new Rect(r.x + 160, r.y, 200, r.height), names[cur], 16, Color.white, TextAnchor.MiddleCenter, 1);
            if (Gui.Button(new Rect(r.x + 364, r.y, 36, r.height), ">", Gui.PanelLight, 16)) cur = (cur + 1) % names.Length;
            return cur;
        }

        /// <summary>Glow and aura go up one level at a time (max 3), 5000 gold per level reached.</summary>
        int Upgrade(Rect r, string label, int lv)
        {
            Gui.Text(new Rect(r.x, r.y, 260, r.height), label + "  " + lv + " / 3", 16, Gui.GlassSub, TextAnchor.MiddleLeft, 1);
            if (lv >= 3) return lv;
            // The next level costs 5000, 10000, then 15000 gold, 30000 for all three. The caller
            // saves when the level changed.
            int price = 5000 * (lv + 1);
            if (!Gui.Button(new Rect(r.x + 260, r.y, 200, r.height), "Melhorar  (" + price + ")", Gui.PanelLight, 14)) return lv;
            if (Save.gold < price) { Toast("Ouro insuficiente", "precisa de " + price + " de ouro", C("ff8a5c")); return lv; }
            Save.gold -= price;
            return lv + 1;
        }

        /// <summary>The selected pet or mount turning on a stage far below the world, seen by its own camera.</summary>
        void DrawCompPreview(Rect r)
        {
            if (compTab == 2) return;
            if (compStage == null)
            {
                // The stage, holder, camera and 512x512 render texture are built once and reused.
                // The camera is disabled and rendered by hand below.
                compStage = new GameObject("CompanionStage").transform;
                compStage.SetParent(root, false);
                compStage.position = new Vector3(-3000f, -400f, 3000f);
                compHolder = VoxelFactory.Pivot(compStage, Vector3.zero, "Holder");
                var camO = new GameObject("CompanionCam"); camO.transform.SetParent(compStage, false);
                compCam = camO.AddComponent<Camera>(); compCam.enabled = false;
                compCam.clearFlags = CameraClearFlags.SolidColor;
                compCam.backgroundColor = new Color(0.07f, 0.06f, 0.12f, 1f);
                compCam.fieldOfView = 40f; compCam.nearClipPlane = 0.1f; compCam.farClipPlane = 40f;
                compRT = new RenderTexture(512, 512, 16) { name = "CompanionRT" };
                compCam.targetTexture = compRT;
            }
            // The key changes with tab, selection and, for pets, accessory; mount tab selection 4
            // gives 140. Only a new key rebuilds the model.
            int key = compTab * 100 + compSel * 10 + (compTab == 0 ? Save.petAcc : 0);
            if (key != compPreviewKey)
            {
                compPreviewKey = key;
                ClearChildren(compHolder);
                // Pets are small and mounts large: the camera stands back accordingly.
                float size;
                if (compTab == 0) { Companions.BuildPet(compHolder, Companions.Pets[compSel], Save.petAcc); size = 1.2f; }
                else { MountRig.Preview(compHolder, compSel).calm = true; size = Companions.Mounts[compSel].fly ? 9f : 4f; }
                // A size of 4 puts the camera at (0, 2, -6.4) from the stage, aimed at a point 1.2
                // units above the stage centre.
                compCam.transform.localPosition = new Vector3(0f, size * 0.5f, -size * 1.6f);
                compCam.transform.rotation = Quaternion.LookRotation(compStage.position + Vector3.up * size * 0.3f - compCam.transform.position);
            }
            // The holder turns 40 degrees per unscaled second, starting from 180 degrees.
            compHolder.localRotation = Quaternion.Euler(0f, 180f + Time.unscaledTime * 40f, 0f);
            // Fog is switched off for the manual render and restored afterwards, so the world's
            // fog setting is left as it was.
            bool wasFog = RenderSettings.fog; RenderSettings.fog = false;
            compCam.Render();
            RenderSettings.fog = wasFog;
            GUI.DrawTexture(r, compRT);
        }
    }
}
