/*
 * Input wiring choice: SingleEnded is 0 and Differential is implicitly 1.
 */
namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    public enum InputConfig : int
    {
        SingleEnded = 0,
        Differential
    }
}
