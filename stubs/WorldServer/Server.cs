// The world server's stand-in: answers the game's WorldNet messages (WorldProto) over TCP, with
// the game's framing (a 4-byte little-endian length before each message). One thread reads each
// connection; one loop thread handles every message and timer, so the state needs no locks.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SelvaNexServer
{
    public sealed class Server
    {
        // Message ids and social sub-types, as WorldProto numbers them.
        const byte Login = 1, LoginResult = 2, State = 3, Snapshot = 4, App = 5, AppOf = 6, Chat = 7,
            SaveData = 8, Hit = 9, Killed = 10, Leave = 11, Hurt = 12, KillCredit = 13, Notice = 14,
            WorldTime = 15, ClaimSpots = 16, ChatOf = 17, SpotOwners = 18, DeleteChar = 19, Relay = 20,
            RelayFrom = 21, Broadcast = 22, BroadcastFrom = 23, Social = 24, SocialOf = 25, Voice = 26,
            VoiceOf = 27;
        const byte SoWho = 1, SoToName = 2, SoNotFound = 3, SoGuildCreate = 10, SoGuildData = 11,
            SoNoGuild = 12, SoGuildInvite = 13, SoGuildJoin = 14, SoGuildLeave = 15, SoGuildKick = 16,
            SoGuildPromote = 17, SoGuildChat = 18, SoGuildRequest = 19, SoGuildError = 20;
        const string Version = "0.7.0-beta";
        public const int DefaultPort = 7777;
        const int MaxMessage = 4 * 1024 * 1024;
        const float DayLength = 1200f, StartPhase = 0.35f;

        class Client
        {
            public TcpClient tcp;
            public NetworkStream stream;
            public uint id;
            public AccountRec acct;
            public byte[] state, app;
            public string charName;
            public readonly HashSet<uint> heard = new HashSet<uint>();   // who got our voice
            public bool gone;
            public string Name => charName ?? acct?.Name ?? "?";
        }

        readonly TcpListener listener;
        readonly BlockingCollection<KeyValuePair<Client, byte[]>> inbox = new BlockingCollection<KeyValuePair<Client, byte[]>>();
        readonly Dictionary<uint, Client> online = new Dictionary<uint, Client>();
        readonly Dictionary<(int, int), uint> spots = new Dictionary<(int, int), uint>();
        readonly HashSet<(string, string)> invites = new HashSet<(string, string)>();   // (guild, invited character)
        readonly Store store;
        readonly Stopwatch clock = new Stopwatch();
        volatile bool running;
        uint nextId = 1;

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>Port 0 takes a free one (tests); folder holds accounts.json.</summary>
        public Server(int port, string folder)
        {
            store = Store.Load(folder);
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            running = true;
            clock.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "WorldServerAccept" }.Start();
            new Thread(MainLoop) { IsBackground = true, Name = "WorldServerLoop" }.Start();
        }

        public void Stop()
        {
            running = false;
            listener.Stop();
        }

        // ---------- connections ----------
        void AcceptLoop()
        {
            while (running)
            {
                TcpClient tc;
                try { tc = listener.AcceptTcpClient(); }
                catch { break; }
                tc.NoDelay = true;
                tc.SendTimeout = 4000;
                var c = new Client { tcp = tc, stream = tc.GetStream() };
                new Thread(() => ReadLoop(c)) { IsBackground = true, Name = "WorldServerRead" }.Start();
            }
        }

        void ReadLoop(Client c)
        {
            try
            {
                var hdr = new byte[4];
                while (running)
                {
                    if (!ReadExact(c.stream, hdr)) break;
                    int len = BitConverter.ToInt32(hdr, 0);
                    if (len <= 0 || len > MaxMessage) break;
                    var body = new byte[len];
                    if (!ReadExact(c.stream, body)) break;
                    inbox.Add(new KeyValuePair<Client, byte[]>(c, body));
                }
            }
            catch { /* the connection fell */ }
            inbox.Add(new KeyValuePair<Client, byte[]>(c, null));
        }

        static bool ReadExact(NetworkStream s, byte[] b)
        {
            int got = 0;
            while (got < b.Length)
            {
                int r = s.Read(b, got, b.Length - got);
                if (r <= 0) return false;
                got += r;
            }
            return true;
        }

        void Send(Client c, byte type, Action<BinaryWriter> write)
        {
            if (c.gone) return;
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(0);          // length, filled below
            w.Write(type);
            write?.Invoke(w);
            w.Flush();
            byte[] msg = ms.ToArray();
            BitConverter.GetBytes(msg.Length - 4).CopyTo(msg, 0);
            try { c.stream.Write(msg, 0, msg.Length); }
            catch { c.tcp.Close(); }   // the reader sees it and the drop follows
        }

        void ToAll(byte type, Action<BinaryWriter> write, Client except = null)
        {
            foreach (Client o in new List<Client>(online.Values))
                if (o != except) Send(o, type, write);
        }

        Client ByName(string name)
        {
            foreach (Client o in online.Values)
                if (o.charName != null && Store.Same(o.charName, name)) return o;
            return null;
        }

        // ---------- loop: messages, snapshots (10/s), world time (every minute) ----------
        void MainLoop()
        {
            double nextSnap = 0, nextTime = 60;
            while (running)
            {
                if (inbox.TryTake(out var p, 20))
                {
                    if (p.Value == null) Drop(p.Key);
                    else
                    {
                        try { Handle(p.Key, p.Value); }
                        catch (EndOfStreamException) { /* a short message: ignored */ }
                        catch (Exception e) { Console.WriteLine("[servidor] mensagem inválida: " + e.Message); }
                    }
                }
                double t = clock.Elapsed.TotalSeconds;
                if (t >= nextSnap) { nextSnap = t + 0.1; SendSnapshots(); }
                if (t >= nextTime) { nextTime = t + 60; foreach (Client o in new List<Client>(online.Values)) SendWorldTime(o); }
            }
            foreach (Client o in new List<Client>(online.Values)) o.tcp.Close();
        }

        void SendSnapshots()
        {
            foreach (Client to in new List<Client>(online.Values))
            {
                var list = new List<Client>();
                foreach (Client o in online.Values) if (o != to && o.state != null) list.Add(o);
                if (list.Count == 0) continue;
                Send(to, Snapshot, w =>
                {
                    w.Write(list.Count);
                    foreach (Client o in list) { w.Write(o.id); w.Write(o.state.Length); w.Write(o.state); }
                });
            }
        }

        void SendWorldTime(Client c)
        {
            float now = (float)clock.Elapsed.TotalSeconds;
            float phase = (StartPhase + now / DayLength) % 1f;
            Send(c, WorldTime, w => { w.Write(phase); w.Write(DayLength); w.Write(now); });
        }

        void Drop(Client c)
        {
            if (c.gone) return;
            c.gone = true;
            c.tcp.Close();
            if (c.acct == null || !online.TryGetValue(c.id, out Client cur) || cur != c) return;
            online.Remove(c.id);
            foreach (var k in new List<(int, int)>(spots.Keys)) if (spots[k] == c.id) spots.Remove(k);
            foreach (uint h in c.heard)
                if (online.TryGetValue(h, out Client o))
                    Send(o, VoiceOf, w => { w.Write(c.id); w.Write((ushort)0); w.Write((ushort)0); w.Write(true); });
            ToAll(Leave, w => w.Write(c.id));
        }

        // ---------- messages ----------
        void Handle(Client c, byte[] data)
        {
            var r = new BinaryReader(new MemoryStream(data));
            byte type = r.ReadByte();
            if (type == Login) { OnLogin(c, r); return; }
            if (c.acct == null) return;    // nothing else before signing in
            switch (type)
            {
                case State:
                    c.state = r.ReadBytes(r.ReadInt32());
                    break;
                case App:
                {
                    byte[] blob = r.ReadBytes(r.ReadInt32());
                    c.app = blob;
                    c.charName = new BinaryReader(new MemoryStream(blob)).ReadString();
                    ToAll(AppOf, w => { w.Write(c.id); w.Write(blob.Length); w.Write(blob); }, c);
                    break;
                }
                case Chat:
                {
                    string text = r.ReadString();
                    byte fac = r.ReadByte();
                    ToAll(ChatOf, w => { w.Write(c.id); w.Write(c.Name); w.Write(text); w.Write(fac); });
                    break;
                }
                case SaveData:
                {
                    int slot = r.ReadByte();
                    string world = r.ReadString(), prof = r.ReadString();
                    if (slot > 3) break;
                    if (world.Length > 0) c.acct.Slots[slot] = world;
                    if (prof.Length > 0) c.acct.Profile = prof;
                    store.Save();
                    break;
                }
                case DeleteChar:
                    if (c.acct.Slots.Remove(r.ReadByte())) store.Save();
                    break;
                case Hit:
                {
                    uint target = r.ReadUInt32();
                    float dmg = r.ReadSingle(), kx = r.ReadSingle(), kz = r.ReadSingle(), launch = r.ReadSingle(), stun = r.ReadSingle();
                    bool heavy = r.ReadBoolean(), ult = r.ReadBoolean();
                    float cr = r.ReadSingle(), cg = r.ReadSingle(), cb = r.ReadSingle();
                    if (target != c.id && online.TryGetValue(target, out Client t))
                        Send(t, Hurt, w =>
                        {
                            w.Write(c.id); w.Write(dmg); w.Write(kx); w.Write(kz); w.Write(launch); w.Write(stun);
                            w.Write(heavy); w.Write(ult); w.Write(cr); w.Write(cg); w.Write(cb);
                        });
                    break;
                }
                case Killed:
                {
                    uint killer = r.ReadUInt32();
                    if (killer != c.id && online.TryGetValue(killer, out Client k)) Send(k, KillCredit, w => w.Write(c.Name));
                    break;
                }
                case Relay:
                {
                    uint target = r.ReadUInt32();
                    byte[] payload = r.ReadBytes(r.ReadInt32());
                    if (online.TryGetValue(target, out Client t)) RelayTo(t, c, payload);
                    break;
                }
                case Broadcast:
                {
                    byte[] payload = r.ReadBytes(r.ReadInt32());
                    ToAll(BroadcastFrom, w => { w.Write(c.id); w.Write(payload.Length); w.Write(payload); }, c);
                    break;
                }
                case ClaimSpots:
                {
                    int realm = r.ReadByte();
                    int n = r.ReadInt32();
                    var want = new List<int>();
                    for (int i = 0; i < n; i++) want.Add(r.ReadInt32());
                    // A spot stays with its owner while he still claims it; the ones he left go free.
                    foreach (var k in new List<(int, int)>(spots.Keys))
                        if (spots[k] == c.id && (k.Item1 != realm || !want.Contains(k.Item2))) spots.Remove(k);
                    foreach (int s in want)
                        if (!spots.ContainsKey((realm, s))) spots[(realm, s)] = c.id;
                    Send(c, SpotOwners, w =>
                    {
                        w.Write((byte)realm); w.Write(want.Count);
                        foreach (int s in want) { w.Write(s); w.Write(spots[(realm, s)]); }
                    });
                    break;
                }
                case Voice:
                {
                    ushort seq = r.ReadUInt16();
                    byte[] adpcm = r.ReadBytes(r.ReadUInt16());
                    int n = r.ReadByte();
                    for (int i = 0; i < n && i < 8; i++)
                    {
                        uint to = r.ReadUInt32();
                        if (to == c.id || !online.TryGetValue(to, out Client t)) continue;
                        c.heard.Add(to);
                        Send(t, VoiceOf, w => { w.Write(c.id); w.Write(seq); w.Write((ushort)adpcm.Length); w.Write(adpcm); w.Write(false); });
                    }
                    break;
                }
                case Social:
                    OnSocial(c, r.ReadByte(), r);
                    break;
            }
        }

        void RelayTo(Client t, Client from, byte[] payload) =>
            Send(t, RelayFrom, w => { w.Write(from.id); w.Write(payload.Length); w.Write(payload); });

        void OnLogin(Client c, BinaryReader r)
        {
            if (c.acct != null) return;
            string version = r.ReadString();
            bool register = r.ReadBoolean();
            string user = r.ReadString(), pass = r.ReadString();
            string err;
            AccountRec a = null;
            if (version != Version) err = "Versão diferente da do servidor (" + Version + ").";
            else a = store.SignIn(user, pass, register, out err);
            if (a == null)
            {
                Send(c, LoginResult, w => { w.Write(false); w.Write(err); w.Write(0u); w.Write(""); w.Write(""); w.Write(0); });
                return;
            }
            // The same account signed in again elsewhere: the older connection leaves.
            foreach (Client o in new List<Client>(online.Values))
                if (o.acct == a)
                {
                    Send(o, Notice, w => w.Write("Sua conta entrou em outro lugar."));
                    Drop(o);
                }
            c.acct = a;
            c.id = nextId++;
            online[c.id] = c;
            var slots = new List<KeyValuePair<int, string>>(a.Slots);
            Send(c, LoginResult, w =>
            {
                w.Write(true); w.Write(""); w.Write(c.id); w.Write(a.Name); w.Write(a.Profile ?? "");
                w.Write(slots.Count);
                foreach (var s in slots) { w.Write((byte)s.Key); w.Write(s.Value); }
            });
            foreach (Client o in online.Values)
                if (o != c && o.app != null) Send(c, AppOf, w => { w.Write(o.id); w.Write(o.app.Length); w.Write(o.app); });
            SendWorldTime(c);
            Console.WriteLine("[servidor] " + a.Name + " entrou (id " + c.id + ")");
        }

        // ---------- social: who, by name, guilds ----------
        void SocialTo(Client t, byte sub, Action<BinaryWriter> write) =>
            Send(t, SocialOf, w => { w.Write(sub); write?.Invoke(w); });

        void GuildError(Client c, string msg) => SocialTo(c, SoGuildError, w => w.Write(msg));

        /// <summary>Our guild's data (members with their roles and who is online), or that we have none.</summary>
        void SendGuild(Client c)
        {
            GuildRec g = c.charName != null ? store.GuildOf(c.charName) : null;
            if (g == null) { SocialTo(c, SoNoGuild, null); return; }
            MemberRec leader = g.Members.Find(m => m.Role == 2);
            SocialTo(c, SoGuildData, w =>
            {
                w.Write(g.Name); w.Write(g.Tag); w.Write(g.ColA); w.Write(g.ColB); w.Write((byte)g.Emblem);
                w.Write(leader != null ? leader.Name : "");
                w.Write(g.Members.Count);
                foreach (MemberRec m in g.Members) { w.Write(m.Name); w.Write((byte)m.Role); w.Write(ByName(m.Name) != null); }
            });
        }

        void SendGuildAll(GuildRec g)
        {
            foreach (MemberRec m in g.Members)
            {
                Client o = ByName(m.Name);
                if (o != null) SendGuild(o);
            }
        }

        void OnSocial(Client c, byte sub, BinaryReader r)
        {
            if (sub == SoWho)
            {
                var list = new List<Client>();
                foreach (Client o in online.Values) if (o.charName != null) list.Add(o);
                SocialTo(c, SoWho, w =>
                {
                    w.Write(list.Count);
                    foreach (Client o in list) { w.Write(o.charName); w.Write(o.state != null && o.state.Length > 0 ? o.state[0] : (byte)0); }
                });
                SendGuild(c);
                return;
            }
            if (sub == SoToName)
            {
                string name = r.ReadString();
                byte[] payload = r.ReadBytes(r.ReadInt32());
                Client t = ByName(name);
                if (t != null) RelayTo(t, c, payload);
                else SocialTo(c, SoNotFound, w => w.Write(name));
                return;
            }
            if (c.charName == null) { GuildError(c, "Entre no mundo primeiro."); return; }
            GuildRec g = store.GuildOf(c.charName);
            MemberRec me = g?.Members.Find(m => Store.Same(m.Name, c.charName));
            switch (sub)
            {
                case SoGuildCreate:
                {
                    string name = r.ReadString().Trim(), tag = r.ReadString().Trim().ToUpperInvariant();
                    int colA = r.ReadInt32(), colB = r.ReadInt32(), em = r.ReadByte();
                    if (g != null) { GuildError(c, "Você já está numa guilda."); break; }
                    if (store.GuildNamed(name) != null) { GuildError(c, "Já existe uma guilda com esse nome."); break; }
                    if (store.Guilds.Exists(x => x.Tag == tag)) { GuildError(c, "Essa sigla já está em uso."); break; }
                    g = new GuildRec { Name = name, Tag = tag, ColA = colA, ColB = colB, Emblem = em };
                    g.Members.Add(new MemberRec { Name = c.charName, Role = 2 });
                    store.Guilds.Add(g);
                    store.Save();
                    SendGuild(c);
                    break;
                }
                case SoGuildInvite:
                {
                    string name = r.ReadString();
                    if (me == null || me.Role < 1) { GuildError(c, "Só o líder e os oficiais convidam."); break; }
                    Client t = ByName(name);
                    if (t == null) { SocialTo(c, SoNotFound, w => w.Write(name)); break; }
                    if (store.GuildOf(t.charName) != null) { GuildError(c, t.charName + " já está numa guilda."); break; }
                    invites.Add((g.Name.ToLowerInvariant(), t.charName.ToLowerInvariant()));
                    SocialTo(t, SoGuildRequest, w => { w.Write(g.Name); w.Write(g.Tag); w.Write(c.charName); });
                    break;
                }
                case SoGuildJoin:
                {
                    GuildRec to = store.GuildNamed(r.ReadString());
                    if (to == null || !invites.Remove((to.Name.ToLowerInvariant(), c.charName.ToLowerInvariant()))) { GuildError(c, "Convite não encontrado."); break; }
                    if (g != null) { GuildError(c, "Você já está numa guilda."); break; }
                    to.Members.Add(new MemberRec { Name = c.charName, Role = 0 });
                    store.Save();
                    SendGuildAll(to);
                    break;
                }
                case SoGuildLeave:
                {
                    if (me == null) break;
                    g.Members.Remove(me);
                    if (g.Members.Count == 0) store.Guilds.Remove(g);
                    else if (me.Role == 2)
                    {
                        // The leadership passes to an officer, or else to the first member.
                        MemberRec next = g.Members.Find(m => m.Role == 1) ?? g.Members[0];
                        next.Role = 2;
                    }
                    store.Save();
                    SocialTo(c, SoNoGuild, null);
                    SendGuildAll(g);
                    break;
                }
                case SoGuildKick:
                case SoGuildPromote:
                {
                    string name = r.ReadString();
                    if (me == null || me.Role != 2) { GuildError(c, "Só o líder pode fazer isso."); break; }
                    MemberRec m = g.Members.Find(x => Store.Same(x.Name, name));
                    if (m == null || m.Role == 2) break;
                    if (sub == SoGuildPromote) m.Role = m.Role == 1 ? 0 : 1;
                    else
                    {
                        g.Members.Remove(m);
                        Client t = ByName(m.Name);
                        if (t != null) SocialTo(t, SoNoGuild, null);
                    }
                    store.Save();
                    SendGuildAll(g);
                    break;
                }
                case SoGuildChat:
                {
                    string text = r.ReadString();
                    if (g == null) break;
                    foreach (MemberRec m in g.Members)
                    {
                        Client o = ByName(m.Name);
                        if (o != null) SocialTo(o, SoGuildChat, w => { w.Write(c.charName); w.Write(text); });
                    }
                    break;
                }
            }
        }
    }
}
