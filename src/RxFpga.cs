/*
 * Drives one FPGA's register map through cached register objects, each bound to a shared port and
 * placed at the base target plus an offset from the address table. Callers edit fields on these
 * objects, then call Apply to write them to the device in a fixed order, or UpdateFromHardware to
 * refresh the caches. Both first fill the capability flags from the version registers when none
 * are set yet, and those flags decide which optional register groups take part. The static
 * Initialize runs a buffered power-up sequence under the port's mutex and, for some hardware
 * types, calls FindMemoryClockEye. That search steps the memory delay with SetMemoryDelay and
 * scores each setting with MemoryTest to centre the delay between its failing edges.
 */
using System;
using System.Reflection;
using System.Threading;


namespace Agilent.CommonBaseband.HWControl
{
	/// <summary>
	/// Each instance addresses one FPGA at the base address target and holds one cached object per
	/// register or register block, all sharing the same IPort. The constructor assigns every public
	/// register field. m_capability starts at zero and is filled on first use by Apply,
	/// UpdateFromHardware or Initialize.
	/// </summary>
	public class RxFpga
	{
		#region Addresses

		/// <summary>
		/// Upper bound offered to callers for data-delay values. The MeasRegisters DataDelay field
		/// is ten bits wide (mask 0x3FF, largest value 1023), so any value up to this limit fits in
		/// it.
		/// </summary>
		public const int DataDelayMaximum = 1022;

		/// <summary>
		/// Byte offsets of each register or block, relative to the target passed to the
		/// constructor; every register object is built at target plus one of these. Several blocks
		/// span more than one word, so an offset marks only the block's first word.
		/// </summary>
		private const uint commandAddr						= 0x000;
		private const uint controlAddr						= 0x004;
		private const uint muxAddr							= 0x008;
		private const uint interruptMaskAddr				= 0x014;
		private const uint eventClearAddr					= 0x018;
		private const uint resumeAddr						= 0x01C;
		private const uint markDelayAddr					= 0x020;
		private const uint adcAddr							= 0x02C;
		private const uint adcTrigInterpAddr				= 0x03C;
		private const uint meas0Addr						= 0x040;
		private const uint meas1Addr						= 0x06C;
		private const uint cap0Addr							= 0x098;
		private const uint cap1Addr							= 0x0AC;
		/// <summary>
		/// Equal to cap0Addr, so Cap0 and MultiCap0Read describe the same device words. Apply and
		/// UpdateFromHardware use exactly one of the two, chosen by the MultiCapture capability, so
		/// the two caches are not both written.
		/// </summary>
		private const uint multiCap0ReadAddr				= 0x098;
		private const uint multiCap0WriteAddr				= 0x0A4;
		private const uint multiCap1ReadAddr				= 0x0B0;
		private const uint multiCap1WriteAddr				= 0x0BC;
		/// <summary>
		/// Offset FastCap is built at. SetCapability moves FastCap to newFastCapAddr when the
		/// MultiCapture capability is present, so which offset is live depends on the firmware
		/// version read at that point.
		/// </summary>
		private const uint fastcapAddr						= 0x0C0;
		private const uint newFastCapAddr					= 0x0C8;
		private const uint dspCtrlAddr						= 0x0D4;
		private const uint tagPushAddr						= 0x0F0;
		private const uint adcTrigStretchAddr				= 0x0F8;
		private const uint triggerAddr						= 0x100;
		private const uint freqDomainAddr					= 0x110;
		private const uint fftControlAddr					= 0x160;
		private const uint fftDisplayMultiplierAddr			= 0x164;
		private const uint fftDisplayOffsetAddr				= 0x168;
		private const uint fftNumFFTRequestedAddr			= 0x16C;
		private const uint fftWindowAddressAddr				= 0x174;
		private const uint fftWindowDataAddr				= 0x178;
		private const uint fftWindowCompensationAddr		= 0x17C;
		private const uint fmtControlAddr					= 0x180;
		private const uint fmtMaskDataAddr					= 0x184;
		private const uint fftWindowLinearScaleFactorAddr	= 0x188;
		private const uint pvtControlAddr					= 0x18C;
		private const uint fftTriggerSliceCountAddr			= 0x190;
		private const uint fftTriggerDelayAddr				= 0x194;
		private const uint fftBlockingAddr					= 0x1A4;
		private const uint tqtModeAddr						= 0x1A8;
		private const uint tqtQualifyValue1Addr				= 0x1AC;
		private const uint tqtQualifyValue2Addr				= 0x1B0;
		private const uint crossTriggerAlignmentControlAddr	= 0x1B4;
		/// <summary>
		/// Offset of the second mux block, which holds the upper 32 connection bits on most
		/// hardware. The constructor uses wbdifMux2Addr instead when the hardware type is Wbdif.
		/// </summary>
		private const uint mux2Addr							= 0x198;
		private const uint wbdifMux2Addr					= 0x1E8;
		private const uint prbsControlAddr					= 0x204;
		private const uint userAddr							= 0x3F0;
		/// <summary>
		/// Both the Status register object and ReadStatus use this offset. ReadStatus reads the
		/// port directly and leaves Status's cached value as it was.
		/// </summary>
		private const uint statusAddr						= 0x400;
		/// <summary>
		/// The internal offsets are reachable from other code in the same assembly, unlike the
		/// private ones around them.
		/// </summary>
		internal const uint magTrigDelayAddr				= 0x404;
		internal const uint adcTrigAlignAddr				= 0x408;
		private const uint versionAddr						= 0x40C;
		private const uint eventAddr						= 0x414;
		internal const uint meas0SampCntAddr				= 0x418;
		internal const uint meas1SampCntAddr				= 0x41C;
		internal const uint trigInterpCountAddr				= 0x420;
		internal const uint trigTimeAddr					= 0x424;
		internal const uint rtsaVersionAddr					= 0x42C;
		internal const uint fftNumberAddr					= 0x430;
		internal const uint fftBufferSwapCounterAddr		= 0x438;
		internal const uint pvtBufferSwapCounterAddr		= 0x43C;
		private const uint prbsStatusAddr					= 0x44C;
		private const uint crossTriggerAlignmentStatusAddr	= 0x450;
		/// <summary>
		/// The segmented-capture offsets run from 0x1CC to 0x1E0, out of numeric order with the
		/// table around them. Apply writes these registers only when the SegmentedCapture
		/// capability is set.
		/// </summary>
		private const uint segmentedCaptureControlAddr		= 0x1CC;
		private const uint segmentedCapturePreTrigSizeAddr	= 0x1D0;
		private const uint segmentedCapturePostTrigSizeAddr	= 0x1D4;
		private const uint segmentedCaptureCountAddr		= 0x1D8;
		private const uint segmentedCaptureEndAddressAddr	= 0x1DC;
		private const uint segmentedCaptureSegmentSizeAddr	= 0x1E0;
		/// <summary>
		/// Bases of the two sample-select tables. SetSampleSelect uses the same two values as
		/// literals, choosing 0x4000 for channel 0 and 0x5000 for any other channel.
		/// </summary>
		private const uint sampleSelect0Addr				= 0x4000;
		private const uint sampleSelect1Addr				= 0x5000;
		/// <summary>
		/// Base of the threshold tables written by SetFreqDomainThreshold, which adds 0x800 for the
		/// second table.
		/// </summary>
		private const uint freqDomainThresholdAddr			= 0x7000;
		/// <summary>
		/// Used by FlushStreamFifo relative to this instance's target, and by MemoryTest through
		/// Port.BuildTarget with Port.RX.
		/// </summary>
		internal const uint dmaCmdAddr						= 0x20024;

		#endregion

		#region Registers

		#region CommandRegister
		/// <summary>
		/// Command word at offset 0 of the block. Its Bits enum names single bits. MemoryTest
		/// writes one Bits value at a time through Write, while the static Initialize and
		/// SetMemoryDelay write raw words to the same offset through addresses built with
		/// Port.BuildTarget.
		/// </summary>
		public class CommandRegister : Register
		{
			/// <summary>
			/// A Flags enum, so bits combine with |. Some members share a value and therefore set
			/// the same bit.
			/// </summary>
			[Flags]
			public enum Bits
			{
				Cap0_Done		= 0x1,
				Cap0_Flush		= 0x2,
				Cap1_Done		= 0x4,
				Cap1_Flush		= 0x8,
				FastCapDone		= 0x10,
				FastCapFlush	= 0x20,
				AdcSyncAssert	= 0x40,
				DramFlush		= 0x80,
				Meas0_TrigArm	= 0x100,
				Meas1_TrigArm	= 0x200,
				Adc_TrigArm		= 0x400,
				Mark			= 0x800,
				FFTReset		= 0x800,
				FFTResetT2		= 0x200000,
				ForceIdle0		= 0x2000,
				ForceIdle1		= 0x4000,
				Pulse0			= 0x8000,
				Pulse1			= 0x10000,
				Cap0_StartXfer	= 0x20000,
				Cap1_StartXfer	= 0x40000,
				RstDitherDcm	= 0x200000,
				BumpDitherDcm	= 0x400000,
				Dram_RstDcm		= 0x800000,
				Dram_BumpDcm	= 0x1000000,
				FeldsparControlReset = 0x2000000,
				FeldsparPllReset= 0x4000000,
				FeldsparDcmReset= 0x8000000,
				Farb_Flush		= 0x10000000,
				Adc_ResetFifo	= 0x20000000,
				Adc_BumpDivider	= 0x40000000,
				/// <summary>
				/// 0x80000000 exceeds int.MaxValue, so the unchecked cast stores it as
				/// int.MinValue, the sign bit of the word.
				/// </summary>
				BumpDir			= unchecked((int)0x80000000),
			}

			internal CommandRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}
		}

		/// <summary>
		/// Built at the base target itself, offset 0. Neither Apply writes it from the cache;
		/// UpdateFromHardware reads it.
		/// </summary>
		public CommandRegister Command;

		/// <summary>
		/// The commands the Receiver writes to the Command register.
		/// </summary>
		public enum CommandValues
		{
			DSP_TRIG_GLOBAL			= 0,	// no local arm: the global trigger
			DSP_FLUSH_CAP0			= CommandRegister.Bits.Cap0_Flush,
			DSP_FLUSH_CAP1			= CommandRegister.Bits.Cap1_Flush,
			DSP_FLUSH_FAST_CAP		= CommandRegister.Bits.FastCapFlush,
			DSP_TRIG_M0_ARM			= CommandRegister.Bits.Meas0_TrigArm,
			DSP_TRIG_M1_ARM			= CommandRegister.Bits.Meas1_TrigArm,
			DSP_TRIG_TRIG_ARM		= CommandRegister.Bits.Adc_TrigArm,
			/// <summary>
			/// 0x1000, 0x80000 and 0x100000 have no named counterpart in CommandRegister.Bits. The
			/// other members reuse Bits values, so for example DSP_FLUSH_CAP0 and
			/// CommandRegister.Bits.Cap0_Flush are the same number.
			/// </summary>
			DSP_TRIG_SWTRIG_ARM		= 0x1000,
			DSP_BEGIN_CAP0_RCV		= CommandRegister.Bits.Cap0_StartXfer,
			DSP_BEGIN_CAP1_RCV		= CommandRegister.Bits.Cap1_StartXfer,
			DSP_BEGIN_MC0_RCV		= CommandRegister.Bits.Cap0_StartXfer,	// the multi-capture reads overlay Cap0/Cap1
			DSP_BEGIN_MC1_RCV		= CommandRegister.Bits.Cap1_StartXfer,
			DSP_BEGIN_FAST_CAP_RCV	= 0x80000,
			DSP_TRIG_HOLDOFF_UNLOCK	= 0x100000,
		}

		#endregion

		#region ControlRegister
		/// <summary>
		/// Control word at offset 0x004. Its fields are read and written as ints through GetField
		/// and SetField on the cached value. Pulse is the only member that writes to the port by
		/// itself.
		/// </summary>
		public class ControlRegister : Register
		{
			/// <summary>
			/// Names only four bits; Pulse takes these as its mask argument.
			/// </summary>
			[Flags]
			public enum Bits
			{
				SyncAssert		= 1 << 0,
				Meas0_ForceIdle	= 1 << 1,
				Meas1_ForceIdle	= 1 << 2,

				FeldsparPllReset= 1 << 26,
			}

			/// <summary>
			/// Each field is a shift (its lowest bit) and a mask giving its largest value before
			/// shifting; the BlockFill and preshift clamps elsewhere compare values against such
			/// masks. Signal, for example, uses shift 3 and mask 3, covering bits 3 and 4.
			/// </summary>
			private const int SyncAssertShift = 0;
			private const int SyncAssertMask = 1;

			private const int Meas0_ForceIdleShift = 1;
			private const int Meas0_ForceIdleMask = 1;

			private const int Meas1_ForceIdleShift = 2;
			private const int Meas1_ForceIdleMask = 1;

			private const int SignalShift = 3;
			private const int SignalMask = 3;

			/// <summary>
			/// TsIrq covers bits 5 to 8 (mask 15), so it holds 0 to 15.
			/// </summary>
			private const int TsIrqShift = 5;
			private const int TsIrqMask = 15;

			/// <summary>
			/// The single-bit fields at 9, 10 and 11 pass mask 1 inline in their properties rather
			/// than through a named mask constant.
			/// </summary>
			private const int ADC15BitsShift = 9;

			private const int AIF255Mark0Shift = 10;
			private const int AIF255Mark1Shift = 11;

			/// <summary>
			/// Bit 26, the same bit as Bits.FeldsparPllReset (1 &lt;&lt; 26), so the
			/// FeldsparPllReset property and a Pulse with that flag address one bit.
			/// </summary>
			private const int FeldsparPllResetShift = 26;
			private const int FeldsparPllResetMask = 1;

			internal ControlRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			/// <summary>
			/// Reads or sets bit 0 of the cached control word. RxFpga.Apply passes Control to its
			/// Apply first of all registers, which is how such edits reach the device.
			/// </summary>
			public int SyncAssert
			{
				get
				{
					return GetField(SyncAssertShift, SyncAssertMask);
				}
				set
				{
					SetField(value, SyncAssertShift, SyncAssertMask);
				}
			}

			public int Meas0_ForceIdle
			{
				get
				{
					return GetField(Meas0_ForceIdleShift, Meas0_ForceIdleMask);
				}
				set
				{
					SetField(value, Meas0_ForceIdleShift, Meas0_ForceIdleMask);
				}
			}

			public int Meas1_ForceIdle
			{
				get
				{
					return GetField(Meas1_ForceIdleShift, Meas1_ForceIdleMask);
				}
				set
				{
					SetField(value, Meas1_ForceIdleShift, Meas1_ForceIdleMask);
				}
			}

			/// <summary>
			/// Two-bit field at bits 3 and 4, values 0 to 3.
			/// </summary>
			public int Signal
			{
				get
				{
					return GetField(SignalShift, SignalMask);
				}
				set
				{
					SetField(value, SignalShift, SignalMask);
				}
			}

			public int TsIrq
			{
				get
				{
					return GetField(TsIrqShift, TsIrqMask);
				}
				set
				{
					SetField(value, TsIrqShift, TsIrqMask);
				}
			}

			/// <summary>
			/// Bit 26 as a level stored in the cache, unlike Pulse(Bits.FeldsparPllReset), which
			/// raises and drops the bit on the device without changing the cached word.
			/// </summary>
			public int FeldsparPllReset
			{
				get
				{
					return GetField(FeldsparPllResetShift, FeldsparPllResetMask);
				}
				set
				{
					SetField(value, FeldsparPllResetShift, FeldsparPllResetMask);
				}
			}

			/// <summary>
			/// Bit 9 of the control word.
			/// </summary>
			public int ADC15Bit
			{
				get
				{
					return GetField(ADC15BitsShift, 1);
				}
				set
				{
					SetField(value, ADC15BitsShift, 1);
				}
			}

			/// <summary>
			/// Bits 10 and 11 hold AIF255Mark0 and AIF255Mark1 respectively.
			/// </summary>
			public int AIF255Mark0
			{
				get
				{
					return GetField(AIF255Mark0Shift, 1);
				}
				set
				{
					SetField(value, AIF255Mark0Shift, 1);
				}
			}
			public int AIF255Mark1
			{
				get
				{
					return GetField(AIF255Mark1Shift, 1);
				}
				set
				{
					SetField(value, AIF255Mark1Shift, 1);
				}
			}

			/// <summary>
			/// Raises the masked bits for one write and then restores the cached word. mValue
			/// itself is left unchanged, so a later Apply sees no difference. For a cached word of
			/// 0x00000001 and mask FeldsparPllReset, the port receives 0x04000001 followed by
			/// 0x00000001.
			/// </summary>
			public void Pulse(Bits mask)
			{
				// Holds the port's mutex so no other thread's writes land between the set and the
				// clear.
				ioPort.Mutex.WaitOne();

				try
				{
					// Buffering groups the two writes so they leave the port together as one
					// batch.
					ioPort.BeginBuffering();
					ioPort.WriteRegister(target, mValue | (int)mask);
					ioPort.WriteRegister(target, mValue);
					ioPort.EndBuffering();
				}
				finally
				{
					// Released in finally so an exception from a write does not leave the mutex
					// held.
					ioPort.Mutex.ReleaseMutex();
				}
			}
		}

		/// <summary>
		/// Built at target plus controlAddr; the first register RxFpga.Apply writes.
		/// </summary>
		public ControlRegister Control;
		#endregion

		#region MuxRegister
		/// <summary>
		/// One 32-bit word of a mux register set, viewed with shift 0 and mask -1, which has all 32
		/// bits set. The shift constants give each connection's bit number within the 64-bit
		/// MuxConnections value that MuxRegisters splits across two blocks.
		/// </summary>
		public class MuxRegister : RegisterSetField
		{
			/// <summary>
			/// Numbers 0 to 31 fall in the main mux words. Numbers 32 and above fall in the second
			/// block at the bit number minus 32, so FromFeldB_ToEMIin at 35 is bit 3 there.
			/// </summary>
			internal const int FromAdc_ToFeldA_Shift = 0;
			internal const int FromFeldA_ToMeas0_Shift = 1;
			internal const int FromMeas0_ToCap0_Shift = 2;
			internal const int FromCap0_ToProc1_Shift = 3;
			internal const int FromAdc_ToFeldB_Shift = 4;
			internal const int FromProc_ToFeldA_Shift = 5;
			internal const int FromFeldB_ToMeas1_Shift = 6;
			internal const int FromMeas1_ToCap1_Shift = 7;
			internal const int FromCap1_ToProc2_Shift = 8;
			internal const int FromProc_ToDsp_Shift = 9;
			internal const int FromCap0_ToDsp_Shift = 10;
			internal const int FromDsp_ToFarb_Shift = 11;
			internal const int FromDsp_ToProc2_Shift = 12;
			internal const int FromFeldAMagSq_ToMeas0_Shift = 13;
			internal const int FromFeldBMagSq_ToMeas1_Shift = 14;
			internal const int FromFeldA_ToProc1_Shift = 15;
			internal const int FromMeas0_ToProc2_Shift = 16;
			internal const int FromProc_ToCap0_Shift = 17;
			internal const int FromMeas0_ToFastCap_Shift = 18;
			internal const int FromFastCap_ToProc1_Shift = 19;
			internal const int FromAdc_ToProc1_Shift = 20;
			internal const int FromFeldB_ToProc2_Shift = 21;
			internal const int FromAdc_ToMeas0_Shift = 22;
			internal const int FromProc_ToProc1_Shift = 23;
			internal const int FromMeas0Ovld_ToCap0_Shift = 24;
			internal const int FromMeas1Ovld_ToCap1_Shift = 25;
			internal const int FromMeas0Ovld_ToFastCap_Shift = 26;
			internal const int FromFFT_ToFastIO_Shift = 27;
			internal const int FromProc_ToCtrl_Shift = 28;
			internal const int FromCap0Cap1_ToHardbop_ToProc1Proc2_Shift = 29;
			internal const int FromFeldA_ToExt0_Shift = 30;
			internal const int FromFeldB_ToExt1_Shift = 31;
			internal const int FromEMIout_ToMeas0_Shift = 32;
			internal const int FromEMIout_ToMeas1_Shift = 33;
			internal const int FromFeldA_ToEMIin_Shift = 34;
			internal const int FromFeldB_ToEMIin_Shift = 35;
			internal const int FromSgCapTag_ToProc2_Shift = 32;

			public MuxRegister(RegisterSet muxRegSet, int index)
				: base(muxRegSet, index, 0, -1)
			{
			}
		}

		/// <summary>
		/// Presents three 64-bit connection sets, Enable, Pause and Flow, each split across word 0,
		/// 1 or 2 of the main block at target and the same word of a second block at target2. The
		/// low 32 bits go to the main block and the high 32 bits to the second, and Apply writes
		/// both blocks.
		/// </summary>
		public class MuxRegisters : RegisterSet
		{
			private const int enableOffset = 0;
			private const int pauseOffset = 1;
			private const int flowOffset = 2;
			private const int muxRegistersSize = 3;
			/// <summary>
			/// Second three-word block holding the upper halves, created with the same port and
			/// size as the main block.
			/// </summary>
			private RegisterSet mux2RegisterSet;
			/// <summary>
			/// Number of bits the second block's word is moved up when joined with the main word.
			/// </summary>
			private const int auxOffsetShift = 32;
			/// <summary>
			/// Keeps only the low 32 bits. It strips sign extension when reading and cuts off the
			/// low half when writing.
			/// </summary>
			private const uint mainMask = 0xFFFFFFFF;
			public MuxRegisters(IPort ioPort, uint target, uint target2)
				: base(ioPort, target, muxRegistersSize)
			{
				// The constructor of RxFpga picks target2, so on Wbdif hardware this block sits at
				// wbdifMux2Addr instead of mux2Addr.
				mux2RegisterSet = new RegisterSet(ioPort, target2, muxRegistersSize);
			}

			/// <summary>
			/// Joins word 0 of both blocks into one 64-bit value.
			/// </summary>
			public MuxConnections Enable
			{
				get
				{
					// GetRegister gives an int, and widening it sign-extends, so the mask is
					// needed. A stored -1 becomes 0x00000000FFFFFFFF rather than all ones.
					long base_result = GetRegister(enableOffset) & mainMask;
					// The ulong cast also sign-extends, but the 32-bit left shift pushes those
					// extra bits out. A stored -1 becomes 0xFFFFFFFF00000000.
					ulong aux_result = ((ulong)(mux2RegisterSet.GetRegister(enableOffset)) << auxOffsetShift);

					return (MuxConnections)((ulong)base_result|aux_result);
				}
				// Splits the value between the blocks. For a set holding bit 0 and bit 33
				// (FromEMIout_ToMeas1), the main word gets 1 and the second block's word gets 2.
				set
				{
					MuxConnections value_combined = value;
					// Keeps the low 32 bits. The int cast reinterprets bit 31 as the sign without
					// changing the bit pattern.
					int value_int32 = (int)((ulong)value_combined & mainMask);
					// Shifts the high half down. The int cast drops nothing because only 32 bits
					// remain.
					int mux2_value_int32 = (int)((ulong)value_combined >> auxOffsetShift);
					// Both halves are stored in the caches here, and neither reaches the device
					// until Apply runs.
					SetRegister(value_int32, enableOffset);
					mux2RegisterSet.SetRegister(mux2_value_int32, enableOffset);
				}
			}
			/// <summary>
			/// Same split as Enable, on word 1 of each block.
			/// </summary>
			public MuxConnections Pause
			{
				get
				{
					long base_result = GetRegister(pauseOffset) & mainMask;
					ulong aux_result = ((ulong)(mux2RegisterSet.GetRegister(pauseOffset)) << auxOffsetShift);

					return (MuxConnections)((ulong)base_result|aux_result);
				}
				set
				{
					MuxConnections value_combined = value;
					int value_int32 = (int)((ulong)value_combined & mainMask);
					int mux2_value_int32 = (int)((ulong)value_combined >> auxOffsetShift);
					SetRegister(value_int32, pauseOffset);
					mux2RegisterSet.SetRegister(mux2_value_int32, pauseOffset);
				}
			}
			/// <summary>
			/// Same split as Enable, on word 2 of each block.
			/// </summary>
			public MuxConnections Flow
			{
				get
				{
					long base_result = GetRegister(flowOffset) & mainMask;
					ulong aux_result = ((ulong)(mux2RegisterSet.GetRegister(flowOffset)) << auxOffsetShift);

					return (MuxConnections)((ulong)base_result|aux_result);
				}
				set
				{
					MuxConnections value_combined = value;
					int value_int32 = (int)((ulong)value_combined & mainMask);
					int mux2_value_int32 = (int)((ulong)value_combined >> auxOffsetShift);
					SetRegister(value_int32, flowOffset);
					mux2RegisterSet.SetRegister(mux2_value_int32, flowOffset);
				}
			}
			/// <summary>
			/// Applies the main block, then the second. Without the second call, connections
			/// numbered 32 and above would stay in the cache only.
			/// </summary>
			public override void Apply(bool forceApply)
			{
				base.Apply(forceApply);
				mux2RegisterSet.Apply(forceApply);
			}
			/// <summary>
			/// Port-taking overload, used by RxFpga.Apply, with the same order as the one above.
			/// </summary>
			public override void Apply(IPort port, bool forceApply)
			{
				base.Apply(port, forceApply);
				mux2RegisterSet.Apply(port, forceApply);
			}
		}

		/// <summary>
		/// Applied by RxFpga.Apply after Control and the RTSA group, and read with Read(null) in
		/// UpdateFromHardware.
		/// </summary>
		public MuxRegisters Mux;
		#endregion

		#region EventRegister
		/// <summary>
		/// Event-bit layout shared by four registers: InterruptMask, EventClear and Resume at 0x014
		/// to 0x01C, and Event at 0x414. Each int property reads or writes one bit of the cached
		/// word.
		/// </summary>
		public class EventRegister : Register
		{
			/// <summary>
			/// One bit per event. Bit 19 has no name; bits 20 to 25 belong to measurement 0 and
			/// bits 26 to 31 to measurement 1.
			/// </summary>
			[Flags]
			public enum Bits
			{
				Dma0Done					= 0x00000001, // DMA0 done flag
				Dma1Done					= 0x00000002, // DMA1 done flag
				Dma2Done					= 0x00000004, // DMA2 done flag
				Dma3Done					= 0x00000008, // DMA3 done flag
				AdcFifoOverrun				= 0x00000010, // ADC DAC FIFO overrun flag
				AdcIOverRange				= 0x00000020, // ADC input to DSP > 2^20
				AdcQOverRange				= 0x00000040, // ADC input to DSP < -2^20 OR
				FeldsparCclkUnlock			= 0x00000080, // Feldspar clock freq too low (PLL unlocked)
				FeldsparLvdsPllUnlock		= 0x00000100, // Feldspar LvdsPll unlock event
				FromFeldDcmUnlock			= 0x00000200, // Feldspar DCM lost lock event
				FeldsparStatUpdateDone		= 0x00000400, // Feldspar Stat Busy event (End of feldspar delay chain update)
				SyncInDeassert				= 0x00000800, // Sync-in from master de-assert event
				Mark						= 0x00001000, // Received MARK
				Settled						= 0x00002000, // Settled
				Stall						= 0x00004000, // Stall
				TimeOut						= 0x00008000, // Timeout
				RefAlignErr					= 0x00010000, // Ref IQ Alignment error
				FFTMemoryReadMode			= 0x00020000, // Histogram Memory Read Mode signaled to RDDIF
				FFTMemoryReadModeOverflow	= 0x00040000, // Histogram memory write occurred during read mode
				Meas0Idle					= 0x00100000, // Measurement 0 idle flag enable/event
				Meas0Trigger				= 0x00200000, // Measurement 0 trigger flag enable/event
				Meas0Run					= 0x00400000, // Measurement 0 running flag enable/event
				Meas0Done					= 0x00800000, // Measurement 0 done flag enable/event
				Meas0OverRange				= 0x01000000, // Measurement 0 over range flag enable/event
				Tagged0						= 0x02000000, // Measurement 0 received tag event
				Meas1Idle					= 0x04000000, // Measurement 1 idle flag enable/event
				Meas1Trigger				= 0x08000000, // Measurement 1 trigger flag enable/event
				Meas1Run					= 0x10000000, // Measurement 1 running flag enable/event
				Meas1Done					= 0x20000000, // Measurement 1 done flag enable/event
				Meas1OverRange				= 0x40000000, // Measurement 1 over range flag enable/event
				/// <summary>
				/// Bit 31 only fits a signed int as int.MinValue, hence the unchecked cast.
				/// </summary>
				Tagged1						= unchecked((int)0x80000000), // Measurement 1 received tag event

				TagsSegmentsComplete		= 0x02000000, // Segmented Capture Tags Complete enable/event

			}

			/// <summary>
			/// Each shift is the bit number of the matching Bits member, such as Meas0DoneShift 23
			/// for 0x00800000. All masks here are 1.
			/// </summary>
			private const int Dma0DoneShift = 0;
			private const int Dma0DoneMask = 1;

			private const int Dma1DoneShift = 1;
			private const int Dma1DoneMask = 1;

			private const int Dma2DoneShift = 2;
			private const int Dma2DoneMask = 1;

			private const int Dma3DoneShift = 3;
			private const int Dma3DoneMask = 1;

			private const int AdcFifoOverrunShift = 4;
			private const int AdcFifoOverrunMask = 1;

			private const int AdcIOverRangeShift = 5;
			private const int AdcIOverRangeMask = 1;

			private const int AdcQOverRangeShift = 6;
			private const int AdcQOverRangeMask = 1;

			private const int FeldsparCclkUnlockShift = 7;
			private const int FeldsparCclkUnlockMask = 1;

			private const int FeldsparLvdsPllUnlockShift = 8;
			private const int FeldsparLvdsPllUnlockMask = 1;

			private const int FromFeldDcmUnlockShift = 9;
			private const int FromFeldDcmUnlockMask = 1;

			private const int FeldsparStatUpdateDoneShift = 10;
			private const int FeldsparStatUpdateDoneMask = 1;

			private const int SyncInDeassertShift = 11;
			private const int SyncInDeassertMask = 1;

			private const int MarkShift = 12;
			private const int MarkMask = 1;

			private const int SettledShift = 13;
			private const int SettledMask = 1;

			private const int StallShift = 14;
			private const int StallMask = 1;

			private const int TimeOutShift = 15;
			private const int TimeOutMask = 1;

			private const int RefAlignErrShift = 16;
			private const int RefAlignErrMask = 1;

			private const int FFTMemoryReadModeShift = 17;
			private const int FFTMemoryReadModeMask = 1;

			private const int FFTMemoryReadModeOverflowShift = 18;
			private const int FFTMemoryReadModeOverflowMask = 1;

			/// <summary>
			/// Measurement 1 repeats the measurement 0 order (Idle, Trigger, Run, Done, OverRange,
			/// Tagged) six bits higher, so Meas1DoneShift is 23 + 6 = 29.
			/// </summary>
			private const int Meas0IdleShift = 20;
			private const int Meas0IdleMask = 1;

			private const int Meas0TriggerShift = 21;
			private const int Meas0TriggerMask = 1;

			private const int Meas0RunShift = 22;
			private const int Meas0RunMask = 1;

			private const int Meas0DoneShift = 23;
			private const int Meas0DoneMask = 1;

			private const int Meas0OverRangeShift = 24;
			private const int Meas0OverRangeMask = 1;

			private const int Tagged0Shift = 25;
			private const int Tagged0Mask = 1;

			private const int Meas1IdleShift = 26;
			private const int Meas1IdleMask = 1;

			private const int Meas1TriggerShift = 27;
			private const int Meas1TriggerMask = 1;

			private const int Meas1RunShift = 28;
			private const int Meas1RunMask = 1;

			private const int Meas1DoneShift = 29;
			private const int Meas1DoneMask = 1;

			private const int Meas1OverRangeShift = 30;
			private const int Meas1OverRangeMask = 1;

			private const int Tagged1Shift = 31;
			private const int Tagged1Mask = 1;

			/// <summary>
			/// Bit 25 is also Tagged0Shift, so TagSegmentsComplete and Tagged0 read and write the
			/// same bit of the word.
			/// </summary>
			private const int TagSegmentsCompleteShift = 25;
			private const int TagSegmentsCompleteMask = 1;


			internal EventRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			/// <summary>
			/// Reads come from the cached word, so the register has to be read from the device
			/// first. UpdateFromHardware does this for Event and for InterruptMask, EventClear and
			/// Resume.
			/// </summary>
			public int Dma0Done
			{
				get
				{
					return GetField(Dma0DoneShift, Dma0DoneMask);
				}
				set
				{
					SetField(value, Dma0DoneShift, Dma0DoneMask);
				}
			}

			public int Dma1Done
			{
				get
				{
					return GetField(Dma1DoneShift, Dma1DoneMask);
				}
				set
				{
					SetField(value, Dma1DoneShift, Dma1DoneMask);
				}
			}

			public int Dma2Done
			{
				get
				{
					return GetField(Dma2DoneShift, Dma2DoneMask);
				}
				set
				{
					SetField(value, Dma2DoneShift, Dma2DoneMask);
				}
			}

			public int Dma3Done
			{
				get
				{
					return GetField(Dma3DoneShift, Dma3DoneMask);
				}
				set
				{
					SetField(value, Dma3DoneShift, Dma3DoneMask);
				}
			}

			public int AdcFifoOverrun
			{
				get
				{
					return GetField(AdcFifoOverrunShift, AdcFifoOverrunMask);
				}
				set
				{
					SetField(value, AdcFifoOverrunShift, AdcFifoOverrunMask);
				}
			}

			public int AdcIOverRange
			{
				get
				{
					return GetField(AdcIOverRangeShift, AdcIOverRangeMask);
				}
				set
				{
					SetField(value, AdcIOverRangeShift, AdcIOverRangeMask);
				}
			}

			public int AdcQOverRange
			{
				get
				{
					return GetField(AdcQOverRangeShift, AdcQOverRangeMask);
				}
				set
				{
					SetField(value, AdcQOverRangeShift, AdcQOverRangeMask);
				}
			}

			public int FeldsparCclkUnlock
			{
				get
				{
					return GetField(FeldsparCclkUnlockShift, FeldsparCclkUnlockMask);
				}
				set
				{
					SetField(value, FeldsparCclkUnlockShift, FeldsparCclkUnlockMask);
				}
			}

			public int FeldsparLvdsPllUnlock
			{
				get
				{
					return GetField(FeldsparLvdsPllUnlockShift, FeldsparLvdsPllUnlockMask);
				}
				set
				{
					SetField(value, FeldsparLvdsPllUnlockShift, FeldsparLvdsPllUnlockMask);
				}
			}

			public int FromFeldDcmUnlock
			{
				get
				{
					return GetField(FromFeldDcmUnlockShift, FromFeldDcmUnlockMask);
				}
				set
				{
					SetField(value, FromFeldDcmUnlockShift, FromFeldDcmUnlockMask);
				}
			}

			public int FeldsparStatUpdateDone
			{
				get
				{
					return GetField(FeldsparStatUpdateDoneShift, FeldsparStatUpdateDoneMask);
				}
				set
				{
					SetField(value, FeldsparStatUpdateDoneShift, FeldsparStatUpdateDoneMask);
				}
			}

			public int SyncInDeassert
			{
				get
				{
					return GetField(SyncInDeassertShift, SyncInDeassertMask);
				}
				set
				{
					SetField(value, SyncInDeassertShift, SyncInDeassertMask);
				}
			}

			public int Mark
			{
				get
				{
					return GetField(MarkShift, MarkMask);
				}
				set
				{
					SetField(value, MarkShift, MarkMask);
				}
			}

			public int Settled
			{
				get
				{
					return GetField(SettledShift, SettledMask);
				}
				set
				{
					SetField(value, SettledShift, SettledMask);
				}
			}

			public int Stall
			{
				get
				{
					return GetField(StallShift, StallMask);
				}
				set
				{
					SetField(value, StallShift, StallMask);
				}
			}

			public int TimeOut
			{
				get
				{
					return GetField(TimeOutShift, TimeOutMask);
				}
				set
				{
					SetField(value, TimeOutShift, TimeOutMask);
				}
			}

			public int RefAlignErr
			{
				get
				{
					return GetField(RefAlignErrShift, RefAlignErrMask);
				}
				set
				{
					SetField(value, RefAlignErrShift, RefAlignErrMask);
				}
			}

			public int FFTMemoryReadMode
			{
				get
				{
					return GetField(FFTMemoryReadModeShift, FFTMemoryReadModeMask);
				}
				set
				{
					SetField(value, FFTMemoryReadModeShift, FFTMemoryReadModeMask);
				}
			}

			public int FFTMemoryReadModeOverflow
			{
				get
				{
					return GetField(FFTMemoryReadModeOverflowShift, FFTMemoryReadModeOverflowMask);
				}
				set
				{
					SetField(value, FFTMemoryReadModeOverflowShift, FFTMemoryReadModeOverflowMask);
				}
			}

			/// <summary>
			/// Meas0Idle through Tagged0 occupy bits 20 to 25, in the order of their shift
			/// constants.
			/// </summary>
			public int Meas0Idle
			{
				get
				{
					return GetField(Meas0IdleShift, Meas0IdleMask);
				}
				set
				{
					SetField(value, Meas0IdleShift, Meas0IdleMask);
				}
			}

			public int Meas0Trigger
			{
				get
				{
					return GetField(Meas0TriggerShift, Meas0TriggerMask);
				}
				set
				{
					SetField(value, Meas0TriggerShift, Meas0TriggerMask);
				}
			}

			public int Meas0Run
			{
				get
				{
					return GetField(Meas0RunShift, Meas0RunMask);
				}
				set
				{
					SetField(value, Meas0RunShift, Meas0RunMask);
				}
			}

			public int Meas0Done
			{
				get
				{
					return GetField(Meas0DoneShift, Meas0DoneMask);
				}
				set
				{
					SetField(value, Meas0DoneShift, Meas0DoneMask);
				}
			}

			public int Meas0OverRange
			{
				get
				{
					return GetField(Meas0OverRangeShift, Meas0OverRangeMask);
				}
				set
				{
					SetField(value, Meas0OverRangeShift, Meas0OverRangeMask);
				}
			}

			public int Tagged0
			{
				get
				{
					return GetField(Tagged0Shift, Tagged0Mask);
				}
				set
				{
					SetField(value, Tagged0Shift, Tagged0Mask);
				}
			}

			public int Meas1Idle
			{
				get
				{
					return GetField(Meas1IdleShift, Meas1IdleMask);
				}
				set
				{
					SetField(value, Meas1IdleShift, Meas1IdleMask);
				}
			}

			public int Meas1Trigger
			{
				get
				{
					return GetField(Meas1TriggerShift, Meas1TriggerMask);
				}
				set
				{
					SetField(value, Meas1TriggerShift, Meas1TriggerMask);
				}
			}

			public int Meas1Run
			{
				get
				{
					return GetField(Meas1RunShift, Meas1RunMask);
				}
				set
				{
					SetField(value, Meas1RunShift, Meas1RunMask);
				}
			}

			public int Meas1Done
			{
				get
				{
					return GetField(Meas1DoneShift, Meas1DoneMask);
				}
				set
				{
					SetField(value, Meas1DoneShift, Meas1DoneMask);
				}
			}

			public int Meas1OverRange
			{
				get
				{
					return GetField(Meas1OverRangeShift, Meas1OverRangeMask);
				}
				set
				{
					SetField(value, Meas1OverRangeShift, Meas1OverRangeMask);
				}
			}

			public int Tagged1
			{
				get
				{
					return GetField(Tagged1Shift, Tagged1Mask);
				}
				set
				{
					SetField(value, Tagged1Shift, Tagged1Mask);
				}
			}

			public int TagSegmentsComplete
			{
				get
				{
					return GetField(TagSegmentsCompleteShift,TagSegmentsCompleteMask);
				}
				set
				{
					SetField(value, TagSegmentsCompleteShift, TagSegmentsCompleteMask);
				}
			}

		}

		/// <summary>
		/// RxFpga.Apply does not write InterruptMask, EventClear or Resume, although
		/// UpdateFromHardware reads all three. Edits to them reach the device only through their
		/// own apply or write calls.
		/// </summary>
		public EventRegister InterruptMask;
		/// <summary>
		/// Initialize writes all ones (-1) to this register's offset directly through the port, not
		/// through this object, so this cache does not reflect that write.
		/// </summary>
		public EventRegister EventClear;
		public EventRegister Resume;
		#endregion

		#region MarkRegister
		/// <summary>
		/// Two words at offset 0x020, word A and word B. Each holds an eight-bit Out field in bits
		/// 0 to 7 and a ten-bit In field in bits 8 to 17.
		/// </summary>
		public class MarkDelayRegisters : RegisterSet
		{

			private const int MarkDelayRegistersSize = 2;
			private const int AOffset = 0;
			private const int BOffset = 1;
			private const int OutShift = 0;
			/// <summary>
			/// OutMask 0xFF limits Out to 0 to 255; InMask 0x3FF limits In to 0 to 1023.
			/// </summary>
			private const int OutMask = 0xFF;
			private const int InShift = 8;
			private const int InMask = 0x3FF;
			public MarkDelayRegisters(IPort ioPort, uint target)
				: base (ioPort, target, MarkDelayRegistersSize)
			{
			}

			/// <summary>
			/// Word A, bits 0 to 7.
			/// </summary>
			public int AOut
			{
				get
				{
					return GetField(OutShift,OutMask, AOffset);
				}
				set
				{
					SetField(value, OutShift, OutMask, AOffset);
				}
			}

			/// <summary>
			/// Word A, bits 8 to 17.
			/// </summary>
			public int AIn
			{
				get
				{
					return GetField(InShift, InMask, AOffset);
				}
				set
				{
					SetField(value, InShift, InMask, AOffset);
				}
			}

			/// <summary>
			/// The same two fields in word B.
			/// </summary>
			public int BOut
			{
				get
				{
					return GetField(OutShift, OutMask, BOffset);
				}
				set
				{
					SetField(value, OutShift, OutMask, BOffset);
				}
			}

			public int BIn
			{
				get
				{
					return GetField(InShift, InMask, BOffset);
				}
				set
				{
					SetField(value, InShift, InMask, BOffset);
				}
			}
		}

		/// <summary>
		/// Applied and read in full by RxFpga.Apply and UpdateFromHardware.
		/// </summary>
		public MarkDelayRegisters MarkDelay;
		#endregion

		#region ADCRegisters
		/// <summary>
		/// Four words at offset 0x02C: control, trigger level, trigger hold and trigger wait. Ctrl,
		/// TrigLevel, TrigHold and TrigWait give whole words, while the other properties read and
		/// write bit fields inside them.
		/// </summary>
		public class AdcRegisters : RegisterSet
		{
			private const int AdcRegistersSize = 4;
			private const int adcCtrlOffset = 0;
			private const int adcTrigLevelOffset = 1;
			private const int adcTrigHoldOffset = 2;
			private const int TrigWaitOffset = 3;

			/// <summary>
			/// Control-word layout: SyncMode bits 0 to 1, ExtTrigSel 2 to 3, SyncMarks 4 to 5,
			/// TrigMarks 6 to 7, TrigSel 8 to 10 and TrigEdge 11.
			/// </summary>
			private const int SyncModeShift = 0;
			private const int SyncModeMask = 3;
			private const int ExtTrigSelShift = 2;
			private const int ExtTrigSelMask = 3;
			private const int SyncMarksShift = 4;
			private const int SyncMarksMask = 3;
			private const int TrigMarksShift = 6;
			private const int TrigMarksMask = 3;
			private const int TrigSelShift = 8;
			private const int TrigSelMask = 7;
			private const int TrigEdgeShift = 11;
			private const int TrigEdgeMask = 1;

			private const int TrigArmReqShift = 12;
			private const int TrigArmReqMask = 1;

			private const int RefAlignEnShift = 12;
			private const int RefAlignEnMask = 1;
			private const int RefAlignSelShift = 13;
			private const int RefAlignSelMask = 1;

			/// <summary>
			/// SettledWait is bit 14, Invert bit 15, DitherCtrl bits 16 to 19; bit 20 has no field
			/// here.
			/// </summary>
			private const int SettledWaitShift = 14;
			private const int SettledWaitMask = 1;

			private const int InvertShift = 15;
			private const int InvertMask = 1;

			private const int DitherCtrlShift = 16;
			private const int DitherCtrlMask = 15;

			/// <summary>
			/// Mask 1023 at shift 21 covers bits 21 to 30, so StepCalDiv holds 0 to 1023.
			/// </summary>
			private const int StepCalDivShift = 21;
			private const int StepCalDivMask = 1023;

			/// <summary>
			/// Bit 31, the sign bit of the int word.
			/// </summary>
			private const int StepCalSlowShift = 31;
			private const int StepCalSlowMask = 1;

			/// <summary>
			/// The trigger-level word splits into two 16-bit thresholds, low half first.
			/// </summary>
			private const int TrigThreshold1Shift = 0;
			private const int TrigThreshold1Mask = 0xFFFF;
			private const int TrigThreshold2Shift = 16;
			private const int TrigThreshold2Mask = 0xFFFF;

			/// <summary>
			/// Values of the three-bit TrigSel field. The value 7 has no name, and casting it from
			/// the register still yields an enum value, only an unnamed one.
			/// </summary>
			public enum TriggerSelects
			{
				Off = 0,
				External = 1,
				Sandbox = 2,
				AdcI = 3,
				AdcQ = 4,
				StepCal = 5,     // ...not in Spec
				Immediate = 6,   // ...not in Spec
			}

			/// <summary>
			/// Two-bit flags field, so Mark0 | Mark1 equals 3.
			/// </summary>
			[Flags]
			public enum Marks
			{
				None = 0,
				Mark0 = 1,
				Mark1 = 2,
			}

			public AdcRegisters(IPort ioPort, uint target)
				: base(ioPort, target, AdcRegistersSize)
			{
			}

			/// <summary>
			/// Replaces the whole control word, including every field below. Set it before, not
			/// after, field edits that must survive.
			/// </summary>
			public int Ctrl
			{
				get
				{
					return GetRegister(adcCtrlOffset);
				}
				set
				{
					SetRegister(value, adcCtrlOffset);
				}
			}

			public int SyncMode
			{
				get
				{
					return GetField(SyncModeShift, SyncModeMask, adcCtrlOffset);
				}
				set
				{
					SetField(value, SyncModeShift, SyncModeMask, adcCtrlOffset);
				}
			}

			public int ExtTrigSel
			{
				get
				{
					return GetField(ExtTrigSelShift, ExtTrigSelMask, adcCtrlOffset);
				}
				set
				{
					SetField(value, ExtTrigSelShift, ExtTrigSelMask, adcCtrlOffset);
				}
			}

			/// <summary>
			/// Cast between the Marks flags and the two-bit field at bits 4 and 5.
			/// </summary>
			public Marks SyncMarks
			{
				get
				{
					return (Marks)GetField(SyncMarksShift, SyncMarksMask, adcCtrlOffset);
				}
				set
				{
					SetField((int)value, SyncMarksShift, SyncMarksMask, adcCtrlOffset);
				}
			}

			public Marks TrigMarks
			{
				get
				{
					return (Marks)GetField(TrigMarksShift, TrigMarksMask, adcCtrlOffset);
				}
				set
				{
					SetField((int)value, TrigMarksShift, TrigMarksMask, adcCtrlOffset);
				}
			}

			/// <summary>
			/// Cast between TriggerSelects and the three-bit field at bits 8 to 10.
			/// </summary>
			public TriggerSelects TrigSel
			{
				get
				{
					return (TriggerSelects)GetField(TrigSelShift, TrigSelMask, adcCtrlOffset);
				}
				set
				{
					SetField((int)value, TrigSelShift, TrigSelMask, adcCtrlOffset);
				}
			}

			public int TrigEdge
			{
				get
				{
					return GetField(TrigEdgeShift, TrigEdgeMask, adcCtrlOffset);
				}
				set
				{
					SetField(value, TrigEdgeShift, TrigEdgeMask, adcCtrlOffset);
				}
			}

			public int TrigArmReq
			{
				get
				{
					return GetField(TrigArmReqShift, TrigArmReqMask, adcCtrlOffset);
				}
				set
				{
					SetField(value, TrigArmReqShift, TrigArmReqMask, adcCtrlOffset);
				}
			}

			public int RefAlignEn
			{
				get
				{
					return GetField(RefAlignEnShift, RefAlignEnMask, adcCtrlOffset);
				}
				set
				{
					SetField(value, RefAlignEnShift, RefAlignEnMask, adcCtrlOffset);
				}
			}

			public int RefAlignSel
			{
				get
				{
					return GetField(RefAlignSelShift, RefAlignSelMask, adcCtrlOffset);
				}
				set
				{
					SetField(value, RefAlignSelShift, RefAlignSelMask, adcCtrlOffset);
				}
			}

			public int SettledWait
			{
				get
				{
					return GetField(SettledWaitShift, SettledWaitMask, adcCtrlOffset);
				}
				set
				{
					SetField(value, SettledWaitShift, SettledWaitMask, adcCtrlOffset);
				}
			}

			public int Invert
			{
				get
				{
					return GetField(InvertShift, InvertMask, adcCtrlOffset);
				}
				set
				{
					SetField(value, InvertShift, InvertMask, adcCtrlOffset);
				}
			}

			public int DitherCtrl
			{
				get
				{
					return GetField(DitherCtrlShift, DitherCtrlMask, adcCtrlOffset);
				}
				set
				{
					SetField(value, DitherCtrlShift, DitherCtrlMask, adcCtrlOffset);
				}
			}

			public int StepCalDiv
			{
				get
				{
					return GetField(StepCalDivShift, StepCalDivMask, adcCtrlOffset);
				}
				set
				{
					SetField(value, StepCalDivShift, StepCalDivMask, adcCtrlOffset);
				}
			}

			public int StepCalSlow
			{
				get
				{
					return GetField(StepCalSlowShift, StepCalSlowMask, adcCtrlOffset);
				}
				set
				{
					SetField(value, StepCalSlowShift, StepCalSlowMask, adcCtrlOffset);
				}
			}

			/// <summary>
			/// Both thresholds at once: TrigThreshold2 in the high 16 bits, TrigThreshold1 in the
			/// low 16.
			/// </summary>
			public int TrigLevel
			{
				get
				{
					return GetRegister(adcTrigLevelOffset);
				}
				set
				{
					SetRegister(value, adcTrigLevelOffset);
				}
			}

			/// <summary>
			/// Bits 0 to 15 of the trigger-level word.
			/// </summary>
			public int TrigThreshold1
			{
				get
				{
					return GetField(TrigThreshold1Shift, TrigThreshold1Mask, adcTrigLevelOffset);
				}
				set
				{
					SetField(value, TrigThreshold1Shift, TrigThreshold1Mask, adcTrigLevelOffset);
				}
			}

			/// <summary>
			/// Bits 16 to 31; values of 0x8000 or above set the word's sign bit.
			/// </summary>
			public int TrigThreshold2
			{
				get
				{
					return GetField(TrigThreshold2Shift, TrigThreshold2Mask, adcTrigLevelOffset);
				}
				set
				{
					SetField(value, TrigThreshold2Shift, TrigThreshold2Mask, adcTrigLevelOffset);
				}
			}
			/// <summary>
			/// Whole-word uint view. The casts keep the bit pattern in C#'s default unchecked
			/// context, so 0xFFFFFFFF is stored as -1 and read back as 0xFFFFFFFF.
			/// </summary>
			public uint TrigHold
			{
				get
				{
					return (uint)GetRegister(adcTrigHoldOffset);
				}
				set
				{
					SetRegister((int)value, adcTrigHoldOffset);
				}
			}

			/// <summary>
			/// Same uint round trip as TrigHold, on word 3.
			/// </summary>
			public uint TrigWait
			{
				get
				{
					return (uint)GetRegister(TrigWaitOffset);
				}
				set
				{
					SetRegister((int)value, TrigWaitOffset);
				}
			}
		}

		/// <summary>
		/// Applied by RxFpga.Apply after MarkDelay and before AdcTrigInterp.
		/// </summary>
		public AdcRegisters Adc;
		#endregion

		#region ADCTrigInterpRegister
		/// <summary>
		/// Single word at 0x03C: PsArm bit 0, PsCal bits 4 to 5, PsSel bits 8 to 9.
		/// </summary>
		public class AdcTrigInterpRegister : Register
		{
			private const int PsArmShift			= 0;
			private const int PsArmMask				= 1;
			private const int PsCalShift			= 4;
			private const int PsCalMask				= 3;
			private const int PsSelShift			= 8;
			private const int PsSelMask				= 3;

			internal AdcTrigInterpRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			public int PsArm
			{
				get
				{
					return GetField(PsArmShift, PsArmMask);
				}
				set
				{
					SetField(value, PsArmShift, PsArmMask);
				}
			}

			public int PsCal
			{
				get
				{
					return GetField(PsCalShift, PsCalMask);
				}
				set
				{
					SetField(value, PsCalShift, PsCalMask);
				}
			}

			public int PsSel
			{
				get
				{
					return GetField(PsSelShift, PsSelMask);
				}
				set
				{
					SetField(value, PsSelShift, PsSelMask);
				}
			}
		}

		public AdcTrigInterpRegister AdcTrigInterp;
		#endregion

		#region AdcTrigStretchRegister
		/// <summary>
		/// Word at 0x0F8 with a 24-bit Count in bits 0 to 23 and a State bit at 31.
		/// </summary>
		public class AdcTrigStretchRegister : Register
		{
			private const int CountShift = 0;
			private const int CountMask = 0xFFFFFF;
			private const int StateShift = 31;
			private const int StateMask = 1;
			internal AdcTrigStretchRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			/// <summary>
			/// Count holds 0 to 16777215 (0xFFFFFF).
			/// </summary>
			public int Count
			{
				get
				{
					return GetField(CountShift, CountMask);
				}
				set
				{
					SetField(value, CountShift, CountMask);
				}
			}

			public int State
			{
				get
				{
					return GetField(StateShift, StateMask);
				}
				set
				{
					SetField(value, StateShift, StateMask);
				}
			}
		}

		public AdcTrigStretchRegister AdcTrigStretch;
		#endregion

		#region MeasRegisters
		/// <summary>
		/// Ten-word block for one measurement path; RxFpga builds two, Meas0 at 0x040 and Meas1 at
		/// 0x06C. Raw properties expose whole words, and the named fields are views into words 0,
		/// 1, 3, 4, 5, 8 and 9.
		/// </summary>
		public class MeasRegisters : RegisterSet
		{
			/// <summary>Values of the TrigEnable field.</summary>
			public enum TriggerEnableModes { Off = 0, External = 1 }
			/// <summary>Values of the MagTrigMode field (0 is procedural, 3 auto).</summary>
			public enum MagTrigModes { Normal = 1, TriggerOnMagnitude = 2 }

			/// <summary>
			/// Word indexes within the block, from CtrlOffset 0 to TrigIQCtrlOffset 9.
			/// </summary>
			private const int MeasRegistersSize = 10;
			private const int CtrlOffset					= 0;
			private const int BlockFillOffset				= 1;
			private const int PeriodOffset					= 2;
			private const int MagStretchOffset				= 3;
			private const int BlocksOffset					= 4;
			private const int HistOffset					= 5;
			private const int HistIncOffset					= 6;
			private const int TrigDelayOffset				= 7;
			private const int TrigLevelsOffset				= 8;
			private const int TrigIQCtrlOffset				= 9;

			/// <summary>
			/// Control word: TrigMode bits 0 to 1, Unsigned 2, PeriodEnable 3, FreeRun 4, Pack 5 to
			/// 6, Continuous 7, MagTrigMode 8 to 9, MagTrigSlope 10, TrigArmReq 11.
			/// </summary>
			private const int TrigModeShift						= 0;
			private const int TrigModeMask						= 3;
			private const int UnsignedShift						= 2;
			private const int UnsignedMask						= 1;
			private const int PeriodEnableShift					= 3;
			private const int PeriodEnableMask					= 1;
			private const int FreeRunShift						= 4;
			private const int FreeRunMask						= 1;
			private const int PackShift							= 5;
			private const int PackMask							= 3;
			private const int ContinuousShift					= 7;
			private const int ContinuousMask					= 1;
			private const int MagTrigModeShift					= 8;
			private const int MagTrigModeMask					= 3;
			private const int MagTrigSlopeShift					= 10;
			private const int MagTrigSlopeMask					= 1;
			private const int TrigArmReqShift					= 11;
			private const int TrigArmReqMask					= 1;
			/// <summary>
			/// DataDelay spans bits 12 to 21 (0 to 1023); RxFpga.DataDelayMaximum of 1022 lies
			/// within it.
			/// </summary>
			private const int DataDelayShift					= 12;
			private const int DataDelayMask						= 0x3FF;
			/// <summary>
			/// Five-bit shifts: IShift in bits 22 to 26 and QShift in bits 27 to 31.
			/// </summary>
			private const int IShiftShift						= 22;
			private const int IShiftMask						= 31;
			private const int QShiftShift						= 27;
			private const int QShiftMask						= 31;

			/// <summary>
			/// BlockFill uses bits 0 to 29 and BlockFillInfinite bit 31; bit 30 is left alone by
			/// both.
			/// </summary>
			private const int BlockFillShift					= 0;
			private const int BlockFillMask						= 0x3FFFFFFF;
			private const int BlockFillInfiniteShift			= 31;
			private const int BlockFillInfiniteMask				= 1;

			/// <summary>
			/// MagStretch takes bits 0 to 15 and MagStretchState bit 16 of word 3.
			/// </summary>
			private const int MagStretchShift					= 0;
			private const int MagStretchMask					= 0xFFFF;
			private const int MagStretchStateShift				= 16;
			private const int MagStretchStateMask				= 1;

			/// <summary>
			/// Blocks takes bits 0 to 15 and Accumulate bit 31 of word 4.
			/// </summary>
			private const int BlocksShift						= 0;
			private const int BlocksMask						= 0xFFFF;
			private const int AccumulateShift					= 31;
			private const int AccumulateMask					= 1;

			/// <summary>
			/// Histogram word: five-bit fields at 0, 5, 10, 15 and 20 (BitsCnt, BitsQ, BitsI, PosQ,
			/// PosI), then HistMode at bit 30 and HistEnable at bit 31.
			/// </summary>
			private const int HistBitsCntShift					= 0;
			private const int HistBitsCntMask					= 31;
			private const int HistBitsQShift					= 5;
			private const int HistBitsQMask						= 31;
			private const int HistBitsIShift					= 10;
			private const int HistBitsIMask						= 31;
			private const int HistPosQShift						= 15;
			private const int HistPosQMask						= 31;
			private const int HistPosIShift						= 20;
			private const int HistPosIMask						= 31;
			private const int HistModeShift						= 30;
			private const int HistModeMask						= 1;
			private const int HistEnableShift					= 31;
			private const int HistEnableMask					= 1;

			private const int TrigThreshold1Shift				= 0;
			private const int TrigThreshold1Mask				= 0xFFFF;
			private const int TrigThreshold2Shift				= 16;
			private const int TrigThreshold2Mask				= 0xFFFF;

			/// <summary>
			/// Word 9: TrigEnable bit 0, TrigSelect bit 1, bit 2 named LinkToSyncReq, Sum bit 3,
			/// MinMax bit 4, SegmentCount bits 8 to 18 and SampleSelectEnable bit 19.
			/// </summary>
			private const int TrigEnableShift					= 0;
			private const int TrigEnableMask					= 1;
			private const int TrigSelectShift					= 1;
			private const int TrigSelectMask					= 1;
			private const int LinkToSyncReqShift				= 2;
			private const int LinkToSyncReqMask					= 1;
			private const int SumShift							= 3;
			private const int SumMask							= 1;
			private const int MinMaxShift						= 4;
			private const int MinMaxMask						= 1;
			/// <summary>
			/// Mask 2047 gives SegmentCount eleven bits, 0 to 2047.
			/// </summary>
			private const int SegmentCountShift					= 8;
			private const int SegmentCountMask					= 2047;
			private const int SampleSelectEnableShift			= 19;
			private const int SampleSelectEnableMask			= 1;

			public MeasRegisters(IPort ioPort, uint target)
				: base(ioPort, target, MeasRegistersSize)
			{
			}

			/// <summary>
			/// Whole control word; setting it overwrites every control field at once.
			/// </summary>
			public int Ctrl
			{
				get
				{
					return GetRegister(CtrlOffset);
				}
				set
				{
					SetRegister(value, CtrlOffset);
				}
			}

			public int TrigMode
			{
				get
				{
					return GetField(TrigModeShift, TrigModeMask, CtrlOffset);
				}
				set
				{
					SetField(value, TrigModeShift, TrigModeMask, CtrlOffset);
				}
			}

			public int Unsigned
			{
				get
				{
					return GetField(UnsignedShift, UnsignedMask, CtrlOffset);
				}
				set
				{
					SetField(value, UnsignedShift, UnsignedMask, CtrlOffset);
				}
			}

			public int PeriodEnable
			{
				get
				{
					return GetField(PeriodEnableShift, PeriodEnableMask, CtrlOffset);
				}
				set
				{
					SetField(value, PeriodEnableShift, PeriodEnableMask, CtrlOffset);
				}
			}

			public int FreeRun
			{
				get
				{
					return GetField(FreeRunShift, FreeRunMask, CtrlOffset);
				}
				set
				{
					SetField(value, FreeRunShift, FreeRunMask, CtrlOffset);
				}
			}

			public int Pack
			{
				get
				{
					return GetField(PackShift, PackMask, CtrlOffset);
				}
				set
				{
					SetField(value, PackShift, PackMask, CtrlOffset);
				}
			}

			public int Continuous
			{
				get
				{
					return GetField(ContinuousShift, ContinuousMask, CtrlOffset);
				}
				set
				{
					SetField(value, ContinuousShift, ContinuousMask, CtrlOffset);
				}
			}

			/// <summary>
			/// Plain int over bits 8 and 9, so any value 0 to 3 can be set, not only the two
			/// MagTrigModes members.
			/// </summary>
			public int MagTrigMode
			{
				get
				{
					return GetField(MagTrigModeShift, MagTrigModeMask, CtrlOffset);
				}
				set
				{
					SetField(value, MagTrigModeShift, MagTrigModeMask, CtrlOffset);
				}
			}

			public int MagTrigSlope
			{
				get
				{
					return GetField(MagTrigSlopeShift, MagTrigSlopeMask, CtrlOffset);
				}
				set
				{
					SetField(value, MagTrigSlopeShift, MagTrigSlopeMask, CtrlOffset);
				}
			}

			public int TrigArmReq
			{
				get
				{
					return GetField(TrigArmReqShift, TrigArmReqMask, CtrlOffset);
				}
				set
				{
					SetField(value, TrigArmReqShift, TrigArmReqMask, CtrlOffset);
				}
			}

			/// <summary>
			/// Ten-bit delay in the control word; see DataDelayMaximum for the bound offered to
			/// callers.
			/// </summary>
			public int DataDelay
			{
				get
				{
					return GetField(DataDelayShift, DataDelayMask, CtrlOffset);
				}
				set
				{
					SetField(value, DataDelayShift, DataDelayMask, CtrlOffset);
				}
			}

			public int IShift
			{
				get
				{
					return GetField(IShiftShift, IShiftMask, CtrlOffset);
				}
				set
				{
					SetField(value, IShiftShift, IShiftMask, CtrlOffset);
				}
			}

			public int QShift
			{
				get
				{
					return GetField(QShiftShift, QShiftMask, CtrlOffset);
				}
				set
				{
					SetField(value, QShiftShift, QShiftMask, CtrlOffset);
				}
			}

			/// <summary>
			/// Clamps only the upper end: 0x40000000 becomes 0x3FFFFFFF, while a negative value
			/// goes to SetField as given.
			/// </summary>
			public int BlockFill
			{
				get
				{
					return GetField(BlockFillShift, BlockFillMask, BlockFillOffset);
				}
				set
				{
					if (value > BlockFillMask)
					{
						value = BlockFillMask;
					}
					SetField(value, BlockFillShift, BlockFillMask, BlockFillOffset);
				}
			}

			/// <summary>
			/// Bit 31 of the same word, set independently of the 30-bit count.
			/// </summary>
			public int BlockFillInfinite
			{
				get
				{
					return GetField(BlockFillInfiniteShift, BlockFillInfiniteMask, BlockFillOffset);
				}
				set
				{
					SetField(value, BlockFillInfiniteShift, BlockFillInfiniteMask, BlockFillOffset);
				}
			}

			/// <summary>
			/// Word 2 as a whole; no sub-fields are defined for it.
			/// </summary>
			public int Period
			{
				get
				{
					return GetRegister(PeriodOffset);
				}
				set
				{
					SetRegister(value, PeriodOffset);
				}
			}

			/// <summary>
			/// Word 3 as a whole, the same bits MagStretch and MagStretchState view separately.
			/// </summary>
			public int MagStretchRegister
			{
				get
				{
					return GetRegister(MagStretchOffset);
				}
				set
				{
					SetRegister(value, MagStretchOffset);
				}
			}
			
			public int MagStretch
			{
				get
				{
					return GetField(MagStretchShift, MagStretchMask, MagStretchOffset);
				}
				set
				{
					SetField(value, MagStretchShift, MagStretchMask, MagStretchOffset);
				}
			}

			public int MagStretchState
			{
				get
				{
					return GetField(MagStretchStateShift, MagStretchStateMask, MagStretchOffset);
				}
				set
				{
					SetField(value, MagStretchStateShift, MagStretchStateMask, MagStretchOffset);
				}
			}

			/// <summary>
			/// Word 4 as a whole, covering Blocks and Accumulate.
			/// </summary>
			public int BlocksRegister
			{
				get
				{
					return GetRegister(BlocksOffset);
				}
				set
				{
					SetRegister(value, BlocksOffset);
				}
			}

			public int Blocks
			{
				get
				{
					return GetField(BlocksShift, BlocksMask, BlocksOffset);
				}
				set
				{
					SetField(value, BlocksShift, BlocksMask, BlocksOffset);
				}
			}

			public int Accumulate
			{
				get
				{
					return GetField(AccumulateShift, AccumulateMask, BlocksOffset);
				}
				set
				{
					SetField(value, AccumulateShift, AccumulateMask, BlocksOffset);
				}
			}

			/// <summary>
			/// Word 5 as a whole; the Hist fields below view parts of it.
			/// </summary>
			public int Hist
			{
				get
				{
					return GetRegister(HistOffset);
				}
				set
				{
					SetRegister(value, HistOffset);
				}
			}

			public int HistBitsCnt
			{
				get
				{
					return GetField(HistBitsCntShift, HistBitsCntMask, HistOffset);
				}
				set
				{
					SetField(value, HistBitsCntShift, HistBitsCntMask, HistOffset);
				}
			}

			public int HistBitsQ
			{
				get
				{
					return GetField(HistBitsQShift, HistBitsQMask, HistOffset);
				}
				set
				{
					SetField(value, HistBitsQShift, HistBitsQMask, HistOffset);
				}
			}
			public int HistBitsI
			{
				get
				{
					return GetField(HistBitsIShift, HistBitsIMask, HistOffset);
				}
				set
				{
					SetField(value, HistBitsIShift, HistBitsIMask, HistOffset);
				}
			}

			public int HistPosQ
			{
				get
				{
					return GetField(HistPosQShift, HistPosQMask, HistOffset);
				}
				set
				{
					SetField(value, HistPosQShift, HistPosQMask, HistOffset);
				}
			}

			public int HistPosI
			{
				get
				{
					return GetField(HistPosIShift, HistPosIMask, HistOffset);
				}
				set
				{
					SetField(value, HistPosIShift, HistPosIMask, HistOffset);
				}
			}

			public int HistMode
			{
				get
				{
					return GetField(HistModeShift, HistModeMask, HistOffset);
				}
				set
				{
					SetField(value, HistModeShift, HistModeMask, HistOffset);
				}
			}

			public int HistEnable
			{
				get
				{
					return GetField(HistEnableShift, HistEnableMask, HistOffset);
				}
				set
				{
					SetField(value, HistEnableShift, HistEnableMask, HistOffset);
				}
			}

			/// <summary>
			/// Word 6 as a whole.
			/// </summary>
			public int HistInc
			{
				get
				{
					return GetRegister(HistIncOffset);
				}
				set
				{
					SetRegister(value, HistIncOffset);
				}
			}

			/// <summary>
			/// Word 7 as a whole.
			/// </summary>
			public int TrigDelay
			{
				get
				{
					return GetRegister(TrigDelayOffset);
				}
				set
				{
					SetRegister(value, TrigDelayOffset);
				}
			}

			/// <summary>
			/// Word 8 as a whole, holding both trigger thresholds.
			/// </summary>
			public int TrigLevels
			{
				get
				{
					return GetRegister(TrigLevelsOffset);
				}
				set
				{
					SetRegister(value, TrigLevelsOffset);
				}
			}

			public int TrigThreshold1
			{
				get
				{
					return GetField(TrigThreshold1Shift, TrigThreshold1Mask, TrigLevelsOffset);
				}
				set
				{
					SetField(value, TrigThreshold1Shift, TrigThreshold1Mask, TrigLevelsOffset);
				}
			}

			public int TrigThreshold2
			{
				get
				{
					return GetField(TrigThreshold2Shift, TrigThreshold2Mask, TrigLevelsOffset);
				}
				set
				{
					SetField(value, TrigThreshold2Shift, TrigThreshold2Mask, TrigLevelsOffset);
				}
			}

			/// <summary>
			/// Word 9 as a whole, holding TrigEnable through SampleSelectEnable.
			/// </summary>
			public int TrigIQCtrl
			{
				get
				{
					return GetRegister(TrigIQCtrlOffset);
				}
				set
				{
					SetRegister(value, TrigIQCtrlOffset);
				}
			}

			public int TrigEnable
			{
				get
				{
					return GetField(TrigEnableShift, TrigEnableMask, TrigIQCtrlOffset);
				}
				set
				{
					SetField(value, TrigEnableShift, TrigEnableMask, TrigIQCtrlOffset);
				}
			}

			public int TrigSelect
			{
				get
				{
					return GetField(TrigSelectShift, TrigSelectMask, TrigIQCtrlOffset);
				}
				set
				{
					SetField(value, TrigSelectShift, TrigSelectMask, TrigIQCtrlOffset);
				}
			}

			public int Sum
			{
				get
				{
					return GetField(SumShift, SumMask, TrigIQCtrlOffset);
				}
				set
				{
					SetField(value, SumShift, SumMask, TrigIQCtrlOffset);
				}
			}

			public int MinMax
			{
				get
				{
					return GetField(MinMaxShift, MinMaxMask, TrigIQCtrlOffset);
				}
				set
				{
					SetField(value, MinMaxShift, MinMaxMask, TrigIQCtrlOffset);
				}
			}

			public int SegmentCount
			{
				get
				{
					return GetField(SegmentCountShift, SegmentCountMask, TrigIQCtrlOffset);
				}
				set
				{
					SetField(value, SegmentCountShift, SegmentCountMask, TrigIQCtrlOffset);
				}
			}
			public int SampleSelectEnable
			{
				get
				{
					return GetField(SampleSelectEnableShift, SampleSelectEnableMask, TrigIQCtrlOffset);
				}
				set
				{
					SetField(value, SampleSelectEnableShift, SampleSelectEnableMask, TrigIQCtrlOffset);
				}
			}

		}

		/// <summary>
		/// Both blocks share the MeasRegisters layout; RxFpga.Apply writes Meas0 before Meas1.
		/// </summary>
		public MeasRegisters Meas0;
		public MeasRegisters Meas1;
		#endregion

		#region CaptureBaseRegisters
		/// <summary>
		/// First three words common to the capture blocks: Offset, Len and Ctrl. The size argument
		/// lets CapRegisters (four words) and FastCapRegisters (three) reuse this layout.
		/// </summary>
		public class CaptureBaseRegisters : RegisterSet
		{
			/// <summary>Values of the Mode field.</summary>
			public enum CaptureModes { Fifo = 0, Fifo1024 = 1, SystemRAM = 2, Dram16M = 3 }

			/// <summary>
			/// Word indexes: 0 for offset, 1 for length, 2 for control.
			/// </summary>
			private const int CapOffsetOffset		= 0;
			private const int CapLenOffset			= 1;
			private const int CapCtrlOffset			= 2;

			/// <summary>
			/// Control word: Loop 0, ReadClr 1, Packing 2, RTSAHistogramPacking 3, Mode 4 to 5,
			/// OutputHoldoff 6, OrMask 8 to 11. Bit 7 is left free here, and FastCap's DblBuf uses
			/// it.
			/// </summary>
			private const int LoopShift				= 0;
			private const int LoopMask				= 1;
			private const int ReadClrShift			= 1;
			private const int ReadClrMask			= 1;
			private const int PackingShift			= 2;
			private const int PackingMask			= 1;
			private const int RTSAHistogramPackingShift	= 3;
			private const int RTSAHistogramPackingMask	= 1;
			private const int ModeShift				= 4;
			private const int ModeMask				= 3;
			private const int OutputHoldoffShift	= 6;
			private const int OutputHoldoffMask		= 1;
			private const int OrMaskShift			= 8;
			private const int OrMaskMask			= 15;

			/// <summary>
			/// The size is the number of words the subclass occupies, passed on to RegisterSet.
			/// </summary>
			public CaptureBaseRegisters(IPort ioPort, uint target, uint size)
				: base(ioPort, target, size)
			{
			}

			public int Offset
			{
				get
				{
					return GetRegister(CapOffsetOffset);
				}
				set
				{
					SetRegister(value, CapOffsetOffset);
				}
			}

			/// <summary>
			/// Word 1. MemoryTest stores one less than the transfer length here, for example 239
			/// for a length of 240.
			/// </summary>
			public int Len
			{
				get
				{
					return GetRegister(CapLenOffset);
				}
				set
				{
					SetRegister(value, CapLenOffset);
				}
			}
			public int Ctrl
			{
				get
				{
					return GetRegister(CapCtrlOffset);
				}
				set
				{
					SetRegister(value, CapCtrlOffset);
				}
			}
			public int Loop
			{
				get
				{
					return GetField(LoopShift, LoopMask, CapCtrlOffset);
				}
				set
				{
					SetField(value, LoopShift, LoopMask, CapCtrlOffset);
				}
			}

			public int ReadClr
			{
				get
				{
					return GetField(ReadClrShift, ReadClrMask, CapCtrlOffset);
				}
				set
				{
					SetField(value, ReadClrShift, ReadClrMask, CapCtrlOffset);
				}
			}

			public int Packing
			{
				get
				{
					return GetField(PackingShift, PackingMask, CapCtrlOffset);
				}
				set
				{
					SetField(value, PackingShift, PackingMask, CapCtrlOffset);
				}
			}

			public int RTSAHistogramPacking
			{
				get
				{
					return GetField(RTSAHistogramPackingShift, RTSAHistogramPackingMask, CapCtrlOffset);
				}
				set
				{
					SetField(value, RTSAHistogramPackingShift, RTSAHistogramPackingMask, CapCtrlOffset);
				}
			}

			/// <summary>
			/// Plain int holding one of the CaptureModes values 0 to 3.
			/// </summary>
			public int Mode
			{
				get
				{
					return GetField(ModeShift, ModeMask, CapCtrlOffset);
				}
				set
				{
					SetField(value, ModeShift, ModeMask, CapCtrlOffset);
				}
			}

			public int OutputHoldoff
			{
				get
				{
					return GetField(OutputHoldoffShift, OutputHoldoffMask, CapCtrlOffset);
				}
				set
				{
					SetField(value, OutputHoldoffShift, OutputHoldoffMask, CapCtrlOffset);
				}
			}

			/// <summary>
			/// Four-bit field at bits 8 to 11.
			/// </summary>
			public int OrMask
			{
				get
				{
					return GetField(OrMaskShift, OrMaskMask, CapCtrlOffset);
				}
				set
				{
					SetField(value, OrMaskShift, OrMaskMask, CapCtrlOffset);
				}
			}
		}
		#endregion

		#region CapRegisters
		/// <summary>
		/// Capture block with a fourth word, Mem, split into Mask (bits 0 to 7), BaseA (8 to 15)
		/// and BaseB (16 to 23). Cap0 and Cap1 use it, and MemoryTestSetup zeroes all three Mem
		/// fields of Cap0.
		/// </summary>
		public class CapRegisters : CaptureBaseRegisters
		{
			private const int CapRegistersSize		= 4;
			private const int CapMemOffset			= 3;
			private const int MaskShift				= 0;
			private const int MaskMask				= 0xFF;
			private const int BaseAShift			= 8;
			private const int BaseAMask				= 0xFF;
			private const int BaseBShift			= 16;
			private const int BaseBMask				= 0xFF;
			public CapRegisters(IPort ioPort, uint target)
				: base(ioPort, target, CapRegistersSize)
			{
			}

			public int Mem
			{
				get
				{
					return GetRegister(CapMemOffset);
				}
				set
				{
					SetRegister(value, CapMemOffset);
				}
			}

			public int Mask
			{
				get
				{
					return GetField(MaskShift, MaskMask, CapMemOffset);
				}
				set
				{
					SetField(value, MaskShift, MaskMask, CapMemOffset);
				}
			}

			public int BaseA
			{
				get
				{
					return GetField(BaseAShift, BaseAMask, CapMemOffset);
				}
				set
				{
					SetField(value, BaseAShift, BaseAMask, CapMemOffset);
				}
			}

			public int BaseB
			{
				get
				{
					return GetField(BaseBShift, BaseBMask, CapMemOffset);
				}
				set
				{
					SetField(value, BaseBShift, BaseBMask, CapMemOffset);
				}
			}
		}

		/// <summary>
		/// Cap0 and Cap1 are applied and read only when the MultiCapture capability is absent,
		/// since their addresses overlap the multi-capture blocks.
		/// </summary>
		public CapRegisters Cap0;
		public CapRegisters Cap1;
		#endregion

		#region FastCapRegisters
		/// <summary>
		/// Three-word capture block that adds DblBuf to the shared control word, word 2. Its bit
		/// position can change after construction.
		/// </summary>
		public class FastCapRegisters : CaptureBaseRegisters
		{
			private const int FastCapRegistersSize	= 3;
			private const int FastCapCtrlOffset		= 2;
			private const int DblBufMask				= 1;
			/// <summary>
			/// An instance field rather than a constant so that UseOldFormat can move DblBuf from
			/// bit 7 to bit 3.
			/// </summary>
			private int DblBufShift = 7;

			public FastCapRegisters(IPort ioPort, uint target)
				: base(ioPort, target, FastCapRegistersSize)
			{
			}


			/// <summary>
			/// Uses whichever bit DblBufShift holds at the time of the call, so values set before
			/// SetCapability runs UseOldFormat land at bit 7.
			/// </summary>
			public int DblBuf
			{
				get
				{
					return GetField(DblBufShift, DblBufMask, FastCapCtrlOffset);
				}
				set
				{
					SetField(value, DblBufShift, DblBufMask, FastCapCtrlOffset);
				}
			}

			/// <summary>
			/// Called by SetCapability when the OldFastCapCtrl capability is present, which only
			/// Bbiq hardware receives. Calling it again changes nothing further.
			/// </summary>
			internal void UseOldFormat()
			{
				DblBufShift = 3;
			}
		}

		/// <summary>
		/// Built at fastcapAddr; SetCapability may move its Target to newFastCapAddr.
		/// </summary>
		public FastCapRegisters FastCap;
		#endregion

		#region MultiCaptureRegisters

		/// <summary>
		/// Three read-side words of a multi-capture block: RdCtrl, RdLen and RdAddr. RdCtrl splits
		/// into Loop 0, ClearOnRead 1, AutoStart 2, MultiCapture 3, Offset 4, RdMask 12 to 16 and
		/// TagRdMask 17 to 19.
		/// </summary>
		public class MultiCapReadRegisters : RegisterSet
		{
			private const int MultiCapReadRegistersSize	= 3;
			private const int CapRdCtrlOffset			= 0;
			private const int CapRdLenOffset			= 1;
			private const int CapRdAddrOffset			= 2;
			private const int CapWrCtrlOffset			= 3;
			private const int CapWrAddrOffset			= 4;
			private const int CapTagAddrOffset			= 5;

			private const int LoopShift					= 0;
			private const int LoopMask					= 1;
			private const int ClearOnReadShift			= 1;
			private const int ClearOnReadMask			= 1;
			private const int AutoStartShift			= 2;
			private const int AutoStartMask				= 1;
			private const int MultiCaptureShift			= 3;
			private const int MultiCaptureMask			= 1;
			private const int OffsetShift				= 4;
			private const int OffsetMask				= 1;
			private const int RdMaskShift				= 12;
			private const int RdMaskMask				= 31;
			private const int TagRdMaskShift			= 17;
			private const int TagRdMaskMask				= 7;

			/// <summary>
			/// RdAddr holds a 30-bit address in bits 0 to 29 and Tag is bit 31; bit 30 belongs to
			/// neither.
			/// </summary>
			private const int RdAddrShift				= 0;
			private const int RdAddrMask				= 0x3FFFFFFF;
			private const int TagShift					= 31;
			private const int TagMask					= 1;

			public MultiCapReadRegisters(IPort ioPort, uint target)
				: base(ioPort, target, MultiCapReadRegistersSize)
			{
			}

			public int RdCtrl
			{
				get
				{
					return GetRegister(CapRdCtrlOffset);
				}
				set
				{
					SetRegister(value, CapRdCtrlOffset);
				}
			}

			public int Loop
			{
				get
				{
					return GetField(LoopShift, LoopMask, CapRdCtrlOffset);
				}
				set
				{
					SetField(value, LoopShift, LoopMask, CapRdCtrlOffset);
				}
			}

			public int ClearOnRead
			{
				get
				{
					return GetField(ClearOnReadShift, ClearOnReadMask, CapRdCtrlOffset);
				}
				set
				{
					SetField(value, ClearOnReadShift, ClearOnReadMask, CapRdCtrlOffset);
				}
			}

			public int AutoStart
			{
				get
				{
					return GetField(AutoStartShift, AutoStartMask, CapRdCtrlOffset);
				}
				set
				{
					SetField(value, AutoStartShift, AutoStartMask, CapRdCtrlOffset);
				}
			}

			public int MultiCapture
			{
				get
				{
					return GetField(MultiCaptureShift, MultiCaptureMask, CapRdCtrlOffset);
				}
				set
				{
					SetField(value, MultiCaptureShift, MultiCaptureMask, CapRdCtrlOffset);
				}
			}

			public int Offset
			{
				get
				{
					return GetField(OffsetShift, OffsetMask, CapRdCtrlOffset);
				}
				set
				{
					SetField(value, OffsetShift, OffsetMask, CapRdCtrlOffset);
				}
			}

			public int RdMask
			{
				get
				{
					return GetField(RdMaskShift, RdMaskMask, CapRdCtrlOffset);
				}
				set
				{
					SetField(value, RdMaskShift, RdMaskMask, CapRdCtrlOffset);
				}
			}

			public int TagRdMask
			{
				get
				{
					return GetField(TagRdMaskShift, TagRdMaskMask, CapRdCtrlOffset);
				}
				set
				{
					SetField(value, TagRdMaskShift, TagRdMaskMask, CapRdCtrlOffset);
				}
			}

			public int RdLen
			{
				get
				{
					return GetRegister(CapRdLenOffset);
				}
				set
				{
					SetRegister(value, CapRdLenOffset);
				}
			}

			/// <summary>
			/// Whole RdAddr word, covering both RdAddr and Tag.
			/// </summary>
			public int RdAddrRegister
			{
				get
				{
					return GetRegister(CapRdAddrOffset);
				}
				set
				{
					SetRegister(value, CapRdAddrOffset);
				}
			}

			public int RdAddr
			{
				get
				{
					return GetField(RdAddrShift, RdAddrMask, CapRdAddrOffset);
				}
				set
				{
					SetField(value, RdAddrShift, RdAddrMask, CapRdAddrOffset);
				}
			}

			public int Tag
			{
				get
				{
					return GetField(TagShift, TagMask, CapRdAddrOffset);
				}
				set
				{
					SetField(value, TagShift, TagMask, CapRdAddrOffset);
				}
			}
		}

		/// <summary>
		/// Three write-side words: WrCtrl, WrAddr and TagAddr. WrCtrl splits into Packing 0, DblBuf
		/// 1, Mode 4 to 5, OrMask 8 to 11, WrMask 12 to 16 and TagWrMask 17 to 19.
		/// </summary>
		public class MultiCapWriteRegisters : RegisterSet
		{
			private const int MultiCapWriteRegistersSize	= 3;
			private const int CapWrCtrlOffset				= 0;
			private const int CapWrAddrOffset				= 1;
			private const int CapTagAddrOffset				= 2;

			private const int PackingShift					= 0;
			private const int PackingMask					= 1;
			private const int DblBufShift					= 1;
			private const int DblBufMask					= 1;
			private const int ModeShift						= 4;
			private const int ModeMask						= 3;
			private const int OrMaskShift					= 8;
			private const int OrMaskMask					= 15;
			private const int WrMaskShift					= 12;
			private const int WrMaskMask					= 31;
			private const int TagWrMaskShift				= 17;
			private const int TagWrMaskMask					= 7;

			public MultiCapWriteRegisters(IPort ioPort, uint target)
				: base(ioPort, target, MultiCapWriteRegistersSize)
			{
			}

			public int WrCtrl
			{
				get
				{
					return GetRegister(CapWrCtrlOffset);
				}
				set
				{
					SetRegister(value, CapWrCtrlOffset);
				}
			}

			public int Packing
			{
				get
				{
					return GetField(PackingShift, PackingMask, CapWrCtrlOffset);
				}
				set
				{
					SetField(value, PackingShift, PackingMask, CapWrCtrlOffset);
				}
			}

			public int DblBuf
			{
				get
				{
					return GetField(DblBufShift, DblBufMask, CapWrCtrlOffset);
				}
				set
				{
					SetField(value, DblBufShift, DblBufMask, CapWrCtrlOffset);
				}
			}

			public int Mode
			{
				get
				{
					return GetField(ModeShift, ModeMask, CapWrCtrlOffset);
				}
				set
				{
					SetField(value, ModeShift, ModeMask, CapWrCtrlOffset);
				}
			}

			public int OrMask
			{
				get
				{
					return GetField(OrMaskShift, OrMaskMask, CapWrCtrlOffset);
				}
				set
				{
					SetField(value, OrMaskShift, OrMaskMask, CapWrCtrlOffset);
				}
			}

			public int WrMask
			{
				get
				{
					return GetField(WrMaskShift, WrMaskMask, CapWrCtrlOffset);
				}
				set
				{
					SetField(value, WrMaskShift, WrMaskMask, CapWrCtrlOffset);
				}
			}

			public int TagWrMask
			{
				get
				{
					return GetField(TagWrMaskShift, TagWrMaskMask, CapWrCtrlOffset);
				}
				set
				{
					SetField(value, TagWrMaskShift, TagWrMaskMask, CapWrCtrlOffset);
				}
			}

			public int WrAddr
			{
				get
				{
					return GetRegister(CapWrAddrOffset);
				}
				set
				{
					SetRegister(value, CapWrAddrOffset);
				}
			}

			public int TagAddr
			{
				get
				{
					return GetRegister(CapTagAddrOffset);
				}
				set
				{
					SetRegister(value, CapTagAddrOffset);
				}
			}

		}

		/// <summary>
		/// Applied and read only when MultiCapture is set, in the order block 0 read, block 0
		/// write, block 1 read, block 1 write.
		/// </summary>
		public MultiCapReadRegisters MultiCap0Read;
		public MultiCapWriteRegisters MultiCap0Write;
		public MultiCapReadRegisters MultiCap1Read;
		public MultiCapWriteRegisters MultiCap1Write;
		#endregion

		#region StatusRegister
		/// <summary>
		/// Read-only view of the status word at 0x400; every getter extracts a field from the value
		/// cached by the last Read, which UpdateFromHardware performs. Layout: AdcSyncIn 0,
		/// AdcSyncOut 1, FeldsparStatBusy 2, FMTInBuffer0 8, FMTInBuffer1 9, Settled 23, Meas0State
		/// 24 to 25, FFTFifoOverflow 27, Meas1State 28 to 29, histogram read modes 30 and 31.
		/// </summary>
		public class StatusRegister : Register
		{
			private const int AdcSyncInShift = 0;
			private const int AdcSyncInMask = 1;
			private const int AdcSyncOutShift = 1;
			private const int AdcSyncOutMask = 1;
			private const int FeldsparStatBusyShift = 2;
			private const int FeldsparStatBusyMask = 1;
			private const int FMTInBuffer0Shift = 8;
			private const int FMTInBuffer0Mask = 1;
			private const int FMTInBuffer1Shift = 9;
			private const int FMTInBuffer1Mask = 1;
			private const int SettledShift = 23;
			private const int SettledMask = 1;
			private const int Meas0StateShift = 24;
			private const int Meas0StateMask = 3;
			private const int Meas1StateShift = 28;
			private const int Meas1StateMask = 3;
			private const int FFTFifoOverflowShift = 27;
			private const int FFTFifoOverflowMask = 1;
			private const int FFTHistogramMem0ReadModeShift = 30;
			private const int FFTHistogramMem0ReadModeMask = 1;
			private const int FFTHistogramMem1ReadModeShift = 31;
			private const int FFTHistogramMem1ReadModeMask = 1;

			internal StatusRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			public int AdcSyncIn
			{
				get
				{
					return GetField(AdcSyncInShift, AdcSyncInMask);
				}
			}

			public int AdcSyncOut
			{
				get
				{
					return GetField(AdcSyncOutShift, AdcSyncOutMask);
				}
			}

			public int FeldsparStatBusy
			{
				get
				{
					return GetField(FeldsparStatBusyShift, FeldsparStatBusyMask);
				}
			}

			public int Settled
			{
				get
				{
					return GetField(SettledShift, SettledMask);
				}
			}

			/// <summary>
			/// Two-bit state, 0 to 3; Meas1State uses the same width at bits 28 and 29.
			/// </summary>
			public int Meas0State
			{
				get
				{
					return GetField(Meas0StateShift, Meas0StateMask);
				}
			}

			public int Meas1State
			{
				get
				{
					return GetField(Meas1StateShift, Meas1StateMask);
				}
			}

			public int FFTFifoOverflow
			{
				get
				{
					return GetField(FFTFifoOverflowShift, FFTFifoOverflowMask);
				}
			}

			public int FFTHistogramMem0ReadMode
			{
				get
				{
					return GetField(FFTHistogramMem0ReadModeShift, FFTHistogramMem0ReadModeMask);
				}
			}

			public int FFTHistogramMem1ReadMode
			{
				get
				{
					return GetField(FFTHistogramMem1ReadModeShift, FFTHistogramMem1ReadModeMask);
				}
			}

			public int FMTInBuffer0
			{
				get
				{
					return GetField(FMTInBuffer0Shift, FMTInBuffer0Mask);
				}
			}

			public int FMTInBuffer1
			{
				get
				{
					return GetField(FMTInBuffer1Shift, FMTInBuffer1Mask);
				}
			}
		}

		/// <summary>
		/// RxFpga.ReadStatus returns the same word straight from the port without updating this
		/// cache.
		/// </summary>
		public StatusRegister Status;

		#endregion

		#region MagTrigDelayRegister
		/// <summary>
		/// Read-only word at 0x404 split in halves: Meas0 in bits 0 to 15 and Meas1 in bits 16 to
		/// 31. Each half is a 15-bit delay (0 to 32767) with a pack flag in the half's top bit.
		/// </summary>
		public class MagTrigDelayRegister : Register
		{
			private const int Meas0MagTrigDelayShift = 0;
			private const int Meas0MagTrigDelayMask = 32767;
			private const int Meas0PackDelayShift = 15;
			private const int Meas0PackDelayMask = 1;
			private const int Meas1MagTrigDelayShift = 16;
			private const int Meas1MagTrigDelayMask = 32767;
			private const int Meas1PackDelayShift = 31;
			private const int Meas1PackDelayMask = 1;

			internal MagTrigDelayRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			public int Meas0MagTrigDelay
			{
				get
				{
					return this.GetField(Meas0MagTrigDelayShift, Meas0MagTrigDelayMask);
				}
			}

			public int Meas0PackDelay
			{
				get
				{
					return this.GetField(Meas0PackDelayShift, Meas0PackDelayMask);
				}
			}

			public int Meas1MagTrigDelay
			{
				get
				{
					return this.GetField(Meas1MagTrigDelayShift, Meas1MagTrigDelayMask);
				}
			}

			public int Meas1PackDelay
			{
				get
				{
					return this.GetField(Meas1PackDelayShift, Meas1PackDelayMask);
				}
			}
		}

		/// <summary>
		/// UpdateFromHardware does not read this register, so callers must call its Read before the
		/// getters reflect the device.
		/// </summary>
		public MagTrigDelayRegister MagTrigDelay;

		#endregion

		#region AdcTrigAlignRegister
		/// <summary>
		/// Read-only word at 0x408 with TrigDelay in bits 0 to 7 and PackedTrig at bit 8.
		/// </summary>
		public class AdcTrigAlignRegister : Register
		{
			private const int TrigDelayShift = 0;
			private const int TrigDelayMask = 0xFF;
			private const int PackedTrigShift = 8;
			private const int PackedTrigMask = 1;

			internal AdcTrigAlignRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			public int TrigDelay
			{
				get
				{
					return this.GetField(TrigDelayShift, TrigDelayMask);
				}
			}

			public int PackedTrig
			{
				get
				{
					return this.GetField(PackedTrigShift, PackedTrigMask);
				}
			}
		}

		/// <summary>
		/// Like MagTrigDelay, not refreshed by UpdateFromHardware.
		/// </summary>
		public AdcTrigAlignRegister AdcTrigAlign;

		#endregion

		#region DspCtrlRegister
		/// <summary>
		/// Word at 0x0D4 with single-bit enables at bits 21 and 22; no other fields of it are
		/// defined here.
		/// </summary>
		public class DspCtrlRegister : Register
		{
			private const int ToDspEnableShift = 21;
			private const int ToDspEnableMask = 1;
			private const int FromDspEnableShift = 22;
			private const int FromDspEnableMask = 1;

			internal DspCtrlRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			public int ToDspEnable
			{
				get
				{
					return this.GetField(ToDspEnableShift, ToDspEnableMask);
				}
				set
				{
					this.SetField(value, ToDspEnableShift, ToDspEnableMask);
				}
			}

			public int FromDspEnable
			{
				get
				{
					return this.GetField(FromDspEnableShift, FromDspEnableMask);
				}
				set
				{
					this.SetField(value, FromDspEnableShift, FromDspEnableMask);
				}
			}
		}

		/// <summary>
		/// Applied after FastCap and read in UpdateFromHardware.
		/// </summary>
		public DspCtrlRegister DspCtrl;
		#endregion

		#region TriggerRegister

		/// <summary>
		/// Sixteen-bit view laid over one trigger word, with fourteen fields: single bits 0 to 11
		/// for each measurement's Idle, Trig, Run, Done and Ovld plus SyncTrig and SyncIdle, then
		/// the two-bit Pulse and Signal fields.
		/// </summary>
		public class MaskField : RegisterSetField
		{
			private const int Idle0Shift		= 0;
			private const int Idle0Mask			= 1;
			private const int Trig0Shift		= 1;
			private const int Trig0Mask			= 1;
			private const int Run0Shift			= 2;
			private const int Run0Mask			= 1;
			private const int Done0Shift		= 3;
			private const int Done0Mask			= 1;
			private const int Ovld0Shift		= 4;
			private const int Ovld0Mask			= 1;
			private const int Idle1Shift		= 5;
			private const int Idle1Mask			= 1;
			private const int Trig1Shift		= 6;
			private const int Trig1Mask			= 1;
			private const int Run1Shift			= 7;
			private const int Run1Mask			= 1;
			private const int Done1Shift		= 8;
			private const int Done1Mask			= 1;
			private const int Ovld1Shift		= 9;
			private const int Ovld1Mask			= 1;
			private const int SyncTrigShift		= 10;
			private const int SyncTrigMask		= 1;
			private const int SyncIdleShift		= 11;
			private const int SyncIdleMask		= 1;
			/// <summary>
			/// Pulse covers bits 12 and 13 and Signal bits 14 and 15. Signal takes the
			/// TriggerRouting flags, where External | FMT is 3.
			/// </summary>
			private const int PulseShift		= 12;
			private const int PulseMask			= 3;
			private const int SignalShift		= 14;
			private const int SignalMask		= 3;

			/// <summary>
			/// Passes mask 0xFFFF with the given shift, so the view covers 16 bits of the word at
			/// index; TriggerRegister uses shift 0, the low half.
			/// </summary>
			internal MaskField(RegisterSet regSet, int index, int shift)
				: base(regSet, index, shift, 0xFFFF)
			{
			}

			public int Idle0
			{
				get
				{
					return GetField(Idle0Shift, Idle0Mask);
				}
				set
				{
					SetField(value, Idle0Shift, Idle0Mask);
				}
			}

			public int Trig0
			{
				get
				{
					return GetField(Trig0Shift, Trig0Mask);
				}
				set
				{
					SetField(value, Trig0Shift, Trig0Mask);
				}
			}

			public int Run0
			{
				get
				{
					return GetField(Run0Shift, Run0Mask);
				}
				set
				{
					SetField(value, Run0Shift, Run0Mask);
				}
			}

			public int Done0
			{
				get
				{
					return GetField(Done0Shift, Done0Mask);
				}
				set
				{
					SetField(value, Done0Shift, Done0Mask);
				}
			}

			public int Ovld0
			{
				get
				{
					return GetField(Ovld0Shift, Ovld0Mask);
				}
				set
				{
					SetField(value, Ovld0Shift, Ovld0Mask);
				}
			}

			public int Idle1
			{
				get
				{
					return GetField(Idle1Shift, Idle1Mask);
				}
				set
				{
					SetField(value, Idle1Shift, Idle1Mask);
				}
			}

			public int Trig1
			{
				get
				{
					return GetField(Trig1Shift, Trig1Mask);
				}
				set
				{
					SetField(value, Trig1Shift, Trig1Mask);
				}
			}

			public int Run1
			{
				get
				{
					return GetField(Run1Shift, Run1Mask);
				}
				set
				{
					SetField(value, Run1Shift, Run1Mask);
				}
			}

			public int Done1
			{
				get
				{
					return GetField(Done1Shift, Done1Mask);
				}
				set
				{
					SetField(value, Done1Shift, Done1Mask);
				}
			}

			public int Ovld1
			{
				get
				{
					return GetField(Ovld1Shift, Ovld1Mask);
				}
				set
				{
					SetField(value, Ovld1Shift, Ovld1Mask);
				}
			}

			public int SyncTrig
			{
				get {
					return GetField(SyncTrigShift, SyncTrigMask);
				}
				set {
					SetField(value, SyncTrigShift, SyncTrigMask);
				}
			}

			public int SyncIdle
			{
				get
				{
					return GetField(SyncIdleShift, SyncIdleMask);
				}
				set {
					SetField(value, SyncIdleShift, SyncIdleMask);
				}
			}

			public int Pulse
			{
				get
				{
					return GetField(PulseShift, PulseMask);
				}
				set {
					SetField(value, PulseShift, PulseMask);
				}
			}

			public int Signal
			{
				get
				{
					return GetField(SignalShift, SignalMask);
				}
				set {
					SetField(value, SignalShift, SignalMask);
				}
			}
		}

		/// <summary>
		/// One trigger word of the set: Mask in bits 0 to 15, Stretch in 16 to 29, Level at 30 and
		/// Polarity at 31. The whole-word view uses shift 0 and mask -1.
		/// </summary>
		public class TriggerRegister : RegisterSetField
		{
			/// <summary>Bits of the mask's Signal field: what drives the trigger output.</summary>
			[Flags]
			public enum TriggerRouting { External = 1, FMT = 2 }

			private const int MaskShift			= 0;
			private const int MaskMask			= 0xFFFF;
			private const int StretchShift		= 16;
			private const int StretchMask		= 0x3FFF;
			private const int LevelShift		= 30;
			private const int LevelMask			= 1;
			private const int PolarityShift		= 31;
			private const int PolarityMask		= 1;

			internal TriggerRegister(RegisterSet regSet, int index)
				: base(regSet, index, 0, -1)
			{
				// Built over the same regSet word as this register, so Mask and the MaskField bits
				// name the same 16 bits. Setting Mask to 0x0003 corresponds to Idle0 = 1 and Trig0
				// = 1.
				mMaskField = new MaskField(regSet, index, 0);
			}

			private MaskField mMaskField;
			public MaskField MaskField
			{
				get
				{
					return mMaskField;
				}
			}

			public int Mask
			{
				get
				{
					return GetField(MaskShift, MaskMask);
				}
				set
				{
					SetField(value, MaskShift, MaskMask);
				}
			}

			/// <summary>
			/// Fourteen bits, 0 to 16383.
			/// </summary>
			public int Stretch
			{
				get
				{
					return GetField(StretchShift, StretchMask);
				}
				set {
					SetField(value, StretchShift, StretchMask);
				}
			}

			public int Level
			{
				get
				{
					return GetField(LevelShift, LevelMask);
				}
				set {
					SetField(value, LevelShift, LevelMask);
				}
			}

			public int Polarity
			{
				get
				{
					return GetField(PolarityShift, PolarityMask);
				}
				set
				{
					SetField(value, PolarityShift, PolarityMask);
				}
			}
		}

		/// <summary>
		/// Three-word set at 0x100 with one TriggerRegister per word, so trigger index i maps to
		/// word i.
		/// </summary>
		public class TriggerRegisterSet : RegisterSet
		{
			public const int TriggerRegistersSize = 3;
			private TriggerRegister[] mTrigger;

			public TriggerRegisterSet(IPort ioPort, uint target)
				: base(ioPort, target, TriggerRegistersSize)
			{
				mTrigger = new TriggerRegister[TriggerRegistersSize];
				// Each TriggerRegister receives this set and its index, so edits go into this
				// set's cached words and are written when the set is applied.
				for (int i = 0; i < TriggerRegistersSize; ++i)
					mTrigger[i] = new TriggerRegister(this, i);
			}

			/// <summary>
			/// Valid indexes are 0 to 2; any other raises IndexOutOfRangeException from the array.
			/// </summary>
			public TriggerRegister this[int index]
			{
				get
				{
					return mTrigger[index];
				}
			}
		}

		/// <summary>
		/// Applied by RxFpga.Apply after AdcTrigStretch.
		/// </summary>
		public TriggerRegisterSet Trigger;

		#endregion

		#region FreqDomainRegisterSet

		/// <summary>
		/// Five-word set at 0x110. Word 4 is a control word with RstMrk0 at bit 0, RstMrk1 at 1,
		/// MuxSel at 2, MagSel at 3 and FiltEn at 4. UpdateFromHardware reads this set, but
		/// RxFpga.Apply does not write it.
		/// </summary>
		public class FreqDomainRegisterSet : RegisterSet
		{
			private const int FreqDomainRegistersSize			= 5;
			private const int C0_Offset							= 0;
			private const int C1_Offset							= 1;
			private const int C2_Offset							= 2;
			private const int C3_Offset							= 3;
			private const int CtrlOffset						= 4;
			private const int RstMrk0Shift						= 0;
			private const int RstMrk0Mask						= 1;
			private const int RstMrk1Shift						= 1;
			private const int RstMrk1Mask						= 1;
			private const int MuxSelShift						= 2;
			private const int MuxSelMask						= 1;
			private const int MagSelShift						= 3;
			private const int MagSelMask						= 1;
			private const int FiltEnShift						= 4;
			private const int FiltEnMask						= 1;
			public FreqDomainRegisterSet(IPort ioPort, uint target)
				: base(ioPort, target, FreqDomainRegistersSize)
			{
			}

			public int C0
			{
				get
				{
					return GetRegister(C0_Offset);
				}
				set
				{
					SetRegister(value, C0_Offset);
				}
			}

			public int C1
			{
				get
				{
					return GetRegister(C1_Offset);
				}
				set
				{
					SetRegister(value, C1_Offset);
				}
			}

			public int C2
			{
				get
				{
					return GetRegister(C2_Offset);
				}
				set
				{
					SetRegister(value, C2_Offset);
				}
			}

			public int C3
			{
				get
				{
					return GetRegister(C3_Offset);
				}
				set
				{
					SetRegister(value, C3_Offset);
				}
			}
			/// <summary>
			/// Whole control word, word 4.
			/// </summary>
			public int Ctrl
			{
				get
				{
					return GetRegister(CtrlOffset);
				}
				set
				{
					SetRegister(value, CtrlOffset);
				}
			}

			public int RstMrk0
			{
				get
				{
					return GetField(RstMrk0Shift, RstMrk0Mask, CtrlOffset);
				}
				set
				{
					SetField(value, RstMrk0Shift, RstMrk0Mask, CtrlOffset);
				}
			}

			public int RstMrk1
			{
				get
				{
					return GetField(RstMrk1Shift, RstMrk1Mask, CtrlOffset);
				}
				set
				{
					SetField(value, RstMrk1Shift, RstMrk1Mask, CtrlOffset);
				}
			}

			public int MuxSel
			{
				get
				{
					return GetField(MuxSelShift, MuxSelMask, CtrlOffset);
				}
				set
				{
					SetField(value, MuxSelShift, MuxSelMask, CtrlOffset);
				}
			}

			public int MagSel
			{
				get
				{
					return GetField(MagSelShift, MagSelMask, CtrlOffset);
				}
				set
				{
					SetField(value, MagSelShift, MagSelMask, CtrlOffset);
				}
			}

			public int FiltEn
			{
				get
				{
					return GetField(FiltEnShift, FiltEnMask, CtrlOffset);
				}
				set
				{
					SetField(value, FiltEnShift, FiltEnMask, CtrlOffset);
				}
			}
		}

		public FreqDomainRegisterSet FreqDomain;

		#endregion

		#region TagPushRegister

		/// <summary>
		/// Word at 0x0F0 with a 16-bit Address in bits 0 to 15, single bits ToCapTag0 at 18 and
		/// ToCapTag1 at 19, and Done at 31. Neither RxFpga.Apply nor UpdateFromHardware touches it.
		/// </summary>
		public class TagPushRegister : Register
		{
			private const int AddressShift = 0;
			private const int AddressMask = 0xFFFF;
			private const int ToCapTag0Shift = 18;
			private const int ToCapTag0Mask = 1;
			private const int ToCapTag1Shift = 19;
			private const int ToCapTag1Mask = 1;
			private const int DoneShift = 31;
			private const int DoneMask = 1;

			internal TagPushRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			public int Address
			{
				get
				{
					return GetField(AddressShift, AddressMask);
				}
				set
				{
					SetField(value, AddressShift, AddressMask);
				}
			}

			public int ToCapTag0
			{
				get
				{
					return GetField(ToCapTag0Shift, ToCapTag0Mask);
				}
				set
				{
					SetField(value, ToCapTag0Shift, ToCapTag0Mask);
				}
			}

			public int ToCapTag1
			{
				get
				{
					return GetField(ToCapTag1Shift, ToCapTag1Mask);
				}
				set
				{
					SetField(value, ToCapTag1Shift, ToCapTag1Mask);
				}
			}

			public int Done
			{
				get
				{
					return GetField(DoneShift, DoneMask);
				}
				set
				{
					SetField(value, DoneShift, DoneMask);
				}
			}
		}

		public TagPushRegister TagPush;

		#endregion

		#region TimerRegister
		/// <summary>
		/// Timer offset 0x0F4, declared beside its register rather than in the address table.
		/// </summary>
		internal const uint timerAddr = 0x0F4;
		public Register Timer; // clock cycles
		#endregion

		#region TrigTimeRegister

		/// <summary>
		/// Sixty-four-bit time held as two words at 0x424, low word first. ClocksPerTick and the
		/// base time convert between that count and DateTime in both directions.
		/// </summary>
		public class TrigTimeRegisterSet : RegisterSet
		{
			private const int TrigTimeRegistersSize			= 2;
			private const int LowOffset						= 0;
			private const int HighOffset					= 1;

			/// <summary>
			/// Divisor from register counts to DateTime ticks. It must not be zero, since ReadTime
			/// divides by it outside its try block.
			/// </summary>
			private int m_ClocksPerTick;
			/// <summary>
			/// Origin added to converted times; it stays at its default of tick 0 until
			/// ClocksPerTick is set.
			/// </summary>
			private DateTime m_BaseTime;

			
			public TrigTimeRegisterSet(IPort ioPort, uint target)
				: base(ioPort, target, TrigTimeRegistersSize)
			{
				// Assigned directly, not through the property, so m_BaseTime keeps its default of
				// tick 0, which matches what the setter picks for 1.
				m_ClocksPerTick = 1;
			}

			public int ClocksPerTick
			{
				get
				{
					return m_ClocksPerTick;
				}
				// Values above 1 select a fixed base date and any other value the zero tick, so
				// the base depends only on whether the count is divided.
				set
				{
					m_ClocksPerTick = value;
					if (m_ClocksPerTick > 1)
						m_BaseTime = new DateTime(2000, 1, 1);
					else
						m_BaseTime = new DateTime(0);
				}
			}

			/// <summary>
			/// Converts the counter to a DateTime: the 64-bit count is divided by ClocksPerTick,
			/// taken as ticks, and moved by the base. With ClocksPerTick 2 and a count of 20, the
			/// result is 10 ticks after the base.
			/// </summary>
			public DateTime ReadTime()
			{
				// A count of 2^63 or more turns negative in the long cast, and the DateTime
				// constructor then throws, which the catch below handles.
				long clocks = (long)Read() / m_ClocksPerTick;
				DateTime readTime;

				try
				{
					readTime = new DateTime(clocks).AddTicks(m_BaseTime.Ticks);
				}
				catch
				{
					// Any failure, such as a tick count beyond DateTime.MaxValue, yields the
					// current local time instead of an exception.
					readTime = DateTime.Now;
				}

				return readTime;
			}

			/// <summary>
			/// Refreshes both words from the device, then joins them: a high word of 1 and a low
			/// word of -1 give 0x1FFFFFFFF.
			/// </summary>
			public ulong Read()
			{
				base.Read(null);
				// The uint cast stops the low word's sign from spreading into the high half.
				return ((ulong)registers[1] << 32) | (uint)registers[0];
			}

			/// <summary>
			/// Stores the two halves and forces a write through the given port even if nothing
			/// changed.
			/// </summary>
			public void Write(IPort port, ulong value)
			{
				registers[0] = (int)value;
				registers[1] = (int)(value >> 32);
				this.Apply(port, true);
			}

			public void SetTime()
			{
				DateTime now = DateTime.Now;
			}

			/// <summary>
			/// Inverse of ReadTime: subtracts the base, multiplies by ClocksPerTick and stores the
			/// halves. With ClocksPerTick 2, a time 10 ticks after the base is stored as 20.
			/// </summary>
			public void SetTime(DateTime currentTime)
			{
				// A time before the base makes the difference negative, and the ulong cast then
				// wraps it to a very large count.
				ulong nowTicks = (ulong)(currentTime.Ticks - m_BaseTime.Ticks);
				nowTicks *= (ulong)m_ClocksPerTick;
				registers[0] = (int)nowTicks;
				registers[1] = (int)(nowTicks >> 32);

				// Written through the inherited Write with the updated array, using the port the
				// set was built with.
				this.Write(registers);
			}
		};

		public TrigTimeRegisterSet TrigTime;

		#endregion

		#region RTSAVersion

		/// <summary>
		/// Read by SetCapability on Dif40 and Wbdif hardware, where zero means no RTSA capability.
		/// </summary>
		public Register RTSAVersion;

		#endregion

		#region NumberOfFFTs

		/// <summary>
		/// Two-word set at 0x430; neither Apply nor UpdateFromHardware touches it.
		/// </summary>
		public RegisterSet NumberOfFFTs;

		#endregion

		#region FFTControl

		/// <summary>
		/// Holds a tap array and writes it, element by element, to the single window-data address.
		/// Dirty tracking skips the write when the same taps are assigned again.
		/// </summary>
		public class FFTWindowDataRegister : RegisterBase
		{
			private int [] m_Taps;

			public FFTWindowDataRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
				m_Taps = null;
			}

			/// <summary>
			/// Null is rejected with ArgumentNullException. A new array counts as a change when
			/// none was stored, when its length differs, or at the first differing element.
			/// </summary>
			public int [] Taps
			{
				get
				{
					return m_Taps;
				}
				set
				{
					bool dirty = false;

					if (value == null)
						throw new System.ArgumentNullException();

					if (m_Taps == null)
					{
						dirty = true;
					}
					else if (m_Taps.Length != value.Length)
					{
						dirty = true;
					}
					else
					{
						for (int index = 0; index < m_Taps.Length; index++)
						{
							if (m_Taps[index] != value[index])
							{
								dirty = true;
								break;
							}
						}
					}

					if (dirty)
					{
						// Keeps the caller's array itself, not a copy, so the comparison on the
						// next assignment runs against whatever that array holds by then.
						m_Taps = value;
						this.dirty = true;
					}
				}
			}

			/// <summary>
			/// Uses the port given at construction.
			/// </summary>
			public virtual void Apply(bool forceApply)
			{
				this.Apply(ioPort, forceApply);
			}

			/// <summary>
			/// Writes only when dirty or forced and not locked. Each tap goes to the same target,
			/// one write per element, in array order. With no taps stored nothing is written, but
			/// the dirty flag still clears.
			/// </summary>
			public virtual void Apply(IPort port, bool forceApply)
			{
				if ((this.dirty | forceApply) && !locked)
				{
					if (m_Taps != null)
					{
						foreach(int tap in m_Taps)
							port.WriteRegister(this.target, tap);
					}
					this.dirty = false;
				}
			}
		}
		/// <summary>
		/// Word at 0x160 for the FFT engine: FFTOverlapNumber bits 0 to 9, FFTTracePreshiftFactor
		/// 11 to 14, FFTOverlapEnable 15, FFTWindowShiftFactor 16 to 19, single bits 20 to 25,
		/// FFTTraceDetectorMode 26 to 27, FFTDiagMode 28, FFTHistogramMemoryNumber 30 and
		/// FFTModeEnable 31.
		/// </summary>
		public class FFTControlRegister : Register
		{
			/// <summary>
			/// Bit values matching six of the shift constants below; FFTLogMode 0x00800000, for
			/// example, is bit 23.
			/// </summary>
			[System.Flags]
			public enum Bits
			{
				FFTOverlapEnable				= 0x00008000, // FFT overlap enable

				FFTWindowReadNumber				= 0x00400000, // reading FFT window (0 for #1; 1 for #2)

				FFTLogMode						= 0x00800000, // Log mode (display results in dBm)

				FFTDiagMode						= 0x10000000, // FFT diagnosis mode

				FFTHistogramMemoryNumber		= 0x40000000, // Histogram memory number to be read

				FFTModeEnable					= unchecked ((Int32) 0x80000000) // FFT enable

			}

			private const int FFTOverlapNumberShift			= 0;
			private const int FFTOverlapNumberMask			= 1023;

			private const int FFTTracePreshiftFactorShift	= 11;
			private const int FFTTracePreshiftFactorMask	= 15;

			private const int FFTOverlapEnableShift			= 15;
			private const int FFTOverlapEnableMask			= 1;

			private const int FFTWindowShiftFactorShift		= 16;
			private const int FFTWindowShiftFactorMask		= 15;

			private const int FFTWindowCompensationNumberShift	= 20;
			private const int FFTWindowCompensationNumberMask	= 1;

			private const int FFTAutoBufferSwappingShift	= 21;
			private const int FFTAutoBufferSwappingMask		= 1;

			private const int FFTWindowReadNumberShift		= 22;
			private const int FFTWindowReadNumberMask		= 1;

			private const int FFTLogModeShift				= 23;
			private const int FFTLogModeMask				= 1;

			private const int FFTWaitForCapTransferDoneShift= 24;
			private const int FFTWaitForCapTransferDoneMask	= 1;

			private const int FFTTraceMemEnableShift		= 25;
			private const int FFTTraceMemEnableMask			= 1;

			private const int FFTTraceDetectorModeShift		= 26;
			private const int FFTTraceDetectorModeMask		= 3;

			private const int FFTDiagModeShift				= 28;
			private const int FFTDiagModeMask				= 1;

			private const int FFTHistogramMemoryNumberShift	= 30;
			private const int FFTHistogramMemoryNumberMask	= 1;

			private const int FFTModeEnableShift			= 31;
			private const int FFTModeEnableMask				= 1;

			/// <summary>
			/// Plain software flags kept beside the register; they are not part of the hardware
			/// word.
			/// </summary>
			private bool m_Enabled;
			private bool m_TraceEnabled;

			public enum DetectorType
			{
				Sample = 0,
				Average = 1,
				Peak = 2,
				Pit = 3
			}


			/// <summary>
			/// m_TraceEnabled is not set here and starts false by default, like m_Enabled.
			/// </summary>
			internal FFTControlRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
				m_Enabled = false;
			}

			public int FFTOverlapNumber
			{
				get
				{
					return GetField(FFTOverlapNumberShift, FFTOverlapNumberMask);
				}
				set
				{
					SetField(value, FFTOverlapNumberShift, FFTOverlapNumberMask);
				}
			}

			
			/// <summary>
			/// Clamps values above 15 to 15, the largest value of the four-bit field at bits 11 to
			/// 14.
			/// </summary>
			public int FFTTracePreshiftFactor
			{
				get
				{
					return GetField(FFTTracePreshiftFactorShift, FFTTracePreshiftFactorMask);
				}
				set
				{
					if (value > FFTTracePreshiftFactorMask)
						value = FFTTracePreshiftFactorMask;
					SetField(value, FFTTracePreshiftFactorShift, FFTTracePreshiftFactorMask);
				}
			}

			public int FFTOverlapEnable
			{
				get
				{
					return GetField(FFTOverlapEnableShift, FFTOverlapEnableMask);
				}
				set
				{
					SetField(value, FFTOverlapEnableShift, FFTOverlapEnableMask);
				}
			}

			public int FFTWindowShiftFactor
			{
				get
				{
					return GetField(FFTWindowShiftFactorShift, FFTWindowShiftFactorMask);
				}
				set
				{
					SetField(value, FFTWindowShiftFactorShift, FFTWindowShiftFactorMask);
				}
			}

			public int FFTWindowReadNumber
			{
				get
				{
					return GetField(FFTWindowReadNumberShift, FFTWindowReadNumberMask);
				}
				set
				{
					SetField(value, FFTWindowReadNumberShift, FFTWindowReadNumberMask);
				}
			}

			public int FFTLogMode
			{
				get
				{
					return GetField(FFTLogModeShift, FFTLogModeMask);
				}
				set
				{
					SetField(value, FFTLogModeShift, FFTLogModeMask);
				}
			}

			public int FFTDiagMode
			{
				get
				{
					return GetField(FFTDiagModeShift, FFTDiagModeMask);
				}
				set
				{
					SetField(value, FFTDiagModeShift, FFTDiagModeMask);
				}
			}
			public int FFTHistogramMemoryNumber
			{
				get
				{
					return GetField(FFTHistogramMemoryNumberShift, FFTHistogramMemoryNumberMask);
				}
				set
				{
					SetField(value, FFTHistogramMemoryNumberShift, FFTHistogramMemoryNumberMask);
				}
			}

			public int FFTModeEnable
			{
				get
				{
					return GetField(FFTModeEnableShift, FFTModeEnableMask);
				}
				set
				{
					SetField(value, FFTModeEnableShift, FFTModeEnableMask);
				}
			}

			public int FFTWaitForCapTransferDone
			{
				get
				{
					return GetField(FFTWaitForCapTransferDoneShift, FFTWaitForCapTransferDoneMask);
				}
				set
				{
					SetField(value, FFTWaitForCapTransferDoneShift, FFTWaitForCapTransferDoneMask);
				}
			}

			/// <summary>
			/// Software state only; setting it does not change FFTModeEnable.
			/// </summary>
			public bool Enabled
			{
				get
				{
					return m_Enabled;
				}
				set
				{
					m_Enabled = value;
				}
			}

			public int FFTTraceMemEnable
			{
				get
				{
					return GetField(FFTTraceMemEnableShift, FFTTraceMemEnableMask);
				}
				set
				{
					SetField(value, FFTTraceMemEnableShift, FFTTraceMemEnableMask);
				}
			}

			public bool TraceEnabled
			{
				get
				{
					return m_TraceEnabled;
				}
				set
				{
					m_TraceEnabled = value;
				}
			}

			/// <summary>
			/// Two-bit detector selection using the DetectorType values 0 to 3.
			/// </summary>
			public DetectorType FFTTraceDetectorMode
			{
				get
				{
					return (DetectorType) GetField(FFTTraceDetectorModeShift, FFTTraceDetectorModeMask);
				}
				set
				{
					SetField((int) value, FFTTraceDetectorModeShift, FFTTraceDetectorModeMask);
				}
			}

			public int FFTWindowCompensationNumber
			{
				get
				{
					return GetField(FFTWindowCompensationNumberShift, FFTWindowCompensationNumberMask);
				}
				set
				{
					SetField(value, FFTWindowCompensationNumberShift, FFTWindowCompensationNumberMask);
				}
			}

			public int FFTAutoBufferSwapping
			{
				get
				{
					return GetField(FFTAutoBufferSwappingShift, FFTAutoBufferSwappingMask);
				}
				set
				{
					SetField(value, FFTAutoBufferSwappingShift, FFTAutoBufferSwappingMask);
				}
			}
		}

		public FFTControlRegister FFTControl;

		/// <summary>
		/// FFTDisplayMultiplier, FFTDisplayOffset and FFTNumFFTRequested are applied in the first
		/// RTSA group of RxFpga.Apply, before Mux.
		/// </summary>
		public Register FFTDisplayMultiplier;

		public Register FFTDisplayOffset;

		public Register FFTNumFFTRequested;

		#endregion

		#region FFTTriggerSliceCount

		/// <summary>
		/// Word at 0x190 with 16-bit pre-trigger and post-trigger slice counts in the low and high
		/// halves.
		/// </summary>
		public class FFTTriggerSliceCountRegister : Register
		{
			private const int NumPreTriggerSlicesShift		= 0;
			private const int NumPreTriggerSlicesMask		= 0xFFFF;

			private const int NumPostTriggerSlicesShift		= 16;
			private const int NumPostTriggerSlicesMask		= 0xFFFF;

			public FFTTriggerSliceCountRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			public int NumPreTriggerSlices
			{
				get
				{
					return GetField(NumPreTriggerSlicesShift, NumPreTriggerSlicesMask);
				}
				set
				{
					SetField(value, NumPreTriggerSlicesShift, NumPreTriggerSlicesMask);
				}
			}

			public int NumPostTriggerSlices
			{
				get
				{
					return GetField(NumPostTriggerSlicesShift, NumPostTriggerSlicesMask);
				}
				set
				{
					SetField(value, NumPostTriggerSlicesShift, NumPostTriggerSlicesMask);
				}
			}
		}

		public FFTTriggerSliceCountRegister FFTTriggerSliceCount;

		#endregion FFTTriggerSliceCount

		#region FFTTriggerDelay

		public class FFTTriggerDelayRegister : Register
		{
			private const int NumSlicesShift	= 0;
			private const int NumSlicesMask		= 0xFFFF;

			public FFTTriggerDelayRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			/// <summary>
			/// Values above 0xFFFF are clamped to 0xFFFF; negative values are not clamped here.
			/// </summary>
			public int NumSlices
			{
				get
				{
					return GetField(NumSlicesShift, NumSlicesMask);
				}
				set
				{
					if (value > NumSlicesMask)
						value = NumSlicesMask;
					SetField(value, NumSlicesShift, NumSlicesMask);
				}
			}
		}

		public FFTTriggerDelayRegister FFTTriggerDelay;

		#endregion FFTTriggerDelay

		#region FFTBlocking

		/// <summary>
		/// Word at 0x1A4: enable at bit 0, a ten-bit width at 1 to 10 and a ten-bit period at 11 to
		/// 20.
		/// </summary>
		public class FFTBlockingRegister : Register
		{
			private const int FFTBlockingEnableShift = 0;
			private const int FFTBlockingEnableMask = 1;

			private const int FFTBlockingWidthShift = 1;
			private const int FFTBlockingWidthMask = 0x3FF;

			private const int FFTBlockingPeriodShift = 11;
			private const int FFTBlockingPeriodMask = 0x3FF;

			public FFTBlockingRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			public int FFTBlockingEnable
			{
				get
				{
					return GetField(FFTBlockingEnableShift, FFTBlockingEnableMask);
				}
				set
				{
					SetField(value, FFTBlockingEnableShift, FFTBlockingEnableMask);
				}
			}

			public int FFTBlockingWidth
			{
				get
				{
					return GetField(FFTBlockingWidthShift, FFTBlockingWidthMask);
				}
				set
				{
					SetField(value, FFTBlockingWidthShift, FFTBlockingWidthMask);
				}
			}

			public int FFTBlockingPeriod
			{
				get
				{
					return GetField(FFTBlockingPeriodShift, FFTBlockingPeriodMask);
				}
				set
				{
					SetField(value, FFTBlockingPeriodShift, FFTBlockingPeriodMask);
				}
			}
		}

		public FFTBlockingRegister FFTBlocking;

		#endregion FFTBlocking

		#region PersistenceTrace Register

		/// <summary>
		/// Word at 0x18C: TracePreShiftFact bits 0 to 3, TraceDetectorMode 4 to 5, TriggerEnable 6,
		/// TraceEnable 7 and a 24-bit SamplesPerBin at 8 to 31. Enabled and TriggerEnabled are
		/// software flags outside the word.
		/// </summary>
		public class PVTControlRegister : Register
		{
			private const int TracePreShiftFactorShift      = 0;
			private const int TracePreShiftFactorMask		= 0x0F;

			private const int TraceDetectorModeShift		= 4;
			private const int TraceDetectorModeMask			= 0x3;

			private const int TriggerEnableShift			= 6;
			private const int TriggerEnableMask				= 0x1;

			private const int TraceEnableShift				= 7;
			private const int TraceEnableMask				= 0x1;

			private const int SamplesPerBinShift			= 8;
			private const int SamplesPerBinMask				= 0xFFFFFF;

			private bool m_Enabled;

			private bool m_TriggerEnabled;

			public enum DetectorType
			{
				Sample = 0,
				Average = 1,
				Peak = 2,
				Pit = 3
			}

			public PVTControlRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
				m_Enabled = false;
			}

			public int TracePreShiftFact
			{
				get
				{
					return GetField(TracePreShiftFactorShift, TracePreShiftFactorMask);
				}
				set
				{
					SetField(value, TracePreShiftFactorShift, TracePreShiftFactorMask);
				}
			}

			public DetectorType TraceDetectorMode
			{
				get
				{
					return (DetectorType) GetField(TraceDetectorModeShift, TraceDetectorModeMask);
				}
				set
				{
					SetField((int) value, TraceDetectorModeShift, TraceDetectorModeMask);
				}
			}

			public int TriggerEnable
			{
				get
				{
					return GetField(TriggerEnableShift, TriggerEnableMask);
				}
				set
				{
					SetField(value, TriggerEnableShift, TriggerEnableMask);
				}
			}

			public int TraceEnable
			{
				get
				{
					return GetField(TraceEnableShift, TraceEnableMask);
				}
				set
				{
					SetField(value, TraceEnableShift, TraceEnableMask);
				}
			}

			public bool Enabled
			{
				get
				{
					return m_Enabled;
				}
				set
				{
					m_Enabled = value;
				}
			}

			public bool TriggerEnabled
			{
				get
				{
					return m_TriggerEnabled;
				}
				set
				{
					m_TriggerEnabled = value;
				}
			}

			/// <summary>
			/// Up to 16777215; values of 0x800000 or above set bit 31 of the word.
			/// </summary>
			public int SamplesPerBin
			{
				get
				{
					return GetField(SamplesPerBinShift, SamplesPerBinMask);
				}
				set
				{
					SetField(value, SamplesPerBinShift, SamplesPerBinMask);
				}
			}
			
		}

		public PVTControlRegister PVTControl;

		#endregion PersistenceTrace Register

		#region FFTWindowAddress

		/// <summary>
		/// Written before FFTWindowData in the second RTSA group of RxFpga.Apply, so the window
		/// address reaches the device before the taps are sent to the data address.
		/// </summary>
		public Register FFTWindowAddress;

		#endregion

		#region FFTWindowData

		public FFTWindowDataRegister FFTWindowData;

		#endregion

		#region FFTWindowCompensation
		/// <summary>
		/// Word at 0x17C with a 24-bit compensation value in bits 0 to 23.
		/// </summary>
		public class FFTWindowCompensationRegister : Register
		{
			private const int WindowCompensationShift = 0;
			private const int WindowCompensationMask = 0xFFFFFF;

			public FFTWindowCompensationRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			public int WindowCompensation
			{
				get
				{
					return GetField(WindowCompensationShift, WindowCompensationMask);
				}
				set
				{
					SetField(value, WindowCompensationShift, WindowCompensationMask);
				}
			}

		}

		public FFTWindowCompensationRegister FFTWindowCompensation;

		#endregion

		#region FFTBufferSwapCounter

		/// <summary>
		/// Word at 0x438 whose counter sits in bits 1 to 23, one bit higher than
		/// PvTBufferSwapCountRegister's.
		/// </summary>
		public class FFTBufferSwapCountRegister : Register
		{
			private const int CounterShift = 1;
			private const int CounterMask = 0x7FFFFF;

			/// <summary>
			/// Equals CounterMask + 1 (2^23), the number of distinct values the 23-bit counter can
			/// show.
			/// </summary>
			public const uint SWAP_ROLLOVER_OFFSET = (0x800000);

			public FFTBufferSwapCountRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			public int Counter
			{
				get
				{
					return GetField(CounterShift, CounterMask);
				}
				set
				{
					SetField(value, CounterShift, CounterMask);
				}
			}
		}

		/// <summary>
		/// Neither this nor PvTBufferSwapCounter is read by UpdateFromHardware.
		/// </summary>
		public FFTBufferSwapCountRegister FFTBufferSwapCounter;

		#endregion

		#region PvTBufferSwapCounter

		/// <summary>
		/// Word at 0x43C with its 23-bit counter in bits 0 to 22.
		/// </summary>
		public class PvTBufferSwapCountRegister : Register
		{
			private const int CounterShift = 0;
			private const int CounterMask = 0x7FFFFF;

			public PvTBufferSwapCountRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			public int Counter
			{
				get
				{
					return GetField(CounterShift, CounterMask);
				}
				set
				{
					SetField(value, CounterShift, CounterMask);
				}
			}
		}

		public PvTBufferSwapCountRegister PvTBufferSwapCounter;

		#endregion

		#region FMTControl

		/// <summary>
		/// Word at 0x180: TriggerEnable bit 0, TriggerCondition 1 to 3, MinFFTCount 4 to 19, then
		/// single bits 27 to 31 for MagnitudeTriggerBlock, MagCrossTriggerEnable,
		/// FMTCrossTriggerEnable, GateEnable and AddressReset.
		/// </summary>
		public class FMTControlRegister : Register
		{
			/// <summary>
			/// FMTEnable is the same bit as TriggerEnable, and FMTAddressReset the same as
			/// AddressReset.
			/// </summary>
			[Flags]
			public enum Bits
			{
				FMTEnable					= 0x1,
				FMTAddressReset				= unchecked ((int)0x80000000)
			}
			private const int EnableShift = 0;
			private const int EnableMask = 1;
			private const int TriggerConditionShift = 1;
			private const int TriggerConditionMask = 0x7;
			private const int MinFFTCountShift = 4;
			private const int MinFFTCountMask = 0xFFFF;
			private const int MagTriggerBlockShift = 27;
			private const int MagTriggerBlockMask = 1;
			private const int MagCrossTriggerEnableShift = 28;
			private const int MagCrossTriggerEnableMask = 1;
			private const int FMTCrossTriggerEnableShift = 29;
			private const int FMTCrossTriggerEnableMask = 1;
			private const int GateEnableShift = 30;
			private const int GateEnableMask = 1;
			private const int AddressResetShift = 31;
			private const int AddressResetMask = 1;

			/// <summary>
			/// Software flag, false until set; it is not written to the device.
			/// </summary>
			private bool m_Enabled;

			public FMTControlRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{

			}

			public bool Enabled
			{
				get
				{
					return m_Enabled;
				}
				set
				{
					m_Enabled = value;
				}
			}


			public int TriggerEnable
			{
				get
				{
					return GetField(EnableShift, EnableMask);
				}
				set
				{
					SetField(value, EnableShift, EnableMask);
				}
			}

			public int TriggerCondition
			{
				get
				{
					return GetField(TriggerConditionShift, TriggerConditionMask);
				}
				set
				{
					SetField(value, TriggerConditionShift, TriggerConditionMask);
				}
			}

			public int MinFFTCount
			{
				get
				{
					return GetField(MinFFTCountShift, MinFFTCountMask);
				}
				set
				{
					SetField(value, MinFFTCountShift, MinFFTCountMask);
				}
			}

			public int MagnitudeTriggerBlock
			{
				get
				{
					return GetField(MagTriggerBlockShift, MagTriggerBlockMask);
				}
				set
				{
					SetField(value, MagTriggerBlockShift, MagTriggerBlockMask);
				}
			}

			public int MagCrossTriggerEnable
			{
				get
				{
					return GetField(MagCrossTriggerEnableShift, MagCrossTriggerEnableMask);
				}
				set
				{
					SetField(value, MagCrossTriggerEnableShift, MagCrossTriggerEnableMask);
				}
			}

			public int FMTCrossTriggerEnable
			{
				get
				{
					return GetField(FMTCrossTriggerEnableShift, FMTCrossTriggerEnableMask);
				}
				set
				{
					SetField(value, FMTCrossTriggerEnableShift, FMTCrossTriggerEnableMask);
				}
			}

			public int GateEnable
			{
				get
				{
					return GetField(GateEnableShift, GateEnableMask);
				}
				set
				{
					SetField(value, GateEnableShift, GateEnableMask);
				}
			}

			public int AddressReset
			{
				get
				{
					return GetField(AddressResetShift, AddressResetMask);
				}
				set
				{
					SetField(value, AddressResetShift, AddressResetMask);
				}
			}
		}

		/// <summary>
		/// Applied in the second RTSA group of RxFpga.Apply, after FFTWindowData.
		/// </summary>
		public FMTControlRegister FMTControl;

		#endregion FMTControl

		#region FMTMaskData

		/// <summary>
		/// Per-bin mask writer at 0x184. One word holds a bin's lower and upper mask, each an
		/// eight-bit value with an enable bit. Apply rewrites that word once per bin for all 1024
		/// bins, taking values from the mask arrays through the index mapping that
		/// DisplayedFrequencyBins sets up.
		/// </summary>
		public class FMTMaskDataRegister : Register
		{
			/// <summary>
			/// MaskLowerValue bits 0 to 7, MaskLowerEnable 8, MaskUpperValue 9 to 16,
			/// MaskUpperEnable 17.
			/// </summary>
			private const int MaskLowerValueShift = 0;
			private const int MaskLowerValueMask = 0xFF;
			private const int MaskLowerEnableShift = 8;
			private const int MaskLowerEnableMask = 1;
			private const int MaskUpperValueShift = 9;
			private const int MaskUpperValueMask = 0xFF;
			private const int MaskUpperEnableShift = 17;
			private const int MaskUpperEnableMask = 1;
			/// <summary>
			/// Number of bins Apply walks; DisplayedFrequencyBins must stay below it.
			/// </summary>
			private const int m_FullFreqBins = 1024;
			
			/// <summary>
			/// Edges derived from DisplayedFrequencyBins; all are 0 until that property is first
			/// set.
			/// </summary>
			private int m_DisplayedFrequencyBins;
			private int m_LowerEdgeOfNonDisplayedBins;
			private int m_UpperEdgeOfNonDisplayedBins;
			private int m_LowerEdgeOfDisplayedBins;
			private int m_UpperEdgeOfDisplayedBins;
			

			public FMTMaskDataRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
				m_UpperMaskValues = null;
				m_LowerMaskValues = null;
			}

			
			private int [] m_UpperMaskValues;
			/// <summary>
			/// Assigning stores a copy of the array; null is allowed and clears it. The register
			/// becomes dirty only if presence, length or some element changes, so reassigning equal
			/// contents writes nothing.
			/// </summary>
			public int [] UpperMaskValues
			{
				get
				{
					return m_UpperMaskValues;
				}
				set
				{
					bool dirty = false;
					
					// Both null means no change, so the comparison block is skipped.
					if ((m_UpperMaskValues != null) || (value != null))
					{
						if (m_UpperMaskValues == null && value != null)
						{
							dirty = true;
						}
						else if(m_UpperMaskValues != null && value == null) 
						{
							dirty = true;
						}
						else if (m_UpperMaskValues.Length != value.Length)
						{
							// The length test is reached only with both arrays non-null, since the
							// two cases before it cover either being null.
							dirty = true;
						}
						else
						{
							// Stops at the first differing element.
							for (int index = 0; index < m_UpperMaskValues.Length; index++)
							{
								if (m_UpperMaskValues[index] != value[index])
								{
									dirty = true;
									break;
								}
							}
						}
					}

					if (dirty)
					{
						// The clone keeps later edits to the caller's array out of the cache.
						if (value != null)
							m_UpperMaskValues = (int [])value.Clone();
						else
							m_UpperMaskValues = null;
						this.dirty = true;
					}
				}
			}

			private int [] m_LowerMaskValues;
			/// <summary>
			/// Same rules as UpperMaskValues, for the lower mask.
			/// </summary>
			public int [] LowerMaskValues
			{
				get
				{
					return m_LowerMaskValues;
				}
				set
				{
					bool dirty = false;
					
					if ((m_LowerMaskValues != null) || (value != null))
					{
						if (m_LowerMaskValues == null && value != null)
						{
							dirty = true;
						}
						else if(m_LowerMaskValues != null && value == null) 
						{
							dirty = true;
						}
						else if (m_LowerMaskValues.Length != value.Length)
						{
							dirty = true;
						}
						else
						{
							for (int index = 0; index < m_LowerMaskValues.Length; index++)
							{
								if (m_LowerMaskValues[index] != value[index])
								{
									dirty = true;
									break;
								}
							}
						}
					}

					if (dirty)
					{
						if (value != null)
							m_LowerMaskValues = (int [])value.Clone();
						else
							m_LowerMaskValues = null;
						this.dirty = true;
					}
				}
			}

			/// <summary>
			/// Takes effect only for a new value from 1 to 1023. It splits the 1024 bins around the
			/// centre 512: margin = floor((1024 - value) / 2), the non-displayed range runs from
			/// 512 - margin to 512 + margin, and the displayed edges lie one bin outside it. For
			/// 800, margin is 112, giving non-displayed bins 400 to 624 and displayed edges 399 and
			/// 625.
			/// </summary>
			public int DisplayedFrequencyBins
			{
				get
				{
					return m_DisplayedFrequencyBins;
				}
				set
				{
					if (value != m_DisplayedFrequencyBins && value > 0 && value < m_FullFreqBins)
					{
						m_DisplayedFrequencyBins = value;
						int centerValue = m_FullFreqBins/2;
						// Odd differences round down: for 801, (1024 - 801) / 2 = 111.5 becomes
						// 111.
						int upperLowerMargin = (int) Math.Floor((m_FullFreqBins - m_DisplayedFrequencyBins)/(double) 2);
						m_LowerEdgeOfNonDisplayedBins = centerValue - upperLowerMargin;
						m_UpperEdgeOfNonDisplayedBins = centerValue + upperLowerMargin;

						m_LowerEdgeOfDisplayedBins = m_LowerEdgeOfNonDisplayedBins - 1;
						m_UpperEdgeOfDisplayedBins = m_UpperEdgeOfNonDisplayedBins + 1;
						// Marks the register so the next Apply rewrites every bin with the new
						// mapping.
						dirty = true;
					}
				}
			}

			/// <summary>
			/// These four properties also serve as the fields Apply sets for each bin before
			/// writing the word.
			/// </summary>
			public int MaskLowerValue
			{
				get
				{
					return GetField(MaskLowerValueShift, MaskLowerValueMask);
				}
				set
				{
					SetField(value, MaskLowerValueShift, MaskLowerValueMask);
				}
			}

			public int MaskLowerEnable
			{
				get
				{
					return GetField(MaskLowerEnableShift, MaskLowerEnableMask);
				}
				set
				{
					SetField(value, MaskLowerEnableShift, MaskLowerEnableMask);
				}
			}

			public int MaskUpperValue
			{
				get
				{
					return GetField(MaskUpperValueShift, MaskUpperValueMask);
				}
				set
				{
					SetField(value, MaskUpperValueShift, MaskUpperValueMask);
				}
			}

			public int MaskUpperEnable
			{
				get
				{
					return GetField(MaskUpperEnableShift, MaskUpperEnableMask);
				}
				set
				{
					SetField(value, MaskUpperEnableShift, MaskUpperEnableMask);
				}
			}

			/// <summary>
			/// Uses the port given at construction.
			/// </summary>
			public override void Apply(bool forceApply)
			{
				this.Apply(ioPort, forceApply);
			}

			/// <summary>
			/// Runs only when dirty or forced and not locked, and then writes 1024 words. Bins
			/// between the non-displayed edges get zeros. Other bins take mask entry x plus an
			/// offset, where the offset is the lower displayed edge below the upper displayed edge
			/// and minus the upper displayed edge from there on.
			/// </summary>
			public override void Apply(IPort port, bool forceApply)
			{
				if ((dirty | forceApply) && !locked)
				{
					// For 800 displayed bins this starts at 399, so bins 0 to 399 use entries 399
					// to 798.
					int lowerMaskBinCounter = m_LowerEdgeOfDisplayedBins;
					// Bins are visited in ascending order, so once the offset switches at the
					// upper edge it stays switched for the rest of the loop.
					for (int x = 0; x < m_FullFreqBins; x++)
					{
						if ((x >= m_LowerEdgeOfNonDisplayedBins) && (x <= m_UpperEdgeOfNonDisplayedBins))
						{
							// write non-displayed Bins
							MaskUpperEnable = 0;
							MaskUpperValue = 0;
							MaskLowerEnable = 0;
							MaskLowerValue = 0;
						}
						else
						{
							if (x >= m_UpperEdgeOfDisplayedBins)
							{
								// With 800 displayed bins, entries restart at 0 from bin 625: bin
								// 625 uses entry 0 and bin 1023 entry 398. Before
								// DisplayedFrequencyBins is ever set all edges are 0, so bin 0 is
								// zeroed and every other bin x uses entry x.
								lowerMaskBinCounter = -m_UpperEdgeOfDisplayedBins;
							}
							// Never negative: the lower displayed edge is at least 0, and after
							// the switch x is at least the upper displayed edge.
							int MaskBinToUse = x + lowerMaskBinCounter;

							// An entry is used only if it exists and is not Int32.MinValue;
							// otherwise the bin's upper mask is written disabled with value 0.
							if ((m_UpperMaskValues != null) && (MaskBinToUse < m_UpperMaskValues.Length) && (m_UpperMaskValues[MaskBinToUse] != System.Int32.MinValue))
							{
								MaskUpperEnable = 1;
								MaskUpperValue = m_UpperMaskValues[MaskBinToUse];
							}
							else
							{
								MaskUpperEnable = 0;
								MaskUpperValue = 0;
							}

							// Same rule for the lower mask.
							if ((m_LowerMaskValues != null) && (MaskBinToUse < m_LowerMaskValues.Length) && (m_LowerMaskValues[MaskBinToUse] != System.Int32.MinValue))
							{
								MaskLowerEnable = 1;
								MaskLowerValue = m_LowerMaskValues[MaskBinToUse];
							}
							else
							{
								MaskLowerEnable = 0;
								MaskLowerValue = 0;
							}
						}
						// Forces a write of this bin's word on every pass, whether or not its
						// content changed, through the port given at construction.
						base.Apply(ioPort, true);
					}
					// Cleared only after all 1024 words have been written.
					this.dirty = false;
				}
			}
		}

		/// <summary>
		/// RxFpga.Apply does not include this register, so its own Apply has to be called.
		/// </summary>
		public FMTMaskDataRegister FMTMaskData;

		#endregion

		#region FFTWindowLinearScaleFactor

		public Register FFTWindowLinearScaleFactor;

		#endregion

		#region CrossTriggerAlignmentControl

		/// <summary>
		/// Word at 0x1B4: three single control bits at 0 to 2, CrossTriggerAlignMode at bit 3 and a
		/// four-bit CrossTriggerAlignDelay at 5 to 8.
		/// </summary>
		public class CrossTriggerAlignmentControlRegister : Register
		{
			private const int CrossTriggerDelayIncDecActionShift				= 0;
			private const int CrossTriggerDelayIncDecActionMask					= 1;
			private const int CrossTriggerDelayIncDecShift						= 1;
			private const int CrossTriggerDelayIncDecMask						= 1;
			private const int CrossTriggerDelayResetShift						= 2;
			private const int CrossTriggerDelayResetMask						= 1;
			private const int CrossTriggerAlignModeShift						= 3;
			private const int CrossTriggerAlignModeMask							= 1;
			private const int CrossTriggerAlignDelayShift						= 5;
			private const int CrossTriggerAlignDelayMask						= 0xF;

			public CrossTriggerAlignmentControlRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			public int CrossTriggerDelayIncDecAction
			{
				get
				{
					return GetField(CrossTriggerDelayIncDecActionShift, CrossTriggerDelayIncDecActionMask);
				}
				set
				{
					SetField(value, CrossTriggerDelayIncDecActionShift, CrossTriggerDelayIncDecActionMask);
				}
			}

			public int CrossTriggerDelayIncDec
			{
				get
				{
					return GetField(CrossTriggerDelayIncDecShift, CrossTriggerDelayIncDecMask);
				}
				set
				{
					SetField(value, CrossTriggerDelayIncDecShift, CrossTriggerDelayIncDecMask);
				}
			}

			public int CrossTriggerDelayReset
			{
				get
				{
					return GetField(CrossTriggerDelayResetShift, CrossTriggerDelayResetMask);
				}
				set
				{
					SetField(value, CrossTriggerDelayResetShift, CrossTriggerDelayResetMask);
				}
			}

			public int CrossTriggerAlignMode
			{
				get
				{
					return GetField(CrossTriggerAlignModeShift, CrossTriggerAlignModeMask);
				}
				set
				{
					SetField(value, CrossTriggerAlignModeShift, CrossTriggerAlignModeMask);
				}
			}

			public int CrossTriggerAlignDelay
			{
				get
				{
					return GetField(CrossTriggerAlignDelayShift, CrossTriggerAlignDelayMask);
				}
				set
				{
					SetField(value, CrossTriggerAlignDelayShift, CrossTriggerAlignDelayMask);
				}
			}
		}

		/// <summary>
		/// Not part of RxFpga.Apply or UpdateFromHardware.
		/// </summary>
		public CrossTriggerAlignmentControlRegister CrossTriggerAlignmentControl;

		#endregion

		#region PRBStestMode

		/// <summary>
		/// Word at 0x204: Enable bit 0, Reset bit 1, Clear bit 2 and a four-bit Mode at 4 to 7.
		/// </summary>
		public class PRBSControlRegister : Register
		{
			private const int EnableShift					= 0;
			private const int EnableMask					= 1;
			private const int ResetShift					= 1;
			private const int ResetMask						= 1;
			private const int ClearShift					= 2;
			private const int ClearMask						= 1;
			private const int ModeShift						= 4;
			private const int ModeMask						= 15;

			public PRBSControlRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			public int Enable
			{
				get
				{
					return GetField(EnableShift, EnableMask);
				}
				set
				{
					SetField(value, EnableShift, EnableMask);
				}
			}

			public int Reset
			{
				get
				{
					return GetField(ResetShift, ResetMask);
				}
				set
				{
					SetField(value, ResetShift, ResetMask);
				}
			}

			public int Clear
			{
				get
				{
					return GetField(ClearShift, ClearMask);
				}
				set
				{
					SetField(value, ClearShift, ClearMask);
				}
			}

			public int Mode
			{
				get
				{
					return GetField(ModeShift, ModeMask);
				}
				set
				{
					SetField(value, ModeShift, ModeMask);
				}
			}
		}

		public PRBSControlRegister PrbsControl;

		/// <summary>
		/// Plain word at 0x44C, read as a whole.
		/// </summary>
		public Register PrbsStatus;

		#endregion

		/// <summary>
		/// TQTMode and the two qualify values are the first registers written in the first RTSA
		/// group of RxFpga.Apply, ahead of FFTBlocking.
		/// </summary>
		public Register TQTMode;

		public Register TQTQualifyValue1;

		public Register TQTQualifyValue2;

		public CrossTriggerAlignmentStatusRegister CrossTriggerAlignmentStatus;
		/// <summary>
		/// Word at 0x450: a four-bit CrossTriggerDelayCount in bits 0 to 3, then single bits for
		/// CrossTriggerAlignFailure at 4 and CrossTriggerDelayBitError at 5.
		/// </summary>
		public class CrossTriggerAlignmentStatusRegister : Register
		{
			private const int CrossTriggerDelayCountShift				= 0;
			private const int CrossTriggerDelayCountMask				= 0xF;
			private const int CrossTriggerAlignFailureShift				= 4;
			private const int CrossTriggerAlignFailureMask				= 1;
			private const int CrossTriggerDelayBitErrorShift			= 5;
			private const int CrossTriggerDelayBitErrorMask				= 1;

			public CrossTriggerAlignmentStatusRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			public int CrossTriggerDelayCount
			{
				get
				{
					return GetField(CrossTriggerDelayCountShift, CrossTriggerDelayCountMask);
				}
				set
				{
					SetField(value, CrossTriggerDelayCountShift,
							 CrossTriggerDelayCountMask);
				}
			}

			public int CrossTriggerAlignFailure
			{
				get
				{
					return GetField(CrossTriggerAlignFailureShift,
									CrossTriggerAlignFailureMask);
				}
				set
				{
					SetField(value, CrossTriggerAlignFailureShift,
							 CrossTriggerAlignFailureMask);
				}
			}

			public int CrossTriggerDelayBitError
			{
				get
				{
					return GetField(CrossTriggerDelayBitErrorShift,
									CrossTriggerDelayBitErrorMask);
				}
				set
				{
					SetField(value, CrossTriggerDelayBitErrorShift,
							 CrossTriggerDelayBitErrorMask);
				}
			}
		}



		#region Segmented Capture Registers

		/// <summary>
		/// The six segmented-capture registers are applied only with the SegmentedCapture
		/// capability, the size and address registers first and this control register last.
		/// </summary>
		public SegmentedCaptureControlRegister SegmentedCaptureControl;

		public SegmentedCaptureSizeRegister SegmentedCapturePreTrigger;

		public SegmentedCaptureSizeRegister SegmentedCapturePostTrigger;

		/// <summary>
		/// SegmentedCaptureCount reuses the 24-bit size layout.
		/// </summary>
		public SegmentedCaptureSizeRegister SegmentedCaptureCount;

		public SegmentedCaptureEndAddressRegister SegmentedCaptureEndAddress;

		public SegmentedCaptureSegmentSizeRegister SegmentedCaptureSegmentSize;

		/// <summary>
		/// Word at 0x1CC: Enable 0, ContinuousMode 1, CompleteSegments 2, FixedSegmentSize 3,
		/// Trigger 5 to 6, CaptureTagEnable 16 to 23 and StopCapture 31. Enabled is a software flag
		/// outside the word.
		/// </summary>
		public class SegmentedCaptureControlRegister : Register
		{
			private const int EnableShift = 0;
			private const int EnableMask = 1;
			private const int ContinuousModeShift = 1;
			private const int ContinuousModeMask = 1;
			private const int CompleteSegmentsShift = 2;
			private const int CompleteSegmentsMask = 1;
			private const int FixedSegmentSizeShift = 3;
			private const int FixedSegmentSizeMask = 1;
			private const int TriggerSelectShift = 5;
			private const int TriggerSelectMask = 3;
			private const int CaptureTagShift = 16;
			private const int CaptureTagMask = 0xFF;
			private const int StopCaptureShift = 31;
			private const int StopCaptureMask = 1;

			/// <summary>
			/// Eight-bit tag enable flags; bits 4 to 6 have no name.
			/// </summary>
			[Flags]
			public enum CaptureTags
			{
				TriggerAssert = 0x01,
				TriggerDeassert = 0x02,
				SampleCount = 0x04,
				Magnitude = 0x08,
				TagFlushEnable = 0x80
			}

			/// <summary>
			/// Two-bit source with values 0 to 2; the field can also hold 3, which has no name.
			/// </summary>
			public enum TriggerSource
			{
				Magnitude,
				External,
				FMT
			}

			private bool m_Enabled;

			public SegmentedCaptureControlRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}

			public bool Enabled
			{
				get
				{
					return m_Enabled;
				}
				set
				{
					m_Enabled = value;
				}
			}

			public int Enable
			{
				get
				{
					return GetField(EnableShift, EnableMask);
				}
				set
				{
					SetField(value, EnableShift, EnableMask);
				}
			}

			public int ContinuousMode
			{
				get
				{
					return GetField(ContinuousModeShift, ContinuousModeMask);
				}
				set
				{
					SetField(value, ContinuousModeShift, ContinuousModeMask);
				}
			}

			public int CompleteSegments
			{
				get
				{
					return GetField(CompleteSegmentsShift, CompleteSegmentsMask);
				}
				set
				{
					SetField(value, CompleteSegmentsShift, CompleteSegmentsMask);
				}
			}

			public int FixedSegmentSize
			{
				get
				{
					return GetField(FixedSegmentSizeShift, FixedSegmentSizeMask);
				}
				set
				{
					SetField(value, FixedSegmentSizeShift, FixedSegmentSizeMask);
				}
			}

			public TriggerSource Trigger
			{
				get
				{
					return (TriggerSource)GetField(TriggerSelectShift, TriggerSelectMask);
				}
				set
				{
					SetField((int)value, TriggerSelectShift, TriggerSelectMask);
				}
			}

			public CaptureTags CaptureTagEnable
			{
				get
				{
					return (CaptureTags)GetField(CaptureTagShift, CaptureTagMask);
				}
				set
				{
					SetField((int)value, CaptureTagShift, CaptureTagMask);
				}
			}

			public int StopCapture
			{
				get
				{
					return GetField(StopCaptureShift, StopCaptureMask);
				}
				set
				{
					SetField(value, StopCaptureShift, StopCaptureMask);
				}
			}
		}

		/// <summary>
		/// Word with a 24-bit Size in bits 0 to 23, used by the three registers at 0x1D0, 0x1D4 and
		/// 0x1D8.
		/// </summary>
		public class SegmentedCaptureSizeRegister : Register
		{
			private const int SizeShift = 0;
			private const int SizeMask = 0xFFFFFF;
			public SegmentedCaptureSizeRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}
			public int Size
			{
				get
				{
					return GetField(SizeShift, SizeMask);
				}
				set
				{
					SetField(value, SizeShift, SizeMask);
				}
			}
		}

		/// <summary>
		/// Word at 0x1DC holding a 30-bit address in bits 0 to 29.
		/// </summary>
		public class SegmentedCaptureEndAddressRegister : Register
		{
			private const int AddressShift = 0;
			private const int AddressMask = 0x3FFFFFFF;
			public SegmentedCaptureEndAddressRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}
			public int Address
			{
				get
				{
					return GetField(AddressShift, AddressMask);
				}
				set
				{
					SetField(value, AddressShift, AddressMask);
				}
			}
		}

		/// <summary>
		/// Word at 0x1E0 with a 29-bit length in bits 0 to 28, exposed as Length.
		/// </summary>
		public class SegmentedCaptureSegmentSizeRegister : Register
		{
			private const int SizeShift = 0;
			private const int SizeMask = 0x1FFFFFFF;
			public SegmentedCaptureSegmentSizeRegister(IPort ioPort, uint target)
				: base(ioPort, target)
			{
			}
			public int Length
			{
				get
				{
					return GetField(SizeShift, SizeMask);
				}
				set
				{
					SetField(value, SizeShift, SizeMask);
				}
			}
		}

		#endregion

		#region EMC Transfer Demodulation Registers

		/// <summary>
		/// EMC register objects, each built in the constructor at target plus one of the emcTD
		/// offsets below. None of them is written by RxFpga.Apply or read by UpdateFromHardware.
		/// </summary>
		public EMCTDSoftwareResetRegister EMCTDSoftwareReset;
		public EMCTDProgramSTFFTEngineRegister EMCTDProgramSTFFTEngine;
		public EMCTDFFTBlockSizeRegister EMCTDFFTBlockSize;
		public EMCTDWindowLengthRegister EMCTDWindowLength;
		public EMCTDOverlapFactorRegister EMCTDOverlapFactor;
		public EMCTDFFTWindowAddressRegister EMCTDFFTWindowAddress;
		public EMCTDFFTWindowDataRegister EMCTDFFTWindowData;
		public EMCTDStandardDetectorDataFormatRegister EMCTDStandardDetectorDataFormat;
		public EMCTDAveragingFilterForwardCoefficientRegister EMCTDAveragingFilterForwardCoefficient;
		public EMCTDAveragingFilterReverseCoefficientRegister EMCTDAveragingFilterReverseCoefficient;
		public EMCTDStandardDetectorDwellTimeRegister EMCTDStandardDetectorDwellTime;
		public EMCTDStandardDetectorUpsamplerRateRegister EMCTDStandardDetectorUpsamplerRate;
		public EMCTDStandardDetectorDownsamplerRateRegister EMCTDStandardDetectorDownsamplerRate;
		public EMCTDCISPRBandSelectRegister EMCTDCISPRBandSelect;
		public EMCTDQPDK0InitialChargeCoefficientRegister EMCTDQPDK0InitialChargeCoefficient;
		public EMCTDQPDK0FinalChargeCoefficientRegister EMCTDQPDK0FinalChargeCoefficient;
		public EMCTDQPDK1InitialChargeCoefficientRegister EMCTDQPDK1InitialChargeCoefficient;
		public EMCTDQPDK1FinalChargeCoefficientRegister EMCTDQPDK1FinalChargeCoefficient;
		public EMCTDQPDK1DischargeCoefficientRegister EMCTDQPDK1DischargeCoefficient;
		public EMCTDQPDDecisionPointRegister EMCTDQPDDecisionPoint;
		public EMCTDQPDDetectorDwellTimeRegister EMCTDQPDDetectorDwellTime;
		public EMCTDIndicatingMeterK0CoefficientRegister EMCTDIndicatingMeterK0Coefficient;
		public EMCTDIndicatingMeterK1CoefficientRegister EMCTDIndicatingMeterK1Coefficient;
		public EMCTDIndicatingMeterK2CoefficientRegister EMCTDIndicatingMeterK2Coefficient;
		public EMCTDQPDDetectorUpsamplerRateRegister EMCTDQPDDetectorUpsamplerRate;
		public EMCTDQPDDetectorDownsamplerRateRegister EMCTDQPDDetectorDownsamplerRate;
		public EMCTDRMSAvgDwellTimeRegister EMCTDRMSAvgDwellTime;
		public EMCTDRMSAvgScaleFactorRegister EMCTDRMSAvgScaleFactor;
		public EMCTDRMSAvgMeterK0CoefficientRegister EMCTDRMSAvgMeterK0Coefficient;
		public EMCTDRMSAvgMeterK1CoefficientRegister EMCTDRMSAvgMeterK1Coefficient;
		public EMCTDRMSAvgMeterK2CoefficientRegister EMCTDRMSAvgMeterK2Coefficient;
		public EMCTDRMSAvgDetectorUpsamplerRateRegister EMCTDRMSAvgDetectorUpsamplerRate;
		public EMCTDRMSAvgDetectorDownsamplerRateRegister EMCTDRMSAvgDetectorDownsamplerRate;
		public EMCTDEMIAvgDwellTimeRegister EMCTDEMIAvgDwellTime;
		public EMCTDEMIAvgScaleFactorRegister EMCTDEMIAvgScaleFactor;
		public EMCTDEMIAvgDetectorUpsamplerRateRegister EMCTDEMIAvgDetectorUpsamplerRate;
		public EMCTDEMIAvgDetectorDownsamplerRateRegister EMCTDEMIAvgDetectorDownsamplerRate;
		public EMCTDDetector0SelectRegister EMCTDDetector0Select;
		public EMCTDDetector1SelectRegister EMCTDDetector1Select;
		public EMCTDDetector2SelectRegister EMCTDDetector2Select;
		public EMCTDDetector3SelectRegister EMCTDDetector3Select;
		public EMCTDMarker0DelayControlRegister EMCTDMarker0DelayControl;
		public EMCTDMarker1DelayControlRegister EMCTDMarker1DelayControl;
		public EMCTDDetectorDelayControlRegister EMCTDDetectorDelayControl;
		public EMCTDOutputFIFOModeRegister EMCTDOutputFIFOMode;
		public EMCTDMaxHoldBinSelectRegister EMCTDMaxHoldBinSelect;
		public EMCTDMaxHoldLatchRegister EMCTDMaxHoldLatch;
		public EMCTDMaxHoldDataAvailableRegister EMCTDMaxHoldDataAvailable;
		public EMCTDNumOfCaptureBlockRegister EMCTDNumOfCaptureBlock;
		/// <summary>
		/// The current-bar and max-hold readbacks are plain Register objects.
		/// </summary>
		public Register EMCTDDet0CurrentBar;
		public Register EMCTDDet1CurrentBar;
		public Register EMCTDDet2CurrentBar;
		public Register EMCTDDet3CurrentBar;
		public Register EMCTDDet0MaxHold;
		public Register EMCTDDet1MaxHold;
		public Register EMCTDDet2MaxHold;
		public Register EMCTDDet3MaxHold;
		public EMCTDMarkerControlRegister EMCTDMarkerControl;
		public EMCTDAveragerDelayRegister EMCTDAveragerDelay;
		public EMCTDSlidingAveragerBypassRegister EMCTDSlidingAveragerBypass;

		/// <summary>
		/// EMC offsets span 0x500 to 0x6FC; near the end they are out of numeric order, with marker
		/// control and averager delay listed after the max-hold addresses.
		/// </summary>
		internal const uint emcTDSoftResetAddr				= 0x500;
		internal const uint emcTDProgSTFFTEngAddr			= 0x504;
		internal const uint emcTDFFTBlockSizeAddr			= 0x508;
		internal const uint emcTDWindowLengthAddr			= 0x50C;
		internal const uint emcTDOverlapFactorAddr			= 0x510;
		internal const uint emcTDFFTWindowAddressAddr		= 0x518;
		internal const uint emcTDFFTWindowDataAddr			= 0x51C;
		internal const uint emcTDSTDDetDataFormAddr			= 0x520;
		internal const uint emcTDAvgFilterForwardCoefAddr	= 0x524;
		internal const uint emcTDAvgFilterReverseCoefAddr	= 0x528;
		internal const uint emcTDSTDDetDwellTimeAddr		= 0x530;
		internal const uint emcTDSTDDetUpRateAddr			= 0x534;
		internal const uint emcTDSTDDetDownRateAddr			= 0x538;
		internal const uint emcTDCISPRBandSelectAddr		= 0x540;
		internal const uint emcTDQPDK0InitChargeCoefAddr	= 0x544;
		internal const uint emcTDQPDK0FinalChargeCoefAddr	= 0x548;
		internal const uint emcTDQPDK1InitChargeCoefAddr	= 0x54C;
		internal const uint emcTDQPDK1FinalChargeCoefAddr	= 0x550;
		internal const uint emcTDQPDK1DischargeCoefAddr		= 0x554;
		internal const uint emcTDQPDDecisionPointAddr		= 0x558;
		internal const uint emcTDQPDDetDwellTimeAddr		= 0x560;
		internal const uint emcTDIndMeterK0CoefAddr			= 0x564;
		internal const uint emcTDIndMeterK1CoefAddr			= 0x568;
		internal const uint emcTDIndMeterK2CoefAddr			= 0x56C;
		internal const uint emcTDQPDDetUpRateAddr			= 0x574;
		internal const uint emcTDQPDDetDownRateAddr			= 0x578;
		internal const uint emcTDRMSAvgDwellTimeAddr		= 0x580;
		internal const uint emcTDRMSAvgScaleFactorAddr		= 0x584;
		internal const uint emcTDRMSAvgIndMeterK0CoeffAddr	= 0x588;
		internal const uint emcTDRMSAvgIndMeterK1CoeffAddr	= 0x58C;
		internal const uint emcTDRMSAvgIndMeterK2CoeffAddr	= 0x590;
		internal const uint emcTDSlidingAveragerBypassAddr	= 0x594;
		internal const uint emcTDRMSAvgDetUpRateAddr		= 0x598;
		internal const uint emcTDRMSAvgDetDownRateAddr		= 0x59C;
		internal const uint emcTDEMIAvgDwellTimeAddr		= 0x5A0;
		internal const uint emcTDEMIAvgScaleFactorAddr		= 0x5A4;
		internal const uint emcTDEMIAvgDetUpRateAddr		= 0x5A8;
		internal const uint emcTDEMIAvgDetDownRateAddr		= 0x5AC;
		internal const uint emcTDDet0SelAddr				= 0x5E0;
		internal const uint emcTDDet1SelAddr				= 0x5E4;
		internal const uint emcTDDet2SelAddr				= 0x5E8;
		internal const uint emcTDDet3SelAddr				= 0x5EC;
		internal const uint emcTDMarker0DelayControlAddr	= 0x600;
		internal const uint emcTDMarker1DelayControlAddr	= 0x604;
		internal const uint emcTDDetDelayControlAddr		= 0x608;
		internal const uint emcTDOutputFIFOCapModeAddr		= 0x60C;
		internal const uint emcTDMaxHoldBinSelAddr			= 0x610;
		internal const uint emcTDMaxHoldLatchAddr			= 0x614;
		internal const uint emcTDNumOfCaptureBlockAddr		= 0x620;
		internal const uint emcTDDet0CurrentBarAddr			= 0x6D0;
		internal const uint emcTDDet1CurrentBarAddr			= 0x6D4;
		internal const uint emcTDDet2CurrentBarAddr			= 0x6D8;
		internal const uint emcTDDet3CurrentBarAddr			= 0x6DC;
		internal const uint emcTDMaxHoldDataAvailAddr		= 0x6E0;
		internal const uint emcTDDet0MaxHoldAddr			= 0x6F0;
		internal const uint emcTDDet1MaxHoldAddr			= 0x6F4;
		internal const uint emcTDDet2MaxHoldAddr			= 0x6F8;
		internal const uint emcTDDet3MaxHoldAddr			= 0x6FC;
		internal const uint emcTDMarkerControlAddr			= 0x618;
		internal const uint emcTDAveragerDelayAddr			= 0x61C;

		/// <summary>
		/// Word at 0x500 with single bits at 0, 1, 2, 6 and 7.
		/// </summary>
		public class EMCTDSoftwareResetRegister : Register
		{

			private const Int32 ReceiverResetShift = 0;
			private const Int32 ReceiverResetMask = 1;
			private const Int32 FIFOResetShift = 1;
			private const Int32 FIFOResetMask = 1;
			private const Int32 ResetMaxHoldCircuitsShift = 2;
			private const Int32 ResetMaxHoldCircuitsMask = 1;
			private const Int32 EnableDetectorSettlingDelayShift = 6;
			private const Int32 EnableDetectorSettlingDelayMask = 1;
			private const Int32 AllowDetectorResetShift = 7;
			private const Int32 AllowDetectorResetMask = 1;

			public EMCTDSoftwareResetRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 ReceiverReset
			{
				get { return this.GetField(ReceiverResetShift, ReceiverResetMask); }
				set { this.SetField(value, ReceiverResetShift, ReceiverResetMask); }
			}
			public Int32 FIFOReset
			{
				get { return this.GetField(FIFOResetShift, FIFOResetMask); }
				set { this.SetField(value, FIFOResetShift, FIFOResetMask); }
			}
			public Int32 ResetMaxHoldCircuits
			{
				get { return this.GetField(ResetMaxHoldCircuitsShift, ResetMaxHoldCircuitsMask); }
				set { this.SetField(value, ResetMaxHoldCircuitsShift, ResetMaxHoldCircuitsMask); }
			}
			public Int32 EnableDetectorSettlingDelay
			{
				get { return this.GetField(EnableDetectorSettlingDelayShift, EnableDetectorSettlingDelayMask); }
				set { this.SetField(value, EnableDetectorSettlingDelayShift, EnableDetectorSettlingDelayMask); }
			}
			public Int32 AllowDetectorReset
			{
				get { return this.GetField(AllowDetectorResetShift, AllowDetectorResetMask); }
				set { this.SetField(value, AllowDetectorResetShift, AllowDetectorResetMask); }
			}
		}

		public class EMCTDProgramSTFFTEngineRegister : Register
		{
			private const Int32 ProgramSTFFTEngineShift = 0;
			private const Int32 ProgramSTFFTEngineMask = 1;

			public EMCTDProgramSTFFTEngineRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 ProgramSTFFTEngine
			{
				get { return this.GetField(ProgramSTFFTEngineShift, ProgramSTFFTEngineMask); }
				set { this.SetField(value, ProgramSTFFTEngineShift, ProgramSTFFTEngineMask); }
			}
		}

		/// <summary>
		/// Four-bit field, 0 to 15.
		/// </summary>
		public class EMCTDFFTBlockSizeRegister : Register
		{
			private const Int32 FFTBlockSizeShift = 0;
			private const Int32 FFTBlockSizeMask = 0xF;

			public EMCTDFFTBlockSizeRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 FFTBlockSize
			{
				get { return this.GetField( FFTBlockSizeShift, FFTBlockSizeMask); }
				set { this.SetField(value, FFTBlockSizeShift, FFTBlockSizeMask); }
			}
		}

		/// <summary>
		/// Three-bit field, 0 to 7.
		/// </summary>
		public class EMCTDWindowLengthRegister : Register
		{
			private const Int32 WindowLengthShift = 0;
			private const Int32 WindowLengthMask = 7;

			public EMCTDWindowLengthRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 WindowLength
			{
				get { return this.GetField(WindowLengthShift, WindowLengthMask); }
				set { this.SetField(value, WindowLengthShift, WindowLengthMask); }
			}
		}

		/// <summary>
		/// Ten-bit field, 0 to 1023.
		/// </summary>
		public class EMCTDOverlapFactorRegister : Register
		{
			private const Int32 OverlapFactorShift = 0;
			private const Int32 OverlapFactorMask = 0x3FF;

			public EMCTDOverlapFactorRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 OverlapFactor
			{
				get { return this.GetField(OverlapFactorShift, OverlapFactorMask); }
				set { this.SetField(value, OverlapFactorShift, OverlapFactorMask); }
			}
		}

		public class EMCTDFFTWindowAddressRegister : Register
		{
			private const Int32 FFTWindowAddressShift = 0;
			private const Int32 FFTWindowAddressMask = 0x3FF;

			public EMCTDFFTWindowAddressRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 FFTWindowAddress
			{
				get { return this.GetField(FFTWindowAddressShift, FFTWindowAddressMask); }
				set { this.SetField(value, FFTWindowAddressShift, FFTWindowAddressMask); }
			}
		}

		/// <summary>
		/// Eighteen-bit field (0x3FFFF), 0 to 262143.
		/// </summary>
		public class EMCTDFFTWindowDataRegister : Register
		{
			private const Int32 FFTWindowDataShift = 0;
			private const Int32 FFTWindowDataMask = 0x3FFFF;

			public EMCTDFFTWindowDataRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 FFTWindowData 
			{
				get { return this.GetField(FFTWindowDataShift, FFTWindowDataMask); }
				set { this.SetField(value, FFTWindowDataShift, FFTWindowDataMask); }
			}
		}

		public class EMCTDStandardDetectorDataFormatRegister : Register
		{
			private const Int32 StandardDetectorDataFormatShift = 0;
			private const Int32 StandardDetectorDataFormatMask = 1;

			public EMCTDStandardDetectorDataFormatRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 StandardDetectorDataFormat
			{
				get { return this.GetField(StandardDetectorDataFormatShift, StandardDetectorDataFormatMask); }
				set { this.SetField(value, StandardDetectorDataFormatShift, StandardDetectorDataFormatMask); }
			}
		}

		/// <summary>
		/// Seventeen-bit coefficient (0x1FFFF), 0 to 131071; the reverse coefficient uses the same
		/// width.
		/// </summary>
		public class EMCTDAveragingFilterForwardCoefficientRegister : Register
		{
			private const Int32 AveragingFilterForwardCoefficientShift = 0;
			private const Int32 AveragingFilterForwardCoefficientMask = 0x1FFFF;

			public EMCTDAveragingFilterForwardCoefficientRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 AveragingFilterForwardCoefficient
			{
				get
				{
					return this.GetField(AveragingFilterForwardCoefficientShift, AveragingFilterForwardCoefficientMask);
				}
				set 
				{
					this.SetField(value, AveragingFilterForwardCoefficientShift, AveragingFilterForwardCoefficientMask);
				} 
			}
		}

		public class EMCTDAveragingFilterReverseCoefficientRegister : Register
		{
			private const Int32 AveragingFilterReverseCoefficientShift = 0;
			private const Int32 AveragingFilterReverseCoefficientMask = 0x1FFFF;

			public EMCTDAveragingFilterReverseCoefficientRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 AveragingFilterReverseCoefficient
			{
				get
				{
					return this.GetField(AveragingFilterReverseCoefficientShift, AveragingFilterReverseCoefficientMask);
				}
				set 
				{
					this.SetField(value, AveragingFilterReverseCoefficientShift, AveragingFilterReverseCoefficientMask);
				} 
			}
		}

		public class EMCTDStandardDetectorDwellTimeRegister : Register
		{
			private const Int32 StandardDetectorDwellTimeShift = 0;
			private const Int32 StandardDetectorDwellTimeMask = 0xFFFF;

			public EMCTDStandardDetectorDwellTimeRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 StandardDetectorDwellTime
			{
				get{ return this.GetField(StandardDetectorDwellTimeShift, StandardDetectorDwellTimeMask); } 
				set{ this.SetField(value, StandardDetectorDwellTimeShift, StandardDetectorDwellTimeMask); } 
			}
		}

		public class EMCTDStandardDetectorUpsamplerRateRegister : Register
		{
			private const Int32 StandardDetectorUpsamplerRateShift = 0;
			private const Int32 StandardDetectorUpsamplerRateMask = 0xFFFF;

			public EMCTDStandardDetectorUpsamplerRateRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 StandardDetectorUpsamplerRate
			{
				get{ return this.GetField(StandardDetectorUpsamplerRateShift, StandardDetectorUpsamplerRateMask); } 
				set{ this.SetField(value, StandardDetectorUpsamplerRateShift, StandardDetectorUpsamplerRateMask); } 
			}
		}

		public class EMCTDStandardDetectorDownsamplerRateRegister : Register
		{
			private const Int32 StandardDetectorDownsamplerRateShift = 0;
			private const Int32 StandardDetectorDownsamplerRateMask = 0xFFFF;

			public EMCTDStandardDetectorDownsamplerRateRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 StandardDetectorDownsamplerRate
			{
				get{ return this.GetField(StandardDetectorDownsamplerRateShift, StandardDetectorDownsamplerRateMask); } 
				set{ this.SetField(value, StandardDetectorDownsamplerRateShift, StandardDetectorDownsamplerRateMask); } 
			}
		}

		public class EMCTDCISPRBandSelectRegister : Register
		{
			private const Int32 CISPRBandSelectShift = 0;
			private const Int32 CISPRBandSelectMask = 3;

			public EMCTDCISPRBandSelectRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 CISPRBandSelect
			{
				get{ return this.GetField(CISPRBandSelectShift, CISPRBandSelectMask); } 
				set{ this.SetField(value, CISPRBandSelectShift, CISPRBandSelectMask); } 
			}
		}

		/// <summary>
		/// Whole-word Single: the property calls the parameterless GetField and SetField overloads,
		/// which carry no shift or mask, unlike the int properties.
		/// </summary>
		public class EMCTDQPDK0InitialChargeCoefficientRegister : Register
		{
			private const Int32 QPDK0InitialChargeCoefficientShift = 0;
			private const Int32 QPDK0InitialChargeCoefficientMask = -1;

			public EMCTDQPDK0InitialChargeCoefficientRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Single QPDK0InitialChargeCoefficient
			{
				get{ return this.GetField(); } 
				set{ this.SetField(value); } 
			}
		}

		public class EMCTDQPDK0FinalChargeCoefficientRegister : Register
		{
			private const Int32 QPDK0FinalChargeCoefficientShift = 0;
			private const Int32 QPDK0FinalChargeCoefficientMask = -1;

			public EMCTDQPDK0FinalChargeCoefficientRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Single QPDK0FinalChargeCoefficient
			{
				get{ return this.GetField(); } 
				set{ this.SetField(value); } 
			}
		}

		public class EMCTDQPDK1InitialChargeCoefficientRegister : Register
		{
			private const Int32 QPDK1InitialChargeCoefficientShift = 0;
			private const Int32 QPDK1InitialChargeCoefficientMask = -1;

			public EMCTDQPDK1InitialChargeCoefficientRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Single QPDK1InitialChargeCoefficient
			{
				get{ return this.GetField(); } 
				set{ this.SetField(value); } 
			}
		}

		public class EMCTDQPDK1FinalChargeCoefficientRegister : Register
		{
			private const Int32 QPDK1FinalChargeCoefficientShift = 0;
			private const Int32 QPDK1FinalChargeCoefficientMask = -1;

			public EMCTDQPDK1FinalChargeCoefficientRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Single QPDK1FinalChargeCoefficient
			{
				get{ return this.GetField(); } 
				set{ this.SetField(value); } 
			}
		}

		public class EMCTDQPDK1DischargeCoefficientRegister : Register
		{
			private const Int32 QPDK1DischargeCoefficientShift = 0;
			private const Int32 QPDK1DischargeCoefficientMask = -1;

			public EMCTDQPDK1DischargeCoefficientRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Single QPDK1DischargeCoefficient
			{
				get{ return this.GetField(); } 
				set{ this.SetField(value); } 
			}
		}
		/// <summary>
		/// QPDDecisionPoint is also a whole-word Single.
		/// </summary>
		public class EMCTDQPDDecisionPointRegister : Register
		{
			private const Int32 QPDDecisionPointShift = 0;
			private const Int32 QPDDecisionPointMask = -1;

			public EMCTDQPDDecisionPointRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Single QPDDecisionPoint
			{
				get{ return this.GetField(); } 
				set{ this.SetField(value); } 
			}
		}

		/// <summary>
		/// Sixteen-bit dwell time, 0 to 65535.
		/// </summary>
		public class EMCTDQPDDetectorDwellTimeRegister : Register
		{
			private const Int32 QPDDetectorDwellTimeShift = 0;
			private const Int32 QPDDetectorDwellTimeMask = 0xFFFF;

			public EMCTDQPDDetectorDwellTimeRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 QPDDetectorDwellTime
			{
				get{ return this.GetField(QPDDetectorDwellTimeShift, QPDDetectorDwellTimeMask); } 
				set{ this.SetField(value, QPDDetectorDwellTimeShift, QPDDetectorDwellTimeMask); } 
			}
		}

		/// <summary>
		/// The three indicating-meter coefficients are whole-word Single values, like the QPD
		/// coefficients.
		/// </summary>
		public class EMCTDIndicatingMeterK0CoefficientRegister : Register
		{
			private const Int32 IndicatingMeterK0CoefficientShift = 0;
			private const Int32 IndicatingMeterK0CoefficientMask = -1;

			public EMCTDIndicatingMeterK0CoefficientRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Single IndicatingMeterK0Coefficient
			{
				get{ return this.GetField(); } 
				set{ this.SetField(value); } 
			}
		}

		public class EMCTDIndicatingMeterK1CoefficientRegister : Register
		{
			private const Int32 IndicatingMeterK1CoefficientShift = 0;
			private const Int32 IndicatingMeterK1CoefficientMask = -1;

			public EMCTDIndicatingMeterK1CoefficientRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Single IndicatingMeterK1Coefficient
			{
				get{ return this.GetField(); } 
				set{ this.SetField(value); } 
			}
		}

		public class EMCTDIndicatingMeterK2CoefficientRegister : Register
		{
			private const Int32 IndicatingMeterK2CoefficientShift = 0;
			private const Int32 IndicatingMeterK2CoefficientMask = -1;

			public EMCTDIndicatingMeterK2CoefficientRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Single IndicatingMeterK2Coefficient
			{
				get{ return this.GetField(); } 
				set{ this.SetField(value); } 
			}
		}


		public class EMCTDQPDDetectorUpsamplerRateRegister : Register
		{
			private const Int32 QPDDetectorUpsamplerRateShift = 0;
			private const Int32 QPDDetectorUpsamplerRateMask = 0xFFFF;

			public EMCTDQPDDetectorUpsamplerRateRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 QPDDetectorUpsamplerRate
			{
				get{ return this.GetField(QPDDetectorUpsamplerRateShift, QPDDetectorUpsamplerRateMask); } 
				set{ this.SetField(value, QPDDetectorUpsamplerRateShift, QPDDetectorUpsamplerRateMask); } 
			}
		}
		public class EMCTDQPDDetectorDownsamplerRateRegister : Register
		{
			private const Int32 QPDDetectorDownsamplerRateShift = 0;
			private const Int32 QPDDetectorDownsamplerRateMask = 0xFFFF;

			public EMCTDQPDDetectorDownsamplerRateRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 QPDDetectorDownsamplerRate
			{
				get{ return this.GetField(QPDDetectorDownsamplerRateShift, QPDDetectorDownsamplerRateMask); } 
				set{ this.SetField(value, QPDDetectorDownsamplerRateShift, QPDDetectorDownsamplerRateMask); } 
			}
		}

		/// <summary>
		/// Twenty-bit dwell time (0xFFFFF), 0 to 1048575.
		/// </summary>
		public class EMCTDRMSAvgDwellTimeRegister : Register
		{
			private const Int32 RMSAvgDwellTimeShift = 0;
			private const Int32 RMSAvgDwellTimeMask = 0xFFFFF;

			public EMCTDRMSAvgDwellTimeRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 RMSAvgDwellTime
			{
				get{ return this.GetField(RMSAvgDwellTimeShift, RMSAvgDwellTimeMask); } 
				set{ this.SetField(value, RMSAvgDwellTimeShift, RMSAvgDwellTimeMask); } 
			}
		}

		/// <summary>
		/// Whole-word Single, as are the three RMS meter coefficients after it.
		/// </summary>
		public class EMCTDRMSAvgScaleFactorRegister : Register
		{
			private const Int32 RMSAvgScaleFactorShift = 0;
			private const Int32 RMSAvgScaleFactorMask = -1;

			public EMCTDRMSAvgScaleFactorRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Single RMSAvgScaleFactor
			{
				get{ return this.GetField(); } 
				set{ this.SetField(value); } 
			}
		}

		public class EMCTDRMSAvgMeterK0CoefficientRegister : Register
		{
			private const Int32 RMSAvgMeterK0CoefficientShift = 0;
			private const Int32 RMSAvgMeterK0CoefficientMask = -1;

			public EMCTDRMSAvgMeterK0CoefficientRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Single RMSAvgMeterK0Coefficient
			{
				get{ return this.GetField(); } 
				set{ this.SetField(value); } 
			}
		}

		public class EMCTDRMSAvgMeterK1CoefficientRegister : Register
		{
			private const Int32 RMSAvgMeterK1CoefficientShift = 0;
			private const Int32 RMSAvgMeterK1CoefficientMask = -1;

			public EMCTDRMSAvgMeterK1CoefficientRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Single RMSAvgMeterK1Coefficient
			{
				get{ return this.GetField(); } 
				set{ this.SetField(value); } 
			}
		}

		public class EMCTDRMSAvgMeterK2CoefficientRegister : Register
		{
			private const Int32 RMSAvgMeterK2CoefficientShift = 0;
			private const Int32 RMSAvgMeterK2CoefficientMask = -1;

			public EMCTDRMSAvgMeterK2CoefficientRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Single RMSAvgMeterK2Coefficient
			{
				get{ return this.GetField(); } 
				set{ this.SetField(value); } 
			}
		}

		/// <summary>
		/// Single bit at 0 of the word at 0x594.
		/// </summary>
		public class EMCTDSlidingAveragerBypassRegister : Register
		{
			private const Int32 SlidingAveragerBypassShift = 0;
			private const Int32 SlidingAveragerBypassMask = 1;

			public EMCTDSlidingAveragerBypassRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 SlidingAveragerBypass
			{
				get{ return this.GetField(SlidingAveragerBypassShift, SlidingAveragerBypassMask); } 
				set{ this.SetField(value, SlidingAveragerBypassShift, SlidingAveragerBypassMask); } 
			}
		}

		public class EMCTDRMSAvgDetectorUpsamplerRateRegister : Register
		{
			private const Int32 RMSAvgDetectorUpsamplerRateShift = 0;
			private const Int32 RMSAvgDetectorUpsamplerRateMask = 0xFFFF;

			public EMCTDRMSAvgDetectorUpsamplerRateRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 RMSAvgDetectorUpsamplerRate
			{
				get{ return this.GetField(RMSAvgDetectorUpsamplerRateShift, RMSAvgDetectorUpsamplerRateMask); } 
				set{ this.SetField(value, RMSAvgDetectorUpsamplerRateShift, RMSAvgDetectorUpsamplerRateMask); } 
			}
		}
		public class EMCTDRMSAvgDetectorDownsamplerRateRegister : Register
		{
			private const Int32 RMSAvgDetectorDownsamplerRateShift = 0;
			private const Int32 RMSAvgDetectorDownsamplerRateMask = 0xFFFF;

			public EMCTDRMSAvgDetectorDownsamplerRateRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 RMSAvgDetectorDownsamplerRate
			{
				get{ return this.GetField(RMSAvgDetectorDownsamplerRateShift, RMSAvgDetectorDownsamplerRateMask); } 
				set{ this.SetField(value, RMSAvgDetectorDownsamplerRateShift, RMSAvgDetectorDownsamplerRateMask); } 
			}
		}

		/// <summary>
		/// Twenty-nine-bit dwell time (0x1FFFFFFF), up to 536870911.
		/// </summary>
		public class EMCTDEMIAvgDwellTimeRegister : Register
		{
			private const Int32 EMIAvgDwellTimeShift = 0;
			private const Int32 EMIAvgDwellTimeMask = 0x1FFFFFFF;

			public EMCTDEMIAvgDwellTimeRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 EMIAvgDwellTime
			{
				get{ return this.GetField(EMIAvgDwellTimeShift, EMIAvgDwellTimeMask); } 
				set{ this.SetField(value, EMIAvgDwellTimeShift, EMIAvgDwellTimeMask); } 
			}
		}

		public class EMCTDEMIAvgScaleFactorRegister : Register
		{
			private const Int32 EMIAvgScaleFactorShift = 0;
			private const Int32 EMIAvgScaleFactorMask = -1;

			public EMCTDEMIAvgScaleFactorRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Single EMIAvgScaleFactor
			{
				get{ return this.GetField(); } 
				set{ this.SetField(value); } 
			}
		}

		public class EMCTDEMIAvgDetectorUpsamplerRateRegister : Register
		{
			private const Int32 EMIAvgDetectorUpsamplerRateShift = 0;
			private const Int32 EMIAvgDetectorUpsamplerRateMask = 0xFFFF;

			public EMCTDEMIAvgDetectorUpsamplerRateRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 EMIAvgDetectorUpsamplerRate
			{
				get{ return this.GetField(EMIAvgDetectorUpsamplerRateShift, EMIAvgDetectorUpsamplerRateMask); } 
				set{ this.SetField(value, EMIAvgDetectorUpsamplerRateShift, EMIAvgDetectorUpsamplerRateMask); } 
			}
		}
		public class EMCTDEMIAvgDetectorDownsamplerRateRegister : Register
		{
			private const Int32 EMIAvgDetectorDownsamplerRateShift = 0;
			private const Int32 EMIAvgDetectorDownsamplerRateMask = 0xFFFF;

			public EMCTDEMIAvgDetectorDownsamplerRateRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 EMIAvgDetectorDownsamplerRate
			{
				get{ return this.GetField(EMIAvgDetectorDownsamplerRateShift, EMIAvgDetectorDownsamplerRateMask); } 
				set{ this.SetField(value, EMIAvgDetectorDownsamplerRateShift, EMIAvgDetectorDownsamplerRateMask); } 
			}
		}

		/// <summary>
		/// Each of the four detector-select registers holds a three-bit value, 0 to 7.
		/// </summary>
		public class EMCTDDetector0SelectRegister : Register
		{
			private const Int32 Detector0SelectShift = 0;
			private const Int32 Detector0SelectMask = 7;

			public EMCTDDetector0SelectRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 Detector0Select
			{
				get{ return this.GetField(Detector0SelectShift, Detector0SelectMask); } 
				set{ this.SetField(value, Detector0SelectShift, Detector0SelectMask); } 
			}
		}

		public class EMCTDDetector1SelectRegister : Register
		{
			private const Int32 Detector1SelectShift = 0;
			private const Int32 Detector1SelectMask = 7;

			public EMCTDDetector1SelectRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 Detector1Select
			{
				get{ return this.GetField(Detector1SelectShift, Detector1SelectMask); } 
				set{ this.SetField(value, Detector1SelectShift, Detector1SelectMask); } 
			}
		}

		public class EMCTDDetector2SelectRegister : Register
		{
			private const Int32 Detector2SelectShift = 0;
			private const Int32 Detector2SelectMask = 7;

			public EMCTDDetector2SelectRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 Detector2Select
			{
				get{ return this.GetField(Detector2SelectShift, Detector2SelectMask); } 
				set{ this.SetField(value, Detector2SelectShift, Detector2SelectMask); } 
			}
		}

		public class EMCTDDetector3SelectRegister : Register
		{
			private const Int32 Detector3SelectShift = 0;
			private const Int32 Detector3SelectMask = 7;

			public EMCTDDetector3SelectRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 Detector3Select
			{
				get{ return this.GetField(Detector3SelectShift, Detector3SelectMask); } 
				set{ this.SetField(value, Detector3SelectShift, Detector3SelectMask); } 
			}
		}
		/// <summary>
		/// Ten-bit marker delays, 0 to 1023, one register per marker.
		/// </summary>
		public class EMCTDMarker0DelayControlRegister : Register
		{
			private const Int32 Marker0DelayControlShift = 0;
			private const Int32 Marker0DelayControlMask = 0x3FF;

			public EMCTDMarker0DelayControlRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 Marker0DelayControl
			{
				get{ return this.GetField(Marker0DelayControlShift, Marker0DelayControlMask); } 
				set{ this.SetField(value, Marker0DelayControlShift, Marker0DelayControlMask); } 
			}
		}

		public class EMCTDMarker1DelayControlRegister : Register
		{
			private const Int32 Marker1DelayControlShift = 0;
			private const Int32 Marker1DelayControlMask = 0x3FF;

			public EMCTDMarker1DelayControlRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 Marker1DelayControl
			{
				get{ return this.GetField(Marker1DelayControlShift, Marker1DelayControlMask); } 
				set{ this.SetField(value, Marker1DelayControlShift, Marker1DelayControlMask); } 
			}
		}
		/// <summary>
		/// Single bits 0 and 1 for marker 0 and marker 1.
		/// </summary>
		public class EMCTDMarkerControlRegister : Register
		{
			private const Int32 Marker0PropagateControlShift = 0;
			private const Int32 Marker0PropagateControlMask = 1;

			private const Int32 Marker1PropagateControlShift = 1;
			private const Int32 Marker1PropagateControlMask = 1;

			public EMCTDMarkerControlRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 Marker0PropagateControl
			{
				get{ return this.GetField(Marker0PropagateControlShift, Marker0PropagateControlMask); } 
				set{ this.SetField(value, Marker0PropagateControlShift, Marker0PropagateControlMask); } 
			}

			public Int32 Marker1PropagateControl
			{
				get{ return this.GetField(Marker1PropagateControlShift, Marker1PropagateControlMask); } 
				set{ this.SetField(value, Marker1PropagateControlShift, Marker1PropagateControlMask); } 
			}
		}
		/// <summary>
		/// Twenty-four-bit delay, 0 to 16777215.
		/// </summary>
		public class EMCTDAveragerDelayRegister : Register
		{
			private const Int32 AveragerDelayShift = 0;
			private const Int32 AveragerDelayMask = 0xFFFFFF;

			public EMCTDAveragerDelayRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 AveragerDelay
			{
				get{ return this.GetField(AveragerDelayShift, AveragerDelayMask); } 
				set{ this.SetField(value, AveragerDelayShift, AveragerDelayMask); } 
			}
		}
		public class EMCTDDetectorDelayControlRegister : Register
		{
			private const Int32 DetectorDelayControlShift = 0;
			private const Int32 DetectorDelayControlMask = 0xFFFF;

			public EMCTDDetectorDelayControlRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}

			public Int32 DetectorDelayControl
			{
				get{ return this.GetField(DetectorDelayControlShift, DetectorDelayControlMask); } 
				set{ this.SetField(value, DetectorDelayControlShift, DetectorDelayControlMask); } 
			}
		}

		/// <summary>
		/// Bit 0 and bit 1 of the word at 0x60C.
		/// </summary>
		public class EMCTDOutputFIFOModeRegister: Register
		{
			private const Int32 OutputFIFOCaptureModeShift = 0;
			private const Int32 OutputFIFOCaptureModeMask = 1;
			private const Int32 OutputFIFOReadModeShift = 1;
			private const Int32 OutputFIFOReadModeMask = 1;

			public EMCTDOutputFIFOModeRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}
			
			public Int32 OutputFIFOCaptureMode
			{
				get { return this.GetField(OutputFIFOCaptureModeShift, OutputFIFOCaptureModeMask); } 
				set { this.SetField(value, OutputFIFOCaptureModeShift, OutputFIFOCaptureModeMask); } 
			}
			public Int32 OutputFIFOReadMode
			{
				get { return this.GetField(OutputFIFOReadModeShift, OutputFIFOReadModeMask); } 
				set { this.SetField(value, OutputFIFOReadModeShift, OutputFIFOReadModeMask); } 
			}
		}

		public class EMCTDMaxHoldBinSelectRegister: Register
		{
			private const Int32 MaxHoldBinSelectShift = 0;
			private const Int32 MaxHoldBinSelectMask = 0x3FF;

			public EMCTDMaxHoldBinSelectRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}
			
			public Int32 MaxHoldBinSelect
			{
				get{ return this.GetField(MaxHoldBinSelectShift, MaxHoldBinSelectMask); } 
				set{ this.SetField(value, MaxHoldBinSelectShift, MaxHoldBinSelectMask); } 
			}
		}

		/// <summary>
		/// Write-only properties with no getters, so these bits cannot be read back through this
		/// object.
		/// </summary>
		public class EMCTDMaxHoldLatchRegister: Register
		{
			private const Int32 MaxHoldLatchShift = 0;
			private const Int32 MaxHoldLatchMask = 1;
			private const Int32 CurrentBarLatchShift = 1;
			private const Int32 CurrentBarLatchMask = 1;

			public EMCTDMaxHoldLatchRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}
			
			public Int32 MaxHoldLatch
			{
				set{ this.SetField(value, MaxHoldLatchShift, MaxHoldLatchMask); } 
			}
			public Int32 CurrentBarLatch
			{
				set{ this.SetField(value, CurrentBarLatchShift, CurrentBarLatchMask); } 
			}
		}

		/// <summary>
		/// Read-only properties; their values come from the cached word after a Read.
		/// </summary>
		public class EMCTDMaxHoldDataAvailableRegister: Register
		{
			private const Int32 MaxHoldDataAvailableShift = 0;
			private const Int32 MaxHoldDataAvailableMask = 1;
			private const Int32 CurrentBarDataAvailableShift = 1;
			private const Int32 CurrentBarDataAvailableMask = 1;

			public EMCTDMaxHoldDataAvailableRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}
			
			public Int32 MaxHoldDataAvailable
			{
				get{ return this.GetField(MaxHoldDataAvailableShift, MaxHoldDataAvailableMask); } 
			}
			public Int32 CurrentBarDataAvailable
			{
				get{ return this.GetField(CurrentBarDataAvailableShift, CurrentBarDataAvailableMask); } 
			}
		}

		/// <summary>
		/// Whole-word read-only view with mask -1.
		/// </summary>
		public class EMCTDDetector0CurrentBarRegister: Register
		{
			private const Int32 Detector0CurrentBarShift = 0;
			private const Int32 Detector0CurrentBarMask = -1;

			public EMCTDDetector0CurrentBarRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}
			
			public Int32 Detector0CurrentBar
			{
				get{ return this.GetField(Detector0CurrentBarShift, Detector0CurrentBarMask); } 
			}
		}

		public class EMCTDDetector1CurrentBarRegister: Register
		{
			private const Int32 Detector1CurrentBarShift = 0;
			private const Int32 Detector1CurrentBarMask = -1;

			public EMCTDDetector1CurrentBarRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}
			
			public Int32 Detector1CurrentBar
			{
				get{ return this.GetField(Detector1CurrentBarShift, Detector1CurrentBarMask); } 
			}
		}

		public class EMCTDDetector2CurrentBarRegister: Register
		{
			private const Int32 Detector2CurrentBarShift = 0;
			private const Int32 Detector2CurrentBarMask = -1;

			public EMCTDDetector2CurrentBarRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}
			
			public Int32 Detector2CurrentBar
			{
				get{ return this.GetField(Detector2CurrentBarShift, Detector2CurrentBarMask); } 
			}
		}

		public class EMCTDDetector3CurrentBarRegister: Register
		{
			private const Int32 Detector3CurrentBarShift = 0;
			private const Int32 Detector3CurrentBarMask = -1;

			public EMCTDDetector3CurrentBarRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}
			
			public Int32 Detector3CurrentBar
			{
				get{ return this.GetField(Detector3CurrentBarShift, Detector3CurrentBarMask); } 
			}
		}

		public class EMCTDDetector0MaxHoldRegister: Register
		{
			private const Int32 Detector0MaxHoldShift = 0;
			private const Int32 Detector0MaxHoldMask = -1;

			public EMCTDDetector0MaxHoldRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}
			
			public Int32 Detector0MaxHold
			{
				get{ return this.GetField(Detector0MaxHoldShift, Detector0MaxHoldMask); } 
			}
		}

		public class EMCTDDetector1MaxHoldRegister: Register
		{
			private const Int32 Detector1MaxHoldShift = 0;
			private const Int32 Detector1MaxHoldMask = -1;

			public EMCTDDetector1MaxHoldRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}
			
			public Int32 Detector1MaxHold
			{
				get{ return this.GetField(Detector1MaxHoldShift, Detector1MaxHoldMask); } 
			}
		}

		public class EMCTDDetector2MaxHoldRegister: Register
		{
			private const Int32 Detector2MaxHoldShift = 0;
			private const Int32 Detector2MaxHoldMask = -1;

			public EMCTDDetector2MaxHoldRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}
			
			public Int32 Detector2MaxHold
			{
				get{ return this.GetField(Detector2MaxHoldShift, Detector2MaxHoldMask); } 
			}
		}

		public class EMCTDDetector3MaxHoldRegister: Register
		{
			private const Int32 Detector3MaxHoldShift = 0;
			private const Int32 Detector3MaxHoldMask = -1;

			public EMCTDDetector3MaxHoldRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}
			
			public Int32 Detector3MaxHold
			{
				get{ return this.GetField(Detector3MaxHoldShift, Detector3MaxHoldMask); } 
			}
		}

		/// <summary>
		/// Ten-bit block count, 0 to 1023.
		/// </summary>
		public class EMCTDNumOfCaptureBlockRegister: Register
		{
			private const Int32 NumOfCaptureBlockShift = 0;
			private const Int32 NumOfCaptureBlockMask = 0x3FF;

			public EMCTDNumOfCaptureBlockRegister(IPort ioPort, uint target) : base(ioPort, target)
			{
			}
			
			public Int32 NumOfBlock 
			{
				get{ return this.GetField(NumOfCaptureBlockShift, NumOfCaptureBlockMask); } 
				set{ this.SetField(value, NumOfCaptureBlockShift, NumOfCaptureBlockMask); } 
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// Applies every register through the port given at construction.
		/// </summary>
		public void Apply(bool force)
		{
			this.Apply(ioPort, force);
		}

		/// <summary>
		/// Writes the register objects in a fixed order through port, passing force on to each.
		/// Capabilities are computed first if still zero, and they gate the RTSA, multi-capture and
		/// segmented-capture groups. Command, the event registers, FreqDomain, FMTMaskData and the
		/// EMC registers are not written here.
		/// </summary>
		public void Apply(IPort port, bool force)
		{
			// m_capability is zero only before the first SetCapability; afterwards it holds at
			// least Initialized, so this check triggers once. SetCapability reads Version from the
			// device.
			if (m_capability == 0)
				SetCapability();

			// Control goes first, ahead of the data-path registers.
			Control.Apply(port, force);

			// TQT, blocking, FFT display and FFT trigger registers go out before the mux when RTSA
			// is present.
			if (HaveCapability(Capability.RTSA))
			{
				TQTMode.Apply(port, force);
				TQTQualifyValue1.Apply(port, force);
				TQTQualifyValue2.Apply(port, force);
				FFTBlocking.Apply(port, force);
				FFTDisplayMultiplier.Apply(port, force);
				FFTDisplayOffset.Apply(port, force);
				FFTNumFFTRequested.Apply(port, force);
				FFTTriggerSliceCount.Apply(port, force);
				FFTTriggerDelay.Apply(port, force);
			}

			Mux.Apply(port, force);
			MarkDelay.Apply(port, force);
			Adc.Apply(port, force);
			AdcTrigInterp.Apply(port, force);
			Meas0.Apply(port, force);
			Meas1.Apply(port, force);
			// Cap0/Cap1 and the multi-capture blocks share addresses, so exactly one of the two
			// groups is written.
			if (HaveCapability(Capability.MultiCapture))
			{
				MultiCap0Read.Apply(port, force);
				MultiCap0Write.Apply(port, force);
				MultiCap1Read.Apply(port, force);
				MultiCap1Write.Apply(port, force);
			}
			else
			{
				Cap0.Apply(port, force);
				Cap1.Apply(port, force);
			}
			FastCap.Apply(port, force);
			DspCtrl.Apply(port, force);
			Timer.Apply(port, force);
			AdcTrigStretch.Apply(port, force);
			Trigger.Apply(port, force);
			// Window address precedes window data, and FFTControl comes last in this group.
			if (HaveCapability(Capability.RTSA))
			{
				FFTWindowAddress.Apply(port, force);
				FFTWindowCompensation.Apply(port, force);
				FFTWindowLinearScaleFactor.Apply(port, force);
				FFTWindowData.Apply(port, force);
				FMTControl.Apply(port, force);
				PVTControl.Apply(port, force);
				FFTControl.Apply(port, force);
			}

			// The size, count, end-address and segment-size registers precede the control
			// register.
			if (HaveCapability(Capability.SegmentedCapture))
			{
				SegmentedCapturePreTrigger.Apply(port, force);
				SegmentedCapturePostTrigger.Apply(port, force);
				SegmentedCaptureCount.Apply(port, force);
				SegmentedCaptureEndAddress.Apply(port, force);
				SegmentedCaptureSegmentSize.Apply(port, force);
				SegmentedCaptureControl.Apply(port, force);
			}
		}

		/// <summary>
		/// Refreshes the caches from the device so getters reflect hardware state; register sets
		/// use Read(null) and single registers Read(). Capabilities are computed first if needed,
		/// and they choose between Cap0/Cap1 and the multi-capture blocks.
		/// </summary>
		public void UpdateFromHardware()
		{
			if (m_capability == 0)
				SetCapability();

			Command.Read();
			Control.Read();
			InterruptMask.Read();
			EventClear.Read();
			Resume.Read();
			Mux.Read(null);
			Adc.Read(null);
			AdcTrigInterp.Read();
			MarkDelay.Read(null);
			Meas0.Read(null);
			Meas1.Read(null);
			if (HaveCapability(Capability.MultiCapture))
			{
				MultiCap0Read.Read(null);
				MultiCap0Write.Read(null);
				MultiCap1Read.Read(null);
				MultiCap1Write.Read(null);
			}
			else
			{
				Cap0.Read(null);
				Cap1.Read(null);
			}
			FastCap.Read(null);
			DspCtrl.Read();
			Timer.Read();
			AdcTrigStretch.Read();
			Trigger.Read(null);
			// FreqDomain and User are read here although Apply does not write them.
			FreqDomain.Read(null);
			User.Read(null);
			// Status, Version and Event are read last; Status here is the same word ReadStatus
			// returns.
			Status.Read();
			Version.Read();
			Event.Read();
		}

		/// <summary>
		/// Runs the static power-up sequence for this instance's port and hardware type, then
		/// recomputes the capabilities from the version read afterwards.
		/// </summary>
		public void Initialize()
		{
			Initialize(ioPort, m_HardwareType);
			SetCapability();
		}

		/// <summary>
		/// Power-up sequence for one FPGA, run as one buffered batch under the port's mutex. It
		/// picks per-type values, writes fixed words to the command, clock and ADC addresses, and
		/// on hardware other than Wbdif and Dif40 searches for a memory delay. The finally block
		/// ends buffering and releases the mutex even if a step throws.
		/// </summary>
		public static void Initialize(IPort ioPort, HardwareType deviceType)
		{
			// Kept for hardware types the switch does not list, such as Bbiq; the three listed
			// types replace it.
			int clock_rate = 49766;
			// Delay used by the fallback SetMemoryDelay call; only Moonstone changes it.
			int initial_memory_delay = 0;
			ioPort.Mutex.WaitOne();
			ioPort.BeginBuffering();
			try
			{
				switch (deviceType)
				{
					case HardwareType.Dif40:
						clock_rate = 57766; // used to program CH1 DAC
						break;
					case HardwareType.Moonstone:
						initial_memory_delay = -30;
						clock_rate = 57766; // used to program CH1 DAC
						// Setup Dither 
						int period = 15;
						// The dither write goes to a utility address, not the RX block, and joins
						// the same buffered batch.
						uint Dither_addr = Port.BuildTarget(Port.UTILITY, 0, 0x028);
						ioPort.WriteRegister(Dither_addr, period);
						break;
					case HardwareType.Wbdif:
						clock_rate = 57766; // used to program CH1 DAC
						break;
				}

				// Addresses are built from Port.RX with Port.BuildTarget because this method is
				// static and has no instance target; this is the same word CommandRegister models.
				uint command_addr = Port.BuildTarget(Port.RX, 0, RxFpga.commandAddr);
				ioPort.WriteRegister(command_addr, 0x06000000);
				uint clockSettings = Port.BuildTarget(Port.RX, 0, 0x8104);
				// clock_rate chosen by the switch is written to this RX offset.
				ioPort.WriteRegister(clockSettings, clock_rate);
				// Used as a queued delay: hardware other than Dif40 writes a count here, while
				// Dif40 instead leaves buffering to sleep on the host.
				uint wait_addr = Port.BuildTarget(7, 0, 0x10);
				ioPort.WriteRegister(wait_addr, 1);
				ioPort.WriteRegister(command_addr, 0x02000000);
				ioPort.WriteRegister(command_addr, 0x08800000);
				if (deviceType != HardwareType.Dif40)
				{
					ioPort.WriteRegister(wait_addr, 20);
				}
				else
				{
					// Ends the batch so the words so far are sent before the 200 ms host sleep,
					// then opens a new batch for the rest.
					ioPort.EndBuffering();
					System.Threading.Thread.Sleep(200);
					ioPort.BeginBuffering();
				}


				ioPort.WriteRegister(command_addr, 0x20000000);
				// Only hardware types other than Wbdif and Dif40 run the memory-delay search.
				if (deviceType != HardwareType.Wbdif &&
					deviceType != HardwareType.Dif40)
				{
					int initialPhase;
					int lowerEdge;
					int upperEdge;
					// Passing null makes FindMemoryClockEye build its own RxFpga. On failure the
					// delay moves from 0 to initial_memory_delay, and a target of 0 takes
					// SetMemoryDelay's reset path.
					if (!FindMemoryClockEye(ioPort, null, out initialPhase, out lowerEdge, out upperEdge))
						SetMemoryDelay(ioPort, 0, initial_memory_delay);
				}

				ioPort.WriteRegister(command_addr, 0x0000000a);

				// The ADC word at adcAddr gets two writes with ioPort.Wait(1) between them.
				uint FPGA_adc_addr = Port.BuildTarget(Port.RX, 0, RxFpga.adcAddr);
				ioPort.WriteRegister(FPGA_adc_addr, 0x00001000); // setup
				ioPort.Wait(1);
				ioPort.WriteRegister(FPGA_adc_addr, 0x00000000);// run

				// All ones go to the event-clear offset, after the ADC writes and still inside the
				// batch.
				ioPort.WriteRegister(Port.BuildTarget(Port.RX, 0, RxFpga.eventClearAddr), -1);
			}

			finally
			{
				ioPort.EndBuffering();
				ioPort.Mutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Writes a one-bit selector to the DMA command word at target plus dmaCmdAddr. The bit is
		/// 1 &lt;&lt; (stream + 3), and &amp; 0x70 keeps only bits 4 to 6, so only streams 1 to 3
		/// land inside it. Stream 2 gives 0x20, the value MemoryTest writes to the same offset.
		/// </summary>
		public void FlushStreamFifo(int stream)
		{
			int sel = ((1 << stream) << 3) & 0x70;

			ioPort.WriteRegister(target + dmaCmdAddr, sel);
		}

		/// <summary>
		/// Flag bits, one per feature, combined in m_capability; Initialized marks that
		/// SetCapability has run.
		/// </summary>
		public enum Capability
		{
			Initialized					= 0x00000001,
			NewTriggerDefs				= 0x00000002,
			MultiCapture				= 0x00000004,
			OldFastCapCtrl				= 0x00000008,
			RTSA						= 0x00000010,
			RTSAAutoBufferSwap			= 0x00000020,
			EMC							= 0x00000040,
			APD							= 0x00000080,
			MeasSampleSelect			= 0x00000100,
			RTSACompressedOverflowHistogram			= 0x00000200,
			RTSAWaitForCapTransferDone	= 0x00000400,
			NoSecondFeldsparChannel		= 0x00000800,
			FastTriggerTime				= 0x00001000,
			NoTDSEngine					= 0x00002000,
			LargeFIRFilter				= 0x00004000,
			SegmentedCapture			= 0x00008000,
			MemoryCalMonitor			= 0x00010000
		}


		#region Capability
		/// <summary>
		/// Rebuilds m_capability from scratch: reads Version, starts with Initialized and adds
		/// flags by hardware type and version thresholds, reading RTSAVersion for Dif40 and Wbdif.
		/// It then adjusts FastCap, and those changes stay in place if capabilities are recomputed
		/// later.
		/// </summary>
		public void SetCapability()
		{
			// A device read, so this needs a working port.
			int version = Version.Read();

			m_capability = Capability.Initialized;
			int rtsaVersion;
			switch(m_HardwareType)
			{
				case HardwareType.Bbiq:
					m_capability |= Capability.OldFastCapCtrl;
					break;
                case HardwareType.Dif40:
					// Dif40 thresholds are cumulative: version 0x220 yields NewTriggerDefs,
					// MultiCapture and MeasSampleSelect, and 0x1001 adds LargeFIRFilter and
					// NoTDSEngine.
					if (version >= 0x54)
						m_capability |= Capability.NewTriggerDefs;	// 0x54
					if (version >= 0x103)
						m_capability |= Capability.MultiCapture;	// 0x103
					if (version >= 0x220)
						m_capability |= Capability.MeasSampleSelect;	// 0x220
					if (version >= 0x1001)
					{
						m_capability |= Capability.LargeFIRFilter;	// 0x1001
						m_capability |= Capability.NoTDSEngine;		// 0x1001
					}

					rtsaVersion = RTSAVersion.Read();
					// A nonzero RTSA version enables RTSA; versions above 0x46 also add
					// RTSAAutoBufferSwap.
					if (rtsaVersion != 0)
					{
						m_capability |= Capability.RTSA;
						if (rtsaVersion > 0x46)
							m_capability |= Capability.RTSAAutoBufferSwap;	// 0x47 added auto-swap
					}

					// EMC is added for every Dif40, whatever its version.
					m_capability |= Capability.EMC;
					break;
				case HardwareType.Wbdif:
					if (version >= 0x0F)
						m_capability |= Capability.NewTriggerDefs;	// 0x0F
					if (version >= 0x81)
						m_capability |= Capability.NoSecondFeldsparChannel;	// 0x81
					if (version >= 0x97)
						m_capability |= Capability.FastTriggerTime;	// 0x97
					if (version >= 0x99 && version != 0x9E)
						m_capability |= Capability.SegmentedCapture;	// 0x99
					if (version >= 0xA0)
						m_capability |= Capability.MemoryCalMonitor;	// 0xA0

					rtsaVersion = RTSAVersion.Read();
					// RTSA version 0xAA gets RTSA, RTSAAutoBufferSwap,
					// RTSACompressedOverflowHistogram (above 0xA8) and RTSAWaitForCapTransferDone
					// (above 0xA9).
					if (rtsaVersion != 0)
					{
						m_capability |= Capability.RTSA;
						if (rtsaVersion > 0x46)
							m_capability |= Capability.RTSAAutoBufferSwap;	// 0x47 added auto-swap
						if (rtsaVersion > 0xA8)
							m_capability |= Capability.RTSACompressedOverflowHistogram;	// 0xA9
						if (rtsaVersion > 0xA9)
							m_capability |= Capability.RTSAWaitForCapTransferDone;	// 0xAA
					}
					break;
				// Other types, Moonstone among them, get only NewTriggerDefs, without reading
				// RTSAVersion.
				default:
					m_capability |= Capability.NewTriggerDefs;	// 0x0F
					break;
			}

			// Moves FastCap's DblBuf to bit 3; only Bbiq hardware reaches this.
			if (HaveCapability(Capability.OldFastCapCtrl))
				FastCap.UseOldFormat();

			// Relocates FastCap from fastcapAddr to newFastCapAddr when the multi-capture blocks
			// are present.
			if (HaveCapability(Capability.MultiCapture))
				FastCap.Target = target + newFastCapAddr;
		}


		#endregion

		/// <summary>
		/// True if any bit of the argument is set in m_capability, so a combined argument needs
		/// only one match, and 0 gives false.
		/// </summary>
		public bool HaveCapability(Capability capability)
		{
			return ((m_capability & capability) != 0);
		}

		/// <summary>
		/// Writes a 512-word table from threshold, at 0x7000 for an even lowerOrUpper and 0x7800
		/// for an odd one. Only the low bit is used, so 2 behaves like 0.
		/// </summary>
		public void SetFreqDomainThreshold(int[] threshold, int lowerOrUpper)
		{
			uint offset = (uint) ( freqDomainThresholdAddr + ((lowerOrUpper & 1) * 0x800));
			ioPort.Write(target + offset, 512, threshold); // write window taps
		}

		/// <summary>
		/// Writes segments.Count words from the segment's array, starting at segments.Offset, to
		/// the channel's table plus offset through the given port. Channel 0 uses 0x4000 and any
		/// other channel 0x5000.
		/// </summary>
		public void SetSampleSelect(IPort port, int channel, ArraySegment<int> segments, int offset)
		{
			uint sgmntBaseAddr = (uint)((channel == 0) ? 0x4000 : 0x5000);
			sgmntBaseAddr += (uint)offset;
			int[] segArray = segments.Array;
			port.Write(target + sgmntBaseAddr, segments.Count, segArray, segments.Offset);
		}

		/// <summary>
		/// Moves the memory delay from currentDelay to newDelay. A target of 0 takes a reset path
		/// that ignores currentDelay. Other targets step with one write per unit of difference, so
		/// going from 8 to 3 sends five writes of the diff &lt; 0 word.
		/// </summary>
		public static void SetMemoryDelay(IPort pPort, int currentDelay, int newDelay)
		{
			// Equal nonzero values need no change, while 0 to 0 still runs the reset path.
			if (newDelay != 0 && newDelay == currentDelay)
				return;

			uint command_addr = Port.BuildTarget(Port.RX, 0, RxFpga.commandAddr);
			pPort.Mutex.WaitOne();
			pPort.BeginBuffering();
			try
			{
				int cmd;

				if (newDelay == 0)
				{
					// Reset path: one command word followed by a queued wait of 20, as in
					// Initialize.
					pPort.WriteRegister(command_addr, 0x00800000);
					uint wait_addr = Port.BuildTarget(7, 0, 0x10);
					pPort.WriteRegister(wait_addr, 20);
				}
				else
				{
					int diff = newDelay - currentDelay;
					// The word depends only on the sign of diff; its magnitude sets the number of
					// writes.
					cmd = (diff < 0) ? 0x01000000 : unchecked((int)0x81000000);
					for (int idx = 0; idx < Math.Abs(diff); ++idx)
						pPort.WriteRegister(command_addr, cmd);
				}

				// Both paths finish with the same closing command word, which Initialize also
				// writes after its delay setup.
				pPort.WriteRegister(command_addr, 0x0000000a);
			}
			finally
			{
				pPort.EndBuffering();
				pPort.Mutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Searches delays -255 to 255 for the window without memory errors and sets the delay to
		/// its centre. It finds any clean delay, then narrows on the upper and lower edges of the
		/// clean region by halving steps, caching test results per delay. It returns false if a
		/// stage ends at the ±255 limit, leaving the delay at 0.
		/// </summary>
		public static bool FindMemoryClockEye(IPort port, RxFpga rx,
											  out int phase, out int lower, out int upper)
		{
			// Create an FPGA controller if none was specified
			if (rx == null)
				rx = new RxFpga(port, Port.BuildTarget(Port.RX, 0, 0), HardwareType.Bbiq);

			// Routes Cap0 for the loopback test before any delay is tried.
			MemoryTestSetup(port, rx);

			phase = 0;
			// The start values lower 255 and upper -255 remain in the out parameters if the stage
			// that sets them does not run.
			lower = 255;
			upper = -255;
			bool success;
			int errors;

			// One slot per delay, indexed by delay + 256, so delays -255 to 255 use slots 1 to
			// 511.
			int[] errCache = new int[512];


			for (int i = 0; i < 512; ++i)
			{
				// -1 marks an untested delay; MemoryTest cannot return it, since its count starts
				// at 0 and only grows.
				errCache[i] = -1;
			}



			// Find a delay without memory errors
			int oldDelay = 0;
			// oldDelay tracks the delay last set on the device and is passed as the current value
			// to every SetMemoryDelay call. The first call targets 0, whose reset path ignores the
			// current value, so the unknown starting delay does not matter.
			int newDelay = 0;
			int stepSize = 16;
			int dir = -1;


			// Probes 0, -16, -32 and so on down to -240, then -255 from the clamp, then jumps to
			// +16 and climbs through 240 to 255, stopping at the first clean delay or at 255.
			while (true)
			{
				// The first call goes from 0 to 0 and so takes the reset path.
				SetMemoryDelay(port, oldDelay, newDelay);
				oldDelay = newDelay;

				errors = MemoryTest(port, rx, 240);
				errCache[oldDelay + 256] = errors;

				// 255 stops the search whether or not it is clean.
				if (errors == 0 || oldDelay == 255)
					break;

				if (oldDelay == -255)
				{
					newDelay = stepSize;
					dir = 1;
				}
				else
				{
					newDelay = oldDelay + dir * stepSize;
					newDelay = Math.Min(255, Math.Max(-255, newDelay));
				}

			}


			int validErrorDelay = oldDelay;
			// A clean delay found only at ±255 counts as failure.
			success = !(Math.Abs(validErrorDelay) == 255);

			// Find upper edge
			if (success)
			{
				// The upper-edge search starts from the first clean delay and moves up by 32.
				newDelay = oldDelay;
				stepSize = 32;		// Increased stepsize used due BBIQ delay chain instability.  
				dir = 1;

				// Stops when the step reaches 0 or at the end of travel: 255 when going up, -255
				// when going down.
				while (stepSize > 0 && dir * newDelay != 255)
				{

					newDelay = newDelay + dir * stepSize;
					newDelay = Math.Min(255, Math.Max(-255, newDelay));
					// Cached results avoid retesting and leave the device delay where it was.
					errors = errCache[newDelay + 256];
					if (errors == -1)
					{
						SetMemoryDelay(port, oldDelay, newDelay);
						oldDelay = newDelay;

						errors = MemoryTest(port, rx, 240);
						errCache[oldDelay + 256] = errors;
					}

					// An error while climbing turns the search down with half the step, at least
					// 1, so the boundary is crossed again at finer steps.
					if (errors > 0)
					{
						if (dir > 0)
						{
							dir = -1;
							stepSize = stepSize / 2;
							if (stepSize == 0)
								stepSize = 1;
						}

					}
					else
					{
						// A clean result while descending turns the search up with half the step;
						// a half step of 0 ends the search here, on a clean delay.
						if (dir < 0)
						{
							dir = 1;
							stepSize = stepSize / 2;
							if (stepSize == 0)
								break;
						}

					}
				}
				// Example: clean at 0 and errors from 50 upward. The search visits 32, 64, 48, 56,
				// 52, 48 (cached), 50 and 49, ending with upper 49.
				upper = newDelay;
				success = !(Math.Abs(upper) == 255);
			}

			// Find lower edge
			if (success)
			{
				// The lower-edge search mirrors the upper one, starting again from the first clean
				// delay and moving down by 32.
				newDelay = validErrorDelay;
				stepSize = 32;		// Increased stepsize used due BBIQ delay chain instability.
				dir = -1;

				while (stepSize > 0 && dir * newDelay != 255)
				{

					newDelay = newDelay + dir * stepSize;
					newDelay = Math.Min(255, Math.Max(-255, newDelay));
					errors = errCache[newDelay + 256];
					if (errors == -1)
					{
						SetMemoryDelay(port, oldDelay, newDelay);
						oldDelay = newDelay;

						errors = MemoryTest(port, rx, 240);
						errCache[oldDelay + 256] = errors;
					}

					if (errors > 0)
					{
						// An error while descending turns the search up with half the step, at
						// least 1.
						if (dir < 0)
						{
							dir = 1;
							stepSize = stepSize / 2;
							if (stepSize == 0)
								stepSize = 1;
						}

					}
					else
					{
						// A clean result while climbing turns it down; a half step of 0 ends the
						// search on a clean delay.
						if (dir > 0)
						{
							dir = -1;
							stepSize = stepSize / 2;
							if (stepSize == 0)
								break;
						}

					}
				}
				// Example: errors at -40 and below. The search visits -32, -64, -48, -32 (cached),
				// -40, -36, -38, -40 (cached) and -39, ending with lower -39.
				lower = newDelay;
				success = !(Math.Abs(lower) == 255);
			}

			// Integer division truncates toward zero: lower -39 and upper 49 give phase 5.
			phase = (success) ? ((lower + upper) / 2) : 0;
			// Moves from the last tested delay to phase; on failure phase is 0, which takes the
			// reset path.
			SetMemoryDelay(port, oldDelay, phase);

			return success;
		}

		/// <summary>
		/// Prepares rx for MemoryTest: the mux enables only the paths from Cap0 to Proc1 and from
		/// Proc to Cap0, with flow and pause cleared, and Cap0's Mem fields are zeroed. Both are
		/// force-applied, so they are written even if the caches already matched.
		/// </summary>
		public static void MemoryTestSetup(IPort port, RxFpga rx)
		{
			// set-up the memory test.
			// Set-up both FPGA muxes for fastcap, disconnecting their inputs.
			rx.Mux.Enable = MuxConnections.FromCap0_ToProc1 |
							MuxConnections.FromProc_ToCap0;
			rx.Mux.Flow = MuxConnections.None;
			rx.Mux.Pause = MuxConnections.None;
			rx.Mux.Apply(true);
			rx.Cap0.Mask = 0;
			rx.Cap0.BaseA = 0;
			rx.Cap0.BaseB = 0;
			rx.Cap0.Apply(true);
		}

		/// <summary>
		/// Sends 2 × len random words out through the RX FIFO, captures them in Cap0 and reads them
		/// back, returning how many words differ, from 0 to 2 × len. FindMemoryClockEye calls it
		/// with 240, testing 480 words.
		/// </summary>
		public static int MemoryTest(IPort port, RxFpga rx, int len)
		{
			int errors = 0;
			int[] outVals = new int[len * 2];
			int[] inVals = new int[len * 2];
			// Random.Next's upper bound is exclusive, so Int32.MaxValue itself never appears in
			// the pattern; a new generator is made per call.
			Random rng = new Random();
			for (int i = 0; i < len * 2; ++i)
			{
				// Generate a pattern of random data
				outVals[i] = rng.Next(Int32.MinValue, Int32.MaxValue);
			}

			port.BeginBuffering();

			// Configure the data capture
			rx.Cap0.Len = len - 1;
			// Forced so the length is sent in this batch even if Len did not change.
			rx.Cap0.Apply(true);

			// Stop current data capture
			rx.Command.Write((int)RxFpga.CommandRegister.Bits.Cap0_Flush);

			// Flush and setup RX DMA
			port.WriteRegister(Port.BuildTarget(Port.RX, 0, dmaCmdAddr), 0x20);


			// Buffering ends before each FIFO transfer, so the queued register writes go out
			// before the data moves.
			port.EndBuffering();
			// Stream data to memory
			port.WriteFifo(Port.BuildTarget(Port.RX, 1, 0), len * 2, outVals, 0, 500, null);

			// Begin data capture
			port.BeginBuffering();
			// A one-unit port wait precedes the capture command in the second batch.
			port.Wait(1);
			rx.Command.Write((int)RxFpga.CommandRegister.Bits.Cap0_Done);

			port.EndBuffering();
			// Stream stored data from memory
			port.ReadFifo(Port.BuildTarget(Port.RX, 2, 0), len * 2, inVals, 0, 500, null);

			// Compare returned data with original
			for (int i = 0; i < len * 2; ++i)
			{
				// Counted per word, not per bit.
				if (outVals[i] != inVals[i])
					++errors;
			}

			// return the error count to the calling algorithm
			return errors;
		}

		#region User

		/// <summary>
		/// Four-word set at 0x3F0, read by UpdateFromHardware only.
		/// </summary>
		public RegisterSet User;
		/// <summary>
		/// Read by SetCapability; its value drives the capability thresholds.
		/// </summary>
		public Register Version;
		/// <summary>
		/// Event-bit layout at 0x414, read in UpdateFromHardware.
		/// </summary>
		public EventRegister Event;
		/// <summary>
		/// Plain per-measurement words at 0x418 and 0x41C; the bulk methods do not touch them.
		/// </summary>
		public Register Meas0SampCnt;
		public Register Meas1SampCnt;

		#endregion

		/// <summary>
		/// Port shared by every register object and used for the direct writes in FlushStreamFifo,
		/// SetFreqDomainThreshold and ReadStatus.
		/// </summary>
		private IPort ioPort;
		/// <summary>
		/// Base address; each register object is built at target plus an offset from the table.
		/// </summary>
		private UInt32 target;
		/// <summary>
		/// Chooses the mux2 address in the constructor and the capability rules in SetCapability.
		/// </summary>
		private HardwareType m_HardwareType;
		/// <summary>
		/// Zero until SetCapability first runs; Apply and UpdateFromHardware call it on that
		/// condition.
		/// </summary>
		private Capability m_capability;

		/// <summary>
		/// Builds every register object at its offset from target without any device access;
		/// capabilities stay unset until first needed.
		/// </summary>
		public RxFpga(IPort ioPort, UInt32 target, HardwareType hwType)
		{
			this.ioPort = ioPort;
			this.target = target;
			this.m_HardwareType = hwType;

			Command = new CommandRegister(ioPort, target);
			Control = new ControlRegister(ioPort, target + controlAddr);
			// Wbdif places the second mux block at 0x1E8, other hardware at 0x198.
			if(hwType == HardwareType.Wbdif)
			{
				Mux = new MuxRegisters(ioPort, target + muxAddr, target + wbdifMux2Addr);
			}
			else
			{
				Mux = new MuxRegisters(ioPort, target + muxAddr, target + mux2Addr);
			}

			InterruptMask = new EventRegister(ioPort, target + interruptMaskAddr);
			EventClear = new EventRegister(ioPort, target + eventClearAddr);
			Resume = new EventRegister(ioPort, target + resumeAddr);
			MarkDelay = new MarkDelayRegisters(ioPort, target + markDelayAddr);
			Adc = new AdcRegisters(ioPort, target + adcAddr);
			AdcTrigInterp = new AdcTrigInterpRegister(ioPort, target + adcTrigInterpAddr);
			Meas0 = new MeasRegisters(ioPort, target + meas0Addr);
			Meas1 = new MeasRegisters(ioPort, target + meas1Addr);
			// Cap0/Cap1 and the multi-capture blocks are all created here, though Apply and
			// UpdateFromHardware use only one group, chosen by capability.
			Cap0 = new CapRegisters(ioPort, target + cap0Addr);
			Cap1 = new CapRegisters(ioPort, target + cap1Addr);
			MultiCap0Read = new MultiCapReadRegisters(ioPort, target + multiCap0ReadAddr);
			MultiCap0Write = new MultiCapWriteRegisters(ioPort, target + multiCap0WriteAddr);
			MultiCap1Read = new MultiCapReadRegisters(ioPort, target + multiCap1ReadAddr);
			MultiCap1Write = new MultiCapWriteRegisters(ioPort, target + multiCap1WriteAddr);
			// Created at fastcapAddr; SetCapability may move it.
			FastCap = new FastCapRegisters(ioPort, target + fastcapAddr);
			DspCtrl = new DspCtrlRegister(ioPort, target + dspCtrlAddr);
			TagPush = new TagPushRegister(ioPort, target + tagPushAddr);
			Timer = new Register(ioPort, target + timerAddr);
			AdcTrigStretch = new AdcTrigStretchRegister(ioPort, target + adcTrigStretchAddr);
			Trigger = new TriggerRegisterSet(ioPort, target + triggerAddr);
			FreqDomain = new FreqDomainRegisterSet(ioPort, target + freqDomainAddr);
			User = new RegisterSet(ioPort, target + userAddr, 4);
			Status = new StatusRegister(ioPort, target + statusAddr);
			MagTrigDelay = new MagTrigDelayRegister(ioPort, target + magTrigDelayAddr);
			AdcTrigAlign = new AdcTrigAlignRegister(ioPort, target + adcTrigAlignAddr);
			Version = new Register(ioPort, target + versionAddr);
			Event = new EventRegister(ioPort, target + eventAddr);
			Meas0SampCnt = new Register(ioPort, target + meas0SampCntAddr);
			Meas1SampCnt = new Register(ioPort, target + meas1SampCntAddr);
			TrigTime = new TrigTimeRegisterSet(ioPort, target + trigTimeAddr);
			RTSAVersion = new Register(ioPort, target + rtsaVersionAddr);
			NumberOfFFTs = new RegisterSet(ioPort, target + fftNumberAddr, 2);
			FFTControl = new FFTControlRegister(ioPort, target + fftControlAddr);
			FFTDisplayMultiplier = new Register(ioPort, target + fftDisplayMultiplierAddr);
			FFTDisplayOffset = new Register(ioPort, target + fftDisplayOffsetAddr);
			FFTNumFFTRequested = new Register(ioPort, target + fftNumFFTRequestedAddr);
			FFTWindowAddress = new Register(ioPort, target + fftWindowAddressAddr);
			FFTWindowData = new FFTWindowDataRegister(ioPort, target + fftWindowDataAddr);
			FFTWindowCompensation = new FFTWindowCompensationRegister(ioPort, target + fftWindowCompensationAddr);
			FMTControl = new FMTControlRegister(ioPort, target + fmtControlAddr);
			FMTMaskData = new FMTMaskDataRegister(ioPort, target + fmtMaskDataAddr);
			FFTWindowLinearScaleFactor = new Register(ioPort, target + fftWindowLinearScaleFactorAddr);
			FFTBufferSwapCounter = new FFTBufferSwapCountRegister(ioPort, target + fftBufferSwapCounterAddr);
			PvTBufferSwapCounter = new PvTBufferSwapCountRegister(ioPort, target + pvtBufferSwapCounterAddr);
			PVTControl = new PVTControlRegister(ioPort, target + pvtControlAddr);
			FFTTriggerSliceCount = new FFTTriggerSliceCountRegister(ioPort, target + fftTriggerSliceCountAddr);
			FFTTriggerDelay = new FFTTriggerDelayRegister(ioPort, target + fftTriggerDelayAddr);
			FFTBlocking = new FFTBlockingRegister(ioPort, target + fftBlockingAddr);
			TQTMode = new Register(ioPort, target + tqtModeAddr);
			TQTQualifyValue1 = new Register(ioPort, target + tqtQualifyValue1Addr);
			TQTQualifyValue2 = new Register(ioPort, target + tqtQualifyValue2Addr);
			CrossTriggerAlignmentControl = new CrossTriggerAlignmentControlRegister(ioPort, target + crossTriggerAlignmentControlAddr);
			PrbsControl = new PRBSControlRegister(ioPort, target + prbsControlAddr);
			PrbsStatus = new Register(ioPort, target + prbsStatusAddr);
			CrossTriggerAlignmentStatus = new CrossTriggerAlignmentStatusRegister(ioPort, target + crossTriggerAlignmentStatusAddr);
			SegmentedCaptureControl = new SegmentedCaptureControlRegister(ioPort, target + segmentedCaptureControlAddr);
			SegmentedCapturePreTrigger = new SegmentedCaptureSizeRegister(ioPort, target + segmentedCapturePreTrigSizeAddr);
			SegmentedCapturePostTrigger = new SegmentedCaptureSizeRegister(ioPort, target + segmentedCapturePostTrigSizeAddr);
			SegmentedCaptureCount = new SegmentedCaptureSizeRegister(ioPort, target + segmentedCaptureCountAddr);
			SegmentedCaptureEndAddress = new SegmentedCaptureEndAddressRegister(ioPort, target + segmentedCaptureEndAddressAddr);
			SegmentedCaptureSegmentSize = new SegmentedCaptureSegmentSizeRegister(ioPort, target + segmentedCaptureSegmentSizeAddr);
			EMCTDSoftwareReset = new EMCTDSoftwareResetRegister(ioPort, target + emcTDSoftResetAddr);
			EMCTDProgramSTFFTEngine = new EMCTDProgramSTFFTEngineRegister(ioPort, target + emcTDProgSTFFTEngAddr);
			EMCTDFFTBlockSize = new EMCTDFFTBlockSizeRegister(ioPort, target + emcTDFFTBlockSizeAddr);
			EMCTDWindowLength = new EMCTDWindowLengthRegister(ioPort, target + emcTDWindowLengthAddr);
			EMCTDOverlapFactor = new EMCTDOverlapFactorRegister(ioPort, target + emcTDOverlapFactorAddr);
			EMCTDFFTWindowAddress = new EMCTDFFTWindowAddressRegister(ioPort, target + emcTDFFTWindowAddressAddr);
			EMCTDFFTWindowData = new EMCTDFFTWindowDataRegister(ioPort, target + emcTDFFTWindowDataAddr);
			EMCTDStandardDetectorDataFormat = new EMCTDStandardDetectorDataFormatRegister(ioPort, target + emcTDSTDDetDataFormAddr);
			EMCTDAveragingFilterForwardCoefficient = new EMCTDAveragingFilterForwardCoefficientRegister(ioPort, target + emcTDAvgFilterForwardCoefAddr);
			EMCTDAveragingFilterReverseCoefficient = new EMCTDAveragingFilterReverseCoefficientRegister(ioPort, target + emcTDAvgFilterReverseCoefAddr);
			EMCTDStandardDetectorDwellTime = new EMCTDStandardDetectorDwellTimeRegister(ioPort, target + emcTDSTDDetDwellTimeAddr);
			EMCTDStandardDetectorUpsamplerRate = new EMCTDStandardDetectorUpsamplerRateRegister(ioPort, target + emcTDSTDDetUpRateAddr);
			EMCTDStandardDetectorDownsamplerRate = new EMCTDStandardDetectorDownsamplerRateRegister(ioPort, target + emcTDSTDDetDownRateAddr);
			EMCTDCISPRBandSelect = new EMCTDCISPRBandSelectRegister(ioPort, target + emcTDCISPRBandSelectAddr);
			EMCTDQPDK0InitialChargeCoefficient = new EMCTDQPDK0InitialChargeCoefficientRegister(ioPort, target + emcTDQPDK0InitChargeCoefAddr);
			EMCTDQPDK0FinalChargeCoefficient = new EMCTDQPDK0FinalChargeCoefficientRegister(ioPort, target + emcTDQPDK0FinalChargeCoefAddr);
			EMCTDQPDK1InitialChargeCoefficient = new EMCTDQPDK1InitialChargeCoefficientRegister(ioPort, target + emcTDQPDK1InitChargeCoefAddr);
			EMCTDQPDK1FinalChargeCoefficient = new EMCTDQPDK1FinalChargeCoefficientRegister(ioPort, target + emcTDQPDK1FinalChargeCoefAddr);
			EMCTDQPDK1DischargeCoefficient = new EMCTDQPDK1DischargeCoefficientRegister(ioPort, target + emcTDQPDK1DischargeCoefAddr);
			EMCTDQPDDecisionPoint = new EMCTDQPDDecisionPointRegister(ioPort, target + emcTDQPDDecisionPointAddr);
			EMCTDQPDDetectorDwellTime = new EMCTDQPDDetectorDwellTimeRegister(ioPort, target + emcTDQPDDetDwellTimeAddr);
			EMCTDIndicatingMeterK0Coefficient = new EMCTDIndicatingMeterK0CoefficientRegister(ioPort, target + emcTDIndMeterK0CoefAddr);
			EMCTDIndicatingMeterK1Coefficient = new EMCTDIndicatingMeterK1CoefficientRegister(ioPort, target + emcTDIndMeterK1CoefAddr);
			EMCTDIndicatingMeterK2Coefficient = new EMCTDIndicatingMeterK2CoefficientRegister(ioPort, target + emcTDIndMeterK2CoefAddr);
			EMCTDQPDDetectorUpsamplerRate = new EMCTDQPDDetectorUpsamplerRateRegister(ioPort, target + emcTDQPDDetUpRateAddr);
			EMCTDQPDDetectorDownsamplerRate = new EMCTDQPDDetectorDownsamplerRateRegister(ioPort, target + emcTDQPDDetDownRateAddr);
			EMCTDRMSAvgDwellTime = new EMCTDRMSAvgDwellTimeRegister(ioPort, target + emcTDRMSAvgDwellTimeAddr);
			EMCTDRMSAvgScaleFactor = new EMCTDRMSAvgScaleFactorRegister(ioPort, target + emcTDRMSAvgScaleFactorAddr);
			EMCTDRMSAvgMeterK0Coefficient = new EMCTDRMSAvgMeterK0CoefficientRegister(ioPort, target + emcTDRMSAvgIndMeterK0CoeffAddr);
			EMCTDRMSAvgMeterK1Coefficient = new EMCTDRMSAvgMeterK1CoefficientRegister(ioPort, target + emcTDRMSAvgIndMeterK1CoeffAddr);
			EMCTDRMSAvgMeterK2Coefficient = new EMCTDRMSAvgMeterK2CoefficientRegister(ioPort, target + emcTDRMSAvgIndMeterK2CoeffAddr);
			EMCTDRMSAvgDetectorUpsamplerRate = new EMCTDRMSAvgDetectorUpsamplerRateRegister(ioPort, target + emcTDRMSAvgDetUpRateAddr);
			EMCTDRMSAvgDetectorDownsamplerRate = new EMCTDRMSAvgDetectorDownsamplerRateRegister(ioPort, target + emcTDRMSAvgDetDownRateAddr);
			EMCTDEMIAvgDwellTime = new EMCTDEMIAvgDwellTimeRegister(ioPort, target + emcTDEMIAvgDwellTimeAddr);
			EMCTDEMIAvgScaleFactor = new EMCTDEMIAvgScaleFactorRegister(ioPort, target + emcTDEMIAvgScaleFactorAddr);
			EMCTDEMIAvgDetectorUpsamplerRate = new EMCTDEMIAvgDetectorUpsamplerRateRegister(ioPort, target + emcTDEMIAvgDetUpRateAddr);
			EMCTDEMIAvgDetectorDownsamplerRate = new EMCTDEMIAvgDetectorDownsamplerRateRegister(ioPort, target + emcTDEMIAvgDetDownRateAddr);
			EMCTDSlidingAveragerBypass = new EMCTDSlidingAveragerBypassRegister(ioPort, target + emcTDSlidingAveragerBypassAddr);
			EMCTDDetector0Select = new EMCTDDetector0SelectRegister(ioPort, target + emcTDDet0SelAddr);
			EMCTDDetector1Select = new EMCTDDetector1SelectRegister(ioPort, target + emcTDDet1SelAddr);
			EMCTDDetector2Select = new EMCTDDetector2SelectRegister(ioPort, target + emcTDDet2SelAddr);
			EMCTDDetector3Select = new EMCTDDetector3SelectRegister(ioPort, target + emcTDDet3SelAddr);
			EMCTDMarker0DelayControl = new EMCTDMarker0DelayControlRegister(ioPort, target + emcTDMarker0DelayControlAddr);
			EMCTDMarker1DelayControl = new EMCTDMarker1DelayControlRegister(ioPort, target + emcTDMarker1DelayControlAddr);
			EMCTDDetectorDelayControl = new EMCTDDetectorDelayControlRegister(ioPort, target + emcTDDetDelayControlAddr);
			EMCTDOutputFIFOMode = new EMCTDOutputFIFOModeRegister(ioPort, target + emcTDOutputFIFOCapModeAddr);
			EMCTDMaxHoldBinSelect = new EMCTDMaxHoldBinSelectRegister(ioPort, target + emcTDMaxHoldBinSelAddr);
			EMCTDMaxHoldLatch = new EMCTDMaxHoldLatchRegister(ioPort, target + emcTDMaxHoldLatchAddr);
			EMCTDMaxHoldDataAvailable = new EMCTDMaxHoldDataAvailableRegister(ioPort, target + emcTDMaxHoldDataAvailAddr);
			EMCTDNumOfCaptureBlock = new EMCTDNumOfCaptureBlockRegister(ioPort, target + emcTDNumOfCaptureBlockAddr);
			EMCTDDet0CurrentBar = new Register(ioPort, target + emcTDDet0CurrentBarAddr);
			EMCTDDet1CurrentBar = new Register(ioPort, target + emcTDDet1CurrentBarAddr);
			EMCTDDet2CurrentBar = new Register(ioPort, target + emcTDDet2CurrentBarAddr);
			EMCTDDet3CurrentBar = new Register(ioPort, target + emcTDDet3CurrentBarAddr);
			EMCTDDet0MaxHold = new Register(ioPort, target + emcTDDet0MaxHoldAddr);
			EMCTDDet1MaxHold = new Register(ioPort, target + emcTDDet1MaxHoldAddr);
			EMCTDDet2MaxHold = new Register(ioPort, target + emcTDDet2MaxHoldAddr);
			EMCTDDet3MaxHold = new Register(ioPort, target + emcTDDet3MaxHoldAddr);
			EMCTDMarkerControl = new EMCTDMarkerControlRegister(ioPort, target + emcTDMarkerControlAddr);
			EMCTDAveragerDelay = new EMCTDAveragerDelayRegister(ioPort, target + emcTDAveragerDelayAddr);
		}

		/// <summary>
		/// Reads the status word straight from the port, bypassing the cached Status register.
		/// </summary>
		public int ReadStatus()
		{
			return ioPort.ReadRegister(target + statusAddr);
		}
	}
}
