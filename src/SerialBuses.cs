/*
 * Builds and sends command words for a serial bridge reached through an IPort, and caches the
 * results. SampleSelect packs a sample count and two flag bits into one int. SerialBus is the
 * lowest layer. A read writes a bridge word to CSR0 and outgoing data to a response-buffer slot,
 * then waits for the done event and reads that slot back. A write sends the bridge word and the
 * data to a write-data register instead. SlugBus and IQDac build bridge words and call SerialBus,
 * holding its shared Mutex around multi-step sequences; a .NET Mutex can be re-acquired by the
 * thread that owns it, so the nested WaitOne calls do not deadlock. A read must use one slot from
 * GetReadOffset for both BeginRead and the matching EndRead.
 */
using System;
using System.Threading;
using Agilent.PhysicsServices;

namespace Agilent.CommonBaseband.HWControl
{
	/// <summary>
	/// Holds one packed int: the count in bits 0 to 19, Keep in bit 30 and SegmentDone in bit 31.
	/// Each setter clears only its own field, so the constructor's assignment order does not
	/// matter.
	/// </summary>
	public class SampleSelect
	{
		private const int	SampleCountShift	= 0;
		private const int	SampleCountMask		= 0x0fffff;
		private const int	KeepShift			= 30;
		private const int	KeepMask			= 0x01;
		private const int	SegmentDoneShift	= 31;
		private const int	SegmentDoneMask		= 0x01;
		private int			m_value;

		public SampleSelect()
		{
		    
		}
		public SampleSelect(int keep, int segmentDone, int count)
		{
			Keep = keep;
			SegmentDone = segmentDone;
			SampleCount = count;
		}
		public int SampleCount
		{
			get	{ return (m_value >> SampleCountShift) & SampleCountMask; }
			// Values wider than 20 bits are truncated, for example 0x123456 is stored as 0x23456.
			set { m_value = (m_value & ~(SampleCountMask << SampleCountShift)) | ((value & SampleCountMask) << SampleCountShift);}
		}
		public int Keep
		{
			get	{ return (m_value >> KeepShift) & KeepMask; }
			set { m_value = (m_value & ~(KeepMask << KeepShift)) | ((value & KeepMask) << KeepShift);}
		}
		public int SegmentDone
		{
			get	{ return (m_value >> SegmentDoneShift) & SegmentDoneMask; }
			set { m_value = (m_value & ~(SegmentDoneMask << SegmentDoneShift)) | ((value & SegmentDoneMask) << SegmentDoneShift);}
		}
		public int ToInt32()
		{
			return m_value;
		}
	}

	/// <summary>
	/// Every public member locks Mutex, and the bridge word always goes to CSR0 before the data
	/// word.
	/// </summary>
	public class SerialBus
	{
		private const uint			CartesianDevice		= 3;
		private const uint			SlugCsr0			= 0x100;
		private const uint			SlugBuffer0			= 0x20800;
		private const uint			SlugXIntf0Wdata0	= 0x24000;
		private const int			CrfsEventMask		= 0x20000;
		private TxFpga				m_txFpga;
		private IPort				m_port;
		private uint				m_readOffset= 0;

		internal SerialBus(IPort port, TxFpga txFpga)
		{
			m_txFpga = txFpga;
			m_port = port;
			Mutex = new Mutex();
		}
		public IPort IOPort
		{
			get { return m_port; }
			set { m_port = value; }
		}
		public Mutex Mutex
		{
			get;
			private set;
		}
		/// <summary>
		/// Return the starting offset to receive the response to the next [wordCount] words read.
		/// The offset may be different for each bridge as the words are packed into the response
		/// buffer without padding and there may be consecutive reads from a single bus.
		/// </summary>
		/// <param name="wordCount"></param>
		/// <returns></returns>
		internal uint GetReadOffset(int wordCount)
		{
			Mutex.WaitOne();
			// Slots wrap to 0 when a request would pass 512 words. For example, with m_readOffset
			// 510 and wordCount 4, 514 > 512, so the method returns 0 and sets m_readOffset to 4.
			uint offset = ((m_readOffset+(uint)wordCount) <= 512) ? m_readOffset : 0;
			m_readOffset = offset + (uint)wordCount;
			Mutex.ReleaseMutex();
			return offset;
		}
		public void BeginRead(int bridge, int outData, uint offset)
		{
			Mutex.WaitOne();
			try
			{
				m_port.BeginBuffering();
				// write to CSR0
				m_port.WriteRegister(Port.BuildTarget(CartesianDevice, 0, SlugCsr0), bridge);
				// write the outgoing data into the buffer slot
				uint wrAddr = Port.BuildTarget(CartesianDevice, 0, SlugBuffer0 + (offset*sizeof(int)));
				m_port.WriteRegister(wrAddr, outData);
				m_port.EndBuffering();
			}
			finally
			{
				Mutex.ReleaseMutex();
			}
		}
		public int EndRead(uint offset)
		{
			Mutex.WaitOne();
			int result;
			try
			{
				// The response slot is read only after WaitForIdle reports that posted operations
				// are done.
				WaitForIdle();
				uint rdAddr = Port.BuildTarget(CartesianDevice, 0, SlugBuffer0 + (offset*sizeof(int)));
				result = m_port.ReadRegister(rdAddr);
			}
			finally
			{
				Mutex.ReleaseMutex();
			}
			return result;
		}
		public void EndRead(uint offset, int length, int[] data)
		{
			Mutex.WaitOne();
			try
			{
				WaitForIdle();
				// Reads no more than the caller's array can hold, so an oversized length is
				// clipped.
				int count = Math.Min(length, data.Length);

				uint rdAddr = Port.BuildTarget(CartesianDevice, 0, SlugBuffer0 + (offset*sizeof(int)));
				m_port.Read(rdAddr, count, data);
			}
			finally
			{
				Mutex.ReleaseMutex();
			}
		}
		public void Write(int bridge, int data)
		{
			Mutex.WaitOne();
			try
			{
				m_port.BeginBuffering();
				// write csr0
				m_port.WriteRegister(Port.BuildTarget(CartesianDevice, 0, SlugCsr0), bridge);
				// write Wdata0
				m_port.WriteRegister(Port.BuildTarget(CartesianDevice, 0, SlugXIntf0Wdata0), data);
				m_port.EndBuffering();
			}
			finally
			{
				Mutex.ReleaseMutex();
			}
		}
		/// <summary>
		/// Used to block reads or writes until all previously posted writes have been completed
		/// </summary>
		public void WaitForIdle()
		{
			Mutex.WaitOne();
			try
			{
				// The event is cleared before CrfsDone is checked, and the call waits only when
				// the bit is still 0. Timeout.Infinite means this call, and every caller holding
				// Mutex, can block with no limit.
				m_port.ClearEvents(CrfsEventMask);
				m_txFpga.Event.Read();
				if (m_txFpga.Event.CrfsDone == 0)
					m_port.WaitForEvent(CrfsEventMask, Timeout.Infinite, null);
			}
			finally
			{
				Mutex.ReleaseMutex();
			}
		}
	}

	/// <summary>
	/// Bridge words put the rate in bits 28 and up, the byte count minus one in bits 12 to 15, and
	/// the low 8 bits of the address in bits 0 to 7, ORed onto bridgeTemplate.
	/// </summary>
	public class SlugBus
	{
		private const int			baud = 14;
		private const int			bridgeTemplate = 0x4F00;
		private const int			PrestoWriteReadAddr= 0x1E;
		private const int			PrestoReadAddr= 0x1F;
		private SerialBus			m_serialBus;
		private IPort				m_port;
		private int					m_ReadRate= baud;
		private int					m_WriteRate= baud;

		internal SlugBus(SerialBus sb, IPort port)
		{
			m_serialBus = sb;
			m_port = port;
		}
		public IPort IOPort
		{
			get { return m_port; }
			set { m_port = value; }
		}
		public BaudRate ReadRate
		{
			get { return (BaudRate)m_ReadRate;}
			set { m_ReadRate = (int)value; }
		}
		public BaudRate WriteRate
		{
			get { return (BaudRate)m_WriteRate;}
			set { m_WriteRate = (int)value; }
		}
		public uint Read(uint address, uint writeValue, int bitCount)
		{
			uint result;
			// For example, bitCount 12 gives 2 bytes (so 1 << 12 in the bridge word) and
			// writeShift 4. The data is shifted left 4 on the way out, and the result is shifted
			// right 4 on return.
			int addrByteCount = (bitCount + 7)/8;
			int writeShift = bitCount % 8;
			// The cast to byte keeps only the low 8 bits of address.
			int bridge = bridgeTemplate | (m_ReadRate << 28) | ((addrByteCount-1) << 12) | (byte)address;

			// The slot is reserved before the lock, but BeginRead and EndRead both use that same
			// slot.
			var offset = m_serialBus.GetReadOffset(1);

			m_serialBus.Mutex.WaitOne();
			m_port.BeginBuffering();
			try
			{
				m_serialBus.BeginRead(bridge, (int)writeValue << writeShift, offset);
				result = (uint)m_serialBus.EndRead(offset);
			}
			finally
			{
				m_port.EndBuffering();
				m_serialBus.Mutex.ReleaseMutex();
			}
			return (result >> writeShift);
		}
		public void Write(uint address, uint writeValue, int bitCount)
		{
			int addrByteCount = (bitCount + 7)/8;
			int writeShift = bitCount % 8;
			
			int bridge = bridgeTemplate | (m_WriteRate << 28) | ((addrByteCount-1) << 12) | (byte)address;
			m_serialBus.Write(bridge, (int)writeValue << writeShift);
		}
        public void WaitForIdle()
        {
            m_serialBus.WaitForIdle();
        }
		public void BeginReadPresto(uint address, uint offset)
		{
			m_serialBus.Mutex.WaitOne();
			m_port.BeginBuffering();
			try
			{
				///Create bridge request
				// Using 24 bits - address is predefined
				int bridgeWrite = bridgeTemplate | (m_WriteRate << 28) | PrestoWriteReadAddr;
				// The address goes in from bit 2 up, with bit 0 set. This write is followed by a
				// 3-byte read (2 << 12) from PrestoReadAddr.
				uint writeValue = (address << 2) + 0x1;
				m_serialBus.Write(bridgeWrite, (int)writeValue);
				int bridge = bridgeTemplate | (m_ReadRate << 28) | (2 << 12) | PrestoReadAddr;
				m_serialBus.BeginRead(bridge, 0, offset);
			}
			finally
			{
				m_port.EndBuffering();
				m_serialBus.Mutex.ReleaseMutex();
			}
		}
		public uint EndReadPresto(uint offset)
		{
			// The 16-bit result sits in bits 7 to 22 of the returned word.
			return (uint)((m_serialBus.EndRead(offset) >> 7) & 0xFFFF);
		}
		public uint ReadPresto(uint address)
		{
			uint result;
			m_serialBus.Mutex.WaitOne();
			try
			{
				// Holding the lock across both halves keeps other threads from posting between the
				// request and the response.
				var offset = m_serialBus.GetReadOffset(1);
				BeginReadPresto(address, offset);
				result = EndReadPresto(offset);
			}
			finally
			{
				m_serialBus.Mutex.ReleaseMutex();
			}
			return result;
		}
        public ulong ReadPresto64(uint address)
        {
            ulong result;
			// Four consecutive slots are reserved, one per 16-bit word.
			var offset = m_serialBus.GetReadOffset(4);
            m_serialBus.Mutex.WaitOne();
            m_port.BeginBuffering();
            try
            {
                ///Create bridge request
                for (uint i = 0; i < 4; i++)
                {
                    // All four requests are queued before any response is read, so one wait for
                    // idle can cover them all.
                    BeginReadPresto(address + i, offset + i);
                }
                result = 0;
                for (int i=0; i<4; i++)
                {            
                    ulong readResult = EndReadPresto(offset + (uint)i);
                    // Word i from address+i fills bits 16*i upward, so address supplies the least
                    // significant 16 bits.
                    result |= (readResult << (i*16));
                }
            }
            finally
            {
                m_port.EndBuffering();
                m_serialBus.Mutex.ReleaseMutex();
            }
            return result;
        }
        public void WritePresto(uint address, uint data)
        {
            // Using 24 bits - address is predefined
            int bridge = bridgeTemplate | (m_WriteRate << 28) | (2 << 12) | PrestoWriteReadAddr;
            // The data goes in from bit 8 up and the address from bit 2 up. For example, address 1
            // and data 0x1234 give 0x123404.
            int writeValue = ((int)data << 8) | ((int)address << 2);
            m_serialBus.Write(bridge, writeValue);
        }
        public void WritePresto64(uint address, ulong data)
        {
            m_serialBus.Mutex.WaitOne();
            m_port.BeginBuffering();
            try
            {
                for (int i = 0; i < 4; i++)
                {
                    // Splits data into four 16-bit words, the lowest first, to match the order
                    // ReadPresto64 reassembles.
                    uint temp = (uint)((data >> (i*16)) & 0xFFFF);
                    WritePresto(address+(uint)i, temp);
                }
            }
            finally
            {
                m_port.EndBuffering();
                m_serialBus.Mutex.ReleaseMutex();
            }
        }
	}

	/// <summary>
	/// Keeps a local copy of five 32-bit registers (device bytes 0 to 19) plus interrupt and
	/// version values. Read fills the copy from hardware; Write and Apply push it back through
	/// pairs of select and data bridge writes.
	/// </summary>
	public class IQDac : RegisterSet
    {
		private const int	Write1Byte	= 0x00;
		private const int	Read1Byte	= 0x80;
		private const int	Write4Bytes	= 0x60;
		private const int	Read4Bytes	= 0xE0;
		private const int	baudRate = 8;
		private const int	RegisterSelectBridge	= unchecked((int)0x80013000);
		private const int	RegisterDataBridge		= unchecked((int)0x80014000);
		private const int	ByteAccessBridge		= unchecked((int)0x80015000);
        private SerialBus   m_serialBus;
		private	int			m_interrupt;
		private int			m_version;
        internal IQDac(SerialBus sb)
            :base(null, 0, 5)
		{
			m_serialBus = sb;
		}

        public int Byte03_00
        {
            get { return registers[0];  }
            set { registers[0] = value; }
        }

        public int Byte07_04
        {
            get { return registers[1];  }
            set { registers[1] = value; }
        }

        public int Byte11_08
        {
            get { return registers[2];  }
            set { registers[2] = value; }
        }

        public int Byte15_12
        {
            get { return registers[3];  }
            set { registers[3] = value; }
        }

        public int Byte19_16
        {
            get { return registers[4];  }
            set { registers[4] = value; }
        }
		/// <summary>
		/// Interpolation factor. This is the division value from Dcom1x to
		/// the I/Q DAC sample rate.  The only valid values are 1, 2, 4, and 8 (default).
		/// </summary>
		public int InterpolationFactor
		{
			get { return GetField(14, 3, 0); }
			set { SetField(value, 14, 3, 0); }
		}
		public int DataClkDivide
		{
			get { return GetField(28, 3, 0); }
			set { SetField(value, 28, 3, 0); }
		}
		public int IDacGain
		{
			// A 10-bit gain: the mask-3 field supplies bits 8 and 9, and the 0xFF field supplies
			// bits 0 to 7. For example, 0x2A5 is split into 2 and 0xA5.
			get { return (GetField(0, 3, 3) << 8) | GetField(24, 0xFF, 2); }
			set { SetField(value >> 8, 0, 3, 3);  SetField(value, 24, 0xFF, 2);  }
		}
		public int QDacGain
		{
			get { return (GetField(0, 3, 4) << 8) | GetField(24, 0xFF, 3); }
			set { SetField(value >> 8, 0, 3, 4);  SetField(value, 24, 0xFF, 3);  }
		}
		public int IDacOffset
		{
			get 
			{	
				// Sign and magnitude: the bit-23 field is 1 for a non-negative offset and 0 for a
				// negative one, and the getter negates the magnitude when it is 0.
				int offset = (GetField(16, 3, 3) << 8) | GetField(8, 0xFF, 3);
				if (GetField(23, 1, 3) == 0) offset = -offset;
				return offset;
			}
			set 
			{
				int sign = (value < 0) ? 0 : 1;
				// For example, -5 stores sign 0 and magnitude 5. int.MinValue makes Math.Abs throw
				// OverflowException.
				value = Math.Abs(value);
				SetField(sign, 23, 1, 3); 
				SetField(value >> 8, 16, 3, 3);
				SetField(value, 8, 0xFF, 3);  
			}
		}
		public int QDacOffset
		{
			get 
			{	
				int offset = (GetField(16, 3, 4) << 8) | GetField(8, 0xFF, 4);
				if (GetField(23, 1, 4) == 0) offset = -offset;
				return offset;
			}
			set 
			{
				int sign = (value < 0) ? 0 : 1;
				value = Math.Abs(value);
				SetField(sign, 23, 1, 4); 
				SetField(value >> 8, 16, 3, 4);
				SetField(value, 8, 0xFF, 4);  
			}
		}
		public int Interrupt
		{
			get { return m_interrupt; }
			// Only the low 4 bits can be set; the bits held by the 0xF0 mask keep their previous
			// value. For example, 0x93 set with 0x1C becomes 0x9C.
			set { m_interrupt = (m_interrupt & 0xF0) | (value & 15); }
		}
		public int Version
		{
			get { return m_version; }
			set { /* ignored */ }
		}
		/// <summary>
		/// Read the state of the module from hardware and possibly return the data
		/// </summary>
        public override void Read(int[] registerArray)
        {
			const int offset = 1;
			int bridge;
            // Byte select register bridge request
			int readCount = registers.Length + offset+1;
            int[] readData = new int[readCount];
            
			var offset2 = m_serialBus.GetReadOffset(readCount);
			uint v0 = offset2;
            m_serialBus.Mutex.WaitOne();
            try
            {
                for (int i = 0; i < registers.Length; i++)
                {
					// write CSR0
                    bridge = RegisterSelectBridge;
					m_serialBus.BeginRead(bridge, /* CSR0 */ 0, v0);

					// write Xintf0Wdata0 
					bridge = RegisterDataBridge;
                    // Each register is read as four bytes, addressed by its highest byte: i = 0
                    // gives 0xE3 and i = 4 gives 0xF3.
                    int command = /* Read4Bytes */ 0xe0 | (i*4 + 3);	// bytes 19-03 refer to registers 4-0 => ((i-1)/4)*4+3
					// The select and data requests for register i share slot v0, so each register
					// takes one word of the response buffer.
					m_serialBus.BeginRead(bridge, command, v0);

					++v0;
                }
				
				// write Xintf0Wdata0
				bridge = ByteAccessBridge;
				// The interrupt and version reads take the two slots after the five register
				// slots.
				m_serialBus.BeginRead(bridge, /* interupt register */ (0x99)<<8, v0);

				// write Xintf0Wdata0
				bridge = ByteAccessBridge;
				m_serialBus.BeginRead(bridge, /* version register */ (0x9F)<<8, v0+1);

				// One EndRead fetches all 7 words from offset2 after a single wait for idle.
				m_serialBus.EndRead(offset2, readCount, readData);
			}
			finally
			{
				m_serialBus.Mutex.ReleaseMutex();
			}
			// Set local register cache
			Buffer.BlockCopy(readData, 0, registers, 0, registers.Length * sizeof(int));
			uint ii = (uint)registers.Length;
			// The interrupt and version words follow the five register words in readData.
			m_interrupt = readData[ii++];
			m_version = readData[ii];

            // Copy data to the callers array
            if (registerArray != null)
            {
                // The caller receives up to 7 words, which includes the interrupt and version
                // words, not only the registers.
                int count = Math.Min(readData.Length, registerArray.Length);
                Array.Copy(readData, registerArray, count);
            }
            dirty = false;
        }
		private void SetByte(uint address, byte data)
		{
			// For example, address 6 maps to registers[1], bits 16 to 23. Addresses 20 and above
			// fall outside the copy and are ignored.
			uint reg = address / sizeof(int);
			int shift = ((int)(address % sizeof(int))) * 8;
			if (reg < registers.Length)
				registers[reg] = registers[reg] & ~(0xFF << shift) | (data << shift);
		}

		public byte ReadByte(uint address)
		{
            byte data;
			int bridge = ByteAccessBridge;
			// The address is masked to 5 bits and sent in bits 8 to 15, and the reply's low byte
			// is the data.
			int command = (IQDac.Read1Byte | ((int)address & 0x1F)) << 8;
			var offset = m_serialBus.GetReadOffset(1);
            m_serialBus.Mutex.WaitOne();
			try
			{
				m_serialBus.BeginRead(bridge, command, offset);
                data = (byte)m_serialBus.EndRead(offset);
			}
			finally
			{
				m_serialBus.Mutex.ReleaseMutex();
			}
            SetByte(address, data);
            return data;
        }

        /// <summary>
        /// Write data to MemBlock buffer
        /// </summary>
        /// <param name="registerArray"></param>
        public override void Write(int[] registerArray)
        {
            if (!locked)
            {
                // Copies a byte count that covers whichever array is shorter, then forces Apply so
                // the hardware matches. Nothing happens while locked.
                int count = 4*Math.Min(registerArray.Length, registers.Length);
                Buffer.BlockCopy(registerArray, 0, registers, 0, count);
                Apply(true);
            }
        }

		public void WriteByte(uint address, byte data)
		{
			int bridge = ByteAccessBridge;
			// The command carries the masked address in bits 8 to 15 and the data in bits 0 to 7.
			int command = (IQDac.Write1Byte | ((int)address & 0x1F))<< 8 | data;
            m_serialBus.Mutex.WaitOne();
            try
            {
                m_serialBus.Write(bridge, command);
                SetByte(address, data);
                // The method returns only after the bus is idle, and it also updates the local
                // copy to match.
                m_serialBus.WaitForIdle();
            }
			finally
			{
				m_serialBus.Mutex.ReleaseMutex();
			}
		}
		public override void Apply(bool forceApply)
        {
            // && binds looser than |, so this means (dirty or forceApply) and not locked.
            if (dirty | forceApply && !locked)
            {
                m_serialBus.Mutex.WaitOne();
                try
                {
                    for (int i = 0; i < registers.Length; i++)
                    {
                        int bridge = RegisterSelectBridge;
                        // The register value is sent through the select bridge first, then a
                        // 4-byte write command addressed by the register's top byte (0x63 for i =
                        // 0).
                        m_serialBus.Write(bridge, registers[i]);

                        int command = /* Write4Bytes */ 0x60 | (i*4 + 3);	// bytes 19-03 refer to registers 4-0 => ((i-1)/4)*4+3
                        bridge = RegisterDataBridge;
                        m_serialBus.Write(bridge, command);
                    }
                    dirty = false;
                }
                finally
                {
                    m_serialBus.Mutex.ReleaseMutex();
                }
            }
		}
		public void WaitForIdle()
		{
			m_serialBus.WaitForIdle();
		}
    }
}
