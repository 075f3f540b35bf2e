/*
 * Designs digital filters and turns them into fixed-point frequency-domain coefficient tables in
 * the integer arrays m_A and m_B, scaled by 2^20. Standard shapes are built as a sampled magnitude
 * response in m_Resp by GenerateStandardFilterResponse. ResponseToCoefficientsReal then moves that
 * response to the time domain and truncates it, and TimeRespToFeldsparCoefReal or its complex twin
 * transforms it back and quantizes it. Custom shapes reach the same quantizers from user taps, or
 * copy integer tables directly. CalcCoeff is a separate path: it takes raw time or frequency
 * specs, can divide by a compensation response, rescales to avoid overflow and range-checks the
 * result. m_Resp is shared scratch that the transform-based generation paths overwrite, and
 * property setters set m_NeedApply only when a value actually changes.
 */
namespace Agilent.CommonBaseband.HWControl
{
    using Agilent.CommonBaseband.DspLib;
    using System;
    using System.Xml;

    public class Filter : ICloneable
    {
        /// <summary>
        /// Output table A: interleaved re/im integer pairs of a frequency response in 2^20 fixed
        /// point. Real layouts fill bins 0..N/2 only, complex layouts fill every bin. Its 4096
        /// entries bound the largest transform the quantizers can write.
        /// </summary>
        public int[] m_A;
        /// <summary>
        /// Second table, written only for DualReal and General in CalcCoeff, by Feldspar custom
        /// coefficients, and cleared for shape None.
        /// </summary>
        public int[] m_B;
        /// <summary>
        /// Starts true, so a new filter counts as changed; within this class it is only set true or
        /// copied from another filter.
        /// </summary>
        internal bool m_NeedApply = true;
        /// <summary>
        /// Oversampling ratio that places the band edge in GenerateStandardFilterResponse; 1 after
        /// Reset.
        /// </summary>
        internal int m_OverSample;
        internal int m_RepeatCount;
        private double m_Alpha;
        private double m_Bandwidth;
        private double m_Delay;
        private int m_TapCount;
        private FilterShapes m_Shape;
        private FilterModes m_Mode;
        private double m_Scale;
        private object customCoefA;
        private object customCoefB;
        private CoefficientTypes coefficientType;
        /// <summary>
        /// Scratch buffer of interleaved re/im doubles holding spectra or time taps; grown on
        /// demand, never shrunk.
        /// </summary>
        private double[] m_Resp;
        /// <summary>
        /// 1024 equals the size of the work buffers CalcCoeff uses for 512 complex bins.
        /// </summary>
        public const int MaxLength = 0x400;
        /// <summary>
        /// 2^20; matches the 1048576 literal each quantizer multiplies by, giving 20 fractional
        /// bits.
        /// </summary>
        internal const int CoefToIntFactor = 0x100000;
        /// <summary>
        /// Equals the length the constructor gives m_A and m_B.
        /// </summary>
        private const int MaxTaps = 0x1000;

        /// <summary>
        /// Reset sets TapCount to 256, so m_Resp starts at 2*(256+1)=514 doubles, room for 257
        /// complex bins.
        /// </summary>
        public Filter()
        {
            this.m_A = new int[4096];
            this.m_B = new int[4096];
            this.Reset();
            this.m_Resp = new double[2 * (this.m_TapCount + 1)];
        }

        /// <summary>
        /// Converts a time or frequency spec into the 512-bin tables m_A, and m_B for two-filter
        /// modes. The spec is copied into 1024-double work buffers and moved to the frequency
        /// domain when compensation or decimation needs it. After dividing by CompResp the data
        /// returns to time and may be rotated and safe-scaled. Then 256 taps are kept, transformed
        /// forward and quantized with gain and scale. scale is in-out, so the caller sees any
        /// change made by compensation or safe scaling.
        /// </summary>
        internal void CalcCoeff(double[] FilterSpec, int ntaps, FilterModes mode, double[] CompResp, ref double scale, CalcCoeffFlags flags)
        {
            Domains domain;
            // DualReal and General both have bit 1 set in FilterModes, so dual is true for both
            // and selects the m_B range check at the end.
            bool dual = (mode & FilterModes.DualReal) != 0;
            double[] coefA = new double[0x400];
            double[] coefB = new double[0x400];
            bool decimate = (flags & CalcCoeffFlags.FlagDecimate) != 0;
            // Frequency specs are read as 512-point spectra in the packed layout the real
            // transforms use, where slot 1 holds the Nyquist bin.
            if ((flags & CalcCoeffFlags.FlagFrequency) != 0)
            {
                domain = Domains.Frequency;
                switch (mode)
                {
                    case FilterModes.Real:
                        if ((flags & CalcCoeffFlags.FlagFrequencyComplex) != 0)
                        {
                            // FlagFrequencyComplex: the spec already holds 256 packed complex
                            // values, copied as they are.
                            Array.Copy(FilterSpec, coefA, 0x200);
                            break;
                        }
                        // Otherwise the spec gives 257 real magnitudes. Bins 0..255 go to the real
                        // slots with zero imaginary parts, and bin 256 goes into slot 1.
                        for (int j = 0; j < 0x100; j++)
                        {
                            coefA[j * 2] = FilterSpec[j];
                        }
                        coefA[1] = FilterSpec[0x100];
                        break;

                    // 512 interleaved complex bins fill the whole buffer.
                    case FilterModes.Complex:
                        Array.Copy(FilterSpec, coefA, 0x400);
                        break;

                    case FilterModes.DualReal:
                    {
                        if ((flags & CalcCoeffFlags.FlagFrequencyComplex) != 0)
                        {
                            Array.Copy(FilterSpec, coefA, 0x200);
                            Array.Copy(FilterSpec, 0x200, coefB, 0, 0x200);
                            break;
                        }
                        for (int m = 0; m < 0x100; m++)
                        {
                            coefA[m * 2] = FilterSpec[m];
                        }
                        coefA[1] = FilterSpec[0x100];
                        // B's 257 magnitudes follow A's in the spec, starting at index 257.
                        int srcIndex = 0x101;
                        for (int n = 0; n < 0x100; n++)
                        {
                            coefB[n * 2] = FilterSpec[srcIndex++];
                        }
                        coefB[1] = FilterSpec[srcIndex];
                        break;
                    }
                    // General: 1024 values for A followed by 1024 for B.
                    case FilterModes.General:
                        Array.Copy(FilterSpec, coefA, 0x400);
                        Array.Copy(FilterSpec, 0x400, coefB, 0, 0x400);
                        break;

                    default:
                        break;
                }
            }
            else
            {
                int index;
                domain = Domains.Time;
                // Time taps are centred on sample 128, or 64 when decimating. Example: 100 taps
                // without decimation start at 128-50=78. More than 257 taps, or more than 129 when
                // decimating, makes the start negative and throws.
                int destinationIndex = (decimate ? 0x40 : 0x80) - (ntaps / 2);
                if (destinationIndex < 0)
                {
                    throw new ApplicationException("The ntaps argument is out of range in Filter.CalcCoeff.");
                }
                switch (mode)
                {
                    case FilterModes.Real:
                        Array.Copy(FilterSpec, 0, coefA, destinationIndex, ntaps);
                        break;

                    case FilterModes.Complex:
                        // Complex taps are interleaved re/im, so both the start offset and the
                        // length double.
                        Array.Copy(FilterSpec, 0, coefA, destinationIndex * 2, ntaps * 2);
                        break;

                    // The DualReal spec interleaves one A tap and one B tap per time step.
                    case FilterModes.DualReal:
                    {
                        int srcIndex = 0;
                        for (int i = 0; i < ntaps; i++)
                        {
                            index = i + destinationIndex;
                            coefA[index] = FilterSpec[srcIndex++];
                            coefB[index] = FilterSpec[srcIndex++];
                        }
                        break;
                    }
                    // The General spec holds four values per tap: A re, A im, B re, B im.
                    case FilterModes.General:
                    {
                        int srcIndex = 0;
                        for (int i = 0; i < ntaps; i++)
                        {
                            int offset = (destinationIndex + i) * 2;
                            coefA[offset] = FilterSpec[srcIndex++];
                            coefA[offset + 1] = FilterSpec[srcIndex++];
                            coefB[offset] = FilterSpec[srcIndex++];
                            coefB[offset + 1] = FilterSpec[srcIndex++];
                        }
                        break;
                    }
                }
                // Compensation works per bin and decimation rearranges the spectrum, so either one
                // forces a transform with sign 1 here. The domain variable records that the
                // buffers now hold spectra. Decimation uses a 256-point transform.
                if ((CompResp != null) | decimate)
                {
                    int nBins = decimate ? 0x100 : 0x200;
                    switch (mode)
                    {
                        case FilterModes.Real:
                            Dsp.FftReal(coefA, nBins, 1);
                            break;

                        case FilterModes.Complex:
                            Dsp.fft(coefA, nBins, 1);
                            break;

                        case FilterModes.DualReal:
                            Dsp.FftReal(coefA, nBins, 1);
                            Dsp.FftReal(coefB, nBins, 1);
                            break;

                        case FilterModes.General:
                            Dsp.fft(coefA, nBins, 1);
                            Dsp.fft(coefB, nBins, 1);
                            break;
                    }
                    domain = Domains.Frequency;
                    // For complex modes the upper 128 bins of the 256-point spectrum move to the
                    // top of the 512-bin grid and the middle is zeroed. Example: source bin 200
                    // (doubles 400,401) lands at bin 456. Real modes need no move, because their
                    // 256-point result leaves slots 256..511 zero.
                    if (decimate)
                    {
                        switch (mode)
                        {
                            case FilterModes.Complex:
                                Array.Copy(coefA, 0x100, coefA, 0x300, 0x100);
                                Array.Clear(coefA, 0x100, 0x200);
                                break;

                            case FilterModes.General:
                                Array.Copy(coefA, 0x100, coefA, 0x300, 0x100);
                                Array.Clear(coefA, 0x100, 0x200);
                                Array.Copy(coefB, 0x100, coefB, 0x300, 0x100);
                                Array.Clear(coefB, 0x100, 0x200);
                                break;
                        }
                    }
                    // Zeroes bin 256 of the 512-bin spectrum: slot 1 in the packed real layout,
                    // doubles 512 and 513 in the complex one.
                    if ((flags & CalcCoeffFlags.FlagZeroBin256) != 0)
                    {
                        switch (mode)
                        {
                            case FilterModes.Real:
                                coefA[1] = 0.0;
                                break;

                            case FilterModes.Complex:
                                coefA[0x200] = 0.0;
                                coefA[0x201] = 0.0;
                                break;

                            case FilterModes.DualReal:
                                coefA[1] = 0.0;
                                coefB[1] = 0.0;
                                break;

                            case FilterModes.General:
                                coefA[0x200] = 0.0;
                                coefA[0x201] = 0.0;
                                coefB[0x200] = 0.0;
                                coefB[0x201] = 0.0;
                                break;
                        }
                    }
                }
            }
            // Each bin is divided by the real compensation response, and scale is multiplied by
            // CompResp[0]. DC is divided by CompResp[0] here and multiplied by it again through
            // scale at quantization, so DC gain is unchanged. CompResp needs at least 257 entries,
            // for bins 0..256.
            if (CompResp != null)
            {
                scale *= CompResp[0];
                switch (mode)
                {
                    // Packed real layout: DC in slot 0, Nyquist in slot 1 divided by
                    // CompResp[256], then bins 1..255 as pairs from slot 2.
                    case FilterModes.Real:
                        coefA[0] /= CompResp[0];
                        coefA[1] /= CompResp[0x100];
                        this.VectorDivideComplexReal(coefA, 2, CompResp, 1, 0xff);
                        break;

                    case FilterModes.Complex:
                        // Complex bins above 256 reuse the mirrored compensation value; see
                        // VectorDivideComplexReal2.
                        this.VectorDivideComplexReal2(coefA, 0, CompResp, 0, 0x200);
                        break;

                    case FilterModes.DualReal:
                        coefA[0] /= CompResp[0];
                        coefA[1] /= CompResp[0x100];
                        this.VectorDivideComplexReal(coefA, 2, CompResp, 1, 0xff);
                        coefB[0] /= CompResp[0];
                        coefB[1] /= CompResp[0x100];
                        this.VectorDivideComplexReal(coefB, 2, CompResp, 1, 0xff);
                        break;

                    case FilterModes.General:
                        this.VectorDivideComplexReal2(coefA, 0, CompResp, 0, 0x200);
                        this.VectorDivideComplexReal2(coefB, 0, CompResp, 0, 0x200);
                        break;
                }
            }
            // gain collects the inverse-transform normalization. It is applied only at
            // quantization, and the safe-scale test below includes it. It stays 1 if the data
            // never left the time domain.
            double gain = 1.0;
            if (domain == Domains.Frequency)
            {
                switch (mode)
                {
                    case FilterModes.Real:
                        Dsp.FftReal(coefA, 0x200, -1);
                        // For the same 512-point size the real inverse uses 1/256 and the complex
                        // one 1/512 (0.001953125).
                        gain = 1.0 / 256.0;
                        break;

                    case FilterModes.Complex:
                        Dsp.fft(coefA, 0x200, -1);
                        gain = 0.001953125;
                        break;

                    case FilterModes.DualReal:
                        Dsp.FftReal(coefA, 0x200, -1);
                        Dsp.FftReal(coefB, 0x200, -1);
                        gain = 1.0 / 256.0;
                        break;

                    case FilterModes.General:
                        Dsp.fft(coefA, 0x200, -1);
                        Dsp.fft(coefB, 0x200, -1);
                        gain = 0.001953125;
                        break;
                }
                domain = Domains.Time;
            }
            // Rotates the 512-point result by 128 samples (256 doubles for complex). The last
            // quarter moves to the front and the first quarter follows it, so a response centred
            // on sample 0 with wrap-around ends up centred on sample 128. The first copy must run
            // before the second, which overwrites slots 0..127.
            if ((flags & CalcCoeffFlags.FlagCenterTaps) != 0)
            {
                switch (mode)
                {
                    case FilterModes.Real:
                        Array.Copy(coefA, 0, coefA, 0x80, 0x80);
                        Array.Copy(coefA, 0x180, coefA, 0, 0x80);
                        break;

                    case FilterModes.Complex:
                        Array.Copy(coefA, 0, coefA, 0x100, 0x100);
                        Array.Copy(coefA, 0x300, coefA, 0, 0x100);
                        break;

                    case FilterModes.DualReal:
                        Array.Copy(coefA, 0, coefA, 0x80, 0x80);
                        Array.Copy(coefA, 0x180, coefA, 0, 0x80);
                        Array.Copy(coefB, 0, coefB, 0x80, 0x80);
                        Array.Copy(coefB, 0x180, coefB, 0, 0x80);
                        break;

                    case FilterModes.General:
                        Array.Copy(coefA, 0, coefA, 0x100, 0x100);
                        Array.Copy(coefA, 0x300, coefA, 0, 0x100);
                        Array.Copy(coefB, 0, coefB, 0x100, 0x100);
                        Array.Copy(coefB, 0x300, coefB, 0, 0x100);
                        break;
                }
            }
            // The sum of absolute tap values (magnitudes for complex) bounds the peak output for a
            // unit-amplitude input. If that sum times gain and scale exceeds 1, scale is cut so
            // the product is exactly 1. Example: raw sum 512, gain 1/256 and scale 1 give 2, so
            // scale becomes 0.5. Dual modes use the larger sum, and only the first 256 taps count,
            // the same ones kept below.
            if ((flags & CalcCoeffFlags.FlagSafeScale) != 0)
            {
                double sumAbs = 0.0;
                double sumAbsB = 0.0;
                switch (mode)
                {
                    case FilterModes.Real:
                    {
                        sumAbs = this.VectorSumAbsReal(coefA, 0x100);
                        break;
                    }
                    case FilterModes.Complex:
                    {
                        sumAbs = this.VectorSumAbsComplex(coefA, 0x100);
                        break;
                    }
                    case FilterModes.DualReal:
                    {
                        sumAbsB = this.VectorSumAbsReal(coefB, 0x100);
                        sumAbs = this.VectorSumAbsReal(coefA, 0x100);
                        if (sumAbsB > sumAbs)
                        {
                            sumAbs = sumAbsB;
                        }
                        break;
                    }
                    case FilterModes.General:
                    {
                        sumAbsB = this.VectorSumAbsComplex(coefB, 0x100);
                        sumAbs = this.VectorSumAbsComplex(coefA, 0x100);
                        if (sumAbsB > sumAbs)
                        {
                            sumAbs = sumAbsB;
                        }
                        break;
                    }
                }
                sumAbs *= gain * scale;
                if (sumAbs > 1.0)
                {
                    scale /= sumAbs;
                }
            }
            // Only the first 256 taps survive. The rest is zeroed, and the result is transformed
            // into the 512-bin spectrum that gets quantized.
            switch (mode)
            {
                case FilterModes.Real:
                    Array.Clear(coefA, 0x100, 0x100);
                    Dsp.FftReal(coefA, 0x200, 1);
                    break;

                case FilterModes.Complex:
                    Array.Clear(coefA, 0x200, 0x200);
                    Dsp.fft(coefA, 0x200, 1);
                    break;

                // DualReal stores A+B in coefA and A-B in coefB and transforms each separately.
                // Halving gain makes the tables hold (A+B)/2 and (A-B)/2. Example: taps A=3, B=1
                // become 4 and 2, stored as 2 and 1.
                case FilterModes.DualReal:
                {
                    for (int i = 0; i < 0x100; i++)
                    {
                        double temp = coefA[i];
                        coefA[i] += coefB[i];
                        coefB[i] = temp - coefB[i];
                    }
                    Array.Clear(coefB, 0x100, 0x100);
                    Dsp.FftReal(coefB, 0x200, 1);
                    gain /= 2.0;
                    Array.Clear(coefA, 0x100, 0x100);
                    Dsp.FftReal(coefA, 0x200, 1);
                    break;
                }
                // General combines the two complex filters with real and imaginary parts crossed,
                // again at half gain. A gets (reA+imB, reB-imA) and B gets (reA-imB, reB+imA).
                // Example: a=1+2j and b=3+4j give A=(5,1) and B=(-3,5).
                case FilterModes.General:
                {
                    for (int i = 0; i < 0x100; i++)
                    {
                        double reA = coefA[i * 2];
                        double imA = coefA[(i * 2) + 1];
                        double reB = coefB[i * 2];
                        double imB = coefB[(i * 2) + 1];
                        coefA[i * 2] = reA + imB;
                        coefA[(i * 2) + 1] = reB - imA;
                        coefB[i * 2] = reA - imB;
                        coefB[(i * 2) + 1] = reB + imA;
                    }
                    Array.Clear(coefB, 0x200, 0x200);
                    Dsp.fft(coefB, 0x200, 1);
                    gain /= 2.0;
                    Array.Clear(coefA, 0x200, 0x200);
                    Dsp.fft(coefA, 0x200, 1);
                    break;
                }
            }
            // Folds 2^20 fixed point and the final scale into one factor. Values round with
            // floor(x+0.5), so halves round up: -2.5 becomes -2.
            gain *= 1048576.0 * scale;
            int checkCount;
            // Real and DualReal lack bit 0 in FilterModes and take the unpacked real layout;
            // Complex and General take all 1024 values.
            if ((mode & FilterModes.Complex) == 0)
            {
                int i;
                if (mode == FilterModes.DualReal)
                {
                    // Unpacks the packed spectrum. DC goes to entries 0/1 and the Nyquist value
                    // from slot 1 goes to entries 512/513, both with zero imaginary part, giving
                    // 257 complex bins in entries 0..513.
                    this.m_B[0] = (int) Math.Floor((double) ((coefB[0] * gain) + 0.5));
                    this.m_B[1] = 0;
                    this.m_B[0x200] = (int) Math.Floor((double) ((coefB[1] * gain) + 0.5));
                    this.m_B[0x201] = 0;
                    for (i = 2; i < 0x200; i++)
                    {
                        this.m_B[i] = (int) Math.Floor((double) ((coefB[i] * gain) + 0.5));
                    }
                }
                this.m_A[0] = (int) Math.Floor((double) ((coefA[0] * gain) + 0.5));
                this.m_A[1] = 0;
                this.m_A[0x200] = (int) Math.Floor((double) ((coefA[1] * gain) + 0.5));
                this.m_A[0x201] = 0;
                for (i = 2; i < 0x200; i++)
                {
                    this.m_A[i] = (int) Math.Floor((double) ((coefA[i] * gain) + 0.5));
                }
                // 257 bins, so the check below covers 514 entries.
                checkCount = 0x101;
            }
            else
            {
                if (mode == FilterModes.General)
                {
                    for (int j = 0; j < 0x400; j++)
                    {
                        this.m_B[j] = (int) Math.Floor((double) ((coefB[j] * gain) + 0.5));
                    }
                }
                for (int i = 0; i < 0x400; i++)
                {
                    this.m_A[i] = (int) Math.Floor((double) ((coefA[i] * gain) + 0.5));
                }
                checkCount = 0x200;
            }
            // The range check accepts signed 23-bit values, -4194304..4194303, about ±4.0 after
            // the 2^20 scaling. Inside that range a shift right by 22 gives -1 or 0, and adding 1
            // then shifting by 1 gives 0. Example: 4194304 gives (1+1)>>1=1 and throws. The tables
            // are already overwritten when this throws.
            if (dual)
            {
                for (int j = 0; j < (checkCount * 2); j++)
                {
                    if ((((this.m_B[j] >> 0x16) + 1) >> 1) != 0)
                    {
                        throw new ApplicationException("Filter coefficients out of range in FilterCalcCoeff().");
                    }
                }
            }
            for (int k = 0; k < (checkCount * 2); k++)
            {
                if ((((this.m_A[k] >> 0x16) + 1) >> 1) != 0)
                {
                    throw new ApplicationException("Filter coefficients out of range in FilterCalcCoeff().");
                }
            }
        }

        /// <summary>
        /// Packs this filter and otherFilter into one spectrum in m_A. Both filters' taps are
        /// fetched in a common mode: complex if either reports Complex, otherwise real. Each
        /// filter's taps are scaled by its own ScaleFactor and interleaved in m_Resp, then
        /// transformed with scale 1 because scaling is already done. Mode reports Real for every
        /// non-custom shape, so only a custom complex filter selects the complex path.
        /// </summary>
        internal void GenerateSharedIndependentCoefficients(Filter otherFilter)
        {
            FilterModes mode;
            if ((this.Mode == FilterModes.Complex) || (otherFilter.Mode == FilterModes.Complex))
            {
                mode = FilterModes.Complex;
            }
            else
            {
                mode = FilterModes.Real;
            }
            // The transform length is twice the larger tap count rounded up to a power of two, and
            // m_Resp is sized four times that. It is fully cleared so stale values cannot reach
            // unused slots. Example: tap counts 256 and 100 give fftSize 512 and 2048 doubles.
            int fftSize = 2 * RoundUpToPower2(Math.Max(this.TapCount, otherFilter.TapCount));
            double[] taps = GetTaps(this, mode);
            double[] otherTaps = GetTaps(otherFilter, mode);
            int length = 4 * fftSize;
            if (this.m_Resp.Length < length)
            {
                this.m_Resp = new double[length];
            }
            Array.Clear(this.m_Resp, 0, this.m_Resp.Length);
            switch (mode)
            {
                // Real: this filter's taps go to every fourth slot, and the other filter's go to
                // the slot after each.
                case FilterModes.Real:
                {
                    for (int j = 0; j < this.TapCount; j++)
                    {
                        this.m_Resp[j * 4] = taps[j] * this.m_Scale;
                    }
                    for (int k = 0; k < otherFilter.TapCount; k++)
                    {
                        this.m_Resp[(k * 4) + 1] = otherTaps[k] * otherFilter.m_Scale;
                    }
                    this.TimeRespToFeldsparCoefReal(fftSize, 1.0);
                    return;
                }
                // Complex: each tap position takes eight slots, this filter's re/im in the first
                // two and the other's in the next two.
                case FilterModes.Complex:
                {
                    double scale = this.m_Scale;
                    for (int m = 0; m < this.TapCount; m++)
                    {
                        this.m_Resp[m * 8] = taps[m * 2] * scale;
                        this.m_Resp[(m * 8) + 1] = taps[(m * 2) + 1] * scale;
                    }
                    scale = otherFilter.m_Scale;
                    for (int n = 0; n < otherFilter.TapCount; n++)
                    {
                        this.m_Resp[(n * 8) + 2] = otherTaps[n * 2] * scale;
                        this.m_Resp[(n * 8) + 3] = otherTaps[(n * 2) + 1] * scale;
                    }
                    this.TimeRespToFeldsparCoefComplex(fftSize, 1.0);
                    break;
                }
            }
        }

        /// <summary>
        /// Deep-copies the three tables, so generating on the clone does not touch the original's
        /// tables. customCoefA and customCoefB are copied as references, so both objects point to
        /// the same custom coefficient arrays.
        /// </summary>
        public object Clone()
        {
            Filter filter = (Filter) base.MemberwiseClone();
            filter.m_A = (int[]) this.m_A.Clone();
            filter.m_B = (int[]) this.m_B.Clone();
            filter.m_Resp = (double[]) this.m_Resp.Clone();
            return filter;
        }

        /// <summary>
        /// Decides whether two filters' settings describe the same response. Shapes must match, and
        /// None and Shared compare equal regardless of the other settings. Custom always returns
        /// false, even for the same object, and Gaussian ignores Alpha. Mode, ScaleFactor,
        /// oversampling and share mode are not compared.
        /// </summary>
        internal static bool Equals(Filter f1, Filter f2)
        {
            if (f1.Shape != f2.Shape)
            {
                return false;
            }
            FilterShapes shape = f1.Shape;
            if ((shape == FilterShapes.None) || (shape == FilterShapes.Shared))
            {
                return true;
            }
            if (f1.TapCount != f2.TapCount)
            {
                return false;
            }
            if (shape == FilterShapes.Custom)
            {
                return false;
            }
            if (f1.Bandwidth != f2.Bandwidth)
            {
                return false;
            }
            if (f1.Delay != f2.Delay)
            {
                return false;
            }
            if (shape == FilterShapes.Gaussian)
            {
                return true;
            }
            return (f1.Alpha == f2.Alpha);
        }

        /// <summary>
        /// Divides count complex pairs of a, starting at aIndex, each by the next real value of b
        /// from bIndex. Example: count 255 from a[2] and b[1] divides bins 1..255 by
        /// CompResp[1..255].
        /// </summary>
        private void VectorDivideComplexReal(double[] a, int aIndex, double[] b, int bIndex, int count)
        {
            for (int i = 0; i < count; i++)
            {
                double divisor = b[bIndex];
                a[aIndex++] /= divisor;
                a[aIndex++] /= divisor;
                bIndex++;
            }
        }

        /// <summary>
        /// Divides a spectrum of count complex bins by a real response given only for bins
        /// 0..count/2, mirrored for the rest: bin k above count/2 uses b[count-k], offset by
        /// bIndex. Example with count 512: bins 0..256 use b[0..256], bin 257 uses b[255] and bin
        /// 511 uses b[1]. The decrement after the first loop steps bIndex back to 256, so the
        /// second loop's pre-decrement starts at 255.
        /// </summary>
        private void VectorDivideComplexReal2(double[] a, int aIndex, double[] b, int bIndex, int count)
        {
            int i;
            for (i = 0; i <= (count / 2); i++)
            {
                double divisor = b[bIndex];
                a[aIndex++] /= divisor;
                a[aIndex++] /= divisor;
                bIndex++;
            }
            bIndex--;
            while (i < count)
            {
                double mirrorDivisor = b[--bIndex];
                a[aIndex++] /= mirrorDivisor;
                a[aIndex++] /= mirrorDivisor;
                i++;
            }
        }

        /// <summary>
        /// Multiplying counterpart of VectorDivideComplexReal, with the same indexing.
        /// </summary>
        private void VectorMultiplyComplexReal(double[] a, int aIndex, double[] b, int bIndex, int count)
        {
            for (int i = 0; i < count; i++)
            {
                double factor = b[bIndex];
                a[aIndex++] *= factor;
                a[aIndex++] *= factor;
                bIndex++;
            }
        }

        /// <summary>
        /// Multiplying counterpart of VectorDivideComplexReal2, with the same mirrored indexing.
        /// </summary>
        private void VectorMultiplyComplexReal2(double[] a, int aIndex, double[] b, int bIndex, int count)
        {
            int i;
            for (i = 0; i <= (count / 2); i++)
            {
                double factor = b[bIndex];
                a[aIndex++] *= factor;
                a[aIndex++] *= factor;
                bIndex++;
            }
            bIndex--;
            while (i < count)
            {
                double mirrorFactor = b[--bIndex];
                a[aIndex++] *= mirrorFactor;
                a[aIndex++] *= mirrorFactor;
                i++;
            }
        }

        /// <summary>
        /// Sum of magnitudes of the first n interleaved complex pairs of x.
        /// </summary>
        private double VectorSumAbsComplex(double[] x, int n)
        {
            double sum = 0.0;
            for (int i = 0; i < n; i++)
            {
                double re = x[i * 2];
                double im = x[(i * 2) + 1];
                sum += Math.Sqrt((re * re) + (im * im));
            }
            return sum;
        }

        /// <summary>
        /// Sum of absolute values of the first n entries of x.
        /// </summary>
        private double VectorSumAbsReal(double[] x, int n)
        {
            double sum = 0.0;
            for (int i = 0; i < n; i++)
            {
                sum += Math.Abs(x[i]);
            }
            return sum;
        }

        /// <summary>
        /// Copies src into dest, reusing dest when it is long enough and allocating otherwise. Any
        /// tail beyond src is zeroed, so a shorter input leaves no old values, and dest keeps its
        /// larger length as zero padding. A null src throws.
        /// </summary>
        private void CopyArray<T>(T[] src, ref T[] dest)
        {
            if ((dest == null) || (dest.Length < src.Length))
            {
                dest = new T[src.Length];
            }
            Array.Copy(src, dest, src.Length);
            int length = dest.Length - src.Length;
            if (length > 0)
            {
                Array.Clear(dest, src.Length, length);
            }
        }

        /// <summary>
        /// Completes the spectrum of a real signal in place, indexing coef through ComplexWrapper.
        /// For each bin k between nbins/2 and nbins it writes the conjugate of bin nbins-k. Bins 0
        /// and nbins/2 are left as they are. Example: nbins 8 fills bins 5, 6 and 7 from bins 3, 2
        /// and 1.
        /// </summary>
        internal static void ConvertToComplexResp(double[] coef, int nbins)
        {
            ComplexWrapper wrapper = new ComplexWrapper(coef);
            int dst = (nbins / 2) + 1;
            int src = (nbins / 2) - 1;
            for (int i = 1; i < (nbins / 2); i++)
            {
                wrapper[dst++] = wrapper[src--].Conj();
            }
        }

        /// <summary>
        /// Cascades two filter specs by multiplying their spectra, which gives the linear
        /// convolution of their taps, with T1+T2-1 taps. Spectra are taken at twice the power of
        /// two covering that count. Example: 64 and 33 taps give 96 taps, fftSize 128 and 256-point
        /// transforms. The result is real only if both inputs are real; a real input joined with a
        /// complex one is first expanded to a full complex spectrum. Delays add.
        /// </summary>
        public static CustomFilterSpec Combine(IFilterSpec filter1, IFilterSpec filter2)
        {
            bool realOnly = (filter1.Mode == FilterModes.Real) && (filter2.Mode == FilterModes.Real);
            int tapCount = (filter1.TapCount + filter2.TapCount) - 1;
            int fftSize = RoundUpToPower2(tapCount);
            // Real spectra hold bins 0..fftSize of the 2*fftSize-point transform, fftSize+1
            // complex values; complex spectra hold all 2*fftSize bins.
            int length = realOnly ? ((fftSize * 2) + 2) : (fftSize * 4);
            double[] data = new double[length];
            double[] data2 = new double[length];
            ComplexWrapper wrapper = new ComplexWrapper(data);
            ComplexWrapper wrapper2 = new ComplexWrapper(data2);
            filter1.GetFreqCoef(data, fftSize);
            if (!realOnly && (filter1.Mode == FilterModes.Real))
            {
                ConvertToComplexResp(data, fftSize * 2);
            }
            filter2.GetFreqCoef(data2, fftSize);
            if (!realOnly && (filter2.Mode == FilterModes.Real))
            {
                ConvertToComplexResp(data2, fftSize * 2);
            }
            // Per-bin complex product, written back into data through wrapper.
            for (int i = 0; i < (length / 2); i++)
            {
                wrapper[i] *= wrapper2[i];
            }
            if (realOnly)
            {
                // The packed real inverse expects the Nyquist bin's real part in slot 1, so it is
                // moved there from the last bin.
                data[1] = data[length - 2];
                Dsp.FftReal(data, fftSize * 2, -1);
                // The real inverse is normalized by 1/fftSize and the complex one by
                // 1/(2*fftSize); only the first tapCount taps are kept.
                double norm = 1.0 / ((double) fftSize);
                for (int j = 0; j < tapCount; j++)
                {
                    data[j] *= norm;
                }
                Array.Resize<double>(ref data, tapCount);
            }
            else
            {
                Dsp.fft(data, fftSize * 2, -1);
                double norm = 1.0 / ((double) (fftSize * 2));
                for (int k = 0; k < (tapCount * 2); k++)
                {
                    data[k] *= norm;
                }
                Array.Resize<double>(ref data, tapCount * 2);
            }
            return new CustomFilterSpec { 
                Mode = realOnly ? FilterModes.Real : FilterModes.Complex,
                Delay = filter1.Delay + filter2.Delay,
                TapCount = tapCount,
                Coef = data
            };
        }

        /// <summary>
        /// Expands the real-filter table in m_A, which holds bins 0..count as integer re/im pairs,
        /// into a full complex spectrum of 2*count bins. Bin count+i becomes the conjugate of bin
        /// count-i. count doubles in Alternating mode to match the longer transform used there.
        /// Example: count 256 fills bin 257 from bin 255 and bin 511 from bin 1.
        /// </summary>
        private void ConvertRealCoefToComplex()
        {
            int count = this.m_TapCount;
            if (this.ShareMode == FilterShareModes.Alternating)
            {
                count *= 2;
            }
            for (int i = 1; i < count; i++)
            {
                int src = 2 * (count - i);
                int dst = 2 * (count + i);
                this.m_A[dst++] = this.m_A[src++];
                this.m_A[dst] = -this.m_A[src];
            }
        }

        /// <summary>
        /// Rebuilds m_A, and m_B where used, from the current settings. Standard shapes always
        /// compute a real table first and expand it only when the stored mode is Complex. Shared,
        /// and any shape not listed, reaches the throw.
        /// </summary>
        public void GenerateCoefficients()
        {
            switch (this.m_Shape)
            {
                case FilterShapes.None:
                    Array.Clear(this.m_A, 0, this.m_A.Length);
                    Array.Clear(this.m_B, 0, this.m_B.Length);
                    return;

                case FilterShapes.RaisedCosine:
                case FilterShapes.RootCosine:
                case FilterShapes.Nyquist:
                case FilterShapes.RootNyquist:
                case FilterShapes.Gaussian:
                    this.GenerateStandardFilterResponse();
                    this.ResponseToCoefficientsReal();
                    if (this.m_Mode == FilterModes.Complex)
                    {
                        this.ConvertRealCoefToComplex();
                    }
                    return;

                case FilterShapes.Custom:
                    this.GenerateCustomCoefficients();
                    return;

                case FilterShapes.ZeroSpanChannelFilter:
                    this.GenerateZeroSpanChannelFilter();
                    return;
            }
            throw new ApplicationException("Unimplemented FilterShape");
        }

        /// <summary>
        /// Builds the table from the default taps of a new ZeroSpanChannelFilterSpec, placed in the
        /// first TapCount samples of a 2*TapCount-point buffer. The second half is zero padding,
        /// and longer tap arrays are cut to TapCount. With no taps it uses a unit impulse at Delay
        /// clamped to 0..TapCount-1: flat magnitude, linear phase.
        /// </summary>
        private void GenerateZeroSpanChannelFilter()
        {
            ZeroSpanChannelFilterSpec spec = new ZeroSpanChannelFilterSpec();
            double[] taps = spec.Coef;
            int length = 2 * (this.m_TapCount + 1);
            if (this.m_Resp.Length < length)
            {
                this.m_Resp = new double[length];
            }
            // Only the first 2*TapCount slots are cleared; TimeRespToFeldsparCoefReal writes slots
            // 2*TapCount and 2*TapCount+1 itself.
            Array.Clear(this.m_Resp, 0, this.m_TapCount * 2);
            if (taps == null)
            {
                int index = Math.Min(Math.Max(0, (int) this.Delay), this.m_TapCount - 1);
                this.m_Resp[index] = 1.0;
            }
            else
            {
                Array.Copy(taps, this.m_Resp, Math.Min(this.m_TapCount, taps.Length));
            }
            this.TimeRespToFeldsparCoefReal(this.m_TapCount * 2, this.m_Scale);
        }

        /// <summary>
        /// Dispatches on how the custom coefficients were set. Time taps go through the same
        /// zero-padded transform as the zero-span filter, in real or complex form. Feldspar tables
        /// are copied straight into m_A and m_B without scaling. The Frequency type has no case and
        /// leaves the tables unchanged. coefficientType defaults to Time, so a filter with no
        /// custom taps gets the impulse at Delay.
        /// </summary>
        private void GenerateCustomCoefficients()
        {
            switch (this.coefficientType)
            {
                case CoefficientTypes.Time:
                {
                    double[] taps = (double[]) this.customCoefA;
                    if (this.m_Mode == FilterModes.Real)
                    {
                        int length = 2 * (this.m_TapCount + 1);
                        if (this.m_Resp.Length < length)
                        {
                            this.m_Resp = new double[length];
                        }
                        Array.Clear(this.m_Resp, 0, this.m_TapCount * 2);
                        if (taps == null)
                        {
                            int index = Math.Min(Math.Max(0, (int) this.Delay), this.m_TapCount - 1);
                            this.m_Resp[index] = 1.0;
                        }
                        else
                        {
                            Array.Copy(taps, this.m_Resp, Math.Min(this.m_TapCount, taps.Length));
                        }
                        this.TimeRespToFeldsparCoefReal(this.m_TapCount * 2, this.m_Scale);
                    }
                    else
                    {
                        // Complex: TapCount interleaved complex taps in a 2*TapCount-point complex
                        // transform, so m_Resp needs 4*TapCount doubles.
                        if (this.m_Mode != FilterModes.Complex)
                        {
                            throw new ApplicationException("FilterModes General and DualReal are not implemented for Custom FilterShape.");
                        }
                        if (this.m_Resp.Length < (this.m_TapCount * 4))
                        {
                            this.m_Resp = new double[this.m_TapCount * 4];
                        }
                        else
                        {
                            Array.Clear(this.m_Resp, 0, this.m_TapCount * 4);
                        }
                        if (taps == null)
                        {
                            // The impulse goes in the real part of tap index, hence index*2.
                            int index = Math.Min(Math.Max(0, (int) this.Delay), this.m_TapCount - 1);
                            this.m_Resp[index * 2] = 1.0;
                        }
                        else
                        {
                            Array.Copy(taps, this.m_Resp, Math.Min((int) (this.m_TapCount * 2), taps.Length));
                        }
                        this.TimeRespToFeldsparCoefComplex(this.m_TapCount * 2, this.m_Scale);
                    }
                    return;
                }
                case CoefficientTypes.Feldspar:
                {
                    // Each array is copied up to the table length and the rest of the table is
                    // cleared; a null array clears its whole table.
                    int[] aCoef = (int[]) this.customCoefA;
                    int[] bCoef = (int[]) this.customCoefB;
                    int length = 0;
                    if (aCoef != null)
                    {
                        length = Math.Min(aCoef.Length, this.m_A.Length);
                        Array.Copy(aCoef, this.m_A, length);
                    }
                    Array.Clear(this.m_A, length, this.m_A.Length - length);
                    length = 0;
                    if (bCoef != null)
                    {
                        length = Math.Min(bCoef.Length, this.m_B.Length);
                        Array.Copy(bCoef, this.m_B, length);
                    }
                    Array.Clear(this.m_B, length, this.m_B.Length - length);
                    break;
                }
            }
        }

        /// <summary>
        /// Samples the magnitude response of the selected shape at bins 0..TapCount into the real
        /// slots of m_Resp, with the imaginary slots zero. Only 2*(TapCount+1) slots are cleared,
        /// which is the part written here.
        /// </summary>
        public void GenerateStandardFilterResponse()
        {
            double[] weights = new double[] { 1.0, 1.45875529058, 0.543087184, 0.08816718498, 0.00390252806 };
            if (this.m_Resp.Length < (2 * (this.m_TapCount + 1)))
            {
                this.m_Resp = new double[2 * (this.m_TapCount + 1)];
            }
            else
            {
                Array.Clear(this.m_Resp, 0, 2 * (this.m_TapCount + 1));
            }
            // step maps a bin to normalized frequency, where 1.0 is the band edge at bin
            // Bandwidth*TapCount/OverSample. Example: TapCount 256, Bandwidth 0.5 and OverSample 1
            // give step 1/128 and the edge at bin 128.
            double step = this.m_OverSample / (this.m_Bandwidth * this.m_TapCount);
            switch (this.m_Shape)
            {
                // Cosine rolloff: x runs from -1 to 1 across a transition Alpha wide on each side
                // of the edge. The response is 1 before it, 0 after it and 0.5 at the edge.
                // Example: Alpha 0.2 with the edge at bin 128 gives a transition from about bin
                // 102 to 154.
                case FilterShapes.RaisedCosine:
                case FilterShapes.RootCosine:
                {
                    for (int j = 0; j <= this.m_TapCount; j++)
                    {
                        double x = ((j * step) - 1.0) / this.m_Alpha;
                        this.m_Resp[j * 2] = (x < -1.0) ? 1.0 : ((x > 1.0) ? 0.0 : (0.5 * (1.0 - Math.Sin(Math.PI / 2 * x))));
                    }
                    break;
                }
                // Same transition range, with a series of sin(m·pi·x) terms weighted by the table.
                // The curve is 1 at x=-1, 0.5 at x=0 and 0 at x=1, since every sine term vanishes
                // at integers.
                case FilterShapes.Nyquist:
                case FilterShapes.RootNyquist:
                {
                    for (int k = 0; k <= this.m_TapCount; k++)
                    {
                        double x = ((k * step) - 1.0) / this.m_Alpha;
                        if (x < -1.0)
                        {
                            this.m_Resp[k * 2] = 1.0;
                            continue;
                        }
                        if (x > 1.0)
                        {
                            this.m_Resp[k * 2] = 0.0;
                            continue;
                        }
                        double sum = 1.0 - x;
                        for (int m = 1; m < 5; m++)
                        {
                            sum -= (weights[m] * Math.Sin((m * Math.PI) * x)) / (m * Math.PI);
                        }
                        this.m_Resp[k * 2] = sum / 2.0;
                    }
                    break;
                }
                // exp(-x²·ln√2) equals 2^(-x²/2), so the response is 1/√2 (-3 dB) at the edge x=1
                // and 0.5 at x=√2.
                case FilterShapes.Gaussian:
                {
                    for (int i = 0; i <= this.m_TapCount; i++)
                    {
                        double x = i * step;
                        this.m_Resp[i * 2] = Math.Exp(-(x * x * Math.Log(Math.Sqrt(2.0))));
                    }
                    break;
                }
                // Flat unity response across every sampled bin.
                case FilterShapes.None:
                default:
                {
                    for (int h = 0; h <= this.m_TapCount; h++)
                    {
                        this.m_Resp[h * 2] = 1.0;
                    }
                    break;
                }
            }
            // Root shapes take the square root of each sample, so two such filters in cascade give
            // the full shape. 0 and 1 are skipped because their roots equal themselves.
            if ((this.m_Shape == FilterShapes.RootCosine) || (this.m_Shape == FilterShapes.RootNyquist))
            {
                for (int n = 0; n <= this.m_TapCount; n++)
                {
                    int index = n * 2;
                    if ((this.m_Resp[index] != 0.0) && (this.m_Resp[index] != 1.0))
                    {
                        this.m_Resp[index] = Math.Sqrt(this.m_Resp[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a filter's time-domain taps in the requested mode: TapCount values for Real,
        /// 2*TapCount interleaved values for Complex. When modes match, custom filters return their
        /// stored array itself, not a copy; otherwise they return a complex copy with zero
        /// imaginary parts. Other shapes are computed by a StandardFilterSpec built from the
        /// filter's settings.
        /// </summary>
        private static double[] GetTaps(Filter filter, FilterModes mode)
        {
            if (filter.Shape == FilterShapes.Custom)
            {
                double[] taps = filter.customCoefA as double[];
                if (filter.Mode == mode)
                {
                    return taps;
                }
                double[] complexTaps = new double[filter.TapCount * 2];
                for (int j = 0; j < filter.TapCount; j++)
                {
                    complexTaps[j * 2] = taps[j];
                }
                return complexTaps;
            }
            StandardFilterSpec spec = new StandardFilterSpec();
            spec.Alpha = filter.Alpha;
            spec.Bandwidth = filter.Bandwidth;
            spec.Delay = filter.Delay;
            spec.Mode = mode;
            spec.Shape = filter.Shape;
            spec.TapCount = filter.TapCount;
            double[] result = new double[((mode == FilterModes.Real) ? 1 : 2) * filter.TapCount];
            spec.GetTimeCoef(result);
            return result;
        }

        /// <summary>
        /// Writes seven settings as text children of node and returns the node. Values use the
        /// current culture's default number formatting. Oversampling, share mode and custom
        /// coefficients are not written.
        /// </summary>
        public System.Xml.XmlNode GetState(XmlDocument xmlDoc, XmlNode node)
        {
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "Alpha", this.m_Alpha.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "Bandwidth", this.m_Bandwidth.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "Delay", this.m_Delay.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "Shape", this.m_Shape.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "Mode", this.m_Mode.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "TapCount", this.m_TapCount.ToString()));
            node.AppendChild(Utility.CreateSettingElement(xmlDoc, "ScaleFactor", this.m_Scale.ToString()));
            return node;
        }

        /// <summary>
        /// Copies the spectrum last left in m_Resp into response: TapCount+1 bins when the stored
        /// mode is Real, 2*TapCount otherwise. Remaining entries up to 2*TapCount are filled with
        /// the conjugate mirror, bin j from bin 2*TapCount-j. Example: TapCount 256, Real: bins
        /// 0..256 are copied and 257..511 mirrored from 255..1. A shorter response array cuts both
        /// steps.
        /// </summary>
        internal void GetResponse(Complex[] response)
        {
            int length = (this.m_Mode == FilterModes.Real) ? (this.m_TapCount + 1) : (this.m_TapCount * 2);
            length = Math.Min(length, response.Length);
            for (int i = 0; i < length; i++)
            {
                int index = 2 * i;
                response[i].re = this.m_Resp[index];
                response[i].im = this.m_Resp[index + 1];
            }
            int fftSize = 2 * this.m_TapCount;
            int end = Math.Min(response.Length, fftSize);
            for (int j = length; j < end; j++)
            {
                int index = fftSize - j;
                response[j] = response[index].Conj();
            }
        }

        /// <summary>
        /// Turns the sampled magnitude in m_Resp into a delayed, truncated time response, then into
        /// the quantized table. Delay is clamped to 0..TapCount-1 in the field itself, without
        /// setting m_NeedApply.
        /// </summary>
        private void ResponseToCoefficientsReal()
        {
            int index;
            double scale = this.m_Scale;
            if (this.m_Delay < 0.0)
            {
                this.m_Delay = 0.0;
            }
            if (this.m_Delay >= this.m_TapCount)
            {
                this.m_Delay = this.m_TapCount - 1;
            }
            Dsp.ApplyPhaseRamp(this.m_Resp, this.m_TapCount, this.m_Delay);
            // For an integer delay d the Nyquist bin carries the factor (-1)^d. Slot 1 holds the
            // Nyquist value for the packed real inverse, so it takes bin TapCount's real part with
            // that sign. Example: Delay 128 gives +1, Delay 127 gives -1.
            int sign = 1 - (2 * (((int) Math.Round(this.m_Delay)) & 1));
            this.m_Resp[1] = sign * this.m_Resp[this.m_TapCount * 2];
            // 2*TapCount-point inverse, normalized by dividing scale by TapCount. Samples
            // TapCount..2*TapCount-1 are then cleared, leaving TapCount taps followed by zero
            // padding.
            Dsp.FftReal(this.m_Resp, this.m_TapCount * 2, -1);
            scale /= this.m_TapCount;
            Array.Clear(this.m_Resp, this.m_TapCount, this.m_TapCount);
            int fftSize = this.m_TapCount * 2;
            // Alternating spreads the taps to every other sample, so TapCount 4 turns t0,t1,t2,t3
            // into t0,0,t1,0,t2,0,t3,0. The transform length doubles to 4*TapCount. The loop runs
            // downwards so no tap is overwritten before it moves, and tap 0 stays in place.
            if (this.ShareMode == FilterShareModes.Alternating)
            {
                Array.Resize(ref this.m_Resp, Math.Max(this.m_Resp.Length, (this.m_TapCount * 4) + 2));
                Array.Clear(this.m_Resp, this.m_TapCount * 2, this.m_TapCount * 2);
                for (index = this.m_TapCount - 1; index > 0; index--)
                {
                    this.m_Resp[index * 2] = this.m_Resp[index];
                    this.m_Resp[index] = 0.0;
                }
                fftSize = this.m_TapCount * 4;
            }
            this.TimeRespToFeldsparCoefReal(fftSize, scale);
        }

        /// <summary>
        /// Smallest power of two at or above value, from 2 to 1024: 3 gives 4, 256 gives 256, 257
        /// gives 512. Anything above 512 gives 1024, and values of 2 or less give 2.
        /// </summary>
        internal static int RoundUpToPower2(int value)
        {
            int result = 2;
            for (int i = 0; i < 9; i++)
            {
                if (value <= result)
                {
                    break;
                }
                result = result << 1;
            }
            return result;
        }

        /// <summary>
        /// Restores the default settings: no shape, real mode, 256 taps with delay 128, and unit
        /// bandwidth, scale and oversampling. m_NeedApply, ShareMode, custom coefficients and the
        /// tables are left as they are.
        /// </summary>
        public void Reset()
        {
            this.m_Alpha = 0.2;
            this.m_Bandwidth = 1.0;
            this.m_Shape = FilterShapes.None;
            this.m_TapCount = 0x100;
            this.m_Delay = this.m_TapCount / 2;
            this.m_OverSample = 1;
            this.m_Mode = FilterModes.Real;
            this.m_Scale = 1.0;
            this.m_RepeatCount = 1;
        }

        /// <summary>
        /// Copies the scalar settings and the apply flag from src to dst. Mode, ShareMode, custom
        /// coefficients and the coefficient tables are not copied.
        /// </summary>
        public static void Copy(Filter src, Filter dst)
        {
            dst.m_OverSample = src.m_OverSample;
            dst.m_RepeatCount = src.m_RepeatCount;
            dst.m_NeedApply = src.m_NeedApply;
            dst.m_Alpha = src.m_Alpha;
            dst.m_Bandwidth = src.m_Bandwidth;
            dst.m_Delay = src.m_Delay;
            dst.m_TapCount = src.m_TapCount;
            dst.m_Shape = src.m_Shape;
            dst.m_Scale = src.m_Scale;
        }

        /// <summary>
        /// Stores a copy of taps as time-domain custom coefficients, reusing the existing double
        /// buffer when it is large enough. An integer buffer left by the Feldspar setter is
        /// replaced, because the as cast yields null. GenerateCustomCoefficients reads the taps
        /// when Shape is Custom.
        /// </summary>
        public void SetCustomFilterTaps(double[] taps)
        {
            double[] dest = this.customCoefA as double[];
            this.CopyArray<double>(taps, ref dest);
            this.customCoefA = dest;
            this.coefficientType = CoefficientTypes.Time;
            this.m_NeedApply = true;
        }

        /// <summary>
        /// Stores copies of both integer tables for direct use as m_A and m_B. Both arrays must be
        /// non-null, since CopyArray reads src.Length.
        /// </summary>
        public void SetCustomFilterFeldsparCoefficients(int[] aCoef, int[] bCoef)
        {
            int[] dest = this.customCoefA as int[];
            this.CopyArray<int>(aCoef, ref dest);
            this.customCoefA = dest;
            dest = this.customCoefB as int[];
            this.CopyArray<int>(bCoef, ref dest);
            this.customCoefB = dest;
            this.coefficientType = CoefficientTypes.Feldspar;
            this.m_NeedApply = true;
        }

        /// <summary>
        /// Reads back the settings GetState writes, through the property setters, so Bandwidth is
        /// clamped, Alpha made positive and TapCount rounded to a power of two. A missing setting
        /// keeps its current value.
        /// </summary>
        public void SetState(XmlNode node)
        {
            double doubleValue;
            if (Utility.GetStateValue(node, "Alpha", out doubleValue))
            {
                this.Alpha = doubleValue;
            }
            if (Utility.GetStateValue(node, "Bandwidth", out doubleValue))
            {
                this.Bandwidth = doubleValue;
            }
            if (Utility.GetStateValue(node, "Delay", out doubleValue))
            {
                this.Delay = doubleValue;
            }
            object enumValue;
            if (Utility.GetStateValue(node, "Shape", out enumValue, typeof(FilterShapes)))
            {
                this.Shape = (FilterShapes) enumValue;
            }
            if (Utility.GetStateValue(node, "Mode", out enumValue, typeof(FilterModes)))
            {
                this.Mode = (FilterModes) enumValue;
            }
            int intValue;
            if (Utility.GetStateValue(node, "TapCount", out intValue))
            {
                this.TapCount = intValue;
            }
            if (Utility.GetStateValue(node, "ScaleFactor", out doubleValue))
            {
                this.ScaleFactor = doubleValue;
            }
        }

        /// <summary>
        /// fftSize-point complex transform of m_Resp; all 2*fftSize values are then scaled and
        /// quantized into m_A at 2^20. Math.Round rounds halves to even here, unlike floor(x+0.5)
        /// in CalcCoeff. m_Resp keeps the scaled spectrum for GetResponse.
        /// </summary>
        private void TimeRespToFeldsparCoefComplex(int fftSize, double scale)
        {
            Dsp.fft(this.m_Resp, fftSize, 1);
            for (int i = 0; i < (fftSize * 2); i++)
            {
                this.m_Resp[i] *= scale;
                this.m_A[i] = (int) Math.Round((double) (this.m_Resp[i] * 1048576.0));
            }
        }

        /// <summary>
        /// After the packed real transform, the Nyquist value moves from slot 1 to slot fftSize and
        /// the imaginary parts of DC and Nyquist are zeroed. That gives fftSize/2+1 complex bins in
        /// fftSize+2 entries; for example fftSize 512 fills m_A[0..513]. m_Resp must hold fftSize+2
        /// values.
        /// </summary>
        private void TimeRespToFeldsparCoefReal(int fftSize, double scale)
        {
            Dsp.FftReal(this.m_Resp, fftSize, 1);
            this.m_Resp[fftSize] = this.m_Resp[1];
            this.m_Resp[fftSize + 1] = 0.0;
            this.m_Resp[1] = 0.0;
            for (int i = 0; i < (fftSize + 2); i++)
            {
                this.m_Resp[i] *= scale;
                this.m_A[i] = (int) Math.Round((double) (this.m_Resp[i] * 1048576.0));
            }
        }

        /// <summary>
        /// Stores the absolute value, so a negative input acts like its magnitude.
        /// </summary>
        public double Alpha
        {
            get
            {
                return this.m_Alpha;
            }
            set
            {
                if (Math.Abs(value) != this.m_Alpha)
                {
                    this.m_Alpha = Math.Abs(value);
                    this.m_NeedApply = true;
                }
            }
        }

        /// <summary>
        /// Clamped to 0..1 before comparing, so out-of-range input that clamps to the current value
        /// does not set m_NeedApply.
        /// </summary>
        public double Bandwidth
        {
            get
            {
                return this.m_Bandwidth;
            }
            set
            {
                value = Math.Min(Math.Max(value, 0.0), 1.0);
                if (value != this.m_Bandwidth)
                {
                    this.m_Bandwidth = value;
                    this.m_NeedApply = true;
                }
            }
        }

        /// <summary>
        /// Any value is accepted; it is clamped only when standard coefficients are generated.
        /// </summary>
        public double Delay
        {
            get
            {
                return this.m_Delay;
            }
            set
            {
                if (value != this.m_Delay)
                {
                    this.m_Delay = value;
                    this.m_NeedApply = true;
                }
            }
        }

        /// <summary>
        /// The getter reports Real for every non-custom shape, whatever was stored;
        /// GenerateCoefficients and GetResponse read the stored m_Mode instead.
        /// </summary>
        public FilterModes Mode
        {
            get
            {
                if (this.m_Shape != FilterShapes.Custom)
                {
                    return FilterModes.Real;
                }
                return this.m_Mode;
            }
            set
            {
                if (value != this.m_Mode)
                {
                    this.m_Mode = value;
                    this.m_NeedApply = true;
                }
            }
        }

        public double ScaleFactor
        {
            get
            {
                return this.m_Scale;
            }
            set
            {
                if (value != this.m_Scale)
                {
                    this.m_Scale = value;
                    this.m_NeedApply = true;
                }
            }
        }

        public FilterShapes Shape
        {
            get
            {
                return this.m_Shape;
            }
            set
            {
                if (value != this.m_Shape)
                {
                    this.m_Shape = value;
                    this.m_NeedApply = true;
                }
            }
        }

        /// <summary>
        /// Alternating doubles the transform length in ResponseToCoefficientsReal and the expansion
        /// range in ConvertRealCoefToComplex.
        /// </summary>
        internal FilterShareModes ShareMode { get; set; }

        /// <summary>
        /// Rounds up to a power of two from 2 to 1024: 100 becomes 128, 0 or a negative value
        /// becomes 2, and 5000 becomes 1024.
        /// </summary>
        public int TapCount
        {
            get
            {
                return this.m_TapCount;
            }
            set
            {
                int exponent = 1;
                while (exponent < 10)
                {
                    if (value <= (((int) 1) << exponent))
                    {
                        break;
                    }
                    exponent++;
                }
                value = ((int) 1) << exponent;
                if (value != this.m_TapCount)
                {
                    this.m_TapCount = value;
                    this.m_NeedApply = true;
                }
            }
        }

        /// <summary>
        /// Bit flags for CalcCoeff, combined with |.
        /// </summary>
        internal enum CalcCoeffFlags
        {
            FlagFrequency = 1,
            FlagDecimate = 2,
            FlagZeroBin256 = 4,
            FlagCenterTaps = 8,
            FlagFrequencyComplex = 0x10,
            FlagSafeScale = 0x20
        }

        /// <summary>
        /// Frequency has no case in GenerateCustomCoefficients.
        /// </summary>
        private enum CoefficientTypes
        {
            Time,
            Frequency,
            Feldspar
        }

        private enum Domains
        {
            Time,
            Frequency
        }

        /// <summary>
        /// CalcCoeff tests these values as bits: bit 0 marks a complex signal (Complex, General),
        /// and bit 1 marks a second filter (DualReal, General).
        /// </summary>
        public enum FilterModes
        {
            Real,
            Complex,
            DualReal,
            General
        }

        /// <summary>
        /// Equals treats Shared like None, and GenerateCoefficients throws for Shared.
        /// </summary>
        public enum FilterShapes
        {
            None,
            RaisedCosine,
            RootCosine,
            Nyquist,
            RootNyquist,
            Gaussian,
            Custom,
            Shared,
            ZeroSpanChannelFilter
        }
    }
}
