/*
 * Calibration option flags. Each member from OutputStep to NoImpulseWindow is its own bit, from
 * 0x01 to 0x2000, so options combine with bitwise OR, and None means no options.
 */
using System;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    [Flags]
    public enum CalOptions : int
    {
        None = 0,
        OutputStep = 0x01,
        OutputImpulse = 0x02,
        OutputFreqResp = 0x04,
        OutputFilterResp = 0x08,
        Slow = 0x10,
        NoVerify = 0x20,
        UseCalFilter = 0x40,
        OutputCleanImpulse = 0x80,
        UpShift = 0x100,
        DownShift = 0x200,
        NoAdjust = 0x400,
        NoSkinAdjust = 0x800,
        NoXtalkCancel = 0x1000,
        NoImpulseWindow = 0x2000
    }
}
