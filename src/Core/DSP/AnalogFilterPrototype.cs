/*
 * Describes normalized analog filter prototypes by their poles and a normalizing constant k, and
 * builds Bessel, Butterworth and Linkwitz-Riley sets from first to eighth order. Odd orders carry
 * one real pole in singlePole plus polePairs, while even orders use polePairs alone. Each
 * polePairs entry counts for two poles, as the entry counts show: order 4 has two entries and
 * order 8 has four. Butterworth and Linkwitz-Riley prototypes keep the default k of 1.0, while the
 * Bessel ones pass their own k.
 */
namespace GARDENIA.Core.DSP
{
    public class AnalogFilterPrototype
    {
        public const double DefaultK = 1.0;
        /// <summary>
        /// Not set by the constructor that takes only pole pairs.
        /// </summary>
        public readonly Complex singlePole;
        /// <summary>
        /// Null when only a real pole is given.
        /// </summary>
        public readonly Complex[] polePairs;
        /// <summary>
        /// Every constructor assigns this field, so DefaultK applies only when a caller leaves k
        /// out.
        /// </summary>
        public readonly double k = DefaultK; //Normalizing Constant K

        public AnalogFilterPrototype(double poleReal, double k=DefaultK)
        {
            singlePole = new Complex(poleReal, 0);
            this.k = k;
        }

        public AnalogFilterPrototype(Complex[] polePairs, double k=DefaultK)
        {
            this.polePairs = polePairs;
            this.k = k;
        }

        public AnalogFilterPrototype(double poleReal, Complex[] polePairs, double k = DefaultK)
        {
            singlePole = new Complex(poleReal, 0);
            this.polePairs = polePairs;
            this.k = k;
        }

        public void UpdatePFilterFreqResp(XPFilterType type, double fc, double sr, FreqResp freqResp)
        {
            System.Diagnostics.Debug.Assert(type == XPFilterType.HighPass || type == XPFilterType.LowPass);

            freqResp.Reset();
        }
    }

    /// <summary>
    /// The order constants feed the Butterworth angle formula: pole m of an order-N filter sits at
    /// -cos((2m-1)π/2N) + j·sin((2m-1)π/2N).
    /// </summary>
    public class AnalogFilterPrototyperFactory
    {
        // Odd order using single (p1=k)
        // No single pole(1st order) for 2nd fiter, using PolePairs.
        private const int Order4th = 4;
        private const int Order6th = 6;
        private const int Order8th = 8;
        // Even order using k normalize constant
        public static AnalogFilterPrototype Create1stOrderButterworthFilter()
        {
            //Normalizing Constant K=Pproduct (=Pfirst)
            double poleFirst = -1;
            // One real pole at -1, with k left at 1.0.
            return new AnalogFilterPrototype(poleFirst);
        }

        public static AnalogFilterPrototype Create2ndOrderBesselFilter()
        {
            //No single pole for 2nd order filter
            Complex[] polePairs = { new Complex(-1.1016013305921617, 0.6360098247570346) };//Normalized by .k
            // Unlike the Butterworth sets, Bessel prototypes supply an explicit k together with
            // their pole values.
            return new AnalogFilterPrototype(polePairs, 1.618033988749895);
        }

        public static AnalogFilterPrototype Create2ndOrderButterworthFilter()
        {
            // The order-2 Butterworth pair at angle π/4: -0.7071 + j0.7071.
            Complex[] polePairs = { new Complex(-System.Math.Sqrt(2) / 2, System.Math.Sqrt(2) / 2) };
            return new AnalogFilterPrototype(polePairs);
        }

        public static AnalogFilterPrototype Create2ndOrderLinkwitzRileyFilter()
        {
            // The entry -1 + j0 stands for a double real pole at -1, which is the first-order
            // Butterworth pole squared.
            Complex[] polePairs = { new Complex(-1, 0) };
            return new AnalogFilterPrototype(polePairs);
        }

        public static AnalogFilterPrototype Create3rdOrderBesselFilter()
        {
            double poleFirst = -1.3226757999104441;
            Complex[] polePairs = { new Complex(-1.0474091610089349, 0.9992644362806367) };//Normalized by .k
            return new AnalogFilterPrototype(poleFirst, polePairs, 2.7717932746063267);
        }

        public static AnalogFilterPrototype Create3rdOrderButterworthFilter()
        {
            // A real pole at -1 plus the pair at angle π/3: -0.5 + j0.8660.
            double poleFirst = -1.0;
            Complex[] polePairs = { new Complex(-1 / 2.0, System.Math.Sqrt(3) / 2) };
            return new AnalogFilterPrototype(poleFirst, polePairs);
        }

        public static AnalogFilterPrototype Create4thOrderBesselFilter()
        {
            Complex[] polePairs = { new Complex(-0.995208764350273, 1.2571057394546654),
                                    new Complex(-1.370067830551444, 0.41024971749375194) };//Normalized by .k
            return new AnalogFilterPrototype(polePairs, 5.258199010244166);
        }

        public static AnalogFilterPrototype Create4thOrderButterworthFilter()
        {
            // Angles 3π/8 and π/8 give about -0.3827 + j0.9239 and -0.9239 + j0.3827.
            Complex[] polePairs = { new Complex(-System.Math.Cos(3 * System.Math.PI / (2 * Order4th)), System.Math.Sin(3 * System.Math.PI / (2 * Order4th))),
                                    new Complex(-System.Math.Cos(System.Math.PI / (2 * Order4th)), System.Math.Sin(System.Math.PI / (2 * Order4th))) };
            return new AnalogFilterPrototype(polePairs);
        }

        public static AnalogFilterPrototype Create4thOrderLinkwitzRileyFilter()
        {
            // Order-4 Linkwitz-Riley repeats the order-2 Butterworth pair, so the two entries are
            // identical.
            Complex[] polePairs = { new Complex(-System.Math.Sqrt(2) / 2, System.Math.Sqrt(2) / 2),
                                    new Complex(-System.Math.Sqrt(2) / 2, System.Math.Sqrt(2) / 2) };
            return new AnalogFilterPrototype(polePairs);
        }

        public static AnalogFilterPrototype Create6thOrderBesselFilter()
        {
            Complex[] polePairs = { new Complex(-0.9306565229468584, 1.6618632689425903),
                                    new Complex(-1.3818580975965635, 0.9714718907115708),
                                    new Complex(-1.5714904036160302, 0.3208963742226236) };
            return new AnalogFilterPrototype(polePairs, 26.62976888914561);
        }

        public static AnalogFilterPrototype Create6thOrderButterworthFilter()
        {
            // Angles 5π/12, 3π/12 and π/12 give about -0.2588 + j0.9659, -0.7071 + j0.7071 and
            // -0.9659 + j0.2588.
            Complex[] polePairs = {new Complex(-System.Math.Cos(5 * System.Math.PI / (2 * Order6th)), System.Math.Sin(5 * System.Math.PI / (2 * Order6th))),
                                   new Complex(-System.Math.Cos(3 * System.Math.PI / (2 * Order6th)), System.Math.Sin(3 * System.Math.PI / (2 * Order6th))),
                                   new Complex(-System.Math.Cos(System.Math.PI / (2 * Order6th)), System.Math.Sin(System.Math.PI / (2 * Order6th))) };
            return new AnalogFilterPrototype(polePairs);
        }

        public static AnalogFilterPrototype Create6thOrderLinkwitzRileyFilter()
        {
            // Repeats the order-3 Butterworth poles: the -0.5 + j0.8660 pair appears twice, and
            // the real pole -1 is doubled into the -1 + j0 entry.
            Complex[] polePairs = { new Complex(-1 / 2.0, System.Math.Sqrt(3) / 2),
                                    new Complex(-1, 0),
                                    new Complex(-1 / 2D, System.Math.Sqrt(3) / 2) };
            return new AnalogFilterPrototype(polePairs);
        }

        public static AnalogFilterPrototype Create8thOrderBesselFilter()
        {
            Complex[] polePairs = { new Complex(-0.8928697188471373, 1.9983258436413063),
                                    new Complex(-1.3738412176373767, 1.3883565758775627),
                                    new Complex(-1.6369394181268884, 0.8227956251396996),
                                    new Complex(-1.757408400401653, 0.27286757510223264) };
            return new AnalogFilterPrototype(polePairs, 194.02619330333525);
        }

        public static AnalogFilterPrototype Create8thOrderButterworthFilter()
        {
            // Angles 7π/16, 5π/16, 3π/16 and π/16, from the same formula with Order8th.
            Complex[] polePairs = {new Complex(-System.Math.Cos(7 * System.Math.PI / (2 * Order8th)), System.Math.Sin(7 * System.Math.PI / (2 * Order8th))),
                                   new Complex(-System.Math.Cos(5 * System.Math.PI / (2 * Order8th)), System.Math.Sin(5 * System.Math.PI / (2 * Order8th))),
                                   new Complex(-System.Math.Cos(3 * System.Math.PI / (2 * Order8th)), System.Math.Sin(3 * System.Math.PI / (2 * Order8th))),
                                   new Complex(-System.Math.Cos(System.Math.PI / (2 * Order8th)), System.Math.Sin(System.Math.PI / (2 * Order8th)))};
            return new AnalogFilterPrototype(polePairs);
        }

        public static AnalogFilterPrototype Create8thOrderLinkwitzRileyFilter()
        {
            // Uses the Order4th angles, with each of the two order-4 Butterworth pairs appearing
            // twice.
            Complex[] polePairs = { new Complex(-System.Math.Cos(3 * System.Math.PI / (2 * Order4th)), System.Math.Sin(3 * System.Math.PI / (2 * Order4th))),
                                    new Complex(-System.Math.Cos(System.Math.PI / (2 * Order4th)), System.Math.Sin(System.Math.PI / (2 * Order4th))),
                                    new Complex(-System.Math.Cos(System.Math.PI / (2 * Order4th)), System.Math.Sin(System.Math.PI / (2 * Order4th))),
                                    new Complex(-System.Math.Cos(3 * System.Math.PI / (2 * Order4th)), System.Math.Sin(3 * System.Math.PI / (2 * Order4th))) };
            return new AnalogFilterPrototype(polePairs);
        }
    }
}
