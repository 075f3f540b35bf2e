/*
 * Keeps a block of histogram and accumulation-mode settings and records any change by raising
 * m_NeedApply; nothing in this class sets it back to false. Each property setter compares the new
 * value with the stored one and raises the flag only on a real change, while Reset raises it
 * unconditionally. GetState writes every setting as a named XML element, and SetState reads them
 * back through the setters, so loading values equal to the current ones leaves the flag as it was.
 */
using System;
using System.Xml;

namespace Agilent.CommonBaseband.HWControl
{
	/// <summary>
	/// Clone yields a fully independent copy, while the static Copy transfers only a subset of the
	/// fields.
	/// </summary>
	public class Accumulation : System.ICloneable
	{
		internal Agilent.CommonBaseband.HWControl.AccumulationModes m_Mode;
		internal int m_HistogramCounterSize;
		internal int m_HistogramIGain;
		internal double m_HistogramIOffset;
		internal int m_HistogramISize;
		internal int m_HistogramQGain;
		internal double m_HistogramQOffset;
		internal int m_HistogramQSize;
		internal Boolean m_HistogramOutOfRange;
		internal Boolean m_HistogramForceSequentialMode;
		/// <summary>
		/// Dirty flag, set true by any setter whose value differs and by Reset; being internal,
		/// other types in the assembly can read or clear it.
		/// </summary>
		internal bool m_NeedApply;

		public AccumulationModes Mode
		{
			get { return m_Mode; }
			// Assigning the current value does nothing, so setting Off while already Off leaves
			// m_NeedApply as it was.
			set
			{
				if (m_Mode != value)
				{
					m_Mode = value;
					m_NeedApply = true;
				}
			}
		}
		public int HistogramISize
		{
			get { return m_HistogramISize; }
			set
			{
				if (this.m_HistogramISize != value)
				{
					this.m_HistogramISize = value;
					this.m_NeedApply = true;
				}
			}
		}
		public int HistogramQSize
		{
			get { return m_HistogramQSize; }
			set
			{
				if (this.m_HistogramQSize != value)
				{
					this.m_HistogramQSize = value;
					this.m_NeedApply  = true;
				}
			}
		}
		public int HistogramIGain
		{
			get { return m_HistogramIGain; }
			set
			{
				if (this.m_HistogramIGain != value)
				{
					this.m_HistogramIGain = value;
					this.m_NeedApply  = true;
				}
			}
		}
		public int HistogramQGain
		{
			get { return m_HistogramQGain; }
			set
			{
				if (this.m_HistogramQGain != value)
				{
					this.m_HistogramQGain = value;
					this.m_NeedApply  = true;
				}
			}
		}
		public double HistogramIOffset
		{
			get { return m_HistogramIOffset; }
			// The comparison uses !=, so 0.0 and -0.0 count as equal and do not raise the flag,
			// while NaN never equals itself and raises it on every assignment.
			set
			{
				if (this.m_HistogramIOffset != value)
				{
					this.m_HistogramIOffset = value;
					this.m_NeedApply  = true;
				}
			}
		}
		public double HistogramQOffset
		{
			get { return m_HistogramQOffset; }
			set
			{
				if (this.m_HistogramQOffset != value)
				{
					this.m_HistogramQOffset = value;
					this.m_NeedApply  = true;
				}
			}
		}
		public int HistogramCounterSize
		{
			get { return m_HistogramCounterSize; }
			set
			{
				if (this.m_HistogramCounterSize != value)
				{
					this.m_HistogramCounterSize = value;
					this.m_NeedApply  = true;
				}
			}
		}
		public Boolean HistogramOutOfRange
		{
			get { return m_HistogramOutOfRange; }
			set
			{
				if (this.m_HistogramOutOfRange != value)
				{
					this.m_HistogramOutOfRange = value;
					this.m_NeedApply  = true;
				}
			}
		}

        public Boolean HistogramForceSequentialMode
        {
            get { return m_HistogramForceSequentialMode; }
            set
            {
                if (this.m_HistogramForceSequentialMode != value)
                {
                    this.m_HistogramForceSequentialMode = value;
                    this.m_NeedApply = true;
                }
            }
        }

		/// <summary>
		/// Raises m_NeedApply even when every value was already at these defaults, so the block
		/// always reads as changed afterwards.
		/// </summary>
		public void Reset()
		{
			m_Mode = AccumulationModes.Off;
			m_HistogramCounterSize = 0;
			m_HistogramISize = 0;
			m_HistogramQSize = 0;
			m_HistogramIGain = 0;
			m_HistogramQGain = 0;
			m_HistogramIOffset = 0.0;
			m_HistogramQOffset = 0.0;
			m_HistogramOutOfRange = false;
            m_HistogramForceSequentialMode = false;
			m_NeedApply = true;
		}

		/// <summary>
		/// MemberwiseClone is enough here because every field is an enum, number or bool, so the
		/// clone shares nothing with this object; m_NeedApply is carried over as well.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}

		public static void Copy(Accumulation src, Accumulation dst)
		{
			dst.m_Mode = src.m_Mode;
			dst.m_HistogramISize = src.m_HistogramISize;
			dst.m_HistogramQSize = src.m_HistogramQSize;
			dst.m_HistogramIGain = src.m_HistogramIGain;
			dst.m_HistogramQGain = src.m_HistogramQGain;
			dst.m_HistogramForceSequentialMode = src.m_HistogramForceSequentialMode;
		}

		/// <summary>
		/// Copies state from this object into XmlNode objectLocal.
		/// </summary>
		/// <param name="xmlDoc">XmlDocument to create new nodes.</param>
		/// <param name="node">XmlNode into which to write.</param>
		/// <returns>XmlNode for this object.</returns>
		public XmlNode GetState(XmlDocument xmlDoc, XmlNode node)
		{
			// The element names match the names SetState looks up, so this output can be read back
			// by SetState.
			node.AppendChild(Utility.CreateSettingElement(xmlDoc, "Mode", this.m_Mode.ToString()));
			node.AppendChild(Utility.CreateSettingElement(xmlDoc, "HistogramCounterSize", this.m_HistogramCounterSize.ToString()));
			node.AppendChild(Utility.CreateSettingElement(xmlDoc, "HistogramIGain", this.m_HistogramIGain.ToString()));
			node.AppendChild(Utility.CreateSettingElement(xmlDoc, "HistogramIOffset", this.m_HistogramIOffset.ToString()));
			node.AppendChild(Utility.CreateSettingElement(xmlDoc, "HistogramISize", this.m_HistogramISize.ToString()));
			node.AppendChild(Utility.CreateSettingElement(xmlDoc, "HistogramQGain", this.m_HistogramQGain.ToString()));
			node.AppendChild(Utility.CreateSettingElement(xmlDoc, "HistogramQOffset", this.m_HistogramQOffset.ToString()));
			node.AppendChild(Utility.CreateSettingElement(xmlDoc, "HistogramQSize", this.m_HistogramQSize.ToString()));
			node.AppendChild(Utility.CreateSettingElement(xmlDoc, "HistogramOutOfRange", this.m_HistogramOutOfRange.ToString()));
			node.AppendChild(Utility.CreateSettingElement(xmlDoc, "HistogramForceSequentialMode", this.m_HistogramForceSequentialMode.ToString()));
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
			// Each value is assigned only when Utility.GetStateValue returns true, so a missing
			// element keeps the current value. Going through the setters raises m_NeedApply only
			// for values that actually differ.
			if (Utility.GetStateValue(node, "Mode", out obj, typeof(AccumulationModes))) this.Mode = (AccumulationModes)obj;
			Int32 intValue;
			if (Utility.GetStateValue(node, "HistogramCounterSize", out intValue)) this.HistogramCounterSize = intValue;
			if (Utility.GetStateValue(node, "HistogramIGain", out intValue)) this.HistogramIGain = intValue;
			double doubleValue;
			if (Utility.GetStateValue(node, "HistogramIOffset", out doubleValue)) this.HistogramIOffset = doubleValue;
			if (Utility.GetStateValue(node, "HistogramISize", out intValue)) this.HistogramISize = intValue;
			if (Utility.GetStateValue(node, "HistogramQGain", out intValue)) this.HistogramQGain = intValue;
			if (Utility.GetStateValue(node, "HistogramQOffset", out doubleValue)) this.HistogramQOffset = doubleValue;
			if (Utility.GetStateValue(node, "HistogramQSize", out intValue)) this.HistogramQSize = intValue;
			Boolean boolValue;
			if (Utility.GetStateValue(node, "HistogramOutOfRange", out boolValue)) this.HistogramOutOfRange = boolValue;
			if (Utility.GetStateValue(node, "HistogramForceSequentialMode", out boolValue)) this.HistogramForceSequentialMode = boolValue;
		}
	} // Accumulation
}
