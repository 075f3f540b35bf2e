/*
 * Trigger edge choice: Positive is 0, Negative is 1.
 */
namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    public enum TriggerSlopes : int
    {
        Positive = 0,
        Negative = 1
    }
}
