using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Agilent.CommonBaseband.DspLib;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;

namespace Agilent.CommonBaseband.HWControl
{
  /// <summary>
  /// Used to specify capture and feldspar setup and control data capture.
  /// </summary>
  /// <remarks>
  /// This class inherits from ReceiverSettings. User specified setups are stored in the ReceiverSettings structure.
  /// <para></para>
  /// When the Apply() method is called, the physical hardware is adjusted to match the setup information.
  /// Applied settings are stored in an internal ReceiverSettings structure.
  /// <para></para>
  /// If the SetupResource method is used to change settings after apply is called, the Apply() method must be called again to
  /// synchronize the setup information with the physical hardware.
  /// </remarks>
  public class Receiver : ReceiverSettings
  {
    /// <summary>
    /// Defines input and main output configurations. 
    /// Vsa, CdmaVsa
    /// </summary>
    public enum Configurations
    {
      /// <summary>
      /// Select single channel VSA configuration where demodulator input in enabled.
      /// </summary>
      Vsa,
      /// <summary>
      /// Select dual-channel CDMA configuration where processor output is enabled. Also known as cross-trigger mode.
      /// </summary>
      CdmaVsa
    }

    /// <summary>
    /// Defines the input configurations.
    /// ProcessorIn1, Adc
    /// </summary>
    public enum DigitalInputs
    {
      /// <summary>
      /// Enables Channel 1 to be digitally driven by the processor port 1.
      /// </summary>
      ProcessorIn1,
      /// <summary>
      /// Enables Channel 1 to be driven by ADC data.
      /// </summary>
      Adc
    }

    [Flags]
    internal enum ApplyMasks : uint
    {
      NotValidated = 0x00000001,
      ApplyCalFilter = 0x00000002,
      ApplyResampler = 0x00000004,
      ApplyDecimator = 0x00000008,
      ApplyChanFilter = 0x00000010,
      ApplyFpga = 0x00000020,
      ApplySampleRate = 0x00000040,
      ApplyFpgaDataCntrl = 0x00000080,
      ApplyFeldsparRegisters = 0x00000100,
      /// <summary>
      /// Because this value includes ApplyFpga, OR-ing in ApplyTrigger also requests an FPGA apply.
      /// A mask test against ApplyTrigger is non-zero when either bit is present.
      /// </summary>
      ApplyTrigger = ApplyFpga | 0x00000200,
      ApplyMagTrigLevel = 0x00000400,
      ApplyInputDataSelect = 0x00000800,
      ApplySyncScope = 0x00001000,
      ApplyRTSA = 0x00002000,
      ApplyEMC = 0x00004000,
      ApplyFMT = 0x00008000,
      ApplySegmentedCapture = 0x00010000,
      ApplyAll = 0xffffffff
    }

    internal const int FastCapSizeLog = 11;
    /// <summary>
    /// 2^11 = 2048.
    /// </summary>
    internal const int FastCapSize = 1 << FastCapSizeLog;
    // All Feldspar addresses are offset by 0x8000
    internal const int FeldsparBaseAddr = 0x8000;
    internal double m_feldsparCclkRate;                 // set only at construct time
    internal double m_fpgaSandboxClockRate;             // set only at construct time
    internal double m_adcClockRate;
    internal double m_memoryClockRate;                  // set only at construct time
    private  int    m_memorySizeMBytes;               // may change for testing -- not legal change for customers
    private  Feldspar m_Feldspar;
    private RxFpga m_RxFpga;
    private IPort m_pPort;
    private object m_calibration;
    private BbiqCalibration m_bbiqCal = null;
    private IFeldsparAlignment m_feldsparCal = null;
    private ReceiverSettings m_appliedSettings = null;
    private PortEventDelegate portEventDelegate = null;
    private double m_aafLower, m_aafUpper;
    private bool m_holdoffMode, m_holdoffRunning;
    private double m_CurrentTriggerScaling;
    private double m_calFilterCoefScaleFactor = 1;
    private RTSABuffer m_RTSABufferInfo;

    /// <summary>
    /// Seconds, passed to TimedWait.
    /// </summary>
    const double m_timeToDumpHistogramDataOverPCI = 0.03;
    const int m_timeToFlushHistogramData = 40;
    const int m_timeToFlushSpectrumData = 20;
    private double m_hierarchicalSyncLatency;
    bool m_TraceEnabled;
    IPort m_savePort;

    /// <summary>
    /// Constructor for Receiver class.
    /// </summary>
    /// <param name="port">The physical port that is used to communicate with the hardware</param>
    /// <param name="calibration">An object that implements the ICalibration interface</param>
    /// <param name="adcClockRate">the input clock rate, in Hertz</param>
    /// <param name="fpgaSandboxClockRate">The FPGA sandbox clock rate, in Hertz</param>
    /// <param name="feldsparCclkRate">The Feldspar chip clock rate, in Hertz</param>
    /// <param name="memoryClockRate">the DDR data rate</param>
    /// <param name="memorySizeMBytes">the memory size</param>
    /// <param name="invertAdcData">If set, the data is scaled by -1</param>
    /// <param name="hwType">The Agilent.CommonBaseband.HWControl.HardwareType for this instrument</param>
    public Receiver(IPort port, object calibration, double adcClockRate, double fpgaSandboxClockRate, double feldsparCclkRate, double memoryClockRate, int memorySizeMBytes, bool invertAdcData, HardwareType hwType) : base(adcClockRate)
    {
      // m_pPort must be set before TraceEnabled, which wraps it. The Feldspar, RxFpga and
      // ActivePort created below then all use the traced port.
      m_pPort = port;
      Trace = new MoonstoneTrace("Receiver");
      Trace.GetConfigSettings();
      if (Trace.Source.Switch.ShouldTrace(TraceEventType.Verbose))
      {
        TraceEnabled = true;
      }
      // ActivePort is null when TraceEnabled runs, so it is assigned here from the possibly
      // wrapped m_pPort.
      ActivePort = m_pPort;
      m_Feldspar = new Feldspar(m_pPort, Port.COMMAND3B(Port.RX, 0, FeldsparBaseAddr));
      m_RxFpga = new RxFpga(m_pPort, Port.COMMAND3(Port.RX, 0), hwType);
      m_RxFpga.Adc.Invert = invertAdcData ? 1 : 0;
      // Assigning through the property marks every calibration item dirty, so the first Apply
      // loads it.
      Calibration = calibration;                  // initialize all the tap coefficients and enable fields
      m_adcClockRate = adcClockRate;
      m_fpgaSandboxClockRate = fpgaSandboxClockRate;
      m_feldsparCclkRate = feldsparCclkRate;
      m_memoryClockRate = memoryClockRate;
      m_memorySizeMBytes = memorySizeMBytes;
      m_hwType = hwType;
      // Applied settings start from defaults until the first Apply copies into them.
      m_appliedSettings = new ReceiverSettings(hwType, m_adcClockRate);
      portEventDelegate = PortEventHandler;
      // MB << 17 is the byte count divided by 8. Example: 1024 MB gives 2^27, log2 27. Sizes of
      // 32768 MB or more wrap the 32-bit shift.
      MemoryManager = new CaptureMemoryManager(Utility.Log2Floor(((uint)memorySizeMBytes) << 17));
      ControlStreamPort csPort = new ControlStreamPort(m_pPort, Port.BuildTarget(Port.RX, 1));                 // always the same Bank ID
      ControlStream = new ControlStream(csPort, controlStreamEnable, controlStreamDisable, controlStreamConnect, controlStreamDisconnect);
      m_RTSABufferInfo = new RTSABuffer();
    }

    ///<summary>
    /// Does the same operation as the Receiver constructor, but automatically chooses the clock rates and memory mapping,
    /// based on the hardware type
    /// </summary>
    /// <param name="port">The typical Port argument</param>
    /// <param name="hwType">The hardware type</param>
    /// <returns></returns>
    public static Receiver CreateReceiver(IPort port, HardwareType hwType)
    {
      switch (hwType)
      {
        case HardwareType.Bbiq:
          // Argument order: ADC clock, sandbox clock, Feldspar clock, memory clock, memory MB.
          // Moonstone and unknown types have no calibration object, so their cal filter comes only
          // from a filter shape.
          return new Receiver(port, new BbiqCalibration(), 1e8, 1e8, 1e8, 1.25e8, 1024, false, hwType);
        case HardwareType.Dif40:
          return new Receiver(port, new Dif40Calibration(), 5e7, 2e8, 2e8, 1.25e8, 2048, false, hwType);
        case HardwareType.Wbdif:
          return new Receiver(port, new WbdifCalibration(), 2e8, 3e8, 3e8, 2.0e8, 2048, false, hwType);
        case HardwareType.Moonstone:
          return new Receiver(port, null, 240e6, 240e6, 3e8, 2.0e8, 256, false, hwType);
        default:
          return new Receiver(port, null, 100e6, 100e6, 100e6, 125e6, 256, false, hwType);
      }
    }

    /// <summary>
    /// Gets the RTSA settings, initializing their availability from the hardware on first use.
    /// </summary>
    public override RTSA RTSA
    {
      get
      {
        RTSA rtsa = base.RTSA;
        // Setup only queries hardware on the first get. Later gets just return the cached object.
        SetupRTSA(rtsa);
        return rtsa;
      }
    }

    /// <summary>
    /// Gets the APD settings, initializing their availability from the hardware on first use.
    /// </summary>
    public override Apd APD
    {
      get
      {
        Apd apd = base.APD;
        SetupAPD(apd);
        return apd;
      }
    }

    /// <summary>
    /// Gets the segmented capture settings, initializing their availability from the hardware on first use.
    /// </summary>
    public override SegmentedCapture SegmentedCapture
    {
      get
      {
        SegmentedCapture segCapture = base.SegmentedCapture;
        SetupSegmentedCapture(segCapture);
        return segCapture;
      }
    }

    /// <summary>
    /// Gets the EMC settings, initializing their availability from the hardware on first use.
    /// </summary>
    public override EMC EMC
    {
      get
      {
        EMC emc = base.EMC;
        SetupEMC(emc);
        return emc;
      }
    }

    /// <summary>
    /// Gets a reference to the Receiver's Feldspar object, with which control registers in Feldspar chips can be 
    /// set and read. 
    /// </summary>
    public Feldspar Feldspar { get { return m_Feldspar; } }

    /// <summary>
    /// The IPort object this Receiver uses for I/O
    /// </summary>
    public IPort IOPort { get { return m_pPort; } }

    /// <summary>
    /// Get the IPort object this Receiver uses to send command to the DSP block, typically either the IOPort
    /// or the ControlStreamPort
    /// </summary>
    public IPort ActivePort { get; private set; }

    /// <summary>
    /// Get a CaptureMemoryManager that can be used to manage the FPGA's K14 DRAM
    /// </summary>
    public CaptureMemoryManager MemoryManager { get; private set; }

    /// <summary>
    /// Get the ControlStream object, which can be used to interact with a connected QSFP.
    /// </summary>
    public ControlStream ControlStream { get; private set; }

    /// <summary>
    /// Get the RxFpga object that represents the feldspar chip interface FPGA
    /// </summary>
    public RxFpga RxFpga { get { return m_RxFpga; } }

    /// <summary>
    /// Get the trace object for this Receiver
    /// </summary>
    public MoonstoneTrace Trace { get; private set; }

    /// <summary>
    /// Get or set a boolean indicating whether command tracing is enabled or disabled.
    /// </summary>
    public bool TraceEnabled
    {
      get { return m_TraceEnabled; }
      set
      {
        // Enabling wraps the port and moves ActivePort only if it was the direct port, so an
        // active control stream port is left alone. Disabling reverses this.
        if (!m_TraceEnabled & value)
        {
          m_savePort = m_pPort;
          m_TraceEnabled = true;
          m_pPort = Trace.EnableTracing(m_pPort);
          if (ActivePort == m_savePort) ActivePort = m_pPort;
        }
        else if (m_TraceEnabled && !value)
        {
          if (ActivePort == m_pPort) ActivePort = m_savePort;
          m_pPort = m_savePort;
          m_TraceEnabled = false;
          Trace.DisableTracing();
        }
      }
    }

    /// <summary>
    /// Set or get the calibration object.
    /// </summary>
    /// <remarks>
    /// Setting a new calibration object will override any previous calibration values that have been set,
    /// but will have no other immediate effect on the instrument or its current settings. If you implement
    /// your own ICalibration-implementing class, this is the way to change from one calibartion to another.
    /// </remarks>
    public object Calibration
    {
      get { return m_calibration; }
      set
      {
        m_calibration = value;
        // A calibration object may implement both interfaces. Each role is detected independently.
        m_feldsparCal = value as IFeldsparAlignment;
        if (m_feldsparCal != null)
        {
          m_feldsparCal.NeedApply = CalApplyMask.All;
        }
        m_bbiqCal = value as BbiqCalibration;
      }
    }

    /// <summary>
    /// The offset for hierarchical synchronization
    /// </summary>
    public double HierarchicalSyncLatency
    {
      get { return m_hierarchicalSyncLatency; }
      set { m_hierarchicalSyncLatency = value; }
    }

    /// <summary>
    /// A method that can be used to modify the memory size.
    /// </summary>
    /// <remarks>
    /// This method should only be used for factory testing
    /// </remarks>
    /// <param name="newMemSizeMB"></param>
    public void SetMemorySize(int newMemSizeMB)
    {
      // Takes effect at the next Apply's capture partitioning. MemoryManager keeps the size given
      // at construction.
      m_memorySizeMBytes = newMemSizeMB;
    }

    /// <summary>
    /// Scales, clamps to [0, maxValue] and rounds half up. Example: 0.5 * 2^23 gives 4194304.
    /// </summary>
    internal static uint DoubleToUInt(double doubleValue, double scaleFactor, uint maxValue)
    {
      doubleValue *= scaleFactor;
      if (doubleValue >= maxValue)
        return maxValue;
      if (doubleValue <= 0)
        return 0;
      return (uint)(doubleValue + 0.5);
    }

    /// <summary>
    /// Adjusts the physical hardware to match the setup information.  Capture data available
    /// via GetData().  Settings can be changed and then reapplied.
    /// </summary>
    public void Apply()
    {
      Apply(this, false);
    }

    /// <summary>
    /// Adjusts the physical hardware to match the current Receiver settings, optionally forcing Receiver
    /// to update all possible parameters, even if they are unchanged.
    /// </summary>
    /// <param name="force">A boolean value indicating whether to force all settings through to the hardware</param>
    public void Apply(bool force)
    {
      Apply(this, force);
    }
    /// <param name="setup">A RecvierSettings object containing the settings to apply</param>
    /// <param name="force">A boolean value indicating whether to force all settings through to the hardware</param>
    public void Apply(ReceiverSettings setup, bool force)
    {
      ReceiverChannel[] channels = setup.Channels;
      ApplyMasks needApply = 0;
      string message;
      // Validation is skipped for settings already marked valid. A failure aborts before any
      // hardware or flag is touched.
      if (!setup.Validated && !setup.Validate(out message, this))
      {
        throw new System.ApplicationException(message);
      }
      // force marks every channel and calibration item dirty, so everything is rewritten,
      // including values that match the cache.
      if (force)
      {
        needApply = ApplyMasks.ApplyAll;
        channels[0].m_NeedApply = ApplyMasks.ApplyAll;
        channels[1].m_NeedApply = ApplyMasks.ApplyAll;
        if (m_feldsparCal != null)
        {
          m_feldsparCal.NeedApply = CalApplyMask.All;
        }
      }
      else
      {
        // Collect dirty flags from the settings, sub-objects and both channels into one mask for
        // this pass.
        needApply = setup.m_NeedApply;
        if (setup.RTSA.m_NeedApply)
        {
          needApply |= ApplyMasks.ApplyFpga | ApplyMasks.ApplyMagTrigLevel | ApplyMasks.ApplyRTSA;
        }
        if (setup.SegmentedCapture.m_NeedApply)
        {
          needApply |= ApplyMasks.ApplyFpga | ApplyMasks.ApplyMagTrigLevel | ApplyMasks.ApplySegmentedCapture;
        }
        if (setup.EMC.m_NeedApply | setup.EMC.FftWindow.NeedsApply)
        {
          needApply |= ApplyMasks.ApplyFpga | ApplyMasks.ApplyEMC;
        }
        if (setup.RTSA.m_ActiveMeasurementsChange)
        {
          needApply |= ApplyMasks.ApplyTrigger | ApplyMasks.ApplyFMT;
        }
        for (int i = 0; i < 2; i++)
        {
          ReceiverChannel chan = channels[i];
          if (chan.ChannelFilter.m_NeedApply)
          {
            chan.m_NeedApply |= ApplyMasks.ApplyChanFilter;
          }
          if (chan.InputFilter.m_NeedApply)
          {
            chan.m_NeedApply |= ApplyMasks.ApplyCalFilter;
          }
          if (chan.Accumulation.m_NeedApply)
          {
            chan.m_NeedApply |= ApplyMasks.ApplyFpga;
          }
          if ((chan.m_NeedApply & ApplyMasks.ApplyFeldsparRegisters) != 0)
          {
            needApply |= ApplyMasks.ApplyFeldsparRegisters;
          }
          needApply |= channels[i].m_NeedApply;
        }
      }
      // Hardware capabilities are read once before the availability checks below depend on them.
      if (!m_RxFpga.HaveCapability(RxFpga.Capability.Initialized))
      {
        m_RxFpga.SetCapability();
      }
      SetupRTSA(setup.RTSA);
      SetupAPD(setup.APD);
      SetupEMC(setup.EMC);
      SetupSegmentedCapture(setup.SegmentedCapture);

      // A pending calibration filter update on the Feldspar calibration also requests the cal
      // filter path.
      if (m_feldsparCal != null && (m_feldsparCal.NeedApply & CalApplyMask.CalFilter) != CalApplyMask.None)
      {
        needApply |= ApplyMasks.ApplyCalFilter;
      }
      FilterShareModes channelFilterSharing = setup.GetChannelFilterShareMode();
      for (int i = 0; i < 2; i++)
      {
        // Recomputing the sample rates may raise new per-channel flags, so they are merged again.
        channels[i].CalculateSampleRate(channelFilterSharing, m_fpgaSandboxClockRate, m_feldsparCclkRate);
        needApply |= channels[i].m_NeedApply;
      }

      // With Feldspar bypassed, every step that programs Feldspar is dropped from the mask.
      if ((m_Options & ReceiverOptions.BypassFeldspar) != 0)
      {
        needApply &= ~(ApplyMasks.ApplyResampler | ApplyMasks.ApplyCalFilter | ApplyMasks.ApplyFeldsparRegisters | ApplyMasks.ApplyDecimator | ApplyMasks.ApplyInputDataSelect
                       | ApplyMasks.ApplyChanFilter | ApplyMasks.ApplySampleRate | ApplyMasks.ApplyMagTrigLevel);
      }

      // ActivePort is captured once so the mutex taken and released is on the same port, even if
      // control streaming switches ActivePort meanwhile.
      IPort port = ActivePort;
      port.Mutex.WaitOne();
      try
      {
        bool muxStall = false;
        // The channel filter is first parked in bypass with zero decimation and zero mark delays.
        // It is re-enabled below only when a sharing mode is active and the chosen filter has a
        // shape.
        if ((needApply & ApplyMasks.ApplyChanFilter) != 0)
        {
          m_Feldspar.FilterMode2.Function = (int)FilterFunctions.Bypass;
          m_Feldspar.FilterMode2.DecimationA = 0;
          m_Feldspar.FilterMode2.DecimationB = 0;
          m_RxFpga.MarkDelay.AOut = 0;
          m_RxFpga.MarkDelay.BOut = 0;
          m_Feldspar.FilterMode2.SW2 = 5;
          if (channelFilterSharing != FilterShareModes.None)
          {
            // An explicit ChannelA/ChannelB share mode picks that channel's filter. For other
            // modes, channel 0's filter is used unless it is marked Shared, in which case channel
            // 1's is used.
            int chanIndex = channelFilterSharing == FilterShareModes.ChannelB ? 1 :
              channelFilterSharing == FilterShareModes.ChannelA ? 0 :
              channels[0].ChannelFilter.Shape != Filter.FilterShapes.Shared ? 0 : 1;
            Filter chanFilter = channels[chanIndex].m_ChannelFilter;
            if (chanFilter.Shape != 0)
            {
              muxStall |= m_Feldspar.FilterMode2.Function == (int)FilterFunctions.Bypass;       // restarting the filter
              m_Feldspar.FilterMode2.Function = (int)FilterFunctions.Filter;
              m_Feldspar.FilterMode2.FastUpdate = true;
              m_Feldspar.FilterMode2.SW2 = (int)channelFilterSharing;
              int overSampleFactor1 = channels[chanIndex].m_overSample;
              if (channelFilterSharing == FilterShareModes.Independent)
              {
                // In Independent mode the single filter serves both channels alternately, so the
                // decimation is doubled. Example: m_overSample 2 gives DecimationA/B = 3.
                overSampleFactor1 *= 2;
              }
              // The decimation registers hold the factor minus one.
              m_Feldspar.FilterMode2.DecimationA = overSampleFactor1 - 1;
              m_Feldspar.FilterMode2.DecimationB = overSampleFactor1 - 1;
              chanFilter.m_OverSample = channels[chanIndex].m_overSample;
              chanFilter.ShareMode = channelFilterSharing;
              chanFilter.GenerateCoefficients();
              m_Feldspar.FilterMode2.Mode = (Feldspar.FilterModes)chanFilter.Mode;
              int tapCount = chanFilter.TapCount;
              int taps2;
              // Finds the smallest taps2 in 0..7 with 2^(taps2+1) >= tapCount, capping at 7 (256
              // taps). Example: tapCount 100 gives taps2 = 6, i.e. 128 taps. Alternating mode then
              // adds one more step.
              for (taps2 = 0; taps2 < 7; taps2++)
              {
                if ((1 << (taps2 + 1)) >= tapCount)
                {
                  break;
                }
              }
              if (channelFilterSharing == FilterShareModes.Alternating)
              {
                taps2++;
              }
              int tapCount2 = (1 << (taps2 + 1));
              // A longer filter than the one currently loaded needs the mux stall.
              muxStall |= taps2 > m_Feldspar.FilterMode2.TapCount;
              m_Feldspar.FilterMode2.TapCount = taps2;
              // Real modes need tapCount2 + 1 coefficient pairs, complex modes tapCount2 * 2
              // pairs. Example: tapCount2 128 gives length 258 (real) or 512 (complex). m_A and
              // m_B must hold at least that many entries, or Array.Copy throws.
              int length = 2 * ((chanFilter.Mode == Filter.FilterModes.Real || chanFilter.Mode == Filter.FilterModes.DualReal) ? tapCount2 + 1 : tapCount2 * 2);
              int[] coefficientsA = new int[length];
              int[] coefficientsB = new int[length];
              Array.Copy(chanFilter.m_A, coefficientsA, length);
              Array.Copy(chanFilter.m_B, coefficientsB, length);
              m_Feldspar.Filter2ACoefficients = coefficientsA;       // loads coefficients to hardware
              m_Feldspar.Filter2BCoefficients = coefficientsB;

              Filter chanFilterA = m_Channels[0].ChannelFilter;
              Filter chanFilterB = m_Channels[1].ChannelFilter;
              // have to account for Magnitude mark from channel filters when they are shared (overSample factor and
              // take the max delay of the two.
              double markDelay = (chanFilterA.Shape == Filter.FilterShapes.None ? 0 : (chanFilterA.Shape == Filter.FilterShapes.Shared ? chanFilterB.Delay : chanFilterA.Delay));
              // The mark delay is converted to decimated output samples by integer truncation.
              // Example: delay 300 with overSampleFactor1 4 gives 75.
              m_RxFpga.MarkDelay.AOut = (int)(markDelay / overSampleFactor1);
              markDelay = chanFilterB.Shape == Filter.FilterShapes.None ? 0 : (chanFilterB.Shape == Filter.FilterShapes.Shared ? chanFilterA.Delay : chanFilterB.Delay);
              m_RxFpga.MarkDelay.BOut = (int)(markDelay / overSampleFactor1);
            }
          }
        }
        // Programs decimation, resampler, output scaling and magnitude triggers per channel,
        // according to each channel's own flags.
        SetFeldsparChannel(channels[0], 0);
        SetFeldsparChannel(channels[1], 1);

        bool programCal = false;
        int aGiveTo = 0, aOutput = 0, bOutput = 0;
        // Always computed, because aOutput and bOutput are also needed by the cal filter block
        // even when only the filter changed.
        InputSwitchSetup(setup, out aGiveTo, out aOutput, out bOutput);
        if ((needApply & (ApplyMasks.ApplyCalFilter | ApplyMasks.ApplyInputDataSelect)) != 0)
        {       // aOutput or aGiveTo changed
          // BOut is deferred only when the cal filter is currently routed to B and the new setting
          // moves it away. Setting programCal also forces the mux stall, so the late load happens
          // with input off.
          programCal = (m_Feldspar.FilterMode1.BOut == (int)CalFilterOutput.B) && (bOutput != (int)CalFilterOutput.B);
          muxStall |= programCal;
          // calFilter must be reset to see the update in the deconvolution, so must be applied
          needApply |= ApplyMasks.ApplyFeldsparRegisters | ApplyMasks.ApplyCalFilter;
        }

        // May widen needApply with ApplyCalFilter when the anti-alias band edges moved.
        SetAntiAliasFilter(ref needApply, channels);

        if ((needApply & ApplyMasks.ApplyCalFilter) != 0)
        {
          Filter filt = channels[0].m_CalibrationFilter;
          if (filt.Shape == Filter.FilterShapes.Shared)
          {
            filt = channels[1].m_CalibrationFilter;
          }
          // The input filter is bypassed when the option asks for it, or when there is neither a
          // filter shape nor a Feldspar calibration to apply.
          if (((setup.Options & ReceiverOptions.BypassInputFilter) != 0) || ((filt.Shape == Filter.FilterShapes.None) && (m_feldsparCal == null)))
          {
            m_Feldspar.FilterMode1.Function = (int)FilterFunctions.Bypass;
            m_RxFpga.MarkDelay.AIn = 0;
          }
          else
          {
            int delay;
            SetCalFilter(filt, aGiveTo, m_aafLower, m_aafUpper, setup.CalFilterAutoScaling, out delay);
            // The cal filter coefficients were scaled by m_calFilterCoefScaleFactor, which also
            // scales the magnitude seen by the trigger. When the factor changes, both channels'
            // thresholds are rewritten with it.
            if (m_calFilterCoefScaleFactor != m_CurrentTriggerScaling)
            {
              SetTrigger(channels[0], m_Feldspar.MagnitudeA, m_calFilterCoefScaleFactor);
              SetTrigger(channels[1], m_Feldspar.MagnitudeB, m_calFilterCoefScaleFactor);
            }
            // A stall is needed when the filter is restarting from bypass, or when the tap count
            // grows from a smaller setting.
            muxStall |= m_Feldspar.FilterMode1.Function == (int)FilterFunctions.Bypass ||
                        m_Feldspar.FilterMode1.TapCount < 7;
            m_Feldspar.FilterMode1.Function = (int)FilterFunctions.Filter;
            m_Feldspar.FilterMode1.Mode = Feldspar.FilterModes.General;
            // Maps the static tap count to the register code, log2(taps) - 3: 1024→7, 512→6,
            // 256→5, 128→4. Any other value leaves TapCount at its previous setting.
            switch (m_FeldsparTapCount)
            {
              case 1024: { m_Feldspar.FilterMode1.TapCount = 7; } break;
              case 512: { m_Feldspar.FilterMode1.TapCount = 6; } break;
              case 256: { m_Feldspar.FilterMode1.TapCount = 5; } break;
              case 128: { m_Feldspar.FilterMode1.TapCount = 4; } break;
            }
            m_Feldspar.FilterMode1.FastUpdate = true;
            m_Feldspar.FilterMode1.AOut = aOutput;
            if (!programCal)          // if program cal, we must wait to load this until after shutting
              m_Feldspar.FilterMode1.BOut = bOutput;    //  the cal filter down.
            // A longer input-filter delay than before also needs the stall, so marks are not
            // emitted ahead of the data.
            muxStall |= delay > m_RxFpga.MarkDelay.AIn;
            m_RxFpga.MarkDelay.AIn = delay;
          }
        }
        if (m_feldsparCal != null && (m_feldsparCal.NeedApply & CalApplyMask.DcOffset) != CalApplyMask.None)
        {
          // DC offsets are written in units of 2^-23. Example: 0.001 gives round(8388.608) = 8389.
          m_Feldspar.OffsetInA.I = (int)Math.Round(m_feldsparCal.DCOffsetI * (1 << 23));
          m_Feldspar.OffsetInA.Q = (int)Math.Round(m_feldsparCal.DCOffsetQ * (1 << 23));
          needApply |= ApplyMasks.ApplyFeldsparRegisters;
        }

        if ((needApply & ApplyMasks.ApplySyncScope) != 0)
        {
          Feldspar.MarkRegister isc = m_Feldspar.Mark1;
          // Paired sync auto-arms and resets every Feldspar counter on Mark1, and routes Mark1 to
          // AIF255.
          if (setup.SyncMode == SyncModes.Paired)
          {
            isc.AutoArm = 1;
            isc.ResetResamplerTime = 1;
            isc.ResetFilter2DecimateCount = 1;
            isc.ResetFilter1FftCounter = 1;
            isc.ResetDecimationCounter = 1;
            isc.ResetLO1Phase = 1;
            m_RxFpga.Control.AIF255Mark1 = 1;
            m_RxFpga.Control.AIF255Mark0 = 0;
          }
          else
          {
            // Otherwise the decimation, LO1 and resampler resets follow Mark1 only when the sync
            // scope is not Local.
            int syncResetOn = (m_SyncScope == SyncScopes.Local) ? 0 : 1;
            isc.ResetDecimationCounter = syncResetOn;
            isc.ResetLO1Phase = syncResetOn;
            isc.ResetResamplerTime = syncResetOn;
            m_RxFpga.Control.AIF255Mark1 = 0; m_RxFpga.Control.AIF255Mark0 = 0;
          }
          needApply |= ApplyMasks.ApplyFpga | ApplyMasks.ApplyFeldsparRegisters;
        }

        // This has to run after SetFeldsparChannel, the channel filter block and the cal filter
        // block. The instance EstimateTransitDelay it relies on reads back the registers those
        // steps just set: MarkDelay.AIn, FilterMode1/2.TapCount, ModeA/B.ResamplerMode and the
        // MarkDelay outputs.
        if (CalcTrigDelayAdjust(setup))
        {
          needApply |= ApplyMasks.ApplyTrigger;
        }

        if (m_bbiqCal != null && (m_bbiqCal.NeedApply & CalApplyMask.CalOut) != CalApplyMask.None)
        {
          int calOut = (int)m_bbiqCal.CalOutPeriod;
          // Periods above 1023 switch to the slow divider and are divided by 50. Example: 5000
          // gives StepCalDiv 100 with StepCalSlow 1.
          m_RxFpga.Adc.StepCalDiv = calOut <= 1023 ? calOut : calOut / 50;
          m_RxFpga.Adc.StepCalSlow = calOut <= 1023 ? 0 : 1;
          needApply |= ApplyMasks.ApplyFpga;
        }

        // ApplyTrigger includes the ApplyFpga bit, so this test passes whenever ApplyFpga alone is
        // set. Any FPGA-level change (RTSA, segmented capture, accumulation, EMC) therefore
        // reprograms the whole trigger and capture block below.
        if ((needApply & ApplyMasks.ApplyTrigger) != 0)
        {
          bool[] enabled = new bool[2];
          bool[] usingCap = new bool[2];
          bool useFastCap = false;
          int numDramCaptureChannels = 0;
          // Set up output data size and capture size first so setup.UseFastCap() will have accurate information
          for (int i = 0; i < 2; i++)
          {
            ReceiverChannel chan = channels[i];
            // m_DataDims is 0 for MagnitudeSquared (one value per point) and 1 for I/Q. GetData
            // uses it to size the raw read.
            chan.m_DataDims = (chan.m_DataType == ReceiverChannel.DataTypes.MagnitudeSquared) ? 0 : 1;
            chan.m_Pack = chan.Pack;
            // With Persistence active, channel 0 captures the RTSA capture size. Channel 1 keeps
            // its own size.
            if (((setup.RTSA.ActiveMeasurements & RTSA.MeasurementType.Persistence) != 0) && i == 1)
            {
              chan.m_AppliedCaptureSize = chan.CaptureSize;
            }
            else
            {
                chan.m_AppliedCaptureSize = (((setup.RTSA.ActiveMeasurements & RTSA.MeasurementType.Persistence) != 0) ? setup.RTSA.CaptureSize : chan.CaptureSize);
            }
            chan.m_AppliedDataType = chan.m_DataType;
            int dataBytesPerPoint = 2;
            // Two ints per capture point. m_DataLen is the raw int count read back by GetRawData.
            chan.m_DataLen = chan.m_AppliedCaptureSize * dataBytesPerPoint;
            enabled[i] = chan.InputDataSelect != ReceiverChannel.DataSelection.Off;
          }
          // SetMux needs m_AppliedCaptureSize set for both channels, and fills usingCap and the
          // DRAM channel count used below.
          SetMux(setup, enabled, out useFastCap, usingCap, out numDramCaptureChannels);

          // DSP-side routes are switched on only when an auxiliary mux connection actually uses
          // them.
          bool awayFromDsp = (m_AuxiliaryMuxConnections & MuxConnections.FromProc_ToDsp) != 0 || (m_AuxiliaryMuxConnections & MuxConnections.FromCap0_ToDsp) != 0;
          bool towardDsp = (m_AuxiliaryMuxConnections & MuxConnections.FromDsp_ToFarb) != 0 || (m_AuxiliaryMuxConnections & MuxConnections.FromDsp_ToProc2) != 0;

          m_RxFpga.DspCtrl.ToDspEnable = (awayFromDsp) ? 1 : 0;
          m_RxFpga.DspCtrl.FromDspEnable = (towardDsp) ? 1 : 0;

          m_RxFpga.Adc.SyncMode = (int)setup.SyncScope;
          m_RxFpga.Adc.SyncMarks = RxFpga.AdcRegisters.Marks.Mark1;
          m_RxFpga.Adc.TrigMarks = RxFpga.AdcRegisters.Marks.Mark0;
          m_RxFpga.Adc.SettledWait = (int)setup.WaitForSettle;
          // The reference channel is 0, unless channel 1 is enabled and channel 0 is either
          // disabled or set to Running.
          int refIndex = !enabled[1] || (enabled[0] && channels[0].TriggerSource != ReceiverChannel.TriggerSources.Running) ? 0 : 1;
          ReceiverChannel refChan = channels[refIndex];
          m_RxFpga.Adc.TrigEdge = (int)refChan.TriggerSlope;
          if (m_RxFpga.HaveCapability(RxFpga.Capability.NewTriggerDefs))
          {
            m_holdoffMode = false;
            m_holdoffRunning = false;
            // With newer trigger definitions, holdoff is cleared when the measurement block owns
            // the trigger and the sandbox trigger is not in use.
            m_RxFpga.Adc.TrigHold = (MeasBlockTrigger(setup.SyncScope, refChan.TriggerSource) && !this.UsingSandboxTrigger(setup)) ? 0 : refChan.TriggerHoldoff;
            m_RxFpga.Adc.TrigWait = refChan.m_TrigWait;
            m_RxFpga.Adc.ExtTrigSel = (int)setup.m_ExternalTriggerSelect;
          }
          else
          {
            if (MeasBlockTrigger(setup.SyncScope, refChan.TriggerSource))
            {
              m_holdoffMode = false;
              m_holdoffRunning = false;
              m_RxFpga.Adc.TrigArmReq = 0;
              m_RxFpga.Adc.TrigHold = 0;
            }
            else
            {
              // On older hardware, a nonzero holdoff switches to holdoff mode. Start then unlocks
              // it and Stop suspends it.
              m_holdoffMode = refChan.TriggerHoldoff != 0;

              m_RxFpga.Adc.TrigArmReq = (m_holdoffMode || refChan.m_TriggerArmRequired) ? 1 : 0;
              m_RxFpga.Adc.TrigHold = refChan.TriggerHoldoff;
            }
          }
          switch (refChan.TriggerSource)
          {
            case ReceiverChannel.TriggerSources.External:
              {
                // RTSA trigging is on CapTag[0] and HistTag[3] which have sample time stamps, so no false
                // alignments should occur.
                m_RxFpga.Adc.TrigSel = RxFpga.AdcRegisters.TriggerSelects.External; // External triggers don't require a magnitude stretch
                // A negative TriggerLevelStable means the same count with the 0/1 stretch state
                // flipped.
                m_RxFpga.AdcTrigStretch.Count = Math.Abs(refChan.TriggerLevelStable);
                m_RxFpga.AdcTrigStretch.State = refChan.TriggerLevelStable < 0 ? 1 - (int)refChan.TriggerSlope : (int)refChan.TriggerSlope;
              }
              break;
            case ReceiverChannel.TriggerSources.AdcI:
              m_RxFpga.Adc.TrigSel = RxFpga.AdcRegisters.TriggerSelects.AdcI;
              m_RxFpga.Adc.TrigLevel = CalcTrigThreshold(refChan);
              break;
            case ReceiverChannel.TriggerSources.AdcQ:
              m_RxFpga.Adc.TrigSel = RxFpga.AdcRegisters.TriggerSelects.AdcQ;
              m_RxFpga.Adc.TrigLevel = CalcTrigThreshold(refChan);
              break;
            case ReceiverChannel.TriggerSources.StepCal:
              m_RxFpga.Adc.TrigSel = RxFpga.AdcRegisters.TriggerSelects.StepCal;
              break;
            case ReceiverChannel.TriggerSources.Auto:
              {
                // Auto with a non-local sync scope triggers immediately. Auto with Local scope
                // falls into the default path, where the measurement block applies its auto mode.
                if (setup.SyncScope != SyncScopes.Local)
                {
                  m_RxFpga.Adc.TrigSel = RxFpga.AdcRegisters.TriggerSelects.Immediate;
                  break;  // otherwise drop through
                }
              }
              goto default;
            default: // applies to Running and Magnitude channel conditions
              {
                if (!m_RxFpga.HaveCapability(RxFpga.Capability.NewTriggerDefs))
                {
                  m_RxFpga.Adc.TrigArmReq = 0;                // not arming will give immediate trigger
                }
                m_RxFpga.Adc.TrigSel = (UsingSandboxTrigger(setup)) ? RxFpga.AdcRegisters.TriggerSelects.Sandbox : RxFpga.AdcRegisters.TriggerSelects.Immediate;
              }
              break;
          }

          // Disabled channels are held idle so they cannot emit data or marks.
          m_RxFpga.Control.Meas0_ForceIdle = enabled[0] ? 0 : 1;
          m_RxFpga.Control.Meas1_ForceIdle = enabled[1] ? 0 : 1;
          for (int i = 0; i < 2; i++)
          {
            ReceiverChannel chan = channels[i];
            // Running channels skip all measurement-block programming, including capture and
            // histogram setup.
            if (chan.m_TrigSource != ReceiverChannel.TriggerSources.Running)
            {
              var meas = (i == 0) ? m_RxFpga.Meas0 : m_RxFpga.Meas1;
              int pack = chan.m_Pack;
              // m_trigDelayAdjust is zero or negative. It pulls the capture earlier by the sandbox
              // transit time.
              int triggerDelay = chan.TriggerDelay + chan.m_trigDelayAdjust;
              if (!MeasBlockTrigger(setup.SyncScope, chan.TriggerSource))
              {
                meas.TrigArmReq = (m_RxFpga.HaveCapability(RxFpga.Capability.NewTriggerDefs) && chan.m_TriggerArmRequired) ? 1 : 0;  // arm request is the value
                meas.MagTrigMode = 0;             // choose "procedural"
                meas.TrigEnable = (int)RxFpga.MeasRegisters.TriggerEnableModes.Off;             // disable local trigger
              }
              else
              {
                meas.TrigArmReq = chan.m_TriggerArmRequired ? 1 : 0;                    // arm request is the value
                if (chan.TriggerSource == ReceiverChannel.TriggerSources.Auto)
                {
                  meas.MagTrigMode = 3;     // Auto triggering
                }
                else
                {
                  meas.MagTrigMode = (setup.SyncScope == SyncScopes.Local) ? (int)RxFpga.MeasRegisters.MagTrigModes.Normal : (int)RxFpga.MeasRegisters.MagTrigModes.TriggerOnMagnitude;
                  meas.MagTrigSlope = (int)chan.m_TrigSlope;
                  if (chan.TriggerLevelStable < 0)
                  {
                    meas.MagStretchState = 1 - (int)chan.m_TrigSlope;
                    meas.MagStretch = -chan.TriggerLevelStable;
                  }
                  else
                  {
                    meas.MagStretchState = (int)chan.m_TrigSlope;
                    meas.MagStretch = chan.TriggerLevelStable;
                    // The data only appears after the stretch count completes, so the delay is
                    // reduced by that many samples.
                    triggerDelay -= chan.TriggerLevelStable;        // because data isn't output until magstretch completes
                  }
                  // Sources numbered below 8 are handled inside the measurement block. Sources 8
                  // and up use the external trigger input, selected by source - 8.
                  if ((int)chan.TriggerSource < 8)
                  {             // these cases don't need external trig hardware
                    meas.TrigEnable = (int)RxFpga.MeasRegisters.TriggerEnableModes.Off;           // disable local trigger
                  }
                  else
                  {
                    meas.TrigEnable = (int)RxFpga.MeasRegisters.TriggerEnableModes.External;           // enable local trigger
                    meas.TrigSelect = (int)chan.TriggerSource - 8;  // set feldI, cal_out or sandbox
                    meas.TrigLevels = CalcTrigThreshold(chan);     // compute and set threshold level
                  }
                }
              }
              // Segmented capture always uses trigger mode 2, overriding the channel's
              // TriggerMode.
              if (m_SegmentedCapture.Enabled)
              {
                meas.TrigMode = 2;
              }
              else
              {
                meas.TrigMode = (int)chan.TriggerMode;                  // set trigger mode for this channel
              }
              meas.Continuous = (m_holdoffMode || chan.m_ContinuousMode) ? 1 : 0;
              meas.Unsigned = (chan.OutputDataType == ReceiverChannel.DataTypes.MagnitudeSquared) ? 1 : 0;          // using DataType is not correct for accumulation mode
              meas.FreeRun = (chan.m_SyncFreeRun) ? 1 : 0;
              // MagnitudeSquared packs 2 per word. Otherwise pack 1 maps to 1 and any other pack
              // to 0.
              meas.Pack = (chan.OutputDataType == ReceiverChannel.DataTypes.MagnitudeSquared) ? 2 : ((pack == 1) ? 1 : 0);
              if (chan.TriggerPeriod == 0)
              {
                meas.PeriodEnable = 0;	// disable primary trigger generator defaults to period of 1,
              }
              else
              {
                // Period 0 disables the generator. Otherwise the register holds period - 1, e.g. a
                // period of 5 is written as 4.
                meas.Period = chan.TriggerPeriod - 1;		// 1 corresponds to 1, 0 corresponds to 2, 2 corresponds to 3 etc.  // set primary trigger generator period - 1,
                meas.PeriodEnable = 1;	// enable primary trigger generator
              }

              // set the FMT beginnings
              if (m_RxFpga.HaveCapability(RxFpga.Capability.RTSA) && i == 0)
              {
                // Paired sync lets the magnitude trigger on channel 0 block and cross-trigger the
                // FMT. Any other case clears both. This overwrites a prior BlockMagnitudeTrigger
                // call.
                if (chan.m_TrigSource == ReceiverChannel.TriggerSources.Magnitude || chan.m_TrigSource == ReceiverChannel.TriggerSources.PvT)
                {
                  if (setup.SyncMode == SyncModes.Paired)
                  {
                    m_RxFpga.FMTControl.MagnitudeTriggerBlock = 1;
                    m_RxFpga.FMTControl.MagCrossTriggerEnable = 1;
                  }
                  else
                  {
                    m_RxFpga.FMTControl.MagnitudeTriggerBlock = 0;
                    m_RxFpga.FMTControl.MagCrossTriggerEnable = 0;
                  }
                }
                else
                {
                  m_RxFpga.FMTControl.MagnitudeTriggerBlock = 0;
                  m_RxFpga.FMTControl.MagCrossTriggerEnable = 0;
                }
              }

              // setup accumulation modes
              int shift1 = 0;		// up shift for "accumulate to ints" mode
              int shift2 = 0;		// up shift for "accumulate to ints" mode
              bool sequential = false;

              if (chan.Accumulation.Mode == AccumulationModes.Off)
              {
                meas.Accumulate = 0;     // turn off accumulation
                if ((i == 0) && ((setup.RTSA.ActiveMeasurements & RTSA.MeasurementType.Persistence) != 0))
                {
                  meas.HistBitsI			= setup.RTSA.FrequencyBins;
                  meas.HistBitsQ			= setup.RTSA.AmplitudeBins;
                  meas.HistPosI			= (int)Feldspar.HistogramIndexStart.Start;
                  meas.HistPosQ			= (int)Feldspar.HistogramAmplitudeStart.Start;
                  meas.HistInc			= (int)Feldspar.HistogramIndexStep.Step;
                  meas.HistEnable			= 1;
                  sequential = true;
                }
                else
                {
                  meas.HistEnable = 0;
                }
                // With no accumulation and no RTSA persistence, histogramming is off and the shift
                // of 16 is used as is.
                meas.IShift = 16;	// shift compensates for downsampler in Feldspar
                meas.QShift = 16;
                chan.m_AccumScaleFactor = 1.0;
              }
              else if (chan.Accumulation.Mode == AccumulationModes.VectorAverage)
              {
                int blockCount = chan.m_BlocksPerCapture;
                int shiftDelta;
                double scaleFrac;

                // The averaging scale 1/blockCount is split into a fraction and a power-of-two
                // exponent. The exponent lowers the input shift so the accumulated sum cannot
                // overflow. Example: shiftDelta -2 gives overflowBits 3 and IShift 13.
                Feldspar.FractionExponent(1.0 / blockCount, out scaleFrac, out shiftDelta);
                chan.m_AccumScaleFactor = scaleFrac * 2;
                int overflowBits = 1 - shiftDelta;
                meas.Accumulate = 1;				// enable accumulation mode
                meas.HistEnable = 0;				// turn off histogramming
                meas.IShift = 16 - overflowBits;	// shift along compensates for downsampler in Feldspar
                meas.QShift = 16 - overflowBits;
              }
              else								// Histogram Mode
              {
                Accumulation acc = chan.Accumulation;
                meas.Accumulate = 1;				// enable accumulation mode and
                meas.HistEnable = 1;				// turn on histogramming
                int sigBitsI = acc.HistogramISize;
                int sigBitsQ = acc.HistogramQSize;
                int sigBitsCnt = acc.m_HistogramCounterSize;
                // Counters wider than 5 bits force sequential FIFO capture.
                // HistogramForceSequentialMode forces it regardless of width.
                sequential = sigBitsCnt > 5;
                if (acc.HistogramForceSequentialMode)
                {
                  sequential = true;
                }
                if (setup.APD.ApdRunning)
                {
                  meas.IShift = 16 + setup.APD.IShift;
                  meas.QShift = 16 + acc.HistogramQGain;
                }
                else
                {
                  meas.IShift = 16 + acc.HistogramIGain;	// shift along compensates for downsampler in Feldspar though
                  meas.QShift = 16 + acc.HistogramQGain;
                }
                meas.HistBitsI = sigBitsI;
                meas.HistBitsQ = sigBitsQ;
                meas.HistBitsCnt = sigBitsCnt;
                meas.HistPosI = sigBitsI == 0 ? 0 : sigBitsCnt;
                meas.HistPosQ = sigBitsQ == 0 ? 0 : (sigBitsI + sigBitsCnt);
                meas.HistMode = acc.HistogramOutOfRange ? 1 : 0;
                meas.HistInc = 1;
                if (chan.OutputDataType == ReceiverChannel.DataTypes.MagnitudeSquared)
                {
                  // Offsets are negated and scaled to 2^22 for MagnitudeSquared and 2^23 for I/Q.
                  // Example: offset 0.25 at 2^23 gives -2097152.
                  shift1 = -(int)Math.Round(acc.m_HistogramIOffset * (1 << 22));
                  shift2 = 0;
                }
                else
                {
                  shift1 = -(int)Math.Round(acc.m_HistogramIOffset * (1 << 23));
                  shift2 = -(int)Math.Round(acc.m_HistogramQOffset * (1 << 23));
                }
                if (setup.APD.ApdRunning)
                {
                  shift1 = setup.APD.FeldsparOffsetOutA;
                }
              }
              // RTSA, FMT, TQT and segmented capture exist only on measurement block 0.
              if (i == 0)
              {
                if ((needApply & ApplyMasks.ApplyRTSA) != 0)
                {
                  ApplyRTSASettings(setup, meas, ref muxStall, ref numDramCaptureChannels, ref sequential);
                }
                else
                {
                  // RTSA is not being reprogrammed, but it is still active. The histogram layout
                  // it relies on is restated here, because the accumulation section above just
                  // overwrote these fields.
                  if (setup.RTSA.Available && (setup.RTSA.ActiveMeasurements != 0))
                  {
                    muxStall = true;
                    sequential = true;
                    numDramCaptureChannels++;
                    meas.HistBitsI = setup.RTSA.FrequencyBins;
                    meas.HistBitsQ = setup.RTSA.AmplitudeBins;
                    meas.HistPosI = (int)Feldspar.HistogramIndexStart.Start;
                    meas.HistPosQ = (int)Feldspar.HistogramAmplitudeStart.Start;
                    meas.HistInc = (int)Feldspar.HistogramIndexStep.Step;
                    if ((setup.RTSA.ActiveMeasurements & RTSA.MeasurementType.Persistence) != 0)
                    {
                      meas.HistEnable = 1;
                    }
                    if ((setup.RTSA.ActiveMeasurements & RTSA.MeasurementType.IQPairs) == 0)		// no capture memory in use
                    {
                      meas.Continuous = 1;
                      meas.Accumulate = 1;
                      meas.HistBitsCnt = 0;
                    }
                  }
                }
              }

              if (i == 0 && ((setup.RTSA != null) && (setup.RTSA.Available)) && ((needApply & ApplyMasks.ApplyFMT) != 0))
              {
                ApplyFMTSettings(setup, chan);
              }

              if (i == 0 && ((setup.RTSA != null) && (setup.RTSA.Available)))
              {
                m_RxFpga.TQTMode.Value = (int)chan.TimeQualifiedTriggerMode;
                m_RxFpga.TQTQualifyValue1.Value = chan.TimeQualifiedTriggerValue1;
                m_RxFpga.TQTQualifyValue2.Value = chan.TimeQualifiedTriggerValue2;
              }

              if (i == 0 && ((setup.SegmentedCapture != null) && (setup.SegmentedCapture.Available) && ((needApply & ApplyMasks.ApplySegmentedCapture) != 0)))
              {
                ApplySegmentedCaptureSettings(setup, meas);
              }

              // pack 2 masks 8 noise bits. Otherwise, I/Q data with an input shift below 9 masks 9
              // - IShift bits. Example: IShift 6 masks 3.
              int noiseMask = 0;
              if (pack == 2)
              {
                noiseMask = 8;
              }
              else if (meas.IShift < 9 && chan.OutputDataType != ReceiverChannel.DataTypes.MagnitudeSquared)
              {
                noiseMask = 9 - meas.IShift;
              }
              if (i == 0)
              {
                // The Feldspar registers are only marked dirty when an offset or the noise mask
                // actually changed.
                if ((m_Feldspar.OffsetOutA.I != shift1) || (m_Feldspar.OffsetOutA.Q != shift2) || m_Feldspar.NoiseConfig.NoiseMaskA != noiseMask)
                {
                  m_Feldspar.OffsetOutA.I = shift1;
                  m_Feldspar.OffsetOutA.Q = shift2;
                  m_Feldspar.NoiseConfig.NoiseMaskA = noiseMask;
                  needApply |= ApplyMasks.ApplyFeldsparRegisters;
                }
              }
              else
              {
                if ((m_Feldspar.OffsetOutB.I != shift1) || (m_Feldspar.OffsetOutB.Q != shift2) || m_Feldspar.NoiseConfig.NoiseMaskB != noiseMask)
                {
                  m_Feldspar.OffsetOutB.I = shift1;
                  m_Feldspar.OffsetOutB.Q = shift2;
                  m_Feldspar.NoiseConfig.NoiseMaskB = noiseMask;
                  needApply |= ApplyMasks.ApplyFeldsparRegisters;
                }
              }

              // must subtract one here even though count also counts from 1-?, because of something
              // having to do with synchronization of triggering to meas_ctrl that takes only one of
              // the frames regardless of the rdLen setting
              meas.Blocks = Math.Max(0, chan.m_BlocksPerCapture - 1);

              // Up to 1022 packed words of negative (pre-trigger) delay move into DataDelay. The
              // remainder stays in TrigDelay. Example: pack 2, triggerDelay -3000: packed =
              // min(2044, 3000) = 2044, triggerDelay becomes -956, DataDelay = 1022, TrigDelay =
              // -478.
              int triggerDelayPacked = Math.Min(1022 * pack, Math.Max(0, -triggerDelay));
              triggerDelay += triggerDelayPacked;
              meas.DataDelay = triggerDelayPacked / pack;
              meas.TrigDelay = triggerDelay / pack;
              // ApplySegmentedCaptureSettings ran earlier for channel 0 and may have set
              // BlockFillInfinite with BlockFill = 1. That is why this assignment is skipped in
              // that case.
              if (meas.BlockFillInfinite == 0)
              {
                // BlockFill is not set when BlockFillInfinite is true, so must test for this
                meas.BlockFill = Math.Max(0, chan.m_BlockSize / pack - 3 + Math.Min(0, triggerDelay / pack));
              }

              // 2 selects FastCap, used only by channel 0. FastCap bypasses the multi-capture path
              // below.
              int capIndex = (i == 0) ? (useFastCap ? 2 : 0) : 1;
              if ((capIndex != 2) && m_RxFpga.HaveCapability(RxFpga.Capability.MultiCapture))
              {
                if (enabled[i])
                {
                  SetMultiCap(i, chan, meas, triggerDelay, sequential, numDramCaptureChannels, m_MultiCaptureMode, chan.CaptureSegment);
                }
              }
              else
              {
                RxFpga.CaptureBaseRegisters cap = (capIndex == 2) ? (RxFpga.CaptureBaseRegisters)m_RxFpga.FastCap : ((capIndex == 0) ? m_RxFpga.Cap0 : m_RxFpga.Cap1);
                cap.Len = chan.m_AppliedCaptureSize - 1;
                // Only the non-positive part of the leftover delay becomes a read offset.
                cap.Offset = Math.Min(triggerDelay / pack, 0);
                cap.OutputHoldoff = chan.m_AutoDataOutput ? 0 : 1;
                cap.Packing = (chan.m_DataType == ReceiverChannel.DataTypes.MagnitudeSquared) ? 1 : 0;
                if (meas.HistEnable == 0)
                {
                  // Histogram-only RTSA without histogramming on this block reads FIFO-style with
                  // clear-on-read.
                  if (i == 0 && setup.RTSA.ActiveMeasurements != 0 && (setup.RTSA.ActiveMeasurements & RTSA.MeasurementType.IQPairs) == 0)
                  {           // if histogram capture only, clear on read and use 64 K FIFO mode
                    cap.Mode = (int)RxFpga.CaptureBaseRegisters.CaptureModes.Fifo1024;
                    cap.ReadClr = 1;
                    cap.OrMask = 0;
                  }
                  else
                  {
                    if (setup.SegmentedCapture.Enabled)
                    {
                      cap.Mode = (int)RxFpga.CaptureBaseRegisters.CaptureModes.SystemRAM;
                    }
                    else
                    {
                      cap.Mode = chan.m_FifoMode ? (int)RxFpga.CaptureBaseRegisters.CaptureModes.SystemRAM : (int)RxFpga.CaptureBaseRegisters.CaptureModes.Dram16M;
                    }
                    cap.ReadClr = 0;
                    cap.OrMask = meas.Accumulate;
                  }
                  cap.RTSAHistogramPacking = 0;
                }
                else
                {
                  // Histogram capture always clears on read. Sequential mode uses the 1024 FIFO
                  // mode.
                  cap.Mode = sequential ? (int)RxFpga.CaptureBaseRegisters.CaptureModes.Fifo1024 : (int)RxFpga.CaptureBaseRegisters.CaptureModes.Fifo;
                  cap.ReadClr = 1;
                  cap.OrMask = 0;
                  if (setup.RTSA.CompressOverflowHistogram && ((setup.RTSA.ActiveMeasurements & RTSA.MeasurementType.Persistence) != 0))
                  {
                    cap.RTSAHistogramPacking = 1;
                  }
                  else
                  {
                    cap.RTSAHistogramPacking = 0;
                  }
                }
                chan.m_captureOffset = cap.Offset;
                chan.m_captureBlockIndex = capIndex;
                if (capIndex == 2)
                { //always point fastCap register to "frame0", since "frame1" is reserved for UUT step cal
                                                       //Also, flush doubleBuffer
                  RxFpga.FastCapRegisters fastCapRegs = m_RxFpga.FastCap;
                  // Double buffering is on only in continuous mode, with a capture shorter than
                  // 1024 and a non-negative offset. cap here is the FastCap group, so Len and
                  // Offset were just written above.
                  fastCapRegs.DblBuf = chan.m_ContinuousMode && (fastCapRegs.Len < (1 << 10) && fastCapRegs.Offset >= 0) ? 1 : 0;
                }
              }
            }
          }
          if (numDramCaptureChannels > 0)
          {
            // captureSize is memory in units of 16 MB, divided by 2^numDramCaptureChannels.
            // Example: 1024 MB with 1 channel gives 1024 >> 5 = 32, mask = ~31 & 0xff = 0xE0. With
            // 2 channels it gives 16 and mask 0xF0.
            int captureSize = m_memorySizeMBytes >> (4 + numDramCaptureChannels);
            int mask = (~(captureSize - 1)) & 0x000000ff;
            int baseA = 0;
            for (int i = 0; i < 2; i++)
            {
              if (usingCap[i])
              {
                var cap = (i == 0) ? m_RxFpga.Cap0 : m_RxFpga.Cap1;
                cap.Mask = mask;
                cap.BaseA = baseA;
                // For histogram-only RTSA, a channel gets separate A and B regions of captureSize
                // each. Otherwise BaseA and BaseB point at the same region and the channel
                // consumes one captureSize.
                if ((setup.RTSA.ActiveMeasurements != 0) && ((setup.RTSA.ActiveMeasurements & RTSA.MeasurementType.IQPairs) == 0))		//only not in use if histograms only
                {
                  baseA += captureSize;
                }
                cap.BaseB = baseA;
                baseA += captureSize;
              }
            }
          }
        }
        // Feldspar is only touched when one of its register groups changed. FPGA-only changes skip
        // the reset sequence.
        if ((needApply & (ApplyMasks.ApplyCalFilter | ApplyMasks.ApplyResampler | ApplyMasks.ApplyDecimator | ApplyMasks.ApplyChanFilter | ApplyMasks.ApplyFeldsparRegisters | ApplyMasks.ApplyMagTrigLevel)) != 0)
        {
          // the following are guards against restarting a running channel and gives a spurious mark
          //   switching from a file or execution source to a channel trigger
          m_Feldspar.Mark0.AutoArm = 1;
          m_Feldspar.Mark0.CaptureStatus = 1;

          // While the stall is in progress, the Feldspar outputs to both measurement blocks and
          // the processor input are disconnected. The ADC feed is held on, Feldspar and the mark
          // delays are loaded, and the resampler and filter are reset. The saved mux is then
          // restored with a forced apply.
          if (muxStall)
          {     // e.g. we need to shutoff input to the mics since they aren't run in synchrony
            // this is dubious. It'll lead to some goofy behavior if any of the Aif_255_Mark triggers are
            //   configured for synchronous sampling (e.g. usign Mark0/Mark1 as the synch triggering),
            //   since they'll now be delayed..  The proper way to do this is to use Hi-Z complex sampling,
            //   since that it what we are effectively doing here anyway.
            MuxConnections mux = m_RxFpga.Mux.Enable;
            MuxConnections enable = mux;
            enable |= MuxConnections.FromAdc_ToFeldA;
            enable &= ~(MuxConnections.FromFeldA_ToMeas0 | MuxConnections.FromFeldB_ToMeas1 | MuxConnections.FromFeldAMagSq_ToMeas0 | MuxConnections.FromFeldBMagSq_ToMeas1 | MuxConnections.FromProc_ToFeldA);
            m_RxFpga.Mux.Enable = enable;
            m_RxFpga.Mux.Apply(port, force);
            m_Feldspar.Apply(port, force);
            m_RxFpga.MarkDelay.Apply(port, force);
            // The cal filter B output can only be moved off B after the input has been shut off.
            // So it is loaded in a second Feldspar apply inside the stall window.
            if (programCal)
            {
              m_Feldspar.FilterMode1.BOut = bOutput;
              m_Feldspar.Apply(port, false);        // This gets applied with input still off
            }
            m_Feldspar.Trigger(port, Feldspar.TriggerRegister.ResetResampleTime |
                                     Feldspar.TriggerRegister.ResetFilter);
            // mux holds the connections read before the stall. Forcing the apply guarantees they
            // are rewritten even though the cached value now matches.
            m_RxFpga.Mux.Enable = mux;
            m_RxFpga.Mux.Apply(port, true);
          }
          else
          {
            m_Feldspar.Apply(port, force);
            if (programCal)
            {
              m_Feldspar.FilterMode1.BOut = bOutput;
              m_Feldspar.Apply(port, false);        // still applies before its time
            }
          }
          // The decimator is reset only when Mark1 requests decimation-counter resets and neither
          // channel runs free. A free-running channel would lose its phase.
          if (m_Feldspar.Mark1.ResetDecimationCounter != 0 && !m_Channels[0].SyncFreeRun && !m_Channels[1].SyncFreeRun)
          {
            m_Feldspar.Trigger(port, Feldspar.TriggerRegister.ResetDecimator);
          }
        }
        // Trigger outputs are written as three registers, only on hardware with the newer trigger
        // definitions.
        if (m_RxFpga.HaveCapability(RxFpga.Capability.NewTriggerDefs) && m_TriggerOutput.NeedApply)
        {
          for (int i = 0; i < 3; ++i)
          {
            m_RxFpga.Trigger.SetRegister(m_TriggerOutput[i].Value, i);
          }
          m_TriggerOutput.NeedApply = false;
        }
        // note that mark1 must be enabled before external mark goes high in order to get the "fast capture"
        //   signal feeling like it was "slowed down" to the desired synchronized capture rate.
        m_RxFpga.Apply(port, force);

        if (setup.EMC.Available)
        {
          if (setup.EMC.ActiveMeasurement != EMC.MeasurementType.None)
          {
            // The EMC engine is reprogrammed only from the Stop state. Other states take the
            // restart-only branches below.
            if ((needApply & ApplyMasks.ApplyEMC) != 0 && setup.EMC.EMCCurrentState == EMC.EMCState.Stop)
            {
              // The engine must be paused before its block size, window and coefficients are
              // rewritten.
              EMCPauseSTFFTEngine(setup.EMC, force, 1);

              // Program FFTBlockSize
              // For time-domain mode with 16K FFT size, FSM needs to wait for at least 1ms to start the next STFFT engine run.
              if ((setup.EMC.FFTLength == 10) && (setup.EMC.NumberOfCaptureBlock > 1))
              {
                SystemTimer.Tarry(0.001);
              }

              m_RxFpga.EMCTDFFTBlockSize.FFTBlockSize = setup.EMC.FFTLength;
              m_RxFpga.EMCTDFFTBlockSize.Apply(force);

              // Program WindowLength
              m_RxFpga.EMCTDWindowLength.WindowLength = setup.EMC.WindowLength;
              m_RxFpga.EMCTDWindowLength.Apply(force);

              // Program OverlapFactor
              m_RxFpga.EMCTDOverlapFactor.OverlapFactor = setup.EMC.OverlapFactor - 1;
              m_RxFpga.EMCTDOverlapFactor.Apply(force);

              // Program RAM2 to contain identity coefficients (assuming chip is already at "pause" state)
              if (this.EMC.FftWindow.NeedsApply)
              {
                // The window address is set to 0 before the 1024 tap writes. The window is only
                // loaded when it changed.
                m_RxFpga.EMCTDFFTWindowAddress.FFTWindowAddress = 0;
                m_RxFpga.EMCTDFFTWindowAddress.Apply(true);
                for (int ind = 0; ind < 1024; ind++)
                {
                  m_RxFpga.EMCTDFFTWindowData.FFTWindowData = setup.EMC.FftWindow.Taps[ind];
                  m_RxFpga.EMCTDFFTWindowData.Apply(true);
                }
                this.EMC.FftWindow.NeedsApply = false;
              }

              // Program QPD Charge Coefficients
              double QPDK00C = setup.EMC.QPDK00C;
              double QPDK01C = setup.EMC.QPDK01C;
              double QPDK10C = setup.EMC.QPDK10C;
              double QPDK11C = setup.EMC.QPDK11C;
              double QPDK1D = setup.EMC.QPDK1D;
              double QPDDecisionPoint = setup.EMC.QPDDecisionPoint;
              m_RxFpga.EMCTDQPDK0InitialChargeCoefficient.QPDK0InitialChargeCoefficient = (float)QPDK00C;
              m_RxFpga.EMCTDQPDK0InitialChargeCoefficient.Apply(force);
              m_RxFpga.EMCTDQPDK0FinalChargeCoefficient.QPDK0FinalChargeCoefficient = (float)QPDK01C;
              m_RxFpga.EMCTDQPDK0FinalChargeCoefficient.Apply(force);
              m_RxFpga.EMCTDQPDK1InitialChargeCoefficient.QPDK1InitialChargeCoefficient = (float)QPDK10C;
              m_RxFpga.EMCTDQPDK1InitialChargeCoefficient.Apply(force);
              m_RxFpga.EMCTDQPDK1FinalChargeCoefficient.QPDK1FinalChargeCoefficient = (float)QPDK11C;
              m_RxFpga.EMCTDQPDK1FinalChargeCoefficient.Apply(force);
              m_RxFpga.EMCTDQPDK1DischargeCoefficient.QPDK1DischargeCoefficient = (float)QPDK1D;
              m_RxFpga.EMCTDQPDK1DischargeCoefficient.Apply(force);
              m_RxFpga.EMCTDQPDDecisionPoint.QPDDecisionPoint = (float)QPDDecisionPoint;
              m_RxFpga.EMCTDQPDDecisionPoint.Apply(force);

              // Set QPD Detector Dwell Time, minus one.
              m_RxFpga.EMCTDQPDDetectorDwellTime.QPDDetectorDwellTime = setup.EMC.DetectorDecimationRate - 1;
              m_RxFpga.EMCTDQPDDetectorDwellTime.Apply(force);

              // Set CISPR Band Select
              m_RxFpga.EMCTDCISPRBandSelect.CISPRBandSelect = (int)EMC.CISPRBandTypes.None;
              m_RxFpga.EMCTDCISPRBandSelect.Apply(force);

              // Program QPD Meter Coefficients
              double QPDMeterK0 = setup.EMC.QPDMeterK0;
              double QPDMeterK1 = setup.EMC.QPDMeterK1;
              double QPDMeterK2 = setup.EMC.QPDMeterK2;
              m_RxFpga.EMCTDIndicatingMeterK0Coefficient.IndicatingMeterK0Coefficient = (float)QPDMeterK0;
              m_RxFpga.EMCTDIndicatingMeterK0Coefficient.Apply(force);
              m_RxFpga.EMCTDIndicatingMeterK1Coefficient.IndicatingMeterK1Coefficient = (float)QPDMeterK1;
              m_RxFpga.EMCTDIndicatingMeterK1Coefficient.Apply(force);
              m_RxFpga.EMCTDIndicatingMeterK2Coefficient.IndicatingMeterK2Coefficient = (float)QPDMeterK2;
              m_RxFpga.EMCTDIndicatingMeterK2Coefficient.Apply(force);

              // Set QPD Detector Up Sample Rate
              m_RxFpga.EMCTDQPDDetectorUpsamplerRate.QPDDetectorUpsamplerRate = setup.EMC.DetectorUpSampleRate - 1;
              m_RxFpga.EMCTDQPDDetectorUpsamplerRate.Apply(force);

              // Set QPD Detector Down Sample Rate
              m_RxFpga.EMCTDQPDDetectorDownsamplerRate.QPDDetectorDownsamplerRate = setup.EMC.DetectorDownSampleRate - 1;
              m_RxFpga.EMCTDQPDDetectorDownsamplerRate.Apply(force);

              // Set EMIAvg Detector Up Sample Rate
              m_RxFpga.EMCTDEMIAvgDetectorUpsamplerRate.EMIAvgDetectorUpsamplerRate = setup.EMC.EMIAvgDetectorUpSampleRate - 1;
              m_RxFpga.EMCTDEMIAvgDetectorUpsamplerRate.Apply(force);

              // Set EMIAvg Detector Down Sample Rate
              m_RxFpga.EMCTDEMIAvgDetectorDownsamplerRate.EMIAvgDetectorDownsamplerRate = setup.EMC.EMIAvgDetectorDownSampleRate - 1;
              m_RxFpga.EMCTDEMIAvgDetectorDownsamplerRate.Apply(force);

              // Set EMIAvg Dwell Time
              m_RxFpga.EMCTDEMIAvgDwellTime.EMIAvgDwellTime = setup.EMC.EMIAvgDetectorDecimationRate - 1;
              m_RxFpga.EMCTDEMIAvgDwellTime.Apply(force);

              // Set EMIAvg ScaleFactor
              m_RxFpga.EMCTDEMIAvgScaleFactor.EMIAvgScaleFactor = setup.EMC.EMIAvgAveragerScaleFactor;
              m_RxFpga.EMCTDEMIAvgScaleFactor.Apply(force);

              // Set EMIAvg Forward Coefficients
              m_RxFpga.EMCTDAveragingFilterForwardCoefficient.AveragingFilterForwardCoefficient = setup.EMC.EMIAvgForwardCoefficient;
              m_RxFpga.EMCTDAveragingFilterForwardCoefficient.Apply(force);

              // Set EMIAvg Reverse Coefficients
              m_RxFpga.EMCTDAveragingFilterReverseCoefficient.AveragingFilterReverseCoefficient = setup.EMC.EMIAvgReverseCoefficient;
              m_RxFpga.EMCTDAveragingFilterReverseCoefficient.Apply(force);

              // Set RMSAvg Detector Up Sample Rate
              m_RxFpga.EMCTDRMSAvgDetectorUpsamplerRate.RMSAvgDetectorUpsamplerRate = setup.EMC.DetectorUpSampleRate - 1;
              m_RxFpga.EMCTDRMSAvgDetectorUpsamplerRate.Apply(force);

              // Set RMSAvg Detector Down Sample Rate
              m_RxFpga.EMCTDRMSAvgDetectorDownsamplerRate.RMSAvgDetectorDownsamplerRate = setup.EMC.DetectorDownSampleRate - 1;
              m_RxFpga.EMCTDRMSAvgDetectorDownsamplerRate.Apply(force);

              // Set RMSAvg Dwell Time
              m_RxFpga.EMCTDRMSAvgDwellTime.RMSAvgDwellTime = setup.EMC.DetectorDecimationRate - 1;
              m_RxFpga.EMCTDRMSAvgDwellTime.Apply(force);

              // Set RMSAvg Meter K0, K1 and K2 Coefficients
              m_RxFpga.EMCTDRMSAvgMeterK0Coefficient.RMSAvgMeterK0Coefficient = (float)setup.EMC.RMSAvgMeterK0;
              m_RxFpga.EMCTDRMSAvgMeterK0Coefficient.Apply(force);
              m_RxFpga.EMCTDRMSAvgMeterK1Coefficient.RMSAvgMeterK1Coefficient = (float)setup.EMC.RMSAvgMeterK1;
              m_RxFpga.EMCTDRMSAvgMeterK1Coefficient.Apply(force);
              m_RxFpga.EMCTDRMSAvgMeterK2Coefficient.RMSAvgMeterK2Coefficient = (float)setup.EMC.RMSAvgMeterK2;
              m_RxFpga.EMCTDRMSAvgMeterK2Coefficient.Apply(force);

              // Set Sliding Averager Bypass
              m_RxFpga.EMCTDSlidingAveragerBypass.SlidingAveragerBypass = setup.EMC.SlidingAveragerBypass;
              m_RxFpga.EMCTDSlidingAveragerBypass.Apply(true);

              // Set RMSAvg ScaleFactor
              m_RxFpga.EMCTDRMSAvgScaleFactor.RMSAvgScaleFactor = setup.EMC.AveragerScaleFactor;
              m_RxFpga.EMCTDRMSAvgScaleFactor.Apply(force);

              // Set Standard Detector Up Sample Rate
              m_RxFpga.EMCTDStandardDetectorUpsamplerRate.StandardDetectorUpsamplerRate = setup.EMC.StandardDetectorUpSampleRate - 1;
              m_RxFpga.EMCTDStandardDetectorUpsamplerRate.Apply(force);

              // Set Standard Detector Down Sample Rate
              m_RxFpga.EMCTDStandardDetectorDownsamplerRate.StandardDetectorDownsamplerRate = setup.EMC.StandardDetectorDownSampleRate - 1;
              m_RxFpga.EMCTDStandardDetectorDownsamplerRate.Apply(force);

              // Set Standard Detector Dwell Time
              m_RxFpga.EMCTDStandardDetectorDwellTime.StandardDetectorDwellTime = setup.EMC.StandardDetectorDecimationRate - 1;
              m_RxFpga.EMCTDStandardDetectorDwellTime.Apply(force);

              // Set Averager Delay
              m_RxFpga.EMCTDAveragerDelay.AveragerDelay = setup.EMC.AveragerDelay;
              m_RxFpga.EMCTDAveragerDelay.Apply(force);

              // Set Detector0 Select
              m_RxFpga.EMCTDDetector0Select.Detector0Select = (int)setup.EMC.GetDetectorMode(0);
              m_RxFpga.EMCTDDetector0Select.Apply(force);

              // Set Detector1 Select
              m_RxFpga.EMCTDDetector1Select.Detector1Select = (int)setup.EMC.GetDetectorMode(1);
              m_RxFpga.EMCTDDetector1Select.Apply(force);

              // Set Detector2 Select
              m_RxFpga.EMCTDDetector2Select.Detector2Select = (int)setup.EMC.GetDetectorMode(2);
              m_RxFpga.EMCTDDetector2Select.Apply(force);

              // Set Detector3 Select
              m_RxFpga.EMCTDDetector3Select.Detector3Select = (int)setup.EMC.GetDetectorMode(3);
              m_RxFpga.EMCTDDetector3Select.Apply(force);

              // Set NumOfCaptureBlock
              m_RxFpga.EMCTDNumOfCaptureBlock.NumOfBlock = setup.EMC.NumberOfCaptureBlock;
              m_RxFpga.EMCTDNumOfCaptureBlock.Apply(force);

              // Set Detector Delay Control
              int bitShiftDueToMaxHoldFFT = 0;
              if (setup.EMC.ActiveMeasurement == EMC.MeasurementType.MonitorSpectrum)
              {
                // In MonitorSpectrum, the detector delay also covers FastCapSizeLog (11) bits of
                // max-hold FFT growth.
                bitShiftDueToMaxHoldFFT = FastCapSizeLog;
              }
              m_RxFpga.EMCTDDetectorDelayControl.DetectorDelayControl = setup.EMC.DetectorDelay + bitShiftDueToMaxHoldFFT;
              m_RxFpga.EMCTDDetectorDelayControl.Apply(force);

              // Resume EMC STFFT Engine and Restart
              EMCResumeSTFFTEngine(setup.EMC, force);

              // Set OutputFIFOMode if the block index is not zero
              if (setup.EMC.ActiveMeasurement == EMC.MeasurementType.MonitorSpectrum)
              {
                m_RxFpga.EMCTDOutputFIFOMode.OutputFIFOCaptureMode = (int)EMC.FIFOCaptureModes.Sequential;
                m_RxFpga.EMCTDOutputFIFOMode.OutputFIFOReadMode = (int)EMC.FIFOReadModes.ReadWithHold;
                m_RxFpga.EMCTDOutputFIFOMode.Apply(force);


                m_RxFpga.EMCTDMaxHoldBinSelect.MaxHoldBinSelect = setup.EMC.MeterBinSwappedIndex;
                m_RxFpga.EMCTDMaxHoldBinSelect.Apply(force);

                // The max-hold circuits are reset by a 1-then-0 pulse.
                m_RxFpga.EMCTDSoftwareReset.ResetMaxHoldCircuits = 1;
                m_RxFpga.EMCTDSoftwareReset.Apply(force);

                m_RxFpga.EMCTDSoftwareReset.ResetMaxHoldCircuits = 0;
                m_RxFpga.EMCTDSoftwareReset.Apply(force);
              }
              else if (setup.EMC.ActiveMeasurement == EMC.MeasurementType.StripChart)
              {
                m_RxFpga.EMCTDOutputFIFOMode.OutputFIFOCaptureMode = (int)EMC.FIFOCaptureModes.Sequential;
                m_RxFpga.EMCTDOutputFIFOMode.OutputFIFOReadMode = (int)EMC.FIFOReadModes.ReadAndFlow;
                m_RxFpga.EMCTDOutputFIFOMode.Apply(force);
              }
              else
              {
                m_RxFpga.EMCTDOutputFIFOMode.OutputFIFOCaptureMode = (int)EMC.FIFOCaptureModes.Bitmapped;
                m_RxFpga.EMCTDOutputFIFOMode.OutputFIFOReadMode = (int)EMC.FIFOReadModes.ReadAndFlow;
                m_RxFpga.EMCTDOutputFIFOMode.Apply(force);
              }
            }
            else if (setup.EMC.ActiveMeasurement == EMC.MeasurementType.TimeDomain)
            {
              // TimeDomain outside the reprogram path is restarted without reloading any EMC
              // registers.
              EMCPauseSTFFTEngine(setup.EMC, true, 1);
              setup.EMC.EMCCurrentState = EMC.EMCState.Stop;
              EMCResumeSTFFTEngine(setup.EMC, true);
            }
            else if (setup.EMC.ActiveMeasurement == EMC.MeasurementType.FastPower)
            {
              // FastPower is paused first only if the engine is not already stopped. It is always
              // resumed.
              if (setup.EMC.EMCCurrentState != EMC.EMCState.Stop)
              {
                EMCPauseSTFFTEngine(setup.EMC, true, 1);
                setup.EMC.EMCCurrentState = EMC.EMCState.Stop;
              }
              EMCResumeSTFFTEngine(setup.EMC, true);
            }
            else if (setup.EMC.Paused && setup.EMC.ActiveMeasurement == EMC.MeasurementType.MonitorSpectrum)
            {
              setup.EMC.EMCCurrentState = EMC.EMCState.Pause;
              EMCResumeSTFFTEngine(setup.EMC, false);
            }
          }
          else
          {
            // No active EMC measurement leaves the engine paused.
            EMCPauseSTFFTEngine(setup.EMC, force, 1);
          }
        }

        // These dirty flags are cleared only after every register write above has succeeded. If
        // anything throws earlier, the flags stay set, and the next Apply retries the same work.
        setup.APD.m_NeedApply = false;
        setup.RTSA.m_NeedApply = false;
        setup.EMC.m_NeedApply = false;
        // Without EMC hardware, a pending window load would never be consumed, so the flag is
        // dropped here.
        if (!setup.EMC.Available)
        {
          setup.EMC.FftWindow.NeedsApply = false;
        }
        setup.SegmentedCapture.m_NeedApply = false;
        channels[0].m_NeedApply = 0;
        channels[0].InputFilter.m_NeedApply = false;
        channels[0].ChannelFilter.m_NeedApply = false;
        channels[1].m_NeedApply = 0;
        channels[1].InputFilter.m_NeedApply = false;
        channels[1].ChannelFilter.m_NeedApply = false;
        if (m_feldsparCal != null)
        {
          m_feldsparCal.NeedApply = CalApplyMask.None;
        }
        m_NeedApply = 0;

        // The applied copy is what GetData, StartDataOutput, TimeShift, TriggerArm and the
        // trigger-adjustment readers use. It must reflect exactly what was written to hardware.
        Copy((ReceiverSettings)setup, (ReceiverSettings)m_appliedSettings);
      }
      finally
      {
        port.Mutex.ReleaseMutex();
      }
    }

    /// <summary>
    /// clearMarks is Apply's muxStall. Any active RTSA measurement forces the stall and counts one
    /// more DRAM capture channel.
    /// </summary>
    private void ApplyRTSASettings(ReceiverSettings setup, RxFpga.MeasRegisters meas, ref bool clearMarks, ref int numDramCaptureChannels, ref bool sequential)
    {
      if (setup.RTSA.ActiveMeasurements != 0)
      {
        if (setup.RTSA.WaitForCapTransferDoneAvailable)
        {
          m_RxFpga.FFTControl.FFTWaitForCapTransferDone = 1;
        }
        if (m_hwType == HardwareType.Wbdif)
        {
          // The command value written differs by hardware type. Both the active and the inactive
          // paths write it.
          m_RxFpga.Command.Write(ActivePort, (int)FastCapSize);
        }
        else
        {
          m_RxFpga.Command.Write(ActivePort, 0x200000);
        }
        clearMarks = true;
        m_RxFpga.FFTControl.FFTModeEnable = 0;
        m_RxFpga.FFTControl.Enabled = true;
        m_RxFpga.PVTControl.TraceEnable = 0;
        m_RxFpga.PVTControl.TriggerEnable = 0;
        m_RxFpga.PVTControl.Enabled = false;
        if (setup.RTSA.AutoSwapping)
        {
          m_RxFpga.FFTControl.FFTAutoBufferSwapping = 1;
        }
        else
        {
          m_RxFpga.FFTControl.FFTAutoBufferSwapping = 0;
        }
        m_RxFpga.FFTDisplayMultiplier.Value = setup.RTSA.DisplayMultiplier;
        m_RxFpga.FFTDisplayOffset.Value = setup.RTSA.DisplayOffset;
        meas.HistBitsI = setup.RTSA.FrequencyBins;
        meas.HistBitsQ = setup.RTSA.AmplitudeBins;
        meas.HistPosI = (int)Feldspar.HistogramIndexStart.Start;
        meas.HistPosQ = (int)Feldspar.HistogramAmplitudeStart.Start;
        meas.HistInc = (int)Feldspar.HistogramIndexStep.Step;
        if ((setup.RTSA.ActiveMeasurements & RTSA.MeasurementType.Persistence) != 0)
        {
          meas.HistEnable = 1;
        }
        else
        {
          meas.HistEnable = 0;
        }
        if ((setup.RTSA.ActiveMeasurements & RTSA.MeasurementType.IQPairs) == 0)		// no capture memory in use
        {
          meas.Continuous = 1;
          meas.Accumulate = 1;
          meas.HistBitsCnt = 0;
        }
        m_RxFpga.FFTWindowCompensation.WindowCompensation = setup.RTSA.WindowScale;
        m_RxFpga.FFTControl.FFTWindowShiftFactor = setup.RTSA.WindowShiftFactor + setup.RTSA.GainShiftFactor;
        m_RxFpga.FFTWindowData.Taps = setup.RTSA.WindowTaps;
        m_RxFpga.FFTTriggerSliceCount.NumPostTriggerSlices = setup.RTSA.PostTriggerSlices;
        m_RxFpga.FFTTriggerSliceCount.NumPreTriggerSlices = 0;
        if (setup.Channels[0].TriggerFMTCondition == ReceiverChannel.TriggerConditionsForFMT.Off)
        {
          // Without an FMT condition, trigger delay slices apply only with auto swapping. A
          // negative delay becomes pre-trigger slices with no post-delay.
          if ((setup.RTSA.TriggerDelaySlices != 0) && (setup.RTSA.AutoSwapping))
          {
            if (setup.RTSA.TriggerDelaySlices > 0)
            {
              if (setup.RTSA.AlignPvTSpectrogramTrigger)
              {
                // Aligning the PvT and spectrogram triggers adds 2 slices to a positive delay.
                m_RxFpga.FFTTriggerDelay.NumSlices = (setup.RTSA.TriggerDelaySlices + 2);
              }
              else
              {
                m_RxFpga.FFTTriggerDelay.NumSlices = setup.RTSA.TriggerDelaySlices;
              }
            }
            else
            {
              m_RxFpga.FFTTriggerDelay.NumSlices = 0;
              m_RxFpga.FFTTriggerSliceCount.NumPreTriggerSlices = Math.Abs(setup.RTSA.TriggerDelaySlices);
            }
          }
          else
          {
            m_RxFpga.FFTTriggerDelay.NumSlices = 0;
          }
        }
        else
        {
          if (!setup.RTSA.AutoSwapping)
          {
            m_RxFpga.FFTTriggerDelay.NumSlices = 0;
          }
          else
          {
            if (setup.RTSA.TriggerDelaySlices >= 0)
            {
              m_RxFpga.FFTTriggerDelay.NumSlices = setup.RTSA.TriggerDelaySlices;
              m_RxFpga.FFTTriggerSliceCount.NumPreTriggerSlices = 0;
            }
            else
            {
              m_RxFpga.FFTTriggerDelay.NumSlices = 0;
              m_RxFpga.FFTTriggerSliceCount.NumPreTriggerSlices = Math.Abs(setup.RTSA.TriggerDelaySlices);
            }
          }
        }
        if (setup.RTSA.LinearMode)
        {
          m_RxFpga.FFTControl.FFTLogMode = 0;
        }
        else
        {
          m_RxFpga.FFTControl.FFTLogMode = 1;
        }
        {
          // The linear scale register holds the product truncated toward negative infinity.
          m_RxFpga.FFTWindowLinearScaleFactor.Value = (int)(System.Math.Floor(((double)setup.RTSA.LinearMultiplier) * setup.RTSA.WindowLinearScale));
          if (setup.RTSA.OverlapEnabled)
          {
            m_RxFpga.FFTControl.FFTOverlapEnable = 1;
          }
          else
          {
            m_RxFpga.FFTControl.FFTOverlapEnable = 0;
          }
          // Overlap points and the FFTs-per-update count are written minus one.
          m_RxFpga.FFTControl.FFTOverlapNumber = setup.RTSA.OverlapPoints - 1;
          if (m_RxFpga.HaveCapability(RxFpga.Capability.RTSAAutoBufferSwap))
          {
            m_RxFpga.FFTNumFFTRequested.Value = setup.RTSA.NumFFTsPerUpdate - 1;
          }
        }
        if ((setup.RTSA.ActiveMeasurements & RTSA.MeasurementType.Spectrum) != 0)
        {
          m_RxFpga.FFTControl.TraceEnabled = true;
          m_RxFpga.FFTControl.FFTTraceMemEnable = 0;
          m_RxFpga.FFTControl.FFTTraceDetectorMode = (RxFpga.FFTControlRegister.DetectorType)setup.RTSA.DetectorMode;
          if (setup.RTSA.DetectorMode == RTSA.DetectorModeType.Average)
          {
            // Averaging more than 2^28 FFTs would overflow the sum, so the input is pre-shifted by
            // the excess bits. Example: 2^29 FFTs gives preshift 1, and 2^28 gives 0.
            int tempMaxShiftFFTs = (1 << 28);
            if (setup.RTSA.NumFFTsPerUpdate >= tempMaxShiftFFTs)
            {
              m_RxFpga.FFTControl.FFTTracePreshiftFactor = (int)Math.Ceiling(Math.Log((double)setup.RTSA.NumFFTsPerUpdate, 2.0)) - 28;
            }
            else
            {
              m_RxFpga.FFTControl.FFTTracePreshiftFactor = 0;
            }
          }
          else
          {
            m_RxFpga.FFTControl.FFTTracePreshiftFactor = 0;
          }
        }
        else
        {
          m_RxFpga.FFTControl.TraceEnabled = false;
          m_RxFpga.FFTControl.FFTTraceMemEnable = 0;
        }
        if (setup.RTSA.FFTBlockingEnabled)
        {
          m_RxFpga.FFTBlocking.FFTBlockingWidth = 0x03;
          m_RxFpga.FFTBlocking.FFTBlockingPeriod = 0x07;
          m_RxFpga.FFTBlocking.FFTBlockingEnable = 1;
        }
        else
        {
          m_RxFpga.FFTBlocking.FFTBlockingEnable = 0;
        }
        if ((setup.RTSA.ActiveMeasurements & RTSA.MeasurementType.PowerVersusTime) != 0)
        {
          m_RxFpga.PVTControl.SamplesPerBin = setup.RTSA.PvTSamplesPerBin - 1;
          m_RxFpga.PVTControl.TraceDetectorMode = (RxFpga.PVTControlRegister.DetectorType)setup.RTSA.PvtDetectorMode;
          if (setup.RTSA.PvtDetectorMode == RTSA.DetectorModeType.Average)
          {
            // Preshift is ceil(log2(samples per bin)) clamped to 0..15. Example: 100 samples gives
            // 7.
            int preShiftFactor = (int)Math.Ceiling(Math.Log((double)setup.RTSA.PvTSamplesPerBin) / Math.Log(2.0));
            if (preShiftFactor < 0)
            {
              preShiftFactor = 0;
            }
            if (preShiftFactor > 15)
            {
              preShiftFactor = 15;
            }
            m_RxFpga.PVTControl.TracePreShiftFact = preShiftFactor;
          }
          else
          {
            m_RxFpga.PVTControl.TracePreShiftFact = 0;
          }
          if (setup.RTSA.PvTMagnitudeTrigger)
          {
            m_RxFpga.PVTControl.TriggerEnabled = true;
          }
          else
          {
            m_RxFpga.PVTControl.TriggerEnabled = false;
          }
          m_RxFpga.PVTControl.TraceEnable = 0;
          m_RxFpga.PVTControl.Enabled = true;
        }
        else
        {
          m_RxFpga.PVTControl.TriggerEnabled = false;
          m_RxFpga.PVTControl.Enabled = false;
          m_RxFpga.PVTControl.TriggerEnable = 0;
        }

        // Every active RTSA measurement uses sequential FIFO capture and one more DRAM channel.
        sequential = true;
        numDramCaptureChannels++;
      }
      else
      {
        // With RTSA available but nothing active, the FFT and PvT engines are shut down and auto
        // swapping is cleared.
        if (setup.RTSA.Available)
        {
          if (setup.RTSA.WaitForCapTransferDoneAvailable)
          {
            m_RxFpga.FFTControl.FFTWaitForCapTransferDone = 0;
          }
          if (m_hwType == HardwareType.Wbdif)
          {
            m_RxFpga.Command.Write(ActivePort, (int)FastCapSize);
          }
          else
          {
            m_RxFpga.Command.Write(ActivePort, 0x200000);
          }
          m_RxFpga.FFTControl.FFTAutoBufferSwapping = 0;
          m_RxFpga.FFTControl.FFTModeEnable = 0;
          m_RxFpga.FFTControl.Enabled = false;
          m_RxFpga.FFTControl.TraceEnabled = false;
          m_RxFpga.PVTControl.Enabled = false;
          m_RxFpga.FFTControl.FFTTraceMemEnable = 0;
        }
      }
    }

    private void ApplyFMTSettings(ReceiverSettings setup, ReceiverChannel chan)
    {
      if (chan.TriggerFMTCondition != ReceiverChannel.TriggerConditionsForFMT.Off)
      {
        m_RxFpga.FMTMaskData.DisplayedFrequencyBins = chan.DisplayedFrequencyBins;
        m_RxFpga.FMTControl.Enabled = false;
        m_RxFpga.FMTControl.TriggerEnable = 0;
        // Pulsing AddressReset with forced applies rewinds the mask memory before new mask values
        // are loaded.
        m_RxFpga.FMTControl.AddressReset = 1;
        m_RxFpga.FMTControl.Apply(true);
        m_RxFpga.FMTControl.AddressReset = 0;
        m_RxFpga.FMTControl.Apply(true);
        m_RxFpga.FMTMaskData.UpperMaskValues = chan.TrigFMTUpperMaskValues;
        m_RxFpga.FMTMaskData.LowerMaskValues = chan.TrigFMTLowerMaskValues;
        // The mask data is written to hardware only when the set of active RTSA measurements
        // changed.
        m_RxFpga.FMTMaskData.Apply(setup.RTSA.m_ActiveMeasurementsChange);
        switch (chan.TriggerFMTCondition)
        {
          case ReceiverChannel.TriggerConditionsForFMT.Inside:
            m_RxFpga.FMTControl.TriggerCondition = 0;
            m_RxFpga.FMTControl.GateEnable = 1;
            break;
          case ReceiverChannel.TriggerConditionsForFMT.Outside:
            m_RxFpga.FMTControl.TriggerCondition = 1;
            m_RxFpga.FMTControl.GateEnable = 1;
            break;
          case ReceiverChannel.TriggerConditionsForFMT.Entering:
            m_RxFpga.FMTControl.TriggerCondition = 2;
            m_RxFpga.FMTControl.GateEnable = 0;
            break;
          case ReceiverChannel.TriggerConditionsForFMT.Exiting:
            m_RxFpga.FMTControl.TriggerCondition = 3;
            m_RxFpga.FMTControl.GateEnable = 0;
            break;
          case ReceiverChannel.TriggerConditionsForFMT.EnterExit:
            m_RxFpga.FMTControl.TriggerCondition = 4;
            m_RxFpga.FMTControl.GateEnable = 0;
            break;
          case ReceiverChannel.TriggerConditionsForFMT.ExitEnter:
            m_RxFpga.FMTControl.TriggerCondition = 5;
            m_RxFpga.FMTControl.GateEnable = 0;
            break;
        }
        m_RxFpga.FMTControl.MinFFTCount = chan.TrigFMTMinFFTCount;
        m_RxFpga.FMTControl.Enabled = true;
        m_RxFpga.FMTControl.Apply(true);
        // Only card routes 0 to 2 exist. Any other route leaves the trigger outputs untouched.
        if ((chan.TrigFMTCardRoute >= 0) && (chan.TrigFMTCardRoute < 3))
        {
          if (chan.TrigFMTOutputEnabled)
          {
            // Adds the FMT signal to the route, stretched and inverted. Apply writes the outputs
            // later when their NeedApply is set.
            m_TriggerOutput[chan.TrigFMTCardRoute].MaskField.Signal |= (int)RxFpga.TriggerRegister.TriggerRouting.FMT;
            m_TriggerOutput[chan.TrigFMTCardRoute].Stretch = 500;
            m_TriggerOutput[chan.TrigFMTCardRoute].Invert = true;
          }
          else
          {
            // Masking with External keeps only the External bit, which removes FMT and any other
            // signal from this route.
            m_TriggerOutput[chan.TrigFMTCardRoute].MaskField.Signal &= (int)(RxFpga.TriggerRegister.TriggerRouting.External);
            m_TriggerOutput[chan.TrigFMTCardRoute].Invert = false;
          }
        }
      }
      else
      {
        m_RxFpga.FMTMaskData.UpperMaskValues = null;
        m_RxFpga.FMTMaskData.LowerMaskValues = null;
        m_RxFpga.FMTMaskData.Apply(setup.RTSA.m_ActiveMeasurementsChange);
        m_RxFpga.FMTControl.Enabled = false;
        m_RxFpga.FMTControl.TriggerEnable = 0;
        m_RxFpga.FMTControl.GateEnable = 0;
        m_RxFpga.FMTControl.FMTCrossTriggerEnable = 0;
        m_RxFpga.FMTControl.Apply(true);
        if ((chan.TrigFMTCardRoute >= 0) && (chan.TrigFMTCardRoute < 3))
        {
          m_TriggerOutput[chan.TrigFMTCardRoute].MaskField.Signal &= (int)(RxFpga.TriggerRegister.TriggerRouting.External);
        }
      }
    }

    private void ApplySegmentedCaptureSettings(ReceiverSettings settings, RxFpga.MeasRegisters meas)
    {
      if (settings.SegmentedCapture.Available)
      {
        if (settings.SegmentedCapture.Enabled)
        {
          m_RxFpga.SegmentedCaptureControl.Enabled = true;
          m_RxFpga.SegmentedCaptureControl.CaptureTagEnable = RxFpga.SegmentedCaptureControlRegister.CaptureTags.TriggerAssert | RxFpga.SegmentedCaptureControlRegister.CaptureTags.TriggerDeassert | RxFpga.SegmentedCaptureControlRegister.CaptureTags.SampleCount | RxFpga.SegmentedCaptureControlRegister.CaptureTags.Magnitude | RxFpga.SegmentedCaptureControlRegister.CaptureTags.TagFlushEnable;
          // A count of 0 selects continuous segmented capture.
          if (settings.SegmentedCapture.Count == 0)
          {
            m_RxFpga.SegmentedCaptureControl.ContinuousMode = 1;
          }
          else
          {
            m_RxFpga.SegmentedCaptureControl.ContinuousMode = 0;
          }
          m_RxFpga.SegmentedCaptureControl.Trigger = settings.SegmentedCapture.TriggerSource;
          if (settings.SegmentedCapture.FastRearm)
          {
            m_RxFpga.SegmentedCaptureControl.CompleteSegments = 0;
          }
          else
          {
            m_RxFpga.SegmentedCaptureControl.CompleteSegments = 1;
          }
          if (settings.SegmentedCapture.FixedSegmentSize)
          {
            m_RxFpga.SegmentedCaptureControl.FixedSegmentSize = 1;
          }
          else
          {
            m_RxFpga.SegmentedCaptureControl.FixedSegmentSize = 0;
          }
          m_RxFpga.SegmentedCaptureCount.Size = settings.SegmentedCapture.Count;
          // The pre-trigger and segment size registers hold the value minus one. The post-trigger
          // size is written as is.
          m_RxFpga.SegmentedCapturePreTrigger.Size = settings.SegmentedCapture.PreTrigger - 1;
          m_RxFpga.SegmentedCapturePostTrigger.Size = settings.SegmentedCapture.PostTrigger;
          // Because the first operation the DSP does to each capture RAM is the interleaving function, the
          // memory size must be an even number; the end address is 0x1FFFFFF0.
          m_RxFpga.SegmentedCaptureEndAddress.Address = 0x1FFFFFF0;
          m_RxFpga.SegmentedCaptureSegmentSize.Length = (settings.SegmentedCapture.SegmentSize - 1);
          // Segmented capture owns block filling. BlockFillInfinite set here makes Apply skip its
          // own BlockFill calculation.
          meas.Continuous = 0;
          meas.BlockFill = 1;
          meas.BlockFillInfinite = 1;
          // When RTSA is present, its FFT, PvT, FMT and pre-trigger machinery is forced into a
          // plain sample-detector state during segmented capture.
          if (RTSA.Available)
          {
            m_RxFpga.FFTControl.FFTModeEnable = 0;
            m_RxFpga.FFTControl.Enabled = true;
            m_RxFpga.FFTControl.FFTHistogramMemoryNumber = 0;
            m_RxFpga.FFTControl.FFTDiagMode = 0;
            m_RxFpga.FFTControl.FFTTraceDetectorMode = RxFpga.FFTControlRegister.DetectorType.Sample;
            m_RxFpga.FFTControl.FFTTraceMemEnable = 0;
            m_RxFpga.FFTControl.FFTAutoBufferSwapping = 0;
            m_RxFpga.PVTControl.TraceEnable = 0;
            m_RxFpga.PVTControl.Enabled = false;
            m_RxFpga.FFTTriggerSliceCount.NumPreTriggerSlices = 0;
            m_RxFpga.FMTControl.Enabled = false;
            m_RxFpga.PVTControl.TriggerEnabled = false;
          }
        }
        else
        {
          m_RxFpga.SegmentedCaptureControl.Enabled = false;
          // Clearing BlockFillInfinite lets Apply compute BlockFill again.
          meas.BlockFillInfinite = 0;
        }
      }
    }

    /// <summary>
    /// Arm the Feldspar channels for sync capture
    /// </summary>
    public void ArmFeldsparChannelSynchronization()
    {                       // only component of arming that is not done by the TriggerArm command
      m_Feldspar.Trigger(ActivePort, Feldspar.TriggerRegister.ResetDecimator);
    }
    /// <summary>
    /// Writes a complex column vector in MAT-file level 5 layout. variableName must pad to 8 bytes,
    /// i.e. at most 8 characters, for the fixed +64 in numBytes to match.
    /// </summary>
    private void WriteAsMatlab(Complex[] filter, string filename, string variableName)
    {
      BinaryWriter writer;
      int numBytes;
      writer = new BinaryWriter(new FileStream(filename, FileMode.Create));

      // spit out the top few bits of a Matlab preamble
      int writtenNum = filter.Length;
      System.DateTime localTime = System.DateTime.Now;
      string fileTitle = localTime.ToString("ddd MMM dd HH':'mm':'ss yyyy");
      fileTitle = "MATLAB 5.0 MAT-file, Platform: PCWIN, Created on: " + fileTitle;
      // The text header is padded to 124 bytes. A title longer than that would make the padding
      // length negative and throw.
      string space = new string(' ', 124 - fileTitle.Length);
      fileTitle = fileTitle + space;
      char[] fileTitleData = new char[124];
      fileTitleData = fileTitle.ToCharArray(0, 124);
      writer.Write(fileTitleData, 0, 124);
      // Version 0x0100 followed by the "IM" endian marker completes the 128-byte header. The chars
      // are ASCII, so each is written as one byte.
      writer.Write((short)0x100);
      writer.Write('I');
      writer.Write('M');

      writer.Write((int)14);                            // Matlab v5 signifier
      // Array flags (16) + dimensions (16) + name tag and padded name (16) + real and imaginary
      // tags (16) = 64 bytes, plus 8 bytes per real and imaginary value.
      numBytes = 2 * writtenNum * 8 + 64;
      writer.Write((int)numBytes);                      // must be complete number of bytes for data after next long
      writer.Write((int)6);                             // double matrix
      writer.Write((int)8);                             // size in bytes of next long
      // Class 6 (double) with the complex flag 0x0800.
      writer.Write((int)0x0806);                        // declare it as complex and 2-D
      writer.Write((int)0);
      writer.Write((int)5);                             // 8-byte "signed" i.e. twos-comp value
      writer.Write((int)8);                             // size of it                            
      writer.Write((int)1);
      writer.Write(writtenNum);
      writer.Write((int)1);
      writer.Write(variableName.Length);
      // The name is padded to a multiple of 8 with NULs. Example: 5 characters pad to 8, 9 pad to
      // 16.
      int paddedVarLength = (variableName.Length + 7) & ~7;
      char[] name = (variableName + new string(' ', paddedVarLength - variableName.Length)).ToCharArray();
      for (int n = variableName.Length; n < paddedVarLength; n++)
        name[n] = '\0';
      writer.Write(name, 0, name.Length);

      writer.Write((int)9);                             // data follows are real 8-byte doubles
      writer.Write(writtenNum * 8);

      double value;
      for (int n = 0; n < writtenNum; n++)
      {
        value = filter[n].re;
        writer.Write(value);
      }

      // real part complete, now output the imaginary part.
      writer.Write((int)9);                             // data follows are real 8-byte doubles
      writer.Write(writtenNum * 8);
      for (int n = 0; n < writtenNum; n++)
      {
        value = filter[n].im;
        writer.Write(value);
      }
      writer.Flush();
      writer.Close();
    }
    private void SetMultiCap(int chanIdx, ReceiverChannel chan, RxFpga.MeasRegisters meas, int triggerDelay, bool sequential, int numDramCaptureChannels, bool multiCaptureMode, CaptureMemorySegment segment)
    {
      // A negative leftover trigger delay becomes a negative read address, wrapped by the 30-bit
      // mask below.
      int rdAddr = Math.Min(triggerDelay / chan.Pack, 0);
      RxFpga.MultiCapReadRegisters mcRd;
      RxFpga.MultiCapWriteRegisters mcWr;
      if (chanIdx == 0)
      {
        mcRd = m_RxFpga.MultiCap0Read;
        mcWr = m_RxFpga.MultiCap0Write;
      }
      else
      {
        mcRd = m_RxFpga.MultiCap1Read;
        mcWr = m_RxFpga.MultiCap1Write;
      }

      mcWr.Packing = (chan.m_DataType == ReceiverChannel.DataTypes.MagnitudeSquared) ? 1 : 0;
      if (meas.HistEnable == 0)
      {
        mcWr.Mode = chan.m_FifoMode ? 1 : 0;
        mcRd.ClearOnRead = 0;
        mcWr.OrMask = meas.Accumulate;
      }
      else
      {
        mcWr.Mode = sequential ? (int)RxFpga.CaptureBaseRegisters.CaptureModes.Fifo1024 : (int)RxFpga.CaptureBaseRegisters.CaptureModes.Fifo;
        mcRd.ClearOnRead = 1;
        mcWr.OrMask = 0;
      }
      // Multi-capture mode takes its write region and tag region from the caller's memory segment.
      // Otherwise the DRAM is partitioned by channel count.
      if (multiCaptureMode)
      {
        int wrMask = segment.LogSize;
        mcRd.MultiCapture = 1;
        mcRd.Offset = 0;
        mcRd.AutoStart = 0;
        mcWr.WrMask = wrMask;
        mcWr.TagWrMask = segment.TagLogSize;
        mcWr.WrAddr = (int)(segment.Address);
        mcWr.TagAddr = (int)(segment.TagAddress);
      }
      else
      {
        // Example: 2048 MB with 1 channel gives 29 - 1 - 1 + 1 = 28. 4096 MB with 2 channels gives
        // 28. 8192 MB with 1 channel gives 30.
        int wrMask = 29 + Math.Sign(m_memorySizeMBytes - 4 * 1024) - numDramCaptureChannels + 1;
        int addrMask = ((1 << 30) - 1);
        mcRd.RdLen = chan.m_AppliedCaptureSize - 1;
        // Keeps the low 30 bits. Example: -5 becomes 0x3FFFFFFB.
        mcRd.RdAddr = rdAddr & addrMask;
        mcRd.AutoStart = (chan.m_AutoDataOutput) ? 1 : 0;
        mcRd.Offset = 1;
        mcRd.MultiCapture = 0;
        mcRd.RdMask = wrMask;
        mcWr.WrMask = wrMask;
        // Channel 0 always starts at 0. Channel 1 starts at m_memorySizeMBytes * 65536 when two
        // DRAM channels are used, and at 0 when it is the only one.
        mcWr.WrAddr = chanIdx * (numDramCaptureChannels - 1) * m_memorySizeMBytes * 1024 * 64;
      }
      chan.m_captureOffset = rdAddr;
      chan.m_captureBlockIndex = chanIdx;
    }
    private void InputSwitchSetup(ReceiverSettings setup, out int connection, out int aOut, out int bOut)
    {
      ReceiverChannel[] channels = setup.Channels;
      // Each selection indexes a 3-int row: channel 0 selects within a block of 4 rows and channel
      // 1 selects the block. Example: channel 0 = 2, channel 1 = 1 gives offset 12 + 6 = 18, the
      // seventh row. Selections above 3 would run past the 48-entry table.
      int stateOffset = (int)channels[1].InputDataSelect * 12 + (int)channels[0].InputDataSelect * 3;
      connection = cm_InputSwitchMatrix[stateOffset];
      aOut = cm_InputSwitchMatrix[stateOffset + 1];
      bOut = cm_InputSwitchMatrix[stateOffset + 2];
    }
    /// <summary>
    /// 16 rows of (connection, A output, B output), indexed by channel 1 selection * 4 + channel 0
    /// selection.
    /// </summary>
    private static readonly int[] cm_InputSwitchMatrix =
    {       // connection, A output and B output for each combination of channel input selections
      0, 0, 4,
      0, 1, 4,
      1, 1, 4,
      0, 0, 4,
      1, 0, 2,
      2, 0, 1,
      1, 1, 2,
      0, 0, 1,
      0, 0, 2,
      0, 1, 2,
      3, 1, 1,
      0, 0, 2,
      0, 0, 1,
      0, 1, 1,
      0, 0, 1,
      0, 0, 1
    };

    /// <summary>
    /// Static, so the tap count is shared by every Receiver in the process.
    /// </summary>
    private static int m_FeldsparTapCount = 1024;

    /// <summary>
    /// Gets or sets filter tap count value. Valid tap values are 1024, 512, 256, 128.
    /// </summary>
    public static int FeldsparTapCount
    {
      get { return m_FeldsparTapCount; }
      set { m_FeldsparTapCount = value; }
    }
    /// <summary>
    /// Builds the 1024-tap input correction filter in the frequency domain over 2048 bins, then
    /// loads the integer taps for both Feldspar inputs. delay is the estimated output delay in
    /// input samples.
    /// </summary>
    private void SetCalFilter(Filter filt, int connection, double lower, double upper, bool autoScale, out int delay)
    {
      // we must compute taps, approximate output delay difference between Filter output and chip input,
      //   and apply output adjustment. (The output adjustment is only needed when the
      //   correction filter and the canned filter are overly different in delay.)
      const int tapCount = 1024;
      int length = 2 * tapCount;
      bool saturateA, saturateB;
      Complex[] complexResp = new Complex[length];
      Complex[] complexRespInv = new Complex[length];
      if (m_feldsparCal != null)
      {
        m_feldsparCal.GetFilterCoefficients(complexResp, complexRespInv, out delay, tapCount, (CalFilterOutput)connection);
      }
      else
      {
        // Without a Feldspar calibration, the response is flat unity and adds no delay.
        for (int n = 0; n < length; n++)
        {
          complexResp[n].re = 1.0;
          complexRespInv[n].re = 1.0;
        }
        delay = 0;
      }
      // A user input filter multiplies into both responses and adds its delay. Shared is ignored
      // because it is not supported here.
      if (filt.Shape != 0 && filt.Shape != Filter.FilterShapes.Shared)
      {                     // Shared not supported on Input Cal Filter
        // include additional effects of cal filter, if present
        delay = delay + (int)filt.Delay;
        filt.m_OverSample = 1;
        filt.TapCount = tapCount;
        filt.GenerateCoefficients();
        Complex[] resp = new Complex[length];
        filt.GetResponse(resp);
        for (int n = 0; n < length; n++)
        {
          complexResp[n] *= resp[n];
          complexRespInv[n] *= resp[n];
        }
      }
      // Equal edges (both 0) mean no anti-alias shaping.
      if (lower != upper)
      {
        double[] filtShape ={                                 // convolution with two auto cross the same frequency range, with half a bin to each side
      	0.500000000000000000,
        0.423111190565151510,
        0.348921710148026650,
        0.279866680806671670,
        0.217892961307618190,
        0.164307414928430750,
        0.119715628300566330,
        0.084052384355335783,
        0.056689381170477322,
        0.036594192132391060,
        0.022509299178760255,
        0.013121540430174988,
        0.007199251495464349,
        0.003684422489331652,
        0.001737669008252137,
        0.000742424791888858,
        0.000280079333285482,
        0.000089426449683133,
        0.000022287982030006,
        0.000003616180915995 };

        int mask2 = length - 1;
        // Band edges are in cycles per input sample, wrapped to the 2048-bin circle. Example:
        // upper 0.25 gives t1 = 512.
        int t1 = (int)Math.Round((upper) * length) & mask2;
        int t2 = (int)Math.Round((lower) * length) & mask2;
        for (int n = 0; n < length; n++)
        {
          int m1 = (n - t1) & mask2;
          int m2 = (n - t2) & mask2;
          // Bins from lower up to upper, going round the circle, get 1 and the rest 0. The
          // 20-entry table smooths about 20 bins on each side of both edges.
          double scaleFactor = (m1 < m2) ? 0 : 1;
          if (m2 < 20) scaleFactor -= filtShape[m2];
          if (m1 < 20) scaleFactor += filtShape[m1];
          if (m2 > (length - 20)) scaleFactor += filtShape[length - m2];
          if (m1 > (length - 20)) scaleFactor -= filtShape[length - m1];
          complexResp[n] *= scaleFactor;
          complexRespInv[n] *= scaleFactor;
        }
      }

      // Smaller tap counts keep a 256-point window around the impulse-response peak. The delay is
      // corrected by how far that window's centre is from the peak.
      if (m_FeldsparTapCount != 1024)
      {
        Dsp.fft(complexResp, length, -1);
        Dsp.fft(complexRespInv, length, -1);

        int trueDelay = 0;
        double peakMag = double.MinValue;
        for (int n = 0; n < length; n++)
        {
          complexResp[n].re /= length;
          complexResp[n].im /= length;
          if (peakMag < complexResp[n].re * complexResp[n].re + complexResp[n].im * complexResp[n].im)
          {
            peakMag = complexResp[n].re * complexResp[n].re + complexResp[n].im * complexResp[n].im;
            trueDelay = n;
          }
          complexRespInv[n].re /= length;
          complexRespInv[n].im /= length;
        }

        // The window is always 2048 / 8 = 256 points, whichever reduced tap count is set.
        length /= 8;

        Complex[] respArray = new Complex[length];
        Complex[] respArrayInv = new Complex[length];

        int startIndex = 0;
        // The window start is clamped at 0 when the peak lies within 128 points of the start.
        if (trueDelay - length / 2 < 0)
        {
          startIndex = 0;
        }
        else
        {
          startIndex = trueDelay - length / 2;
        }
        Array.Copy(complexResp, startIndex, respArray, 0, length);
        Array.Copy(complexRespInv, startIndex, respArrayInv, 0, length);
        complexResp = new Complex[length];
        complexRespInv = new Complex[length];
        Array.Copy(respArray, complexResp, length);
        Array.Copy(respArrayInv, complexRespInv, length);
        Dsp.fft(complexResp, length, 1);
        Dsp.fft(complexRespInv, length, 1);

        delay = delay - (trueDelay - length / 2);
      }

      int[] taps = new int[2 * length];
      // With auto scaling, the smaller of the two scale factors is used, so neither response
      // saturates when both are loaded.
      if (autoScale)
      {
        double computedScale;
        Feldspar.ComputeCalFilterCoefScaleFactor(complexResp, out saturateA, out computedScale);
        double computeScaleB;
        Feldspar.ComputeCalFilterCoefScaleFactor(complexRespInv, out saturateB, out computeScaleB);
        m_calFilterCoefScaleFactor = Math.Min(computedScale, computeScaleB);
      }
      else
      {
        m_calFilterCoefScaleFactor = 1.0;
      }

      Feldspar.ConvertFilterCoefToInt(complexResp, taps, m_calFilterCoefScaleFactor, out saturateA);
      m_Feldspar.Filter1ACoefficients = taps;

      Feldspar.ConvertFilterCoefToInt(complexRespInv, taps, m_calFilterCoefScaleFactor, out saturateB);
      m_Feldspar.Filter1BCoefficients = taps;

      // Both coefficient sets have already been handed to Feldspar when this throws.
      if (saturateA || saturateB)
      {
        throw new Exception("Input filter coefficients exceed range.");
      }
    }

    /// <summary>
    /// Get the calibration filter scale factor used to scale tap values.
    /// </summary>
    /// <remarks>
    /// The Feldspar filters use fixed point arithmetic, and for maximum dynamic range, tap values are scaled.
    /// This method allows access to the scale factor for the last computed filter. It must be called immediately 
    /// after Apply().  Otherwise multi changes could cause double application of the scaling.
    /// </remarks>
    public double GetCalFilterScaleFactor()
    {
      // Repeats Apply's flag collection, so the cal filter is recomputed only when Apply would
      // recompute it. Channel flags OR-ed in here stay set for the next Apply.
      ApplyMasks needApply = m_NeedApply;
      ReceiverChannel[] channels = Channels;
      Filter filt = channels[0].m_CalibrationFilter;
      if (RTSA.m_NeedApply)
      {
        needApply |= ApplyMasks.ApplyFpga | ApplyMasks.ApplyMagTrigLevel | ApplyMasks.ApplyRTSA;
      }

      if (EMC.m_NeedApply)
      {
        needApply |= ApplyMasks.ApplyFpga | ApplyMasks.ApplyEMC;
      }
      for (int i = 0; i < 2; i++)
      {
        ReceiverChannel chan = channels[i];
        if (chan.ChannelFilter.m_NeedApply)
        {
          chan.m_NeedApply |= ApplyMasks.ApplyChanFilter;
        }
        if (chan.InputFilter.m_NeedApply)
        {
          chan.m_NeedApply |= ApplyMasks.ApplyCalFilter;
        }
        if (chan.Accumulation.m_NeedApply)
        {
          chan.m_NeedApply |= ApplyMasks.ApplyFpga;
        }
        if ((chan.m_NeedApply & ApplyMasks.ApplyFeldsparRegisters) != 0)
        {
          needApply |= ApplyMasks.ApplyFeldsparRegisters;
        }
        needApply |= channels[i].m_NeedApply;
      }
      if (m_feldsparCal != null && (m_feldsparCal.NeedApply & CalApplyMask.CalFilter) != CalApplyMask.None)
      {
        needApply |= ApplyMasks.ApplyCalFilter;
      }
      FilterShareModes channelFilterSharing = GetChannelFilterShareMode();
      for (int i = 0; i < 2; i++)
      {
        channels[i].CalculateSampleRate(channelFilterSharing, m_fpgaSandboxClockRate, m_feldsparCclkRate);
        needApply |= channels[i].m_NeedApply;
      }

      if ((m_Options & ReceiverOptions.BypassFeldspar) != 0)
      {
        needApply &= ~(ApplyMasks.ApplyResampler | ApplyMasks.ApplyCalFilter | ApplyMasks.ApplyFeldsparRegisters | ApplyMasks.ApplyDecimator | ApplyMasks.ApplyInputDataSelect
                       | ApplyMasks.ApplyChanFilter | ApplyMasks.ApplySampleRate | ApplyMasks.ApplyMagTrigLevel);
      }

      SetAntiAliasFilter(ref needApply, channels);

      if ((needApply & ApplyMasks.ApplyCalFilter) != 0)
      {
        int aGiveTo = 0, aOutput = 0, bOutput = 0;
        InputSwitchSetup(this, out aGiveTo, out aOutput, out bOutput);
        if (filt.Shape == Filter.FilterShapes.Shared)
        {
          filt = channels[1].m_CalibrationFilter;            // Shared not supported on Input Cal Filter
        }
        if (((m_Options & ReceiverOptions.BypassInputFilter) != 0) || ((filt.Shape == Filter.FilterShapes.None) && (m_feldsparCal == null)))
        {
          m_Feldspar.FilterMode1.Function = (int)FilterFunctions.Bypass;
          m_RxFpga.MarkDelay.AIn = 0;
        }
        else
        {
          int delay = 0;
          SetCalFilter(filt, aGiveTo, m_aafLower, m_aafUpper, CalFilterAutoScaling, out delay);
        }
      }


      return m_calFilterCoefScaleFactor;
    }

    /// <summary>
    /// Computes the combined passband of the enabled channels in input cycles per sample. It
    /// requests a cal filter reload when the edges moved.
    /// </summary>
    private void SetAntiAliasFilter(ref ApplyMasks needApply, ReceiverChannel[] channels)
    {
      if ((needApply & (ApplyMasks.ApplyResampler | ApplyMasks.ApplyDecimator | ApplyMasks.ApplySampleRate | ApplyMasks.ApplyInputDataSelect)) != 0)
      {
        double upper = double.MinValue;
        double lower = double.MaxValue;
        double maxBw = 0;
        bool isReal = false;
        bool oversample = false;
        bool centered = false;

        for (int chanIndex = 0; chanIndex < 2; chanIndex++)
        {
          ReceiverChannel chan = channels[chanIndex];
          Feldspar.ModeRegister reg = (chanIndex == 0) ? m_Feldspar.ModeA : m_Feldspar.ModeB;
          if (chan.Enabled)
          {
            isReal |= chan.InputDataSelect != ReceiverChannel.DataSelection.Complex;
            // Example: resample ratio 1.25 with no decimation gives bandwidth 0.8, so a channel
            // centred at 0 spans -0.4 to 0.4.
            double interpolatedBw = 1.0 / chan.m_resampleRatio / (1 << chan.m_decimations);
            double center = chan.m_CenterFrequency / chan.m_InputSampleRate;
            // computed band is [center-0.5*bw, center+0.5*bw], which may be in any range [0,1)
            // normal band is [0,0.5]
            upper = Math.Max(upper, center + interpolatedBw / 2);
            lower = Math.Min(lower, center - interpolatedBw / 2);
            maxBw = Math.Max(maxBw, interpolatedBw);
            // Anti-alias shaping is only used when an undecimated channel is oversampled by more
            // than 10/9.
            if (chan.m_decimations == 0 && chan.m_resampleRatio > 10.0 / 9.0)
            {
              oversample = true;      // oversampling by at least 10/9
              centered |= center != 0;
            }
            reg.ResamplerBW = (chan.m_decimations == 0) ? 0 : 1;
          }
        }
        if (oversample)
        {
          // When the channels' bands overlap into one band (spread within 0.01 of the widest), the
          // edges are wrapped into [0,1). Example: -0.4..0.4 becomes lower 0.6, upper 0.4, which
          // SetCalFilter reads as the band through 0. Real input with an off-centre channel is
          // excluded.
          if (upper - lower - maxBw < 0.01 && !(isReal & centered))
          {
            upper -= Math.Floor(upper);
            lower -= Math.Floor(lower);
          }
          else
          {
            // Otherwise no shaping is applied, and those channels use the wider resampler
            // bandwidth instead.
            upper = 0;
            lower = 0;
            for (int chanIndex = 0; chanIndex < 2; chanIndex++)
            {
              ReceiverChannel chan = channels[chanIndex];
              Feldspar.ModeRegister reg = (chanIndex == 0) ? m_Feldspar.ModeA : m_Feldspar.ModeB;
              if (chan.Enabled && chan.m_decimations == 0 && chan.m_resampleRatio > 10.0 / 9.0)
              {
                reg.ResamplerBW = 1;
              }
            }
          }
        }
        else
        {
          upper = 0;
          lower = 0;
        }

        if (upper != m_aafUpper || lower != m_aafLower)
        {
          m_aafUpper = upper;
          m_aafLower = lower;
          needApply |= ApplyMasks.ApplyCalFilter;
        }
      }
    }

    private void SetFeldsparChannel(ReceiverChannel chan, int channelIndex)
    {
      Feldspar.CfmRegisterGroup lo1 = null;
      Feldspar.ModeRegister mode = null;
      Feldspar.MagThresholdRegisterGroup mag = null;
      Feldspar.IQRegisterGroup scale = null;
      if (channelIndex == 0)
      {
        mode = m_Feldspar.ModeA;
        lo1 = m_Feldspar.LO1A;
        mag = m_Feldspar.MagnitudeA;
        scale = m_Feldspar.ScaleA;
      }
      else
      {
        mode = m_Feldspar.ModeB;
        lo1 = m_Feldspar.LO1B;
        mag = m_Feldspar.MagnitudeB;
        scale = m_Feldspar.ScaleB;
      }
      if (((chan.m_NeedApply & ApplyMasks.ApplyDecimator) != 0))
      {
        // Switching from decimation to none first runs one octave with zero output scale. The path
        // is flushed before the requested mode and scale are restored.
        if (mode.DecimationOctaves != 0 && chan.m_decimations == 0)
        {
          int modeTemp = mode.Value;
          mode.DecimationOctaves = 1;
          mode.Mult1Select = 1;
          mode.ResamplerMode = 0;
          int iTemp = scale.I;
          int qTemp = scale.Q;
          scale.I = 0;
          scale.Q = 0;
          scale.Apply(ActivePort, false);
          mode.Apply(ActivePort, true);
          if (this.ControlStream.Enabled)
          {
            // With the control stream active, 34 zero commands are issued instead of a wait, so
            // the flush is paced by the command stream itself.
            for (int i = 0; i < 34; i++)
            {                             // because static delay FIFO makes the data length match capture reads.
              m_RxFpga.Command.Write(ActivePort, 0x0);                   // This is executed when there are no input
            }                                                              // commands pending, and so is immediately used and
          }                                                                // an output appears.  It takes about 24 I/Q words to flush the path
          else
          {
            m_pPort.Wait(1);
          }
          mode.Value = modeTemp;
          // The restored mode value still carries the old octave count. Writing 0 before applying
          // keeps the input mux in the undecimated position.
          mode.DecimationOctaves = 0;          // value assigns input mux, not just resampler mode
          mode.Apply(ActivePort, true);
          scale.I = iTemp;
          scale.Q = qTemp;
        }
        mode.DecimationOctaves = chan.m_decimations;
      }
      if ((chan.m_NeedApply & ApplyMasks.ApplyResampler) != 0)
      {
        // Resampling is bypassed only at a ratio of exactly 1.0 with bypass enabled.
        mode.ResamplerMode = (chan.m_resampleRatio == 1.0) && m_bypassEnable ? 0 : 1;
        m_Feldspar.SetResamplerRatio(chan.m_resampleRatio, channelIndex);
        double fCenter = chan.m_CenterFrequency / chan.m_InputSampleRate;
        fCenter -= Math.Floor(fCenter);                  // limit range to [0,1)
        int coarse = 0, fine = 0, modulus = 0;
        // Zero centre frequency with bypass selects the unmixed path rather than an LO at zero
        // rate.
        if (fCenter == 0.0 && m_bypassEnable)
        {            // this one combination is special because Feldspar will otherwise use LO1 with 0 rate
          mode.Mult1Select = 2;
        }
        else
        {
          mode.Mult1Select = 0;
          // Example: fCenter 0.25 gives numerator 0.75 * 2^24 = 12582912.
          double numerator = (1 - fCenter) * (1L << 24);      // conversion to computed fcenter, counts up with decreasing frequency
          // The maximum precision of the counter frequency control is 2^-24 (60 nanoHz)
          // This expression also contains the conjugation needed for quadrature symmetric demodulation
          this.Feldspar.CalculateCFM(numerator, out coarse, out fine, out modulus);
        }
        lo1.Coarse = coarse;
        lo1.Fine = fine;
        lo1.Modulus = modulus;
      }
      if ((chan.m_NeedApply & ApplyMasks.ApplyFeldsparRegisters) != 0)
      {
        mode.OutputType = (int)chan.m_DataType;
        if (chan.ScalingFactorOn)
        {
          mode.ScaleMode = (int)Feldspar.ScaleModes.Scale;
          mode.Mult2Select = (int)Feldspar.Copy2Modes.Scale;
          // Scale is in units of 2^-21. Example: 1.0 gives 2097152.
          scale.I = (int)Math.Floor(chan.ScalingFactor * (1 << 21) + 0.5);
          scale.Q = 0;
        }
        else
        {
          mode.Mult2Select = (int)Feldspar.Copy2Modes.Bypass;
          scale.I = 0;
          scale.Q = 0;
        }
      }
      if ((chan.m_NeedApply & ApplyMasks.ApplyMagTrigLevel) != 0)
      {
        SetTrigger(chan, mag, m_calFilterCoefScaleFactor);
      }
    }

    /// <summary>
    /// Writes the 24-bit magnitude thresholds in units of 2^-23, with the cal filter scale applied.
    /// Running channels leave the registers and m_CurrentTriggerScaling unchanged.
    /// </summary>
    private void SetTrigger(ReceiverChannel chan, Feldspar.MagThresholdRegisterGroup mag, double scale)
    {
      if (chan.TriggerSource != ReceiverChannel.TriggerSources.Running)
      {
        m_CurrentTriggerScaling = scale;
        if (chan.TriggerSource == ReceiverChannel.TriggerSources.Magnitude || chan.TriggerSource == ReceiverChannel.TriggerSources.PvT || chan.GenerateMagnitudeMark)
        {
          if (chan.m_TrigSlope == TriggerSlopes.Positive)
          {
            // Positive slope: High at the level and Low at level minus hysteresis, plus 1.
            // Example: level 0.5, hysteresis 0.1, scale 1 gives High 4194304 and Low 3355444.
            mag.High = (int)DoubleToUInt(chan.m_TrigLevel * scale, 1 << 23, (1u << 24) - 1);
            mag.Low = 1 + (int)DoubleToUInt((chan.m_TrigLevel - chan.m_TrigHysteresis) * scale, 1 << 23, (1u << 24) - 2);
          }
          else
          {
            mag.High = (int)DoubleToUInt((chan.m_TrigLevel + chan.m_TrigHysteresis) * scale, 1 << 23, (1u << 24) - 1);
            mag.Low = 1 + (int)DoubleToUInt(chan.m_TrigLevel * scale, 1 << 23, (1u << 24) - 2);
          }
        }
        else
        {
          // Without a magnitude source or magnitude mark, High is parked at 0 and Low at 0xFFFFFF.
          mag.High = 0;
          mag.Low = (1 << 24) - 1;
        }
      }
    }

    internal static bool MeasBlockTrigger(SyncScopes scope, ReceiverChannel.TriggerSources trigSource)
    {
      // Sources numbered above 6, and Auto with Local scope, are triggered inside the measurement
      // block.
      bool trig = (int)trigSource > 6 || (trigSource == ReceiverChannel.TriggerSources.Auto && scope == SyncScopes.Local);
      return trig;
    }

    private bool UsingSandboxTrigger(ReceiverSettings setup)
    {
      ReceiverChannel[] chan = setup.Channels;
      // The sandbox trigger is used when the sync scope is not Local and an enabled channel has a
      // source at or above External.
      return (setup.SyncScope != SyncScopes.Local &&
        ((chan[0].Enabled && chan[0].m_TrigSource >= ReceiverChannel.TriggerSources.External) ||
        (chan[1].Enabled && chan[1].m_TrigSource >= ReceiverChannel.TriggerSources.External)));
    }

    private static bool UsingSandboxTrigger(CaptureSettings setup)
    {
      return (setup.SyncScope != SyncScopes.Local &&
        ((setup.Channel[0].Enabled && setup.Channel[0].TriggerSource >= ReceiverChannel.TriggerSources.External) ||
        (setup.Channel[1].Enabled && setup.Channel[1].TriggerSource >= ReceiverChannel.TriggerSources.External)));
    }

    /// <summary>
    /// Calculates the minimum segment size required for given trigger conditions
    /// </summary>
    /// <param name="channelIndex">The index of the receiver channel</param>
    public uint GetMinimumSegmentSize(int channelIndex)
    {
      int preTriggerSamples = 0;
      if (UsingSandboxTrigger(this))
      {
        // The sandbox trigger path needs 4100 samples of history ahead of the trigger.
        preTriggerSamples -= 4100;
      }
      var chan = m_Channels[channelIndex];
      if (MeasBlockTrigger(this.SyncScope, chan.TriggerSource) && chan.TriggerSource != ReceiverChannel.TriggerSources.Auto)
      {
        if (chan.TriggerLevelStable > 0)
        {
          preTriggerSamples -= chan.TriggerLevelStable;
        }
      }
      int pack = chan.Pack;
      // Same packing as Apply: up to 1022 * pack samples are absorbed by the data delay. Example:
      // sandbox only, pack 1 gives -4100 + 1022 = -3078. With CaptureSize 1000 the result is 3079.
      var triggerDelayPacked = Math.Min(1022 * pack, Math.Max(0, -preTriggerSamples));
      preTriggerSamples += triggerDelayPacked;
      preTriggerSamples /= pack;
      var capSize = chan.CaptureSize;

      if (-preTriggerSamples < capSize)
      {
        return (uint)capSize;
      }
      else
      {
        return (uint)(-preTriggerSamples + 1);
      }
    }

    /// <summary>
    /// Returns true when either channel's m_trigDelayAdjust changed, so Apply reprograms the
    /// trigger delays. Without the sandbox trigger, every channel's adjust is reset to 0.
    /// </summary>
    private bool CalcTrigDelayAdjust(ReceiverSettings setup)
    {
      bool changed = false;
      bool usingSandboxTrigger = UsingSandboxTrigger(setup);
      double transitTime = 0; // [sec]
      if (usingSandboxTrigger)
      {
        int refChan = (setup.Channels[0].TriggerSource >= ReceiverChannel.TriggerSources.External) ? 0 : 1;
        ReceiverChannel refChanObj = setup.Channels[refChan];
        // HierarchicalSyncLatency is added to a sample count before dividing by the reference
        // rate, so it is expressed in reference-channel samples. The result is in seconds.
        transitTime = (this.HierarchicalSyncLatency + EstimateTransitDelay(refChan, refChanObj, setup.Channels[1 - refChan])) / refChanObj.SampleRate;
      }

      for (int i = 0; i < 2; i++)
      {
        ReceiverChannel chan = setup.Channels[i];
        double sampleDelay = 0; // [samples]
        if (chan.Enabled && usingSandboxTrigger)
        {
          sampleDelay = transitTime * chan.SampleRate;
        }
        // Each enabled channel is pulled earlier by the transit time at its own rate, rounded up.
        // Example: transitTime = 10 µs at 5 MHz gives 50 samples, so adjust = -50.
        int adjust = -(int)System.Math.Ceiling(sampleDelay);
        if (chan.m_trigDelayAdjust != adjust)
        {
          chan.m_trigDelayAdjust = adjust;
          changed = true;
        }
      }

      return changed;
    }

    /// <summary>
    /// Causes the receiver to interrogate the hardware and reset capabillities dependent on the hardware revision.
    /// </summary>
    public void ResetCapabilities()
    {
      // Only the RTSA and segmented capture availability is refreshed. APD and EMC keep the values
      // read on first use.
      this.m_RxFpga.SetCapability();
      this.m_RTSA.Available = this.m_RxFpga.HaveCapability(RxFpga.Capability.RTSA);
      this.m_SegmentedCapture.Available = this.m_RxFpga.HaveCapability(RxFpga.Capability.SegmentedCapture);
    }

    private void SetMux(ReceiverSettings setup, bool[] channelEnabled, out bool useFastCap, bool[] usingCap, out int numDramCaptureChannels)
    {
      numDramCaptureChannels = 0;
      // FastCap stays selected unless channel 0 captures and UseFastCap says otherwise. Each
      // DRAM-backed capture increments numDramCaptureChannels.
      useFastCap = true;

      MuxConnections connection = MuxConnections.None;
      if (this.ControlStream.Enabled | this.ControlStream.Connected)
        connection |= MuxConnections.FromProc_ToCtrl;

      // need to always enable the lines feeding the harware trigger detector, or RTSA and some triggers will fail
      if ((m_Options & ReceiverOptions.BypassFeldspar) == 0)
      {
        connection |= ((setup.DigitalInput == DigitalInputs.ProcessorIn1) ? MuxConnections.FromProc_ToFeldA :
                                                                          MuxConnections.FromAdc_ToFeldA);
      }
      if (channelEnabled[0])
      {
        ReceiverChannel chan = setup.Channels[0];
        if ((m_Options & ReceiverOptions.BypassFeldspar) == 0)
        {
          connection |= (chan.OutputDataType == ReceiverChannel.DataTypes.MagnitudeSquared) ?
                                              MuxConnections.FromFeldAMagSq_ToMeas0 :
                                              MuxConnections.FromFeldA_ToMeas0;
        }
        else
        {
          // With Feldspar bypassed, only channel 0 takes ADC data directly. Channel 1 is still
          // routed from Feldspar B.
          connection |= MuxConnections.FromAdc_ToMeas0;
        }
        if (chan.m_AppliedCaptureSize > 0)
        {
          useFastCap = setup.UseFastCap();
          bool packed = (chan.DataSampleSize == ReceiverChannel.DataSizes.Size64Bits) || (chan.Accumulation.Mode == AccumulationModes.Histogram);
          if (useFastCap)
          {
            connection |= packed ? MuxConnections.FromMeas0_ToFastCap_Histo : MuxConnections.FromMeas0_ToFastCap;
            if (setup.RTSA.Proc1Enabled())
            {
              connection |= MuxConnections.FromFastCap_ToProc1;
            }
          }
          else
          {
            connection |= packed ? MuxConnections.FromMeas0_ToCap0_Histo : MuxConnections.FromMeas0_ToCap0;
            if (setup.RTSA.Proc1Enabled())
            {
              connection |= MuxConnections.FromCap0_ToProc1;
            }
            numDramCaptureChannels++;
            usingCap[0] = true;
          }
        }
      }
      if (channelEnabled[1])
      {
        ReceiverChannel chan = setup.Channels[1];
        connection |= (chan.OutputDataType == ReceiverChannel.DataTypes.MagnitudeSquared) ?
                                            MuxConnections.FromFeldBMagSq_ToMeas1 :
                                            MuxConnections.FromFeldB_ToMeas1;
        if (chan.m_AppliedCaptureSize > 0)
        {
          bool packed = (chan.DataSampleSize == ReceiverChannel.DataSizes.Size64Bits) || (chan.Accumulation.Mode == AccumulationModes.Histogram);
          connection |= packed ? MuxConnections.FromMeas1_ToCap1_Histo : MuxConnections.FromMeas1_ToCap1;
          connection |= MuxConnections.FromCap1_ToProc2;
          numDramCaptureChannels++;
          usingCap[1] = true;
        }
      }
      MuxConnections flow = MuxConnections.None;
      MuxConnections auxConn = setup.AuxiliaryMuxConnections;
      if (auxConn != MuxConnections.None)
      {
        const MuxConnections connectionMask =
          MuxConnections.FromAdc_ToFeldA | MuxConnections.FromFeldA_ToMeas0 //Input connections are ORed on 
          | MuxConnections.FromAdc_ToFeldB | MuxConnections.FromFeldB_ToMeas1 //the physical line
          | MuxConnections.FromFeldAMagSq_ToMeas0 | MuxConnections.FromFeldBMagSq_ToMeas1
          | MuxConnections.FromFeldA_ToProc1 | MuxConnections.FromAdc_ToProc1
          | MuxConnections.FromFeldB_ToProc2 | MuxConnections.FromAdc_ToMeas0
          | MuxConnections.FromFeldA_ToExt0 | MuxConnections.FromFeldB_ToExt1;

        // Note: Input lines are ORed together on the physical lines internally to the demodulator,
        // so the ADC must be enabled for any combination of lines that are OR'd
        if ((connection & (MuxConnections.FromAdc_ToFeldA | MuxConnections.FromAdc_ToFeldB)) != 0)
        {
          // Auxiliary input lines are OR-ed on the same wires, so they flow only while the ADC
          // feeds Feldspar.
          flow |= auxConn & connectionMask;
        }
      }

      if ((m_Options & ReceiverOptions.Hardbop) != 0)
      {
        // disable the paths that are demux'd from each DRAM alone
        connection &= ~(MuxConnections.FromCap0_ToProc1 | MuxConnections.FromCap1_ToProc2);
        // demux DRAM0 and DRAM1 data simultaneously
        connection |= MuxConnections.FromCap0Cap1_ToHardbop_ToProc1Proc2;
      }

      if (setup.EMC.Available && (setup.EMC.ActiveMeasurement != EMC.MeasurementType.None))
      {                            // Feldspar EMI in port reads a Magnitude -> done on analog domain
        MuxConnections emiConnection = MuxConnections.FromFeldA_ToEMIin;
        if (setup.EMC.ActiveMeasurement == EMC.MeasurementType.TimeDomain ||
            setup.EMC.ActiveMeasurement == EMC.MeasurementType.FastPower)
        {            // the EMI output replaces the other inputs of measurement block 0
          emiConnection |= MuxConnections.FromEMIout_ToMeas0;
          // TimeDomain and FastPower feed measurement block 0 from the EMI output instead of its
          // normal inputs.
          connection &= ~(MuxConnections.FromFeldA_ToMeas0 | MuxConnections.FromFeldAMagSq_ToMeas0 | MuxConnections.FromAdc_ToMeas0);
        }
        connection |= emiConnection;
      }

      if (setup.SegmentedCapture.Available && setup.SegmentedCapture.Enabled)
      {
        connection |= MuxConnections.FromEMIout_ToMeas0;
      }
      // Auxiliary connections are always added to the enable set, whether or not they flow.
      m_RxFpga.Mux.Enable = connection | auxConn;
      m_RxFpga.Mux.Pause = MuxConnections.None;
      m_RxFpga.Mux.Flow = flow;
    }

    private static int CalcTrigThreshold(ReceiverChannel chan)
    {
      // add/sub 1 to fencepost edges so that register is in range [0,0x10000) as per register spec
      int hysteresisSign = chan.m_TrigSlope == TriggerSlopes.Positive ? -1 : 0;
      // Levels are in units of 2^-15, and the fencepost ±1 keeps the band strictly inside it.
      // Example: positive slope, level 0.5, hysteresis 0.1 gives bottom 13109, top 16383, result
      // 0x3FFF3335.
      int bottom = (int)(Math.Ceiling(32768.0 * (chan.m_TrigLevel + hysteresisSign * chan.m_TrigHysteresis))) + 1;
      int top = (int)(Math.Floor(32768.0 * (chan.m_TrigLevel + (hysteresisSign + 1) * chan.m_TrigHysteresis))) - 1;
      // Bottom goes in the low 16 bits and top in the high 16 bits.
      return bottom & 0x0000ffff | top << 16;
    }

    /// <summary>
    /// Calculate transit time from the ADC to a channel's memory.
    /// </summary>
    /// <param name="channelIndex">A zero or one, indicating what channel to get transit time for</param>
    public double EstimateTransitDelay(int channelIndex)
    {
      return EstimateTransitDelay(channelIndex, this.m_appliedSettings.Channels[channelIndex], this.m_appliedSettings.Channels[1 - channelIndex]);
    }

    /// <summary>
    /// Calculate transit time from the ADC to a channel's memory.
    /// </summary>
    /// <param name="setup">A Receiver object to get the settings from</param>
    /// <param name="channelIndex">A zero or one, indicating what channel to get transit time for</param>
    /// <param name="correctionFilterDelay">The delay of an acticated correction filter</param>
    /// <returns></returns>
    public static double EstimateTransitDelay(Receiver setup, int channelIndex, int correctionFilterDelay)
    {
      int shift;
      int feldspar;
      int triggerAndStructureInADC;
      double t2;
      double resampledHalfBandLatency = 0;
      ReceiverChannel chan = setup.Channels[channelIndex];
      switch (setup.HardwareType)
      {
        case HardwareType.Bbiq:
          shift = 13;
          feldspar = 31;
          t2 = 46;
          triggerAndStructureInADC = 13;
          break;
        case HardwareType.Wbdif:
          shift = 25;
          feldspar = 1;
          t2 = 43;
          triggerAndStructureInADC = 9;
          if (setup.RxFpga.HaveCapability(RxFpga.Capability.NoSecondFeldsparChannel)) //using old loop-back bitstream
          {
            shift += 2;
            if (chan.InputSampleRate == 300e6) // Wideband IF can vary by +/- 2 ADC samples
            {
              if (setup.RxFpga.CrossTriggerAlignmentControl.CrossTriggerDelayIncDec == 0)
                shift += 25;
              else
                shift += 17;
            }
          }
          break;
        case HardwareType.Dif40:
          if (chan.InputSampleRate == 100e6)
          {
            shift = 13;
            feldspar = 1;
            t2 = 41.5;
            resampledHalfBandLatency = 0.5;
            triggerAndStructureInADC = 9;
          }
          else
          {
            shift = 0;
            feldspar = 1;
            t2 = 40.5;
            resampledHalfBandLatency = 1.5;
            triggerAndStructureInADC = 9;
          }
          break;
        default:			// bbdt
          shift = 1;
          feldspar = 1;
          t2 = 43;
          triggerAndStructureInADC = 13;
          break;

      }
      double adcTransitDelay = 0;
      adcTransitDelay = shift;
      if ((setup.Options & ReceiverOptions.BypassFeldspar) == 0)      // inclusive because chip will power on in an invalid state
      {
        adcTransitDelay += feldspar;
        if ((setup.Options & ReceiverOptions.BypassInputFilter) == 0)    // inclusive because chip will power on in an invalid state
        {
          // Tap count code log2(taps) - 3. Any unlisted tap count is treated as 1024.
          int TapSize = 7;
          switch (m_FeldsparTapCount)
          {
            case 1024: { TapSize = 7; } break;
            case 512: { TapSize = 6; } break;
            case 256: { TapSize = 5; } break;
            case 128: { TapSize = 4; } break;
          }
          adcTransitDelay += Feldspar.EstimateInputFilterLatency(Feldspar.FilterModes.General, TapSize) + correctionFilterDelay;
          if (chan.InputFilter.Shape != Filter.FilterShapes.None)
          {
            adcTransitDelay += chan.InputFilter.Delay;
          }
        }
        double resampleRatio;
        int decimations;
        ReceiverChannel.CalculateResampleRatio(chan.SampleRate == 0 ? 0 : chan.InputSampleRate / chan.SampleRate, out resampleRatio, out decimations);
        // Resampling adds the half-band delay before the resampler latency model is applied.
        if (resampleRatio != 1.0)           // no resampling, then no half-band filter
        {              // note that if the resample ratio were actually 1, then the half-band filter would
                       // be incorrectly included in this sum.
                       // this adds the delay associated with the halfband filter and arithmetic
          adcTransitDelay += t2;
          adcTransitDelay = Feldspar.EstimateResamplerLatency(adcTransitDelay, resampleRatio);
          adcTransitDelay += resampledHalfBandLatency;
        }
        if (decimations > 0)
        {
          adcTransitDelay = Feldspar.EstimateDecimatorLatency(adcTransitDelay, decimations);
        }
        if (chan.ChannelFilter.Shape != Filter.FilterShapes.None)
        {
          int filterTapsLog2 = Utility.Log2Ceiling((uint)chan.ChannelFilter.TapCount);
          int filterTaps = (1 << filterTapsLog2);
          // Example: 100 channel filter taps round up to 128, adding 256 + 42 + 10 = 308 plus the
          // filter's own delay.
          adcTransitDelay += 2 * filterTaps + 6 * filterTapsLog2 + 10;
          adcTransitDelay += chan.ChannelFilter.Delay;
        }
        adcTransitDelay += 32;
      }
      adcTransitDelay += triggerAndStructureInADC;
      if (chan.TriggerSource == ReceiverChannel.TriggerSources.Magnitude)
      {
        adcTransitDelay += 15;
      }
      ReceiverChannel otherChan = setup.Channels[1 - channelIndex];
      if (otherChan.Enabled)
      {		// correct for time stamps (based on the clock on the input logic of the DRAM)
        // that are taken when data is delayed in a FIFO, but not committed to DRAM
        // yet. These cross-trigger samples will have time-stamps up to 16 samples earlier
        // (at the output port of the ADC) than their actual arrival time.
        double adjust = 16.0 * otherChan.SampleRate / (otherChan.SampleRate + chan.SampleRate);
        adcTransitDelay -= adjust;
      }
      return adcTransitDelay;
    }
    /// <summary>
    /// Unlike the static overload, this one reads the Feldspar and FPGA registers as currently
    /// programmed. It is only meaningful after Apply has set them. The result is in output samples
    /// of chan.
    /// </summary>
    private double EstimateTransitDelay(int channelIndex, ReceiverChannel chan, ReceiverChannel otherChan)
    {
      int shift;
      int feldspar;
      int triggerAndStructureInADC;
      double t2;
      double resampledHalfBandLatency = 0;
      switch (m_hwType)
      {
        case HardwareType.Bbiq:
          shift = 13;
          feldspar = 31;
          t2 = 46;
          triggerAndStructureInADC = 13;
          break;
        case HardwareType.Wbdif:
          shift = 25;
          feldspar = 1;
          t2 = 43;
          triggerAndStructureInADC = 9;
          if (m_RxFpga.HaveCapability(RxFpga.Capability.NoSecondFeldsparChannel)) //using old loop-back bitstream
          {
            shift += 2;
            if (chan.InputSampleRate == 300e6) // Wideband IF can vary by +/- 2 ADC samples
            {
              if (m_RxFpga.CrossTriggerAlignmentControl.CrossTriggerDelayIncDec == 0)
                shift += 25;
              else
                shift += 17;
            }
          }
          break;
        case HardwareType.Dif40:
          if (chan.InputSampleRate == 100e6)
          {
            shift = 13;
            feldspar = 1;
            t2 = 41.5;
            resampledHalfBandLatency = 0.5;
            triggerAndStructureInADC = 9;
          }
          else
          {
            shift = 0;
            feldspar = 1;
            t2 = 40.5;
            resampledHalfBandLatency = 1.5;
            triggerAndStructureInADC = 9;
          }
          break;
        default:			// bbdt
          shift = 1;
          feldspar = 1;
          t2 = 43;
          triggerAndStructureInADC = 13;
          break;
      }
      double adcTransitDelay = 0;
      adcTransitDelay = shift;

      if ((m_Options & ReceiverOptions.BypassFeldspar) == 0)      // inclusive because chip will power on in an invalid state
      {
        adcTransitDelay += feldspar;
        if ((m_Options & ReceiverOptions.BypassInputFilter) == 0)		// inclusive because chip will power on in an invalid state
        {
          adcTransitDelay += m_RxFpga.MarkDelay.AIn;
          // The register code plus 3 is log2 of the tap count. Example: code 7 gives 1024 taps,
          // adding 3072 + 42 + 15 = 3129.
          int TapSize = m_Feldspar.FilterMode1.TapCount + 3;
          int taps = 1 << TapSize;
          adcTransitDelay += 3 * taps + 6 * TapSize + 15;
        }
        if ((channelIndex == 0 && m_Feldspar.ModeA.ResamplerMode == 1) ||
          (channelIndex == 1 && m_Feldspar.ModeB.ResamplerMode == 1))
        {
          double rr = chan.m_resampleRatio;
          adcTransitDelay += t2;															// this adds the delay associated with the halfband filter and arithmetic
          // Example: delay 100, t2 43, ratio 1.25 gives (143 - 7.25) / 1.25 = 108.6 before the
          // half-band offset.
          adcTransitDelay -= (rr - 1) * 29;  	// experimentally fitted value
          adcTransitDelay /= rr;                                        // note that the halfband delay is increased as the ratio rises
          adcTransitDelay += resampledHalfBandLatency;
        }
        int decims = chan.m_decimations;
        if (decims > 0)
        {
          int[] halfbandLatency = { 0, 22, 28, 30, 30, 31 };
          adcTransitDelay -= 7;
          // Example: delay 100 with 2 decimations gives (100 - 7 + 28) / 4 = 30.25.
          adcTransitDelay = (adcTransitDelay + halfbandLatency[Math.Min(decims, 5)]) * (1.0 / (1 << decims));
          if (decims == 5)
          {
            adcTransitDelay += 1;			// empirically found to be one more than the above estimate
          }
        }
        if ((int)(chan.ChannelFilter.Shape) != 0)
        {
          int TapSize = m_Feldspar.FilterMode2.TapCount + 1;
          int taps = 1 << TapSize;
          adcTransitDelay += 2 * taps + 6 * TapSize + 10;
          int decimate = ((channelIndex == 0) ? m_Feldspar.FilterMode2.DecimationA : m_Feldspar.FilterMode2.DecimationB);
          // Channel filter decimation rescales the accumulated delay around a 33-sample offset.
          if (decimate != 0)
            adcTransitDelay = ((adcTransitDelay + 33) / (1 + decimate)) - 33 - 3;
          int markDelay = (channelIndex == 0) ? m_RxFpga.MarkDelay.AOut : m_RxFpga.MarkDelay.BOut;
          adcTransitDelay += markDelay;
        }
        adcTransitDelay += 32;
      }
      adcTransitDelay += triggerAndStructureInADC;
      if (chan.TriggerSource == ReceiverChannel.TriggerSources.Magnitude)
      {
        adcTransitDelay += 15;
      }
      if (otherChan.Enabled)
      {		// correct for time stamps (based on the clock on the input logic of the DRAM)
        // that are taken when data is delayed in a FIFO, but not committed to DRAM
        // yet. These cross-trigger samples will have time-stamps up to 16 samples earlier
        // (at the output port of the ADC) than their actual arrival time.
        double adjust = 16.0 * otherChan.SampleRate / (otherChan.SampleRate + chan.SampleRate);
        adcTransitDelay -= adjust;
      }
      return adcTransitDelay;
    }

    /// <summary>
    /// Unblocks any thread that is waiting for an event via WaitForEvent.
    /// </summary>
    /// <param name="eventMask">A ReceiverEvents enum mask to indicate which events to clear</param>
    public void ClearEvents(ReceiverEvents eventMask)
    {
      ((IPort)ActivePort).ClearEvents((int)eventMask);
    }

    /// <summary>
    /// Gets a new CaptureSettings structure populated with current receiver properties
    /// </summary>
    public CaptureSettings GetCaptureSettings()
    {
      // A snapshot of live settings and programmed registers, meant to be taken right after Apply
      // for use with StartDataOutput and GetTriggerAdjustments.
      CaptureSettings settings = new CaptureSettings();
      settings.MultiCaptureMode = m_MultiCaptureMode;
      settings.SyncScope = this.SyncScope;
      settings.InFilterDecimation = m_Feldspar.FilterMode1.Decimate;
      for (int i = 0; i < 2; i++)
      {
        ReceiverChannel chan = m_Channels[i];
        ChannelCaptureSettings destChan = settings.Channel[i];
        destChan.CaptureReadOffset = chan.m_captureOffset;
        destChan.CaptureSegment = chan.CaptureSegment;
        destChan.InputDataSelect = chan.InputDataSelect;
        destChan.InputSampleRate = chan.InputSampleRate;
        destChan.Pack = chan.Pack;
        destChan.SampleRate = chan.SampleRate;
        destChan.ScaleFactor = chan.m_AccumScaleFactor;
        destChan.Size = chan.CaptureSize;
        destChan.TriggerSource = chan.TriggerSource;
        destChan.TrigDelayAdjust = chan.m_trigDelayAdjust;
      }
      settings.Channel[0].OutFilterDecimation = m_Feldspar.FilterMode2.DecimationA;
      settings.Channel[1].OutFilterDecimation = m_Feldspar.FilterMode2.DecimationB;
      return settings;
    }

    /// <summary>
    /// Gets state variables that were saved when capture conditions were met.
    /// </summary>
    /// <param name="channelIndex">Zero or one to select a channel</param>
    /// <param name="segment">A  CaptureMemorySegment object describing the relative location of tag data</param>
    public TagTriggerState GetCaptureTagData(int channelIndex, CaptureMemorySegment segment)
    {
      return new TagTriggerState(ReadTagData(channelIndex, segment));
    }
    /// <summary>
    /// Makes buffer swap requests from the state machines and blocks until swap is available if auto buffer swapping was not requested. 
    /// </summary>
    /// <param name="newBuffer">Not used</param>
    /// <param name="abortEvent">A WaitHandle that will abort this call if it returns true while about.</param>
    public int SwapRTSABuffers2(int newBuffer, WaitHandle abortEvent)
    {
      bool found = false;
      int numberOfFFTs = 0;

      // The argument is ignored. Buffer 0 is always awaited.
      newBuffer = 0;
      if (RTSA.Available && (RTSA.ActiveMeasurements != RTSA.MeasurementType.None))
      {
        m_RxFpga.FFTControl.FFTModeEnable = 0;
        m_RxFpga.FFTControl.Enabled = false;
        m_RxFpga.FFTControl.Apply(true);
        // Busy-polls until buffer 0 is in read mode. abortEvent must not be null.
        while (!found && !abortEvent.WaitOne(0))
        {
          RxFpga.Status.Read();
          if (newBuffer == 0)
          {
            found = (RxFpga.Status.FFTHistogramMem0ReadMode == 1);
          }
          else
          {
            found = (RxFpga.Status.FFTHistogramMem1ReadMode == 1);
          }
        }
        // Only the low 16 bits of the FFT count register are returned.
        numberOfFFTs = (RxFpga.NumberOfFFTs.ReadRegister(newBuffer) & 0x0000ffff);
      }
      return numberOfFFTs;
    }

    /// <summary>
    /// Returns false if abortEvent fires before the delay ends. With a null event it just sleeps.
    /// The last 15 ms are polled instead of slept.
    /// </summary>
    private bool TimedWait(WaitHandle abortEvent, double seconds)
    {
      DelayTimer dt = new DelayTimer(seconds);
      while (!dt.DelayDone())
      {
        if (dt.TimeLeft() > 0.015)
        {
          if (abortEvent == null)
          {
            Thread.Sleep((int)(dt.TimeLeft() * 1000));
          }
          else
          {
            if (abortEvent.WaitOne((int)(dt.TimeLeft() * 1000)))
            {
              return false;
            }
          }
        }
        else
        {
          if (abortEvent != null && abortEvent.WaitOne(0))
          {
            return false;
          }
        }
      }
      return true;
    }

    private void FlushRTSABuffers(WaitHandle abortEvent)
    {
      if ((m_RTSA.ActiveMeasurements & RTSA.MeasurementType.Persistence) != 0)
      {
        // Flush some of the old histogram data, if present
        m_pPort.FlushFifo(Port.BuildTarget(Port.RX, (uint)(Port.Target.Hist2)), 0x80000, m_timeToFlushHistogramData, abortEvent);
        // Persistence flushes both histogram FIFOs. Spectrum flushes only Hist3, for FastCapSize
        // words, and the DMA command value differs.
        m_pPort.FlushFifo(Port.BuildTarget(Port.RX, (uint)(Port.Target.Hist3)), 48994, m_timeToFlushHistogramData, abortEvent);
        int commandValue = 0x60;
        m_pPort.WriteRegister(Port.COMMAND3B(Port.RX, 0, RxFpga.dmaCmdAddr), commandValue);
      }
      if ((m_RTSA.ActiveMeasurements & RTSA.MeasurementType.Spectrum) != 0)
      {
        // Flush the detector FIFOS
        m_pPort.FlushFifo(Port.BuildTarget(Port.RX, (uint)(Port.Target.Hist3)), (int)FastCapSize, m_timeToFlushSpectrumData, abortEvent);
        int commandValue = 0x40;
        m_pPort.WriteRegister(Port.COMMAND3B(Port.RX, 0, RxFpga.dmaCmdAddr), commandValue);
      }
    }

    private bool CheckRTSABuffers(WaitHandle abortEvent)
    {
      // True if either histogram FIFO reports pending data.
      if (m_pPort.CheckFifo(Port.BuildTarget(Port.RX, (uint)(Port.Target.Hist2)), -1, abortEvent) != 0 ||
        m_pPort.CheckFifo(Port.BuildTarget(Port.RX, (uint)(Port.Target.Hist3)), -1, abortEvent) != 0)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Enable the hardware and polls the hardware for FMT trigger events. 
    /// </summary>
    /// <remarks>
    /// Returns when a FMT trigger event is detected.
    /// </remarks>
    /// <param name="abortEvent">A WaitHandle that will abort this call if it returns true while about.</param>
    public bool PollFMTTrigger(WaitHandle abortEvent)
    {
      bool triggerEvent = false;
      bool first = true;
      if (m_RTSA.Available && (m_RTSA.ActiveMeasurements != RTSA.MeasurementType.None))
      {
        do
        {
          double histPeriod = m_RTSA.HistogramUpdateRate;
          double sampleRate;
          // The wait is at least one FFT duration. Example: at 1 MHz, 1024 points take 1.024 ms,
          // and with 512 overlap points later waits take 0.512 ms. The variable named sampleRate
          // holds that time in seconds.
          if (first || !m_RTSA.OverlapEnabled)
          {  
            sampleRate = 1024/Channels[0].SampleRate;   
            first = false;
          }
          else
          {
            sampleRate = (1024-m_RTSA.OverlapPoints)/Channels[0].SampleRate;
          }
          if (histPeriod < sampleRate)
          {
            histPeriod = sampleRate;
          }

          // The loop polls until an FMT trigger lands in the buffer being read. An abort returns
          // false at any wait.
          if (!TimedWait(abortEvent, histPeriod))
          {
            PhysicsTrace.Trace(TraceEventType.Information, "PollFMTTrigger: Aborted while in first TimedWait");
            return false;
          }

          // At this point, the number of FFTs in the completed buffer reflects the latest update from the hardware.
          m_RTSABufferInfo.NextBuffer();

          // This starts histogram data transfer to the PC with a full sets of HistogramUpdateRate delay.
          m_RxFpga.FFTControl.FFTHistogramMemoryNumber = m_RTSABufferInfo.CurrentHistogramBuffer;
          m_RxFpga.FFTControl.Apply(true);
          try
          {
            WaitForEvent(ReceiverEvents.FFTMemoryReadMode, -1, abortEvent);
          }
          catch (AbortException)
          {
            PhysicsTrace.Trace(TraceEventType.Information, "PollFMTTrigger: Aborted while first wait for buffer swapping signal");
            return false;
          }

          RxFpga.Status.Read();

          // Make sure the FMT event we just listened to is for the current histogram buffer
          if (m_RTSABufferInfo.CurrentOutputBuffer == 0)
          {
            if (RxFpga.Status.FMTInBuffer0 == 1)
            {
              triggerEvent = true;
            }

          }
          else
          {
            if (RxFpga.Status.FMTInBuffer1 == 1)
            {
              triggerEvent = true;
            }
          }

          if (!triggerEvent)
          {                           // if there is no trigger event.
            RxFpga.Status.Read();
            // Without a trigger, a buffer left in read mode after the PCI dump time is flushed, so
            // the hardware can swap again. A flush timeout is logged and polling continues.
            if ((RxFpga.Status.FFTHistogramMem0ReadMode == 1) || (RxFpga.Status.FFTHistogramMem1ReadMode == 1))
            {
              if (!TimedWait(abortEvent, m_timeToDumpHistogramDataOverPCI))
              {
                PhysicsTrace.Trace(TraceEventType.Information, "PollFMTTrigger: Aborted while in non-trigger TimedWait");
                return false;
              }
              RxFpga.Status.Read();
              if ((RxFpga.Status.FFTHistogramMem0ReadMode == 1) || (RxFpga.Status.FFTHistogramMem1ReadMode == 1))
              {
                try
                {
                  FlushRTSABuffers(abortEvent);
                }
                catch (AbortException)
                {
                  PhysicsTrace.Trace(TraceEventType.Information, "PollFMTTrigger: Aborted during non-triggered flush");
                  return false;
                }
                catch (TimeoutException)
                {
                  PhysicsTrace.Trace(TraceEventType.Information, "PollFMTTrigger: Timed out during non-triggered flush");
                }
              }
            }
          }
          else
          {
            // With a trigger delay, one more buffer swap is made after TriggerDelaySlices update
            // periods. FIFOs are flushed before and after it.
            if (m_RTSA.TriggerDelaySlices != 0)
            {
              try
              {
                FlushRTSABuffers(abortEvent);
              }
              catch (AbortException)
              {
                PhysicsTrace.Trace(TraceEventType.Information, "PollFMTTrigger: Aborted during 1st triggered flush");
                return false;
              }
              catch (TimeoutException)
              {
                PhysicsTrace.Trace(TraceEventType.Information, "PollFMTTrigger: Timed out during 1st triggered flush");
              }

              // This causes buffer swapping with a time delay of HistogramUpdateRate
              double trigDelay = m_RTSA.TriggerDelaySlices * m_RTSA.HistogramUpdateRate;
              if (!TimedWait(abortEvent, trigDelay))
              {
                PhysicsTrace.Trace(TraceEventType.Information, "PollFMTTrigger: Aborted while in trigger delay TimedWait");
                return false;
              }
              m_RTSABufferInfo.NextBuffer();
              m_RxFpga.FFTControl.FFTHistogramMemoryNumber = m_RTSABufferInfo.CurrentHistogramBuffer;
              m_RxFpga.FFTControl.Apply(true);
              try
              {
                WaitForEvent(ReceiverEvents.FFTMemoryReadMode, -1, abortEvent);
              }
              catch (AbortException)
              {
                PhysicsTrace.Trace(TraceEventType.Information, "PollFMTTrigger: Aborted while second wait for buffer swapping signal");
                return false;
              }

              // Flush the detector FIFOs again when histogram data transfer is done
              try
              {
                FlushRTSABuffers(abortEvent);
              }
              catch (AbortException)
              {
                PhysicsTrace.Trace(TraceEventType.Information, "PollFMTTrigger: Aborted during 2nd triggered flush");
                return false;
              }
              catch (TimeoutException)
              {
                PhysicsTrace.Trace(TraceEventType.Information, "PollFMTTrigger: Timed out during 2nd triggered flush");
              }
            }
            m_RTSA.FMTTriggerState = RTSA.FMTTriggerStateType.running;
          }
        } while (!triggerEvent);
      }
      return triggerEvent;
    }

    /// <summary>
    /// Enables the hardware and polls the hardwaresfor new RTSA FFT data. 
    /// </summary>
    /// <remarks>
    /// Returns when the requested number of FFTs arrive.
    /// </remarks>
    public bool PollRTSATrigger(WaitHandle abortEvent)
    {
      // Only manual swapping with a nonzero trigger delay needs this. Otherwise it returns true
      // immediately.
      if (m_RTSA.Available && (m_RTSA.ActiveMeasurements != RTSA.MeasurementType.None) && (m_RTSA.TriggerDelaySlices != 0) && (!m_RTSA.AutoSwapping))
      {
        using (IntervalTimer msTimer = new IntervalTimer(m_RTSA.HistogramUpdateRate * 1000.0))
        {
          // One buffer swap and flush per delay slice, paced by the histogram update timer.
          int haveAlreadyReadCount = m_RTSA.TriggerDelaySlices;

          msTimer.Enabled = true;
          while (haveAlreadyReadCount-- > 0)
          {
            if (!msTimer.Wait(0.001, -1, abortEvent, false))		// 1 ms timeout
            {
              return false;
            }
            m_RTSABufferInfo.NextBuffer();
            m_RxFpga.FFTControl.FFTHistogramMemoryNumber = m_RTSABufferInfo.CurrentHistogramBuffer;
            m_RxFpga.FFTControl.Apply(true);
            try
            {
              WaitForEvent(ReceiverEvents.FFTMemoryReadMode, -1, abortEvent);
            }
            catch (AbortException)
            {
              PhysicsTrace.Trace(TraceEventType.Information, "PollRTSATrigger: Aborted while first wait for buffer swapping signal");
              return false;
            }

            try
            {
              FlushRTSABuffers(abortEvent);
            }
            catch (AbortException)
            {
              PhysicsTrace.Trace(TraceEventType.Information, "PollRTSATrigger: Aborted during flush");
              return false;
            }
            catch (TimeoutException)
            {
              PhysicsTrace.Trace(TraceEventType.Information, "PollRTSATrigger: Timed out during flush");
            }
          }
        }
      }
      return true;
    }
    
    /// <summary>
    /// Checks if the segmented capture is ready for cancellation.
    /// </summary>
    /// <returns> Returns true when the requested number of post trigger segments arrive.</returns>
    public bool RTSAPostTriggerComplete()
    {
      // With no active measurement there is nothing to wait for.
      if(this.RTSA.ActiveMeasurements == RTSA.MeasurementType.None)
      {
        return true;
      }
      // Zero post-trigger slices never reports completion.
      if (this.RTSA.PostTriggerSlices == 0)
      {
        return false;
      }
      else
      {
        this.m_RxFpga.FFTBufferSwapCounter.Read();
        return this.m_RxFpga.FFTBufferSwapCounter.Counter >= (this.m_RxFpga.FFTTriggerSliceCount.NumPostTriggerSlices + this.RTSA.PreTriggerSlicesCollected());
      }
    }

    /// <summary>
    /// Requests that the hardware swap buffers after it has received the requested number of updates into the active buffer. 
    /// </summary>
    /// <remarks>
    /// Returns after the hardware is done with the passive buffer.
    /// </remarks>
    /// <param name="abortEvent">A WaitHandle that will abort this call if it returns true while about.</param>
    /// <param name="trigger">Set to true if an FMT trigger occurred in the buffer being read</param>
    public int SwapRTSABuffers(WaitHandle abortEvent, out bool trigger)
    {
      int numberOfFFTs = 0;
      bool found = false;
      trigger = false;

      if (this.RTSA.Available && (this.RTSA.ActiveMeasurements != RTSA.MeasurementType.None))
      {
        this.m_RxFpga.Status.Read();
        // If the output buffer is already readable, its count is returned without requesting a
        // swap.
        if (m_RTSABufferInfo.CurrentOutputBuffer == 0)
        {
          found = (this.m_RxFpga.Status.FFTHistogramMem0ReadMode == 1);
          trigger = m_RxFpga.Status.FMTInBuffer0 == 1;
          if (found)
          {
            numberOfFFTs = this.m_RxFpga.NumberOfFFTs.ReadRegister(0);
          }
        }
        else
        {
          found = (this.m_RxFpga.Status.FFTHistogramMem1ReadMode == 1);
          trigger = m_RxFpga.Status.FMTInBuffer1 == 1;
          if (found)
          {
            numberOfFFTs = this.m_RxFpga.NumberOfFFTs.ReadRegister(1);
          }
        }
        if (found)
        {
          return numberOfFFTs;
        }

        m_RTSABufferInfo.NextBuffer();
        this.m_RxFpga.FFTControl.FFTHistogramMemoryNumber = m_RTSABufferInfo.CurrentHistogramBuffer;
        this.m_RxFpga.FFTControl.Apply(true);
        try
        {
          WaitForEvent(ReceiverEvents.FFTMemoryReadMode, -1, abortEvent);
        }
        catch (AbortException)
        {
          PhysicsTrace.Trace(TraceEventType.Information, "SwapRTSABuffers: Aborted while first wait for buffer swapping signal");
          // An abort during the swap wait returns 0.
          return numberOfFFTs;
        }
        // abortEvent must not be null here.
        while (!found && !abortEvent.WaitOne(0))
        {
          this.m_RxFpga.Status.Read();
          if (m_RTSABufferInfo.CurrentOutputBuffer == 0)
          {
            found = (this.m_RxFpga.Status.FFTHistogramMem0ReadMode == 1);
            trigger = m_RxFpga.Status.FMTInBuffer0 == 1;
          }
          else
          {
            found = (this.m_RxFpga.Status.FFTHistogramMem1ReadMode == 1);
            trigger = m_RxFpga.Status.FMTInBuffer1 == 1;
          }
        }
        numberOfFFTs = this.m_RxFpga.NumberOfFFTs.ReadRegister(m_RTSABufferInfo.CurrentOutputBuffer);
        return numberOfFFTs;
      }
      return 0;
    }

    /// <summary>
    /// Aborts capture and correctly leaves the hardware in a reset mode. 
    /// </summary>
    /// <remarks>
    /// Returns true when the capture is ended gracefully.
    /// </remarks>
    /// <param name="abortEvent">A WaitHandle that will abort this call if it returns true while about.</param>
    public bool StopRTSA(WaitHandle abortEvent)
    {
      bool found = false;
      bool success = false;
      // Returns true only when a histogram FIFO still reports data after the engines are shut
      // down.
      if (this.RTSA.Available && (this.RTSA.ActiveMeasurements != RTSA.MeasurementType.None))
      {
        if (!m_RTSA.AutoSwapping && CheckRTSABuffers(abortEvent))
        {
          FlushRTSABuffers(abortEvent);
        }
        if ((this.RTSA.ActiveMeasurements & RTSA.MeasurementType.Persistence) != 0)
        {
          this.m_RxFpga.Control.Pulse(RxFpga.ControlRegister.Bits.Meas0_ForceIdle | RxFpga.ControlRegister.Bits.Meas1_ForceIdle);
        }
        this.m_RxFpga.FFTControl.FFTTraceMemEnable = 0;
        this.m_RxFpga.FFTControl.Apply(true);
        this.m_RxFpga.PVTControl.TraceEnable = 0;
        this.m_RxFpga.PVTControl.Apply(true);
        this.m_RxFpga.PVTControl.TriggerEnable = 0;
        this.m_RxFpga.PVTControl.Apply(true);
        this.m_RxFpga.FMTControl.TriggerEnable = 0;
        this.m_RxFpga.FMTControl.Apply(true);
        this.m_RxFpga.FFTControl.FFTModeEnable = 0;
        this.m_RxFpga.FFTControl.Apply(true);
        if (!this.m_RTSA.AutoSwapping)
        {
          // Waits for post-trigger completion or a buffer in read mode. abortEvent must not be
          // null.
          while (!found && !abortEvent.WaitOne(0))
          {
            if (this.RTSAPostTriggerComplete())
            {
              found = true;
            }
            else
            {
              this.m_RxFpga.Status.Read();
              found = (this.m_RxFpga.Status.FFTHistogramMem0ReadMode == 1 || this.m_RxFpga.Status.FFTHistogramMem1ReadMode == 1);
            }
          }
        }
        if (CheckRTSABuffers(abortEvent))
        {
          success = true;
        }
      }
      return success;
    }

    /// <summary>
    /// Availability is read from hardware once per settings object. Later capability changes are
    /// not seen here.
    /// </summary>
    private void SetupAPD(Apd apd)
    {
      if (!apd.Initialized)
      {
        if (!m_RxFpga.HaveCapability(RxFpga.Capability.Initialized))
        {
          m_RxFpga.SetCapability();
        }
        if (m_RxFpga.HaveCapability(RxFpga.Capability.APD))
        {
          apd.Available = true;
        }
        apd.Initialized = true;
      }
    }

    private void SetupRTSA(RTSA rtsa)
    {
      if (!rtsa.Initialized)
      {
        if (!m_RxFpga.HaveCapability(RxFpga.Capability.Initialized))
        {
          m_RxFpga.SetCapability();
        }
        if (m_RxFpga.HaveCapability(RxFpga.Capability.RTSA))
        {
          rtsa.Available = true;
        }
        if (m_RxFpga.HaveCapability(RxFpga.Capability.RTSAAutoBufferSwap))
        {
          rtsa.AutoSwapAvailable = true;
        }
        if (m_RxFpga.HaveCapability(RxFpga.Capability.RTSACompressedOverflowHistogram))
        {
          rtsa.CompressedOverflowHistogramAvailable = true;
        }
        if (m_RxFpga.HaveCapability(RxFpga.Capability.RTSAWaitForCapTransferDone))
        {
          rtsa.WaitForCapTransferDoneAvailable = true;
        }
        rtsa.Initialized = true;
      }
    }

    private void SetupSegmentedCapture(SegmentedCapture segCapture)
    {
      if (!segCapture.Initialized)
      {
        if (!m_RxFpga.HaveCapability(RxFpga.Capability.Initialized))
        {
          m_RxFpga.SetCapability();
        }
        if (m_RxFpga.HaveCapability(RxFpga.Capability.SegmentedCapture))
        {
          segCapture.Available = true;
        }
        segCapture.Initialized = true;
      }
    }
    /// <summary>
    /// Resets the RTSA histogram buffers, counters and demodulator and is useful before starting yet another capture after an abort().
    /// </summary>
    public bool ResetRTSA()
    {
      if (!m_RTSA.AutoSwapping)
      {
        RxFpga.Status.Read();
        if ((RxFpga.Status.FFTHistogramMem0ReadMode == 1) || (RxFpga.Status.FFTHistogramMem1ReadMode == 1))
        {
          try
          {
            // A null abort event means the flush cannot be aborted, only time out.
            FlushRTSABuffers(null);
          }
          catch (AbortException)
          {
            PhysicsTrace.Trace(TraceEventType.Information, "ResetRTSA: Aborted during flush");
            return false;
          }
          catch (TimeoutException)
          {
            PhysicsTrace.Trace(TraceEventType.Information, "ResetRTSA: Timed out during flush");
          }
        }

      }
      else
      {
        if (CheckRTSABuffers(null))
        {
          FlushRTSABuffers(null);
        }
      }
      // Same hardware-dependent command value as the RTSA apply path.
      if (m_hwType == HardwareType.Wbdif)
      {
        m_RxFpga.Command.Write((int)FastCapSize);
      }
      else
      {
        m_RxFpga.Command.Write(0x200000);
      }
      return true;
    }

    private void SetupEMC(EMC emc)
    {
      if (!emc.Initialized)
      {
        if (!m_RxFpga.HaveCapability(RxFpga.Capability.Initialized))
        {
          m_RxFpga.SetCapability();
        }
        if (m_RxFpga.HaveCapability(RxFpga.Capability.EMC))
        {
          emc.Available = true;
        }
        emc.Initialized = true;
      }
    }

    /// <summary>
    /// Restarting this mode ensures that the data path is settled before starting capture.
    /// </summary>
    /// <param name="emc">An EMC object, which holds information about whether or not the Emission Mask Checking is paused</param>
    /// <param name="force">Forces the Apply() method to reapply all settings</param>
    /// <param name="allowDetectorReset">
    /// true: Detectors are resetted when STFFT engine is enabled,.
    /// false: Detectors are not resetted when STFFT engine is enabled,.
    /// Instead the Delaying state is intentionally omitted in the FSM.
    /// This is used for Max Hold mode (Emission Mask Checking) when the 
    /// measurement has paused before and there are masks to evaluate.
    /// The reason is to hold the bar readback on screen.
    /// </param>
    public void EMCPauseSTFFTEngine(EMC emc, bool force, int allowDetectorReset)
    {
      // Skipped when already paused, unless forced.
      if ((emc.Paused == false) || (force == true))
      {
        m_RxFpga.EMCTDSoftwareReset.EnableDetectorSettlingDelay = 1;
        m_RxFpga.EMCTDSoftwareReset.AllowDetectorReset = allowDetectorReset;
        m_RxFpga.EMCTDSoftwareReset.FIFOReset = 1;
        m_RxFpga.EMCTDSoftwareReset.ReceiverReset = 1;
        m_RxFpga.EMCTDSoftwareReset.Apply(force);
        emc.Paused = true;
      }
    }

    /// <summary>
    /// Resumes the Emission Mask Checking engine.
    /// </summary>
    public void EMCResumeSTFFTEngine(EMC emc, bool force)
    {
      // Skipped when already running, unless forced. ProgramSTFFTEngine is pulsed 1 then 0.
      if ((emc.Paused == true) || (force == true))
      {
        m_RxFpga.EMCTDSoftwareReset.EnableDetectorSettlingDelay = 1;
        m_RxFpga.EMCTDSoftwareReset.ReceiverReset = 0;
        m_RxFpga.EMCTDSoftwareReset.FIFOReset = 0;
        m_RxFpga.EMCTDSoftwareReset.Apply(force);
        m_RxFpga.EMCTDProgramSTFFTEngine.ProgramSTFFTEngine = 1;
        m_RxFpga.EMCTDProgramSTFFTEngine.Apply(force);
        m_RxFpga.EMCTDProgramSTFFTEngine.ProgramSTFFTEngine = 0;
        m_RxFpga.EMCTDProgramSTFFTEngine.Apply(force);
        emc.EMCCurrentState = EMC.EMCState.Run;
        emc.Paused = false;
      }
    }

    /// <summary>
    /// Gets meter readings for Emission Mask Checking
    /// </summary>
    /// <param name="meterData">The array to populate</param>
    /// <returns>true upon success</returns>
    public bool GetEMCMeterReadings(int numDetectors, double[] meterData, double rbw)
    {
      bool success = false;
      m_RxFpga.EMCTDMaxHoldDataAvailable.Read();
      // Readings are latched first, so all detectors come from one update. Only detectors 0 to 3
      // exist, and higher indices read 0.
      if (m_RxFpga.EMCTDMaxHoldDataAvailable.MaxHoldDataAvailable == 1)
      {
        m_RxFpga.EMCTDMaxHoldLatch.MaxHoldLatch = 1;
        m_RxFpga.EMCTDMaxHoldLatch.CurrentBarLatch = 0;
        m_RxFpga.EMCTDMaxHoldLatch.Apply(true);
        for (int i = 0; i < numDetectors; i++)
        {
          int temp = 0;
          switch (i)
          {
            case 0: { temp = m_RxFpga.EMCTDDet0MaxHold.Read(); } break;
            case 1: { temp = m_RxFpga.EMCTDDet1MaxHold.Read(); } break;
            case 2: { temp = m_RxFpga.EMCTDDet2MaxHold.Read(); } break;
            case 3: { temp = m_RxFpga.EMCTDDet3MaxHold.Read(); } break;
          }

          if (meterData != null && (i < meterData.Length))
          {
            double scaleFactor = ReceiverChannel.GetDataScaleFactor(ReceiverChannel.DataTypes.Complex);
            if (m_calFilterAutoScaling)
            {
              scaleFactor /= m_calFilterCoefScaleFactor;
            }
            double tempValue = (temp * scaleFactor * EMC.DetectorScaleFactors[i]);
            // A zero reading reports the noise floor at this bandwidth. Example: rbw 120 kHz gives
            // about -123.2.
            double power = -174 + 10 * System.Math.Log10(rbw);
            if (tempValue != 0)
            {
              // 10*log10(v²) + 10 is 20*log10|v| + 10. Example: v = 1 gives 10.
              power = 10 * System.Math.Log10(tempValue * tempValue) + 10;
            }
            meterData[i] = power;
          }
        }
        success = true;
      }
      return success;
    }

    /// <summary>
    /// Gets bar graph readings for Emission Mask Checking
    /// </summary>
    /// <param name="meterData">The array to populate</param>
    /// <returns>true upon success</returns>
    public bool GetEMCBarReadings(int numDetectors, double[] meterData, double rbw)
    {
      bool success = false;
      m_RxFpga.EMCTDMaxHoldDataAvailable.Read();
      if (m_RxFpga.EMCTDMaxHoldDataAvailable.CurrentBarDataAvailable == 1)
      {
        m_RxFpga.EMCTDMaxHoldLatch.CurrentBarLatch = 1;
        m_RxFpga.EMCTDMaxHoldLatch.MaxHoldLatch = 0;
        m_RxFpga.EMCTDMaxHoldLatch.Apply(true);
        for (int i = 0; i < numDetectors; i++)
        {
          int temp = 0;
          switch (i)
          {
            case 0: { temp = m_RxFpga.EMCTDDet0CurrentBar.Read(); } break;
            case 1: { temp = m_RxFpga.EMCTDDet1CurrentBar.Read(); } break;
            case 2: { temp = m_RxFpga.EMCTDDet2CurrentBar.Read(); } break;
            case 3: { temp = m_RxFpga.EMCTDDet3CurrentBar.Read(); } break;
          }

          if (meterData != null && (i < meterData.Length))
          {
            double scaleFactor = ReceiverChannel.GetDataScaleFactor(ReceiverChannel.DataTypes.Complex);
            if (m_calFilterAutoScaling)
            {
              scaleFactor /= m_calFilterCoefScaleFactor;
            }
            double tempValue = (temp * scaleFactor * EMC.DetectorScaleFactors[i]);
            double power = -174 + 10 * System.Math.Log10(rbw);
            if (tempValue != 0)
            {
              power = 10 * System.Math.Log10(tempValue * tempValue) + 10;
            }
            meterData[i] = power;
          }
        }
        success = true;
      }
      return success;
    }

    /// <summary>
    /// Read data from capture memory.
    /// </summary>
    /// <param name="channel">The receiver channel index</param>
    /// <param name="data">A double array to fill with samples</param>
    /// <param name="overload">A boolean value indicating if overload was present during the capture</param>
    public void GetData(int channel, out double[] data, out bool overload)
    {
      // The array is sized from the applied settings, not the pending ones.
      ReceiverChannel chan = m_appliedSettings.Channels[channel];
      data = new double[chan.DataLength];
      GetData(channel, data, out overload, 1.0, -1, null);
    }
    /// <summary>
    /// Read data from capture memory.
    /// </summary>
    /// <param name="channel">The receiver channel index</param>
    /// <param name="data">A byte array to fill with samples</param>
    /// <param name="overload">A boolean value indicating if overload was present during the capture</param>
    /// <param name="scaleFactor">A factor used to scale the data for output</param>
    /// <param name="msTimeout">The timeout before the capture is aborted</param>
    /// <param name="abortEvent">A WaitHandle event that will cause the capture to abort promptly if signalled</param>
    public void GetData(int channel, double[] data, out bool overload, double scaleFactor, int msTimeout, WaitHandle abortEvent)
    {
      GetData(channel, new ArraySegment<double>(data), out overload, scaleFactor, msTimeout, abortEvent);
    }

    /// <summary>
    /// Read data from capture memory.
    /// </summary>
    /// <param name="channel">The receiver channel index</param>
    /// <param name="data">A float array to fill with samples</param>
    /// <param name="overload">A boolean value indicating if overload was present during the capture</param>
    /// <param name="scaleFactor">A factor used to scale the data for output</param>
    /// <param name="msTimeout">The timeout before the capture is aborted</param>
    /// <param name="abortEvent">A WaitHandle event that will cause the capture to abort promptly if signalled</param>
    public void GetData(int channel, float[] data, out bool overload, double scaleFactor, int msTimeout, WaitHandle abortEvent)
    {
      GetData(channel, new ArraySegment<float>(data), out overload, scaleFactor, msTimeout, abortEvent);
    }

    /// <summary>
    /// Read data from capture memory.
    /// </summary>
    /// <param name="channel">The receiver channel index</param>
    /// <param name="data">An ArraySegment&lt;double&gt; to fill with samples.</param>
    /// <param name="overload">A boolean value indicating if overload was present during the capture</param>
    /// <param name="scaleFactor">A factor used to scale the data for output</param>
    /// <param name="msTimeout">The timeout before the capture is aborted</param>
    /// <param name="abortEvent">A WaitHandle event that will cause the capture to abort promptly if signalled</param>
    public unsafe void GetData(int channel, ArraySegment<double> data, out bool overload, double scaleFactor, int msTimeout, WaitHandle abortEvent)
    {
      overload = false;
      ReceiverChannel chan = m_appliedSettings.Channels[channel];
      int wordsToRead = Math.Min(data.Count, chan.DataLength);
      // Shift precedence makes this wordsToRead >> (Pack - 1 + m_DataDims). Example: pack 1, I/Q,
      // 2048 words gives 1024 samples.
      int samples = wordsToRead >> chan.Pack - 1 + chan.m_DataDims;

      double[] dest = data.Array;
      fixed (double* pDest = &dest[data.Offset])
      {
        // Raw ints are read into the tail of the destination span and expanded in place by
        // ScaleData. For doubles with I/Q data, 2048 doubles take the back 8192 bytes.
        int* pRead = (int*)(pDest + wordsToRead) - 2 * samples;
        GetRawData(channel, new IntPtr(pRead), 2 * samples, msTimeout, abortEvent);
        scaleFactor *= chan.m_AccumScaleFactor;
        // Auto scaling divides out the factor that was multiplied into the cal filter
        // coefficients.
        if (m_calFilterAutoScaling)
        {
          scaleFactor /= m_calFilterCoefScaleFactor;
        }
        ReceiverChannel.ScaleData(new IntPtr(pRead), new ArraySegment<double>(dest, data.Offset, wordsToRead), chan.m_DataType, chan.m_DataSampleSize, scaleFactor, ref overload);
      }
    }

    /// <summary>
    /// Read data from capture memory.
    /// </summary>
    /// <param name="channel">The receiver channel index</param>
    /// <param name="data">An ArraySegment&lt;float&gt; to fill with samples</param>
    /// <param name="overload">A boolean value indicating if overload was present during the capture</param>
    /// <param name="scaleFactor">A factor used to scale the data for output</param>
    /// <param name="msTimeout">The timeout before the capture is aborted</param>
    /// <param name="abortEvent">A WaitHandle event that will cause the capture to abort promptly if signalled</param>
    public unsafe void GetData(int channel, ArraySegment<float> data, out bool overload, double scaleFactor, int msTimeout, WaitHandle abortEvent)
    {
      overload = false;
      ReceiverChannel chan = m_appliedSettings.Channels[channel];
      int wordsToRead = Math.Min(data.Count, chan.DataLength);
      int samples = wordsToRead >> chan.Pack - 1 + chan.m_DataDims;

      float[] dest = data.Array;
      fixed (float* pDest = &dest[data.Offset])
      {
        float* pData = pDest + wordsToRead - 2 * samples;
        int* pRead = (int*)pData;
        GetRawData(channel, new IntPtr(pRead), 2 * samples, msTimeout, abortEvent);
        scaleFactor *= chan.m_AccumScaleFactor;
        if (m_calFilterAutoScaling)
        {
          scaleFactor /= m_calFilterCoefScaleFactor;
        }
        ReceiverChannel.ScaleData(new IntPtr(pRead), new ArraySegment<float>(dest, data.Offset, wordsToRead), chan.m_DataType, chan.m_DataSampleSize, scaleFactor, ref overload);
      }
    }

    /// <summary>
    /// Read raw 32-bit packed data from capture memory.
    /// </summary>
    /// <param name="channel">The receiver channel index</param>
    /// <param name="rawData">An int array to fill with samples</param>
    public void GetRawData(int channel, int[] rawData)
    {
      GetRawData(channel, rawData, -1, null);
    }
    /// <summary>
    /// Read raw 32-bit packed data from capture memory.
    /// </summary>
    /// <param name="channel">The receiver channel index</param>
    /// <param name="rawData">An int array to fill with samples</param>
    /// <param name="msTimeout">The timeout before the capture is aborted</param>
    /// <param name="abortEvent">A WaitHandle event that will cause the capture to abort promptly if signalled</param>
    public void GetRawData(int channel, int[] rawData, int msTimeout, WaitHandle abortEvent)
    {
      // Reads at most the applied raw length, even if the array is larger.
      int length = Math.Min(m_appliedSettings.Channels[channel].m_DataLen, rawData.Length);
      uint targetIndex = (uint)(channel == 0 ? Port.Target.DataIq0 : Port.Target.DataIq1);
      IOPort.ReadFifo(Port.BuildTarget(Port.RX, targetIndex), length, rawData, 0, msTimeout, abortEvent);
    }

    /// <summary>
    /// Read raw 32-bit packed data from capture memory.
    /// </summary>
    /// <param name="channel">The receiver channel index</param>
    /// <param name="rawData">An int ArraySegment to fill with data from memory</param>
    /// <param name="msTimeout">The timeout before the capture is aborted</param>
    /// <param name="abortEvent">A WaitHandle event that will cause the capture to abort promptly if signalled</param>
    public void GetRawData(int channel, ArraySegment<int> rawData, int msTimeout, WaitHandle abortEvent)
    {
      uint targetIndex = (uint)(channel == 0 ? Port.Target.DataIq0 : Port.Target.DataIq1);
      IOPort.ReadFifo(Port.BuildTarget(Port.RX, targetIndex), rawData.Count, rawData.Array, rawData.Offset, msTimeout, abortEvent);
    }

    /// <summary>
    /// Read raw 32-bit packed data from capture memory.
    /// </summary>
    /// <param name="channel">The receiver channel index</param>
    /// <param name="rawData">An intPtr to fill with data from memory</param>
    /// <param name="length">The number of bytes to read</param>
    /// <param name="msTimeout">The timeout before the capture is aborted</param>
    /// <param name="abortEvent">A WaitHandle event that will cause the capture to abort promptly if signalled</param>
    public void GetRawData(int channel, IntPtr rawData, int length, int msTimeout, WaitHandle abortEvent)
    {
      uint targetIndex = (uint)(channel == 0 ? Port.Target.DataIq0 : Port.Target.DataIq1);
      IOPort.ReadFifo(Port.BuildTarget(Port.RX, targetIndex), length, rawData, msTimeout, abortEvent);
    }
    /// <summary>
    /// Gets the number of samples for which demodulator control was inhibited when the last capture completed.
    /// </summary>
    public ulong GetTriggerTime()
    {
      return m_RxFpga.TrigTime.Read();
    }

    ///<summary>
    /// Returns the 8 tag data values written to capture memory in response to a trigger event.
    /// </summary>
    /// <param name="channelIndex">The zero-based channel index</param>
    /// <param name="segment">A CaptureMemorySegment object to provide addressing context to the data read</param>
    /// <returns>A standard System.Int32 array of 8 words</returns>
    internal int[] ReadTagData(int channelIndex, CaptureMemorySegment segment)
    {
      RxFpga.MultiCapReadRegisters mc;
      int index;
      if (channelIndex == 0)
      {
        mc = m_RxFpga.MultiCap0Read;
        index = (int)(RxFpga.CommandValues.DSP_BEGIN_MC0_RCV);
      }
      else
      {
        mc = m_RxFpga.MultiCap1Read;
        index = (int)(RxFpga.CommandValues.DSP_BEGIN_MC1_RCV);
      }
      m_pPort.Mutex.WaitOne();
      try
      {
        m_pPort.BeginBuffering();
        mc.Tag = 1;
        mc.RdAddr = (int)(segment.TagAddress);
        mc.TagRdMask = segment.TagLogSize;
        mc.Apply(false);
        m_RxFpga.Command.Write(index);
        // Example: TagLogSize 2 gives 8 ints.
        int length = 1 << (segment.TagLogSize + 1);     // 8 ints, 4 words of 2 ints each
        int[] data = new int[length];
        // Fixed 100 ms timeout with no abort event.
        IOPort.ReadFifo(Port.BuildTarget(Port.RX, (uint)Port.Target.DataIq0 + (uint)channelIndex), length, data, 0, 100, null);
        return data;
      }
      finally
      {
        m_pPort.EndBuffering();
        m_pPort.Mutex.ReleaseMutex();
      }
    }

    /// <summary>
    /// Read the value of a user loadable register in the receiver
    /// </summary>
    /// <param name="index">The register index: 0 to 15</param>
    public int ReadUserRegister(int index)
    {
      return m_RxFpga.User.ReadRegister(index);
    }

    /// <summary>
    /// Set the systick on the sandbox board to to the value set with a call to SetTimer.
    /// </summary>
    public void SetMarkEvent()
    {
      m_RxFpga.Command.Write(ActivePort, (int)FastCapSize);
    }
    /// <summary>
    /// Sets a tick counter in the receiver that is used to time deadlines contained in commands
    /// </summary>
    /// <param name="ticks">The value at which time commands with this deadline value will be executed</param>
    public void SetTimer(uint ticks)
    {
      m_RxFpga.Timer.Value = (int)ticks;
      m_RxFpga.Timer.Apply(ActivePort, true);
    }
    /// <summary>
    /// Set the receiver to begin recording the number of samples of trigger inhibit that occur.
    /// </summary>
    public void SetTriggerTimeCounter(ulong increment)
    {
      m_RxFpga.TrigTime.Write(ActivePort, increment);
    }

    /// <summary>
    /// Initiate data capture.
    /// </summary>
    public void Start()
    {
      Start(this);
    }
    /// <summary>
    /// Initiate data capture according to the provided ReceiverSettings object
    /// </summary>
    public void Start(ReceiverSettings setup)
    {
      IPort port = ActivePort;
      port.Mutex.WaitOne();
      try
      {
        // RTSA sub-engines configured by Apply are enabled here, and the buffer bookkeeping is
        // reset for the new run.
        if (RTSA.Available)
        {
          m_RTSABufferInfo.Reset();
          RTSA.FMTTriggerState = RTSA.FMTTriggerStateType.idle;
          if (m_RxFpga.FMTControl.Enabled)
          {
            m_RxFpga.FMTControl.TriggerEnable = 1;
            m_RxFpga.FMTControl.Apply(false);
          }
          if (m_RxFpga.PVTControl.TriggerEnabled)
          {
            m_RxFpga.PVTControl.TriggerEnable = 1;
            m_RxFpga.PVTControl.Apply(false);
          }
          if (m_RxFpga.PVTControl.Enabled)
          {
            m_RxFpga.PVTControl.TraceEnable = 1;
            m_RxFpga.PVTControl.Apply(true);
          }

          if (m_RxFpga.FFTControl.TraceEnabled)
          {
            m_RxFpga.FFTControl.FFTTraceMemEnable = 1;
            m_RxFpga.FFTControl.Apply(false);
          }
          if (m_RxFpga.FFTControl.Enabled)
          {
            // make sure that multi-capture is ready to be begin capturing before the RTSA
            // enable is pulsed, or else some initial data may come from the previous capture
            if (m_RxFpga.SegmentedCaptureControl.Enabled)
            {
              m_RxFpga.Command.Write(port, (int)FastCapSize);
            }

            m_RxFpga.FFTControl.FFTHistogramMemoryNumber = 0;
            m_RxFpga.FFTControl.Apply(true);

            //Turn on RTSA after the FFTHistogramMemoryNumber register is set to 0, since the state
            //machines start when the RTSA is enabled. The apply is to ensure that the register really 
            //gets set to zero before pulsing the enable bit.
            m_RxFpga.FFTControl.FFTModeEnable = 1;
            m_RxFpga.FFTControl.Apply(false);
          }
        }
        if (SegmentedCapture.Available && m_RxFpga.SegmentedCaptureControl.Enabled)
        {
          m_RxFpga.SegmentedCaptureControl.Enable = 1;
          m_RxFpga.SegmentedCaptureControl.Apply(false);
          
        }
        // Arming happens only as sync master and not while holdoff is already running.
        if (!m_holdoffRunning && setup.SyncMode == SyncModes.Master)
        {
          m_RxFpga.Command.Write(port, (int)RxFpga.CommandValues.DSP_TRIG_TRIG_ARM);
        }
        // must begin holdoff after trigger arming, or a race condition edge appears as
        //  some latching nets in adc channels may not have reset.
        if (m_holdoffMode)
        {
          m_RxFpga.Command.Write(port, (int)RxFpga.CommandValues.DSP_TRIG_HOLDOFF_UNLOCK);
          m_holdoffRunning = true;
        }

      }
      finally
      {
        port.Mutex.ReleaseMutex();
      }
    }
    /// <summary>
    /// Request data via DMA for one or both channels after capture is done
    /// </summary>
    public void StartDataOutput(int channel, int offset, int length)
    {
      ReceiverChannel chan = m_appliedSettings.Channels[channel];
      // The divisor is 1 for 64-bit samples and 2 otherwise. Offset and length are converted by
      // it. Example: length 1000 gives 1000 or 500 samples.
      int lenBytes = (chan.m_DataSampleSize == ReceiverChannel.DataSizes.Size64Bits) ? 1 : 2;
      int samples = length / lenBytes;
      chan.m_AppliedCaptureSize = samples;
      chan.m_DataLen = samples * 2;
      if (chan.m_captureBlockIndex != 2  //Not FastCapture
        && m_RxFpga.HaveCapability(RxFpga.Capability.MultiCapture))
      {
        var mc = (chan.m_captureBlockIndex == 0) ? m_RxFpga.MultiCap0Read : m_RxFpga.MultiCap1Read;
        mc.Offset = 1;
        mc.RdLen = (length / lenBytes) - 1;
        int addrMask = ((1 << 30) - 1);
        mc.RdAddr = (chan.m_captureOffset + (offset / lenBytes)) & addrMask;
        mc.Tag = 0;
        m_pPort.Mutex.WaitOne();
        try
        {
          m_pPort.BeginBuffering();
          mc.Apply(false);
          int command = (chan.m_captureBlockIndex == 0) ? (int)RxFpga.CommandValues.DSP_BEGIN_MC0_RCV : (int)RxFpga.CommandValues.DSP_BEGIN_MC1_RCV;
          m_RxFpga.Command.Write(command);
        }
        finally
        {
          m_pPort.EndBuffering();
          m_pPort.Mutex.ReleaseMutex();
        }
      }
      else
      {
        RxFpga.CaptureBaseRegisters cap;
        int command;
        switch (chan.m_captureBlockIndex)
        {
          case 0: { cap = m_RxFpga.Cap0; command = (int)RxFpga.CommandValues.DSP_BEGIN_CAP0_RCV; } break;
          case 1: { cap = m_RxFpga.Cap1; command = (int)RxFpga.CommandValues.DSP_BEGIN_CAP1_RCV; } break;
          default:
            {
              cap = m_RxFpga.FastCap;     // all fastcap data is seen as coming from target 2, Cap0
              command = (int)RxFpga.CommandValues.DSP_BEGIN_FAST_CAP_RCV;
            }
            break;
        }
        // Persistence data is always read from Cap0 with clear-on-read.
        if ((m_RTSA.ActiveMeasurements & RTSA.MeasurementType.Persistence) != 0)
        {
          cap = m_RxFpga.Cap0;
          command = (int)RxFpga.CommandValues.DSP_BEGIN_CAP0_RCV;
          cap.ReadClr = 1;
        }
        else
        {
          cap.ReadClr = 0;
        }
        cap.Offset = chan.m_captureOffset + offset / lenBytes;
        cap.Len = (length / lenBytes) - 1;
        // The mode change is recorded so the next Apply restores the capture mode.
        if (cap.Mode != 0)
        {
          cap.Mode = 0;
          m_NeedApply |= ApplyMasks.ApplyFpga;
        }
        // comand is sequential with paused capture, so need to use port-lock mechanism
        m_pPort.Mutex.WaitOne();
        try
        {
          m_pPort.BeginBuffering();
          cap.Apply(false);
          m_RxFpga.Command.Write(command);
        }
        finally
        {
          m_pPort.EndBuffering();
          m_pPort.Mutex.ReleaseMutex();
        }
      }
    }

    /// <summary>
    /// Request data via DMA for one or both channels after capture is done
    /// </summary>
    public void StartDataOutput(int channelIndex, CaptureSettings settings, int offset, int length)
    {
      ReceiverChannel chan = m_Channels[channelIndex];
      chan.m_AppliedCaptureSize = length;
      chan.m_DataLen = length * 2;
      RxFpga.MultiCapReadRegisters mc;
      int command;
      if (channelIndex == 0)
      {
        mc = m_RxFpga.MultiCap0Read;
        command = (int)RxFpga.CommandValues.DSP_BEGIN_MC0_RCV;
      }
      else
      {
        mc = m_RxFpga.MultiCap1Read;
        command = (int)RxFpga.CommandValues.DSP_BEGIN_MC1_RCV;
      }
      CaptureMemorySegment seg = settings.Channel[channelIndex].CaptureSegment;
      m_pPort.Mutex.WaitOne();
      try
      {
        m_pPort.BeginBuffering();
        int[] data = ReadTagData(channelIndex, seg);
        mc.Tag = 0;
        mc.Offset = 0;
        int addrMask = (1 << seg.LogSize) - 1;
        int addrOrMask = ~addrMask;
        int captureReadOffset = settings.Channel[channelIndex].CaptureReadOffset;
        // Keeps the tag address's segment bits and wraps the read position inside the segment.
        // Example: LogSize 20, tag 0x00345678, offset -16 gives 0x00345668.
        mc.RdAddr = (data[0] & addrOrMask) | ((data[0] + captureReadOffset + offset) & addrMask);
        mc.RdMask = seg.LogSize;
        mc.RdLen = length - 1;
        mc.Apply(false);
        m_RxFpga.Command.Write(command);
      }
      finally
      {
        m_pPort.EndBuffering();
        m_pPort.Mutex.ReleaseMutex();
      }
    }

    /// <summary>
    /// Starts reading histogram data out of capture memory 0, clearing it as it is read.
    /// </summary>
    public void StartHistogramDataFlush(int offset, int length)
    {
      ReceiverChannel chan = m_appliedSettings.Channels[0];
      int lenBytes = 1;
      int samples = length / lenBytes;
      chan.m_AppliedCaptureSize = samples;
      chan.m_DataLen = samples * 2;

      RxFpga.CapRegisters cap = m_RxFpga.Cap0;
      int command = (int)RxFpga.CommandValues.DSP_BEGIN_CAP0_RCV;
      // Example: 1024 MB gives 32, so mask = ~31 & 0xff = 0xE0.
      int flushMask = (~((m_memorySizeMBytes >> 5) - 1)) & 0xff;
      int flushBase = 0;
      cap.Mask = flushMask;
      cap.BaseA = flushBase;
      cap.OrMask = flushMask;
      cap.BaseB = flushBase;
      cap.RTSAHistogramPacking = 0;
      cap.Offset = chan.m_captureOffset + offset / lenBytes;
      cap.Len = length / lenBytes - 1;
      cap.Mode = (int)RxFpga.CaptureBaseRegisters.CaptureModes.Fifo1024;
      cap.ReadClr = 1;

      m_RxFpga.Mux.Enable = MuxConnections.FromCap0_ToProc1;
      m_RxFpga.Mux.Pause = MuxConnections.None;
      m_NeedApply |= ApplyMasks.ApplyFpga;
      // The mux and Cap0 are left in flush configuration, so the next Apply must rewrite
      // everything.
      m_NeedApply = ApplyMasks.ApplyAll;
      m_pPort.Mutex.WaitOne();
      try
      {
        m_pPort.BeginBuffering();
        m_RxFpga.Command.Write((int)RxFpga.CommandValues.DSP_FLUSH_CAP0);
        m_RxFpga.Mux.Apply(false);
        cap.Apply(false);
        m_RxFpga.Command.Write(command);
      }
      finally
      {
        m_pPort.EndBuffering();
        m_pPort.Mutex.ReleaseMutex();
      }
    }

    /// <summary>
    /// Stop data capture.
    /// </summary>
    /// <remarks>
    /// Once stopped, the capture must be reinitiated by calling Apply() and Start().
    /// </remarks> 
    public void Stop()
    {
      m_pPort.Mutex.WaitOne();
      try
      {
        m_pPort.BeginBuffering();
        if (SegmentedCapture.Enabled)
        {
          m_RxFpga.SegmentedCaptureControl.Enable = 0;
          m_RxFpga.SegmentedCaptureControl.Apply(false);
        }
        // Holdoff is suspended during the stop sequence and restored afterwards, so the restart
        // keeps its configured holdoff.
        uint holdoff = 0;
        if (m_holdoffMode)
        {
          holdoff = m_RxFpga.Adc.TrigHold;
          m_RxFpga.Adc.TrigHold = 0;
          m_RxFpga.Adc.Apply(true);
          m_holdoffRunning = false;
        }
        //Order matters here
        m_RxFpga.Control.Pulse(RxFpga.ControlRegister.Bits.Meas0_ForceIdle | RxFpga.ControlRegister.Bits.Meas1_ForceIdle);
        m_Feldspar.Trigger(Feldspar.TriggerRegister.ResetResampleTime | Feldspar.TriggerRegister.ResetFilter);
        m_RxFpga.Command.Write((int)RxFpga.CommandValues.DSP_FLUSH_CAP0 | (int)RxFpga.CommandValues.DSP_FLUSH_CAP1 | (int)RxFpga.CommandValues.DSP_FLUSH_FAST_CAP);
        int commandValue = 0x60;
        m_pPort.WriteRegister(Port.COMMAND3B(Port.RX, 0, RxFpga.dmaCmdAddr), commandValue);
        if (holdoff != 0)
        {
          m_RxFpga.Adc.TrigHold = holdoff;
          m_RxFpga.Adc.Apply(true);
        }
        if (m_SyncMode == SyncModes.Paired)
        {
          m_RxFpga.Control.AIF255Mark0 = 0;       // new behavior to disable synchronized capture mode.
          m_RxFpga.Control.AIF255Mark1 = 0;
          m_RxFpga.Control.Apply(false);			// avoid erroneous mark0/1 events
          // Paired marks are disabled on stop, so the next Apply must reprogram the sync scope.
          m_NeedApply |= ApplyMasks.ApplySyncScope;
        }
      }
      finally
      {
        m_pPort.EndBuffering();   // this has to be completed before freeing the interlock, or else other thread will see dangling code stubs
        m_pPort.Mutex.ReleaseMutex();
      }
    }
    /// <summary>
    /// Enable the receiver's trigger circuitry.
    /// </summary>
    public void Trigger()
    {
      IPort port = ActivePort;
      port.Mutex.WaitOne();
      try
      {
        m_RxFpga.Command.Write(port, (int)RxFpga.CommandValues.DSP_TRIG_SWTRIG_ARM);
      }
      finally
      {
        port.Mutex.ReleaseMutex();
      }
    }
    /// <summary>
    /// Causes the specified receiver channel reference clock to be shifted in time
    /// thereby sliding the apparent data in time, but not in phase.
    /// </summary>
    /// <param name="delta">Number of seconds to delay or advance the data. Delta>0 advances data in the processing of the receiver's input.</param> 
    /// <param name="channel">A zero or one-valued index to specify which channel to modify</param>
    public void TimeShift(double delta, int channel)
    {
      ReceiverChannel chan = m_appliedSettings.Channels[channel];
      double nco1LoaderBoardClk = chan.m_InputSampleRate / m_feldsparCclkRate;
      // delta becomes input samples. Example: input 100 MHz, output 10 MHz scales by 10.
      delta *= this.m_appliedSettings.Channels[channel].m_InputSampleRate / this.m_appliedSettings.Channels[channel].m_SampleRate;
      m_Feldspar.TimeShift(delta, channel, nco1LoaderBoardClk);
    }
    /// <summary>
    /// Causes the specified receiver channel carrier to be phase rotated.
    /// </summary>
    /// <param name="delta">Number of radians to phase rotate the data. Delta > 0 rotates data "clockwise".</param> 
    /// <param name="channel">A zero or one-valued index to specify which channel to modify</param>
    public void PhaseShift(double delta, int channel)
    {
      m_Feldspar.PhaseShift(delta, channel, 1);
    }
    /// <summary>
    /// Same as .Trigger(), but triggers can be armed separately only if channels is 1 or 2
    /// </summary>
    public void TriggerArm(int channels)
    {
      int armCommand = 0;
      ReceiverChannel.TriggerSources triggerSource;
      SyncScopes syncScope = m_appliedSettings.SyncScope;
      bool newTrig = m_RxFpga.HaveCapability(RxFpga.Capability.NewTriggerDefs);
      // Bit 0 arms channel 0 and bit 1 arms channel 1. Sources outside the measurement block use
      // the global arm unless newer trigger definitions are present.
      if ((channels & 1) != 0)
      {
        triggerSource = m_appliedSettings.Channels[0].TriggerSource;
        armCommand |= ((MeasBlockTrigger(syncScope, triggerSource) || newTrig) ? (int)RxFpga.CommandValues.DSP_TRIG_M0_ARM : (int)RxFpga.CommandValues.DSP_TRIG_GLOBAL);
      }
      if ((channels & 2) != 0)
      {
        triggerSource = m_appliedSettings.Channels[1].TriggerSource;
        armCommand |= ((MeasBlockTrigger(syncScope, triggerSource) || newTrig) ? (int)RxFpga.CommandValues.DSP_TRIG_M1_ARM : (int)RxFpga.CommandValues.DSP_TRIG_GLOBAL);
      }
      m_pPort.Mutex.WaitOne();
      try
      {
        m_RxFpga.Command.Write(ActivePort, armCommand);
      }
      finally
      {
        m_pPort.Mutex.ReleaseMutex();
      }
    }

    /// <summary>
    /// Polls the readout registers to compute the trigger offsets associated with the last capture.
    /// </summary>
    /// <param name="trigOffset0">The offset in samples to align determined to align channel A with channel B</param>
    /// <param name="trigOffset1">The offset in samples to align determined to align channel B with channel A</param>
    /// <remarks>
    /// These values can be added to a Time() or Phase() call to compensate for slight trigger timing variations
    /// resulting from the acquisition conditions. 
    /// </remarks>
    public void GetTriggerAdjustments(out double trigOffset0, out double trigOffset1)
    {
      TriggerAdjustment adj = GetTriggerAdjustments();
      // Sync trigger delay less half the ADC packing delay, in input samples, converted per
      // channel by its output/input rate ratio.
      double f = (adj.SyncTrigDelay - 0.5 * adj.AdcPackingDelay);		// removes halfsample adjustment when using complex capture
      {
        ReceiverChannel refChan = m_appliedSettings.Channels[0];
        trigOffset0 = adj.FeldsparDelay0 + adj.MeasTrigDelay0 + f * refChan.SampleRate / refChan.InputSampleRate;
      }
      {
        ReceiverChannel refChan = m_appliedSettings.Channels[1];
        trigOffset1 = adj.FeldsparDelay1 + adj.MeasTrigDelay1 + f * refChan.SampleRate / refChan.InputSampleRate;
      }
    }

    /// <summary>
    /// Polls the readout registers to compute the trigger offsets associated with a particular capture segment.
    /// </summary>
    /// <param name="channelIndex">Indicates which channel's information should be used in the trigger adjustment offset computation</param>
    /// <param name="segment">The segment to retrieve trigger adjustment information for</param>
    /// <param name="settings">The CaptureSettings structure that describes the capture depths and other parameters</param>
    /// <param name="trigOffset0">The offset in samples to align channel A with channel B</param>
    /// <param name="trigOffset1">The offset in samples to align channel B with channel A</param>
    /// <remarks>
    /// These values can be added to a Time() or Phase() call to compensate for slight trigger timing variations
    /// resulting from the acquisition conditions. 
    /// </remarks>
    public void GetTriggerAdjustments(int channelIndex, CaptureMemorySegment segment, CaptureSettings settings, out double trigOffset0, out double trigOffset1)
    {
      TagTriggerState tagState = new TagTriggerState(ReadTagData(channelIndex, segment));
      bool channel0inUse = settings.Channel[0].InputDataSelect != ReceiverChannel.DataSelection.Off;   //handle cases in which receiver settings may differ
      bool channel1inUse = settings.Channel[1].InputDataSelect != ReceiverChannel.DataSelection.Off;

      bool usingSandboxTrigger = UsingSandboxTrigger(settings);
      bool usingSandboxTriggerRxSet = usingSandboxTrigger && channel0inUse && channel1inUse;

      bool channel0Trigged = channel0inUse && MeasBlockTrigger(settings.SyncScope, settings.Channel[0].TriggerSource);
      bool channel1Trigged = channel1inUse && MeasBlockTrigger(settings.SyncScope, settings.Channel[1].TriggerSource);

      // Sync scopes numbered 2 and up are treated as paired.
      bool paired = (int)settings.SyncScope >= 2;

      double packingAdjust = 0;
      double differentialFeldspar0Delay = 0;
      double differentialFeldspar1Delay = 0;
      double differentialMeasTrigDelay0 = 0;
      double differentialMeasTrigDelay1 = 0;

      RxFpga.MagTrigDelayRegister magTrigDelay = new RxFpga.MagTrigDelayRegister(null, 0);
      magTrigDelay.Value = tagState.MagTrigDelay;

      // differential magnitude trigger becomes weird when the trigger actually happens before sample 128 i.e. when capture is paired and
      // the trigger source is cross-trigger (and/or Sandbox)) it is preferred to compare against cap(0)/cap(1) read pointer difference
      //
      //   CTT  Det  Ex
      //    x   -   0     Magnitude, measured delay may be negative case when trigger happens earlier than CP128 tag
      //    -   0   x     Magnitude, ditto
      //    0   -   x     MagnitudeXT, cap(0) trigger, adjust cap(1) offset, may be negative otherwise
      //    -   1   x     MagnitudeXT, cap(1) trigger adjust cap(0) offset, may be negative otherwise
      //    x   x   -     PairedCap(0)
      //    x   x   0     PairedCap(1)

      if (usingSandboxTriggerRxSet)
      {
        // Sample counts are in packed words, so they are multiplied back to samples.
        UInt32 sampCount0 = tagState.Meas0SampCount * (uint)settings.Channel[0].Pack;
        UInt32 sampCount1 = tagState.Meas1SampCount * (uint)settings.Channel[1].Pack;
        if (channel0Trigged)
        {
          differentialMeasTrigDelay0 = magTrigDelay.Meas0MagTrigDelay;
          double adjustedDelay0 = (sampCount0 - (uint)differentialMeasTrigDelay0) / settings.Channel[0].SampleRate;
          differentialMeasTrigDelay1 = (sampCount1 / settings.Channel[1].SampleRate - adjustedDelay0) * settings.Channel[1].SampleRate;
        }
        else
        {
          differentialMeasTrigDelay1 = magTrigDelay.Meas1MagTrigDelay;
          double adjustedDelay1 = (sampCount1 - (uint)differentialMeasTrigDelay1) / settings.Channel[1].SampleRate;
          differentialMeasTrigDelay0 = (sampCount0 / settings.Channel[0].SampleRate - adjustedDelay1) * settings.Channel[0].SampleRate;
        }
      }
      else if (channel0Trigged)
      {
        if (usingSandboxTrigger)
        {
          differentialMeasTrigDelay0 = magTrigDelay.Meas0MagTrigDelay;
        }
      }
      else if (channel1Trigged)
      {
        if (usingSandboxTrigger)
        {
          differentialMeasTrigDelay1 = magTrigDelay.Meas1MagTrigDelay;
        }
      }
      else  // all the feldspar processing
      {                // the sample rate scaling to the feldspar MHz clock is important when filtering is applied
        int phaseState;
        int complexDecimateState;
        int outputDecimateState;
        double gMAC_Clock_Per_Sample = (1 + settings.InFilterDecimation);

        if (channel0inUse)
        {
          int filterState0 = tagState.InputFilterState & 3;
          phaseState = tagState.ResamplerTimeA;
          // (x << 8) >> 8 sign-extends the low 24 bits. Example: 0x00FFFFFF gives -1.
          complexDecimateState = ((tagState.DecimationStateA << 8) >> 8);
          outputDecimateState = tagState.OutputFilterState & 7;
          int decimationSetting = settings.Channel[0].OutFilterDecimation + 1;
          double sampleRateRatio = settings.Channel[0].SampleRate / settings.Channel[0].InputSampleRate;
          // Resampler phase is in units of 2^-22 MAC clocks and decimation phase in units of
          // 2^-23.
          differentialFeldspar0Delay = (filterState0 + phaseState * gMAC_Clock_Per_Sample / (1 << 22)) * sampleRateRatio
            + (outputDecimateState - complexDecimateState / (double)(1 << 23)) / decimationSetting;
        }
        if (channel1inUse)
        {
          int filterState1 = (tagState.InputFilterState >> 2) & 3;
          phaseState = tagState.ResamplerTimeB;
          complexDecimateState = ((tagState.DecimationStateB << 8) >> 8);
          outputDecimateState = ((tagState.OutputFilterState >> 3) & 7);
          int decimationSetting = settings.Channel[1].OutFilterDecimation + 1;
          double sampleRateRatio = settings.Channel[1].SampleRate / settings.Channel[1].InputSampleRate;
          differentialFeldspar1Delay = (filterState1 + phaseState * gMAC_Clock_Per_Sample / (1 << 22)) * sampleRateRatio
            + (outputDecimateState - complexDecimateState / (double)(1 << 23)) / decimationSetting;
        }

        packingAdjust = -0.5 * tagState.AdcPackingDelay;
        if (paired)
        {
          packingAdjust += tagState.AdcTrigAlign;
        }
      }

      // if not using a trigger, these values will be zeros
      differentialMeasTrigDelay0 += settings.Channel[0].TrigDelayAdjust - magTrigDelay.Meas0PackDelay;
      differentialMeasTrigDelay1 += settings.Channel[1].TrigDelayAdjust - magTrigDelay.Meas1PackDelay;

      trigOffset0 = differentialFeldspar0Delay + differentialMeasTrigDelay0 + packingAdjust * settings.Channel[0].SampleRate / settings.Channel[0].InputSampleRate;
      trigOffset1 = differentialFeldspar1Delay + differentialMeasTrigDelay1 + packingAdjust * settings.Channel[1].SampleRate / settings.Channel[1].InputSampleRate;
    }

    /// <summary>
    /// Polls the readout registers to compute the trigger offsets associated with the last capture.
    /// </summary>
    /// <param name="feldsparDelay0">The differential delay in the Feldspar pipeline for channel 0 relative to channel 1</param>
    /// <param name="feldsparDelay1">The differential delay in the Feldspar pipeline for channel 1 relative to channel 0</param>
    /// <param name="syncTrigDelay">The difference in the stamp information in samples on which capture was triggered between channels</param> 
    /// <param name="measTrigDelay0">The differential delay in the trigger hardware for channel 0 relative to channel 1</param>
    /// <param name="measTrigDelay1">The differential delay in the trigger hardware for channel 1 relative to channel 0</param>
    /// <remarks>
    /// These values can be added to a Time() or Phase() call to compensate for slight trigger timing variations
    /// resulting from the acquisition conditions, including resampling.
    /// </remarks>
    public void GetTriggerAdjustments(out double feldsparDelay0, out double feldsparDelay1, out int syncTrigDelay, out double measTrigDelay0, out double measTrigDelay1)
    {
      TriggerAdjustment adj = GetTriggerAdjustments();
      syncTrigDelay = adj.SyncTrigDelay;
      feldsparDelay0 = adj.FeldsparDelay0;
      feldsparDelay1 = adj.FeldsparDelay1;
      measTrigDelay0 = adj.MeasTrigDelay0;
      measTrigDelay1 = adj.MeasTrigDelay1;
    }

    /// <summary>
    /// Polls the readout registers to compute the trigger offsets associated with the last capture
    /// </summary>
    /// <remarks>
    /// This method is the new version of the GetTriggerAdjustments method, providing more detailed information about what 
    /// causes skew in captured data. Using this method, it is possible to characterize the skew in captured data and compensate for it independently
    /// of the sample rate offset adjustment.
    /// </remarks>
    public TriggerAdjustment GetTriggerAdjustments()
    {
      TriggerAdjustment adj = new TriggerAdjustment();
      ReceiverChannel[] chan = m_appliedSettings.Channels;
      bool channel0inUse = chan[0].InputDataSelect != ReceiverChannel.DataSelection.Off;     // handle the case where one channel may be disabled and the setup may differ from the reveiver settings
      bool channel1inUse = chan[1].InputDataSelect != ReceiverChannel.DataSelection.Off;

      bool usingSandboxTrigger = UsingSandboxTrigger(m_appliedSettings);
      bool usingSandboxTriggerRxSet = usingSandboxTrigger && channel0inUse && channel1inUse;

      bool channel0Trigged = channel0inUse && m_RxFpga.Meas0.MagTrigMode != 0;
      bool channel1Trigged = channel1inUse && m_RxFpga.Meas1.MagTrigMode != 0;

      bool paired = (int)m_appliedSettings.SyncScope >= 2;

      m_RxFpga.MagTrigDelay.Read();

      // differential magnitude trigger becomes weird when the trigger actually happens before sample 128 i.e. when capture is paired and
      // the trigger source is cross-trigger (and/or Sandbox)) it is preferred to compare against cap(0)/cap(1) read pointer difference
      //
      //   CTT  Det  Ex
      //    x   -   0     Magnitude, measured delay may be negative case when trigger happens earlier than CP128 tag
      //    -   0   x     Magnitude, ditto
      //    0   -   x     MagnitudeXT, cap(0) trigger, adjust cap(1) offset, may be negative otherwise
      //    -   1   x     MagnitudeXT, cap(1) trigger adjust cap(0) offset, may be negative otherwise
      //    x   x   -     PairedCap(0)
      //    x   x   0     PairedCap(1)

      if (usingSandboxTriggerRxSet)
      {
        adj.MeasTrigDelay0 = m_RxFpga.MagTrigDelay.Meas0MagTrigDelay;
        adj.MeasTrigDelay1 = m_RxFpga.MagTrigDelay.Meas1MagTrigDelay;
        int sampCount0 = m_RxFpga.Meas0SampCnt.Read() * chan[0].Pack;
        int sampCount1 = m_RxFpga.Meas1SampCnt.Read() * chan[1].Pack;
        if (channel0Trigged)
        {
          int peerChanCap0Delay = sampCount0 - (int)(adj.MeasTrigDelay0);
          adj.MeasTrigDelay1 = sampCount1 - peerChanCap0Delay * chan[1].SampleRate / chan[0].SampleRate;
        }
        else
        {
          int peerChanCap1Delay = sampCount1 - (int)(adj.MeasTrigDelay1);
          adj.MeasTrigDelay0 = sampCount0 - peerChanCap1Delay * chan[0].SampleRate / chan[1].SampleRate;
        }
      }
      else if (channel0Trigged)
      {
        if (usingSandboxTrigger)
        {
          adj.MeasTrigDelay0 = m_RxFpga.MagTrigDelay.Meas0MagTrigDelay;
        }
      }
      else if (channel1Trigged)
      {
        if (usingSandboxTrigger)
        {
          adj.MeasTrigDelay1 = m_RxFpga.MagTrigDelay.Meas1MagTrigDelay;
        }
      }
      else // all the feldspar processing
      {                   // the sample rate scaling to the feldspar MHz clock is important when filtering is applied

        m_RxFpga.AdcTrigAlign.Read();
        adj.AdcPackingDelay = m_RxFpga.AdcTrigAlign.PackedTrig;
        // Feldspar status words 9, 10 and 7/6 hold channel 0 state. Words 9, 10 and 3/2 hold
        // channel 1 state.
        int[] feldspar = new int[14];
        m_Feldspar.ReadStatus(feldspar);
        double gMAC_Clock_Per_Sample = (1 + m_Feldspar.FilterMode1.Decimate);
        int filterState, phaseState, complexDecimateState, outputDecimateState;

        if (channel0inUse)
        {
          filterState = feldspar[9] & 3;
          phaseState = feldspar[7];
          complexDecimateState = ((feldspar[6] << 8) >> 8);
          outputDecimateState = feldspar[10] & 7;
          int decimationSetting = m_Feldspar.FilterMode2.DecimationA + 1;
          double sampleRateRatio = chan[0].SampleRate / chan[0].InputSampleRate;
          adj.FeldsparDelay0 = (filterState + phaseState * gMAC_Clock_Per_Sample / (1 << 22)) * sampleRateRatio
            + (outputDecimateState - complexDecimateState / (double)(1 << 23)) / decimationSetting;
        }
        if (channel1inUse)
        {
          filterState = (feldspar[9] >> 2) & 3;
          phaseState = feldspar[3];
          complexDecimateState = ((feldspar[2] << 8) >> 8);
          outputDecimateState = (feldspar[10] >> 3) & 7;
          int decimationSetting = m_Feldspar.FilterMode2.DecimationB + 1;
          double sampleRateRatio = chan[1].SampleRate / chan[1].InputSampleRate;
          adj.FeldsparDelay1 = (filterState + phaseState * gMAC_Clock_Per_Sample / (1 << 22)) * sampleRateRatio
            + (outputDecimateState - complexDecimateState / (double)(1 << 23)) / decimationSetting;
        }
        if (paired)
        {
          adj.SyncTrigDelay = m_RxFpga.AdcTrigAlign.TrigDelay;
        }
      }

      // Raw measured delays are kept before the sandbox and packing adjustments are added.
      adj.AbsMeasTrigDelay0 = adj.MeasTrigDelay0;
      adj.AbsMeasTrigDelay1 = adj.MeasTrigDelay1;
      // if not using a trigger, these values will be zeros
      adj.MeasTrigDelay0 += chan[0].m_trigDelayAdjust - m_RxFpga.MagTrigDelay.Meas0PackDelay;
      adj.MeasTrigDelay1 += chan[1].m_trigDelayAdjust - m_RxFpga.MagTrigDelay.Meas1PackDelay;

      return adj;
    }

    ///<summary>
    /// Saves the state at a given channel, as determined by the state of low-level trigger register to be
    /// used to force alignment of consecutive captures.
    /// </summary>
    /// <remarks>
    /// This function will determine the state at a particular cross trigger point saved to a segment of memory (C0/C1).
    /// This will determine the correct random state and can be passed to Feldspar.RestoreRandomState in the next acquisition.
    /// </remarks>
    /// <param name="channelIndex">The zero-based channel index</param>
    public void SaveTriggerState(int channelIndex)
    {
      IPort port = ActivePort;
      ClearEvents(ReceiverEvents.FeldsparStatDone);
      m_Feldspar.Trigger(port, Feldspar.TriggerRegister.CaptureState);
      m_RxFpga.TagPush.ToCapTag0 = ~(channelIndex);
      m_RxFpga.TagPush.ToCapTag1 = (channelIndex);
      m_RxFpga.TagPush.Done = 0;
      m_RxFpga.TagPush.Address = (int)Feldspar.StateCaptureIndex.StatusFlags;
      m_RxFpga.TagPush.Apply(port, true);
      m_RxFpga.TagPush.Address = (int)Feldspar.StateCaptureIndex.Phase0;
      m_RxFpga.TagPush.Apply(port, true);
      m_RxFpga.TagPush.Address = (int)Feldspar.StateCaptureIndex.Phase1;
      m_RxFpga.TagPush.Apply(port, true);
      m_RxFpga.TagPush.Address = (int)Feldspar.StateCaptureIndex.Complex0;
      m_RxFpga.TagPush.Apply(port, true);
      m_RxFpga.TagPush.Address = (int)Feldspar.StateCaptureIndex.Complex1;
      m_RxFpga.TagPush.Apply(port, true);
      m_RxFpga.TagPush.Address = (int)Feldspar.StateCaptureIndex.OneTwoThreeFirCount;	//important to get right cap_tag values
      m_RxFpga.TagPush.Apply(port, true);
      m_RxFpga.TagPush.Address = (int)Feldspar.StateCaptureIndex.CtlrCntrPltMascDone;
      m_RxFpga.TagPush.Apply(port, true);
      WaitForEvent(ReceiverEvents.FeldsparStatDone);
      int[] statRegs ={ 2, 3, 6, 7, 9, 10 };
      // All status registers but the last are pushed with Done clear. Done is set only with the
      // final push.
      for (int n = 0; n < statRegs.Length - 1; n++)
      {
        m_RxFpga.TagPush.Address = 0x2000 + statRegs[n];
        m_RxFpga.TagPush.Apply(port, true);
      }
      m_RxFpga.TagPush.Done = 1;          // to avoid possible race condition
      m_RxFpga.TagPush.Address = 0x2000 + statRegs[statRegs.Length - 1];
      m_RxFpga.TagPush.Apply(port, true);
    }

    /// <summary>
    /// Validates the receiver settings and reports any incompatibilities that were found.
    /// </summary>
    /// <remarks>
    /// Validation can only flag errors that consistute gross range violations. For instance, 
    /// if the magnitude of the output of a filter is set too high, Feldspar will saturate the output, but
    /// no validation error will be issued. Or if a filter is set to realize too large a gain, the resulting
    /// number of taps and octave decimation requested could consume all the available control memory, but
    /// again, no error would be provided.
    /// </remarks>
    public bool Validate(out string errorMessage)
    {
      return Validate(out errorMessage, this);
    }

    /// <summary>
    /// Write a value into a user loadable register in the receiver
    /// </summary>
    /// <param name="index">The register index: 0 to 15</param>
    /// <param name="value">The value to write into the register</param>
    public void WriteUserRegister(int index, int value)
    {
      m_RxFpga.User.WriteRegister(ActivePort, index, value);
    }

    private void controlStreamEnable()
    {
      // Commands go through the control stream while it is enabled. Disabling returns to m_pPort,
      // which is the traced port if tracing is on.
      ActivePort = this.ControlStream.Port;
    }
    private void controlStreamDisable()
    {
      ActivePort = m_pPort;
    }
    private void controlStreamConnect()
    {
      m_RxFpga.Mux.Enable |= MuxConnections.FromProc_ToCtrl;
      m_RxFpga.Mux.Apply(true);
    }
    private void controlStreamDisconnect()
    {
      m_RxFpga.Mux.Enable &= ~MuxConnections.FromProc_ToCtrl;
      m_RxFpga.Mux.Apply(true);
      // Data left in the stream FIFO is flushed once the route is cut.
      m_RxFpga.FlushStreamFifo(1);
    }
    private ReceiverEvents EventRegToReceiverEvents(int eventReg)
    {
      return (ReceiverEvents)eventReg;
    }

    private int ReceiverEventsToEventReg(ReceiverEvents events)
    {
      return (int)events;
    }

    /// <summary>
    /// Used to request notification when hardware events occur
    /// </summary>
    /// <param name="handler">An instance of ReceiverEventDelegate().</param>
    /// <param name="eventMask">A bitwise combination of ReceiverEvent.</param>
    /// <param name="clear">true to clear the specified event bits.</param>	
    public void EventSubscribe(ReceiverEventDelegate handler, ReceiverEvents eventMask, Boolean clear)
    {
      int eventReg = ReceiverEventsToEventReg(eventMask);
      m_pPort.EventSubscribe(portEventDelegate, 1, eventReg, clear, handler);
    }

    /// <summary>
    /// Removes the specified callback subscription.
    /// </summary>
    /// <param name="handler">The delegate instance that was registered as an event handler to be unsubscribed</param>	
    public void EventUnsubscribe(ReceiverEventDelegate handler)
    {
      m_pPort.EventUnsubscribe(portEventDelegate, 1, handler);
    }

    private void PortEventHandler(object sender, PortEventArgs args)
    {
      // The subscriber's delegate travels as SubscriberInfo and is cast back here.
      ReceiverEventDelegate handler = (ReceiverEventDelegate)args.SubscriberInfo;
      ReceiverEvents eventArgs = EventRegToReceiverEvents(args.EventFlags);
      handler(this, new ReceiverEventArgs(eventArgs));
    }

    /// <summary>
    /// Blocks until a receiver event occurs
    /// </summary>
    /// <param name="eventMask">A bitwise combination of ReceiverEvent values.</param>
    /// <returns>A ReceiverEvents value indicating the reasons the method returned.</returns>	
    public ReceiverEvents WaitForEvent(ReceiverEvents eventMask)
    {
      return (ReceiverEvents)ActivePort.WaitForEvent((int)eventMask, -1, null);
    }

    /// <summary>
    /// Blocks until one or more receiver events occur or a specified timeout occurs.
    /// </summary>
    /// <param name="eventMask">A bitwise combination of ReceiverEvent values.</param>
    /// <param name="msTimeout">Number of milliseconds to wait. A value of 0 means return immediately without blocking.</param>
    /// <param name="abortEvent">A WaitHandle that can be used to asynchronously abort this call if it becomes signalled.</param>
    /// <returns>A ReceiverEvents value indicating the reasons the method returned.</returns>
    public ReceiverEvents WaitForEvent(ReceiverEvents eventMask, int msTimeout, WaitHandle abortEvent)
    {
      return (ReceiverEvents)m_pPort.WaitForEvent((int)eventMask, msTimeout, abortEvent);
    }

    /// <summary>
    /// Reads back four tap vectors that are programmed into the Feldspar communications processor.
    /// </summary>
    /// <param name="filter1A">The correction filter taps for the I input of feldspar</param>
    /// <param name="filter1B">The correction filter taps for the Q input of feldspar</param>
    /// <param name="filter2A">The Feldspar arbitrary-response filter taps for the I channel</param>
    /// <param name="filter2B">The Feldspar arbitrary-response filter taps for the Q chinnel</param>
    public void GetFilterTaps(out int[] filter1A, out int[] filter1B, out int[] filter2A, out int[] filter2B)
    {
      filter1A = m_Feldspar.Filter1ACoefficients;
      filter1B = m_Feldspar.Filter1BCoefficients;
      filter2A = m_Feldspar.Filter2ACoefficients;
      filter2B = m_Feldspar.Filter2BCoefficients;
    }

    /// <summary>
    /// Blocks the magnitude trigger from the first channel from triggering the fft; useful when both channels are running at different sample rates so that
    /// the faster channel doesn't do the triggering
    /// </summary>
    /// <param name="value">true blocks the first channel's magnitude trigger from the fft</param>
    public void BlockMagnitudeTrigger(bool value)
    {
      if (m_RTSA.Available)
      {
        if (value)
        {
          // Apply rewrites this bit when it reprograms the trigger block, so call this after
          // Apply.
          m_RxFpga.FMTControl.MagnitudeTriggerBlock = 1;
        }
        else
        {
          m_RxFpga.FMTControl.MagnitudeTriggerBlock = 0;
        }
        m_RxFpga.FMTControl.Apply(false);
      }
    }
    /// <summary>
    /// Allows the FMT trigger to be used as a trigger to the FFT hardware. 
    /// </summary>
    /// <param name="value">true enable FMT-fft crosstriggering</param>
    public void EnableFMTCrossTrigger(bool value)
    {
      if (m_RTSA.Available)
      {
        if (value)
        {
          m_RxFpga.FMTControl.FMTCrossTriggerEnable = 1;
        }
        else
        {
          m_RxFpga.FMTControl.FMTCrossTriggerEnable = 0;
        }
        m_RxFpga.FMTControl.Apply(false);
      }
    }

    /// <summary>
    /// Represents the adjustments applied to the tag data offsets in cross-triggered captures
    /// </summary>
    public struct TriggerAdjustment
    {
      public double FeldsparDelay0;
      public double FeldsparDelay1;
      public double MeasTrigDelay0;
      public double MeasTrigDelay1;
      public double AbsMeasTrigDelay0;
      public double AbsMeasTrigDelay1;
      public int SyncTrigDelay;
      public int AdcPackingDelay;
    }


  }
}
