/*
 * Exposes a receiver trigger-out mask by forwarding each property's get and set to the same-named
 * member of an RxFpga.MaskField held from construction.
 */
using Agilent.PhysicsServices;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>
    /// Fourteen properties: five names with suffix 0, the same five with suffix 1, plus SyncTrig,
    /// SyncIdle, Pulse and Signal; none adds checks or conversion, so values pass through
    /// unchanged.
    /// </summary>
    public class ReceiverTriggerOutMask
    {
        /// <summary>
        /// Set only by the internal constructor, so instances are created inside this assembly
        /// around an existing mask field.
        /// </summary>
        private RxFpga.MaskField m_maskField;

        internal ReceiverTriggerOutMask(RxFpga.MaskField maskField)
        {
            m_maskField = maskField;
        }

        public int Idle0
        {
            get { return m_maskField.Idle0; }
            set { m_maskField.Idle0 = value; }
        }

        public int Trig0
        {
            get { return m_maskField.Trig0; }
            set { m_maskField.Trig0 = value; }
        }

        public int Run0
        {
            get { return m_maskField.Run0; }
            set { m_maskField.Run0 = value; }
        }

        public int Done0
        {
            get { return m_maskField.Done0; }
            set { m_maskField.Done0 = value; }
        }

        public int Ovld0
        {
            get { return m_maskField.Ovld0; }
            set { m_maskField.Ovld0 = value; }
        }

        public int Idle1
        {
            get { return m_maskField.Idle1; }
            set { m_maskField.Idle1 = value; }
        }

        public int Trig1
        {
            get { return m_maskField.Trig1; }
            set { m_maskField.Trig1 = value; }
        }

        public int Run1
        {
            get { return m_maskField.Run1; }
            set { m_maskField.Run1 = value; }
        }

        public int Done1
        {
            get { return m_maskField.Done1; }
            set { m_maskField.Done1 = value; }
        }

        public int Ovld1
        {
            get { return m_maskField.Ovld1; }
            set { m_maskField.Ovld1 = value; }
        }

        public int SyncTrig
        {
            get { return m_maskField.SyncTrig; }
            set { m_maskField.SyncTrig = value; }
        }

        public int SyncIdle
        {
            get { return m_maskField.SyncIdle; }
            set { m_maskField.SyncIdle = value; }
        }

        public int Pulse
        {
            get { return m_maskField.Pulse; }
            set { m_maskField.Pulse = value; }
        }

        public int Signal
        {
            get { return m_maskField.Signal; }
            set { m_maskField.Signal = value; }
        }
    }
}
