/*
 * Reach of synchronization, from Local at 0 to Global at 3.
 */
namespace Agilent.CommonBaseband.HWControl
{
	/// <summary>	
	/// </summary>
	public enum SyncScopes : int
	{
		Local = 0,
		LocalMultiChannel = 1,
		Instrument = 2,
		Global = 3
	}
}
