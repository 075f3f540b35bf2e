/*
 * Identifies the hardware kind, from Generic at 0 to Scb at 5.
 */
namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    public enum HardwareType : int
    {
        Generic = 0,
        Moonstone = 1,
        Bbiq = 2,
        Dif40 = 3,
        Wbdif = 4,
        Scb = 5
    }
}
