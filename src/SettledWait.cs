namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// Enumerates the available states of "wait-for-settle"
    /// </summary>
    public enum SettledWait : int
    {
        /// <summary>
        /// Off is 0, so an uninitialized SettledWait means no wait-for-settle.
        /// </summary>
        Off = 0,
        On = 1
    }
}
