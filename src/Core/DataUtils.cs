using System;

namespace GARDENIA.Core
{
    /// <summary>
    /// The device's parameter tables and the index conversions over them.
    /// </summary>
    public static class DataUtils
    {
        /// <summary>
        /// EQ and crossover frequencies: 1/24 octave steps from 20 Hz.
        /// </summary>
        public static readonly double[] eqFreqList = CreateGeometricList(20.0, Math.Pow(2.0, 1.0 / 24.0), 241);
        public static readonly double[] filterFreqList = eqFreqList;
        /// <summary>
        /// EQ gains from -12 dB to +12 dB in 0.1 dB steps; index 120 is 0 dB.
        /// </summary>
        public const short eqGainZeroIndex = 120;
        public const short maxEQGainIndex = 240;
        public const double eqGainStep = 0.1;
        /// <summary>
        /// EQ Q from 0.4 to 12.8 in 1/8 octave steps; the default index 12 is 1.13.
        /// </summary>
        public static readonly double[] eqQList = CreateGeometricList(0.4, Math.Pow(2.0, 1.0 / 8.0), 41);
        public const short defEQQIndex = 12;
        /// <summary>
        /// Crossover Q from about 0.35 to 11.3; index 10 is 0.707.
        /// </summary>
        public static readonly double[] filterQList = CreateGeometricList(Math.Sqrt(0.5) / 2.0, Math.Pow(2.0, 1.0 / 10.0), 51);

        public static readonly double[] compressorAttackList = { 0.3, 0.5, 1, 2, 3, 5, 8, 10, 15, 20, 30, 50, 80, 100, 150, 200 };
        public static readonly double[] compressorReleaseList = { 1, 2, 3, 4, 5, 6, 8, 10, 12, 16, 20, 24, 32 };
        public static readonly double[] compressorRatioList = { 1.0, 1.1, 1.2, 1.3, 1.5, 1.7, 2.0, 2.5, 3.0, 3.5, 4.0, 5.0, 6.0, 8.0, 10.0, 20.0, 50.0, 100.0 };

        public static short maxFilterFreqIndex
        {
            get { return (short)(filterFreqList.Length - 1); }
        }

        public static short maxFilterQIndex
        {
            get { return (short)(filterQList.Length - 1); }
        }

        public static short maxEQFreqIndex
        {
            get { return (short)(eqFreqList.Length - 1); }
        }

        public static short maxEQQIndex
        {
            get { return (short)(eqQList.Length - 1); }
        }

        public static short Freq2EQIndex(double freq)
        {
            return FindNearestIndexFromOrderedList(freq, eqFreqList);
        }

        public static short Freq2FilterIndex(double freq)
        {
            return FindNearestIndexFromOrderedList(freq, filterFreqList);
        }

        public static short FilterQ2FilterIndex(double q)
        {
            return FindNearestIndexFromOrderedList(q, filterQList);
        }

        public static double EQIndex2Freq(short index)
        {
            return eqFreqList[Utils.ConstrainValue(index, (short)0, maxEQFreqIndex)];
        }

        public static double EQIndex2Gain(short index)
        {
            return (Utils.ConstrainValue(index, (short)0, maxEQGainIndex) - eqGainZeroIndex) * eqGainStep;
        }

        public static double EQIndex2Q(short index)
        {
            return eqQList[Utils.ConstrainValue(index, (short)0, maxEQQIndex)];
        }

        public static short Gain2EQIndex(double gain)
        {
            return Utils.ConstrainValue((short)Math.Round(gain / eqGainStep + eqGainZeroIndex), (short)0, maxEQGainIndex);
        }

        /// <summary>
        /// The index of the last entry below value, -1 when value is not above the first entry.
        /// </summary>
        public static int FindIndexFromOrderedList(double value, double[] list)
        {
            int index = -1;
            while (index + 1 < list.Length && list[index + 1] < value)
            {
                index++;
            }
            return index;
        }

        /// <summary>
        /// The index of the entry nearest to value (on a log scale for positive lists).
        /// </summary>
        public static short FindNearestIndexFromOrderedList(double value, double[] list)
        {
            short nearest = 0;
            for (short i = 1; i < list.Length; i++)
            {
                if (Distance(value, list[i]) < Distance(value, list[nearest]))
                {
                    nearest = i;
                }
            }
            return nearest;
        }

        private static double Distance(double a, double b)
        {
            return a > 0 && b > 0 ? Math.Abs(Math.Log(a / b)) : Math.Abs(a - b);
        }

        private static double[] CreateGeometricList(double first, double ratio, int count)
        {
            double[] list = new double[count];
            for (int i = 0; i < count; i++)
            {
                list[i] = first * Math.Pow(ratio, i);
            }
            return list;
        }
    }
}
