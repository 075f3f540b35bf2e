/*
 * Groups the marker and sequence signal masks of a source. The constructor builds two register
 * objects and wraps each of their fields in a public mask object that shares the field, so writes
 * through User0, Arm, ArbRestart and the rest change the registers directly. NeedApply reports
 * whether either register has pending changes and sets or clears both together. Clone and Copy
 * move state by copying raw field Values, and Reset returns every field to zero apart from one arm
 * bit.
 */
using System;

namespace Agilent.CommonBaseband.HWControl
{
    public class SourceSignal
    {
        internal SourceSignal()
        {
            m_signals = new TxFpga.SignalRegisters(null, 0);
            m_User0 = new SourceMarkMask(m_signals.User0);
            m_User1 = new SourceMarkMask(m_signals.User1);
            m_Pause = new SourceMarkMask(m_signals.Pause);
            m_Stop = new SourceMarkMask(m_signals.Stop);
            m_Arm = new SourceMarkMask(m_signals.Arm);
            m_BurstMrk = new SourceMarkMask(m_signals.BurstMrk);
            m_FeldMrk0 = new SourceMarkMask(m_signals.FeldMrk0);

            // The sequence register is separate from the signal registers; ArbRestart and
            // SeqAdvance wrap its fields, not those of m_signals.
            m_sequenceSignal = new TxFpga.SequenceSignalRegister(null, 0);
            m_ArbRestart = new SequenceSignalMask(m_sequenceSignal.ArbRestart);
            m_SeqAdvance = new SequenceSignalMask(m_sequenceSignal.SeqAdvance);
        }
        internal bool NeedApply
        {
            get
            {
                // True when either register reports a change. The setter writes the same flag to
                // both, so clearing it after an apply clears both at once.
                return m_signals.NeedApply || m_sequenceSignal.NeedApply; 
            }
            set
            {
                m_signals.NeedApply = value;
                m_sequenceSignal.NeedApply = value;
            }
        }


        #region Clone

        public object Clone()
        {
            SourceSignal s = new SourceSignal();
            Copy(this, s);
            return s;
        }
        /// <summary>
        /// Copies the nine field Values one by one from src into dst. The mask wrapper objects of
        /// dst are kept, and because they share fields with dst's registers they show the copied
        /// values.
        /// </summary>
        public static void Copy(
            SourceSignal src,	// Source Object
            SourceSignal dst)	// Dest Object
        {
            dst.m_signals.User0.Value = src.m_signals.User0.Value;
            dst.m_signals.User1.Value = src.m_signals.User1.Value;
            dst.m_signals.Pause.Value = src.m_signals.Pause.Value;
            dst.m_signals.Stop.Value = src.m_signals.Stop.Value;
            dst.m_signals.Arm.Value = src.m_signals.Arm.Value;
            dst.m_signals.BurstMrk.Value = src.m_signals.BurstMrk.Value;
            dst.m_signals.FeldMrk0.Value = src.m_signals.FeldMrk0.Value;
            dst.m_sequenceSignal.ArbRestart.Value = src.m_sequenceSignal.ArbRestart.Value;
            dst.m_sequenceSignal.SeqAdvance.Value = src.m_sequenceSignal.SeqAdvance.Value;
        }
        #endregion

        #region Properties
        public SourceMarkMask User0
        {
            get { return m_User0; }
        }
        public SourceMarkMask User1
        {
            get { return m_User1; }
        }
        public SourceMarkMask Pause
        {
            get { return m_Pause; }
        }
        public SourceMarkMask Stop
        {
            get { return m_Stop; }
        }
        public SourceMarkMask Arm
        {
            get { return m_Arm; }
        }
        public SourceMarkMask BurstMrk
        {
            get { return m_BurstMrk; }
        }
        public SourceMarkMask FeldMrk0
        {
            get { return m_FeldMrk0; }
        }
        public SequenceSignalMask ArbRestart
        {
            get { return m_ArbRestart; }
        }
        public SequenceSignalMask SeqAdvance
        {
            get { return m_SeqAdvance; }
        }
        /// <summary>
        /// The sequence register's combined Value, for code in this assembly that needs the whole
        /// word.
        /// </summary>
        internal int SequenceSignalRegister
        {
            get { return m_sequenceSignal.Value; }
        }

        #endregion

        #region Reset

        public void Reset()
        {
            m_signals.User0.Value   = 0;
            m_signals.User1.Value   = 0;
            m_signals.Pause.Value   = 0;
            m_signals.Stop.Value    = 0;
            m_signals.Arm.Value     = 0;
            // Must follow the zeroing of Arm.Value, which would otherwise clear this bit again;
            // after Reset the arm field holds only SrcEnMark set to 1.
            m_signals.Arm.SrcEnMark = 1;
            m_signals.BurstMrk.Value    = 0;
            m_signals.FeldMrk0.Value    = 0;
            m_sequenceSignal.ArbRestart.Value = 0;
            m_sequenceSignal.SeqAdvance.Value = 0;
        }
        #endregion

        #region private members
        private TxFpga.SignalRegisters m_signals;
        private SourceMarkMask m_User0;
        private SourceMarkMask m_User1;
        private SourceMarkMask m_Pause;
        private SourceMarkMask m_Stop;
        private SourceMarkMask m_Arm;
        private SourceMarkMask m_BurstMrk;
        private SourceMarkMask m_FeldMrk0;

        private TxFpga.SequenceSignalRegister m_sequenceSignal;
        private SequenceSignalMask m_ArbRestart;
        private SequenceSignalMask m_SeqAdvance;

        #endregion
    }
}
