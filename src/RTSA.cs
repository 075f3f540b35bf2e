/*
 * Holds the settings the FPGA uses for its real-time spectrum calculations and for the display:
 * histogram bin sizes, the display multiplier and offset, the FFT window and its length, overlap,
 * detector modes, and the PvT and trigger settings. Most setters store a value only when it
 * differs and then set m_NeedApply, which marks that the FPGA setup must be sent again. Available
 * gates ActiveMeasurements, and the helper methods turn user units into FPGA values or search for
 * a slice time that fits the clock. Clone gives the copy its own window objects, and GetState
 * writes the settings as XML.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Agilent.PhysicsServices;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>
    /// This class contains variables used to control calculations done in the FPGA and
    /// to set up the display.
    /// </summary>
    public class RTSA : ICloneable
    {
        /// <summary>
        /// FindPrimeFactor tries these three primes first, then scans candidates i + p for each p
        /// in M_Sieve, with i stepping by m_WheelFactor.
        /// </summary>
        private static int[] m_FirstPrimes = { 2, 3, 5 };
        private static int[] M_Sieve = { 7, 11, 13, 17, 19, 23, 29, 31 };

        /// <summary>
        /// This integer defines the length of the FFT.
        /// </summary>
        public const uint FFTLength = 1024;

        /// <summary>
        /// This integer defines the number of displayed frequency bins in the FPGA FFT.
        /// </summary>
        public const uint DispFreqBinsFPGA = 871;

        public const uint Packing = 2;

        /// <summary>
        /// This integer defines the size of the memory used to store the histogram pixels.
        /// There are DispFreqBinsFPGA*DispAmpBinFPGA-1 usable addresses.
        /// This is half the size needed for the full capture because the display pixels
        /// are only a single byte each and the memory can support two pixels per 16 bit address.
        /// </summary>
        public const uint HistogramMemorySize = 24497;

        public const uint OverflowHistogramMemorySize = 262144;

        public const int FFTBlockingPeriod = 8;

        public const int FFTBlockingWidth = 4;

        public const int FirstDifLastFreqBin = 868;

        public const int SecondDifFirstFreqBin = 1;

        /// <summary>
        /// Each value is a single bit, so several measurements can be active at once;
        /// IsMeasurementActive and Proc1Enabled test the bits of m_ActiveMeasurements.
        /// </summary>
        [Flags]
        public enum MeasurementType {
            None        = 0,
            Persistence = 1,
            Spectrum    = 2,
            PowerVersusTime = 4,
            IQPairs     = 8,
        }

        /// <summary>
        /// The integer value is used as an index into m_Windows, so this order must match the array
        /// built in the constructor.
        /// </summary>
        public enum WindowType {
            Nuttal = 0,         //  windows[0]
            BlackmanHarris,     //  windows[1]
            Flattop,            //  windows[2]
            Gauss,              //  windows[3]
            Hann,               //  windows[4]
            Kaiser,             //  windows[5]
            Rectangular         //  windows[6]
        } ;

        public enum DetectorModeType {
            Sample = 0,
            Average,
            Peak,
            Pit,
        } ;

        public enum FMTTriggerStateType {
            idle = 0,
            waiting,
            running,
        } ;

        /// <summary>
        /// Every FPGA-related setter in this class sets this flag to true, and this class never
        /// clears it; because it is internal, other code in the assembly can.
        /// </summary>
        internal bool m_NeedApply = true; // if true, calculations in FPGA need to be updated
        /// <summary>
        /// Set to true when the measurement set changes or Available is cleared; the
        /// ActiveMeasurements setter resets it to false when it is given the value already held.
        /// </summary>
        internal bool m_ActiveMeasurementsChange = true;

        // multiplier necessary to convert (amplitude scale * displayMultiplier) to -dBm/100000.0
        private const int m_DisplayMultiplierMax = 0x00FFFFFF;
        /// <summary>
        /// AmplitudeScaleToDisplayMultiplier divides this factor by the scale; for example,
        /// 7.696581e6 / 10 truncates to 769658, the default multiplier, so the default matches a
        /// scale of 10.
        /// </summary>
        private const double m_ScaleToMultiplierConversionFactor = 7.696581e+06;

        private bool m_Initialized;
        private bool m_Available;
        private MeasurementType m_ActiveMeasurements;
        /// <summary>
        /// Both bin counts are used as powers of two by CaptureSize, not as plain counts.
        /// </summary>
        private int m_FrequencyBins;
        private int m_AmplitudeBins;
        // see above comment, display mulitplier is used to convert displayed amplitude to counts in FPGA histogram
        private int m_DisplayMultiplier;
        private int m_DisplayOffset;

        // window params
        private WindowType m_Window;
        /// <summary>
        /// Holds one window object per WindowType, and each remembers its own current length, so
        /// switching Window back restores that window's previous length.
        /// </summary>
        private IFFTWindow[] m_Windows;

        // overlap params
        private bool m_OverlapEnabled;
        private int m_OverlapPoints;

        // fft params
        private bool m_LinearMode;
        private int m_GainShiftFactor;
        private double m_LinearMultiplier;      // used for amplitude in log mode = linear counts/dbm * 100000

        // spectrum/spectrogram parameter, accumulation and frequency domain detector
        private DetectorModeType m_DetectorMode;
        private double m_HistogramUpdateRate;
        private int m_NumFFTsPerUpdate;

        private bool m_AutoSwapping;
        private bool m_AutoSwapAvailable;

        private bool m_CompressOverflowHistogram;
        private bool m_CompressedOverflowHistogramAvailable;
        private bool m_WaitForCapTransferDoneAvailable;

        // PvT parameters
        private DetectorModeType m_PvtDetectorMode;
        private int m_PvTSamplesPerBin;

        // pvt and spectrogram trigger
        private int m_PostTriggerSlices;
        private FMTTriggerStateType m_FMTTriggerState;

        private double m_FMTCenterFrequency;
        private double m_FMTAmplitudeOffset;
        private int m_FMTDisplayedBinsStart;
        private int m_FMTDisplayedBinsStop;

        private int m_TriggerDelaySlices;
        private bool m_PvtMagnitudeTrigger;
        private bool m_FFTBlockingEnabled;

        private Tuple<long, uint> m_PvTTriggerLocation;

        private bool m_AlignPvTSpectrogramTrigger;

        /// <summary>
        /// 30 = 2 * 3 * 5, so any number not divisible by 2, 3 or 5 has the form 30k + 1, 7, 11,
        /// 13, 17, 19, 23 or 29; M_Sieve covers these residues, with 31 standing for residue 1.
        /// </summary>
        private const int m_WheelFactor = 30;   // Multiple of 2, 3, and 5 that can be used to increment in factor of 7


        /// <summary>
        /// Sets the defaults. The bin counts of 8 and 8 give a CaptureSize of 256 * 256 = 65536.
        /// </summary>
        public RTSA()
        {
            m_Initialized = false;
            m_Available = false;

            m_FrequencyBins   = 8;
            m_AmplitudeBins   = 8;
            m_DisplayOffset   = 0;
            m_DisplayMultiplier = 769658;
            m_ActiveMeasurements = MeasurementType.None;
            m_ActiveMeasurementsChange = true;
            m_NeedApply       = true;

            m_LinearMode = false;
            m_LinearMultiplier = 0.0;
            m_DetectorMode = DetectorModeType.Average;
            m_HistogramUpdateRate = 0.03;

            // This order must follow the WindowType enum, because every window property indexes
            // this array with (int)m_Window.
            m_Windows = new IFFTWindow[] { new NuttalWindow(), new BlackmanHarrisWindow(), new FlattopWindow(), new GaussWindow(), new HannWindow(), new KaiserWindow(), new RectangularWindow() };
            m_NumFFTsPerUpdate = 10002;
            m_AutoSwapping = false;

            m_PvtDetectorMode = DetectorModeType.Sample;
            m_PvTSamplesPerBin = 2;

            m_PostTriggerSlices = 0;
            m_FMTTriggerState = FMTTriggerStateType.idle;
            m_FFTBlockingEnabled = false;
        }

        public bool Initialized {
	        get {return m_Initialized;}
	        set {if (m_Initialized != value) m_Initialized = value;}
        }
        /// <summary>
        /// Setting false also clears the active measurements and marks them changed, but does not
        /// set m_NeedApply; setting true leaves the measurements as they are.
        /// </summary>
        public bool Available {
	        get {return m_Available;}
	        set {if (value == false) {m_ActiveMeasurements = 0; m_ActiveMeasurementsChange = true;}
                    m_Available = value;}
        }
        /// <summary>
        /// An assignment is ignored entirely unless Available is true or the value is None. A new
        /// value is stored and raises both flags. The same value only clears
        /// m_ActiveMeasurementsChange.
        /// </summary>
        public MeasurementType ActiveMeasurements {
	        get {return m_ActiveMeasurements;}
	        set {if (m_Available || (value == MeasurementType.None)) if (value != m_ActiveMeasurements)
                    {m_ActiveMeasurements = value;  m_NeedApply = true;  m_ActiveMeasurementsChange = true;}
                    else m_ActiveMeasurementsChange = false;}
        }
        /// <summary>
        /// Like most setters below, this one assigns only on a real change and then sets
        /// m_NeedApply; assigning the current value leaves the flag untouched.
        /// </summary>
        public int NumFFTsPerUpdate {
	        get {return m_NumFFTsPerUpdate;}
	        set {if (value != m_NumFFTsPerUpdate) {m_NumFFTsPerUpdate = value; m_NeedApply = true;}}
        }
        public int FrequencyBins {
	        get {return m_FrequencyBins;}
	        set {if (value != m_FrequencyBins) {m_FrequencyBins = value; m_NeedApply = true;}}
        }
        public int AmplitudeBins {
	        get {return m_AmplitudeBins;}
	        set {if (value != m_AmplitudeBins) {m_AmplitudeBins = value; m_NeedApply = true;}}
        }
        /// <summary>
        /// No range check is made here; a multiplier capped to m_DisplayMultiplierMax comes from
        /// AmplitudeScaleToDisplayMultiplier.
        /// </summary>
        public int DisplayMultiplier {
	        get {return m_DisplayMultiplier;}
	        set {if (value != m_DisplayMultiplier) {m_DisplayMultiplier = value; m_NeedApply = true;}}
        }
        public int DisplayOffset {
	        get {return m_DisplayOffset;}
	        set {if (value != m_DisplayOffset) {m_DisplayOffset = value; m_NeedApply = true;}}
        }
        public bool LinearMode {
            get { return m_LinearMode; }
            set { if (value != m_LinearMode) { m_LinearMode = value; m_NeedApply = true; } }
        }
        public double LinearMultiplier {
	        get {return m_LinearMultiplier;}
	        set {if (value != m_LinearMultiplier) {m_LinearMultiplier = value; m_NeedApply = true;}}
        }

        /// <summary>
        /// WindowLengths, WindowLength, WindowRbwRatio, the scale factors and WindowTaps all read
        /// the object selected here. Set Window before WindowLength, or the length goes to the
        /// wrong window.
        /// </summary>
        public WindowType Window {
	        get {return m_Window;}
            set {if (value != m_Window) { m_Window = value; m_NeedApply = true; } }
        }

        public int[] WindowLengths {get { return m_Windows[(int)m_Window].Lengths;} }
        public int WindowLength
        {
            get { return m_Windows[(int)m_Window].CurrentLength; }
            // The length is stored in the currently selected window object, not in this class.
            set {if (m_Windows[(int)m_Window].CurrentLength != value) { m_Windows[(int)m_Window].CurrentLength = value; m_NeedApply = true; } }
        }

        public double WindowRbwRatio {get { return m_Windows[(int)m_Window].RBWRatio;}}
        public int WindowScale { get { return m_Windows[(int)m_Window].ScaleFactor; } }
        public int WindowLinearScale { get { return m_Windows[(int)m_Window].LinearScaleFactor; } }

        public int WindowShiftFactor {get { return m_Windows[(int)m_Window].WindowShiftFactor;} }
        public int GainShiftFactor {
            get {return m_GainShiftFactor;}
            set
            {
                if(m_GainShiftFactor != value)
                {
                    m_NeedApply = true;
                    m_GainShiftFactor = value;
                }
            }
        }

        public int[] WindowTaps {get { return m_Windows[(int)m_Window].Taps;} }

        public bool OverlapEnabled {
            get { return m_OverlapEnabled; }
            set { if (m_OverlapEnabled != value) { m_OverlapEnabled = value; m_NeedApply = true; } }
        }
        public int OverlapPoints {
            get { return m_OverlapPoints; }
            set { if (m_OverlapPoints != value) { m_OverlapPoints = value; m_NeedApply = true; } }
        }

        public DetectorModeType DetectorMode {
            get { return m_DetectorMode; }
            set { if (m_DetectorMode != value) { m_DetectorMode = value; m_NeedApply = true; } }
        }
        public DetectorModeType PvtDetectorMode {
            get { return m_PvtDetectorMode; }
            set { if (m_PvtDetectorMode != value) { m_PvtDetectorMode = value; m_NeedApply = true; } }
        }
        public int PvTSamplesPerBin
        {
            get { return m_PvTSamplesPerBin; }
            set { if (m_PvTSamplesPerBin != value) { m_PvTSamplesPerBin = value; m_NeedApply = true; } }
        }
        public double HistogramUpdateRate
        {
            get { return m_HistogramUpdateRate; }
            set { if (m_HistogramUpdateRate != value) { m_HistogramUpdateRate = value; m_NeedApply = true; } }
        }

        public bool AutoSwapping {
	        get {return m_AutoSwapping;}
	        set {if (m_AutoSwapping != value) { m_AutoSwapping = value; m_NeedApply = true;}}
        }
        /// <summary>
        /// Making the feature unavailable forces AutoSwapping off without setting m_NeedApply.
        /// </summary>
        internal bool AutoSwapAvailable {
	        get {return m_AutoSwapAvailable;}
	        set {m_AutoSwapAvailable = value; if(!m_AutoSwapAvailable) m_AutoSwapping = false;}
        }

        internal bool CompressedOverflowHistogramAvailable
        {
            get { return m_CompressedOverflowHistogramAvailable; }
            // Clearing availability also forces CompressOverflowHistogram off, without setting
            // m_NeedApply.
            set { m_CompressedOverflowHistogramAvailable = value; if (!m_CompressedOverflowHistogramAvailable) m_CompressOverflowHistogram = false; }
        }
        internal bool WaitForCapTransferDoneAvailable
        {
            get { return m_WaitForCapTransferDoneAvailable; }
            set { m_WaitForCapTransferDoneAvailable = value; }
        }

        public bool CompressOverflowHistogram {
            get { return m_CompressOverflowHistogram; }
            // While compression is unavailable, any assignment stores false and leaves m_NeedApply
            // unchanged. Only when it is available does a change raise the flag.
            set { if (m_CompressedOverflowHistogramAvailable) { if (m_CompressOverflowHistogram != value) { m_CompressOverflowHistogram = value; m_NeedApply = true; } } else m_CompressOverflowHistogram = false; }
        }

        /// <summary>
        /// Unlike the FPGA settings above, this and the following FMT properties only store the
        /// value and never set m_NeedApply.
        /// </summary>
        public FMTTriggerStateType FMTTriggerState
        {
            get { return m_FMTTriggerState; }
            set { m_FMTTriggerState = value; }
        }

        public double FMTCenterFrequency
        {
            get { return m_FMTCenterFrequency; }
            set { m_FMTCenterFrequency = value; }
        }

        public double FMTAmplitudeOffset
        {
            get { return m_FMTAmplitudeOffset; }
            set { m_FMTAmplitudeOffset = value; }
        }

        public int FMTDisplayedBinsStart
        {
            get { return m_FMTDisplayedBinsStart; }
            set { m_FMTDisplayedBinsStart = value; }
        }

        public int FMTDisplayedBinsStop
        {
            get { return m_FMTDisplayedBinsStop; }
            set { m_FMTDisplayedBinsStop = value; }
        }

        public int PostTriggerSlices
        {
            get { return m_PostTriggerSlices; }
            set { if (m_PostTriggerSlices != value) { m_PostTriggerSlices = value; m_NeedApply = true; } }
        }

        public int TriggerDelaySlices
        {
            get { return m_TriggerDelaySlices; }
            set { if (m_TriggerDelaySlices != value) { m_TriggerDelaySlices = value; m_NeedApply = true; } }
        }

        public bool AlignPvTSpectrogramTrigger
        {
            get { return m_AlignPvTSpectrogramTrigger; }
            set { if (m_AlignPvTSpectrogramTrigger != value) { m_AlignPvTSpectrogramTrigger = value; m_NeedApply = true; } }
        }

        public bool PvTMagnitudeTrigger
        {
            get { return m_PvtMagnitudeTrigger; }
            set { if (m_PvtMagnitudeTrigger != value) { m_PvtMagnitudeTrigger = value; m_NeedApply = true; } }
        }

        public bool FFTBlockingEnabled
        {
            get { return m_FFTBlockingEnabled; }
            set { if (m_FFTBlockingEnabled != value) { m_FFTBlockingEnabled = value; m_NeedApply = true; } }
        }

        /// <summary>
        /// May be null; PreTriggerSlicesCollected reads Item1 and PreTriggerSliceBin reads Item2,
        /// and both fall back to 0 when no location is set.
        /// </summary>
        public Tuple<long,uint> PvTTriggerLocation
        {
            get { return m_PvTTriggerLocation; }
            set { m_PvTTriggerLocation = value; }
        }

        /// <summary>
        /// Both bin counts are exponents, so the defaults of 8 and 8 give 2^8 * 2^8 = 65536
        /// entries.
        /// </summary>
        internal int CaptureSize { get { return (1 << m_AmplitudeBins) * (1 << m_FrequencyBins); } }

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone alone would leave both objects sharing one m_Windows array, so a length
        /// change in the copy would show in the original. New window instances are built with their
        /// parameterless constructors, and only CurrentLength is carried over.
        /// </summary>
        public object Clone()
        {
          RTSA copy = (RTSA)this.MemberwiseClone();
          copy.m_Windows = new IFFTWindow[m_Windows.Length];      // each window holds its length in use: the copy gets its own
          for (int i = 0; i < m_Windows.Length; i++)
          {
            copy.m_Windows[i] = (IFFTWindow)Activator.CreateInstance(m_Windows[i].GetType());
            copy.m_Windows[i].CurrentLength = m_Windows[i].CurrentLength;
          }
          return copy;
        }

        #endregion

        /// <summary>
        /// Restores most constructor defaults. It leaves the window choice and lengths,
        /// LinearMultiplier, NumFFTsPerUpdate, PvTSamplesPerBin, overlap, gain shift,
        /// TriggerDelaySlices and FFTBlockingEnabled as they are, and it also clears
        /// PvTMagnitudeTrigger.
        /// </summary>
        public void Reset()
        {
            m_Initialized = false;
            m_Available = false;

            m_FrequencyBins = 8;
            m_AmplitudeBins = 8;
            m_DisplayOffset = 0;
            m_DisplayMultiplier = 769658;
            m_ActiveMeasurements = MeasurementType.None;
            m_ActiveMeasurementsChange = true;
            m_NeedApply = true;

            m_LinearMode = false;
            m_DetectorMode = DetectorModeType.Average;
            m_HistogramUpdateRate = 0.03;
            m_AutoSwapping = false;

            m_PvtDetectorMode = DetectorModeType.Sample;
            m_PostTriggerSlices = 0;
            m_FMTTriggerState = FMTTriggerStateType.idle;
            m_PvtMagnitudeTrigger = false;
        }

        /// <summary>
        /// A scale of zero or below is treated as 10. For example, scale 10 gives 769658. Scale 0.1
        /// gives 76,965,810, which is above 0x00FFFFFF (16,777,215), so the cap is returned.
        /// </summary>
        public int AmplitudeScaleToDisplayMultiplier(double scale)
        {
            if (scale <= 0)
                scale = 10;

            int dispMult = (int)(m_ScaleToMultiplierConversionFactor / scale);
            if (dispMult < m_DisplayMultiplierMax)
                return dispMult;
            else
                return m_DisplayMultiplierMax;
        }

        /// <summary>
        /// The smallest scale that does not hit the multiplier cap is 7.696581e6 / 16,777,215,
        /// about 0.459; smaller scales all map to the capped multiplier.
        /// </summary>
        public double MinAmplitudeScale()
        {
            return m_ScaleToMultiplierConversionFactor / m_DisplayMultiplierMax;
        }

        /// <summary>
        /// Only zero or negative offsets count: a positive offset gives 0, and -25.5 gives
        /// 2,550,000, truncated toward zero by the int cast.
        /// </summary>
        public int AmplitudeOffsetToDisplayOffset(double offset)
        {
            if (offset > 0)
                return 0;
            return (int)(offset * -100000);
        }

        /// <summary>
        /// Returns false only when the RTSA is available, some measurement is active, and neither
        /// Persistence nor IQPairs is among them. For example, Spectrum | PowerVersusTime gives
        /// false, while Spectrum | Persistence, None, or an unavailable RTSA gives true.
        /// </summary>
        public bool Proc1Enabled ()
        {
            if (m_Available && (m_ActiveMeasurements != MeasurementType.None) &&
                        !m_ActiveMeasurements.HasFlag(MeasurementType.Persistence) &&
                        !m_ActiveMeasurements.HasFlag(MeasurementType.IQPairs))
                return false;
            return true;
        }

        public long PreTriggerSlicesCollected()
        {
            return m_PvTTriggerLocation == null ? 0 : m_PvTTriggerLocation.Item1;
        }

        public uint PreTriggerSliceBin()
        {
            return m_PvTTriggerLocation == null ? 0 : m_PvTTriggerLocation.Item2;
        }

        /// <summary>
        /// Returns the smallest prime factor of a value of 2 or more, and throws for 0 and 1.
        /// Example 77: it is not divisible by 2, 3 or 5, the limit is 8, and i = 0 tests 7 first,
        /// returning 7. For the prime 97 the limit is 9: no candidate from 7 to 31 divides it, and
        /// i = 30 ends the loop, so 97 itself is returned.
        /// </summary>
        private int FindPrimeFactor(int value)
        {
            if (value == 0 || value == 1)
                throw new ArgumentException("invalid value for PrimeFactor");

            foreach (int pp in m_FirstPrimes)
                if ((value % pp) == 0)
                    return pp;
            int maxFactor = (int)(Math.Sqrt(value));
            for (int i = 0; i < maxFactor; i += m_WheelFactor)
                foreach (int pp in M_Sieve)
                {
                    if ((value % (i + pp)) == 0)
                        return i + pp;
                }
            return value;
        }

        /// <summary>
        /// Returns 1 followed by each distinct prime factor once, because the inner loop divides
        /// out every power of a prime before searching again. For example, 360 gives [1, 2, 3, 5],
        /// and values of 1 or less give just [1].
        /// </summary>
        private List<int> PrimeFactors(int value)
        {
            List<int> factors = new List<int>();
            factors.Add((int)1);
            while (value > 1)
            {
                int thePrime = FindPrimeFactor(value);
                factors.Add(thePrime);
                while ((value != 1) && ((value % thePrime) == 0))
                    value /= thePrime;
            }
            return factors;
        }

        /// <summary>
        /// Clamps the slice time to at least 200 µs and to at least two FFT lengths of samples. It
        /// then searches upward from a PvT period, in samples per bin, whose 1024-sample multiple
        /// can be split into an FFT step of at least minSampleOffset. The returned slice time
        /// always equals pvtSamplesPerBin * 1024 / sampleRate.
        /// </summary>
        public double AdjustSliceTime(double sampleRate, double clockRate, double sliceTime, out uint pvtSamplesPerBin, out uint numSpectrogramFFTs, uint fftOverlapIn, out uint fftOverlap)
        {
            double retSliceTime = sliceTime;
            if (retSliceTime < 200e-6)
                retSliceTime = 200e-6;

            if (retSliceTime < 2.0 * FFTLength / sampleRate)
                retSliceTime = 2.0 * FFTLength / sampleRate;

            double log2 = Math.Log(2.0);
            // Example with sampleRate 100e6, clockRate 300e6 and sliceTime 1e-3: minSampleOffset =
            // ceil(341.33) = 342, numSamples = round(292.4) = 292, and pvtPeriod = round(97.52) =
            // 98.
            double minSampleOffset = Math.Ceiling(sampleRate * FFTLength / clockRate);
            double numSamples = Math.Round(sampleRate * retSliceTime / minSampleOffset);
            double pvtPeriod = Math.Round(minSampleOffset * numSamples / FFTLength);
            // Each pass tries the FFT step p * 2^k, with k ≥ 1, for each factor p of the period
            // and keeps the smallest that reaches minSampleOffset. For 98 the factors are [1, 2,
            // 7], giving 512, 512 and 7 * 64 = 448, so the step is 448. That gives 100352 / 448 =
            // 224 FFTs, a slice of 1.00352 ms and an overlap of 576, which ends the loop for
            // fftOverlapIn 512.
            do
            {
                double sampleCnt = pvtPeriod * FFTLength;
                List<int> primes = PrimeFactors((int)pvtPeriod);
                double updateRate = Double.MaxValue;
                foreach (int p in primes)
                {
                    double multiplier = Math.Ceiling(Math.Log(minSampleOffset / p) / log2);
                    if (multiplier > 0)
                    {
                        double newUpdateRate = p * Math.Pow(2, multiplier);
                        if ((newUpdateRate >= minSampleOffset) && (newUpdateRate < updateRate))
                            updateRate = newUpdateRate;
                    }
                }
                // No factor produced a step with a positive power of two, so the minimum FFT step
                // is used as it stands.
                if (updateRate == Double.MaxValue)
                    updateRate = minSampleOffset;
                double FFTUpdates = sampleCnt / updateRate;
                retSliceTime = FFTUpdates * updateRate / sampleRate;
                pvtSamplesPerBin = (uint)pvtPeriod;
                numSpectrogramFFTs = (uint) FFTUpdates;
                fftOverlap = FFTLength - (uint)updateRate;
                pvtPeriod++;
            } while ((fftOverlap < (fftOverlapIn/2)) || (retSliceTime < 200e-6));

            return retSliceTime;
        }

        /// <summary>
        /// Sets the window type before its length, because WindowLength works on the selected
        /// window. It then doubles the length, at most once per available length, while ifBW
        /// divided by the window's RBW ratio stays above maxRBW.
        /// </summary>
        public void SetupWindow(WindowType userWindowType, int userWindowLength, double ifBW, double maxRBW)
        {
            Window = userWindowType;
            WindowLength = userWindowLength;
            // setup RBW to be as low as possible (up to max supported RBW) for reasonable robustness of response measurements
            double temp = ifBW / WindowRbwRatio;
            if (temp > maxRBW)
            {
                // double window length until RBW is below max or no more lengths available
                int count = 0;
                do
                {
                    WindowLength *= 2;
                    temp = ifBW / WindowRbwRatio;
                    count++;
                } while (temp > maxRBW && count < WindowLengths.Length);
            }
        }

        /// <summary>
        /// True when any bit of the argument is active, so passing None always gives false.
        /// </summary>
        public bool IsMeasurementActive(MeasurementType measurement)
        {
            return (m_ActiveMeasurements & measurement) != 0;
        }

        /// <summary>
        /// Appends one setting element per field to the given node and returns that same node.
        /// Window lengths are written as one comma-separated list in m_Windows order. Fields such
        /// as CompressOverflowHistogram, FFTBlockingEnabled and AlignPvTSpectrogramTrigger are not
        /// written.
        /// </summary>
        public XmlNode GetState(XmlDocument xmlDoc, XmlNode node)
        {
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "Available", m_Available.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "ActiveMeasurements", m_ActiveMeasurements.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "FrequencyBins", m_FrequencyBins.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "AmplitudeBins", m_AmplitudeBins.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "DisplayMultiplier", m_DisplayMultiplier.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "DisplayOffset", m_DisplayOffset.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "Window", m_Window.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "Windows", string.Join(",", Array.ConvertAll(m_Windows, window => window.CurrentLength.ToString()))));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "OverlapEnabled", m_OverlapEnabled.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "OverlapPoints", m_OverlapPoints.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "LinearMode", m_LinearMode.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "GainShiftFactor", m_GainShiftFactor.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "LinearMultiplier", m_LinearMultiplier.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "DetectorMode", m_DetectorMode.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "HistogramUpdateRate", m_HistogramUpdateRate.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "NumFFTsPerUpdate", m_NumFFTsPerUpdate.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "AutoSwapping", m_AutoSwapping.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "AutoSwapAvailable", m_AutoSwapAvailable.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "PvtDetectorMode", m_PvtDetectorMode.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "PvtSamplerPerBin", m_PvTSamplesPerBin.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "PostTriggerSlices", m_PostTriggerSlices.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "FMTTriggerState", m_FMTTriggerState.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "TriggerDelaySlices", m_TriggerDelaySlices.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "PvTMagnitudeTrigger", m_PvtMagnitudeTrigger.ToString()));

            return node;
        }
    }

}
