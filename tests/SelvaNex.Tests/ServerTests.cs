/*
 * Runs the real world server on a temporary folder and talks to it over loopback TCP with the
 * game's TcpPeer and WorldProto message builders. Conn collects incoming packets into a queue that
 * Next polls, throwing away every message of another type until the wanted one arrives or five
 * seconds pass. Login sends the handshake and reads the result fields in protocol order, then
 * hands back the reader positioned at the slot list. Each test creates its own server, and the
 * folder is deleted on Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace SelvaNex.Tests
{
    /// <summary>The world server stand-in, spoken to with the game's own TcpPeer and WorldProto.</summary>
    public class ServerTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per test class instance keeps each test's account file apart.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "selvanex-server-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // A folder that was never created throws DirectoryNotFoundException, an IOException,
            // which is ignored here.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        class Conn
        {
            public TcpPeer peer;
            public readonly ConcurrentQueue<NetPacket> inbox = new ConcurrentQueue<NetPacket>();

            public Conn(int port)
            {
                var tc = new TcpClient();
                tc.Connect("127.0.0.1", port);
                peer = new TcpPeer(tc, inbox);
            }

            /// <summary>The next message of this type (others skipped), read past its type byte.</summary>
            public BinaryReader Next(byte type)
            {
                var sw = Stopwatch.StartNew();
                while (sw.ElapsedMilliseconds < 5000)
                {
                    // Polls every 5 ms; skipped messages are gone for good, so a later Next cannot
                    // find them.
                    if (!inbox.TryDequeue(out var p)) { System.Threading.Thread.Sleep(5); continue; }
                    Assert.NotNull(p.data);
                    var r = WorldProto.Reader(p.data, out byte t);
                    if (t == type) return r;
                }
                throw new TimeoutException("no message " + type);
            }

            /// <summary>Signs in; returns (ok, message, id, profile, slot count).</summary>
            public (bool ok, string msg, uint id, string prof, int n, BinaryReader r) Login(string user, string pass, bool register)
            {
                // Field order is version, register flag, user name, password; the result is read
                // back as ok, message, id, one skipped string, profile and slot count.
                peer.Send(WorldProto.Build(WorldProto.Login, w => { w.Write(WorldProto.Version); w.Write(register); w.Write(user); w.Write(pass); }));
                var r = Next(WorldProto.LoginResult);
                bool ok = r.ReadBoolean(); string msg = r.ReadString(); uint id = r.ReadUInt32();
                r.ReadString();
                string prof = r.ReadString();
                return (ok, msg, id, prof, r.ReadInt32(), r);
            }
        }

        [Fact]
        public void AccountsAndTheirSlotsAreKeptInTheFile()
        {
            // Built with port 0; clients connect to whatever Port reports after Start.
            var server = new SelvaNexServer.Server(0, folder);
            server.Start();
            var a = new Conn(server.Port);
            Assert.True(a.Login("ana", "segredo", true).ok);
            a.peer.Send(WorldProto.Build(WorldProto.SaveData, w => { w.Write((byte)2); w.Write("{mundo}"); w.Write("{perfil}"); }));
            a.peer.Send(WorldProto.Build(WorldProto.Social, w => w.Write(WorldProto.SoWho)));
            a.Next(WorldProto.SocialOf);                          // the save was handled before this answer
            a.peer.Close();
            Assert.False(new Conn(server.Port).Login("ana", "outra", true).ok);      // the name is taken
            Assert.False(new Conn(server.Port).Login("ana", "errada", false).ok);    // wrong password
            server.Stop();

            var again = new SelvaNexServer.Server(0, folder);      // a new server reads the same file
            again.Start();
            // The upper-case name still signs in, so the stored name is matched regardless of
            // case, and the slot saved earlier comes back: one slot, numbered 2, with its world
            // text.
            var login = new Conn(again.Port).Login("ANA", "segredo", false);
            again.Stop();
            Assert.True(login.ok, login.msg);
            Assert.Equal("{perfil}", login.prof);
            Assert.Equal(1, login.n);
            Assert.Equal(2, login.r.ReadByte());
            Assert.Equal("{mundo}", login.r.ReadString());
        }

        [Fact]
        public void ChatAndRelaysReachTheOtherPlayer()
        {
            var server = new SelvaNexServer.Server(0, folder);
            server.Start();
            try
            {
                var a = new Conn(server.Port);
                var b = new Conn(server.Port);
                uint ida = a.Login("ana", "segredo", true).id, idb = b.Login("bia", "segredo", true).id;
                byte[] app;
                using (var ms = new MemoryStream())
                using (var w = new BinaryWriter(ms)) { w.Write("Ana"); w.Flush(); app = ms.ToArray(); }
                // The app payload is a length-prefixed blob holding a BinaryWriter string; the
                // server passes it to b tagged with a's id, and the same name later appears on a's
                // chat.
                a.peer.Send(WorldProto.Build(WorldProto.App, w => { w.Write(app.Length); w.Write(app); }));
                Assert.Equal(ida, b.Next(WorldProto.AppOf).ReadUInt32());

                a.peer.Send(WorldProto.Build(WorldProto.Chat, w => { w.Write("olá"); w.Write((byte)2); }));
                var c = b.Next(WorldProto.ChatOf);
                Assert.Equal(ida, c.ReadUInt32());
                Assert.Equal("Ana", c.ReadString());
                Assert.Equal("olá", c.ReadString());
                Assert.Equal(2, c.ReadByte());

                // By id, by name, and a name nobody has.
                byte[] pl = Encoding.UTF8.GetBytes("oi");
                // A relay by id arrives at b as RelayFrom, carrying the sender id and the same
                // length-prefixed bytes.
                a.peer.Send(WorldProto.Build(WorldProto.Relay, w => { w.Write(idb); w.Write(pl.Length); w.Write(pl); }));
                var rf = b.Next(WorldProto.RelayFrom);
                Assert.Equal(ida, rf.ReadUInt32());
                Assert.Equal(pl, rf.ReadBytes(rf.ReadInt32()));
                b.peer.Send(WorldProto.Build(WorldProto.Social, w => { w.Write(WorldProto.SoToName); w.Write("ana"); w.Write(pl.Length); w.Write(pl); }));
                Assert.Equal(idb, a.Next(WorldProto.RelayFrom).ReadUInt32());
                // An unknown name is answered to the sender with SoNotFound, with the name echoed
                // back.
                b.peer.Send(WorldProto.Build(WorldProto.Social, w => { w.Write(WorldProto.SoToName); w.Write("Ninguém"); w.Write(pl.Length); w.Write(pl); }));
                var nf = b.Next(WorldProto.SocialOf);
                Assert.Equal(WorldProto.SoNotFound, nf.ReadByte());
                Assert.Equal("Ninguém", nf.ReadString());
            }
            finally { server.Stop(); }
        }
    }
}
