using System;

namespace Agilent.CommonBaseband.DspLib
{
    // This class is an internal object that provides sample rate conversion of
    // real or complex array data via a windowed sinc interpolator.
    // to use this class, you create the object, e.g.
    //      Resampler resamp = new Resampler();
    // one Resampler object can be used for multiple calculations
    //
    // then you call the converter to convert one tuple of samples (x,y):
    // two input and output vectors and input vector indices are passed by
    // reference and are incremented as the converter produces new interpolated
    // output samples.

    // There is a state variable that must be provided by the caller, a time
    // variable t that is incremented subtractively every time the converter
    // produces an interpolated output sample.  t is initially zero at the
    // start of a stream of input and output samples, and this variable is
    // passed by reference and retains the new value.

    // Once t is nonzero, it must not be altered by the caller, because the
    // next sample conversion involves considering what input samples have
    // occurred since the output sample just computed.

    // As the converter is called over and over, input x samples become
    // exhausted, or the y vector fills up.  Therefore the calling routine
    // must be prepared to exit or provide more data when the indices
    // (ix or iy) are equal to the lengths of their respective vectors.

    // x vectors are assumed to contain real, uniformly-spaced samples spaced:
    //      dt = T1 * interpolation_factor = T2*decimation_factor
    // where T1 and T2 are the sample periods of the x and the y vectors.

    // t is an input/output variable that records the current offset of the x
    // vector from the y vector.  We also make the assumption that time also is
    // uniformly spaced across the entire span of x and y vector samples.  The
    // way that the application needs to view this is that the valid value of
    // t at the START of the stream (i.e. before the first call to the Resample
    // method) is:  t = T1*[grp delay of interp filter]/T2.  Therefore, the
    // application needs to adjust t before the first call.  To avoid rounding
    // errors, this adjustment should be done in units of dt.

    // The interpolating filter has a group delay (as specified in the static
    // tap[] array NTAP/2.  The full calculation is:
    //      t = T2 * interp_factor * [grp delay] / T1

    // Applications just need to pass a reference to a zero t to the first call
    // to Resample.

    internal class Resampler
    {
        /// <summary>
        /// tap holds only the first (NTAP + 1) / 2 = 25 coefficients of an even-symmetric filter,
        /// with the middle tap last. Changing NTAP needs a matching tap length.
        /// </summary>
        const int NTAP = 49;        // Number of taps in the lowpass filter
        const int TLEN = 11;        // Number of taps in the interpolation filter
        /// <summary>
        /// q, dq and ddq each hold NSAMP·TLEN = 1408 points, one for each of TLEN taps at each of
        /// NSAMP fractional phases.
        /// </summary>
        const int NSAMP = 128;      // Number of fractional interp offsets

        // Define the filter.  The filter must be zero at multiples of NSAMP
        // in order for interpolation to work (illustrated by the next code
        // segment).
        static double[] q;      // Interpolation Filter
        /// <summary>
        /// dq[i] is the step from q[i] to the next point and ddq[i] a parabolic correction. So q +
        /// dq·p + ddq·p(1 - p) gives q[i] at p = 0, the next point at p = 1 and the half-way point
        /// at p = 0.5.
        /// </summary>
        static double[] dq;     // First derivative
        static double[] ddq;    // Second derivative
        static double[] tap = { 4.26921723723823e-05,  -0.00034281078675024,
                 0.00159244492569578, -0.0055781926557396,  0.0162895246973494,
                -0.041741209705054,    0.0967531077494434, -0.206928159240231,
                 0.414022574108088,   -0.782815824192671,   1.40944840635463,
                -2.43101247874431,     4.03593688532314,  -6.47438551016563,
                10.067393293606,      -15.212612166914,    22.3828994447659,
                -32.1107131716679,     44.9447211456817,  -61.3521572089391,
                  81.5163056432602,  -104.937751739841,    129.69905873083,
                -151.290671361774,   161.524491884456 };

        double[] c, s;                  // state vectors for real resampling
        Complex[] ci, si;               // state vectors for complex resampling

        // Initialization routine, called whenever an instance of the
        // Resampler class is created.
        internal Resampler()
        {
            // The registers belong to each instance. The tables are static and are filled only by
            // the first instance that finds q null.
            c = new double[NTAP];
            s = new double[TLEN];
            ci = new Complex[NTAP];
            si = new Complex[TLEN];
            if (q == null)
            {
                // q[i] is the cosine sum Σ b[j]·cos(j·ang) divided by TLEN, with ang running from
                // -π to π across the table.
                double[] b = { 1.0000000000000e+0, 1.5995562589491e+0,
                    0.804957977599177, 0.240957757259377, 0.0378679179448809,
                    0.00233286340017477, 2.0984064598584e-05 };
                int i, j;
                double sum, sum2;
                q = new double[NSAMP * TLEN];
                dq = new double[NSAMP * TLEN];
                ddq = new double[NSAMP * TLEN];
                double dang = 2 * Math.PI / NSAMP / TLEN;
                // At ang = -π, cos(j·ang) equals (-1)^j, so the first point is the alternating sum
                // of b.
                for (i = 0, sum = 0; i < b.Length; i++)
                    sum += (i & 1) == 0 ? b[i] : -b[i];
                for (i = 0; i < NSAMP * TLEN; i++)
                {
                    // sum holds the point for index i, computed on the previous pass. The last
                    // pass computes the point at ang = π, which only dq and ddq use.
                    q[i] = sum / TLEN;
                    double ang = (i + 1) * dang - Math.PI;
                    for (j = 0, sum = 0; j < b.Length; j++)
                        sum += b[j] * Math.Cos(ang * j);
                    // Stepping half a step back gives the midpoint between this point and the
                    // next, which ddq needs.
                    ang -= dang / 2;
                    for (j = 0, sum2 = 0; j < b.Length; j++)
                        sum2 += b[j] * Math.Cos(ang * j);
                    dq[i] = sum / TLEN - q[i];
                    ddq[i] = 4 * sum2 / TLEN - 2 * (sum / TLEN + q[i]);
                }
            }
        }

        // The Resample method accepts a vector of x RF samples at rate 1/T1,
        // and produces a vector of y baseband output vectors at rate 1/T2.
        // private variables:
        //      c[] is a shift register holding NTAP x-samples
        //      s[] is a shift register holding TLEN sums of NTAP products
        //      q[], dq[] and ddq[]:  the interpolation filter and its
        //      derivatives, each NSAMP*TLEN in length
        //      t is a time counter indicating the offset position in units of T1
        //      between the next output sample and the most recent input sample
        internal void Resample(double[] x, double[] y, ref int ix, ref int iy,
            ref double t, double dt, bool rst)
        {
            int i, j, k;
            double sum;
            int nx = x.Length;
            int ny = y.Length;
            // rst clears only the shift registers, and t stays with the caller. Without rst the
            // registers carry over, so one stream can span several calls.
            if (rst != false)
            {
                for (i = 0; i < NTAP; i++)
                {
                    c[i] = 0;
                }
                for (i = 0; i < TLEN; i++)
                {
                    s[i] = 0;
                }
            }
            // The loop exits when y is full, or when all input is used and t >= 1, meaning the
            // next output needs another input sample.
            while ((ix < nx || t < 1) && iy < ny)
            {
                // Each input sample advances time by one input period, so t drops by 1 until the
                // next output falls before the newest sample.
                while (t >= 1 && ix < nx)
                {
                    for (i = NTAP - 1; i > 0; i--)
                        c[i] = c[i - 1];
                    // c[0] is the newest sample. s[0] then receives this sample's filtered value,
                    // and s keeps the last TLEN of them.
                    c[0] = x[ix++];
                    for (i = TLEN - 1; i > 0; i--)
                        s[i] = s[i - 1];
                    // Accumulate the Sum of NTAP c[] and tap[] products,
                    // folding in a symmetry around NTAP/2 (the middle tap)
                    // to take advantage of even symmetry in the tap[] filter
                    // coefficients
                    for (i = 0, j = NTAP - 1, sum = 0; i < j; i++, j--)
                        sum += tap[i] * (c[i] + c[j]);
                    // This is reached only for odd NTAP, where the middle tap has no partner.
                    if (i == j)
                        sum += tap[i] * c[i];
                    s[0] = sum;
                    t -= 1;
                }
                // Now, one interpolation computation if t<1.
                if (t < 1)
                {
                    double p, p2;
                    // k picks the phase and p the fraction between two table points. Example: t =
                    // 0.3 gives t·NSAMP = 38.4, so k = 38, p = 0.4 and p2 = 0.24. t must lie in
                    // [0, 1) here or k leaves the table.
                    k = (int)Math.Floor(p = t * NSAMP);
                    p -= k;
                    p2 = p * (1 - p);
                    // The TLEN taps for phase k sit NSAMP apart: k, k + 128, …, k + 1280, reaching
                    // at most index 1407.
                    for (i = 0, sum = 0; i < TLEN; i++)
                    {
                        sum += (q[k] + dq[k] * p + ddq[k] * p2) * s[i];
                        k += NSAMP;
                    }
                    y[iy++] = sum;
                    // dt is one output period in input periods. Below 1, several outputs share one
                    // input sample; above 1, several inputs pass per output.
                    t += dt;
                }
            }
        }

        // Complex version of the above
        internal void Resample(Complex[] x, Complex[] y, ref int ix, ref int iy,
            ref double t, double dt, bool rst)
        {
            int i, j, k;
            int nx = x.Length;
            int ny = y.Length;
            // ci and si are separate from c and s, so real and complex streams on one instance do
            // not disturb each other, and rst clears only the registers of the variant called.
            if (rst != false)
            {
                for (i = 0; i < NTAP; i++)
                {
                    ci[i].re = ci[i].im = 0;
                }
                for (i = 0; i < TLEN; i++)
                {
                    si[i].re = si[i].im = 0;
                }
            }
            while ((ix < nx || t < 1) && iy < ny)
            {
                while (t >= 1 && ix < nx)
                {
                    for (i = NTAP - 1; i > 0; i--)
                        ci[i] = ci[i - 1];
                    ci[0] = x[ix++];
                    for (i = TLEN - 1; i > 0; i--)
                        si[i] = si[i - 1];
                    // Accumulate the Sum of NTAP ci[] and tap[] products,
                    // folding in a symmetry around NTAP/2 (the middle tap)
                    // to take advantage of even symmetry in the tap[] filter
                    // coefficients
                    Complex csum = new Complex();
                    for (i = 0, j = NTAP - 1; i < j; i++, j--)
                        csum += tap[i] * (ci[i] + ci[j]);
                    if (i == j)
                        csum += tap[i] * ci[i];
                    si[0] = csum;
                    t -= 1;
                }
                // Now, one interpolation computation if t<1.
                if (t < 1)
                {
                    double p, p2;
                    k = (int)Math.Floor(p = t * NSAMP);
                    p -= k;
                    p2 = p * (1 - p);
                    Complex csum = new Complex();
                    for (i = 0; i < TLEN; i++)
                    {
                        csum += (q[k] + dq[k] * p + ddq[k] * p2) * si[i];
                        k += NSAMP;
                    }
                    y[iy++] = csum;
                    t += dt;
                }
            }
        }
    }
}
