/*
 * Synchronization role: Slave 0, Master 1, Paired 2.
 */
namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    public enum SyncModes : int
    {
        Slave = 0,
        Master = 1,
        Paired = 2
    }
}
