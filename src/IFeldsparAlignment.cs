using Agilent.CommonBaseband.DspLib;

namespace Agilent.CommonBaseband.HWControl
{
	/// <summary>
	/// Interface that a Feldspar Alignment class should support.
	/// </summary>
    public interface IFeldsparAlignment
    {
        /// <summary>
        /// The WbAif255Calibration override requires aCoef and bCoef to hold exactly 2 * nFeldTaps
        /// elements, and it fills both.
        /// </summary>
        void GetFilterCoefficients(Complex[] aCoef, Complex[] bCoef, out int delay, 
            int nFeldTaps, CalFilterOutput filterOutput);

        bool CorrectionEnabled { get; set; }
        double DCOffsetI { get; set; }
        double DCOffsetQ { get; set; }
        CalApplyMask NeedApply { get; set; }
    }
}	// interface IFeldsparAlignment
