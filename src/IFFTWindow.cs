namespace Agilent.CommonBaseband.HWControl
{
	/// <summary>
	/// Interface to an FFT window object
	/// </summary>
	public interface IFFTWindow
	{
        int ScaleFactor { get; }
        int LinearScaleFactor { get; }
		int[] Taps { get;}
		int[] Lengths { get;}
		/// <summary>
		/// CurrentLength is the only settable member; all other values are read-only through this
		/// interface.
		/// </summary>
		int CurrentLength { get; set; }
		double RBWRatio { get;}
		int WindowShiftFactor { get; } //indicates how many bit shifts need to be done to remove log scaling of the bit shifting
	}
}
