/*
 * Declares the operations a hardware port offers: connecting to a named server and disconnecting,
 * block, FIFO and register reads and writes addressed by a uint target, buffering begin/end,
 * microsecond waits, and event clearing, subscription and waiting. The blocking FIFO and event
 * methods take a millisecond timeout and a WaitHandle. A Mutex is exposed alongside these.
 */
using System;
using System.Threading;

namespace Agilent.CommonBaseband.HWControl
{    
	public interface IPort
	{
        Mutex Mutex { get; }
        void Connect(string server);
        void Disconnect();
        void BeginBuffering();
        void EndBuffering();
        void Read(uint target, int length, int[] data);
        /// <summary>
        /// Same as the read above, but with an extra offset into the caller's data array.
        /// </summary>
        void Read(uint target, int length, int[] data, int offset);
        void ReadFifo(uint target, int length, int[] data, int offset);
        void ReadFifo(uint target, int length, int[] data, int offset, int msTimeout, WaitHandle abortEvent);
        void FlushFifo(uint target, int length, int msTimeout, WaitHandle abortEvent);
        uint CheckFifo(uint target, int msTimeout, WaitHandle abortEvent);
        /// <summary>
        /// Overload that reads into unmanaged memory given as an IntPtr instead of an int array.
        /// </summary>
        void ReadFifo(uint target, int length, IntPtr data, int msTimeout, WaitHandle abortEvent);
        int ReadRegister(uint target);
        void Write(uint target, int length, int[] data);
        void Write(uint target, int length, int[] data, int offset);
        void WriteFifo(uint target, int length, int[] data, int offset, int msTimeout, WaitHandle abortEvent);
        void WriteRegister(uint target, int data);
        void Wait(int microseconds);
        void ClearEvents(int eventMask);
        void EventSubscribe(PortEventDelegate handler, uint device, int mask, bool clear, object subscriberInfo);
        void EventUnsubscribe(PortEventDelegate handler, uint device, object subscriberInfo);
        int WaitForEvent(int eventMask, int msTimeout, WaitHandle abortEvent);		
	}	
}
