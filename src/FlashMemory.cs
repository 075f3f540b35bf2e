/*
 * Reads, erases and writes a flash chip through the TX FPGA flash registers and the source's IO
 * port FIFOs. Each hardware step is a BeginOperation call that starts an opcode, followed by an
 * EndOperation call that waits for FlashDone and checks the error bit. Addresses and lengths sent
 * to the flash count 64-bit words, so byte values are shifted right by 3. Read and Write route the
 * mux between processor and flash first and restore the saved routing in a finally block. Write
 * updates each 128 KB sector by reading it, merging in new data, erasing it and programming it
 * again.
 */
using System;
namespace Agilent.CommonBaseband.HWControl
{
	public class FlashMemory
	{
		/// <summary>
		/// 131072 bytes times 1024 sectors gives 134217728 bytes, which still fits in a uint.
		/// </summary>
		private const uint c_sectorSize = 128*1024;
		private const uint c_numSectors = 1024;
		private const uint c_chipSize = c_sectorSize * c_numSectors;
		private Source m_source;
		private TxFpga m_txFpga;
		private TxFpga.FlashRegisterSet m_flash;

		internal FlashMemory(Source src)
		{
			this.m_source = src;
			this.m_txFpga = src.TxFpga;
			this.m_flash = this.m_txFpga.Flash;
		}

		public bool EraseChip()
		{
			this.BeginOperation(0, 0, TxFpga.FlashOpCode.ChipErase);
			return EndOperation();
		}

		public bool EraseSector(uint firstSector, uint noOfSectors)
		{
			// For example, first sector 1020 with 5 sectors gives 1025, which is above 1024, so it
			// returns false before anything is erased.
			if (firstSector + noOfSectors > c_numSectors)
				return false;

			uint sectorIndex;
			uint flashAddr;
			uint flashSize;
			bool ret;
			for (int i = 0; i < noOfSectors; i ++) {
				sectorIndex = firstSector + (uint)i;
				flashSize = c_sectorSize / 8;
				// Length and address are in 64-bit words. Sector 3 is at byte 393216, which is
				// word 49152, and it spans 16384 words.
				flashAddr = (sectorIndex * c_sectorSize) >> 3;

				this.BeginOperation(flashSize, flashAddr, TxFpga.FlashOpCode.SectorErase);
				ret = EndOperation();
				// Stops at the first sector that fails; sectors erased before it stay erased.
				if (!ret)
					return false;
			}
			return true;
		}

		public uint GetChipSize()
		{
			return c_chipSize;
		}

		public uint GetNumberOfSectors()
		{
			return c_numSectors;
		}

		public uint GetSectorAddress(uint sectorNumber)
		{
			// UInt32.MaxValue marks an out-of-range sector number; GetSectorNumber uses the same
			// marker.
			if (sectorNumber >= c_numSectors)
				return UInt32.MaxValue;
			return sectorNumber * c_sectorSize;
		}

		public uint GetSectorNumber(uint sectorAddress)
		{
			if (sectorAddress >= c_chipSize)
				return UInt32.MaxValue;

			return sectorAddress / c_sectorSize;
		}

		public uint GetSectorSize()
		{
			return c_sectorSize;
		}


		public bool Read<T>(ArraySegment<T> buffer, uint address)
		{
			return this.Read(buffer, address, -1);
		}

		public bool Read<T>(ArraySegment<T> buffer, uint address, int msTimeout)
		{
			// Element size comes from the whole array, for example 2 for a short[]. An empty array
			// makes this division throw.
			uint elemSize = (uint) System.Buffer.ByteLength(buffer.Array) / (uint) buffer.Array.Length;                 // element byte size of buffer
			uint offset = (uint) (buffer.Offset * elemSize);
			int fifoOffset = (int) offset / 4;                                                                   // FIFO Reads are at least 32 bit

			uint readByteLength = (uint)(buffer.Count * elemSize);

			// head and tail alignment of first 64bit flash read
			// This means that unless the start/end addresses can be 64-bit aligned
			// at the respective ends, the FIFO must be written typically writing beyond these end points.
			uint firstOffset = address & 0x7;
			// Example: address 13 and 20 bytes give firstOffset 5, endOffset 1 and endPadding 7,
			// so 4 words (32 bytes) cover bytes 8 to 39.
			uint endOffset = (address + readByteLength) & 0x7;
			uint endPadding = (0x8 - endOffset) & 0x7;

			uint numElem64 = (firstOffset + readByteLength + endPadding) / 8;                         // num of 64bit elements!


			// create Write buffer to handle byte shifts for firstread 
			// each flashread results in 8 Bytes of data (64 bit)
			int[] writeBuff = (buffer.Array as int[]);
			// Reads straight into the caller's array only when it is an int[] and the address is
			// 8-byte aligned. Otherwise it reads into a scratch array and later copies from
			// firstOffset. Setting endOffset to zero skips the separate tail read.
			bool useBuff = (writeBuff == null) || (firstOffset != 0);
			if (useBuff)
			{
				writeBuff = new int[numElem64 * 2];
				fifoOffset = 0;
				endOffset = 0;
			}
			else if (endOffset != 0)
			{
				// In the direct path the partial last word is left out so the FIFO does not write
				// past the caller's range. For example, address 0 and 20 bytes read 2 words here,
				// and the last 4 bytes are read separately.
				numElem64 = numElem64-1;                                                                   //we wont be able to copy the whole last block
			}

			TxMuxConnections muxConn = this.SetMuxForFlashAccess();
			try
			{

				this.BeginOperation(numElem64, address >> 3, TxFpga.FlashOpCode.Read);
				// The count is in 32-bit ints, two per 64-bit word.
				this.m_source.IOPort.ReadFifo(Port.BuildTarget(Port.TX, 3u, 0), (int)numElem64 * 2, writeBuff, fifoOffset, msTimeout, null);
				bool retVal = EndOperation();
				if (retVal) {
					if (useBuff){
						System.Buffer.BlockCopy(writeBuff, (int)firstOffset, buffer.Array, (int)offset, (int)readByteLength);
					}
					else if (endOffset != 0)
					{
						//we must handle the last block manualy
						int[] tmpWriteBuf = new int[2];
						// The word right after the full words already read.
						uint tmpFlashAddress = (address >> 3) + numElem64;

						this.BeginOperation(1, tmpFlashAddress, TxFpga.FlashOpCode.Read);
						this.m_source.IOPort.ReadFifo(Port.BuildTarget(Port.TX, 3u, 0), 2, tmpWriteBuf, 0);
						retVal = EndOperation();
						if (retVal) {
							// Places the tail bytes at the end of the caller's range: 0 + 20 - 4 =
							// 16 in the example above.
							offset = offset + readByteLength - endOffset;
							System.Buffer.BlockCopy(tmpWriteBuf, 0, buffer.Array, (int)offset, (int)endOffset);					}
					}
				}
				return retVal;
			}
			finally
			{
				this.RestoreMux(muxConn);
			}
		}

		/// <summary>
		/// Pulses FlashRst high and then low, applying each change. It then issues the Reset opcode
		/// directly on the register set, without the busy check and event clearing that the private
		/// BeginOperation does.
		/// </summary>
		public void Reset()
		{
			TxFpga fpga = this.m_txFpga;
			fpga.Control.FlashRst = 1;
			fpga.Control.Apply(true);

			fpga.Control.FlashRst = 0;
			fpga.Control.Apply(true);

			fpga.Flash.BeginOperation(0, 0, TxFpga.FlashOpCode.Reset);
			m_source.IOPort.Wait(12);

		}
		
		public bool Write<T>(ArraySegment<T> buffer, uint address)
		{
			uint elemSize = (uint) System.Buffer.ByteLength(buffer.Array) / (uint) buffer.Array.Length;                 // element byte size of buffer
			uint offset = (uint ) (buffer.Offset * elemSize);
			int fifoOffset = (int)offset / 4;

			uint writeByteLength = (uint) (buffer.Count * elemSize);
			// Rejects any range that runs past the last byte of the chip.
			if ((address + writeByteLength) > c_chipSize)
				return false;

			// sector handling
			uint addressMask = c_sectorSize - 1;

			// buffer handling
			int[] writeBuff = (buffer.Array as int[]);
			// Writes straight from the caller's array only when it is an int[] and both the
			// address and the length are multiples of a sector. Otherwise it uses one 128 KB
			// scratch array for each sector.
			bool useBuff = (writeBuff == null) || 
								((address & addressMask) != 0) ||
								((writeByteLength & addressMask) != 0);
			if (useBuff)
			{
				writeBuff = new int[32 * 1024];                                         //  fullsector Buffer is 128KByte
				fifoOffset = 0;
			}

			bool retVal = true;
			TxMuxConnections muxConn = this.SetMuxForFlashAccess();
			try
			{

				while ((writeByteLength != 0) & retVal)
				{
					// partial sector handling
					uint sectorOffset = address & addressMask;
					uint endIndex = c_sectorSize;
					// For a partial sector, the whole sector is first read into writeBuff so the
					// bytes outside the range survive the erase. endIndex is the number of bytes
					// taken in this pass. For example, address 131088 and 100 bytes give
					// sectorOffset 16 and endIndex 100, and the sector read starts at 131072.
					if (writeByteLength < c_sectorSize || sectorOffset != 0)
					{
						endIndex = Math.Min(writeByteLength, (c_sectorSize - sectorOffset)); // Process at most 128KByte per iteration

						// read full sector to be erased into buffer
						retVal = Read(new ArraySegment<Int32>(writeBuff), address & ~addressMask);
						if (!retVal)
							break;
					}

					if (useBuff)
					{
						// Overlays the caller's bytes at their position within the sector.
						Buffer.BlockCopy(buffer.Array, (int)offset, writeBuff, (int)(sectorOffset), (int)endIndex);
						fifoOffset = 0;
					}

					// handle sector
					uint sectorIndex = GetSectorNumber(address);
					retVal = EraseSector(sectorIndex, 1);
					if (!retVal)
						break;
					retVal = WriteSector(sectorIndex, writeBuff, fifoOffset);
					if (!retVal)
						break;

					// In the direct path this moves to the next 32768 ints, which is one sector.
					// The address moves to the next sector start, so later passes have
					// sectorOffset 0.
					fifoOffset = fifoOffset + 32 * 1024;
					address = GetSectorAddress(sectorIndex + 1);
					offset = offset + endIndex;
					writeByteLength = writeByteLength - endIndex;
				}
				return retVal;
			}
			finally
			{
				this.RestoreMux(muxConn);
			}
		}

		/// <summary>
		/// Throws FlashBusyException if the busy flag is set. FlashDone is cleared before the
		/// start, so EndOperation waits for this operation's completion. The FlashErr bit is
		/// written here and checked again in EndOperation.
		/// </summary>
		private void BeginOperation(uint length, uint address, TxFpga.FlashOpCode opCode)
		{
			m_txFpga.Status.Read();
			if (this.m_txFpga.Status.FlashBusy != 0) {
				throw new FlashBusyException();
			}
			m_source.ClearEvents(SourceEvent.FlashDone);
			this.m_txFpga.Error.Write((int)TxFpga.ErrorRegister.Bits.FlashErr);
			this.m_flash.BeginOperation((int)length, (int)address, opCode);
		}

		private bool EndOperation()
		{
			return EndOperation(-1);
		}

		/// <summary>
		/// A timeout gives false. Success also requires the FlashErr bit to be clear after the
		/// event.
		/// </summary>
		private bool EndOperation(int msTimeout)
		{
			try
			{
				m_source.WaitForEvent(SourceEvent.FlashDone, msTimeout, null);
			}
			catch (TimeoutException)
			{
				return false;
			}
			return (m_txFpga.Error.Read() & (int)TxFpga.ErrorRegister.Bits.FlashErr) == 0;
		}

		/// <summary>
		/// Saves the current routes and switches off all listed routes, applying that change before
		/// enabling processor-to-flash and flash-to-processor. It returns the saved routes for
		/// RestoreMux.
		/// </summary>
		private TxMuxConnections SetMuxForFlashAccess()
		{
			TxFpga.MuxRegisters muxReg = this.m_txFpga.Mux;
			muxReg.Read(null);
			TxMuxConnections muxFlash = muxReg.Enable;
			muxReg.Enable &= ~(
				TxMuxConnections.FromProc1_ToAdcSelf |
				TxMuxConnections.FromAdcSelf_ToProc |
				TxMuxConnections.FromProc2_ToFlash |
				TxMuxConnections.FromFlash_ToProc |
				TxMuxConnections.FromProc1_ToDacAdd |
				TxMuxConnections.FromDac_ToProc |
				TxMuxConnections.FromFlash_ToDacAdd);
			muxReg.Apply(false);
			muxReg.Enable |= TxMuxConnections.FromProc2_ToFlash | TxMuxConnections.FromFlash_ToProc;
			muxReg.Apply(false);
			return muxFlash;
		}

		private void RestoreMux(TxMuxConnections mux)
		{
			TxFpga.MuxRegisters muxReg = this.m_txFpga.Mux;
			muxReg.Enable = mux;
			muxReg.Apply(false);
		}

		private bool WriteSector(uint sectorIndex, int[] data, int offset)
		{
			// Rounds the remaining ints down to a multiple of 16 and halves that to get 64-bit
			// words, capped at 16384 words (128 KB). A full 32768-int buffer gives 16384 words.
			// sectorIndex << 14 is the sector's word address.
			int numElem64 = Math.Min(((data.Length - offset) >> 4) << 3, 2*1024*8); // 16384 * 64 bit == 128 KByte
			this.BeginOperation((uint)numElem64, sectorIndex << 14, TxFpga.FlashOpCode.BufferedWrite);
			m_source.IOPort.WriteFifo(Port.BuildTarget(Port.TX, 2u, 0), numElem64 * 2, data, offset, -1, null);
			return EndOperation();

		}


	} /* FlashMemory */

}
