/*
 * Holds the settings for one hardware block: two integer values and a running flag, plus plain
 * initialized and available flags. The setters for FeldsparOffsetOutA, IShift and ApdRunning set
 * m_NeedApply only when the new value differs, so an apply step elsewhere can tell whether
 * anything changed. Clone makes a memberwise copy, and every field is a value type.
 */
using System;

namespace Agilent.CommonBaseband.HWControl
{
	public class Apd : ICloneable
	{
		private bool m_Initialized;
		private bool m_Available;
		private Int32 m_FeldsparOffsetOutA;
		private Int32 m_IShift;
		/// <summary>
		/// Raised by the three value setters on a real change; nothing in this class clears it.
		/// </summary>
		internal bool m_NeedApply;
		private bool m_ApdRunning;

		#region -- ICloneable --

		public Object Clone()
		{
			return this.MemberwiseClone();
		}
		#endregion -- ICloneable --

		public Apd()
		{
			Reset();
		}

		/// <summary>
		/// Clears every setting to zero or false but leaves m_NeedApply unchanged.
		/// </summary>
		public void Reset()
		{
			m_Initialized = false;
			m_Available = false;
			m_FeldsparOffsetOutA = 0;
			m_IShift = 0;
			m_ApdRunning = false;
		}

		public Boolean Initialized
		{
			set { m_Initialized = value; }
			get { return m_Initialized; }
		}

		public Boolean Available
		{
			set { m_Available = value; }
			get { return m_Available; }
		}

		public Int32 FeldsparOffsetOutA
		{
			set 
			{
				if (value != m_FeldsparOffsetOutA)
				{
					m_FeldsparOffsetOutA = value;
					m_NeedApply = true;
				}
			}
			get { return m_FeldsparOffsetOutA; }
		}

		public Int32 IShift
		{
			set 
			{
				if (value != m_IShift)
				{
					m_IShift = value;
					m_NeedApply = true;
				}
			}
			get { return m_IShift; }
		}

		public Boolean ApdRunning
		{
			set
			{
				if(value!=m_ApdRunning)
				{
					m_ApdRunning = value;
					m_NeedApply = true;
				}
			}
			get{return m_ApdRunning;}
		}


	}

}
