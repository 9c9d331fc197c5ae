/*
 * Connects the game to a world server, logs in, and keeps a table of the other players fed by
 * server messages. Connect opens the TCP link on a background thread and posts the new TcpPeer
 * back through the main action queue. TcpPeer's read thread pushes packets into inbox, and Update
 * drains both queues each frame, so Handle and all shared state (remotes, spotOwners, the login
 * flags) are only touched on Unity's main thread. Outgoing messages are a type byte followed by
 * BinaryWriter fields, built by WorldProto.Build. Most Send methods drop their message unless a
 * login has succeeded. World and profile data are uploaded after a debounce timer, on FlushSave,
 * and on quit or disconnect.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace SelvaNex
{
    public class WorldNet : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake to the latest component instance; Ensure and the static members Online
        /// and MarkDirty go through it.
        /// </summary>
        public static WorldNet I;
        public string Host { get; private set; } = "";

        /// <summary>
        /// PlayerPrefs key shared by the SavedServer getter and setter.
        /// </summary>
        const string ServerKey = "Obsanix.Server";
        /// <summary>Host do servidor oficial (porta fixa 7777).</summary>
        public const string OfficialServer = "203.0.113.10";

        /// <summary>
        /// Endereço do servidor a usar: o salvo pelo jogador no menu, ou, na falta dele,
        /// o arquivo "servidor.txt" na pasta do jogo.
        /// </summary>
        public static string SavedServer
        {
            // Precedence is a non-empty PlayerPrefs value, then the trimmed contents of
            // servidor.txt one folder above Application.dataPath, then OfficialServer; any IO
            // exception while reading the file falls through to OfficialServer.
            get
            {
                string s = PlayerPrefs.GetString(ServerKey, "");
                if (!string.IsNullOrEmpty(s)) return s;
                try
                {
                    string f = Path.Combine(Application.dataPath, "..", "servidor.txt");
                    if (File.Exists(f)) return File.ReadAllText(f).Trim();
                }
                catch { }
                return OfficialServer;
            }
            // A null value is stored as "", so the next get falls back to the file or
            // OfficialServer; Save writes PlayerPrefs to disk at once.
            set { PlayerPrefs.SetString(ServerKey, value ?? ""); PlayerPrefs.Save(); }
        }

        /// <summary>
        /// Current connection; Update compares each packet's peer to this reference and drops
        /// packets from any earlier peer.
        /// </summary>
        TcpPeer peer;
        /// <summary>
        /// Shared with TcpPeer's read thread, which enqueues while Update dequeues; ConcurrentQueue
        /// makes that work without locks.
        /// </summary>
        readonly ConcurrentQueue<NetPacket> inbox = new ConcurrentQueue<NetPacket>();
        /// <summary>
        /// Actions posted by the connect thread, run at the start of Update so that peer and the
        /// login callbacks are only handled on the main thread.
        /// </summary>
        readonly ConcurrentQueue<Action> main = new ConcurrentQueue<Action>();
        public uint MyId { get; private set; }
        public bool Connecting { get; private set; }
        /// <summary>
        /// Set only by a successful LoginResult; gates Online, MarkDirty, FlushSave and UploadSlot.
        /// </summary>
        bool loggedIn;

        /// <summary>
        /// All four conditions must hold, so during the connect and login handshake every Send
        /// method that checks Online silently drops its message.
        /// </summary>
        public static bool Online => I != null && I.peer != null && I.peer.Alive && I.loggedIn;

        /// <summary>
        /// Keyed by server player id; entries are created lazily by Snapshot or AppOf and removed
        /// by Leave or ClearRemotes.
        /// </summary>
        public readonly Dictionary<uint, Remote> remotes = new Dictionary<uint, Remote>();

        /// <summary>Quem é dono de cada posto (0 livre, 1 Filhos do Sol, 2 Guardiões da Lua, 3 Ordem da Sombra).</summary>
        public readonly Dictionary<int, uint> spotOwners = new Dictionary<int, uint>();

        /// <summary>Mundo ao qual <see cref="spotOwners"/> se refere (-1 = nunca recebido).</summary>
        public int spotRealm = -1;

        /// <summary>
        /// Per-player record built from server messages: state and app keep the raw blobs, and most
        /// other fields are decoded from app in the AppOf case. Optional fields keep their
        /// defaults, or values from an earlier blob, when a shorter app blob omits them.
        /// </summary>
        public class Remote
        {
            public uint id;
            public string name = "?";
            public CharacterLook look;
            public int weapon;
            public int faction;
            public int level;
            public int arenaLevel = 1;
            public int pet = -1;
            public int petAcc;
            public int mount = -1;
            public string guildTag = "";
            public string guildName = "";
            public int guildColA, guildColB;
            public int guildEmblem;
            public bool swordOn;
            public int swordModel;
            public int swordColor;
            public int swordGlow;
            public int swordAura;
            public byte[] state;
            public byte[] app;
            /// <summary>
            /// Time.realtimeSinceStartup at the moment the last snapshot blob was stored.
            /// </summary>
            public float stateTime;
            public bool appDirty; public Fighter f;
        }

        public static WorldNet Ensure()
        {
            if (I != null) return I;
            var go = new GameObject("WorldNet");
            DontDestroyOnLoad(go);
            return go.AddComponent<WorldNet>();
        }

        /// <summary>Quando o servidor cai, Background deixa de ouvir o clima dele.</summary>
        public static event Action<string> Disconnected;

        void Awake()
        {
            I = this;
            VoiceChat.Ensure();
        }

        /// <summary>
        /// Aceita "host" ou "host:porta". A porta é opcional — sem ela, é a 7777.
        /// Assim o jogador pode não saber nem precisar escrever a porta.
        /// </summary>
        public static void ParseAddress(string addr, out string host, out int port)
        {
            // A null address becomes "". The text is split only when it has exactly one colon, not
            // at position 0, and the part after it parses as an int. Examples: "myhost:9000" gives
            // host "myhost", port 9000; "myhost" keeps DefaultPort 7777; "::1" has two colons and
            // stays whole as the host; "myhost:abc" stays whole too. The port range is not
            // checked.
            addr = (addr ?? "").Trim();
            port = WorldProto.DefaultPort;
            host = addr;
            int c = addr.LastIndexOf(':');
            if (c > 0 && addr.IndexOf(':') == c && int.TryParse(addr.Substring(c + 1), out int p))
            {
                host = addr.Substring(0, c);
                port = p;
            }
        }

        public void Connect(string address, string user, string pass, bool register, Action<string> done)
        {
            // A call made while an earlier attempt is pending returns at once, and its done
            // callback is never invoked.
            if (Connecting) return;
            // Tears down any earlier session (flushing its save if it was logged in); a null
            // reason keeps the Disconnected event from firing.
            Disconnect(null);
            ParseAddress(address, out string host, out int port);
            Host = host;
            Connecting = true;
            // FinishLogin invokes this once, with null on success or an error message.
            loginDone = done;
            var t = new Thread(() =>
            {
                var tc = new TcpClient();
                try
                {
                    // Waits up to 7000 ms on this background thread; a timeout or an unconnected
                    // client throws into the catch. A faulted task makes Wait throw
                    // AggregateException, which the catch unwraps.
                    if (!tc.ConnectAsync(host, port).Wait(7000) || !tc.Connected)
                        throw new Exception("o servidor não respondeu");
                    // The TcpPeer is created on the main thread, so the peer field is only
                    // assigned in Update. Its constructor starts the read thread, and the Login
                    // message follows at once: version, register flag, user, pass, with null
                    // strings sent as "".
                    main.Enqueue(() =>
                    {
                        peer = new TcpPeer(tc, inbox);
                        peer.Send(WorldProto.Build(WorldProto.Login, w =>
                        {
                            w.Write(WorldProto.Version); w.Write(register);
                            w.Write(user ?? ""); w.Write(pass ?? "");
                        }));
                    });
                }
                catch (Exception e)
                {
                    // The client is closed here because no TcpPeer owns it yet.
                    tc.Close();
                    // Uses the inner exception's message when Wait wrapped the real socket error.
                    string msg = e is AggregateException a && a.InnerException != null ? a.InnerException.Message : e.Message;
                    main.Enqueue(() => FinishLogin($"Não foi possível conectar em {host}:{port} ({msg})"));
                }
            }) { IsBackground = true, Name = "VelterexConnect" };
            t.Start();
        }

        Action<string> loginDone;

        void FinishLogin(string err)
        {
            // loginDone is cleared before the callback runs, so a second FinishLogin for the same
            // attempt invokes nothing. An error also drops the peer and the logged-in flag.
            Connecting = false;
            var cb = loginDone; loginDone = null;
            if (err != null)
            {
                peer?.Close(); peer = null;
                loggedIn = false;
            }
            cb?.Invoke(err);
        }

        /// <summary>
        /// Last Notice text from the server; if the connection then drops, it becomes the
        /// Disconnected reason and is cleared.
        /// </summary>
        string pendingNotice;

        /// <summary>
        /// The save flush must come before loggedIn is cleared and the peer closed, because
        /// FlushSave and UploadSlot need both. The event fires only for a session that was logged
        /// in and a non-null reason.
        /// </summary>
        public void Disconnect(string reason)
        {
            bool was = loggedIn;
            if (was) FlushSave();
            loggedIn = false;
            peer?.Close(); peer = null;
            ClearRemotes();
            spotOwners.Clear();
            if (Background.I != null) Background.I.serverWeather = false;
            if (was && reason != null) Disconnected?.Invoke(reason);
        }

        /// <summary>
        /// Each remote with f set is handed to WorldMode.RemoveRemote before the table is emptied.
        /// </summary>
        void ClearRemotes()
        {
            foreach (var r in remotes.Values)
                if (r.f != null) WorldMode.I?.RemoveRemote(r.f);
            remotes.Clear();
        }

        void OnApplicationQuit()
        {
            if (loggedIn) FlushSave();
        }

        /// <summary>
        /// Main-thread actions are drained first, so a peer created by Connect is in place before
        /// this frame's packets are compared against it. The inbox is capped at 500 packets per
        /// frame; the rest wait for the next Update.
        /// </summary>
        void Update()
        {
            while (main.TryDequeue(out var a)) a();
            int n = 500;
            while (n-- > 0 && inbox.TryDequeue(out var p))
            {
                // Skips packets from replaced peers. For example, the null-data packet a closed
                // peer's read loop enqueues would otherwise tear down a newer session.
                if (p.peer != peer) continue;
                // Null data is TcpPeer's end-of-connection marker. During login it fails the
                // attempt; after login it disconnects, using the pending server notice as the
                // reason when there is one.
                if (p.data == null)
                {
                    if (Connecting) FinishLogin("A conexão caiu durante o login.");
                    else Disconnect(pendingNotice ?? "A conexão com o servidor caiu.");
                    pendingNotice = null;
                    continue;
                }
                // A malformed message (for example, a read past the end throws
                // EndOfStreamException) is only logged; the connection stays up.
                try { Handle(p.data); }
                catch (Exception e) { Debug.LogWarning("[Velterex] mensagem do servidor inválida: " + e.Message); }
            }

            // Uses unscaled time so a change to Time.timeScale doesn't delay or speed up the save.
            if (loggedIn && saveDirty)
            {
                saveTimer -= Time.unscaledDeltaTime;
                if (saveTimer <= 0f) FlushSave();
            }
        }

        /// <summary>
        /// Fields are read in the exact order the server writes them. Every byte of an entry is
        /// read even when the entry is then skipped, so the reader stays aligned.
        /// </summary>
        void Handle(byte[] data)
        {
            using (var r = WorldProto.Reader(data, out byte type))
            switch (type)
            {
                case WorldProto.LoginResult:
                {
                    bool ok = r.ReadBoolean();
                    string msg = r.ReadString();
                    uint id = r.ReadUInt32();
                    string acct = r.ReadString();
                    string prof = r.ReadString();
                    int count = r.ReadInt32();
                    // The failure branch still reads every field first. FinishLogin then reports
                    // the server's message and closes the peer.
                    if (!ok) { FinishLogin(msg); break; }

                    // Account slots outside 0..3 or with an empty world string are skipped; the
                    // rest are imported and recorded in have.
                    MyId = id; loggedIn = true;
                    Account.SetOnline(acct);
                    var have = new HashSet<int>();
                    for (int i = 0; i < count; i++)
                    {
                        int slot = r.ReadByte();
                        string world = r.ReadString();
                        if (slot < 0 || slot > 3 || string.IsNullOrEmpty(world)) continue;
                        WorldSave.ImportJson(slot, world);
                        have.Add(slot);
                    }
                    if (!string.IsNullOrEmpty(prof))
                        Profile.ImportJson(prof);               // progresso da conta, independe de mundo
                    // Local characters the account lacks are uploaded. Example: the server sent
                    // slots 0 and 2, and WorldSave.Peek finds slot 1 locally, so slot 1 is
                    // uploaded. This works only because loggedIn was already set above, since
                    // UploadSlot checks it.
                    for (int i = 0; i < 4; i++)                 // personagem local que a conta não tem ainda
                        if (!have.Contains(i) && WorldSave.Peek(i) != null) UploadSlot(i);
                    // Called after the imports, so the login callback sees the account's data
                    // already in place.
                    FinishLogin(null);
                    break;
                }
                case WorldProto.Snapshot:
                {
                    // Each entry's blob is kept raw with its arrival time. The local player's own
                    // entry is read, then skipped.
                    int n = r.ReadInt32();
                    for (int i = 0; i < n; i++)
                    {
                        uint id = r.ReadUInt32();
                        int len = r.ReadInt32();
                        byte[] blob = r.ReadBytes(len);
                        if (id == MyId) continue;
                        var rem = GetOrAddRemote(id);
                        rem.state = blob; rem.stateTime = Time.realtimeSinceStartup;
                    }
                    break;
                }
                case WorldProto.AppOf:
                {
                    uint id = r.ReadUInt32();
                    int len = r.ReadInt32();
                    byte[] blob = r.ReadBytes(len);
                    // The blob is read before the own-id check so the message is consumed either
                    // way.
                    if (id == MyId) break;
                    var rem = GetOrAddRemote(id);
                    rem.app = blob;
                    // Layout: name, look JSON, weapon byte, faction byte, level short, then
                    // optional tails detected by the bytes remaining, so shorter blobs still
                    // decode. The clamps keep the indices inside the pet, mount and sword tables.
                    using (var br = new BinaryReader(new MemoryStream(blob)))
                    {
                        rem.name = br.ReadString();
                        // Unparseable look JSON leaves look null rather than failing the whole
                        // message.
                        try { rem.look = JsonUtility.FromJson<CharacterLook>(br.ReadString()); }
                        catch { rem.look = null; }
                        rem.weapon = Mathf.Clamp(br.ReadByte(), 0, 17);
                        rem.faction = br.ReadByte();
                        rem.level = br.ReadInt16();
                        if (br.BaseStream.Position < br.BaseStream.Length) rem.arenaLevel = br.ReadInt16();
                        // The pet tail needs 4 bytes: pet short, accessory byte, signed mount
                        // byte. Any negative mount, such as byte 0xFF read as -1, means none.
                        if (br.BaseStream.Position + 4 <= br.BaseStream.Length)
                        {
                            rem.pet = Mathf.Clamp(br.ReadInt16(), -1, Companions.PetCount - 1);
                            rem.petAcc = br.ReadByte();
                            int m = br.ReadSByte();
                            rem.mount = m < 0 ? -1 : Mathf.Clamp(m, 0, Companions.Mounts.Length - 1);
                        }
                        // The guild tail is read whenever any byte remains; a truncated tail
                        // throws, and Update logs the exception.
                        if (br.BaseStream.Position < br.BaseStream.Length)
                        {
                            rem.guildTag    = br.ReadString();
                            rem.guildName   = br.ReadString();
                            rem.guildColA   = br.ReadInt32();
                            rem.guildColB   = br.ReadInt32();
                            rem.guildEmblem = br.ReadByte();
                        }
                        // The sword tail needs 5 bytes. Without it, swordOn is reset so a flag
                        // from an earlier blob doesn't persist.
                        if (br.BaseStream.Position + 5 <= br.BaseStream.Length)
                        {
                            rem.swordOn    = br.ReadByte() != 0;
                            rem.swordModel = Mathf.Clamp(br.ReadByte(), 0, SwordRig.ModelNames.Length - 1);
                            rem.swordColor = Mathf.Clamp(br.ReadByte(), 0, SwordRig.ColorNames.Length - 1);
                            rem.swordGlow  = Mathf.Clamp(br.ReadByte(), 0, 3);
                            rem.swordAura  = Mathf.Clamp(br.ReadByte(), 0, 3);
                        }
                        else rem.swordOn = false;
                    }
                    // Flags that this remote's app fields changed.
                    rem.appDirty = true;
                    break;
                }
                case WorldProto.Leave:
                {
                    uint id = r.ReadUInt32();
                    if (remotes.TryGetValue(id, out var rem))
                    {
                        if (rem.f != null) WorldMode.I?.RemoveRemote(rem.f);
                        remotes.Remove(id);
                    }
                    break;
                }
                // The length is a ushort. The trailing close flag is optional and reads as false
                // when absent.
                case WorldProto.VoiceOf:
                {
                    uint id = r.ReadUInt32();
                    ushort seq = r.ReadUInt16();
                    int len = r.ReadUInt16();
                    byte[] adpcm = r.ReadBytes(len);
                    bool close = r.BaseStream.Position < r.BaseStream.Length && r.ReadBoolean();
                    VoiceChat.OnVoice(id, seq, adpcm, close);
                    break;
                }
                case WorldProto.ChatOf:
                {
                    uint id = r.ReadUInt32();
                    string name = r.ReadString();
                    string text = r.ReadString();
                    int fac = r.ReadByte();
                    // Factions 1..3 map to FactionColors[fac - 1] (fac 2 uses index 1); any other
                    // value gets the default light blue.
                    var col = (fac >= 1 && fac <= 3) ? WorldGen.FactionColors[fac - 1] : new Color(0.75f, 0.88f, 1f);
                    // Chat lines arriving while WorldMode is inactive are dropped.
                    if (WorldMode.Active) WorldMode.I.AddChat(name, text, col);
                    break;
                }
                case WorldProto.Hurt:
                {
                    uint attacker = r.ReadUInt32();
                    float dmg = r.ReadSingle();
                    Vector3 kb = new Vector3(r.ReadSingle(), 0, r.ReadSingle());
                    float launch = r.ReadSingle();
                    float stun = r.ReadSingle();
                    bool heavy = r.ReadBoolean();
                    bool ult = r.ReadBoolean();
                    var col = new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                    // Same layout as SendHit, except the first id is the attacker. An unknown
                    // attacker id passes null instead of its f.
                    remotes.TryGetValue(attacker, out var att);
                    WorldMode.I?.ReceivePvpHit(att != null ? att.f : null, dmg, kb, launch, stun, heavy, ult, col);
                    break;
                }
                // RelayFrom and BroadcastFrom share a layout; the last OnSocial argument is false
                // here and true for broadcasts.
                case WorldProto.RelayFrom:
                {
                    uint from = r.ReadUInt32();
                    int len = r.ReadInt32();
                    byte[] payload = r.ReadBytes(len);
                    WorldMode.I?.OnSocial(from, payload, false);
                    break;
                }
                case WorldProto.BroadcastFrom:
                {
                    uint from = r.ReadUInt32();
                    int len = r.ReadInt32();
                    byte[] payload = r.ReadBytes(len);
                    WorldMode.I?.OnSocial(from, payload, true);
                    break;
                }
                case WorldProto.KillCredit:
                    WorldMode.I?.PvpKillCredit(r.ReadString());
                    break;
                case WorldProto.WorldTime:
                {
                    float phase = r.ReadSingle();
                    float cycle = r.ReadSingle();
                    float now   = r.ReadSingle();
                    if (Background.I != null) Background.I.ApplyServerWorld(phase, cycle, now);
                    break;
                }
                // Each message replaces the whole table, and spotRealm records which realm it
                // describes.
                case WorldProto.SpotOwners:
                {
                    int realm = r.ReadByte();
                    int n = r.ReadInt32();
                    spotOwners.Clear();
                    spotRealm = realm;
                    for (int i = 0; i < n; i++)
                    {
                        int spot = r.ReadInt32();
                        spotOwners[spot] = r.ReadUInt32();
                    }
                    break;
                }
                // The reader goes to the handler positioned after the sub byte; it must finish
                // reading inside that call, because the using block disposes the reader when
                // Handle returns.
                case WorldProto.SocialOf:
                {
                    byte sub = r.ReadByte();
                    WorldMode.I?.OnServerSocial(sub, r);
                    break;
                }
                case WorldProto.Notice:
                {
                    string msg = r.ReadString();
                    // Kept so a disconnect that follows can report this text.
                    pendingNotice = msg;
                    if (WorldMode.Active) WorldMode.I.AddChat("Servidor", msg, new Color(1f, 0.6f, 0.5f));
                    break;
                }
            }
        }

        Remote GetOrAddRemote(uint id)
        {
            if (!remotes.TryGetValue(id, out var r))
            {
                r = new Remote { id = id };
                remotes[id] = r;
            }
            return r;
        }

        // ---------- envio ----------
        public void SendState(byte[] blob)
        {
            // The blob must be non-null; it is sent as an int32 length followed by its bytes, as
            // is the SendApp blob.
            if (!Online) return;
            peer.Send(WorldProto.Build(WorldProto.State, w => { w.Write(blob.Length); w.Write(blob); }));
        }

        public void SendApp(byte[] blob)
        {
            if (!Online) return;
            peer.Send(WorldProto.Build(WorldProto.App, w => { w.Write(blob.Length); w.Write(blob); }));
        }

        /// <summary>Manda um trecho de voz para até 8 destinatários.</summary>
        public void SendVoice(ushort seq, byte[] adpcm, List<uint> targets)
        {
            // Chunks over 4000 bytes are dropped, so the ushort length always fits. Only the first
            // 8 targets are written, and null targets send a count of 0.
            if (!Online || adpcm == null || adpcm.Length > 4000) return;
            peer.Send(WorldProto.Build(WorldProto.Voice, w =>
            {
                w.Write(seq); w.Write((ushort)adpcm.Length); w.Write(adpcm);
                int n = targets != null ? Mathf.Min(targets.Count, 8) : 0;
                w.Write((byte)n);
                for (int i = 0; i < n; i++) w.Write(targets[i]);
            }));
        }

        public void SendChat(string text, int faction)
        {
            if (!Online) return;
            // Null text becomes "", and the faction is clamped to 0..3 to fit the byte.
            peer.Send(WorldProto.Build(WorldProto.Chat, w => { w.Write(text ?? ""); w.Write((byte)Mathf.Clamp(faction, 0, 3)); }));
        }

        /// <summary>
        /// Only the x and z knockback parts are sent; this mirrors the Hurt layout read in Handle.
        /// </summary>
        public void SendHit(uint target, float dmg, Vector3 kb, float launch, float stun, bool heavy, bool ult, Color c)
        {
            if (!Online) return;
            peer.Send(WorldProto.Build(WorldProto.Hit, w =>
            {
                w.Write(target);
                w.Write(dmg); w.Write(kb.x); w.Write(kb.z);
                w.Write(launch); w.Write(stun); w.Write(heavy); w.Write(ult);
                w.Write(c.r); w.Write(c.g); w.Write(c.b);
            }));
        }

        // ---------- social: guilda, amigos, convites ----------
        /// <summary>Envia um pedido social com subtipo; o servidor responde com SocialOf.</summary>
        public void SendSocial(byte sub, Action<BinaryWriter> write)
        {
            // The Online check also covers SendToName, which goes through here.
            if (!Online) return;
            peer.Send(WorldProto.Build(WorldProto.Social, w => { w.Write(sub); write?.Invoke(w); }));
        }

        /// <summary>Pede ao servidor para localizar o personagem online com este nome.</summary>
        public void SendToName(string name, byte[] payload)
        {
            // The payload must be non-null; it is length-prefixed after the name.
            SendSocial(WorldProto.SoToName, w =>
            {
                w.Write(name ?? "");
                w.Write(payload.Length); w.Write(payload);
            });
        }

        public void SendRelay(uint target, byte[] payload)
        {
            if (!Online) return;
            peer.Send(WorldProto.Build(WorldProto.Relay, w =>
            {
                w.Write(target); w.Write(payload.Length); w.Write(payload);
            }));
        }

        public void SendBroadcast(byte[] payload)
        {
            if (!Online) return;
            peer.Send(WorldProto.Build(WorldProto.Broadcast, w =>
            {
                w.Write(payload.Length); w.Write(payload);
            }));
        }

        /// <summary>
        /// realm is truncated to a byte, and each spot is sent as an int32.
        /// </summary>
        public void SendClaims(int realm, List<int> spots)
        {
            if (!Online) return;
            peer.Send(WorldProto.Build(WorldProto.ClaimSpots, w =>
            {
                w.Write((byte)realm);
                w.Write(spots.Count);
                foreach (int s in spots) w.Write(s);
            }));
        }

        public void SendKilled(uint killer)
        {
            if (!Online) return;
            peer.Send(WorldProto.Build(WorldProto.Killed, w => w.Write(killer)));
        }

        // ---------- salvamento na conta ----------
        bool saveDirty; float saveTimer;

        /// <summary>Marca o mundo como alterado; a conta é gravada com folga de 12 s (e ao sair/desconectar).</summary>
        public static void MarkDirty()
        {
            // The 12 s timer starts only on the first mark, so later marks don't postpone the
            // upload. Example: marks at t=0 and t=5 upload at about t=12.
            if (I == null || !I.loggedIn) return;
            if (!I.saveDirty) I.saveTimer = 12f;
            I.saveDirty = true;
        }

        public void FlushSave()
        {
            // The dirty flag is cleared even when nothing can be sent.
            saveDirty = false; saveTimer = 12f;
            if (peer == null || !peer.Alive || !loggedIn) return;
            // Only the currently active WorldSave slot is uploaded here.
            UploadSlot(WorldSave.Slot);
        }

        void UploadSlot(int slot)
        {
            // Every slot upload also carries the whole profile, with null exports sent as "".
            if (peer == null || !peer.Alive || !loggedIn) return;
            string world = WorldSave.ExportSlot(slot);
            string prof  = Profile.ExportJson();
            peer.Send(WorldProto.Build(WorldProto.SaveData, w =>
            {
                w.Write((byte)slot); w.Write(world ?? ""); w.Write(prof ?? "");
            }));
        }

        /// <summary>Apaga o personagem do slot na conta.</summary>
        public void SendDelete(int slot)
        {
            if (!Online) return;
            peer.Send(WorldProto.Build(WorldProto.DeleteChar, w => w.Write((byte)slot)));
        }
    }

    /// <summary>Mensagem de rede: [tipo byte][conteúdo]. Conecta na porta 7777.</summary>
    public static class WorldProto
    {
        /// <summary>
        /// Sent first in the Login message.
        /// </summary>
        public const string Version = "0.7.0-beta";
        public const int DefaultPort = 7777;
        // tem de barrar um cliente hostil que só anuncie um tamanho gigante (e encha a RAM antes de validar a senha)
        public const int MaxMessage = 4 * 1024 * 1024;

        // cliente -> servidor
        public const byte Login = 1;          // version, bool register, user, pass
        public const byte State = 3;          // blob do estado dinâmico          ~8/s
        public const byte App   = 5;          // blob do visual (nome, look...)   ao mudar
        public const byte Chat  = 7;          // string texto, byte fac
        public const byte SaveData = 8;       // byte slot, string mundo, string perfil
        public const byte Hit   = 9;          // uint alvo, dmg, kb(x,z), launch, stun, heavy, ult, rgb
        public const byte Killed= 10;         // uint killerId
        // servidor -> cliente
        public const byte LoginResult = 2;    // bool ok, string msg, uint id, string conta, string perfil, int n, [byte slot, string mundo]*
        public const byte Snapshot    = 4;    // int n, [id, len, blob]*
        public const byte AppOf       = 6;    // uint id, len, blob (juntado quando muda)
        public const byte ChatOf      = 17;   // id, nome, texto, fac
        public const byte Leave       = 11;   // uint id
        public const byte Hurt        = 12;   // uint atacante, dmg, kb, launch, stun, heavy, ult, rgb
        public const byte KillCredit  = 13;   // nome do jogador derrotado
        public const byte Notice      = 14;   // string (aviso do servidor)
        // social: amigos, guilda, convites
        public const byte Relay       = 20;   // uint alvo, len, payload (só para ele)
        public const byte RelayFrom   = 21;   // uint remetente, len, payload
        public const byte Broadcast   = 22;   // len, payload (toda a guilda do remetente)
        public const byte BroadcastFrom=23;   // uint remetente, len, payload
        public const byte WorldTime   = 15;   // float phase, float cycle, float serverTime (relógio único)
        public const byte ClaimSpots  = 16;   // byte realm, int n, [int posto]*  (cliente: pede dono dos seus postos)
        public const byte SpotOwners  = 18;   // byte realm, int n, [int posto, uint dono]*
        public const byte DeleteChar  = 19;   // byte slot — apaga o personagem desse mundo na conta
        public const byte Social       = 24;   // byte sub, dados do subtipo (cliente -> servidor)
        public const byte SocialOf     = 25;   // byte sub, dados do subtipo (servidor -> cliente)
        public const byte Voice        = 26;   // ushort seq, ushort len, adpcm[len], byte n, [uint destino]*
        public const byte VoiceOf      = 27;   // uint remetente, ushort seq, ushort len, adpcm[len], bool close
        public const byte Watch        = 28;

        // subtipos do Social
        public const byte SoWho = 1, SoToName = 2, SoNotFound = 3,
            SoGuildCreate = 10, SoGuildData = 11, SoNoGuild = 12, SoGuildInvite = 13,
            SoGuildJoin = 14, SoGuildLeave = 15, SoGuildKick = 16, SoGuildPromote = 17,
            SoGuildChat = 18, SoGuildRequest = 19, SoGuildError = 20;

        /// <summary>
        /// The type byte is written first, and Flush runs before ToArray so buffered bytes are
        /// included. The 4-byte length frame is added later by TcpPeer.Send.
        /// </summary>
        public static byte[] Build(byte type, Action<BinaryWriter> write)
        {
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            {
                bw.Write(type);
                write?.Invoke(bw);
                bw.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The caller owns the returned reader and disposes it; an empty array throws while reading
        /// the type byte.
        /// </summary>
        public static BinaryReader Reader(byte[] data, out byte type)
        {
            var r = new BinaryReader(new MemoryStream(data));
            type = r.ReadByte();
            return r;
        }
    }
}
