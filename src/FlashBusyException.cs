using System;

namespace Agilent.CommonBaseband.HWControl
{
	/// <summary>
	/// Thrown if attempt is made to use flash memory interface while a write is still pending
	/// </summary>
	public class FlashBusyException : ApplicationException
	{
		/// <summary>
		/// Carries only this fixed message, with no inner exception or operation details.
		/// </summary>
		public FlashBusyException() : base("Attempt to initiate a flash memory operation when the interface is busy")
		{
		}
	}
}
