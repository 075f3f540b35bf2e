/*
 * Receiver option flags, each one bit, combinable with OR; None clears them all.
 */
using System;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    [Flags]
    public enum ReceiverOptions : int
    {
        None = 0,
        BypassFeldspar = 1,
        BypassInputFilter = 2,
        Hardbop = 4
    }
}
