namespace Agilent.CommonBaseband.HWControl
{
	/// <summary>
	/// RegisterSetField Summary.
	/// </summary>
	public class RegisterSetField
	{
		/// <summary>
		/// View of one field of one register in a RegisterSet. It stores no value: every access
		/// goes through the set's cache, a change marks the set dirty, and hardware changes only
		/// when the set is applied.
		/// </summary>
		readonly RegisterSet mRegisterSet;
		readonly int mIndex;
		readonly int mShift;
		readonly int mMask;

		public RegisterSetField (RegisterSet regSet, int index, int shift, int mask)
		{
			mRegisterSet = regSet;
			mIndex = index;
			mShift = shift;
			mMask = mask;
		}

		/// <summary>
		/// A field that is the whole register at <paramref name="index"/>.
		/// </summary>
		public RegisterSetField (RegisterSet regSet, int index) : this(regSet, index, 0, -1)
		{
		}

		/// <summary>
		/// The segment field value is packed into LSB format.
		/// </summary>
		public int Value
		{
			// Returned right-aligned; with shift 0 and mask -1 it is the whole signed register.
			get {return mRegisterSet.GetField(mShift, mMask, mIndex);}
			set {mRegisterSet.SetField(value, mShift, mMask, mIndex);}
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
			// The sub-field shift is added to this field's shift, and the mask is not limited by
			// this field's own mask. Example: field at shift 8, sub-field shift 2, mask 3 reads
			// bits 10 and 11.
			return mRegisterSet.GetField(mShift + shift, mask, mIndex);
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
			return mRegisterSet.GetFieldBoolean(mShift + shift, mask, mIndex);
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
			mRegisterSet.SetField (value, mShift + shift, mask, mIndex);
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
			mRegisterSet.SetField (value, mShift + shift, mask, mIndex);
		}
	}
}
