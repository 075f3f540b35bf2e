/*
 * Receiver status event flags held in an int bitmask. None of the members use bits 0 to 3, and the
 * per-channel state flags fill the upper twelve bits.
 */
using System;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    [Flags]
    public enum ReceiverEvents : int
    {
        None = 0,
        AdcFifoOverrun = 0x0010,
        AdcIOverRange = 0x0020,
        AdcQOverRange = 0x0040,
        FeldsparCclkUnlock = 0x0080,
        FeldsparLvdsPllUnlock = 0x0100,
        FromFeldDcmUnlock = 0x0200,
        FeldsparStatDone = 0x0400,
        SyncInDeassert = 0x0800,
        Mark = 0x1000,
        Settled = 0x2000,
        Stall = 0x4000,
        TimeOut = 0x8000,
        RefAlignErr = 0x00010000,
        FFTMemoryReadMode = 0x00020000,
        FFTMemoryReadModeOverflow = 0x00040000,
        /// <summary>
        /// Channel 0 states use bits 20 to 25, and channel 1 uses the same six flags at bits 26 to
        /// 31. A channel 1 value therefore equals its channel 0 value shifted left by 6; for
        /// example, 0x00100000 &lt;&lt; 6 = 0x04000000.
        /// </summary>
        Chan0Idle = 0x00100000,
        Chan0Trigger = 0x00200000,
        Chan0Run = 0x00400000,
        Chan0Done = 0x00800000,
        Chan0OverRange = 0x01000000,
        Chan0Tagged = 0x02000000,
        Chan1Idle = 0x04000000,
        Chan1Trigger = 0x08000000,
        Chan1Run = 0x10000000,
        Chan1Done = 0x20000000,
        Chan1OverRange = 0x40000000,
        /// <summary>
        /// 0x80000000 exceeds int.MaxValue, so unchecked reinterprets it as the negative int with
        /// only the sign bit set. This lets the top bit serve as a flag in an int enum.
        /// </summary>
        Chan1Tagged = unchecked((int)0x80000000),
        TagSegmentsComplete = 0x02000000
    };
}
