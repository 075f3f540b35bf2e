// Stand-in for the instrument's port server, which PortNetwork talks to over TCP and which commands the board;
// such a server is not rebuilt. This one speaks what PortNetwork sends and serves an in-memory Board, on the
// loopback address only. Commands are 32-bit words: "target|1, length" reads length words, "target, length,
// words..." writes them; an even TCP port carries them in network byte order, an odd one in host order.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Agilent.CommonBaseband.HWControl
{
    public class PortServer : IDisposable
    {
        /// <summary>The server's own device: its status, wait, connection and event-mask registers.</summary>
        const uint ServerDevice = 7;
        const uint StatusAddr = 0x14, WaitAddr = 0x10, EventConnectionAddr = 0x040 << 2, StreamAddr = 0x030 << 2;

        readonly Board m_board;
        readonly TcpListener m_listener;
        readonly bool m_swap;
        readonly List<Socket> m_sockets = new List<Socket>();
        readonly Dictionary<uint, int> m_eventMasks = new Dictionary<uint, int>();
        Socket m_eventSocket;
        readonly ManualResetEvent m_eventConnected = new ManualResetEvent(false);

        /// <summary>Serves <paramref name="board"/> on 127.0.0.1 at <paramref name="tcpPort"/>.</summary>
        public PortServer(Board board, int tcpPort = 5612)
        {
            m_board = board;
            m_swap = (tcpPort & 1) == 0;
            m_listener = new TcpListener(IPAddress.Loopback, tcpPort);
            m_listener.Start();
            m_board.Interrupted += OnInterrupt;
            Start(() => { for (;;) { Socket s = m_listener.AcceptSocket(); Keep(s); Start(() => Serve(s)); } });
        }

        public void Dispose()
        {
            m_board.Interrupted -= OnInterrupt;
            m_listener.Stop();
            lock (m_sockets)
                foreach (Socket s in m_sockets)
                    s.Close();
        }

        static void Start(ThreadStart body)
        {
            new Thread(() => { try { body(); } catch (SocketException) { } catch (ObjectDisposedException) { } catch (InvalidOperationException) { } }) { IsBackground = true }.Start();
        }

        void Keep(Socket s)
        {
            lock (m_sockets)
                m_sockets.Add(s);
        }

        void Serve(Socket s)
        {
            for (;;)
            {
                uint target = (uint)ReadWord(s);
                int length = ReadWord(s);
                uint device = target >> 28, baseIndex = (target >> 24) & 0xF, addr = target & 0xFFFFFE;
                int[] data = new int[Math.Max(length, 0)];
                if ((target & 1) != 0)
                {
                    if (device == ServerDevice)
                        data[0] = ServerRead(addr);
                    else
                        m_board.Read(baseIndex, addr, length, data, 0);
                    WriteWords(s, data);
                }
                else
                {
                    for (int i = 0; i < length; i++)
                        data[i] = ReadWord(s);
                    if (device == ServerDevice)
                        ServerWrite(addr, data[0]);
                    else
                        m_board.Write(baseIndex, addr, length, data, 0);
                }
            }
        }

        int ServerRead(uint addr)
        {
            if (addr == EventConnectionAddr || addr == StreamAddr)
            {
                // Answer with a port of our own, then accept the connection the client makes there.
                TcpListener aux = new TcpListener(IPAddress.Loopback, 0);
                aux.Start();
                Start(() =>
                {
                    Socket s = aux.AcceptSocket();
                    aux.Stop();
                    Keep(s);
                    if (addr == EventConnectionAddr)
                    {
                        m_eventSocket = s;
                        m_eventConnected.Set();
                    }
                });
                return ((IPEndPoint)aux.LocalEndpoint).Port;
            }
            return addr == StatusAddr ? 0 : m_board[addr];
        }

        void ServerWrite(uint addr, int value)
        {
            if (addr == WaitAddr)
                Thread.Sleep(value / 1000);
            else if (addr >= EventConnectionAddr && addr < EventConnectionAddr + 16 * 4)
            {
                m_eventConnected.WaitOne(5000);     // the client connected before it sets a mask; our accept may lag
                lock (m_eventMasks)
                    m_eventMasks[(addr - EventConnectionAddr) >> 2] = value;
            }
        }

        void OnInterrupt(uint device, int bits)
        {
            int mask;
            lock (m_eventMasks)
                m_eventMasks.TryGetValue(device, out mask);
            Socket s = m_eventSocket;
            if (s != null && (mask & bits) != 0)
                WriteWords(s, new[] { (int)device, mask & bits });
        }

        int ReadWord(Socket s)
        {
            byte[] b = new byte[4];
            for (int got = 0; got < 4; )
            {
                int n = s.Receive(b, got, 4 - got, SocketFlags.None);
                if (n == 0)
                    throw new ObjectDisposedException("connection");
                got += n;
            }
            int w = BitConverter.ToInt32(b, 0);
            return m_swap ? IPAddress.NetworkToHostOrder(w) : w;
        }

        void WriteWords(Socket s, int[] words)
        {
            byte[] b = new byte[words.Length * 4];
            for (int i = 0; i < words.Length; i++)
                BitConverter.GetBytes(m_swap ? IPAddress.HostToNetworkOrder(words[i]) : words[i]).CopyTo(b, 4 * i);
            lock (s)
                s.Send(b);
        }
    }
}
