using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using SelvaNex;
using UnityEngine;
using Xunit;

[Collection("World")]
public class OnlineTests
{
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;

    static object Call(object self, string name, params object[] args) => typeof(WorldMode).GetMethod(name, Any).Invoke(self, args);
    static object Get(object self, string name) =>
        typeof(WorldMode).GetField(name, Any)?.GetValue(self) ?? typeof(WorldMode).GetProperty(name, Any).GetValue(self);

    static byte[] Bytes(Action<BinaryWriter> write)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        write(w);
        w.Flush();
        return ms.ToArray();
    }

    static byte[] ReadFrame(NetworkStream s)
    {
        var hdr = new byte[4]; ReadAll(s, hdr);
        var body = new byte[BitConverter.ToInt32(hdr, 0)]; ReadAll(s, body);
        return body;
    }

    static void ReadAll(NetworkStream s, byte[] b)
    {
        for (int got = 0; got < b.Length;) { int n = s.Read(b, got, b.Length - got); Assert.True(n > 0); got += n; }
    }

    // An address with or without its port; IPv6 text keeps its colons and the default port.
    [Theory]
    [InlineData("127.0.0.1", "127.0.0.1", 7777)]
    [InlineData(" localhost:9000 ", "localhost", 9000)]
    [InlineData("::1", "::1", 7777)]
    [InlineData("host:abc", "host:abc", 7777)]
    public void AddressesParse(string addr, string host, int port)
    {
        WorldNet.ParseAddress(addr, out string h, out int p);
        Assert.Equal(host, h);
        Assert.Equal(port, p);
    }

    // Connect reaches a server on this machine, logs in, and a chat line typed in the world
    // arrives there as a Chat message with its text and faction.
    [Fact]
    public void ConnectLogsInAndAChatLineReachesTheServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        string done = "pending";
        var net = WorldNet.Ensure();
        net.Connect("127.0.0.1:" + port, "ana", "senha", true, err => done = err);
        using var client = listener.AcceptTcpClient();
        var s = client.GetStream();
        // The login goes out from the main thread: frames run until it arrives.
        for (int i = 0; i < 300 && client.Available == 0; i++) { EngineLoop.Frame(); System.Threading.Thread.Sleep(5); }
        using (var r = WorldProto.Reader(ReadFrame(s), out byte type))
        {
            Assert.Equal(WorldProto.Login, type);
            Assert.Equal(WorldProto.Version, r.ReadString());
            Assert.True(r.ReadBoolean());
            Assert.Equal("ana", r.ReadString());
        }
        byte[] ok = WorldProto.Build(WorldProto.LoginResult, w => { w.Write(true); w.Write(""); w.Write(5u); w.Write("ana"); w.Write(""); w.Write(0); });
        s.Write(BitConverter.GetBytes(ok.Length)); s.Write(ok);
        for (int i = 0; i < 300 && done == "pending"; i++) { EngineLoop.Frame(); System.Threading.Thread.Sleep(5); }
        Assert.Null(done);
        Assert.True(WorldNet.Online);

        var wm = new GameObject("w").AddComponent<WorldMode>();
        Call(wm, "SubmitChat", "olá a todos");
        byte[] msg;
        do msg = ReadFrame(s); while (msg[0] != WorldProto.Chat);
        using (var r = WorldProto.Reader(msg, out _))
        {
            Assert.Equal("olá a todos", r.ReadString());
            Assert.Equal((byte)WorldSave.Current.faction, r.ReadByte());
        }
        net.Disconnect(null);
        Account.SetOnline("");
        listener.Stop();
        UnityEngine.Object.Destroy(wm.gameObject);
    }

    // Offline commands answer in the chat instead of sending: no party for /p, no guild for /g;
    // a plain line shows with the speaker's bubble.
    [Theory]
    [InlineData("/p oi", "Você não está num grupo.")]
    [InlineData("/g oi", "Você não está numa guilda.")]
    [InlineData("/w Bia", "Use: /w Nome mensagem")]
    [InlineData("bom dia", "bom dia")]
    public void ChatCommandsOffline(string typed, string shown)
    {
        var wm = new GameObject("w").AddComponent<WorldMode>();
        Call(wm, "SubmitChat", typed);
        Assert.Equal(shown, wm.chat[wm.chat.Count - 1].text);
        Assert.Equal(typed == shown ? typed : null, wm.playerBubble);
        UnityEngine.Object.Destroy(wm.gameObject);
    }

    // A party: the first accepted invite makes us leader of two; a state from someone who is not
    // its leader is ignored; the last member leaving dissolves the party.
    [Fact]
    public void PartyFormsIgnoresForeignStatesAndDissolves()
    {
        WorldNet.Ensure();
        var wm = new GameObject("w").AddComponent<WorldMode>();
        uint me = WorldNet.I.MyId;
        wm.OnSocial(7, Bytes(w => { w.Write((byte)44); w.Write("Bia"); }), false);          // SPartyAccept
        var ids = (List<uint>)Get(wm, "partyIds");
        Assert.Equal(new List<uint> { me, 7 }, ids);
        Assert.Equal(me, (uint)Get(wm, "partyLeader"));
        wm.OnSocial(9, Bytes(w => { w.Write((byte)46); w.Write(8u); w.Write(1); w.Write(me); w.Write("Eu"); }), false); // SPartyState
        Assert.Equal(2, ids.Count);
        wm.OnSocial(7, Bytes(w => w.Write((byte)47)), false);                                 // SPartyLeave
        Assert.Empty(ids);
        Assert.False((bool)Get(wm, "InParty"));
        UnityEngine.Object.Destroy(wm.gameObject);
    }

    // The server's guild data becomes our guild (and what the appearance sends); our role is read
    // from the roster; an error after founding gives the cost back.
    [Fact]
    public void GuildDataRolesAndRefund()
    {
        var wm = new GameObject("w").AddComponent<WorldMode>();
        var save = WorldSave.Current;
        save.charName = "Ana";
        byte[] data = Bytes(w =>
        {
            w.Write("Lobos"); w.Write("LOB"); w.Write(0xFF0000); w.Write(0x0000FF); w.Write((byte)2); w.Write("Bia");
            w.Write(2); w.Write("Bia"); w.Write((byte)2); w.Write(true); w.Write("Ana"); w.Write((byte)1); w.Write(false);
        });
        wm.OnServerSocial(WorldProto.SoGuildData, new BinaryReader(new MemoryStream(data)));
        Assert.Equal("LOB", save.guildTag);
        Assert.Equal(1, (int)Call(wm, "MyGuildRole"));
        Assert.Equal(Color.red, (Color)typeof(WorldMode).GetMethod("RGB", Any).Invoke(null, new object[] { save.guildColA }));

        typeof(WorldMode).GetField("guildPending", Any).SetValue(wm, true);
        int gold = save.gold;
        wm.OnServerSocial(WorldProto.SoGuildError, new BinaryReader(new MemoryStream(Bytes(w => w.Write("Nome em uso")))));
        Assert.Equal(gold + WorldMode.GuildCost, save.gold);
        wm.OnServerSocial(WorldProto.SoNoGuild, new BinaryReader(new MemoryStream(new byte[0])));
        Assert.Equal("", save.guildTag);
        UnityEngine.Object.Destroy(wm.gameObject);
    }

    // A voice frame of the microphone's tone survives ADPCM encoding within a small error once
    // the step size has adapted.
    [Fact]
    public void VoiceFramesRoundTrip()
    {
        var clip = Microphone.Start(null, true, 1, VoiceChat.Rate);
        var pcm = new float[1600];
        clip.GetData(pcm, 0);
        Microphone.End(null);
        byte[] encoded = VoiceChat.Encode(pcm);
        Assert.Equal(3 + 800, encoded.Length);
        float[] back = VoiceChat.Decode(encoded);
        float err = 0f;
        for (int i = 64; i < pcm.Length; i++) err = Mathf.Max(err, Mathf.Abs(back[i] - pcm[i]));   // after the step size has adapted
        Assert.True(err < 0.05f, "max error " + err);
    }

    // Online, holding the push-to-talk key opens the microphone and leaves the Cristal Memento
    // (which B starts) alone.
    [Fact]
    public void PushToTalkLeavesTheMementoAlone()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var net = WorldNet.Ensure();
        var tc = new TcpClient();
        tc.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        typeof(WorldNet).GetField("peer", Any).SetValue(net, new TcpPeer(tc, new ConcurrentQueue<NetPacket>()));
        typeof(WorldNet).GetField("loggedIn", Any).SetValue(net, true);
        var wm = new GameObject("w").AddComponent<WorldMode>();
        wm.player = new GameObject("p").AddComponent<Fighter>();
        wm.player.Init("p", 0, Color.white, CharacterLook.Random(), 0, null, false, true);
        WorldMode.I = wm;
        wm.running = wm.loading = true;
        var vc = VoiceChat.Ensure();
        Device.Hold(KeyCode.T, 2);
        EngineLoop.Frame();
        Call(wm, "UpdateMemento", 0.1f);
        Assert.True((bool)typeof(VoiceChat).GetField("talking", Any).GetValue(vc));
        Assert.True((float)Get(wm, "mementoT") < 0f);
        net.Disconnect(null);
        WorldMode.I = null;
        listener.Stop();
        UnityEngine.Object.Destroy(wm.gameObject);
    }
}
