using Agilent.CommonBaseband.DspLib;
using System;
using TriggerModes = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerModes;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>
    /// Provides methods, settings, and other values enabling the frequency compensation, or calibration, of a BBIQ module
    /// </summary>
    public class BbiqCalibration : IFeldsparAlignment
    {
        /// <summary>
        /// Describes a Bbiq correction filter.
        /// </summary>
        internal class CorrectionFilter
        {
            /// <summary>
            /// Time-domain taps; null means no measured filter, and SetInputCorrection then
            /// substitutes a single impulse at c_delay scaled by half the gain.
            /// </summary>
            public double[] Coef;
            public int Delay;
            /// <summary>
            /// Multiplies the taps; SetInputCorrection halves it before use.
            /// </summary>
            public double Gain;

            /// <summary>
            /// No coefficients, delay c_delay and unit gain, so an uncalibrated input still gives
            /// an impulse of 0.5 at tap 192.
            /// </summary>
            internal CorrectionFilter()
                : this(null, c_delay, 1.0)
            {
            }

            /// <summary>
            /// Stores the array reference as given; the SetCorrectionFilter overloads pass clones
            /// so later caller edits do not reach this filter.
            /// </summary>
            internal CorrectionFilter(double[] coef, int delay, double gain)
            {
                Coef = coef;
                Delay = delay;
                Gain = gain;
            }
        }

        /// <summary>
        /// One filter per BbiqInput, indexed by (int)BbiqInput, so the I, IBar, Q and QBar values
        /// must cast to 0..3 or indexing throws.
        /// </summary>
        private CorrectionFilter[] m_filter;
        /// <summary>
        /// DC offset for I+ signal
        /// </summary>
        private double dcI;

        /// <summary>
        /// DC offset for Q+ signal
        /// </summary>
        private double dcQ;

        /// <summary>
        /// Flags of calibration parts changed since the caller last cleared them through NeedApply.
        /// </summary>
        private CalApplyMask m_NeedApply;

        /// <summary>
        /// Holds the rounded and clamped value from the CalOutPeriod setter.
        /// </summary>
        private uint m_CalOutPeriod;

        /// <summary>
        /// True to apply the correction filters.
        /// </summary>
        private bool m_CorrectionEnabled = true;

        private double m_SkewI;

        private double m_SkewQ;

        /// <summary>
        /// Half the 2048-point FFT used for the impulse and frequency response.
        /// </summary>
        private const int flen = 1024;

        /// <summary>
        /// Reference frequency in Hz used with fs to choose the point where the impulse response
        /// gain is normalized.
        /// </summary>
        private const double fref = (double)250000;

        /// <summary>
        /// 100 MHz sample rate in the fast mode; the slow mode samples at fs / 50 = 2 MHz.
        /// </summary>
        private const double fs = 1e8;

        /// <summary>
        /// Length of each correction filter and of the per-input tap arrays.
        /// </summary>
        private const int ntaps = 512;

        /// <summary>
        /// Default filter delay, also reported for every calculated filter.
        /// </summary>
        private const int c_delay = 192;

        /// <summary>
        /// Response lengths: block size is 2 * (rlen + tail), giving 1402 samples fast and 702
        /// slow.
        /// </summary>
        private const int rlenFast = 601;

        private const int rlenSlow = 301;

        private const int tailFast = 100;

        private const int tailSlow = 50;

        /// <summary>
        /// Meas0 data delay for slow captures; the corrected-filter value is used for fast captures
        /// through the input filter.
        /// </summary>
        private const int delaySlow = 50;

        private const int delayCorrected = 80;

        private const double stepLatency = 10.83;

        private const double z0 = 20;

        private const double p0 = 20.42;

        private const double z1 = 5000;

        private const double p1 = 500000;

        /// <summary>
        /// Cap on blocks per capture; larger averages are split into several passes.
        /// </summary>
        private const int maxBlocks = 65536;

        /// <summary>
        /// Chooses whether SetInputCorrection uses only the plus filter or combines plus and minus
        /// filters.
        /// </summary>
        private InputConfig m_InputConfigI;

        private InputConfig m_InputConfigQ;

        #region public methods
        /// <summary>
        /// Default constructor
        /// </summary>
        public BbiqCalibration()
        {
            // One default filter per input so GetFilterCoefficients can run before any calibration
            // is stored.
            m_filter = new CorrectionFilter[4];
            for (int i = 0; i < 4; i++)
            { m_filter[i] = new CorrectionFilter(); }
        }

        /// <summary>
        /// Gets response length, tail length and block size for the selected step cal speed.
        /// </summary>
        private static void GetLength(CalOptions options, out int rlen, out int tail, out int blockSize)
        {
            // Slow mode uses the shorter response and tail lengths.
            if ((options & CalOptions.Slow) != 0)
            {
                rlen = rlenSlow;
                tail = tailSlow;
            }
            else
            {
                rlen = rlenFast;
                tail = tailFast;
            }
            // Each block holds two halves of rlen + tail samples; fast gives 2 * (601 + 100) =
            // 1402.
            blockSize = 2 * (rlen + tail);
        }

        /// <summary>
        /// Sets receiver for step cal measurement.
        /// </summary>
        /// <param name="rcvr"></param>
        /// <param name="averages"></param>
        /// <param name="options"></param>
        public static void SetUpStepCal(Receiver rcvr, int averages, CalOptions options)
        {
            bool slow = ((options & CalOptions.Slow) != 0);
            bool useCalFilter = (options & CalOptions.UseCalFilter) != 0;

            int rlen;
            int tail;
            int blockSize;
            GetLength(options, out rlen, out tail, out blockSize);

            // Ceiling division: averages 100000 gives 99999 / 65536 + 1 = 2 passes, and 65536
            // gives 1 pass.
            int passes = (averages - 1) / maxBlocks + 1;
            // Integer division may drop a few averages: 100001 over 2 passes gives 50000 blocks
            // per pass.
            int blockAverages = averages / passes;

            // The receiver is stopped before its settings and FPGA registers are rewritten.
            rcvr.Stop();
            rcvr.RxFpga.Adc.Read(null);

            ReceiverSettings settings = new ReceiverSettings(fs);

            ReceiverChannel ch = settings.Channels[0];

            Feldspar fb = rcvr.Feldspar;
            RxFpga rx = rcvr.RxFpga;

            // Without UseCalFilter the input filter is bypassed so the raw input response is
            // measured.
            settings.Options = useCalFilter ? ReceiverOptions.None : ReceiverOptions.BypassInputFilter;

            // Capture triggers on the step-cal signal's negative edge and vector-averages
            // blockAverages blocks of blockSize samples.
            ch.TriggerSource = ReceiverChannel.TriggerSources.StepCal;
            ch.Accumulation.Mode = AccumulationModes.VectorAverage;
            ch.TriggerMode = TriggerModes.PerCapture;
            ch.TriggerSlope = TriggerSlopes.Negative;
            ch.SampleRate = slow ? fs / 50 : fs;
            ch.BlocksPerCapture = blockAverages;
            ch.BlockSize = blockSize;

            // Receiver settings are applied first; the Feldspar and RxFpga fields set below are
            // then written by their own Apply calls.
            rcvr.Apply(settings, true);


            fb.FilterMode2.Function = 0;  // Set CIC Filter2 to bypass mode
            // The step divider equals half the block, the two halves that
            // CalculateCorrectionFilter compares to find the stepped input.
            rx.Adc.StepCalDiv = rlen + tail;
            rx.Adc.StepCalSlow = (slow != false) ? 1 : 0;
            // Selects 50 samples in slow mode, 80 when the fast capture runs through the input
            // filter, otherwise 0.
            rx.Meas0.DataDelay = slow ? delaySlow : (useCalFilter ? delayCorrected : 0);

            fb.Apply();
            rx.Apply(false);
        }

        /// <summary>
        /// Perform step calibration measurement using previously set up receiver.
        /// </summary>
        public static double[] MeasureStep(Receiver rcvr, int averages, CalOptions options, System.Threading.WaitHandle abortEvent)
        {
            // Must be computed from the same averages and options given to SetUpStepCal, since the
            // hardware was set for that block size and count.
            int passes = (averages - 1) / maxBlocks + 1;

            int blockSize;
            int rlen;
            int tail;
            GetLength(options, out rlen, out tail, out blockSize);

            double[] accumData = new double[2 * blockSize];
            double[] measureData = new double[2 * blockSize];

            try
            {
                for (int pass = 0; pass < passes; pass++)
                {
                    // Each pass starts a capture whose blocks are already vector-averaged by the
                    // hardware.
                    rcvr.Start();
                    bool saturated;
                    rcvr.GetData(0, measureData, out saturated, 1.0, 5000, abortEvent);
                    // A saturated pass aborts the whole measurement; the finally block still stops
                    // the receiver.
                    if (saturated)
                    {
                        throw new ApplicationException("Overload in step cal measurement");
                    }
                    // Sums pass results; the loop below divides by the pass count to give their
                    // mean.
                    for (int i = 0; i < accumData.Length; i++)
                    {
                        accumData[i] += measureData[i];
                    }
                }
            }
            finally
            {
                // Runs on success, overload, timeout or abort so the receiver is never left
                // running from here.
                rcvr.Stop();
            }

            // Two passes give a factor of 0.5, turning the summed hardware averages into one
            // average.
            double powerNormalize = 1.0 / passes;
            for (int i = 0; i < accumData.Length; i++)
            {
                accumData[i] *= powerNormalize;
            }

            return accumData;
        }

        /// <summary>
        /// Calculate correction filter from the measured step response. Cross-talk compensation is subtracted first when given.
        /// </summary>
        /// <param name="stepData">Raw responses to step on I and Q channels.</param>
        /// <param name="options"></param>
        /// <param name="input">Bbiq input that was stepped.</param>
        /// <param name="compensation">Cross-talk compensation.</param>
        public static StepCalResult CalculateCorrectionFilter(double[] stepData, BbiqInput input, CalOptions options, StepCalCompensation compensation)
        {
            // Verification controls both the connected-input check and the Feldspar coefficient
            // limit check.
            bool verify = (options & CalOptions.NoVerify) == 0;
            bool slow = (options & CalOptions.Slow) != 0;

            int rlen;
            int tail;
            int blockSize;
            GetLength(options, out rlen, out tail, out blockSize);

            // Needs exactly one MeasureStep result for the same options: 2804 values fast, 1404
            // slow.
            if (stepData == null || stepData.Length != 2 * blockSize)
            {
                throw new ArgumentException("Length of stepData array does not match block size");
            }
            if (!Enum.IsDefined(typeof(BbiqInput), input))
            {
                throw new ArgumentException("Invalid argument", "input");
            }

            double[] accumData = stepData;
            double cro = accumData[2 * blockSize - 2] - accumData[blockSize - 2];
            double croQ = accumData[2 * blockSize - 1] - accumData[blockSize - 1];
            BbiqInput detected = Math.Abs(cro) > Math.Abs(croQ) ?
                                                                    (cro < 0 ? BbiqInput.IBar : BbiqInput.I) :
                                                                 (croQ < 0 ? BbiqInput.QBar : BbiqInput.Q);

            // With NoVerify the caller's input is used even when another channel shows the larger
            // step.
            if (verify && input != detected)
            {
                throw new Exception("Selected channel not connected.");
            }

            double[] realData = new double[blockSize];
            double[] quadData = new double[blockSize];
            // Bar inputs are negated so the selected step has the same polarity as a plus input.
            int sign = input == BbiqInput.I || input == BbiqInput.Q ? 1 : -1;
            {
                int i = 0;
                int j = 0;
                // De-interleaves even entries into realData and odd entries into quadData.
                for (; i < blockSize; i++)
                {
                    realData[i] = sign * accumData[j++];
                    quadData[i] = sign * accumData[j++];
                }
            }
            // Step measurement data to be used.
            double[] rdata = (input == BbiqInput.I || input == BbiqInput.IBar) ? realData : quadData;

            // Returns the sign-corrected selected channel and the other channel, before crosstalk
            // removal.
            if ((options & CalOptions.OutputStep) != 0)
            {
                double[] other = rdata == realData ? quadData : realData;
                return new StepCalResult(rdata, other, 0, 0);
            }

            // Subtract crosstalk response.
            if (compensation != null && compensation.CrossTalk != null)
            {
                // Remove feedthrough on orthogonal channel.
                double[] crosstalk = compensation.CrossTalk;
                // Crosstalk must be one channel's worth of samples; it is subtracted in place from
                // the selected array with the same sign correction.
                if (crosstalk.Length != blockSize)
                {
                    throw new Exception("Cross talk compensation data length does not match block size.");
                }
                for (int i = 0; i < blockSize; i++)
                {
                    rdata[i] -= crosstalk[i] * sign;
                }
            }

            {
                // Some initializations.
                Resampler rs = new Resampler();
                // inin is reset before the second call so it reads rdata again from the start,
                // while outn and phase carry on from the first call.
                int inin = 0;
                int outn = 0;
                double[] nyquistIn = new double[4 * rdata.Length];
                double phase = 30.5;
                rs.Resample(rdata, nyquistIn, ref inin, ref outn, ref phase, 0.25, true);
                // remove leading edge
                inin = 0;
                rs.Resample(rdata, nyquistIn, ref inin, ref outn, ref phase, 0.25, false);
                // Number of points taken from each of the two regions examined below; 200 fast,
                // 100 slow.
                int n = 2 * tail;

                // Sums for a least-squares fit over 2n points of the central difference y[k+1] -
                // y[k-1] against the level y[k], taken at every other resampled point ending 2n
                // before the middle and before the end of the buffer.
                double ssx2ssx1 = 0;
                double ssx12 = 0;
                double sx2x1 = 0;
                double sx12 = 0;
                int x2i = nyquistIn.Length / 2 - 2 * n;
                int x3i = nyquistIn.Length - 2 * n;

                double x1x3;
                double x2x3;
                for (int i = 0; i < n; i++)
                {
                    x1x3 = nyquistIn[x2i + 1] - nyquistIn[x2i - 1];
                    x2x3 = nyquistIn[x3i + 1] - nyquistIn[x3i - 1];
                    ssx2ssx1 += x1x3 + x2x3;
                    sx2x1 += nyquistIn[x2i] + nyquistIn[x3i];
                    ssx12 += x1x3 * nyquistIn[x2i] + x2x3 * nyquistIn[x3i];
                    sx12 += nyquistIn[x2i] * nyquistIn[x2i] + nyquistIn[x3i] * nyquistIn[x3i];
                    x2i += 2;
                    x3i += 2;
                }
                // Solves the normal equations so that difference + db * y + dc has least squared
                // error; db is (sum d * sum y / N - sum y*d) / (sum y^2 - (sum y)^2 / N) with N =
                // 2n, and equal y values make the denominator zero.
                double db = (ssx2ssx1 * sx2x1 / (2 * n) - ssx12) / (sx12 - sx2x1 * sx2x1 / (2 * n));
                // Offset follows from the first normal equation once db is known.
                double dc = -(db * sx2x1 + ssx2ssx1) / (2 * n);

                // 2048 points, of which only the first 2 * rlen (1202 fast, 602 slow) are filled;
                // the rest stays zero.
                Complex[] nyquistOut = new Complex[2 * flen];
                // Taper values; the first teWindow.Length outputs at each end are scaled by 1 -
                // teWindow[lag].
                double[] teWindow = Dsp.FilterStdResponse(Dsp.FilterTypes.Nyquist, 12.0, 1.0, 20);

                int r = 0;
                // Starts one before the middle of the resampled data so the centre sample of the
                // first difference is the middle.
                int x = nyquistIn.Length / 2 - 1;
                for (; r < 2 * rlen; r++)
                {
                    double r0;
                    // Each output is y[x+2] - y[x] + db * y[x+1] + dc, the residual of the tail
                    // fit, while x advances by two per output.
                    r0 = -nyquistIn[x++];
                    r0 += db * nyquistIn[x++] + dc;
                    // Distance to the nearer end of the filled range: r = 0 and r = 2 * rlen - 1
                    // both give lag 0, the strongest taper.
                    int lag = Math.Min(r, 2 * rlen - 1 - r);
                    nyquistOut[r] = r0 + nyquistIn[x];
                    if (lag < teWindow.Length)
                    {
                        nyquistOut[r] *= (1.0 - teWindow[lag]);
                    }
                }

                // Returns the real part of the 2048-point windowed impulse before any
                // normalization.
                if ((options & CalOptions.OutputImpulse) != 0)
                {
                    var impulse = new double[2 * flen];
                    for (int i = 0; i < nyquistOut.Length; i++)
                    {
                        impulse[i] = nyquistOut[i].re;
                    }
                    return new StepCalResult(impulse, 0);
                }

                var nyquistPoly = new PolyC(0);
                nyquistPoly.Coef = nyquistOut;

                // Fast mode gives normFreq = pi * 250000 / 2e8 ≈ 0.003927; slow mode multiplies it
                // by 32.
                double normFreq = Math.PI * fref / (2 * fs);
                if (slow) normFreq *= 32;
                Complex ejwt0 = new Complex(Math.Cos(2 * normFreq), Math.Sin(2 * normFreq));
                // Evaluates the impulse as a polynomial at angle 2 * normFreq and scales so its
                // magnitude there becomes sin(normFreq) / normFreq.
                double nyquistNorm = Math.Sin(normFreq) / (normFreq * nyquistPoly.Eval(ejwt0).Mag());

                // Forward 2048-point transform in place; the bins are then corrected before
                // inversion.
                Dsp.fft(nyquistOut, 2 * flen, 1);

                nyquistOut[0] *= nyquistNorm;

                // Bins 1..1023 and their mirrors 2048 - i are multiplied by nyquistNorm * w /
                // sin(w) with w = i * pi / 2048; bins 0 and 1024 only get nyquistNorm.
                for (int i = 1; i <= 1024 - 1; i++)
                {
                    {
                        normFreq = i * Math.PI / (2 * flen);
                        normFreq = nyquistNorm * normFreq / Math.Sin(normFreq);
                        nyquistOut[i] *= normFreq;
                        nyquistOut[2 * flen - i] *= normFreq;
                    }
                }
                nyquistOut[flen] *= nyquistNorm;

                // Reported with the result so callers get the measured step size.
                double stepMag = 1.0 / nyquistNorm;

                // Returns dB magnitude and degrees phase of bins 0..1024 of the corrected measured
                // response.
                if ((options & CalOptions.OutputFreqResp) != 0)
                {
                    return CalcMagPhase(nyquistOut, stepMag, 0);
                }

                {
                    // Target shaped Nyquist response
                    double[] shape1 = Dsp.FilterStdResponse(Dsp.FilterTypes.Nyquist, 445.44, 1 / 11.0, 1024);

                    for (int i = 0; i < shape1.Length; i++)
                    {
                        if ((shape1[i] != 0) && (shape1[i] != 1))
                        {
                            shape1[i] = Math.Pow(shape1[i], 8.0);
                        }
                    }

                    // nf rotates by a fixed angle per bin, adding a phase that grows linearly with
                    // bin index; the conjugate on mirrored bins keeps the spectrum
                    // conjugate-symmetric so the time result is real.
                    Complex nf = 1.0;
                    normFreq = 1.2445492928273785;
                    Complex ejwtx = new Complex(Math.Cos(normFreq), -Math.Sin(normFreq));

                    // Each bin becomes target divided by measured, so the filter inverts the
                    // measured response toward the shaped target.
                    nyquistOut[0] = shape1[0] / nyquistOut[0];

                    for (int i = 1; i <= 1024 - 1; i++)
                    {
                        {
                            nf *= ejwtx;
                            nyquistOut[i] = nf * shape1[i] / nyquistOut[i];
                            nyquistOut[2 * flen - i] = nf.Conj() * shape1[i] / nyquistOut[2 * flen - i];
                        }
                    }
                    // The Nyquist bin is forced to zero.
                    nyquistOut[flen] = 0.0;

                    // Returns dB and degrees of the correction itself, labelled with c_delay.
                    if ((options & CalOptions.OutputFilterResp) != 0)
                    {
                        return CalcMagPhase(nyquistOut, stepMag, c_delay);
                    }

                    // Check the Feldspar coefficient limit unless verification is disabled.
                    if (verify)
                    {
                        // Checks bins 0 through 512 inclusive against a magnitude of 2 - 2^-20.
                        for (int j = 0; j <= ntaps; j++)
                        {
                            if (nyquistOut[j].Mag() > 2 - 1.0 / 1048576.0)
                            {
                                throw new Exception("Correction exceeds Feldspar filter coefficient limit.");
                            }
                        }
                    }

                    // Normalize
                    var scale = new Complex[ntaps + 1];
                    // Keeps only bins 0..512 of the 2048-point spectrum and scales them by 1/512
                    // before the inverse real transform.
                    double norm = 1.0 / ntaps;
                    for (int j = 0; j < scale.Length; j++)
                    {
                        scale[j] = norm * nyquistOut[j];
                    }

                    // Transform to the time domain
                    double[] time = Dsp.FftReal(scale);

                    // Trim to filter length
                    int delay = c_delay;
                    // First 512 time samples become the filter; its delay is reported as c_delay
                    // regardless of the measured data.
                    var coef = new double[ntaps];
                    Array.Copy(time, coef, ntaps);

                    return new StepCalResult(coef, null, stepMag, delay);
                }
            }
        }

        /// <summary>
        /// Turns a spectrum into half-spectrum dB magnitude and degree phase; a 2048-point input
        /// gives 1025 values each.
        /// </summary>
        private static StepCalResult CalcMagPhase(Complex[] xp, double stepMag, int delay)
        {
            int nf = xp.Length / 2 + 1;
            double[] mag = new double[nf];
            double[] phase = new double[nf];
            for (int i = 0; i < nf; i++)
            {
                // Log returns dB in the real part and phase in degrees in the imaginary part.
                Complex x = xp[i].Log(Complex.LogBase.Db, Complex.LogAngle.Degrees);
                mag[i] = x.re;
                phase[i] = x.im;
            }
            return new StepCalResult(mag, phase, stepMag, delay);
        }

        /// <summary>
        /// Measures the step response of a Bbiq input and calculates its correction filter.
        /// </summary>
        /// <param name="rcvr">Receiver object.</param>
        /// <param name="input">Bbiq input.</param>
        /// <param name="averages">Number of step captures to average.</param>
        /// <param name="options">See CalOptions. Sampling rate is 100 MHz unless <see cref="CalOptions.Slow" /> is set.</param>
        /// <param name="compensation"></param>
        /// <param name="abortEvent"></param>
        /// <returns></returns>
        public static StepCalResult CalibrateFrequencyResponse(Receiver rcvr, BbiqInput input, int averages, CalOptions options, StepCalCompensation compensation, System.Threading.WaitHandle abortEvent)
        {
            // The three steps share options and averages, which fix the block size that each step
            // checks or assumes.
            SetUpStepCal(rcvr, averages, options);
            double[] data = MeasureStep(rcvr, averages, options, abortEvent);
            return CalculateCorrectionFilter(data, input, options, compensation);
        }

        #endregion

        #region internal methods

        /// <summary>
        /// Create filter from calibration filters and input channel configuration.
        /// </summary>
        /// <param name="aCoef"></param>
        /// <param name="bCoef"></param>
        /// <param name="delay"></param>
        /// <param name="nFeldTaps"></param>
        /// <param name="filterOutput"></param>
        public void GetFilterCoefficients(Complex[] aCoef, Complex[] bCoef, out int delay, int nFeldTaps, CalFilterOutput filterOutput)
        {
            // Determine time domain components.
            double[] IPin = null;
            // Per-channel delays start at 0 and are set by SetInputCorrection only for channels
            // that are built.
            double[] QPin = null;
            int iDelay = 0;
            int qDelay = 0;
            // QOnly leaves IPin null and IOnly leaves QPin null, so only the matching switch
            // branch may read them.
            if (filterOutput != CalFilterOutput.QOnly)
            {
                IPin = new double[ntaps];
                SetInputCorrection(m_InputConfigI, m_filter[(int)BbiqInput.I], m_filter[(int)BbiqInput.IBar], IPin, out iDelay);
                if (m_SkewI != 0)
                {
                    TimeShift(IPin, m_SkewI);
                }
            }
            if (filterOutput != CalFilterOutput.IOnly)
            {
                QPin = new double[ntaps];
                SetInputCorrection(m_InputConfigQ, m_filter[(int)BbiqInput.Q], m_filter[(int)BbiqInput.QBar], QPin, out qDelay);
                if (m_SkewQ != 0)
                {
                    TimeShift(QPin, m_SkewQ);
                }
            }

            // Align filters in time.
            if (IPin != null && QPin != null && iDelay != qDelay)
            {
                // The filter with the smaller delay is moved later by the difference and its last
                // taps are dropped; e.g. iDelay 190 and qDelay 192 shift IPin by 2, discard taps
                // 510 and 511, and both then report 192.
                if (iDelay < qDelay)
                {
                    int shift = qDelay - iDelay;
                    int n = ntaps - shift;
                    double[] temp = new double[ntaps];
                    Array.Copy(IPin, 0, temp, shift, n);
                    IPin = temp;
                    iDelay = qDelay;

                }
                else
                {
                    int shift = iDelay - qDelay;
                    int n = ntaps - shift;
                    double[] temp = new double[ntaps];
                    Array.Copy(QPin, 0, temp, shift, n);
                    QPin = temp;
                    qDelay = iDelay;
                }
            }

            switch (filterOutput)
            {
                case CalFilterOutput.IQ:
                    {
                        for (int i = 0; i < ntaps; i++)
                        {
                            aCoef[i] = new Complex(IPin[i] + QPin[i], 0);
                            bCoef[i] = new Complex(IPin[i] - QPin[i], 0);
                        }
                    }
                    break;
                case CalFilterOutput.QI:
                    {
                        for (int i = 0; i < ntaps; i++)
                        {
                            aCoef[i] = new Complex(0, IPin[i] - QPin[i]);
                            bCoef[i] = new Complex(0, IPin[i] + QPin[i]);
                        }
                    }
                    break;
                case CalFilterOutput.IOnly:
                    {
                        for (int i = 0; i < ntaps; i++)
                        { aCoef[i] = new Complex(IPin[i], 0); }
                        for (int i = 0; i < ntaps; i++)
                        { bCoef[i] = new Complex(IPin[i], 0); }
                    }
                    break;
                case CalFilterOutput.QOnly:
                    {
                        for (int i = 0; i < ntaps; i++)
                        { aCoef[i] = new Complex(0, -1.0 * QPin[i]); }
                        for (int i = 0; i < ntaps; i++)
                        { bCoef[i] = new Complex(0, 1.0 * QPin[i]); }
                        delay = qDelay;
                    }
                    break;
            }
            // Entries past ntaps are zeroed, so both arrays must hold at least ntaps values and at
            // least 2 * nFeldTaps for the transforms.
            Array.Clear(aCoef, ntaps, aCoef.Length - ntaps);
            Array.Clear(bCoef, ntaps, bCoef.Length - ntaps);
            // Forward transforms of length 2 * nFeldTaps in place turn the padded taps into
            // frequency-domain coefficients.
            Dsp.fft(aCoef, 2 * nFeldTaps, 1);
            Dsp.fft(bCoef, 2 * nFeldTaps, 1);
            // The reported delay is the common delay after alignment, or the Q delay when only Q
            // was built.
            delay = (filterOutput != CalFilterOutput.QOnly) ? iDelay : qDelay;
        }

        /// <summary>
        /// Combines the positive and negative input correction filters according to the input configuration.
        /// </summary>
        /// <param name="inputConfig"></param>
        /// <param name="pFilter"></param>
        /// <param name="nFilter"></param>
        /// <param name="coef"></param>
        /// <param name="delay"></param>
        private void SetInputCorrection(InputConfig inputConfig, CorrectionFilter pFilter, CorrectionFilter nFilter, double[] coef, out int delay)
        {
            // Every early return below keeps c_delay unless it sets a filter delay.
            delay = c_delay;

            // Disabled correction yields a pure delay of 0.5 at tap 192, the same level as a
            // unit-gain filter after halving.
            if (!m_CorrectionEnabled)
            {
                Array.Clear(coef, 0, ntaps);
                coef[c_delay] = 0.5;
                return;
            }

            // Gains are halved here; the differential path halves again per input so their sum
            // keeps the single-ended level.
            double scalePlus = pFilter.Gain / 2.0;
            double[] cPlus = pFilter.Coef;
            double scaleMinus = nFilter.Gain / 2.0;
            double[] cMinus = nFilter.Coef;

            // Single-ended input, or no minus filter, uses the plus filter alone; taps past its
            // length keep the caller's values, which GetFilterCoefficients supplies as zeros.
            if (inputConfig == InputConfig.SingleEnded || cMinus == null)
            {
                // With no plus coefficients either, an impulse of half the plus gain at c_delay is
                // used.
                if (cPlus == null)
                {
                    Array.Clear(coef, 0, ntaps);
                    coef[c_delay] = scalePlus;
                    return;
                }

                int es = Math.Min(ntaps, cPlus.Length);
                for (int i = 0; i < es; i++)
                {
                    coef[i] = scalePlus * cPlus[i];
                }
                delay = pFilter.Delay;
                return;
            }

            if (cPlus != null)
            {
                int delayDelta = pFilter.Delay - nFilter.Delay;
                int ntaps1 = Math.Min(cPlus.Length, ntaps);
                int ntaps2 = Math.Min(cMinus.Length, ntaps);

                // Equal delays and lengths allow a plain tap-by-tap average of the two scaled
                // filters.
                if (delayDelta == 0 && ntaps1 == ntaps2)
                {
                    for (int i = 0; i < ntaps1; i++)
                    {
                        coef[i] = (scalePlus * cPlus[i] + scaleMinus * cMinus[i]) / 2.0;
                    }
                    delay = pFilter.Delay;
                    return;
                }
                else
                {

                    // Drops the leading taps of the later-peaking filter so both peaks meet at the
                    // smaller delay; e.g. plus delay 194 and minus 192 skip the first 2 plus taps
                    // and report 192.
                    int i1Offset = Math.Max(delayDelta, 0);
                    int j = 0;
                    for (int i = i1Offset; i < ntaps1; i++)
                    {
                        coef[j] = scalePlus * cPlus[i] / 2.0;
                        j++;
                    }
                    i1Offset = Math.Max(-delayDelta, 0);
                    j = 0;
                    for (int i = i1Offset; i < ntaps2; i++)
                    {
                        coef[j] += scaleMinus * cMinus[i] / 2.0;
                        j++;
                    }
                    // i1Offset here is the minus offset, so this equals the smaller of the two
                    // filter delays.
                    delay = nFilter.Delay - i1Offset;
                }
            }
            else
            {
                // Only the minus filter is present, so it is used alone with half its gain and its
                // own delay.
                int ntaps1 = Math.Min(ntaps, cMinus.Length);

                for (int i = 0; i < ntaps1; i++)
                {
                    coef[i] = scaleMinus * cMinus[i];
                }
                delay = nFilter.Delay;
            }
        }

        /// <summary>
        /// Apply time shift.
        /// </summary>
        /// <param name="taps"></param>
        /// <param name="shift"></param>
        private void TimeShift(double[] taps, double shift)
        {
            // Forward real transform, phase ramp across ntaps / 2 bins for the given shift, then
            // inverse, all in place.
            Dsp.FftReal(taps, ntaps, 1);
            Dsp.ApplyPhaseRamp(taps, ntaps / 2, shift);
            Dsp.FftReal(taps, ntaps, -1);
            // The round trip leaves a gain that this factor of 2/512 removes.
            double scale = 2.0 / ntaps;
            for (int i = 0; i < ntaps; i++) { taps[i] *= scale; }
        }
        #endregion
        #region Cal/Filter data
        /// <summary>
        /// Sets the Bbiq time-domain correction filter.
        /// </summary>
        /// <param name="input">Bbiq input.</param>
        /// <param name="filter">Filter coefficients.</param>
        /// <param name="delay">Delay of filter, in samples. Typically 192 for a 512-coefficient filter.</param>
        public void SetCorrectionFilter(BbiqInput input, double[] filter, int delay)
        {
            // Copies the array so later caller edits do not change the stored filter; null returns
            // the input to a plain impulse.
            CorrectionFilter f = m_filter[(int)input];
            f.Coef = filter == null ? null : (double[])filter.Clone();
            f.Delay = delay;
            m_NeedApply |= CalApplyMask.CalFilter;
        }

        public void SetCorrectionFilter(BbiqInput input, StepCalResult calResult)
        {
            CorrectionFilter f = m_filter[(int)input];
            // Stores a copy of the calculated coefficients and the delay the calculation reported.
            f.Coef = (double[])calResult.Coefficients.Clone();
            f.Delay = calResult.Delay;
            m_NeedApply |= CalApplyMask.CalFilter;
        }

        public StepCalResult GetCorrectionFilter(BbiqInput input)
        {
            CorrectionFilter f = m_filter[(int)input];

            // Returns a copy so the stored filter cannot be changed through the result; the step
            // magnitude is not kept and is given as 0.
            return new StepCalResult(f.Coef == null ? null : (double[])f.Coef.Clone(), null, 0.0, f.Delay);
        }
        #endregion
        #region Output calibration
        /// <summary>
        /// Gets or sets the calibration output period in ADC samples.
        /// Values greater than 1036 are rounded to a multiple of 50 and limited to 51150;
        /// smaller values are limited to 1023.
        /// </summary>
        /// <value>0 - 1023, or 50-step from 1050-51150.</value>
        public uint CalOutPeriod
        {
            get { return m_CalOutPeriod; }
            set
            {
                // Compares with the stored rounded value, so re-setting 1060 rounds again and
                // flags CalOut again.
                if (value != CalOutPeriod)
                {
                    if (value > 1036)
                    {
                        // Rounds to the nearest multiple of 50, halves up: 1037 gives 1050, 1075
                        // gives 1100, and 60000 is limited to 51150.
                        value = (value + 25) / 50 * 50;
                        m_CalOutPeriod = Math.Min(value, 51150);
                    }
                    else
                    {
                        // Values 1024 through 1036 are clamped to 1023.
                        m_CalOutPeriod = Math.Min(value, 1023);
                    }
                    m_NeedApply |= CalApplyMask.CalOut;
                }
            }
        }
        #endregion
        #region Bbiq properties
        /// <summary>
        /// Enables the correction filters. When disabled, a pure delay is used instead.
        /// </summary>
        public bool CorrectionEnabled
        {
            get { return m_CorrectionEnabled; }
            set
            {
                // Only a real change marks the filter for reapplying.
                if (value != m_CorrectionEnabled)
                {
                    m_CorrectionEnabled = value;
                    m_NeedApply |= CalApplyMask.CalFilter;
                }
            }
        }

        /// <summary>
        /// Gets or sets the gain of the I- correction filter.
        /// </summary>
        public double GainIn
        {
            // Maps to the IBar entry; the next three gain properties map to I, QBar and Q.
            get { return m_filter[(int)BbiqInput.IBar].Gain; }
            set
            {
                if (value != m_filter[(int)BbiqInput.IBar].Gain)
                {
                    m_filter[(int)BbiqInput.IBar].Gain = value;
                    m_NeedApply |= CalApplyMask.CalFilter;
                }
            }
        }

        /// <summary>
        /// Gets or sets the gain of the I+ correction filter.
        /// </summary>
        public double GainIp
        {
            get { return m_filter[(int)BbiqInput.I].Gain; }
            set
            {
                if (value != m_filter[(int)BbiqInput.I].Gain)
                {
                    m_filter[(int)BbiqInput.I].Gain = value;
                    m_NeedApply |= CalApplyMask.CalFilter;
                }
            }
        }

        /// <summary>
        /// Gets or sets the gain of the Q- correction filter.
        /// </summary>
        public double GainQn
        {
            get { return m_filter[(int)BbiqInput.QBar].Gain; }
            set
            {
                if (value != m_filter[(int)BbiqInput.QBar].Gain)
                {
                    m_filter[(int)BbiqInput.QBar].Gain = value;
                    m_NeedApply |= CalApplyMask.CalFilter;
                }
            }
        }

        /// <summary>
        /// Gets or sets the gain of the Q+ correction filter.
        /// </summary>
        public double GainQp
        {
            get { return m_filter[(int)BbiqInput.Q].Gain; }
            set
            {
                if (value != m_filter[(int)BbiqInput.Q].Gain)
                {
                    m_filter[(int)BbiqInput.Q].Gain = value;
                    m_NeedApply |= CalApplyMask.CalFilter;
                }
            }
        }
        #endregion
        #region IFeldsparAlignment Members

        /// <summary>
        /// Gets or sets the calibration DC offset for I.
        /// </summary>
        public double DCOffsetI
        {
            get { return this.dcI; }
            set
            {
                if (value != this.dcI)
                {
                    this.dcI = value;
                    // DC offsets have their own flag, separate from the filter flag.
                    m_NeedApply |= CalApplyMask.DcOffset;
                }
            }
        }

        /// <summary>
        /// Gets or sets the calibration DC offset for Q.
        /// </summary>
        public double DCOffsetQ
        {
            get { return this.dcQ; }
            set
            {
                if (value != this.dcQ)
                {
                    this.dcQ = value;
                    m_NeedApply |= CalApplyMask.DcOffset;
                }
            }
        }

        /// <summary>
        /// Gets or sets the input configuration for I.
        /// </summary>
        /// <value><see cref="Agilent.CommonBaseband.HWControl.InputConfig" /></value>
        public InputConfig InputConfigI
        {
            get { return this.m_InputConfigI; }
            set
            {
                if (value != this.m_InputConfigI)
                {
                    this.m_InputConfigI = value;
                    m_NeedApply |= CalApplyMask.CalFilter;
                }
            }
        }

        /// <summary>
        /// Gets or sets the input configuration for Q.
        /// </summary>
        /// <value><see cref="Agilent.CommonBaseband.HWControl.InputConfig" /></value>
        public InputConfig InputConfigQ
        {
            get { return this.m_InputConfigQ; }
            set
            {
                if (value != this.m_InputConfigQ)
                {
                    this.m_InputConfigQ = value;
                    m_NeedApply |= CalApplyMask.CalFilter;
                }
            }
        }
        /// <summary>
        /// Gets or sets the calibration parts that need to be applied.
        /// </summary>
        public CalApplyMask NeedApply
        {
            get { return m_NeedApply; }
            // Replaces the whole mask, unlike the other setters, which only OR flags in.
            set { m_NeedApply = value; }
        }

        /// <summary>
        /// Gets or sets the time skew applied to the I correction filter.
        /// </summary>
        public double SkewI
        {
            get { return m_SkewI; }
            set
            {
                if (value != m_SkewI)
                {
                    m_SkewI = value;
                    // A skew change sets all flags, not only the filter flag.
                    m_NeedApply |= CalApplyMask.All;
                }
            }
        }

        /// <summary>
        /// Gets or sets the time skew applied to the Q correction filter.
        /// </summary>
        public double SkewQ
        {
            get { return m_SkewQ; }
            set
            {
                if (value != m_SkewQ)
                {
                    m_SkewQ = value;
                    m_NeedApply |= CalApplyMask.All;
                }
            }
        }
        #endregion

        /// <summary>
        /// Converts Bbiq correction coefficients from the time domain to a frequency response.
        /// </summary>
        /// <param name="coef">Bbiq cal coefficients in the time domain</param>
        /// <returns>Frequency response representation.</returns>
        public static double[] CorrectionToFrequencyResponse(double[] coef)
        {
            int nnyquist;
            double nyquistScale;

            // Derives the transform exponent from the coefficient count; a scale of exactly 0.5
            // lowers it by one.
            Feldspar.FractionExponent(coef.Length, out nyquistScale, out nnyquist);

            if (nyquistScale == 0.5) nnyquist--;
            int nf = 1 << nnyquist;
            // Holds nf + 2 values so the packed real transform can be spread out, which limits
            // coef to at most nf + 2 entries.
            var xp = new double[nf + 2];
            Array.Copy(coef, xp, coef.Length);
            Dsp.FftReal(xp, nf, 1);
            // Moves the value the real transform leaves in xp[1] to xp[nf] and clears xp[1].
            xp[nf] = xp[1];
            xp[1] = 0;
            return xp;
        }
    }
}
