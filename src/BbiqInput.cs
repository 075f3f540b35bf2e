/*
 * Selects one of the Bbiq inputs I, IBar, Q or QBar, numbered 0 to 3.
 */
namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    public enum BbiqInput : int
    {
        I = 0,
        IBar = 1,
        Q = 2,
        QBar = 3
    }
}
