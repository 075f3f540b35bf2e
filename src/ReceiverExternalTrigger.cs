/*
 * Selects the receiver trigger: IntSweep at 0 or Trig1 to Trig3.
 */
namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    public enum ReceiverExternalTrigger : int
    {
        IntSweep = 0,
        Trig1 = 1,
        Trig2 = 2,
        Trig3 = 3
    }
}
