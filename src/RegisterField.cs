namespace Agilent.CommonBaseband.HWControl
{
	/// <summary>
	/// RegisterField Summary.
	/// </summary>
	public class RegisterField
	{
		/// <summary>
		/// Several fields may share one Register, so setting any of them marks the whole register
		/// dirty, and Apply writes every field together.
		/// </summary>
		Register mRegister;
		int mShift;
		int mMask;

		public RegisterField (Register reg, int shift, int mask)
		{
			mRegister = reg;
			mShift = shift;
			mMask = mask;
		}

		/// <summary>
		/// The segment field value is packed into LSB format.
		/// </summary>
		public int Value
		{
			// The field is shifted down to bit 0. Example: shift 8, mask 0xFF on register 0x1234
			// gives 0x12.
			get {return mRegister.GetField(mShift, mMask);}
			set {mRegister.SetField(value, mShift, mMask);}
		}

		/// <summary>
		/// Gets the specified sub field from a *local* register value. 
		/// Does not read hardware registers.
		/// </summary>
		/// <param name="shift">The LSB of the field within the larger field previously defined, relative to it, i.e. shift = 0 would give you the LSB of this field.</param>
		/// <param name="mask">An AND bit mask for the size of the field, 
		/// e.g., bits = (1<<n) - 1</param>
		/// <returns> The field value.</returns>
		public int GetField (int shift, int mask)
		{
			// Offsets are relative to this field, so field shift 8 with sub-shift 2 reads register
			// bit 10. The mask is not limited to this field's mask and can reach bits beyond it.
			return mRegister.GetField(mShift + shift, mask);
		}

		/// <summary>
		/// Gets the specified field from a *local* register value. 
		/// Does not read hardware registers.
		/// </summary>
		/// <param name="shift">The LSB of the field within the larger field previously defined, relative to it, i.e. shift = 0 would give you the LSB of this field.</param>
		/// <param name="mask">An AND bit mask for the size of the field. This is generally used for
		/// single bit masks e.g. 1,2,4,8, etc.</param>
		/// <returns> The field value.</returns>
		public bool GetFieldBoolean (int shift, int mask)
		{
			return mRegister.GetFieldBoolean(mShift + shift, mask);
		}

		/// <summary>
		/// Sets the specified field in a *local* register value. 
		/// Call Write to update the hardware.
		/// </summary>
		/// <param name="value"> The field data</param>
		/// <param name="shift">The LSB of the field within the larger field previously defined, relative to it, i.e. shift = 0 would give you the LSB of this field.</param>
		/// <param name="mask">An AND bit mask for the size of the field, 
		/// e.g. bits = (1<<n) - 1</param>
		public void SetField (int value, int shift, int mask)
		{
			// Changes only the local register value; Apply or Write must follow to reach hardware.
			mRegister.SetField(value, mShift + shift, mask);
		}

		/// <summary>
		/// Sets the specified field in a *local* register value. 
		/// Call Write to update the hardware.
		/// </summary>
		/// <param name="value"> The field data</param>
		/// <param name="shift">The LSB of the field within the larger field previously defined, relative to it, i.e. shift = 0 would give you the LSB of this field.</param>
		/// <param name="mask">An AND bit mask for the size of the field. This is generally used for
		/// single bit masks e.g. 1,2,4,8, etc.</param>
		public void SetField (bool value, int shift, int mask)
		{
			mRegister.SetField(value, mShift + shift, mask);
		}
	}
}
