namespace Agilent.CommonBaseband.HWControl
{
	/// <summary>
	/// Interface to EMC FFT Window
	/// </summary>
	public interface IEmcFftWindow
	{
		int[] Taps { get;}
		double Gain { get; }
		double WindowArea { get; }
        /// <summary>
        /// NeedsApply is the only settable member; the window data is read-only here.
        /// </summary>
        bool NeedsApply { get; set; }
	}
}
