/*
 * An immutable complex number with the arithmetic the filter design code needs. It supports
 * addition, multiplication, division and magnitude, and a double converts implicitly to a value
 * with zero imaginary part.
 */
using System;

namespace GARDENIA.Core.DSP
{
    public class Complex
    {
        public readonly double Real;
        public readonly double Imag;

        public Complex(double real, double imag)
        {
            Real = real;
            Imag = imag;
        }

        public double Magnitude
        {
            get { return Math.Sqrt(Real * Real + Imag * Imag); }
        }

        public static implicit operator Complex(double value)
        {
            return new Complex(value, 0);
        }

        public static Complex operator +(Complex a, Complex b)
        {
            return new Complex(a.Real + b.Real, a.Imag + b.Imag);
        }

        public static Complex operator *(Complex a, Complex b)
        {
            // (a + bi)(c + di) = (ac - bd) + (ad + bc)i; for example (1 + 2i)(3 + 4i) = -5 + 10i.
            return new Complex(a.Real * b.Real - a.Imag * b.Imag, a.Real * b.Imag + a.Imag * b.Real);
        }

        public static Complex operator /(Complex a, Complex b)
        {
            // Multiplies a by the conjugate of b, then divides by |b|^2. A zero divisor makes d
            // zero, so the parts come out infinite or NaN rather than throwing.
            double d = b.Real * b.Real + b.Imag * b.Imag;
            return new Complex((a.Real * b.Real + a.Imag * b.Imag) / d, (a.Imag * b.Real - a.Real * b.Imag) / d);
        }
    }
}
