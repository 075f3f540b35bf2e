/*
 * Flags for delayed loads of settings; members are single bits, not adjacent ones.
 */
using System;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    [Flags]
    public enum DelayedLoad : int
    {
        None = 0,
        SampleRate = 0x40,
        CenterFrequency = 0x10,
        Level = 0x0800
    }
}
