namespace Agilent.CommonBaseband.HWControl
{
	using System;

	/// <summary>
	/// Register Summary.
	/// </summary>
	public class Register : RegisterBase
	{
		/// <summary>
		/// Local copy of the register. Field getters and setters work only on this; hardware is
		/// touched only by Read, Write and Apply.
		/// </summary>
		protected int mValue;

		public Register(IPort ioPort, uint target) : base(ioPort, target)
		{
		}

		/// <summary>
		/// The whole register value.
		/// </summary>
		public int Value
		{
			get {return mValue;}
			set 
			{
				// Assigning the value already held does not mark the register dirty, so a
				// non-forced Apply writes nothing.
				if (value != mValue)
				{
					mValue = value;
					dirty = true;
				}
			}
		}

		/// <summary>
		/// Gets the specified field from a *local* register value. 
		/// Does not read hardware registers.
		/// </summary>
		/// <param name="shift">The LSB of the field in this register.</param>
		/// <param name="mask">An AND bit mask for the size of the field, 
		/// e.g., bits = (1<<n) - 1</param>
		/// <returns> The field value.</returns>
		public int GetField (int shift, int mask)
		{
			// Shift binds tighter than AND, so this is (mValue >> shift) & mask. Sign bits brought
			// in by the signed shift are cut off by the mask. Example: 0x1234, shift 4, mask 0xF
			// gives 3.
			return mValue >> shift & mask;
		}

		/// <summary>
		/// Gets the specified field from a *local* register value. 
		/// Does not read hardware registers.
		/// </summary>
		/// <param name="shift">The LSB of the field in this register.</param>
		/// <param name="mask">An AND bit mask for the size of the field. This is generally used for
		/// single bit masks e.g. 1,2,4,8, etc.</param>
		/// <returns> The field value.</returns>
		public bool GetFieldBoolean (int shift, int mask)
		{
			return ((mValue >> shift & mask)!=0);
		}

		public float GetField()
		{
			// Reinterprets the 32 bits as an IEEE single rather than converting the number, e.g.
			// 0x3F800000 reads as 1.0f.
			return BitConverter.ToSingle(BitConverter.GetBytes(mValue),0);
		}

		/// <summary>
		/// Sets the specified field in a *local* register value. 
		/// Call Write to update the hardware.
		/// </summary>
		/// <param name="value"> The field data</param>
		/// <param name="shift">The LSB of the field in this register.</param>
		/// <param name="mask">An AND bit mask for the size of the field, 
		/// e.g. bits = (1<<n) - 1</param>
		public void SetField (int value, int shift, int mask)
		{
			// The value is masked before shifting so extra bits cannot spill into neighbouring
			// fields. Example: mValue 0xFF, value 5, shift 4, mask 3 gives 0xCF | 0x10 = 0xDF.
			int newValue = (mValue & ~(mask << shift))	// blank the old value
				| ((value & mask) << shift);			// fill in the new value
			if (newValue != mValue)
			{
				mValue = newValue;
				dirty = true;
			}
		}

		public void SetField(float value)
		{
			// Stores the float's bit pattern, the inverse of GetField(); 1.0f becomes 0x3F800000.
			int newValue = BitConverter.ToInt32(BitConverter.GetBytes(value),0);
			if (newValue != mValue)
			{
				mValue=newValue;
				dirty=true;
			}
		}

		/// <summary>
		/// Sets the specified field in a *local* register value. 
		/// Call Write to update the hardware.
		/// </summary>
		/// <param name="value"> The field data</param>
		/// <param name="shift">The LSB of the field in this register.</param>
		/// <param name="mask">An AND bit mask for the size of the field. This is generally used 
		/// for single bit masks e.g. 1,2,4,8, etc.</param>
		public void SetField (bool value, int shift, int mask)
		{
			int setting;
			if (value) 
				setting=1;
			else
				setting=0;
			// True becomes 1, so only bit 0 of the mask, placed at shift, can end up set.
			SetField(setting, shift, mask);
		}

		/// <summary>
		/// Reads a register value. 
		/// </summary>
		/// <remarks>
		/// This function ignores and clears the dirty flag.
		/// <para/>
		/// The value read from the HW replaces the internal register value.
		/// </remarks>
		/// <returns> The register value as a signed integer.</returns>
		public int Read()
		{
			// Any unapplied local change is discarded, because the hardware value replaces it.
			dirty = false;
			mValue = ioPort.ReadRegister (target);
			return mValue;
		}
		
		/// <summary>
		/// Writes a register value. 
		/// </summary>
		/// <remarks>
		/// This function clears the dirty flag.
		/// <para/>
		/// If the register hasn't been locked then the internal register value and 
		/// the HW register value will be written, otherwise nothing is written.
		/// </remarks>
		public void Write(int registerValue)
		{
			// When locked, the local value and the dirty flag are left as they were.
			if (!locked)
			{
				mValue = registerValue;
				ioPort.WriteRegister (target, registerValue);
				dirty = false;
			}
		}

		public void Write(IPort port, int registerValue)
		{
			if (!locked)
			{
				mValue = registerValue;
				port.WriteRegister(target, registerValue);
				dirty = false;
			}
		}

		/// <summary>
		/// Writes the register value if the register has been forced dirty by calling 
		/// SetField or the forceApply flag is true. 
		/// </summary>
		public virtual void Apply (bool forceApply)
		{
			Apply(ioPort, forceApply);
		}

		public virtual void Apply (IPort port, bool forceApply)
		{
			// A locked register stays dirty, so a later Apply after unlocking still writes it.
			if ((dirty | forceApply) && !locked)
			{
				port.WriteRegister(target, mValue);
				dirty = false;
			}
		}
	}
}
