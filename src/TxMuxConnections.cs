/*
 * Flags naming routes between blocks of the transmit data path, combined with bitwise OR into one
 * int. Each named route is a single bit.
 */
using System;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    [Flags]
    public enum TxMuxConnections : int
    {
        None = 0,
        FromProc2_ToCtrl = 0x00000001,
        FromProc1_ToDram = 0x00000002,
        FromArb_ToFeldA = 0x00000004,
        FromFeldA_ToDac = 0x00000008,
        /// <summary>
        /// Bit 0x10 is not assigned, so the values jump from 0x08 to 0x20.
        /// </summary>
        FromNoise_ToDsp = 0x00000020,
        FromDsp_ToFade = 0x00000040,
        FromFade_ToFeldC = 0x00000080,
        FromDram_ToProc = 0x00000100,
        FromFeldA_ToProc = 0x00000200,
        FromFeldB_ToProc = 0x00000400,
        FromArb_ToProc = 0x00000800,
        FromProc1_ToFeldA = 0x00001000,
        FromProc1_ToFeldB = 0x00002000,
        FromProc1_ToFade = 0x00004000,
        FromDsp_ToProc = 0x00008000,
        FromProc2_ToFlash = 0x00010000,
        FromFlash_ToProc = 0x00020000,
        FromSpd_ToProc = 0x00040000,
        FromProc1_ToDacAdd = 0x00080000,
        FromProc1_ToAdcSelf = 0x00100000,
        FromFlash_ToDacAdd = 0x00200000,
        FromDac_ToProc = 0x00400000,
        FromAdcSelf_ToProc = 0x00800000
    }
}
