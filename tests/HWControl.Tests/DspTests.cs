/*
 * Checks the filter-design, polynomial, resampler and FFT-window classes against shapes the tests
 * compute in closed form. Each filter test sets its properties first, then reads a response,
 * either through Magnitudes or from the fixed-point coefficients in m_A through Magnitude. It then
 * compares that response bin by bin within a tolerance picked for that shape. No state is shared
 * between tests; each builds its own objects.
 */
using System;
using System.Xml;
using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;
using Xunit;

namespace HWControl.Tests
{
    public class DspTests
    {
        /// <summary>
        /// Asks for freqResolution / 2 + 1 bins, DC through Nyquist inclusive, so 512 gives 257
        /// bins, matching the half + 1 arrays below; GetResponseA fills the array passed by ref and
        /// each complex bin is reduced to its magnitude.
        /// </summary>
        static double[] Magnitudes(FilterBase filter, int freqResolution)
        {
            Complex[] resp = new Complex[freqResolution / 2 + 1];
            filter.GetResponseA(ref resp, freqResolution);
            return Array.ConvertAll(resp, c => c.Mag());
        }

        [Fact]
        public void FilterSymmetricByEqualRippleMeetsItsSpec()
        {
            // 41 taps on a 512-point grid, so half is 256 and the bins run 0..256.
            FilterSymmetric filter = new FilterSymmetric(41, 512);
            int half = filter.FreqResolution / 2;
            double[] spec = new double[half + 1], weight = new double[half + 1];
            for (int k = 0; k <= half; k++)
            {
                // Passband to 0.2 of Nyquist: with half = 256, bins 0..51 want 1 (51 <= 51.2) and
                // every later bin wants 0.
                spec[k] = k <= 0.2 * half ? 1 : 0;
                // Weight 0 from bin 52 up to bin 76 (0.3 * 256 = 76.8) leaves the transition band
                // out of the equal-ripple error.
                weight[k] = k <= 0.2 * half || k >= 0.3 * half ? 1 : 0;
            }
            filter.SetFreqSpec(spec);
            filter.SetWeight(weight);
            // Spec and weight are set before the mode, and the response is read only after all
            // three are in place.
            filter.SynthesisMode = FilterSymmetric.SynthesisModes.EqualRipple;

            double[] mag = Magnitudes(filter, filter.FreqResolution);
            // worst is the largest weighted error over all bins; for an equal-ripple design it
            // should match PeakError to 6 decimals.
            double worst = 0;
            for (int k = 0; k <= half; k++)
                worst = Math.Max(worst, weight[k] * Math.Abs(mag[k] - spec[k]));
            // The range shows the design reached a small but nonzero ripple, not an exact or
            // failed fit.
            Assert.InRange(filter.PeakError, 1e-4, 0.02);
            Assert.Equal(filter.PeakError, worst, 6);

            // FilterTime holds the same taps: copied 2 samples later, as a real filter, and dual real with Q = 2 I.
            double[] i = new double[41], q = new double[41], h12 = new double[41], none = null;
            // Only the first output is wanted, so null goes to the other three refs; i receives
            // the 41 real taps.
            filter.GetTaps(ref i, ref none, ref none, ref none);
            // A shift of 2 samples changes only the phase, so the magnitudes must be equal; 43
            // taps leave room for 2 + 41.
            double[] copied = Magnitudes(new FilterTime(FilterBase.Modes.Real, 43, 2, 1, filter), filter.FreqResolution);
            // 20 is the middle index of the 41 taps in i.
            double[] real = Magnitudes(new FilterTime(i, 20), filter.FreqResolution);
            for (int k = 0; k <= half; k++)
            {
                Assert.Equal(mag[k], copied[k], 9);
                Assert.Equal(mag[k], real[k], 9);
            }
            // The second array is twice the first, and the fourth output q should then hold twice
            // the middle tap.
            new FilterTime(i, Array.ConvertAll(i, t => 2 * t), 20).GetTaps(ref none, ref h12, ref none, ref q);
            Assert.Equal(2 * i[20], q[20]);
        }

        [Theory]
        [InlineData(FilterSymmetric.SynthesisModes.IFFT)]
        [InlineData(FilterSymmetric.SynthesisModes.EqualRipple)]
        public void FilterStandardMeetsItsRaisedCosineShape(FilterSymmetric.SynthesisModes mode)
        {
            // 63 taps; with Bw 0.25 and Alpha 0.5 on a 1024-point grid the edge is bin 128 and the
            // transition spans bins 64 to 192.
            FilterStandard filter = new FilterStandard(63);
            filter.Shape = FilterStandard.FilterShapes.RaisedCosine;
            filter.Bw = 0.25;
            filter.Alpha = 0.5;
            filter.SynthesisMode = mode;
            double[] mag = Magnitudes(filter, 1024);
            for (int k = 0; k <= 512; k++)
            {
                // arg maps bin 64 to -1, bin 128 to 0 (shape 0.5) and bin 192 to 1; shape is the
                // raised-cosine amplitude, 1 below the transition and 0 above it.
                double arg = (k / (0.25 * 512) - 1) / 0.5;
                double shape = arg < -1 ? 1 : arg > 1 ? 0 : 0.5 * (1 - Math.Sin(0.5 * Math.PI * arg));
                Assert.True(Math.Abs(mag[k] - shape) < 0.01, "bin " + k + ": " + mag[k] + " against " + shape);
            }
            // Scale multiplies the whole response, so the DC bin doubles.
            filter.Scale = 2;
            Assert.Equal(2 * mag[0], Magnitudes(filter, 1024)[0], 9);
        }

        [Fact]
        public void FilterWithAStandardShapeGivesFeldsparCoefficientsOfThatShape()
        {
            Filter filter = new Filter();
            filter.Shape = Filter.FilterShapes.Gaussian;
            filter.TapCount = 64;
            filter.Bandwidth = 0.5;
            filter.Delay = 32;
            filter.GenerateCoefficients();
            // The coefficients are the response of the delayed taps, in 2^20 units, at bins 0..TapCount.
            double step = 1.0 / (0.5 * 64);
            for (int k = 0; k <= 64; k += 4)
            {
                double x = k * step;
                double shape = Math.Exp(-(x * x * Math.Log(Math.Sqrt(2.0))));
                double mag = Magnitude(filter.m_A, k);
                Assert.True(Math.Abs(mag - shape) < 0.01, "bin " + k + ": " + mag + " against " + shape);
            }

            // A clone has its own response; the delay survives the state's round trip.
            Complex[] response = new Complex[128], after = new Complex[128];
            // The response is taken before and after regenerating the clone; equal arrays show the
            // clone has its own coefficients.
            filter.GetResponse(response);
            Filter clone = (Filter)filter.Clone();
            clone.Bandwidth = 0.25;
            clone.GenerateCoefficients();
            filter.GetResponse(after);
            Assert.Equal(response, after);
            XmlDocument doc = new XmlDocument();
            Filter restored = new Filter();
            // GetState writes into an element of doc and SetState reads it back into a fresh
            // Filter.
            restored.SetState(filter.GetState(doc, doc.CreateElement("Filter")));
            Assert.Equal(32, restored.Delay);

            // Alternating with the other channel, the taps go to every other slot: the same shape over twice the bins.
            filter.TapCount = 256;
            filter.ShareMode = FilterShareModes.Alternating;
            filter.GenerateCoefficients();
            // For 256 taps, x = 1 falls at bin 128.
            step = 1.0 / (0.5 * 256);
            for (int k = 0; k <= 256; k += 16)
                Assert.Equal(Math.Exp(-(k * step * k * step * Math.Log(Math.Sqrt(2.0)))), Magnitude(filter.m_A, k), 2);
        }

        /// <summary>
        /// Coefficients are interleaved re, im per bin and scaled by 2^20; the casts to double keep
        /// the squares from overflowing int, since a value near 2^20 squared is 2^40.
        /// </summary>
        static double Magnitude(int[] coefficients, int bin)
        {
            return Math.Sqrt((double)coefficients[2 * bin] * coefficients[2 * bin] + (double)coefficients[2 * bin + 1] * coefficients[2 * bin + 1]) / 1048576.0;
        }

        [Fact]
        public void FilterSharedAndDecimatedCoefficientsComeFromBothResponses()
        {
            // Shared independent: the default 256-tap filters, then a standard one beside a complex custom one.
            Filter a = new Filter(), b = new Filter();
            a.Shape = b.Shape = Filter.FilterShapes.Gaussian;
            // The result of this default-shape call is not asserted; only the later call is
            // checked.
            a.GenerateSharedIndependentCoefficients(b);
            // a is replaced, while b keeps its Gaussian shape until the lines below change it.
            a = new Filter();
            a.Shape = Filter.FilterShapes.Gaussian;
            a.TapCount = b.TapCount = 64;
            b.Shape = Filter.FilterShapes.Custom;
            b.Mode = Filter.FilterModes.Complex;
            // The custom taps are zero, so any nonzero coefficient in a.m_A must come from a's own
            // Gaussian.
            b.SetCustomFilterTaps(new double[128]);
            a.GenerateSharedIndependentCoefficients(b);
            Assert.Contains(a.m_A, c => c != 0);

            // A decimated time response fills the low half of the bins and keeps DC: an impulse passes DC, not 256.
            foreach (Filter.FilterModes mode in new[] { Filter.FilterModes.Complex, Filter.FilterModes.General })
            {
                Filter f = new Filter();
                double scale = 1;
                // A single 1 among four samples is an impulse, whose flat response puts its full
                // level at DC.
                f.CalcCoeff(new double[] { 1, 0, 0, 0 }, 1, mode, null, ref scale, Filter.CalcCoeffFlags.FlagDecimate);
                Assert.Equal(mode == Filter.FilterModes.General ? 0.5 : 1.0, Magnitude(f.m_A, 0), 2);      // General: half to each of A and B
                Assert.Equal(0, Magnitude(f.m_A, 256), 2);
            }
        }

        [Theory]
        [InlineData(FilterChirp.RbwShape.Gaussian)]
        [InlineData(FilterChirp.RbwShape.FlatTop)]
        public void FilterChirpWithoutSlewHasItsResolutionBandwidth(FilterChirp.RbwShape shape)
        {
            // 101 taps; Kf = 0 removes the slew.
            FilterChirp chirp = new FilterChirp(101);
            chirp.Kf = 0;
            chirp.Shape = shape;
            Complex[] resp = new Complex[4096];
            chirp.GetResponseA(ref resp, 4096);
            Assert.Equal(1.0, resp[0].Mag(), 6);        // Scale 1: 0 dB
            // Half power at half the resolution bandwidth, Wb / tapCount: bin 45.6 of 4096 for the Gaussian.
            double half = chirp.Wb / (2 * 101) * 4096;
            // The amplitude must cross sqrt(0.5), half power, between bin floor(half) and the next
            // bin.
            Assert.True(resp[(int)half].Mag() > Math.Sqrt(0.5) && resp[(int)half + 1].Mag() < Math.Sqrt(0.5), half.ToString());
        }

        [Fact]
        public void PolynomialRootsAndTheNyquistResponseMatchTheMathematics()
        {
            // Nyquist: the four-term sine-series transition, 1 to bin a(1 - alpha), 1/2 at a, 0 from a(1 + alpha).
            double[] nyquist = Dsp.FilterStdResponse(Dsp.FilterTypes.Nyquist, 10, 0.4, 24);
            Assert.Equal(1.0, nyquist[6], 9);
            Assert.Equal(0.9775, nyquist[8], 4);
            Assert.Equal(0.5, nyquist[10], 9);
            Assert.Equal(0.0, nyquist[14], 9);

            Poly p = new Poly(3);
            // Coefficients run lowest power first: -6 + 11x - 6x^2 + x^3.
            p.Coef = new double[] { -6, 11, -6, 1 };       // (x-1)(x-2)(x-3)
            Complex[] zeros = p.Factor();
            // Entry 0 is expected to hold 1 in its real part; the roots start at index 1, hence
            // the loop bounds.
            Assert.Equal(1.0, zeros[0].re);
            for (int i = 1; i < zeros.Length; i++)
                Assert.True(p.Eval(zeros[i]).Mag() < 1e-9);
            // Roots returns one more entry than the degree.
            Assert.Equal(3, p.Roots().Length - 1);

            PolyC c = new PolyC(2);
            // A complex quadratic, (1 + i) - 2i x + x^2; each returned root must evaluate to
            // nearly zero.
            c.Coef = new Complex[] { new Complex(1, 1), new Complex(0, -2), 1 };
            Complex[] roots = c.Roots();
            for (int i = 1; i < roots.Length; i++)
                Assert.True(c.Eval(roots[i]).Mag() < 1e-9);
        }

        [Fact]
        public void ResamplerOutputIsTheResampledSine()
        {
            // The input sine has 0.05 cycles per sample.
            const double w = 2 * Math.PI * 0.05;
            double[] x = new double[400];
            for (int i = 0; i < x.Length; i++)
                x[i] = Math.Sin(w * i);
            double[] y = new double[1400];
            int ix = 0, iy = 0;
            double t = 0;
            // ix, iy and t are advanced by ref; iy ends as the count of output samples and bounds
            // the loops below.
            new Resampler().Resample(x, y, ref ix, ref iy, ref t, 0.25, true);

            // Past the filter's start-up the output is a sine of a quarter of the frequency per sample.
            double ss = 0, sc = 0, cc = 0, ys = 0, yc = 0;
            for (int n = 200; n < iy; n++)
            {
                double s = Math.Sin(w * 0.25 * n), c = Math.Cos(w * 0.25 * n);
                ss += s * s; sc += s * c; cc += c * c; ys += y[n] * s; yc += y[n] * c;
            }
            // The least-squares fit y = a sin + b cos is solved from the 2x2 normal equations by
            // Cramer's rule; sqrt(a^2 + b^2) is the amplitude whatever the phase, so a delay does
            // not matter.
            double det = ss * cc - sc * sc, a = (ys * cc - yc * sc) / det, b = (yc * ss - ys * sc) / det;
            Assert.Equal(1.0, Math.Sqrt(a * a + b * b), 2);
            for (int n = 200; n < iy; n++)
                Assert.True(Math.Abs(y[n] - a * Math.Sin(w * 0.25 * n) - b * Math.Cos(w * 0.25 * n)) < 1e-3);
        }

        [Fact]
        public void FftWindowsHaveTheirKnownShape()
        {
            HannWindow hann = new HannWindow();
            hann.CurrentLength = 256;
            int[] taps = hann.Taps;
            Assert.Equal(256, taps.Length);
            Assert.Equal(0, taps[0]);
            // Hann at n = N / 4: 0.5 * (1 - cos(pi / 2)) = 0.5, so tap 64 of 256 is half the peak.
            Assert.Equal(FFTWindowBase.TapPeak / 2, taps[64], 0.01 * FFTWindowBase.TapPeak);
            // Hann: 3 dB bandwidth 1.44 bins, coherent gain 1/2 (6.02 dB).
            Assert.Equal(256 / 1.44, hann.RBWRatio, 1.0);
            // In units of 1e-5 dB: -20 * log10(255 / 512) is about 6.055 dB, so about 605,460.
            Assert.Equal(-20 * Math.Log10(255 / 512.0) * 100000, hann.ScaleFactor, 100.0);
            Assert.Equal(3, hann.WindowShiftFactor);

            RectangularWindow rect = new RectangularWindow();
            // The rectangular window's length here is 1024, with a 0.886-bin bandwidth.
            Assert.Equal(1024 / 0.886, rect.RBWRatio, 2.0);
            Assert.Equal(0, rect.ScaleFactor);
            Assert.Throws<ArgumentOutOfRangeException>(() => rect.CurrentLength = 100);

            RTSA rtsa = new RTSA();
            // From 64 at 1 MHz: 1e6 * 1.44 / 64 = 22.5 kHz, 128 gives 11.25 kHz and 256 gives 5.6
            // kHz, the first at or under 10 kHz.
            rtsa.SetupWindow(RTSA.WindowType.Hann, 64, 1e6, 10e3);
            Assert.Equal(256, rtsa.WindowLength);       // doubled until the RBW is under 10 kHz
            Assert.True(1e6 / rtsa.WindowRbwRatio <= 10e3);
            // At 40 MHz even 1024 gives about 56 kHz, above the target.
            rtsa.SetupWindow(RTSA.WindowType.Hann, 256, 40e6, 10e3);
            Assert.Equal(1024, rtsa.WindowLength);      // no longer length: stops at the longest
        }
    }
}
