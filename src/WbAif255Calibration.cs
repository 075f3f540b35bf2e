/*
 * Sets up calibration and builds the correction filter for a variant with fs of 300e6, derived
 * from WbdifCalibration. The constructor lets the base constructor run first and then overwrites
 * the inherited fields with this variant's values. GetFilterCoefficients picks either the filter
 * held in m_filter, used when it exists and correction is enabled, or a symmetric filter built
 * from the default baseband taps. It places that filter in one of the two output arrays, zeroes
 * the other, and passes both through Dsp.fft. It then applies m_DelayAdjust: the whole-sample part
 * changes the returned delay, and the fractional part becomes a linear phase ramp across the bins.
 */
using System;
using System.Xml.Serialization;

using Agilent.CommonBaseband.DspLib;

namespace Agilent.CommonBaseband.HWControl
{
	/// <summary>
	/// Calibration class for the WB-DIF.
	/// </summary>
	public class WbAif255Calibration : WbdifCalibration
	{
		/// <summary>
		/// Runs after WbdifCalibration's constructor, so each field assigned here replaces the
		/// value the base constructor set.
		/// </summary>
		public WbAif255Calibration() : base()
		{
            filterPower = 3;
            fs = 300e6;
            flatBw = 2.55e+8;
            // Matches the formula in SetFlatBw for this fs and flatBw: wincut = 0.5 - (1 - 0.85)/4
            // = 0.4625, and alpha = 0.0375/0.4625 ≈ 0.0811.
            alpha = 0.081;
            ncor = 718;


            pad = 46;
            WinWidth = 100;
            WinCenter = 300;
            shift = 0;
            stepLatency = 31;
            rlen = 870;
            tail = 100;
            // Used as the center index of the default filter in GetFilterCoefficients, and as the
            // delay it reports when no stored filter is used.
            c_delay = 128;
            N = 13;
            N0 = -3;
            IfFreqShift = 40.0;
            // Must come after the fs assignment: 300e6/1024 = 292968.75. If placed before it, the
            // base fs of 2e8 would give 195312.5 instead.
            AdjFreqShift = ((double)fs / 1024);
            // Replaces the base value of 1.5 × fs (3e8 there) with 0.
            centerFrequency = 0;
            adcSampleRate = 300e6;
            trigSource = ReceiverChannel.TriggerSources.StepCal;
            extTrigSel = ReceiverExternalTrigger.IntSweep;
            packedAdcData = true;
            // Both flags are true here. As a result, GetFilterCoefficients sends the filter to
            // bCoef when m_ReverseFrequency is true and to aCoef when it is false.
            nyquistFlip = true;
            ties = new double[] { 0.6, 0.75, 0.9, 1.0 };

            // Instance field initializers run before base(), so
            // m_DefaultCalFilter_90_Percent_Flat_Baseband is already populated when this line
            // assigns it.
            DefaultCalFilter = m_DefaultCalFilter_90_Percent_Flat_Baseband;
        }

        /// <summary>
        /// Fills aCoef and bCoef, which must each have length 2 * nFeldTaps, with the transformed
        /// correction filter. The delay it returns is c_delay or m_delay, reduced by the whole part
        /// of m_DelayAdjust.
        /// </summary>
        public override void GetFilterCoefficients(Complex[] aCoef, Complex[] bCoef, out int delay,
            int nFeldTaps, CalFilterOutput filterOutput)
        {
            Complex[] filter;

            // Falls back to the default filter when no stored filter exists or correction is off.
            // In either branch, m_CurrentFilterType records which source was used.
            if (m_filter == null || !m_CorrectionEnabled)
            {
                // build a symmetric impulse response around the delay from the default filter
                filter = new Complex[2 * nFeldTaps];
                double[] defaultFilter = m_DefaultCalFilter_90_Percent_Flat_Baseband;
                delay = c_delay;
                for (int i = 0; i < 2 * nFeldTaps; i++)
                {
                    // Mirroring the index about delay makes the buffer symmetric. With delay 128,
                    // i = 128 takes defaultFilter[0], and both i = 126 and i = 130 take
                    // defaultFilter[2]. Indices past the end of defaultFilter give 0.
                    int index = Math.Abs(i - delay);
                    filter[i] = (Complex)(index < defaultFilter.Length ? defaultFilter[index] : 0.0);
                }
                m_CurrentFilterType = IFCalibration.CalibrationFilterType.Default;
            }
            else
            {
                // Uses the stored filter and delay unchanged. The filter's length may differ from
                // 2 * nFeldTaps, because the copy loops below stop at the shorter length and the
                // remainder is padded with zeros.
                filter = m_filter;
                delay = m_delay;
                m_CurrentFilterType = IFCalibration.CalibrationFilterType.IFCalibration;
            }

            // This check comes after the filter is chosen but before either output array is
            // written, so a length mismatch throws with aCoef and bCoef untouched.
            if (aCoef.Length != 2 * nFeldTaps || bCoef.Length != 2 * nFeldTaps)
                throw new Exception("Wrong length correction filter.");

            int n = 0;
            // True only for packed ADC data with m_ReverseFrequency equal to nyquistFlip. In that
            // case the filter goes into bCoef and aCoef is zeroed; otherwise the roles swap.
            if (packedAdcData && !(m_ReverseFrequency ^ nyquistFlip))
            {
                for (int i = 0; n < aCoef.Length && i < filter.Length; n++, i++)
                {
                    bCoef[n] = filter[i];
                    aCoef[n] = (Complex)0.0;
                }
            }
            else
            {
                for (int i = 0; n < aCoef.Length && i < filter.Length; n++, i++)
                {
                    aCoef[n] = filter[i];
                    bCoef[n] = (Complex)0.0;
                }
            }

            // n continues from the copy loop, so this zeroes the tail of both arrays when the
            // filter is shorter than 2 * nFeldTaps.
            for (; n < aCoef.Length; n++)
                aCoef[n] = bCoef[n] = (Complex)0.0;

            // Both arrays pass through Dsp.fft at 2 * nFeldTaps points, and the phase ramp below
            // acts on the resulting bins.
            Dsp.fft(aCoef, 2 * nFeldTaps, 1);
            Dsp.fft(bCoef, 2 * nFeldTaps, 1);

            if (m_DelayAdjust != 0.0)
            {
                // Math.Round rounds halves to even, so the fractional part stays within -0.5 to
                // 0.5. For example, 2.3 gives 2 and 0.3, 2.5 gives 2 and 0.5, and 3.5 gives 4 and
                // -0.5. A delay of 128 becomes 126 for 2.3.
                int wholeDelay = (int)Math.Round(m_DelayAdjust);
                delay -= wholeDelay;
                double fractionalDelay = m_DelayAdjust - wholeDelay;
                if (fractionalDelay != 0.0)
                {
                    // apply the fractional delay as a linear phase ramp
                    Complex phase = (Complex)1.0;
                    Complex step;
                    // Per-bin phase step: bin k is rotated by k times this angle, with opposite
                    // signs on the mirrored positive and negative bins.
                    double angle = Math.PI * fractionalDelay / nFeldTaps;
                    step.re = Math.Cos(angle);
                    step.im = -Math.Sin(angle);
                    // Walks the mirrored pairs (1, 2N-1), (2, 2N-2) and so on up to (N-1, N+1),
                    // where N is nFeldTaps; bins 0 and N stay unchanged. With N = 4 and a fraction
                    // of 0.5, the angle is pi/8: bins 1 to 3 get e^{+jk·pi/8} and bins 7 to 5 get
                    // the conjugates.
                    for (int high = 2 * nFeldTaps - 1, low = 1; high >= nFeldTaps + 1; high--, low++)
                    {
                        // Accumulates by repeated multiplication, so after k passes phase equals
                        // step to the power k.
                        phase *= step;
                        aCoef[high] *= phase;
                        aCoef[low] *= phase.Conj();
                        bCoef[high] *= phase;
                        bCoef[low] *= phase.Conj();
                    }
                }
            }
        }

        static double[] m_DefaultCalFilter_90_Percent_Flat = new double[]
		{0.4751249, 0.3172548, 0.02474785, -0.1029562, -0.02436895, 0.05847697, 0.02374703, -0.03833846,
        -0.02289616, 0.0264045499999999, 0.02183537, -0.01829448, -0.02058815, 0.01233705, 0.01918164,
        -0.00776096699999999, -0.01764583, 0.00416235499999999, 0.01601268, -0.00130846700000001,
        -0.01431517, -0.0009464298, 0.01258636, 0.00270115200000001, -0.01085848, -0.00402824700000001,
        0.00916207299999999, 0.00498521200000001, -0.00752522499999999, -0.00562076799999999, 0.00597293,
        0.00597840000000001, -0.00452655699999999, -0.006098298, 0.00320346600000001, 0.006018333,
        -0.00201678199999999, -0.005774453, 0.000975309599999991, 0.0054007144, -0.00008359819, -0.00492912,
        -0.000657863000000003, 0.004389347, 0.00125233199999999, -0.00380845, -0.00170639899999999, 0.00321058,
        0.00202949499999999, -0.00261675800000001, -0.00223335, 0.00204471899999999, 0.00233141599999999, -0.00150885100000001,
        -0.00233828599999999, 0.00102021899999999, 0.00226913199999999, -0.000586675699999996, -0.00213917,
        0.000213063399999999, 0.00196318599999999, 0.00009852482, -0.00175512299999999, -0.000348418399999999,
        0.00152774099999999, 0.000539005900000002, -0.001292362, -0.000674349199999999, 0.00105868899999999,
        0.000759785, -0.000834713299999979, -0.000801535799999999, 0.000626691999999997, 0.000806344200000005,
        -0.000439190500000001, -0.00078113720000001, 0.000275187800000001, 0.000732729899999998, -0.000136222500000002,
        -0.000667582799999999, 0.00002257483, 0.000591606399999977, 0.00006652555, -0.000510018500000002, -0.00013268625,
        0.0004272538, 0.000178137200000001, -0.000346920799999999, -0.000205523599999999, 0.000271802,
        0.000217715199999999, -0.000203886799999999, -0.0002176396, 0.000144435899999999, 0.000208143899999999,
        -0.000094067650000001, -0.0001918797, 0.00005285879, 0.000171223399999999, -0.00002044779, -0.000148219,
        -0.00000385573200000002, 0.000124553400000001, 0.00002097001, -0.000101549799999999, -3.19462E-05,
        0.0000801802, 0.00003788638, -0.0000610956200000001, -0.0000398768799999999, 0.0000446643300000002,
        0.00003893539, -0.00003101977, -0.0000359723299999999, 0.0000201066700000001, 0.0000317665100000001,
        -0.00001173377, -2.695658E-05, 0.00000561043700000004, 0.0000220335499999999, -0.00000139959999999996,
        -0.0000173573400000001, -0.00000126096900000002, 0.0000131645899999999, 0.00000271930800000002,
        -0.00000958288799999995, -0.000003305151, 0.00000667675500000006, 0.000003274642, -0.00000438212400000005,
        -0.000002950358, 0.000002802341999999, 0.000002212946999999, -0.000001293613999999, -0.000002220847999999,
        0.000001568535999999, 0.000001255332};

        /// <summary>
        /// Half of a symmetric default impulse response, with the center tap first.
        /// GetFilterCoefficients reads it by distance from the delay, and the constructor installs
        /// it as DefaultCalFilter.
        /// </summary>
        double[] m_DefaultCalFilter_90_Percent_Flat_Baseband = new double[]
        {0.9502498, 0.0494957, -0.0487379, 0.04749406, -0.04579232, 0.04367074, -0.0411763, 0.03836328,
        -0.03529166, 0.03202536, -0.02863034, 0.02517272, -0.02171696, 0.01832415, -0.01505045, 0.01194586,
        -0.009053114, 0.006406932, -0.004033564, 0.001950619, -0.0001671964, -0.001315726, 0.002504664, -0.003412798,
        0.00405899, -0.0044667, 0.004662832, -0.004676572, 0.004538264, -0.00427834, 0.003926372, -0.003510246,
        0.003055482, -0.002584724, 0.002117378, -0.001669427, 0.001253384, -0.000878381, 0.0005503755999999,
        -0.000272445, 0.0000451496600000005, 0.0001330511, -0.0002653724, 0.0003562744, -0.0004110472, 0.0004354304,
        -0.0004352792, 0.0004162878, -0.0003837594, 0.0003424468, -0.000296438, 0.0002491067999999, -0.00020309956,
        0.0001603604, -0.00012219118, 0.00008932866, -0.00006203954, 0.00004021334, -0.00002346754, 0.00001122087,
        -0.000002799199999999, -0.000002521938, 0.0000054386159999999, -0.000006610302, 0.000006549284, -0.000005900716,
        0.000004425894, -0.000004441696, 0.000002510664};
	}
}	// class WbAif255Calibration
