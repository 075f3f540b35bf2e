/*
 * Drives an instrument over TCP by sending commands as 32-bit words: a target word (with its low
 * bit set for reads), a word count, and for writes the data words. Writes collect in a word
 * buffer. They are sent when the buffer fills, when a read needs its reply, or when no
 * BeginBuffering/EndBuffering span is open. Reads then block for exactly count × 4 reply bytes.
 * Register and block reads and writes take m_Mutex. FIFO and event waits poll a count or status
 * register, dropping the lock between polls and checking an abort handle and an optional timeout.
 * Connect chooses the byte order for every word from the TCP port's parity and supplies the host
 * address that auxiliary, stream and event connections reuse.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;

namespace Agilent.CommonBaseband.HWControl
{
  public class PortNetwork : Port, IPort
  {
    /// <summary>
    /// Capacity of the outgoing word buffer: 512 &lt;&lt; 10 = 524288 words, which is 2 MiB and
    /// matches the byte staging array allocated in the constructor.
    /// </summary>
    private const int MaxLength = 512 << 10;
    public uint DefaultDevice
    {
        get
        {
            return m_defaultDevice;
        }
        set
        {
            m_defaultDevice = value;
        }
    }
    /// <summary>
    /// Device number that ClearEvents and WaitForEvent use when they build the event clear and
    /// event status addresses.
    /// </summary>
    private uint m_defaultDevice = 1;
    public string Hostname
    {
      get
      {
        return m_Hostname;
      }
      set
      {
        m_Hostname = value;
      }
    }
    private String m_Hostname;

    private Socket cmdSocket;
    private NetworkStream cmdStream;
    private IPHostEntry m_IPHostEntry;
    private byte[] readBuffer;
    private byte[] writeBufferByte;
    private int[] writeBufferInt;
    /// <summary>
    /// Nesting depth of BeginBuffering calls; while it is above zero, WriteRegister and Write leave
    /// their words queued instead of sending them.
    /// </summary>
    private int bufferingCount;
    /// <summary>
    /// Count of words queued in writeBufferInt, already in wire byte order; each flush resets it to
    /// zero.
    /// </summary>
    private int bufferIndex;
    public PortNetwork()
    {
        m_Hostname = null;
        // The 2 MiB reply buffer limits a single Read to 524288 words, because the whole reply is
        // received before it is copied.
        readBuffer = new byte[2 << 20];
        writeBufferInt = new int[MaxLength];
        writeBufferByte = new byte[2 << 20];
        bufferIndex = 0;
        bufferingCount = 0;
    }

    public void BeginBuffering()
    {
        ++bufferingCount;
    }
    public void EndBuffering()
    {
        // Only the call that brings the depth to zero or below sends the queued words. Clamping
        // back to zero means an unmatched EndBuffering still flushes and leaves no negative depth
        // that would stop later writes from flushing.
        if (--bufferingCount <= 0)
        {
            FlushBuffer();
            bufferingCount = 0;
        }
    }

    private void AddToBuffer(Int32 data)
    {
        // The byte swap happens here, at queue time, so FlushBuffer can copy the words' memory
        // bytes straight to the socket.
        writeBufferInt[bufferIndex] = (m_swapBytes ? IPAddress.HostToNetworkOrder(data) : data);
        // A full buffer is sent at once even inside a buffering span, so a long Write goes out in
        // 2 MiB pieces rather than overrunning the array.
        if (++bufferIndex == MaxLength)
        {
            FlushBuffer();
        }
    }
    private void FlushBuffer()
    {
        // The count is in words, so bufferIndex << 2 gives bytes: 3 queued words send 12 bytes.
        // cmdStream must already be open, which only Connect arranges.
        Buffer.BlockCopy(writeBufferInt, 0, writeBufferByte, 0, bufferIndex << 2);
        cmdStream.Write(writeBufferByte, 0, bufferIndex << 2);
        bufferIndex = 0;
    }
    /// <summary>
    /// Loops because a network read may return fewer bytes than asked; offset advances and length
    /// shrinks until the request is met, and a zero-byte read ends it with an exception instead of
    /// spinning.
    /// </summary>
    private void ReadStream(NetworkStream stream, byte[] buffer, int length)      // Read Exactly length data.
    {
        int offset = 0;
        do
        {
            int got = stream.Read(buffer, offset, length);
            if (got == 0)
            {
                throw new ApplicationException("Api.Port.ReadStream: Connection was closed by remote side.");
            }
            offset += got;
            length -= got;
        } while (length > 0);
    }

    public override int ReadRegister(uint target)
    {
        m_Mutex.WaitOne();
        Int32 data;
        try
        {
            // Setting the low bit of the target marks the command as a read; the count word of 1
            // asks for a single-word reply.
            AddToBuffer((Int32)target | 1);
            AddToBuffer(1);
            // Flushing here also sends any words queued by an open buffering span ahead of this
            // request, so the method never waits for a reply whose request is still queued.
            FlushBuffer();
            var gotBytes = 0;
            do
            {
                int got = cmdStream.Read(readBuffer, gotBytes, 4 - gotBytes);
                if (got == 0)
                {
                    throw new ApplicationException("Api.Port.ReadRegister: Connection was closed by remote side.");
                }
                gotBytes += got;
            } while (gotBytes < 4);
            data = BitConverter.ToInt32(readBuffer, 0);
        }
        finally
        {
            m_Mutex.ReleaseMutex();
        }
        if (m_swapBytes)
        {
            data = IPAddress.HostToNetworkOrder(data);
        }
        return data;
    }

    public void Read(uint target, Int32 length, Int32[] data)
    {
        Read(target, length, data, 0);
    }

    public void Read(UInt32 target, Int32 length, Int32[] data, Int32 offset)
    {
        // A non-positive length sends nothing and leaves data untouched.
        if (length <= 0)
        {
            return;
        }
        m_Mutex.WaitOne();
        try
        {
            AddToBuffer((Int32)target | 1);
            AddToBuffer(length);
            FlushBuffer();
            Int32 got;
            int gotBytes = 0;
            do
            {
                // Requests only the bytes still missing, so the loop ends exactly at this reply's
                // end; length << 2 must not exceed the 2 MiB readBuffer.
                got = cmdStream.Read(readBuffer, gotBytes, (length << 2) - gotBytes);
                if (got == 0)
                {
                    throw new ApplicationException("Api.Port.Read: Connection was closed by remote side.");
                }
                gotBytes += got;
            } while (gotBytes < (length << 2));
            // With swapping, each 4-byte group is converted separately; otherwise the bytes are
            // block copied, and offset << 2 turns the word offset into the byte offset that
            // BlockCopy expects.
            if (m_swapBytes)
            {
                for (Int32 i = 0; i < length; ++i)
                {
                    data[i + offset] = IPAddress.HostToNetworkOrder(BitConverter.ToInt32(readBuffer, i * 4));
                }
            }
            else
            {
                Buffer.BlockCopy(readBuffer, 0, data, offset << 2, length << 2);
            }
        }
        finally
        {
            m_Mutex.ReleaseMutex();
        }
    }
    //
    // FIFO Management
    //
    public void ReadFifo(UInt32 target, Int32 length, Int32[] data, Int32 offset)
    {
        // A negative timeout and a null abort handle make the wait unbounded and impossible to
        // cancel.
        ReadFifo(target, length, data, offset, -1, null);
    }
    public void ReadFifo(UInt32 target, Int32 length, Int32[] data, Int32 offset, int msTimeout, WaitHandle abortEvent)
    {
        if (m_useFifoRequest == true)
        {
            {
                // The request carries the data connection id obtained in Connect, the FIFO target
                // and the word count, and goes to device 7 register 0x0144. The words then arrive
                // on the separate data stream rather than on the command connection.
                Int32[] request = { dataConnectionId, (Int32)target, length };
                Write(Port.BuildTarget(7, 0, 0x0144), 3, request);
            }
            int bytesLeft = length << 2;
            int offsetBytes = (offset << 2);
            while (bytesLeft > 0)
            {
                // Words are received through m_fifoReadBuf in chunks of at most c_bufsize bytes;
                // 300000 words (1200000 bytes) arrive as 1048576 bytes and then 151424.
                int take = Math.Min(bytesLeft, c_bufsize);
                ReadStream(dataStream, m_fifoReadBuf, take);
                Buffer.BlockCopy(m_fifoReadBuf, 0, data, offsetBytes, take);
                offsetBytes += take;
                bytesLeft -= take;
            }
        }
        else
        {
            UInt32 device, baseIndex, byteAddress;
            ParseTarget(target, out device, out baseIndex, out byteAddress);
            // The FIFO's count register sits at FifoCountBaseAddr plus four bytes per base index,
            // on the same device as the FIFO.
            UInt32 fullAddr = BuildTarget(device, 0, FifoCountBaseAddr + baseIndex * 4);

            Stopwatch clock = (msTimeout < 0) ? null : Stopwatch.StartNew();
            CheckAbort(abortEvent);
            m_Mutex.WaitOne();
            try
            {
                int fifoCount;
                int remaining = length;
                do
                {
                    // Polls until the count register reports words; ReadRegister and Read take
                    // m_Mutex again while this method already holds it. Abort and timeout are
                    // checked while the lock is held, so the finally block releases it if they
                    // throw. The lock is then dropped around Thread.Sleep(0) so other callers can
                    // use the connection between polls.
                    while ((fifoCount = ReadRegister(fullAddr)) == 0)
                    {
                        CheckAbort(abortEvent);
                        CheckTimeout(clock, msTimeout);
                        m_Mutex.ReleaseMutex();
                        Thread.Sleep(0);
                        m_Mutex.WaitOne();
                    }
                    CheckAbort(abortEvent);
                    // Reads no more than the FIFO holds: asking for 1000 words with a count of 300
                    // reads 300, then polls again for the remaining 700. A length of 0 still waits
                    // for a nonzero count before its empty Read.
                    int size = (remaining <= fifoCount ? remaining : fifoCount);
                    Read(target, size, data, offset);
                    offset += size;
                    remaining -= size;
                } while (remaining > 0);
            }
            finally
            {
                m_Mutex.ReleaseMutex();
            }
        }
    }


    public void FlushFifo(UInt32 target, int length, int msTimeout, WaitHandle abortEvent)
    {
    }

    /// <summary>
    /// Returns the raw count register value for the FIFO without waiting; msTimeout and abortEvent
    /// are not used.
    /// </summary>
    public uint CheckFifo(UInt32 target, int msTimeout, WaitHandle abortEvent)
    {
        UInt32 device, baseIndex, byteAddress;
        ParseTarget(target, out device, out baseIndex, out byteAddress);
        return (uint)ReadRegister(BuildTarget(device, 0, FifoCountBaseAddr + baseIndex * 4));
    }

    public unsafe void ReadFifo(UInt32 target, Int32 length, IntPtr data, int msTimeout, WaitHandle abortEvent)
    {
        // Reads into a managed array first and then copies it word by word, so data must point to
        // writable memory for at least length 32-bit words.
        Int32[] buffer = new Int32[length];
        ReadFifo(target, length, buffer, 0, msTimeout, abortEvent);
        Int32* pData = (Int32*)data;
        for (int i = 0; i < length; ++i)
        {
            *pData++ = buffer[i];
        }
    }
    //
    // Write to device - synchronous
    //
    public override void WriteRegister(uint target, Int32 data)
    {
        m_Mutex.WaitOne();
        try
        {
            // The target goes out without the read bit, followed by a count word and then the data
            // words.
            AddToBuffer((Int32)target);
            AddToBuffer(1);
            AddToBuffer(data);
            // Inside a buffering span the words stay queued until EndBuffering, a full buffer or a
            // read sends them.
            if (bufferingCount == 0)
            {
                FlushBuffer();
            }
        }
        finally
        {
            m_Mutex.ReleaseMutex();
        }
    }
    public void Write(UInt32 target, Int32 length, Int32[] data)
    {
        m_Mutex.WaitOne();
        try
        {
            AddToBuffer((Int32)target);
            AddToBuffer(length);
            for (Int32 i = 0; i < length; ++i)
            {
                AddToBuffer(data[i]);
            }
            if (bufferingCount == 0)
            {
                FlushBuffer();
            }
        }
        finally
        {
            m_Mutex.ReleaseMutex();
        }
    }
    public void Write(UInt32 target, Int32 length, Int32[] data, Int32 offset)
    {
        m_Mutex.WaitOne();
        try
        {
            AddToBuffer((Int32)target);
            AddToBuffer(length);
            // Sends data[offset] through data[offset + length - 1]; the count word still states
            // length.
            for (Int32 i = offset; i < length + offset; ++i)
            {
                AddToBuffer(data[i]);
            }
            if (bufferingCount == 0)
            {
                FlushBuffer();
            }
        }
        finally
        {
            m_Mutex.ReleaseMutex();
        }
    }

    public void WriteFifo(UInt32 target, Int32 length, Int32[] data, Int32 offset)
    {
        WriteFifo(target, length, data, offset, -1, null);
    }
    public void WriteFifo(UInt32 target, Int32 length, Int32[] data, Int32 offset, int msTimeout, WaitHandle abortEvent)
    {
        UInt32 device, baseIndex, byteAddress;
        ParseTarget(target, out device, out baseIndex, out byteAddress);
        // Reads the same count register as ReadFifo; here its value is taken as how many words may
        // be written before polling again.
        UInt32 fullAddr = BuildTarget(device, 0, FifoCountBaseAddr + baseIndex * 4);

        Stopwatch clock = (msTimeout < 0) ? null : Stopwatch.StartNew();
        CheckAbort(abortEvent);
        m_Mutex.WaitOne();
        try
        {
            int fifoCount;
            int remaining = length;
            do
            {
                // Same wait as in ReadFifo: abort and timeout are checked while the lock is held,
                // and the lock is dropped around Thread.Sleep(0) between polls.
                while ((fifoCount = ReadRegister(fullAddr)) == 0)
                {
                    CheckAbort(abortEvent);
                    CheckTimeout(clock, msTimeout);
                    m_Mutex.ReleaseMutex();
                    Thread.Sleep(0);
                    m_Mutex.WaitOne();
                }
                CheckAbort(abortEvent);
                // Writing 1000 words against a count of 256 sends 256, then polls again for the
                // remaining 744.
                int size = (remaining <= fifoCount ? remaining : fifoCount);
                Write(target, size, data, offset);
                offset += size;
                remaining -= size;
            } while (remaining > 0);
        }
        finally
        {
            m_Mutex.ReleaseMutex();
        }
    }

    //
    // Open network connection
    //
    public void Connect(string hostname)
    {
        // Splits "name:port". A colon at index 0 is not taken as a port separator, and an
        // unparsable port falls back to 5612, so "host:abc" connects on 5612.
        int i = hostname.IndexOf(':');
        int port = 5612;
        if (i > 0)                            // There was a port number.
        {
            if (!Int32.TryParse(hostname.Substring(i + 1), out port))
            {
                port = 5612;
            }

            hostname = hostname.Substring(0, i);    // Strip the :port off.
        }

        Connect(hostname, port);
    }
    public void Connect(string hostname, int tcpPort)
    {
        m_Mutex.WaitOne();
        try
        {
            // Any previous connection is closed first, so a failed call or an empty host leaves
            // the port disconnected.
            Disconnect();


            if (hostname == null || hostname.Length == 0)
            {
                return;
            }
            IPEndPoint endPoint;
            try
            {
                // Only the first address that DNS returns is tried; m_IPHostEntry is kept so
                // auxiliary connections reach the same host.
                m_IPHostEntry = Dns.GetHostEntry(hostname);
                endPoint = new IPEndPoint(m_IPHostEntry.AddressList[0], tcpPort);

                cmdSocket = new Socket(endPoint.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                cmdSocket.Connect(endPoint);
                cmdSocket.SetSocketOption(SocketOptionLevel.Tcp, System.Net.Sockets.SocketOptionName.Debug, 1);
            }
            catch (Exception e)
            {
                // Wraps DNS and socket failures; m_Hostname keeps the empty value that Disconnect
                // gave it.
                throw new ApplicationException("Failed to connect to instrument.", e);
            }

            m_Hostname = hostname;

            cmdStream = new NetworkStream(cmdSocket);
            // An even TCP port enables swapping to network byte order: the default 5612 swaps,
            // while 5613 sends words in host order.
            m_swapBytes = ((tcpPort & 0x01) == 0);
            // This read already uses the byte order just chosen; bit 2 (mask 4) of the word from
            // device 7 register 0x0014 is tested into m_useFifoRequest.
            Int32 s = ReadRegister(Port.BuildTarget(7, 0, 0x0014));
            m_useFifoRequest = ((s & (1 << 2)) != 0);
            m_useFifoRequest = false;
            if (m_useFifoRequest == true)
            {
                // Two words from register 0x0140 give the data connection's TCP port and the id
                // that ReadFifo puts in its request; the data socket goes to the same address as
                // the command socket.
                Int32[] block = new Int32[2];
                Read(Port.BuildTarget(7, 0, 0x0140), 2, block);
                endPoint.Port = block[0];
                dataConnectionId = block[1];
                dataSocket = new Socket(endPoint.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                dataSocket.Connect(endPoint);
                dataSocket.SetSocketOption(SocketOptionLevel.Tcp, System.Net.Sockets.SocketOptionName.Debug, 1);
                dataStream = new NetworkStream(dataSocket);
                m_fifoReadBuf = new byte[c_bufsize];
            }
        }
        finally
        {
            m_Mutex.ReleaseMutex();
        }
    }

    //
    // Close connection.
    //
    public void Disconnect()
    {
        m_Mutex.WaitOne();
        try
        {
            // Set before the event socket is closed, so EventMonitor, whose Receive then fails,
            // returns quietly instead of rethrowing.
            m_closing = true;

            m_Hostname = "";
            // Streams are closed before their sockets. eventSocket is set to null, so a later
            // SetInterruptMask opens a new event connection and monitor thread.
            if (dataStream != null)
            {
                dataStream.Close();
                dataStream = null;
            }
            if (dataSocket != null)
            {
                dataSocket.Close();
                dataSocket = null;
            }
            if (eventSocket != null)
            {
                eventSocket.Close();
                eventSocket = null;
            }
            if (cmdStream != null)
            {
                cmdStream.Close();
                cmdStream = null;
            }
            if (cmdSocket != null)
            {
                cmdSocket.Close();
                cmdSocket = null;
            }
            m_IPHostEntry = null;
        }
        finally
        {
            m_Mutex.ReleaseMutex();
        }
    }

    //
    // Set wait in microseconds.
    //
    public void Wait(Int32 microSeconds)
    {
        // Goes through WriteRegister, so inside a buffering span the wait is queued in order with
        // the surrounding writes.
        WriteRegister(Port.BuildTarget(7, 0, 0x10), microSeconds);
    }

    private static void CheckAbort(WaitHandle abortEvent)
    {
        // WaitOne with a zero timeout only polls the handle, so a signalled handle raises
        // AbortException without blocking.
        if (abortEvent != null && abortEvent.WaitOne(0, false))
            throw new AbortException();
    }

    private static void CheckTimeout(Stopwatch clock, int msTimeout)
    {
        // With msTimeout 500, the exception comes at the first check at or after 500 ms; a null
        // clock, which a negative msTimeout produces, never expires.
        if (clock != null && clock.ElapsedMilliseconds >= msTimeout)
            throw new TimeoutException();
    }

    public void ClearEvents(int eventMask)
    {
        m_Mutex.WaitOne();
        WriteRegister(Port.BuildTarget(m_defaultDevice, 0, EventClearAddr), eventMask);
        m_Mutex.ReleaseMutex();
    }

    public Int32 WaitForEvent(int eventMask, int msTimeout, WaitHandle abortEvent)
    {
        int result;
        Stopwatch clock = (msTimeout < 0) ? null : Stopwatch.StartNew();
        CheckAbort(abortEvent);
        while (true)
        {
            m_Mutex.WaitOne();
            // The default device's status register 0x0414 is masked to the bits the caller wants:
            // eventMask 0x6 and status 0x5 give 0x4.
            result = ReadRegister(Port.BuildTarget(m_defaultDevice, 0, 0x0414)) & eventMask;
            // Breaking here keeps m_Mutex held, so the clear below follows the read with no other
            // locked command in between.
            if (result != 0)
                break;
            // The lock is released before the abort and timeout checks, so their exceptions leave
            // it free; the loop sleeps 10 ms between polls.
            m_Mutex.ReleaseMutex();
            CheckAbort(abortEvent);
            CheckTimeout(clock, msTimeout);
            Thread.Sleep(10);
        }
        // Only the bits found are cleared, leaving other pending events for later calls.
        WriteRegister(Port.BuildTarget(m_defaultDevice, 0, EventClearAddr), result);
        m_Mutex.ReleaseMutex();
        return result;
    }

    //
    // Event monitoring.
    //

    protected override void SetInterruptMask(UInt32 device, Int32 intMask)
    {
        if (eventSocket == null)
        {
            // The first call opens the event connection via command 0x040 and starts the monitor
            // thread; later calls only update the mask.
            eventSocket = OpenAuxConnection(0x040);
            eventThread = new Thread(EventMonitor);
            eventThread.CurrentCulture = Agilent.Physics.PhysicsCulture.DefaultCulture;
            eventThread.Priority = ThreadPriority.AboveNormal;
            eventThread.Name = "PortEventMonitor";
            eventThread.Start();
        }
        // Each device's mask register is at (0x40 + device) << 2 on device 7, so device 2 gives
        // 0x108.
        WriteRegister(Port.BuildTarget(7, 0, (0x0040u + device) << 2), intMask);
    }

    private void EventMonitor()
    {
        // Each event record is 8 bytes: a device word followed by a pending-bits word.
        byte[] buffer = new byte[8];
        while (true)
        {
            int gotBytes = 0;
            do
            {
                int got;
                try
                {
                    // Receives until the whole record has arrived, because a socket may return
                    // only part of it.
                    got = eventSocket.Receive(buffer, gotBytes, 8 - gotBytes, SocketFlags.None);
                    if (got == 0)
                    {
                        throw new ApplicationException("Api.Port.EventMonitor: Connection was closed by remote side.");
                    }
                }
                catch (Exception e)
                {
                    // A failure during Disconnect ends the thread quietly; any other failure is
                    // rethrown on this thread.
                    if (m_closing)
                        return;
                    throw e;
                }
                gotBytes += got;
            } while (gotBytes < 8);
            UInt32 device = BitConverter.ToUInt32(buffer, 0);
            Int32 pending = BitConverter.ToInt32(buffer, 4);
            // Record words follow the same byte order as the command connection.
            if (m_swapBytes)
            {
                device = (UInt32)IPAddress.NetworkToHostOrder((Int32)device);
                pending = IPAddress.NetworkToHostOrder(pending);
            }
            SignalEvents(device, pending);
        }
    }
    private Socket OpenAuxConnection(UInt32 commandCode)
    {
        // The reply to the command word is a TCP port on the instrument, or a negative value on
        // failure.
        int port = ReadRegister(Port.COMMAND3(7, 0, commandCode));

        if (port < 0)
        {
            throw new ApplicationException("Auxiliary connection failed.  Firmware returned error.");
        }


        // Uses the address found by Connect, so this needs an earlier successful Connect.
        IPEndPoint endPoint = new IPEndPoint(m_IPHostEntry.AddressList[0], port);
        Socket socket = new Socket(endPoint.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

        socket.Connect(endPoint);
        socket.SetSocketOption(SocketOptionLevel.Tcp, System.Net.Sockets.SocketOptionName.Debug, 1);
        return socket;
    }
    /// <summary>
    /// Connection id returned during Connect and sent in each FIFO request.
    /// </summary>
    private int dataConnectionId;

    public virtual Socket OpenStream(Streams stream)
    {
        m_Mutex.WaitOne();
        try
        {
            // The stream's enum index is added to 0x030, so TxIn1 (3) uses 0x033. The returned
            // socket belongs to the caller, because Disconnect does not close it.
            return OpenAuxConnection(0x030u + ((UInt32)stream));
        }
        finally
        {
            m_Mutex.ReleaseMutex();
        }
    }

    public virtual void StopStream(Streams stream)
    {
        m_Mutex.WaitOne();
        try
        {
            // Writes 0 to the same command address that OpenStream reads.
            WriteRegister(Port.COMMAND3(7, 0, 0x030u + ((UInt32)stream)), 0);
        }
        finally
        {
            m_Mutex.ReleaseMutex();
        }
    }

    public enum Streams
    {
        /// <summary>
        /// Values 0 through 6, in declaration order, are added to command 0x030 by OpenStream and
        /// StopStream.
        /// </summary>
        RxIn1, RxOut1, RxOut2, TxIn1, TxIn2, TxOut1, UtilityToDsp
    }

    /// <summary>
    /// Set by Connect from the port parity and applied to every word sent and received, including
    /// event records.
    /// </summary>
    private bool m_swapBytes;
    private Socket eventSocket;
    private Thread eventThread;
    private Socket dataSocket;
    private NetworkStream dataStream;
    private bool m_useFifoRequest;
    /// <summary>
    /// Size in bytes of m_fifoReadBuf and the largest chunk read from the data stream at once.
    /// </summary>
    private const int c_bufsize = 1048576;
    private byte[] m_fifoReadBuf;
  }
}
