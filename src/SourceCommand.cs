/*
 * Command flags for the source. Low bits and top bits are used, and they combine with OR.
 */
using System;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    [Flags]
    public enum SourceCommand : int
    {
        SyncAssert = 1,
        ForceIdle = 2,
        CtrlMark = 0x40000000,
        /// <summary>
        /// 0x80000000 does not fit a signed int, so unchecked stores it as the sign bit.
        /// </summary>
        Resume = unchecked((int)0x80000000),
        User2 = 0x20000000
    }
}
