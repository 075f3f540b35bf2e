/*
 * Builds a raised cosine, Nyquist, Gaussian or root-shaped filter by sampling its gain on a
 * frequency grid and then applying a phase ramp for the requested delay. GetFreqCoef returns that
 * spectrum directly, and for complex mode it also fills the mirrored upper half. GetTimeCoef
 * builds the spectrum on a grid whose size comes from Filter.RoundUpToPower2, inverse-transforms
 * it and keeps the first TapCount samples. GenerateFilter, shared by both getters, writes only the
 * real parts of bins 0 to tapCount and may clamp m_Delay, so calling either getter can change
 * Delay.
 */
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
            // Weights of the sine series for the Nyquist transition; weights[0] is never read.
            double[] weights = new double[] { 1.0, 1.45875529058, 0.543087184, 0.08816718498, 0.00390252806 };
            // Normalises bin m by Bandwidth: with Bandwidth 0.25 and tapCount 64, binScale is
            // 1/16, so bin 16 sits at 1.0, the band edge.
            double binScale = 1.0 / (this.m_Bandwidth * tapCount);
            switch (this.m_Shape)
            {
                case Filter.FilterShapes.RaisedCosine:
                case Filter.FilterShapes.RootCosine:
                    for (int m = 0; m <= tapCount; m++)
                    {
                        // x runs from -1 to 1 across the transition of width Alpha; below it the
                        // gain is 1, above it 0, and the half sine gives 0.5 at x = 0.
                        double x = ((m * binScale) - 1.0) / this.m_Alpha;
                        coef[m * 2] = (x < -1.0) ? 1.0 : ((x > 1.0) ? 0.0 : (0.5 * (1.0 - Math.Sin((Math.PI / 2 * x)))));
                    }
                    break;

                case Filter.FilterShapes.Nyquist:
                case Filter.FilterShapes.RootNyquist:
                    for (int m = 0; m <= tapCount; m++)
                    {
                        double x = ((m * binScale) - 1.0) / this.m_Alpha;
                        if (x < -1.0)
                        {
                            coef[m * 2] = 1.0;
                        }
                        else if (x > 1.0)
                        {
                            coef[m * 2] = 0.0;
                        }
                        else
                        {
                            // Starts from 1 - x and subtracts four weighted sine terms, then
                            // halves; the sines vanish at x = -1, 0 and 1, giving gains of 1, 0.5
                            // and 0.
                            double response = 1.0 - x;
                            for (int i = 1; i < 5; i++)
                            {
                                response -= (weights[i] * Math.Sin(((i * Math.PI) * x))) / (i * Math.PI);
                            }
                            coef[m * 2] = response / 2.0;
                        }
                    }
                    break;

                case Filter.FilterShapes.Gaussian:
                    for (int m = 0; m <= tapCount; m++)
                    {
                        double x = m * binScale;
                        // The gain is 2^(-x²/2): 1 at DC and 1/√2 at x = 1, the Bandwidth edge.
                        coef[m * 2] = Math.Exp(-(x * x * Math.Log(Math.Sqrt(2.0))));
                    }
                    break;
            }
            // Root shapes take the square root of the gain, so the squared response equals the
            // plain shape; exact 0 and 1 are skipped because their roots are unchanged.
            if (((this.m_Shape == Filter.FilterShapes.RootCosine) || (this.m_Shape == Filter.FilterShapes.RootNyquist)))
            {
                for (int m = 0; m <= tapCount; m++)
                {
                    int index = m * 2;
                    if ((coef[index] != 0.0) && (coef[index] != 1.0))
                    {
                        coef[index] = Math.Sqrt(coef[index]);
                    }
                }
            }
            // Delay is clamped to the range 0 to m_TapCount - 1 using the configured tap count,
            // not the grid size, and the clamped value is stored back.
            if (this.m_Delay < 0.0)
            {
                this.m_Delay = 0.0;
            }
            if (this.m_Delay >= this.m_TapCount)
            {
                this.m_Delay = this.m_TapCount - 1;
            }
            DspLib.Dsp.ApplyPhaseRamp(coef, tapCount, this.m_Delay);
            // sign is (-1)^d for the rounded delay d, e.g. d = 3 gives 1 - 2*1 = -1; it flips the
            // top bin's real value, matching the phase of d·π at that bin.
            int sign = 1 - (2 * (((int)Math.Round(this.m_Delay)) & 1));
            coef[tapCount * 2] *= sign;
        }

        public void GetFreqCoef(double[] coef, int size)
        {
            this.GenerateFilter(coef, size);
            // Bin size+i receives the conjugate of bin size-i; with size 4 and i = 1, bin 3 is
            // copied into bin 5. coef must hold 4*size doubles.
            if (this.m_Mode == Filter.FilterModes.Complex)
            {
                for (int i = 1; i < size; i++)
                {
                    int index = 2 * (size - i);
                    int mirror = 2 * (size + i);
                    // The post-increments move both indices from the real slot to the imaginary
                    // slot, so the next line negates the imaginary part.
                    coef[mirror++] = coef[index++];
                    coef[mirror] = -coef[index];
                }
            }
        }

        public void GetTimeCoef(double[] coef)
        {
            // The grid is sized from the tap count rounded by Filter.RoundUpToPower2; if that
            // returns 128, coef2 needs 2*129 = 258 doubles.
            int tapCount = Filter.RoundUpToPower2(this.m_TapCount);
            int length = 2 * (tapCount + 1);
            // A scratch array is used in complex mode because spreading coef2[i] into coef[2i] in
            // place would overwrite samples that have not yet been read.
            double[] coef2 = ((coef.Length < length) || (this.m_Mode == Filter.FilterModes.Complex)) ? new double[length] : coef;
            this.GenerateFilter(coef2, tapCount);
            // Puts the top bin's real value into index 1, the unused imaginary slot of DC, before
            // the inverse real FFT; this is the reverse of the unpacking in
            // CustomFilterSpec.GetFreqCoef.
            coef2[1] = coef2[tapCount * 2];
            DspLib.Dsp.FftReal(coef2, tapCount * 2, -1);
            // The inverse output is scaled by 1/tapCount, and only the first m_TapCount samples
            // are kept.
            double scale = 1.0 / tapCount;
            if (this.m_Mode == Filter.FilterModes.Real)
            {
                for (int i = 0; i < this.m_TapCount; i++)
                {
                    coef[i] = coef2[i] * scale;
                }
            }
            else
            {
                for (int i = 0; i < this.m_TapCount; i++)
                {
                    int index = i * 2;
                    coef[index] = coef2[i] * scale;
                    coef[index + 1] = 0.0;
                }
            }
            // Everything past the taps is zeroed, just as in CustomFilterSpec.GetTimeCoef.
            int valuesPerTap = (this.m_Mode == Filter.FilterModes.Real) ? 1 : 2;
            int offset = this.m_TapCount * valuesPerTap;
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
                // Math.Round rounds halves to even by default, so 2.5 is stored as 2.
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
