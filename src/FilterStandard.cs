/*
 * Builds a symmetric FIR impulse response from one of several standard spectral shapes. Every
 * setter only marks the filter as needing synthesis, and the PeakError getter runs Synthesize when
 * that flag is set. Synthesize samples the chosen shape on a half spectrum of (m_freqResolution >>
 * 1) + 1 points and assigns per-bin weights. It then fits taps either by the Remez2 equal-ripple
 * routine or by inverse FFT followed by truncation. The taps are then scaled, and optionally
 * modulated to CenterFreq, before base.Synthesize is called.
 */
using System;
using Agilent.CommonBaseband.DspLib;

namespace Agilent.CommonBaseband.HWControl
{
	/// <summary>
	/// Summary description for FilterStandard.
	/// </summary>
	public class FilterStandard : FilterBase
	{
		FilterSymmetric.SynthesisModes m_synthesisMode = FilterSymmetric.SynthesisModes.EqualRipple;
		double m_peakError;
		int m_freqResolution = 2048;


		public int FreqResolution
		{
			get { return m_freqResolution; }
			set
			{
				// The requested value is halved before MinFreqResolution is applied. Synthesize
				// later uses half of the stored value as the bin count of the spectrum.
				m_freqResolution = MinFreqResolution(value >> 1);
				m_synthesisNeeded = true;
			}
		}

		public double PeakError
		{
			get
			{
				if(m_synthesisNeeded) Synthesize();
				return m_peakError;
			}
		}

		public FilterSymmetric.SynthesisModes SynthesisMode
		{
			get { return m_synthesisMode; }
			set 
			{
				m_synthesisMode = value;
				m_synthesisNeeded = true;
			}
		}

		public enum FilterShapes {RaisedCosine, RootCosine, ShortNyquist, RootShortNyquist, Gaussian}

		FilterShapes m_shape = FilterShapes.ShortNyquist;

		public FilterShapes Shape
		{
			get { return m_shape; }
			set 
			{
				m_shape = value;
				m_synthesisNeeded = true;
			}
		}

		private double m_centerFreq = 0;
		/// <summary>
		/// If 0, create a real filter.  Otherwise create a complex filter
		/// with center of passband at given frequency.  Frequencies are
		/// normalized to range 0 to 0.5 where 1.0 is the sampling frequency.
		/// </summary>
		public double CenterFreq
		{
			get { return m_centerFreq; }
			set
			{
				m_centerFreq = value;
				m_synthesisNeeded = true; 
			}
		}

		private double m_alpha = 0.1111;

		public double Alpha
		{
			get 
			{
				return m_alpha;
			}
			set
			{
				m_alpha = value;
				m_synthesisNeeded = true; 
			}
		}

		private double m_bw = 0.9;

		public double Bw
		{
			get 
			{
				return m_bw;
			}
			set
			{
				m_bw = value;
				m_synthesisNeeded = true; 
			}
		}

		private double m_stopWeight = 1;

		public double StopWeight
		{
			get 
			{
				return m_stopWeight;
			}
			set
			{
				m_stopWeight = value;
				m_synthesisNeeded = true; 
			}
		}

		private double m_centerWeight = 1000;

		public double CenterWeight
		{
			get 
			{
				return m_centerWeight;
			}
			set
			{
				m_centerWeight = value;
				m_synthesisNeeded = true; 
			}
		}

		private double m_scale = 1;

		public double Scale
		{
			get 
			{
				return m_scale;
			}
			set
			{
				m_scale = value;
				m_synthesisNeeded = true; 
			}
		}

		public FilterStandard(int tapCount)
		{
			m_tapCount = tapCount;
			m_h11 = new double[tapCount];
		}

		public override void Synthesize()
		{
			// Bw is a fraction of the half band, converted here to bins. With the defaults, 2048
			// >> 1 = 1024 bins, so the band edge is 0.9 * 1024 = 921.6, and the spectrum has 1025
			// points.
			double[] spec = FilterStdResponse(m_shape, m_bw * (m_freqResolution >> 1), m_alpha,
				(m_freqResolution >> 1) + 1);
			double[] weight = new double[spec.Length];
			// The DC bin gets CenterWeight, bins whose spec is exactly zero get StopWeight, and
			// all other bins get 1.
			weight[0] = m_centerWeight;
			for(int i = 1; i < spec.Length; i++) weight[i] = (spec[i] == 0) ? m_stopWeight : 1;

			double[] temp;
			Complex[] freqResult;

			if(m_synthesisMode == FilterSymmetric.SynthesisModes.EqualRipple)
			{
				// Remez2 returns degree + 1 half-response values, which are mirrored about index
				// degree. For 9 taps, degree is 4: temp[0..4] fills indices 4..8 and 4..0. For 8
				// taps, degree is 3, so indices 0..6 are filled and the last tap is zeroed below.
				int degree = ((m_tapCount + 1) >> 1) - 1;
				temp = new double[degree+1];
				double[] err = new double[spec.Length];
				Dsp.Remez2(spec, weight, m_freqResolution >> 1, temp, degree, ref m_peakError, err);
				m_h11[m_tapCount - 1] = 0;
				int pc = degree;
				int mc = degree;
				for(int i = 0; i <= degree; i++)
				{
					m_h11[pc] = m_h11[mc] = temp[i];
					pc++;   mc--;
				}
				m_delay = degree;
			}

			else // SynthesisModes.IFFT
			{
				// A delay left by the equal-ripple branch is kept if it lies inside the tap range;
				// otherwise the response is centred.
				if(m_delay <= 0 || m_delay >= m_tapCount)
					m_delay = 0.5 * (m_tapCount - 1);
				Complex[] freq = new Complex[spec.Length];
				// This linear phase term places the peak of the impulse response at m_delay.
				double ph = -2 * Math.PI * m_delay / m_freqResolution;
				Complex ctmp1 = 1.0;
				Complex ctmp = new Complex(Math.Cos(ph), Math.Sin(ph));
				for(int i = 0; i < spec.Length; i++)
				{
					freq[i] = spec[i] * ctmp1;
					ctmp1 *= ctmp;
				}
				freq[spec.Length - 1].im = 0;	// Ensure real time valued
				temp = Dsp.FftReal(freq);		// Output length is m_freqResolution
				double scale = 2.0/m_freqResolution;						// Scaling factor for fft/ifft pair
				for(int i = 0; i < m_tapCount; i++) temp[i] *= scale;
				// Taps beyond tapCount are cleared. The truncated response is transformed back to
				// the frequency domain, and its largest magnitude deviation from the target
				// becomes the peak error.
				Array.Clear(temp, m_tapCount, temp.Length - m_tapCount);	// Throw away extra coefficients
				freqResult = Dsp.FftReal(temp);
				m_peakError = 0;
				for(int i = 0; i < freqResult.Length; i++)
				{
					double err = (freq[i] - freqResult[i]).Mag();
					if(err > m_peakError) m_peakError = err;
				}
				for(int i = 0; i < m_tapCount; i++) m_h11[i] = temp[i];
			}

			// Scale is applied after the peak error is measured, so PeakError does not include it.
			for(int i = 0; i < m_tapCount; i++) m_h11[i] *= m_scale;

			// Complex modulation
			if(m_centerFreq == 0)	// Baseband
			{
				// A zero centre frequency gives a real filter, and the imaginary tap array is
				// dropped.
				m_mode = Modes.Real;
				m_h21 = null;
			}
			else
			{
				m_mode = Modes.Complex;
				if(m_h21 == null) m_h21 = new double[m_tapCount];
				// Each tap is multiplied by exp(j·2π·fc·(i − delay)), so the modulation phase is
				// zero at the delay tap.
				double arg = 2 * Math.PI * m_centerFreq;
				Complex expon = new Complex(Math.Cos(m_delay * arg), -Math.Sin(m_delay * arg));
				Complex expon1 = new Complex(Math.Cos(arg), Math.Sin(arg));
				for(int i = 0; i < m_tapCount; i++)
				{
					m_h21[i] = m_h11[i] * expon.im;
					m_h11[i] = m_h11[i] * expon.re;
					expon *= expon1;
				}
			}

			base.Synthesize();
		}

		/// <summary>
		/// Generates "standard" filter spectra, raised-cosine, root-cosine, 
		/// short-Nyquist, root-short-Nyquist, or Gaussian.
		/// </summary>
		static internal double[] FilterStdResponse(FilterShapes shape, double bw, 
			double alpha, int nfreq)
		{
			double[] coef = { 1.0,
								1.45875529058,
								0.543087184,
								0.08816718498,
								0.00390252806 };
			double[] spec = new double[nfreq];
			double w, arg;

			switch(shape)
			{
				case FilterShapes.RaisedCosine:
				case FilterShapes.RootCosine:
					for(int i = 0; i < nfreq; i++)
					{
						// The transition runs from bw(1 − alpha) to bw(1 + alpha), and the
						// response is 0.5 at i = bw. With bw = 921.6 and alpha = 0.1111, the
						// spectrum is 1 below about bin 819 and 0 above about bin 1024.
						arg = (i / bw - 1) / alpha;
						if(arg < -1)
							spec[i] = 1;
						else if(arg > 1)
							spec[i] = 0;
						else
							spec[i] = 0.5*(1 - Math.Sin(0.5 * Math.PI * arg));
					}
					break;
				case FilterShapes.ShortNyquist:
				case FilterShapes.RootShortNyquist:
					for(int i = 0; i < nfreq; i++)
					{
						arg = (i / bw - 1) / alpha;
						if(arg < -1)
							spec[i] = 1;
						else if(arg > 1)
							spec[i] = 0;
						else
						{
							w = 1 - arg;
							for(int j = 1; j < 5; j++)
								w -= coef[j] * Math.Sin(Math.PI * j * arg) / (Math.PI * j);
							spec[i] = 0.5 * w;
						}
					}
					break;
				case FilterShapes.Gaussian:
					// This choice of w gives exp(−0.5 ln 2) = 1/√2 at i = bw, which is the 3 dB
					// point.
					w = Math.Sqrt(0.5 * Math.Log(2.0)) / bw;
					for(int i = 0; i < nfreq; i++)
					{
						arg = i * w;
						spec[i] = Math.Exp(- arg * arg);
					}
					break;
			}
			// The root shapes take the square root of the full response computed above.
			if(shape == FilterShapes.RootCosine || shape == FilterShapes.RootShortNyquist)
				for(int i = 0; i < nfreq; i++)
					spec[i] = Math.Sqrt(spec[i]);
			return spec;
		}
	}
}
