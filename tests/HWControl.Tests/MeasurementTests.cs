/*
 * Exercises the RTSA, EMC, histogram, APD and segmented-capture parts of a receiver through
 * Receiver.Apply and the receiver's read and control methods, then checks the named Board's
 * registers. Receivers are created after their version registers are written, since what a
 * receiver offers follows those values. Before each call that waits or reads, a test loads status
 * registers, queues FIFO words or raises an interrupt, so the call finds its data. Each test uses
 * a board name of its own.
 */
using System;
using System.Threading;
using Agilent.CommonBaseband.HWControl;
using Xunit;

namespace HWControl.Tests
{
    public class MeasurementTests
    {
        /// <summary>
        /// Register offsets the tests load by hand before calling the receiver's buffer methods.
        /// </summary>
        const uint Status = 0x400, FFTControl = 0x160, NumberOfFFTs = 0x430;

        /// <summary>A Dif40 receiver on a board whose FPGA reports the given versions.</summary>
        static Receiver Dif40(PortLocal port, Board board, int version, int rtsaVersion)
        {
            // Versions go in before CreateReceiver, which reads them.
            board[0x40C] = version;
            board[0x42C] = rtsaVersion;
            return Receiver.CreateReceiver(port, HardwareType.Dif40);
        }

        [Fact]
        public void RtsaAppliesItsWindowAndFollowsTheBoardsBuffers()
        {
            Board board = Board.Get("MeasurementTests.rtsa");
            using (PortLocal port = new PortLocal())
            using (ManualResetEvent abort = new ManualResetEvent(false))
            {
                port.Connect("MeasurementTests.rtsa");
                Receiver receiver = Dif40(port, board, 0x103, 0x47);
                RTSA rtsa = receiver.RTSA;
                Assert.True(rtsa.Available);
                rtsa.ActiveMeasurements = RTSA.MeasurementType.Spectrum;
                // As in the window test: Hann from 64 at 1 MHz grows to 256 for a 10 kHz RBW.
                rtsa.SetupWindow(RTSA.WindowType.Hann, 64, 1e6, 10e3);
                rtsa.DisplayMultiplier = 1000;
                rtsa.DisplayOffset = 5;
                receiver.Apply();
                Assert.Equal(1000, board[0x164]);
                Assert.Equal(5, board[0x168]);
                Assert.Equal(rtsa.WindowScale, board[0x17C]);
                // Each tap overwrites the same register, so the last tap is what remains.
                Assert.Equal(rtsa.WindowTaps[rtsa.WindowLength - 1], board[0x178]);     // taps go one by one to the window data register
                // Bits 16 to 19 of FFTControl hold the sum of the window and gain shifts.
                Assert.Equal(rtsa.WindowShiftFactor + rtsa.GainShiftFactor, (board[FFTControl] >> 16) & 15);
                int length = rtsa.WindowLength;
                // Changing the clone's length leaves the original's unchanged.
                RTSA clone = (RTSA)rtsa.Clone();
                clone.WindowLength = 32;
                Assert.Equal(length, rtsa.WindowLength);

                // The buffer the board has ready is read at once; else the buffers swap and the other is awaited.
                bool trigger;
                // Bit 31 marks a buffer already ready; its count is read at NumberOfFFTs + 4, so
                // 42 comes back without waiting.
                board[Status] = 1 << 31;
                board[NumberOfFFTs + 4] = 42;
                Assert.Equal(42, receiver.SwapRTSABuffers(abort, out trigger));
                // Bit 30 takes the other path, where the count at NumberOfFFTs is returned after
                // the FFTMemoryReadMode interrupt.
                board[Status] = 1 << 30;
                board[NumberOfFFTs] = 17;
                board.RaiseInterrupt((int)ReceiverEvents.FFTMemoryReadMode);
                Assert.Equal(17, receiver.SwapRTSABuffers(abort, out trigger));
                Assert.False(trigger);

                // Two words are queued on the Hist3 FIFO before StopRTSA, which must succeed and
                // clear the top bit of FFTControl.
                board.QueueFifo((int)Port.Target.Hist3, 1, 2);
                Assert.True(receiver.StopRTSA(abort));
                Assert.Equal(0, board[FFTControl] & unchecked((int)0x80000000));
                Assert.True(receiver.ResetRTSA());
                Assert.Equal(0x200000, board[0x000]);

                // With abort already set, both polls return false instead of waiting for a
                // trigger.
                abort.Set();
                rtsa.TriggerDelaySlices = 2;
                Assert.False(receiver.PollRTSATrigger(abort));
                Assert.False(receiver.PollFMTTrigger(abort));
            }
        }

        [Fact]
        public void EmcAppliesItsRegistersAndScalesTheDetectorReadings()
        {
            Board board = Board.Get("MeasurementTests.emc");
            using (PortLocal port = new PortLocal())
            {
                port.Connect("MeasurementTests.emc");
                Receiver receiver = Dif40(port, board, 0x103, 0);
                EMC emc = receiver.EMC;
                Assert.True(emc.Available);
                EmcTukeyWindow tukey = new EmcTukeyWindow();
                tukey.SetWindowTaps(1024, 1024, 4, 4, 9e3, true);
                emc.FftWindow = tukey;
                emc.ActiveMeasurement = EMC.MeasurementType.MonitorSpectrum;
                emc.QPDK00C = 0.25;
                emc.SetDetectorMode(0, EMC.DetectorModes.QuasiPeak);
                emc.OverlapFactor = 4;
                emc.DetectorDecimationRate = 10;
                emc.MeterBinSwappedIndex = 7;
                receiver.Apply();
                Assert.Equal(tukey.Taps[1023], board[0x51C]);       // taps go one by one to the window data register
                // QPDK00C is stored as the bit pattern of a float.
                Assert.Equal(0.25f, BitConverter.Int32BitsToSingle(board[0x544]));
                Assert.Equal((int)EMC.DetectorModes.QuasiPeak, board[0x5E0]);
                Assert.Equal(3, board[0x510]);                      // overlap factor - 1
                Assert.Equal(9, board[0x560]);                      // dwell time: decimation - 1
                Assert.Equal(7, board[0x610]);
                Assert.Equal(EMC.EMCState.Run, emc.EMCCurrentState);

                // Pause: receiver and FIFO reset with the settling delay; resume lifts the resets.
                receiver.EMCPauseSTFFTEngine(emc, false, 1);
                Assert.True(emc.Paused);
                // 0xC3 against 0xC0: the low two bits are the receiver and FIFO resets, which
                // resume clears.
                Assert.Equal(0xC3, board[0x500]);
                receiver.EMCResumeSTFFTEngine(emc, false);
                Assert.False(emc.Paused);
                Assert.Equal(0xC0, board[0x500]);

                board[0x6E0] = 1;           // max hold data available, no bar data
                board[0x6F0] = 1000;
                emc.DetectorScaleFactors[0] = 2.0;
                double[] meter = new double[1];
                Assert.True(receiver.GetEMCMeterReadings(1, meter, 9e3));
                // Raw 1000 times the complex data scale times detector factor 2.0; the reading is
                // that value in dB, 10 * log10(value^2), plus 10.
                double value = 1000 * ReceiverChannel.GetDataScaleFactor(ReceiverChannel.DataTypes.Complex) * 2.0;
                Assert.Equal(10 * Math.Log10(value * value) + 10, meter[0], 9);
                Assert.Equal(1, board[0x614]);                      // max hold latched
                // Only the max-hold bit is set in 0x6E0, so there are no bar readings and the call
                // returns false.
                Assert.False(receiver.GetEMCBarReadings(1, meter, 9e3));
            }
        }
    
        [Fact]
        public void HistogramAccumulationApdAndSegmentedCaptureUseTheirRegisters()
        {
            Board board = Board.Get("MeasurementTests.histogram");
            using (PortLocal port = new PortLocal())
            {
                port.Connect("MeasurementTests.histogram");
                board[0x40C] = 0x99;        // Wbdif version with segmented capture
                Receiver receiver = Receiver.CreateReceiver(port, HardwareType.Wbdif);
                ReceiverChannel channel = receiver.Channels[0];
                Accumulation acc = channel.Accumulation;
                acc.Mode = AccumulationModes.Histogram;
                acc.HistogramISize = 6;
                acc.HistogramQSize = 4;
                acc.HistogramCounterSize = 5;
                receiver.APD.ApdRunning = true;
                receiver.APD.IShift = 3;
                receiver.Apply();
                // Meas0 (0x040): Ctrl's IShift (bits 22-26) is 16 + the APD shift; Hist (+0x14) holds the sizes and positions.
                Assert.Equal(19, (board[0x040] >> 22) & 31);
                int hist = board[0x054];
                Assert.Equal(new[] { 5, 4, 6, 11, 5 }, new[] { hist & 31, (hist >> 5) & 31, (hist >> 10) & 31, (hist >> 15) & 31, (hist >> 20) & 31 });
                // The minimum segment is 2^(counter + I + Q) = 2^15 = 32768.
                Assert.Equal(1u << (5 + 6 + 4), receiver.GetMinimumSegmentSize(0));

                // A 1024-word flush starts capture 0, routes Cap0 to Proc1 and writes the length
                // minus one.
                receiver.StartHistogramDataFlush(0, 1024);
                Assert.Equal((int)RxFpga.CommandValues.DSP_BEGIN_CAP0_RCV, board[0x000]);
                Assert.Equal((int)MuxConnections.FromCap0_ToProc1, board[0x008]);
                Assert.Equal(1023, board[0x09C]);                   // Cap0 length - 1
                Assert.Equal(1, (board[0x0A0] >> 4) & 3);           // Cap0 mode: Fifo1024

                Assert.True(receiver.SegmentedCapture.Available);
                CaptureMemorySegment segment = receiver.MemoryManager.Allocate(4096, CaptureMemoryType.Dram);
                int[] tags = new int[16];
                tags[0] = 0x1000;
                tags[2] = 0x55;
                tags[3] = 2;
                board.QueueFifo((int)Port.Target.DataIq0, tags);
                // The tag words come from the DataIq0 FIFO: word 0 is the start address, and words
                // 3 and 2 form the trigger time as high and low halves, 2 << 32 | 0x55 =
                // 0x200000055.
                TagTriggerState state = receiver.GetCaptureTagData(0, segment);
                Assert.Equal(0x1000u, state.StartAddress);
                Assert.Equal(0x200000055UL, state.TrigTime);
                Assert.Equal((int)RxFpga.CommandValues.DSP_BEGIN_MC0_RCV, board[0x000]);
            }
        }
    }
}
