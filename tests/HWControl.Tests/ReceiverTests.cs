/*
 * Drives Receiver and ReceiverSettings through PortLocal onto named Boards and checks the
 * registers, FIFO reads and events that result. Each test uses its own board name, and the Apply
 * theory adds the hardware type to it, so no two cases share board state. The Apply test sets one
 * channel, validates and applies, then reads the Feldspar registers and the filter coefficient
 * memory back. The capture test follows Start, Trigger, data output and Stop through the command
 * register at 0x000.
 */
using System;
using System.Threading;
using Agilent.CommonBaseband.HWControl;
using Xunit;
using TimeoutException = Agilent.CommonBaseband.HWControl.TimeoutException;

namespace HWControl.Tests
{
    public class ReceiverTests
    {
        /// <summary>
        /// Byte offset of the Feldspar block; the mode, oscillator and coefficient-memory addresses
        /// checked below are taken from it.
        /// </summary>
        const uint Feldspar = 0x8000;

        /// <summary>
        /// Extracts a bit field: e.g. ModeField(0x40, 6, 31) shifts 0x40 right by six to 1 and
        /// keeps five bits, giving 1.
        /// </summary>
        static int ModeField(int mode, int shift, int mask) { return (mode >> shift) & mask; }

        [Theory]
        [InlineData(HardwareType.Generic)]
        [InlineData(HardwareType.Moonstone)]
        [InlineData(HardwareType.Bbiq)]
        [InlineData(HardwareType.Dif40)]
        [InlineData(HardwareType.Wbdif)]
        [InlineData(HardwareType.Scb)]
        public void ApplyWritesTheRegistersComputedFromTheChannel(HardwareType hwType)
        {
            string name = "ReceiverTests.apply." + hwType;
            Board board = Board.Get(name);
            using (PortLocal port = new PortLocal())
            {
                port.Connect(name);
                Receiver receiver = Receiver.CreateReceiver(port, hwType);
                ReceiverChannel channel = receiver.Channels[0];
                double input = channel.InputSampleRate;
                // The centre is a tenth of the input rate and the output rate a quarter of it, so
                // the expected register values depend only on these fractions and are the same for
                // every hardware type.
                channel.CenterFrequency = input / 10;
                channel.SampleRate = input / 4;
                channel.ChannelFilter.Shape = Filter.FilterShapes.Gaussian;
                channel.ChannelFilter.Bandwidth = 0.1;      // no oversampling: the whole factor of 4 is decimation
                channel.InputFilter.Shape = Filter.FilterShapes.Gaussian;
                receiver.Channels[1].InputFilter.Shape = Filter.FilterShapes.Shared;
                string message;
                // Validate must pass before Apply; the message is passed to Assert.True so that a
                // refusal shows its reason.
                Assert.True(receiver.Validate(out message), message);
                receiver.Apply();

                // LO1A (Feldspar + 0x20: modulus, fine, coarse) counts down from the sample rate to the centre frequency.
                Assert.Equal((int)Math.Floor(0.9 * (1 << 24) + 1.0 / (1 << 25)), board[Feldspar + 0x28]);
                // ModeA (Feldspar + 0x1c): a quarter of the input rate is one octave of decimation, the resampler doing the rest.
                Assert.Equal(1, ModeField(board[Feldspar + 0x1c], 6, 31));
                Assert.Equal(1, ModeField(board[Feldspar + 0x1c], 19, 1));
                // The channel filter's coefficients are in filter 2's coefficient memory (Feldspar + 0x2000).
                int[] f1A, f1B, f2A, f2B;
                receiver.GetFilterTaps(out f1A, out f1B, out f2A, out f2B);
                // At least one channel-filter coefficient must be non-zero, so the memory
                // comparison below cannot pass on an all-zero filter.
                Assert.Contains(f2A, c => c != 0);
                // With no calibration object the input filter alone shapes both of filter 1's paths.
                if (receiver.Calibration == null)
                    Assert.Equal(f1A, f1B);
                // Coefficients 1 to 63 of filter 2's path A are each compared with the word 4 × i
                // bytes past Feldspar + 0x2000; coefficient 0 is not compared.
                for (int i = 1; i < 64; i++)
                    Assert.Equal(f2A[i], board[Feldspar + 0x2000 + (uint)(4 * i)]);
            }
        }

        [Fact]
        public void ValidateRefusesASampleRateBeyondTheHardware()
        {
            using (PortLocal port = new PortLocal())
            {
                port.Connect("ReceiverTests.validate");
                Receiver receiver = Receiver.CreateReceiver(port, HardwareType.Bbiq);
                // Validate returns false with this exact message instead of throwing, and Apply is
                // never reached.
                receiver.Channels[0].SampleRate = 1e10;
                string message;
                Assert.False(receiver.Validate(out message));
                Assert.Equal("SampleRate exceeds hardware capability.", message);
            }
        }

        [Fact]
        public void CopiedSettingsKeepTheTriggerAndCalFilterSettings()
        {
            ReceiverSettings src = new ReceiverSettings(HardwareType.Bbiq, 1e8), dst = new ReceiverSettings(HardwareType.Bbiq, 1e8);
            src.CalFilterAutoScaling = true;
            ReceiverChannel channel = src.Channels[0];
            channel.TriggerWait = 7;
            channel.GenerateMagnitudeMark = true;
            channel.TriggerFMTCondition = ReceiverChannel.TriggerConditionsForFMT.Entering;
            channel.TimeQualifiedTriggerMode = ReceiverChannel.TimeQualifiedTriggerModes.LongerThanVal1;
            // Each property set on src is read back from dst, so Copy must carry the auto-scaling
            // flag and every trigger setting of the channel.
            ReceiverSettings.Copy(src, dst);
            Assert.True(dst.CalFilterAutoScaling);
            Assert.Equal(7u, dst.Channels[0].TriggerWait);
            Assert.True(dst.Channels[0].GenerateMagnitudeMark);
            Assert.Equal(ReceiverChannel.TriggerConditionsForFMT.Entering, dst.Channels[0].TriggerFMTCondition);
            Assert.Equal(ReceiverChannel.TimeQualifiedTriggerModes.LongerThanVal1, dst.Channels[0].TimeQualifiedTriggerMode);
        }

        [Fact]
        public void CaptureReturnsTheQueuedWordsScaledAndRaw()
        {
            Board board = Board.Get("ReceiverTests.capture");
            using (PortLocal port = new PortLocal())
            {
                port.Connect("ReceiverTests.capture");
                Receiver receiver = Receiver.CreateReceiver(port, HardwareType.Bbiq);
                receiver.Channels[0].OutputDataType = ReceiverChannel.DataTypes.Complex;
                receiver.Apply();
                receiver.Start();
                // Start leaves the trigger-arm command in register 0x000, and Trigger replaces it
                // with the software-trigger-arm command.
                Assert.Equal((int)RxFpga.CommandValues.DSP_TRIG_TRIG_ARM, board[0x000]);
                receiver.Trigger();
                Assert.Equal((int)RxFpga.CommandValues.DSP_TRIG_SWTRIG_ARM, board[0x000]);

                receiver.StartDataOutput(0, 0, 4);
                // Worked at scale 1.0, each word is divided by 2^31: 0x40000000 = 2^30 gives 0.5,
                // 0xE0000000 as a signed int is -2^29 and gives -0.25, 0x10000000 = 2^28 gives
                // 0.125, and 0 gives 0.0.
                board.QueueFifo((int)Port.Target.DataIq0, 0x40000000, unchecked((int)0xE0000000), 0x10000000, 0);
                double[] data = new double[4];
                bool overload;
                receiver.GetData(0, data, out overload, 1.0, 1000, null);
                Assert.Equal(new[] { 0.5, -0.25, 0.125, 0.0 }, data);
                Assert.False(overload);

                // GetRawData returns the next four words unscaled; the FIFO is then empty, so
                // GetData with a 50 ms timeout throws.
                board.QueueFifo((int)Port.Target.DataIq0, 7, 8, 9, 10);
                int[] raw = new int[4];
                receiver.GetRawData(0, raw, 1000, null);
                Assert.Equal(new[] { 7, 8, 9, 10 }, raw);
                Assert.Throws<TimeoutException>(() => receiver.GetData(0, data, out overload, 1.0, 50, null));

                // The 64-bit trigger time is 0x428 as the high word and 0x424 as the low, so 0x9
                // and 0x12345678 give 0x912345678.
                board[0x424] = 0x12345678;
                board[0x428] = 0x9;
                Assert.Equal(0x912345678UL, receiver.GetTriggerTime());

                receiver.Stop();
                // Stop writes a single command that ORs together the flush bits for both capture
                // paths and the fast capture.
                Assert.Equal((int)(RxFpga.CommandValues.DSP_FLUSH_CAP0 | RxFpga.CommandValues.DSP_FLUSH_CAP1 | RxFpga.CommandValues.DSP_FLUSH_FAST_CAP), board[0x000]);
            }
        }

        [Fact]
        public void BoardEventsArriveAsReceiverEvents()
        {
            Board board = Board.Get("ReceiverTests.events");
            using (PortLocal port = new PortLocal())
            using (ManualResetEvent got = new ManualResetEvent(false))
            {
                port.Connect("ReceiverTests.events");
                Receiver receiver = Receiver.CreateReceiver(port, HardwareType.Bbiq);
                ReceiverEvents seen = ReceiverEvents.None;
                ReceiverEventDelegate handler = (sender, e) => { seen = e.EventFlags; got.Set(); };
                receiver.EventSubscribe(handler, ReceiverEvents.Chan0Done, true);
                board.RaiseInterrupt((int)ReceiverEvents.Chan0Done);
                Assert.True(got.WaitOne(5000));
                Assert.Equal(ReceiverEvents.Chan0Done, seen);
                // After unsubscribing, the Mark interrupt is seen only through WaitForEvent; once
                // ClearEvents has run nothing is pending, so the next wait times out after 50 ms.
                receiver.EventUnsubscribe(handler);

                board.RaiseInterrupt((int)ReceiverEvents.Mark);
                Assert.Equal(ReceiverEvents.Mark, receiver.WaitForEvent(ReceiverEvents.Mark, 5000, null));
                receiver.ClearEvents(ReceiverEvents.Mark);
                Assert.Throws<TimeoutException>(() => receiver.WaitForEvent(ReceiverEvents.Mark, 50, null));
            }
        }
    }
}
