// Stand-in for the baseband board itself (a device, not here): its registers and FIFOs held in memory on this
// machine, with no FPGA behaviour. The driver stand-in (DriverWrapper) and the port-server stand-in (PortServer)
// serve it to the library; a test or the example plays the board's part through the few members marked "board side".
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Agilent.CommonBaseband.HWControl
{
    public class Board
    {
        /// <summary>Register that holds the pending interrupt bits.</summary>
        public const uint PendingAddr = 0x414;
        /// <summary>Writing bits here clears them from the pending bits.</summary>
        public const uint EventClearAddr = 0x18;
        /// <summary>FIFO i's count register is at FifoCountAddr + 4 * i: words waiting for the host, or the free space of an input FIFO.</summary>
        public const uint FifoCountAddr = 0x20024;
        public const int FifoCount = 16;
        public const int FifoCapacity = 1 << 20;

        class Request
        {
            public object Owner;
            public int Thread;
            public int Fifo;
            public IntPtr Data;
            public int Length;
            public int Done;
            public int Mask;
            public IntPtr EventHandle;
        }

        static readonly Dictionary<string, Board> s_boards = new Dictionary<string, Board>();

        readonly Dictionary<uint, int> m_registers = new Dictionary<uint, int>();
        readonly Queue<int>[] m_toHost = new Queue<int>[FifoCount];
        readonly Queue<int>[] m_fromHost = new Queue<int>[FifoCount];
        readonly bool[] m_input = new bool[FifoCount];
        readonly List<Request> m_reads = new List<Request>();
        readonly List<Request> m_interruptWaits = new List<Request>();
        int m_undelivered;

        /// <summary>Raised with (device, bits) whenever interrupt bits are raised on the board.</summary>
        public event Action<uint, int> Interrupted;

        public Board()
        {
            for (int i = 0; i < FifoCount; ++i)
            {
                m_toHost[i] = new Queue<int>();
                m_fromHost[i] = new Queue<int>();
            }
        }

        /// <summary>The board known by this name, made on first use.</summary>
        public static Board Get(string name)
        {
            lock (s_boards)
            {
                Board board;
                if (!s_boards.TryGetValue(name, out board))
                    s_boards[name] = board = new Board();
                return board;
            }
        }

        // ---- board side ----

        /// <summary>A register as it stands, with no side effects: preset it, or see what the host wrote.</summary>
        public int this[uint byteAddress]
        {
            get { lock (this) return Get(byteAddress); }
            set { lock (this) m_registers[byteAddress] = value; }
        }

        /// <summary>Queues words for the host to read from FIFO <paramref name="index"/>.</summary>
        public void QueueFifo(int index, params int[] words)
        {
            lock (this)
            {
                foreach (int w in words)
                    m_toHost[index].Enqueue(w);
                ServeReads();
            }
        }

        /// <summary>Takes all the words the host has written to FIFO <paramref name="index"/>.</summary>
        public int[] TakeFifo(int index)
        {
            lock (this)
            {
                int[] words = m_fromHost[index].ToArray();
                m_fromHost[index].Clear();
                return words;
            }
        }

        /// <summary>Makes FIFO <paramref name="index"/> one the host writes into: its count register then reads its free space.</summary>
        public void SetFifoInput(int index)
        {
            lock (this) m_input[index] = true;
        }

        /// <summary>Raises interrupt bits: they complete the waits for them, else stay until a wait takes them.</summary>
        public void RaiseInterrupt(int bits, uint device = 1)
        {
            lock (this)
            {
                m_registers[PendingAddr] = Get(PendingAddr) | bits;
                int delivered = 0;
                for (int i = m_interruptWaits.Count - 1; i >= 0; --i)
                {
                    Request r = m_interruptWaits[i];
                    if ((r.Mask & bits) != 0)
                    {
                        delivered |= r.Mask & bits;
                        m_interruptWaits.RemoveAt(i);
                        Complete(r, r.Mask & bits);
                    }
                }
                m_undelivered |= bits & ~delivered;
            }
            Action<uint, int> handler = Interrupted;
            if (handler != null)
                handler(device, bits);
        }

        // ---- host side ----

        public int ReadRegister(uint byteAddress)
        {
            lock (this)
            {
                uint fifo = (byteAddress - FifoCountAddr) / 4;
                if (byteAddress >= FifoCountAddr && fifo < FifoCount && (byteAddress & 3) == 0)
                    return m_input[fifo] ? FifoCapacity - m_fromHost[fifo].Count : m_toHost[fifo].Count;
                return Get(byteAddress);
            }
        }

        public void WriteRegister(uint byteAddress, int data)
        {
            lock (this)
            {
                if (byteAddress == EventClearAddr)
                {
                    m_registers[PendingAddr] = Get(PendingAddr) & ~data;
                    m_undelivered &= ~data;
                }
                m_registers[byteAddress] = data;
            }
        }

        /// <summary>Reads registers from <paramref name="byteAddress"/> on; at a base index other than 0, takes words from that FIFO.</summary>
        public void Read(uint baseIndex, uint byteAddress, int length, int[] data, int offset)
        {
            lock (this)
            {
                for (int i = 0; i < length; ++i)
                {
                    if (baseIndex != 0)
                        data[offset + i] = m_toHost[baseIndex].Count > 0 ? m_toHost[baseIndex].Dequeue() : 0;
                    else
                        data[offset + i] = ReadRegister(byteAddress + (uint)(4 * i));
                }
            }
        }

        /// <summary>Writes registers from <paramref name="byteAddress"/> on; at a base index other than 0, adds the words to that FIFO.</summary>
        public void Write(uint baseIndex, uint byteAddress, int length, int[] data, int offset)
        {
            lock (this)
            {
                for (int i = 0; i < length; ++i)
                {
                    if (baseIndex != 0)
                        m_fromHost[baseIndex].Enqueue(data[offset + i]);
                    else
                        WriteRegister(byteAddress + (uint)(4 * i), data[offset + i]);
                }
            }
        }

        /// <summary>Starts a FIFO read into <paramref name="data"/>: its event is set once all the words have come.</summary>
        public void BeginReadFifo(object owner, uint baseIndex, int length, IntPtr data, IntPtr eventHandle)
        {
            lock (this)
            {
                m_reads.Add(new Request { Owner = owner, Thread = Environment.CurrentManagedThreadId, Fifo = (int)baseIndex, Data = data, Length = length, EventHandle = eventHandle });
                ServeReads();
            }
        }

        /// <summary>Starts a wait for any of the bits in <paramref name="mask"/>; the bits it takes go to <paramref name="outBits"/>.</summary>
        public void BeginWaitForInterrupt(object owner, int mask, IntPtr outBits, IntPtr eventHandle)
        {
            lock (this)
            {
                Request r = new Request { Owner = owner, Thread = Environment.CurrentManagedThreadId, Mask = mask, Data = outBits, EventHandle = eventHandle };
                if ((m_undelivered & mask) != 0)
                {
                    m_undelivered &= ~mask;
                    Complete(r, Get(PendingAddr) & mask);
                }
                else
                    m_interruptWaits.Add(r);
            }
        }

        /// <summary>Drops the owner's pending requests: those its calling thread made, or all of them.</summary>
        public void Cancel(object owner, bool allThreads)
        {
            lock (this)
            {
                Predicate<Request> mine = r => r.Owner == owner && (allThreads || r.Thread == Environment.CurrentManagedThreadId);
                m_reads.RemoveAll(mine);
                m_interruptWaits.RemoveAll(mine);
            }
        }

        int Get(uint byteAddress)
        {
            int value;
            m_registers.TryGetValue(byteAddress, out value);
            return value;
        }

        void ServeReads()
        {
            for (int i = 0; i < m_reads.Count; ++i)
            {
                Request r = m_reads[i];
                Queue<int> fifo = m_toHost[r.Fifo];
                while (r.Done < r.Length && fifo.Count > 0)
                    Marshal.WriteInt32(r.Data, 4 * r.Done++, fifo.Dequeue());
                if (r.Done == r.Length)
                {
                    m_reads.RemoveAt(i--);
                    Signal(r.EventHandle);
                }
            }
        }

        static void Complete(Request r, int bits)
        {
            Marshal.WriteInt32(r.Data, bits);
            Signal(r.EventHandle);
        }

        /// <summary>Sets the event behind a raw handle, as the driver completes an overlapped request.</summary>
        internal static void Signal(IntPtr eventHandle)
        {
            using (EventWaitHandle e = new EventWaitHandle(false, EventResetMode.ManualReset))
            {
                SafeWaitHandle own = e.SafeWaitHandle;
                e.SafeWaitHandle = new SafeWaitHandle(eventHandle, false);
                e.Set();
                own.Dispose();
            }
        }
    }
}
