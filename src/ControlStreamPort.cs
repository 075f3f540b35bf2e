/*
 * Collects register writes and event waits as words in an in-memory packet instead of performing
 * them, then sends the packet to another port's FIFO at a fixed target. Write and WriteRegister
 * append records made of a header word (stall bit, word count minus one at bit 18, 17-bit word
 * address) and data words, holding the base class mutex while appending. Wait and WaitForEvent
 * only queue further register writes and return at once. SendControlBuffer sends the collected
 * words without clearing them; Flush resets the count, and every read operation throws.
 */
using System;
using System.Threading;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>
    /// Simulates an IPort for Control Stream interface to Feldspar.
    /// </summary>
    public class ControlStreamPort : Port, IPort
    {
        private IPort m_port;

        /// <summary>
        /// Magic register address to write to Feldspar control stream module.
        /// </summary>
        private uint m_target;

        /// <summary>
        /// Current capacity of writeBufferInt in words, doubled as records are appended.
        /// </summary>
        private int m_bufferLength;

        private int[] writeBufferInt;

        /// <summary>
        /// Number of words used, also the length sent by SendControlBuffer.
        /// </summary>
        private int bufferIndex;

        /// <summary>
        /// Extra bits OR'd into the next header only; WaitForEvent sets bit 31 for one record.
        /// </summary>
        private int m_stall;

        /// <summary>
        /// Device parsed from the target, used by Wait to pick the RX or TX timer.
        /// </summary>
        private uint m_device;

        public int[] Buffer
        {
            get
            {
                return writeBufferInt;
            }
            set
            {
                // Replaces storage and empties the packet; capacity becomes the new array's
                // length.
                writeBufferInt = value;
                m_bufferLength = value.Length;
                bufferIndex = 0;
            }
        }
        public int Count
        {
            get
            {
                return bufferIndex;
            }
            set
            {
                bufferIndex = value;
            }
        }

        public ControlStreamPort(IPort port, uint target)
        {
            m_port = port;
            m_target = target;
            uint gcuIndex, moduleIndex;
            ParseTarget(target, out m_device, out gcuIndex, out moduleIndex);
            // Initial capacity of 16384 words.
            m_bufferLength = 16384;
            writeBufferInt = new int[m_bufferLength];
            bufferIndex = 0;
        }

        public void BeginBuffering()
        {
            // unused.
        }

        public void EndBuffering()
        {
            // unused.
        }

        private void AddToBuffer(int data)
        {
            // Doubles capacity when full, keeping the words already stored.
            if (bufferIndex == m_bufferLength)
            {
                m_bufferLength *= 2;
                System.Array.Resize(ref writeBufferInt, m_bufferLength);
            }
            writeBufferInt[bufferIndex++] = data;
        }

        private void AddToBuffer(int[] data, int offset, int len)
        {
            // Doubles until strictly more room than needed; BlockCopy counts bytes, hence the
            // factors of 4.
            if (bufferIndex + len >= m_bufferLength)
            {
                while (bufferIndex + len >= m_bufferLength) m_bufferLength *= 2;
                System.Array.Resize(ref writeBufferInt, m_bufferLength);
            }
            System.Buffer.BlockCopy(data, offset * 4, writeBufferInt, bufferIndex * 4, len * 4);
            bufferIndex += len;
        }

        public override int ReadRegister(uint target)
        {
            throw new ApplicationException("ControlStreamPort: Invalid call to ReadRegister.");
        }

        public void Read(uint target, int length, int[] data)
        {
            Read(target, length, data, 0);
        }

        public void Read(uint target, int length, int[] data, int offset)
        {
            throw new ApplicationException("ControlStreamPort: Invalid call to Read.");
        }

        public void ReadFifo(uint target, int length, int[] data, int offset)
        {
            ReadFifo(target, length, data, offset, -1, null);
        }

        public void ReadFifo(uint target, int length, int[] data, int offset, int msTimeout, WaitHandle abortEvent)
        {
            throw new ApplicationException("ControlStreamPort: Invalid call to ReadFifo.");
        }

        public void FlushFifo(uint target, int length, int msTimeout, WaitHandle abortEvent)
        {
            throw new ApplicationException("ControlStreamPort: Invalid call to FlushFifo.");
        }

        public uint CheckFifo(uint target, int msTimeout, WaitHandle abortEvent)
        {
            throw new ApplicationException("ControlStreamPort: Invalid call to FlushFifo.");
        }

        public void ReadFifo(uint target, int length, IntPtr data, int msTimeout, WaitHandle abortEvent)
        {
            throw new ApplicationException("ControlStreamPort: Invalid call to ReadFifo.");
        }

        public void Write(uint target, int length, int[] data)
        {
            Write(target, length, data, 0);
        }

        public void Write(uint target, int length, int[] data, int offset)
        {
            m_Mutex.WaitOne();
            try
            {
                int l = length;
                // Byte address converted to a 17-bit word address for the header.
                int i = (int)(target >> 2 & 0x1FFFF);
                while (l > 0)
                {
                    // Splits long writes into records of at most 8192 words, each with its own
                    // header; length 10000 gives 8192 then 1808, each padded since both are even.
                    int n = Math.Min(l, 8192);
                    AddToBuffer(m_stall | (n - 1) << 18 | i);
                    // Only the first record of this write carries a pending stall bit.
                    m_stall = 0;
                    AddToBuffer(data, offset, n);
                    // Pads even counts so each record, header included, has an even number of
                    // words.
                    if ((n & 1) == 0) AddToBuffer(0);
                    l -= n;
                    i += n;
                    offset += n;
                }
            }
            finally
            {
                m_Mutex.ReleaseMutex();
            }
        }

        public void WriteFifo(uint target, int length, int[] data, int offset)
        {
            WriteFifo(target, length, data, offset, -1, null);
        }

        public void WriteFifo(uint target, int length, int[] data, int offset, int msTimeout, WaitHandle abortEvent)
        {
            throw new ApplicationException("ControlStreamPort: Invalid call to WriteFifo.");
        }

        public override void WriteRegister(uint target, int data)
        {
            m_Mutex.WaitOne();
            try
            {
                // Single-register record: count field 0 and one data word.
                AddToBuffer(m_stall | (int)(target >> 2 & 0x1FFFF));
                AddToBuffer(data);
                m_stall = 0;
            }
            finally
            {
                m_Mutex.ReleaseMutex();
            }
        }

        public void Connect(string server)
        {
            // unused
        }

        public void Disconnect()
        {
            // unused
        }

        public void Wait(int microSeconds)
        {
            int eventMask;
            uint target;
            // Writes -1 to the timer, clears its event, loads microSeconds * 10, then queues the
            // wait; nothing waits on the host.
            if (m_device == RX)
            {
                eventMask = (int)RxFpga.EventRegister.Bits.TimeOut;
                target = BuildTarget(RX, 0, RxFpga.timerAddr);
            }
            else
            {
                eventMask = (int)TxFpga.EventRegister.Bits.Timer;
                target = BuildTarget(TX, 0, TxFpga.timerAddr);
            }

            WriteRegister(target, -1);
            ClearEvents(eventMask);
            WriteRegister(target, microSeconds * 10);
            WaitForEvent(eventMask, -1, null);
        }

        public void ClearEvents(int eventMask)
        {
            WriteRegister(EventClearAddr, eventMask);
        }

        public int WaitForEvent(int eventMask, int msTimeout, WaitHandle abortEvent)
        {
            // Queues the mask write, then the clear-events record with bit 31 set in its header;
            // msTimeout and abortEvent are ignored and 0 is returned.
            WriteRegister(0x1C, eventMask);
            m_stall = int.MinValue;
            ClearEvents(eventMask);
            m_stall = 0;
            return 0;
        }

        protected override void SetInterruptMask(uint device, int intMask)
        {
            return;
        }

        public void SendControlBuffer(int msTimeout, WaitHandle abortEvent)
        {
            // Sends words 0..Count-1 and leaves them in place; call Flush to start a new packet.
            m_port.WriteFifo(m_target, bufferIndex, writeBufferInt, 0, msTimeout, abortEvent);
        }

        public void SendControlBuffer(int[] buffer, int offset, int length, int msTimeout, WaitHandle abortEvent)
        {
            // Sends the given range directly, without touching the internal packet.
            m_port.WriteFifo(m_target, length, buffer, offset, msTimeout, abortEvent);
        }

        public void Flush()
        {
            bufferIndex = 0;
        }
    }
}
