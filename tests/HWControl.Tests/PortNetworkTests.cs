/*
 * Runs PortNetwork against an in-process PortServer over loopback TCP, and the tracing port
 * against PortLocal. Each test builds a Board, reaches it through a port, and checks both what the
 * port returns and what the board's registers and FIFOs hold. The TCP test runs once per port
 * parity: even for network byte order, odd for host byte order. It disconnects in a finally before
 * the server is disposed, and the trace test ends by matching lines in the log file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Agilent.CommonBaseband.HWControl;
using Xunit;
using TimeoutException = Agilent.CommonBaseband.HWControl.TimeoutException;

namespace HWControl.Tests
{
    public class PortNetworkTests
    {
        /// <summary>A port server on a free loopback port of the given parity.</summary>
        static PortServer Serve(Board board, int parity, out int tcpPort)
        {
            // Starts at 42000 plus the parity and steps by two, so each candidate keeps the parity
            // the test asked for; e.g. with parity 1 and 42001 taken, the next try is 42003. A
            // SocketException from the constructor is taken as a busy port, so the loop only ends
            // by returning a server.
            for (tcpPort = 42000 + parity; ; tcpPort += 2)
            {
                try { return new PortServer(board, tcpPort); }
                catch (SocketException) { }
            }
        }

        [Theory]
        [InlineData(0)]     // even port: network byte order
        [InlineData(1)]     // odd port: host byte order
        public void RegistersBlocksFifosAndEventsGoOverTcp(int parity)
        {
            Board board = new Board();
            int tcpPort;
            using (PortServer server = Serve(board, parity, out tcpPort))
            using (ManualResetEvent got = new ManualResetEvent(false))
            {
                PortNetwork port = new PortNetwork();
                port.Connect("localhost:" + tcpPort);
                try
                {
                    // 0x01020304 has four distinct bytes, so a byte swap on either the write or
                    // the read fails one of the two checks that follow.
                    port.WriteRegister(Port.BuildTarget(Port.RX, 0, 0x100), 0x01020304);
                    Assert.Equal(0x01020304, port.ReadRegister(Port.BuildTarget(Port.RX, 0, 0x100)));
                    Assert.Equal(0x01020304, board[0x100]);

                    // A block write and a register write are queued between BeginBuffering and
                    // EndBuffering; reading three words from 0x200 then gives 5, 6, 7, so both
                    // reached the board at consecutive 4-byte addresses.
                    port.BeginBuffering();
                    port.Write(Port.BuildTarget(Port.RX, 0, 0x200), 2, new[] { 5, 6 });
                    port.WriteRegister(Port.BuildTarget(Port.RX, 0, 0x208), 7);
                    port.EndBuffering();
                    int[] block = new int[3];
                    port.Read(Port.BuildTarget(Port.RX, 0, 0x200), 3, block);
                    Assert.Equal(new[] { 5, 6, 7 }, block);

                    // FIFO 4 gets three words: CheckFifo reports three, ReadFifo takes them, and a
                    // further one-word read with a 50 ms timeout throws because nothing is left.
                    board.QueueFifo(4, 11, 12, 13);
                    Assert.Equal(3u, port.CheckFifo(Port.BuildTarget(Port.RX, 4, 0), -1, null));
                    int[] words = new int[3];
                    port.ReadFifo(Port.BuildTarget(Port.RX, 4, 0), 3, words, 0, 1000, null);
                    Assert.Equal(new[] { 11, 12, 13 }, words);
                    Assert.Throws<TimeoutException>(() => port.ReadFifo(Port.BuildTarget(Port.RX, 4, 0), 1, words, 0, 50, null));

                    board.SetFifoInput(5);
                    port.WriteFifo(Port.BuildTarget(Port.RX, 5, 0), 2, new[] { 21, 22 }, 0, 1000, null);
                    port.ReadRegister(Port.BuildTarget(Port.RX, 0, 0));     // a round trip: the server has taken all before it
                    Assert.Equal(new[] { 21, 22 }, board.TakeFifo(5));

                    // Each stream has its own auxiliary connection: the port the server names in that stream's slot.
                    TcpListener rxOut1 = new TcpListener(IPAddress.Loopback, 0);
                    rxOut1.Start();
                    // The slot is register 0x030 plus the stream's index, shifted left by two to a
                    // byte address, and it gets the listener's OS-chosen port; a read poll on the
                    // listening socket succeeds once OpenStream's connection is pending.
                    board[(0x030 + (uint)PortNetwork.Streams.RxOut1) << 2] = ((IPEndPoint)rxOut1.LocalEndpoint).Port;
                    using (Socket stream = port.OpenStream(PortNetwork.Streams.RxOut1))
                        Assert.True(rxOut1.Server.Poll(1000000, SelectMode.SelectRead));
                    rxOut1.Stop();

                    int flags = 0;
                    // The register read after subscribing is a round trip, so the subscription has
                    // reached the server before the interrupt is raised.
                    port.EventSubscribe((sender, e) => { flags = e.EventFlags; got.Set(); }, Port.RX, 0x100, true, null);
                    port.ReadRegister(Port.BuildTarget(Port.RX, 0, 0));
                    board.RaiseInterrupt(0x100);
                    Assert.True(got.WaitOne(5000));
                    Assert.Equal(0x100, flags);
                    // WaitForEvent also reports the raised flag after the handler has run, and a
                    // second wait times out, so the flag is not reported twice.
                    Assert.Equal(0x100, port.WaitForEvent(0x100, 1000, null));
                    Assert.Throws<TimeoutException>(() => port.WaitForEvent(0x100, 50, null));
                }
                finally
                {
                    // Runs even when an assertion fails, so the client disconnects before the
                    // using blocks dispose the server.
                    port.Disconnect();
                }
            }
        }

        [Fact]
        public void ConnectWhereNothingListensFails()
        {
            Board board = new Board();
            int tcpPort;
            // The server is disposed at once, so the port that was just free has no listener;
            // Connect there must fail with this exact message.
            Serve(board, 1, out tcpPort).Dispose();
            PortNetwork port = new PortNetwork();
            ApplicationException e = Assert.Throws<ApplicationException>(() => port.Connect("localhost:" + tcpPort));
            Assert.Equal("Failed to connect to instrument.", e.Message);
        }

        [Fact]
        public void TraceLogsEveryCommandWithTargetAndData()
        {
            Board board = Board.Get("PortNetworkTests.trace");
            using (PortLocal port = new PortLocal())
            {
                port.Connect("PortNetworkTests.trace");
                Receiver receiver = Receiver.CreateReceiver(port, HardwareType.Bbiq);
                // A GUID in the temp-file name gives each run its own log, so the matches below
                // see only this run's lines.
                receiver.Trace.Filename = Path.Combine(Path.GetTempPath(), "HWControlTests-" + Guid.NewGuid() + ".txt");
                // While tracing is on, IOPort and ActivePort are the same object; once it is off,
                // IOPort is no longer a PortTrace and ActivePort is the PortLocal again.
                receiver.TraceEnabled = true;
                Assert.Same(receiver.IOPort, receiver.ActivePort);
                receiver.Apply();
                using (ManualResetEvent got = new ManualResetEvent(false))
                {
                    receiver.EventSubscribe((r, e) => got.Set(), ReceiverEvents.Chan0Done, true);
                    board.RaiseInterrupt((int)ReceiverEvents.Chan0Done);
                    Assert.True(got.WaitOne(5000));
                }
                receiver.IOPort.WriteRegister(Port.BuildTarget(Port.RX, 0, 0x300), 0xBEEF);
                board[0x304] = 0x1234;
                Assert.Equal(0x1234, receiver.IOPort.ReadRegister(Port.BuildTarget(Port.RX, 0, 0x304)));
                board.QueueFifo((int)Port.Target.DataIq0, 0x55, 0x66);
                receiver.GetRawData(0, new ArraySegment<int>(new int[2]), 1000, null);
                receiver.TraceEnabled = false;
                Assert.IsNotType<PortTrace>(receiver.IOPort);
                Assert.Same(port, receiver.ActivePort);

                Source source = new Source(port, HardwareType.Bbiq);
                // The Source logs to a separate file, so its commands cannot satisfy the matches
                // made on the receiver's log.
                source.Trace.Filename = receiver.Trace.Filename + ".source";
                source.TraceEnabled = true;
                Assert.IsType<PortTrace>(source.ActivePort);
                source.TraceEnabled = false;
                Assert.Same(port, source.ActivePort);

                // switched on by the configuration, the Source's own commands go through the tracing port
                EventHandler<InitializingTraceSourceEventArgs> verbose = (s, e) =>
                {
                    // Setting the MoonstoneSource switch to Verbose while a Source is constructed
                    // makes that Source start with a PortTrace; the handler is removed in finally,
                    // so TraceSources created later keep their own level.
                    if (e.TraceSource.Name == "MoonstoneSource") e.TraceSource.Switch.Level = SourceLevels.Verbose;
                };
                TraceSource.Initializing += verbose;
                try { source = new Source(port, HardwareType.Bbiq); }
                finally { TraceSource.Initializing -= verbose; }
                Assert.IsType<PortTrace>(source.ActivePort);
                source.TraceEnabled = false;

                string log = File.ReadAllText(receiver.Trace.Filename);
                // Each line holds R or W, the target in hex (RX register 0x300 as 10000300, the
                // DataIq0 FIFO as 12000000), the word count and the data words in hex, e.g. 0xBEEF
                // as beef.
                Assert.Matches(@" W 10000300 +1 +beef", log);
                Assert.Matches(@" R 10000304 +1 +1234", log);
                Assert.Matches(@" R 12000000 +2 +55 +66", log);
                Assert.Matches(@" W 10008010 +1 ", log);     // Apply's Feldspar writes
            }
        }
    }
}
