/*
 * Holds four trigger registers and exposes them through an indexer; each pairs one register of a
 * trigger register set with the matching field of a static register. Copy, Clone and Reset act on
 * every register and on the static register as a whole.
 */
using System;

namespace Agilent.CommonBaseband.HWControl
{
    public class SourceTrigger
    {
        internal SourceTrigger()
        {
            m_trigRegSet = new TxFpga.TriggerRegisterSet(null, 0);
            m_trigRegister = new SourceTriggerRegister[size];
            m_trigStaticReg = new TxFpga.TriggerStaticRegister(null, 0);
            for (int i = 0; i < size; i++)
                m_trigRegister[i] = new SourceTriggerRegister(m_trigRegSet[i], m_trigStaticReg[i]);
        }

        #region Properties
        /// <summary>
        /// Valid indexes are 0 to 3; any other index throws IndexOutOfRangeException from the
        /// array.
        /// </summary>
        public SourceTriggerRegister this[int index]
        {
            get { return m_trigRegister[index]; }
        }
        #endregion

        #region internal members
        internal bool NeedApply
        {
            get 
            {
                // Pending when either the register set or the static register reports a change;
                // the setter writes both.
                return m_trigRegSet.NeedApply || m_trigStaticReg.NeedApply; 
            }
            set 
            {
                m_trigRegSet.NeedApply = value;
                m_trigStaticReg.NeedApply = value;
            }
        }
        #endregion
     
        #region Clone

        public object Clone()
        {
            SourceTrigger s = new SourceTrigger();
            Copy(this, s);
            return s;
        }
        #endregion
        public static void Copy(
            SourceTrigger src,	// Source Object
            SourceTrigger dst)	// Dest Object
        {
            for (int i = 0; i < size; i++)
                dst[i].Value = src[i].Value;
            // The static register is copied as a single Value after the four trigger registers.
            dst.m_trigStaticReg.Value = src.m_trigStaticReg.Value;
        }

        #region Reset
        public void Reset()
        {
            for (int i = 0; i < size; i++)
                m_trigRegister[i].Value = 0;
            m_trigStaticReg.Value = 0;
        }
        #endregion

        #region Private members
        TxFpga.TriggerRegisterSet m_trigRegSet;
        SourceTriggerRegister[] m_trigRegister;
        private const int size = 4;
        TxFpga.TriggerStaticRegister m_trigStaticReg;
        #endregion
        
    }
}
