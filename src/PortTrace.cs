/*
 * Wraps another IPort and forwards every call to it, writing a timestamped trace line for most
 * register, block, FIFO and event operations. Reads are logged after the inner call so the
 * returned data appears in the line; writes are logged before it. A line holds seconds since
 * construction, an operation letter, the target in hex, a count, and up to a configured number of
 * data words in hex, eight per row. Disconnect raises DisconnectEvent before disconnecting the
 * inner port.
 */
namespace Agilent.CommonBaseband.HWControl {
    using System;
    using System.Diagnostics;
    using System.Text;
    using System.Threading;

    public class PortTrace : Port, IPort
    {
        public event EventHandler DisconnectEvent;

        private IPort m_port;
        /// <summary>
        /// Started in the constructor, so logged times count from when the wrapper was created.
        /// </summary>
        private Stopwatch m_timer;
        private TraceSource m_traceSource;
        /// <summary>
        /// Cleared at the start of each block line and reused.
        /// </summary>
        private StringBuilder m_stringBuilder;

        public PortTrace(IPort port, TraceSource traceSource)
        {
            this.m_port = port;
            this.m_traceSource = traceSource;
            this.m_stringBuilder = new StringBuilder();
            this.m_timer = Stopwatch.StartNew();
        }

        public int ReadLogLength { get; set; }

        public int ReadFifoLogLength { get; set; }

        public int WriteLogLength { get; set; }

        public int WriteFifoLogLength { get; set; }

        public void BeginBuffering()
        {
            this.m_port.BeginBuffering();
        }

        public void EndBuffering()
        {
            this.m_port.EndBuffering();
        }

        /// <summary>
        /// Single-value line: the count column is fixed at 1 and the value goes in the data column.
        /// </summary>
        private void Log(char rw, uint target, int data)
        {
            double seconds = this.m_timer.Elapsed.TotalSeconds;
            m_traceSource.TraceInformation("{0,13:f6} {1} {2,8:x} {3,6}  {4,8:x}", seconds, rw, target, 1, data);
        }

        /// <summary>
        /// Logs at most maxLogLength words while still showing the full length. For example, length
        /// 20 with a maximum of 16 prints 16 words, breaking the row before the ninth word.
        /// </summary>
        private void Log(char rw, uint target, int length, int[] data, int offset, int maxLogLength)
        {
            double seconds = this.m_timer.Elapsed.TotalSeconds;
            m_stringBuilder.Length = 0;
            m_stringBuilder.AppendFormat("{0,13:f6} {1} {2,8:x} {3,6} ", seconds, rw, target, length);
            // A zero or negative maximum, or length 0, leaves just the header.
            int logLength = Math.Min(length, maxLogLength);
            for (int i = 0; i < logLength; ++i)
            {
                if ((i > 0) && ((i % 8) == 0))
                {
                    m_stringBuilder.AppendLine();
                }
                m_stringBuilder.AppendFormat(" {0,8:x}", data[offset + i]);
            }
            m_traceSource.TraceInformation(m_stringBuilder.ToString());
        }

        /// <summary>
        /// Reads the words straight from unmanaged memory, so data must point at least at
        /// min(length, maxLogLength) ints.
        /// </summary>
        private unsafe void Log(char rw, uint target, int length, IntPtr data, int maxLogLength)
        {
            double seconds = this.m_timer.Elapsed.TotalSeconds;
            m_stringBuilder.Length = 0;
            m_stringBuilder.AppendFormat("{0,13:f6} {1} {2,8:x} {3,6} ", seconds, rw, target, length);
            int logLength = Math.Min(length, maxLogLength);
            int* d = (int*)data;
            for (int i = 0; i < logLength; ++i)
            {
                if ((i > 0) && ((i % 8) == 0))
                {
                    m_stringBuilder.AppendLine();
                }
                m_stringBuilder.AppendFormat(" {0,8:x}", *d++);
            }
            m_traceSource.TraceInformation(m_stringBuilder.ToString());
        }

        // from IPort
        public override int ReadRegister(uint target)
        {
            int data = this.m_port.ReadRegister(target);

            this.Log('R', target, data);

            return data;
        }

        // from IPort
        public void Read(uint target, int length, int[] data)
        {
            this.Read(target, length, data, 0);
        }

        // from IPort
        public void Read(uint target, int length, int[] data, int offset)
        {
            this.m_port.Read(target, length, data, offset);

            this.Log('R', target, length, data, offset, this.ReadLogLength);
        }

        // from IPort
        public void ReadFifo(uint target, int length, int[] data, int offset)
        {
            this.ReadFifo(target, length, data, offset, -1, null);
        }

        // from IPort
        public void ReadFifo(uint target, int length, int[] data, int offset, int msTimeout, WaitHandle abortEvent)
        {
            this.m_port.ReadFifo(target, length, data, offset, msTimeout, abortEvent);

            this.Log('R', target, length, data, offset, this.ReadFifoLogLength);
        }

        // from IPort
        public void FlushFifo(uint target, int length, int msTimeout, WaitHandle abortEvent)
        {
            this.m_port.FlushFifo(target, length, msTimeout, abortEvent);

            // Uses the single-value overload, so the flushed length shows in the data column with
            // a count of 1.
            this.Log('F', target, length);
        }

        // from IPort
        public uint CheckFifo(uint target, int msTimeout, WaitHandle abortEvent)
        {
            uint status = this.m_port.CheckFifo(target, msTimeout, abortEvent);

            // Only the target is logged, with 0 as the data; the returned status is not.
            this.Log('C', target, 0);

            return status;
        }

        // from IPort
        public void ReadFifo(uint target, int length, IntPtr data, int msTimeout, WaitHandle abortEvent)
        {
            this.m_port.ReadFifo(target, length, data, msTimeout, abortEvent);

            this.Log('R', target, length, data, this.ReadFifoLogLength);
        }

        // from IPort
        public void Write(uint target, int length, int[] data)
        {
            this.Write(target, length, data, 0);
        }

        // from IPort
        public void Write(uint target, int length, int[] data, int offset)
        {
            // Logged before the inner write, so the line is written even if that call throws.
            this.Log('W', target, length, data, offset, this.WriteLogLength);
            this.m_port.Write(target, length, data, offset);
        }

        // from IPort
        public void WriteFifo(uint target, int length, int[] data, int offset)
        {
            this.WriteFifo(target, length, data, offset, -1, null);
        }

        // from IPort
        public void WriteFifo(uint target, int length, int[] data, int offset, int msTimeout, WaitHandle abortEvent)
        {
            this.Log('W', target, length, data, offset, this.WriteFifoLogLength);
            this.m_port.WriteFifo(target, length, data, offset, msTimeout, abortEvent);
        }

        // from IPort
        public override void WriteRegister(uint target, int data)
        {
            this.Log('W', target, data);
            this.m_port.WriteRegister(target, data);
        }

        // from IPort
        public void Connect(string server)
        {
            this.m_port.Connect(server);
        }

        // from IPort
        public void Disconnect()
        {
            // Raised first, so MoonstoneTrace's handler writes its disabled marker and flushes
            // before the inner port disconnects.
            if (this.DisconnectEvent != null)
            {
                this.DisconnectEvent(this, new EventArgs());
            }
            this.m_port.Disconnect();
        }

        // from IPort
        public void Wait(int microSeconds)
        {
            this.m_port.Wait(microSeconds);
        }

        public void ClearEvents(int eventMask)
        {
            // Logged with letter C and target 0, with the mask in the data column.
            this.Log('C', 0u, eventMask);
            this.m_port.ClearEvents(eventMask);
        }

        // from IPort
        public int WaitForEvent(int eventMask, int msTimeout, WaitHandle abortEvent)
        {
            // Two lines bracket the wait: target 0 carries the requested mask and target 1 the
            // returned events, so their time difference shows how long the wait took.
            this.Log('E', 0u, eventMask);
            int events = this.m_port.WaitForEvent(eventMask, msTimeout, abortEvent);
            this.Log('E', 1u, events);
            return events;
        }

        /// <summary>
        /// Subscriptions pass straight to the inner port and are not logged.
        /// </summary>
        public override void EventSubscribe(PortEventDelegate handler, uint device, int mask, bool clear, object subscriberInfo)
        {
            this.m_port.EventSubscribe(handler, device, mask, clear, subscriberInfo);
        }

        public override void EventUnsubscribe(PortEventDelegate handler, uint device, object subscriberInfo)
        {
            this.m_port.EventUnsubscribe(handler, device, subscriberInfo);
        }

        /// <summary>
        /// Does nothing at this layer.
        /// </summary>
        protected override void SetInterruptMask(uint device, int intMask)
        {
            /* do nothing */
        }
    }
}
