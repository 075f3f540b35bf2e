namespace Agilent.CommonBaseband.HWControl
{
    using Agilent.CommonBaseband.DspLib;
    using System;

    public class StandardFilterSpec : IFilterSpec
    {
        private double m_Alpha;
        private double m_Bandwidth;
        private double m_Delay;
        private Filter.FilterModes m_Mode;
        private Filter.FilterShapes m_Shape;
        private int m_TapCount;

        private void GenerateFilter(double[] coef, int tapCount)
        {
            double[] numArray = new double[] { 1.0, 1.4587552905800001, 0.54308718400000005, 0.088167184980000002, 0.0039025280600000001 };
            double num2 = 1.0 / (this.m_Bandwidth * tapCount);
            switch (this.m_Shape)
            {
                case Filter.FilterShapes.RaisedCosine:
                case Filter.FilterShapes.RootCosine:
                    for (int m = 0; m <= tapCount; m++)
                    {
                        double num4 = ((m * num2) - 1.0) / this.m_Alpha;
                        coef[m * 2] = (num4 < -1.0) ? 1.0 : ((num4 > 1.0) ? 0.0 : (0.5 * (1.0 - Math.Sin((1.5707963267948966 * num4)))));
                    }
                    break;

                case Filter.FilterShapes.Nyquist:
                case Filter.FilterShapes.RootNyquist:
                    for (int m = 0; m <= tapCount; m++)
                    {
                        double num4 = ((m * num2) - 1.0) / this.m_Alpha;
                        if (num4 < -1.0)
                        {
                            coef[m * 2] = 1.0;
                        }
                        else if (num4 > 1.0)
                        {
                            coef[m * 2] = 0.0;
                        }
                        else
                        {
                            double num5 = 1.0 - num4;
                            for (int i = 1; i < 5; i++)
                            {
                                num5 -= (numArray[i] * Math.Sin(((i * 3.1415926535897931) * num4))) / (i * 3.1415926535897931);
                            }
                            coef[m * 2] = num5 / 2.0;
                        }
                    }
                    break;

                case Filter.FilterShapes.Gaussian:
                    for (int m = 0; m <= tapCount; m++)
                    {
                        double num4 = m * num2;
                        coef[m * 2] = Math.Exp(-(num4 * num4 * Math.Log(Math.Sqrt(2.0))));
                    }
                    break;
            }
            if (((this.m_Shape == Filter.FilterShapes.RootCosine) || (this.m_Shape == Filter.FilterShapes.RootNyquist)))
            {
                for (int m = 0; m <= tapCount; m++)
                {
                    int num6 = m * 2;
                    if ((coef[num6] != 0.0) && (coef[num6] != 1.0))
                    {
                        coef[num6] = Math.Sqrt(coef[num6]);
                    }
                }
            }
            if (this.m_Delay < 0.0)
            {
                this.m_Delay = 0.0;
            }
            if (this.m_Delay >= this.m_TapCount)
            {
                this.m_Delay = this.m_TapCount - 1;
            }
            DspLib.Dsp.ApplyPhaseRamp(coef, tapCount, this.m_Delay);
            int num7 = 1 - (2 * (((int)Math.Round(this.m_Delay)) & 1));
            coef[tapCount * 2] *= num7;
        }

        public void GetFreqCoef(double[] coef, int size)
        {
            this.GenerateFilter(coef, size);
            if (this.m_Mode == Filter.FilterModes.Complex)
            {
                for (int i = 1; i < size; i++)
                {
                    int index = 2 * (size - i);
                    int num3 = 2 * (size + i);
                    coef[num3++] = coef[index++];
                    coef[num3] = -coef[index];
                }
            }
        }

        public void GetTimeCoef(double[] coef)
        {
            int tapCount = Filter.RoundUpToPower2(this.m_TapCount);
            int num2 = 2 * (tapCount + 1);
            double[] coef2 = ((coef.Length < num2) || (this.m_Mode == Filter.FilterModes.Complex)) ? new double[num2] : coef;
            this.GenerateFilter(coef2, tapCount);
            coef2[1] = coef2[tapCount * 2];
            DspLib.Dsp.FftReal(coef2, tapCount * 2, -1);
            double num3 = 1.0 / ((double)tapCount);
            if (this.m_Mode == Filter.FilterModes.Real)
            {
                for (int i = 0; i < this.m_TapCount; i++)
                {
                    coef[i] = coef2[i] * num3;
                }
            }
            else
            {
                for (int i = 0; i < this.m_TapCount; i++)
                {
                    int index = i * 2;
                    int num6 = index + 1;
                    coef[index] = coef2[i] * num3;
                    coef[num6] = 0.0;
                }
            }
            int num7 = (this.m_Mode == Filter.FilterModes.Real) ? 1 : 2;
            int offset = this.m_TapCount * num7;
            int count = coef.Length - offset;
            if (count > 0)
            {
                Array.Clear(coef, offset, count);
            }
        }

        public double Alpha
        {
            get
            {
                return this.m_Alpha;
            }
            set
            {
                this.m_Alpha = value;
            }
        }

        public double Bandwidth
        {
            get
            {
                return this.m_Bandwidth;
            }
            set
            {
                this.m_Bandwidth = value;
            }
        }

        public double Delay
        {
            get
            {
                return this.m_Delay;
            }
            set
            {
                this.m_Delay = Math.Round(value);
            }
        }

        public Filter.FilterModes Mode
        {
            get
            {
                return this.m_Mode;
            }
            set
            {
                this.m_Mode = value;
            }
        }

        public Filter.FilterShapes Shape
        {
            get
            {
                return this.m_Shape;
            }
            set
            {
                this.m_Shape = value;
            }
        }

        public int TapCount
        {
            get
            {
                return this.m_TapCount;
            }
            set
            {
                this.m_TapCount = value;
            }
        }
    }
}
