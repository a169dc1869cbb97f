using System;

namespace GARDENIA.Core.DSP
{
    /// <summary>
    /// Biquad coefficients, H(z) = (b0 + b1 z^-1 + b2 z^-2) / (a0 + a1 z^-1 + a2 z^-2), after the
    /// usual audio EQ cookbook designs. Gains are in dB.
    /// </summary>
    public class BiQuadFilter
    {
        public double a0 { get; private set; }
        public double a1 { get; private set; }
        public double a2 { get; private set; }
        public double b0 { get; private set; }
        public double b1 { get; private set; }
        public double b2 { get; private set; }

        private BiQuadFilter(double b0_, double b1_, double b2_, double a0_, double a1_, double a2_)
        {
            b0 = b0_; b1 = b1_; b2 = b2_;
            a0 = a0_; a1 = a1_; a2 = a2_;
        }

        public static BiQuadFilter LowPass(double sr, double freq, double q)
        {
            double w0 = 2 * Math.PI * freq / sr, cos = Math.Cos(w0), alpha = Math.Sin(w0) / (2 * q);
            return new BiQuadFilter((1 - cos) / 2, 1 - cos, (1 - cos) / 2, 1 + alpha, -2 * cos, 1 - alpha);
        }

        public static BiQuadFilter HighPass(double sr, double freq, double q)
        {
            double w0 = 2 * Math.PI * freq / sr, cos = Math.Cos(w0), alpha = Math.Sin(w0) / (2 * q);
            return new BiQuadFilter((1 + cos) / 2, -(1 + cos), (1 + cos) / 2, 1 + alpha, -2 * cos, 1 - alpha);
        }

        public static BiQuadFilter PeakingEQ(double sr, double freq, double gain, double q)
        {
            double w0 = 2 * Math.PI * freq / sr;
            return Peaking(w0, Math.Sin(w0) / (2 * q), gain);
        }

        /// <summary>
        /// A peaking EQ whose bandwidth matches the analog band of the same Q: the octave bandwidth
        /// is warped the way the bilinear transform warps it.
        /// </summary>
        public static BiQuadFilter AnalogPeakingEQ(double sr, double freq, double gain, double q)
        {
            double w0 = 2 * Math.PI * freq / sr, sin = Math.Sin(w0);
            double bw = 2 / Math.Log(2) * Asinh(1 / (2 * q));
            return Peaking(w0, sin * Math.Sinh(Math.Log(2) / 2 * bw * w0 / sin), gain);
        }

        public static BiQuadFilter LowShelf(double sr, double freq, double gain, double q)
        {
            double A = Math.Pow(10, gain / 40), w0 = 2 * Math.PI * freq / sr;
            double cos = Math.Cos(w0), alpha = Math.Sin(w0) / (2 * q), s = 2 * Math.Sqrt(A) * alpha;
            return new BiQuadFilter(A * ((A + 1) - (A - 1) * cos + s), 2 * A * ((A - 1) - (A + 1) * cos), A * ((A + 1) - (A - 1) * cos - s),
                (A + 1) + (A - 1) * cos + s, -2 * ((A - 1) + (A + 1) * cos), (A + 1) + (A - 1) * cos - s);
        }

        public static BiQuadFilter HighShelf(double sr, double freq, double gain, double q)
        {
            double A = Math.Pow(10, gain / 40), w0 = 2 * Math.PI * freq / sr;
            double cos = Math.Cos(w0), alpha = Math.Sin(w0) / (2 * q), s = 2 * Math.Sqrt(A) * alpha;
            return new BiQuadFilter(A * ((A + 1) + (A - 1) * cos + s), -2 * A * ((A - 1) + (A + 1) * cos), A * ((A + 1) + (A - 1) * cos - s),
                (A + 1) - (A - 1) * cos + s, 2 * ((A - 1) - (A + 1) * cos), (A + 1) - (A - 1) * cos - s);
        }

        /// <summary>
        /// A first-order bass shelf times a first-order treble shelf, each through the bilinear
        /// transform with its corner prewarped.
        /// </summary>
        public static BiQuadFilter ToneControl(double sr, double freqBass, double boostBass, double freqTreble, double boostTreble)
        {
            double gb = DSPHelper.DecibelsToLinear(boostBass), gt = DSPHelper.DecibelsToLinear(boostTreble);
            double cb = 1 / Math.Tan(Math.PI * freqBass / sr), ct = 1 / Math.Tan(Math.PI * freqTreble / sr);
            // bass: (S + gb) / (S + 1), treble: (gt S + 1) / (S + 1), S = c (1 - z^-1) / (1 + z^-1)
            double[] nb = { cb + gb, gb - cb }, db = { cb + 1, 1 - cb };
            double[] nt = { gt * ct + 1, 1 - gt * ct }, dt = { ct + 1, 1 - ct };
            return new BiQuadFilter(nb[0] * nt[0], nb[0] * nt[1] + nb[1] * nt[0], nb[1] * nt[1],
                db[0] * dt[0], db[0] * dt[1] + db[1] * dt[0], db[1] * dt[1]);
        }

        private static BiQuadFilter Peaking(double w0, double alpha, double gain)
        {
            double A = Math.Pow(10, gain / 40), cos = Math.Cos(w0);
            return new BiQuadFilter(1 + alpha * A, -2 * cos, 1 - alpha * A, 1 + alpha / A, -2 * cos, 1 - alpha / A);
        }

        private static double Asinh(double x)
        {
            return Math.Log(x + Math.Sqrt(x * x + 1));
        }
    }
}
