/*
 * Tests Source on PortLocal boards: Apply, Start and Stop, errors, events, the data-delay range
 * and XML state, then the Arb's sample packing, segments, sequences and DRAM packing. It also
 * covers the flash sector arithmetic and bus transfers, and the control streams of a Receiver and
 * a Source. Each test seeds and reads the registers and FIFOs of its own named board. The flash
 * test runs a thread that keeps setting a status word and raising FlashDone for as long as flash
 * operations are exercised.
 */
using System;
using System.Threading;
using System.Xml;
using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;
using Xunit;
using TimeoutException = Agilent.CommonBaseband.HWControl.TimeoutException;

namespace HWControl.Tests
{
    public class SourceTests
    {
        const uint Feldspar = 0x8000;

        [Fact]
        public void SourceAppliesPlaysAndKeepsItsState()
        {
            Board board = Board.Get("SourceTests.play");
            using (PortLocal port = new PortLocal())
            {
                port.Connect("SourceTests.play");
                Source source = new Source(port, HardwareType.Bbiq);
                source.Channels[0].CenterFrequency = 20e6;
                source.Channels[0].Level = 0.5;
                source.Channels[0].SampleRate = 50e6;
                string message;
                Assert.True(source.Validate(out message));
                source.Apply();
                // LO2A (Feldspar + 0x30: modulus, fine, coarse): the centre frequency over the DAC rate in 2^24 units.
                Assert.Equal((int)Math.Floor(20e6 / 200e6 * (1 << 24) + 1.0 / (1 << 25)), board[Feldspar + 0x38]);
                // ScaleA (Feldspar + 0x58: Q, I): the level in 2^21 units.
                Assert.Equal(1 << 20, board[Feldspar + 0x5C]);
                // The TxFpga level-stretch register holds the DAC rate over the sample rate, less one.
                Assert.Equal(3, board[0x040]);

                source.Start();
                // Start writes 1 to register 0x000, and Stop writes 48 to the Feldspar register at
                // 0xFC.
                Assert.Equal(1, board[0x000]);
                source.Stop();
                Assert.Equal(48, board[Feldspar + 0xFC]);

                // GetErrors reports the bit seeded at 0x418, and after ClearErrors the same bit is
                // found written back there.
                board[0x418] = (int)SourceError.DacOvld;
                Assert.Equal(SourceError.DacOvld, source.GetErrors());
                source.ClearErrors(SourceError.DacOvld);
                Assert.Equal((int)SourceError.DacOvld, board[0x418]);

                // Raised on the TX side: the first wait returns Timer and the next one times out
                // after 50 ms.
                board.RaiseInterrupt((int)SourceEvent.Timer, Port.TX);
                Assert.Equal(SourceEvent.Timer, source.WaitForEvent(SourceEvent.Timer, 1000, null));
                Assert.Throws<TimeoutException>(() => source.WaitForEvent(SourceEvent.Timer, 50, null));

                // A count of 3000 passes Validate and sits from bit 16 upward of 0x098; 5000 fails
                // with a range message, so the limit lies between the two.
                source.DataDelayCount = 3000;
                Assert.True(source.Validate(out message));
                source.Apply();
                Assert.Equal(3000, board[0x098] >> 16);     // TxFpga data delay: the count above the marker mask
                source.DataDelayCount = 5000;
                Assert.False(source.Validate(out message));
                Assert.Equal("Value of DataDelayCount property is out of range.", message);

                XmlDocument doc = new XmlDocument();
                // GetState writes the settings under a Source element, and SetState on a fresh
                // Source restores the channel's centre, level and rate.
                XmlNode state = source.GetState(doc, doc.CreateElement("Source"));
                Source copy = new Source(port, HardwareType.Bbiq);
                copy.SetState(state);
                Assert.Equal(20e6, copy.Channels[0].CenterFrequency);
                Assert.Equal(0.5, copy.Channels[0].Level);
                Assert.Equal(50e6, copy.Channels[0].SampleRate);
            }
        }

        [Fact]
        public void ArbWritesPackedWaveformsFieldsAndSequences()
        {
            Board board = Board.Get("SourceTests.arb");
            using (PortLocal port = new PortLocal())
            {
                port.Connect("SourceTests.arb");
                Source source = new Source(port, HardwareType.Bbiq);
                Arb arb = source.Channels[0].Arb;

                // IQ32Bit: two samples a 64-bit word, each 16-bit I then 16-bit Q.
                MemorySegment gap = new MemorySegment(2, ArbDataFormat.IQ32Bit), dram = new MemorySegment(2, ArbDataFormat.IQ32Bit);
                arb.DramSegmentList.Add(gap);
                arb.DramSegmentList.Add(dram);
                // Worked: (0.5, -0.25) packs I = 0.5 × 2^15 = 0x4000 in the low half and Q =
                // -0x2000 = 0xE000 in the high half; (0.25, 0.125) gives 0x10002000. The segment's
                // address is also found at 0x060.
                arb.SetMemory(dram, 0, new ArraySegment<Complex>(new[] { new Complex(0.5, -0.25), new Complex(0.25, 0.125) }));
                Assert.Equal(dram.MemoryAddress, board[0x060]);
                Assert.Equal(unchecked((int)0xE0004000), board[0x10000]);
                Assert.Equal(0x10002000, board[0x10004]);
                board[0x10000] = board[0x10004] = 0;
                // The same samples, taken from offset 1 of a three-element array after the words
                // were zeroed, give the same words, so the leading zero sample is skipped.
                arb.SetMemory(dram, 0, new ArraySegment<Complex>(new[] { new Complex(), new Complex(0.5, -0.25), new Complex(0.25, 0.125) }, 1, 2));
                Assert.Equal(unchecked((int)0xE0004000), board[0x10000]);
                Assert.Equal(0x10002000, board[0x10004]);

                // IOnly16Bit in block RAM: four samples a word.
                MemorySegment bram = new MemorySegment(4, ArbDataFormat.IOnly16Bit);
                arb.BlockRamSegmentList.Add(bram);
                arb.SetMemory(bram, 0, new ArraySegment<double>(new[] { 0.5, -0.5, 0.25, 0.0 }));
                // Block RAM words are eight bytes apart from 0x30000; worked: 0.5 → 0x4000 and
                // -0.5 → 0xC000 fill the first 32 bits, and 0.25 → 0x2000 and 0.0 → 0 the second,
                // with each later sample in the higher 16 bits.
                uint at = 0x30000 + (uint)(8 * bram.MemoryAddress);
                Assert.Equal(unchecked((int)0xC0004000), board[at]);
                Assert.Equal(0x00002000, board[at + 4]);

                FieldList fields = new FieldList();
                // A two-sample DRAM field inside one sequence; Apply writes its length less one,
                // its start address and a non-zero repeat word.
                fields.Add(new Field(false, ArbDataFormat.IQ32Bit, ArbDataSource.Dram, 2, 0, 0, dram));
                arb.SequenceList.Add(new Sequence(fields, 0, 0, 3));
                source.Apply();
                Assert.Equal(1, board[0x3C000]);                   // field length - 1
                Assert.Equal(dram.MemoryAddress, board[0x40000]);  // field start
                Assert.NotEqual(0, board[0x48000]);                // sequence repeats

                // Packing moves the segment down over the freed one; the next Apply writes the field's new start.
                int before = dram.MemoryAddress;
                arb.DramSegmentList.Remove(gap);
                board.QueueFifo(3, new int[8]);     // the DRAM words the move reads back
                arb.PackDram();
                source.Apply();
                // The segment's address has changed, and the Apply after packing writes the new
                // address as the field start.
                Assert.NotEqual(before, dram.MemoryAddress);
                Assert.Equal(dram.MemoryAddress, board[0x40000]);

                // Adding a block RAM segment of 2^20 IQ64Bit samples throws as soon as it is
                // added.
                Assert.Throws<ApplicationException>(() => arb.BlockRamSegmentList.Add(new MemorySegment(1 << 20, ArbDataFormat.IQ64Bit)));
            }
        }

        [Fact]
        public void FlashWritesAndReadsBackThroughTheBusAndRefusesWhenBusy()
        {
            Board board = Board.Get("SourceTests.flash");
            using (PortLocal port = new PortLocal())
            using (ManualResetEvent stop = new ManualResetEvent(false))
            {
                port.Connect("SourceTests.flash");
                FlashMemory flash = new Source(port, HardwareType.Bbiq).FlashMemory;
                // Worked: 1024 sectors of 128 KiB each; sector 3 starts at 393216, a byte inside
                // it maps back to 3, and the chip size maps to uint.MaxValue.
                Assert.Equal(1024u, flash.GetNumberOfSectors());
                Assert.Equal(3u * 128 * 1024, flash.GetSectorAddress(3));
                Assert.Equal(3u, flash.GetSectorNumber(3u * 128 * 1024 + 5));
                Assert.Equal(uint.MaxValue, flash.GetSectorNumber(flash.GetChipSize()));
                // EraseSector(1023, 2) returns false rather than throwing.
                Assert.False(flash.EraseSector(1023, 2));

                // The board's part: each flash operation ends (without error, until it is told to fail) and raises FlashDone.
                bool failing = false;
                Thread board_ = new Thread(() =>
                {
                    // Every 5 ms until stop is set, the status word at 0x418 becomes 0, or 0x800
                    // while failing, and FlashDone is raised on the TX side.
                    while (!stop.WaitOne(5))
                    {
                        board[0x418] = failing ? 0x800 : 0;
                        board.RaiseInterrupt((int)SourceEvent.FlashDone, Port.TX);
                    }
                });
                board_.Start();
                try
                {
                    // 32 × 1024 ints make 128 KiB, exactly one sector; filling them with i × 7
                    // means a dropped or reordered word changes the data.
                    int[] sector = new int[32 * 1024];
                    for (int i = 0; i < sector.Length; i++)
                        sector[i] = i * 7;
                    Assert.True(flash.Write(new ArraySegment<int>(sector), 2 * 128 * 1024));
                    int[] written = board.TakeFifo(2);
                    Assert.Equal(sector, written);
                    // Worked: byte address 2 × 128 × 1024 = 262144, shifted right by three, is
                    // word address 32768.
                    Assert.Equal((2 * 128 * 1024) >> 3, board[0x108]);      // flash address in 64-bit words

                    // The written words are queued on FIFO 3 for the read, which leaves the read
                    // opcode in 0x10C.
                    board.QueueFifo(3, written);
                    int[] back = new int[sector.Length];
                    Assert.True(flash.Read(new ArraySegment<int>(back), 2 * 128 * 1024));
                    Assert.Equal(sector, back);
                    Assert.Equal((int)TxFpga.FlashOpCode.Read, board[0x10C]);

                    // A sector that fails to erase is not written.
                    failing = true;
                    Assert.False(flash.Write(new ArraySegment<int>(sector), 2 * 128 * 1024));
                    Assert.Empty(board.TakeFifo(2));
                }
                finally
                {
                    // Set and joined in finally, so the board thread ends even when an assertion
                    // fails.
                    stop.Set();
                    board_.Join();
                }

                // Bit 16 of the status register at 0x400 marks the flash as busy, and EraseChip
                // then throws FlashBusyException.
                board[0x400] = 1 << 16;     // status: flash busy
                Assert.Throws<FlashBusyException>(() => flash.EraseChip());
            }
        }

        [Fact]
        public void ControlStreamSendsCommandsToItsTarget()
        {
            Board board = Board.Get("SourceTests.stream");
            using (PortLocal port = new PortLocal())
            {
                port.Connect("SourceTests.stream");
                Receiver receiver = Receiver.CreateReceiver(port, HardwareType.Bbiq);
                ControlStream stream = receiver.ControlStream;
                // The stream is connected and enabled before the user register write, and the
                // write's words are found on FIFO 1 after Send.
                stream.Connect();
                Assert.True(stream.Connected);
                stream.Enabled = true;
                receiver.WriteUserRegister(1, 0x77);
                stream.Send(1000, null);
                stream.Enabled = false;
                stream.Disconnect();
                // A register write in the stream: its word address (target >> 2), then the data.
                int[] words = board.TakeFifo(1);
                // Worked: user register 1 is at 0x3F4; with RX targets traced as 10000000 plus the
                // address, 0x100003F4 >> 2 is 0x040000FD, and the 17-bit mask leaves 0xFD, which
                // is 0x3F4 / 4.
                Assert.Equal(new[] { (int)((Port.BuildTarget(Port.RX, 0, 0x3F4) >> 2) & 0x1FFFF), 0x77 }, words);

                Source source = new Source(port, HardwareType.Scb);
                // The Scb Source's stream sends raw words, which arrive unchanged on FIFO 2, while
                // the receiver's went to FIFO 1.
                source.ControlStream.Send(new[] { 1, 2, 3 }, 0, 3, 1000, null);
                Assert.Equal(new[] { 1, 2, 3 }, board.TakeFifo(2));
            }
        }
    }
}
