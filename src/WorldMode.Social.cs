/*
 * Runs the party, friends and guild features and draws the social panel. Local actions check the
 * current state, build a payload and send it through WorldNet. Replies come back through two entry
 * points: OnServerSocial for server answers and OnSocial for payloads from other players. Both
 * update the state shared here: partyIds, partyNames and partyLeader, the friend list in Save, and
 * the current guild. The party is run by its leader, who adds members as they accept and pushes
 * the whole roster to everyone. Members replace their local roster with each roster they receive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Counts the leader too, because the leader's own id is the first entry added to partyIds.
        /// </summary>
        const int PartyMax = 5;
        bool pkOn;
        /// <summary>
        /// Set once CreateGuild has taken the gold and is waiting for the server. A later
        /// SoGuildData clears it and confirms the guild; a SoGuildError clears it and refunds the
        /// gold.
        /// </summary>
        bool guildPending;

        /// <summary>
        /// Indexed by gColA and gColB. The chosen colours are packed with ToRGB before they are
        /// sent.
        /// </summary>
        static readonly Color[] GuildPalette =
        {
            new Color(0.93f, 0.26f, 0.24f), new Color(1f, 0.55f, 0.2f), new Color(1f, 0.84f, 0.3f),
            new Color(0.55f, 0.85f, 0.3f), new Color(0.2f, 0.7f, 0.45f), new Color(0.25f, 0.8f, 0.85f),
            new Color(0.3f, 0.55f, 0.95f), new Color(0.45f, 0.35f, 0.85f), new Color(0.75f, 0.4f, 0.9f),
            new Color(0.95f, 0.5f, 0.75f), new Color(0.95f, 0.95f, 0.95f), new Color(0.12f, 0.12f, 0.16f),
        };
        /// <summary>
        /// Parallel to EmblemArt; both hold eight entries, so an emblem index picks a name and a
        /// picture alike.
        /// </summary>
        static readonly string[] EmblemNames = { "Escudo", "Espada", "Coroa", "Estrela", "Lua", "Chama", "Folha", "Caveira" };
        // 5x5 pictures of the emblems, drawn in the main colour over the background colour.
        static readonly string[] EmblemArt =
        {
            "#####|#####|#####|.###.|..#..", "..#..|..#..|..#..|#####|..#..", "#.#.#|#####|#####|#####|.....",
            "..#..|#####|.###.|.#.#.|#...#", ".###.|##...|#....|##...|.###.", "..#..|.##..|.###.|#####|.###.",
            "...##|..###|.###.|###..|#....", ".###.|#.#.#|#####|.###.|.#.#.",
        };
        /// <summary>
        /// Parallel to RoleIcons; both hold four entries for the same role index.
        /// </summary>
        static readonly string[] RoleNames = { "Dano", "Tanque", "Suporte", "À distância" };
        static readonly string[] RoleIcons = { "sword", "shield", "heart", "eye" };
        static Color GuildCol => new Color(0.5f, 1f, 0.62f);

        /// <summary>
        /// A party of one is possible: whoever receives the first acceptance adds itself before
        /// adding the new member.
        /// </summary>
        bool InParty => partyIds.Count > 0;

        /// <summary>Packed 0xRRGGBB colour, as guilds keep them.</summary>
        static Color RGB(int c) => new Color(((c >> 16) & 255) / 255f, ((c >> 8) & 255) / 255f, (c & 255) / 255f);
        /// <summary>
        /// Inverse of RGB, rounding each channel to 0..255. For example, Color(1, 0.55, 0.2) gives
        /// 255, 140 and 51, packed as 0xFF8C33.
        /// </summary>
        static int ToRGB(Color c) => (Mathf.RoundToInt(c.r * 255) << 16) | (Mathf.RoundToInt(c.g * 255) << 8) | Mathf.RoundToInt(c.b * 255);

        /// <summary>
        /// Fills the background, then draws the 5x5 grid across the middle 70% of the width with a
        /// 15% margin. For a 50-pixel rect each cell is 7 pixels and the grid starts 7.5 pixels in.
        /// Cell size comes from the width only, so cells stay square and the height only moves the
        /// top offset.
        /// </summary>
        void DrawEmblem(Rect r, int emblem, Color main, Color back)
        {
            Gui.RoundRect(r, back, r.width * 0.18f);
            // Clamping makes an out-of-range emblem byte draw the first or last picture instead of
            // throwing.
            string[] rows = EmblemArt[Mathf.Clamp(emblem, 0, EmblemArt.Length - 1)].Split('|');
            float cell = r.width * 0.7f / 5f, ox = r.x + r.width * 0.15f, oy = r.y + r.height * 0.15f;
            for (int y = 0; y < 5; y++)
                for (int x = 0; x < 5; x++)
                    if (rows[y][x] == '#') Gui.Rect(new Rect(ox + x * cell, oy + y * cell, cell, cell), main);
        }

        /// <summary>
        /// Looks in the party roster first, then among live remotes, and falls back to "?".
        /// SendPartyState uses it, so a roster can carry "?" for a member whose name was never
        /// seen.
        /// </summary>
        string NameIn(uint id)
        {
            if (partyNames.TryGetValue(id, out string n)) return n;
            if (WorldNet.I != null && WorldNet.I.remotes.TryGetValue(id, out var rm)) return rm.name;
            return "?";
        }

        /// <summary>
        /// Returns null when offline or when the id has no live remote.
        /// </summary>
        Fighter RemoteFighter(uint id)
        {
            if (WorldNet.I != null && WorldNet.I.remotes.TryGetValue(id, out var rm)) return rm.f;
            return null;
        }

        /// <summary>
        /// Matches members by name, not by id. A result of 0 means either no guild, no matching
        /// member, or a real role of 0.
        /// </summary>
        int MyGuildRole()
        {
            if (myGuild == null) return 0;
            foreach (GuildMember g in myGuild.members) if (g.name == MyName) return g.role;
            return 0;
        }

        // ---------------- party ----------------

        void InviteToPartyByName(string name)
        {
            name = (name ?? "").Trim();
            if (name.Length == 0 || !NeedOnline()) return;
            // Someone outside any party may invite. They become leader when the first acceptance
            // arrives.
            if (InParty && partyLeader != WorldNet.I.MyId) { AddChat("Grupo", "Só o líder do grupo pode convidar.", PartyCol); return; }
            // With no party the count is 0, so this limit only ever stops a leader.
            if (partyIds.Count >= PartyMax) { AddChat("Grupo", "O grupo está cheio.", PartyCol); return; }
            WorldNet.I.SendToName(name, Payload(SPartyInvite, w => w.Write(MyName)));
            AddChat("Grupo", "Convite enviado para " + name + ".", PartyCol);
        }

        /// <summary>
        /// A leader disbands by relaying SPartyDisband to every other member. A member tells only
        /// the leader, which removes them and resends the roster. The local party is cleared either
        /// way; offline, only that happens.
        /// </summary>
        void LeaveParty()
        {
            if (!InParty) return;
            // Stays 0 offline; it is only read inside the online branch.
            uint me = WorldNet.I != null ? WorldNet.I.MyId : 0;
            if (WorldNet.Online)
            {
                if (partyLeader == me)
                {
                    byte[] pl = Payload(SPartyDisband, null);
                    foreach (uint id in partyIds) if (id != me) WorldNet.I.SendRelay(id, pl);
                }
                else WorldNet.I.SendRelay(partyLeader, Payload(SPartyLeave, null));
            }
            ClearParty();
            AddChat("Grupo", "Você saiu do grupo.", PartyCol);
        }

        void ClearParty()
        {
            partyIds.Clear();
            partyNames.Clear();
            partyLeader = 0;
        }

        /// <summary>The leader sends the member list to every member.</summary>
        void SendPartyState()
        {
            // Layout: leader id, count, then one id and name per member. The SPartyState handler
            // reads fields in this same order.
            byte[] pl = Payload(SPartyState, w =>
            {
                w.Write(partyLeader);
                w.Write(partyIds.Count);
                foreach (uint id in partyIds) { w.Write(id); w.Write(NameIn(id)); }
            });
            // The payload is built once and relayed to each member except ourselves.
            foreach (uint id in partyIds) if (id != WorldNet.I.MyId) WorldNet.I.SendRelay(id, pl);
        }

        /// <summary>A kill shares a third of its XP with the party members near it.</summary>
        void SharePartyXp(int xp, Vector3 pos)
        {
            if (!InParty || !WorldNet.Online || xp <= 0) return;
            // One third, using integer division, with a floor of 1. For example, 10 XP shares 3
            // and 2 XP shares 1.
            int share = Mathf.Max(1, xp / 3);
            // The kill position travels with the share so each receiver can apply its own distance
            // check.
            byte[] pl = Payload(SPartyXp, w => { w.Write(share); w.Write(pos.x); w.Write(pos.y); w.Write(pos.z); });
            foreach (uint id in partyIds) if (id != WorldNet.I.MyId) WorldNet.I.SendRelay(id, pl);
        }

        // ---------------- friends ----------------

        void SendFriendRequest(string name)
        {
            name = (name ?? "").Trim();
            if (name.Length == 0) return;
            if (name == MyName) return;
            // Checked before NeedOnline, so this notice also shows offline.
            if (Save.friends.Contains(name)) { AddChat("Amigos", name + " já é seu amigo.", PartyCol); return; }
            if (!NeedOnline()) return;
            WorldNet.I.SendToName(name, Payload(SFriendReq, w => w.Write(MyName)));
            AddChat("Amigos", "Pedido de amizade enviado para " + name + ".", PartyCol);
        }

        void AddFriend(string name)
        {
            // Ignores duplicates and saves to disk at once. It runs on both sides of a friendship:
            // the accepter adds the requester, and the requester adds the accepter on
            // SFriendAccept.
            if (string.IsNullOrEmpty(name) || Save.friends.Contains(name)) return;
            Save.friends.Add(name);
            WorldSave.Save();
        }

        // ---------------- guild ----------------

        void CreateGuild()
        {
            // The tag is upper-cased before its length is checked.
            string name = (gName ?? "").Trim(), tag = (gTag ?? "").Trim().ToUpperInvariant();
            if (name.Length < 3 || name.Length > 20) { GuildError("O nome precisa ter de 3 a 20 letras."); return; }
            if (tag.Length < 2 || tag.Length > 4) { GuildError("A sigla precisa ter de 2 a 4 letras."); return; }
            if (Save.gold < GuildCost) { GuildError("Você precisa de " + GuildCost + " de ouro."); return; }
            if (!WorldNet.Online) { GuildError("Guildas só existem online."); return; }
            // Gold is taken before the server answers. The pending flag is what lets an error
            // reply refund it.
            Save.gold -= GuildCost;
            guildPending = true;
            // Palette colours and the emblem are copied into locals before the send lambda
            // captures them.
            int colA = ToRGB(GuildPalette[gColA]), colB = ToRGB(GuildPalette[gColB]), em = gEmblem;
            WorldNet.I.SendSocial(WorldProto.SoGuildCreate, w => { w.Write(name); w.Write(tag); w.Write(colA); w.Write(colB); w.Write((byte)em); });
        }

        void LeaveGuild()
        {
            if (myGuild == null) return;
            // The local guild is dropped at once, without waiting for any server reply, and even
            // offline.
            if (WorldNet.Online) WorldNet.I.SendSocial(WorldProto.SoGuildLeave, null);
            SetGuild(null);
            AddChat("Guilda", "Você saiu da guilda.", GuildCol);
        }

        void GuildError(string msg)
        {
            guildMsg = msg;
            // Unscaled time, so a paused or slowed timescale does not stretch the 5 seconds.
            guildMsgUntil = Time.unscaledTime + 5f;
        }

        /// <summary>Keeps the guild and the parts of it that the appearance sends.</summary>
        void SetGuild(GuildInfo g)
        {
            // Mirrors the guild into Save, with empty strings and zeros for null. Save is not
            // written to disk here.
            myGuild = g;
            Save.guildName = g != null ? g.name : "";
            Save.guildTag = g != null ? g.tag : "";
            Save.guildColA = g != null ? g.colA : 0;
            Save.guildColB = g != null ? g.colB : 0;
            Save.guildEmblem = g != null ? g.emblem : 0;
        }

        // ---------------- messages ----------------

        /// <summary>Answers of the server to the social requests (WorldProto.So*).</summary>
        public void OnServerSocial(byte sub, BinaryReader r)
        {
            switch (sub)
            {
                case WorldProto.SoWho:
                {
                    // Each SoWho replaces the whole list. Names are keyed in lower case, so names
                    // differing only by case collapse into one entry.
                    onlineWho.Clear();
                    int n = r.ReadInt32();
                    for (int i = 0; i < n; i++)
                    {
                        string name = r.ReadString();
                        onlineWho[name.ToLowerInvariant()] = r.ReadByte();
                    }
                    break;
                }
                case WorldProto.SoNotFound:
                    AddChat("Sistema", r.ReadString() + " não está online.", Gui.GlassHint);
                    break;
                case WorldProto.SoGuildData:
                {
                    // Object-initializer assignments run left to right, so the fields are read in
                    // wire order.
                    var g = new GuildInfo { name = r.ReadString(), tag = r.ReadString(), colA = r.ReadInt32(), colB = r.ReadInt32(), emblem = r.ReadByte(), leader = r.ReadString() };
                    int n = r.ReadInt32();
                    for (int i = 0; i < n; i++)
                        g.members.Add(new GuildMember { name = r.ReadString(), role = r.ReadByte(), online = r.ReadBoolean() });
                    // A pending creation means this data confirms our own guild, so the founding
                    // is announced and the game is saved.
                    if (guildPending) { guildPending = false; AddChat("Guilda", "A guilda [" + g.tag + "] " + g.name + " foi fundada!", GuildCol); WorldSave.Save(); }
                    SetGuild(g);
                    break;
                }
                case WorldProto.SoNoGuild:
                    // The loss is announced only if a guild was held; the guild is cleared in any
                    // case.
                    if (myGuild != null) AddChat("Guilda", "Você não faz mais parte da guilda.", GuildCol);
                    SetGuild(null);
                    break;
                case WorldProto.SoGuildRequest:
                {
                    string gname = r.ReadString(), tag = r.ReadString(), from = r.ReadString();
                    // The three strings are read first, then the invitation is dropped if we
                    // already belong to a guild.
                    if (myGuild != null) break;
                    dialog = new Dialog { title = "Convite de guilda", color = GuildCol, text = from + " convidou você para a guilda [" + tag + "] " + gname + "." };
                    // The join sends only the guild name. WorldNet.I is read when the button is
                    // clicked, and the null-conditional skips the send if it is gone.
                    dialog.Add("Entrar", () => { dialog = null; WorldNet.I?.SendSocial(WorldProto.SoGuildJoin, w => w.Write(gname)); });
                    dialog.Add("Recusar", Close);
                    break;
                }
                case WorldProto.SoGuildChat:
                {
                    string from = r.ReadString(), text = r.ReadString();
                    AddChat("[Guilda] " + from, text, GuildCol);
                    break;
                }
                case WorldProto.SoGuildError:
                {
                    string msg = r.ReadString();
                    // An error while a creation is pending refunds the gold taken by CreateGuild.
                    if (guildPending) { guildPending = false; Save.gold += GuildCost; }
                    GuildError(msg);
                    AddChat("Guilda", msg, new Color(1f, 0.65f, 0.55f));
                    break;
                }
            }
        }

        /// <summary>A payload from another player: relayed to us only, or broadcast.</summary>
        public void OnSocial(uint from, byte[] payload, bool broadcast)
        {
            // The first byte is the kind, so an empty payload carries nothing to dispatch.
            if (payload == null || payload.Length == 0) return;
            using (var r = new BinaryReader(new MemoryStream(payload)))
            {
                byte kind = r.ReadByte();
                // A truncated payload makes the reader throw EndOfStreamException. That is logged
                // with the kind and swallowed; other exceptions still propagate.
                try { OnSocialKind(from, kind, r, broadcast); }
                catch (EndOfStreamException) { Debug.LogWarning("[Velterex] mensagem social curta: " + kind); }
            }
        }

        void OnSocialKind(uint from, byte kind, BinaryReader r, bool broadcast)
        {
            var net = WorldNet.I;
            // Broadcast and relayed kinds are dispatched separately. Unknown broadcast kinds are
            // ignored; unknown relayed kinds fall to OnPlayerMessage.
            if (broadcast)
            {
                switch (kind)
                {
                    case BStatus:
                    {
                        // Creates the status entry on first sight, then overwrites it from each
                        // broadcast.
                        var st = remoteStatus.TryGetValue(from, out var s) ? s : (remoteStatus[from] = new RemoteStatus());
                        st.hp = r.ReadSingle(); st.maxHp = r.ReadSingle(); st.power = r.ReadInt32(); st.time = Time.unscaledTime;
                        remotePvp[from] = r.ReadBoolean();
                        // Positive hp means that player is alive again, so any tomb of theirs is
                        // dropped.
                        if (st.hp > 0f) DropTomb(from);
                        break;
                    }
                    case BFx: OnFxBroadcast(from, r); break;
                    case BMobs: OnMobsBroadcast(from, r); break;
                    case BSpotTimer: OnSpotTimer(r); break;
                    case BVein: OnVeinTaken(r); break;
                    case BTomb: OnTomb(from, r); break;
                }
                return;
            }
            switch (kind)
            {
                case SWhisper:
                {
                    string name = r.ReadString(), text = r.ReadString();
                    AddChat("[de " + name + "]", text, WhisperCol);
                    break;
                }
                case SFriendReq:
                {
                    string name = r.ReadString();
                    // An existing friend is answered with an automatic accept and no dialog, so
                    // the requester still adds us.
                    if (Save.friends.Contains(name)) { net.SendRelay(from, Payload(SFriendAccept, w => w.Write(MyName))); break; }
                    dialog = new Dialog { title = "Pedido de amizade", color = PartyCol, text = name + " quer ser seu amigo." };
                    dialog.Add("Aceitar", () => { dialog = null; AddFriend(name); net.SendRelay(from, Payload(SFriendAccept, w => w.Write(MyName))); });
                    dialog.Add("Recusar", Close);
                    break;
                }
                case SFriendAccept:
                {
                    string name = r.ReadString();
                    AddFriend(name);
                    AddChat("Amigos", name + " agora é seu amigo.", PartyCol);
                    break;
                }
                case SPartyInvite:
                {
                    string name = r.ReadString();
                    // Anyone already in a party declines automatically.
                    if (InParty) { net.SendRelay(from, Payload(SPartyDecline, w => w.Write(MyName))); break; }
                    dialog = new Dialog { title = "Convite de grupo", color = PartyCol, text = name + " convidou você para o grupo." };
                    // Accepting only replies. The local roster fills when the leader's SPartyState
                    // arrives.
                    dialog.Add("Aceitar", () => { dialog = null; net.SendRelay(from, Payload(SPartyAccept, w => w.Write(MyName))); });
                    dialog.Add("Recusar", () => { dialog = null; net.SendRelay(from, Payload(SPartyDecline, w => w.Write(MyName))); });
                    break;
                }
                case SPartyAccept:
                {
                    string name = r.ReadString();
                    // The first acceptance turns the inviter into leader, with its own id and name
                    // as the first member.
                    if (!InParty) { partyLeader = net.MyId; partyIds.Add(net.MyId); partyNames[net.MyId] = MyName; }
                    // Accepts are ignored if we are not leader, the party is full, or the sender
                    // is already a member.
                    if (partyLeader != net.MyId || partyIds.Count >= PartyMax || partyIds.Contains(from)) break;
                    partyIds.Add(from);
                    partyNames[from] = name;
                    AddChat("Grupo", name + " entrou no grupo.", PartyCol);
                    SendPartyState();
                    break;
                }
                case SPartyDecline:
                    AddChat("Grupo", r.ReadString() + " recusou o convite.", PartyCol);
                    break;
                case SPartyState:
                {
                    uint leader = r.ReadUInt32();
                    int n = r.ReadInt32();
                    // The roster is parsed into temporaries. It is applied only if the sender is
                    // the leader it names and the list contains us.
                    var ids = new List<uint>(); var names = new Dictionary<uint, string>();
                    for (int i = 0; i < n; i++) { uint id = r.ReadUInt32(); ids.Add(id); names[id] = r.ReadString(); }
                    if (from != leader || !ids.Contains(net.MyId)) break;
                    // True only on the first roster received, so resent rosters do not repeat the
                    // join message.
                    bool joined = !InParty;
                    ClearParty();
                    partyLeader = leader;
                    partyIds.AddRange(ids);
                    foreach (var kv in names) partyNames[kv.Key] = kv.Value;
                    if (joined) AddChat("Grupo", "Você entrou no grupo de " + NameIn(leader) + ".", PartyCol);
                    break;
                }
                case SPartyLeave:
                    // Only the leader acts on a leave, and only for a current member.
                    if (partyLeader != net.MyId || !partyIds.Contains(from)) break;
                    AddChat("Grupo", NameIn(from) + " saiu do grupo.", PartyCol);
                    partyIds.Remove(from);
                    partyNames.Remove(from);
                    // If only the leader remains, the party dissolves. For example, with two
                    // members, one leaving leaves a count of 1 and clears the party. Otherwise the
                    // smaller roster is pushed.
                    if (partyIds.Count <= 1) ClearParty(); else SendPartyState();
                    break;
                case SPartyDisband:
                    // Only the current leader can disband the party.
                    if (from != partyLeader) break;
                    ClearParty();
                    AddChat("Grupo", "O grupo foi desfeito.", PartyCol);
                    break;
                case SPartyXp:
                {
                    int xp = r.ReadInt32();
                    Vector3 p = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                    // Shares count only from party members while our player exists and is alive.
                    if (!partyIds.Contains(from) || player == null || dead) break;
                    // Shares from kills more than 80 units away are dropped.
                    if ((player.transform.position - p).magnitude > 80f) break;
                    GainXp(xp);
                    Fx.Text("+" + xp + " XP (grupo)", player.transform.position + Vector3.up * 2.4f, new Color(0.78f, 0.62f, 1f), 0.5f, 1.1f);
                    break;
                }
                case SPartyChat:
                {
                    string name = r.ReadString(), text = r.ReadString();
                    // Party chat is shown only when the sender is in our roster.
                    if (partyIds.Contains(from)) AddChat("[Grupo] " + name, text, PartyCol);
                    break;
                }
                case SRevive: OnRevived(from); break;
                case SSupport: OnSupport(from, r); break;
                case SMobHit:
                case SMobKill:
                    OnMobMessage(from, kind, r);
                    break;
                default:
                    OnPlayerMessage(from, kind, r);
                    break;
            }
        }

        // ---------------- the social panel ----------------

        void DrawSocialPanel()
        {
            // A 1040x820 panel, centred horizontally.
            Rect p = new Rect(Gui.W / 2f - 520, 90, 1040, 820);
            Gui.Box(p, new Color(0.05f, 0.06f, 0.10f, 0.97f), PartyCol);
            Gui.Text(new Rect(p.x + 30, p.y + 16, 600, 44), "SOCIAL", 34, Color.white, TextAnchor.UpperLeft, 2);
            // Returns right after closing, so nothing else is drawn that frame.
            if (Gui.Button(new Rect(p.xMax - 200, p.y + 18, 170, 44), "FECHAR", Gui.PanelLight, 18)) { showSocial = false; return; }
            string[] tabs = { "Grupo", "Amigos", "Guilda", "Online" };
            for (int i = 0; i < tabs.Length; i++)
                if (Gui.Button(new Rect(p.x + 30 + i * 200, p.y + 76, 190, 46), tabs[i], Gui.PanelLight, 18, socialTab == i))
                    socialTab = i;
            if (!WorldNet.Online)
                Gui.Text(new Rect(p.x + 30, p.yMax - 40, p.width - 60, 26), "Offline: conecte-se a um servidor para jogar com outras pessoas.", 16, Gui.GlassHint);
            Rect b = new Rect(p.x + 30, p.y + 140, p.width - 60, p.height - 190);
            switch (socialTab)
            {
                case 0: DrawPartyTab(b); break;
                case 1: DrawFriendsTab(b); break;
                case 2: DrawGuildTab(b); break;
                default: DrawOnlineTab(b); break;
            }
        }

        void DrawOnlineTab(Rect b)
        {
            Gui.Text(new Rect(b.x, b.y, b.width, 30), "JOGADORES ONLINE (" + onlineWho.Count + ")", 20, Color.white);
            // Keys are already lower-cased, so sorting orders them without regard to case.
            var names = new List<string>(onlineWho.Keys);
            names.Sort();
            // Content height is 46 pixels per row. The width is 20 less than the view so the rows
            // clear the scrollbar.
            Rect view = new Rect(0, 0, b.width - 20, names.Count * 46f);
            onlineScroll = GUI.BeginScrollView(new Rect(b.x, b.y + 40, b.width, b.height - 40), onlineScroll, view);
            for (int i = 0; i < names.Count; i++)
            {
                Rect row = new Rect(0, i * 46f, view.width, 42);
                // Inside the scroll view the mouse position is in view-local coordinates, matching
                // the row rects.
                Gui.GlassRow(row, row.Contains(Event.current.mousePosition), false);
                Gui.TextFit(new Rect(row.x + 14, row.y + 8, 400, 26), names[i], 18, Color.white);
                // A byte of 1 is shown as "Valhar"; any other value is shown as the world.
                Gui.Text(new Rect(row.x + 430, row.y + 10, 200, 24), onlineWho[names[i]] == 1 ? "Valhar" : "mundo", 15, Gui.GlassHint);
            }
            GUI.EndScrollView();
        }
    }
}
