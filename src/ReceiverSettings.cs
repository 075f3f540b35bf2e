using System;
using System.Xml;

namespace Agilent.CommonBaseband.HWControl
{
    #region ReceiverSettings
    /// <summary>This class holds all possible receiver settings (major and minor), 
    /// regardless of applicability to any individual Rx implementation or model 
    /// variant. Clients who wish to reuse this class within their self-contained 
    /// reciever driver should be aware of the subset of members that are implemented 
    /// by that driver, i.e. whether a subclass has overridden any of these members. 
    /// A client may also wish to keep an internal copy of ReceiverSettings in order 
    /// to detect changes.</summary>
    public class ReceiverSettings : System.ICloneable
    {
        // Constructor
        /// <summary>Constructs ReceiverSettings class with default values.</summary>
        /// <param name="inputSampleRate">ADC sample rate, in Hz.</param>
        /// <seealso cref="PhysicsServices.ADC320.SampleRate"/>
        public ReceiverSettings(double inputSampleRate)
            : this(HardwareType.Generic, inputSampleRate)
        {
        }
        /// <summary>Constructs ReceiverSettings class with default values.</summary>
        /// <param name="hwType">Specifies model variant that is specific to a hardware platform.</param>
        /// <param name="inputSampleRate">ADC sample rate, in Hz.</param>
        /// <seealso cref="PhysicsServices.ADC320.SampleRate"/>
        public ReceiverSettings(HardwareType hwType, double inputSampleRate)
        {
            // Exactly two channels are created. Validate, Copy, Clone and UseFastCap index 0 and 1
            // directly, and Validate loops to MAX_DDC.
            m_Channels = new ReceiverChannel[2];
            m_Channels[0] = new ReceiverChannel(inputSampleRate);
            m_Channels[1] = new ReceiverChannel(inputSampleRate);

            m_hwType = hwType;
            m_TriggerOutput = new ReceiverTriggerOutput();
            m_RTSA = new RTSA();
            m_EMC = new EMC();
            m_Apd = new Apd();
            m_SegmentedCapture = new SegmentedCapture();
            // Reset must run after every sub-object is created, because it calls Reset on each one
            // and on both channels.
            Reset();
        }

        #region Member Variables
        /// <summary>Controls multiplexers to route Bus B 
        /// signals. Value can be any bit-wise OR of MuxConnections enumerated values. Used 
        /// mostly for diagnostics and production test.</summary>
        /// <seealso cref="MuxConnections"/>
        protected MuxConnections m_AuxiliaryMuxConnections;

        /// <summary>DA X/Y reference mode.</summary>
        protected Receiver.Configurations m_Configuration;

        /// <summary>Digital Input data selection.</summary>
        /// <remarks>Specifies whether to digitize IQ data on Bus A, from a backward-compatible 
        /// waveform generator's processed data port (PP1), or off.</remarks>
        protected Receiver.DigitalInputs m_DigitalInput;

        /// <summary>Model variant that is specific to a hardware platform.</summary>
        protected HardwareType m_hwType;

        /// <summary>Controls several secret modes that enhance resolution or reduce noise 
        /// under certain circumstances.</summary>
        protected ReceiverOptions m_Options;

        /// <summary>Rx channel configurations.</summary>
        protected Agilent.CommonBaseband.HWControl.ReceiverChannel[] m_Channels;

        /// <summary>Declares which Rx instance should act as the master 
        /// for hardware synchronization.</summary>
        protected SyncModes m_SyncMode;

        /// <summary>Locality of synchronization.</summary>
        /// <remarks>Specifies whether to use only this Rx module, or to include other Rx 
        /// modules in an instrument.</remarks>
        protected SyncScopes m_SyncScope;

        /// <summary>Trigger output parameters.</summary>
        protected ReceiverTriggerOutput m_TriggerOutput;

        /// <summary>Settled wait settings.</summary>
        protected SettledWait m_SettledWait;

        /// <summary>Apply mask indicating which settings need to be applied.</summary>
        internal Receiver.ApplyMasks m_NeedApply;

        /// <summary>DMA bypass mode setting.</summary>
        protected bool m_bypassEnable;

        /// <summary>Cal filter automatic scaling setting.</summary>
        protected bool m_calFilterAutoScaling;

        /// <summary>Trigger signal for external sweep mode.</summary>
        /// <remarks>Whether to use the software simulated TSG or one of the external trigger sources.</remarks>
        internal ReceiverExternalTrigger m_ExternalTriggerSelect;

        /// <summary>Multi-Capture setting.</summary>        
        protected bool m_MultiCaptureMode;

        /// <summary>RTSA settings.</summary>        
        protected RTSA m_RTSA;

        /// <summary>EMC settings.</summary>        
        protected EMC m_EMC;

        /// <summary>APD settings.</summary>        
        protected Apd m_Apd;

        /// <summary>Segmented capture settings.</summary>  
        protected SegmentedCapture m_SegmentedCapture;
        #endregion

        #region Public Properties
        /// <summary>Channel configurations.</summary>
        /// <remarks>Indexed with 0 for Channel A or 1 for Channel B.</remarks>
        public Agilent.CommonBaseband.HWControl.ReceiverChannel[] Channels
        {
            // This returns the live array, so changes to a channel affect these settings directly.
            get { return m_Channels; }
        }

        /// <summary>Controls multiplexers to route Bus B 
        /// signals. Value can be any bit-wise OR of MuxConnections enumerated values. Used 
        /// mostly for diagnostics and production test.</summary>
        /// <seealso cref="MuxConnections"/>
        public MuxConnections AuxiliaryMuxConnections
        {
            get { return m_AuxiliaryMuxConnections; }
            set
            {
                // The flag is raised only on a real change, so assigning the current value does
                // not trigger a re-apply.
                if (value != m_AuxiliaryMuxConnections)
                {
                    m_AuxiliaryMuxConnections = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyFpga;
                }
            }
        }

        /// <summary>DA X/Y reference mode.</summary>
        public Receiver.Configurations Configuration
        {
            get { return m_Configuration; }
            set
            {
                m_Configuration = value; 
            }
        }

        /// <summary>Calibrate Filter auto scaling.</summary>
        public bool CalFilterAutoScaling
        {
            get { return m_calFilterAutoScaling; }
            set
            {
                m_calFilterAutoScaling = value;
            }
        }

        /// <summary>Digital Input data selection.</summary>
        /// <remarks>Specifies whether to digitize IQ data on Bus A, from a backward-compatible 
        /// waveform generator's processed data port (PP1), or off.</remarks>
        public Receiver.DigitalInputs DigitalInput
        {
            get { return m_DigitalInput; }
            set
            {
                if (value != m_DigitalInput)
                {
                    m_DigitalInput = value;
                    // A new digital input also sets NotValidated, so Validated stays false until
                    // Validate succeeds again.
                    m_NeedApply |= Receiver.ApplyMasks.NotValidated | Receiver.ApplyMasks.ApplyFpga;
                }
            }
        }

        /// <summary>Trigger signal for external sweep mode.</summary>
        /// <remarks>Whether to use the software simulated TSG or one of the external trigger sources.</remarks>
        public ReceiverExternalTrigger ExternalTriggerSelect
        {
            get { return m_ExternalTriggerSelect; }
            set
            {
                if (value != m_ExternalTriggerSelect)
                {
                    m_ExternalTriggerSelect = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyTrigger;
                }
            }
        }

        /// <summary>Specifies what type of hardware/model the driver 
        /// object should control.</summary>
        /// <remarks>Indicates whether the SystemVue signal converter is 
        /// being used, or if it is the Agilent 89600 VSA signal converter. It might be 
        /// used for other unusual conversions, such as testing the engine with RAM as the 
        /// data source versus DDC output.</remarks>
        public HardwareType HardwareType
        {
            get { return m_hwType; }
            set
            {
                if (value != m_hwType)
                {
                    m_hwType = value;
                    // A hardware type change requests a full re-apply, not just the FPGA.
                    m_NeedApply |= Receiver.ApplyMasks.ApplyAll;
                }
            }
        }

        /// <summary>Multi-Capture configurations, allow multiple capture buffers.</summary>      
        public bool MultiCaptureMode
        {
            get { return m_MultiCaptureMode; }
            set
            {
                if (m_MultiCaptureMode != value)
                {
                    m_MultiCaptureMode = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplyFpga;
                }
            }
        }

        /// <summary>Rx options, including bypassing ADCBOP.</summary>
        public ReceiverOptions Options
        {
            get { return m_Options; }
            set
            {
                if (value != m_Options)
                {
                    m_Options = value;
                    // Options also request a full re-apply, because they change FPGA routing and
                    // bypass behaviour.
                    m_NeedApply |= Receiver.ApplyMasks.ApplyAll;
                }
            }
        }

        /// <summary>Synchronization mode.</summary>
        /// <remarks>Declares which instance should act as the master for 
        /// hardware synchronization.</remarks>
        public SyncModes SyncMode
        {
            get { return m_SyncMode; }
            set
            {
                if (value != m_SyncMode)
                {
                    m_SyncMode = value;
                    // Sync mode and sync scope share the ApplySyncScope flag.
                    m_NeedApply |= Receiver.ApplyMasks.ApplySyncScope;
                }
            }
        }

        /// <summary>Synchronization scope.</summary>
        /// <remarks>Specifies whether to use only this Module, or to include other 
        /// Hardware Units in an Instrument.</remarks>
        public SyncScopes SyncScope
        {
            get { return m_SyncScope; }
            set
            {
                if (value != m_SyncScope)
                {
                    m_SyncScope = value;
                    m_NeedApply |= Receiver.ApplyMasks.ApplySyncScope;
                }
            }
        }

        /// <summary>Settled wait.</summary>
        public SettledWait WaitForSettle
        {
            get { return m_SettledWait; }
            set
            {
                // This is not used in calculations and is assumed to be within range, per property bag definition.
                m_SettledWait = value;
            }
        }

        /// <summary>Trigger output configuration.</summary>
        /// <value>Indexed with 0 for SUB 1, 1 for SUB 2, or 2 for PFI.</value>
        public ReceiverTriggerOutput TriggerOutput
        {
            get { return m_TriggerOutput; }
        }

        /// <summary>Validated state of the receiver.</summary>
        public bool Validated
        {
            // Validated is false while NotValidated is set on the receiver or on either channel.
            // It is the union of all three masks.
            get { return (((uint)m_NeedApply |
                (uint)m_Channels[0].m_NeedApply |
                (uint)m_Channels[1].m_NeedApply) & (uint)Receiver.ApplyMasks.NotValidated) == 0; }
        }

        /// <summary>RTSA Setting</summary>
        public virtual RTSA RTSA 
        {
            get { return m_RTSA; }        
        }

        /// <summary>EMC Setting</summary>
        public virtual EMC EMC 
        {
            get { return m_EMC;  }
        }

        /// <summary>APD Setting</summary>
        public virtual Apd APD
        {
            get { return m_Apd; }
        }

        /// <summary>Segmented Capture Setting</summary>
        public virtual SegmentedCapture SegmentedCapture
        {
            get { return m_SegmentedCapture;  }
        }
        #endregion

        #region Public Methods

        /// <summary>Performs shallow copy, with copies of the channels, trigger output, RTSA, APD and segmented capture settings; references to array objects are copied 
        /// and the array is listed only once.</summary>
        /// <returns>Copy of this object.</returns>
        public object Clone()
        {
            // MemberwiseClone copies value fields and references. The channels, trigger output,
            // RTSA, APD and segmented capture are then replaced with their own clones, so edits to
            // the copy don't reach this object through them.
            ReceiverSettings copy = (ReceiverSettings)MemberwiseClone();
            copy.m_Channels = new ReceiverChannel[2];
            copy.m_Channels[0] = (ReceiverChannel)m_Channels[0].Clone();
            copy.m_Channels[1] = (ReceiverChannel)m_Channels[1].Clone();
            copy.m_TriggerOutput = (ReceiverTriggerOutput)m_TriggerOutput.Clone();
            copy.m_RTSA = (RTSA)m_RTSA.Clone();
            copy.m_Apd = (Apd)m_Apd.Clone();
            copy.m_SegmentedCapture = (SegmentedCapture)m_SegmentedCapture.Clone();
            return copy;
        }

        /// <summary>Field by field comparison copies second referenced object to first.</summary>
        /// <param name="src">Source object to copy from.</param>
        /// <param name="dst">Destination object to copy to.</param>
        public static void Copy(ReceiverSettings src, ReceiverSettings dst)
        {
            // Copy writes into dst's existing channel and trigger output objects rather than
            // replacing them. This keeps references that callers hold to dst's sub-objects valid.
            dst.m_AuxiliaryMuxConnections = src.m_AuxiliaryMuxConnections;
            dst.m_Configuration = src.m_Configuration;
            dst.m_DigitalInput = src.m_DigitalInput;
            dst.m_ExternalTriggerSelect = src.m_ExternalTriggerSelect;
            dst.m_hwType = src.m_hwType;
            dst.m_MultiCaptureMode = src.m_MultiCaptureMode;
            dst.m_Options = src.m_Options;
            dst.m_SyncMode = src.m_SyncMode;
            dst.m_SyncScope = src.m_SyncScope;
            dst.m_SettledWait = src.m_SettledWait;
            ReceiverTriggerOutput.Copy(src.m_TriggerOutput, dst.m_TriggerOutput);
            // The pending apply mask is copied as well, so dst inherits src's unapplied and
            // unvalidated state.
            dst.m_NeedApply = src.m_NeedApply;
            dst.m_bypassEnable = src.m_bypassEnable;
            dst.m_calFilterAutoScaling = src.m_calFilterAutoScaling;
            ReceiverChannel.Copy(src.m_Channels[0], dst.m_Channels[0]);
            ReceiverChannel.Copy(src.m_Channels[1], dst.m_Channels[1]);
        }

        /// <summary>Reset to default values.</summary>
        /// <remarks>Note: some hardware platforms may override.</remarks>
        public void Reset()
        {            
            m_AuxiliaryMuxConnections = MuxConnections.None;
            m_DigitalInput = Receiver.DigitalInputs.Adc;
            m_ExternalTriggerSelect = ReceiverExternalTrigger.IntSweep;
            m_MultiCaptureMode = false;
            m_Options = ReceiverOptions.None;            
            m_SyncMode = SyncModes.Master;
            m_SyncScope = SyncScopes.Local;
            m_SettledWait = SettledWait.Off;
            m_Channels[0].Reset();
            m_Channels[1].Reset();
            // This overrides channel 1's own Reset, so by default only channel 0 takes input.
            m_Channels[1].InputDataSelect = ReceiverChannel.DataSelection.Off;
            m_TriggerOutput.Reset();
            // Reset marks every setting as needing apply, so the next apply writes the whole
            // state.
            m_NeedApply = Receiver.ApplyMasks.ApplyAll;
            // Bypass is on after Reset. No public setter changes it, and only Copy carries it
            // across.
            m_bypassEnable = true;
            m_calFilterAutoScaling = false;
            m_RTSA.Reset();
            m_EMC.Reset();
            m_Apd.Reset();
            m_SegmentedCapture.Reset();
        }

        /// <summary>Test for conditions that use fast capture, especially hardbop
        /// because it requires gap insertion while waiting for capture.</summary>
        /// <returns>Whether capture is apt to use fast cap memory.</returns>
        internal bool UseFastCap()
        {
            // Ensure a sane value to test LAC and activate fast cap
            ReceiverChannel chan = this.m_Channels[0];
            // Hardbop and segmented capture both exclude fast cap. They are tested before
            // multi-capture mode, so either one overrides a FastCap segment.
            if ((m_Options & ReceiverOptions.Hardbop) != 0)
            {
                return false;
            }
            if (this.m_SegmentedCapture.Enabled)
            {
                return false;
            }
            if (this.m_MultiCaptureMode)
            {
                // A channel 0 with no capture segment counts as not fast cap.
                return chan.CaptureSegment != null &&
                    chan.CaptureSegment.MemoryType == CaptureMemoryType.FastCap;
            }
            else
            {
                int captureSize    = chan.CaptureSize;
                int trigDelay      = chan.m_TrigDelay + chan.m_trigDelayAdjust;
                // The delay bound works out to -64 + 1 - 3006 = -3069, and the test is strict. A
                // delay of -3068 passes and -3069 fails. The capture size must be between 1 and
                // 2048 inclusive, so a zero-size capture never counts as fast cap.
                return captureSize > 0 && captureSize <= 2048 && trigDelay > (-64 + 1 - 3006);
            }
        }

        /// <summary>Validates ReceiverSettings.</summary>
        /// <param name="errorMessage">ErrorMessage, if validation fails.</param>
        /// <param name="rcvr">Receiver object.</param>
        /// <returns>True if validation succeeded.</returns>
        public bool Validate(out string errorMessage, Receiver rcvr)
        {
            // BypassFeldspar rules out ProcessorIn1 as the digital input and requires channel 1's
            // input to be Off.
            if ((this.m_Options & ReceiverOptions.BypassFeldspar) != 0)
            {
                if (this.m_DigitalInput == Receiver.DigitalInputs.ProcessorIn1)
                {
                    errorMessage = "Rx FPGA mux does not allow DigitalInput = ProcessorIn1 and Options = BypassFeldspar.";
                    return false;
                }
                if (this.m_Channels[1].InputDataSelect != ReceiverChannel.DataSelection.Off)
                {
                    errorMessage = "Rx FPGA mux does not allow Options = BypassFeldspar when channel 1 is used.";
                    return false;
                }
            }

            double combinedSampleRate = 0;
            // Every enabled channel is checked separately, and its rate is summed for the combined
            // limit checked below.
            for (int ch=0; ch<ReceiverSettings.MAX_DDC; ch++)
            {
                ReceiverChannel chan = this.m_Channels[ch];
                if (chan.Enabled)
                {
                    double sampleRate = chan.SampleRate;
                    // The lowest allowed rate is the input rate divided by 2 and by 8388608
                    // (2^23). For example, a 100e6 Hz input gives about 5.96 Hz.
                    double minSampleRate = chan.InputSampleRate / 2.0 / 8388608.0;

                    // Each enabled channel must fit under both the Feldspar clock and the FPGA
                    // sandbox clock. A rate exactly equal to either clock is allowed.
                    if (sampleRate > rcvr.m_feldsparCclkRate || 
                        sampleRate > rcvr.m_fpgaSandboxClockRate ||
                        sampleRate < minSampleRate)
                    {
                        errorMessage = "SampleRate exceeds hardware capability.";
                        return false;
                    }
                    combinedSampleRate += sampleRate;
                    if (chan.Accumulation.Mode == AccumulationModes.VectorAverage)
                    {
                        // The 4-sample minimum applies only to channel 0, and only while
                        // UseFastCap holds. Channel 1 always needs 64. A BlockSize of 0 is exempt
                        // from this check.
                        int minLen = (ch == 0 && this.UseFastCap()) ? 4 : 64;
                        if (chan.BlockSize < minLen && chan.BlockSize != 0)
                        {
                            errorMessage = "BlockSize is too small for Accumulation.Mode = VectorAverage. "+
                                "Minimum is 64 for DRAM and 4 for BlockRAM.";
                            return false;
                        }
                    }
                    // RTSA measurements exclude every accumulation mode, not just VectorAverage.
                    if ((chan.Accumulation.Mode != AccumulationModes.Off) && (this.m_RTSA.ActiveMeasurements != RTSA.MeasurementType.None))
                    {
                        errorMessage = "Can not use accumulation when RTSA enabled";
                        return false;
                    }
                    // Delays below -1022 allow only a single block per capture, with no
                    // accumulation, continuous, FIFO or periodic trigger.
                    if (chan.TriggerDelay < -1022)
                    {
                        if ((chan.BlocksPerCapture > 1) ||
                            (chan.ContinuousMode) ||
                            (chan.FifoMode) ||
                            (chan.TriggerPeriod != 0) ||
                            (chan.m_Accumulation.Mode != AccumulationModes.Off))
                        {
                            errorMessage = "Negative trigger delay conflicts with " +
                                "BlocksPerCapture, Accumulation, ContinuousMode, " +
                                "FifoMode, or TriggerPeriod.";
                            return false;
                        }
                    }
                    // FIFO mode rules out accumulation regardless of the trigger delay.
                    if (chan.FifoMode && (chan.m_Accumulation.Mode != AccumulationModes.Off))
                    {
                        errorMessage = "Accumulation conflicts with FifoMode.";
                        return false;
                    }
                }
            }
            if (m_Channels[0].Enabled && m_Channels[1].Enabled)
            {
                // The combined rate limit applies only when both channels are enabled and the
                // input is the ADC. With a single channel, the per-channel check above is the only
                // limit.
                if (this.m_DigitalInput == Receiver.DigitalInputs.Adc &&
                    combinedSampleRate > rcvr.m_feldsparCclkRate)
                {
                    errorMessage = "Combined sample rate exceeds hardware capability.";
                    return false;
                }
                // Trigger sources conflict only when they differ and neither one is Off or
                // Running. Even then, the pair is accepted when the scope is Local and
                // MeasBlockTrigger accepts both sources.
                if (this.m_Channels[0].TriggerSource != this.m_Channels[1].TriggerSource &&
                    this.m_Channels[0].TriggerSource != ReceiverChannel.TriggerSources.Off &&
                    this.m_Channels[1].TriggerSource != ReceiverChannel.TriggerSources.Off &&
                    (this.m_Channels[0].TriggerSource != ReceiverChannel.TriggerSources.Running) &&
                    (this.m_Channels[1].TriggerSource != ReceiverChannel.TriggerSources.Running))
                {
                    if (!Receiver.MeasBlockTrigger(this.m_SyncScope, this.m_Channels[0].TriggerSource) ||
                        !Receiver.MeasBlockTrigger(this.m_SyncScope, this.m_Channels[1].TriggerSource) ||
                        (this.m_SyncScope != SyncScopes.Local))
                    {
                        errorMessage = "Channels have conflicting TriggerSource values.";
                        return false;
                    }
                }
                Filter filtA = m_Channels[0].m_CalibrationFilter;
                Filter filtB = m_Channels[1].m_CalibrationFilter;
                // A Shared calibration filter on either channel skips the equality test. Only two
                // channel-owned filters must match.
                if (filtA.Shape != Filter.FilterShapes.Shared &&
                    filtB.Shape != Filter.FilterShapes.Shared &&
                    !Filter.Equals(filtA, filtB))
                {
                    errorMessage = "InputFilter settings differ between channels.";
                    return false;
                }
                FilterShareModes shareMode = GetChannelFilterShareMode();
                // Only the two shared modes restrict rate and taps. ChannelA, ChannelB and None
                // reach none of these limits.
                if (shareMode == FilterShareModes.Alternating ||
                    shareMode == FilterShareModes.Independent)
                {
                    if (m_Channels[0].SampleRate != m_Channels[1].SampleRate)
                    {
                        errorMessage = "Channel filter is shared, but channels "+
                            "have different sample rates.";
                        return false;
                    }
                    // Alternating allows half the Feldspar clock and Independent a quarter. A
                    // 200e6 Hz clock would give 100e6 or 50e6 Hz. The rate limit is enforced only
                    // for ADC input, but the equal-rate and tap checks apply to any input.
                    double maxSampleRate = (shareMode == FilterShareModes.Alternating)
                        ? 0.5 : 0.25;
                    maxSampleRate *= rcvr.m_feldsparCclkRate;
                    if (m_Channels[0].SampleRate > maxSampleRate && 
                        m_DigitalInput == Receiver.DigitalInputs.Adc)
                    {
                        errorMessage = "Sample rate too high for independent channel filters.";
                        return false;
                    }
                    // A Shared filter is exempt from the tap limit. Only a channel's own filter
                    // must stay within 128 taps (Alternating) or 64 taps (Independent).
                    int maxTaps = (shareMode == FilterShareModes.Alternating)
                        ? 128 : 64;
                    filtA = m_Channels[0].ChannelFilter;
                    filtB = m_Channels[1].ChannelFilter;
                    if (((filtA.Shape != Filter.FilterShapes.Shared) && (filtA.TapCount > maxTaps)) ||
                        ((filtB.Shape != Filter.FilterShapes.Shared) && (filtB.TapCount > maxTaps)))
                    {
                        errorMessage = "Channel filter tap count exceeds maximum for a shared mode.";
                        return false;
                    }
                }
            }
            // Auxiliary routes may not target any destination the receiver is using. The FeldA
            // inputs are free only under BypassFeldspar, and each channel's paths are reserved
            // only while that channel is enabled.
            if (m_AuxiliaryMuxConnections != MuxConnections.None)
            {
                MuxConnections used = MuxConnections.None;
                if ((this.m_Options & ReceiverOptions.BypassFeldspar) == 0) {
                    used |= MuxConnections.FromAdc_ToFeldA |
                        MuxConnections.FromProc_ToFeldA;
                }
                // These are the paths reserved while channel 0 is enabled.
                if (m_Channels[0].Enabled)
                    used |= MuxConnections.FromFeldA_ToMeas0 |
                        MuxConnections.FromMeas0_ToCap0 |
                        MuxConnections.FromCap0_ToProc1 |
                        MuxConnections.FromFeldAMagSq_ToMeas0 |
                        MuxConnections.FromFeldA_ToProc1 |
                        MuxConnections.FromProc_ToCap0 |
                        MuxConnections.FromMeas0_ToFastCap |
                        MuxConnections.FromFastCap_ToProc1 |
                        MuxConnections.FromAdc_ToProc1 |
                        MuxConnections.FromAdc_ToMeas0 |
                        MuxConnections.FromProc_ToProc1 |
                        MuxConnections.FromMeas0Ovld_ToCap0 |
                        MuxConnections.FromMeas0Ovld_ToFastCap;
                // These are the paths reserved while channel 1 is enabled.
                if (m_Channels[1].Enabled)
                    used |= MuxConnections.FromFeldB_ToMeas1 |
                        MuxConnections.FromMeas1_ToCap1 |
                        MuxConnections.FromCap1_ToProc2 |
                        MuxConnections.FromDsp_ToProc2 |
                        MuxConnections.FromFeldBMagSq_ToMeas1 |
                        MuxConnections.FromMeas0_ToProc2 |
                        MuxConnections.FromFeldB_ToProc2 |
                        MuxConnections.FromMeas1Ovld_ToCap1;
                // Any overlap between requested and used paths fails validation, even a single
                // bit.
                if ((this.m_AuxiliaryMuxConnections & used) != 0)
                {
                    errorMessage = "AuxiliaryMuxConnections destination " +
                        "conflicts with receiver usage.";
                    return false;
                }
            }
            // NotValidated is cleared on the receiver and both channels only when every check
            // passes. A failed Validate leaves Validated false.
            m_NeedApply &= ~Receiver.ApplyMasks.NotValidated;
            m_Channels[0].m_NeedApply &= ~Receiver.ApplyMasks.NotValidated;
            m_Channels[1].m_NeedApply &= ~Receiver.ApplyMasks.NotValidated;
            errorMessage = "";
            return true;
        }

        internal FilterShareModes GetChannelFilterShareMode()
        {
            // Channel 0 adds 1 for a Shared filter and 3 for any other non-None shape. Channel 1
            // adds 1 for Shared and 5 for any other non-None shape. A channel whose input is Off
            // adds nothing. The totals decode uniquely: 3 means only A has its own filter, 5 means
            // only B does, and 4 or 6 means one channel owns the filter and the other shares it. 8
            // means both have their own filter.
            int codeFromChanFiltL = 0;
            Filter filtL = m_Channels[0].ChannelFilter;
            Filter filtR = m_Channels[1].ChannelFilter;
            if (m_Channels[0].InputDataSelect != ReceiverChannel.DataSelection.Off)
            {
                if (filtL.Shape == Filter.FilterShapes.Shared) codeFromChanFiltL++; else
                    if (filtL.Shape != Filter.FilterShapes.None) codeFromChanFiltL += 3;
            }
            if (m_Channels[1].InputDataSelect != ReceiverChannel.DataSelection.Off)
            {
                if (filtR.Shape == Filter.FilterShapes.Shared) codeFromChanFiltL++; else
                    if (filtR.Shape != Filter.FilterShapes.None) codeFromChanFiltL += 5;
            }
            // Totals below 3 mean no channel owns a filter. Examples are both channels Shared (1 +
            // 1 = 2), one channel Shared alone, or both None or Off.
            if (codeFromChanFiltL < 3) return FilterShareModes.None;
            if (codeFromChanFiltL == 3) return FilterShareModes.ChannelA;
            if (codeFromChanFiltL == 5) return FilterShareModes.ChannelB;
            // Only a total of 8 with differing filters is Independent. A total of 8 with equal
            // filters, or a total of 4 or 6, is Alternating.
            return
                (codeFromChanFiltL == 8 && !Filter.Equals(filtL, filtR))
                ? FilterShareModes.Independent
                : FilterShareModes.Alternating;
        }

        /// <summary>
        /// Copies state from this object into XmlNode objectLocal.
        /// </summary>
        /// <param name="xmlDoc">XmlDocument to create new nodes.</param>
        /// <param name="node">XmlNode into which to write.</param>
        /// <returns>XmlNode for this object.</returns>
        public XmlNode GetState(XmlDocument xmlDoc, XmlNode node)
        {
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "AuxiliaryMuxConnections", this.m_AuxiliaryMuxConnections.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "Configuration", this.m_Configuration.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "DigitalInput", this.m_DigitalInput.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "Options", this.m_Options.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "SyncMode", this.m_SyncMode.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "SyncScope", this.m_SyncScope.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "SettledWait", this.m_SettledWait.ToString()));
            // The element names written here must match the names SetState looks up.
            node.AppendChild(this.m_Channels[0].GetState(xmlDoc, xmlDoc.CreateElement("Channel0")));
            node.AppendChild(this.m_Channels[1].GetState(xmlDoc, xmlDoc.CreateElement("Channel1")));
            node.AppendChild(this.RTSA.GetState(xmlDoc, xmlDoc.CreateElement("RTSA")));
            return node;
        }

        /// <summary>
        /// Reads from XmlNode into this instance.
        /// </summary>
        /// <param name="node">XmlNode source.</param>
        public void SetState(XmlNode node)
        {
            // collects attributes from XML and and set equivalent in a ReceiverSettings object
            object obj;
            // Values go through the property setters, so each change raises the matching apply
            // flags. A missing element leaves the current value unchanged.
            if (Utility.GetStateValue(node, "AuxiliaryMuxConnections", out obj, typeof(MuxConnections))) this.AuxiliaryMuxConnections = (MuxConnections)obj;
            if (Utility.GetStateValue(node, "Configuration", out obj, typeof(Receiver.Configurations))) this.Configuration = (Receiver.Configurations)obj;
            if (Utility.GetStateValue(node, "DigitalInput", out obj, typeof(Receiver.DigitalInputs))) this.DigitalInput = (Receiver.DigitalInputs)obj;
            if (Utility.GetStateValue(node, "Options", out obj, typeof(ReceiverOptions))) this.Options = (ReceiverOptions)obj;
            if (Utility.GetStateValue(node, "SyncMode", out obj, typeof(SyncModes))) this.SyncMode = (SyncModes)obj;
            if (Utility.GetStateValue(node, "SyncScope", out obj, typeof(SyncScopes))) this.SyncScope = (SyncScopes)obj;
            if (Utility.GetStateValue(node, "SettledWait", out obj, typeof(SettledWait))) this.WaitForSettle = (SettledWait)obj;
            // Channel state is read from the Channel0 and Channel1 child nodes written by
            // GetState.
            this.m_Channels[0].SetState(Utility.GetStateNode(node, "Channel0"));
            this.m_Channels[1].SetState(Utility.GetStateNode(node, "Channel1"));
        }

        #endregion

        /// <summary>
        /// This must match the two-element channel array created in the constructor.
        /// </summary>
        internal const int MAX_DDC = 2;
        internal const int MAX_TRIGREG = 3;
    } // ReceiverSettings 
    #endregion
}
