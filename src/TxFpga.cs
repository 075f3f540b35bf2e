/*
 * Models the register map and memory windows of a transmit FPGA over one IPort and base target.
 * Each nested class names the bit fields of one register or register group. TxFpga builds one
 * instance of each at a fixed offset from that target, and callers change fields and then push
 * them with Apply or pull them with UpdateFromHardware. The field, sequence, symbol map and block
 * RAM tables live in int arrays held here, and SetArb, WriteBlockRam and MoveBlockRam send them in
 * bulk. DRAM transfers turn DramEn and mux paths on around the transfer and put them back
 * afterwards. Start-up runs the static Initialize write sequence, then ConfigureDram derives DRAM
 * timing and size from the module's SPD bytes.
 */
#define PERFORMANCE
using System;
using System.Threading;
using Agilent.PhysicsServices;

namespace Agilent.CommonBaseband.HWControl {
    /// <summary>
    /// Holds one object per register or register group, all built in the constructor from mTarget
    /// plus a fixed offset. Properties hand those objects out so callers edit fields and then call
    /// Apply. It also keeps the int tables that SetArb writes to the table windows, and the DRAM
    /// and block RAM transfer helpers.
    /// </summary>
    public class TxFpga {

        /// <summary>
        /// Values 0 to 4 for the three-bit DataSource field of Field (bits 17-19). The getter there
        /// casts any three-bit value, so 5, 6 or 7 read back as unnamed enum values.
        /// </summary>
        public enum DataSource {
            BlockRam = 0, 
            Dram,
            GaussianNoise,
            UniformNoise,
            Control,
        }
        /// <summary>
        /// Operation codes that FlashRegisterSet.BeginOperation writes whole into the flash control
        /// register. NoOp is 0 and the rest count up by one to Write at 7.
        /// </summary>
        public enum FlashOpCode {
            NoOp = 0,
            Read,
            BufferedWrite,
            SectorErase,
            ChipErase, 
            Reset, 
            ReadID,
            Write
        }

        /// <summary>
        /// Command word register at offset 0x000. ConfigureDram writes 0x20 to it, which is the
        /// DramSpdRead bit, to start reading the SPD bytes.
        /// </summary>
        public class CommandRegister : Register {
             /// <summary>
             /// Flag values for the named bits; bits 6 to 28 have no name. Resume is bit 31, and
             /// 0x80000000 is above int range, so it needs unchecked and is negative as an int.
             /// </summary>
             [Flags]
            public enum Bits {
                SyncAssert      = 0x00000001,
                ForceIdle       = 0x00000002,
                Reseed          = 0x00000004,
                DacDcmDir       = 0x00000008,
                DacDcmBump      = 0x00000010,
                DramSpdRead     = 0x00000020,
                User2           = 0x20000000,
                CtrlMark        = 0x40000000,
                Resume          = unchecked((int)0x80000000),
            }
            internal CommandRegister(IPort ioPort, uint target) : base(ioPort, target) {}
        }

        /// <summary>
        /// Control register at 0x004. The static Initialize writes it as raw words whose bits
        /// follow this layout. For example 0xFC002 is ForceIdle plus the six reset bits 14 to 19.
        /// </summary>
        public class ControlRegister : Register {
            /// <summary>
            /// One flag per single-bit field, each equal to 1 shifted by the matching shift
            /// constant below. SyncMode, a two-bit field at bits 8-9, has no flag here.
            /// </summary>
            [Flags]
            public enum Bits {
                SyncAssert      = 0x00000001,
                ForceIdle       = 0x00000002,
                SrcEn           = 0x00000004,
                DramEn          = 0x00000008,
                MrkFlowEn       = 0x00000010,
                SyncEn          = 0x00000020,
                ToDspEn         = 0x00000400,
                FromDspEn       = 0x00000800,
                DacFifoRst      = 0x00004000,
                DacRst          = 0x00008000,
                DacDcmRst       = 0x00010000,
                FeldsparReset   = 0x00020000,
                FeldsparPllReset= 0x00040000,
                FeldsparDcmReset= 0x00080000,
                IlbRst          = 0x00100000,
                FlashRst        = 0x00200000,
            }
            /// <summary>
            /// Each pair gives a field's lowest bit position and its width mask, aligned to bit 0.
            /// Mask 1 is a one-bit flag and mask 3 a two-bit field.
            /// </summary>
            const int SyncAssertShift = 0;  const int SyncAssertMask = 1;
            const int ForceIdleShift  = 1;  const int ForceIdleMask  = 1;
            const int SrcEnShift      = 2;  const int SrcEnMask      = 1;
            const int DramEnShift     = 3;  const int DramEnMask     = 1;
            const int MrkFlowEnShift  = 4;  const int MrkFlowEnMask  = 1;
            const int SyncEnShift     = 5;  const int SyncEnMask     = 1;
            /// <summary>
            /// SyncMode holds two bits, values 0 to 3, in bits 8 and 9. Bits 6, 7, 12 and 13 are
            /// not named in this layout.
            /// </summary>
            const int SyncModeShift   = 8;  const int SyncModeMask   = 3;
            const int ToDspEnShift    = 10; const int ToDspEnMask    = 1;
            const int FromDspEnShift  = 11; const int FromDspEnMask  = 1;
            const int DacFifoRstShift = 14; const int DacFifoRstMask = 1;
            const int DacRstShift     = 15; const int DacRstMask     = 1;
            const int DacDcmRstShift  = 16; const int DacDcmRstMask  = 1;
            const int FeldsparResetShift    = 17; const int FeldsparResetMask    = 1;
            const int FeldsparPllResetShift = 18; const int FeldsparPllResetMask = 1;
            const int FeldsparDcmResetShift = 19; const int FeldsparDcmResetMask = 1;
            const int IlbRstShift           = 20; const int IlbRstMask           = 1;
            const int FlashRstShift         = 21; const int FlashRstMask         = 1;

            internal ControlRegister(IPort ioPort, uint target) : base(ioPort, target) {}
            /// <summary>
            /// Each property passes only its own shift and mask to the base GetField/SetField. For
            /// example SrcEn uses shift 2 and mask 1, which is 0x4 in the register word.
            /// </summary>
            public int SyncAssert   {get{return GetField(SyncAssertShift, SyncAssertMask);} set{SetField(value, SyncAssertShift, SyncAssertMask);}}
            public int ForceIdle    {get{return GetField(ForceIdleShift , ForceIdleMask );} set{SetField(value, ForceIdleShift , ForceIdleMask );}}
            public int SrcEn        {get{return GetField(SrcEnShift     , SrcEnMask     );} set{SetField(value, SrcEnShift     , SrcEnMask     );}}
            public int DramEn       {get{return GetField(DramEnShift    , DramEnMask    );} set{SetField(value, DramEnShift    , DramEnMask    );}}
            public int MrkFlowEn    {get{return GetField(MrkFlowEnShift , MrkFlowEnMask );} set{SetField(value, MrkFlowEnShift , MrkFlowEnMask );}}
            public int SyncEn       {get{return GetField(SyncEnShift    , SyncEnMask    );} set{SetField(value, SyncEnShift    , SyncEnMask    );}}
            public int SyncMode     {get{return GetField(SyncModeShift  , SyncModeMask  );} set{SetField(value, SyncModeShift  , SyncModeMask  );}}
            public int ToDspEn      {get{return GetField(ToDspEnShift   , ToDspEnMask   );} set{SetField(value, ToDspEnShift   , ToDspEnMask   );}}
            public int FromDspEn    {get{return GetField(FromDspEnShift , FromDspEnMask );} set{SetField(value, FromDspEnShift , FromDspEnMask );}}
            public int DacFifoRst   {get{return GetField(DacFifoRstShift, DacFifoRstMask);} set{SetField(value, DacFifoRstShift, DacFifoRstMask);}}
            public int DacRst       {get{return GetField(DacRstShift    , DacRstMask    );} set{SetField(value, DacRstShift    , DacRstMask    );}}
            public int DacDcmRst    {get{return GetField(DacDcmRstShift , DacDcmRstMask );} set{SetField(value, DacDcmRstShift , DacDcmRstMask );}}
            public int FeldsparReset   
                                    {get{return GetField(FeldsparResetShift,    FeldsparResetMask   );}   set{SetField(value, FeldsparResetShift,    FeldsparResetMask   );}}
            public int FeldsparPllReset
                                    {get{return GetField(FeldsparPllResetShift, FeldsparPllResetMask);}   set{SetField(value, FeldsparPllResetShift, FeldsparPllResetMask);}}
            public int FeldsparDcmReset
                                    {get{return GetField(FeldsparDcmResetShift, FeldsparDcmResetMask);}   set{SetField(value, FeldsparDcmResetShift, FeldsparDcmResetMask);}}
            public int IlbRst
                                    {get{return GetField(IlbRstShift, IlbRstMask);}   set{SetField(value, IlbRstShift, IlbRstMask);}}
            public int FlashRst     {get{return GetField(FlashRstShift, FlashRstMask);} set{SetField(value, FlashRstShift, FlashRstMask);}}
        }

        /// <summary>
        /// One-bit view of a single register in a RegisterSet, picked by index. Each
        /// source-to-destination path gets one bit; bit 4 has no path.
        /// </summary>
        public class MuxRegister :  RegisterSetField {
            internal const int FromProc2_ToCtrl_Shift = 0;
            internal const int FromProc1_ToDram_Shift = 1;
            internal const int FromArb_ToFeldA_Shift = 2;
            internal const int FromFeldA_ToDac_Shift = 3;
            internal const int FromNoise_ToDsp_Shift = 5;
            internal const int FromDsp_ToFade_Shift = 6;
            internal const int FromFade_ToFeldC_Shift = 7;
            internal const int FromDram_ToProc_Shift = 8;
            internal const int FromFeldA_ToProc_Shift = 9;
            internal const int FromFeldB_ToProc_Shift = 10;
            internal const int FromArb_ToProc_Shift = 11;
            internal const int FromProc1_ToFeldA_Shift = 12;
            internal const int FromProc1_ToFeldB_Shift = 13;
            internal const int FromProc1_ToFade_Shift = 14;
            internal const int FromDsp_ToProc_Shift = 15;
            internal const int FromProc2_ToFlash_Shift = 16;
            internal const int FromFlash_ToProc_Shift = 17;
            /// <summary>
            /// The same one-bit mask is used for every path, so each property holds 0 or 1.
            /// </summary>
            private const int Mask = 0x00000001;

            public MuxRegister(RegisterSet muxRegSet, int index) : base(muxRegSet, index) {}
            /// <summary>
            /// FromProc2_ToCtrl is bit 0 and FromFlash_ToProc is bit 17; the properties follow the
            /// shift table in order.
            /// </summary>
            public int FromProc2_ToCtrl {get{return GetField(FromProc2_ToCtrl_Shift, Mask);}  set{SetField(value, FromProc2_ToCtrl_Shift, Mask);}}
            public int FromProc1_ToDram {get{return GetField(FromProc1_ToDram_Shift, Mask);}  set{SetField(value, FromProc1_ToDram_Shift, Mask);}}
            public int FromArb_ToFeldA {get{return GetField(FromArb_ToFeldA_Shift, Mask);}   set{SetField(value, FromArb_ToFeldA_Shift, Mask);}}
            public int FromFeldA_ToDac {get{return GetField(FromFeldA_ToDac_Shift, Mask);}   set{SetField(value, FromFeldA_ToDac_Shift, Mask);}}
            public int FromNoise_ToDsp {get{return GetField(FromNoise_ToDsp_Shift, Mask);}   set{SetField(value, FromNoise_ToDsp_Shift, Mask);}}
            public int FromDsp_ToFade {get{return GetField(FromDsp_ToFade_Shift, Mask);}     set{SetField(value, FromDsp_ToFade_Shift, Mask);}}
            public int FromFade_ToFeldC {get{return GetField(FromFade_ToFeldC_Shift, Mask);} set{SetField(value, FromFade_ToFeldC_Shift, Mask);}}
            public int FromDram_ToProc {get{return GetField(FromDram_ToProc_Shift, Mask);}   set{SetField(value, FromDram_ToProc_Shift, Mask);}}
            public int FromFeldA_ToProc {get{return GetField(FromFeldA_ToProc_Shift, Mask);} set{SetField(value, FromFeldA_ToProc_Shift, Mask);}}
            public int FromFeldB_ToProc {get{return GetField(FromFeldB_ToProc_Shift, Mask);} set{SetField(value, FromFeldB_ToProc_Shift, Mask);}}
            public int FromArb_ToProc {get{return GetField(FromArb_ToProc_Shift, Mask);}     set{SetField(value, FromArb_ToProc_Shift, Mask);}}
            public int FromProc1_ToFeldA {get{return GetField(FromProc1_ToFeldA_Shift, Mask);} set{SetField(value, FromProc1_ToFeldA_Shift, Mask);}}
            public int FromProc1_ToFeldB {get{return GetField(FromProc1_ToFeldB_Shift, Mask);} set{SetField(value, FromProc1_ToFeldB_Shift, Mask);}}
            public int FromProc1_ToFade {get{return GetField(FromProc1_ToFade_Shift, Mask);} set{SetField(value, FromProc1_ToFade_Shift, Mask);}}
            public int FromDsp_ToProc {get{return GetField(FromDsp_ToProc_Shift, Mask);}     set{SetField(value, FromDsp_ToProc_Shift, Mask);}}
            public int FromProc2_ToFlash {get{return GetField(FromProc2_ToFlash_Shift, Mask);} set{SetField(value, FromProc2_ToFlash_Shift, Mask);}}
            public int FromFlash_ToProc {get{return GetField(FromFlash_ToProc_Shift, Mask);} set{SetField(value, FromFlash_ToProc_Shift, Mask);}}
        }

        /// <summary>
        /// Three consecutive registers starting at 0x008: Enable, Pause and Flow. Each is read and
        /// written whole as a TxMuxConnections value. MoveDram and ConfigureDram change Enable and
        /// Pause and then apply only this set, leaving the other registers alone.
        /// </summary>
        public class MuxRegisters : RegisterSet {
            const int enableOffset = 0;
            const int pauseOffset = 1;
            const int flowOffset = 2;
            const int muxRegistersSize = 3;

            public MuxRegisters(IPort ioPort, uint target) : base(ioPort, target, muxRegistersSize) {
            }
            /// <summary>
            /// Enable, Pause and Flow are offsets 0, 1 and 2 of the set. The setters cast the flags
            /// to int for SetRegister and the getters cast the stored int back.
            /// </summary>
            public TxMuxConnections Enable    { get { return (TxMuxConnections)GetRegister(enableOffset); } set { SetRegister((int)value, enableOffset); } }
            public TxMuxConnections Pause     { get { return (TxMuxConnections)GetRegister(pauseOffset); } set { SetRegister((int)value, pauseOffset); } }
            public TxMuxConnections Flow      { get { return (TxMuxConnections)GetRegister(flowOffset); } set { SetRegister((int)value, flowOffset); } }
        }

         /// <summary>
         /// One event bit layout shared by four registers: InterruptMask at 0x014, EventClear at
         /// 0x018, Resume at 0x01C and Event at 0x414. Only the address differs between them.
         /// </summary>
         public class EventRegister : Register { 
            [Flags]
            public enum Bits {
                Dma0Done            = 0x00000001,
                Dma1Done            = 0x00000002,
                Dma2Done            = 0x00000004,
                Dma3Done            = 0x00000008,
                Trig                = 0x00000010,
                Run                 = 0x00000020,
                Idle                = 0x00000040,
                Sync                = 0x00000080,
                Stop                = 0x00000100,
                Pause               = 0x00000200,
                Arm                 = 0x00000400,
                User0               = 0x00000800,
                User1               = 0x00001000,
                Timer               = 0x00002000,
                Stall               = 0x00004000,
                FeldStat            = 0x00008000,
                CrfsEvent           = 0x00010000,
                CrfsDone            = 0x00020000,
                SlugSrq             = 0x00040000,
                FlashDone           = 0x00080000,
                AecStall            = 0x00100000,
                CrfsRfd             = 0x00200000,
                User2               = 0x00400000,
                Timer2              = 0x00800000,
                /// <summary>
                /// Error is bit 31 and needs unchecked for the same reason as Resume in
                /// CommandRegister.
                /// </summary>
                Error               = unchecked((int)0x80000000),

                /// <summary>
                /// This second group reuses bit positions from the first. DacOvld has the same
                /// value as Timer2 (bit 23), and DspDrop the same as Error (bit 31). So combined
                /// flag tests cannot tell those pairs apart.
                /// </summary>
                DacOvld             = 0x00800000,
                DacDrop             = 0x01000000,
                MrkErr              = 0x02000000,
                FeldInPll           = 0x04000000,
                FeldDcm             = 0x08000000,
                FeldPll             = 0x10000000,
                FadeOvld            = 0x20000000,
                FadeDrop            = 0x40000000,
                DspDrop             = unchecked((int)0x80000000),
            }

            /// <summary>
            /// Shift n goes with flag 1 &lt;&lt; n in the enum above; every mask is 1.
            /// </summary>
            const int Dma0DoneShift             = 0;    const int Dma0DoneMask = 1;
            const int Dma1DoneShift             = 1;    const int Dma1DoneMask = 1;
            const int Dma2DoneShift             = 2;    const int Dma2DoneMask = 1;
            const int Dma3DoneShift             = 3;    const int Dma3DoneMask = 1;
            const int TrigShift                 = 4;    const int TrigMask = 1;
            const int RunShift                  = 5;    const int RunMask = 1;
            const int IdleShift                 = 6;    const int IdleMask = 1;
            const int SyncShift                 = 7;    const int SyncMask = 1;
            const int StopShift                 = 8;    const int StopMask = 1;
            const int PauseShift                = 9;    const int PauseMask = 1;
            const int ArmShift                  = 10;   const int ArmMask = 1;
            const int User0Shift                = 11;   const int User0Mask = 1;
            const int User1Shift                = 12;   const int User1Mask = 1;
            const int TimerShift                = 13;   const int TimerMask = 1;
            const int StallShift                = 14;   const int StallMask = 1;
            const int FeldStatShift             = 15;   const int FeldStatMask = 1;
            const int CrfsEventShift            = 16;   const int CrfsEventMask = 1;
            const int CrfsDoneShift             = 17;   const int CrfsDoneMask = 1;
            const int SlugSrqShift              = 18;   const int SlugSrqMask = 1;
            const int FlashDoneShift            = 19;   const int FlashDoneMask = 1;
            const int AecStallShift             = 20;   const int AecStallMask =1;
            const int CrfsRfdShift              = 21;   const int CrfsRfdMask = 1;
            const int User2Shift                = 22;   const int User2Mask =1;
            const int Timer2Shift               = 23;   const int Timer2Mask = 1;
            const int ErrorShift                = 31;   const int ErrorMask = 1;

            /// <summary>
            /// These shifts overlap the first group. DacOvldShift equals Timer2Shift (23) and
            /// DspDropShift equals ErrorShift (31), so the properties of each pair read and write
            /// one and the same bit.
            /// </summary>
            const int DacOvldShift              = 23;   const int DacOvldMask = 1;
            const int DacDropShift              = 24;   const int DacDropMask = 1;
            const int MrkErrShift               = 25;   const int MrkErrMask = 1;
            const int FeldInPllShift            = 26;   const int FeldInPllMask = 1;
            const int FeldDcmShift              = 27;   const int FeldDcmMask = 1;
            const int FeldPllShift              = 28;   const int FeldPllMask = 1;
            const int FadeOvldShift             = 29;   const int FadeOvldMask = 1;
            const int FadeDropShift             = 30;   const int FadeDropMask = 1;
            const int DspDropShift              = 31;   const int DspDropMask = 1;

            internal EventRegister(IPort ioPort, uint target) : base(ioPort, target) {}
            /// <summary>
            /// Every property here is a one-bit read or write through the base GetField/SetField,
            /// named after its flag.
            /// </summary>
            public int Dma0Done                 {get{return GetField(Dma0DoneShift, Dma0DoneMask);}   set{SetField(value, Dma0DoneShift, Dma0DoneMask);}}
            public int Dma1Done                 {get{return GetField(Dma1DoneShift, Dma1DoneMask);}   set{SetField(value, Dma1DoneShift, Dma1DoneMask);}}
            public int Dma2Done                 {get{return GetField(Dma2DoneShift, Dma2DoneMask);}   set{SetField(value, Dma2DoneShift, Dma2DoneMask);}}
            public int Dma3Done                 {get{return GetField(Dma3DoneShift, Dma3DoneMask);}   set{SetField(value, Dma3DoneShift, Dma3DoneMask);}}
            public int Trig                     {get{return GetField(TrigShift, TrigMask);}   set{SetField(value, TrigShift, TrigMask);}}
            public int Run                      {get{return GetField(RunShift, RunMask);}   set{SetField(value, RunShift, RunMask);}}
            public int Idle                     {get{return GetField(IdleShift, IdleMask);}   set{SetField(value, IdleShift, IdleMask);}}
            public int Sync                     {get{return GetField(SyncShift, SyncMask);}   set{SetField(value, SyncShift, SyncMask);}}
            public int Stop                     {get{return GetField(StopShift, StopMask);}   set{SetField(value, StopShift, StopMask);}}
            public int Pause                    {get{return GetField(PauseShift, PauseMask);}   set{SetField(value, PauseShift, PauseMask);}}
            public int Arm                      {get{return GetField(ArmShift, ArmMask);}   set{SetField(value, ArmShift, ArmMask);}}
            public int User0                    {get{return GetField(User0Shift, User0Mask);}   set{SetField(value, User0Shift, User0Mask);}}
            public int User1                    {get{return GetField(User1Shift, User1Mask);}   set{SetField(value, User1Shift, User1Mask);}}
            public int Timer                    {get{return GetField(TimerShift, TimerMask);}   set{SetField(value, TimerShift, TimerMask);}}
            public int Stall                    {get{return GetField(StallShift, StallMask);}   set{SetField(value, StallShift, StallMask);}}
            public int FeldStat                 {get{return GetField(FeldStatShift, FeldStatMask);}   set{SetField(value, FeldStatShift, FeldStatMask);}}
            public int CrfsEvent                {get{return GetField(CrfsEventShift, CrfsEventMask);}   set{SetField(value, CrfsEventShift, CrfsEventMask);}}
            public int CrfsDone                 {get{return GetField(CrfsDoneShift, CrfsDoneMask);}   set{SetField(value, CrfsDoneShift, CrfsDoneMask);}}
            public int SlugSrq                  {get{return GetField(SlugSrqShift, SlugSrqMask);}   set{SetField(value, SlugSrqShift, SlugSrqMask);}}
            public int FlashDone                {get{return GetField(FlashDoneShift, FlashDoneMask);}   set{SetField(value, FlashDoneShift, FlashDoneMask);}}
            public int AecStall                 {get{return GetField(AecStallShift, AecStallMask);}   set{SetField(value, AecStallShift, AecStallMask);}}
            public int CrfsRfd                  {get{return GetField(CrfsRfdShift, CrfsRfdMask);}   set{SetField(value, CrfsRfdShift, CrfsRfdMask);}}
            public int User2                    {get{return GetField(User2Shift, User2Mask);}   set{SetField(value, User2Shift, User2Mask);}}
            public int Timer2                   {get{return GetField(Timer2Shift, Timer2Mask);}   set{SetField(value, Timer2Shift, Timer2Mask);}}
            public int Error                    {get{return GetField(ErrorShift, ErrorMask); }   set{SetField(value, ErrorShift, ErrorMask);}}

            /// <summary>
            /// Second-group properties. Because of the shared positions, setting DacOvld changes
            /// what Timer2 returns, and setting DspDrop changes what Error returns.
            /// </summary>
            public int DacOvld                  {get{return GetField(DacOvldShift, DacOvldMask);}   set{SetField(value, DacOvldShift, DacOvldMask);}}
            public int DacDrop                  {get{return GetField(DacDropShift, DacDropMask);}   set{SetField(value, DacDropShift, DacDropMask);}}
            public int MrkErr                   {get{return GetField(MrkErrShift, MrkErrMask);}   set{SetField(value, MrkErrShift, MrkErrMask);}}
            public int FeldInPll                {get{return GetField(FeldInPllShift, FeldInPllMask);}   set{SetField(value, FeldInPllShift, FeldInPllMask);}}
            public int FeldDcm                  {get{return GetField(FeldDcmShift, FeldDcmMask);}   set{SetField(value, FeldDcmShift, FeldDcmMask);}}
            public int FeldPll                  {get{return GetField(FeldPllShift, FeldPllMask);}   set{SetField(value, FeldPllShift, FeldPllMask);}}
            public int FadeOvld                 {get{return GetField(FadeOvldShift, FadeOvldMask);}   set{SetField(value, FadeOvldShift, FadeOvldMask);}}
            public int FadeDrop                 {get{return GetField(FadeDropShift, FadeDropMask);}   set{SetField(value, FadeDropShift, FadeDropMask);}}
            public int DspDrop                  {get{return GetField(DspDropShift, DspDropMask);}   set{SetField(value, DspDropShift, DspDropMask);}}
        }

        /// <summary>
        /// Error bit layout used by both ErrorMask at 0x058 and Error at 0x418; bits 0 to 12 are
        /// named. Names such as DacOvld sit at bit 1 here but at bit 23 in EventRegister, so values
        /// from one layout do not fit the other.
        /// </summary>
        public class ErrorRegister : Register {
            [Flags]
            public enum Bits {
                IlbErr          = 0x00000001,
                DacOvld         = 0x00000002,
                DacDrop         = 0x00000004,
                MrkErr          = 0x00000008,
                FeldInPll       = 0x00000010,
                FeldDcm         = 0x00000020,
                FeldPll         = 0x00000040,
                FadeOvld        = 0x00000080,
                FadeDrop        = 0x00000100,
                DspDrop         = 0x00000200,
                SlugErr         = 0x00000400,
                FlashErr        = 0x00000800,
                DacDcm          = 0x00001000,
            }

            /// <summary>
            /// Shift n matches flag 1 &lt;&lt; n above, from IlbErr at 0 to DacDcm at 12, each one
            /// bit wide.
            /// </summary>
            const int IlbErrShift           = 0;    const int IlbErrMask = 1;
            const int DacOvldShift          = 1;    const int DacOvldMask = 1;
            const int DacDropShift          = 2;    const int DacDropMask = 1;
            const int MrkErrShift           = 3;    const int MrkErrMask = 1;
            const int FeldInPllShift        = 4;    const int FeldInPllMask = 1;
            const int FeldDcmShift          = 5;    const int FeldDcmMask = 1;
            const int FeldPllShift          = 6;    const int FeldPllMask = 1;
            const int FadeOvldShift         = 7;    const int FadeOvldMask = 1;
            const int FadeDropShift         = 8;    const int FadeDropMask = 1;
            const int DspDropShift          = 9;    const int DspDropMask = 1;
            const int SlugErrShift          = 10;    const int SlugErrMask = 1;
            const int FlashErrShift         = 11;    const int FlashErrMask = 1;
            const int DacDcmShift           = 12;    const int DacDcmMask = 1;

            internal ErrorRegister(IPort ioPort, uint target) : base(ioPort, target) {}
            /// <summary>
            /// One-bit accessors; Initialize writes -1, every bit set, straight to the Error
            /// address rather than through these.
            /// </summary>
            public int IlbErr               {get{return GetField(IlbErrShift, IlbErrMask);}   set{SetField(value, IlbErrShift, IlbErrMask);}}
            public int DacOvld              {get{return GetField(DacOvldShift, DacOvldMask);}   set{SetField(value, DacOvldShift, DacOvldMask);}}
            public int DacDrop              {get{return GetField(DacDropShift, DacDropMask);}   set{SetField(value, DacDropShift, DacDropMask);}}
            public int MrkErr               {get{return GetField(MrkErrShift, MrkErrMask);}   set{SetField(value, MrkErrShift, MrkErrMask);}}
            public int FeldInPll            {get{return GetField(FeldInPllShift, FeldInPllMask);}   set{SetField(value, FeldInPllShift, FeldInPllMask);}}
            public int FeldDcm              {get{return GetField(FeldDcmShift, FeldDcmMask);}   set{SetField(value, FeldDcmShift, FeldDcmMask);}}
            public int FeldPll              {get{return GetField(FeldPllShift, FeldPllMask);}   set{SetField(value, FeldPllShift, FeldPllMask);}}
            public int FadeOvld             {get{return GetField(FadeOvldShift, FadeOvldMask);}   set{SetField(value, FadeOvldShift, FadeOvldMask);}}
            public int FadeDrop             {get{return GetField(FadeDropShift, FadeDropMask);}   set{SetField(value, FadeDropShift, FadeDropMask);}}
            public int DspDrop              {get{return GetField(DspDropShift, DspDropMask);}   set{SetField(value, DspDropShift, DspDropMask);}}
            public int SlugErr              {get{return GetField(SlugErrShift, SlugErrMask);}   set{SetField(value, SlugErrShift, SlugErrMask);}}   
            public int FlashErr             {get{return GetField(FlashErrShift, FlashErrMask);}   set{SetField(value, FlashErrShift, FlashErrMask);}}    
            public int DacDcm               {get{return GetField(DacDcmShift, DacDcmMask);}   set{SetField(value, DacDcmShift, DacDcmMask);}}    
    
        }

        /// <summary>
        /// Status layout at 0x400. Bits 4 to 10 (Trig to Arm) sit where EventRegister puts them.
        /// From bit 11 on the two layouts differ: CrfsRfd is bit 11 here and bit 21 there, and
        /// CrfsDone is bit 12 here and bit 17 there.
        /// </summary>
        public class StatusRegister : Register {

            [Flags]
             public enum Bits {
                Trig                = 0x00000010,
                Run                 = 0x00000020,
                Idle                = 0x00000040,
                Sync                = 0x00000080,
                Stop                = 0x00000100,
                Pause               = 0x00000200,
                Arm                 = 0x00000400,
                CrfsRfd             = 0x00000800,
                CrfsDone            = 0x00001000,
                Timer               = 0x00002000,
                Stall               = 0x00004000,
                FeldStat            = 0x00008000,
                FlashBusy           = 0x00010000,
                CrfsStat            = 0x00020000,
            }

            /// <summary>
            /// Bits 0 to 3 are not named in this layout; the first field is Trig at bit 4.
            /// </summary>
            const int TrigShift             = 4;    const int TrigMask = 1;
            const int RunShift              = 5;    const int RunMask = 1;
            const int IdleShift             = 6;    const int IdleMask = 1;
            const int SyncShift             = 7;    const int SyncMask = 1;
            const int StopShift             = 8;    const int StopMask = 1;
            const int PauseShift            = 9;    const int PauseMask = 1;
            const int ArmShift              = 10;    const int ArmMask = 1;
            const int CrfsRfdShift          = 11;    const int CrfsRfdMask = 1;
            const int CrfsDoneShift         = 12;    const int CrfsDoneMask = 1;
            const int TimerShift            = 13;    const int TimerMask = 1;
            const int StallShift            = 14;    const int StallMask = 1;
            const int FeldStatShift         = 15;    const int FeldStatMask = 1;
            const int FlashBusyShift        = 16;    const int FlashBusyMask = 1;
            const int CrfsStatShift         = 17;    const int CrfsStatMask = 1;

            internal StatusRegister(IPort ioPort, uint target) : base(ioPort, target) {}
            /// <summary>
            /// UpdateFromHardware reads this register back; Apply does not push it.
            /// </summary>
            public int Trig                 {get{return GetField(TrigShift, TrigMask);}     set{SetField(value, TrigShift, TrigMask);}}
            public int Run                  {get{return GetField(RunShift, RunMask);}       set{SetField(value, RunShift, RunMask);}}
            public int Idle                 {get{return GetField(IdleShift, IdleMask);}     set{SetField(value, IdleShift, IdleMask);}}
            public int Sync                 {get{return GetField(SyncShift, SyncMask);}     set{SetField(value, SyncShift, SyncMask);}}
            public int Stop                 {get{return GetField(StopShift, StopMask);}     set{SetField(value, StopShift, StopMask);}}
            public int Pause                {get{return GetField(PauseShift, PauseMask);}   set{SetField(value, PauseShift, PauseMask);}}
            public int Arm                  {get{return GetField(ArmShift, ArmMask);}       set{SetField(value, ArmShift, ArmMask);}}
            public int CrfsRfd              {get{return GetField(CrfsRfdShift, CrfsRfdMask);}      set{SetField(value, CrfsRfdShift, CrfsRfdMask);}}
            public int CrfsDone             {get{return GetField(CrfsDoneShift, CrfsDoneMask);}    set{SetField(value, CrfsDoneShift, CrfsDoneMask);}}
            public int Timer                {get{return GetField(TimerShift, TimerMask);}   set{SetField(value, TimerShift, TimerMask);}}
            public int Stall                {get{return GetField(StallShift, StallMask);}   set{SetField(value, StallShift, StallMask);}}
            public int FeldStat             {get{return GetField(FeldStatShift, FeldStatMask);}     set{SetField(value, FeldStatShift, FeldStatMask);}}
            public int FlashBusy            {get{return GetField(FlashBusyShift, FlashBusyMask);}   set{SetField(value, FlashBusyShift, FlashBusyMask);}}
            public int CrfsStat             {get{return GetField(CrfsStatShift, CrfsStatMask);}     set{SetField(value, CrfsStatShift, CrfsStatMask);}}

        }
        /// <summary>
        /// Sync control at 0x044. Initialize pulses two of its bits with raw writes: 0x0080 is
        /// RefAlignEn (bit 7) and 0x0400 is DacAlignSel (bit 10), each set, held for one wait, then
        /// cleared.
        /// </summary>
        public class SyncControlRegister : Register {

            /// <summary>
            /// AutoStart, Continuous and QueueFall are single bits 0, 1 and 2.
            /// </summary>
            const int AutoStartShift        = 0;    const int AutoStartMask = 1;
            const int ContinuousShift       = 1;    const int ContinuousMask = 1;
            const int QueueFallShift        = 2;    const int QueueFallMask = 1;

            /// <summary>
            /// TrigSource is three bits (0 to 7) at bits 3-5. ExtTrigSel below is two bits at
            /// 11-12, and the remaining fields are single bits up to DelayLoad at bit 15.
            /// </summary>
            const int TrigSourceShift       = 3;    const int TrigSourceMask = 7;
            const int TrigEnShift           = 6;    const int TrigEnMask = 1;
            const int RefAlignEnShift       = 7;    const int RefAlignEnMask = 1;
            const int RefAlignSelShift      = 8;    const int RefAlignSelMask = 1;
            const int RefAlignMrkShift      = 9;    const int RefAlignMrkMask = 1;
            const int DacAlignSelShift      = 10;   const int DacAlignSelMask = 1;
            const int ExtTrigSelShift       = 11;   const int ExtTrigSelMask = 3;
            const int TrigEdgeShift         = 13;   const int TrigEdgeMask = 1;
            const int QueueTrigShift        = 14;   const int QueueTrigMask = 1;
            const int DelayLoadShift        = 15;   const int DelayLoadMask = 1;

            internal SyncControlRegister(IPort ioPort, uint target) : base(ioPort, target) {}
            /// <summary>
            /// Each accessor masks to its own width, so TrigSource = 9 is reduced to 9 &amp; 7 = 1
            /// if the base SetField masks the value as its mask argument implies.
            /// </summary>
            public int AutoStart    { get{return GetField(AutoStartShift    , AutoStartMask    );} set{SetField(value, AutoStartShift    , AutoStartMask    );} }
            public int Continuous   { get{return GetField(ContinuousShift   , ContinuousMask   );} set{SetField(value, ContinuousShift   , ContinuousMask   );} }
            public int QueueFall    { get{return GetField(QueueFallShift    , QueueFallMask    );} set{SetField(value, QueueFallShift    , QueueFallMask    );} }
            public int TrigSource   { get{return GetField(TrigSourceShift   , TrigSourceMask   );} set{SetField(value, TrigSourceShift   , TrigSourceMask   );} }
            public int TrigEn       { get{return GetField(TrigEnShift       , TrigEnMask       );} set{SetField(value, TrigEnShift       , TrigEnMask       );} }
            public int RefAlignEn   { get{return GetField(RefAlignEnShift   , RefAlignEnMask   );} set{SetField(value, RefAlignEnShift   , RefAlignEnMask   );} }
            public int RefAlignSel  { get{return GetField(RefAlignSelShift  , RefAlignSelMask  );} set{SetField(value, RefAlignSelShift  , RefAlignSelMask  );} }
            public int RefAlignMrk  { get{return GetField(RefAlignMrkShift  , RefAlignMrkMask  );} set{SetField(value, RefAlignMrkShift  , RefAlignMrkMask  );} }
            public int DacAlignSel  { get{return GetField(DacAlignSelShift  , DacAlignSelMask  );} set{SetField(value, DacAlignSelShift  , DacAlignSelMask  );} }
            public int ExtTrigSel   { get{return GetField(ExtTrigSelShift   , ExtTrigSelMask   );} set{SetField(value, ExtTrigSelShift   , ExtTrigSelMask   );} }
            public int TrigEdge     { get{return GetField(TrigEdgeShift     , TrigEdgeMask     );} set{SetField(value, TrigEdgeShift     , TrigEdgeMask     );} }
            public int QueueTrig    { get{return GetField(QueueTrigShift    , QueueTrigMask    );} set{SetField(value, QueueTrigShift    , QueueTrigMask    );} }
            public int DelayLoad    { get{return GetField(DelayLoadShift    , DelayLoadMask    );} set{SetField(value, DelayLoadShift    , DelayLoadMask    );} }
        }

        /// <summary>
        /// A 16-bit mask sub-field of one register in a RegisterSet. It is placed at the shift
        /// given to the constructor (0 or 16 in this file) with width 0xFFFF, so the same class
        /// serves both halves of a register.
        /// </summary>
        public class MaskField : RegisterSetField {
            const int CtrlMarkShift     = 0;  const int CtrlMarkMask     = 1;   
            const int TrigMarkShift     = 1;  const int TrigMarkMask     = 1;   
            const int SrcEnMarkShift    = 2;  const int SrcEnMarkMask    = 1;   
            const int PeriodMarkShift   = 3;  const int PeriodMarkMask   = 1;   
            /// <summary>
            /// DataMark, FieldMark and SequenceMark are four bits each (mask 15), at 4-7, 8-11 and
            /// 12-15. The single bits 0 to 3 fill the rest of the 16.
            /// </summary>
            const int DataMarkShift     = 4;  const int DataMarkMask     = 15;  
            const int FieldMarkShift    = 8;  const int FieldMarkMask    = 15;  
            const int SequenceMarkShift = 12; const int SequenceMarkMask = 15;

            internal MaskField(RegisterSet regSet, int index, int shift) : base(regSet, index, shift, 0xFFFF) {
            }

            /// <summary>
            /// These inner shifts are the same for every MaskField; only the base shift given at
            /// construction says which half of the register is used.
            /// </summary>
            public int CtrlMark      {get {return GetField(CtrlMarkShift    , CtrlMarkMask    );} set {SetField(value,CtrlMarkShift    , CtrlMarkMask    );}}
            public int TrigMark      {get {return GetField(TrigMarkShift    , TrigMarkMask    );} set {SetField(value,TrigMarkShift    , TrigMarkMask    );}}
            public int SrcEnMark     {get {return GetField(SrcEnMarkShift   , SrcEnMarkMask   );} set {SetField(value,SrcEnMarkShift   , SrcEnMarkMask   );}}
            public int PeriodMark    {get {return GetField(PeriodMarkShift  , PeriodMarkMask  );} set {SetField(value,PeriodMarkShift  , PeriodMarkMask  );}}
            public int DataMark      {get {return GetField(DataMarkShift    , DataMarkMask    );} set {SetField(value,DataMarkShift    , DataMarkMask    );}}
            public int FieldMark     {get {return GetField(FieldMarkShift   , FieldMarkMask   );} set {SetField(value,FieldMarkShift   , FieldMarkMask   );}}
            public int SequenceMark  {get {return GetField(SequenceMarkShift, SequenceMarkMask);} set {SetField(value,SequenceMarkShift, SequenceMarkMask);}}
         }

        /// <summary>
        /// Same idea as MaskField but over a single Register rather than a member of a RegisterSet.
        /// It names only three bits: CtrlMark, TrigMark and Timer2 at 0, 1 and 2.
        /// </summary>
        public class SequenceSignalMaskField : RegisterField {
            const int CtrlMarkShift     = 0;  const int CtrlMarkMask = 1;   
            const int TrigMarkShift     = 1;  const int TrigMarkMask = 1;   
            const int Timer2Shift       = 2;  const int Timer2Mask   = 1;   

            internal SequenceSignalMaskField(Register reg, int shift) : base(reg, shift, 0xFFFF) {
            }

            public int CtrlMark      {get {return GetField(CtrlMarkShift    , CtrlMarkMask    );} set {SetField(value,CtrlMarkShift    , CtrlMarkMask    );}}
            public int TrigMark      {get {return GetField(TrigMarkShift    , TrigMarkMask    );} set {SetField(value,TrigMarkShift    , TrigMarkMask    );}}
            public int Timer2        {get {return GetField(Timer2Shift      , Timer2Mask      );} set {SetField(value,Timer2Shift      , Timer2Mask      );}}
         }

        /// <summary>
        /// One of the four trigger registers in TriggerRegisterSet. Mask is bits 0-15 and Stretch
        /// is 13 bits at 16-28 (0 to 8191). Then come the single bits Level, TrigMarkInv and
        /// Polarity at 29, 30 and 31.
        /// </summary>
        public class TriggerRegister : RegisterSetField {
            const int MaskShift         = 0;    const int MaskMask = 0xFFFF;
            const int StretchShift      = 16;    const int StretchMask = 0x1FFF;
            const int LevelShift        = 29;    const int LevelMask = 1;
            const int TrigMarkInvShift  = 30;    const int TrigMarkInvMask = 1;
            const int PolarityShift     = 31;    const int PolarityMask = 1;

            /// <summary>
            /// mMaskField covers the same bits 0-15 as the Mask property. It offers them as named
            /// sub-fields instead of one 16-bit number, and both go through the same register of
            /// the set.
            /// </summary>
            MaskField mMaskField;

            internal TriggerRegister(RegisterSet regSet, int index) : base(regSet, index) {
                mMaskField = new MaskField(regSet, index, 0);
            }

            public MaskField MaskField  {get{return mMaskField;}}
            /// <summary>
            /// Mask and MaskField are two views of one value: setting Mask = 0x0003 sets CtrlMark
            /// and TrigMark in MaskField.
            /// </summary>
            public int Mask             {get{return GetField (MaskShift        , MaskMask       );} set{SetField (value, MaskShift        , MaskMask       );}}
            public int Stretch          {get{return GetField (StretchShift     , StretchMask    );} set{SetField (value, StretchShift     , StretchMask    );}}
            public int Level            {get{return GetField (LevelShift       , LevelMask      );} set{SetField (value, LevelShift       , LevelMask      );}}
            public int TrigMarkInv      {get{return GetField (TrigMarkInvShift , TrigMarkInvMask);} set{SetField (value, TrigMarkInvShift , TrigMarkInvMask);}}
            public int Polarity         {get{return GetField (PolarityShift    , PolarityMask   );} set{SetField (value, PolarityShift    , PolarityMask   );}}
        }

        /// <summary>
        /// Four consecutive trigger registers at 0x020 to 0x02C.
        /// </summary>
        public class TriggerRegisterSet : RegisterSet {
            public const int TriggerRegistersSize = 4;
            TriggerRegister[] mTrigger;

            /// <summary>
            /// Builds one TriggerRegister per index 0 to 3 over this set.
            /// </summary>
            public TriggerRegisterSet(IPort ioPort, uint target) : base(ioPort, target, TriggerRegistersSize) {
                mTrigger = new TriggerRegister[TriggerRegistersSize];
                for (int trigger = 0; trigger < TriggerRegistersSize; trigger++) {
                    mTrigger[trigger] = new TriggerRegister(this, trigger);
                }
            }

            /// <summary>
            /// Returns the stored object for 0 to 3; any other index throws
            /// IndexOutOfRangeException from the array.
            /// </summary>
            public TriggerRegister this[int index] { get { return mTrigger[index]; } }
        }
                    
        /// <summary>
        /// Eight-bit slice of TriggerStaticRegister, with Level at bit 0 and Enable at bit 1 of the
        /// slice.
        /// </summary>
        public class TriggerStaticField : RegisterField {
            const int LevelShift        = 0;  const int LevelMask       = 1;
            const int EnableShift       = 1;  const int EnableMask      = 1;

            internal TriggerStaticField(Register reg, int shift) : base(reg, shift, 0xFF) {}

            public int Level    {get {return GetField(LevelShift    , LevelMask  );} set {SetField(value, LevelShift    , LevelMask  );}}
            public int Enable   {get {return GetField(EnableShift   , EnableMask );} set {SetField(value, EnableShift   , EnableMask );}}
         }

        /// <summary>
        /// One register at 0x094 split into four 8-bit slices, one per trigger. Slice n starts at
        /// bit n*8, so trigger 2's Enable is bit 16 + 1 = 17.
        /// </summary>
        public class TriggerStaticRegister : Register {
            TriggerStaticField[] mField;

            public TriggerStaticRegister(IPort ioPort, uint target) : base(ioPort, target) {
                // Four slices fill the 32-bit register exactly; the indexer below accepts 0 to 3
                // only.
                mField = new TriggerStaticField[4];
                for (int trigger = 0; trigger < 4; trigger++) {
                    mField[trigger] = new TriggerStaticField(this, trigger * 8);
                }
            }

            public TriggerStaticField this[int index] { get { return mField[index]; } }

        }

        /// <summary>
        /// Four registers starting at 0x030, each holding two 16-bit MaskFields with the low half
        /// first: User0/User1, Pause/Stop, Arm/BurstMrk and FeldMrk1/FeldMrk0. In the last pair
        /// FeldMrk1 is the low half and FeldMrk0 the high half.
        /// </summary>
        public class SignalRegisters : RegisterSet {
            private const int SignalRegistersSize = 4;

            // Mask registers
            private const int UserOffset           = 0;
            private const int StopPauseOffset   = 1;
            private const int BurstArmOffset    = 2;
            private const int FeldMrkOffset     = 3;

            // Mask register fields
            private const int User0Shift        = 0;
            private const int User1Shift        = 16;
            private const int PauseShift        = 0;
            private const int StopShift         = 16;
            private const int ArmShift          = 0;
            private const int BurstMrkShift     = 16;
            private const int FeldMrk1Shift     = 0;
            private const int FeldMrk0Shift     = 16;

            /// <summary>
            /// Each pair of fields shares one register index and differs only in base shift, 0 or
            /// 16.
            /// </summary>
            MaskField mUser0Mask, mUser1Mask, mPauseMask, mStopMask, mArmMask, mBurstMrkMask, mFeldMrk1Mask, mFeldMrk0Mask;

            internal SignalRegisters(IPort ioPort, uint target) : base(ioPort, target, SignalRegistersSize) {
                mUser0Mask      = new MaskField(this, UserOffset     , User0Shift);
                mUser1Mask      = new MaskField(this, UserOffset     , User1Shift);
                mPauseMask      = new MaskField(this, StopPauseOffset, PauseShift);
                mStopMask       = new MaskField(this, StopPauseOffset, StopShift);
                mArmMask        = new MaskField(this, BurstArmOffset , ArmShift);
                mBurstMrkMask   = new MaskField(this, BurstArmOffset , BurstMrkShift);
                mFeldMrk1Mask   = new MaskField(this, FeldMrkOffset  , FeldMrk1Shift);
                mFeldMrk0Mask   = new MaskField(this, FeldMrkOffset  , FeldMrk0Shift);
            }

            public MaskField User0      { get { return mUser0Mask;    } }
            public MaskField User1      { get { return mUser1Mask;    } }
            public MaskField Pause      { get { return mPauseMask;    } }
            public MaskField Stop       { get { return mStopMask;     } }
            public MaskField Arm        { get { return mArmMask;      } }
            public MaskField BurstMrk   { get { return mBurstMrkMask; } }
            public MaskField FeldMrk1   { get { return mFeldMrk1Mask; } }
            public MaskField FeldMrk0   { get { return mFeldMrk0Mask; } }
        }
        /// <summary>
        /// Register at 0x048 split into the SeqAdvance mask (bits 0-15) and the ArbRestart mask
        /// (bits 16-31).
        /// </summary>
        public class SequenceSignalRegister : Register {
            const int SeqAdvanceShift = 0;
            const int ArbRestartShift = 16;
            SequenceSignalMaskField mSeqAdvanceMask, mArbRestartMask;

            internal SequenceSignalRegister(IPort ioPort, uint target) : base(ioPort, target) {
                mSeqAdvanceMask      = new SequenceSignalMaskField(this, SeqAdvanceShift);
                mArbRestartMask      = new SequenceSignalMaskField(this, ArbRestartShift);
            }
            public SequenceSignalMaskField SeqAdvance { get { return mSeqAdvanceMask; } }
            public SequenceSignalMaskField ArbRestart { get { return mArbRestartMask; } }
        }

        /// <summary>
        /// One-register set at 0x098. It holds a 16-bit MaskField in bits 0-15 and a 12-bit Count
        /// (0 to 4095) in bits 16-27.
        /// </summary>
        public class DataDelayRegisterSet : RegisterSet {
            private const int DataDelayRegisterSize = 1;

            private const int Offset                = 0;
            private const int MaskShift             = 0;
            private const int CountShift            = 16;  private const int CountMask = 0xFFF;

            MaskField mMask;

            internal DataDelayRegisterSet(IPort ioPort, uint target) : 
                base(ioPort, target, DataDelayRegisterSize) {
                mMask = new MaskField(this, Offset, MaskShift);
            }
            public MaskField Mask { get { return mMask; } }
            /// <summary>
            /// Count passes Offset 0 as the register index to the set's GetField/SetField, since
            /// the set has only one register.
            /// </summary>
            public int        Count      { get{return GetField(CountShift, CountMask,Offset);}      set{SetField(value, CountShift, CountMask,Offset);}}
        }

        public class DacConstantRegister : Register {

            const int IShift    = 0;    const int IMask = 0xFFFF;
            const int QShift    = 16;   const int QMask = 0xFFFF;

            internal DacConstantRegister(IPort ioPort, uint target) : base(ioPort, target) {}
            public int I {get {return GetField(IShift, IMask);} set {SetField(value, IShift, IMask);}}
            public int Q {get {return GetField(QShift, QMask);} set {SetField(value, QShift, QMask);}}
        }

        /// <summary>
        /// DAC status at 0x404: two 9-bit fields (0 to 511) at bits 0-8 and 16-24, and a lock flag
        /// at bit 31.
        /// </summary>
        public class DacStatusRegister : Register {
            const int RefClockAlignResultShift = 0;   const int RefClockAlignResultMask = 0x1FF;
            const int DacClockOffsetShift      = 16;  const int DacClockOffsetMask      = 0x1FF;
            const int DacDcmLockShift          = 31;  const int DacDcmLockMask          = 1;
                        
            internal DacStatusRegister(IPort ioPort, uint target) : base(ioPort, target) {}
            public int RefClockAlignResult {get{return GetField(RefClockAlignResultShift,RefClockAlignResultMask);} set {SetField(value, RefClockAlignResultShift,RefClockAlignResultMask);}}
            public int DacClockOffset      {get{return GetField(DacClockOffsetShift     ,DacClockOffsetMask     );} set {SetField(value, DacClockOffsetShift     ,DacClockOffsetMask     );}}
            public int DacDcmLock          {get{return GetField(DacDcmLockShift         ,DacDcmLockMask         );} set {SetField(value, DacDcmLockShift         ,DacDcmLockMask         );}}
        }

        /// <summary>
        /// Two registers at 0x04C and 0x050. Each holds an 8-bit out delay in bits 0-7 and a 10-bit
        /// in delay (0 to 1023) in bits 16-25. The A pair is in register 0 and the B pair in
        /// register 1.
        /// </summary>
        public class FeldsparMarkDelayRegisterSet : RegisterSet {
            // FeldsparMarkDelay Registers
            const int FeldsparMarkDelaySize  = 2;
            const int MarkDelayAOffset       = 0;
            const int MarkDelayBOffset       = 1;

            // Mux Register Fields
            const int OutMarkDelayShift      = 0;     const int OutMarkDelayMask = 0xFF;
            const int InMarkDelayShift       = 16;    const int InMarkDelayMask = 0x3FF;

            const int pauseOffset = 1;
            const int flowOffset  = 2;
            const int muxRegistersSize = 3;

            public FeldsparMarkDelayRegisterSet(IPort ioPort, uint target) : base(ioPort, target, FeldsparMarkDelaySize) {
            }
            /// <summary>
            /// The A and B properties use the same shifts and masks and differ only in the register
            /// offset passed as the third argument.
            /// </summary>
            public int OutMarkDelayA    { get { return GetField(OutMarkDelayShift, OutMarkDelayMask, MarkDelayAOffset);  } set { SetField(value, OutMarkDelayShift, OutMarkDelayMask, MarkDelayAOffset);}}
            public int InMarkDelayA     { get { return GetField(InMarkDelayShift,  InMarkDelayMask,  MarkDelayAOffset);  } set { SetField(value, InMarkDelayShift,  InMarkDelayMask,  MarkDelayAOffset);}}
            public int OutMarkDelayB    { get { return GetField(OutMarkDelayShift, OutMarkDelayMask, MarkDelayBOffset);  } set { SetField(value, OutMarkDelayShift, OutMarkDelayMask, MarkDelayBOffset);}}
            public int InMarkDelayB     { get { return GetField(InMarkDelayShift,  InMarkDelayMask,  MarkDelayBOffset);  } set { SetField(value, InMarkDelayShift,  InMarkDelayMask,  MarkDelayBOffset);}}
        }

        /// <summary>
        /// Fade control at 0x0C4: Enable at bit 0, three-bit Taps at 1-3, four-bit Shift at 4-7 and
        /// two-bit Channels at 8-9.
        /// </summary>
        public class FadeControlRegister : Register {
            const int EnableShift           = 0;    const int EnableMask           = 1;
            const int TapsShift             = 1;    const int TapsMask             = 7;
            const int ShiftShift            = 4;    const int ShiftMask            = 0xF;
            const int ChannelsShift         = 8;    const int ChannelsMask         = 3;

            internal FadeControlRegister(IPort ioPort, uint target) : base(ioPort, target) {}
            public int Enable       {get {return GetField(EnableShift, EnableMask);} set {SetField(value, EnableShift, EnableMask);}}
            public int Taps         {get {return GetField(TapsShift, TapsMask);} set {SetField(value, TapsShift, TapsMask);}}
            public int Shift        {get {return GetField(ShiftShift, ShiftMask);} set {SetField(value, ShiftShift, ShiftMask);}}
            public int Channels     {get {return GetField(ChannelsShift, ChannelsMask);} set {SetField(value, ChannelsShift, ChannelsMask);}}
        }
        /// <summary>
        /// Three whole-word seed registers at 0x200, 0x204 and 0x208. The next register,
        /// SymbolMapControl, follows at 0x20C.
        /// </summary>
        public class NoiseSeedRegisterSet : RegisterSet {
            // Feld Noise Seed Registers
            const int NoiseSeedSize = 3;
            const int UniformOffset = 0;
            const int NormalOffset  = 1;
            const int FadeOffset    = 2;

            public NoiseSeedRegisterSet(IPort ioPort, uint target) : base(ioPort, target, NoiseSeedSize) {}
            /// <summary>
            /// Whole-register access: no shift or mask, the full 32-bit value goes to the given
            /// offset.
            /// </summary>
            public int Uniform          { get { return GetRegister(UniformOffset); } set { SetRegister(value, UniformOffset);}}
            public int Normal           { get { return GetRegister(NormalOffset); } set { SetRegister(value, NormalOffset);}}
            public int Fade             { get { return GetRegister(FadeOffset); } set { SetRegister(value, FadeOffset);}}
        }

        /// <summary>
        /// 11-bit SymbolMask (0 to 2047) in bits 0-10 and 8-bit MapSelectMask in bits 16-23. The
        /// latter matches the 8-bit MapSelect field of Field.
        /// </summary>
        public class SymbolMapControlRegister : Register {
            const int SymbolMaskShift = 0;     const int SymbolMaskMask = 0x7FF;
            const int MapSelectMaskShift = 16; const int MapSelectMaskMask = 0xFF;

            internal SymbolMapControlRegister(IPort ioPort, uint target) : base(ioPort, target) {}
            public int SymbolMask       {get {return GetField(SymbolMaskShift, SymbolMaskMask);} set {SetField(value, SymbolMaskShift, SymbolMaskMask);}}
            public int MapSelectMask    {get {return GetField(MapSelectMaskShift, MapSelectMaskMask);} set {SetField(value, MapSelectMaskShift, MapSelectMaskMask);}}
        }
        /// <summary>
        /// UpMode at bit 0, three-bit UpCount (0 to 7) at bits 1-3 and six-bit AccumCount (0 to 63)
        /// at bits 4-9.
        /// </summary>
        public class DownUpSamplingRegister : Register {
            const int UpModeShift = 0;    const int UpModeMask = 1;
            const int UpCountShift = 1;   const int UpCountMask = 7;
            const int AccumCountShift = 4;const int AccumCountMask = 63;

            internal DownUpSamplingRegister(IPort ioPort, uint target) : base(ioPort, target) {}
            public int UpMode       {get{return GetField(UpModeShift, UpModeMask);} set{SetField(value, UpModeShift, UpModeMask);}}
            public int UpCount      {get{return GetField(UpCountShift, UpCountMask);} set{SetField(value, UpCountShift, UpCountMask);}}
            public int AccumCount   {get{return GetField(AccumCountShift, AccumCountMask);} set{SetField(value, AccumCountShift, AccumCountMask);}}

        }

        /// <summary>
        /// Two whole-word registers, Count at 0x214 and Offset at 0x218.
        /// </summary>
        public class PeriodicMarkRegisterSet : RegisterSet {
            // Periodic Mark Registers
            private const int PeriodicMarkSize  = 2;
            private const int CountOffset       = 0;
            private const int OffsetOffset      = 1;

            public PeriodicMarkRegisterSet(IPort ioPort, uint target) : base(ioPort, target, PeriodicMarkSize) {}
            public int Count                 { get { return GetRegister(CountOffset); } set { SetRegister(value, CountOffset);}}
            public int Offset                { get { return GetRegister(OffsetOffset); } set { SetRegister(value, OffsetOffset);}}
        }

        /// <summary>
        /// Layout for the register at crfsBridgeAddr 0x100. DeviceAddr and CardAddr are 8 bits at 0
        /// and 16, DevLen and CardLen 3 bits at 8 and 24. DataLen is 2 bits at 12-13, the send
        /// flags sit at 11, 14 and 27, CrfsEvent at 15, and Baud is 4 bits at 28-31.
        /// </summary>
        public class CrfsBridgeRegister : Register {
            const int DeviceAddrShift           = 0;     const int DeviceAddrMask    = (int)0xFF;
            const int DevLenShift               = 8;     const int DevLenMask        = (int)0x7;
            const int DevSendShift              = 11;    const int DevSendMask       = (int)0x1;
            const int DataLenShift              = 12;    const int DataLenMask       = (int)0x3;
            const int DataSendShift             = 14;    const int DataSendMask      = (int)0x1;
            const int CrfsEventShift            = 15;    const int CrfsEventMask     = (int)0x1;
            const int CardAddrShift             = 16;    const int CardAddrMask      = (int)0xFF;
            const int CardLenShift              = 24;    const int CardLenMask       = (int)0x7;
            const int CardSendShift             = 27;    const int CardSendMask      = (int)0x1;
            const int BaudShift                 = 28;    const int BaudMask          = (int)0xF;
            
            internal CrfsBridgeRegister(IPort ioPort, uint target) : base(ioPort, target) {}
            public int DeviceAddr       {get{return GetField(DeviceAddrShift    , DeviceAddrMask    );} set{SetField(value, DeviceAddrShift    , DeviceAddrMask    );}}
            public int DevLen           {get{return GetField(DevLenShift        , DevLenMask        );} set{SetField(value, DevLenShift        , DevLenMask        );}}
            public int DevSend          {get{return GetField(DevSendShift       , DevSendMask       );} set{SetField(value, DevSendShift       , DevSendMask       );}}
            public int DataLen          {get{return GetField(DataLenShift       , DataLenMask       );} set{SetField(value, DataLenShift       , DataLenMask       );}}
            public int DataSend         {get{return GetField(DataSendShift      , DataSendMask      );} set{SetField(value, DataSendShift      , DataSendMask      );}}
            public int CrfsEvent        {get{return GetField(CrfsEventShift     , CrfsEventMask     );} set{SetField(value, CrfsEventShift     , CrfsEventMask     );}}
            public int CardAddr         {get{return GetField(CardAddrShift      , CardAddrMask      );} set{SetField(value, CardAddrShift      , CardAddrMask      );}}
            public int CardLen          {get{return GetField(CardLenShift       , CardLenMask       );} set{SetField(value, CardLenShift       , CardLenMask       );}}
            public int CardSend         {get{return GetField(CardSendShift      , CardSendMask      );} set{SetField(value, CardSendShift      , CardSendMask      );}}
            public int Baud             {get{return GetField(BaudShift          , BaudMask          );} set{SetField(value, BaudShift          , BaudMask          );}}
        }

        /// <summary>
        /// Five registers from 0x070 to 0x080 holding DRAM controller settings. ConfigureDram fills
        /// every field and applies the set with force. Each property passes its register index as
        /// the third argument to the set's GetField/SetField.
        /// </summary>
        public class DramConfigRegisterSet : RegisterSet {
            // Dram Register Set
            private const int DramConfigSize    = 5;
            private const int Offset0           = 0;
            private const int Offset1           = 1;
            private const int Offset2           = 2;
            private const int Offset3           = 3;
            private const int Offset4           = 4;
            
            // SPD EEPROM Data.  Register 0
            private const int RegDimmShift      = 0;    private const int RegDimmMask       = 1;
            /// <summary>
            /// Register 0 is packed full: the fields from RegDimm at bit 0 up to OdtRdMapCs1 at
            /// bits 30-31 use all 32 bits.
            /// </summary>
            private const int BlShift           = 1;    private const int BlMask            = 3;
            private const int BtShift           = 3;    private const int BtMask            = 1;
            private const int DsShift           = 4;    private const int DsMask            = 1;
            private const int RdqsShift         = 5;    private const int RdqsMask          = 1;
            private const int RttShift          = 6;    private const int RttMask           = 3;
            private const int PchPowerDownShift = 8;    private const int PchPowerDownMask  = 1;
            private const int QoffShift         = 9;    private const int QoffMask          = 1;
            private const int TwoTShift         = 10;    private const int TwoTMask          = 1;
            private const int TwoTSelCycleShift = 11;    private const int TwoTSelCycleMask  = 1;
            private const int AutoRefreshEnShift= 12;    private const int AutoRefreshEnMask = 1;
            private const int MrdShift          = 13;    private const int MrdMask           = 7;
            private const int WriteToWriteShift = 16;    private const int WriteToWriteMask  = 7;
            private const int ReadToReadShift   = 19;    private const int ReadToReadMask    = 7;
            private const int ReadToWriteShift  = 22;    private const int ReadToWriteMask   = 3;
            private const int OdtWrMapCs0Shift  = 24;    private const int OdtWrMapCs0Mask   = 3;
            private const int OdtWrMapCs1Shift  = 26;    private const int OdtWrMapCs1Mask   = 3;
            private const int OdtRdMapCs0Shift  = 28;    private const int OdtRdMapCs0Mask   = 3;
            private const int OdtRdMapCs1Shift  = 30;    private const int OdtRdMapCs1Mask   = 3;

            // Dram Configuration 1.  Register 1.
            private const int RcdShift          = 0;     private const int RcdMask           = 7;
            /// <summary>
            /// Register 1 is also full. Wr is the one four-bit field (18-21), and BankBits is a
            /// single bit at 31 after the 3-bit RowBits at 28-30.
            /// </summary>
            private const int RrdShift          = 3;     private const int RrdMask           = 7;
            private const int RpShift           = 6;     private const int RpMask            = 7;
            private const int RtpShift          = 9;     private const int RtpMask           = 7;
            private const int ClShift           = 12;    private const int ClMask            = 7;
            private const int AlShift           = 15;    private const int AlMask            = 7;
            private const int WrShift           = 18;    private const int WrMask            = 0xF;
            private const int WtrShift          = 22;    private const int WtrMask           = 7;
            private const int ColBitsShift      = 25;    private const int ColBitsMask       = 7;
            private const int RowBitsShift      = 28;    private const int RowBitsMask       = 7;
            private const int BankBitsShift     = 31;    private const int BankBitsMask      = 1;
            
            // Dram Configuration 2.  Register 2
            private const int RefPerShift       = 0;     private const int RefPerMask       = 0xFFFF;
            /// <summary>
            /// Register 2: 16-bit RefPer (0 to 65535), then 8-bit Rfc at 16-23 and 8-bit Xsnr at
            /// 24-31.
            /// </summary>
            private const int RfcShift          = 16;    private const int RfcMask          = 0xFF;
            private const int XsnrShift         = 24;    private const int XsnrMask         = 0xFF;
            
            // Dram Configuration 3.  Register 3
            private const int StartupDelayShift = 0;     private const int StartupDelayMask = 0x1FFFF;
            /// <summary>
            /// Register 3: 17-bit StartupDelay (0 to 131071) at bits 0-16, then three 5-bit fields
            /// Rc, Ras and Faw (0 to 31) filling bits 17-31.
            /// </summary>
            private const int RcShift           = 17;    private const int RcMask           = 0x1F;
            private const int RasShift          = 22;    private const int RasMask          = 0x1F;
            private const int FawShift          = 27;    private const int FawMask          = 0x1F;

            // Dram Configuration 4.  Register 4
            private const int InitializeMemoryShift = 0; private const int InitializeMemoryMask = 1;
            /// <summary>
            /// Register 4: single bits for the init, reset, AltCfg and DllDisable controls, plus
            /// two-bit SelfRefresh (3-4) and PowerDown (5-6). Bits 8 to 30 are not named.
            /// </summary>
            private const int IDelayResetShift      = 1; private const int IDelayResetMask      = 1;
            private const int MemDcmResetShift      = 2; private const int MemDcmResetMask      = 1;
            private const int SelfRefreshShift      = 3; private const int SelfRefreshMask      = 3;
            private const int PowerDownShift        = 5; private const int PowerDownMask        = 3;
            private const int AltCfgShift           = 7; private const int AltCfgMask           = 1;
            private const int DllDisableShift       = 31; private const int DllDisableMask      = 1;

            public DramConfigRegisterSet(IPort ioPort, uint target) : base(ioPort, target, DramConfigSize) {}

            // Register 0
            public int RegDimm          {get{return GetField(RegDimmShift       , RegDimmMask       ,Offset0);} set{SetField(value, RegDimmShift       , RegDimmMask       ,Offset0);}}
            public int Bl               {get{return GetField(BlShift            , BlMask            ,Offset0);} set{SetField(value, BlShift            , BlMask            ,Offset0);}}
            public int Bt               {get{return GetField(BtShift            , BtMask            ,Offset0);} set{SetField(value, BtShift            , BtMask            ,Offset0);}}
            public int Ds               {get{return GetField(DsShift            , DsMask            ,Offset0);} set{SetField(value, DsShift            , DsMask            ,Offset0);}}
            public int Rdqs             {get{return GetField(RdqsShift          , RdqsMask          ,Offset0);} set{SetField(value, RdqsShift          , RdqsMask          ,Offset0);}}
            public int Rtt              {get{return GetField(RttShift           , RttMask           ,Offset0);} set{SetField(value, RttShift           , RttMask           ,Offset0);}}
            public int PchPowerDown     {get{return GetField(PchPowerDownShift  , PchPowerDownMask  ,Offset0);} set{SetField(value, PchPowerDownShift  , PchPowerDownMask  ,Offset0);}}
            public int Qoff             {get{return GetField(QoffShift          , QoffMask          ,Offset0);} set{SetField(value, QoffShift          , QoffMask          ,Offset0);}}
            public int TwoT             {get{return GetField(TwoTShift          , TwoTMask          ,Offset0);} set{SetField(value, TwoTShift          , TwoTMask          ,Offset0);}}
            public int TwoTSelCycle     {get{return GetField(TwoTSelCycleShift  , TwoTSelCycleMask  ,Offset0);} set{SetField(value, TwoTSelCycleShift  , TwoTSelCycleMask  ,Offset0);}}
            public int AutoRefreshEn    {get{return GetField(AutoRefreshEnShift , AutoRefreshEnMask ,Offset0);} set{SetField(value, AutoRefreshEnShift , AutoRefreshEnMask ,Offset0);}}
            public int Mrd              {get{return GetField(MrdShift           , MrdMask           ,Offset0);} set{SetField(value, MrdShift           , MrdMask           ,Offset0);}}
            public int WriteToWrite     {get{return GetField(WriteToWriteShift  , WriteToWriteMask  ,Offset0);} set{SetField(value, WriteToWriteShift  , WriteToWriteMask  ,Offset0);}}
            public int ReadToRead       {get{return GetField(ReadToReadShift    , ReadToReadMask    ,Offset0);} set{SetField(value, ReadToReadShift    , ReadToReadMask    ,Offset0);}}
            public int ReadToWrite      {get{return GetField(ReadToWriteShift   , ReadToWriteMask   ,Offset0);} set{SetField(value, ReadToWriteShift   , ReadToWriteMask   ,Offset0);}}
            public int OdtWrMapCs0      {get{return GetField(OdtWrMapCs0Shift   , OdtWrMapCs0Mask   ,Offset0);} set{SetField(value, OdtWrMapCs0Shift   , OdtWrMapCs0Mask   ,Offset0);}}
            public int OdtWrMapCs1      {get{return GetField(OdtWrMapCs1Shift   , OdtWrMapCs1Mask   ,Offset0);} set{SetField(value, OdtWrMapCs1Shift   , OdtWrMapCs1Mask   ,Offset0);}}
            public int OdtRdMapCs0      {get{return GetField(OdtRdMapCs0Shift   , OdtRdMapCs0Mask   ,Offset0);} set{SetField(value, OdtRdMapCs0Shift   , OdtRdMapCs0Mask   ,Offset0);}}
            public int OdtRdMapCs1      {get{return GetField(OdtRdMapCs1Shift   , OdtRdMapCs1Mask   ,Offset0);} set{SetField(value, OdtRdMapCs1Shift   , OdtRdMapCs1Mask   ,Offset0);}}

            // Register 1
            public int Rcd              {get{return GetField(RcdShift           , RcdMask           ,Offset1);} set{SetField(value, RcdShift           , RcdMask           ,Offset1);}}
            public int Rrd              {get{return GetField(RrdShift           , RrdMask           ,Offset1);} set{SetField(value, RrdShift           , RrdMask           ,Offset1);}}
            public int Rp               {get{return GetField(RpShift            , RpMask            ,Offset1);} set{SetField(value, RpShift            , RpMask            ,Offset1);}}
            public int Rtp              {get{return GetField(RtpShift           , RtpMask           ,Offset1);} set{SetField(value, RtpShift           , RtpMask           ,Offset1);}}
            public int Cl               {get{return GetField(ClShift            , ClMask            ,Offset1);} set{SetField(value, ClShift            , ClMask            ,Offset1);}}
            public int Al               {get{return GetField(AlShift            , AlMask            ,Offset1);} set{SetField(value, AlShift            , AlMask            ,Offset1);}}
            public int Wr               {get{return GetField(WrShift            , WrMask            ,Offset1);} set{SetField(value, WrShift            , WrMask            ,Offset1);}}
            public int Wtr              {get{return GetField(WtrShift           , WtrMask           ,Offset1);} set{SetField(value, WtrShift           , WtrMask           ,Offset1);}}
            public int ColBits          {get{return GetField(ColBitsShift       , ColBitsMask       ,Offset1);} set{SetField(value, ColBitsShift       , ColBitsMask       ,Offset1);}}
            public int RowBits          {get{return GetField(RowBitsShift       , RowBitsMask       ,Offset1);} set{SetField(value, RowBitsShift       , RowBitsMask       ,Offset1);}}
            public int BankBits         {get{return GetField(BankBitsShift      , BankBitsMask      ,Offset1);} set{SetField(value, BankBitsShift      , BankBitsMask      ,Offset1);}}
            
            // Register 2
            public int RefPer           {get{return GetField(RefPerShift        , RefPerMask        ,Offset2);} set{SetField(value, RefPerShift        , RefPerMask        ,Offset2);}}
            public int Rfc              {get{return GetField(RfcShift           , RfcMask           ,Offset2);} set{SetField(value, RfcShift           , RfcMask           ,Offset2);}}
            public int Xsnr             {get{return GetField(XsnrShift          , XsnrMask          ,Offset2);} set{SetField(value, XsnrShift          , XsnrMask          ,Offset2);}}
            
            // Register 3
            public int StartupDelay     {get{return GetField(StartupDelayShift  , StartupDelayMask  ,Offset3);} set{SetField(value, StartupDelayShift  , StartupDelayMask  ,Offset3);}}
            public int Rc               {get{return GetField(RcShift            , RcMask            ,Offset3);} set{SetField(value, RcShift            , RcMask            ,Offset3);}}
            public int Ras              {get{return GetField(RasShift           , RasMask           ,Offset3);} set{SetField(value, RasShift           , RasMask           ,Offset3);}}
            public int Faw              {get{return GetField(FawShift           , FawMask           ,Offset3);} set{SetField(value, FawShift           , FawMask           ,Offset3);}}
            
            // Register 4
            public int InitializeMemory { get { return GetField(InitializeMemoryShift, InitializeMemoryMask, Offset4); } set { SetField(value, InitializeMemoryShift, InitializeMemoryMask, Offset4); } }
            public int IDelayReset { get { return GetField(IDelayResetShift, IDelayResetMask, Offset4); } set { SetField(value, IDelayResetShift, IDelayResetMask, Offset4); } }
            public int MemDcmReset { get { return GetField(MemDcmResetShift, MemDcmResetMask, Offset4); } set { SetField(value, MemDcmResetShift, MemDcmResetMask, Offset4); } }
            public int SelfRefresh { get { return GetField(SelfRefreshShift, SelfRefreshMask, Offset4); } set { SetField(value, SelfRefreshShift, SelfRefreshMask, Offset4); } }
            public int PowerDown { get { return GetField(PowerDownShift, PowerDownMask, Offset4); } set { SetField(value, PowerDownShift, PowerDownMask, Offset4); } }
            public int AltCfg { get { return GetField(AltCfgShift, AltCfgMask, Offset4); } set { SetField(value, AltCfgShift, AltCfgMask, Offset4); } }
            public int DllDisable { get { return GetField(DllDisableShift, DllDisableMask, Offset4); } set { SetField(value, DllDisableShift, DllDisableMask, Offset4); } }
        }

        /// <summary>
        /// Two output lines at 0x084: SDA out at bit 0 and SCL at bit 1, the two I2C signals.
        /// </summary>
        public class DramI2COutRegister : Register {
            const int SdaOutShift = 0;      const int SdaOutMask = 1;
            const int SclShift    = 1;      const int SclMask    = 1;

            public DramI2COutRegister(IPort ioPort, uint target) : base(ioPort, target) {}
            public int SdaOut         {get {return GetField(SdaOutShift,SdaOutMask);} set{SetField(value, SdaOutShift,SdaOutMask);}}
            public int Scl            {get {return GetField(SclShift   ,SclMask   );} set{SetField(value, SclShift   ,SclMask   );}}
        }

        /// <summary>
        /// Three registers starting at 0x104: word count, address and operation code, at offsets 0,
        /// 1 and 2.
        /// </summary>
        public class FlashRegisterSet : RegisterSet {
            private const int FlashRegistersSize = 3;

            private const int WordCountOffset    = 0;
            private const int AddrOffset         = 1;
            private const int ControlOffset      = 2;

            public FlashRegisterSet(IPort ioPort, uint target) : base(ioPort, target, FlashRegistersSize) {
            }
            /// <summary>
            /// Stores all three values straight into the set's registers array at indices 0, 1 and
            /// 2, the same slots WordCount, Address and OperationCode use. It then calls
            /// Apply(true) once, so the operation goes out in one Apply rather than through three
            /// separate setters.
            /// </summary>
            public void BeginOperation(int wordCount, int address, FlashOpCode opCode) {
                registers[0] = wordCount;
                registers[1] = address;
                registers[2] = (int)opCode;
                Apply(true);
            }
            /// <summary>
            /// Whole-register accessors for the same three slots BeginOperation fills.
            /// </summary>
            public int WordCount         { get { return GetRegister(WordCountOffset); } set { SetRegister(value, WordCountOffset);}}
            public int Address           { get { return GetRegister(AddrOffset); }      set { SetRegister(value, AddrOffset);}}
            public int OperationCode     { get { return GetRegister(ControlOffset); }   set { SetRegister(value, ControlOffset);}}
        }
        /// <summary>
        /// In-memory field descriptor, not a register object. Parameters is the packed word kept in
        /// the FieldParameters table, with Length and StartAddress beside it for the parallel
        /// FieldLength and FieldStartAddress tables. Each setter clears its bits and ORs in the
        /// masked value; each getter shifts down and masks.
        /// </summary>
        public class Field {
            const int MapShift              = 0; const int MapMask = 1;
            const int MapSelectShift        = 1; const int MapSelectMask = 0xFF;
            const int PackShift             = 9; const int PackMask = 7;
            const int RealShift             = 12;const int RealMask = 1;
            const int SizeShift             = 13;const int SizeMask = 1;
            const int ExtendShift           = 14;const int ExtendMask = 7;
            const int DataSourceShift       = 17;const int DataSourceMask = 7;
            const int AccumulateShift       = 20;const int AccumulateMask = 1;
            const int MarksShift            = 21;const int MarksMask = 0xF;
            const int EndShift              = 25;const int EndMask = 1;
            const int ConstantShift         = 26;const int ConstantMask = 1;
            /// <summary>
            /// DataMarkMask takes the top four bits 28-31. Bit 27 is unnamed, and MapSelect spans
            /// eight bits 1-8 between Map and Pack.
            /// </summary>
            const int DataMarkMaskShift     = 28;const int DataMarkMaskMask = 0xF;

            int m_field;
            uint m_length;
            int m_startAddress;
            /// <summary>
            /// Sets DataMarkMask to 0xF, so a new Field's Parameters is 0xF &lt;&lt; 28 =
            /// 0xF0000000, negative as an int. Every other field starts at 0. The three-argument
            /// constructor sets no default and takes the word as given.
            /// </summary>
            public Field() {DataMarkMask = DataMarkMaskMask;}
            public Field(int parameters, uint length, int startAddress) {
                m_field = parameters;
                m_length = length;
                m_startAddress = startAddress;
            }
            /// <summary>
            /// Raw access to the packed word and the two side values; assigning Parameters replaces
            /// every sub-field at once.
            /// </summary>
            public int Parameters       {set{m_field = value;} get{return m_field;}}
            public uint  Length         {set{m_length = value;} get{return m_length;}}
            public int StartAddress     {set{m_startAddress = value;} get{return m_startAddress;}}

            /// <summary>
            /// Worked example: with Parameters at 0, setting Pack = 9 keeps 9 &amp; 7 = 1 and
            /// stores 1 &lt;&lt; 9 = 0x200. Values wider than a field lose their high bits without
            /// any error.
            /// </summary>
            public int Map              {set{m_field = (m_field &~(MapMask              << MapShift             )) | ((value & MapMask              ) << MapShift             );} get{return (m_field >> MapShift             ) & MapMask             ;}}      
            public int MapSelect        {set{m_field = (m_field &~(MapSelectMask        << MapSelectShift       )) | ((value & MapSelectMask        ) << MapSelectShift       );} get{return (m_field >> MapSelectShift       ) & MapSelectMask       ;}}
            public int Pack             {set{m_field = (m_field &~(PackMask             << PackShift            )) | ((value & PackMask             ) << PackShift            );} get{return (m_field >> PackShift            ) & PackMask            ;}}    
            public int Real             {set{m_field = (m_field &~(RealMask             << RealShift            )) | ((value & RealMask             ) << RealShift            );} get{return (m_field >> RealShift            ) & RealMask            ;}}
            public int Size             {set{m_field = (m_field &~(SizeMask             << SizeShift            )) | ((value & SizeMask             ) << SizeShift            );} get{return (m_field >> SizeShift            ) & SizeMask            ;}}    
            public int Extend           {set{m_field = (m_field &~(ExtendMask           << ExtendShift          )) | ((value & ExtendMask           ) << ExtendShift          );} get{return (m_field >> ExtendShift          ) & ExtendMask          ;}}    
            public DataSource DataSource          {set{m_field = (m_field &~(DataSourceMask       << DataSourceShift      )) | (((int)value & DataSourceMask       ) << DataSourceShift      );} get{return (DataSource)((m_field >> DataSourceShift      ) & DataSourceMask      );}}
            public int Accumulate       {set{m_field = (m_field &~(AccumulateMask       << AccumulateShift      )) | ((value & AccumulateMask       ) << AccumulateShift      );} get{return (m_field >> AccumulateShift      ) & AccumulateMask      ;}}
            public int Marks            {set{m_field = (m_field &~(MarksMask            << MarksShift           )) | ((value & MarksMask            ) << MarksShift           );} get{return (m_field >> MarksShift           ) & MarksMask           ;}}
            public int End              {set{m_field = (m_field &~(EndMask              << EndShift             )) | ((value & EndMask              ) << EndShift             );} get{return (m_field >> EndShift             ) & EndMask             ;}}
            public int Constant         {set{m_field = (m_field &~(ConstantMask         << ConstantShift        )) | ((value & ConstantMask         ) << ConstantShift        );} get{return (m_field >> ConstantShift        ) & ConstantMask        ;}}
            public int DataMarkMask     {set{m_field = (m_field &~(DataMarkMaskMask     << DataMarkMaskShift    )) | ((value & DataMarkMaskMask     ) << DataMarkMaskShift    );} get{return (m_field >> DataMarkMaskShift    ) & DataMarkMaskMask    ;}}
        }
        /// <summary>
        /// In-memory sequence entry pairing a list word (for the Sequences table) with a repeats
        /// word (for SequenceRepeats). The list word holds Marks (0-3), FieldAddress (4-15),
        /// TrigAdv (17), Next (18-29) and Abort (31); bits 16 and 30 are unnamed.
        /// </summary>
        public class Sequence {
            const int MarksShift        = 0;  const int MarksMask        = 0xF;
            /// <summary>
            /// FieldAddress and Next are 12 bits, 0 to 4095, which covers the 4096-entry field and
            /// sequence tables.
            /// </summary>
            const int FieldAddressShift = 4;  const int FieldAddressMask = 0xFFF;
            const int TrigAdvShift      = 17; const int TrigAdvMask      = 1;
            const int NextShift         = 18; const int NextMask         = 0xFFF;
            const int AbortShift        = 31; const int AbortMask        = 1;
            
            const int RepeatsShift      = 0;  const int RepeatsMask      = 0xFFFF;
            
            int m_sequence, m_repeats;
            public Sequence() {}
            /// <summary>
            /// Takes both words as given, with no masking, so any bits they carry are kept.
            /// </summary>
            public Sequence(int listReg, int repeatsReg) {
                m_sequence = listReg;
                m_repeats = repeatsReg;
            }
            /// <summary>
            /// Example: FieldAddress = 5 and Next = 6 give (5 &lt;&lt; 4) | (6 &lt;&lt; 18) = 0x50
            /// | 0x180000 = 0x180050 in ListRegister. Marks needs no shift because it starts at bit
            /// 0.
            /// </summary>
            public int Marks               { get { return m_sequence & MarksMask; } set { m_sequence = (m_sequence & ~MarksMask) | (value & MarksMask); } }
            public int FieldAddress        { get { return (m_sequence >> FieldAddressShift) & FieldAddressMask; } set { m_sequence = (m_sequence & ~(FieldAddressMask << FieldAddressShift)) | ((value & FieldAddressMask)<< FieldAddressShift); } }
            public int TrigAdv             { get { return (m_sequence >> TrigAdvShift) & TrigAdvMask; } set { m_sequence = (m_sequence & ~(TrigAdvMask << TrigAdvShift)) | ((value & TrigAdvMask)<< TrigAdvShift); } }
            public int Next                { get { return (m_sequence >> NextShift) & NextMask; } set { m_sequence = (m_sequence & ~(NextMask << NextShift)) | ((value & NextMask)<< NextShift); } }
            /// <summary>
            /// Setting Abort to 1 sets bit 31, which makes ListRegister negative as an int.
            /// </summary>
            public int Abort               { get { return (m_sequence >> AbortShift) & AbortMask; } set { m_sequence = (m_sequence & ~(AbortMask << AbortShift)) | ((value & AbortMask)<< AbortShift); } }
            public int ListRegister        { get { return m_sequence;} set { m_sequence = value; } }
            
            /// <summary>
            /// Repeats uses the low 16 bits (0 to 65535) and keeps the upper 16 bits of
            /// RepeatsRegister as they were.
            /// </summary>
            public int Repeats             { get { return (m_repeats & RepeatsMask); } set { m_repeats = (m_repeats & ~RepeatsMask) | (value & RepeatsMask); } }
            public int RepeatsRegister     { get { return m_repeats;} set { m_repeats = value; } }
        }

        
        /// <summary>
        /// Upper value for DataDelay.Count offered to callers; the Count field itself is 12 bits
        /// wide.
        /// </summary>
        public const int DataDelayCountMax = 4094;

        // Command Registers 
        private const uint        commandAddr      = 0x000;
        private CommandRegister   mCommand;
        
        private const uint        controlAddr      = 0x004;
        private ControlRegister   mControl;
        
        private const uint        muxAddr          = 0x008;
        private MuxRegisters      mMux;
        
        private const uint        interruptMaskAddr= 0x014;
        private EventRegister     mInterruptMask;
        
        private const uint        eventClearAddr   = 0x018;
        private EventRegister     mEventClear;
        
        private const uint        resumeAddr       = 0x01C;
        private EventRegister     mResume;
        
        private const uint        triggerAddr      = 0x020;
        private TriggerRegisterSet mTriggerSet;
        /// <summary>
        /// Holds TriggerRegister objects separate from those inside mTriggerSet, but both are built
        /// on mTriggerSet with indices 0 to 3.
        /// </summary>
        private TriggerRegister[] mTrigger;
        
        private const uint        signalAddr       = 0x030;
        private SignalRegisters   mSignal;

        private const uint        levelStretchAddr = 0x040;
        private Register          mLevelStretch;
        
        private const uint        syncControlAddr  = 0x044;
        private SyncControlRegister mSyncControl;
        
        private const uint        sequenceSignalAddr= 0x048;
        private SequenceSignalRegister mSequenceSignal;
        
        private const uint        feldsparMarkDelayAddr= 0x04C;
        private FeldsparMarkDelayRegisterSet mFeldsparMarkDelay;
        
        internal const uint       timerAddr        = 0x054;
        private Register          mTimer;
        
        private const uint        errorMaskAddr    = 0x058;
        private ErrorRegister     mErrorMask;
        
        private const uint        dacConstantAddr  = 0x05C;
        private DacConstantRegister mDacConstant;

        private const uint        dramWriteAddressAddr = 0x060;
        private Register          mDramWriteAddress;

        private const uint        dramReadAddressAddr = 0x064;
        private Register          mDramReadAddress;

        private const uint        dramReadLengthAddr  = 0x068;
        private Register          mDramReadLength;
        
        private const uint        dramConfigAddr   = 0x070;
        private DramConfigRegisterSet mDramConfig;
        
        private const uint        dramI2COutAddr   = 0x084;
        private DramI2COutRegister mDramI2COut;

        private const uint        timer2Addr       = 0x08C;
        private Register          mTimer2;
        
        private const uint        triggerStaticAddr= 0x094;
        private TriggerStaticRegister mTriggerStatic;
        
        private const uint        dataDelayAddr    = 0x098;
        private DataDelayRegisterSet mDataDelay;
        
        private const uint        sequenceAbortIntervalAddr= 0x09C;
        private Register          mSequenceAbortInterval;

        private const uint        fadeControlAddr  = 0x0C4;
        private FadeControlRegister mFadeControl;


        internal const uint       crfsBridgeAddr   = 0x100;
        
        private const uint        flashRegistersAddr   = 0x104;
        private FlashRegisterSet  mFlash;
        
        private const uint        noiseSeedAddr            = 0x200;
        private NoiseSeedRegisterSet mNoiseSeed;
        
        private const uint        symbolMapControlAddr     = 0x20C;
        private SymbolMapControlRegister mSymbolMapControl;
        
        private const uint        downUpSamplingAddr       = 0x210;
        private DownUpSamplingRegister mDownUpSampling;
        
        private const uint        periodicMarkAddr         = 0x214;
        private PeriodicMarkRegisterSet     mPeriodicMark;
        
        /// <summary>
        /// Four-register user set at 0x3F0, ending at 0x3FF just below Status.
        /// </summary>
        private const uint        userAddr                 = 0x3F0;
        private RegisterSet       mUser;
        
        /// <summary>
        /// The registers from 0x400 up are read by UpdateFromHardware but are not in Apply's list.
        /// </summary>
        private const uint        statusAddr               = 0x400;
        private StatusRegister    mStatus;
        
        private const uint        dacStatusAddr            = 0x404;
        private DacStatusRegister mDacStatus;
        
        private const uint        dramI2CInAddr            = 0x408;
        private Register          mDramI2CIn;
        
        private const uint        versionAddr              = 0x40c;
        private Register          mVersion;

        private const uint        eventAddr                = 0x414;
        private EventRegister     mEvent;

        private const uint        errorAddr                = 0x418;
        private ErrorRegister     mError;

        // Data in DRAM and Block RAM
        private const uint        dramDataAddr     = 0x10000;  // dmaData
        /// <summary>
        /// Largest chunk in bytes that WriteDram sends per Write call; 0x10000 bytes is 16384
        /// words.
        /// </summary>
        private const int         dramDataLimit    = 0x10000;

        /// <summary>
        /// Stream FIFO command address. Bits 4-6 of the value written select streams 1 to 3; see
        /// FlushStreamFifo.
        /// </summary>
        internal const uint       dmaCmdAddr       = 0x20024;
        internal const uint       crfsDataAddr     = 0x20800;
        internal const uint       crfsWriteAddr    = 0x24000;
        /// <summary>
        /// Block RAM window: 4096 entries of 8 bytes occupy 0x30000-0x37FFF, ending where the field
        /// parameter table begins.
        /// </summary>
        private const uint        blockRamAddr     = 0x30000;

        /// <summary>
        /// The field and sequence tables sit 0x4000 bytes apart, which is 4096 words of 4 bytes,
        /// matching fieldLength and sequenceLength.
        /// </summary>
        private const uint        fieldParameterAddr = 0x38000;
        private const uint        fieldLengthAddr    = 0x3C000;
        private const uint        fieldStartAddr     = 0x40000;
        private const uint        sequenceAddr       = 0x44000;
        private const uint        sequenceRepeatsAddr= 0x48000;
        private const uint        symbolMapAddr      = 0x50000;
        private const int         fieldLength            = 4096;
        private const int         sequenceLength          = 4096;
        internal const int        blockRamLength           = 4096;
        private const int         symbolMapLength         = 4096;

        // C# cache variables and the classes that access them
        private IPort             mIOPort;
        private uint              mTarget;
        /// <summary>
        /// DRAM size in bytes: 256 &lt;&lt; 20 = 268435456 (256 MiB) until ConfigureDram computes
        /// it from the SPD bytes.
        /// </summary>
        private int               mDramSize = 256 << 20;
        private HardwareType      mHwType;
        
        /// <summary>
        /// Number of leading table entries that SetArb sends; the arrays themselves are allocated
        /// at full table size in the constructor.
        /// </summary>
        private int               mFieldCount;
        private int[]             mField;
        private int[]             mFieldLength;
        private int[]             mFieldStartAddress;
        
        /// <summary>
        /// mSymbolMap holds two ints per entry, and mBlockRam below does too, so SetArb sends twice
        /// the count in words for both.
        /// </summary>
        private int               mSymbolMapSize;
        private int[]             mSymbolMap;
        
        private int               mSequenceCount;
        private int[]             mSequence;
        private int[]             mSequenceRepeats;
        
        private int               mBlockRamCount;
        private int[]             mBlockRam;

        /// <summary>
        /// Built only for Scb hardware; they stay null on any other HardwareType.
        /// </summary>
        private SerialBus         mSerialBus;
        private SlugBus           mSlugBus;
        private IQDac             mIQDac;
        

        #region Properties
        /// <summary>
        /// Properties hand out the live objects and arrays, not copies. Callers edit this cached
        /// state directly and then call Apply or SetArb to reach the device.
        /// </summary>
        public CommandRegister  Command          {get{return mCommand;}}
        public ControlRegister  Control          {get{return mControl;}}
        public MuxRegisters     Mux              {get{return mMux;}}
        public EventRegister    InterruptMask    {get{return mInterruptMask;}}
        public EventRegister    EventClear       {get{return mEventClear;}}
        public EventRegister    Resume           {get{return mResume;}}
        public TriggerRegisterSet TriggerSet        {get{return mTriggerSet;}}
        public TriggerRegister[] Trigger           {get{return mTrigger;}}
        public SignalRegisters   Signal         {get{return mSignal;}}
        public Register          LevelStretch   {get{return mLevelStretch;}}
        public SyncControlRegister SyncControl  {get{return mSyncControl;}}
        public SequenceSignalRegister    SequenceSignal  {get{return mSequenceSignal;}}
        public FeldsparMarkDelayRegisterSet FeldsparMarkDelay   {get{return mFeldsparMarkDelay;}}
        public Register          Timer          {get{return mTimer;}}
        public ErrorRegister     ErrorMask      {get{return mErrorMask;}}
        public DacConstantRegister DacConstant  {get{return mDacConstant;}}
        public Register          DramWriteAddress {get{return mDramWriteAddress;}}
        public Register          DramReadAddress {get{return mDramReadAddress;}}
        public Register          DramReadLength {get{return mDramReadLength;}}
        public Register          Timer2         {get{return mTimer2;}}
        public TriggerStaticRegister  TriggerStatic {get{return mTriggerStatic;}}
        public DataDelayRegisterSet DataDelay   {get{return mDataDelay;}}
        public Register          SequenceAbortInterval {get{return mSequenceAbortInterval;}}
        public FadeControlRegister    FadeControl {get{return mFadeControl;}}

        public FlashRegisterSet Flash {get{return mFlash;}}
        public NoiseSeedRegisterSet  NoiseSeed   {get{return mNoiseSeed;}}
        public SymbolMapControlRegister SymbolMapControl {get{return mSymbolMapControl;}}
        public DownUpSamplingRegister DownUpSampling {get{return mDownUpSampling;}}
        public PeriodicMarkRegisterSet PeriodicMark {get{return mPeriodicMark;}}
        public RegisterSet User                 {get{return mUser;}}
        public StatusRegister Status          {get{return mStatus;}}
        public DacStatusRegister DacStatus    {get{return mDacStatus;}}
        public Register Version                 {get{return mVersion;}}
        public EventRegister    Event           {get{return mEvent;}}
        public ErrorRegister    Error           {get{return mError;}}

        public int[] FieldParameters            {get{return mField;}}
        public int[] FieldLength                {get{return mFieldLength;}}
        public int[] FieldStartAddress          {get{return mFieldStartAddress;}}
        public int[] Sequences                  {get {return mSequence;}}
        public int[] SequenceRepeats            {get {return mSequenceRepeats;}}
        public int[] BlockRam                   {get{return mBlockRam;}}
        public int[] SymbolMap                  {get{return mSymbolMap;}}
        public SerialBus SerialBus              {get{return mSerialBus;}}
        public SlugBus   SlugBus                {get{return mSlugBus;}}
        public IQDac     IQDac                  {get{return mIQDac;}}

        public int DramSize                     { get{return mDramSize;} }
        /// <summary>
        /// SetArb uses these counts as word counts for its writes, so each must stay within its
        /// table: 4096 fields, 4096 sequences, and 4096 entries for block RAM and symbol map.
        /// </summary>
        public int FieldCount                   { get{return mFieldCount;} set{mFieldCount = value;}}
        public int SequenceCount                { get{return mSequenceCount;} set {mSequenceCount = value;} }
        public int BlockRamCount                { get{return mBlockRamCount;} set{mBlockRamCount = value;}}
        public int SymbolMapSize                { get{return mSymbolMapSize;} set{mSymbolMapSize = value;}}

        #endregion
        
        
        /// <summary>
        /// Builds every register object at mTarget plus its offset and allocates the cache tables.
        /// It creates the serial helpers only for Scb hardware and ends by setting the cached
        /// ForceIdle bit.
        /// </summary>
        public TxFpga(IPort ioPort, uint target, HardwareType hwType) {
            mIOPort = ioPort;
            mTarget = target;
            mHwType = hwType;

            // Every address is mTarget plus a fixed offset, so the whole map moves with the target
            // passed in.
            mCommand            = new CommandRegister(mIOPort, mTarget + commandAddr);
            mControl            = new ControlRegister(mIOPort, mTarget + controlAddr);
            mMux                = new MuxRegisters(mIOPort, mTarget + muxAddr);
            mInterruptMask      = new EventRegister(mIOPort, mTarget + interruptMaskAddr);
            mEventClear         = new EventRegister(mIOPort, mTarget + eventClearAddr);
            mResume             = new EventRegister(mIOPort, mTarget + resumeAddr);
            mTriggerSet         = new TriggerRegisterSet(mIOPort, mTarget + triggerAddr);
            mTrigger            = new TriggerRegister[TriggerRegisterSet.TriggerRegistersSize];
            // A second set of TriggerRegister objects over mTriggerSet with indices 0 to 3,
            // exposed as Trigger. TriggerSet's indexer returns its own objects for the same
            // indices.
            for (int trigger = 0; trigger < TriggerRegisterSet.TriggerRegistersSize; trigger++)
                mTrigger[trigger] = new TriggerRegister(mTriggerSet, trigger);
            mSignal             = new SignalRegisters(mIOPort, mTarget + signalAddr);
            mLevelStretch       = new Register(mIOPort, mTarget + levelStretchAddr);
            mSyncControl        = new SyncControlRegister(mIOPort, mTarget + syncControlAddr);
            mSequenceSignal     = new SequenceSignalRegister(mIOPort, mTarget + sequenceSignalAddr);
            mFeldsparMarkDelay  = new FeldsparMarkDelayRegisterSet(mIOPort, mTarget + feldsparMarkDelayAddr);
            mTimer              = new Register(mIOPort, mTarget + timerAddr);
            mErrorMask          = new ErrorRegister(mIOPort, mTarget + errorMaskAddr);
            mDacConstant        = new DacConstantRegister(mIOPort, mTarget + dacConstantAddr);
            mDramWriteAddress   = new Register(mIOPort, mTarget + dramWriteAddressAddr);
            mDramReadAddress    = new Register(mIOPort, mTarget + dramReadAddressAddr);
            mDramReadLength     = new Register(mIOPort, mTarget + dramReadLengthAddr);
            mDramConfig         = new DramConfigRegisterSet(mIOPort, mTarget + dramConfigAddr);
            mDramI2COut         = new DramI2COutRegister(mIOPort, mTarget + dramI2COutAddr);
            mTimer2             = new Register(mIOPort, mTarget + timer2Addr);
            mTriggerStatic      = new TriggerStaticRegister(mIOPort, mTarget + triggerStaticAddr);
            mDataDelay          = new DataDelayRegisterSet(mIOPort, mTarget + dataDelayAddr);
            mSequenceAbortInterval   = new Register(mIOPort, mTarget + sequenceAbortIntervalAddr);
            mFadeControl        = new FadeControlRegister(mIOPort, mTarget + fadeControlAddr);
            mFlash              = new FlashRegisterSet(mIOPort, mTarget + flashRegistersAddr);
            mNoiseSeed          = new NoiseSeedRegisterSet(mIOPort, mTarget + noiseSeedAddr);
            mSymbolMapControl   = new SymbolMapControlRegister(mIOPort, mTarget + symbolMapControlAddr);
            mDownUpSampling     = new DownUpSamplingRegister(mIOPort, mTarget + downUpSamplingAddr);
            mPeriodicMark       = new PeriodicMarkRegisterSet(mIOPort, mTarget + periodicMarkAddr);
            // Uses the constructor arguments directly, which hold the same values as mIOPort and
            // mTarget.
            mUser               = new RegisterSet(ioPort, target + userAddr, 4);
            mStatus             = new StatusRegister(mIOPort, mTarget + statusAddr);
            mDacStatus          = new DacStatusRegister(mIOPort, mTarget + dacStatusAddr);
            mDramI2CIn          = new Register(mIOPort, mTarget + dramI2CInAddr);
            mVersion            = new Register(mIOPort, mTarget + versionAddr);
            mEvent              = new EventRegister(mIOPort, mTarget + eventAddr);
            mError              = new ErrorRegister(mIOPort, mTarget + errorAddr);
        
            // Caches sized to the full hardware tables: 4096 fields and 4096 sequences.
            mField              = new int[fieldLength];
            mFieldLength        = new int[fieldLength];
            mFieldStartAddress  = new int[fieldLength];
            // Twice symbolMapLength and blockRamLength because each entry is two words.
            mSymbolMap          = new int[symbolMapLength * 2];
            mSequence           = new int[sequenceLength];
            mSequenceRepeats    = new int[sequenceLength];
            mBlockRam           = new int[blockRamLength * 2];

            // SerialBus receives this TxFpga, and SlugBus and IQDac are built on that SerialBus,
            // so the order of these three lines matters.
            if (mHwType == HardwareType.Scb) {
                mSerialBus          = new SerialBus(mIOPort, this);
                mSlugBus            = new SlugBus(mSerialBus, mIOPort);
                mIQDac              = new IQDac(mSerialBus);
            }

            mControl.ForceIdle  = 1; // put in idle so DRAM can initialize
        }

        /// <summary>
        /// Pushes the configuration through the FPGA's own port.
        /// </summary>
        public void Apply(bool force) {
            Apply(mIOPort, force);
        }

        /// <summary>
        /// Applies each configuration register or set in turn to the given port. Command, the event
        /// and resume registers, Flash, DramConfig, the DRAM address and length registers, and the
        /// 0x400 block are not in the list; they are written by their own code paths. Passing
        /// another port sends the same cached settings there.
        /// </summary>
        public void Apply(IPort port, bool force) {

            // Control goes first, then the mux, the triggers and signal masks, and the rest,
            // ending with the periodic mark set.
            mControl.Apply(port, force);
            mMux.Apply(port, force);
            mTriggerSet.Apply(port, force);
            mSignal.Apply(port, force);
            mLevelStretch.Apply(port, force);
            mSyncControl.Apply(port, force);
            mSequenceSignal.Apply(port, force);
            mFeldsparMarkDelay.Apply(port, force);
            mTimer.Apply(port, force);
            mErrorMask.Apply(port, force);
            mDacConstant.Apply(port, force);
            mTimer2.Apply(port, force);
            mTriggerStatic.Apply(port, force);
            mDataDelay.Apply(port, force);
            mSequenceAbortInterval.Apply(port, force);
            mFadeControl.Apply(port, force);
            mNoiseSeed.Apply(port, force);
            mSymbolMapControl.Apply(port, force);
            mDownUpSampling.Apply(port, force);
            mPeriodicMark.Apply(port, force);
        }

        /// <summary>
        /// Reads each listed register back into its cached value, including the command, event,
        /// status and DRAM config registers that Apply skips. The DRAM address and length
        /// registers, both DRAM I2C registers and Flash are not read.
        /// </summary>
        public void UpdateFromHardware() {
            mCommand.Read();
            mControl.Read();
            mMux.Read(); 
            mInterruptMask.Read();
            mEventClear.Read();
            mResume.Read();
            mTriggerSet.Read(); 
            mSignal.Read(); 
            mLevelStretch.Read();
            mSyncControl.Read();
            mSequenceSignal.Read();
            mFeldsparMarkDelay.Read();
            mTimer.Read();
            mErrorMask.Read();
            mDacConstant.Read();
            mDramConfig.Read();
            mTimer2.Read();
            mTriggerStatic.Read();
            mDataDelay.Read();
            mSequenceAbortInterval.Read();
            mFadeControl.Read();
            mNoiseSeed.Read(); 
            mSymbolMapControl.Read();
            mDownUpSampling.Read();
            mPeriodicMark.Read();
            mUser.Read();
            mStatus.Read();
            mDacStatus.Read();
            mVersion.Read();    
            mEvent.Read();
            mError.Read();
        }
        /// <summary>
        /// Sets one bit of the DMA command bits 4-6: stream 1 gives 1 &lt;&lt; 4 = 0x10, stream 2
        /// gives 0x20 and stream 3 gives 0x40. The &amp; 0x70 turns stream 0 (0x08) or anything
        /// above 3 into 0, a write with no bits set. Initialize writes 0x70 to flush all three.
        /// </summary>
        public void FlushStreamFifo(int stream) {
            int data = (1<<(stream+3)) & 0x70;
            mIOPort.WriteRegister(mTarget + dmaCmdAddr, data);
        }

        /// <summary>
        /// Writes the start address to the DRAM read address register first, so the read begins
        /// there, then streams the segment in with the overload below.
        /// </summary>
        public void ReadDram<T>(int address, ArraySegment<T> data) {
            mDramReadAddress.Write(address);
            ReadDram(data);
        }

        /// <summary>
        /// Reads whole 32-byte blocks from DRAM into the segment through the window-3 read FIFO.
        /// DramEn is switched on for the transfer if it was off and switched back afterwards. T
        /// must be a primitive type, because Buffer.ByteLength throws for any other array.
        /// </summary>
        public void ReadDram<T>(ArraySegment<T> data) {
            // Bytes per element: a double[] gives 8, a short[] gives 2. An empty array makes this
            // divide by zero.
            int elementByteLength = System.Buffer.ByteLength(data.Array)/data.Array.Length;    // compute the number of bytes in each array element
            int byteOffset = data.Offset * elementByteLength;
            int byteCount = data.Count * elementByteLength;
            // Rounds down to a multiple of 32 bytes: 100 becomes 96, and anything under 32 becomes
            // 0.
            byteCount &= ~0x1F;
            // True when DRAM was disabled. In that case this call enables it now and disables it
            // again at the end; if it was already on it is left alone.
            bool enabledDRAM = (mControl.DramEn == 0);
            if(enabledDRAM) {
                mControl.DramEn = 1;
                Control.Apply(true);
            }
            // For 96 bytes this is 96/8 - 4 = 8, so the register gets the number of 8-byte blocks
            // minus 4.
            mDramReadLength.Write(byteCount/8-4);     // read length in number of 8 byte blocks
            int wordCount = byteCount/4;
            // An int[] target is filled in place at the segment's int index. Other element types
            // go through a temporary int buffer and a byte copy.
            int[] dataToRead = data.Array as int[];
            if(dataToRead != null) {
                // byteOffset/4 turns the byte offset into an int index; for an int[] the element
                // size is 4, so this equals data.Offset.
                int intOffset = byteOffset/4;
                mIOPort.ReadFifo(Port.BuildTarget(Port.TX, 3, 0), wordCount, dataToRead, intOffset);
            }
            else {
                // The temporary buffer holds exactly the rounded byte count, and BlockCopy places
                // it at the segment's byte offset in the caller's array.
                dataToRead = new int[wordCount];
                mIOPort.ReadFifo(Port.BuildTarget(Port.TX, 3, 0), wordCount, dataToRead, 0); // read data from dram 
                // copy into the caller's type T array
                System.Buffer.BlockCopy(dataToRead, 0, data.Array, byteOffset, byteCount);
            }
            
            if(enabledDRAM) {
                mControl.DramEn = 0;
                Control.Apply(true);
            }
        }
        /// <summary>
        /// Writes the segment to DRAM from the given start address in chunks of at most 64 KiB. It
        /// uses the same 32-byte rounding and the same temporary DramEn switching as ReadDram.
        /// Every chunk goes to the same dramDataAddr target.
        /// </summary>
        public void WriteDram<T>(int address, ArraySegment<T> data) {

            int elementByteLength = System.Buffer.ByteLength(data.Array)/data.Array.Length;    // compute the number of bytes in each array element
            int byteOffset = data.Offset * elementByteLength;
            int byteCount = data.Count * elementByteLength;
            // As in ReadDram, trailing bytes past the last full 32-byte block are not written.
            byteCount &= ~0x1F;
            bool enabledDRAM = (mControl.DramEn == 0);
            if(enabledDRAM) { 
                mControl.DramEn = 1;
                Control.Apply(true);
            }
            // The address register is written once, before the first chunk, and not again per
            // chunk.
            mDramWriteAddress.Write(address);
            int[] dataToWrite = data.Array as int[];
            bool isOtherType = (dataToWrite == null);
            // For non-int element types one scratch buffer of min(64 KiB, byteCount) bytes,
            // converted to ints by >> 2, is reused for every chunk.
            if(isOtherType) {
                dataToWrite = new int[Math.Min(dramDataLimit, byteCount) >> 2];
            }
            int remainingByteCount = byteCount;
            int intOffset = byteOffset / 4;
            // Example: 150000 bytes rounds to 149984 and goes out as 16384, 16384 and 4728 words
            // (65536 + 65536 + 18912 bytes). An empty or sub-32-byte segment skips the loop but
            // still switches DramEn on and off if it was off.
            while(remainingByteCount > 0) {
                int wordCount = Math.Min(remainingByteCount, dramDataLimit) >> 2;
                if(isOtherType) {
                    // intOffset*4 turns the int index back into a byte offset into data.Array.
                    // Only the first wordCount words of the scratch buffer are sent.
                    System.Buffer.BlockCopy(data.Array, intOffset*4, dataToWrite, 0, wordCount*4);
                    mIOPort.Write(Port.BuildTarget(Port.TX, 0, dramDataAddr), wordCount, dataToWrite);
                }
                else {
                    // For an int[] no copy is made; the port reads wordCount ints from the
                    // caller's array at intOffset.
                    mIOPort.Write(Port.BuildTarget(Port.TX, 0, dramDataAddr), wordCount, dataToWrite, intOffset); // write data to dram 
                }
                // Both the offset and the remaining count advance by the words just sent. Since
                // byteCount is a multiple of 32, the count reaches exactly zero.
                intOffset += wordCount;
                remainingByteCount -= (wordCount * 4);
            }
            if(enabledDRAM) {
                mControl.DramEn = 0;
                Control.Apply(true);
            }
        }
        /// <summary>
        /// Copies length units of DRAM from srcAddr to dstAddr in blocks of up to 256 units through
        /// a 512-int buffer; one unit is two ints, 8 bytes. Before the loop it closes the
        /// processor-bound mux paths from FeldA, FeldB, Arb and Dsp, flushes stream 3, pulses
        /// DramEn and opens the Dram-to-proc path. Afterwards it waits and restores the saved mux
        /// Enable and DramEn value.
        /// </summary>
        public void MoveDram(int srcAddr, int dstAddr, int length) {
            int[] data = new int[512];  // move 2048 bytes per call
            // Reads the mux first so the saved Enable is taken from the device, not from an older
            // cached value.
            mMux.Read();
            TxMuxConnections oldEnable = mMux.Enable;
            mMux.Enable &= ~(TxMuxConnections.FromFeldA_ToProc | TxMuxConnections.FromFeldB_ToProc | TxMuxConnections.FromArb_ToProc | TxMuxConnections.FromDsp_ToProc);
            mMux.Apply(false);
            // 0x40 is the value FlushStreamFifo(3) would write.
            mIOPort.WriteRegister(Port.BuildTarget(Port.TX, 0, dmaCmdAddr), 0x40);
            int state = mControl.DramEn;
            // DramEn is set to 0 and then 1 with two separate Applies, giving an off-to-on change
            // even when it was already on. Leaving it at 1 also means ReadDram and WriteDram find
            // DRAM enabled and do not switch it per block.
            mControl.DramEn = 0;
            mControl.Apply(false);
            mControl.DramEn = 1;
            mControl.Apply(false);
            mMux.Enable |= TxMuxConnections.FromDram_ToProc;
            mMux.Apply(false);
            int remainingLength = length;
            while(remainingLength > 0) {
                // Example: length 600 runs blocks of 256, 256 and 88 units, and the last segment
                // is 176 ints, 704 bytes. A block under 4 units is less than 32 bytes, and
                // ReadDram/WriteDram round it to nothing.
                int clearBlockSize = Math.Min(remainingLength, 0x100);
                ArraySegment<int> dataSegment = new ArraySegment<int>(data, 0, clearBlockSize*2);
                ReadDram<int>(srcAddr, dataSegment);
                WriteDram<int>(dstAddr, dataSegment);
                // Addresses advance by the number of units just moved, so srcAddr and dstAddr step
                // in the same units as length.
                srcAddr += clearBlockSize;
                dstAddr += clearBlockSize;
                remainingLength -= clearBlockSize;
            }
            // A short port wait comes after the last block and before the mux and DramEn are put
            // back to the values saved at the start.
            mIOPort.Wait(2);
            mMux.Enable = oldEnable;
            mMux.Apply(false);
            mControl.DramEn = state;
            mControl.Apply(false);
        }
    
        /// <summary>
        /// Copies the segment into the mBlockRam cache at entry address, 8 bytes per entry, widens
        /// mBlockRamCount to cover it, and writes just those words to the device. Example: address
        /// 10 with 16 ints (64 bytes) lands at byte 80 of the cache, raises the count to at least
        /// 18, and sends 16 words to blockRamAddr + 80 starting from mBlockRam[20].
        /// </summary>
        public void WriteBlockRam<T>(int address, ArraySegment<T> data) {
            // Despite its name this is a byte offset: BlockCopy and the hardware address both take
            // bytes, and intOffset/4 below is the int index.
            int intOffset = address * 8;
            int elementByteLength = System.Buffer.ByteLength(data.Array)/data.Array.Length;    // compute the number of bytes in each array element
            int byteOffset = data.Offset * elementByteLength;
            int byteCount = data.Count * elementByteLength;
            System.Buffer.BlockCopy(data.Array, byteOffset, mBlockRam, intOffset, byteCount);
            // Counts 8-byte entries in use and is capped at mBlockRam.Length/2 = 4096. byteCount/8
            // rounds down, so a trailing half entry is not counted.
            mBlockRamCount = Math.Min(mBlockRam.Length/2, Math.Max(mBlockRamCount, address + byteCount/8));  // mBlock ram is two words per element
            // Only the words just copied are sent, at the matching byte offset inside the block
            // RAM window.
            mIOPort.Write(Port.BuildTarget(Port.TX, 0, (uint)(blockRamAddr + intOffset)), byteCount/4, mBlockRam, intOffset/4);
            
        }
        /// <summary>
        /// Moves length 8-byte entries inside the cache from srcAddr to dstAddr and writes the
        /// destination range to the device as length*2 words. mBlockRamCount is not changed here,
        /// so a later SetArb still sends only entries below the existing count.
        /// </summary>
        public void MoveBlockRam(int srcAddr, int dstAddr, int length) {
            System.Buffer.BlockCopy(mBlockRam, srcAddr*8, mBlockRam, dstAddr*8, length*8);
            uint target = Port.BuildTarget(Port.TX, 0, blockRamAddr + (uint)(dstAddr*8));
            mIOPort.Write(target, length*2, mBlockRam, dstAddr*2);
        }
        public void SetArb() {
            SetArb(mIOPort);
        }
        /// <summary>
        /// Sends each cached table to its window when its count is positive, always starting at the
        /// table's first entry. The symbol map and block RAM go out as two words per entry; the
        /// three field tables and two sequence tables as one word per entry. A count of 0 skips
        /// that table.
        /// </summary>
        public void SetArb(IPort port) {
            if(mSymbolMapSize > 0)  {
                // Example: 100 symbol map entries send 200 words from mSymbolMap[0].
                port.Write(Port.BuildTarget(Port.TX, 0, symbolMapAddr),  mSymbolMapSize*2, mSymbolMap);
            }
            if(mFieldCount > 0)  {
                // The three field tables are written with the same count, so entry i of each
                // describes the same field.
                port.Write(Port.BuildTarget(Port.TX, 0, fieldParameterAddr),   mFieldCount, mField);
                port.Write(Port.BuildTarget(Port.TX, 0, fieldLengthAddr),      mFieldCount, mFieldLength); // Field Length
                port.Write(Port.BuildTarget(Port.TX, 0, fieldStartAddr),       mFieldCount, mFieldStartAddress); // Field Start Address
            }
            if(mSequenceCount > 0) {
                // Sequences and SequenceRepeats share mSequenceCount in the same way, one list
                // word and one repeats word per entry.
                port.Write(Port.BuildTarget(Port.TX, 0, sequenceAddr),         mSequenceCount, mSequence);
                port.Write(Port.BuildTarget(Port.TX, 0, sequenceRepeatsAddr),  mSequenceCount, mSequenceRepeats);
            }
            if(mBlockRamCount > 0) {
                port.Write(Port.BuildTarget(Port.TX, 0, blockRamAddr),         mBlockRamCount*2, mBlockRam);
            }
        }
        
        /// <summary>
        /// Runs the static start-up sequence on this FPGA's port, then reloads mControl so its
        /// cache matches the control word the device now holds. It then sets up DRAM from the SPD
        /// bytes, which throws if those bytes fail the range checks.
        /// </summary>
        public void Initialize() {
            Initialize(mIOPort, mHwType);
            mControl.Read();
            ConfigureDram();
        }

        /// <summary>
        /// Brings the FPGA out of reset with a fixed series of raw writes, holding the port mutex
        /// and inside a buffering block. Targets are built with Port.BuildTarget(Port.TX, 0,
        /// offset) rather than an instance target, which lets this method be static. The control
        /// word starts as force-idle with resets held, and the reset bits are cleared in stages
        /// with waits between.
        /// </summary>
        public static void Initialize(IPort pPort, HardwareType hwType) {
            // Holding the port mutex for the whole sequence keeps other users of pPort from
            // interleaving their writes with these.
            pPort.Mutex.WaitOne();
            try {
                pPort.BeginBuffering();
                int data;
                uint target = Port.BuildTarget(Port.TX, 0, controlAddr); // window 3, block 0, control register
                // 0xFC002 is ForceIdle (bit 1) plus bits 14-19 of ControlRegister: DacFifoRst,
                // DacRst, DacDcmRst, FeldsparReset, FeldsparPllReset and FeldsparDcmReset.
                data = 0xFC002;
                pPort.WriteRegister(target, data);  // force idle, hold resets
                // Clearing 0x60000 drops bits 17 and 18, giving 0x9C002. On Scb hardware DacRst
                // (0x8000) is also cleared, giving 0x94002.
                data &=  ~0x60000;
                if(hwType == HardwareType.Scb) data &= ~0x8000;

                pPort.WriteRegister(target, data);  // release feldspar and pll resets
                pPort.WriteRegister(Port.BuildTarget(Port.TX, 0, 0x8104), 0xE1A6);  // Disable trigger for ilb status propagation
                if(hwType == HardwareType.Scb) {
                    pPort.WriteRegister(Port.BuildTarget(Port.TX, 0, crfsBridgeAddr), 0x15000);      // Write CRFS bridge register to defaults
                    pPort.WriteRegister(Port.BuildTarget(Port.TX, 0, crfsWriteAddr), 0x180);       // Write CRFS register (address 0x40, write data 0x00)
                    pPort.WriteRegister(Port.BuildTarget(Port.TX, 0, crfsWriteAddr), 0x340);       // Write CRFS PLL register (address 0x00, write data 0x40)
                }

                pPort.Wait(1000);

                // Scb hardware waits an extra 200000 after the 1000 above, so both waits apply
                // there.
                if(hwType == HardwareType.Scb) pPort.Wait(200000);  // wait for clock and crfs to be stable
                // Clears DacDcmRst and FeldsparDcmReset, bits 16 and 19: 0x9C002 becomes 0x0C002,
                // or 0x04002 on Scb.
                data &= ~0x90000; // remove dcm resets
                pPort.WriteRegister(target, data);
                pPort.Wait(63);
                // Clearing 0xC000 drops DacFifoRst and DacRst, leaving only ForceIdle from the
                // start word. Then 0x20000 sets FeldsparReset again, so 0x22002 is written,
                // followed by 0x00002 once the bit is cleared.
                data &= ~0xC000;
                data |= 0x20000;
                pPort.WriteRegister(target, data);  // reset, FeldsparResetReg
                data &= ~0x20000;
                pPort.WriteRegister(target, data);  // remove reset
                // Pulses sync control bit 7 (RefAlignEn) and then bit 10 (DacAlignSel), each set
                // for one wait and then cleared.
                uint syncTarget = Port.BuildTarget(Port.TX, 0, syncControlAddr);
                pPort.WriteRegister(syncTarget, 0x0080);
                pPort.Wait(1);
                pPort.WriteRegister(syncTarget, 0x0000);
                pPort.WriteRegister(syncTarget, 0x0400);  
                pPort.Wait(1);
                pPort.WriteRegister(syncTarget, 0x0000);
                // clear mux 
                int[] muxData = new int[3];
                // Three zero words cover the Enable, Pause and Flow mux registers in one write.
                pPort.Write(Port.BuildTarget(Port.TX, 0, muxAddr), 3, muxData);
                // flush stream fifos
                pPort.WriteRegister(Port.BuildTarget(Port.TX, 0, dmaCmdAddr), 0x70);  // write dma cmd[6:4]; 1<<stream + 3
                // 0x28 is bits 3 and 5, so the control word becomes 0x2A with ForceIdle still set.
                data |= 0x28;            // DramEn, SyncEn
                pPort.WriteRegister(target, data);
                // FlashRst is bit 21. It is set and cleared in two writes, giving one reset pulse
                // with the rest of the word unchanged.
                data |= 0x00200000;            // flash reset assert
                pPort.WriteRegister(target, data);
                data &= ~0x00200000;            // flash reset deassert
                pPort.WriteRegister(target, data);
                
                uint errorTarget = Port.BuildTarget(Port.TX, 0, 0x10C);
                pPort.WriteRegister(errorTarget, 5);                
                pPort.Wait(12); // wait for potential CRFS_BRIDGE error to occur
                // -1 sets all 32 bits in the value sent to the error address here and to the event
                // address on the next line.
                pPort.WriteRegister(Port.BuildTarget(Port.TX, 0, errorAddr), -1);     // clear errors
                pPort.WriteRegister(Port.BuildTarget(Port.TX, 0, eventAddr), -1);     // clear events
                // Ends the buffering started at the top, after the last write of the sequence.
                pPort.EndBuffering();
            }
            finally
            {
                // Released in finally, so the mutex is freed even when a write inside the block
                // throws.
                pPort.Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Reads 128 SPD bytes from the DRAM module through the mux and read FIFO, then loads
        /// default DRAM settings into mDramConfig. It overwrites those defaults with values
        /// computed from the SPD bytes and throws if any value is out of range. On success it sets
        /// mDramSize and pulses InitializeMemory through two forced Applies.
        /// </summary>
        private void ConfigureDram() {
            // While the SPD data is read only the SPD-to-proc path is enabled and nothing is
            // paused. Enable is cleared again right after the read.
            mMux.Enable = TxMuxConnections.FromSpd_ToProc;   // mux Spd to proc
            mMux.Pause = TxMuxConnections.None;
            mMux.Apply(true);
            // 0x20 is CommandRegister.Bits.DramSpdRead.
            mCommand.Write(0x20);   // read spd
            int[] data = new int[32];
            // 32 words, 128 bytes, come back through the same window-3 FIFO target that ReadDram
            // uses.
            mIOPort.ReadFifo(Port.BuildTarget(Port.TX, 3, 0), 32, data, 0, 500, null);    // read in data from spd
            mMux.Enable = TxMuxConnections.None;
            mMux.Apply(true);
            
            byte[] spd = new byte[128];
            // Buffer.BlockCopy copies the words' bytes in host memory order, so on a little-endian
            // host spd[0] is the low byte of data[0].
            Buffer.BlockCopy(data, 0, spd, 0, 128);
            // banks is spd[13] times 2^spd[4], divided by 8. It is used only to pick the Faw
            // window: 37.5 when it equals 1024, 50 otherwise.
            int banks = spd[13] * (1 << spd[4]) / 8;
            // spd[12] & 7 indexes a six-entry table: 0 gives 1, 1 gives 0.25, 2 gives 0.5, 3 gives
            // 2, 4 gives 4 and 5 gives 8. An index of 6 or 7 throws IndexOutOfRangeException.
            double refreshRate = new double[] {1, 0.25, 0.5, 2, 4, 8}[spd[12] & 0x07];   // refresh rate multiplier

            // Defaults for every field. The SPD block below overwrites BankBits, RowBits, ColBits
            // and every timing field except Al and Cl. So only the register 0 settings, Al, Cl and
            // StartupDelay keep the values set here.
            mDramConfig.OdtRdMapCs1 = 0;            // odt read map
            mDramConfig.OdtRdMapCs0 = 0;
            mDramConfig.OdtWrMapCs1 = 2;            // odt map
            mDramConfig.OdtWrMapCs0 = 1;
            mDramConfig.ReadToWrite = 2;                         // read to write command delay (Xilinx min)
            mDramConfig.ReadToRead = 2;
            mDramConfig.WriteToWrite = 2;                        // write to write command delay (Xilinx min)
            mDramConfig.Mrd = 2;
            mDramConfig.AutoRefreshEn = 1;                       // auto refresh enable
            mDramConfig.TwoTSelCycle = 1;
            mDramConfig.TwoT = 1;                                // 2T timing enabled
            mDramConfig.Qoff = 0;                                // qoff
            mDramConfig.PchPowerDown = 0;                        // precharge powerdown mode
            mDramConfig.Rtt = 1;                                 // termination resistance = 75 ohm
            mDramConfig.Rdqs = 0;                                // rdqs
            mDramConfig.Ds = 0;                                  // full/reduced drive strength (normal)
            mDramConfig.Bt = 0;                                  // bisection type (normal)
            mDramConfig.Bl = 1;                                  // burst length = 4
            mDramConfig.RegDimm = 0;                             // rdimm mode
            mDramConfig.BankBits = 1;
            mDramConfig.RowBits = 3;
            mDramConfig.ColBits = 5;
            mDramConfig.Wtr = 2;                                 // write to read timing in cycles
            mDramConfig.Wr = 3;                                  // write recovery time in cycles
            mDramConfig.Al = 0;                                  // additive latency in cycles
            mDramConfig.Cl = 4;
            mDramConfig.Rtp = 2;
            mDramConfig.Rp = 3;                                  // precharge to activate interval
            mDramConfig.Rrd = 2;                                 // active to active/auto refresh
            mDramConfig.Rcd = 3;                                 // active to read/write interval
            mDramConfig.Xsnr = 28;                               // self refresh exit to non read
            mDramConfig.Rfc = 26;
            mDramConfig.RefPer = 1436;
            mDramConfig.Faw = 8;                                 // four activate window
            mDramConfig.Ras = 9;
            mDramConfig.Rc = 12;
            // 38080 fits the 17-bit StartupDelay field, whose maximum is 131071.
            mDramConfig.StartupDelay = 38080;                    // startup delay in cycles
            // SetRegister takes the value first and the index second, so this writes 0 to the
            // whole of register 4. That clears InitializeMemory, the resets, SelfRefresh,
            // PowerDown, AltCfg and DllDisable before AltCfg is set below.
            mDramConfig.SetRegister(0, 4);                         // dram config register 4 clear

            // spd[0] must be at least 128, and spd[17] must be 4 or 8. The | between the bools
            // evaluates both sides.
            bool speedError = (spd[0] < 128) | (spd[17] != 4 && spd[17] != 8);
            // A value of 4 gives BankBits 0, any other value gives 1.
            mDramConfig.BankBits = (spd[17] == 4) ? 0 : 1;       // determine banks
            speedError |= (spd[3] < 13) || (spd[3] > 15);
            // spd[3] from 13 to 15 gives RowBits 2 to 4. spd[4] from 8 to 12 gives ColBits 3 to 7
            // on the next lines. Both fit their 3-bit fields.
            mDramConfig.RowBits = spd[3] - 11;                   // row bits = spd[3]
            speedError |= (spd[4] < 8) || (spd[4] > 12);
            mDramConfig.ColBits = spd[4] - 5;                    // column bits = spd[4]
            int wtrCycles, wrCycles, rtpCycles, rpCycles, rrdCycles, rcdCycles;
            int xsnrCycles, rfcCycles, refPerCycles, fawCycles, rasCycles, rcCycles;
            // Each check assigns the cycle count inside the left operand of ||, so the assignment
            // always runs and the value is stored even when the check fails. Example: spd[37] = 30
            // gives ceil(30/20.0) = ceil(1.5) = 2, inside the allowed 2 to 3.
            speedError |= ((wtrCycles = (int)Math.Ceiling(spd[37]/20.0)) > 3) || (wtrCycles < 2);  
            mDramConfig.Wtr = wtrCycles;
            speedError |= ((wrCycles = (int)Math.Ceiling(spd[36]/20.0)) > 6) || (wrCycles < 2);
            mDramConfig.Wr = wrCycles;
            speedError |= ((rtpCycles = (int)Math.Ceiling(spd[38]/20.0)) > 3) || (rtpCycles < 2);
            mDramConfig.Rtp = rtpCycles;
            // Rp is the one divide-by-20 timing allowed down to 1 cycle; the others need at least
            // 2.
            speedError |= ((rpCycles = (int)Math.Ceiling(spd[27]/20.0)) > 6) || (rpCycles < 1);
            mDramConfig.Rp = rpCycles;
            speedError |= ((rrdCycles = (int)Math.Ceiling(spd[28]/20.0)) > 4) || (rrdCycles < 2);
            mDramConfig.Rrd = rrdCycles;
            speedError |= ((rcdCycles = (int)Math.Ceiling(spd[29]/20.0)) > 6) || (rcdCycles < 2);
            mDramConfig.Rcd = rcdCycles;
            // Xsnr and Rfc both come from spd[42]. With spd[42] = 105, Xsnr is ceil(115/5) = 23
            // and Rfc is ceil(105/5) = 21, each allowed 6 to 63 within its 8-bit field.
            speedError |= ((xsnrCycles = (int)Math.Ceiling((spd[42]+10)/5.0)) > 63) || (xsnrCycles < 6);
            mDramConfig.Xsnr = xsnrCycles;
            speedError |= ((rfcCycles = (int)Math.Ceiling((spd[42])/5.0)) > 63) || (rfcCycles < 6);
            mDramConfig.Rfc = rfcCycles;
            // Only the rate multiplier feeds this one: 1 gives 15625/5 = 3125, 0.5 gives 1562 once
            // the int cast drops .5, and 8 gives 25000. All fit the 16-bit RefPer.
            speedError |= ((refPerCycles = (int)(refreshRate*15625/5)) > 65535) || (refPerCycles < 10);
            mDramConfig.RefPer = refPerCycles;
            // ceil(37.5/5) = 8 when banks is 1024, otherwise ceil(50/5) = 10; both pass the 7 to
            // 20 check.
            speedError |= ((fawCycles = (int)Math.Ceiling(((banks==1024) ? 37.5 : 50.0)/5.0)) > 20) || (fawCycles < 7);
            mDramConfig.Faw = fawCycles;
            // Ras and Rc divide by 5, not 20: spd[30] = 45 gives 9 Ras cycles and spd[41] = 60
            // gives 12 Rc cycles.
            speedError |= ((rasCycles = (int)Math.Ceiling(spd[30]/5.0)) > 22) || (rasCycles < 4);
            mDramConfig.Ras = rasCycles;
            speedError |= ((rcCycles = (int)Math.Ceiling(spd[41]/5.0)) > 24) || (rcCycles < 5);
            mDramConfig.Rc = rcCycles;
            // Thrown after all fields are set but before any Apply and before mDramSize is
            // computed. So this method sends none of these values to the device, and mDramSize
            // keeps its earlier value.
            if(speedError) throw new Exception("Tx FPGA DRAM SPD data is invalid.  Using default configuration.");

            // Example: spd[31] = 0x01 gives 8, and 8 << 24 = 134217728 per rank. With spd[5] & 7 =
            // 1 there are two ranks and mDramSize is 268435456. In a 32-bit int, << 24 keeps only
            // the low eight bits of rankDensity.
            int rankDensity = (spd[31] << 3) | (spd[31] >> 5);
            int ranks = (spd[5] & 0x07) + 1;
            mDramSize = (rankDensity << 24) * ranks;

            //////////////////// DRAM Initialization //////////////////////////////
            
            mDramConfig.AltCfg = 1;
            // InitializeMemory is set and applied, then cleared and applied, each Apply forced.
            // The bit is pulsed while AltCfg stays at 1.
            mDramConfig.InitializeMemory = 1;                      // dram jedec initialization and 200 cycle delay
            mDramConfig.Apply(true);
            mDramConfig.InitializeMemory= 0;
            mDramConfig.Apply(true);
       }
        
    }
}
