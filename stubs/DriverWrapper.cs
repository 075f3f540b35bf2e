// Stand-in for the board's kernel-driver interface (DriverWrapper) that PortLocal calls; the board is a device and
// is not here. Each call goes to the in-memory Board named at Open; overlapped requests complete by setting the
// NativeOverlapped's event, as the driver would.
using System;
using System.Threading;

namespace Agilent.CommonBaseband.HWControl
{
    public unsafe class DriverWrapper : IDisposable
    {
        Board m_board;

        public void Open(string name) { m_board = Board.Get(name); }

        public void Close()
        {
            if (m_board != null)
                m_board.Cancel(this, true);
            m_board = null;
        }

        public void Dispose() { Close(); }

        public int ReadRegister(uint byteAddress) { return m_board.ReadRegister(byteAddress); }

        public void WriteRegister(uint byteAddress, int data) { m_board.WriteRegister(byteAddress, data); }

        public void Read(uint baseIndex, uint byteAddress, uint length, int[] data, int offset)
        {
            m_board.Read(baseIndex, byteAddress, (int)length, data, offset);
        }

        public void Write(uint baseIndex, uint byteAddress, uint length, int[] data, int offset)
        {
            m_board.Write(baseIndex, byteAddress, (int)length, data, offset);
        }

        public void BeginReadFifo(uint baseIndex, uint length, IntPtr data, ref NativeOverlapped ovl)
        {
            m_board.BeginReadFifo(this, baseIndex, (int)length, data, ovl.EventHandle);
        }

        /// <summary>The board takes the words at once.</summary>
        public void BeginWriteFifo(uint baseIndex, uint length, IntPtr data, ref NativeOverlapped ovl)
        {
            int[] words = new int[length];
            System.Runtime.InteropServices.Marshal.Copy(data, words, 0, (int)length);
            m_board.Write(baseIndex, 0, (int)length, words, 0);
            Board.Signal(ovl.EventHandle);
        }

        /// <summary>Nothing to collect: a request is complete or was cancelled.</summary>
        public void EndReadFifo(NativeOverlapped* ovl) { }

        /// <summary>Cancels the requests this thread made, as CancelIo does.</summary>
        public void CancelIO() { m_board.Cancel(this, false); }

        public void BeginWaitForInterrupt(IntPtr pMask, IntPtr pEventData, IntPtr pOverlapped)
        {
            m_board.BeginWaitForInterrupt(this, *(int*)pMask, pEventData, ((NativeOverlapped*)pOverlapped)->EventHandle);
        }

        public void EndWaitForInterrupt(NativeOverlapped* ovl) { }
    }
}
