using System;

namespace Agilent.CommonBaseband.DspLib
{
    /// <summary>
    /// A complex number over doubles, with the arithmetic and the polar
    /// forms the DSP library and the calibrations use.
    /// </summary>
    public struct Complex
    {
        /// <summary>The base of the magnitude in <see cref="Log"/> and <see cref="Exp"/>.</summary>
        public enum LogBase { E, Ten, Db }

        /// <summary>The unit of the phase in <see cref="Log"/> and <see cref="Exp"/>.</summary>
        public enum LogAngle { Radians, Degrees }

        public double re;
        public double im;

        public Complex(double re, double im)
        {
            this.re = re;
            this.im = im;
        }

        /// <summary>
        /// A double can be used wherever a Complex is expected; its imaginary part is zero.
        /// </summary>
        public static implicit operator Complex(double x) { return new Complex(x, 0.0); }

        public static Complex operator +(Complex a, Complex b) { return new Complex(a.re + b.re, a.im + b.im); }
        public static Complex operator -(Complex a, Complex b) { return new Complex(a.re - b.re, a.im - b.im); }
        public static Complex operator -(Complex a) { return new Complex(-a.re, -a.im); }
        public static Complex operator *(Complex a, Complex b)
        {
            return new Complex(a.re * b.re - a.im * b.im, a.re * b.im + a.im * b.re);
        }
        /// <summary>
        /// Dividing by zero gives NaN or infinite parts, as double arithmetic does, rather than
        /// throwing.
        /// </summary>
        public static Complex operator /(Complex a, Complex b)
        {
            double d = b.MagSqr();
            return new Complex((a.re * b.re + a.im * b.im) / d, (a.im * b.re - a.re * b.im) / d);
        }

        /// <summary>The complex conjugate.</summary>
        public Complex Conj() { return new Complex(re, -im); }

        /// <summary>The magnitude.</summary>
        public double Mag() { return Math.Sqrt(MagSqr()); }

        /// <summary>The squared magnitude.</summary>
        public double MagSqr() { return re * re + im * im; }

        /// <summary>The principal square root.</summary>
        public Complex Sqrt()
        {
            // The larger part is sqrt((|z| + |re|) / 2), and the other part is im / 2r. For
            // example, (3, 4) gives (2, 1) and (-4, 0) gives (0, 2).
            double m = Mag();
            double r = Math.Sqrt((m + Math.Abs(re)) / 2.0);
            // r is zero only when z is zero; this check avoids dividing by zero below.
            if (r == 0.0)
                return new Complex();
            if (re >= 0.0)
                return new Complex(r, im / (2.0 * r));
            return new Complex(Math.Abs(im) / (2.0 * r), im >= 0.0 ? r : -r);
        }

        /// <summary>The logarithm: the log of the magnitude in <paramref name="logBase"/> in re (dB is 20 log10),
        /// the phase in <paramref name="angle"/> units in im.</summary>
        public Complex Log(LogBase logBase, LogAngle angle)
        {
            // Zero gives negative infinity in re. For example, (0, 10) with Db and Degrees gives
            // (20, 90).
            double m = Math.Log(Mag());
            if (logBase == LogBase.Ten)
                m /= Math.Log(10.0);
            else if (logBase == LogBase.Db)
                m *= 20.0 / Math.Log(10.0);
            double p = Math.Atan2(im, re);
            if (angle == LogAngle.Degrees)
                p *= 180.0 / Math.PI;
            return new Complex(m, p);
        }

        /// <summary>The inverse of <see cref="Log"/>: re is the log magnitude, im the phase.</summary>
        public Complex Exp(LogBase logBase, LogAngle angle)
        {
            // Undoes Log when the same units are used, so (20, 90) with Db and Degrees gives about
            // (0, 10).
            double m = re;
            if (logBase == LogBase.Ten)
                m *= Math.Log(10.0);
            else if (logBase == LogBase.Db)
                m *= Math.Log(10.0) / 20.0;
            double p = angle == LogAngle.Degrees ? im * Math.PI / 180.0 : im;
            m = Math.Exp(m);
            return new Complex(m * Math.Cos(p), m * Math.Sin(p));
        }

        public override string ToString() { return string.Format("({0}, {1})", re, im); }
    }
}
