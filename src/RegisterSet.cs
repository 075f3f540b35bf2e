namespace Agilent.CommonBaseband.HWControl
{
	using System;

	/// <summary>
	/// RegisterSet Summary.
	/// </summary>
	public class RegisterSet : RegisterBase
	{
		/// <summary>
		/// Cached copy of the bank, one int per 32-bit register, indexed by register number rather
		/// than byte offset. Only Read, Write, ReadRegister, WriteRegister and Apply touch
		/// hardware; everything else works on this array.
		/// </summary>
		protected int[] registers;

		public RegisterSet(IPort ioPort, uint target, uint size) : base(ioPort, target)
		{
			registers = new int[size];
		}

		/// <summary>
		/// Gets the enabled field from the specified device's register for the specified register bank's register.
		/// </summary>
		/// <param name="offset">The register offset from base address.</param>
		/// <param name="shift">Field offset from LSB bit of 32 bit register representation.</param>
		/// <param name="mask">An AND bit mask for the size of the field, typicall '(1<<size) - 1', could just be '1' for single bit flags.</param>
		/// <returns></returns>
		public int GetField (int shift, int mask, int offset)
		{						
			// The shift binds tighter than the AND, so this is (reg >> shift) & mask. Example:
			// register 0x00003A00, shift 8, mask 0xFF gives 0x3A.
			return registers[offset] >> shift & mask;
		}

		/// <summary>
		/// Gets the enabled field from the specified device's register for the specified register bank's register.
		/// </summary>
		/// <param name="shift">Field offset from LSB bit of 32 bit register representation.</param>
		/// <param name="mask">An AND bit mask for the size of the field. This is generally used for
		/// single bit masks e.g. 1,2,4,8, etc.</param>
		/// <param name="offset">The register offseet from the register set's base address</param>
		/// <returns></returns>
		public bool GetFieldBoolean (int shift, int mask, int offset)
		{						
			// Any set bit under the mask gives true, so with a multi-bit mask this is true when
			// any bit of the field is set.
			return ((registers[offset] >> shift & mask) == 0) ? false : true;
		}

		/// <summary>
		/// Sets the enabled field from 32bit register value.
		/// </summary>
		/// <param name="value"> The field data</param>
		/// <param name="shift">The LSB of the field in this register.</param>
		/// <param name="mask">An AND bit mask for the size of the field, 
		/// e.g. bits = (1<<n) - 1</param>
		/// <param name="offset">The register offseet from the register set's base address</param>
		public void SetField (int value, int shift, int mask, int offset)
		{
			int newreg;

			// Example: register 0xFFFF, value 5, shift 4, mask 0xF gives 0xFF0F after blanking and
			// 0xFF5F after filling. Value bits above the mask are dropped, not clamped.
			newreg = (registers[offset] & ~(mask << shift))	// blank the old value
				| ((value & mask) << shift);					// fill in the new value
			// Only a real change marks the set dirty, so rewriting the same value causes no write
			// on the next non-forced Apply.
			if (newreg != registers[offset])
			{
				dirty = true;
				registers[offset] = newreg;
			}
		}
		/// <summary>
		/// Sets the enabled field from 32bit register value.
		/// </summary>
		/// <param name="value"> The field data</param>
		/// <param name="shift">The LSB of the field in this register.</param>
		/// <param name="mask">An AND bit mask for the size of the field. This is generally used 
		/// for single bit masks e.g. 1,2,4,8, etc.</param>
		/// <param name="offset">The register offseet from the register set's base address</param>
		public void SetField (bool value, int shift, int mask, int offset)
		{
			int setting;

			if (value) 
				setting=1;
			else
				setting=0;
			SetField(setting, shift, mask, offset);
		}
		/// <summary>
		/// Gets or sets the cached value of a register in the set without marking it dirty.
		/// </summary>
		public int this [int index]
		{
			get {return registers[index];}
			set {registers[index]=value;}
		}

		public int GetRegister (int offset)
		{
			return registers[offset];
		}

		public void SetRegister (int value, int offset)
		{
			if (value != registers[offset])
			{
				dirty = true;
				registers[offset] = value;
			}
		}

		/// <summary>
		/// Reads all register values for a given bank.
		/// </summary>
		/// <param name="registerArray"></param>
		public virtual void Read(int[] registerArray)
		{
			ioPort.Read(target, registers.Length, registers);
			if (registerArray != null)
			{
				// BlockCopy counts bytes, four per int; only as many registers as both arrays hold
				// are copied.
				int length = 4 * Math.Min(registerArray.Length, registers.Length);
				Buffer.BlockCopy(registers, 0, registerArray, 0, length);
			}

			// The cache now matches hardware, so edits made before the read and not yet applied
			// are lost.
			dirty = false;
		}

		/// <summary>
		/// Reads all register values for a given bank.
		/// </summary>
		public void Read()
		{
			Read(null);
		}

		/// <summary>
		/// Writes all register values for a given bank.
		/// </summary>
		/// <param name="registerArray"></param>
		public virtual void Write(int[] registerArray)
		{
			// A locked set changes neither cache nor hardware and keeps its dirty state.
			// registerArray is only dereferenced when unlocked.
			if (!locked)
			{
				int length = 4 * Math.Min(registerArray.Length, registers.Length);
				Buffer.BlockCopy(registerArray, 0, registers, 0, length);
				ioPort.Write(target, registers.Length, registers);
				dirty = false;
			}
		}

		/// <summary>
		/// Reads a single register value for a given bank.
		/// </summary>
		/// <param name="offset"></param>
		/// <returns></returns>
		public virtual int ReadRegister(int offset)
		{
			int result;

			// Registers are four bytes apart, so offset 3 is read from target + 12. The cache is
			// updated but dirty is left as it was.
			result = ioPort.ReadRegister(target + (uint) (offset<<2));
			registers[offset] = result;
			
			return result;
		}

		/// <summary>
		/// Writes a single register value for a given bank.
		/// </summary>
		/// <param name="offset"></param>
		/// <param name="value"></param>
		public virtual void WriteRegister(int offset, int value)
		{
			WriteRegister(ioPort, offset, value);
		}

		public virtual void WriteRegister(IPort port, int offset, int value)
		{
			if (!locked) 
			{
				registers[offset] = value;
				port.WriteRegister(target + (uint) (offset<<2), value);
			}
		}

		public virtual void Apply(bool forceApply)
		{
			Apply(ioPort, forceApply);
		}

		public virtual void Apply(IPort port, bool forceApply)
		{
			// Forcing writes even an unchanged bank. A locked set never writes and stays dirty.
			if ((dirty | forceApply) && !locked)
			{
				port.Write(target, registers.Length, registers);
				dirty = false;
			}
		}
	}
}
