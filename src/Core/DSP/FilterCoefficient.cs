using System;

namespace GARDENIA.Core.DSP
{
    /// <summary>
    /// A first-order (two b and two a) or second-order (three each) digital section.
    /// </summary>
    public class FilterCoefficient
    {
        public readonly double[] a;
        public readonly double[] b;

        public FilterCoefficient(double[] b_, double[] a_)
        {
            b = b_;
            a = a_;
        }

        public int order
        {
            get { return a.Length - 1; }
        }
    }

    /// <summary>
    /// Turns a section of the normalized analog low-pass prototype into a digital low-pass or
    /// high-pass section at fc: s -> 1/s for high-pass, then the bilinear transform with the
    /// cut-off prewarped, S = c (1 - z^-1) / (1 + z^-1), c = 1 / tan(pi fc / sr).
    /// </summary>
    public static class FilterCoefficientFactory
    {
        /// <summary>
        /// Low-pass k / (s - p); high-pass k s / (1 - p s).
        /// </summary>
        public static FilterCoefficient Create1stOrderFilterCoefficient(double poleReal, double k, XPFilterType type, double fc, double sr)
        {
            double c = 1 / Math.Tan(Math.PI * fc / sr), p = poleReal;
            if (type == XPFilterType.LowPass)
            {
                return new FilterCoefficient(new[] { k, k }, new[] { c - p, -c - p });
            }
            return new FilterCoefficient(new[] { k * c, -k * c }, new[] { 1 - p * c, 1 + p * c });
        }

        /// <summary>
        /// For the pole pair p, p*: low-pass k / (s^2 - 2 Re(p) s + |p|^2); high-pass
        /// k s^2 / (1 - 2 Re(p) s + |p|^2 s^2).
        /// </summary>
        public static FilterCoefficient Create2ndOrderFilterCoefficient(Complex polePair, double k, XPFilterType type, double fc, double sr)
        {
            double c = 1 / Math.Tan(Math.PI * fc / sr), c2 = c * c;
            double r = polePair.Real, m = polePair.Magnitude * polePair.Magnitude;
            if (type == XPFilterType.LowPass)
            {
                return new FilterCoefficient(new[] { k, 2 * k, k },
                    new[] { c2 - 2 * r * c + m, 2 * (m - c2), c2 + 2 * r * c + m });
            }
            return new FilterCoefficient(new[] { k * c2, -2 * k * c2, k * c2 },
                new[] { 1 - 2 * r * c + m * c2, 2 * (1 - m * c2), 1 + 2 * r * c + m * c2 });
        }
    }
}
