using System;
using Agilent.CommonBaseband.DspLib;

namespace Agilent.CommonBaseband.HWControl
{
	/// <summary>
	/// Methods and data associated with settling time domain DPIQ filters
	/// </summary>
	public class FilterTime : FilterBase
	{
		/// <summary>
		/// Create a new empty filter in the time domain.
		/// h11: all data value are zero except at delay.
		/// h12: allocated to tapCount, but present only if mode is DualReal or General.
		/// h21: allocated to tapCount, but present only if mode is Complex or General.
		/// h22: allocated to tapCount, but present only if mode is General.
		/// </summary>
		/// <param name="mode">Mode for filter resulting from this filter</param>
		/// <param name="tapCount">The number of taps in the filter</param>
		/// <param name="delay">The filter's group delay</param>
		/// <param name="scale">The height of the DC component = scale*h11 at t = delay</param>
		public FilterTime(Modes mode, int tapCount, int delay, double scale)
		{
			// delay must satisfy 0 <= delay < tapCount, or the store below throws. In DualReal and
			// General modes h22 gets the same impulse as h11.
			m_tapCount = tapCount;
			m_delay = delay;
			m_mode = mode;
			m_h11 = new double[tapCount];
			m_h11[delay] = scale;
			if(mode == Modes.DualReal || mode == Modes.General)
			{
				m_h22 = new double[tapCount];
				m_h22[delay] = scale;
			}
			if(mode == Modes.Complex || mode == Modes.General) m_h21 = new double[tapCount];
			if(mode == Modes.General) m_h12 = new double[tapCount];
		}

		/// <summary>
		/// Create a new filter in the time domain from another.
		/// </summary>
		/// <param name="mode">Mode for filter resulting from this filter, could be the same as that of Filter</param>
		/// <param name="tapCount">The number of taps in the filter, could be different from that of Filter</param>
		/// <param name="delayShift">The amount of delay (-ve to scale down frequency, ...) to shift between new and old filter currently this
		/// is limited to multiples of the sample time of the old filter and is rounded downwards to the nearest sample.</param>
		/// <param name="scale">Scale factor of DC component</param>
		/// <param name="filter">The known filter.</param>
		public FilterTime(Modes mode, int tapCount, int delayShift, double scale, IFilter filter)
		{
			// All four arrays are allocated whatever the mode.
			m_mode = mode;
			m_tapCount = tapCount;
			m_delay = delayShift + filter.Delay;
			m_h11 = new double[tapCount];
			m_h12 = new double[tapCount];
			m_h21 = new double[tapCount];
			m_h22 = new double[tapCount];

			//Simply copy the old taps
			int j = delayShift < 0 ? 0 : delayShift;
			// New tap j takes old tap j - delayShift. With delayShift 3, old taps land from tap 3
			// on; with -2, the first two old taps are dropped. Copying stops at the end of either
			// filter, and the rest stays zero.
			int jj = j - delayShift;
			double[] q11 = new double[filter.TapCount], q12 = new double[filter.TapCount], q21 = new double[filter.TapCount], q22 = new double[filter.TapCount];
			filter.GetTaps(ref q11, ref q12, ref q21, ref q22);
			for(; j < tapCount && jj < filter.TapCount; j++, jj++)
			{
				m_h11[j] = q11[jj];
				m_h12[j] = q12[jj];
				m_h21[j] = q21[jj];
				m_h22[j] = q22[jj];
			}
		}

		/// <summary>
		/// Create a general filter directly in the time domain from the argument Matrix2x2.
		/// </summary>
		public FilterTime(Matrix2x2[] taps, double delay)
		{
			m_mode = Modes.General;
			m_tapCount = taps.Length;
			m_delay = delay;
			m_h11 = new double[m_tapCount];
			m_h12 = new double[m_tapCount];
			m_h21 = new double[m_tapCount];
			m_h22 = new double[m_tapCount];
			for(int j = 0;j<m_tapCount;j++)
			{
				m_h11[j] = taps[j].h11;
				m_h12[j] = taps[j].h12;
				m_h21[j] = taps[j].h21;
				m_h22[j] = taps[j].h22;
			}
		}

		/// <summary>
		/// Create a complex filter directly in the time domain from the argument taps.
		/// </summary>
		public FilterTime(Complex[] taps, double delay)
		{
			m_mode = Modes.Complex;
			m_tapCount = taps.Length;
			m_delay = delay;
			m_h11 = new double[m_tapCount];
			m_h21 = new double[m_tapCount];
			for(int j = 0;j<m_tapCount;j++)
			{
				m_h11[j] = taps[j].re;
				m_h21[j] = taps[j].im;
			}
		}

		/// <summary>
		/// Create a general, lower or upper sideband complex low pass filter directly in the time domain from the argument taps.
		/// In double sideband, in general, tapCount = 2*taps.Length-1
		/// In single sideband  lower or upper, in general, tapCount = taps.Length
		/// </summary>
		/// <param name="taps">in Complex FIR filter tap values</param>
		/// <param name="delay">filter delay</param>
		public FilterTime(Complex[] taps, double delay, bool lowerSideband)
		{
			m_mode = Modes.General;
			// Input taps are taken in pairs, the even index into h12/h22 and the odd one into
			// h11/h21, so 7 or 8 inputs give 4 taps.
			m_tapCount = (taps.Length + 1) >> 1;
			m_delay = delay;
			m_h11 = new double[m_tapCount];
			m_h12 = new double[m_tapCount];
			m_h21 = new double[m_tapCount];
			m_h22 = new double[m_tapCount];
			// Gain is 2, with a sign per input tap of +,+,-,-,... for the upper sideband and
			// +,-,-,+,+,... for the lower.
			double amp = 2;
			int j, k;
			for(j = k = 0;j<m_tapCount-1;j++)
			{
				m_h12[j] = taps[k].im * amp;
				m_h22[j] = -taps[k++].re * amp;
				if(lowerSideband) amp *= -1;
				m_h11[j] = taps[k].re * amp;
				m_h21[j] = taps[k++].im * amp;
				if(!lowerSideband) amp *= -1;
			}
			m_h12[j] = taps[k].im * amp;
			m_h22[j] = -taps[k++].re * amp;
			if(lowerSideband) amp *= -1;
			// With an odd input count the last tap has no odd sample, and its h11 and h21 stay
			// zero.
			if(k < taps.Length)
			{
				m_h11[j] = taps[k].re * amp;
				m_h21[j] = taps[k].im * amp;
			}
		}

		/// <summary>
		/// Create an general, purely dual real filter directly from the argument impulse responses.
		/// </summary>
		/// <param name="Itaps">I channel response.</param>
		/// <param name="Qtaps">Q channel response.</param>
		/// <param name="delay">Filter delay</param>
		public FilterTime(double[] Itaps, double[] Qtaps, double delay)
		{
			m_mode = Modes.DualReal;
			// The shorter response is padded with zeros to the longer length.
			m_tapCount = Math.Max(Itaps.Length, Qtaps.Length);
			m_delay = delay;
			m_h11 = new double[m_tapCount];
			m_h22 = new double[m_tapCount];
			for(int j = 0;j<Itaps.Length;j++)
			{
				m_h11[j] = Itaps[j];
			}
			for(int j = 0;j<Qtaps.Length;j++)
			{
				m_h22[j] = Qtaps[j];
			}
		}

		/// <summary>
		/// Create a real filter directly in the time domain from the argument taps.
		/// </summary>
		/// <param name="taps">I channel response.</param>
		/// <param name="delay">Filter delay</param>
		public FilterTime(double[] taps, double delay)
		{
			m_mode = Modes.Real;
			m_tapCount = taps.Length;
			m_delay = delay;
			m_h11 = new double[m_tapCount];
			for(int j = 0;j<m_tapCount;j++)
			{
				m_h11[j] = taps[j];
			}
		}

		/// <summary>
		/// Creates a new filter by cascading the argument filters.
		/// </summary>
		/// <param name="filters">An array of the filters to be cascaded, in the order
		/// of j=0, 1, 2, ... and so on</param>
		public FilterTime(IFilter[] filters)
		{
			bool doComplex = false;
			bool doReal = false;
			// The cascade length is the sum of tap counts minus (count - 1); 5, 7 and 9 taps give
			// 19. An empty array fails at the first response lookup below.
			m_tapCount = 1 - filters.Length;
			m_delay = 0;
			for(int k = 0; k<filters.Length;k++)
			{
				// The mode set here is overwritten after the loop; only the two flags carry over.
				m_mode = filters[k].Mode;
				if(m_mode == Modes.General || m_mode == Modes.DualReal) doReal = true;
				if(m_mode == Modes.General || m_mode == Modes.Complex) doComplex = true;
				m_tapCount += filters[k].TapCount;
				m_delay += filters[k].Delay;
			}

			if(doReal && doComplex) m_mode = Modes.General;
			else if(doComplex) m_mode = Modes.Complex;
			else if(doReal) m_mode = Modes.DualReal;
			else m_mode = Modes.Real;
             

			// Must be at least m_tapCount, since that many points are read back after the inverse
			// transform.
			int freqResolution = MinFreqResolution(m_tapCount);

			//allocate storage
			m_h11 = new double[m_tapCount];

			if(doReal) // Do DualReal or General
			{
				Complex[] Gf = new Complex[freqResolution];
				Complex[] Gf11 = new Complex[freqResolution];
				Complex[] Gf12 = new Complex[freqResolution];
				Complex[] Gf21 = new Complex[freqResolution];
				Complex[] Gf22 = new Complex[freqResolution];
				Complex[] Htmp = new Complex[freqResolution];
				filters[filters.Length - 1].GetResponseA(ref Gf, freqResolution);
				filters[filters.Length - 1].GetResponseB(ref Gf22, freqResolution);
				// Responses are folded from the last filter to the first. j is the index of -i
				// modulo N, so the conjugate terms use the mirrored frequency.
				for(int k = filters.Length-2; k>=0; k--)
				{
					filters[k].GetResponseA(ref Gf11, freqResolution);
					filters[k].GetResponseB(ref Gf12, freqResolution);
					for(int i = 0, j = 0; i < freqResolution; i++, j--)
					{
						if(j<0) j += freqResolution;
						// The new A goes to Htmp because the B update below still needs the old A
						// in Gf.
						Htmp[i] = Gf[i]*Gf11[i] + Gf22[i]*Gf12[j].Conj();
					}
					for(int i = 0, j = 0; i < freqResolution; i++, j--)
					{
						if(j<0) j += freqResolution;
						Gf22[i] = Gf[i]*Gf12[i] + Gf22[i]*Gf11[j].Conj();
					}
					Array.Copy(Htmp, Gf, freqResolution);
				}
				Dsp.fft(Gf, freqResolution, -1);
				Dsp.fft(Gf22, freqResolution, -1);
                m_h22 = new double[m_tapCount];
				for(int i = 0; i < m_tapCount; i++) 
                {
                    // h11 and h22 are the real parts of (A+B)/N and (A-B)/N; h21 and h12 come from
                    // the imaginary parts of (B+A)/N and (B-A)/N.
                    m_h11[i] = ( Gf[i].re+Gf22[i].re)/freqResolution;
                    m_h22[i] = ( Gf[i].re-Gf22[i].re)/freqResolution;
                }
				//Direct scaling, the optimal scaling (by sqrt(freqResolution))
				//is done in the synthesis
				if(m_mode == Modes.General)
				{
                    m_h21 = new double[m_tapCount];
                    m_h12 = new double[m_tapCount];
					for(int i = 0; i < m_tapCount; i++)
					{
                        m_h21[i] = ( Gf22[i].im+Gf[i].im)/freqResolution;
                        m_h12[i] = ( Gf22[i].im-Gf[i].im)/freqResolution;
					}
				
				}
			}
			else
			{// do Complex mode only
				// Reached for Real and Complex modes, where the cascade is just the product of the
				// A responses.
				Complex[] Gf = new Complex[freqResolution];
				Complex[] Gf1 = new Complex[freqResolution];
				filters[filters.Length - 1].GetResponseA(ref Gf, freqResolution);
				for(int k = filters.Length-2; k>=0; k--)
				{
					filters[k].GetResponseA(ref Gf1, freqResolution);
					for(int i = 0; i<freqResolution;i++)
					{
						Gf[i] = Gf[i]*Gf1[i];
					}
				}
				Dsp.fft(Gf, freqResolution, -1);
				//Direct scaling, the optimal scaling (by sqrt(freqResolution))
				//is done in the synthesis
				for(int i = 0; i < m_tapCount; i++)
					m_h11[i] = Gf[i].re / freqResolution;
				// In Real mode h21 stays null and the imaginary part is discarded.
				if(m_mode == Modes.Complex)
				{
                    m_h21 = new double[m_tapCount];
					for(int i = 0; i < m_tapCount; i++)
						m_h21[i] = Gf[i].im / freqResolution;
				}
			}
		}

		/// <summary>
		/// Creates a dual-real filter from to two real filters
		/// </summary>
		public FilterTime(IFilter filterI, IFilter filterQ)
		{
			// Tap count and delay come from filterI only.
			m_tapCount = filterI.TapCount;
			m_mode = Modes.DualReal;
			m_delay = filterI.Delay;

			m_h11 = new double[m_tapCount];
			m_h22 = new double[m_tapCount];
			filterI.GetTaps(ref m_h11);
			filterQ.GetTaps(ref m_h22);
		}

		/// <summary>
		/// Specify values for impulse response h11, h12, h21, h22.
		/// Pass null for any vector not to be reset.
		/// </summary>
		public void SetTaps(double[] h11, double[] h12, double[] h21, double[] h22)
		{
			// h11 is always copied when given; the others only when this filter holds that array.
			// Each source needs at least m_tapCount entries.
			if(h11 != null) Array.Copy(h11, m_h11, m_tapCount);
			if(h12 != null && m_h12 != null) Array.Copy(h12, m_h12, m_tapCount);
			if(h21 != null && m_h21 != null) Array.Copy(h21, m_h21, m_tapCount);
			if(h22 != null && m_h22 != null) Array.Copy(h22, m_h22, m_tapCount);

			m_synthesisNeeded = true;
		}

		public void SetTaps(Complex[] Acoef)
		{
			for(int i = 0; i < m_tapCount; i++)
				m_h11[i] = Acoef[i].re;
			// Imaginary parts are kept only in Complex mode; a General filter keeps its h21.
			if(m_mode == Modes.Complex)
			{
				for(int i = 0; i < m_tapCount; i++)
					m_h21[i] = Acoef[i].im;
			}
			m_synthesisNeeded = true;
		}

		public void SetTaps(Matrix2x2[] coef)
		{
			for(int i = 0; i < m_tapCount; i++)
				m_h11[i] = coef[i].h11;
			if(m_h12 != null)
				for(int i = 0; i < m_tapCount; i++)
				m_h12[i] = coef[i].h12;
			if(m_h21 != null)
				for(int i = 0; i < m_tapCount; i++)
				m_h21[i] = coef[i].h21;
			if(m_h22 != null)
				for(int i = 0; i < m_tapCount; i++)
					m_h22[i] = coef[i].h22;
			m_synthesisNeeded = true;
		}
	}
}
