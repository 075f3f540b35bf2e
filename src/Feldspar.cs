/*
 * Models one signal-processing block reached through an IPort at the base address target. Register
 * objects cache each control word at a fixed byte offset, and stored arrays hold filter
 * coefficients and gate profiles. Callers set fields directly or through helpers such as
 * SetResamplerRatio, SetUserClockFrequency, SetPhaseNoise and SetFilterCoefficients. They then
 * call Apply, which sends the registers and any changed coefficient blocks as one buffered batch
 * under the port mutex. PhaseShift, TimeShift and Trigger write the port at once instead.
 * ReadState captures a state snapshot through the trigger word, and UpdateFromState copies that
 * snapshot back into the register objects.
 */
namespace Agilent.CommonBaseband.HWControl
{
    using System;
    using Agilent.CommonBaseband.HWControl;
    using Agilent.CommonBaseband.DspLib;

    /// <summary>Values of the FMode registers' Function field: a filter loads and runs its coefficients only as Filter.</summary>
    public enum FilterFunctions { Bypass = 0, Filter = 1 }

    /// <summary>
    /// The address constants below are word indexes, not byte addresses. A register's byte address
    /// is target plus its index times four. That is the offset each register object gets in the
    /// constructor, and it is why PhaseShift and TimeShift shift an index left by two.
    /// </summary>
    public class Feldspar
    {
        #region Fields

        // region sizes

        private const int gateLength = 513;
        /// <summary>
        /// Total coefficient words for filter 1; the A and B arrays get half each, 4096 words. That
        /// is exactly what Apply writes at the largest TapCount of 7 in an odd mode: length 2^10,
        /// so (1024 + 1024) * 2.
        /// </summary>
        private const int filt1CoefLength = 8192;
        /// <summary>
        /// Total coefficient words for filter 2, again split into two 1024-word arrays. TapCount 7
        /// gives Apply a length of 2^8 = 256, and an odd mode then writes (256 + 256) * 2 = 1024
        /// words.
        /// </summary>
        private const int filt2CoefLength = 2048;

        // register offsets

        private const int GateA_Addr = 0;
        private const int GateB_Addr = 1;

        /// <summary>
        /// Indexes 2 and 3 are the only ones in 0..62 that ReadState's read order leaves out, so
        /// those two slots of a state array keep whatever the caller put there.
        /// </summary>
        private const int Filt1Addr = 2;
        private const int Filt2Addr = 3;

        private const int FMode1Addr = 4;
        private const int FMode2Addr = 5;
        private const int OfdmAddr = 6;

        private const int ModeA_Addr = 7;
        /// <summary>
        /// Each LO and resampler group takes three words (modulus, fine, coarse), and the word
        /// right after the group is its Delta word. For example, LO1A_Addr 8 + 3 = 11 =
        /// LO1ADelta_Addr, which is the slot PhaseShift writes.
        /// </summary>
        private const int LO1A_Addr = 8;
        private const int LO1ADelta_Addr = 11;
        private const int LO2A_Addr = 12;
        private const int LO2ADelta_Addr = 15;
        private const int PhaseNoiseA_Addr = 16;
        private const int ResamplerA_Addr = 17;
        /// <summary>
        /// Time delta, scale, magnitude and offset groups each take two words, hence the steps of
        /// two up to OffsetOutA_Addr 28 and the B bank starting at 30.
        /// </summary>
        private const int TimeDeltaA_Addr = 20;
        private const int ScaleA_Addr = 22;
        private const int MagnitudeA_Addr = 24;
        private const int OffsetInA_Addr = 26;
        private const int OffsetOutA_Addr = 28;

        /// <summary>
        /// Bank B repeats bank A's layout 23 words later: ModeA 7 becomes ModeB 30, and ResamplerA
        /// 17 becomes ResamplerB 40.
        /// </summary>
        private const int ModeB_Addr = 30;
        private const int LO1B_Addr = 31;
        private const int LO1BDelta_Addr = 34;
        private const int LO2B_Addr = 35;
        private const int LO2BDelta_Addr = 38;
        private const int PhaseNoiseB_Addr = 39;
        private const int ResamplerB_Addr = 40;
        private const int TimeDeltaB_Addr = 43;
        private const int ScaleB_Addr = 45;
        private const int MagnitudeB_Addr = 47;
        private const int OffsetInB_Addr = 49;
        private const int OffsetOutB_Addr = 51;

        /// <summary>
        /// The user-clock resampler spans indexes 53 to 56, and ReadState reads back all four of
        /// those words.
        /// </summary>
        private const int UserClockResamplerAddr = 53;
        private const int UserClockTimeDeltaAddr = 57;

        private const int ClockAddr = 58;
        private const int NoiseConfigAddr = 59;
        private const int SeedAddr = 60;
        /// <summary>
        /// Mark0Addr, 61, also serves as a count: ReadState reads Mark0Addr words, one for each
        /// entry of its read order.
        /// </summary>
        private const int Mark0Addr = 61;
        private const int Mark1Addr = 62;

        /// <summary>
        /// Index 63 is byte offset 0xFC, the word written by Trigger, ReadStatus and ReadState. No
        /// register object is built for it.
        /// </summary>
        private const int TriggerAddr = 63;

        // region base-addresses and offsets

        private const int Filt1RegionOffset = 0x4000;
        /// <summary>
        /// Block-write offsets added to target in Apply. Filter 1 coefficients go to target +
        /// 0x4000 and filter 2 coefficients to target + 0x2000, with a filter's A and B arrays both
        /// sent to the same address.
        /// </summary>
        private const int Filt2RegionOffset = 0x2000;

        // misc

        private const int NO_INCREMENT = 2;

        private const int FELDSPAR_BASE = 0;
        private const int FELDSPAR_OFFSET = 0x2000;

        // baseband interface port

        private IPort ioPort;
        /// <summary>
        /// Base byte address of the block. The constructor adds each register's offset to it, and
        /// Apply, PhaseShift, TimeShift, Trigger, ReadStatus and ReadState address the port
        /// relative to it.
        /// </summary>
        private uint target;

        #endregion

        #region Storage Arrays

        // storage

        int[] gateA, gateB;
        int[] filt1ACoef, filt1BCoef;
        int[] filt2ACoef, filt2BCoef;

        /// <summary>
        /// Dirty flags for the two coefficient blocks. They start true and are set again by the
        /// coefficient property setters. Apply clears one only after writing its block, so the
        /// first Apply with Function set to Filter sends the coefficients.
        /// </summary>
        private bool filt1NeedApply = true;
        private bool filt2NeedApply = true;

        #endregion

        #region Enums

        /// <summary>
        /// Values 0..3 fill the two-bit Mode field of both FMode registers. Apply reads two facts
        /// from the value: an odd value (Complex, General) doubles the coefficient word count, and
        /// a value above 1 (DualReal, General) also sends the B array. EstimateInputFilterLatency
        /// returns a nonzero latency only for General.
        /// </summary>
        public enum FilterModes
        {
            Real,
            Complex,
            DualReal,
            General
        }


        /// <summary>
        /// Bits in the Trigger register which are implemented by Feldspar.
        /// </summary>
        [Flags]
        public enum TriggerBits
        {
            /// <summary>
            /// Each member is a single bit, so members can be OR'd into one trigger word. Bits
            /// 0x100 and 0x8000 are absent here and are used by TriggerRegister commands instead.
            /// </summary>
            Immediate0 = 0x1,
            Immediate1 = 0x2,
            Arm0 = 0x4,
            Arm1 = 0x8,

            ClearMark0 = 0x10,
            ClearMark1 = 0x20,

            /// <summary>
            /// ReadState writes 0x40 and ReadStatus writes 0x80 as literals; these equal
            /// StartStateOutput and StartStatusOutput.
            /// </summary>
            StartStateOutput = 0x40,
            StartStatusOutput = 0x80,

            AlignOut0 = 0x200,
            AlignOut1 = 0x400,
            CancelAlignOut = 0x800,

            AlignIn0 = 0x1000,
            AlignIn1 = 0x2000,
            CancelAlignIn = 0x4000
        };


        /// <summary>
        /// Chooses which pair of stored arrays SetFilterCoefficients fills: Filter1 selects the
        /// 4096-word arrays and Filter2 the 1024-word arrays.
        /// </summary>
        public enum FeldsparFilter
        {
            Filter1 = 0,
            Filter2 = 1
        }


        /// <summary>
        /// Commands written through <see cref="Trigger(IPort, int)"/>, beside the <see cref="TriggerBits"/>.
        /// </summary>
        public static class TriggerRegister
        {
            /// <summary>
            /// CaptureState is the same bit as TriggerBits.StartStateOutput, the value ReadState
            /// writes. The three reset commands use bits that TriggerBits leaves free: 0x100,
            /// 0x8000 and 0x10000.
            /// </summary>
            public const int CaptureState = (int)TriggerBits.StartStateOutput;
            public const int ResetFilter = 0x100;
            public const int ResetDecimator = 0x8000;
            public const int ResetResampleTime = 0x10000;
        }

        /// <summary>Addresses of the state words pushed to the capture tags after a CaptureState trigger.</summary>
        public enum StateCaptureIndex
        {
            StatusFlags, Phase0, Phase1, Complex0, Complex1, OneTwoThreeFirCount, CtlrCntrPltMascDone
        }

        /// <summary>Where the RTSA histogram's frequency index starts, in the measurement block's HistPosI field.</summary>
        public enum HistogramIndexStart { Start = 0 }
        /// <summary>Where the RTSA histogram's amplitude starts, in the HistPosQ field.</summary>
        public enum HistogramAmplitudeStart { Start = 0 }
        /// <summary>The histogram index step, in the HistInc field.</summary>
        public enum HistogramIndexStep { Step = 1 }

        /// <summary>Values of the Mode register's Mult2Select field.</summary>
        public enum Copy2Modes { Bypass = 0, Scale = 1 }
        /// <summary>Values of the Mode register's ScaleMode field.</summary>
        public enum ScaleModes { None = 0, Scale = 1 }


        #region FPGA register sets

        /// <summary>
        /// Fields of the filter-1 mode word, each given as a shift plus an unshifted mask. They
        /// pack without gaps from Mode in bits 0-1 up to Input at bit 23, so the word uses bits 0
        /// to 23. Every property passes its shift and mask to the base GetField or SetField.
        /// </summary>
        public class FMode1Register : Register
        {
            public const int ModeShift = 0;
            public const int ModeMask = 3;

            /// <summary>
            /// Function holds a FilterFunctions value. Apply writes this filter's coefficients only
            /// when Function equals Filter (1).
            /// </summary>
            public const int FunctionShift = 2;
            public const int FunctionMask = 3;

            public const int FastUpdateShift = 4;
            public const int FastUpdateMask = 1;

            /// <summary>
            /// TapCount sets filter 1's length for Apply and EstimateInputFilterLatency as
            /// 2^(TapCount + 3), so the field's range 0..7 gives lengths 8 to 1024.
            /// </summary>
            public const int TapCountShift = 5;
            public const int TapCountMask = 7;

            public const int RepeatModeShift = 8;
            public const int RepeatModeMask = 3;

            public const int RepeatCountShift = 10;
            public const int RepeatCountMask = 15;

            public const int InterpolationShift = 14;
            public const int InterpolationMask = 7;

            public const int BOutShift = 17;
            public const int BOutMask = 7;

            public const int AOutShift = 20;
            public const int AOutMask = 1;

            public const int DecimateShift = 21;
            public const int DecimateMask = 3;

            public const int InputShift = 23;
            public const int InputMask = 1;


            /// <summary>
            /// target here is the register's own byte address, already offset from the block base
            /// by the Feldspar constructor.
            /// </summary>
            internal FMode1Register(IPort ioPort, uint target)
                : base(ioPort, target)
            { }


            #region Properties

            /// <summary>
            /// Casts the raw two-bit field straight to FilterModes; each of the four possible field
            /// values has a named member.
            /// </summary>
            public Feldspar.FilterModes Mode
            {
                get
                {
                    return ((Feldspar.FilterModes)GetField(ModeShift, ModeMask));
                }

                set
                {
                    SetField((int)value, ModeShift, ModeMask);
                }
            }

            public int Function
            {
                get
                {
                    return (GetField(FunctionShift, FunctionMask));
                }

                set
                {
                    SetField(value, FunctionShift, FunctionMask);
                }
            }

            /// <summary>
            /// Reads the one-bit field as a bool through GetFieldBoolean and writes the bool
            /// through a SetField overload.
            /// </summary>
            public bool FastUpdate
            {
                get
                {
                    return (GetFieldBoolean(FastUpdateShift, FastUpdateMask));
                }

                set
                {
                    SetField(value, FastUpdateShift, FastUpdateMask);
                }
            }

            public int TapCount
            {
                get
                {
                    return (GetField(TapCountShift, TapCountMask));
                }

                set
                {
                    SetField(value, TapCountShift, TapCountMask);
                }
            }

            public int RepeatMode
            {
                get
                {
                    return (GetField(RepeatModeShift, RepeatModeMask));
                }

                set
                {
                    SetField(value, RepeatModeShift, RepeatModeMask);
                }
            }

            public int RepeatCount
            {
                get
                {
                    return (GetField(RepeatCountShift, RepeatCountMask));
                }

                set
                {
                    SetField(value, RepeatCountShift, RepeatCountMask);
                }
            }

            public int Interpolation
            {
                get
                {
                    return (GetField(InterpolationShift, InterpolationMask));
                }

                set
                {
                    SetField(value, InterpolationShift, InterpolationMask);
                }
            }

            public int BOut
            {
                get
                {
                    return (GetField(BOutShift, BOutMask));
                }

                set
                {
                    SetField(value, BOutShift, BOutMask);
                }
            }

            public int AOut
            {
                get
                {
                    return (GetField(AOutShift, AOutMask));
                }

                set
                {
                    SetField(value, AOutShift, AOutMask);
                }
            }

            public int Decimate
            {
                get
                {
                    return (GetField(DecimateShift, DecimateMask));
                }

                set
                {
                    SetField(value, DecimateShift, DecimateMask);
                }
            }

            public int Input
            {
                get
                {
                    return (GetField(InputShift, InputMask));
                }

                set
                {
                    SetField(value, InputShift, InputMask);
                }
            }

            #endregion
        }


        /// <summary>
        /// Filter-2 mode word. It has the same Mode, Function, FastUpdate and TapCount bits as
        /// FMode1, then DecimationA in bits 8-10, DecimationB in 11-13 and SW2 in 14-16. Apply
        /// derives filter 2's length as 2^(TapCount + 1), a quarter of filter 1's length for the
        /// same field value.
        /// </summary>
        public class FMode2Register : Register
        {
            public const int ModeShift = 0;
            public const int ModeMask = 3;

            public const int FunctionShift = 2;
            public const int FunctionMask = 3;

            public const int FastUpdateShift = 4;
            public const int FastUpdateMask = 1;

            public const int TapCountShift = 5;
            public const int TapCountMask = 7;

            public const int DecimationAShift = 8;
            public const int DecimationAMask = 7;

            public const int DecimationBShift = 11;
            public const int DecimationBMask = 7;

            public const int SW2Shift = 14;
            public const int SW2Mask = 7;


            internal FMode2Register(IPort ioPort, uint target)
                : base(ioPort, target)
            { }


            #region Properties

            public Feldspar.FilterModes Mode
            {
                get
                {
                    return ((Feldspar.FilterModes)GetField(ModeShift, ModeMask));
                }

                set
                {
                    SetField((int)value, ModeShift, ModeMask);
                }
            }

            public int Function
            {
                get
                {
                    return (GetField(FunctionShift, FunctionMask));
                }

                set
                {
                    SetField(value, FunctionShift, FunctionMask);
                }
            }

            public bool FastUpdate
            {
                get
                {
                    return (GetFieldBoolean(FastUpdateShift, FastUpdateMask));
                }

                set
                {
                    SetField(value, FastUpdateShift, FastUpdateMask);
                }
            }

            public int TapCount
            {
                get
                {
                    return (GetField(TapCountShift, TapCountMask));
                }

                set
                {
                    SetField(value, TapCountShift, TapCountMask);
                }
            }

            public int DecimationA
            {
                get
                {
                    return (GetField(DecimationAShift, DecimationAMask));
                }

                set
                {
                    SetField(value, DecimationAShift, DecimationAMask);
                }
            }

            public int DecimationB
            {
                get
                {
                    return (GetField(DecimationBShift, DecimationBMask));
                }

                set
                {
                    SetField(value, DecimationBShift, DecimationBMask);
                }
            }

            public int SW2
            {
                get
                {
                    return (GetField(SW2Shift, SW2Mask));
                }

                set
                {
                    SetField(value, SW2Shift, SW2Mask);
                }
            }

            #endregion
        }


        /// <summary>
        /// OFDM word: CyclicBufferLength in bits 0-10 (0..2047), Offset in bits 11-21 with the same
        /// range, and a one-bit Direction at bit 22. Bits between the fields and above 22 belong to
        /// no property.
        /// </summary>
        public class OfdmRegister : Register
        {
            public const int CyclicBufferLengthShift = 0;
            public const int CyclicBufferLengthMask = 0x7ff;

            public const int OffsetShift = 11;
            public const int OffsetMask = 0x7ff;

            public const int DirectionShift = 22;
            public const int DirectionMask = 0x1;


            internal OfdmRegister(IPort ioPort, uint target)
                : base(ioPort, target)
            { }


            #region Properties

            public int CyclicBufferLength
            {
                get
                {
                    return (GetField(CyclicBufferLengthShift, CyclicBufferLengthMask));
                }

                set
                {
                    SetField(value, CyclicBufferLengthShift, CyclicBufferLengthMask);
                }
            }

            public int Offset
            {
                get
                {
                    return (GetField(OffsetShift, OffsetMask));
                }

                set
                {
                    SetField(value, OffsetShift, OffsetMask);
                }
            }

            public int Direction
            {
                get
                {
                    return (GetField(DirectionShift, DirectionMask));
                }

                set
                {
                    SetField(value, DirectionShift, DirectionMask);
                }
            }

            #endregion
        }


        /// <summary>
        /// Per-channel mode word, one instance for each bank: Mult2Select bits 0-1, Mult1Select
        /// 2-3, ScaleMode 4, BurstMode 5, DecimationOctaves 6-10, OutputType 11-12, FmScale 13-16,
        /// Modulation 17-18, ResamplerMode 19 and ResamplerBW 20.
        /// </summary>
        public class ModeRegister : Register
        {
            public const int Mult2SelectShift = 0;
            public const int Mult2SelectMask = 3;

            public const int Mult1SelectShift = 2;
            public const int Mult1SelectMask = 3;

            public const int ScaleModeShift = 4;
            public const int ScaleModeMask = 1;

            public const int BurstModeShift = 5;
            public const int BurstModeMask = 1;

            public const int DecimationOctavesShift = 6;
            public const int DecimationOctavesMask = 31;

            public const int OutputTypeShift = 11;
            public const int OutputTypeMask = 3;

            public const int FmScaleShift = 13;
            public const int FmScaleMask = 15;

            public const int ModulationShift = 17;
            public const int ModulationMask = 3;

            public const int ResamplerModeShift = 19;
            public const int ResamplerModeMask = 1;

            public const int ResamplerBWShift = 20;
            public const int ResamplerBWMask = 1;


            internal ModeRegister(IPort ioPort, uint target)
                : base(ioPort, target)
            { }


            #region Properties

            public int Mult2Select
            {
                get
                {
                    return (GetField(Mult2SelectShift, Mult2SelectMask));
                }

                set
                {
                    SetField(value, Mult2SelectShift, Mult2SelectMask);
                }
            }

            public int Mult1Select
            {
                get
                {
                    return (GetField(Mult1SelectShift, Mult1SelectMask));
                }

                set
                {
                    SetField(value, Mult1SelectShift, Mult1SelectMask);
                }
            }

            public int ScaleMode
            {
                get
                {
                    return (GetField(ScaleModeShift, ScaleModeMask));
                }

                set
                {
                    SetField(value, ScaleModeShift, ScaleModeMask);
                }
            }

            public int BurstMode
            {
                get
                {
                    return (GetField(BurstModeShift, BurstModeMask));
                }

                set
                {
                    SetField(value, BurstModeShift, BurstModeMask);
                }
            }

            public int DecimationOctaves
            {
                get
                {
                    return (GetField(DecimationOctavesShift, DecimationOctavesMask));
                }

                set
                {
                    SetField(value, DecimationOctavesShift, DecimationOctavesMask);
                }
            }

            public int OutputType
            {
                get
                {
                    return (GetField(OutputTypeShift, OutputTypeMask));
                }

                set
                {
                    SetField(value, OutputTypeShift, OutputTypeMask);
                }
            }

            public int FmScale
            {
                get
                {
                    return (GetField(FmScaleShift, FmScaleMask));
                }

                set
                {
                    SetField(value, FmScaleShift, FmScaleMask);
                }
            }

            public int Modulation
            {
                get
                {
                    return (GetField(ModulationShift, ModulationMask));
                }

                set
                {
                    SetField(value, ModulationShift, ModulationMask);
                }
            }

            public int ResamplerMode
            {
                get
                {
                    return (GetField(ResamplerModeShift, ResamplerModeMask));
                }

                set
                {
                    SetField(value, ResamplerModeShift, ResamplerModeMask);
                }
            }

            public int ResamplerBW
            {
                get
                {
                    return (GetField(ResamplerBWShift, ResamplerBWMask));
                }

                set
                {
                    SetField(value, ResamplerBWShift, ResamplerBWMask);
                }
            }

            #endregion
        }


        /// <summary>
        /// Three consecutive words holding one coarse, fine and modulus triple as produced by
        /// CalculateCFM. Modulus is stored first, Fine second and Coarse third. UpdateFromState
        /// reads a snapshot back in that same order.
        /// </summary>
        public class CfmRegisterGroup : RegisterSet
        {
            public const int ModulusOffset = 0;
            public const int FineOffset = 1;
            public const int CoarseOffset = 2;

            public const int CfmRegisterGroupSize = 3;


            public CfmRegisterGroup(IPort ioPort, uint target)
                : base(ioPort, target, CfmRegisterGroupSize)
            { }


            #region Properties

            /// <summary>
            /// TimeShift reads ResamplerA or ResamplerB Coarse from this cached value, not from the
            /// port. The cache therefore has to match the device, for example after Apply or
            /// UpdateFromState.
            /// </summary>
            public int Coarse
            {
                get
                {
                    return GetRegister(CoarseOffset);
                }

                set
                {
                    SetRegister(value, CoarseOffset);
                }
            }

            public int Fine
            {
                get
                {
                    return GetRegister(FineOffset);
                }

                set
                {
                    SetRegister(value, FineOffset);
                }
            }

            public int Modulus
            {
                get
                {
                    return GetRegister(ModulusOffset);
                }

                set
                {
                    SetRegister(value, ModulusOffset);
                }
            }

            #endregion
        }


        /// <summary>
        /// Holds three mantissa and exponent pairs computed by SetPhaseNoise: Nc in bits 0-3 with
        /// Mc in 4-8, Nb in 9-11 with Mb in 12-16, and Na in 17-19 with Ma in 20-23. The mask
        /// widths match SetPhaseNoise's clipping: Nb and Na go up to 7, Nc and Ma up to 15, Mb and
        /// Mc up to 31.
        /// </summary>
        public class PhaseNoiseRegister : Register
        {
            public const int NcShift = 0;
            public const int NcMask = 15;

            public const int McShift = 4;
            public const int McMask = 31;

            public const int NbShift = 9;
            public const int NbMask = 7;

            public const int MbShift = 12;
            public const int MbMask = 31;

            public const int NaShift = 17;
            public const int NaMask = 7;

            public const int MaShift = 20;
            public const int MaMask = 15;

            internal PhaseNoiseRegister(IPort ioPort, uint target)
                : base(ioPort, target)
            { }


            #region Properties

            public int Nc
            {
                get
                {
                    return (GetField(NcShift, NcMask));
                }

                set
                {
                    SetField(value, NcShift, NcMask);
                }
            }

            public int Mc
            {
                get
                {
                    return (GetField(McShift, McMask));
                }

                set
                {
                    SetField(value, McShift, McMask);
                }
            }

            public int Nb
            {
                get
                {
                    return (GetField(NbShift, NbMask));
                }

                set
                {
                    SetField(value, NbShift, NbMask);
                }
            }

            public int Mb
            {
                get
                {
                    return (GetField(MbShift, MbMask));
                }

                set
                {
                    SetField(value, MbShift, MbMask);
                }
            }

            public int Na
            {
                get
                {
                    return (GetField(NaShift, NaMask));
                }

                set
                {
                    SetField(value, NaShift, NaMask);
                }
            }

            public int Ma
            {
                get
                {
                    return (GetField(MaShift, MaMask));
                }

                set
                {
                    SetField(value, MaShift, MaMask);
                }
            }

            #endregion
        }


        /// <summary>
        /// Two words, Repeat then Delta. TimeShift writes the same pair straight to the port as
        /// dat[0] and dat[1], without going through these cached fields.
        /// </summary>
        public class ResamplerTimeShiftRegisterGroup : RegisterSet
        {
            public const int RepeatOffset = 0;
            public const int DeltaOffset = 1;

            public const int ResamplerTimeShiftRegisterGroupSize = 2;


            public ResamplerTimeShiftRegisterGroup(IPort ioPort, uint target)
                : base(ioPort, target, ResamplerTimeShiftRegisterGroupSize)
            { }


            #region Properties

            public int Repeat
            {
                get
                {
                    return GetRegister(RepeatOffset);
                }

                set
                {
                    SetRegister(value, RepeatOffset);
                }
            }

            public int Delta
            {
                get
                {
                    return GetRegister(DeltaOffset);
                }

                set
                {
                    SetRegister(value, DeltaOffset);
                }
            }

            #endregion
        }


        public class IQRegisterGroup : RegisterSet
        {
            public const int QOffset = 0;
            public const int IOffset = 1;

            public const int IQRegisterGroupSize = 2;


            public IQRegisterGroup(IPort ioPort, uint target)
                : base(ioPort, target, IQRegisterGroupSize)
            { }


            #region Properties

            public int I
            {
                get
                {
                    return GetRegister(IOffset);
                }

                set
                {
                    SetRegister(value, IOffset);
                }
            }

            public int Q
            {
                get
                {
                    return GetRegister(QOffset);
                }

                set
                {
                    SetRegister(value, QOffset);
                }
            }

            #endregion
        }


        /// <summary>
        /// Low threshold in the first word and High in the second.
        /// </summary>
        public class MagThresholdRegisterGroup : RegisterSet
        {
            public const int LowOffset = 0;
            public const int HighOffset = 1;

            public const int MagThresholdRegisterGroupSize = 2;


            public MagThresholdRegisterGroup(IPort ioPort, uint target)
                : base(ioPort, target, MagThresholdRegisterGroupSize)
            { }


            #region Properties

            public int Low
            {
                get
                {
                    return GetRegister(LowOffset);
                }

                set
                {
                    SetRegister(value, LowOffset);
                }
            }

            public int High
            {
                get
                {
                    return GetRegister(HighOffset);
                }

                set
                {
                    SetRegister(value, HighOffset);
                }
            }

            #endregion
        }


        /// <summary>
        /// Period takes bits 0-22 and Disable bit 23. SetUserClockFrequency sets the whole word at
        /// once: 1 &lt;&lt; 23 disables the clock with period 0, and otherwise it writes n with
        /// Disable clear.
        /// </summary>
        public class ClockRegister : Register
        {
            public const int PeriodShift = 0;
            public const int PeriodMask = 0x7fffff;

            public const int DisableShift = 23;
            public const int DisableMask = 0x1;


            internal ClockRegister(IPort ioPort, uint target)
                : base(ioPort, target)
            { }


            #region Properties

            public int Period
            {
                get
                {
                    return (GetField(PeriodShift, PeriodMask));
                }

                set
                {
                    SetField(value, PeriodShift, PeriodMask);
                }
            }

            public int Disable
            {
                get
                {
                    return (GetField(DisableShift, DisableMask));
                }

                set
                {
                    SetField(value, DisableShift, DisableMask);
                }
            }

            #endregion
        }


        /// <summary>
        /// Noise and coding word: NoiseMaskA in bits 0-3, NoiseMaskB 4-7, CrestFactor 8-9, Rounding
        /// 10, UserClockCoding 11, NoiseMaskClock 12-14, FifoThreshold 15-19, InputCoding 20 and
        /// OutputCoding 21.
        /// </summary>
        public class NoiseConfigRegister : Register
        {
            public const int NoiseMaskAShift = 0;
            public const int NoiseMaskAMask = 15;

            public const int NoiseMaskBShift = 4;
            public const int NoiseMaskBMask = 15;

            public const int CrestFactorShift = 8;
            public const int CrestFactorMask = 3;

            public const int RoundingShift = 10;
            public const int RoundingMask = 1;

            public const int UserClockCodingShift = 11;
            public const int UserClockCodingMask = 1;

            public const int NoiseMaskClockShift = 12;
            public const int NoiseMaskClockMask = 7;

            public const int FifoThresholdShift = 15;
            public const int FifoThresholdMask = 31;

            public const int InputCodingShift = 20;
            public const int InputCodingMask = 1;

            public const int OutputCodingShift = 21;
            public const int OutputCodingMask = 1;


            internal NoiseConfigRegister(IPort ioPort, uint target)
                : base(ioPort, target)
            { }


            #region Properties

            public int NoiseMaskA
            {
                get
                {
                    return (GetField(NoiseMaskAShift, NoiseMaskAMask));
                }

                set
                {
                    SetField(value, NoiseMaskAShift, NoiseMaskAMask);
                }
            }

            public int NoiseMaskB
            {
                get
                {
                    return (GetField(NoiseMaskBShift, NoiseMaskBMask));
                }

                set
                {
                    SetField(value, NoiseMaskBShift, NoiseMaskBMask);
                }
            }

            public int CrestFactor
            {
                get
                {
                    return (GetField(CrestFactorShift, CrestFactorMask));
                }

                set
                {
                    SetField(value, CrestFactorShift, CrestFactorMask);
                }
            }

            public int Rounding
            {
                get
                {
                    return (GetField(RoundingShift, RoundingMask));
                }

                set
                {
                    SetField(value, RoundingShift, RoundingMask);
                }
            }

            public int UserClockCoding
            {
                get
                {
                    return (GetField(UserClockCodingShift, UserClockCodingMask));
                }

                set
                {
                    SetField(value, UserClockCodingShift, UserClockCodingMask);
                }
            }

            public int NoiseMaskClock
            {
                get
                {
                    return (GetField(NoiseMaskClockShift, NoiseMaskClockMask));
                }

                set
                {
                    SetField(value, NoiseMaskClockShift, NoiseMaskClockMask);
                }
            }

            public int FifoThreshold
            {
                get
                {
                    return (GetField(FifoThresholdShift, FifoThresholdMask));
                }

                set
                {
                    SetField(value, FifoThresholdShift, FifoThresholdMask);
                }
            }

            public int InputCoding
            {
                get
                {
                    return (GetField(InputCodingShift, InputCodingMask));
                }

                set
                {
                    SetField(value, InputCodingShift, InputCodingMask);
                }
            }

            public int OutputCoding
            {
                get
                {
                    return (GetField(OutputCodingShift, OutputCodingMask));
                }

                set
                {
                    SetField(value, OutputCodingShift, OutputCodingMask);
                }
            }

            #endregion
        }


        /// <summary>
        /// One-bit flags that all share Mask. Delay flags sit on bits 0-12, reset flags on 13-16
        /// and 18-21, CaptureStatus on 22 and AutoArm on 23; no property uses bit 17. Each property
        /// reads or writes 0 or 1 in its own bit.
        /// </summary>
        public class MarkRegister : Register
        {
            public const int DelayFilter1CoefficientsShift = 0;
            public const int DelayFilter2CoefficientsShift = 1;
            public const int DelayLO1FrequencyShift = 2;
            public const int DelayLO1PhaseShift = 3;
            public const int DelayLO2FrequencyShift = 4;
            public const int DelayLO2PhaseShift = 5;
            public const int DelayResamplerRatioShift = 6;
            public const int DelayResamplerTimeShift = 7;
            public const int DelayUserClockRatioShift = 8;
            public const int DelayUserClockTimeShift = 9;
            public const int DelayModulationShift = 10;
            public const int DelayScaleShift = 11;
            public const int DelayOffsetShift = 12;

            public const int ResetLO1PhaseShift = 13;
            public const int ResetLO2PhaseShift = 14;
            public const int ResetResamplerTimeShift = 15;
            public const int ResetUserClockTimeShift = 16;
            public const int ResetDecimationCounterShift = 18;
            public const int ResetFilter1FftCounterShift = 19;
            public const int ResetFilter2FftOfdmCounterShift = 20;
            public const int ResetFilter2DecimateCountShift = 21;

            public const int CaptureStatusShift = 22;
            public const int AutoArmShift = 23;

            public const int Mask = 0x1;


            internal MarkRegister(IPort ioPort, uint target)
                : base(ioPort, target)
            { }


            #region Properties

            public int DelayFilter1Coefficients
            {
                get
                {
                    return (GetField(DelayFilter1CoefficientsShift, Mask));
                }

                set
                {
                    SetField(value, DelayFilter1CoefficientsShift, Mask);
                }
            }

            public int DelayFilter2Coefficients
            {
                get
                {
                    return (GetField(DelayFilter2CoefficientsShift, Mask));
                }

                set
                {
                    SetField(value, DelayFilter2CoefficientsShift, Mask);
                }
            }

            public int DelayLO1Frequency
            {
                get
                {
                    return (GetField(DelayLO1FrequencyShift, Mask));
                }

                set
                {
                    SetField(value, DelayLO1FrequencyShift, Mask);
                }
            }

            public int DelayLO1Phase
            {
                get
                {
                    return (GetField(DelayLO1PhaseShift, Mask));
                }

                set
                {
                    SetField(value, DelayLO1PhaseShift, Mask);
                }
            }

            public int DelayLO2Frequency
            {
                get
                {
                    return (GetField(DelayLO2FrequencyShift, Mask));
                }

                set
                {
                    SetField(value, DelayLO2FrequencyShift, Mask);
                }
            }

            public int DelayLO2Phase
            {
                get
                {
                    return (GetField(DelayLO2PhaseShift, Mask));
                }

                set
                {
                    SetField(value, DelayLO2PhaseShift, Mask);
                }
            }

            public int DelayResamplerRatio
            {
                get
                {
                    return (GetField(DelayResamplerRatioShift, Mask));
                }

                set
                {
                    SetField(value, DelayResamplerRatioShift, Mask);
                }
            }

            public int DelayResamplerTime
            {
                get
                {
                    return (GetField(DelayResamplerTimeShift, Mask));
                }

                set
                {
                    SetField(value, DelayResamplerTimeShift, Mask);
                }
            }

            public int DelayUserClockRatio
            {
                get
                {
                    return (GetField(DelayUserClockRatioShift, Mask));
                }

                set
                {
                    SetField(value, DelayUserClockRatioShift, Mask);
                }
            }

            public int DelayUserClockTime
            {
                get
                {
                    return (GetField(DelayUserClockTimeShift, Mask));
                }

                set
                {
                    SetField(value, DelayUserClockTimeShift, Mask);
                }
            }

            public int DelayModulation
            {
                get
                {
                    return (GetField(DelayModulationShift, Mask));
                }

                set
                {
                    SetField(value, DelayModulationShift, Mask);
                }
            }

            public int DelayScale
            {
                get
                {
                    return (GetField(DelayScaleShift, Mask));
                }

                set
                {
                    SetField(value, DelayScaleShift, Mask);
                }
            }

            public int DelayOffset
            {
                get
                {
                    return (GetField(DelayOffsetShift, Mask));
                }

                set
                {
                    SetField(value, DelayOffsetShift, Mask);
                }
            }

            public int ResetLO1Phase
            {
                get
                {
                    return (GetField(ResetLO1PhaseShift, Mask));
                }

                set
                {
                    SetField(value, ResetLO1PhaseShift, Mask);
                }
            }

            public int ResetLO2Phase
            {
                get
                {
                    return (GetField(ResetLO2PhaseShift, Mask));
                }

                set
                {
                    SetField(value, ResetLO2PhaseShift, Mask);
                }
            }

            public int ResetResamplerTime
            {
                get
                {
                    return (GetField(ResetResamplerTimeShift, Mask));
                }

                set
                {
                    SetField(value, ResetResamplerTimeShift, Mask);
                }
            }

            public int ResetUserClockTime
            {
                get
                {
                    return (GetField(ResetUserClockTimeShift, Mask));
                }

                set
                {
                    SetField(value, ResetUserClockTimeShift, Mask);
                }
            }

            public int ResetDecimationCounter
            {
                get
                {
                    return (GetField(ResetDecimationCounterShift, Mask));
                }

                set
                {
                    SetField(value, ResetDecimationCounterShift, Mask);
                }
            }

            public int ResetFilter1FftCounter
            {
                get
                {
                    return (GetField(ResetFilter1FftCounterShift, Mask));
                }

                set
                {
                    SetField(value, ResetFilter1FftCounterShift, Mask);
                }
            }

            public int ResetFilter2FftOfdmCounter
            {
                get
                {
                    return (GetField(ResetFilter2FftOfdmCounterShift, Mask));
                }

                set
                {
                    SetField(value, ResetFilter2FftOfdmCounterShift, Mask);
                }
            }

            public int ResetFilter2DecimateCount
            {
                get
                {
                    return (GetField(ResetFilter2DecimateCountShift, Mask));
                }

                set
                {
                    SetField(value, ResetFilter2DecimateCountShift, Mask);
                }
            }

            public int CaptureStatus
            {
                get
                {
                    return (GetField(CaptureStatusShift, Mask));
                }

                set
                {
                    SetField(value, CaptureStatusShift, Mask);
                }
            }

            public int AutoArm
            {
                get
                {
                    return (GetField(AutoArmShift, Mask));
                }

                set
                {
                    SetField(value, AutoArmShift, Mask);
                }
            }

            #endregion
        }

        #endregion

        #endregion

        #region Registers

        /// <summary>
        /// One public register object per control word or word group. Callers change the device by
        /// setting these objects' fields and then calling Apply, which writes them in the order
        /// they are declared here.
        /// </summary>
        public FMode1Register FilterMode1;
        public FMode2Register FilterMode2;
        public OfdmRegister Ofdm;
        public ModeRegister ModeA;
        public CfmRegisterGroup LO1A;
        /// <summary>
        /// The single-word Delta registers use the plain Register type. PhaseShift writes the same
        /// addresses directly with a value scaled by 2^24 and leaves these objects as they were.
        /// </summary>
        public Register LO1ADelta;
        public CfmRegisterGroup LO2A;
        public Register LO2ADelta;
        public PhaseNoiseRegister PhaseNoiseA;
        public CfmRegisterGroup ResamplerA;
        public ResamplerTimeShiftRegisterGroup TimeDeltaA;
        public IQRegisterGroup ScaleA;
        public MagThresholdRegisterGroup MagnitudeA;
        public IQRegisterGroup OffsetInA;
        public IQRegisterGroup OffsetOutA;

        public ModeRegister ModeB;
        public CfmRegisterGroup LO1B;
        public Register LO1BDelta;
        public CfmRegisterGroup LO2B;
        public Register LO2BDelta;
        public PhaseNoiseRegister PhaseNoiseB;
        public CfmRegisterGroup ResamplerB;
        public ResamplerTimeShiftRegisterGroup TimeDeltaB;
        public IQRegisterGroup ScaleB;
        public MagThresholdRegisterGroup MagnitudeB;
        public IQRegisterGroup OffsetInB;
        public IQRegisterGroup OffsetOutB;

        public CfmRegisterGroup UserClockResampler;
        public ResamplerTimeShiftRegisterGroup UserClockTimeDelta;
        public ClockRegister Clock;
        public NoiseConfigRegister NoiseConfig;
        public Register Seed;

        /// <summary>
        /// Mark0 and Mark1 take the last two register words before the trigger word, at 0xf4 and
        /// 0xf8.
        /// </summary>
        public MarkRegister Mark0;
        public MarkRegister Mark1;

        private static int BoolToInt( bool b ) {
            return b ? 1 : 0;
        }
        #endregion

        #region Properties

        /// <summary>
        /// The getter returns a copy, so changing the returned array leaves the stored profile as
        /// it was. The setter copies into the fixed 513-word array from index 0: a longer array
        /// throws, and a shorter one leaves the remaining words as they were.
        /// </summary>
        public int[] BurstGatingProfileA
        {
            get
            {
                return (int[])gateA.Clone();
            }
            set
            {
                value.CopyTo( gateA, 0 );
            }
        }


        public int[] BurstGatingProfileB
        {
            get
            {
                return (int[])gateB.Clone();
            }
            set
            {
                value.CopyTo( gateB, 0 );
            }
        }


        /// <summary>
        /// Follows the same copy rules as the gate profiles, against the 4096-word store. Any
        /// assignment marks filter 1 for writing on the next Apply, even when the values are
        /// unchanged.
        /// </summary>
        public int[] Filter1ACoefficients
        {
            get
            {
                return (int[])filt1ACoef.Clone();
            }
            set
            {
                value.CopyTo( filt1ACoef, 0 );
                this.filt1NeedApply = true;
            }
        }


        public int[] Filter1BCoefficients
        {
            get
            {
                return (int[])filt1BCoef.Clone();
            }
            set
            {
                value.CopyTo( filt1BCoef, 0 );
                this.filt1NeedApply = true;
            }
        }


        /// <summary>
        /// Copies into the 1024-word store and marks filter 2 for the next Apply.
        /// Filter2BCoefficients below works the same way.
        /// </summary>
        public int[] Filter2ACoefficients
        {
            get
            {
                return (int[])filt2ACoef.Clone();
            }
            set
            {
                value.CopyTo( filt2ACoef, 0 );
                this.filt2NeedApply = true;
            }
        }


        public int[] Filter2BCoefficients
        {
            get
            {
                return (int[])filt2BCoef.Clone();
            }
            set
            {
                value.CopyTo( filt2BCoef, 0 );
                this.filt2NeedApply = true;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Allocates the stores and builds each register object at target plus its word index times
        /// four; for example, ModeB at index 30 gives target + 0x78. The constructor does no port
        /// I/O, so the register objects hold their base class's starting values until a caller or
        /// UpdateFromState sets them.
        /// </summary>
        public Feldspar( IPort p, uint target )
        {
            ioPort = p;
            this.target = target;

            gateA = new int[gateLength];
            gateB = new int[gateLength];
            // Each filter's A and B arrays take half of the region length: 4096 words each for
            // filter 1 and 1024 each for filter 2.
            filt1ACoef = new int[filt1CoefLength / 2];
            filt1BCoef = new int[filt1CoefLength / 2];
            filt2ACoef = new int[filt2CoefLength / 2];
            filt2BCoef = new int[filt2CoefLength / 2];

            FilterMode1 = new FMode1Register( ioPort, target + 0x10 );
            FilterMode2 = new FMode2Register( ioPort, target + 0x14 );
            Ofdm = new OfdmRegister( ioPort, target + 0x18 );

            ModeA = new ModeRegister( ioPort, target + 0x1c );
            LO1A = new CfmRegisterGroup( ioPort, target + 0x20 );
            LO1ADelta = new Register( ioPort, target + 0x2c );
            LO2A = new CfmRegisterGroup( ioPort, target + 0x30 );
            LO2ADelta = new Register( ioPort, target + 0x3c );
            PhaseNoiseA = new PhaseNoiseRegister( ioPort, target + 0x40 );
            ResamplerA = new CfmRegisterGroup( ioPort, target + 0x44 );
            TimeDeltaA = new ResamplerTimeShiftRegisterGroup( ioPort, target + 0x50 );
            ScaleA = new IQRegisterGroup( ioPort, target + 0x58 );
            MagnitudeA = new MagThresholdRegisterGroup( ioPort, target + 0x60 );
            OffsetInA = new IQRegisterGroup( ioPort, target + 0x68 );
            OffsetOutA = new IQRegisterGroup( ioPort, target + 0x70 );

            ModeB = new ModeRegister( ioPort, target + 0x78 );
            LO1B = new CfmRegisterGroup( ioPort, target + 0x7c );
            LO1BDelta = new Register( ioPort, target + 0x88 );
            LO2B = new CfmRegisterGroup( ioPort, target + 0x8c );
            LO2BDelta = new Register( ioPort, target + 0x98 );
            PhaseNoiseB = new PhaseNoiseRegister( ioPort, target + 0x9c );
            ResamplerB = new CfmRegisterGroup( ioPort, target + 0xa0 );
            TimeDeltaB = new ResamplerTimeShiftRegisterGroup( ioPort, target + 0xac );
            ScaleB = new IQRegisterGroup( ioPort, target + 0xb4 );
            MagnitudeB = new MagThresholdRegisterGroup( ioPort, target + 0xbc );
            OffsetInB = new IQRegisterGroup( ioPort, target + 0xc4 );
            OffsetOutB = new IQRegisterGroup( ioPort, target + 0xcc );

            UserClockResampler = new CfmRegisterGroup( ioPort, target + 0xd4 );
            UserClockTimeDelta = new ResamplerTimeShiftRegisterGroup( ioPort, target + 0xe4 );
            Clock = new ClockRegister( ioPort, target + 0xe8 );
            NoiseConfig = new NoiseConfigRegister( ioPort, target + 0xec );
            Seed = new Register( ioPort, target + 0xf0 );

            Mark0 = new MarkRegister( ioPort, target + 0xf4 );
            Mark1 = new MarkRegister( ioPort, target + 0xf8 );

            // The TriggerRegister is not implemented as field
            // in this class.  Use the helper function Trigger() 
            // to write it.
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes all register values to the hardware.
        /// </summary>
        public void Apply()
        {
            // Writes only changed registers, plus coefficient blocks whose dirty flag is set,
            // through this instance's own port.
            Apply( ioPort, false );
        }

        /// <summary>
        /// Writes all register values and filter coefficients to the
        /// hardware.
        /// </summary>
        /// <param name="force">
        /// If true, all values will be written to the hardware.
        /// Otherwise, only the values which have changed since last apply
        /// will be written. 
        /// </param>
        public void Apply( bool force )
        {
            Apply( ioPort, force );
        }


        /// <summary>
        /// Writes all register values and filter coefficients to the
        /// hardware.
        /// </summary>
        /// <param name="port">The port through which the changes are applied.</param>
        /// <param name="force">
        /// If true, all values will be written to the hardware.
        /// Otherwise, only the values which have changed since last apply
        /// will be written. 
        /// </param>
        public void Apply( IPort port, bool force )
        {
            // The mutex is held for the whole batch, so another Apply or a TimeShift on the same
            // port can't interleave its writes. The finally block ends buffering and releases the
            // mutex even when a write throws.
            port.Mutex.WaitOne();

            try
            {
                port.BeginBuffering();

                // Registers go out in declaration order, and the coefficient blocks follow after
                // all of them, so the FMode fields tested below match what was just written.
                FilterMode1.Apply( port, force );
                FilterMode2.Apply( port, force );
                Ofdm.Apply( port, force );

                ModeA.Apply( port, force );
                LO1A.Apply( port, force );
                LO1ADelta.Apply( port, force );
                LO2A.Apply( port, force );
                LO2ADelta.Apply( port, force );
                PhaseNoiseA.Apply( port, force );
                ResamplerA.Apply( port, force );
                TimeDeltaA.Apply( port, force );
                ScaleA.Apply( port, force );
                MagnitudeA.Apply( port, force );
                OffsetInA.Apply( port, force );
                OffsetOutA.Apply( port, force );

                ModeB.Apply( port, force );
                LO1B.Apply( port, force );
                LO1BDelta.Apply( port, force );
                LO2B.Apply( port, force );
                LO2BDelta.Apply( port, force );
                PhaseNoiseB.Apply( port, force );
                ResamplerB.Apply( port, force );
                TimeDeltaB.Apply( port, force );
                ScaleB.Apply( port, force );
                MagnitudeB.Apply( port, force );
                OffsetInB.Apply( port, force );
                OffsetOutB.Apply( port, force );

                UserClockResampler.Apply( port, force );
                UserClockTimeDelta.Apply( port, force );
                Clock.Apply( port, force );
                NoiseConfig.Apply( port, force );
                Seed.Apply( port, force );

                Mark0.Apply( port, force );
                Mark1.Apply( port, force );

                // Coefficients go out only while Function is Filter. If the filter is bypassed,
                // its dirty flag stays set, so the block is written on the first Apply after
                // Function switches to Filter. The non-short-circuit | gives the same result here
                // as ||.
                if (FilterMode1.Function == (int)FilterFunctions.Filter && (this.filt1NeedApply | force))
                {
                    int len;
                    int mode = (int)FilterMode1.Mode;
                    int oldSampleCount;

                    // calculate number of cycles to run in Capture
                    len = (1 << (FilterMode1.TapCount + 1 + 2));
                    // len is 2^(TapCount + 3). The word count adds len again for odd modes or 1
                    // otherwise, then doubles the sum. TapCount 2 gives len 32, so Complex or
                    // General writes (32 + 32) * 2 = 128 words, while Real or DualReal writes (32
                    // + 1) * 2 = 66.
                    oldSampleCount = (len + (((mode & 1) != 0) ? len : 1)) * 2;

                    // capture the new coefficients
                    filt1ACoef[0] ^= (0x100 << 14);		// coef at neg freq
                    // Bit 22 of the first word (0x100 << 14 = 0x400000) is flipped for the
                    // transfer and flipped back on the next line. The stored array ends up as it
                    // was, while the port receives the altered first word.
                    port.Write( Filt1RegionOffset + target, oldSampleCount, filt1ACoef );
                    filt1ACoef[0] ^= (0x100 << 14);		// coef at DC

                    // DualReal (2) and General (3) also send the B array, with the same word count
                    // and to the same region address.
                    if ((mode > 1))
                    {
                        // capture B coef
                        port.Write( Filt1RegionOffset + target, oldSampleCount, filt1BCoef );
                    }

                    // Cleared only after the writes, so an exception thrown by a write leaves the
                    // flag set for the next Apply.
                    this.filt1NeedApply = false;
                }

                if (FilterMode2.Function == (int)FilterFunctions.Filter && (this.filt2NeedApply | force))
                {
                    int len;
                    int mode = (int)FilterMode2.Mode;
                    int oldSampleCount;

                    // calculate number of cycles to run in Capture
                    len = (1 << (FilterMode2.TapCount + 1));
                    // Filter 2's length is 2^(TapCount + 1). TapCount 7 gives 256, and a Complex
                    // mode then writes (256 + 256) * 2 = 1024 words, the full length of
                    // filt2ACoef.
                    oldSampleCount = (len + (((mode & 1) != 0) ? len : 1)) * 2;

                    // capture the A coefficients
                    filt2ACoef[0] ^= (0x100 << 14);		// coef at neg freq
                    // Same bit-22 flip as for filter 1, undone right after the write.
                    port.Write( Filt2RegionOffset + target, oldSampleCount, filt2ACoef );
                    filt2ACoef[0] ^= (0x100 << 14);		// coef at DC

                    if (mode > 1)
                    {
                        // capture B coef
                        port.Write( Filt2RegionOffset + target, oldSampleCount, filt2BCoef );
                    }

                    this.filt2NeedApply = false;
                }
            }
            finally
            {
                // Buffering ends before the mutex is released, so the batch is finished before
                // another thread can take the port.
                port.EndBuffering();
                port.Mutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Writes a one-off phase step straight to an LO's Delta word, outside Apply's buffering
        /// and mutex. Only delta's fractional part is kept, truncated toward zero, then scaled by
        /// 2^24: 1.25 becomes 0.25 and k = 4194304, while -0.75 gives k = -12582912. channel 0
        /// selects bank A and any other value bank B; whichLO 1 selects LO1 and any other value
        /// LO2.
        /// </summary>
        public void PhaseShift( double delta, int channel, int whichLO )
        {
            delta -= (delta >= 0 ? Math.Floor( delta ) :
                                   Math.Ceiling( delta ));

            int k = (int)(Math.Round( delta * (1 << 24) ));

            int adj;

            if (channel == 0)
                adj = (whichLO == 1) ? LO1A_Addr : LO2A_Addr;
            else
                adj = (whichLO == 1) ? LO1B_Addr : LO2B_Addr;


            // The Delta word follows the three-word LO group, so index + 3 shifted left by two is
            // its byte offset. LO1A 8 gives 11 and 0x2c, and LO2B 35 gives 38 and 0x98, the same
            // offsets the constructor uses. OR-ing with target equals adding only while target has
            // none of these low bits set.
            uint paddr = target | (uint)((adj + 3) << 2);

            ioPort.WriteRegister( paddr, k );
        }


        /// <summary>
        /// Sends a time shift of delta samples, scaled by 2^22, as one remainder step plus an
        /// optional repeated step of incrementSize. The step is derived from limit, also scaled by
        /// 2^22, minus the channel's cached Coarse. channel 0 selects bank A and any other value
        /// bank B.
        /// </summary>
        public void TimeShift( double delta, int channel, double limit )
        {
            int incrementSize;
            // limit times 2^22, rounded down; a limit of 0.25 gives 1048576.
            int periodSize = Convert.ToInt32( Math.Floor( limit * (1 << 22) ) );
            delta = Math.Round( delta * (1 << 22) );

            int coarse = (channel == 0) ?
                (ResamplerA.Coarse) : ResamplerB.Coarse;

            // For a negative shift, the step is periodSize when that is below Coarse, otherwise 0,
            // minus Coarse, clamped at -2^23. With Coarse 2^22 and periodSize 1048576, the step is
            // 1048576 - 4194304 = -3145728.
            if (delta < 0)
            {
                // need a delay, so period must be negative, bounded
                // below by -2**23
                incrementSize = (periodSize < coarse) ? periodSize : 0;
                incrementSize -= coarse;
                if (incrementSize < -(1 << 23)) incrementSize = -(1 << 23);
            }
            else
            {
                // need a delay, so period must be positive,
                // bounded above by 2**23-1
                incrementSize = (periodSize > coarse) ? periodSize : (1 << 24) - 1;
                // For a zero or positive shift, the step is periodSize when that is above Coarse,
                // otherwise 2^24 - 1, minus Coarse, clamped at 2^23 - 1. With Coarse 2^22 and a
                // small limit, this gives 16777215 - 4194304 = 12582911, clamped to 8388607.
                incrementSize -= coarse;
                if (incrementSize >= (1 << 23)) incrementSize = (1 << 23) - 1;
            }

            // Number of whole steps. A delta of -2.0 (scaled to -8388608) with step -3145728 gives
            // floor(2.67) = 2. A count above 2^24 - 1 throws before anything is written.
            double repeatCount = Math.Floor( delta / incrementSize );
            if (repeatCount > ((1 << 24) - 1))
            {
                throw new ArgumentException( "TimeShift delta argument is out of range." );
            }

            Int32[] dat = new int[2];

            this.ioPort.Mutex.WaitOne();

            try
            {
                ioPort.BeginBuffering();

                // The first pair has repeat 1 and carries the remainder delta - repeatCount *
                // step. In the example that is -8388608 - 2 * -3145728 = -2097152, so the
                // remainder plus the repeated steps add up to delta.
                dat[0] = 1;
                dat[1] = (int)(delta - repeatCount * incrementSize);

                int adj = (channel == 0) ? ResamplerA_Addr : ResamplerB_Addr;
                // The Repeat and Delta pair follows the three-word resampler group. Index 17 + 3 =
                // 20 gives 0x50 for A, and 40 + 3 = 43 gives 0xac for B, matching TimeDeltaA and
                // TimeDeltaB.
                uint taddr = target | (uint)((adj + 3) << 2);

                ioPort.Write( taddr, 2, dat );

                // The repeated step is written only when at least one whole step is needed, as a
                // second pair to the same two words. The example sends {1, -2097152} and then {2,
                // -3145728}.
                if (repeatCount > 0)
                {
                    dat[0] = (int)repeatCount;
                    dat[1] = incrementSize;

                    adj = (channel == 0) ? ResamplerA_Addr : ResamplerB_Addr;
                    taddr = target | (uint)((adj + 3) << 2);

                    ioPort.Write( taddr, 2, dat );
                }

                ioPort.EndBuffering();
            }
            finally
            {
                this.ioPort.Mutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Converts a ratio into the coarse, fine and modulus triple at 2^22 scale and stores it in
        /// the channel's cached group (channel 0 for A, any other value for B). This method does no
        /// I/O; Apply sends the triple. A ratio of 1.0 gives Coarse 4194304, and since there is no
        /// fractional part, Fine and Modulus are 0.
        /// </summary>
        public void SetResamplerRatio( double rr, int channel )
        {
            int c, f, m;

            CalculateCFM( rr * (1 << 22), out c, out f, out m );

            if (channel == 0) {
                this.ResamplerA.Coarse = c;
                this.ResamplerA.Fine = f;
                this.ResamplerA.Modulus = m;
            }
            else {
                this.ResamplerB.Coarse = c;
                this.ResamplerB.Fine = f;
                this.ResamplerB.Modulus = m;
            }
        }


        /// <summary>
        /// A ratio of zero or less disables the user clock. Otherwise the ratio is capped at 0.4
        /// and split into a whole period count n, stored in Clock, and a rate r = 2(n + 1) * ratio,
        /// stored in UserClockResampler as a 2^22-scaled triple. Only cached fields change; Apply
        /// sends them.
        /// </summary>
        public void SetUserClockFrequency( double frequencyRatio )
        {
            int n;
            double r;
            int c, f, m;

            // check for disabled state
            if (frequencyRatio <= 0)
            {
                // Sets the Disable bit 23 with period 0. Modulus keeps its old value, because only
                // Coarse and Fine are cleared.
                this.Clock.Value = (1 << 23);
                this.UserClockResampler.Coarse = (0);
                this.UserClockResampler.Fine = (0);
            }
            else {
                if (frequencyRatio > 0.4)
                    frequencyRatio = 0.4;


                // Ratios up to 1/6 use n = floor(1 / (3 * ratio)) - 1, capped at the 23-bit period
                // maximum; larger ratios use n = 0. For ratio 0.1, floor(3.33) = 3, so n = 2.
                if (frequencyRatio <= 1.0 / 6.0)
                {
                    n = (int)(Math.Floor( 1.0 / 3.0 / frequencyRatio )) - 1;
                    if (n > ((1 << 23) - 1))
                    {
                        n = ((1 << 23) - 1);
                    }
                }
                else
                {
                    n = 0;
                }


                // Whenever n is not capped, r stays between 1/3 and 0.8. Ratio 0.1 gives r = 2 * 3
                // * 0.1 = 0.6, and ratio 0.3 with n = 0 also gives 0.6.
                r = 2.0 * (n + 1) * frequencyRatio;

                // 0.6 * 2^22 is about 2516582.4, so Coarse is 2516582 and the leftover 0.4 becomes
                // the fine and modulus pair.
                CalculateCFM( r * (1 << 22), out c, out f, out m );

                this.UserClockResampler.Coarse = c;
                this.UserClockResampler.Fine = f;
                this.UserClockResampler.Modulus = m;

                // Writing n as the whole word clears the Disable bit; n fits the 23-bit Period
                // field because of the cap above.
                this.Clock.Value = n;
            }
        }

        /// <summary>
        /// Splits x into a whole part c and a fraction approximated as f/d, with d at most 2^24,
        /// and stores m as 2^24 - d. An exactly whole x gives f = m = 0.
        /// </summary>
        public void CalculateCFM( double x, out int c, out int f, out int m )
        {
            // Adding 2^-25 before flooring makes a value less than 2^-25 below an integer count as
            // that integer, which then takes the f = m = 0 branch.
            c = (int)Math.Floor( x + 1.0 / (1 << 25) );

            // For x = 10.5, c = 10 and DoubleToRational(0.5) returns 1/2, so f = 1 and m = 2^24 -
            // 2 = 16777214.
            if (x > c)
            {
                DoubleToRational( x - c, (1 << 24), out f, out m );
                m = (1 << 24) - m;
            }
            else
            {
                f = 0;
                m = 0;
            }
        }


        /// <summary>
        /// Given a number between 0 and 1, compute a numerator and denominator
        /// of a fraction approximating it.  Maximum denominator is given.
        /// </summary>
        public void DoubleToRational
        (
            Double number,
            Int32 dmax,
            out Int32 numerator,
            out Int32 denominator
        )
        {
            Double v, w, z;
            // num/den hold the previous continued-fraction convergent and i/nextNum the current
            // one. They start as 1/0 and as the whole part over 1.
            Int32 num = 1, den = 0, i, nextNum = 1;

            v = Math.Abs( number );
            i = (Int32)Math.Floor( v );
            v -= i;

            while (v > 0)
            {
                // Each pass takes the next term w and forms the next convergent. For 0.5, the only
                // term is 2: it moves i to 1 and nextNum to 2, after which v is 0 and the loop
                // ends.
                v = 1 / v;
                w = Math.Floor( v );
                if (w == 0) break;
                z = den + w * nextNum;
                // When the next denominator would exceed dmax, the largest semiconvergent, whose
                // denominator den + n * nextNum stays within dmax, is tried. It is kept only if it
                // is strictly closer to number than the current convergent.
                if (z > dmax)
                {
                    // answer is either <= dmax or between den & z
                    Int32 n = (dmax - den) / nextNum;
                    if (n == 0) break;
                    Int32 d = den + n * nextNum;
                    Int32 t = num + n * i;
                    if (Math.Abs( t / (Double)d - number ) >= Math.Abs( i / (Double)nextNum - number )) break;
                    i = t;
                    nextNum = d;
                    break;
                }
                den = nextNum;
                nextNum = (Int32)z;
                Int32 tt = num + (Int32)w * i;
                num = i;
                i = tt;
                v -= w;
            }
            // The loop works on the absolute value; the sign of number is put back only on the
            // numerator here.
            numerator = number < 0 ? -i : i;
            denominator = nextNum;
        }


        /// <summary>
        /// Splits x into a fraction and an exponent by editing its IEEE 754 bits, with x = fraction
        /// * 2^exponent for normal values. The sign and the 52 mantissa bits are kept and the
        /// exponent field is forced to 0x3fe, which puts the fraction's magnitude in [0.5, 1). For
        /// x = 6, the fraction is 0.75 and the exponent is 0x401 - 0x3fe = 3. Zero returns 0 and 0.
        /// </summary>
        public static void FractionExponent( double x, out double fraction, out int exponent )
        {
            if (x == 0)
            {
                fraction = 0;
                exponent = 0;
                return;
            }

            long xraw = BitConverter.DoubleToInt64Bits( x );
            fraction = BitConverter.Int64BitsToDouble( (xraw & unchecked((long)0x800fffffffffffff)) | (long)0x3fe0000000000000 );
            // Shifting right by 52 and masking with 0x7ff drops the sign bit and leaves the biased
            // exponent.
            exponent = (int)(xraw >> 52) & 0x7ff;
            exponent -= 0x3fe;
        }


        /// <summary>
        /// Turns a level Lmid, a sample rate Fs and two frequencies f1 and f2 into three mantissa
        /// and exponent pairs for the channel's PhaseNoise word. Each value is quantised to a 3- or
        /// 4-bit rounded fraction with an implied leading term, using FractionExponent. Only the
        /// cached register changes.
        /// </summary>
        public void SetPhaseNoise( double Lmid, double Fs, double f1, double f2, int channel )
        {
            int Ma, Na, Mb, Nb, Mc, Nc;

            // With t = 1 - cos(2*pi*f/Fs), the value is sqrt(t(t + 2)) - t; this line computes it
            // for f2 and the code below does the same for f1. For f2 = Fs/4, t = 1 and v2 =
            // sqrt(3) - 1, about 0.732.
            double temp = 1.0 - Math.Cos( 2 * Math.PI * f2 / Fs );
            double v2 = Math.Sqrt( temp * (temp + 2) ) - temp;
            double fraction;
            int exponent;

            FractionExponent( v2, out fraction, out exponent );

            // Quantises v2 to (8 + Nb) / 2^(Mb + 4). The fraction times 16 rounds to 8..16, and 8
            // is subtracted. For 0.732 the exponent is 0, so Mb = 0 and Nb = 12 - 8 = 4, giving
            // 12/16 = 0.75. A rounded fraction of 16 moves up to the next power of two with Nb 0.
            Mb = -exponent;
            Nb = (int)Math.Floor( (fraction * 16 + 0.5) ) - 8;
            if (Nb >= 8)
            {
                Mb--;
                Nb = 0;
            }
            // Clips Mb to 0..31. Values too large for Mb 0 saturate at 15/16, and values too small
            // saturate at 8/2^35.
            if (Mb < 0)
            {
                Mb = 0;
                Nb = 7;
            }   // clip to limits
            else if (Mb > 31)
            {
                Mb = 31;
                Nb = 0;
            }
            // v2 is replaced by its quantised value, so v3 and v1 below are computed from the
            // value the register will hold.
            v2 = (double)(8 + Nb) / (1 << (Mb + 4));

            double v3 = (v2 * (Math.Sqrt( 3 * Fs )) / Math.PI) * Math.Pow( 10.0, Lmid / 20.0 );

            temp = 1.0 - Math.Cos( 2 * Math.PI * f1 / Fs );
            // v1 uses the same formula with f1, divided by the quantised v2.
            double v1 = (Math.Sqrt( temp * (temp + 2) ) - temp) / v2;


            if (v1 == 0)
            {
                Ma = Na = 0;
            }
            else
            {
                FractionExponent( v1, out fraction, out exponent );
                // Ma = exponent + 14, with the same 3-bit rounding as Nb, so v1 is about (8 +
                // Na)/16 * 2^(Ma - 14). Values above the 4-bit Ma range saturate at Ma 15, Na 7.
                Ma = exponent + 18 - 4;
                Na = (int)Math.Floor( (fraction * 16 + 0.5) ) - 8;
                if (Na >= 8)
                {
                    Ma++;
                    Na = 0;
                }
                if (Ma > 15)
                {
                    Ma = 15;
                    Na = 7;
                }  // clip to limits
            }

            if (v3 == 0)
            {
                Mc = Nc = 0;
            }
            else
            {
                FractionExponent( v3, out fraction, out exponent );

                // Mc = exponent + 32, with a 4-bit rounded fraction, so v3 is about (16 + Nc)/32 *
                // 2^(Mc - 32), clipped to Mc 0..31.
                Mc = exponent + 37 - 5;
                Nc = (int)Math.Floor( (fraction * 32 + 0.5) ) - 16;
                if (Nc >= 16)
                {
                    Mc++;
                    Nc = 0;
                }
                if (Mc > 31)
                {
                    Mc = 31;
                    Nc = 15;
                }  // clip to limits
                if (Mc < 0)
                {
                    Mc = 0;
                    Nc = 0;
                }
            }

            // channel 0 writes bank A's cached register, and every other value writes bank B's.
            if (channel == 0)
            {
                this.PhaseNoiseA.Ma = Ma;
                this.PhaseNoiseA.Na = Na;
                this.PhaseNoiseA.Mb = Mb;
                this.PhaseNoiseA.Nb = Nb;
                this.PhaseNoiseA.Mc = Mc;
                this.PhaseNoiseA.Nc = Nc;
            }
            else {
                this.PhaseNoiseB.Ma = Ma;
                this.PhaseNoiseB.Na = Na;
                this.PhaseNoiseB.Mb = Mb;
                this.PhaseNoiseB.Nb = Nb;
                this.PhaseNoiseB.Mc = Mc;
                this.PhaseNoiseB.Nc = Nc;
            }
        }


        /// <summary>
        /// Reads status from registers into the supplied array.
        /// </summary>
        /// <param name="status">Array receiving status values.</param>
        /// <remarks>
        /// The array should be dimensioned at least 14 elements.  Any
        /// additional elements will be unchanged.
        /// </remarks>
        public void ReadStatus( int[] status )
        {
            // Initiate capture of status & state values

            uint addr = (target + 0xFC);
            // Writing 0x80 (StartStatusOutput) to the trigger word starts a status capture; the
            // wait comes before the read.
            ioPort.WriteRegister( addr, 0x80 );

            ioPort.Wait( 10 );

            // Copy status registers into array

            int count = Math.Min( 14, status.Length );

            // Reads min(14, status.Length) words starting at the block base, so a shorter array
            // receives fewer words.
            ioPort.Read( target + 0x00, count, status );
        }


        /// <summary>
        /// Captures a state snapshot and scatters it into state by register index. The port returns
        /// 61 words in readOrder's order, and word l lands at state[readOrder[l]]. state therefore
        /// needs at least 63 elements, since the highest index is Mark1Addr, 62. Indexes 2 and 3
        /// are absent from readOrder and stay as they were.
        /// </summary>
        public void ReadState( int[] state )
        {
            int[] readOrder = new int[]
                                {
                                ModeB_Addr, LO2B_Addr, LO2B_Addr+1, LO2B_Addr+2,
                                LO2BDelta_Addr, PhaseNoiseB_Addr, ScaleB_Addr, ScaleB_Addr+1,
                                ResamplerB_Addr, ResamplerB_Addr+1, ResamplerB_Addr+2,
                                TimeDeltaB_Addr, TimeDeltaB_Addr+1, GateB_Addr,
                                LO1B_Addr, LO1B_Addr+1, LO1B_Addr+2, LO1BDelta_Addr,
                                ModeA_Addr, LO2A_Addr, LO2A_Addr+1, LO2A_Addr+2,
                                LO2ADelta_Addr, PhaseNoiseA_Addr, ScaleA_Addr, ScaleA_Addr+1,
                                ResamplerA_Addr, ResamplerA_Addr+1, ResamplerA_Addr+2,
                                TimeDeltaA_Addr, TimeDeltaA_Addr+1, GateA_Addr,
                                LO1A_Addr, LO1A_Addr+1, LO1A_Addr+2, LO1ADelta_Addr,
                                FMode1Addr, OffsetInA_Addr, OffsetInA_Addr+1, OffsetInB_Addr, OffsetInB_Addr+1,
                                FMode2Addr, OfdmAddr, MagnitudeA_Addr, MagnitudeA_Addr+1,
                                OffsetOutA_Addr, OffsetOutA_Addr+1, MagnitudeB_Addr, MagnitudeB_Addr+1,
                                OffsetOutB_Addr, OffsetOutB_Addr+1,
                                UserClockResamplerAddr, UserClockResamplerAddr+1, UserClockResamplerAddr+2, UserClockResamplerAddr+3,
                                UserClockTimeDeltaAddr, ClockAddr, Mark0Addr, Mark1Addr,
                                NoiseConfigAddr, SeedAddr
                                };

            // Mark0Addr (61) is used as the word count, one word for each readOrder entry.
            int[] readValues = new int[Mark0Addr];	// 0-60
            uint addr = (target + 0xFC);
            // 0x40 is the StartStateOutput (CaptureState) trigger.
            ioPort.WriteRegister( addr, 0x40 );
            ioPort.Wait( 10 );
            ioPort.Read( target, Mark0Addr, readValues );
            // For example, the first word read is ModeB, so it is stored at state[30].
            for (int l = 0; l < Mark0Addr; ++l )
                state[readOrder[l]] = readValues[l];
        }


        /// <summary>
        /// Reads a snapshot through ReadState, then copies each word into the matching cached
        /// register field by index. Group words follow the layouts of the register groups: Modulus,
        /// Fine, Coarse; Repeat, Delta; Q, I; Low, High. Only cached values change here;
        /// coefficients and gate profiles are left as they are.
        /// </summary>
        public void UpdateFromState()
        {
            // TriggerAddr (63) sizes the array so that index 62, Mark1Addr, is valid.
            int[] state = new int[TriggerAddr]; ReadState( state );

            FilterMode1.Value = state[FMode1Addr];
            FilterMode2.Value = state[FMode2Addr];
            Ofdm.Value = state[OfdmAddr];

            ModeA.Value = state[ModeA_Addr];
            LO1A.Modulus = state[LO1A_Addr];
            LO1A.Fine = state[LO1A_Addr + 1];
            LO1A.Coarse = state[LO1A_Addr + 2];
            LO1ADelta.Value = state[LO1ADelta_Addr];
            LO2A.Modulus = state[LO2A_Addr];
            LO2A.Fine = state[LO2A_Addr + 1];
            LO2A.Coarse = state[LO2A_Addr + 2];
            LO2ADelta.Value = state[LO2ADelta_Addr];
            PhaseNoiseA.Value = state[PhaseNoiseA_Addr];
            ResamplerA.Modulus = state[ResamplerA_Addr];
            ResamplerA.Fine = state[ResamplerA_Addr + 1];
            ResamplerA.Coarse = state[ResamplerA_Addr + 2];
            TimeDeltaA.Repeat = state[TimeDeltaA_Addr];
            TimeDeltaA.Delta = state[TimeDeltaA_Addr + 1];
            ScaleA.Q = state[ScaleA_Addr];
            ScaleA.I = state[ScaleA_Addr + 1];
            MagnitudeA.Low = state[MagnitudeA_Addr];
            MagnitudeA.High = state[MagnitudeA_Addr + 1];
            OffsetInA.Q = state[OffsetInA_Addr];
            OffsetInA.I = state[OffsetInA_Addr + 1];
            OffsetOutA.Q = state[OffsetOutA_Addr];
            OffsetOutA.I = state[OffsetOutA_Addr + 1];

            ModeB.Value = state[ModeB_Addr];
            LO1B.Modulus = state[LO1B_Addr];
            LO1B.Fine = state[LO1B_Addr + 1];
            LO1B.Coarse = state[LO1B_Addr + 2];
            LO1BDelta.Value = state[LO1BDelta_Addr];
            LO2B.Modulus = state[LO2B_Addr];
            LO2B.Fine = state[LO2B_Addr + 1];
            LO2B.Coarse = state[LO2B_Addr + 2];
            LO2BDelta.Value = state[LO2BDelta_Addr];
            PhaseNoiseB.Value = state[PhaseNoiseB_Addr];
            ResamplerB.Modulus = state[ResamplerB_Addr];
            ResamplerB.Fine = state[ResamplerB_Addr + 1];
            ResamplerB.Coarse = state[ResamplerB_Addr + 2];
            TimeDeltaB.Repeat = state[TimeDeltaB_Addr];
            TimeDeltaB.Delta = state[TimeDeltaB_Addr + 1];
            ScaleB.Q = state[ScaleB_Addr];
            ScaleB.I = state[ScaleB_Addr + 1];
            MagnitudeB.Low = state[MagnitudeB_Addr];
            MagnitudeB.High = state[MagnitudeB_Addr + 1];
            OffsetInB.Q = state[OffsetInB_Addr];
            OffsetInB.I = state[OffsetInB_Addr + 1];
            OffsetOutB.Q = state[OffsetOutB_Addr];
            OffsetOutB.I = state[OffsetOutB_Addr + 1];

            UserClockResampler.Modulus = state[UserClockResamplerAddr];
            UserClockResampler.Fine = state[UserClockResamplerAddr + 1];
            UserClockResampler.Coarse = state[UserClockResamplerAddr + 2];
            UserClockTimeDelta.Repeat = state[UserClockTimeDeltaAddr];
            UserClockTimeDelta.Delta = state[ClockAddr];
            Clock.Value = state[ClockAddr];
            NoiseConfig.Value = state[NoiseConfigAddr];
            Seed.Value = state[SeedAddr];

            Mark0.Value = state[Mark0Addr];
            Mark1.Value = state[Mark1Addr];
        }

        #endregion

        #region Misc Mathematic Routines

        /// <summary>
        /// Applies a quadratic to the low 10 bits of a status word and ignores the higher bits. A
        /// raw value of 512 gives (3.906e-5 * 512 + 0.2038) * 512 - 82.57, about 32.0; a raw 0
        /// gives -82.57.
        /// </summary>
        public static double ComputeTemperature( int statusJ )
        {
            double measurement;

            measurement = (statusJ & 0x3FF);

            return (((3.906e-5 * measurement) + 0.2038) * measurement) - 82.57;
        }


        /// <summary>
        /// Scales each coefficient by 2^20 with rounding, tracks the extremes, and flags overrange
        /// when either extreme falls outside the signed 22-bit range -2097152..2097151. On
        /// overrange the factor is the larger of max/2097151 and min/-2097152: a peak of 3.0 scales
        /// to 3145728 and gives about 1.5. Otherwise the factor stays 1.
        /// </summary>
        public static void ComputeCalFilterCoefScaleFactor( double[] coef,
                                                            out bool overrange, out double coefScaleFactor )
        {
            double scaledCoef;
            double maxValue = double.MinValue;
            double minValue = double.MaxValue;

            overrange = false;
            coefScaleFactor = 1;

            foreach (double dCoef in coef)
            {
                scaledCoef = Math.Round( dCoef * (1 << 20) );

                if (scaledCoef > maxValue)
                    maxValue = scaledCoef;
                else if (scaledCoef < minValue)
                    minValue = scaledCoef;
            }

            // unchecked((int)0xFFE00000) is -2097152, the 22-bit minimum.
            if (maxValue > (0x01FFFFF) || minValue < unchecked( (int)0xFFE00000 ))
            {
                overrange = true;
                coefScaleFactor = Math.Max( maxValue / (0x01FFFFF), minValue / unchecked( (int)0xFFE00000 ) );
            }
        }


        /// <summary>
        /// Checks real and imaginary parts against the same 22-bit range. Here the factor is the
        /// smaller of 2097151/max and -2097152/min, a value below 1. With re 3.0 and im -0.5 the
        /// extremes are 3145728 and -524288, giving min(0.667, 4), about 0.667.
        /// </summary>
        public static void ComputeCalFilterCoefScaleFactor( Complex[] coef,
                                                            out bool overrange, out double coefScaleFactor )
        {
            double scaledCoef;
            double maxValue = double.MinValue;
            double minValue = double.MaxValue;

            overrange = false;
            coefScaleFactor = 1;

            foreach (Complex cCoef in coef)
            {
                scaledCoef = Math.Round( cCoef.re * (1 << 20) );

                if (scaledCoef > maxValue)
                    maxValue = scaledCoef;
                else if (scaledCoef < minValue)
                    minValue = scaledCoef;

                scaledCoef = Math.Round( cCoef.im * (1 << 20) );

                if (scaledCoef > maxValue)
                    maxValue = scaledCoef;
                else if (scaledCoef < minValue)
                    minValue = scaledCoef;
            }

            if (maxValue > (0x01FFFFF) || minValue < unchecked( (int)0xFFE00000 ))
            {
                overrange = true;
                coefScaleFactor = Math.Min( (0x01FFFFF) / maxValue, (unchecked( (int)0xFFE00000 )) / minValue );
            }
        }


        /// <summary>
        /// Converts with a scale factor of 1.
        /// </summary>
        public static void ConvertFilterCoefToInt( double[] coef, int[] intCoef, out bool overrange )
        {
            ConvertFilterCoefToInt( coef, intCoef, 1, out overrange );
        }


        /// <summary>
        /// Each coefficient becomes round(c * 2^20 * factor), clamped to -2097152..2097151. 2.5
        /// scales to 2621440, is clamped to 2097151 and sets overrange; 0.25 gives 262144 exactly.
        /// Only min(coef.Length, intCoef.Length) entries are written, and the rest of intCoef keeps
        /// its old values.
        /// </summary>
        public static void ConvertFilterCoefToInt( double[] coef, int[] intCoef,
                                                   double coefScaleFactor, out bool overrange )
        {
            double scaledCoef;
            int intVal;
            int ncoeff = Math.Min( coef.Length, intCoef.Length );

            overrange = false;

            for (int i = 0; i < ncoeff; ++i)
            {
                scaledCoef = Math.Round( coef[i] * (1 << 20) * coefScaleFactor );
                intVal = Math.Min( Math.Max( (int)scaledCoef, -0x200000 ), (0x01FFFFF) );
                // Comparing the clamped int with the unclamped double shows whether clamping
                // happened.
                overrange |= !(intVal == scaledCoef);
                intCoef[i] = intVal;
            }
        }


        public static void ConvertFilterCoefToInt( Complex[] coef, int[] intCoef, out bool overrange )
        {
            ConvertFilterCoefToInt( coef, intCoef, 1, out overrange );
        }


        /// <summary>
        /// Interleaves the parts as re, im pairs, so intCoef needs two words per complex
        /// coefficient. The filter 1 stores take at most 2048 complex values and the filter 2
        /// stores 512.
        /// </summary>
        public static void ConvertFilterCoefToInt( Complex[] coef, int[] intCoef,
                                                   double coefScaleFactor, out bool overrange )
        {
            double scaledCoef;
            int intVal;
            int j = 0, ncoeff = Math.Min( coef.Length, intCoef.Length / 2 );

            overrange = false;

            for (int i = 0; i < ncoeff; ++i)
            {
                scaledCoef = Math.Round( coef[i].re * (1 << 20) * coefScaleFactor );
                intVal = Math.Min( Math.Max( (int)scaledCoef, -0x200000 ), (0x01FFFFF) );
                overrange |= !(intVal == scaledCoef);
                intCoef[j++] = intVal;

                scaledCoef = Math.Round( coef[i].im * (1 << 20) * coefScaleFactor );
                intVal = Math.Min( Math.Max( (int)scaledCoef, -0x200000 ), (0x01FFFFF) );
                overrange |= !(intVal == scaledCoef);
                intCoef[j++] = intVal;
            }
        }


        /// <summary>
        /// Converts complex coefficients with scale 1 straight into the stored arrays of the
        /// selected filter, skipping a null array, and returns true if either conversion clamped.
        /// The arrays are filled in place rather than through the coefficient properties, so
        /// filt1NeedApply and filt2NeedApply are not set here. Apply(true) sends the blocks
        /// regardless of those flags, as long as Function is Filter.
        /// </summary>
        public bool SetFilterCoefficients( Complex[] coefA, Complex[] coefB, FeldsparFilter filterSelect )
        {
            int[] intCoefA, intCoefB;
            bool overrangeA = false, overrangeB = false;

            if (filterSelect == FeldsparFilter.Filter1)
            {
                intCoefA = this.filt1ACoef;
                intCoefB = this.filt1BCoef;
            }
            else
            {
                intCoefA = this.filt2ACoef;
                intCoefB = this.filt2BCoef;
            }

            if (coefA != null)
            {
                ConvertFilterCoefToInt( coefA, intCoefA, out overrangeA );
            }

            if (coefB != null)
            {
                ConvertFilterCoefToInt( coefB, intCoefB, out overrangeB );
            }

            return (overrangeA | overrangeB);
        }

        #endregion

        #region Trigger

        /// <summary>
        /// Writes through this instance's own port.
        /// </summary>
        public void Trigger(int trig)
        {
            Trigger(this.ioPort, trig);
        }


        /// <summary>
        /// Writes trig as one word to the trigger address target + 0xFC at once, without the mutex
        /// or buffering that Apply uses. trig can OR together TriggerBits and TriggerRegister
        /// values.
        /// </summary>
        public void Trigger( IPort port, int trig )
        {
            uint addr = (target + 0xFC);

            port.WriteRegister( addr, trig );
        }

        #endregion

        #region Miscellaneous Helpers

        /// <summary>
        /// Latency of filter 1's General path, with L = TapCount + 3 stages and N = 2^L, the same
        /// length Apply uses for filter 1. TapCount 2 gives L = 5 and N = 32, so 3 * 32 + 6 * 5 +
        /// 11 = 137. Every other mode returns 0.
        /// </summary>
        internal static int EstimateInputFilterLatency( FilterModes mode, int tapCount )
        {
            int L = tapCount + 1 + 2;	// number of radix-2 stages
            int N = 1 << L;				// length of filter, number of bins

            if (mode == FilterModes.General)
            {
                return (3 * N +		// overlap save processing
                        6 * L +		// seven stage pipelined FFT for each input 
                        11);		// delay to count input clock cycles
            }

            return 0;
        }

        /// <summary>
        /// Adjusts a delay for the resampler's input side, then divides by the ratio. Delay 100
        /// with ratio 0.5 becomes 100 + 0.5 * 29 = 114.5, then 114.5 / 0.5 = 229. A ratio of 1
        /// leaves the delay unchanged.
        /// </summary>
        internal static double EstimateResamplerLatency( double delay, double resampleRatio )
        {
            delay -= (resampleRatio - 1) * 29;		    // account for longer input delay if rr<1
            delay /= resampleRatio;                     // send time shift through resampler

            return delay;
        }

        internal static double EstimateDecimatorLatency( double delay, int decimations )
        {
            // Values added for decimation counts 0 through 5; counts above 5 reuse the entry for
            // 5.
            int[] d = new int[] { 0, 22, 28, 30, 30, 31 };

            delay -= 7; // loop delay
            // After the 7-cycle subtraction, a delay of 50 with 2 decimations gives (43 + 28) / 4
            // = 17.75. Zero decimations gives delay - 7.
            delay = (delay + d[Math.Min( decimations, 5 )]) * (1.0 / (1 << decimations));

            // need to account for even/odd decimators
            if (decimations == 5)
                delay += 1;

            return delay;
        }

        #endregion
    }
}
