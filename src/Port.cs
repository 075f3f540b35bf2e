using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Agilent.CommonBaseband.DspLib;

namespace Agilent.CommonBaseband.HWControl
{
    public class RawStepResult
    {
        public Complex[] StepData;
        public double    TriggerOffset;
        public RawStepResult(Complex[] stepData, double triggerOffset)
        {
            StepData = stepData;
            TriggerOffset = triggerOffset;
        }
    }

    /// <summary>This represents an instance of an IQ tuple.  It can be returned to methods to provide an N value.</summary>
    public class IQ
    {
        private Complex m_value;
        public Complex Complex
        {
            get
            {
                return m_value;
            }
            set
            {
                // Dirty is set only when a component actually changes, so reassigning the same
                // value leaves it untouched. A NaN component never compares equal, so assigning
                // NaN always marks the value dirty.
                if (value.re != m_value.re || value.im != m_value.im)
                {
                    m_value = value;
                    Dirty = true;
                }
            }
        }

        internal bool Dirty { get; set; }

        public double I
        {
            get
            {
                return m_value.re;
            }
            set
            {
                // Setting a component to its current value is not a change and leaves Dirty as it
                // was.
                if (value != m_value.re)
                {
                    m_value.re = value;
                    Dirty = true;
                }
            }
        }
        public double Q
        {
            get
            {
                return m_value.im;
            }
            set
            {
                if (value != m_value.im)
                {
                    m_value.im = value;
                    Dirty = true;
                }
            }
        }
    }

    /// <summary>Event values for port events.  The Device field will be Port.RX for an RX event, or else Port.TX.  
    /// The event field will be a bit-combination of various DspcEvents.</summary>
    public class PortEventArgs : EventArgs
    {
        public int EventFlags;
        public uint Device;
        public object SubscriberInfo;
        public PortEventArgs(uint device, int eventFlags, object subscriberInfo)
        {
            Device = device;
            EventFlags = eventFlags;
            SubscriberInfo = subscriberInfo;
        }
    }

    /// <summary>Event information, containing the destination object, event delegate, and event argument information, to reconstruct the event handler.</summary>
    public class PortEventInfo
    {
        public PortEventArgs Args;
        public Port Port;
        public PortEventDelegate Handler;
        public PortEventInfo(PortEventArgs args, Port port, PortEventDelegate handler)
        {
            Args = args;
            Port = port;
            Handler = handler;
        }
    }

    /// <summary>The type file for an AbortException.</summary>
    public class AbortException : ApplicationException
    {
        public AbortException()
            : base("Operation aborted by user") { }
    }

    /// <summary>The exception type file for timeout errors.</summary>
    public class TimeoutException : ApplicationException
    {
        public TimeoutException()
            : base("Operation timed out") { }
    }

    /// <summary>This class provides stable interface methods to access the ports.  Methods are provided to access
    /// general registered structures, and do not need to know the addresses of specific registers.  Other methods
    /// provide facilities for accessing data FIFOs, and to parse registers of a known type.</summary>
	public abstract class Port
	{
        /// <summary>
        /// Subscriptions are stored as value copies. Matching on unsubscribe uses handler, exact
        /// device value and SubscriberInfo.
        /// </summary>
        protected struct Subscription
        {
            public PortEventDelegate Handler;
            public uint Device;
            public int Mask;
            public object SubscriberInfo;
            public Subscription(PortEventDelegate handler, uint device, int mask, object subscriberInfo)
            {
                Handler = handler;
                Device = device;
                Mask = mask;
                SubscriberInfo = subscriberInfo;
            }
        }

        /// <summary>Device target argument for the RX device.</summary>
        public const uint RX = 1;

        /// <summary>Device target argument for the UTILITY device</summary>
        public const uint UTILITY = 2;

        /// <summary>Device target argument for the TX device.</summary>
        public const uint TX = 3;

        /// <summary>The register base for the common register structure.  All devices should have an address of 0 at this base.</summary>
        public const uint REGISTER_BASE = 0;

        /// <summary>The non-volatile memory base for the common region.  When accessed using the generic ReadFlash and WriteFlash methods, it also has an address of 0.</summary>
        public const uint FELDSPAR_BASE = 0;

        /// <summary>The device-relative byte address of the AF2/ACLR RX output FIFO 1 (signaling the transition to step N+1) in the RX target device.</summary>
        public const uint RX_OUTFIFO1 = 2;

        /// <summary>Base indexes of the RX FIFOs: channel data (DataIq0 + channel) and the RTSA histogram memories.</summary>
        public enum Target : uint
        {
            /// <summary>
            /// DataIq0 and Hist2 share the value 2, and DataIq1 and Hist3 share 3. Converting a
            /// value back to a name is therefore ambiguous.
            /// </summary>
            DataIq0 = 2,
            DataIq1 = DataIq0 + 1,
            Hist2 = 2,
            Hist3 = 3
        }

        /// <summary>
        /// These are byte offsets in the common register structure: the interrupt enable mask and
        /// the write-to-clear event register.
        /// </summary>
        protected const uint IntMaskAddr = 20;
        protected const uint EventClearAddr = 24;
        protected const uint FifoCountBaseAddr = 0x00020024;

        /// <summary>Mutex protecting general access to the driver.</summary>
        protected Mutex m_Mutex;

		/// <summary>True if this class is closing, to prevent access to ports afterwards.</summary>
		protected bool m_closing;

        // Event management

        /// <summary>Create a new Port object with an internal mutex.</summary>
        public Port()
        {
            m_Mutex = new Mutex();
        }

        protected Mutex eventMutex = new Mutex();

        protected List<Subscription> subscriberList = new List<Subscription>();

        /// <summary>Helper method to combine a device, baseIndex, and byteAddress into a target ID for <seealso cref="Port.ReadRegister"/> 
        /// and <seealso cref="Port.WriteRegister"/>.  This method is most used when dealing with remote ports, for local access when a port 
        /// object is not available, or for 32-bit register accesses.</summary>
        /// <param name="device">Target device.  This may be <see cref="RX"/>, <see cref="TX"/>, or <see cref="UTILITY"/></param>
        /// <param name="baseIndex">Register base index, or 0 for the RX and TX register bases.</param>
        /// <param name="byteAddress">Byte address of the register.</param>
        /// <returns>A compressed target ID.</returns>
        public static uint BuildTarget(uint device, uint baseIndex, uint byteAddress = 0)
        {
            // Layout: bits 31-28 device, 27-24 baseIndex, 23-0 byteAddress. Inputs are not masked,
            // so a baseIndex above 15 or an address above 0xFFFFFF spills into higher fields.
            // Example: BuildTarget(RX, 0, IntMaskAddr) = 0x10000014.
            return (device << 28) | (baseIndex << 24) | byteAddress;
        }


        /// <summary>Parse a target ID into device, baseIndex, and byteAddress.</summary>
        /// <param name="target">The target ID to parse.</param>
        /// <param name="device">The target device.  May be <see cref="RX"/>, <see cref="TX"/>, or <see cref="UTILITY"/>.</param>
        /// <param name="baseIndex">Register base index.</param>
        /// <param name="byteAddress">Byte-aligned address in the target structure.</param>
        public static void ParseTarget(uint target, out uint device, out uint baseIndex, out uint byteAddress)
        {
            // This is the inverse of BuildTarget and COMMAND3B. For values within range,
            // ParseTarget(BuildTarget(d, b, a)) returns d, b and a.
            device = (target >> 28);
            baseIndex = ((target >> 24) & 0xF);
            byteAddress = (target & 0xFFFFFF);
        }


        /// <summary>Helper method to combine a device, baseIndex, and byteAddress into a target ID for <seealso cref="Port.ReadRegister"/>
        /// and <seealso cref="Port.WriteRegister"/>.  This method is most used when dealing with remote ports, for local access when a port
        /// object is not available.  This method will produce a 32-bit address from the given parameters.</summary>
        /// <param name="device">Target device.  This may be <see cref="RX"/>, <see cref="TX"/>, or <see cref="UTILITY"/>.</param>
        /// <param name="baseIndex">Register base index, or 0 for the RX and TX register bases.</param>
        /// <param name="byteAddress">Byte-aligned address of the register.</param>
        /// <returns>A compressed target ID.</returns>
        public static uint COMMAND3B(uint device, uint baseIndex, uint byteAddress)
        {
            return (device << 28) | (baseIndex << 24) | byteAddress;
        }

        /// <summary>Helper method to combine device, baseIndex, and wordAddress into a target ID for <seealso cref="Port.ReadRegister"/>
        /// and <seealso cref="Port.WriteRegister"/>.  This method is most used when dealing with remote ports, for local access when a port
        /// object is not available.  This method will produce a 32-bit address from the given parameters.</summary>
        /// <param name="device">Target device.  This may be <see cref="RX"/>, <see cref="TX"/>, or <see cref="UTILITY"/>.</param>
        /// <param name="baseIndex">Register base index, or 0 for the RX and TX register bases.</param>
        /// <param name="wordAddress">Word-aligned address of the register.</param>
        /// <returns>A compressed target ID.</returns>
        public static uint COMMAND3(uint device, uint baseIndex, uint wordAddress = 0)
        {
            // The word address is scaled to bytes. Example: COMMAND3(TX, 1, 5) = 0x30000000 |
            // 0x01000000 | 0x14 = 0x31000014.
            return (device << 28) | (baseIndex << 24) | (wordAddress << 2);
        }

        /// <summary>Mutex protecting general access to the driver.</summary>
        public Mutex Mutex
        { get { return m_Mutex; } }

        /// <summary>Subscribe to the specified set or events.  Any event which comes in the form specified by the provided mask and device, 
        /// will result in the event handler being invoked with the specified arguments.  It is possible to subscribe to specific RX or TX device
        /// events separately, or to get both RX and TX using the device value 'RX|TX'.  The event handler may be invoked on other threads.</summary>
        /// <param name="handler">The delegate to invoke when the event occurs.</param>
        /// <param name="device">The device, RX, TX, or RX|TX, to subscribe to.</param>
        /// <param name="mask">Mask of DspcEvents to subscribe to.  These will be applied to both RX and TX events if that area is subscribed
        /// to.  More specific event control will follow with a new revision of RAS.</param>
        /// <param name="subscriberInfo">Context information to pass to the event delegate.</param>
        /// <param name="clear">If true, the subscriber will clear the current events for the requested set before subscribing.  This is used when
        /// the subscriber wants to monitor for new events only.  Otherwise, events that have occurred in the past may be delivered.</param>
        public virtual void EventSubscribe(PortEventDelegate handler, uint device, int mask, bool clear, object subscriberInfo)
        {
            // Mask out the low-order IQBUS_EVENT bits from the mask.
            mask = mask & (~0x0F);
            // eventMutex serialises changes to the subscriber list and to the interrupt mask so
            // concurrent subscribers do not lose each other's bits.
            eventMutex.WaitOne();
            try
            {
                int currentMask = this.ReadRegister(Port.BuildTarget(device, REGISTER_BASE, IntMaskAddr));
                if (clear)
                {
                    // Only events not already enabled by another subscriber are cleared. Pending
                    // events that existing subscribers have yet to see are kept.
                    int events = mask & (~currentMask);
                    this.WriteRegister(Port.BuildTarget(device, REGISTER_BASE, EventClearAddr), events);
                }
                subscriberList.Add(new Subscription(handler, device, mask, subscriberInfo));
                currentMask |= mask;
                SetInterruptMask(device, currentMask);
            }
            finally
            {
                eventMutex.ReleaseMutex();
            }
        }


        /// <summary>Remove an event subscription.</summary>
        /// <param name="handler">The delegate that was subscribed to events.</param>
        /// <param name="device">The device or combination of devices that were subscribed to the port.</param>
        /// <param name="subscriberInfo">The subscriber info object provided when the port was subscribed.</param>
        public virtual void EventUnsubscribe(PortEventDelegate handler, uint device, object subscriberInfo)
        {
            eventMutex.WaitOne();
            try
            {
                // The list is walked backwards so RemoveAt does not skip the element that shifts
                // into the removed slot. Every matching entry is removed, not just the first.
                // SubscriberInfo is compared by reference.
                for (int i = subscriberList.Count - 1; i >= 0; --i)
                {
                    Subscription info = subscriberList[i];
                    if (info.Handler == handler && info.Device == device && info.SubscriberInfo == subscriberInfo)
                        subscriberList.RemoveAt(i);
                }
                // The mask is rebuilt from the remaining subscriptions whose device value is
                // exactly equal. When none remain it becomes 0, which lets the implementor stop
                // monitoring.
                int mask = 0;
                foreach (Subscription sub in subscriberList)
                {
                    if (sub.Device == device)
                        mask |= sub.Mask;
                }
                SetInterruptMask(device, mask);
            }
            finally
            {
                eventMutex.ReleaseMutex();
            }
        }

        /// <summary>Subclasses must override this function to set the port's event subscription mask.</summary>
        /// <param name="device">The device which had event logic set up.</param>
        /// <param name="intMask">The new interrupt mask.  This may be 0 if no processes are still subscribed, or it may be some
        /// non-zero value.  The implementor should check that their event monitoring can be disabled, if <paramref name="intMask"/> 
        /// is 0.</param>
        protected abstract void SetInterruptMask(uint device, int intMask);

        /// <summary>Check events that are sent to the port.  Add the event to be delivered to the current event mask.  Does not
        /// affect events that are already sent, or other devices, etc.  It also does not go directly to the port, so it's no
        /// problem to grab the eventMutex.</summary>
        /// <param name="device">The device that the event bits will be delivered to.</param>
        /// <param name="events">The events to be delivered.</param>
        protected void SignalEvents(uint device, int events)
        {
            eventMutex.WaitOne();
            try
            {
                foreach (Subscription sub in subscriberList)
                {
                    if (sub.Device == device)
                    {
                        int maskedEvents = sub.Mask & events;
                        if (maskedEvents != 0)
                        {
                            // Handlers run on thread-pool threads outside eventMutex. They can
                            // therefore subscribe or unsubscribe without deadlocking, but they may
                            // run concurrently and in any order.
                            ThreadPool.QueueUserWorkItem(EventNotifier, new PortEventInfo(
                                new PortEventArgs(device, maskedEvents, sub.SubscriberInfo), this, sub.Handler));
                        }
                    }
                }
            }
            finally
            {
                eventMutex.ReleaseMutex();
            }
        }

        private static void EventNotifier(object info)
        {
            // The delegate receives the port that raised the event as its sender.
            PortEventInfo evtInfo = (PortEventInfo)info;
            evtInfo.Handler(evtInfo.Port, evtInfo.Args);
        }

        ////////////////////////////////////
        // The following methods are to be implemented by the derived classes.
        /// <summary>Read a 32-bit value from an IQ object's register.</summary>
        /// <param name="target">The port target to be read</param>
        /// <returns>A 32-bit value.</returns>
        public abstract int ReadRegister(uint target);

        /// <summary>Write a 32-bit value to an IQ object's register.</summary>
        /// <param name="target">The port target to be written</param>
        /// <param name="data">The data to write.</param>
        public abstract void WriteRegister(uint target, int data);
    }


    /// <summary>Class for debugging: prints a log of read,write commands</summary>
    public class Log
    {
        private StreamWriter sw;
        private bool mEnabled;

        public Log()
        {
        }

        public bool Enabled
        {
            get { return mEnabled; }
            // Start and Stop are called only on an actual transition, so setting the current value
            // again does nothing.
            set
            {
                if (value == true && mEnabled == false)
                    this.Start();
                else if (value == false && mEnabled == true)
                    this.Stop();
            }
        }

        public void Start()
        {
            if (mEnabled == false)
            {
                mEnabled = true;
                // The file is opened in the current working directory and is overwritten on each
                // Start.
                sw = new StreamWriter(@"." + System.IO.Path.DirectorySeparatorChar + "Log.txt");
            }
        }
        public void Stop()
        {
            if (mEnabled == true)
            {
                mEnabled = false;
                sw.Close();
                sw = null;
            }
        }

        public void WriteLine(string text)
        {
            if (mEnabled == true)
            {
                sw.WriteLine(text);
                // The stream is flushed after every line so the log is complete even if the
                // process ends abruptly.
                sw.Flush();
            }
        }
    }


    /// <summary>An extension of the IQ class which defines port connection for local  operation.</summary>
	public class PortLocal : Port, IPort, IDisposable
	{

        private DriverWrapper   m_Driver;
                            Log m_Log           = new Log();
                        Thread  m_eventThread;
                           int  m_intMask;
        EventWaitHandle m_intMaskChangeEvent;

        /// <summary>Normal constructor, opens portLocal driver.</summary>
        public PortLocal()
        {
            m_Driver = new DriverWrapper();
            m_intMaskChangeEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            // The monitor thread starts in the constructor and runs until Dispose. It runs at
            // AboveNormal priority so interrupt delivery is not starved by busy callers.
            m_eventThread = new Thread(EventMain);
            m_eventThread.CurrentCulture = Agilent.Physics.PhysicsCulture.DefaultCulture;
            m_eventThread.Priority = ThreadPriority.AboveNormal;
            m_eventThread.Name = "EventMonitor";
            m_eventThread.Start();
        }

        /// <summary>Deallocates the local system.  Always call this at close to close the handle to the portLocal driver.</summary>
        public void Dispose()
        {
			Dispose(true);
			GC.SuppressFinalize(this);
        }

		/// <summary>
		/// VSyA dispose pattern - http://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.71).aspx
		/// Protected implementation of Dispose pattern. 
		/// </summary>
		/// <param name="disposing">was this called from Dispose, or the finalizer?</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				// If disposing equals true, dispose all managed
				// and unmanaged resources.
				if (disposing)
				{
					// The order matters. m_closing must be set before the mask event is signalled
					// so that EventMain returns rather than re-arming. The thread is joined before
					// the driver is closed so it never issues requests on a closed driver.
					m_closing = true;
					m_intMaskChangeEvent.Set();
					m_eventThread.Join();
					m_Driver.Close();
					m_Driver.Dispose();
					m_Log.Stop();
				}
			}
			// Repeated Dispose calls do nothing. Dispose(false) releases nothing because no
			// unmanaged state is held here directly.
			disposed = true;
		}

		private bool disposed = false;




        public void BeginBuffering() { }
        public void EndBuffering() { }

        /// <summary>Read a 32-bit value from an IQ object.  This should not be used for writing to FIFOS.</summary>
        /// <param name="target">The port target to be read.</param>
        /// <returns>A 32-bit value.</returns>
        public override int ReadRegister(uint target)
        {
            uint device, baseIndex, byteAddress;
            ParseTarget(target, out device, out baseIndex, out byteAddress);
            // Only byteAddress reaches the driver; the device and base fields of the target are
            // dropped here.
            return m_Driver.ReadRegister(byteAddress);
        }

        /// <summary>Read a number of 32-bit values from an IQ object.</summary>
        /// <param name="target">The port target to be read</param>
        /// <param name="length">The length to read</param>
        /// <param name="data">The data to read into.</param>
        public void Read(uint target, int length, int[] data)
        {
            Read(target, length, data, 0);
        }
        /// <summary>Read a number of 32-bit values from an IQ object.</summary>
        /// <param name="target">The port target to be read</param>
        /// <param name="length">The length to read</param>
        /// <param name="data">Pointer to the data to read into.</param>
        public void Read(uint target, int length, int[] data, int offset)
        {
            uint device, baseIndex, byteAddress;
            ParseTarget(target, out device, out baseIndex, out byteAddress);
            // A length of zero or less is a no-op, and the driver is not called.
            if (length <= 0)
                return;
            m_Driver.Read(baseIndex, byteAddress, (uint)length, data, offset);
            return;
        }


        public void ReadFifo(uint target, int length, int[] data, int offset)
        {
            ReadFifo(target, length, data, offset, Timeout.Infinite, null);
        }
        

        public unsafe void ReadFifo(uint target, int length, int[] data, int offset, int msTimeout, WaitHandle abortEvent)
        {
            // The buffer stays pinned for the whole wait, because the inner call does not return
            // until the request has ended. The element address is taken before the inner length
            // check, so an offset equal to data.Length throws IndexOutOfRangeException even when
            // length is 0.
            fixed (int* ptr = &data[offset])
            {
                ReadFifo(target, length, (IntPtr)ptr, msTimeout, abortEvent);
            }
        }

        public void FlushFifo(uint target, int length, int msTimeout, WaitHandle abortEvent)
        {
        }

        /// <summary>The number of words waiting in a FIFO, read from its count register.</summary>
        public uint CheckFifo(uint target, int msTimeout, WaitHandle abortEvent)
        {
            uint device, baseIndex, byteAddress;
            ParseTarget(target, out device, out baseIndex, out byteAddress);
            // Each FIFO has a 32-bit count register indexed by baseIndex. Example: baseIndex 2
            // reads 0x00020024 + 8 = 0x0002002C. The call returns at once; msTimeout and
            // abortEvent are not consulted.
            return (uint)m_Driver.ReadRegister(FifoCountBaseAddr + baseIndex * 4);
        }

        /// <summary>Read a number of 32-bit values from an IQ object.</summary>
        /// <param name="target">The port target to be read</param>
        /// <param name="length">The length to read</param>
        /// <param name="data">The data to read into.</param>
        /// <param name="msTimeout">The maximum number of milliseconds to wait for the read to complete.</param>
        /// <param name="abortEvent">A WaitHandle that, when signaled, causes the driver to abort the FIFO read.</param>
        public unsafe void ReadFifo(uint target, int length, IntPtr data, int msTimeout, WaitHandle abortEvent)
        {
            uint device, baseIndex, byteAddress;
            ParseTarget(target, out device, out baseIndex, out byteAddress);

            // A length of zero or less returns before any request is issued or any event handle is
            // created.
            if (length <= 0)
                return;

            EventWaitHandle completeEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            try
            {
                WaitHandle[] completeWait;
                if (abortEvent == null)
                {
                    completeWait = new WaitHandle[] { completeEvent };
                }
                else
                {
                    completeWait = new WaitHandle[] { completeEvent, abortEvent };
                }
                NativeOverlapped ovl = new NativeOverlapped();
                ovl.EventHandle = completeEvent.SafeWaitHandle.DangerousGetHandle();
                // Result 0 is completion, 1 is the abort handle (only possible when abortEvent is
                // non-null), and WaitHandle.WaitTimeout is the timeout. Any non-completion cancels
                // the I/O. End is always called before throwing, so the overlapped structure and
                // buffer are not abandoned while the driver may still use them.
                m_Driver.BeginReadFifo(baseIndex, (uint)length, data, ref ovl);
                int completeResult = WaitHandle.WaitAny(completeWait, msTimeout, false);
                if (completeResult != 0)
                {
                    m_Driver.CancelIO();
                }
                m_Driver.EndReadFifo(&ovl);
                if (completeResult == 1)
                {
                    throw new AbortException();
                }
                else if (completeResult == WaitHandle.WaitTimeout)
                {
                    throw new TimeoutException();
                }
            }
            finally
            {
                completeEvent.Close();
            }
            return;
        }

        /// <summary>Write a 32-bit value to an IQ object's register.</summary>
        /// <param name="target">The port target to be written</param>
        /// <param name="data">The data to write.</param>
        public override void WriteRegister(uint target, int data)
        {
            uint device, baseIndex, byteAddress;
            ParseTarget(target, out device, out baseIndex, out byteAddress);
            m_Log.WriteLine(string.Format("WriteRegister  target={0:x8}  device={1}  base={2}  addr={3:x8}  data={4:x8}", target, device, baseIndex, byteAddress, data));
            m_Driver.WriteRegister(byteAddress, data);
        }

        /// <summary>Write a number of 32-bit values to an IQ register.</summary>
        /// <param name="target">The port target to be written</param>
        /// <param name="length">The length to write</param>
        /// <param name="data">The data to write.</param>
        public void Write(uint target, int length, int[] data)
        {
            Write(target, length, data, 0);
        }
        /// <summary>Write a number of 32-bit values to an IQ register.</summary>
        /// <param name="target">The port target to be written</param>
        /// <param name="length">The length to write</param>
        /// <param name="data">Pointer to the data to write.</param>
        public void Write(uint target, int length, int[] data, int offset)
        {
            uint device, baseIndex, byteAddress;
            ParseTarget(target, out device, out baseIndex, out byteAddress);
            m_Driver.Write(baseIndex, byteAddress, (uint)length, data, offset);
        }

        public void WriteFifo(uint target, int length, int[] data, int offset)
        {
            WriteFifo(target, length, data, offset, Timeout.Infinite, null);
        }

        public unsafe void WriteFifo(uint target, int length, int[] data, int offset, int msTimeout, WaitHandle abortEvent)
        {
            if (length <= 0)
                return;
            uint device, baseIndex, byteAddress;
            ParseTarget(target, out device, out baseIndex, out byteAddress);
            EventWaitHandle completeEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            try
            {
                WaitHandle[] completeWait;
                if (abortEvent == null)
                {
                    completeWait = new WaitHandle[] { completeEvent };
                }
                else
                {
                    completeWait = new WaitHandle[] { completeEvent, abortEvent };
                }
                int completeResult;
                NativeOverlapped ovl = new NativeOverlapped();
                // Pinning spans Begin, the wait and End, so the GC cannot move the array while the
                // driver reads it.
                fixed (int* ptr = &data[offset])
                {
                    ovl.EventHandle = completeEvent.SafeWaitHandle.DangerousGetHandle();
                    m_Driver.BeginWriteFifo(baseIndex, (uint)length, (IntPtr)ptr, ref ovl);
                    completeResult = WaitHandle.WaitAny(completeWait, msTimeout, false);
                    if (completeResult != 0)
                    {
                        m_Driver.CancelIO();
                    }
                    m_Driver.EndReadFifo(&ovl);
                }
                if (completeResult == 1)
                {
                    throw new AbortException();
                }
                else if (completeResult == WaitHandle.WaitTimeout)
                {
                    throw new TimeoutException();
                }
            }
            finally
            {
                completeEvent.Close();
            }
        }

        public void Connect(string driverName)
        {
            m_Driver.Open(driverName);
        }

        public void Disconnect()
        {
            m_Driver.Close();
        }

        /// <summary>
        /// The event is signalled only on a real change. Because it is auto-reset, several rapid
        /// changes collapse into one wake-up, and EventMain then reads the latest m_intMask.
        /// </summary>
        protected override void SetInterruptMask(uint device, int intMask)
        {
            if (intMask != m_intMask)
            {
                m_intMask = intMask;
                m_intMaskChangeEvent.Set();
            }
        }

        

        public void Wait(int microseconds)
        {
            // The wait is capped at one second. Above 10 ms it sleeps in whole milliseconds, so
            // 15001 us sleeps 16 ms. Shorter waits busy-spin, because Sleep is far coarser than a
            // microsecond. Zero or negative values return immediately.
            const int MaxWaitTime = 1000000;
            microseconds = Math.Min(microseconds, MaxWaitTime);
            if (microseconds > 10000)
            {
                // Sleep in whole milliseconds, rounding up.
                Thread.Sleep((microseconds + 999) / 1000);
            }
            else if (microseconds > 0)
            {
                Stopwatch clock = Stopwatch.StartNew();
                // The product is computed as a long because Stopwatch.Frequency is long, so it
                // cannot overflow int. Example: 500 us at a 10 MHz frequency gives 5000 ticks.
                long expectedTicks = (microseconds * Stopwatch.Frequency) / 1000000;
                while (clock.ElapsedTicks < expectedTicks) { }
            }
        }
        public void ClearEvents(int eventMask)
        {
            // The event mask is written directly to the clear register, without a device field.
            m_Driver.WriteRegister(EventClearAddr, eventMask);
        }

        public unsafe int WaitForEvent(int eventMask, int msTimeout, WaitHandle abortEvent)
        {
            int eventData;
            EventWaitHandle completeEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            try
            {
                WaitHandle[] completeWait;
                if (abortEvent == null)
                {
                    completeWait = new WaitHandle[] { completeEvent };
                }
                else
                {
                    completeWait = new WaitHandle[] { completeEvent, abortEvent };
                }

                // Issue request to wait without a timeout.

                NativeOverlapped ovl = new NativeOverlapped();
                ovl.EventHandle = completeEvent.SafeWaitHandle.DangerousGetHandle();
                // The driver receives the addresses of the stack locals eventMask and eventData.
                // These stay valid because this method blocks until EndWaitForInterrupt has run.
                // eventData is returned only after the request completes.
                m_Driver.BeginWaitForInterrupt((IntPtr)(&eventMask), (IntPtr)(&eventData), (IntPtr)(&ovl));
                int completeResult = WaitHandle.WaitAny(completeWait, msTimeout, false);
                if (completeResult != 0)
                {
                    m_Driver.CancelIO();
                }
                m_Driver.EndWaitForInterrupt(&ovl);
                if (completeResult == 1)
                {
                    throw new AbortException();
                }
                else if (completeResult == WaitHandle.WaitTimeout)
                {
                    throw new TimeoutException();
                }
            }
            finally
            {
                completeEvent.Close();
            }
            return eventData;
        }
        static void CheckAbort(WaitHandle abortEvent)
        {
            // WaitOne(0) polls the abort handle without blocking.
            if (abortEvent != null && abortEvent.WaitOne(0, false))
                throw new AbortException();
        }
        static void CheckTimeout(Stopwatch clock, int msTimeout)
        {
            // A null clock disables the timeout check. Otherwise the check throws once the elapsed
            // time reaches msTimeout.
            if (clock != null && clock.ElapsedMilliseconds >= msTimeout)
                throw new TimeoutException();
        }

        unsafe private void EventMain()
        {
            // There are 32 interrupt bits plus one mask-change slot, which stays under the
            // 64-handle limit of WaitAny.
            WaitHandle[] handles = new WaitHandle[33];
            Interrupter[] workers = new Interrupter[32];

            for (int i = 0; i < 32; ++i)
            {
                workers[i] = new Interrupter(i, m_Driver);
                handles[i] = workers[i].EventHandle;
            }
            handles[32] = m_intMaskChangeEvent;
            int currentEventMask = 0;
            int eventData, eventMask;
            IntPtr pEventData = (IntPtr)(&eventData);
            for (;;)
            {
                int triggered = WaitHandle.WaitAny(handles);
                eventMask = (1 << triggered);
                // Index 32 is the mask-change event. It also carries shutdown, so m_closing is
                // checked before the new mask is applied.
                if (triggered >= 32)
                {
                    if (m_closing)
                        return;
                    currentEventMask = m_intMask;
                }
                else
                {
                    // Look through the rest of the event handles.  Since we are waiting on only one of them, but they may be
                    // handled out of order, look for others that may be active.
                    for (int i = triggered; i < 32; ++i)
                    {
                        if (workers[i].EventHandle.WaitOne(0, false))
                        {
                            eventMask |= (1 << i);
                            // The request is ended before the handle is reset. Otherwise a
                            // completion that arrives between the two calls would be lost.
                            workers[i].EndRequest();
                            workers[i].EventHandle.Reset();
                        }
                    }
                    currentEventMask = m_intMask;
                    // Every interrupt from this thread is delivered as device RX. A subscription
                    // under any other device value receives nothing from here.
                    SignalEvents(RX, eventMask);
                }
                // Only idle workers get a new request, because IssueWaitRequest does nothing while
                // one is pending. Until the first mask change arrives through handle 32, the mask
                // is 0 and no interrupt is awaited at all. A bit dropped from the mask is not
                // re-armed once it fires; any request it already had pending stays pending.
                if (currentEventMask != 0)
                {
                    for (int i = 0; i < 32; ++i)
                    {
                        if ((currentEventMask & (1 << i)) != 0)
                            workers[i].IssueWaitRequest(pEventData);
                    }
                }
            }
        }
	}

    class Interrupter
    {
        public EventWaitHandle EventHandle;
        public int Bit;

        Overlapped m_overlapped;
        unsafe NativeOverlapped* m_native;
        bool m_waitRequestActive;
        DriverWrapper m_Driver;

        public Interrupter(int bit, DriverWrapper driver)
        {
            Bit = bit;
            m_Driver = driver;
            m_waitRequestActive = false;
            // The handle is manual-reset so it stays signalled until EventMain resets it. This
            // lets EventMain's scan find completions other than the one WaitAny reported.
            EventHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        }

        /// <summary>
        /// A second call while a request is pending is ignored. Pack pins the NativeOverlapped, and
        /// it must be freed exactly once by EndRequest.
        /// </summary>
        public unsafe void IssueWaitRequest(IntPtr pOutMask)
        {
            if (!m_waitRequestActive)
            {
                m_overlapped = new Overlapped();
                m_overlapped.EventHandleIntPtr = EventHandle.SafeWaitHandle.DangerousGetHandle();
                m_native = m_overlapped.Pack(null, null);
                int bitMask = 1 << Bit;
                IntPtr pBitMask = (IntPtr)(&bitMask);
                m_Driver.BeginWaitForInterrupt(pBitMask, pOutMask, (IntPtr)m_native);
                m_waitRequestActive = true;
            }
        }

        public unsafe void EndRequest()
        {
            if (m_waitRequestActive)
            {
                m_Driver.EndWaitForInterrupt(m_native);
                Overlapped.Free(m_native);
                m_waitRequestActive = false;
            }
        }
    }
}
