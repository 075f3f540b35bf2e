/*
 * Checks that PortLocal's register, block, FIFO and event calls reach the named Board the port is
 * connected to, and that FIFO reads and event waits end by timeout or abort. Data placed through
 * the port is read back from the board, and data placed on the board, by QueueFifo or
 * RaiseInterrupt, is read back through the port. FIFO numbers used with the board match the middle
 * field of Port.BuildTarget. Each test connects to a board name of its own.
 */
using System.Threading;
using Agilent.CommonBaseband.HWControl;
using Xunit;
using TimeoutException = Agilent.CommonBaseband.HWControl.TimeoutException;

namespace HWControl.Tests
{
    public class PortLocalTests
    {
        [Fact]
        public void RegistersBlocksAndFifosGoThroughTheDriver()
        {
            Board board = Board.Get("PortLocalTests.io");
            using (PortLocal port = new PortLocal())
            {
                port.Connect("PortLocalTests.io");
                port.WriteRegister(Port.BuildTarget(Port.RX, 0, 0x100), 0x1234);
                Assert.Equal(0x1234, port.ReadRegister(Port.BuildTarget(Port.RX, 0, 0x100)));

                // The block of three words must read back unchanged from the same target.
                port.Write(Port.BuildTarget(Port.RX, 0, 0x200), 2, new[] { 0, 7, 8 }, 1);
                int[] block = new int[3];
                port.Read(Port.BuildTarget(Port.RX, 0, 0x200), 2, block, 1);
                Assert.Equal(new[] { 0, 7, 8 }, block);

                board.QueueFifo(4, 11, 12, 13);
                // CheckFifo reports the three words queued on FIFO 4 without removing them;
                // ReadFifo then takes them in order.
                Assert.Equal(3u, port.CheckFifo(Port.BuildTarget(Port.RX, 4, 0), -1, null));
                int[] words = new int[3];
                port.ReadFifo(Port.BuildTarget(Port.RX, 4, 0), 3, words, 0, 1000, null);
                Assert.Equal(new[] { 11, 12, 13 }, words);

                port.WriteFifo(Port.BuildTarget(Port.RX, 5, 0), 2, new[] { 21, 22 }, 0, 1000, null);
                // TakeFifo shows the words written through the port reached FIFO 5 in order.
                Assert.Equal(new[] { 21, 22 }, board.TakeFifo(5));
            }
        }

        [Fact]
        public void FifoReadWithNothingQueuedTimesOutOrAborts()
        {
            using (PortLocal port = new PortLocal())
            using (ManualResetEvent abort = new ManualResetEvent(true))
            {
                port.Connect("PortLocalTests.empty");
                int[] words = new int[4];
                // Nothing is queued, so a 50 ms read times out.
                Assert.Throws<TimeoutException>(() => port.ReadFifo(Port.BuildTarget(Port.RX, 6, 0), 4, words, 0, 50, null));
                // The abort event starts set, so the read ends with AbortException instead of
                // waiting out 5000 ms.
                Assert.Throws<AbortException>(() => port.ReadFifo(Port.BuildTarget(Port.RX, 6, 0), 4, words, 0, 5000, abort));
                Board.Get("PortLocalTests.empty").QueueFifo(6, 1, 2, 3, 4);
                Assert.Equal(4u, port.CheckFifo(Port.BuildTarget(Port.RX, 6, 0), -1, null));
            }
        }

        [Fact]
        public void RaisedInterruptReachesSubscriberAndWaitForEvent()
        {
            Board board = Board.Get("PortLocalTests.events");
            using (PortLocal port = new PortLocal())
            using (ManualResetEvent got = new ManualResetEvent(false))
            {
                port.Connect("PortLocalTests.events");
                int flags = 0;
                PortEventDelegate handler = (sender, e) => { flags = e.EventFlags; got.Set(); };
                // The handler listens for mask 0x100 on RX; flags records the event's flags and
                // got signals that it ran.
                port.EventSubscribe(handler, Port.RX, 0x100, true, null);
                board.RaiseInterrupt(0x100);
                Assert.True(got.WaitOne(5000));
                Assert.Equal(0x100, flags);
                // The handler is removed before the WaitForEvent checks.
                port.EventUnsubscribe(handler, Port.RX, null);

                // 0x200 has not been raised yet, so the 50 ms wait times out; after the raise, the
                // wait returns the flag.
                Assert.Throws<TimeoutException>(() => port.WaitForEvent(0x200, 50, null));
                board.RaiseInterrupt(0x200);
                Assert.Equal(0x200, port.WaitForEvent(0x200, 5000, null));
            }
        }
    }
}
