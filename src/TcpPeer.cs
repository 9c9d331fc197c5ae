using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;

namespace SelvaNex
{
    /// <summary>Pacote que chegou do outro lado; data nulo = peer desconectou.</summary>
    public class NetPacket { public TcpPeer peer; public byte[] data; }

    /// <summary>
    /// Uma conexão TCP com mensagens delimitadas por tamanho (4 bytes frente a cada mensagem).
    /// A leitura roda em thread própria e entrega pacotes numa fila que o jogo drena na thread
    /// principal — não é preciso nada de mutexo na lógica do jogo.
    /// </summary>
    public class TcpPeer
    {
        public readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly ConcurrentQueue<NetPacket> inbox;
        private readonly object sendLock = new object();
        private volatile bool alive = true;
        public uint id;
        public string remote = "";

        public bool Alive => alive;

        public TcpPeer(TcpClient c, ConcurrentQueue<NetPacket> inbox)
        {
            client = c;
            this.inbox = inbox;
            // Turns off Nagle batching so small frames go out at once.
            c.NoDelay = true;
            c.SendTimeout = 4000;
            try { remote = c.Client.RemoteEndPoint?.ToString() ?? ""; } catch { /* sem endereço válido */ }
            stream = c.GetStream();
            // Reading starts as soon as the peer is built. The thread is a background thread, so
            // it never keeps the process alive.
            new Thread(ReadLoop) { IsBackground = true, Name = "VelterexNetRead" }.Start();
        }

        private void ReadLoop()
        {
            try
            {
                byte[] hdr = new byte[4];
                while (alive)
                {
                    if (!ReadExact(hdr, 4)) break;
                    // The length prefix uses BitConverter, so it is in the machine's byte order.
                    // Send writes it the same way, so both ends must agree on endianness.
                    int len = BitConverter.ToInt32(hdr, 0);
                    // The length is checked before allocating, so a zero, negative or oversized
                    // prefix ends the connection instead of reserving memory.
                    if (len <= 0 || len > WorldProto.MaxMessage) break;
                    byte[] body = new byte[len];
                    if (!ReadExact(body, len)) break;
                    inbox.Enqueue(new NetPacket { peer = this, data = body });
                }
            }
            catch { /* conexão caiu */ }
            alive = false;
            try { client.Close(); } catch { /* já fechou sozinho */ }
            // The null-data packet is queued only after the loop ends, so the consumer sees it
            // after every message this peer delivered.
            inbox.Enqueue(new NetPacket { peer = this, data = null });
        }

        private bool ReadExact(byte[] b, int n)
        {
            int got = 0;
            while (got < n)
            {
                int r = stream.Read(b, got, n - got);
                // Zero bytes means the remote side closed, so a message cut off partway is treated
                // as a disconnect.
                if (r <= 0) return false;
                got += r;
            }
            return true;
        }

        public void Send(byte[] msg)
        {
            if (!alive || msg == null) return;
            // Any write failure, including the 4000 ms send timeout, closes the peer; later Sends
            // then return early because alive is false.
            try
            {
                // The lock keeps one message's header and body together when Send is called from
                // several threads.
                lock (sendLock)
                {
                    var hdr = BitConverter.GetBytes(msg.Length);
                    stream.Write(hdr, 0, 4);
                    stream.Write(msg, 0, msg.Length);
                }
            }
            catch { Close(); }
        }

        public void Close()
        {
            alive = false;
            try { client.Close(); } catch { /* já fechou sozinho */ }
        }
    }
}
