using System;
using MathNet.Numerics;
using MathNet.Numerics.IntegralTransforms;
using MathNet.Numerics.LinearAlgebra;
using NComplex = System.Numerics.Complex;

namespace Agilent.CommonBaseband.DspLib
{
    /// <summary>
    /// Signal-processing routines of the DSP library: FFTs, windows, standard responses,
    /// equal-ripple design, LU solving and polynomial roots.
    /// </summary>
    /// <remarks>
    /// FFT conventions: direction 1 is the forward transform, with exp(-j2pi nk/N), and -1 the inverse,
    /// with exp(+j2pi nk/N); neither is scaled, except the real inverse, which returns N/2 times the
    /// sequence. The packed real layout holds the DC value in element 0, the Nyquist value in element 1,
    /// and bin k (0 &lt; k &lt; N/2) as re, im in elements 2k, 2k+1.
    /// </remarks>
    public static class Dsp
    {
        /// <summary>The standard frequency-response shapes of <see cref="FilterStdResponse"/>.</summary>
        public enum FilterTypes
        {
            /// <summary>Nyquist: 1 to a(1-alpha), the four-term sine-series transition through 1/2 at a, 0 from a(1+alpha).</summary>
            Nyquist
        }

        /// <summary>In-place FFT of <paramref name="n"/> complex points.</summary>
        public static void fft(Complex[] data, int n, int isign)
        {
            // Only the first n points are transformed; the rest of data is left as it was.
            NComplex[] x = new NComplex[n];
            for (int i = 0; i < n; i++)
                x[i] = new NComplex(data[i].re, data[i].im);
            Transform(x, isign);
            for (int i = 0; i < n; i++)
                data[i] = new Complex(x[i].Real, x[i].Imaginary);
        }

        /// <summary>In-place FFT of <paramref name="n"/> complex points held as re, im pairs.</summary>
        public static void fft(double[] data, int n, int isign)
        {
            NComplex[] x = new NComplex[n];
            for (int i = 0; i < n; i++)
                x[i] = new NComplex(data[2 * i], data[2 * i + 1]);
            Transform(x, isign);
            for (int i = 0; i < n; i++)
            {
                data[2 * i] = x[i].Real;
                data[2 * i + 1] = x[i].Imaginary;
            }
        }

        /// <summary>The FFT of the whole array, as a new array.</summary>
        public static Complex[] fft(Complex[] data, int isign)
        {
            Complex[] result = (Complex[])data.Clone();
            fft(result, result.Length, isign);
            return result;
        }

        /// <summary>In-place FFT of <paramref name="n"/> real points: forward gives the packed layout, inverse takes it.</summary>
        public static void FftReal(double[] data, int n, int isign)
        {
            // Forward packs N/2 + 1 bins into N doubles; DC and Nyquist are real, so they share
            // elements 0 and 1. For n = 8, element 1 holds bin 4 and elements 2 to 7 hold bins 1
            // to 3.
            if (isign >= 0)
            {
                Complex[] x = FftReal(SubArray(data, n));
                data[0] = x[0].re;
                data[1] = x[n / 2].re;
                for (int k = 1; k < n / 2; k++)
                {
                    data[2 * k] = x[k].re;
                    data[2 * k + 1] = x[k].im;
                }
            }
            else
            {
                Complex[] x = new Complex[n / 2 + 1];
                x[0] = data[0];
                x[n / 2] = data[1];
                for (int k = 1; k < n / 2; k++)
                    x[k] = new Complex(data[2 * k], data[2 * k + 1]);
                // data must hold at least n elements.
                Array.Copy(FftReal(x), data, n);
            }
        }

        /// <summary>Forward FFT of a real sequence of even length N: bins 0 to N/2.</summary>
        public static Complex[] FftReal(double[] data)
        {
            int n = data.Length;
            NComplex[] x = new NComplex[n];
            for (int i = 0; i < n; i++)
                x[i] = data[i];
            Transform(x, 1);
            Complex[] result = new Complex[n / 2 + 1];
            for (int k = 0; k <= n / 2; k++)
                result[k] = new Complex(x[k].Real, x[k].Imaginary);
            return result;
        }

        /// <summary>Inverse FFT of bins 0 to N/2 of a real sequence: N/2 times the N-point sequence.</summary>
        public static double[] FftReal(Complex[] data)
        {
            // Rebuilds the conjugate-symmetric spectrum so that the inverse is real. The imaginary
            // parts of bins 0 and N/2 are dropped.
            int half = data.Length - 1, n = 2 * half;
            NComplex[] x = new NComplex[n];
            for (int k = 0; k <= half; k++)
            {
                x[k] = new NComplex(data[k].re, data[k].im);
                if (k > 0 && k < half)
                    x[n - k] = NComplex.Conjugate(x[k]);
            }
            x[0] = data[0].re;
            x[half] = data[half].re;
            Transform(x, -1);
            double[] result = new double[n];
            for (int i = 0; i < n; i++)
                result[i] = x[i].Real / 2.0;
            return result;
        }

        static void Transform(NComplex[] x, int isign)
        {
            // Neither direction is scaled, so a forward pass followed by an inverse pass
            // multiplies the data by N.
            if (isign >= 0)
                Fourier.Forward(x, FourierOptions.NoScaling);
            else
                Fourier.Inverse(x, FourierOptions.NoScaling);
        }

        static double[] SubArray(double[] data, int n)
        {
            double[] x = new double[n];
            Array.Copy(data, x, n);
            return x;
        }

        /// <summary>
        /// Delays a response by <paramref name="delay"/> samples: bins 0 to n-1 (re, im pairs) of a
        /// 2n-point spectrum are turned by exp(-j pi k delay / n).
        /// </summary>
        public static void ApplyPhaseRamp(double[] resp, int n, double delay)
        {
            // Bin 0 has no phase to turn. For example, with delay 1 and n 4, bin 2 is turned by
            // -pi/2.
            for (int k = 1; k < n; k++)
            {
                double ph = -Math.PI * k * delay / n;
                double c = Math.Cos(ph), s = Math.Sin(ph);
                double re = resp[2 * k], im = resp[2 * k + 1];
                resp[2 * k] = re * c - im * s;
                resp[2 * k + 1] = re * s + im * c;
            }
        }

        /// <summary>
        /// Fills <paramref name="taps"/>[0..n) with a window of the given shape, <paramref name="width"/> samples wide
        /// and centred at <paramref name="center"/>, zero outside, scaled so that the taps add up to <paramref name="scale"/>.
        /// Shapes: 2 Hann, 4 Gaussian (3 dB bandwidth 2.2469 / width), 5 flat top (3 dB bandwidth 3.9112 / width).
        /// </summary>
        /// <param name="flags">No flags are defined; callers pass 0.</param>
        public static void Window(double[] taps, int n, int shape, int flags, double scale, double width, double center)
        {
            if (shape == 5)
                width *= 3.724727078232252 / 3.9111788817913444;     // the flat top's 3 dB bandwidth is 3.7247 / its full width
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                double x = (i - center) / width;       // -1/2 to 1/2 across the window
                double w = 0;
                // Taps farther than width/2 from center stay zero. With width 10 and center 50,
                // only i from 45 to 55 are nonzero.
                if (Math.Abs(x) <= 0.5)
                {
                    double c = Math.Cos(2 * Math.PI * x);
                    switch (shape)
                    {
                        case 2:
                            w = 0.5 + 0.5 * c;
                            break;
                        case 4:
                            double sigma = Math.Sqrt(Math.Log(2)) / (Math.PI * 2.2469376248225035);
                            w = Math.Exp(-0.5 * x * x / (sigma * sigma));
                            break;
                        case 5:
                            w = 0.21557895 + 0.41663158 * c + 0.277263158 * Math.Cos(4 * Math.PI * x)
                                + 0.083578947 * Math.Cos(6 * Math.PI * x) + 0.006947368 * Math.Cos(8 * Math.PI * x);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("shape");
                    }
                }
                taps[i] = w;
                sum += w;
            }
            // The taps are divided by their sum, so a window with no nonzero tap gives NaN taps.
            for (int i = 0; i < n; i++)
                taps[i] *= scale / sum;
        }

        /// <summary>
        /// A standard response sampled at bins 0 to n-1; for <see cref="FilterTypes.Nyquist"/>, <paramref name="a"/> is the
        /// half-amplitude bin and <paramref name="alpha"/> the roll-off.
        /// </summary>
        public static double[] FilterStdResponse(FilterTypes type, double a, double alpha, int n)
        {
            // type is not examined; every type maps to the ShortNyquist shape.
            return Agilent.CommonBaseband.HWControl.FilterStandard.FilterStdResponse(
                Agilent.CommonBaseband.HWControl.FilterStandard.FilterShapes.ShortNyquist, a, alpha, n);
        }

        /// <summary>
        /// Equal-ripple (Remez exchange) design of a symmetric filter: finds A[0..degree] so that
        /// A[0] + 2 sum A[j] cos(j w) meets <paramref name="spec"/> on the grid w = pi k / gridSize (k = 0..gridSize)
        /// with the least peak of weight * error. Points of weight 0 are not fitted.
        /// </summary>
        /// <param name="peakError">The peak weighted error.</param>
        /// <param name="err">The weighted error at each grid point.</param>
        public static void Remez2(double[] spec, double[] weight, int gridSize, double[] A, int degree, ref double peakError, double[] err)
        {
            // Only grid points with positive weight take part, and at least degree + 2 of them are
            // needed for the extremal set.
            int[] grid = Array.FindAll(Range(gridSize + 1), k => weight[k] > 0);
            int r = degree + 2;
            if (grid.Length < r)
                throw new ArgumentException("Remez2: fewer weighted grid points than the filter has degrees of freedom.");
            int[] ext = new int[r];
            // The starting extremal points are spread evenly over the weighted grid, including
            // both ends. With 11 points and r = 3, this picks grid indices 0, 5 and 10.
            for (int i = 0; i < r; i++)
                ext[i] = grid[(int)((long)i * (grid.Length - 1) / (r - 1))];

            double delta = 0;
            for (int iter = 0; iter < 100; iter++)
            {
                // Solve sum c_j cos(j w_i) + (-1)^i delta / W_i = D_i at the extremal set.
                Matrix<double> m = Matrix<double>.Build.Dense(r, r);
                Vector<double> d = Vector<double>.Build.Dense(r);
                for (int i = 0; i < r; i++)
                {
                    double w = Math.PI * ext[i] / gridSize;
                    for (int j = 0; j <= degree; j++)
                        m[i, j] = Math.Cos(j * w);
                    // The last unknown is the ripple delta, with a sign that alternates across the
                    // points and a scale of 1/weight.
                    m[i, r - 1] = ((i & 1) == 0 ? 1.0 : -1.0) / weight[ext[i]];
                    d[i] = spec[ext[i]];
                }
                Vector<double> c = m.Solve(d);
                delta = Math.Abs(c[r - 1]);
                A[0] = c[0];
                // Each coefficient after j = 0 is halved to match the A[0] + 2 sum A[j] cos form.
                for (int j = 1; j <= degree; j++)
                    A[j] = c[j] / 2;

                peakError = WeightedError(spec, weight, gridSize, c, degree, err);

                // New extremal set: the largest error of each run of one sign, so that the signs alternate.
                var found = new System.Collections.Generic.List<int>();
                foreach (int k in grid)
                {
                    // A point with zero error neither starts nor breaks a run.
                    if (err[k] == 0)
                        continue;
                    int last = found.Count - 1;
                    if (last >= 0 && Math.Sign(err[found[last]]) == Math.Sign(err[k]))
                    {
                        if (Math.Abs(err[k]) > Math.Abs(err[found[last]]))
                            found[last] = k;
                    }
                    else
                        found.Add(k);
                }
                // Extra extrema are dropped from whichever end has the smaller error, so the signs
                // still alternate.
                while (found.Count > r)
                    found.RemoveAt(Math.Abs(err[found[0]]) < Math.Abs(err[found[found.Count - 1]]) ? 0 : found.Count - 1);
                // Stops when fewer than r extrema remain or when the peak error is within a
                // relative 1e-9 of delta (equiripple). A and peakError hold the last solve, even
                // if all 100 iterations run.
                if (found.Count < r || peakError - delta <= 1e-9 * Math.Max(peakError, 1e-300))
                    break;
                ext = found.ToArray();
            }
        }

        static int[] Range(int n)
        {
            int[] x = new int[n];
            for (int i = 0; i < n; i++)
                x[i] = i;
            return x;
        }

        static double WeightedError(double[] spec, double[] weight, int gridSize, Vector<double> c, int degree, double[] err)
        {
            double peak = 0;
            for (int k = 0; k <= gridSize; k++)
            {
                double w = Math.PI * k / gridSize, h = 0;
                for (int j = 0; j <= degree; j++)
                    h += c[j] * Math.Cos(j * w);
                err[k] = weight[k] * (spec[k] - h);
                peak = Math.Max(peak, Math.Abs(err[k]));
            }
            return peak;
        }

        /// <summary>LU decomposition in place of the n x n matrix <paramref name="a"/>, with partial pivoting.</summary>
        /// <param name="indx">The row exchanged with each row.</param>
        /// <param name="d">+1 or -1, as the number of row exchanges is even or odd.</param>
        public static void Ludcmp(double[,] a, int n, int[] indx, out double d)
        {
            // Whole rows are swapped, so the multipliers already stored below the diagonal move
            // with their rows, as Lubksb expects.
            d = 1.0;
            for (int k = 0; k < n; k++)
            {
                int p = k;
                for (int i = k + 1; i < n; i++)
                    if (Math.Abs(a[i, k]) > Math.Abs(a[p, k]))
                        p = i;
                // An exact zero pivot means the column is zero from row k down, so the matrix is
                // singular.
                if (a[p, k] == 0.0)
                    throw new ArithmeticException("Ludcmp: singular matrix.");
                // indx[k] equals k when no exchange was made.
                indx[k] = p;
                if (p != k)
                {
                    for (int j = 0; j < n; j++)
                    {
                        double t = a[k, j];
                        a[k, j] = a[p, j];
                        a[p, j] = t;
                    }
                    d = -d;
                }
                for (int i = k + 1; i < n; i++)
                {
                    // L overwrites the entries it eliminates; its unit diagonal is implicit.
                    a[i, k] /= a[k, k];
                    for (int j = k + 1; j < n; j++)
                        a[i, j] -= a[i, k] * a[k, j];
                }
            }
        }

        /// <summary>Solves a x = b in place of <paramref name="b"/>, with <paramref name="a"/> and <paramref name="indx"/> from <see cref="Ludcmp"/>.</summary>
        public static void Lubksb(double[,] a, int n, int[] indx, double[] b)
        {
            // The exchanges are replayed in the order they were made, so b is permuted like the
            // rows of a.
            for (int k = 0; k < n; k++)
            {
                double t = b[indx[k]];
                b[indx[k]] = b[k];
                b[k] = t;
            }
            for (int i = 0; i < n; i++)
                for (int j = 0; j < i; j++)
                    b[i] -= a[i, j] * b[j];
            for (int i = n - 1; i >= 0; i--)
            {
                for (int j = i + 1; j < n; j++)
                    b[i] -= a[i, j] * b[j];
                b[i] /= a[i, i];
            }
        }

        /// <summary>Roots of the real polynomial a[0] + a[1] x + ... + a[m] x^m, in rtr[1..m] and rti[1..m].</summary>
        public static void zrhqr(double[] a, int m, double[] rtr, double[] rti)
        {
            double[] coef = new double[m + 1];
            // FindRoots treats its whole array as the polynomial, so a is cut to exactly m + 1
            // coefficients.
            Array.Copy(a, coef, m + 1);
            NComplex[] roots = FindRoots.Polynomial(coef);
            // Results are 1-based, and index 0 is not written, so rtr and rti must each hold m + 1
            // elements.
            for (int j = 1; j <= m; j++)
            {
                rtr[j] = roots[j - 1].Real;
                rti[j] = roots[j - 1].Imaginary;
            }
        }

        /// <summary>Roots of the complex polynomial a[0] + a[1] x + ... + a[m] x^m, in roots[1..m], as the eigenvalues of
        /// its companion matrix, then polished by Newton's method if asked.</summary>
        public static void zroots(Complex[] a, int m, Complex[] roots, bool polish)
        {
            // The companion matrix has ones below the diagonal and -a[i]/a[m] in the last column;
            // its eigenvalues are the roots. a[m] must be nonzero.
            Matrix<NComplex> companion = Matrix<NComplex>.Build.Dense(m, m);
            NComplex lead = new NComplex(a[m].re, a[m].im);
            for (int i = 0; i < m; i++)
            {
                companion[i, m - 1] = -new NComplex(a[i].re, a[i].im) / lead;
                if (i > 0)
                    companion[i, i - 1] = 1;
            }
            MathNet.Numerics.LinearAlgebra.Vector<NComplex> eig = companion.Evd().EigenValues;
            for (int j = 1; j <= m; j++)
            {
                NComplex x = eig[j - 1];
                // Each Newton step is x -= p(x) / p'(x), for at most 8 steps. Horner's rule gives
                // p and p' in a single pass.
                for (int iter = 0; polish && iter < 8; iter++)
                {
                    NComplex p = 0, dp = 0;
                    for (int i = m; i >= 0; i--)
                    {
                        dp = dp * x + p;
                        p = p * x + new NComplex(a[i].re, a[i].im);
                    }
                    // A zero derivative, such as at a repeated root, stops polishing that root.
                    if (dp == NComplex.Zero)
                        break;
                    x -= p / dp;
                }
                roots[j] = new Complex(x.Real, x.Imaginary);
            }
        }
    }
}
