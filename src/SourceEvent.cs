/*
 * Source event flags held in an int bitmask, with single bits starting at 0x10 and Error in the
 * sign bit. Values can be combined and tested with bitwise AND.
 */
using System;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    [System.Flags]
    public enum SourceEvent : int
    {
        Trig = 0x0010,
        Run = 0x0020,
        Idle = 0x0040,
        Sync = 0x0080,
        Stop = 0x0100,
        Pause = 0x0200,
        Arm = 0x0400,
        User0 = 0x0800,
        User1 = 0x1000,
        Timer = 0x2000,
        Stall = 0x4000,
        FeldStat = 0x8000,
        CrfsEvent = 0x10000,
        CrfsDone = 0x20000,
        SlugSrq = 0x40000,
        FlashDone = 0x80000,
        CrfsRfd = 0x200000,
        User2 = 0x400000,
        Timer2 = 0x800000,
        /// <summary>
        /// 0x80000000 exceeds int.MaxValue, so unchecked reinterprets it as the negative int whose
        /// only set bit is the sign bit.
        /// </summary>
        Error = unchecked((int)0x80000000)
    }
}
