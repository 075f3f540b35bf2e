/*
 * Holds WB-DIF calibration settings that the constructor fills with fixed values. SetFlatBw
 * recomputes alpha and ncor from a new flat bandwidth under targetFilterLock and sets targetFilter
 * to null.
 */
using System;
using System.Xml.Serialization;
using Agilent.CommonBaseband.DspLib;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>
    /// Calibration class for the WB-DIF.
    /// </summary>
    public class WbdifCalibration : IFCalibration, IFeldsparAlignment
    {
        public WbdifCalibration()
        {
			shift = 0;
			WinWidth = 100;
			WinCenter = 300;
			stepLatency = 31;
			rlen = 870;
			tail = 100;
			pad = 46;
		    fs = 2e8;
			flatBw = 1.4e+8;
			alpha = 0.17647;
			c_delay = 128;
			filterPower = 10.0;
			ncor = 359;
			N = 13;
			N0 = -3;
			IfFreqShift = 40.0;
			AdjFreqShift = fs / 1024;
		    centerFrequency = (1.5) * fs;
			adcSampleRate = 400e6;
			trigSource = ReceiverChannel.TriggerSources.StepCal;
			extTrigSel = ReceiverExternalTrigger.IntSweep;
			packedAdcData = true;
			nyquistFlip = true;
            ties = new double[] {0.6, 0.75, 0.9, 1.0};
        }

        public void SetFlatBw(double newFlatBw)
        {
            lock (targetFilterLock)
            {
                flatBw = newFlatBw;
                // With fs 2e8 and flatBw 1.4e8: wincut = 0.5 - 0.3/4 = 0.425, alpha = 0.075/0.425
                // ≈ 0.17647, and ncor = ceil(358.4) = 359. These match the constructor's values.
                double wincut = 0.5 - (1.0 - (flatBw / fs)) / 4;
                alpha = (0.5 - wincut) / wincut;
                ncor = (int)Math.Ceiling((flatBw * 1024) / (fs * 2));
                targetFilter = null;
            }
        }

        public double GetFlatBw()
        {
            return flatBw;
        }
    }
}	// class WbdifCalibration
