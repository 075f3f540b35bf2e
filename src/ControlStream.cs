using System;
using System.Threading;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>
    /// Provides methods for sending control stream packets to Feldspar/HDL module.
    /// </summary>
    public class ControlStream
    {
        bool m_Enabled;

        /// <summary>
        /// True to enable the Vrt/Control, and Vrt/Status in VHDL.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return m_Enabled;
            }
            set
            {
                m_Enabled = value;
                // The stored value changes first, and the matching callback runs on every set,
                // even when the value is unchanged.
                if (value) m_enableMethod();
                else m_disableMethod();
            }
        }

        VoidDelegate m_enableMethod;
        VoidDelegate m_disableMethod;
        VoidDelegate m_connectMethod;
        VoidDelegate m_disconnectMethod;

        /// <summary>
        /// Specify the Control Stream packet buffer.
        /// </summary>
        public int[] Buffer
        {
            get
            {
                // The buffer lives on the port, so this class keeps no copy of its own.
                return Port.Buffer;
            }
            set
            {
                Port.Buffer = value;
            }
        }

        /// <summary>
        /// Number of words in Control Stream packet.
        /// </summary>
        public int Count
        {
            get
            {
                return Port.Count;
            }
            set
            {
                Port.Count = value;
            }
        }

        /// <summary>
        /// True if VRT physical communications channel has been established.
        /// </summary>
        public bool Connected { get; private set; }

        /// <summary>
        /// Each delegate must be non-null, because the members call them directly.
        /// </summary>
        internal ControlStream(ControlStreamPort csPort, VoidDelegate enableMethod, VoidDelegate disableMethod, VoidDelegate connectMethod, VoidDelegate disconnectMethod)
        {
            Port = csPort;
            m_enableMethod = enableMethod;
            m_disableMethod = disableMethod;
            m_connectMethod = connectMethod;
            m_disconnectMethod = disconnectMethod;
        }

        /// <summary>
        /// Connects to the control stream port.
        /// </summary>
        public void Connect()
        {
            // Only a change of state calls the callback, so repeated Connect calls cost nothing.
            if (!Connected)
            {
                Connected = true;
                // Connected is set before the callback runs, so if the callback throws, the flag
                // stays true and later Connect calls do nothing.
                m_connectMethod();
            }
        }

        /// <summary>
        /// Disconnects the control stream port.
        /// </summary>
        public void Disconnect()
        {
            if (Connected)
            {
                Connected = false;
                // Connected is cleared before the callback runs, so if the callback throws, later
                // Disconnect calls do nothing.
                m_disconnectMethod();
            }
        }

        /// <summary>
        /// Sends the current packet.
        /// </summary>
        /// <param name="msTimeout">Timeout in milliseconds.</param>
        /// <param name="abortEvent">Handle to abort event. Pass null if not used.</param>
        public void Send(int msTimeout, WaitHandle abortEvent)
        {
            // Sends the packet held in Port.Buffer, using the word count in Port.Count.
            Port.SendControlBuffer(msTimeout, abortEvent);
        }

        /// <summary>
        /// Transfer a contiguous buffer in one call.
        /// </summary>
        /// <param name="buffer">Buffer containing data to be transferred.</param>
        /// <param name="offset">Offset into buffer to begin transfer.</param>
        /// <param name="count">Number of words to transfer. buffer.Length - offset must be greater than or equal to count.</param>
        /// <param name="msTimeout">Timeout in milliseconds.</param>
        /// <param name="abortEvent">Handle to abort event. Pass null if not used.</param>
        public void Send(int[] buffer, int offset, int count, int msTimeout, WaitHandle abortEvent)
        {
            Port.SendControlBuffer(buffer, offset, count, msTimeout, abortEvent);
        }

        internal ControlStreamPort Port { get; set; }
    }
}
