// The library contains the following public classes:
//  Poly:  Implements polynomial math and operations over the real set.
//         "On instantiation" the class can factor a Complex[] array and
//         return a polynomial whose zeros are described by the array.  Thus,
//         sparse groups of zeros can be "multiplied out" into low-order poly's
//         This class is defined to simplify the design of very high-order
//         real IIR filters with unknown zero conditions.
//  PolyC: Implements polynomial math and operations over the complex set
//         as well.

using System;

namespace Agilent.CommonBaseband.DspLib
{
    // Polynomial object class.  Implements standard math and functions

    /// <summary>
    /// A math library for polynomials defined over the real
    /// set.  Provides arithmetic operators and an ability to 
    /// 1) efficiently compute y = p(x) by Horner's Rule,
    /// 2) factor itself into a complex array of zeros, and
    /// 3) construct itself from a complex array of zeros.
    /// </summary>
    public class Poly
    {
        /// <summary>
        /// Coef[i] is the coefficient of x^i, lowest power first, so Coef[Degree] is the leading
        /// term; e.g. {1, 2, 3} is 1 + 2x + 3x^2.
        /// </summary>
        public double[] Coef;
        /// <summary>
        /// All degree + 1 coefficients start at zero; a degree of 0 gives the constant 0.
        /// </summary>
        public Poly(int degree)
        {
            Coef = new double[degree + 1];
        }

        /// <summary>
        /// Construct a polynomial from a complex array of zeros.
        /// </summary>
        /// <param name="a">array of zeros</param>
        public Poly(Complex[] a)
        {
            // The array uses the layout Factor and Roots return: a[0].re is the leading
            // coefficient and the rest are zeros. An empty array throws, and a zero a[0].re makes
            // the whole product the zero polynomial.
            Poly prod = new Poly(0);
            prod.Coef[0] = a[0].re;

            for (int i = 1; i < a.Length; i++)
            {
                // NaN entries are skipped; multiplying one in would turn every coefficient NaN.
                if (double.IsNaN(a[i].re) || double.IsNaN(a[i].im)) 
                    continue;
                // A zero with positive imaginary part stands for its conjugate pair and becomes
                // one real quadratic; e.g. 1 + 2i gives x^2 - 2x + 5. Entries with negative
                // imaginary part are skipped, so a pair is taken only from its upper member.
                if (a[i].im > 0)
                {
                    Poly p = new Poly(2);
                    double re = a[i].re;
                    double im = a[i].im;
                    p.Coef[0] = re * re + im * im;
                    p.Coef[1] = -2 * re;
                    p.Coef[2] = 1;
                    prod *= p;
                }
                else if (a[i].im == 0)
                {
                    // A real zero r gives the factor x - r; e.g. 3 gives -3 + x.
                    Poly p = new Poly(1);
                    p.Coef[0] = -a[i].re;
                    p.Coef[1] = 1;
                    prod *= p;
                }
            }
            // Trims any zero leading coefficients before the array is adopted.
            prod.Resize();
            Coef = prod.Coef;
        }

        /// <summary>
        /// Computes the matrix determinant of a polynomial matrix or the
        /// polynomial of a scalar matrix.  The way it works is recursive.
        /// It is the single element for a 1x1 matrix.
        /// </summary>
        /// <param name="M">The polynomial matrix.  Since the
        /// determinant of a polynomial matrix is also a polynomial, each
        /// element of M represents a pmatrix</param>
        /// <returns>The pdeterminant of the polynomial matrix.</returns>
        public static Poly Det(Poly[,] M)
        {
            // GetUpperBound gives the last index, so dim is one less than the size; a 1x1 matrix
            // has dim 0.
            int dim = M.GetUpperBound(0);

            if (dim == 0) return M[0, 0];

            // Cofactor expansion along row 0. Null entries count as zero polynomials and are
            // skipped, and det can start null because operator + treats null as zero. If every
            // row-0 entry or every minor is null, the result is null. The cost grows factorially
            // with the matrix size.
            Poly det = null;
            for (int i = 0; i <= dim; i++)
            {
                if (M[0, i] != null)
                {
                    // N is the minor with row 0 and column i removed; g1 is its next free column.
                    Poly[,] N = new Poly[dim, dim];
                    int g1 = 0;
                    for (int g0 = 0; g0 <= dim; g0++)
                    {
                        if (g0 != i)
                        {
                            for (int j = 1; j <= dim; j++)
                                N[j - 1, g1] = M[j, g0];
                            g1++;
                        }
                    }
                    // The sign alternates +, -, + along the row. A null minor makes the product
                    // null, which then adds nothing.
                    det += ((i & 1) == 0 ? 1 : -1) * M[0, i] * Det(N);
                }
            }
            return det;
        }

        /// <summary>
        /// Clone a polynomial.
        /// </summary>
        /// <returns>A copy of the polynomial.</returns>
        public Poly Clone()
        {
            // A new coefficient array, so later changes to either polynomial leave the other
            // alone.
            Poly r = new Poly(Degree);
            for (int i = 0; i < Coef.Length; i++)
                r.Coef[i] = Coef[i];
            return r;
        }

        /// <summary>
        /// Resize a polynomial to a new degree.
        /// </summary>
        /// <param name="degree">The new degree</param>
        public void Resize(int degree)
        {
            // The same degree keeps the existing array. A lower degree drops the top coefficients;
            // a higher one pads with zeros.
            if (degree == Degree)
                return;
            double[] newCoef = new double[degree + 1];
            for (int i = 0; i < newCoef.Length && i < Coef.Length; i++)
                newCoef[i] = Coef[i];
            Coef = newCoef;
        }

        /// <summary>
        /// Resize a polynomial to the highest non-zero degree.
        /// </summary>
        public void Resize()
        {
            // Stops at degree 0, so the zero polynomial keeps one zero coefficient; e.g. {1, 2, 0,
            // 0} becomes {1, 2}.
            int degree = Coef.Length - 1;
            while (degree > 0 && Coef[degree] == 0) degree--;
            Resize(degree);
        }

        /// <summary>
        /// The degree of the polynomial
        /// </summary>
        public int Degree { get{return Coef.Length-1;} }

        /// <summary>
        /// Get the polynomial with its argument negated, p(-x).
        /// </summary>
        /// <returns>p(-x)</returns>
        public Poly Neg()
        {
            // Odd powers change sign; e.g. 1 + 2x + 3x^2 becomes 1 - 2x + 3x^2.
            Poly r = new Poly(Degree);
            for (int i = 0; i < Coef.Length; i++)
                r.Coef[i] = (i & 1) == 0 ? Coef[i] : -Coef[i];
            return r;
        }

        /// <summary>
        /// Evaluate the polynomial at a given complex input.
        /// </summary>
        /// <param name="x">A complex input value</param>
        /// <returns>The complex output of the polynomial</returns>
        public Complex Eval(Complex x)
        {
            Complex p = new Complex();
            // Horner's rule from the leading coefficient down; e.g. {1, 2, 3} at x = 2 gives (3*2
            // + 2)*2 + 1 = 17.
            for (int i = Degree; i >= 0; i--)
                p = x * p + Coef[i];
            return p;
        }

        /// <summary>
        /// Evaluate the polynomial at a given real input.
        /// </summary>
        /// <param name="x">A real input value</param>
        /// <returns>The real output of the polynomial</returns>
        public double Eval(double x)
        {
            double p = 0;
            for (int i = Degree; i >= 0; i--)
                p = x * p + Coef[i];
            return p;
        }

        /// <summary>
        /// Add two polynomials together.
        /// </summary>
        /// <param name="a">polynomial a</param>
        /// <param name="b">polynomial b</param>
        /// <returns>a + b</returns>
        public static Poly operator +(Poly a, Poly b)
        {
            // A null operand is the zero polynomial, and two nulls give null. Otherwise the result
            // is always a new object, never an operand.
            if (a == null)
                return b == null ? null : b.Clone();
            if (b == null)
                return a.Clone();
            // The sum is not trimmed, so cancelling leading terms leave a zero leading
            // coefficient; e.g. (x^2 + 1) + (-x^2) still has Degree 2.
            Poly r = new Poly(Math.Max(a.Degree, b.Degree));
            for (int i = 0; i < a.Coef.Length; i++)
                r.Coef[i] = a.Coef[i];
            for (int i = 0; i < b.Coef.Length; i++)
                r.Coef[i] += b.Coef[i];
            return r;
        }

        /// <summary>
        /// Subtract two polynomials.
        /// </summary>
        /// <param name="a">polynomial a</param>
        /// <param name="b">polynomial b</param>
        /// <returns>a - b</returns>
        public static Poly operator -(Poly a, Poly b)
        {
            if (b == null)
                return a.Clone();
            // A null a gives -b. As with +, cancelling leading terms are not trimmed.
            Poly r = new Poly(Math.Max(a == null ? 0 : a.Degree, b.Degree));
            for (int i = 0; i < b.Coef.Length; i++)
                r.Coef[i] = -b.Coef[i];
            if (a == null)
                return r;
            for (int i = 0; i < a.Coef.Length; i++)
                r.Coef[i] += a.Coef[i];
            return r;
        }

        /// <summary>
        /// Multiply two polynomials.  Calls to this method could get very
        /// slow for high-order polynomials.
        /// </summary>
        /// <param name="a">polynomial a</param>
        /// <param name="b">polynomial b</param>
        /// <returns>a * b</returns>
        public static Poly operator *(Poly a, Poly b)
        {
            // Null stands for the zero polynomial, so a null factor gives null.
            if (a == null || b == null)
                return null;
            Poly r = new Poly(a.Degree + b.Degree);
            for (int i = 0; i < a.Coef.Length; i++)
                for (int j = 0; j < b.Coef.Length; j++)
                    r.Coef[i + j] += a.Coef[i] * b.Coef[j];
            // Trims zero leading coefficients, e.g. when a factor is the zero polynomial.
            r.Resize();
            return r;
        }

        /// <summary>
        /// Divide two polynomials, generating a remainder.
        /// </summary>
        /// <param name="num">polynomial numerator</param>
        /// <param name="den">polynomial denominator</param>
        /// <param name="rem">remainder</param>
        /// <returns>num / den</returns>
        public static Poly Div(Poly num, Poly den, out Poly rem)
        {
            if (num == null || den == null)
            {
                rem = null;
                return null;
            }
            // A lower-degree numerator gives quotient 0, with a copy of the numerator as the
            // remainder.
            if (den.Degree > num.Degree)
            {
                rem = new Poly(num.Degree);
                Array.Copy(num.Coef, rem.Coef, num.Coef.Length);
                return new Poly(0);
            }
            Poly q = new Poly(num.Degree - den.Degree);
            // A constant divisor just scales every coefficient; q has the numerator's degree here,
            // so all of num is covered. A zero constant gives Infinity or NaN, not an exception.
            if (den.Degree == 0)
            {
                for (int i = q.Degree; i >= 0; i--)
                    q.Coef[i] = num.Coef[i] / den.Coef[0];
                rem = new Poly(0);
            }
            else    // No polynomial Horner.  :-(
            {
                rem = new Poly(num.Degree);
                Array.Copy(num.Coef, rem.Coef, num.Coef.Length);
                // Divides by den's top stored coefficient, which must be nonzero; den is not
                // trimmed here.
                double den_bottom = den.Coef[den.Degree];
                int i_top = num.Degree;
                for (int i = q.Degree; i >= 0; i--)
                {
                    // Example: (x^2 - 1) / (x - 1) gives q1 = 1, leaving x - 1, then q0 = 1,
                    // leaving 0, so q = 1 + x.
                    double q_lead_tap = q.Coef[i] = rem.Coef[i_top] / den_bottom;
                    for (int j = den.Degree, k = i_top; j >= 0; j--, k--)
                        rem.Coef[k] -= q_lead_tap * den.Coef[j];
                    i_top--;
                }
                // Each step zeroes rem.Coef[i_top] in exact arithmetic, so only the low den.Degree
                // coefficients can be nonzero and the rest are cut off.
                rem.Resize(den.Degree - 1);
            }
            return q;
        }
        
        /// <summary>
        /// Divide two polynomials.  The remainder is discarded.
        /// </summary>
        /// <param name="a">numerator</param>
        /// <param name="b">denominator</param>
        /// <returns>a / b</returns>
        public static Poly operator /(Poly a, Poly b)
        {
            Poly rem;
            return Div(a, b, out rem);
        }

        /// <summary>
        /// Divide a polynomial by a scalar.
        /// </summary>
        /// <param name="a">polynomial a</param>
        /// <param name="b">scalar b</param>
        /// <returns>a / b</returns>
        public static Poly operator /(Poly a, double b)
        {
            // A zero b gives Infinity or NaN coefficients rather than an exception.
            Poly q = new Poly(a.Degree);
            for (int i = a.Degree; i >= 0; i--)
                q.Coef[i] = a.Coef[i] / b;
            return q;
        }

        /// <summary>
        /// Multiply a polynomial by a scalar
        /// </summary>
        /// <param name="a">polynomial a</param>
        /// <param name="b">scalar b</param>
        /// <returns>a * b</returns>
        public static Poly operator *(Poly a, double b)
        {
            // A zero scalar yields null, the same zero-polynomial convention as Poly * Poly.
            if (a == null || b == 0)
                return null;
            Poly q = new Poly(a.Degree);
            for (int i = 0; i < a.Coef.Length; i++)
                q.Coef[i] = a.Coef[i] * b;
            return q;
        }

        /// <summary>
        /// Multiply a scalar by a polynomial.
        /// </summary>
        /// <param name="a">scalar a</param>
        /// <param name="b">polynomial b</param>
        /// <returns>a * b</returns>
        public static Poly operator *(double a, Poly b)
        {           
            if (a == 0 || b == null)
                return null;
            Poly q = new Poly(b.Degree);
            for (int i = 0; i < b.Coef.Length; i++)
                q.Coef[i] = a * b.Coef[i];
            return q;
        }

        /// <summary>
        /// Factor a polynomial into its roots.  Returns a complex array of
        /// roots and the leading coeffcient.
        /// </summary>
        /// <returns>a complex array of roots; the leading coefficient comes first</returns>
        public Complex[] Factor()
        {
            // One slot per coefficient: slot 0 gets the leading coefficient, and slots 1 to Degree
            // take what Dsp.zrhqr leaves at indices 1 onward. Unlike Roots, this neither trims
            // zero leading coefficients first nor drops roots with negative imaginary part.
            int order = Coef.Length;
            Complex[] zero = new Complex[order];			// Returned value, zeros to multiply out.
            double[] wr = new double[order];				// place for real part of complex zeros
            double[] wi = new double[order];				// place for imag part of complex zeros
            Dsp.zrhqr(Coef, order-1, wr, wi);
            zero[0].re = Coef[order-1];
            for (int j=1;j<order;j++)
            {
                zero[j].re = wr[j];
                zero[j].im = wi[j];
            }
            return zero;
        }

        /// <summary>
        /// Compute the derivative of a polynomial
        /// </summary>
        /// <returns>The derivative polynomial</returns>
        public Poly Derivative()
        {
            int degree = Degree;
            // A constant's derivative is the degree-0 zero polynomial; e.g. 1 + 2x + 3x^2 gives 2
            // + 6x.
            Poly output = new Poly(degree > 0 ? degree - 1 : 0);
            for (int i = 1; i <= degree; i++)
                output.Coef[i - 1] = Coef[i] * i;
            return output;
        }

        /// <summary>
        /// Compute the roots of the polynomial
        /// </summary>
        /// <returns>The roots as an array of Complex</returns>
        public Complex[] Roots()
        {
            // Trims this polynomial in place, so its Coef array may be replaced.
            Resize();       // to highest non-zero coefficient
            // A constant has no roots; the array holds just the constant in the
            // leading-coefficient slot.
            if (Degree == 0)
            {
                Complex[] v = new Complex[1];
                v[0] = new Complex(Coef[0], 0);
                return v;
            }
            int lim = Coef.Length, i, j;
            double[] wr = new double[lim];
            double[] wi = new double[lim];
            Dsp.zrhqr(Coef, lim - 1, wr, wi);
            // The output has one slot for the leading coefficient plus every root with nonnegative
            // imaginary part; e.g. x^2 + 1 with roots ±i gives {1, i}. This is the layout the
            // Complex[] constructor reads.
            int num_conj = lim;
            for (i = 1; i < lim; i++)
                if (wi[i] < 0)
                    num_conj--;
            Complex[] output = new Complex[num_conj];
            for (i = j = 1; i < lim; i++)
            {
                if (wi[i] >= 0)
                    output[j++] = new Complex(wr[i], wi[i]);
            }
            output[0] = new Complex(Coef[lim - 1], 0);
            return output;
        }
    }
}
