/*
 * Choices for how the calibration filter output is arranged, numbered 0 to 4.
 */
namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    public enum CalFilterOutput : int
    {
            IQ = 0,
            QI = 1,
            IOnly = 2,
            QOnly = 3,
            B = 4
    }
}
