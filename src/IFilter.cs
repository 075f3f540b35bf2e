/*
 * Exposes a channel filter's change flag, delay, tap count, peak coefficient and mode, together
 * with its taps and responses. GetTaps returns either one coefficient array or four (h11, h12,
 * h21, h22). GetResponseA and GetResponseB give the response at a requested frequency resolution
 * as one double array, as separate real and imaginary arrays, or as Complex values. Because the
 * arrays are passed by ref, an implementation may replace them.
 */
using Agilent.CommonBaseband.DspLib;

namespace Agilent.CommonBaseband.HWControl
{
	/// <summary>
	/// Channel filter interface
	/// </summary>
	public interface IFilter
	{
		bool Changed { get; set; }
		double Delay { get; }
		int TapCount { get; }
		double PeakCoef { get; }
		FilterBase.Modes Mode { get;}

		void GetTaps(ref double[] coef);
		void GetTaps(ref double[] h11, ref double[] h12, ref double[] h21, ref double[] h22);
		void GetResponseA(ref double[] resp, int freqResolution);
		void GetResponseA(ref double[] re, ref double[] im, int freqResolution);
		void GetResponseA(ref Complex[] resp, int freqResolution);
		void GetResponseB(ref double[] resp, int freqResolution);
		void GetResponseB(ref double[] re, ref double[] im, int freqResolution);
		void GetResponseB(ref Complex[] resp, int freqResolution);
	}
}
