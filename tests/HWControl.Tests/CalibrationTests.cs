using System;
using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;
using Xunit;

namespace HWControl.Tests
{
    public class CalibrationTests
    {
        /// <summary>
        /// 2 * (601 + 100) = 1402 samples, so each half of the step is 701 samples.
        /// </summary>
        const int StepBlock = 2 * (601 + 100);      // fast step cal: two halves of response and tail

        /// <summary>A step on I as the board measures it: low for half the block, high for the other half, 11 samples late.</summary>
        static int[] StepWords()
        {
            int[] words = new int[2 * StepBlock];
            // Samples 11 to 711 are low, which is exactly StepBlock / 2 samples; the rest are
            // high.
            for (int i = 0; i < StepBlock; i++)
                words[2 * i] = (i >= 11 && i < StepBlock / 2 + 11) ? -0x40000000 : 0x40000000;
            return words;
        }

        /// <summary>
        /// Returns the first index of the largest magnitude, because ties do not move p. An empty
        /// array gives 0.
        /// </summary>
        static int Peak(double[] x)
        {
            int p = 0;
            for (int i = 1; i < x.Length; i++)
                if (Math.Abs(x[i]) > Math.Abs(x[p]))
                    p = i;
            return p;
        }

        [Fact]
        public void BbiqStepCalibrationGivesTheCorrectionFilterTheReceiverLoads()
        {
            Board board = Board.Get("CalibrationTests.bbiq");
            using (PortLocal port = new PortLocal())
            {
                port.Connect("CalibrationTests.bbiq");
                Receiver receiver = Receiver.CreateReceiver(port, HardwareType.Bbiq);
                BbiqCalibration.SetUpStepCal(receiver, 1, CalOptions.None);
                Assert.Equal((int)FilterFunctions.Bypass, (board[0x8010] >> 2) & 3);     // FMode1 (Feldspar + 0x10): the step bypasses the loaded correction
                board.QueueFifo((int)Port.Target.DataIq0, StepWords());
                double[] step = BbiqCalibration.MeasureStep(receiver, 1, CalOptions.None, null);
                // -0x40000000 is -2^30, half of the 2^31 full scale, so a sample inside the low
                // half reads -0.5; sample 20 is read at index 2 * 20.
                Assert.Equal(-0.5, step[2 * 20]);

                // An ideal step needs no correction: unit DC gain, the impulse at the filter's delay.
                StepCalResult result = BbiqCalibration.CalculateCorrectionFilter(step, BbiqInput.I, CalOptions.None, null);
                // The sum of the taps is the filter's DC gain.
                double sum = 0;
                foreach (double c in result.Coefficients)
                    sum += c;
                Assert.InRange(sum, 0.99, 1.01);
                Assert.Equal(result.Delay, Peak(result.Coefficients));
                // The step's Q words are all zero, and asking for the Q filter from it throws.
                Assert.Throws<Exception>(() => BbiqCalibration.CalculateCorrectionFilter(step, BbiqInput.Q, CalOptions.None, null));
                // A 10-sample step is too short and is refused with ArgumentException.
                Assert.Throws<ArgumentException>(() => BbiqCalibration.CalculateCorrectionFilter(new double[10], BbiqInput.I, CalOptions.None, null));

                BbiqCalibration cal = (BbiqCalibration)receiver.Calibration;
                cal.SetCorrectionFilter(BbiqInput.I, result);
                // Q gets the same filter, so the IQ output has both paths loaded.
                cal.SetCorrectionFilter(BbiqInput.Q, result);
                Assert.Equal(result.Coefficients, cal.GetCorrectionFilter(BbiqInput.I).Coefficients);

                Complex[] a = new Complex[2048], b = new Complex[2048];
                int delay;
                cal.GetFilterCoefficients(a, b, out delay, 1024, CalFilterOutput.IQ);
                // Bin 0 of the response is the sum of the taps.
                Assert.Equal(sum, a[0].re, 6);
                receiver.Apply(true);
                int[] f1A, f1B, f2A, f2B;
                receiver.GetFilterTaps(out f1A, out f1B, out f2A, out f2B);
                for (int k = 0; k < 8; k++)
                {
                    // Hardware taps are in 2^20 units, real and imaginary interleaved; the 0.6
                    // tolerance allows rounding to an integer.
                    Assert.Equal(a[k].re * 1048576, f1A[2 * k], 0.6);
                    Assert.Equal(a[k].im * 1048576, f1A[2 * k + 1], 0.6);
                }
                // The coefficient capture port (Feldspar + 0x4000) took A, then B.
                for (int i = 1; i < 16; i++)
                    Assert.Equal(f1B[i], board[0xC000 + (uint)(4 * i)]);

                // Differential I: the I and I-bar filters line up on their peaks, at the earlier delay.
                double[] late = new double[result.Coefficients.Length];
                // A copy 4 samples later: the first 4 taps are zero and the last 4 are dropped.
                Array.Copy(result.Coefficients, 0, late, 4, late.Length - 4);
                // The I-bar delay is raised by the same 4 samples as the shift.
                cal.SetCorrectionFilter(BbiqInput.IBar, late, result.Delay + 4);
                cal.InputConfigI = InputConfig.Differential;
                cal.GetFilterCoefficients(a, b, out delay, 1024, CalFilterOutput.IOnly);
                Assert.Equal(result.Delay, delay);
                // After the 2048-point transform the taps peak at I's delay, so the I-bar taps
                // were brought into line with I's.
                Dsp.fft(a, 2048, -1);
                Assert.Equal(result.Delay, Peak(Array.ConvertAll(a, c => c.re)));
            }
        }

        [Fact]
        public void IFCalibrationOfAFlatResponseIsItsTargetFilter()
        {
            using (PortLocal port = new PortLocal())
            {
                port.Connect("CalibrationTests.if");
                Receiver receiver = Receiver.CreateReceiver(port, HardwareType.Wbdif);
                IFCalibration cal = (IFCalibration)receiver.Calibration;
                Complex[] flat = new Complex[2048];
                // Unit magnitude in every one of the 2048 bins.
                for (int i = 0; i < flat.Length; i++)
                    flat[i] = 1.0;
                StepCalComplexResult result = cal.CalculateCorrectionFilter(flat, false);
                cal.SetCorrectionFilter(result);
                Complex[] a = new Complex[2048], b = new Complex[2048];
                int delay;
                ((IFeldsparAlignment)cal).GetFilterCoefficients(a, b, out delay, 1024, CalFilterOutput.IQ);
                Assert.Equal(result.Delay, delay);
                // The correction of a flat response is the target filter: unit gain in its pass band, nothing far outside.
                double peak = 0, least = double.MaxValue;
                foreach (Complex c in a)
                {
                    peak = Math.Max(peak, c.Mag());
                    least = Math.Min(least, c.Mag());
                }
                // Precision 1 checks the peak only to the first decimal.
                Assert.Equal(1.0, peak, 1);
                // At least one bin lies below 0.01, so the target filter has a stop band.
                Assert.True(least < 0.01);
            }
        }

        [Fact]
        public void WbAif255CalibrationPutsItsDefaultFilterOnOnePath()
        {
            WbAif255Calibration cal = new WbAif255Calibration();
            Complex[] a = new Complex[2048], b = new Complex[2048];
            int delay;
            cal.GetFilterCoefficients(a, b, out delay, 1024, CalFilterOutput.IQ);
            // With no correction loaded the default filter goes to one path, the other stays empty.
            Assert.True(a[0].Mag() > 0.5 ^ b[0].Mag() > 0.5);
            // The other path must be zero in every bin.
            Assert.DoesNotContain(a[0].Mag() > 0.5 ? b : a, c => c.Mag() > 0);
        }
    }
}
