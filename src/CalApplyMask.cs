using System;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// Bit mask that determines which corrections to apply on the next arm
    /// </summary>
    [Flags]
    public enum CalApplyMask : uint
    {
        None = 0x00000000,
        CalFilter = 0x00000001,
        DcOffset = 0x00000002,
        CalOut = 0x00000004,
        /// <summary>
        /// All sets all 32 bits, not only the three named corrections.
        /// </summary>
        All = 0xffffffff
    }
}
