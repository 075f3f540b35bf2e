using System;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>
    /// An RTSA FFT window in the FPGA's fixed-point form: taps scaled to a peak of 2^17 - 1,
    /// with the resolution bandwidth and gain compensation worked out from the taps themselves.
    /// </summary>
    public abstract class FFTWindowBase : IFFTWindow
    {
        /// <summary>The peak tap value.</summary>
        public const int TapPeak = (1 << 17) - 1;

        /// <summary>
        /// Must stay ascending: CurrentLength clamps to the last entry, and WindowShiftFactor
        /// measures from the first.
        /// </summary>
        static readonly int[] s_Lengths = { 32, 64, 128, 256, 512, 1024 };

        int m_CurrentLength = 1024;
        int[] m_Taps;
        double m_RBWRatio;
        double m_CoherentGain;

        /// <summary>The window's value at x, from 0 (first tap) to 1 (last tap).</summary>
        protected abstract double Value(double x);

        /// <summary>The window lengths the FFT supports.</summary>
        public int[] Lengths { get { return s_Lengths; } }

        /// <summary>The length in use; a length past the longest stops at the longest, another the FFT does not support is refused.</summary>
        public int CurrentLength
        {
            get { return m_CurrentLength; }
            set
            {
                // Lengths above 1024 become 1024 (4096 gives 1024); any other unlisted value,
                // including 100, 0 or a negative, throws.
                value = Math.Min(value, s_Lengths[s_Lengths.Length - 1]);
                if (Array.IndexOf(s_Lengths, value) < 0)
                    throw new ArgumentOutOfRangeException("value", value, "Not a supported FFT window length.");
                if (value != m_CurrentLength)
                {
                    m_CurrentLength = value;
                    // Dropping the cached taps makes the next read of Taps, RBWRatio or the scale
                    // factors recompute at the new length.
                    m_Taps = null;
                }
            }
        }

        /// <summary>
        /// Returns the cached array itself; it is replaced, not changed in place, when the length
        /// changes.
        /// </summary>
        public int[] Taps { get { Compute(); return m_Taps; } }

        /// <summary>The sample rate over the 3 dB resolution bandwidth: RBW = sample rate / RBWRatio.</summary>
        public double RBWRatio { get { Compute(); return m_RBWRatio; } }

        /// <summary>The log-mode gain compensation: the window's coherent-gain loss in units of 1e-5 dB.</summary>
        public int ScaleFactor { get { Compute(); return (int)Math.Round(-20.0 * Math.Log10(m_CoherentGain) * 100000.0); } }

        /// <summary>The linear-mode gain compensation: 1 / coherent gain in 16-bit fixed point.</summary>
        public int LinearScaleFactor { get { Compute(); return (int)Math.Round(65536.0 / m_CoherentGain); } }

        /// <summary>The bits the FFT sum grows by over the shortest length.</summary>
        public int WindowShiftFactor { get { return (int)Math.Round(Math.Log(m_CurrentLength / (double)s_Lengths[0], 2)); } }

        /// <summary>
        /// Lazy: work happens only after construction or a length change, then the result is
        /// cached.
        /// </summary>
        void Compute()
        {
            if (m_Taps != null)
                return;
            int n = m_CurrentLength;
            double[] w = new double[n];
            double peak = 0;
            for (int i = 0; i < n; i++)
            {
                // x runs from 0 to 1 inclusive, so the first and last taps sit on the window's end
                // points. The n == 1 guard avoids a zero divide.
                w[i] = Value(n == 1 ? 0.5 : i / (double)(n - 1));
                // Absolute value, because flattop taps go negative and the scaling must fit the
                // largest magnitude.
                peak = Math.Max(peak, Math.Abs(w[i]));
            }
            int[] taps = new int[n];
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                taps[i] = (int)Math.Round(TapPeak * w[i] / peak, MidpointRounding.AwayFromZero);
                sum += taps[i];
            }
            // Sum of fixed-point taps over n full-scale taps. A rectangular window gives exactly
            // 1.
            m_CoherentGain = sum / (n * (double)TapPeak);

            // Half-power point of the taps' response, by bisection in FFT bins from the centre.
            double lo = 0, hi = n / 2.0;
            // The response at bin 0 equals sum, above the sum^2 / 2 threshold. Sixty halvings of
            // an n/2-bin bracket narrow it far below double precision. Only one crossing inside
            // [0, n/2] is found.
            for (int iter = 0; iter < 60; iter++)
            {
                double f = (lo + hi) / 2, re = 0, im = 0;
                for (int i = 0; i < n; i++)
                {
                    re += taps[i] * Math.Cos(2 * Math.PI * f * i / n);
                    im += taps[i] * Math.Sin(2 * Math.PI * f * i / n);
                }
                if (re * re + im * im > sum * sum / 2)
                    lo = f;
                else
                    hi = f;
            }
            // lo is half the 3 dB width in bins. The full width is 2 * lo bins of sample rate / n
            // each, hence n / (2 * lo). A Hann width of about 1.44 bins at n 1024 gives about 711.
            m_RBWRatio = n / (2 * lo);
            m_Taps = taps;
        }
    }

    /// <summary>A window that is a sum of cosines: a0 - a1 cos(2 pi x) + a2 cos(4 pi x) - ...</summary>
    public abstract class CosineSumWindow : FFTWindowBase
    {
        readonly double[] m_Coefficients;

        protected CosineSumWindow(params double[] coefficients)
        {
            m_Coefficients = coefficients;
        }

        /// <summary>
        /// Even terms add and odd terms subtract, so Hann at the centre (x 0.5) is 0.5 - 0.5 *
        /// cos(pi) = 1.
        /// </summary>
        protected override double Value(double x)
        {
            double w = 0;
            for (int k = 0; k < m_Coefficients.Length; k++)
                w += ((k & 1) == 0 ? 1 : -1) * m_Coefficients[k] * Math.Cos(2 * Math.PI * k * x);
            return w;
        }
    }

    public class NuttalWindow : CosineSumWindow
    {
        public NuttalWindow() : base(0.355768, 0.487396, 0.144232, 0.012604) { }
    }

    public class BlackmanHarrisWindow : CosineSumWindow
    {
        public BlackmanHarrisWindow() : base(0.35875, 0.48829, 0.14128, 0.01168) { }
    }

    public class FlattopWindow : CosineSumWindow
    {
        public FlattopWindow() : base(0.21557895, 0.41663158, 0.277263158, 0.083578947, 0.006947368) { }
    }

    public class HannWindow : CosineSumWindow
    {
        public HannWindow() : base(0.5, 0.5) { }
    }

    public class RectangularWindow : CosineSumWindow
    {
        public RectangularWindow() : base(1.0) { }
    }

    /// <summary>Gaussian window, 2.5 standard deviations each side.</summary>
    public class GaussWindow : FFTWindowBase
    {
        protected override double Value(double x)
        {
            // t spans -2.5 to 2.5, so the end taps are exp(-3.125), about 0.044 of the peak.
            double t = 2.5 * (2 * x - 1);
            return Math.Exp(-0.5 * t * t);
        }
    }

    /// <summary>Kaiser window with beta = 6.</summary>
    public class KaiserWindow : FFTWindowBase
    {
        const double Beta = 6.0;

        protected override double Value(double x)
        {
            // t is exactly -1 or 1 at the ends, so the square root sees 0 there and the end taps
            // are 1 / I0(6).
            double t = 2 * x - 1;
            return MathNet.Numerics.SpecialFunctions.BesselI0(Beta * Math.Sqrt(1 - t * t)) / MathNet.Numerics.SpecialFunctions.BesselI0(Beta);
        }
    }
}
