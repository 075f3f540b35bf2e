/*
 * Holds caller-supplied filter taps and hands them out either unchanged as time coefficients or,
 * after zero-padding and an FFT, as frequency coefficients. Mode decides whether each tap is one
 * real double or an interleaved real and imaginary pair. Coef, TapCount and Mode are plain stored
 * values, so they must agree before either getter is called.
 */
namespace Agilent.CommonBaseband.HWControl
{
    using Agilent.CommonBaseband.DspLib;
    using System;

    public class CustomFilterSpec : IFilterSpec
    {
        private double[] m_Coef;
        private double m_Delay;
        private Filter.FilterModes m_Mode;
        private int m_TapCount;

        public void GetFreqCoef(double[] coef, int size)
        {
            if (this.m_Mode == Filter.FilterModes.Real)
            {
                // The real FFT runs over 2*size points; coef[1] is moved to coef[2*size] and
                // replaced by zero, giving size+1 interleaved bins, e.g. size 4 needs 10 doubles.
                int offset = (size * 2) + 2;
                Array.Copy(this.m_Coef, coef, this.m_TapCount);
                Array.Clear(coef, this.m_TapCount, offset - this.m_TapCount);
                DspLib.Dsp.FftReal(coef, size * 2, 1);
                coef[size * 2] = coef[1];
                coef[(size * 2) + 1] = 0.0;
                coef[1] = 0.0;
            }
            else if (this.m_Mode == Filter.FilterModes.Complex)
            {
                Array.Copy(this.m_Coef, coef, this.m_TapCount * 2);
                // Zero-fills up to 4*size doubles, which is 2*size complex points, before the
                // 2*size-point complex FFT; coef must hold at least that many.
                Array.Clear(coef, this.m_TapCount * 2, (size * 4) - (this.m_TapCount * 2));
                DspLib.Dsp.fft(coef, size * 2, 1);
            }
        }

        public void GetTimeCoef(double[] coef)
        {
            int valuesPerTap = (this.m_Mode == Filter.FilterModes.Real) ? 1 : 2;
            int length = this.m_TapCount * valuesPerTap;
            Array.Copy(this.m_Coef, coef, length);
            // Space past the taps is zeroed; coef shorter than length makes Array.Copy throw.
            int count = coef.Length - length;
            if (count > 0)
            {
                Array.Clear(coef, length, count);
            }
        }

        public double[] Coef
        {
            get
            {
                return this.m_Coef;
            }
            set
            {
                this.m_Coef = value;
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
                this.m_Delay = value;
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
