/*
 * Holds the settings of an EMC scan engine (the chosen measurement, the STFFT window and sizes,
 * detector modes and rates, averager settings and the quasi-peak and RMS meter coefficients) as
 * plain values plus one shared dirty flag. Nearly every setter compares the new value with the
 * stored one and raises m_NeedApply only on a real change, so writing the same settings again
 * leaves the flag as it was. Within this class the flag is only ever set to true, by Reset and by
 * the setters. Because it is internal, other code in the assembly can read it and lower it. The
 * constructor calls Reset, and Available gates ActiveMeasurement: while it is false, None is the
 * only measurement that can be chosen.
 */
using System;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>
    /// This class contains the settings of the EMC (emission measurement) time-domain scan engine:
    /// the STFFT, its window, and the detectors and meters that the Receiver writes to the RxFpga on Apply.
    /// Rates are the values themselves; the Receiver writes rate - 1 where the register counts from zero.
    /// </summary>
    public class EMC
    {
        public enum MeasurementType { None, MonitorSpectrum, StripChart, TimeDomain, FastPower }
        public enum EMCState { Stop, Run, Pause }
        /// <summary>Values of the output FIFO's capture-mode bit.</summary>
        public enum FIFOCaptureModes { Sequential = 0, Bitmapped = 1 }
        /// <summary>Values of the output FIFO's read-mode bit.</summary>
        public enum FIFOReadModes { ReadAndFlow = 0, ReadWithHold = 1 }
        /// <summary>Values of the CISPR band select field.</summary>
        public enum CISPRBandTypes { None = 0 }
        /// <summary>Values of a detector select field.</summary>
        public enum DetectorModes { Off = 0, Peak, QuasiPeak, EMIAverage, RMSAverage }

        /// <summary>
        /// Sets the size of both detector arrays, so detector indexes run from 0 to 3;
        /// GetDetectorMode and SetDetectorMode throw IndexOutOfRangeException outside that range.
        /// </summary>
        public const int DetectorCount = 4;

        /// <summary>
        /// Nothing in this class lowers this flag; Reset and every setter that sees a changed value
        /// raise it.
        /// </summary>
        internal bool m_NeedApply = true; // if true, the EMC registers need to be written

        private bool m_Initialized;
        private bool m_Available;
        private MeasurementType m_ActiveMeasurement;
        private IEmcFftWindow m_FftWindow;
        private int m_FFTLength, m_WindowLength, m_OverlapFactor, m_NumberOfCaptureBlock;
        /// <summary>
        /// Both arrays are allocated once and reused: Reset refills them in place instead of
        /// replacing them, so an array reference taken from DetectorScaleFactors stays valid across
        /// Reset, and writing its elements does not raise m_NeedApply.
        /// </summary>
        private DetectorModes[] m_DetectorModes = new DetectorModes[DetectorCount];
        private double[] m_DetectorScaleFactors = new double[DetectorCount];
        private int m_DetectorUpSampleRate, m_DetectorDownSampleRate, m_DetectorDecimationRate;
        private int m_EMIAvgDetectorUpSampleRate, m_EMIAvgDetectorDownSampleRate, m_EMIAvgDetectorDecimationRate;
        private int m_StandardDetectorUpSampleRate, m_StandardDetectorDownSampleRate, m_StandardDetectorDecimationRate;
        private float m_AveragerScaleFactor, m_EMIAvgAveragerScaleFactor;
        private int m_EMIAvgForwardCoefficient, m_EMIAvgReverseCoefficient, m_SlidingAveragerBypass;
        private int m_AveragerDelay, m_DetectorDelay, m_MeterBinSwappedIndex;
        private double m_QPDK00C, m_QPDK01C, m_QPDK10C, m_QPDK11C, m_QPDK1D, m_QPDDecisionPoint;
        private double m_QPDMeterK0, m_QPDMeterK1, m_QPDMeterK2, m_RMSAvgMeterK0, m_RMSAvgMeterK1, m_RMSAvgMeterK2;

        public EMC()
        {
            Reset();
        }

        /// <summary>
        /// Returns the measurement, window, sizes, detectors, rates and averager scales to defaults
        /// and raises m_NeedApply. The EMI-average coefficients, sliding-averager bypass, delays,
        /// meter bin and all quasi-peak and RMS meter coefficients keep their current values; they
        /// are zero only right after construction.
        /// </summary>
        public void Reset()
        {
            m_Initialized = false;
            m_Available = false;
            m_ActiveMeasurement = MeasurementType.None;
            EMCCurrentState = EMCState.Stop;
            Paused = false;
            // Assigned to the field rather than through FftWindow, so the new window's own
            // NeedsApply keeps whatever its constructor gives it; the engine-wide flag is still
            // raised at the end of Reset.
            m_FftWindow = new EmcGaussianWindow();
            // Going by the FFTLength description, code 10 means log2 of the FFT length is 14,
            // which gives a 16384-point FFT.
            m_FFTLength = 10;
            m_WindowLength = 0;
            m_OverlapFactor = 1;
            m_NumberOfCaptureBlock = 1;
            for (int i = 0; i < DetectorCount; i++)
            {
                m_DetectorModes[i] = DetectorModes.Off;
                m_DetectorScaleFactors[i] = 1.0;
            }
            // Chained assignment sets all three rates of each group; with rate - 1 written where
            // the register counts from zero, these defaults of 1 put 0 in every rate field.
            m_DetectorUpSampleRate = m_DetectorDownSampleRate = m_DetectorDecimationRate = 1;
            m_EMIAvgDetectorUpSampleRate = m_EMIAvgDetectorDownSampleRate = m_EMIAvgDetectorDecimationRate = 1;
            m_StandardDetectorUpSampleRate = m_StandardDetectorDownSampleRate = m_StandardDetectorDecimationRate = 1;
            m_AveragerScaleFactor = m_EMIAvgAveragerScaleFactor = 1.0f;
            m_NeedApply = true;
        }

        /// <summary>
        /// Initialized, EMCCurrentState and Paused are plain values: changing them does not raise
        /// m_NeedApply.
        /// </summary>
        public bool Initialized {
            get {return m_Initialized;}
            set {m_Initialized = value;}
        }
        /// <summary>Whether the hardware has the EMC engine; without it no measurement can be made active.</summary>
        public bool Available {
            get {return m_Available;}
            // Turning availability off drops the active measurement to None by writing the field
            // directly, so that drop by itself does not raise m_NeedApply. Turning availability
            // back on does not restore the earlier measurement.
            set {if (value == false) m_ActiveMeasurement = MeasurementType.None;
                    m_Available = value;}
        }
        public MeasurementType ActiveMeasurement {
            get {return m_ActiveMeasurement;}
            // Ignored unless the engine is available or the value is None, and also ignored when
            // the value is unchanged. For example, with Available false, setting TimeDomain leaves
            // None in place and the flag untouched, while setting None is always accepted.
            set {if ((m_Available || (value == MeasurementType.None)) && value != m_ActiveMeasurement) {m_ActiveMeasurement = value; m_NeedApply = true;}}
        }
        /// <summary>The state the STFFT engine was left in by the Receiver.</summary>
        public EMCState EMCCurrentState { get; set; }
        /// <summary>Whether the STFFT engine is paused.</summary>
        public bool Paused { get; set; }

        /// <summary>The STFFT window: an EmcGaussianWindow or an EmcTukeyWindow.</summary>
        public IEmcFftWindow FftWindow {
            get {return m_FftWindow;}
            // Uses reference inequality, so assigning the same window object again does nothing; a
            // different window gets its own NeedsApply set as well as the engine's m_NeedApply.
            set {if (value != m_FftWindow) {m_FftWindow = value; m_FftWindow.NeedsApply = true; m_NeedApply = true;}}
        }
        /// <summary>The FFT block size code (log2 of the FFT length less 4).</summary>
        public int FFTLength {
            get {return m_FFTLength;}
            set {if (value != m_FFTLength) {m_FFTLength = value; m_NeedApply = true;}}
        }
        /// <summary>The window length code.</summary>
        public int WindowLength {
            get {return m_WindowLength;}
            set {if (value != m_WindowLength) {m_WindowLength = value; m_NeedApply = true;}}
        }
        public int OverlapFactor {
            get {return m_OverlapFactor;}
            set {if (value != m_OverlapFactor) {m_OverlapFactor = value; m_NeedApply = true;}}
        }
        public int NumberOfCaptureBlock {
            get {return m_NumberOfCaptureBlock;}
            set {if (value != m_NumberOfCaptureBlock) {m_NumberOfCaptureBlock = value; m_NeedApply = true;}}
        }

        public DetectorModes GetDetectorMode(int detector) { return m_DetectorModes[detector]; }
        /// <summary>
        /// The mode is checked only against the one detector's current mode, so changing one
        /// detector does not affect the others.
        /// </summary>
        public void SetDetectorMode(int detector, DetectorModes mode)
        {
            if (mode != m_DetectorModes[detector]) {m_DetectorModes[detector] = mode; m_NeedApply = true;}
        }
        /// <summary>The scale of each detector's readings, applied by GetEMCMeterReadings and GetEMCBarReadings.</summary>
        public double[] DetectorScaleFactors { get {return m_DetectorScaleFactors;} }

        /// <summary>
        /// The detector, EMI-average and standard groups each hold an up-sample, a down-sample and
        /// a decimation rate. Each setter takes any int, including 0 or negative values, without a
        /// range check.
        /// </summary>
        public int DetectorUpSampleRate {
            get {return m_DetectorUpSampleRate;}
            set {if (value != m_DetectorUpSampleRate) {m_DetectorUpSampleRate = value; m_NeedApply = true;}}
        }
        public int DetectorDownSampleRate {
            get {return m_DetectorDownSampleRate;}
            set {if (value != m_DetectorDownSampleRate) {m_DetectorDownSampleRate = value; m_NeedApply = true;}}
        }
        public int DetectorDecimationRate {
            get {return m_DetectorDecimationRate;}
            set {if (value != m_DetectorDecimationRate) {m_DetectorDecimationRate = value; m_NeedApply = true;}}
        }
        public int EMIAvgDetectorUpSampleRate {
            get {return m_EMIAvgDetectorUpSampleRate;}
            set {if (value != m_EMIAvgDetectorUpSampleRate) {m_EMIAvgDetectorUpSampleRate = value; m_NeedApply = true;}}
        }
        public int EMIAvgDetectorDownSampleRate {
            get {return m_EMIAvgDetectorDownSampleRate;}
            set {if (value != m_EMIAvgDetectorDownSampleRate) {m_EMIAvgDetectorDownSampleRate = value; m_NeedApply = true;}}
        }
        public int EMIAvgDetectorDecimationRate {
            get {return m_EMIAvgDetectorDecimationRate;}
            set {if (value != m_EMIAvgDetectorDecimationRate) {m_EMIAvgDetectorDecimationRate = value; m_NeedApply = true;}}
        }
        public int StandardDetectorUpSampleRate {
            get {return m_StandardDetectorUpSampleRate;}
            set {if (value != m_StandardDetectorUpSampleRate) {m_StandardDetectorUpSampleRate = value; m_NeedApply = true;}}
        }
        public int StandardDetectorDownSampleRate {
            get {return m_StandardDetectorDownSampleRate;}
            set {if (value != m_StandardDetectorDownSampleRate) {m_StandardDetectorDownSampleRate = value; m_NeedApply = true;}}
        }
        public int StandardDetectorDecimationRate {
            get {return m_StandardDetectorDecimationRate;}
            set {if (value != m_StandardDetectorDecimationRate) {m_StandardDetectorDecimationRate = value; m_NeedApply = true;}}
        }
        /// <summary>
        /// The change test is a float comparison; assigning NaN raises m_NeedApply every time,
        /// since NaN never equals itself.
        /// </summary>
        public float AveragerScaleFactor {
            get {return m_AveragerScaleFactor;}
            set {if (value != m_AveragerScaleFactor) {m_AveragerScaleFactor = value; m_NeedApply = true;}}
        }
        public float EMIAvgAveragerScaleFactor {
            get {return m_EMIAvgAveragerScaleFactor;}
            set {if (value != m_EMIAvgAveragerScaleFactor) {m_EMIAvgAveragerScaleFactor = value; m_NeedApply = true;}}
        }
        public int EMIAvgForwardCoefficient {
            get {return m_EMIAvgForwardCoefficient;}
            set {if (value != m_EMIAvgForwardCoefficient) {m_EMIAvgForwardCoefficient = value; m_NeedApply = true;}}
        }
        public int EMIAvgReverseCoefficient {
            get {return m_EMIAvgReverseCoefficient;}
            set {if (value != m_EMIAvgReverseCoefficient) {m_EMIAvgReverseCoefficient = value; m_NeedApply = true;}}
        }
        public int SlidingAveragerBypass {
            get {return m_SlidingAveragerBypass;}
            set {if (value != m_SlidingAveragerBypass) {m_SlidingAveragerBypass = value; m_NeedApply = true;}}
        }
        public int AveragerDelay {
            get {return m_AveragerDelay;}
            set {if (value != m_AveragerDelay) {m_AveragerDelay = value; m_NeedApply = true;}}
        }
        public int DetectorDelay {
            get {return m_DetectorDelay;}
            set {if (value != m_DetectorDelay) {m_DetectorDelay = value; m_NeedApply = true;}}
        }
        /// <summary>The FFT bin whose max hold the meters read, in the FFT's swapped order.</summary>
        public int MeterBinSwappedIndex {
            get {return m_MeterBinSwappedIndex;}
            set {if (value != m_MeterBinSwappedIndex) {m_MeterBinSwappedIndex = value; m_NeedApply = true;}}
        }

        // Quasi-peak detector charge/discharge coefficients and decision point.
        public double QPDK00C { get {return m_QPDK00C;} set {if (value != m_QPDK00C) {m_QPDK00C = value; m_NeedApply = true;}} }
        /// <summary>
        /// The change test is exact double equality, so a value that differs only in its last bit
        /// still raises m_NeedApply.
        /// </summary>
        public double QPDK01C { get {return m_QPDK01C;} set {if (value != m_QPDK01C) {m_QPDK01C = value; m_NeedApply = true;}} }
        public double QPDK10C { get {return m_QPDK10C;} set {if (value != m_QPDK10C) {m_QPDK10C = value; m_NeedApply = true;}} }
        public double QPDK11C { get {return m_QPDK11C;} set {if (value != m_QPDK11C) {m_QPDK11C = value; m_NeedApply = true;}} }
        public double QPDK1D { get {return m_QPDK1D;} set {if (value != m_QPDK1D) {m_QPDK1D = value; m_NeedApply = true;}} }
        public double QPDDecisionPoint { get {return m_QPDDecisionPoint;} set {if (value != m_QPDDecisionPoint) {m_QPDDecisionPoint = value; m_NeedApply = true;}} }

        // Indicating-meter coefficients of the quasi-peak and RMS-average detectors.
        public double QPDMeterK0 { get {return m_QPDMeterK0;} set {if (value != m_QPDMeterK0) {m_QPDMeterK0 = value; m_NeedApply = true;}} }
        public double QPDMeterK1 { get {return m_QPDMeterK1;} set {if (value != m_QPDMeterK1) {m_QPDMeterK1 = value; m_NeedApply = true;}} }
        public double QPDMeterK2 { get {return m_QPDMeterK2;} set {if (value != m_QPDMeterK2) {m_QPDMeterK2 = value; m_NeedApply = true;}} }
        /// <summary>
        /// Like the quasi-peak meter coefficients, these three are zero until they are set, and
        /// Reset does not return them to zero.
        /// </summary>
        public double RMSAvgMeterK0 { get {return m_RMSAvgMeterK0;} set {if (value != m_RMSAvgMeterK0) {m_RMSAvgMeterK0 = value; m_NeedApply = true;}} }
        public double RMSAvgMeterK1 { get {return m_RMSAvgMeterK1;} set {if (value != m_RMSAvgMeterK1) {m_RMSAvgMeterK1 = value; m_NeedApply = true;}} }
        public double RMSAvgMeterK2 { get {return m_RMSAvgMeterK2;} set {if (value != m_RMSAvgMeterK2) {m_RMSAvgMeterK2 = value; m_NeedApply = true;}} }
    }
}
