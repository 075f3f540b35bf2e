using System;
using System.Xml;

namespace Agilent.CommonBaseband.HWControl
{
/// <summary>
/// Retrieve, analyze, and output signals in the measurement block's radio interface. 
/// Most channel setup parameters are supported, including support for the decimation filter.
/// </summary>
/// <remarks>
/// <para>Radio configurations that include a measurement block support several input and output signals that are addressable as one or more channels. 
/// A software interface between the MATLAB interpreter and the measurement block enables control.
/// Use this class to control radio interface input channel setup parameters and initiate signal analysis. 
/// The class stores channel input parameters, calculates a single radio input signal's resultant properties based on parameter settings, and enables you to retrieve and view analyzed signal data and output signal information. 
/// To access methods for controlling the measurement block and obtaining output channel settings, use the measurement block device class 
/// <see cref="Agilent.CommonBaseband.HWControl.Receiver"/>.
/// </para>
/// <para>Retrieve a ReceiverChannel object for a radio input interface from a 
/// <see cref="Agilent.CommonBaseband.HWControl.Receiver"/> object for that interface using the ReceiverChannels property.
/// </para>
/// </remarks>
/// <example>
/// Use ReceiverChannel to set up a radio input signal and initiate acquisition and analysis for that signal.
/// <code language="matlab">
/// recvr = device('M9202A_Rx1434.2to1454.2MHz_1024MBfpga941bbf8');
/// chan = recvr.ReceiverChannels(1);
/// chan.FifoMode = 1;
/// chan.InputSampleRate = 80.0e6;
/// chan.InputDataSelect = 'Complex';
/// chan.InputFilter.Shape = 'RootRaisedCosine';
/// chan.InputFilter.Bandwidth = chan.InputSampleRate/2;
/// chan.InputFilter.Alpha = 0.22;
/// chan.SampleRate = 20.0e6;
/// chan.ChannelFilter.DesiredDynamicRange = 200;
/// chan.DataSampleSize = 'Size32Bits';
/// chan.OutputDataType = 'Complex';
/// chan.AutoDataOutput = true;
/// chan.BlockSize = 1024;
/// chan.BlocksPerCapture = 1000;
/// data = chan.AnalyzeRealTime(false);</code>
/// </example>
public class ReceiverChannel : ICloneable
    {
        /// <summary>
        /// Options for retrieved data representation. 
        /// </summary>
        /// <remarks>
        /// These enumerations are available as strings to the MATLAB interpreter by using the enumeration name in single-quotes: 
        /// <p>
        /// <c>chan.OutputDataType = 'Log'</c>
        /// </p>
        /// </remarks>
        public enum DataTypes
        {
            /// <summary>
            /// returned data is complex I+jQ
            /// </summary>
            Complex = 0,
            /// <summary>
            /// returned data is magnitude and phase |I+jQ|nΘ
            /// </summary>
            Polar = 1,
            /// <summary>
            /// returned data is magnitude in log scale 20.log10|I+jQ|
            /// </summary>
            Log = 2,
            /// <summary>
            /// returned data is magnitude and phase |I+jQ|2nΘ
            /// </summary>
            MagnitudeSquared = 3 
        }
        /// <summary>
        /// Options for input data format. 
        /// </summary>
        /// <remarks>
        /// These enumerations are available as strings to the MATLAB interpreter by using the enumeration name in single-quotes: 
        /// <p>
        /// chan.InputDataSelect = 'Size32Bits'
        /// </p>
        /// </remarks>
        public enum DataSelection
        { 
            /// <summary>
            /// disables data acquisition
            /// </summary>
            Off = 0, 
            /// <summary>
            /// acquire real (I only) data
            /// </summary>
            RealI = 1, 
            /// <summary>
            /// acquire data from the imaginary channel (Q only), which isn't typical.
            /// </summary>
            RealQ = 2, 
            /// <summary>
            /// acquire data as full complex (I+jQ)
            /// </summary>
            Complex = 3
        }

        /// <summary>
        /// Options for the format or size to which the measurement block rounds the input data values. 
        /// </summary>
        /// <remarks>
        /// These enumerations are available as strings to the MATLAB interpreter by using the enumeration name in single-quotes: 
        /// <p>
        /// <c>chan.DataSampleSize = 'Size32Bits'</c>
        /// </p>
        /// </remarks>
        public enum DataSizes
        { 
            Size32Bits = 0,
            Size64Bits = 1 
        }

        /// <summary>
        /// Options for controlling receiver input triggering.
        /// </summary>
        /// <remarks>
        /// These enumerations are available as strings to the MATLAB interpreter by using the enumeration name in single-quotes: 
        /// <p>
        /// <c>chan.TriggerSource = 'Auto'</c>
        /// </p>
        /// </remarks>
        public enum TriggerSources
        { 
            /// <summary>
            /// triggering is not used; allows the receiver to free run
            /// </summary>
            Running = -1, 
            Off = 0, 
            /// <summary>
            /// reserved--not currently available
            /// </summary>
            External = 1, 
            /// <summary>
            /// trigger acquisition when real input data slope matches threshold value.
            /// </summary>
            AdcI =  2,
            /// <summary>
            /// trigger acquisition when imaginary input (Q) data slope matches threshold value.
            /// </summary>
            AdcQ =  3,
            /// <summary>
            /// initiate a voltage source servo cycle
            /// </summary>
            StepCal =  4,
            PvT =  5,
            Auto =  6,
            /// <summary>
            /// trigger acquisition when all input data slope matches threshold value.
            /// </summary>
            Magnitude =  7,
            /// <summary>
            /// trigger acquisition when real input data exceeds (slope +) or falls below (slope -) threshold value.
            /// </summary>
            LevelI = 8,
            /// <summary>
            /// trigger acquisition when imaginary input data exceeds (slope +) or falls below (slope -) threshold value.
            /// </summary>
            LevelQ = 9 
        }

        /// <summary>
        /// Options for how frequently to recheck the triggering condition.
        /// </summary>
        /// <remarks>
        /// These enumerations are available as strings to the MATLAB interpreter by using the enumeration name in single-quotes: 
        /// <p>
        /// <c>chan.TriggerMode = 'PerCapture'</c>
        /// </p>
        /// </remarks>
        public enum TriggerModes
        {
            /// <summary>
            /// only starts one block per trigger 
            /// </summary>
            PerStart = 0,
            /// <summary>
            /// Recheck triggering condition every data capture, and restart data acquisition if the condition fails, even if the desired capture is in progress. (*This is the default behavior.)
            /// </summary>
            PerCapture = 1,
            /// <summary>
            /// Recheck the triggering condition after each block capture within a data capture, and restart data acquisition if the condition fails, even if the desired capture is in progress.
            /// </summary>
            PerBlock = 2
        }

        /// <summary>
        /// Options for the conditions to satisfy before triggering acquisition from the radio input for FMT measurements (i.e., requires firmware version 1.4 or greater).
        /// </summary>
        /// <remarks>
        /// These enumerations are available as strings to the MATLAB interpreter by using the enumeration name in single-quotes: 
        /// <p>
        /// <c>chan.TriggerFMTCondition = 'TrigFMTOff'</c>
        /// </p>
        /// </remarks>
        public enum TriggerConditionsForFMT
        {
            /// <summary>
            /// Disabled. No FMT conditions--perform EVM measurements on any signals. (*This is the default behavior.)
            /// </summary>
            Off, 
            /// <summary>
            /// Inside mask. Always perform EVM measurements when at least a minimum number of tone frequencies are inside the frequency masks.
            /// </summary>
            Inside, 
            /// <summary>
            /// Outside mask. Always perform EVM measurements when at least a minimum number of tone frequencies are outside the frequency masks.
            /// </summary>
            Outside, 
            /// <summary>
            /// Entering mask. Perform and store only EVM measurements for signals that are entering masks. Do not perform and store measurements for exiting signals. 
            /// </summary>
            Entering, 
            /// <summary>
            /// Exiting mask. Perform and store only EVM measurements for signals that are exiting masks. Do not perform and store measurements for entering signals. 
            /// </summary>
            Exiting, 
            /// <summary>
            /// Time-sequenced: entering mask then exiting mask. Perform and store only EVM measurements for signals that are entering masks, then exiting masks in that order. Do not perform and store measurements inside masks or otherwise outside. 
            /// </summary>
            EnterExit, 
            /// <summary>
            /// Time-sequenced: exiting mask then entering mask. Perform and store only EVM measurements for signals that are exiting masks, then entering masks in that order. Do not perform and store measurements inside masks or otherwise outside 
            /// </summary>
            ExitEnter 
        }   

        /// <summary>
        /// Options for time-qualified triggering, which allows you to set up trigger conditions based on the (unmasked equivalent of) leading-edge width of the signal being triggered on.
        /// </summary>
        /// <remarks>
        /// These enumerations are available as strings to the MATLAB interpreter by using the enumeration name in single-quotes: 
        /// <p>
        /// <c>chan.TimeQualifiedTriggerMode = 'Off'</c>
        /// </p>
        /// </remarks>
        public enum TimeQualifiedTriggerModes { 
            /// <summary>
            /// Disabled (*default behavior)
            /// </summary>
            Off = 0, 
            /// <summary>
            /// Data width is shorter than Val1.
            /// </summary>
            ShorterThanVal1 = 1, 
            /// <summary>
            /// Data width is longer than Val1.
            /// </summary>
            LongerThanVal1 = 2, 
            /// <summary>
            /// Data width is longer than Val1 and shorter than Val2.
            /// </summary>
            LongerThanVal1AndShorterThanVal2 = 3, 
            /// <summary>
            /// Data width is shorter than Val1 or data width is longer than Val2.
            /// </summary>
            ShorterThanVal1OrLongerThanVal2 = 4
        }

        // internal fields...

        internal DataTypes m_DataType;
        internal int m_TrigPeriod = 0;
        /// <summary>
        /// Pending work as ApplyMasks bits. Setters OR bits in, and Reset overwrites them with
        /// ApplyAll.
        /// </summary>
        internal Receiver.ApplyMasks m_NeedApply;

        internal Filter m_CalibrationFilter;
        internal Filter m_ChannelFilter;
        internal Accumulation m_Accumulation;
        internal bool m_AutoDataOutput;
        internal int m_BlockSize;
        internal int m_BlocksPerCapture;
        internal bool m_ContinuousMode;
        internal double m_CenterFrequency;
        internal double m_SampleRate;
        internal bool m_SyncFreeRun;
        internal bool m_TriggerArmRequired;
        internal int m_TrigDelay;
        internal int m_TriggerLevelStable;
        internal double m_TrigLevel;
        internal double m_TrigHysteresis;
        internal TriggerSlopes m_TrigSlope;
        internal TriggerSources m_TrigSource;
        internal uint m_TrigHoldoff;
        internal TriggerModes m_TrigMode;
        internal uint m_TrigWait;
        internal bool m_GenerateMagnitudeMark;
        internal TriggerConditionsForFMT m_TrigFMTCondition;
        internal int m_TrigFMTMinFFTCount;
        internal int[] m_TrigFMTUpperMaskValues;
        internal int[] m_TrigFMTLowerMaskValues;
        internal int m_TrigFMTCardRoute;
        internal int m_DisplayedFrequencyBins;
        internal bool m_TrigFMTMaskChange;
        internal bool m_TrigFMTOutputEnabled;
        internal  TimeQualifiedTriggerModes m_TimeQualifiedTriggerMode;
        internal int m_TimeQualifiedTriggerValue1;
        internal int m_TimeQualifiedTriggerValue2;
        internal double m_InputSampleRate;
        internal DataSizes m_DataSampleSize;
        internal DataSelection m_InputDataSelect;
        internal bool m_FifoMode;
        internal double m_ScalingFactor;
        internal bool m_ScalingFactorOn;
        internal int m_DataLen;
        internal int m_DataDims;
        internal int m_Pack;

        // params of the currently applied state
        internal int m_AppliedCaptureSize;
        internal int m_captureOffset;
        internal int m_captureBlockIndex;
        internal DataTypes m_AppliedDataType;
        internal double m_AccumScaleFactor;
        internal int m_overSample;
        internal int m_decimations;
        internal double m_resampleRatio;
        internal int m_trigDelayAdjust;

        private double m_defaultInputSampleRate;

        internal ReceiverChannel(double inputSampleRate)
        {
            // Both filters must exist before Reset, which calls Reset on each.
            m_ChannelFilter = new Filter();
            m_CalibrationFilter = new Filter();
            m_Accumulation = new Accumulation();
            m_defaultInputSampleRate = inputSampleRate; // save it so we can reset the default on reload
            // Reset copies m_defaultInputSampleRate into both rates, so it must be stored first. A
            // new channel starts with SampleRate equal to InputSampleRate and every apply bit set.
            Reset();
        }

        // external accessors ..................................................

        /// <summary>
        /// Properties used during vector averaging and IQ Histogram modes, for switching between accumulation modes.
        /// </summary>
        public Accumulation Accumulation
        {
            get { return m_Accumulation; }
            set { m_Accumulation = value; }
        }

        /// <summary>
        /// A factor applied the analyzed (measured) data from accumulating (averaging) a capture block or unit. 
        /// </summary>
        public double AccumulationScaleFactor
        {
            get
            {
                if (m_Accumulation.Mode != AccumulationModes.VectorAverage)
                {
                    return 1.0;
                }
                else
                {
                    // For VectorAverage this returns the mantissa of 1 / BlocksPerCapture doubled
                    // into [1, 2), dropping its power of two. For 1000 blocks, 0.001 = 0.512 *
                    // 2^-9 gives 1.024, and a power of two such as 1024 gives exactly 1.0.
                    // BlocksPerCapture must be non-zero here, since 1.0 / 0 is infinity.
                    int exponent;
                    double frac;
                    Feldspar.FractionExponent(1.0 / m_BlocksPerCapture, out frac, out exponent);
                    return frac * 2.0;
                }
            }
        }

        /// <summary>
        /// Auto-data output. 
        /// If AutoDataOutput = true, the software automatically streams input data from the FPGA upon each "acquire" command.
        /// If it = false (e.g. setting `AutoDataOutput = F` in the script), the script must issue a command, `ReadWaveforms()` to read in data when needed.
        /// </summary>
        public bool AutoDataOutput
        {
            get { return m_AutoDataOutput; }
            set
            {
                // Setters mark m_NeedApply only when the value changes, so rewriting the same
                // value causes no reapply.
                if (value != m_AutoDataOutput)
                {
                    m_AutoDataOutput = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyFpga;
                }
            }
        }

        /// <summary>
        /// Number of samples per block; that is, the block size.
        /// </summary>
        public int BlockSize
        {
            get { return m_BlockSize; }
            set
            {
                // Unlike BlocksPerCapture, a change here adds ApplyFpga but not NotValidated.
                if (value != m_BlockSize)
                {
                    m_NeedApply |= Receiver.ApplyMasks.ApplyFpga;
                }

                m_BlockSize = value;
            }
        }

        /// <summary>
        /// Number of blocks to be captured. 
        /// </summary>
        public int BlocksPerCapture
        {
            get { return m_BlocksPerCapture; }
            set
            {
                if (value != m_BlocksPerCapture)
                {
                    m_BlocksPerCapture = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyFpga | Receiver.ApplyMasks.NotValidated;
                }
            }
        }

        public CaptureMemorySegment CaptureSegment { get; set; }

        /// <summary>
        /// Properties used in decimation filtering your input data to obtain the desired rate and bandwidth.
        /// </summary>
        /// <remarks>The radio Input block of the Radio Configurator in Signal Studio Toolbox contains a Simulated decimation filter parameter, which produces accurate simulated data when used in test script measurement settings to detect and auto correct instrument errors that may be introduced into input signals. The radio Input block also controls a receiver module's actual decimation filter (
        /// <c>InputFilter</c>
        /// ) functionality.</remarks>
        public Filter InputFilter
        {
            get { return m_CalibrationFilter; }
        }

        /// <summary>
        /// Center frequency of the radio input. 
        /// </summary>
        public double CenterFrequency
        {
            get { return m_CenterFrequency; }
            set
            {
                if (value != m_CenterFrequency)
                {
                    m_NeedApply |= Receiver.ApplyMasks.ApplyResampler;
                    m_CenterFrequency = value;
                }
            }
        }

        /// <summary>
        /// Controls the input channel's programmable filter for transforming input signal sample rates and bandwidths.
        /// </summary>
        /// <remarks>The radio Input block of the Radio Configurator in Signal Studio Toolbox contains a Simulated decimation filter parameter, which produces accurate simulated data when used in test script measurement settings to detect and auto correct instrument errors that may be introduced into input signals. The radio Input block also controls a receiver module's actual decimation filter (
        /// <c>InputFilter</c>
        /// ) functionality.</remarks>
        public Filter ChannelFilter
        {
            get { return m_ChannelFilter; }
        }

        /// <summary>
        /// Repeatedly capture and retrieve blocks of input data. 
        /// </summary>
        /// <remarks>
        /// Use continuous mode to acquire input data using a measurement block trigger and when CaptureAllAvailable is enabled.
        /// </remarks>
        public bool ContinuousMode
        {
            get { return m_ContinuousMode; }
            set
            {
                if (value != m_ContinuousMode)
                {
                    m_ContinuousMode = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyFpga | Receiver.ApplyMasks.NotValidated;
                }
            }
        }

        /// <summary>
        /// Uses the applied fields, not pending settings: capture size times applied pack times
        /// 2^m_DataDims values per sample. For example 512000 * 2 * 2 = 2048000.
        /// </summary>
        internal int DataLength { get { return m_AppliedCaptureSize * m_Pack * (1 << m_DataDims); } }

        /// <summary>
        /// Data bit size setting for data measurements and transfers. 
        /// </summary>
        public DataSizes DataSampleSize
        {
            get { return m_DataSampleSize; }
            set
            {
                if (value != m_DataSampleSize)
                {
                    m_DataSampleSize = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyFpga;
                }
            }
        }

        /// <summary>
        /// Properties applied to engineering-unit data to achieve the relative amplitude representation you set by using DataType.
        /// </summary>
        public double DataScaleFactor { get { return GetDataScaleFactor(m_DataType); } }

        /// <summary>
        /// Enable this instance of the receiver device's FIFO mode.
        /// </summary>
        /// <remarks>
        /// Use the FIFO mode to queue the receiver and acquire more data than previously retrieved.
        /// </remarks>
        public bool FifoMode
        {
            get { return m_FifoMode; }
            set
            {
                if (value != m_FifoMode)
                {
                    m_FifoMode = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyFpga | Receiver.ApplyMasks.NotValidated;
                }
            }
        }

        /// <summary>
        /// Analytical switch in place of scaling factor derived from gain correction.
        /// </summary>
        public bool ScalingFactorOn
        {
            get { return m_ScalingFactorOn; }
            set
            {
                if (value != m_ScalingFactorOn)
                {
                    m_ScalingFactorOn = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyFeldsparRegisters;
                }
            }
        }

        /// <summary>
        /// Analytic switch in place of scaling factor derived from gain correction.
        /// </summary>
        public double ScalingFactor
        {
            get { return m_ScalingFactor; }
            set
            {
                if (value != m_ScalingFactor)
                {
                    m_ScalingFactor = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyFeldsparRegisters;
                }
            }
        }

        /// <summary>
        /// Setting for data retrieved from radio input before accumulating data. 
        /// </summary>
        /// <remarks>
        /// If m_InputDataSelect property is 'Complex' (i.e., 3), the retrieved data memory is accessed as complex pairs. 
        /// If m_InputDataSelect is 'Off' (0), accumulate res input data because no data is retrieved; instead, the specified constant value (+ or -1) is used in each time unit.
        /// </remarks>
        public DataSelection InputDataSelect
        {
            get { return m_InputDataSelect; }
            set
            {
                if (value != m_InputDataSelect)
                {
                    m_InputDataSelect = value;
                    
                    m_NeedApply |= Receiver.ApplyMasks.ApplyInputDataSelect |
                        Receiver.ApplyMasks.ApplyChanFilter |
                        Receiver.ApplyMasks.ApplyFpga |
                        Receiver.ApplyMasks.NotValidated;
                }
            }
        }

        /// <summary>
        /// Input sampling rate to the radio input.
        /// </summary>
        public double InputSampleRate
        {
            get { return m_InputSampleRate; }
            set
            {
                if (value != m_InputSampleRate)
                {
                    m_InputSampleRate = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplySampleRate | Receiver.ApplyMasks.NotValidated;
                }
            }
        }

        /// <summary>
        /// Engineering-unit test output data representation type.
        /// </summary>
        public DataTypes OutputDataType
        {
            get { return m_DataType; }
            set
            {
                // Values outside 0 to 3 are ignored without error, and the uint cast rejects
                // negative values as well.
                if (value != m_DataType && (uint)value <= (uint)DataTypes.MagnitudeSquared)
                {
                    if (value != m_DataType)
                    {
                        m_NeedApply |= Receiver.ApplyMasks.ApplyFpga | Receiver.ApplyMasks.ApplyFeldsparRegisters;
                    }
                    
                    m_DataType = value;
                }
            }
        }

        /// <summary>
        /// The sampling rate the hardware applies to the input receiver data (after internal decimation from the input data sampling rate). 
        /// </summary>
        public double SampleRate
        {
            get { return m_SampleRate; }
            set
            {
                if (value != m_SampleRate)
                {
                    m_SampleRate = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplySampleRate | Receiver.ApplyMasks.NotValidated;
                }
            }
        }

        /// <summary>
        /// Mode to synchronize module overlay and digital output to allow acquisition of asynchounous model data for later bit errors correction. 
        /// </summary>
        public bool SyncFreeRun
        {
            get { return m_SyncFreeRun; }
            set
            {
                if (value != m_SyncFreeRun)
                {
                    m_SyncFreeRun = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyFpga;
                }
            }
        }

        /// <summary>
        /// Flag to wait for arm command before checking trigger condition. 
        /// </summary>
        /// <remarks>Arming prepares the hardware for data acquisition and measurement.</remarks>
        public bool TriggerArmRequired
        {
            get { return m_TriggerArmRequired; }
            set
            {
                if (value != m_TriggerArmRequired)
                {
                    m_TriggerArmRequired = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyTrigger;
                }
            }
        }

        /// <summary>
        /// A signal processing tuning.
        /// Sets the time delay at data outputs from the trigger point (in affected input data samples)
        /// </summary>
        /// <remarks>
        /// It compensates for external parameters’ technical effects on input data end-to-end time delay and/or signal distortion, preventing triggering until the stabilization delay passes and the condition occurs for a contiguous system sampling interval.
        /// </remarks>
        public int TriggerDelay
        {
            get { return m_TrigDelay; }
            set
            {
                if (value != m_TrigDelay)
                {
                    m_TrigDelay = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyTrigger | Receiver.ApplyMasks.NotValidated;
                }
            }
        }

        /// <summary>
        /// If amplitude (not in dB) of two (for multi-receiver) successive segments of real overlay data is stable for this number of unit samples (of one sample each), the otherwise level-triggered filter-stabilized data is triggered.
        /// </summary>
        /// <remarks>
        /// This is a procedural noise reject measure that can realibly detect mostly simultaneous bursts of periodic signals with varying slots.
        /// </remarks>
        public int TriggerLevelStable
        {
            get { return m_TriggerLevelStable; }
            set
            {
                if (value != m_TriggerLevelStable)
                {
                    m_TriggerLevelStable = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyTrigger;
                }
            }
        }

        /// <summary>
        /// The trigger dithering value, ensures that the trigger level is within the range of the trigger source.
        /// </summary>
        public int LimitTriggerLevelStableValue(int triggerLevelStable, TriggerSources triggerSource, SyncScopes scope)
        {
            int newTriggerLevelStable = triggerLevelStable;
            int maxSample = 16777215;
    
            // The measurement-block trigger path allows ±65535, and the other path allows
            // ±16777215. 70000 becomes 65535 on the first and stays 70000 on the second. The
            // result is only returned, and TriggerLevelStable is not changed.
            if (Receiver.MeasBlockTrigger(scope, triggerSource))
            {
                maxSample = 65535;
            }

            if (newTriggerLevelStable > maxSample)
            {
                newTriggerLevelStable = maxSample;
            }

            if (newTriggerLevelStable < -maxSample)
            {
                newTriggerLevelStable = -maxSample;
            }
    
            return newTriggerLevelStable;
        }

        /// <summary>
        /// This introduces a time window following a trigger, during which triggering is inhibited, from collecting pre-firmware captures. 
        /// </summary>
        /// <remarks>
        /// This feature is useful if multipath is a problem, and can help prevent false triggers.
        /// </remarks>
        public uint TriggerHoldoff
        {
            get { return m_TrigHoldoff; }
            set
            {
                if (value != m_TrigHoldoff)
                {
                    m_NeedApply |= Receiver.ApplyMasks.ApplyTrigger;
                }

                m_TrigHoldoff = value;
            }
        }

        /// <summary>
        /// Determines the point where the amplitude must go back to before looking for the next positive/negative slope above level transition.
        /// </summary>
        public double TriggerHysteresis
        {
            get { return m_TrigHysteresis; }
            set
            {
                if (value != m_TrigHysteresis)
                {
                    m_TrigHysteresis = value;
                    // The conditional binds looser than |, so the false branch is ApplyTrigger |
                    // NotValidated together. With Magnitude or PvT as source, or a magnitude mark,
                    // only the magnitude trigger level is reapplied and nothing is marked for
                    // validation.
                    m_NeedApply |= ((this.m_TrigSource == TriggerSources.Magnitude || this.m_TrigSource == TriggerSources.PvT || m_GenerateMagnitudeMark)  ?
                        Receiver.ApplyMasks.ApplyMagTrigLevel : Receiver.ApplyMasks.ApplyTrigger | Receiver.ApplyMasks.NotValidated);
                }
            }
        }

        /// <summary>
        /// Threshold level ratio of peak amplitude of a newly received data block (two, mostly simultaneous, for multi-receiver), selected to contain reliably level-trigged signals as part of input data.
        /// </summary>
        public double TriggerLevel
        {
            get { return m_TrigLevel; }
            set
            {
                if (value != m_TrigLevel)
                {
                    m_TrigLevel = value;
                    // Same split as TriggerHysteresis, and it depends on the source in effect when
                    // the level is set.
                    m_NeedApply |= ((m_TrigSource == TriggerSources.Magnitude || m_TrigSource == TriggerSources.PvT || m_GenerateMagnitudeMark) ?
                        Receiver.ApplyMasks.ApplyMagTrigLevel : Receiver.ApplyMasks.ApplyTrigger | Receiver.ApplyMasks.NotValidated);
                }
            }
        }

        /// <summary>
        /// Determines how to handle triggering:
        /// Throughout data capture and transfer per polling
        /// Only before transfer
        /// Only before all block data, contiguous for one transfer.
        /// </summary>
        public TriggerModes TriggerMode
        {
            get { return m_TrigMode; }
            set
            {
                if (value != m_TrigMode)
                {
                    m_TrigMode = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyTrigger;
                }
            }
        }

        /// <summary>
        /// Desired output trigger period in time cycles of pre-firmware input data (and millisec maximum in sandbox). 
        /// </summary>
        /// <remarks>
        /// If it is lower than stable data time with no described trigger source condition, it takes over as the ultimate internal free running source.
        /// </remarks>
        public int TriggerPeriod
        {
            get { return m_TrigPeriod; }
            set
            {
                if (value != m_TrigPeriod)
                {
                    m_TrigPeriod = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyTrigger | Receiver.ApplyMasks.NotValidated;
                }
            }
        }

        /// <summary>
        /// Selectable trigger slope to invert polarity of filterd input for described trigger source and action.
        /// </summary>
        public TriggerSlopes TriggerSlope
        {
            get { return m_TrigSlope; }
            set
            {
                if (value != m_TrigSlope)
                {
                    m_TrigSlope = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyTrigger;
                    // 'Magnitude Trigger Level' needs reapplying when trigger slope or trigger settings, 
                    // that affect the output of the level trigger circuit, are changed.
                    if (m_TrigSource == TriggerSources.Magnitude ||
                        m_TrigSource == TriggerSources.PvT ||
                        m_GenerateMagnitudeMark)
                    {
                        m_NeedApply |= Receiver.ApplyMasks.ApplyMagTrigLevel;
                    }
                }
            }
        }

        /// <summary>
        /// Type of triggering used to start data acquisition.
        /// </summary>
        /// <remarks>
        /// When TriggerSource is 'Running' (default behavior of the system in which a data acquisition is constant and does not stop to wait for a trigger event), the device does not wait for a trigger to occur in order to capture and acquire data, making it an untriggered, or free-running, that is, the FPGA does not wait for a start trigger, so the trigger settings have no impact on the acquisition or measurements.
        /// </remarks>
        public TriggerSources TriggerSource
        {
            get { return m_TrigSource; }
            set
            {
                if (value != m_TrigSource)
                {
                    // Changing to Running stores the value but raises no apply bit. Moving to
                    // Magnitude, or away from Magnitude, PvT or Running, also reapplies the
                    // magnitude trigger level.
                    if (value != TriggerSources.Running)
                    {
                        if (value == TriggerSources.Magnitude ||
                            m_TrigSource == TriggerSources.Magnitude ||
                            m_TrigSource == TriggerSources.PvT ||
                            m_TrigSource == TriggerSources.Running
                            )
                        {
                            // Changing to or from Magnitude trigger; splitter setting changes
                            m_NeedApply |= Receiver.ApplyMasks.ApplyMagTrigLevel;
                        }

                        m_NeedApply |= Receiver.ApplyMasks.ApplyTrigger;
                    }

                    m_TrigSource = value;
                }
            }
        }

        /// <summary>
        /// Time window before trigger outside of which triggering is enabled after non-free-running source signal level start, falling below threshold. 
        /// </summary>
        /// <remarks>
        /// This setting is useful if multipath is a problem, and helps prevent false triggers because it effectively pulses the trigger.
        /// </remarks>
        public uint TriggerWait
        {
            get { return m_TrigWait; }
            set
            {
                if (value != m_TrigWait)
                {
                    m_TrigWait = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyTrigger;
                }
            }
        }

        #region Magnitude mark flags
        public bool GenerateMagnitudeMark
        {
            get { return m_GenerateMagnitudeMark; }
            set
            {
                if (value != m_GenerateMagnitudeMark)
                {
                    m_GenerateMagnitudeMark = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyMagTrigLevel;
                }
            }
        }
        #endregion

        #region Trigger modes for FMT
        public TriggerConditionsForFMT TriggerFMTCondition
        {
            get { return m_TrigFMTCondition; }
            set
            {
                if (value != m_TrigFMTCondition)
                {
                    m_TrigFMTCondition = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyTrigger | Receiver.ApplyMasks.ApplyFMT;
                }
            }
        }

        public int TrigFMTMinFFTCount
        {
            get { return m_TrigFMTMinFFTCount; }
            set
            {
                if (value != m_TrigFMTMinFFTCount)
                {
                    m_TrigFMTMinFFTCount = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyTrigger | Receiver.ApplyMasks.ApplyFMT;
                }
            }
        }

        /// <summary>
        /// The array is kept by reference, so later edits to the caller's array change what this
        /// channel holds.
        /// </summary>
        public int[] TrigFMTUpperMaskValues
        {
            set { this.m_TrigFMTUpperMaskValues = value; }
            get { return this.m_TrigFMTUpperMaskValues; }
        }

        public int[] TrigFMTLowerMaskValues
        {
            set { this.m_TrigFMTLowerMaskValues = value; }
            get { return this.m_TrigFMTLowerMaskValues; }
        }

        public bool TrigFMTMaskChange
        {
            set 
            { 
                // Assigning true always marks trigger and FMT for reapply, even when the flag is
                // already true, while false only clears the flag. The mask array setters raise
                // nothing, so setting this to true is what marks new mask values.
                this.m_TrigFMTMaskChange = value;
                if (value)
                {
                    this.m_NeedApply |= Receiver.ApplyMasks.ApplyTrigger | Receiver.ApplyMasks.ApplyFMT;                    
                }
            }
            get { return this.m_TrigFMTMaskChange; }
        }

        public int TrigFMTCardRoute
        {
            get { return this.m_TrigFMTCardRoute; }
            set
            {
                if (value != this.m_TrigFMTCardRoute)
                {
                    this.m_TrigFMTCardRoute = value;
                    this.m_NeedApply |= Receiver.ApplyMasks.ApplyTrigger | Receiver.ApplyMasks.ApplyFMT;
                }
            }
        }

        public bool TrigFMTOutputEnabled
        {
            get { return this.m_TrigFMTOutputEnabled; }
            set
            {
                if (value != this.m_TrigFMTOutputEnabled)
                {
                    this.m_TrigFMTOutputEnabled = value;
                    this.m_NeedApply |= Receiver.ApplyMasks.ApplyTrigger | Receiver.ApplyMasks.ApplyFMT;
                }
            }
        }
        #endregion

        #region Time-qualified trigger modes
        /// <summary>
        /// Time-qualified triggering allows you to set up trigger conditions based on the unmasked equivalent of leading-edge width of the signal being triggered on. Available because of the radio interface trigger architecture (Radio (RF/IF) Input block, Processing Settings tab, Trigger Setup tab within the Signal Studio Toolbox for Waveform Generator).
        /// </summary>
        /// <remarks>
        /// These enumerations are available as strings to the MATLAB interpreter by using the enumeration name in single-quotes: 
        /// <p>
        /// <c>chan.TimeQualifiedTriggerMode = 'Off'</c>
        /// </p>
        /// </remarks>
        public TimeQualifiedTriggerModes TimeQualifiedTriggerMode
        {
            get { return m_TimeQualifiedTriggerMode; }
            set
            {
                if (value != m_TimeQualifiedTriggerMode)
                {
                    m_TimeQualifiedTriggerMode = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyTrigger;
                }
            }
        }

        /// <summary>
        /// Read-only here. SetTimeQualifiedTriggerValue1 and 2 set the values, masking them by FMT
        /// state.
        /// </summary>
        public int TimeQualifiedTriggerValue1 => m_TimeQualifiedTriggerValue1;

        public int TimeQualifiedTriggerValue2 => m_TimeQualifiedTriggerValue2;
        #endregion

        public int DisplayedFrequencyBins
        {
            get { return this.m_DisplayedFrequencyBins; }
            set
            {
                if (value != this.m_DisplayedFrequencyBins)
                {
                    this.m_DisplayedFrequencyBins = value;
                    this.m_NeedApply |= Receiver.ApplyMasks.ApplyTrigger | Receiver.ApplyMasks.ApplyFMT;
                }
            }
        }

        public int DisplayedAmplitudeBins
        {
            get { return 225; }
        }

        // internal .............................................................

        // Size of a capture when transfering data to Matlab.
        internal int CaptureSize
        {
            get
            {
                // VectorAverage returns one block's worth whatever BlocksPerCapture is.
                switch (Accumulation.Mode)
                {
                    case AccumulationModes.VectorAverage:
                        return m_BlockSize;

                    case AccumulationModes.Histogram:
                        // The histogram size is 2^(counter + I + Q sizes), so sizes 2, 8 and 8
                        // give 2^18 = 262144. A sum of 31 or more overflows int.
                        return
                            (1 << m_Accumulation.m_HistogramCounterSize) *
                            (1 << m_Accumulation.m_HistogramISize) *
                            (1 << m_Accumulation.m_HistogramQSize);

                    default:
                        // Packed samples per block times blocks. BlockSize 1024 at Size32Bits over
                        // 1000 blocks gives 512 * 1000 = 512000, and integer division drops an odd
                        // final sample.
                        return (m_BlockSize / Pack) * m_BlocksPerCapture;
                }
            }
        }

        // Number of input samples per output sample
        internal int Pack
        {
            get
            {
                // Only non-accumulating 32-bit data packs two values per word. 64-bit data and
                // every accumulation mode give 1.
                if (Accumulation.Mode == AccumulationModes.Off)
                {
                    return m_DataSampleSize == DataSizes.Size32Bits ? 2 : 1;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// The applied data size.
        /// </summary>
        public int RawDataSize
        {
            get 
            {
                return m_DataLen * 4; // * sizeof(qint32)
            }
        }

        internal bool Enabled
        {
            get { return m_InputDataSelect != DataSelection.Off; }
        }

        // methods for cloning, etc.

        /// <summary>
        /// Clone this ReceiverChannel object.
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone copies fields shallowly, so the accumulation and both filters are
            // cloned to give the copy its own. The FMT mask arrays and CaptureSegment remain
            // shared with the original.
            ReceiverChannel rCopy = (ReceiverChannel)MemberwiseClone();

            rCopy.m_Accumulation = (Accumulation)this.Accumulation.Clone();
            rCopy.m_CalibrationFilter = (Filter)this.InputFilter.Clone();
            rCopy.m_ChannelFilter = (Filter)this.ChannelFilter.Clone();

            return rCopy;
        }

        /// <summary>
        /// Copy the given source ReceiverChannel object to the given destination.
        /// </summary>
        public static void Copy(ReceiverChannel src, ReceiverChannel dst)
        {
            // Writes into an existing dst field by field, and the FMT mask arrays are shared by
            // reference. Copying m_NeedApply carries src's pending apply work over to dst.
            dst.m_DataType = src.m_DataType;
            dst.m_TrigPeriod = src.m_TrigPeriod;
            dst.m_NeedApply = src.m_NeedApply;

            dst.m_AutoDataOutput = src.m_AutoDataOutput;
            dst.m_BlockSize = src.m_BlockSize;
            dst.m_BlocksPerCapture = src.m_BlocksPerCapture;
            dst.m_ContinuousMode = src.m_ContinuousMode;
            dst.m_CenterFrequency = src.m_CenterFrequency;
            dst.m_SampleRate = src.m_SampleRate;
            dst.m_SyncFreeRun = src.m_SyncFreeRun;
            dst.m_TriggerArmRequired = src.m_TriggerArmRequired;
            dst.m_TrigDelay = src.m_TrigDelay;
            dst.m_TriggerLevelStable = src.m_TriggerLevelStable;
            dst.m_TrigLevel = src.m_TrigLevel;
            dst.m_TrigHysteresis = src.m_TrigHysteresis;
            dst.m_TrigSlope = src.m_TrigSlope;
            dst.m_TrigSource = src.m_TrigSource;
            dst.m_TrigHoldoff = src.m_TrigHoldoff;
            dst.m_TrigMode = src.m_TrigMode;
            dst.m_TrigWait = src.m_TrigWait;
            dst.m_GenerateMagnitudeMark = src.m_GenerateMagnitudeMark;
            dst.m_TrigFMTCondition = src.m_TrigFMTCondition;
            dst.m_TrigFMTMinFFTCount = src.m_TrigFMTMinFFTCount;
            dst.m_TrigFMTUpperMaskValues = src.m_TrigFMTUpperMaskValues;
            dst.m_TrigFMTLowerMaskValues = src.m_TrigFMTLowerMaskValues;
            dst.m_TrigFMTCardRoute = src.m_TrigFMTCardRoute;
            dst.m_DisplayedFrequencyBins = src.m_DisplayedFrequencyBins;
            dst.m_TrigFMTMaskChange = src.m_TrigFMTMaskChange;
            dst.m_TrigFMTOutputEnabled = src.m_TrigFMTOutputEnabled;
            dst.m_TimeQualifiedTriggerMode = src.m_TimeQualifiedTriggerMode;
            dst.m_TimeQualifiedTriggerValue1 = src.m_TimeQualifiedTriggerValue1;
            dst.m_TimeQualifiedTriggerValue2 = src.m_TimeQualifiedTriggerValue2;
            dst.m_InputSampleRate = src.m_InputSampleRate;
            dst.m_DataSampleSize = src.m_DataSampleSize;
            dst.m_InputDataSelect = src.m_InputDataSelect;
            dst.m_FifoMode = src.m_FifoMode;
            // Writes into dst's own filter objects, so references already taken from
            // dst.InputFilter and dst.ChannelFilter keep tracking dst.
            Filter.Copy(src.m_CalibrationFilter, dst.m_CalibrationFilter);
            Filter.Copy(src.m_ChannelFilter, dst.m_ChannelFilter);
            dst.m_DataLen = src.m_DataLen;
            dst.m_DataDims = src.m_DataDims;
            dst.m_AppliedCaptureSize = src.m_AppliedCaptureSize;
            dst.m_AppliedDataType = src.m_AppliedDataType;
            dst.m_Pack = src.m_Pack;
            dst.m_AccumScaleFactor = src.m_AccumScaleFactor;
            dst.m_overSample = src.m_overSample;
            dst.m_decimations = src.m_decimations;
            dst.m_resampleRatio = src.m_resampleRatio;

            Accumulation.Copy(src.m_Accumulation, dst.m_Accumulation);

            dst.m_defaultInputSampleRate = src.m_defaultInputSampleRate;
            dst.m_captureBlockIndex = src.m_captureBlockIndex;
            dst.m_captureOffset = src.m_captureOffset;
            dst.m_trigDelayAdjust = src.m_trigDelayAdjust;
        }

        /// <summary>
        /// Set all parameters to default values.
        /// </summary>
        public void Reset()
        {
            m_AutoDataOutput = true;
            m_BlockSize = 1024;
            m_BlocksPerCapture = 1;
            m_CenterFrequency = 0.0;
            m_ContinuousMode = false;
            m_DataSampleSize = DataSizes.Size64Bits;
            m_DataType = DataTypes.Complex;
            m_FifoMode = false;
            m_InputDataSelect = DataSelection.Complex;
            // Equal rates give a rate ratio of 1.0 before oversampling.
            m_SampleRate = m_InputSampleRate = m_defaultInputSampleRate;
            m_SyncFreeRun = false;
            m_TrigDelay = 0;
            m_TrigLevel = 0.5;
            m_TrigHysteresis = 0.0;
            m_TrigSlope = TriggerSlopes.Positive;
            m_TrigSource = TriggerSources.Auto;
            m_TrigMode = TriggerModes.PerCapture;
            m_TrigPeriod = 0;
            m_TrigHoldoff = 0;
            m_TrigWait = 0;
            m_TrigFMTCondition = TriggerConditionsForFMT.Off;
            m_TrigFMTMinFFTCount = 0;
            m_TrigFMTUpperMaskValues = null;
            m_TrigFMTLowerMaskValues = null;
            m_TrigFMTCardRoute = 0;
            m_DisplayedFrequencyBins = 0;
            // Set without its setter's bits, which ApplyAll below already covers.
            m_TrigFMTMaskChange = true;
            m_TrigFMTOutputEnabled = false;
            m_TimeQualifiedTriggerMode = TimeQualifiedTriggerModes.Off;
            m_TimeQualifiedTriggerValue1 = 0;
            m_TimeQualifiedTriggerValue2 = 0;

            // m_Accumulation, the scaling settings, GenerateMagnitudeMark, TriggerArmRequired and
            // TriggerLevelStable keep their current values across Reset.
            m_ChannelFilter.Reset();
            m_CalibrationFilter.Reset();
            // The bits are assigned, not ORed, so everything is marked and any bits pending before
            // are covered.
            m_NeedApply = Receiver.ApplyMasks.ApplyAll;
        }

        // conversions ..........................................................

        /// <summary>
        /// The data routing different source scale factor.
        /// </summary>
        public static double GetDataScaleFactor(DataTypes dataType)
        {
            double val;
            switch (dataType)
            {
                case DataTypes.Log: // dB: 20 * log10(2) / 2^26
                    // A raw value of 2^26 maps to 20 * log10(2) ≈ 6.02 dB, one doubling of
                    // magnitude. One unit of log2 therefore carries 26 fractional bits.
                    val = 20.0 * Math.Log10(2) / 67108864.0;
                    break;
                case DataTypes.MagnitudeSquared: // 2^-62
                    // 2^-62 is the square of the 2^-31 amplitude scale, so the square of a
                    // full-scale amplitude maps to 1.0.
                    val = 2.168404344971009E-19;
                    break;
                default: // 2^-31
                    // 2^-31 maps a full-scale signed 32-bit word to ±1.0. Complex and Polar share
                    // this scale.
                    val = 4.656612873077393E-10;
                    break;
            }

            return val;
        }

        /// <summary>
        /// Process the raw FPGA data into useful outputs.
        /// </summary>
        public void ScaleData(int[] rawData, double[] data)
        {
            // The overload flag is dropped here. This form passes the whole array instead of
            // bounding it to DataLength.
            bool overload;

            ScaleData(rawData, data, m_DataType, m_DataSampleSize, m_AccumScaleFactor, out overload);
        }

        /// <summary>
        /// Process the raw FPGA data into useful outputs.
        /// </summary>
        public void ScaleData(int[] rawData, double[] data, double scaleFactor, out bool overload)
        {
            // Output is bounded to the applied DataLength, so data must be at least that long, or
            // the ArraySegment constructor throws. The applied accumulation factor multiplies the
            // caller's scaleFactor.
            overload = false;
            var segment = new ArraySegment<double>(data, 0, this.DataLength);
            ScaleData(rawData, segment, m_DataType, m_DataSampleSize, m_AccumScaleFactor * scaleFactor, ref overload);
        }

        /// <summary>
        /// Process the raw FPGA data into useful outputs.
        /// </summary>
        public void ScaleData(int[] rawData, float[] data, double scaleFactor, out bool overload)
        {
            overload = false;
            var segment = new ArraySegment<float>(data, 0, this.DataLength);
            ScaleData(rawData, segment, m_DataType, m_DataSampleSize, m_AccumScaleFactor * scaleFactor, ref overload);
        }

        /// <summary>
        /// Process the raw FPGA data into useful outputs.
        /// </summary>
        public static void ScaleData(int[] rawData, double[] data, DataTypes dataType)
        {
            // The static double[] forms assume 64-bit raw data, and this one applies no extra
            // scale.
            ScaleData(rawData, data, dataType, 1.0);
        }

        /// <summary>
        /// Process the raw FPGA data into useful outputs.
        /// </summary>
        public static void ScaleData(int[] rawData, double[] data, DataTypes dataType, double scaleFactor)
        {
            bool overload;

            ScaleData(rawData, data, dataType, DataSizes.Size64Bits, scaleFactor, out overload);
        }

        /// <summary>
        /// Process the raw FPGA data into useful outputs.
        /// </summary>
        public static void ScaleData(int[] rawData, double[] data, DataTypes dataType, DataSizes dataSampleSize, double scaleFactor, out bool overload)
        {
            overload = false;
            var segment = new ArraySegment<double>(data);
            ScaleData(rawData, segment, dataType, dataSampleSize, scaleFactor, ref overload);
        }

        /// <summary>
        /// Process the raw FPGA data into useful outputs.
        /// </summary>
        public static void ScaleData<T>(int[] rawData, ArraySegment<T> dataSegment, DataTypes dataType, DataSizes dataSampleSize, double scaleFactor, ref bool overload)
        {
            // overload is cleared on entry even though it is passed by ref, so it reports only
            // this call. Only the 64-bit and magnitude-squared paths can set it.
            overload = false;
            double dataScale = GetDataScaleFactor(dataType) * scaleFactor;
            if (dataType == DataTypes.MagnitudeSquared)
            {
                ScaleMagSquared(rawData, dataSegment, dataScale, ref overload);
            }
            else
            {
                // complex data scales I and Q alike; otherwise the second value is scaled by 2^-32
                double scaleI = dataScale;
                // For Polar and Log the second value uses a fixed 2^-32 that ignores both
                // scaleFactor and the type's scale, so a signed word spans [-0.5, 0.5).
                double scaleQ = dataType == DataTypes.Complex ? dataScale : 2.3283064365386963E-10;
                if (dataSampleSize == DataSizes.Size64Bits)
                {
                    ScaleRaw64(rawData, dataSegment, scaleI, scaleQ, ref overload);
                    
                }
                else
                {
                    // 32-bit data holds 16-bit I and Q in one word
                    ScaleRaw32(rawData, dataSegment, scaleI, scaleQ);
                }
            }
        }

        public static unsafe void ScaleData<T>(ArraySegment<int> rawData, ArraySegment<T> dataSegment, DataTypes dataType, DataSizes dataSampleSize, double scaleFactor, ref bool overload)
        {
            overload = false;
            double dataScale = GetDataScaleFactor(dataType) * scaleFactor;
            // Pins the array at the segment's Offset, and all scaling runs inside this block
            // because the pointer is valid only while pinned. The raw segment's Count is not
            // passed on, so its length must cover what dataSegment.Count reads.
            fixed(int* pRawData = &rawData.Array[rawData.Offset])
            {
                var rawDataPointer = new IntPtr(pRawData);
                if (dataType == DataTypes.MagnitudeSquared)
                {
                    ScaleMagSquared(rawDataPointer, dataSegment, dataScale, ref overload);
                }
                else
                {
                    // complex data scales I and Q alike; otherwise the second value is scaled by 2^-32
                    double scaleI = dataScale;
                    double scaleQ = dataType == DataTypes.Complex ? dataScale : 2.3283064365386963E-10;
                    if (dataSampleSize == DataSizes.Size64Bits)
                    {
                        ScaleRaw64(rawDataPointer, dataSegment, scaleI, scaleQ, ref overload);
                    }
                    else
                    {
                        // 32-bit data holds 16-bit I and Q in one word
                        ScaleRaw32(rawDataPointer, dataSegment, scaleI, scaleQ);
                    }
                }
            }
        }

        /// <summary>
        /// The caller owns the memory behind rawPtr and must keep it valid and unmoved for the
        /// whole call.
        /// </summary>
        public static void ScaleData<T>(IntPtr rawPtr, ArraySegment<T> dataSegment, DataTypes dataType, DataSizes dataSampleSize, double scaleFactor, ref bool overload)
        {
            overload = false;
            double dataScale = GetDataScaleFactor(dataType) * scaleFactor;
            if (dataType == DataTypes.MagnitudeSquared)
            {
                ScaleMagSquared(rawPtr, dataSegment, dataScale, ref overload);
            }
            else
            {
                // complex data scales I and Q alike; otherwise the second value is scaled by 2^-32
                double scaleI = dataScale;
                double scaleQ = dataType == DataTypes.Complex ? dataScale : 2.3283064365386963E-10;
                if (dataSampleSize == DataSizes.Size64Bits)
                {
                    ScaleRaw64(rawPtr, dataSegment, scaleI, scaleQ, ref overload);
                }
                else
                {
                    // 32-bit data holds 16-bit I and Q in one word
                    ScaleRaw32(rawPtr, dataSegment, scaleI, scaleQ);
                }
            }
        }

        // magnitude squared data is read from FPGA as 64-bit words
        private static void ScaleMagSquared<T>(int[] rawData, ArraySegment<T> dataSegment, double scaleFactor, ref bool overload)
        {
            int destOffset = dataSegment.Offset;
            int count = dataSegment.Count;
            // One output per two raw words, up to the smaller of rawData.Length / 2 and Count. An
            // odd trailing raw word is ignored.
            int sampleCount = Math.Min(rawData.Length / 2, count);
            if (dataSegment is ArraySegment<double> arraySegment)
            {
                var segmentData = arraySegment.Array;

                for (var destIndex = 0; destIndex < sampleCount; ++destIndex)
                {
                    // Each value takes two words, low word first. Each word goes through uint
                    // before widening, so a negative low word does not sign-extend into the high
                    // half. Example: low 0 and high 1 give 2^32, which 2^-62 scales to 2^-30.
                    var iOffset = destIndex * 2;
                    // check for any overload
                    if ((rawData[iOffset] & 0x00000001) != 0)
                    {
                        overload = true;
                    }

                    // combine the two 32-bit words into one unsigned value
                    ulong ub = (uint)rawData[iOffset] |
                        (ulong)(uint)rawData[iOffset + 1] << 32;

                    segmentData[destIndex + destOffset] = ub * scaleFactor;
                }
            }
            else // Assume as<float>
            {
                // Any T other than double or float fails this cast with InvalidCastException. The
                // product is formed in double and only then narrowed to float.
                var segmentData = (float[])(object)dataSegment.Array;
                for (var destIndex = 0; destIndex < sampleCount; ++destIndex)
                {
                    int iOffset = destIndex * 2;
                    // check for any overload
                    if ((rawData[iOffset] & 0x00000001) != 0)
                    {
                        overload = true;
                    }

                    // combine the two 32-bit words into one unsigned value
                    ulong ub = (ulong)(uint)rawData[iOffset] |
                        (ulong)(uint)rawData[iOffset + 1] << 32;

                    segmentData[destIndex + destOffset] = (float)(ub * scaleFactor);
                }
            }
        }

        // magnitude squared data is read from FPGA as 64-bit words
        private static unsafe void ScaleMagSquared<T>(IntPtr rawPtr, ArraySegment<T> dataSegment, double scaleFactor, ref bool overload)
        {
            // Reads Count native 64-bit values, one per output, so the caller must supply 2 *
            // Count ints. The low-then-high word order of the int[] form holds on a little-endian
            // host.
            int sampleCount = dataSegment.Count;
            int destOffset = dataSegment.Offset;

            var rawDataPtr = (ulong*)rawPtr;
            if (dataSegment is ArraySegment<double> arraySegment)
            {
                var segmentData = arraySegment.Array;
                for (var i = 0; i < sampleCount; ++i)
                {
                    if ((*rawDataPtr & 0x00000001) != 0)
                    {
                        overload = true;
                    }

                    segmentData[destOffset + i] = *rawDataPtr++ * scaleFactor;
                }
            }
            else
            {// Assume as<float>
                var segmentData = (float[])(object)dataSegment.Array;
                for (var i = 0; i < sampleCount; ++i)
                {
                    if ((*rawDataPtr & 0x00000001) != 0)
                    {
                        overload = true;
                    }

                    segmentData[destOffset + i] = (float)(*rawDataPtr++ * scaleFactor);
                }
            }
        }

        private static void ScaleRaw32<T>(int[] rawData, ArraySegment<T> dataSegment, double scaleI, double scaleQ)
        {
            int destOffset = dataSegment.Offset;
            int count = dataSegment.Count;
            int numberOfPackedSamples = Math.Min(rawData.Length, count / 2);
            if (dataSegment is ArraySegment<double> arraySegment)
            {
                var segmentData = arraySegment.Array;
                for (var destIndex = 0; destIndex < numberOfPackedSamples; ++destIndex)
                {
                    var destOffsetStride = destIndex * 2;

                    segmentData[destOffset + destOffsetStride] = (rawData[destIndex] << 16) * scaleI;
                    // Q is masked in place in the top half and never shifted down, so the same
                    // 2^-31 scale fits both halves. The low 16 bits, which hold I, must be masked
                    // off here, or they would leak into Q.
                    segmentData[destOffset + destOffsetStride + 1] = (rawData[destIndex] & unchecked((int)0xFFFF0000)) * scaleQ;
                }
            }
            else // Assume float
            {
                var segmentData = (float[])(object)dataSegment.Array;
                for (var destIndex = 0; destIndex < numberOfPackedSamples; ++destIndex)
                {
                    int destOffsetStride = destIndex * 2;

                    segmentData[destOffset + destOffsetStride] = (float)((rawData[destIndex] << 16) * scaleI);
                    segmentData[destOffset + destOffsetStride + 1] = (float)((rawData[destIndex] & unchecked((int)0xFFFF0000)) * scaleQ);
                }
            }
        }

        private static unsafe void ScaleRaw32<T>(IntPtr rawData, ArraySegment<T> dataSegment, double scaleI, double scaleQ)
        {
            int numberOfPackedSamples = dataSegment.Count / 2;
            int destOffset = dataSegment.Offset;
            var rawDataPointer = (short*)rawData;
            // The shorts are not shifted into the top half as in the int[] form, so the scales
            // take the 65536 instead. -32768 * 2^-31 * 65536 = -1.0, which matches the int[]
            // result for the same word.
            scaleI *= 65536;
            scaleQ *= 65536;

            if (dataSegment is ArraySegment<double> arraySegment)
            {
                var dataSegmentData = arraySegment.Array;
                for (var i = 0; i < numberOfPackedSamples; ++i)
                {
                    dataSegmentData[destOffset++] = *rawDataPointer++ * scaleI;
                    dataSegmentData[destOffset++] = *rawDataPointer++ * scaleQ;
                }
            }
            else
            {
                var dataSegmentData = (float[])(object)dataSegment.Array;
                for (var i = 0; i < numberOfPackedSamples; ++i)
                {
                    dataSegmentData[destOffset++] = (float)(*rawDataPointer++ * scaleI);
                    dataSegmentData[destOffset++] = (float)(*rawDataPointer++ * scaleQ);
                }
            }
        }

        private static void ScaleRaw64<T>(int[] rawData, ArraySegment<T> dataSegment, double scaleI, double scaleQ, ref bool overload)
        {
            int destOffset = dataSegment.Offset;
            int count = dataSegment.Count;
            const int iMask = ~1;
            int numberOfPackedSamples = Math.Min(rawData.Length, count) / 2;
            if (dataSegment is ArraySegment<double> arraySegment)
            {
                var segmentData = arraySegment.Array;
                for (var destOffsetStride = 0; destOffsetStride < numberOfPackedSamples; ++destOffsetStride)
                {
                    // One stride indexes both source and destination, because each sample is two
                    // ints in and two values out.
                    int comparisonStride = destOffsetStride * 2;
                    // iMask removes the overload bit
                    if ((rawData[comparisonStride] & 0x00000001) != 0)
                    {
                        overload = true;
                    }

                    segmentData[destOffset + comparisonStride] = (rawData[comparisonStride] & iMask) * scaleI;
                    segmentData[destOffset + comparisonStride + 1] = (rawData[comparisonStride + 1] & iMask) * scaleQ;
                }
            }
            else
            {
                var segmentData = (float[])(object)dataSegment.Array;
                for (var destOffsetStride = 0; destOffsetStride < numberOfPackedSamples; ++destOffsetStride)
                {
                    var destComparisonStride = destOffsetStride * 2;
                    // iMask removes the overload bit
                    if ((rawData[destComparisonStride] & 0x00000001) != 0)
                    {
                        overload = true;
                    }

                    segmentData[destOffset + destComparisonStride] = (float)((rawData[destComparisonStride] & iMask) * scaleI);
                    segmentData[destOffset + destComparisonStride + 1] = (float)((rawData[destComparisonStride + 1] & iMask) * scaleQ);
                }
            }
        }

        /// <summary>
        /// Reads Count ints with no bound other than the segment, so the caller's buffer must hold
        /// at least that many.
        /// </summary>
        private static unsafe void ScaleRaw64<T>(IntPtr rawData, ArraySegment<T> dataSegment, double scaleI, double scaleQ, ref bool overload)
        {
            var numberOfPackedSamples = dataSegment.Count / 2;
            int destOffset = dataSegment.Offset;
            var iMask = ~1;
            var rawDataPointer = (int*)rawData;
            if (dataSegment is ArraySegment<double> arraySegment)
            {
                var segmentData = arraySegment.Array;
                for (var i = 0; i < numberOfPackedSamples; ++i)
                {
                    // iMask removes the overload bit
                    if ((*rawDataPointer & 0x00000001) != 0)
                    {
                        overload = true;
                    }
                    segmentData[destOffset++] = ((*rawDataPointer++) & iMask) * scaleI;
                    segmentData[destOffset++] = ((*rawDataPointer++) & iMask) * scaleQ;
                }
            }
            else
            {
                var segmentData = (float[])(object)dataSegment.Array;
                for (var i = 0; i < numberOfPackedSamples; ++i)
                {
                    // iMask removes the overload bit
                    if ((*rawDataPointer & 0x00000001) != 0)
                    {
                        overload = true;
                    }
                    segmentData[destOffset++] = (float)(((*rawDataPointer++) & iMask) * scaleI);
                    segmentData[destOffset++] = (float)(((*rawDataPointer++) & iMask) * scaleQ);
                }
            }
        }

        /// <summary>
        /// Returns data characteristics.
        /// </summary>
        public void GetDataInfo(
            out int captureSize,
            out DataTypes dataType,
            out int valuesPerSample,
            out int rawDataSizeBytes)
        {
            // Reports the applied capture rather than pending settings, with 2^m_DataDims values
            // per sample.
            captureSize = m_AppliedCaptureSize;
            dataType = m_AppliedDataType;
            rawDataSizeBytes = RawDataSize;
            valuesPerSample = 1 << m_DataDims;
        }
        
        // implementation .......................................................

        // calculate sample rate
        internal void CalculateSampleRate(FilterShareModes shareMode, double fpgaSandboxClockRate, double feldsparCclkRate)
        {
            // Nothing is recomputed unless the channel filter or a rate was marked. Otherwise the
            // stored oversample, ratio and decimation from the last computation stand.
            if ((m_NeedApply & (Receiver.ApplyMasks.ApplyChanFilter | Receiver.ApplyMasks.ApplySampleRate)) != 0)  // single test instead of checking each in the block below
            {
                int overSample, decimations;
                double resampleRatio;

                Filter f = m_ChannelFilter;
                overSample = 1;

                switch (f.Shape)
                {
                    case Filter.FilterShapes.RaisedCosine:
                    case Filter.FilterShapes.RootCosine:
                    case Filter.FilterShapes.Nyquist:
                    case Filter.FilterShapes.RootNyquist:
                        // Oversampling for the cosine and Nyquist shapes is Bandwidth * (1 +
                        // Alpha) divided by 0.8, rounded up. Bandwidth 1.0 with Alpha 0.22 gives
                        // ceil(1.525) = 2. Shapes not listed keep an oversample of 1.
                        overSample = (int)Math.Ceiling(f.Bandwidth * (1.0 + f.Alpha) / .8);
                        break;

                    case Filter.FilterShapes.Gaussian:
                        // Ten times Bandwidth, rounded up, so 0.35 gives 4.
                        overSample = (int)Math.Ceiling(10.0 * f.Bandwidth);
                        break;
                }

                // The ceiling is 8 with the full clock. Alternating sharing halves the available
                // clock, and Independent quarters it and lowers the ceiling to 4.
                int maxOversample = 8;
                var maxFeldsparClockRate = feldsparCclkRate;
                if (shareMode == FilterShareModes.Alternating)
                {
                    maxFeldsparClockRate /= 2.0;
                }
                else if (shareMode == FilterShareModes.Independent)
                {
                    maxFeldsparClockRate /= 4.0;
                    maxOversample = 4;
                }
                // The final cap is how many whole SampleRate periods fit in the available clock. A
                // 200e6 clock with Independent sharing and SampleRate 20e6 gives floor(50e6 /
                // 20e6) = 2.
                maxOversample = Math.Min(maxOversample, (int)Math.Floor(maxFeldsparClockRate / m_SampleRate));

                overSample = Math.Min(overSample, maxOversample);

                // A zero SampleRate passes a zero ratio instead of dividing by zero. Worked
                // numbers: InputSampleRate 80e6, SampleRate 20e6 and overSample 2 give 2.0, which
                // is one decimation with resampleRatio 1.0. With overSample 1 the ratio 4.0 gives
                // one decimation with 2.0.
                CalculateResampleRatio(m_SampleRate == 0.0 ? 0.0 : m_InputSampleRate / (m_SampleRate * overSample),
                    out resampleRatio,
                    out decimations);

                // The limits are at most 23 halving stages and a factor in [0, 4.0). The throw
                // comes before the stored values are updated, so m_overSample, m_resampleRatio and
                // m_decimations keep their previous settings and no new apply bits are raised.
                if (decimations > 23 || decimations < 0 || resampleRatio < 0.0 || resampleRatio >= 4.0)
                {
                    throw new Exception("SampleRate out of range");
                }

                // Apply bits are raised only for the parts whose computed value changed, so a rate
                // change that keeps the same decimation does not mark the decimator.
                if (overSample != m_overSample) 
                {
                    m_NeedApply |= Receiver.ApplyMasks.ApplyChanFilter;
                }

                if (resampleRatio != m_resampleRatio)
                {
                    m_NeedApply |= Receiver.ApplyMasks.ApplyResampler;
                }

                if (decimations != m_decimations)
                {
                    m_NeedApply |= Receiver.ApplyMasks.ApplyDecimator;
                }

                m_overSample = overSample;
                m_resampleRatio = resampleRatio;
                m_decimations = decimations;
            }
        }

        /// <summary>
        /// Splits the rate ratio into a count of halving stages and a remaining resample factor,
        /// keeping sampleRateRatio == resampleRatio * 2^ndeci at every step. FractionExponent first
        /// yields a factor in [0.5, 1.0). Ratios below 1.0 get no decimation and a factor below
        /// 1.0.
        /// </summary>
        internal static void CalculateResampleRatio(double sampleRateRatio, out double resampleRatio, out int ndeci)
        {
            // 0.5 <= resampleRatio < 1.0
            Feldspar.FractionExponent(sampleRateRatio, out resampleRatio, out ndeci);

            // shift to 1.0 <= resampleRatio < 2.0 or 2.0 <= resampleRatio < 4.0
            if (ndeci > 0)
            {
                // Moves one stage into the factor so that it lands in [1.0, 2.0). For example 3.0
                // = 0.75 * 2^2 becomes 1.5 * 2^1, and 12.0 ends as 1.5 * 2^3.
                --ndeci;
                resampleRatio *= 2.0;
            }
            else if (ndeci < 0)
            {
                // For ratios below 0.5 the whole negative exponent folds into the factor. For
                // example 0.25 = 0.5 * 2^-1 becomes 0.25 with no decimation, so resampleRatio can
                // fall below 0.5.
                resampleRatio /= 1 << -ndeci;
                ndeci = 0;
            }

            // When the factor sits just above 1.0 and at least two stages are in use, one stage is
            // traded for a factor in [2.0, 2.332). Example: 9.0 reaches 1.125 * 2^3 and leaves as
            // 2.25 * 2^2. With ndeci of 0 or 1 nothing changes, so 2.0 stays 1.0 * 2^1, and 4.0
            // goes from 1.0 * 2^2 to 2.0 * 2^1.
            if (ndeci > 1 && resampleRatio < 1.166)
            {
                --ndeci;
                resampleRatio *= 2.0;
            }
        }

        /// <summary>
        /// Use with sweep functions to save ChannelConfiguration between each frequency.
        /// </summary>
        public XmlNode GetState(XmlDocument xmlDoc, XmlNode node)
        {
            // Only the settings listed here are written, plus the accumulation and both filters.
            // FMT, time-qualified, scaling and magnitude-mark settings are not. Numbers use
            // ToString(), which formats with the current culture.
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "AutoDataOutput", this.m_AutoDataOutput.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "BlockSize", this.m_BlockSize.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "BlocksPerCapture", this.m_BlocksPerCapture.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "CenterFrequency", this.m_CenterFrequency.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "ContinuousMode", this.m_ContinuousMode.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "DataSampleSize", this.m_DataSampleSize.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "InputDataSelect", this.m_InputDataSelect.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "InputSampleRate", this.m_InputSampleRate.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "OutputDataType", this.m_DataType.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "SampleRate", this.m_SampleRate.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "TriggerArmRequired", this.m_TriggerArmRequired.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "TriggerDelay", this.m_TrigDelay.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "TriggerLevelStable", this.m_TriggerLevelStable.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "TriggerHoldoff", this.m_TrigHoldoff.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "TriggerHysteresis", this.m_TrigHysteresis.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "TriggerLevel", this.m_TrigLevel.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "TriggerMode", this.m_TrigMode.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "TriggerPeriod", this.m_TrigPeriod.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "TriggerSlope", this.m_TrigSlope.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "TriggerSource", this.m_TrigSource.ToString()));

            node.AppendChild(this.m_Accumulation.GetState(xmlDoc, xmlDoc.CreateElement("Accumulation")));
            node.AppendChild(this.m_CalibrationFilter.GetState(xmlDoc, xmlDoc.CreateElement("InputFilter")));
            node.AppendChild(this.m_ChannelFilter.GetState(xmlDoc, xmlDoc.CreateElement("ChannelFilter")));

            return node;
        }

        /// <summary>
        /// Use with sweep functions to restore ChannelConfiguration back to a previous state.
        /// </summary>
        public void SetState(XmlNode node)
        {
            // Values go through the public setters, so only settings that differ raise apply bits.
            // When GetStateValue returns false, the current value stays.
            if (Utility.GetStateValue(node, "AutoDataOutput", out bool autoRead))
            {
                this.AutoDataOutput = autoRead;
            }

            if (Utility.GetStateValue(node, "BlockSize", out int blockSize))
            {
                this.BlockSize = blockSize;
            }

            if (Utility.GetStateValue(node, "BlocksPerCapture", out int blocksPerCapture))
            {
                this.BlocksPerCapture = blocksPerCapture;
            }

            if (Utility.GetStateValue(node, "CenterFrequency", out double centerFreq))
            {
                this.CenterFrequency = centerFreq;
            }

            if (Utility.GetStateValue(node, "ContinuousMode", out bool continuousMode))
            {
                this.ContinuousMode = continuousMode;
            }

            if (Utility.GetStateValue(node, "DataSampleSize", out object dataSampleSize, typeof(DataSizes)))
            {
                this.DataSampleSize = (DataSizes)dataSampleSize;
            }

            if (Utility.GetStateValue(node, "InputDataSelect", out object inputDataSelect, typeof(DataSelection)))
            {
                this.InputDataSelect = (DataSelection)inputDataSelect;
            }

            if (Utility.GetStateValue(node, "InputSampleRate", out double inputSampFreq))
            {
                this.InputSampleRate = inputSampFreq;
            }

            if (Utility.GetStateValue(node, "OutputDataType", out object dataType, typeof(DataTypes)))
            {
                this.OutputDataType = (DataTypes)dataType;
            }

            if (Utility.GetStateValue(node, "SampleRate", out double sampFreq))
            {
                this.SampleRate = sampFreq;
            }

            if (Utility.GetStateValue(node, "TriggerArmRequired", out bool triggerArmReq) == true)
            {
                this.TriggerArmRequired = triggerArmReq;
            }

            if (Utility.GetStateValue(node, "TriggerDelay", out int trigDelay))
            {
                this.TriggerDelay = trigDelay;
            }

            if (Utility.GetStateValue(node, "TriggerLevelStable", out int trigLevelStable))
            {
                this.TriggerLevelStable = trigLevelStable;
            }

            if (Utility.GetStateValue(node, "TriggerHoldoff", out uint trigHoldoff))
            {
                this.TriggerHoldoff = trigHoldoff;
            }

            // trigLevel first carries the hysteresis and is then reused for TriggerLevel.
            if (Utility.GetStateValue(node, "TriggerHysteresis", out double trigLevel))
            {
                this.TriggerHysteresis = trigLevel;
            }

            if (Utility.GetStateValue(node, "TriggerLevel", out trigLevel))
            {
                this.TriggerLevel = trigLevel;
            }

            if (Utility.GetStateValue(node, "TriggerMode", out object trigMode, typeof(TriggerModes)))
            {
                this.TriggerMode = (TriggerModes)trigMode;
            }

            if (Utility.GetStateValue(node, "TriggerPeriod", out int trigPeriod))
            {
                this.TriggerPeriod = trigPeriod;
            }

            if (Utility.GetStateValue(node, "TriggerSlope", out object trigSlope, typeof(TriggerSlopes)))
            {
                this.TriggerSlope = (TriggerSlopes)trigSlope;
            }

            // The source is restored after level, hysteresis and slope, whose setters choose their
            // apply bits from the source in effect before this call.
            if (Utility.GetStateValue(node, "TriggerSource", out object trigSource, typeof(TriggerSources)))
            {
                this.TriggerSource = (TriggerSources)trigSource;
            }


            this.m_Accumulation.SetState(Utility.GetStateNode(node, "Accumulation"));
            this.m_CalibrationFilter.SetState(Utility.GetStateNode(node, "InputFilter"));
            this.m_ChannelFilter.SetState(Utility.GetStateNode(node, "ChannelFilter"));
        }

        public void SetTimeQualifiedTriggerValue1(int newValue, bool fmtEnabled)
        {
            this.m_TimeQualifiedTriggerValue1 = this.GetTimeQualifiedTriggerValue(this.m_TimeQualifiedTriggerValue1, newValue, fmtEnabled);
            return;
        }
        public void SetTimeQualifiedTriggerValue2(int newValue, bool fmtEnabled)
        {
            this.m_TimeQualifiedTriggerValue2 = this.GetTimeQualifiedTriggerValue(this.m_TimeQualifiedTriggerValue2, newValue, fmtEnabled);
            return;
        }
        /// <summary>
        /// When newValue equals currentValue, this returns currentValue and raises no bit. With FMT
        /// enabled only the low 22 bits are kept, so -1 becomes 4194303. The comparison uses the
        /// unmasked value, so a value differing only in its top ten bits still marks the trigger
        /// even though the stored result is unchanged.
        /// </summary>
        private int GetTimeQualifiedTriggerValue(int currentValue, int newValue, bool fmtEnabled)
        {
            int returnValue = currentValue;
            if (newValue != currentValue)
            {
                returnValue = newValue;
                if (fmtEnabled)
                {
                    // If FMT mode is enabled, only the first 22 bits are used
                    returnValue = newValue & 0x003FFFFF; // mask out the top 10 bits
                }
                m_NeedApply |= Receiver.ApplyMasks.ApplyTrigger;
            }
            return returnValue;
        }
    }
}
