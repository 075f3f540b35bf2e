/*
 * Builds an integer Tukey-style FFT window: zeros at both ends, a raised-cosine taper raised to a
 * coefficient power, and a flat top of ones in the middle. SetWindowTaps stores its settings in
 * the EmcWindowBase fields and takes the taper exponent from the base lookup. It fills the first
 * half of the raw taps, mirrors each value into the second half, then scales them to integers and
 * sets the gain. More bins per RBW widens the zero region and leaves fewer non-zero taps.
 */
namespace Agilent.CommonBaseband.HWControl {
    using System;

    public class EmcTukeyWindow : EmcWindowBase, IEmcFftWindow
    {
        /// <summary>
        /// Last overlap factor applied; it takes part in the change check alongside the base
        /// fields.
        /// </summary>
        private int m_OverlapFactor;
        private double[,] m_TukeyOrder;
        private double[,] m_Tukey140Order;
        private double[,] m_Tukey1MHzOrder;
        private double[,] m_Tukey120kHzOrder;
        /// <summary>
        /// RBW values that isCISPRRBW matches exactly, in the same units as rbw.
        /// </summary>
        private double[] m_CISPRRBWs;

        public EmcTukeyWindow()
        {
            this.NeedsApply = true;
            this.m_TukeyOrder = new double[,] { { 0.94, 1.05, 1.06, 1.08, 1.09, 1.10 }, { 0.88, 1.13, 1.16, 1.21, 1.23, 1.25 } };
            this.m_Tukey140Order = new double[,] { { 1.45, 1.64, 1.65, 1.71, 1.70, 1.71 }, { 1.40, 1.40, 1.65, 1.65, 1.65, 2.05 } };
            this.m_Tukey1MHzOrder = new double[,] { { 1.05, 1.09, 1.13, 1.13, 1.13, 1.13 }, { 0.96, 1.05, 1.12, 1.12, 1.12, 1.12 } };
            this.m_Tukey120kHzOrder = new double[,] { { 1.37, 1.37, 1.48, 1.48, 1.48, 1.48 }, { 1.40, 1.40, 1.65, 1.65, 1.65, 1.65 } };
            this.m_CISPRRBWs = new double[] { 200.0, 9000.0, 120000.0, 1000000.0 };
        }

        public void SetWindowTaps(int windowLength, int fftSize, int binsPerRBW, int overlapFactor, double rbw, bool force)
        {
            // Rebuilds only when a setting changed or force is set; windowLength is not compared.
            if (((((this.m_FFTSize != fftSize) || (this.m_BinsPerRBW != binsPerRBW)) || (this.m_OverlapFactor != overlapFactor)) || (this.m_RBW != rbw)) || force)
            {
                this.m_FFTSize = fftSize;
                this.m_BinsPerRBW = binsPerRBW;
                this.m_OverlapFactor = overlapFactor;
                this.m_RBW = rbw;
                this.NeedsApply = true;
                int idx = 1;
                double taperStep = 0.0;
                double peak = double.MinValue;
                double x = ((double)fftSize) / this.m_OverlapFactor;
                int zeroLength = 0;
                int flatLength = 0;
                int taperLength = 0;
                x = 25.6;
                // Taper exponent. Passing false selects the non-Gaussian entries where the lookup
                // distinguishes them. The lookup reads the fields stored above, so this must come
                // after them.
                double order = this.DetermineRBWCoefficient(false);
                // For windowLength 1024, the flat part of each half is round(512 / 25.6) = 20
                // taps.
                flatLength = (int)Math.Round((0.5 * windowLength) / x, MidpointRounding.AwayFromZero);
                // For windowLength 1024, binsPerRBW 2 gives 0 zeros and binsPerRBW 4 gives
                // round(512 * 0.5) = 256. Values below 2 make this negative.
                zeroLength = (int)Math.Round((0.5 * windowLength) * (1.0 - (2.0 / binsPerRBW)), MidpointRounding.AwayFromZero);
                // Whatever remains of the half window goes to the taper: 512 - 20 - 256 = 236 in
                // the example above.
                taperLength = (int)(((0.5 * windowLength) - flatLength) - zeroLength);
                if (zeroLength > 0)
                {
                    idx = 1;
                    while (idx <= zeroLength)
                    {
                        this.m_RawWindowTaps[idx - 1] = 0.0;
                        // Each first-half value is copied to its mirror index, so the window comes
                        // out symmetric.
                        this.m_RawWindowTaps[windowLength - idx] = this.m_RawWindowTaps[idx - 1];
                        idx++;
                    }
                }
                taperStep = 0.0;
                idx = zeroLength + 1;
                while (idx <= (zeroLength + taperLength))
                {
                    // taperStep runs from 0 to taperLength - 1, so the taper starts at 0 and stops
                    // just below 1 before the flat top begins.
                    this.m_RawWindowTaps[idx - 1] = Math.Pow(0.5 - (0.5 * Math.Cos((Math.PI * taperStep) / taperLength)), order);
                    this.m_RawWindowTaps[windowLength - idx] = this.m_RawWindowTaps[idx - 1];
                    if (this.m_RawWindowTaps[idx - 1] > peak)
                    {
                        peak = this.m_RawWindowTaps[idx - 1];
                    }
                    taperStep += 1.0;
                    idx++;
                }
                idx = (zeroLength + taperLength) + 1;
                // Flat top of ones out to the middle. When this region is non-empty, the peak
                // becomes 1.0.
                while (idx <= (windowLength * 0.5))
                {
                    this.m_RawWindowTaps[idx - 1] = 1.0;
                    this.m_RawWindowTaps[windowLength - idx] = this.m_RawWindowTaps[idx - 1];
                    if (this.m_RawWindowTaps[idx - 1] > peak)
                    {
                        peak = this.m_RawWindowTaps[idx - 1];
                    }
                    idx++;
                }
                double tapSum = 0.0;
                for (idx = 1; idx <= windowLength; idx++)
                {
                    // Same scaling as the Gaussian window: the peak maps to 131071, rounded away
                    // from zero.
                    this.m_WindowTaps[idx - 1] = (int)Math.Round((Math.Pow(2.0, 17.0) - 1.0) * this.m_RawWindowTaps[idx - 1] / peak, MidpointRounding.AwayFromZero);
                    tapSum += this.m_WindowTaps[idx - 1];
                }
                this.NeedsApply = true;
                // Divides by 2^17 rather than 131071, so an all-flat window gives a gain of 131071
                // / 131072.
                this.m_STFFTGain = tapSum / (Math.Pow(2.0, 17.0) * windowLength);
            }
        }

        /// <summary>
        /// Returns true when rbw exactly equals one of the listed values; every entry is compared.
        /// </summary>
        private bool isCISPRRBW(double rbw)
        {
            bool found = false;
            for (int i = 0; i < this.m_CISPRRBWs.Length; i++)
            {
                if (rbw == this.m_CISPRRBWs[i])
                {
                    found = true;
                }
            }
            return found;
        }
    }
}
