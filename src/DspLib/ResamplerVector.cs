using System;

namespace Agilent.CommonBaseband.DspLib
{
    // This class is an internal object that provides sample rate conversion of
    // uniformly sampled time-correlated data of any arbitrary vector dimension.
    //
    // To use this class, you create the object with the desired dimension, e.g.
    //      ResamplerVector resamp = new ResamplerVector(5);
    // which would be appropriate if x and y are vectors with 5 columns of data.
    // The class could be more aptly named ResamplerMatrix, since you can
    // think of x and y as 2-D matricies made up of time-correlated vectors
    // in each row.
    // As previous implementations, you call the converter to convert one row
    // of vector data:
    // two row vectors and validity flags are passed by reference and are
    // updated as the converter produces new interpolated output vectors.
    //
    // There is a state variable that must be provided by the caller, a time
    // variable t that is incremented subtractively every time the converter
    // produces an interpolated output vector.  t is initially zero at the
    // start of a stream of input and output vectors, and this variable is
    // passed by reference and retains the new value.
    //
    // Once t is nonzero, it must not be altered by the caller, because the
    // next resampling involves considering what input vectors have
    // occurred since the output vector just computed.
    //
    // As the converter is called over and over, input x vectors become
    // exhausted, signified by the xValid flag.
    //
    // x vectors are assumed to contain uniformly-spaced samples spaced:
    //      dt = T1 * interpolation_factor = T2*decimation_factor
    // where T1 and T2 are the sample periods of the x and the y vectors.
    //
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

    // This method assumes that the calling application can reliably determine 
    // new values for t.
    // Applications just need to pass a reference to a zero t for the first call, 
    // and never need to increment it with the argument T2 / T1 which appear 
    // in the converter as 'dt'.
    internal class ResamplerVector
    {
        /// <summary>
        /// This is the same filter as in Resampler: tap holds 24 coefficients of one half plus the
        /// middle tap.
        /// </summary>
        const int NTAP = 49;        // Number of taps in the lowpass filter
        const int TLEN = 11;        // Number of taps in the interpolation filter
        const int NSAMP = 128;      // Number of fractional interp offsets

        // Define the filter.  The filter must be zero at multiples of NSAMP
        // in order for interpolation to work (illustrated by the next code
        // segment).
        static double[] q;      // Interpolation Filter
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

        /// <summary>
        /// Row r of c and s is the register stage and column i the vector component. Each column is
        /// filtered independently with its own history.
        /// </summary>
        double[,] c, s;                 // state vectors for real resampling
        int dim;                        // dimension of state vectors

        // Initialization routine, called whenever an instance of the
        // ResamplerVector class is created.
        internal ResamplerVector(int Dim)
        {
            dim = Dim;
            // There is no reset argument, so the registers start at zero here and only a new
            // instance clears them.
            c = new double[NTAP, dim];
            s = new double[TLEN, dim];
            // This is the same table as in Resampler, filled by the first instance that finds q
            // null.
            if (q == null)
            {
                double[] b = { 1.0000000000000e+0, 1.5995562589491e+0,
                    0.804957977599177, 0.240957757259377, 0.0378679179448809,
                    0.00233286340017477, 2.0984064598584e-05 };
                int i, j;
                q = new double[NSAMP * TLEN];
                dq = new double[NSAMP * TLEN];
                ddq = new double[NSAMP * TLEN];
                double dang = 2 * Math.PI / NSAMP / TLEN;   // angle step per filter point
                double dc, dc2;                             // sums at the point and half a step back
                // filter value at the first point
                for (j = 0, dc = 0; j < b.Length; j++)
                    dc += (j & 1) == 0 ? b[j] : -b[j];
                for (i = 0; i < NSAMP * TLEN; i++)          // for entire filter
                {
                    q[i] = dc / TLEN;
                    // calculate value at the next point
                    double ang = (i + 1) * dang - Math.PI;
                    for (j = 0, dc = 0; j < b.Length; j++)
                        dc += b[j] * Math.Cos(ang * j);
                    // calculate value half way to the next point
                    ang -= dang / 2;
                    for (j = 0, dc2 = 0; j < b.Length; j++)
                        dc2 += b[j] * Math.Cos(ang * j);
                    // estimate derivative at point
                    dq[i] = dc / TLEN - q[i];           // interpolate linearly
                    // With these values, q + dq·p + ddq·p(1 - p) gives q[i] at p = 0, the next
                    // point at p = 1 and dc2 / TLEN at p = 0.5.
                    ddq[i] = 4 * dc2 / TLEN - 2 * (dc / TLEN + q[i]);   // local parabolic
                }
            }
        }

        // Resampling routine better suited for chasing multi-dimensioned data
        // streams - does not make any attempt to load the next row of data -
        // method relies on smarter calling routine to determine when a new set
        // if time-correlated rows in x and y vectors are needed
        internal void Resample(double[] x, double[] y, ref bool xValid, 
            ref bool yValid, ref double t, double dt)
        {
            // dimension check -- this is the only time that dimension matters
            if (x.Length != y.Length || x.Length != dim || y.Length != dim)
                throw new Exception("Dimension mismatch.");

            int i, j, k;
            double sum;
            // Each call consumes at most one x row and fills at most one y row. It stops when a
            // row is needed (xValid false and t >= 1) or when y holds an unread row and t < 1. The
            // caller sets xValid after loading x and clears yValid after reading y.
            while ((xValid || t < 1) && (!yValid || t >= 1))
            {
                // SHIFT the valid source row into the state regs when t allows
                if (t >= 1 && xValid)
                {
                    // compute successive row forward incrementally
                    for (i = 0; i < dim; i++)
                    {
                        for (j = NTAP - 1; j > 0; j--)
                            c[j, i] = c[j - 1, i];
                        c[0, i] = x[i];

                        for (j = TLEN - 1; j > 0; j--)
                            s[j, i] = s[j - 1, i];
                        for (j = 0, k = NTAP - 1, sum = 0; j < k; j++, k--)
                            sum += tap[j] * (c[j, i] + c[k, i]);

                        if (j == k)
                            sum += tap[j] * c[j, i];
                        s[0, i] = sum;
                    }
                    xValid = false; // cause a new source row to be fetched on next pass
                    t -= 1;         // decrement fractional offset
                }

                // UPDATE t with computed current pass
                if (t < 1 && !yValid)   // still have t locally and haven't completed row
                {
                    // A y row is written only while yValid is false, so an unread row is never
                    // overwritten.
                    double p, p2;
                    int k0;
                    // As in Resampler, t must lie in [0, 1), giving k0 from 0 to 127 and indices
                    // up to k0 + 1280.
                    k0 = (int)Math.Floor(p = t * NSAMP);
                    p -= k0;
                    p2 = p * (1 - p);

                    for (i = 0;  i < dim; i++)
                    {
                        for (j = 0, k = k0, sum = 0; j < TLEN; j++)
                        {
                            sum += (q[k] + dq[k] * p + ddq[k] * p2) * s[j, i];
                            k += NSAMP;
                        }
                        y[i] = sum;
                    }

                    yValid = true;      // we have produced a new row
                    // With dt < 1, the next call can produce another row from the same input
                    // before a new x row is needed.
                    t += dt;            // update fractional offset by constant value
                }
            }
        }

    }
}
