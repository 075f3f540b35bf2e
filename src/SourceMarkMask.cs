/*
 * Exposes one marker mask field as public integer properties, each reading or writing the matching
 * part of a field passed in by the owner. Because it holds only that reference, several wrappers
 * and the owning register object all see the same bits.
 */
namespace Agilent.CommonBaseband.HWControl
{
    public class SourceMarkMask
    {
        internal SourceMarkMask(TxFpga.MaskField maskField)
        {
            m_maskField = maskField;
        }
        #region Properties
        public int CtrlMark
        {
            get { return m_maskField.CtrlMark; }
            set { m_maskField.CtrlMark = value; }
        }
        public int TrigMark
        {
            get { return m_maskField.TrigMark; }
            set { m_maskField.TrigMark = value; }
        }
        public int SrcEnMark
        {
            get { return m_maskField.SrcEnMark; }
            set { m_maskField.SrcEnMark = value; }
        }
        public int PeriodMark
        {
            get { return m_maskField.PeriodMark; }
            set { m_maskField.PeriodMark = value; }
        }
        public int DataMark
        {
            get { return m_maskField.DataMark; }
            set { m_maskField.DataMark = value; }
        }
        public int FieldMark
        {
            get { return m_maskField.FieldMark; }
            set { m_maskField.FieldMark = value; }
        }
        public int SequenceMark
        {
            get { return m_maskField.SequenceMark; }
            set { m_maskField.SequenceMark = value; }
        }
        /// <summary>
        /// Reads or writes the field's whole Value, unlike the named properties, which each reach
        /// one part.
        /// </summary>
        public int Mask
        {
            get { return m_maskField.Value; }
            set { m_maskField.Value = value; }
        }
        #endregion

        #region private members
        /// <summary>
        /// Shared with the creator and never replaced after construction.
        /// </summary>
        private TxFpga.MaskField m_maskField;
        #endregion
    }
}
