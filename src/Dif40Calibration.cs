
/*
 * Sets calibration constants for a three-bandwidth IF path on inherited fields. The constructor
 * first selects the 10 MHz path through the Path property, then assigns settings that every path
 * shares. Setting Path later reloads only the path-specific constants and leaves the shared ones
 * as the constructor set them.
 */
namespace Agilent.CommonBaseband.HWControl
{
	/// <summary>
	/// Dif40Calibration
	/// -- sets calibration constants for Dif40
	/// </summary>
	public class Dif40Calibration : IFCalibration, IFeldsparAlignment 
	{
        /// <summary>
        /// Values 0, 1 and 2 select the paths whose flatBw the Path setter sets to 10, 25 and 40
        /// MHz.
        /// </summary>
        public enum Paths { BW10 = 0, BW25 = 1, BW40 = 2 };
        private Paths m_Path;

        public Dif40Calibration()
            : base()
        {
            // Goes through the setter, so the BW10 constants are loaded before the shared settings
            // below.
            Path = Paths.BW10;
            // common cal settings
            rlen = 435;
            tail = 50;
            pad = 23;
            rlen  = 870; 
            tail  = 100; 
            pad   = 46;
            N     = 12;
            N0    = -5;
            IfFreqShift = 10.0;
            trigSource = ReceiverChannel.TriggerSources.External;
            extTrigSel = ReceiverExternalTrigger.Trig1;
            packedAdcData = true;
            nyquistFlip = false;
            ties = new double[] { 0.60, 1.00 };
        }

        /// <summary>
        /// Path: select the BW path
        ///       loads path-specific cal constants 
        /// </summary>
        public Paths Path
        {
            get { return m_Path; }
            set
            {
                // In every branch fs is half of adcSampleRate, and AdjFreqShift is fs divided into
                // 1024 steps, e.g. 50e6 / 1024 = 48828.125 Hz here.
                if (value == Paths.BW10)
                {
                    shift = 0;
                    adcSampleRate    = 100e6;
                    stepLatency      = 2.5;
                    fs               = 50.0e6;
                    AdjFreqShift     = fs / 1024;
                    centerFrequency  = 22.5e6;
                    flatBw           = 10e6;
                    ncor             = 256;
                    alpha            = 0.666667;
                    alpha            = 0.25;
                    c_delay          = 192; 
                    filterPower      = 10.0; 
                    WinWidth          = 100;
                    WinCenter         = 600;
                }
                else if (value == Paths.BW25)
                {
                    shift = 0;
                    adcSampleRate = 100e6;
                    stepLatency = 1.0;
                    fs = 50.0e6;
                    AdjFreqShift = fs / 1024;
                    centerFrequency = 22.5e6;
                    flatBw = 25e6;
                    ncor = 256;
                    alpha = 0.3333333;
                    alpha = 0.20;
                    c_delay = 192;
                    filterPower = 10.0;
                    WinWidth = 100;
                    WinCenter = 300;
                }
                else // (value == Paths.BW40)
                {
                    // Any value other than BW10 or BW25 lands here, including an out-of-range
                    // cast; AdjFreqShift becomes 100e6 / 1024 = 97656.25 Hz.
                    shift = 18;
                    adcSampleRate = 200e6;
                    stepLatency = 2.0;
                    fs = 100.0e6;
                    AdjFreqShift = fs / 1024;
                    centerFrequency = 250e6;
                    flatBw = 40e6;
                    ncor = 205;
                    alpha = 0.42857;
                    alpha = 0.20;
                    c_delay = 128;
                    filterPower = 10.0;
                    WinWidth = 100;
                    WinCenter = 300;
                }
                // Stored last, so the getter reports the new path only once its constants are in
                // place.
                m_Path = value;
            }
        }
    }
}
