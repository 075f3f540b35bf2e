using System;
using Agilent.CommonBaseband.DspLib;

namespace Agilent.CommonBaseband.HWControl
{
	public class FilterSymmetric : FilterBase
	{
		/// <summary>
		/// Method of conversion of frequency spec into time domain impulse
		/// response.
		/// </summary>
		public enum SynthesisModes {IFFT, EqualRipple}
		private SynthesisModes m_synthesisMode = SynthesisModes.IFFT;
		private int m_freqResolution;
		private double m_peakError;
		private double[] m_spec;
		private double[] m_weight;
		private double m_centerFreq;

		public int FreqResolution {get{return m_freqResolution;}}
		public SynthesisModes SynthesisMode
		{
			get { return m_synthesisMode; }
			set
			{
				m_synthesisMode = value;
				m_synthesisNeeded = true;
			}
		}

		public double PeakError
		{
			get
			{
				// Reading this property runs a pending synthesis first.
				if(m_synthesisNeeded) Synthesize();
				return m_peakError;
			}
		}

		public double CenterFreq
		{
			get { return m_centerFreq; }
			set 
			{
				m_centerFreq = value;
				m_mode = (m_centerFreq == 0) ? Modes.Real : Modes.Complex;
				m_synthesisNeeded = true;
			}
		}

		/// <summary>
		/// Create a new SymmetricFilter object
		/// </summary>
		public FilterSymmetric(int tapCount, int freqResolution)
		{
			m_tapCount = tapCount;
	
			m_freqResolution = MinFreqResolution(freqResolution >> 1);
			m_mode = Modes.Real;  // Set for Synthesize
			m_centerFreq = 0.0;
			m_h11 = new double[tapCount];
			// This covers 0 to Fs/2 inclusive. For example, a resolution of 1024 gives 513 bins.
			m_spec = new double[(m_freqResolution >> 1) + 1];
			m_weight = new double[m_spec.Length];	// Initialize frequency weights = 1
			for(int i = 0; i < m_spec.Length; i++) m_weight[i] = 1;
		}
		public override void Synthesize()
		{
			double[] A;

			if(m_synthesisMode == SynthesisModes.EqualRipple)
			{
				int degree = ((m_tapCount + 1) >> 1) - 1;
				A = new double[degree + 1];
				double[] err = new double[m_spec.Length];
				Dsp.Remez2(m_spec, m_weight, m_freqResolution >> 1, A, degree, ref m_peakError, err);
				// When tapCount is even, the loop never writes the last tap. For example, 8 taps
				// give degree 3, which fills indices 0 to 6.
				m_h11[m_tapCount - 1] = 0;
				int pc = degree;
				int mc = degree;
				for(int j = 0; j <= degree; j++)
				{
					m_h11[pc] = m_h11[mc] = A[j];
					pc++;   mc--;
				}
				m_delay = degree;
			}

			else // SynthesisModes.IFFT
			{
				// An out-of-range delay falls back to the center of the taps.
				if(m_delay <= 0 || m_delay >= m_tapCount)
					m_delay = 0.5 * (m_tapCount - 1);
				Complex[] freq = new Complex[m_spec.Length];
				// The linear phase shifts the impulse response so that it peaks at m_delay.
				double ph = -2 * Math.PI * m_delay / m_freqResolution;
				Complex ctmp1 = 1.0;
				Complex ctmp = new Complex(Math.Cos(ph), Math.Sin(ph));
				for(int i = 0; i < m_spec.Length; i++)
				{
					freq[i] = m_spec[i] * ctmp1;
					ctmp1 *= ctmp;
				}
				freq[m_spec.Length - 1].im = 0;	// Ensure real time valued
				A = Dsp.FftReal(freq);			// Output length is m_freqResolution
				double scale = 2.0/m_freqResolution;						// Scaling factor for fft/ifft pair
				for(int i = 0; i < m_tapCount; i++) A[i] *= scale;
				// This requires tapCount to be no greater than the FFT length, or the count passed
				// here goes negative.
				Array.Clear(A, m_tapCount, A.Length - m_tapCount);	// Throw away extra coefficients
				Complex[] freqResult = Dsp.FftReal(A);
				m_peakError = 0;
				// Peak error is measured between the phased spec and the response of the truncated
				// taps.
				for(int i = 0; i < freqResult.Length; i++)
				{
					double err = (freq[i] - freqResult[i]).Mag();
					if(err > m_peakError) m_peakError = err;
				}
				for(int i = 0; i < m_tapCount; i++) m_h11[i] = A[i];
			}

			// Complex modulation
			if(m_centerFreq == 0)	// Baseband
			{
				m_mode = Modes.Real;
				m_h21 = null;
			}
			else
			{
				m_mode = Modes.Complex;
				if(m_h21 == null) m_h21 = new double[m_tapCount];
				double arg = 2 * Math.PI * m_centerFreq;
				// The phase starts at -delay*arg. Tap i then gets (i - delay)*arg, which is zero
				// at the center.
				Complex expon = new Complex(Math.Cos(m_delay * arg), -Math.Sin(m_delay * arg));
				Complex expon1 = new Complex(Math.Cos(arg), Math.Sin(arg));
				for(int i = 0; i < m_tapCount; i++)
				{
					m_h21[i] = m_h11[i] * expon.im;
					m_h11[i] = m_h11[i] * expon.re;
					expon *= expon1;
				}
			}
			m_synthesisNeeded = false;
			m_changed = true;
		}

		/// <summary>
		/// Specifies a user-supplied frequency-domain spec.  The filter
		/// will have symmetric time domain coefficients and the given response.
		/// </summary>
		/// <param name="spec">Desired frequency domain response, from 0 to Fs/2 inclusive,
		/// which has freqResolution/2 + 1 entries.</param>
		public void SetFreqSpec(double[] spec)
		{
			for(int i = 0; i < m_spec.Length; i++)
				m_spec[i] = spec[i];
			m_synthesisNeeded = true;
		}

		/// <summary>
		/// Specify the weights to be used by Remez algorithm.
		/// </summary>
		public void SetWeight(double[] weight)
		{
			for(int i = 0; i < m_weight.Length; i++)
				m_weight[i] = weight[i];
			m_synthesisNeeded = true;
		}
	}
}
