/*
 * Holds plain capture parameters for two channels, carries receiver event flags, decodes a raw tag
 * array into trigger timing fields, and presents trigger-output registers as a view over RxFpga
 * register objects. ReceiverTriggerOutput builds one register set and wraps each of its
 * MAX_TRIGREG entries in a ReceiverTriggerRegister, so writes through the wrappers land in that
 * shared set, whose NeedApply flag it exposes. Cloning and copying move only each register's
 * Value.
 */
using System;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>Encapsulates all the information required to build (and eventually process) 
    /// a single capture block. 'Nuff said.</summary>
    public class CaptureSettings
    {
        public CaptureSettings()
        {
            // There are two channels, indexed 0 and 1, and both exist right after construction,
            // although the public setter can still replace the array.
            Channel      = new ChannelCaptureSettings[2];
            Channel[0]   = new ChannelCaptureSettings();
            Channel[1]   = new ChannelCaptureSettings();
        }

        /// <summary>Multi-Capture configurations, allow multiple capture buffers.</summary>      
        public bool                    MultiCaptureMode { get; set; }
        /// <summary>Locality of synchronization.</summary>
        /// <remarks>Specifies whether to use only this Rx module, or to include other Rx 
        /// modules in an instrument.</remarks>
        public SyncScopes               SyncScope { get; set; }
        /// <summary>By-channel capture configurations.</summary>
        public ChannelCaptureSettings[] Channel { get; set; }
        /// <summary>Filter decimation (no support for independent decim by channel).</summary>
        public int                      InFilterDecimation { get; set; }
    }

    /// <summary>Encapsulates all the information required to build (and eventually process) 
    /// one channel of a capture block. 'Nuff said.</summary>
    public class ChannelCaptureSettings
    {
        public int                   CaptureReadOffset { get; set; }
        public CaptureMemorySegment  CaptureSegment    { get; set; }
        public ReceiverChannel.DataSelection    
                                     InputDataSelect   { get; set; }
        public double                InputSampleRate   { get; set; }
        public int                   OutFilterDecimation { get; set; }
        public double                SampleRate        { get; set; }
        public int                   TrigDelayAdjust   { get; set; }
        public ReceiverChannel.TriggerSources      
                                     TriggerSource     { get; set; }
        public int                   Pack              { get; set; }
        /// <summary>
        /// This value is derived, not stored: a channel counts as enabled whenever InputDataSelect
        /// is anything other than Off.
        /// </summary>
        public bool                  Enabled           { get { return InputDataSelect != ReceiverChannel.DataSelection.Off; } }
        public int                   Size              { get; set; }
        public double                ScaleFactor       { get; set; }
    }

    public class ReceiverEventArgs : System.EventArgs
    {
        public ReceiverEvents EventFlags;
        public ReceiverEventArgs(ReceiverEvents eventFlags)
        {
            EventFlags = eventFlags;
        }
    }

    /// <summary>
    /// Describes instantaneous triggering information.
    /// </summary>
    public class TagTriggerState
    {
        private int[]    m_tagData;

        /// <summary>
        /// Stores the caller's array itself, so later changes to it show through every getter.
        /// Getters read up to index 13, so fewer than 14 entries makes them throw.
        /// </summary>
        public TagTriggerState(int[] tagData)
        {
            m_tagData = tagData;
        }

        public int[]  TagData { get { return m_tagData; } }
        public UInt32 StartAddress { get { return (UInt32)m_tagData[0]; } }
        /// <summary>
        /// Word 1 packs two fields, with bits 0 to 7 holding the alignment and bit 8 the packing
        /// delay. For example, 0x1A5 gives AdcTrigAlign 165 and AdcPackingDelay 1.
        /// </summary>
        public int AdcTrigAlign    { get { return m_tagData[1] & 0xff; } }
        public int AdcPackingDelay { get { return (m_tagData[1] >> 8) & 1; } }
        /// <summary>
        /// Word 2 is zero-extended into the low half and word 3 is shifted into the high half. For
        /// example, words -1 and 1 give 4294967295 + 4294967296 = 8589934591.
        /// </summary>
        public UInt64 TrigTime     { get { return (UInt32)m_tagData[2] | (((UInt64)m_tagData[3]) << 32); } }
        public UInt32 Meas0SampCount { get { return (UInt32)m_tagData[4]; } }
        public UInt32 Meas1SampCount { get { return (UInt32)m_tagData[5]; } }
        public int MagTrigDelay    { get { return m_tagData[6]; } }
        public UInt32 TrigInterpCount { get { return (UInt32)m_tagData[7]; } }
        public int DecimationStateB{ get { return m_tagData[8]; } }
        public int ResamplerTimeB  { get { return m_tagData[9]; } }
        public int DecimationStateA{ get { return m_tagData[10]; } }
        public int ResamplerTimeA  { get { return m_tagData[11]; } }
        public int InputFilterState  { get { return m_tagData[12]; } }
        public int OutputFilterState  { get { return m_tagData[13]; } }
    }

    public class ReceiverTriggerOutput
    {
        private RxFpga.TriggerRegisterSet m_trigRegSet;
        private ReceiverTriggerRegister[] m_trigRegister = new ReceiverTriggerRegister[ReceiverSettings.MAX_TRIGREG];

        internal ReceiverTriggerOutput()
        {
            m_trigRegSet = new RxFpga.TriggerRegisterSet(null, 0);
            for (int ind = 0; ind < ReceiverSettings.MAX_TRIGREG; ind++)
            {
                // Each wrapper is bound to the matching entry of m_trigRegSet, so writes through
                // this[index] reach that shared set.
                m_trigRegister[ind] = new ReceiverTriggerRegister(m_trigRegSet[ind]);
            }
        }

        public ReceiverTriggerRegister this[int index] { get { return this.m_trigRegister[index]; } }

        /// <summary>
        /// Delegates to the register set, so the dirty state lives there rather than in this
        /// object.
        /// </summary>
        internal bool NeedApply { get { return m_trigRegSet.NeedApply; } set { m_trigRegSet.NeedApply = value; } }

        /// <summary>
        /// Builds a fresh register set through the constructor and then copies only each register's
        /// Value into it.
        /// </summary>
        public object Clone()
        {
            ReceiverTriggerOutput copy = new ReceiverTriggerOutput();
            Copy(this, copy);
            return copy;
        }

        public static void Copy(ReceiverTriggerOutput src, ReceiverTriggerOutput dst)
        {
            for (int ind = 0; ind < ReceiverSettings.MAX_TRIGREG; ind++)
            {
                dst[ind].Value = src[ind].Value;
            }
        }

        public void Reset()
        {
            for (int ind = 0; ind < ReceiverSettings.MAX_TRIGREG; ind++)
            {
                this.m_trigRegister[ind].Value = 0;
            }
        }
    }

    public class ReceiverTriggerRegister
    {
        private RxFpga.TriggerRegister m_trigReg;
        private ReceiverTriggerOutMask m_maskField;

        internal ReceiverTriggerRegister(RxFpga.TriggerRegister trigReg)
        {
            m_trigReg = trigReg;
            m_maskField = new ReceiverTriggerOutMask(trigReg.MaskField);
        }

        public ReceiverTriggerOutMask MaskField { get { return m_maskField; } }
        public Int32 Mask { get { return m_trigReg.Mask; } set { m_trigReg.Mask = value; } }
        public Int32 Stretch { get { return m_trigReg.Stretch; } set { m_trigReg.Stretch = value; } }
        /// <summary>
        /// Level and Invert store 1 or 0. Reading treats any nonzero raw value as true, so a raw 2
        /// reads back as true.
        /// </summary>
        public Boolean Level { get { return m_trigReg.Level != 0; } set { m_trigReg.Level = value ? 1 : 0; } }
        public Boolean Invert { get { return m_trigReg.Polarity != 0; } set { m_trigReg.Polarity = value ? 1 : 0; } }
        public Int32 Value { get { return m_trigReg.Value; } set { m_trigReg.Value = value; } }
    }
}
