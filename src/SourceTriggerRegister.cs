/*
 * Presents one trigger as public properties. It translates between the integer fields of a trigger
 * register and a static field, and the booleans and clamped ranges that callers use.
 */
using System;

namespace Agilent.CommonBaseband.HWControl
{
    public class SourceTriggerRegister
    {
        internal SourceTriggerRegister(TxFpga.TriggerRegister trigReg, TxFpga.TriggerStaticField trigStaticField)
        {
            m_trigReg = trigReg;
            m_staticField = trigStaticField;
            m_maskField = new SourceMarkMask(trigReg.MaskField);
        }

        #region Properties
        public SourceMarkMask Mask
        {
            get { return m_maskField; }
        }
        public int Stretch
        {
            get { return m_trigReg.Stretch; }
            // Clamped to 0..8191: 9000 is stored as 8191, and -5 as 0.
            set { m_trigReg.Stretch = Math.Min(8191, Math.Max(0, value)); }
        }

        public bool Level
        {
            // Any nonzero field reads as true here, while the static getters below read true only
            // for exactly 1.
            get { return m_trigReg.Level != 0; }
            set { m_trigReg.Level = (value) ? 1 : 0; }
        }

        public bool TrigMarkInvert
        {
            get { return m_trigReg.TrigMarkInv != 0; }
            set { m_trigReg.TrigMarkInv = (value) ? 1 : 0; }
        }

        public bool Invert
        {
            get { return m_trigReg.Polarity != 0; }
            set { m_trigReg.Polarity = (value) ? 1 : 0; }
        }

        /// <summary>
        /// Raw register word; writing it bypasses the Stretch clamping above.
        /// </summary>
        public int Value
        {
            get { 
                return m_trigReg.Value; 
            }
            set { m_trigReg.Value = value; }
        }

        public bool StaticEnabled
        {
            get { return m_staticField.Enable == 1; }
            set { m_staticField.Enable = (value) ? 1 : 0; }
        }

        public bool StaticLevel
        {
            get { return m_staticField.Level == 1; }
            set { m_staticField.Level = (value) ? 1 : 0; }
        }

        /// <summary>
        /// Raw static field word, internal so only this assembly reads or writes it directly.
        /// </summary>
        internal int StaticValue
        {
            get { return m_staticField.Value; }
            set { m_staticField.Value = value; }
        }
        #endregion

        #region Private
        TxFpga.TriggerRegister m_trigReg;
        SourceMarkMask m_maskField;
        TxFpga.TriggerStaticField m_staticField;
        #endregion

    }
}
