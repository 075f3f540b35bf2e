/*
 * Holds the settings of one source channel and tracks which hardware parts must be rewritten after
 * a change. Each property setter stores a value only when it differs, then ORs Source.ApplyMasks
 * bits into m_NeedApply: Feldspar-register bits for most settings, FPGA-register bits for
 * MarkPeriod, and both for Input and Output. NeedApply folds in the channel filter's own flag, and
 * its setter lets the apply code set or clear the channel and filter flags together. GetState and
 * SetState save and load settings as XML elements, and Reset restores defaults and marks
 * everything for apply.
 */
using System;
using System.Xml;

namespace Agilent.CommonBaseband.HWControl
{
    public class SourceChannel
    {

        /// <summary>
        /// Both filters exist before Reset runs, and Reset tolerates a null arb, so a channel can
        /// be built without one.
        /// </summary>
        internal SourceChannel(double defaultSampleRate, double defaultCF, Arb arb)
        {
            m_ChannelFilter = new Filter();
            m_CalibrationFilter = new Filter();
            m_Arb = arb;
            m_defaultSampleRate = defaultSampleRate;
            m_defaultCF = defaultCF;
            Reset();
        }
        #region State

        /// <summary>
        /// Fields are written directly, so the setters' change checks are skipped. The final
        /// ApplyAll then marks every part for rewrite, whichever values actually changed. Output is
        /// not reset here and keeps its value.
        /// </summary>
        public void Reset()
        {
            // Restore non-filter settings to default values
            // Filter settings (PhaseOffset, Invert, Bypass) are unchanged
            m_CenterFrequency = m_defaultCF;
            m_SampleRate = m_defaultSampleRate;
            m_DeviationScale = 0;
            m_Input = Source.Inputs.None;
            m_Level = 1;
            m_MarkPeriod = 1024;
            m_Modulation = Source.ModulationTypes.ModQAM;
            m_PhaseNoiseLevel = -1000.0; // disable phase noise
            m_PhaseNoiseBreakLow = 1e7;
            m_PhaseNoiseBreakHigh = 2e7;
            // Only the three Arb lists are cleared, and this step is skipped when no Arb is
            // attached.
            if (m_Arb != null)
            {
                m_Arb.SequenceList.Clear();
                m_Arb.BlockRamSegmentList.Clear();
                m_Arb.DramSegmentList.Clear();
            }

            // Assigned to the field rather than through NeedApply, so the channel filter's own
            // flag is left as it was.
            m_NeedApply = Source.ApplyMasks.ApplyAll;
        }

        /// <summary>
        /// Appends nine settings as text, then the channel filter's state under a ChannelFilter
        /// element, and returns the same node it was given. MarkPeriod, Modulation and the
        /// calibration filter are not written.
        /// </summary>
        public System.Xml.XmlNode GetState(System.Xml.XmlDocument xmlDoc, System.Xml.XmlNode node)
        {
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "SampleRate", m_SampleRate.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "CenterFrequency", m_CenterFrequency.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "DeviationScale", m_DeviationScale.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "Level", m_Level.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "Input", m_Input.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "Output", m_Output.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "PhaseNoiseLevel", m_PhaseNoiseLevel.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "PhaseNoiseBreakLow", m_PhaseNoiseBreakLow.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "PhaseNoiseBreakHigh", m_PhaseNoiseBreakHigh.ToString()));

            node.AppendChild(m_ChannelFilter.GetState(xmlDoc, xmlDoc.CreateElement("ChannelFilter")));

            return node;
        }

        /// <summary>
        /// Each setting is applied only if it is present in node, and through its property, so only
        /// values that differ raise apply flags.
        /// </summary>
        public void SetState(XmlNode node)
        {
            double dVal;

            if (Utility.GetStateValue(node, "SampleRate", out dVal))
                SampleRate = dVal;

            if (Utility.GetStateValue(node, "CenterFrequency", out dVal))
                CenterFrequency = dVal;

            // Read before DeviationScale, so when both elements are present the DeviationScale
            // value wins: FMDeviation 5 and DeviationScale 3 leave 3.
            if (Utility.GetStateValue(node, "FMDeviation", out dVal))
                DeviationScale = dVal;

            if (Utility.GetStateValue(node, "DeviationScale", out dVal))
                DeviationScale = dVal;

            if (Utility.GetStateValue(node, "Level", out dVal))
                Level = dVal;

            object eVal;

            // Enum settings use the overload that takes the target enum type and returns the value
            // as an object, which is then cast.
            if (Utility.GetStateValue(node, "Input", out eVal, typeof(Source.Inputs)))
                Input = (Source.Inputs)eVal;

            if (Utility.GetStateValue(node, "Output", out eVal, typeof(Source.Outputs)))
                Output = (Source.Outputs)eVal;

            if (Utility.GetStateValue(node, "PhaseNoiseLevel", out dVal))
                PhaseNoiseLevel = dVal;

            if (Utility.GetStateValue(node, "PhaseNoiseBreakLow", out dVal))
                PhaseNoiseBreakLow = dVal;

            if (Utility.GetStateValue(node, "PhaseNoiseBreakHigh", out dVal))
                PhaseNoiseBreakHigh = dVal;

            // The ChannelFilter child is handed to the filter, which restores its own settings.
            m_ChannelFilter.SetState(Utility.GetStateNode(node, "ChannelFilter"));
        }

        #endregion

        public Arb Arb
        {
            get { return m_Arb; }
            internal set { m_Arb = value; }
        }

        /// <summary>
        /// Created in the constructor and not touched by Reset, GetState or SetState here.
        /// </summary>
        internal Filter CalibrationFilter
        {
            get { return m_CalibrationFilter; }
        }

        /// <summary>
        /// Like the other setters, this one ignores an equal value, so writing the same setting
        /// again schedules no work.
        /// </summary>
        public double CenterFrequency
        {
            get { return m_CenterFrequency; }
            set
            {
                if (value != m_CenterFrequency)
                {
                    m_CenterFrequency = value;
                    m_NeedApply |= Source.ApplyMasks.ApplyFeldsparRegisters;
                }
            }
        }

        public Filter ChannelFilter
        {
            get { return m_ChannelFilter; }
        }

        public double DeviationScale
        {
            get { return m_DeviationScale; }
            set
            {
                if (value != m_DeviationScale)
                {
                    m_DeviationScale = value;
                    m_NeedApply |= Source.ApplyMasks.ApplyFeldsparRegisters;
                }
            }
        }

        public Source.Inputs Input
        {
            get { return m_Input; }
            set
            {
                if (value != m_Input)
                {
                    m_Input = value;
                    // Input and Output affect both register groups, so both bits are set.
                    m_NeedApply |= (Source.ApplyMasks.ApplyFeldsparRegisters | Source.ApplyMasks.ApplyFpgaRegisters);
                }
            }
        }

        public double Level
        {
            get { return m_Level; }
            set
            {
                if (value != m_Level)
                {
                    m_Level = value;
                    m_NeedApply |= Source.ApplyMasks.ApplyFeldsparRegisters;
                }
            }
        }

        public uint MarkPeriod
        {
            get { return m_MarkPeriod; }
            set
            {
                if (value != m_MarkPeriod)
                {
                    m_MarkPeriod = value;
                    // MarkPeriod is the only setting here that flags FPGA registers alone.
                    m_NeedApply |= Source.ApplyMasks.ApplyFpgaRegisters;
                }
            }
        }

        public Source.ModulationTypes Modulation
        {
            get { return m_Modulation; }
            set
            {
                if (value != m_Modulation)
                {
                    m_Modulation = value;
                    m_NeedApply |= Source.ApplyMasks.ApplyFeldsparRegisters;
                }
            }
        }

        internal Source.ApplyMasks NeedApply
        {
            get
            {
                // The filter's flag is folded in on read and stays in m_NeedApply until the setter
                // replaces the mask, even if the filter flag is later cleared another way.
                if (m_ChannelFilter.m_NeedApply)
                    m_NeedApply |= Source.ApplyMasks.ApplyChanFilter;

                return m_NeedApply;
            }
            set
            {
                m_NeedApply = value;
                // Keeps the filter in step with the mask: assigning a value that includes
                // ApplyChanFilter marks the filter, and assigning 0 clears both.
                m_ChannelFilter.m_NeedApply = ((value & Source.ApplyMasks.ApplyChanFilter) != 0);
            }
        }

        public Source.Outputs Output
        {
            get { return m_Output; }
            set
            {
                if (value != m_Output)
                {
                    m_Output = value;
                    m_NeedApply |= (Source.ApplyMasks.ApplyFeldsparRegisters | Source.ApplyMasks.ApplyFpgaRegisters);
                }
            }
        }

        public double PhaseNoiseBreakHigh
        {
            get { return m_PhaseNoiseBreakHigh; }
            set
            {
                if (value != m_PhaseNoiseBreakHigh)
                {
                    m_PhaseNoiseBreakHigh = value;
                    m_NeedApply |= Source.ApplyMasks.ApplyFeldsparRegisters;
                }
            }
        }

        public double PhaseNoiseBreakLow
        {
            get { return m_PhaseNoiseBreakLow; }
            set
            {
                if (value != m_PhaseNoiseBreakLow)
                {
                    m_PhaseNoiseBreakLow = value;
                    m_NeedApply |= Source.ApplyMasks.ApplyFeldsparRegisters;
                }
            }
        }

        public double PhaseNoiseLevel
        {
            get { return m_PhaseNoiseLevel; }
            set
            {
                if (value != m_PhaseNoiseLevel)
                {
                    m_PhaseNoiseLevel = value;
                    m_NeedApply |= Source.ApplyMasks.ApplyFeldsparRegisters;
                }
            }
        }

        public double SampleRate
        {
            get { return m_SampleRate; }
            set
            {
                // Only the magnitude is stored, so -2e6 and 2e6 are the same rate. Setting -2e6
                // when 2e6 is stored changes nothing and sets no flag.
                if (Math.Abs(value) != m_SampleRate)
                {
                    m_SampleRate = Math.Abs(value);
                    m_NeedApply |= Source.ApplyMasks.ApplyFeldsparRegisters;
                }
            }
        }

        /// <summary>
        /// These fields are internal, so code elsewhere in the assembly can write them without
        /// raising apply flags, as Reset does.
        /// </summary>
        internal double m_DeviationScale;

        internal double m_Level;

        internal double m_CenterFrequency;

        internal double m_SampleRate;

        internal double m_PhaseNoiseLevel;

        internal double m_PhaseNoiseBreakLow;

        internal double m_PhaseNoiseBreakHigh;

        internal uint m_MarkPeriod;

        internal Source.ModulationTypes m_Modulation;

        internal Source.Inputs m_Input;

        internal Source.Outputs m_Output;

        internal Filter m_CalibrationFilter;

        internal Filter m_ChannelFilter;

        internal Arb m_Arb;

        /// <summary>
        /// Bit set of pending hardware updates; read it through NeedApply so the channel filter's
        /// flag is included.
        /// </summary>
        internal Source.ApplyMasks m_NeedApply;

        /// <summary>
        /// Defaults passed to the constructor and restored by Reset.
        /// </summary>
        private double m_defaultSampleRate;

        private double m_defaultCF;
    }
}
