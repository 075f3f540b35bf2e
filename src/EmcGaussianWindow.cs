/*
 * Builds an integer Gaussian FFT window with a cosine taper, using the shared fields and
 * coefficient lookup in EmcWindowBase. SetWindowTaps stores the FFT size, bins per RBW and RBW,
 * then asks the base for the Gaussian width coefficient. It computes the raw taps, scales them to
 * integers, and sets the gain and window area that the base exposes.
 */
namespace Agilent.CommonBaseband.HWControl {
    using System;

    public class EmcGaussianWindow : EmcWindowBase, IEmcFftWindow
    {
        private double[] m_Gaussian200HzAlpha;
        private double[] m_Gaussian9kHzAlpha;

        public EmcGaussianWindow()
        {
            this.NeedsApply = true;
            this.m_Gaussian200HzAlpha = new double[] { 0.619, 0.619, 0.619, 0.619, 0.502, 0.502, 0.502, 0.502, 0.502 };
            this.m_Gaussian9kHzAlpha = new double[] { 0.75, 0.75, 0.75, 0.75, 0.577, 0.577, 0.577, 0.577, 0.577 };
        }

        public void SetWindowTaps(int windowLength, int fftSize, int binsPerRBW, double rbw, bool gaussianOnly, bool force)
        {
            // windowLength is not part of this check, so changing only the length needs force to
            // rebuild the taps.
            if (((this.m_FFTSize != fftSize) || (this.m_BinsPerRBW != binsPerRBW) || (this.m_RBW != rbw)) || force)
            {
                this.m_FFTSize = fftSize;
                this.m_BinsPerRBW = binsPerRBW;
                this.m_RBW = rbw;

                int idx = 1;
                double S = ((double)binsPerRBW) / fftSize;

                // Must follow the three assignments above, because the base lookup reads those
                // fields rather than the arguments.
                double alpha = this.DetermineRBWCoefficient(gaussianOnly);
                double y = 0.0;
                double cosineTaper = 0.0;
                double peak = double.MinValue;
                double tap = 0.0;
                idx = 1;
                while (idx <= windowLength)
                {
                    // windowLength / 2 is integer division. For windowLength 8, y runs from -3.5
                    // to 3.5, which keeps the taps symmetric about zero.
                    y = idx - (windowLength / 2) - 0.5;
                    cosineTaper = Math.Cos((Math.PI * y) / windowLength);
                    tap = Math.Exp(-(((S * S) / (alpha * alpha)) * (y * y))) * cosineTaper;
                    if (tap > peak)
                    {
                        peak = tap;
                    }
                    this.m_RawWindowTaps[idx - 1] = tap;
                    idx++;
                }
                double tapSum = 0.0;
                double tapSquareSum = 0.0;
                idx = 1;
                while (idx <= windowLength)
                {
                    // Scales so the largest tap becomes 2^17 - 1 = 131071. windowLength must not
                    // exceed the 1024-entry buffers.
                    this.m_WindowTaps[idx - 1] = (int)Math.Round((Math.Pow(2.0, 17.0) - 1.0) * this.m_RawWindowTaps[idx - 1] / peak, MidpointRounding.AwayFromZero);
                    tapSum += this.m_WindowTaps[idx - 1];
                    tapSquareSum += (double)this.m_WindowTaps[idx - 1] * (double)this.m_WindowTaps[idx - 1];
                    idx++;
                }

                this.NeedsApply = true;
                this.m_STFFTGain = tapSum / (Math.Pow(2.0, 17.0) * windowLength);
                // Equals 1 for a flat window, since L·L·a² / (L·a)² = 1, and grows as the taps
                // concentrate toward the centre.
                this.m_windowArea = (windowLength * tapSquareSum) / (tapSum * tapSum);
            }
        }
    }
}
