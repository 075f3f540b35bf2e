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
            if (((this.m_FFTSize != fftSize) || (this.m_BinsPerRBW != binsPerRBW) || (this.m_RBW != rbw)) || force)
            {
                this.m_FFTSize = fftSize;
                this.m_BinsPerRBW = binsPerRBW;
                this.m_RBW = rbw;

                int idx = 1;
                double S = ((double)binsPerRBW) / fftSize;

                double alpha = this.DetermineRBWCoefficient(gaussianOnly);
                double y = 0.0;
                double num6 = 0.0;
                double d = double.MinValue;
                double num8 = 0.0;
                idx = 1;
                while (idx <= windowLength)
                {
                    y = idx - (windowLength / 2) - 0.5;
                    num6 = Math.Cos((Math.PI * y) / windowLength);
                    num8 = Math.Exp(-(((S * S) / (alpha * alpha)) * (y * y))) * num6;
                    if (num8 > d)
                    {
                        d = num8;
                    }
                    this.m_RawWindowTaps[idx - 1] = num8;
                    idx++;
                }
                double num9 = 0.0;
                double num10 = 0.0;
                idx = 1;
                while (idx <= windowLength)
                {
                    this.m_WindowTaps[idx - 1] = (int)Math.Round((Math.Pow(2.0, 17.0) - 1.0) * this.m_RawWindowTaps[idx - 1] / d, MidpointRounding.AwayFromZero);
                    num9 += this.m_WindowTaps[idx - 1];
                    num10 += (double)this.m_WindowTaps[idx - 1] * (double)this.m_WindowTaps[idx - 1];
                    idx++;
                }

                this.NeedsApply = true;
                this.m_STFFTGain = num9 / (Math.Pow(2.0, 17.0) * windowLength);
                this.m_windowArea = (windowLength * num10) / (num9 * num9);
            }
        }
    }
}
