using System;
using Agilent.CommonBaseband.DspLib;

namespace Agilent.CommonBaseband.HWControl
{
	/// <summary>
	/// Summary description for FilterChirp.
	/// </summary>
	public class FilterChirp : FilterBase
	{
		private DateTime m_synthesizeTime;

		public enum RbwShape
		{
			Gaussian = 4, 
			FlatTop = 5
		}

		RbwShape m_shape = RbwShape.Gaussian;
		
		public RbwShape Shape
		{
			get { return m_shape; }
			set 
			{
				m_shape = value;
				m_synthesisNeeded = true;
			}
		}

		/// <summary>
		/// For example, 100 Gaussian taps give 2.2469 / 100 = 0.02247.
		/// </summary>
		public double Wb  // BW = Wb / tapCount
		{
			get { return (m_shape == RbwShape.FlatTop) ? 3.9111788817913444 : 2.2469376248225035; }
		}

		private double m_kf = 1;

		/// <summary>
		/// Proportional to frequency slew per sample, Range -1 to 1
		/// </summary>
		public double Kf
		{
			get 
			{
				return m_kf;
			}
			set
			{
				m_kf = value;
				if(m_kf < -1) m_kf = -1;
				if(m_kf > 1) m_kf = 1;
				m_synthesisNeeded = true; 
			}
		}

		private double m_kt = 1;

		/// <summary>
		/// Hold time parameter, between 0 and 1 Inclusive.
		/// </summary>
		public double Kt
		{
			get 
			{
				return m_kt;
			}
			set
			{
				// Negative values act as their magnitude. For example, -0.3 becomes 0.3.
				m_kt = Math.Abs(value);
				if(m_kt > 1) m_kt = 1;
				m_synthesisNeeded = true; 
			}
		}

		private double m_scale = 1;

		/// <summary>
		/// Scale of impulse response.  Scale == 1 results in output gain of 0 dB.
		/// </summary>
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

		/// <summary>
		/// Time of the last synthesis of the impulse response.
		/// </summary>
		public DateTime SynthesizeTime
		{
			get { return m_synthesizeTime; }
		}

		/// <summary>
		/// Create a new ChirpFilter.
		/// </summary>
		/// <param name="tapCount"></param>
		public FilterChirp(int tapCount)
		{
			m_mode = Modes.Complex;
			m_tapCount = tapCount;
			m_h11 = new double[tapCount];
			m_h21 = new double[tapCount];
			// This is the center of the taps. For example, 9 taps give 4 and 8 taps give 3.5.
			m_delay = 0.5 * (m_tapCount - 1);
		}

		/// <summary>
		/// Calculate impulse response. -38 dBc per octave Dirac correction.
		/// </summary>
		public override void Synthesize()
		{
			int[] temp = { 5320895, -1722521, 974610, -637168, 439969, -309716, 218263, -152273,
							104342, -69775, 45271, -28328, 16984, -9679, 5190, -2581, 1166, -462, 151, -34};
			// Fills m_h11 in place. The loop below reads each m_h11[i] before overwriting it. The
			// enum value is passed as the window type.
			Dsp.Window(m_h11, m_tapCount, (int)m_shape, 0, m_scale, m_tapCount * m_kt, m_delay);

			int i = 0;
			int j = m_tapCount - 1;
			// Only the first half is computed and mirrored into j. For odd tapCount, e.g. 9,
			// m_delay is 4 and the center tap keeps its window value.
			while(i < m_delay)
			{
				double w = 0;
				// Calculate frequency slew as a ratio based on center t being at origin
				double f = (m_kf * (m_delay - i)) / (m_kt * m_tapCount);
				// The correction applies only above |f| 0.4 and on nonzero taps. 8388608 is 2^23,
				// the fixed-point scale of the temp table.
				if(Math.Abs(f) > 0.4 && m_h11[i] != 0)
				{
					for(int k = 0; k < temp.Length; k++)
						w += temp[k] * Math.Cos(2 * Math.PI * (k + 0.5) * f);
					w = m_h11[i]/(0.5 + w/8388608.0);
				}
				else if(m_h11[i] != 0)
					w = m_h11[i];
				double arg = Math.PI * (m_delay - i) * f;		// Chirp phase increment
				m_h21[j] = m_h21[i] = w * Math.Sin(arg);
				m_h11[j] = m_h11[i] = w * Math.Cos(arg);
				i++;
				j--;
			}
			m_synthesizeTime = DateTime.Now;
			base.Synthesize();
		}
	}

	/// <summary>
	/// Summary description for FilterChirpKey.
	/// </summary>
	public class FilterChirpKey
	{
		private FilterChirp m_Filter;

		public FilterChirp Filter 
		{
			get
			{
				return m_Filter;
			}
		}

		public FilterChirpKey(FilterChirp filter)
		{
			m_Filter = filter;
		}

		/// <summary>
		/// Simple, casually designed hashcode that
		/// seems to work in real tests.
		/// </summary>
		/// <returns>An integer</returns>
		public override int GetHashCode()
		{
			return ((int) 0 )
				^ m_Filter.Kf.GetHashCode()
				^ m_Filter.Kt.GetHashCode()
				^ m_Filter.Scale.GetHashCode()
				^ m_Filter.TapCount
				^ (int) (m_Filter.Shape);
		}

		/// <summary>
		/// Equality comparison for FilterChirpKey objects.  Obviously this performs
		/// field by field comparisons which is most of the reason for the hash
		/// method/data.
		/// </summary>
		/// <param name="obj">Object to compare for equality with</param>
		/// <returns>True or False</returns>
		public override bool Equals(object obj)
		{
			if(obj == null)
				return false;

			// Any object other than a FilterChirpKey throws InvalidCastException here.
			FilterChirpKey c = (FilterChirpKey) obj;

			return ( (1) 
				& ((m_Filter.Shape == c.m_Filter.Shape) ? 1 : 0)
				& ((m_Filter.Kf == c.m_Filter.Kf) ? 1 : 0 )
				& ((m_Filter.Kt == c.m_Filter.Kt) ? 1 : 0 )
				& ((m_Filter.Scale == c.m_Filter.Scale) ? 1 : 0 )
				& ((m_Filter.TapCount == c.m_Filter.TapCount) ? 1 : 0) ) != 0 ? true : false;
		}
	}

}
