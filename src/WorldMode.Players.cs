/*
 * Handles the other players around us. UpdatePlayerInteractables keeps one interactable per
 * visible remote player; using it sets cardId, and DrawPlayerCard then draws that player's card.
 * The card's buttons relay invites, inspection requests and whispers to the other client.
 * OnPlayerMessage there answers with dialogs, accept/decline relays or inspection data. State is
 * shared through fields: cardId, remoteInter, duelWith, tradeWith with its lock flags, and
 * inspect. UpdatePkFx, UpdateStatusSync and UpdateFxSync run on timers to show PK rings and
 * broadcast our status and recorded effects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---------------- other players in the world ----------------

        /// <summary>One interactable per visible remote player: F opens their card.</summary>
        void UpdatePlayerInteractables()
        {
            // remoteInter maps each remote id to its interactable, which is also in interactables.
            // Position and prompt are refreshed every call.
            var net = WorldNet.I;
            foreach (var rm in net.remotes.Values)
            {
                if (rm.f == null) continue;
                if (!remoteInter.TryGetValue(rm.id, out var it))
                {
                    // The id is copied into a local so each lambda opens its own player's card.
                    uint id = rm.id;
                    it = new Interactable { radius = 3f, use = () => OpenCard(id) };
                    remoteInter[id] = it;
                    interactables.Add(it);
                }
                it.pos = rm.f.transform.position;
                it.prompt = "Falar com " + rm.name;
            }
            // Entries whose player left or has no fighter are then removed.
            DropRemoteInteractables(false);
        }

        void DropRemoteInteractables(bool all)
        {
            List<uint> gone = null;
            foreach (var kv in remoteInter)
                if (all || !WorldNet.I.remotes.TryGetValue(kv.Key, out var rm) || rm.f == null)
                    (gone ??= new List<uint>()).Add(kv.Key);
            if (gone == null) return;
            foreach (uint id in gone)
            {
                interactables.Remove(remoteInter[id]);
                remoteInter.Remove(id);
                // A card open for a removed player closes.
                if (cardId == id) cardId = 0;
            }
        }

        void OpenCard(uint id)
        {
            cardId = id;
            // A card opened this way sits at the fixed right-side spot, not at the mouse.
            cardAtMouse = false;
            cardOpenAt = Time.unscaledTime;
            Sfx.Play(Snd.Click, 0.5f, 1.1f);
        }

        void DrawPlayerCard()
        {
            if (cardId == 0) return;
            // The card closes itself once its player leaves or loses their fighter.
            if (WorldNet.I == null || !WorldNet.I.remotes.TryGetValue(cardId, out var rm) || rm.f == null) { cardId = 0; return; }
            uint id = cardId;
            // Actions are rebuilt on every draw so they follow the current state. Invite shows
            // only outside our party, friend only for non-friends, trade only with no trade window
            // open, duel only outside a duel.
            var acts = new List<CardAction>();
            if (!partyIds.Contains(id))
                acts.Add(new CardAction { icon = "star", label = "Convidar para o grupo", color = PartyCol, run = () => InviteToPartyByName(rm.name) });
            if (!Save.friends.Contains(rm.name))
                acts.Add(new CardAction { icon = "heart", label = "Adicionar amigo", color = PartyCol, run = () => SendFriendRequest(rm.name) });
            acts.Add(new CardAction { icon = "eye", label = "Sussurrar", color = WhisperCol, run = () => OpenChatWith("/w " + rm.name + " ") });
            acts.Add(new CardAction { icon = "eye", label = "Inspecionar", color = Color.white, run = () => WorldNet.I.SendRelay(id, Payload(SInspectReq, null)) });
            if (!showTrade)
                acts.Add(new CardAction { icon = "coin", label = "Propor troca", color = Gui.Accent, run = () => { WorldNet.I.SendRelay(id, Payload(STradeInvite, w => w.Write(MyName))); AddChat("Troca", "Pedido de troca enviado para " + rm.name + ".", Gui.Accent); } });
            if (duelWith == 0)
                acts.Add(new CardAction { icon = "sword", label = "Desafiar para duelo", color = PkCol, run = () => { WorldNet.I.SendRelay(id, Payload(SDuelInvite, w => w.Write(MyName))); duelInviteUntil = Time.time + 20f; AddChat("Duelo", "Desafio enviado para " + rm.name + ".", PkCol); } });

            // Height is 150 plus 50 per action; five actions give 400. At the mouse, the card is
            // clamped to stay on screen.
            float h = 150f + acts.Count * 50f;
            Rect r = cardAtMouse ? new Rect(Mathf.Min(cardMouse.x, Gui.W - 380), Mathf.Min(cardMouse.y, Gui.H - h - 20), 360, h) : new Rect(Gui.W - 400, 220, 360, h);
            cardRect = r;
            Gui.GlassPanel(r, 16);
            Gui.TextFit(new Rect(r.x + 18, r.y + 14, r.width - 36, 34), (rm.guildTag != "" ? "[" + rm.guildTag + "] " : "") + rm.name, 24, Color.white, TextAnchor.UpperLeft, 2);
            // Faction is shown only for values 1–3, which index FactionNames from 0.
            string fac = rm.faction >= 1 && rm.faction <= 3 ? "  •  " + WorldGen.FactionNames[rm.faction - 1] : "";
            Gui.TextFit(new Rect(r.x + 18, r.y + 50, r.width - 36, 24), "Nível " + rm.level + fac, 16, Gui.GlassSub);
            float frac = rm.f.HpFrac;
            string pw = "";
            if (remoteStatus.TryGetValue(id, out var st)) pw = "Poder " + st.power;
            Gui.Bar(new Rect(r.x + 18, r.y + 84, r.width - 36, 10), frac, new Color(0.42f, 0.95f, 0.6f), new Color(1, 1, 1, 0.12f));
            Gui.Text(new Rect(r.x + 18, r.y + 100, r.width - 36, 24), pw + (remotePvp.TryGetValue(id, out bool pk) && pk ? "   PK" : ""), 15, Gui.GlassHint);
            float y = r.y + 136;
            foreach (var a in acts)
            {
                // A click closes the card before running the action, and the return skips the
                // remaining buttons that frame.
                if (Gui.Button(new Rect(r.x + 18, y, r.width - 36, 42), a.label, Color.Lerp(Gui.PanelLight, a.color, 0.25f), 16))
                {
                    cardId = 0;
                    a.run();
                    return;
                }
                y += 50;
            }
        }

        void DrawInspect()
        {
            if (inspect == null) return;
            Rect p = new Rect(Gui.W / 2f - 420, 110, 840, 760);
            Gui.Box(p, new Color(0.05f, 0.06f, 0.10f, 0.97f), Gui.Accent);
            Gui.TextFit(new Rect(p.x + 30, p.y + 18, 600, 44), inspect.name, 32, Color.white, TextAnchor.UpperLeft, 2);
            if (Gui.Button(new Rect(p.xMax - 200, p.y + 18, 170, 44), "FECHAR", Gui.PanelLight, 18)) { inspect = null; return; }
            // bestWeapon is clamped into the Names range before it indexes the array.
            Gui.Text(new Rect(p.x + 30, p.y + 66, p.width - 60, 26), "Nível " + inspect.level + "   •   Poder " + inspect.power + "   •   Melhor arma: " + WeaponRegistry.Names[Mathf.Clamp(inspect.bestWeapon, 0, WeaponRegistry.Names.Length - 1)] + " (maestria " + inspect.bestWeaponLv + ")", 17, Gui.GlassSub);
            float y = p.y + 110;
            Gui.Text(new Rect(p.x + 30, y, 400, 30), "EQUIPADO", 20, Color.white);
            y += 36;
            foreach (Item it in inspect.equipped)
            {
                Gui.GlassRow(new Rect(p.x + 30, y, p.width - 60, 40), false, false);
                Gui.TextFit(new Rect(p.x + 44, y + 8, p.width - 90, 26), ItemLabel(it), 17, Color.white);
                y += 44;
            }
            y += 16;
            Gui.Text(new Rect(p.x + 30, y, 400, 30), "MOCHILA (" + inspect.bag.Count + ")", 20, Color.white);
            y += 36;
            // The scroll content is 44 units per bag item.
            Rect view = new Rect(0, 0, p.width - 80, inspect.bag.Count * 44f);
            inspectScroll = GUI.BeginScrollView(new Rect(p.x + 30, y, p.width - 60, p.yMax - 20 - y), inspectScroll, view);
            for (int i = 0; i < inspect.bag.Count; i++)
                Gui.TextFit(new Rect(14, i * 44f + 8, view.width - 28, 26), ItemLabel(inspect.bag[i]), 16, new Color(1, 1, 1, 0.85f));
            GUI.EndScrollView();
        }

        // ---------------- PK, status and effects ----------------

        bool PkOf(Fighter f)
        {
            if (f == null) return false;
            // Our own flag is pkOn. Remote players look up remotePvp by netId, and any other
            // fighter is never PK.
            if (f == player) return pkOn;
            return f.remotePlayer && remotePvp.TryGetValue(f.netId, out bool on) && on;
        }

        /// <summary>Two players who both turned PK on may fight each other.</summary>
        bool PkWith(Fighter a, Fighter b)
        {
            if (a == null || b == null || a == b) return false;
            return PkOf(a) && PkOf(b);
        }

        /// <summary>A red ring pulses under every PK player near us.</summary>
        void UpdatePkFx(Vector3 pp)
        {
            pkFxT -= Time.deltaTime;
            bool pulse = pkFxT <= 0f;
            if (pulse) pkFxT = 1.2f;
            foreach (Fighter f in fighters)
            {
                if (f == null || !(f == player || f.remotePlayer)) continue;
                // PK players within 60 units get one larger ring when their state turns on, then a
                // smaller pulse every 1.2 seconds while it stays on.
                bool on = PkOf(f) && (f.transform.position - pp).sqrMagnitude < 60f * 60f;
                pkRingState.TryGetValue(f, out bool was);
                if (on != was)
                {
                    pkRingState[f] = on;
                    if (on) Fx.Ring(f.transform.position + Vector3.up * 0.1f, 0.4f, PkCol, 32, 5f, 0.06f, 0.08f, 0.6f);
                }
                else if (on && pulse) Fx.Ring(f.transform.position + Vector3.up * 0.1f, 0.6f, PkCol, 24, 1.6f, 0.04f, 0.05f, 0.9f);
            }
            List<Fighter> gone = null;
            // Destroyed fighters compare equal to null under Unity's ==, so their entries are
            // removed here.
            foreach (var f in pkRingState.Keys) if (f == null) (gone ??= new List<Fighter>()).Add(f);
            if (gone != null) foreach (var f in gone) pkRingState.Remove(f);
        }

        /// <summary>Once a second: our life, power and PK flag to everyone; every few seconds, who is online.</summary>
        void UpdateStatusSync()
        {
            // Offline, all remote interactables are dropped and any party is cleared.
            if (!WorldNet.Online)
            {
                if (remoteInter.Count > 0) DropRemoteInteractables(true);
                if (InParty) ClearParty();
                return;
            }
            float dt = Time.unscaledDeltaTime;
            statusTimer -= dt;
            if (statusTimer <= 0f && player != null)
            {
                // Once a second we broadcast life, max life, gear power and the PK flag.
                statusTimer = 1f;
                float hp = player.hp, max = player.maxHp;
                int power = GearPower();
                bool pk = pkOn;
                WorldNet.I.SendBroadcast(Payload(BStatus, w => { w.Write(hp); w.Write(max); w.Write(power); w.Write(pk); }));
            }
            whoTimer -= dt;
            if (whoTimer <= 0f)
            {
                // The online list is asked for every 3 seconds while the social panel is open,
                // otherwise every 15.
                whoTimer = showSocial ? 3f : 15f;
                // The server answers with the online list and our guild (SoGuildData or SoNoGuild).
                WorldNet.I.SendSocial(WorldProto.SoWho, null);
            }
        }

        /// <summary>Effects recorded by NetSync (our weapons, spells, sounds) go out to everyone near.</summary>
        void UpdateFxSync()
        {
            // NetSync.WorldOn follows the online state each frame, even while offline.
            NetSync.WorldOn = WorldNet.Online;
            if (!WorldNet.Online) return;
            fxSendTimer -= Time.unscaledDeltaTime;
            if (fxSendTimer > 0f) return;
            // Recorded events go out in one batch every 0.1 s, length-prefixed. A null batch means
            // nothing to send.
            fxSendTimer = 0.1f;
            byte[] ev = NetSync.TakeEvents();
            if (ev == null) return;
            WorldNet.I.SendBroadcast(Payload(BFx, w => { w.Write(ev.Length); w.Write(ev); }));
        }

        // ---------------- duels, trades, inspection ----------------

        void OnPlayerMessage(uint from, byte kind, BinaryReader r)
        {
            var net = WorldNet.I;
            switch (kind)
            {
                case SDuelInvite:
                {
                    string name = r.ReadString();
                    // An invite during a duel is declined at once with no dialog.
                    if (duelWith != 0) { net.SendRelay(from, Payload(SDuelDecline, w => w.Write(MyName))); break; }
                    duelInviteUntil = Time.time + 20f;
                    dialog = new Dialog { title = "Desafio de duelo", color = PkCol, text = name + " desafiou você para um duelo. Quem cair primeiro perde (ninguém morre)." };
                    dialog.Add("Aceitar", () => { dialog = null; net.SendRelay(from, Payload(SDuelAccept, w => w.Write(MyName))); BeginDuel(from); });
                    dialog.Add("Recusar", () => { dialog = null; net.SendRelay(from, Payload(SDuelDecline, w => w.Write(MyName))); });
                    break;
                }
                case SDuelAccept:
                    // The name is read only to consume the payload. The duel starts only if we are
                    // not already in one.
                    r.ReadString();
                    if (duelWith == 0) BeginDuel(from);
                    break;
                case SDuelDecline:
                    duelInviteUntil = 0f;
                    AddChat("Duelo", r.ReadString() + " recusou o duelo.", PkCol);
                    break;
                case SDuelEnd:
                    // SDuelEnd counts only from the current opponent, and it means we won.
                    if (from != duelWith) break;
                    duelWith = 0;
                    if (duelMark != null) { Destroy(duelMark.gameObject); duelMark = null; }
                    Fx.Banner("VITÓRIA!", "você venceu o duelo contra " + NameIn(from), Gui.Accent, 2.6f);
                    AddChat("Duelo", "Você venceu o duelo contra " + NameIn(from) + "!", Gui.Accent);
                    break;
                case STradeInvite:
                {
                    string name = r.ReadString();
                    // An invite while a trade window is open is declined at once.
                    if (showTrade) { net.SendRelay(from, Payload(STradeDecline, w => w.Write(MyName))); break; }
                    dialog = new Dialog { title = "Pedido de troca", color = Gui.Accent, text = name + " quer trocar itens com você." };
                    dialog.Add("Aceitar", () => { dialog = null; net.SendRelay(from, Payload(STradeAccept, w => w.Write(MyName))); OpenTrade(from); });
                    dialog.Add("Recusar", () => { dialog = null; net.SendRelay(from, Payload(STradeDecline, w => w.Write(MyName))); });
                    break;
                }
                case STradeAccept:
                    r.ReadString();
                    if (!showTrade) OpenTrade(from);
                    break;
                case STradeDecline:
                    AddChat("Troca", r.ReadString() + " recusou a troca.", Gui.Accent);
                    break;
                case STradeOffer:
                {
                    // Trade messages from anyone but tradeWith are ignored. An offer replaces
                    // their whole list and gold.
                    if (from != tradeWith) break;
                    tradeTheirGold = r.ReadInt32();
                    int n = r.ReadInt32();
                    tradeTheirs = new List<Item>();
                    for (int i = 0; i < n; i++) tradeTheirs.Add(JsonUtility.FromJson<Item>(r.ReadString()));
                    tradeLockMine = tradeLockTheirs = false;   // a new offer unlocks both sides
                    break;
                }
                case STradeLock:
                    if (from != tradeWith) break;
                    tradeLockTheirs = r.ReadBoolean();
                    // The trade finishes here only when both locks are set.
                    if (tradeLockMine && tradeLockTheirs) FinishTrade();
                    break;
                case STradeCancel:
                    if (from != tradeWith) break;
                    CloseTrade(false);
                    AddChat("Troca", "A troca foi cancelada.", Gui.Accent);
                    break;
                case SInspectReq:
                    // An inspection request is answered with the data WriteInspect fills in.
                    net.SendRelay(from, Payload(SInspectData, WriteInspect));
                    break;
                case SInspectData:
                {
                    // The read order must match WriteInspect: name, level, power, best weapon, its
                    // level and item string, then counted equipped and bag items as JSON.
                    var d = new InspectData { id = from, name = r.ReadString(), level = r.ReadInt32(), power = r.ReadInt32(), bestWeapon = r.ReadInt32(), bestWeaponLv = r.ReadInt32(), bestWeaponItem = r.ReadString() };
                    int n = r.ReadInt32();
                    for (int i = 0; i < n; i++) d.equipped.Add(JsonUtility.FromJson<Item>(r.ReadString()));
                    n = r.ReadInt32();
                    for (int i = 0; i < n; i++) d.bag.Add(JsonUtility.FromJson<Item>(r.ReadString()));
                    inspect = d;
                    // The scroll resets so a new inspection opens at the top of the bag.
                    inspectScroll = Vector2.zero;
                    break;
                }
            }
        }

        void BeginDuel(uint with)
        {
            duelWith = with;
            duelStart = Time.time;
            Fighter other = RemoteFighter(with);
            // The duel centre is the midpoint of both players. Without the opponent's fighter it
            // is our own position, and with no player it is zero.
            duelCenter = player == null ? Vector3.zero : other == null ? player.transform.position : (player.transform.position + other.transform.position) * 0.5f;
            Fx.Banner("DUELO!", "contra " + NameIn(with), PkCol, 2.2f);
            AddChat("Duelo", "Duelo contra " + NameIn(with) + " começou!", PkCol);
        }
    }
}
