/*
 * Gives public read and write access to a sequence-signal mask field held elsewhere; every
 * property passes straight through to that field, so changes land in the register object that owns
 * it, and nothing is cached here.
 */
namespace Agilent.CommonBaseband.HWControl
{
    public class SequenceSignalMask
    {
        internal SequenceSignalMask(TxFpga.SequenceSignalMaskField maskField)
        {
            m_maskField = maskField;
        }
        #region Properties
        public int CtrlMark
        {
            get { return m_maskField.CtrlMark; }
            set { m_maskField.CtrlMark = value; }
        }
        public int Timer2
        {
            get { return m_maskField.Timer2; }
            set { m_maskField.Timer2 = value; }
        }
        public int TrigMark
        {
            get { return m_maskField.TrigMark; }
            set { m_maskField.TrigMark = value; }
        }
        /// <summary>
        /// Reads or writes the field's whole Value at once, rather than one named part.
        /// </summary>
        public int Mask
        {
            get { return m_maskField.Value; }
            set { m_maskField.Value = value; }
        }
        #endregion

        #region private members
        private TxFpga.SequenceSignalMaskField m_maskField;
        #endregion
    }
}
