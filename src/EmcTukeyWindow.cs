namespace Agilent.CommonBaseband.HWControl {
    using System;

    public class EmcTukeyWindow : EmcWindowBase, IEmcFftWindow
    {
        private int m_OverlapFactor;
        private double[,] m_TukeyOrder;
        private double[,] m_Tukey140Order;
        private double[,] m_Tukey1MHzOrder;
        private double[,] m_Tukey120kHzOrder;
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
            if (((((this.m_FFTSize != fftSize) || (this.m_BinsPerRBW != binsPerRBW)) || (this.m_OverlapFactor != overlapFactor)) || (this.m_RBW != rbw)) || force)
            {
                this.m_FFTSize = fftSize;
                this.m_BinsPerRBW = binsPerRBW;
                this.m_OverlapFactor = overlapFactor;
                this.m_RBW = rbw;
                this.NeedsApply = true;
                int num = 1;
                double num2 = (double)binsPerRBW;
                double num3 = 0.0;
                double d = double.MinValue;
                double x = ((double)fftSize) / ((double)this.m_OverlapFactor);
                int num6 = 0;
                int num7 = 0;
                int num8 = 0;
                x = 25.6;
                double num9 = this.DetermineRBWCoefficient(false);
                num7 = (int)Math.Round((double)((0.5 * windowLength) / x), MidpointRounding.AwayFromZero);
                num6 = (int)Math.Round((double)((0.5 * windowLength) * (1.0 - (2.0 / num2))), MidpointRounding.AwayFromZero);
                num8 = (int)(((0.5 * windowLength) - num7) - num6);
                if (num6 > 0)
                {
                    num = 1;
                    while (num <= num6)
                    {
                        this.m_RawWindowTaps[num - 1] = 0.0;
                        this.m_RawWindowTaps[windowLength - num] = this.m_RawWindowTaps[num - 1];
                        num++;
                    }
                }
                num3 = 0.0;
                num = num6 + 1;
                while (num <= (num6 + num8))
                {
                    this.m_RawWindowTaps[num - 1] = Math.Pow((double)(0.5 - (0.5 * Math.Cos((Math.PI * num3) / ((double)num8)))), num9);
                    this.m_RawWindowTaps[windowLength - num] = this.m_RawWindowTaps[num - 1];
                    if (this.m_RawWindowTaps[num - 1] > d)
                    {
                        d = this.m_RawWindowTaps[num - 1];
                    }
                    num3 += 1.0;
                    num++;
                }
                num = (num6 + num8) + 1;
                while (num <= (windowLength * 0.5))
                {
                    this.m_RawWindowTaps[num - 1] = 1.0;
                    this.m_RawWindowTaps[windowLength - num] = this.m_RawWindowTaps[num - 1];
                    if (this.m_RawWindowTaps[num - 1] > d)
                    {
                        d = this.m_RawWindowTaps[num - 1];
                    }
                    num++;
                }
                double num10 = 0.0;
                for (num = 1; num <= windowLength; num++)
                {
                    this.m_WindowTaps[num - 1] = (int)Math.Round((Math.Pow(2.0, 17.0) - 1.0) * this.m_RawWindowTaps[num - 1] / d, MidpointRounding.AwayFromZero);
                    num10 += this.m_WindowTaps[num - 1];
                }
                this.NeedsApply = true;
                this.m_STFFTGain = num10 / (Math.Pow(2.0, 17.0) * windowLength);
            }
        }

        private bool isCISPRRBW(double rbw)
        {
            bool flag = false;
            for (int i = 0; i < this.m_CISPRRBWs.Length; i++)
            {
                if (rbw == this.m_CISPRRBWs[i])
                {
                    flag = true;
                }
            }
            return flag;
        }
    }
}
