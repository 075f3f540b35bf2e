/*
 * Flags naming routes between blocks of the receiver data path. They are held in a ulong so that
 * several routes can be combined with bitwise OR into one value. The members from
 * FromEMIout_ToMeas0 onward use bits above bit 31, which is why the underlying type is 64-bit.
 */
using System;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>	
    /// </summary>
    [Flags]
    public enum MuxConnections : ulong
    {
        None = 0,
        FromAdc_ToFeldA = 0x00000001,
        FromFeldA_ToMeas0 = 0x00000002,
        FromMeas0_ToCap0 = 0x00000004,
        FromCap0_ToProc1 = 0x00000008,
        FromAdc_ToFeldB = 0x00000010,
        FromProc_ToFeldA = 0x00000020,
        FromFeldB_ToMeas1 = 0x00000040,
        FromMeas1_ToCap1 = 0x00000080,
        FromCap1_ToProc2 = 0x00000100,
        FromProc_ToDsp = 0x00000200,
        FromCap0_ToDsp = 0x00000400,
        FromDsp_ToFarb = 0x00000800,
        FromDsp_ToProc2 = 0x00001000,
        FromFeldAMagSq_ToMeas0 = 0x00002000,
        FromFeldBMagSq_ToMeas1 = 0x00004000,
        FromFeldA_ToProc1 = 0x00008000,
        FromMeas0_ToProc2 = 0x00010000,
        FromProc_ToCap0 = 0x00020000,
        FromMeas0_ToFastCap = 0x00040000,
        FromFastCap_ToProc1 = 0x00080000,
        FromAdc_ToProc1 = 0x00100000,
        FromFeldB_ToProc2 = 0x00200000,
        FromAdc_ToMeas0 = 0x00400000,
        FromProc_ToProc1 = 0x00800000,
        FromMeas0Ovld_ToCap0 = 0x01000000,
        FromMeas1Ovld_ToCap1 = 0x02000000,
        FromMeas0Ovld_ToFastCap = 0x04000000,
        FromFFT_ToFastIO = 0x08000000,
        FromProc_ToCtrl = 0x10000000,
        FromCap0Cap1_ToHardbop_ToProc1Proc2 = 0x20000000,
        FromFeldA_ToExt0 = 0x40000000,
        FromFeldB_ToExt1 = 0x80000000,
        /// <summary>
        /// This is the first value past 32 bits. From here on the values need the ulong base type,
        /// and casting a combined value to uint or int would drop them.
        /// </summary>
        FromEMIout_ToMeas0 = 0x100000000,
        FromEMIout_ToMeas1 = 0x200000000,
        FromFeldA_ToEMIin = 0x400000000,
        FromFeldB_ToEMIin = 0x800000000,
        FromSgCapTag_ToProc2 = 0x100000000,
        FromMeas0_ToCap0_Histo = 0x1000000000,
        FromMeas0_ToFastCap_Histo = 0x2000000000,
        FromMeas1_ToCap1_Histo = 0x4000000000
    }
}
