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
    /// <summary>
    /// A math library for polynomials defined over the complex
    /// set.  Provides arithmetic operators and an ability to 
    /// factor itself into a complex array of zeros.  It can also be
    /// implicitly cast from a Poly.
    /// </summary>
    public class PolyC
    {
        /// <summary>
        /// Coef[i] is the coefficient of x^i, so Coef[0] is the constant term. Degree is always
        /// Coef.Length - 1, and trailing zero coefficients stay until Resize() drops them.
        /// </summary>
        public Complex[] Coef;

        public PolyC(int degree)
        {
            // A degree-n polynomial needs n + 1 coefficients, and every entry starts at the
            // default Complex value.
            Coef = new Complex[degree + 1];
        }

        /// <summary>
        /// Construct a polynomial from a complex array of zeros.
        /// </summary>
        /// <param name="a">array of zeros</param>
        public PolyC(Complex[] a)
        {
            // a[0] is not a zero but the overall gain, so the result is a[0]·(x - a[1])·…·(x -
            // a[n]). An empty array throws on a[0]. Example: {2, 1, 3} gives 2(x - 1)(x - 3), so
            // Coef = {6, -8, 2}.
            PolyC prod = new PolyC(0);
            prod.Coef[0] = a[0];
            for (int i = 1; i < a.Length; i++)
            {
                // A zero with a NaN part is skipped, so the degree equals the number of usable
                // zeros after a[0].
                if (double.IsNaN(a[i].re) || double.IsNaN(a[i].im)) 
                    continue;
                PolyC p = new PolyC(1);
                p.Coef[0] = -a[i];
                p.Coef[1] = 1;
                // With a zero gain, each product trims back to the degree-0 zero polynomial.
                prod *= p;
            }
            prod.Resize();
            Coef = prod.Coef;
        }

        /// <summary>
        /// Clone a polynomial.
        /// </summary>
        /// <returns>A copy of the polynomial.</returns>
        public PolyC Clone()
        {
            PolyC r = new PolyC(Degree);
            // Array.Clone gives r its own array in place of the one the constructor sized, so
            // resizing or reassigning one array leaves the other polynomial alone.
            r.Coef = (Complex[])Coef.Clone();
            return r;
        }

        /// <summary>
        /// Resize a polynomial to the new degree.
        /// </summary>
        /// <param name="degree">The new degree</param>
        public void Resize(int degree)
        {
            // Shrinking drops the high coefficients whatever their value. Growing pads the new
            // high terms with default values.
            if (degree == Degree)
                return;
            Complex[] newCoef = new Complex[degree + 1];
            Array.Copy(Coef, newCoef, Math.Min(newCoef.Length, Coef.Length));
            Coef = newCoef;
        }

        /// <summary>
        /// Resize a polynomial to the highest non-zero degree.
        /// </summary>
        public void Resize()
        {
            int degree = Coef.Length - 1;
            while (degree > 0 && (Coef[degree].re == 0 && Coef[degree].im == 0)) degree--;
            Resize(degree);
        }

        /// <summary>
        /// The degree of the polynomial
        /// </summary>
        public int Degree { get { return Coef.Length - 1; } }

        /// <summary>
        /// Get the polynomial with its argument negated, p(-x).
        /// </summary>
        /// <returns>p(-x)</returns>
        public PolyC Neg()
        {
            PolyC r = new PolyC(Degree);
            for (int i = 0; i < Coef.Length; i++)
                r.Coef[i] = (i & 1) == 0 ? Coef[i] : -Coef[i];
            return r;
        }

        /// <summary>
        /// Get the conjugate of the polynomial
        /// </summary>
        /// <returns>The conjugate</returns>
        public PolyC Conj()
        {
            // Only the coefficients are conjugated, so the roots of the result are the conjugates
            // of this polynomial's roots.
            PolyC r = new PolyC(Degree);
            for (int i = 0; i < Coef.Length; i++)
            {
                r.Coef[i].re = Coef[i].re;
                r.Coef[i].im = -Coef[i].im;
            }
            return r;
        }

        /// <summary>
        /// Evaluate the polynomial at a complex value of x.
        /// </summary>
        /// <param name="x">x value as Complex</param>
        /// <returns>p(x) as Complex</returns>
        public Complex Eval(Complex x)
        {
            Complex p = new Complex();
            // This is Horner's rule from the top coefficient down. Example: Coef {1, 2, 3} at x =
            // 2 gives (3·2 + 2)·2 + 1 = 17.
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
        public static PolyC operator +(PolyC a, PolyC b)
        {
            // The sum is not trimmed. If the leading terms cancel, Degree still reports the longer
            // operand's degree until Resize() is called. Subtraction behaves the same way.
            PolyC r = new PolyC(Math.Max(a.Degree, b.Degree));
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
        public static PolyC operator -(PolyC a, PolyC b)
        {
            PolyC r = new PolyC(Math.Max(a.Degree, b.Degree));
            for (int i = 0; i < a.Coef.Length; i++)
                r.Coef[i] = a.Coef[i];
            for (int i = 0; i < b.Coef.Length; i++)
                r.Coef[i] -= b.Coef[i];
            return r;
        }

        /// <summary>
        /// Multiply two polynomials.  Calls to this method could get very
        /// slow for high-order polynomials.
        /// </summary>
        /// <param name="a">polynomial a</param>
        /// <param name="b">polynomial b</param>
        /// <returns>a * b</returns>
        public static PolyC operator *(PolyC a, PolyC b)
        {
            // The convolution costs (a.Degree + 1)·(b.Degree + 1) complex multiplies. Unlike + and
            // -, the result is trimmed.
            PolyC r = new PolyC(a.Degree + b.Degree);
            for (int i = 0; i < a.Coef.Length; i++)
                for (int j = 0; j < b.Coef.Length; j++)
                    r.Coef[i + j] += a.Coef[i] * b.Coef[j];
            r.Resize();
            return r;
        }

        /// <summary>
        /// Divide two polynomials, generating a remainder.
        /// </summary>
        /// <param name="num">numerator</param>
        /// <param name="den">denominator</param>
        /// <param name="rem">remainder</param>
        /// <returns>num / den</returns>
        public static PolyC Div(PolyC num, PolyC den, out PolyC rem)
        {
            if (num == null || den == null)
            {
                rem = null;
                return null;
            }
            // When the denominator has the higher degree, the quotient is the zero polynomial and
            // the remainder is a copy of num.
            if (den.Degree > num.Degree)
            {
                rem = (PolyC)new Poly(num.Degree);
                Array.Copy(num.Coef, rem.Coef, num.Coef.Length);
                return (PolyC)new Poly(0);
            }
            PolyC q = new PolyC(num.Degree - den.Degree);
            // For a constant denominator, every coefficient is divided and the remainder is zero.
            if (den.Degree == 0)
            {
                for (int i = q.Degree; i >= 0; i--)
                    q.Coef[i] = num.Coef[i] / den.Coef[0];
                rem = new PolyC(0);
            }
            else    // No polynomial Horner.  :-(
            {
                rem = new PolyC(num.Degree);
                Array.Copy(num.Coef, rem.Coef, num.Coef.Length);
                // Every step divides by den's top coefficient, so den must not carry a zero
                // leading coefficient.
                Complex den_bottom = den.Coef[den.Degree];
                // i_top tracks the remainder's current leading term and always equals i +
                // den.Degree. Example: (x² - 1)/(x - 1) gives q = x + 1 and rem = 0.
                int i_top = num.Degree;
                for (int i = q.Degree; i >= 0; i--)
                {
                    Complex q_lead_tap = q.Coef[i] = rem.Coef[i_top] / den_bottom;
                    // Subtracting q[i]·x^i·den cancels rem[i_top], so each pass lowers the
                    // remainder's degree by one.
                    for (int j = den.Degree, k = i_top; j >= 0; j--, k--)
                        rem.Coef[k] -= q_lead_tap * den.Coef[j];
                    i_top--;
                }
                // After the loop, terms at den.Degree and above are zero up to rounding and are
                // cut off.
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
        public static PolyC operator /(PolyC a, PolyC b)
        {
            // The remainder is discarded, and null operands give a null result.
            PolyC rem;
            return Div(a, b, out rem);
        }


        /// <summary>
        /// Divide a polynomial by a scalar
        /// </summary>
        /// <param name="a">the polynomial</param>
        /// <param name="b">the scalar</param>
        /// <returns>a / b</returns>
        public static PolyC operator /(PolyC a, double b)
        {
            PolyC q = new PolyC(a.Degree);
            for (int i = a.Degree; i >= 0; i--)
                q.Coef[i] = a.Coef[i] / b;
            return q;
        }

        /// <summary>
        /// Divide a polynomial by a complex scalar
        /// </summary>
        /// <param name="a">the polynomial</param>
        /// <param name="b">the complex scalar</param>
        /// <returns>a / b</returns>
        public static PolyC operator /(PolyC a, Complex b)
        {
            PolyC q = new PolyC(a.Degree);
            for (int i = a.Degree; i >= 0; i--)
                q.Coef[i] = a.Coef[i] / b;
            return q;
        }

        /// <summary>
        /// Multiply a polynomial by a scalar
        /// </summary>
        /// <param name="a">the polynomial</param>
        /// <param name="b">the scalar</param>
        /// <returns>a * b</returns>
        public static PolyC operator *(PolyC a, double b)
        {
            // Scalar products and quotients keep a's degree even for a zero scalar, so the result
            // is not trimmed.
            PolyC q = new PolyC(a.Degree);
            for (int i = 0; i < a.Coef.Length; i++)
                q.Coef[i] = a.Coef[i] * b;
            return q;
        }

        /// <summary>
        /// Multiply a polynomial by a complex scalar
        /// </summary>
        /// <param name="a">the polynomial</param>
        /// <param name="b">the complex scalar</param>
        /// <returns>a * b</returns>
        public static PolyC operator *(PolyC a, Complex b)
        {
            PolyC q = new PolyC(a.Degree);
            for (int i = 0; i < a.Coef.Length; i++)
                q.Coef[i] = a.Coef[i] * b;
            return q;
        }

        /// <summary>
        /// Multiply a scalar by a polynomial
        /// </summary>
        /// <param name="a">the scalar</param>
        /// <param name="b">the polynomial</param>
        /// <returns>a * b</returns>
        public static PolyC operator *(double a, PolyC b)
        {
            PolyC q = new PolyC(b.Degree);
            for (int i = 0; i < b.Coef.Length; i++)
                q.Coef[i] = a * b.Coef[i];
            return q;
        }

        /// <summary>
        /// Factor a complex polynomial into its set of roots
        /// </summary>
        /// <returns>The roots as an array of Complex</returns>
        public Complex[] Factor()
        {
            // This trims the instance itself, so calling Factor or Roots changes Degree and Coef.
            Resize();       // to highest non-zero coefficient
            // A constant has no roots and yields null, not an empty array.
            if (Degree == 0)
                return null;
            int order = Coef.Length;
            Complex[] zero = new Complex[order];
            Dsp.zroots(Coef, order - 1, zero, true);
            // Slot 0 carries the leading coefficient, which is the gain the Complex[] constructor
            // reads from a[0].
            zero[0] = Coef[order - 1];
            return zero;
        }

        /// <summary>
        /// Compute the roots of the polynomial
        /// </summary>
        /// <returns>The roots as an array of Complex</returns>
        public Complex[] Roots()
        {
            // This returns the same array as Factor, including the gain at index 0, and applies
            // the same in-place trim.
            return Factor();
        }

        /// <summary>
        /// Cast a polynomial to a complex polynomial
        /// </summary>
        /// <param name="p">A polynomial</param>
        /// <returns>A complex polynomial</returns>
        public static implicit operator PolyC (Poly p)
        {
            // Imaginary parts stay at their default, and only the real parts come from p.
            PolyC np = new PolyC(p.Degree);
            for (int i = 0; i <= p.Degree; i++)
                np.Coef[i].re = p.Coef[i];
            return np;
        }

    }
}
