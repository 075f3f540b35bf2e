/*
 * Holds the settings for a transmit path with two channels, its trigger and mark signals, and sync
 * options, and writes them to the transmit FPGA and the Feldspar device on request. Property
 * setters change nothing on the hardware; when a value changes, they OR a bit into m_NeedApply.
 * Apply merges those bits with the dirty flags of the channel, signal, trigger and DAC-constant
 * objects. Holding the port mutex, it then rewrites only the flagged register groups and clears
 * every flag. Start, Stop, Trigger and the control-stream callbacks write control registers
 * directly, and the control stream can redirect ActivePort to its own port.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Xml;

namespace Agilent.CommonBaseband.HWControl
{
    //-------------------------------------------------------------------------
    public class Source
    {
        /// <summary>
        /// Port given to the constructor. While tracing is on, this holds the wrapper returned by
        /// Trace.EnableTracing, and m_savePort holds the port it replaced.
        /// </summary>
        private IPort m_pPort = null;

        /// <summary>
        /// Two channels. Index 0 is built with an Arb, which Apply and Initialize use; index 1 is
        /// built with a null Arb.
        /// </summary>
        private SourceChannel[] m_Channels = null;

        private IQ m_DacConstant = null;

        /// <summary>
        /// Written to TxFpga.DataDelay.Count. Validate rejects values above 4094; the setter itself
        /// does not check the range.
        /// </summary>
        private int m_DataDelayCount = 0;

        /// <summary>
        /// Bit flags. Apply writes them to Feldspar Mark0, uses them to decide the final resampler
        /// trigger, and copies the SampleRate bit into SyncControl.DelayLoad.
        /// </summary>
        private DelayedLoad m_DelayedLoad = 0;

        public enum ExternalTrigger : int { IntSwp = 0, Trig1, Trig2, None };

        /// <summary>
        /// Cast to int and written to SyncControl.ExtTrigSel.
        /// </summary>
        private ExternalTrigger m_ExternalTriggerSelect = ExternalTrigger.None;

        private TxFpga m_TxFpga = null;

        private FlashMemory m_FlashMemory = null;

        /// <summary>
        /// Copied as an int into the TxFpga ErrorMask register.
        /// </summary>
        private SourceError m_ErrorMask = SourceError.None;

        /// <summary>
        /// Wraps the mask of TxFpga.DataDelay, so it can only be built after m_TxFpga exists. Reset
        /// clears it to 0.
        /// </summary>
        private SourceMarkMask m_NoDelayMarks = null;

        private SourceSignal m_Signal = null;

        /// <summary>
        /// Apply writes this value minus one, and 0 stays 0. For example, 10 is written as 9.
        /// </summary>
        private uint m_SequenceAbortInterval = 0; // arm abort time in tick units (0 = abort immediatly)

        private bool m_SyncAssertQueueEnabled = false;

        /// <summary>
        /// Start issues command 1 only when this is Master.
        /// </summary>
        private SyncModes m_SyncMode = SyncModes.Master;

        /// <summary>
        /// Apply writes this value to Control.SyncMode.
        /// </summary>
        private SyncScopes m_SyncScope = SyncScopes.Global;

        private SourceTrigger m_Trigger = null;

        private bool m_TriggerQueueEnabled = false;

        /// <summary>
        /// Values are cast to int for SyncControl.TrigSource. Auto is 4, and Apply compares the
        /// register against 4 to decide on a forced-idle write.
        /// </summary>
        public enum TrigSource : int {
            Trigger0 = 0,
            Trigger1,
            Trigger2,
            Trigger3,
            Auto,
            External,
            None,
        }

        private TrigSource m_TriggerSource = TrigSource.Auto;

        internal Feldspar m_Feldspar = null;
        /// <summary>
        /// Dirty bits built from ApplyMasks. Setters OR bits in, Apply tests each group, and Apply
        /// resets the whole value to None after a complete pass.
        /// </summary>
        internal ApplyMasks m_NeedApply = ApplyMasks.ApplyAll;


        /// <summary>
        /// Always ORed into Mux.Enable. Two of its bits are also copied into Mux.Flow, depending on
        /// the routing of channel A.
        /// </summary>
        private TxMuxConnections m_AuxMux = TxMuxConnections.None;

        private HardwareType m_hwType;


        /// <summary>
        /// Subtracted from each channel's center frequency before the LO2 word is computed. The
        /// constructor sets it by hardware type.
        /// </summary>
        private double m_defaultCF = 0.0; // digital center frequency
        /// <summary>
        /// Divisor for the resampler ratio, the LevelStretch value and the LO2 and FM-deviation
        /// scaling.
        /// </summary>
        private double m_dacSampleRate = 0.0; // hardware DAC sample rate

        private bool m_TraceEnabled = false;

        //-------------------------------------------------------------------------
        public Source(IPort pPort, HardwareType hwType)
        {
            // The port and hardware type are stored first, because the trace setup and the DAC
            // constants below both depend on them.
            m_pPort = pPort;
            m_hwType = hwType;

            // init trace
            Trace = new MoonstoneTrace("Source");
            Trace.GetConfigSettings();
            // TraceEnabled is set here before ActivePort has been assigned, so the setter's
            // ActivePort swap does not match. The assignment below then copies m_pPort, which is
            // already the traced port.
            if (Trace.Source.Switch.ShouldTrace(TraceEventType.Verbose))
                TraceEnabled = true;


            // Initialize variables
            ActivePort = m_pPort;


            m_NeedApply = ApplyMasks.ApplyAll;


            // Moonstone uses a 300 MHz DAC rate with a 300 MHz default center frequency. Scb and
            // every other type use 200 MHz with a center frequency of 0.
            switch (m_hwType)
            {
                case HardwareType.Moonstone:
                    m_dacSampleRate = 300000000;
                    m_defaultCF = 300000000;
                    break;
                case HardwareType.Scb:
                    m_dacSampleRate = 200000000;
                    m_defaultCF = 0;
                    break;
                default:
                    m_dacSampleRate = 200000000;
                    m_defaultCF = 0;
                    break;
            }


            m_Channels = new SourceChannel[2];
            // Every sub-object built here receives m_pPort as it stands at this point, which is
            // the traced port when verbose tracing was switched on above. Toggling TraceEnabled
            // later only swaps m_pPort and ActivePort in this class.
            m_TxFpga = new TxFpga(m_pPort, Port.BuildTarget(Port.TX, 0, 0), m_hwType);
            m_Feldspar = new Feldspar(m_pPort, Port.BuildTarget(Port.TX, 0, Receiver.FeldsparBaseAddr));
            m_Channels[0] = new SourceChannel(m_dacSampleRate, m_defaultCF, new Arb(m_pPort, m_TxFpga));
            // Channel 1 has no Arb. Code that reaches for an Arb always goes through
            // m_Channels[0].
            m_Channels[1] = new SourceChannel(m_dacSampleRate, m_defaultCF, null);
            m_Signal = new SourceSignal();
            m_Trigger = new SourceTrigger();
            m_FlashMemory = new FlashMemory(this);
            m_DacConstant = new IQ();
            m_NoDelayMarks = new SourceMarkMask(m_TxFpga.DataDelay.Mask);
            // The control stream uses its own TX target, 2, 0. The four callbacks handed to it
            // switch ActivePort, the bus ports and the mux bit when the stream is enabled or
            // connected.
            ControlStreamPort pCtrl = new ControlStreamPort(m_pPort, Port.BuildTarget(Port.TX, 2, 0));

            this.ControlStream = new ControlStream(pCtrl,
                new VoidDelegate(controlStreamEnable),
                new VoidDelegate(controlStreamDisable),
                new VoidDelegate(controlStreamConnect),
                new VoidDelegate(controlStreamDisconnect));

            // Reset only sets defaults and marks ApplyAll. Nothing reaches the hardware until
            // Apply is called.
            Reset();
        }

        //-------------------------------------------------------------------------
        public IPort ActivePort { get; set; }

        /// <summary>
        /// Like the other setters in this class, it marks a register group dirty only when the
        /// value actually changes, so reassigning the same value causes no rewrite.
        /// </summary>
        public TxMuxConnections AuxiliaryMuxConnections
        {
            get { return m_AuxMux; }

            set
            {
                if (value != m_AuxMux)
                {
                    m_AuxMux = value;
                    m_NeedApply |= ApplyMasks.ApplyFpgaRegisters;
                }
            }
        }

        /// <summary>
        /// Returns the array itself, so callers change the channel objects in place. Apply picks up
        /// their NeedApply bits.
        /// </summary>
        public SourceChannel[] Channels
        {
            get { return m_Channels; }
        }

        public ControlStream ControlStream { get; private set; }

        //-------------------------------------------------------------------------
        public IQ DacConstant
        {
            get { return m_DacConstant; }
        }

        public int DataDelayCount
        {
            get
            {
                return m_DataDelayCount;
            }
            set
            {
                if (value != m_DataDelayCount)
                {
                    m_DataDelayCount = value;
                    m_NeedApply |= ApplyMasks.ApplyFpgaRegisters;
                }
            }
        }

        /// <summary>
        /// Unlike most setters, this one marks the Feldspar registers rather than the FPGA
        /// registers. Apply still copies the SampleRate bit into the FPGA.
        /// </summary>
        public DelayedLoad DelayedLoad
        {
            get
            {
                return m_DelayedLoad;
            }
            set
            {
                if (value != m_DelayedLoad)
                {
                    m_DelayedLoad = value;
                    m_NeedApply |= ApplyMasks.ApplyFeldsparRegisters;
                }
            }
        }

        public SourceError ErrorMask
        {
            get { return m_ErrorMask; }
            set
            {
                if (value != m_ErrorMask)
                {
                    m_ErrorMask = value;
                    m_NeedApply |= ApplyMasks.ApplyFpgaRegisters;
                }
            }
        }

        //-------------------------------------------------------------------------
        public ExternalTrigger ExternalTriggerSelect
        {
            get { return m_ExternalTriggerSelect; }
            set
            {
                if (value != m_ExternalTriggerSelect)
                {
                    m_ExternalTriggerSelect = value;
                    m_NeedApply |= ApplyMasks.ApplyFpgaRegisters;
                }
            }
        }

        //-------------------------------------------------------------------------
        public Feldspar Feldspar
        {
            get { return m_Feldspar; }
        }

        //-------------------------------------------------------------------------
        public FlashMemory FlashMemory
        {
            get { return m_FlashMemory; }
        }
        //-------------------------------------------------------------------------
        public IPort IOPort
        {
            get { return m_pPort; }
        }

        //-------------------------------------------------------------------------
        public SourceMarkMask NoDelayMarks
        {
            get { return m_NoDelayMarks; }
        }

        public SourceSignal Signal
        {
            get { return m_Signal; }
        }

        public uint SequenceAbortInterval
        {
            get { return m_SequenceAbortInterval; }
            set
            {
                if (value != m_SequenceAbortInterval)
                {
                    m_SequenceAbortInterval = value;
                    m_NeedApply |= ApplyMasks.ApplyFpgaRegisters;
                }
            }
        }

        //-------------------------------------------------------------------------
        public bool SyncAssertQueueEnabled
        {
            get { return m_SyncAssertQueueEnabled; }

            set
            {
                if (value != m_SyncAssertQueueEnabled)
                {
                    m_SyncAssertQueueEnabled = value;
                    m_NeedApply |= ApplyMasks.ApplyFpgaRegisters;
                }
            }
        }

        public SyncModes SyncMode
        {
            get { return m_SyncMode; }
            set
            {
                if (value != m_SyncMode)
                {
                    m_SyncMode = value;
                    m_NeedApply |= ApplyMasks.ApplyFpgaRegisters;
                }
            }
        }

        //-------------------------------------------------------------------------
        public SyncScopes SyncScope
        {
            get { return m_SyncScope; }
            set
            {
                if (value != m_SyncScope)
                {
                    m_SyncScope = value;
                    m_NeedApply |= ApplyMasks.ApplyFpgaRegisters;
                }
            }
        }

        //-------------------------------------------------------------------------
        public MoonstoneTrace Trace { get; private set; }

        //-------------------------------------------------------------------------
        private IPort m_savePort = null;
        //-------------------------------------------------------------------------
        public bool TraceEnabled
        {
            get { return m_TraceEnabled; }

            set
            {
                // Enabling wraps the current port and moves ActivePort to the wrapper only if
                // ActivePort pointed at the unwrapped port. An ActivePort redirected to the
                // control stream is left alone.
                if (!m_TraceEnabled & value)
                {
                    m_savePort = m_pPort;
                    m_TraceEnabled = true;
                    m_pPort = Trace.EnableTracing(m_pPort);
                    if (ActivePort == m_savePort) ActivePort = m_pPort;
                }
                else if (m_TraceEnabled & !value)
                {
                    // Disabling moves ActivePort back only if it still points at the traced port,
                    // and then restores m_pPort from m_savePort.
                    if (ActivePort == m_pPort) ActivePort = m_savePort;
                    m_pPort = m_savePort;
                    m_TraceEnabled = false;
                    Trace.DisableTracing();
                }
            }
        }

        //-------------------------------------------------------------------------
        public SourceTrigger TriggerGenerator
        {
            get { return m_Trigger; }
        }

        //-------------------------------------------------------------------------
        public bool TriggerQueueEnabled
        {
            get { return m_TriggerQueueEnabled; }

            set
            {
                if (value != m_TriggerQueueEnabled)
                {
                    m_TriggerQueueEnabled = value;
                    m_NeedApply |= ApplyMasks.ApplyFpgaRegisters;
                }
            }
        }

        //-------------------------------------------------------------------------
        public TrigSource TriggerSource
        {
            get { return m_TriggerSource; }
            set
            {
                if (value != m_TriggerSource)
                {
                    m_TriggerSource = value;
                    m_NeedApply |= ApplyMasks.ApplyFpgaRegisters;
                }
            }
        }

        //-------------------------------------------------------------------------
        public TxFpga TxFpga
        {
            get { return m_TxFpga; }
        }

        //-------------------------------------------------------------------------
        public void Apply()
        {
            // Applies only the groups whose dirty flags are set.
            Apply(false);
        }

        //-------------------------------------------------------------------------
        public void Apply(bool force)
        {
            // When saveflow is true, the Feldspar update is gated: marks are suspended, the
            // registers are written, and Feldspar is triggered. It starts true on force or on a
            // full ApplyAll, and the filter section turns it on when bypass toggles or the tap
            // count changes.
            bool saveflow;
            bool doResample = false; // any modified resamplers?

            if (force)
            {
                m_NeedApply = ApplyMasks.ApplyAll;
                saveflow = true; // force apply
            }
            else
            {
                // Pulls in the dirty state of the channels and sub-objects. Flag clearing at the
                // end of this method depends on these being merged here first.
                m_NeedApply |= m_Channels[0].NeedApply | m_Channels[1].NeedApply;
                if ((m_Channels[0].m_Arb.NeedApply))
                    m_NeedApply |= ApplyMasks.ApplyArb;
                if ((m_Signal.NeedApply || m_Trigger.NeedApply || m_DacConstant.Dirty ||
                    m_TxFpga.DataDelay.NeedApply))
                    m_NeedApply |= ApplyMasks.ApplyFpgaRegisters;

                // When no group is dirty, Apply returns without taking the mutex or touching the
                // hardware.
                if (0 == (uint)m_NeedApply)
                    return;
                saveflow = m_NeedApply == ApplyMasks.ApplyAll;
            }

            // ActivePort is captured once, so the mutex is released on the same port it was taken
            // on, even if a callback changes ActivePort meanwhile.
            IPort pPort = ActivePort;
            pPort.Mutex.WaitOne();
            try
            {
                // A channel counts as routed only if both its input and its output are active. For
                // example, Input Arb with Output Off gives inputA None and outputA Off.
                Inputs inputA = (m_Channels[0].Output == Source.Outputs.Off) ?
                    Inputs.None : m_Channels[0].Input;
                Inputs inputB = (m_Channels[1].Output == Outputs.Off) ?
                    Inputs.None : m_Channels[1].Input;
                Outputs outputA = (m_Channels[0].Input == Inputs.None) ?
                    Outputs.Off : m_Channels[0].Output;
                Outputs outputB = (m_Channels[1].Input == Inputs.None) ?
                    Outputs.Off : m_Channels[1].Output;

                if ((m_NeedApply & ApplyMasks.ApplyFeldsparRegisters) != 0)
                {
                    m_Feldspar.FilterMode1.Input = 0;

                    m_Feldspar.FilterMode1.AOut = 0;

                    // BOut code for channel B's input: NoiseFeldspar gives 3, Shared gives 1,
                    // ProcessorIn1 gives 0, and anything else gives 4.
                    if (inputB == Inputs.NoiseFeldspar)
                        m_Feldspar.FilterMode1.BOut = 3;
                    else if (inputB == Inputs.Shared)
                        m_Feldspar.FilterMode1.BOut = 1;
                    else if (inputB == Inputs.ProcessorIn1)
                        m_Feldspar.FilterMode1.BOut = 0;
                    else
                        m_Feldspar.FilterMode1.BOut = 4;


                    m_Feldspar.FilterMode2.SW2 = outputB == Outputs.Sum ? 3 : 0;

                    // Initialize modulator
                    m_Feldspar.ModeA.Mult1Select = 1;
                    m_Feldspar.ModeA.Mult2Select = 0;
                    m_Feldspar.ModeB.Mult1Select = 1;
                    m_Feldspar.ModeB.Mult2Select = 0;
                    // Level times 2^21, rounded half up. A level of 0.5 gives 1048576, and 1.0
                    // gives 2097152.
                    m_Feldspar.ScaleA.I = (int)Math.Floor((2097152.0 * m_Channels[0].m_Level) + .5);
                    m_Feldspar.ScaleB.I = (int)Math.Floor((2097152.0 * m_Channels[1].m_Level) + .5);

                    // SetModulationScale can overwrite ScaleA.Q. Channel B is configured only when
                    // its raw m_Output is not Off.
                    SetModulationScale(m_Channels[0], m_Feldspar.ModeA, m_Feldspar.ScaleA);
                    if (m_Channels[1].m_Output != Outputs.Off)
                        SetModulationScale(m_Channels[1], m_Feldspar.ModeB, m_Feldspar.ScaleB);

                    // Setup the phase noise in feldspar
                    m_Feldspar.SetPhaseNoise(m_Channels[0].PhaseNoiseLevel, m_Channels[0].SampleRate, m_Channels[0].PhaseNoiseBreakLow, m_Channels[0].PhaseNoiseBreakHigh, 0);
                    m_Feldspar.SetPhaseNoise(m_Channels[1].PhaseNoiseLevel, m_Channels[1].SampleRate, m_Channels[1].PhaseNoiseBreakLow, m_Channels[1].PhaseNoiseBreakHigh, 1);
                }

                if ((m_NeedApply & ApplyMasks.ApplyChanFilter) != 0)
                {
                    // Calculate Filter
                    int numTaps;
                    int channelPathDelay = 0;


                    // Only channel 0's channel filter is computed here. A None shape selects
                    // bypass and leaves channelPathDelay at 0.
                    switch (m_Channels[0].ChannelFilter.Shape)
                    {
                        case Filter.FilterShapes.None:
                            {
                                // Switching from filter to bypass needs the gated Feldspar update.
                                saveflow |= m_Feldspar.FilterMode1.Function != (int)FilterFunctions.Bypass;
                                m_Feldspar.FilterMode1.Function = (int)FilterFunctions.Bypass;
                                break;
                            }

                        default:
                            {

                                // Every shape except Custom is forced to Real mode before its
                                // coefficients are generated.
                                if (m_Channels[0].ChannelFilter.Shape != Filter.FilterShapes.Custom)
                                    m_Channels[0].ChannelFilter.Mode = Filter.FilterModes.Real;

                                m_Channels[0].ChannelFilter.GenerateCoefficients();
                                Filter pFilter = m_Channels[0].ChannelFilter;
                                m_Feldspar.FilterMode1.Mode = (Feldspar.FilterModes)pFilter.Mode;

                                // Switching from bypass to filter also needs the gated update.
                                saveflow |= m_Feldspar.FilterMode1.Function == (int)FilterFunctions.Bypass;
                                m_Feldspar.FilterMode1.Function = (int)FilterFunctions.Filter;
                                m_Feldspar.FilterMode1.FastUpdate = true;

                                numTaps = pFilter.TapCount;
                                int fTaps = 0;
                                // fTaps is the smallest n for which numTaps fits in 8<<n. For
                                // example, 8 taps give 0, 16 give 1, and 20 give 2 (room for 32).
                                while (numTaps > 8 << fTaps)
                                    fTaps++;

                                saveflow |= fTaps != m_Feldspar.FilterMode1.TapCount;
                                m_Feldspar.FilterMode1.TapCount = fTaps;

                                m_Feldspar.FilterMode1.Interpolation = 0;

                                // Real and DualReal modes use numTaps+1 entries and other modes
                                // use numTaps*2. Twice len values are then copied from m_A and
                                // m_B, so 20 real taps copy 42 entries from each array.
                                int len = (pFilter.Mode == Filter.FilterModes.Real ||
                                            pFilter.Mode == Filter.FilterModes.DualReal) ?
                                            numTaps + 1 :
                                            numTaps * 2;

                                int[] a = new int[len * 2];
                                int[] b = new int[len * 2];
                                for (int i = 0; i < len * 2; ++i)
                                {
                                    a[i] = pFilter.m_A[i];
                                    b[i] = pFilter.m_B[i];
                                }
                                m_Feldspar.Filter1ACoefficients = a;
                                m_Feldspar.Filter1BCoefficients = b;
                                // The filter's delay becomes the mark delay for path A, so marks
                                // stay lined up with the filtered data.
                                channelPathDelay = (int)pFilter.Delay;

                                break;
                            }
                    }

                    // The FPGA flag raised here is handled later in this same call. This is why
                    // the FPGA section comes after the filter section.
                    if (m_TxFpga.FeldsparMarkDelay.InMarkDelayA != channelPathDelay)
                    {
                        m_TxFpga.FeldsparMarkDelay.InMarkDelayA = channelPathDelay;
                        m_NeedApply |= ApplyMasks.ApplyFpgaRegisters;
                    }
                }


                if ((m_NeedApply & ApplyMasks.ApplyFeldsparRegisters) != 0)
                {
                    // Computed as ceil(DAC rate / channel rate) - 1. For example, 300 MHz / 100
                    // MHz gives 2, and a channel rate equal to the DAC rate gives 0. It is written
                    // to LevelStretch, and a change marks the FPGA group dirty.
                    uint NCOmultA = (uint)Math.Ceiling(m_dacSampleRate /
                                                            m_Channels[0].SampleRate) - 1;

                    if ((int)NCOmultA != m_TxFpga.LevelStretch.Value)
                    {
                        m_TxFpga.LevelStretch.Value = (int)NCOmultA;
                        m_NeedApply |= ApplyMasks.ApplyFpgaRegisters;
                    }

                    // Channel rate divided by DAC rate. For example, 100 MHz on a 300 MHz DAC
                    // gives about 0.333.
                    double resampleRatio = m_Channels[0].SampleRate / m_dacSampleRate;
                    m_Feldspar.SetResamplerRatio(resampleRatio, 0);
                    m_Feldspar.ModeA.ResamplerMode = 1;
                    m_Feldspar.ModeA.DecimationOctaves = 0;

                    double lo2Cf;
                    // The frequency offset from m_defaultCF as a fraction of the DAC rate, times
                    // 2^24. For example, 310 MHz on Moonstone gives 10e6/300e6*16777216, about
                    // 559240.53.
                    lo2Cf = (m_Channels[0].CenterFrequency - m_defaultCF) / m_dacSampleRate * 16777216;

                    int lo2CoarseWord;
                    int lo2FineWord;
                    int lo2Modulus;

                    if (m_Channels[0].m_Modulation == ModulationTypes.ModFM)
                    {
                        // For FM, the value is scaled by a further 2^24 and rounded into a 48-bit
                        // word. Its upper part becomes the coarse word and its low 24 bits the
                        // fine word, with modulus 0; 559240.53 gives coarse 559240. An arithmetic
                        // shift keeps negative offsets consistent. Other modulations use
                        // CalculateCFM.
                        long lo2Word = (long)Math.Round(lo2Cf * 16777216);
                        lo2CoarseWord = (int)(lo2Word >> 24);
                        lo2FineWord = (int)(lo2Word & 0xFFFFFF);
                        lo2Modulus = 0;
                    }
                    else
                        m_Feldspar.CalculateCFM(lo2Cf, out lo2CoarseWord, out lo2FineWord, out lo2Modulus);

                    m_Feldspar.LO2A.Coarse = lo2CoarseWord;
                    m_Feldspar.LO2A.Fine = lo2FineWord;
                    m_Feldspar.LO2A.Modulus = lo2Modulus;

                    // Channel B goes through the same resampler and LO2 steps as channel A,
                    // writing the B registers.
                    resampleRatio = m_Channels[1].SampleRate / m_dacSampleRate;
                    m_Feldspar.SetResamplerRatio(resampleRatio, 1);
                    m_Feldspar.ModeB.ResamplerMode = 1;
                    m_Feldspar.ModeB.DecimationOctaves = 0;

                    lo2Cf = (m_Channels[1].CenterFrequency - m_defaultCF) / m_dacSampleRate * 16777216;

                    if (m_Channels[1].m_Modulation == ModulationTypes.ModFM)
                    {
                        long lo2Word = (long)Math.Round(lo2Cf * 16777216);
                        lo2CoarseWord = (int)(lo2Word >> 24);
                        lo2FineWord = (int)(lo2Word & 0xFFFFFF);
                        lo2Modulus = 0;
                    }
                    else
                        m_Feldspar.CalculateCFM(lo2Cf, out lo2CoarseWord, out lo2FineWord, out lo2Modulus);

                    m_Feldspar.LO2B.Coarse = lo2CoarseWord;
                    m_Feldspar.LO2B.Fine = lo2FineWord;
                    m_Feldspar.LO2B.Modulus = lo2Modulus;
                }

                // if all masks are clear don't do the gate logic
                // == ApplyCalFilter | ApplyChanFilter | ApplyFeldsparRegisters
                if ((m_NeedApply & (ApplyMasks.ApplyCalFilter | ApplyMasks.ApplyChanFilter | ApplyMasks.ApplyFeldsparRegisters)) != 0)
                {
                    // Apply is needed to do a change.
                    // if we're not updating any of the features with DelayedLoad bits,
                    // and the Resampler, LO2 and Level (ScaleA) apply registers are all in sync,
                    // skip the trigger.  They're already in effect.

                    doResample =
                        ((m_DelayedLoad & DelayedLoad.SampleRate) != 0 && m_Feldspar.ResamplerA.NeedApply) ||
                        ((m_DelayedLoad & DelayedLoad.CenterFrequency) != 0 && m_Feldspar.LO2A.NeedApply) ||
                        ((m_DelayedLoad & DelayedLoad.Level) != 0 && m_Feldspar.ScaleA.NeedApply);

                    // Mark0 is rewritten only when forced or when its cached value differs from
                    // DelayedLoad.
                    if (force || (int)m_DelayedLoad != m_Feldspar.Mark0.Value)
                    {
                        m_Feldspar.Mark0.Write(ActivePort, (int)m_DelayedLoad);
                    }

                    // Without saveflow, the Feldspar registers are written straight away with no
                    // mark suspension.
                    if (!saveflow)
                        m_Feldspar.Apply(pPort, force);
                    else
                    {
                        // We need to apply changes which could be too fast to catch up with the
                        // transient response of the filters.  Before doing so, we need to suspend
                        // the control marks, mux out the marks to Arb flow and turn off Feldspar
                        // marks
                        int controlMarkFlow = m_TxFpga.Control.MrkFlowEn;
                        // Both values are saved first so they can be restored after the Feldspar
                        // settings have settled.
                        int oldMrkMask = m_TxFpga.Signal.FeldMrk1.Value;
                        // They are turned off and synced by the following command.
                        m_TxFpga.Control.MrkFlowEn = 0;
                        // Forced applies make sure the marks are really off before the Feldspar
                        // registers change.
                        m_TxFpga.Control.Apply(pPort, true);
                        m_TxFpga.Signal.FeldMrk1.Value = 0;
                        m_TxFpga.Signal.Apply(pPort, true);
                        // Change the Settings and let transient response be
                        m_Feldspar.Apply(pPort, force);
                        // Trigger LO2 and resampler updates
                        m_Feldspar.Trigger(pPort, 48);
                        // Turn back on the marks and sync to MAIN0V0 grid
                        m_TxFpga.Signal.FeldMrk1.Value = oldMrkMask;
                        // The restore is applied without force, so only registers that differ are
                        // written.
                        m_TxFpga.Signal.Apply(pPort, false);
                        m_TxFpga.Control.MrkFlowEn = controlMarkFlow;
                        m_TxFpga.Control.Apply(pPort, false);
                    }
                }

                if ((m_NeedApply & ApplyMasks.ApplyFpgaRegisters) != 0)
                {
                    // The routing table is built from the effective inputs and outputs worked out
                    // above, not from the raw channel settings.
                    TxMuxConnections table = TxMuxConnections.None;
                    switch (inputA)
                    {
                        case Source.Inputs.Arb:
                            table |= TxMuxConnections.FromArb_ToFeldA;
                            break;
                        case Source.Inputs.ProcessorIn1:
                            table |= TxMuxConnections.FromProc1_ToFeldA;
                            break;
                    }
                    switch (outputA)
                    {
                        case Source.Outputs.Dac:
                            table |= TxMuxConnections.FromFeldA_ToDac;
                            break;
                        case Source.Outputs.ProcessorOut:
                            table |= TxMuxConnections.FromFeldA_ToProc;
                            break;
                    }
                    if (inputB == Source.Inputs.ProcessorIn1)
                    {
                        table |= TxMuxConnections.FromProc1_ToFeldB;
                    }
                    if (outputB == Source.Outputs.ProcessorOut)
                    {
                        table |= TxMuxConnections.FromFeldB_ToProc;
                    }
                    // While the control stream is enabled or connected, its mux bit is kept;
                    // without this, the rebuild below would drop the bit the callbacks set.
                    if (ControlStream.Enabled || ControlStream.Connected)
                        table |= TxMuxConnections.FromProc2_ToCtrl;

                    TxMuxConnections flowTable = TxMuxConnections.None;
                    // The aux FromFeldA_ToProc bit goes into Flow only when FeldA drives the DAC,
                    // and aux FromArb_ToProc only when the Arb feeds FeldA. Enable always receives
                    // table plus m_AuxMux.
                    if (TxMuxConnections.None != m_AuxMux)
                    {
                        if ((table & TxMuxConnections.FromFeldA_ToDac) != 0)
                            flowTable |= m_AuxMux & TxMuxConnections.FromFeldA_ToProc;
                        if ((table & TxMuxConnections.FromArb_ToFeldA) != 0)
                            flowTable |= m_AuxMux & TxMuxConnections.FromArb_ToProc;
                    }
                    m_TxFpga.Mux.Enable = table | m_AuxMux;
                    m_TxFpga.Mux.Flow = flowTable;

                    m_TxFpga.ErrorMask.Value = (int)m_ErrorMask;

                    m_TxFpga.Control.SyncMode = (int)m_SyncScope;
                    // Read before TrigSource is overwritten. It is true when the register
                    // currently holds 4 (Auto) and the new source is anything else. In that case
                    // SyncControl is applied before the queue and delay-load bits are set.
                    bool applyForceIdle = m_TxFpga.SyncControl.TrigSource == 4 && (m_TriggerSource != TrigSource.Auto);
                    // always and trigger at every trigger		
                    m_TxFpga.SyncControl.Continuous = 1;
                    m_TxFpga.SyncControl.TrigSource = (int)m_TriggerSource;
                    m_TxFpga.SyncControl.TrigEn = 1;

                    m_TxFpga.SyncControl.ExtTrigSel = (int)m_ExternalTriggerSelect;

                    if (applyForceIdle)
                        m_TxFpga.SyncControl.Apply(pPort, force); //force idle before enabling external trigger synchronization
                    m_TxFpga.SyncControl.QueueFall = m_SyncAssertQueueEnabled ? 1 : 0;
                    m_TxFpga.SyncControl.QueueTrig = m_TriggerQueueEnabled ? 1 : 0;
                    m_TxFpga.SyncControl.DelayLoad =
                        (m_DelayedLoad & DelayedLoad.SampleRate) != 0 ? 1 : 0;

                    // The register holds the period minus one. For example, a mark period of 100
                    // is written as 99.
                    m_TxFpga.PeriodicMark.Count = (int)m_Channels[0].m_MarkPeriod - 1;

                    int trigBits = 0;
                    // Copies the four trigger generators. trigBits collects the union of their
                    // values for FeldMrk1.
                    for (int x = 0; x < 4; ++x)
                    {
                        m_TxFpga.Trigger[x].Value = m_Trigger[x].Value;
                        trigBits |= m_Trigger[x].Value;
                        m_TxFpga.TriggerStatic[x].Value = m_Trigger[x].StaticValue;
                    }

                    m_TxFpga.Signal.User0.Value = m_Signal.User0.Mask;
                    m_TxFpga.Signal.User1.Value = m_Signal.User1.Mask;
                    m_TxFpga.Signal.Pause.Value = m_Signal.Pause.Mask;
                    m_TxFpga.Signal.Arm.Value = m_Signal.Arm.Mask;
                    m_TxFpga.Signal.Stop.Value = m_Signal.Stop.Mask;
                    m_TxFpga.Signal.BurstMrk.Value = m_Signal.BurstMrk.Mask;
                    m_TxFpga.Signal.FeldMrk0.Value = m_Signal.FeldMrk0.Mask;
                    // FeldMrk1 combines the user, pause, arm and stop masks with every trigger
                    // bit. BurstMrk and FeldMrk0 are not included.
                    m_TxFpga.Signal.FeldMrk1.Value = m_Signal.User0.Mask |
                        m_Signal.User1.Mask | m_Signal.Pause.Mask |
                        m_Signal.Arm.Mask | m_Signal.Stop.Mask | trigBits;

                    m_TxFpga.SequenceSignal.Value = m_Signal.SequenceSignalRegister;
                    m_TxFpga.DataDelay.Count = m_DataDelayCount;

                    // DAC constant (on)
                    m_TxFpga.DacConstant.I = (int)Math.Round(Math.Min(32767, Math.Max(-32768, m_DacConstant.I * 32768)));
                    m_TxFpga.DacConstant.Q = (int)Math.Round(Math.Min(32767, Math.Max(-32768, m_DacConstant.Q * 32768)));
                    m_TxFpga.SequenceAbortInterval.Value = (int)(m_SequenceAbortInterval == 0 ?
                        0 : m_SequenceAbortInterval - 1);
                    m_TxFpga.Apply(pPort, force);
                }


                // The Arb is written after the FPGA registers, and its own flag is cleared here.
                if ((m_NeedApply & ApplyMasks.ApplyArb) != 0)
                {
                    m_Channels[0].Arb.Apply(pPort);
                    m_Channels[0].Arb.NeedApply = false;
                }

                // The resampler trigger waits until every register, including the Arb, has been
                // written.
                if (doResample)
                {
                    // Trigger resampler updates
                    m_Feldspar.Trigger(ActivePort, 4);
                }
                // Clear apply's needed flags
                m_Signal.NeedApply = false;
                m_Trigger.NeedApply = false;
                m_DacConstant.Dirty = false;
                m_Channels[0].NeedApply = ApplyMasks.None;
                m_Channels[1].NeedApply = ApplyMasks.None;
                m_NeedApply = ApplyMasks.None;
            }
            finally
            {
                pPort.Mutex.ReleaseMutex();
            }
        }

        //-------------------------------------------------------------------------
        public void ClearErrors(SourceError errorMask)
        {
            // Writes the mask to the error register. GetErrors reads the same register.
            m_TxFpga.Error.Write(ActivePort, (int)errorMask);
        }

        //-------------------------------------------------------------------------
        public void ClearEvents(SourceEvent eventMask)
        {
            // Clears the given event bits on ActivePort.
            ActivePort.ClearEvents((int)eventMask);
        }

        //-------------------------------------------------------------------------
        public void Command(SourceCommand commandMask)
        {
            // Writes the command mask straight to the FPGA, bypassing Apply and the mutex.
            m_TxFpga.Command.Write(ActivePort, (int)commandMask);
        }

        //-------------------------------------------------------------------------
        public SourceError GetErrors()
        {
            return (SourceError)m_TxFpga.Error.Read();
        }

        //-------------------------------------------------------------------------
        public void Initialize()
        {
            // After hardware initialization, ApplyAll makes sure the next Apply rewrites
            // everything.
            m_TxFpga.Initialize();
            m_Channels[0].Arb.SetDramSize();
            m_NeedApply = ApplyMasks.ApplyAll;
        }

        public void LaunchCtrlMark()
        {
            // Sets bit 30 of the command register.
            m_TxFpga.Command.Write(ActivePort, 1 << 30);
        }

        // Read FPGA User registers
        //-------------------------------------------------------------------------
        public int ReadUserRegister(int index)
        {
            return m_TxFpga.User.ReadRegister(index);
        }

        //-------------------------------------------------------------------------
        public void Reset()
        {
            // Restores defaults and marks everything dirty. SyncScope, AuxiliaryMuxConnections and
            // the two queue flags are not touched here and keep their values.
            m_NeedApply = ApplyMasks.ApplyAll;
            m_DataDelayCount = 0;
            m_DelayedLoad = 0;
            m_ErrorMask = 0;
            m_ExternalTriggerSelect = ExternalTrigger.None;
            m_NoDelayMarks.Mask = 0;
            m_SyncMode = SyncModes.Master;
            m_TriggerSource = Source.TrigSource.Auto;
            m_SequenceAbortInterval = 0;
            m_Channels[0].Reset();
            // Channel 0 defaults to Arb-to-DAC routing. Channel 1 keeps whatever its own Reset
            // sets.
            m_Channels[0].Input = Source.Inputs.Arb;
            m_Channels[0].Output = Source.Outputs.Dac;
            m_Channels[1].Reset();
            m_Signal.Reset();
            m_Trigger.Reset();
        }

        //-------------------------------------------------------------------------
        public void SetTimer(uint ticks)
        {
            // Written and applied at once with force, outside Apply. Values above int.MaxValue
            // become negative when cast.
            m_TxFpga.Timer.Value = (int)ticks;
            m_TxFpga.Timer.Apply(ActivePort, true);
        }

        //-------------------------------------------------------------------------
        public void SetTimer2(uint ticks)
        {
            m_TxFpga.Timer2.Value = (int)ticks;
            m_TxFpga.Timer2.Apply(ActivePort, true);
        }

        //-------------------------------------------------------------------------
        public void Start()
        {
            IPort pPort = ActivePort;
            pPort.Mutex.WaitOne();
            // Buffering sends the control write and the start command as one batch. EndBuffering
            // runs before the mutex is released.
            pPort.BeginBuffering();
            try
            {
                m_TxFpga.Control.SyncAssert = 0;
                m_TxFpga.Control.ForceIdle = 0;
                m_TxFpga.Control.DramEn = 1;
                m_TxFpga.Control.SyncEn = 1;
                m_TxFpga.Control.SrcEn = 1;
                m_TxFpga.Control.MrkFlowEn = 1;
                m_TxFpga.Control.Apply(pPort, false); // not forced
                // A Master sends command 1 itself, the same write that Trigger makes. In other
                // sync modes no command is sent.
                if (m_SyncMode == SyncModes.Master)
                {
                    m_TxFpga.Command.Write(pPort, 1);
                }
            }
            finally
            {
                pPort.EndBuffering();
                pPort.Mutex.ReleaseMutex();
            }
        }

        //-------------------------------------------------------------------------
        public void Stop()
        {
            IPort pPort = ActivePort;
            pPort.Mutex.WaitOne();
            try
            {
                // Forces idle and disables the source and mark flow, applied with force, then
                // clears pending Feldspar triggers.
                m_TxFpga.Control.ForceIdle = 1;
                m_TxFpga.Control.SrcEn = 0;
                m_TxFpga.Control.MrkFlowEn = 0;
                m_TxFpga.Control.Apply(pPort, true);
                // Clean up all the pending trigger settings in Feldspar
                m_Feldspar.Trigger(pPort, 48);
            }
            finally
            {
                pPort.Mutex.ReleaseMutex();
            }
        }

        //-------------------------------------------------------------------------
        public void Trigger()
        {
            IPort pPort = ActivePort;
            pPort.Mutex.WaitOne();
            try
            {
                m_TxFpga.Command.Write(pPort, 1);
            }
            finally
            {
                pPort.Mutex.ReleaseMutex();
            }
        }

        //-------------------------------------------------------------------------
        public bool Validate(out string errorDescription)
        {
            errorDescription = "";
            // Only the upper bound of DataDelayCount is checked.
            if (m_DataDelayCount > 4094)
            {
                errorDescription = "Value of DataDelayCount property is out of range.";
                return false;
            }
            return true;
        }

        //-------------------------------------------------------------------------
        public SourceEvent WaitForEvent(SourceEvent eventMask)
        {
            // Waits on ActivePort with a timeout of -1 and no abort handle. The overload below
            // waits on m_pPort instead.
            return (SourceEvent)ActivePort.WaitForEvent((int)eventMask, -1, null);
        }

        //-------------------------------------------------------------------------
        public SourceEvent WaitForEvent(SourceEvent eventMask, int msTimeout, WaitHandle abortEvent)
        {
            return (SourceEvent)m_pPort.WaitForEvent((int)eventMask, msTimeout, abortEvent);
        }

        //-------------------------------------------------------------------------
        public void WriteUserRegister(int index, int value)
        {
            m_TxFpga.User.WriteRegister(ActivePort, index, value);
        }

        //-------------------------------------------------------------------------
        void ApplyPhaseRamp(double[] data, int len, double dxr, double dxq)
        {
            // Multiplies interleaved I/Q samples by successive powers of the complex step (dxr,
            // dxq). Sample 0 is unchanged, and data must hold at least 2*len values. For example,
            // a step of (0, 1) multiplies sample 1 by j and sample 2 by -1.
            double xr = 1.0;
            double xq = 0.0;
            int i;
            for (i = 1; i < len; ++i)
            {
                double t = xr;
                xr = t * dxr - xq * dxq;
                xq = t * dxq + xq * dxr;
                int j = 2 * i;
                int k = j + 1;
                t = data[j];
                data[j] = data[j] * xr - data[k] * xq;
                data[k] = t * xq + data[k] * xr;
            }
        }

        private void controlStreamEnable()
        {
            // Sends ActivePort and both buses to the control stream port. The mux bit is set only
            // in the cached value and is written by the next mux apply.
            ActivePort = ControlStream.Port;
            m_TxFpga.SerialBus.IOPort = ControlStream.Port;
            m_TxFpga.SlugBus.IOPort = ControlStream.Port;
            m_TxFpga.Mux.Enable |= TxMuxConnections.FromProc2_ToCtrl;
        }

        private void controlStreamDisable()
        {
            // Returns the ports to m_pPort, which is the traced port if tracing is on. The mux bit
            // is left unchanged.
            ActivePort = m_pPort;
            m_TxFpga.SerialBus.IOPort = m_pPort;
            m_TxFpga.SlugBus.IOPort = m_pPort;
        }

        private void controlStreamConnect()
        {
            // Unlike enable, connect applies the mux change immediately.
            m_TxFpga.Mux.Enable |= TxMuxConnections.FromProc2_ToCtrl;
            m_TxFpga.Mux.Apply(true);
        }

        private void controlStreamDisconnect()
        {
            m_TxFpga.Mux.Enable &= ~TxMuxConnections.FromProc2_ToCtrl;
            m_TxFpga.Mux.Apply(true);
            // Flushes stream FIFO 2 after the control route is removed.
            m_TxFpga.FlushStreamFifo(2);
        }

        private void SetModulationScale(SourceChannel chan, Feldspar.ModeRegister mode, Feldspar.IQRegisterGroup scale)
        {
            mode.Modulation = (int)chan.m_Modulation;
            switch (chan.m_Modulation)
            {
                case ModulationTypes.ModQAM:
                    {
                        // QAM uses scale mode 0 and a Q scale of 0.
                        mode.ScaleMode = 0;
                        scale.Q = 0;
                        break;
                    }
                case ModulationTypes.ModFM:
                    {
                        // A .5 in Q for FM means deviation equals Dac_Sample_Rate/2,
                        // Inorder to support full DAC bandwidth
                        double coefficient;
                        int exponent;
                        // The FM deviation is expressed as a fraction of half the DAC rate and
                        // split into a coefficient and an exponent, with the exponent offset by
                        // 15.
                        Feldspar.FractionExponent(2.0 * chan.m_DeviationScale / m_dacSampleRate,
                                out coefficient,
                                out exponent);
                        // Configure feldspar
                        exponent += 15;

                        // Small deviation, exponent overflow.
                        while (exponent < 0)
                        {
                            exponent++;
                            coefficient /= 2.0;
                        }
                        if ((coefficient == .5) && (exponent > 0))
                        {
                            coefficient = 1.0;
                            exponent--;
                        }
                        mode.ScaleMode = 1;
                        mode.FmScale = exponent;
                        // The coefficient times 2^21, rounded half up. A coefficient of 1.0 gives
                        // 2097152.
                        scale.Q = (int)Math.Floor(coefficient * 2097152.0 + .5); // I can only load q
                        break;
                    }
                case ModulationTypes.ModPM:
                    {
                        double coefficient;
                        int exponent;
                        // PM uses the deviation scale directly, with the exponent offset by 9, and
                        // is then normalized the same way as FM.
                        Feldspar.FractionExponent(chan.m_DeviationScale,
                                out coefficient,
                                out exponent);
                        // Configure feldspar
                        exponent += 9;

                        // Small deviation, exponent overflow.
                        while (exponent < 0)
                        {
                            exponent++;
                            coefficient /= 2.0;
                        }
                        if ((coefficient == .5) && (exponent > 0))
                        {
                            coefficient = 1.0;
                            exponent--;
                        }
                        mode.ScaleMode = 1;
                        mode.FmScale = exponent;
                        scale.Q = (int)Math.Floor(coefficient * 2097152.0 + .5); // I can only load q
                        break;
                    }
            }
        }

        //-------------------------------------------------------------------------
        public XmlNode GetState(XmlDocument xmlDoc, XmlNode node)
        {
            // The element names used here must match the names SetState looks up.
            node.AppendChild(m_Channels[0].GetState(xmlDoc, xmlDoc.CreateElement("SourceChannel0")));
            node.AppendChild(m_Channels[1].GetState(xmlDoc, xmlDoc.CreateElement("SourceChannel1")));
            return node;
        }

        //-------------------------------------------------------------------------
        public void SetState(XmlNode node)
        {
            m_Channels[0].SetState(Utility.GetStateNode(node, "SourceChannel0"));
            m_Channels[1].SetState(Utility.GetStateNode(node, "SourceChannel1"));
        }

        /// <summary>
        /// Dirty bits for the register groups Apply handles. ApplyAll sets every bit, so it also
        /// covers any bit no group tests.
        /// </summary>
        internal enum ApplyMasks : uint
        {
            None = 0,
            ApplyArb = 1 << 0,
            ApplyCalFilter = 1 << 1,
            ApplyChanFilter = 1 << 4,
            ApplyFpgaRegisters = 1 << 5,
            ApplyFeldsparRegisters = 1 << 6,
            ApplyAll = 0xffffffff
        }
        /// <summary>
        /// Cast to int and written to the Feldspar mode register. FM and PM also select scale mode
        /// 1.
        /// </summary>
        public enum ModulationTypes : int { ModQAM = 0, ModFM, ModPM};
        /// <summary>
        /// None means the channel is unrouted: Apply then treats that channel's output as Off.
        /// </summary>
        public  enum Inputs : int { None = 0, Arb, ProcessorIn1, NoiseFeldspar, Shared };
        public enum Outputs : int { Off = 0, Dac, Sum, ProcessorOut };
    }
}
