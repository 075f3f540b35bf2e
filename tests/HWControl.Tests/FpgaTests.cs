/*
 * Drives the receive and transmit FPGA classes and the capture memory manager through a PortLocal,
 * then checks the registers of the named Board the port is connected to. Each test looks up its
 * board by a name of its own and connects the port to that name. Values the code reads, such as
 * version registers or interrupts, are put on the board before the call that needs them. The
 * asserts read the registers the Apply and Write calls wrote.
 */
using System;
using Agilent.CommonBaseband.HWControl;
using Xunit;

namespace HWControl.Tests
{
    public class FpgaTests
    {
        [Fact]
        public void RxFpgaTakesItsCapabilitiesFromTheVersionAndAppliesItsRegisters()
        {
            Board board = Board.Get("FpgaTests.rx");
            using (PortLocal port = new PortLocal())
            {
                port.Connect("FpgaTests.rx");
                board[0x40C] = 0x103;       // FPGA version
                board[0x42C] = 0x47;        // RTSA version
                RxFpga rx = new RxFpga(port, Port.COMMAND3(Port.RX, 0), HardwareType.Dif40);
                // SetCapability reads the version registers set above, so they must be written
                // before this call.
                rx.SetCapability();
                Assert.True(rx.HaveCapability(RxFpga.Capability.NewTriggerDefs));
                Assert.True(rx.HaveCapability(RxFpga.Capability.MultiCapture));
                Assert.False(rx.HaveCapability(RxFpga.Capability.MeasSampleSelect));
                Assert.True(rx.HaveCapability(RxFpga.Capability.RTSA));
                Assert.True(rx.HaveCapability(RxFpga.Capability.RTSAAutoBufferSwap));
                Assert.True(rx.HaveCapability(RxFpga.Capability.EMC));

                // The mux spans two registers: the low 32 connections at 0x008, the rest at 0x198.
                rx.Mux.Enable = MuxConnections.FromAdc_ToFeldA | MuxConnections.FromEMIout_ToMeas1;
                rx.Apply(true);
                // FromAdc_ToFeldA lands as bit 0 of the first register and FromEMIout_ToMeas1 as
                // bit 1 of the second.
                Assert.Equal(1, board[0x008]);
                Assert.Equal(2, board[0x198]);

                // The trigger timer counts from the base time, whatever it held before.
                DateTime now = new DateTime(2026, 12, 11, 10, 0, 0);
                // Two settings in a row; the read must give the later one, not any sum of the two.
                rx.TrigTime.SetTime(now.AddHours(-1));
                rx.TrigTime.SetTime(now);
                Assert.Equal(now, rx.TrigTime.ReadTime());
            }
        }

        [Fact]
        public void TxFpgaAppliesItsRegistersAndItsSerialBusesPutWordsOnTheBusRegisters()
        {
            Board board = Board.Get("FpgaTests.tx");
            using (PortLocal port = new PortLocal())
            {
                port.Connect("FpgaTests.tx");
                TxFpga tx = new TxFpga(port, Port.BuildTarget(Port.TX, 0, 0), HardwareType.Scb);
                tx.Timer.Value = 12345;
                tx.Mux.Enable = TxMuxConnections.FromArb_ToFeldA | TxMuxConnections.FromFeldA_ToDac;
                tx.Apply(false);
                Assert.Equal(12345, board[0x054]);
                // 0xC is bits 2 and 3, one for each enabled connection.
                Assert.Equal(0xC, board[0x008]);

                // Serial bus: the bridge word to CSR0 (0x100), the data to Wdata0 (0x24000).
                tx.SerialBus.Write(0x1234, 0x5678);
                Assert.Equal(0x1234, board[0x100]);
                Assert.Equal(0x5678, board[0x24000]);

                // Slug bus: bridge = template 0x4F00 | rate << 28 | (bytes - 1) << 12 | address; data shifted by bits % 8.
                tx.SlugBus.WriteRate = (BaudRate)2;
                // Address 0x21, data 3, 10 bits: that is 2 bytes, so (bytes - 1) is 1, and 10 % 8
                // = 2 shifts the data to 3 << 2 = 12.
                tx.SlugBus.Write(0x21, 0x3, 10);
                Assert.Equal(0x4F00 | (2 << 28) | (1 << 12) | 0x21, board[0x100]);
                Assert.Equal(0x3 << 2, board[0x24000]);

                // IQ DAC: each register goes out as a register-select then a 4-byte write command.
                tx.IQDac.InterpolationFactor = 2;
                tx.IQDac.Apply(false);
                Assert.Equal(unchecked((int)0x80014000), board[0x100]);
                Assert.Equal(0x60 | (4 * 4 + 3), board[0x24000]);
                // Read: the version comes from the slot its request (byte 0x9F) went to; the stand-in's bus echoes requests.
                using (new System.Threading.Timer(_ => board.RaiseInterrupt(0x20000, Port.TX), null, 10, 10))     // the bus's CrfsDone
                    tx.IQDac.Read(null);
                Assert.Equal(0x9F << 8, tx.IQDac.Version);
            }
        }

        [Fact]
        public void CaptureMemoryAllocatesFreesAndRefusesWhatDoesNotFit()
        {
            using (PortLocal port = new PortLocal())
            {
                port.Connect("FpgaTests.memory");
                // A Bbiq receiver supplies the manager; free is the baseline every later FreeSpace
                // check compares with.
                CaptureMemoryManager memory = Receiver.CreateReceiver(port, HardwareType.Bbiq).MemoryManager;
                int free = memory.FreeSpace;

                CaptureMemorySegment a = memory.Allocate(1000, CaptureMemoryType.Dram);
                CaptureMemorySegment b = memory.Allocate(1 << 20, CaptureMemoryType.Dram);
                // Sizes round up to powers of two: 1000 takes 1024 (log 10), and 1 << 20 stays
                // 2^20 (log 20).
                Assert.Equal(10, a.LogSize);
                Assert.Equal(20, b.LogSize);
                // The 2^20 segment starts on a 2^20 boundary, and the next check shows it does not
                // overlap a.
                Assert.Equal(0u, b.Address & ((1u << 20) - 1));
                Assert.True(b.Address >= a.Address + 1024 || b.Address + (1u << 20) <= a.Address);
                // Free space drops by the rounded sizes, not the requested ones.
                Assert.Equal(free - 1024 - (1 << 20), memory.FreeSpace);

                // Twice the largest free block cannot fit, so Allocate returns null rather than
                // throwing.
                Assert.Null(memory.Allocate((uint)memory.MaxFreeBlock * 2, CaptureMemoryType.Dram));
                CaptureMemorySegment fast = memory.Allocate(16, CaptureMemoryType.FastCap);
                Assert.Equal(CaptureMemoryType.FastCap, fast.MemoryType);
                // A second fast-capture segment is refused while the first is held.
                Assert.Null(memory.Allocate(16, CaptureMemoryType.FastCap));

                memory.Free(a);
                memory.Free(b);
                memory.Free(fast);
                // Freeing all three brings back the whole baseline, and fast capture can then be
                // allocated again.
                Assert.Equal(free, memory.FreeSpace);
                Assert.NotNull(memory.Allocate(16, CaptureMemoryType.FastCap));
                memory.Initialize(8, 512);      // starts afresh: the fast-capture segment is free again
                Assert.NotNull(memory.Allocate(16, CaptureMemoryType.FastCap));
            }
        }
    }
}
