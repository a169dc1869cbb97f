/*
 * Converts threshold indices into dB, dBu or volt labels and parses such labels back, with each
 * index standing for one whole decibel above a configurable base. Threshold only pairs a base with
 * a maximum. ThresholdHelper treats dB and dBu text alike. It converts volts through the 0.775 V
 * reference of the dBu scale, snapping the result to a whole decibel before mapping it to an
 * index.
 */
using System;
using System.Diagnostics;

namespace GARDENIA.Core
{
    public class Threshold
    {
        public readonly short thresholdBase;
        public readonly short thresholdMax;
        public Threshold(short thresholdBase_, short thresholdMax_)
        {
            thresholdBase = thresholdBase_;
            thresholdMax = thresholdMax_;
        }
    }

    public class ThresholdHelper
    {
        public const string levelUnitIndB = "dB";
        public const string levelUnitIndBu = "dBu";
        public const string levelUnitInV = "V";
        public const short DefMaxThreshold = 51;
        public const short DefThresholdBaseValue = -30;
        public const double refLevel = 0.775;
        public const double roundThreshold = 0.7;  // 电平的线性值换算为dB时如果大于0.7，则进行四舍五入，否则向下取整, 主要用于显示。

        public readonly short thresholdBase = DefThresholdBaseValue;
        readonly short maxThreshold = DefMaxThreshold;
        /// <summary>
        /// With a base of -30 and the default maximum of 51, indices 0 to 51 cover -30 to 21 dB.
        /// </summary>
        public ThresholdHelper(short thresholdBase_, short maxThreshold_ = DefMaxThreshold)
        {
            thresholdBase = thresholdBase_;
            maxThreshold = maxThreshold_;
        }

        public string GetThresholdLabelIndB(short index)
        {
            index = Utils.ConstrainMax(index, maxThreshold); // 限制index在有效值范围对应的UI参数范围内

            return string.Format("{0} {1}", (index + thresholdBase), levelUnitIndB);
        }

        public string GetThresholdLabelIndBu(short index)
        {
            index = Utils.ConstrainMax(index, maxThreshold); // 限制index在有效值范围对应的UI参数范围内

            return string.Format("{0} {1}", (index + thresholdBase), levelUnitIndBu);
        }

        public string GetThresholdLabelInV(short index)
        {
            index = Utils.ConstrainMax(index, maxThreshold); // 限制index在有效值范围对应的UI参数范围内

            // With base -30, index 30 gives 0 dB, which is 0.775 V, and index 0 gives -30 dB,
            // about 0.0245 V.
            double dB = index + thresholdBase;

            double linear = GetLinearLevel(dB);

            // Levels of -12 dB and above show up to three decimals, and lower levels show up to
            // four.
            if (dB >= -12)
            {
                return string.Format("{0:0.###} {1}", linear, levelUnitInV);
            }
            else
            {
                return string.Format("{0:0.####} {1}", linear, levelUnitInV);
            }
        }

        public short CalcThresholdIndexFromTextIndB(string text)
        {

            string str = Utils.RemoveStringSuffix(text, levelUnitIndB);

            double d;
            if (double.TryParse(str, out d))
            {
                // Rounds to the nearest whole dB, so -29.6 dB with base -30 gives index 0 and
                // -29.4 dB gives 1; values below the base give index 0.
                short value = (short)(Math.Round(d - thresholdBase, 0, MidpointRounding.AwayFromZero));
                return Utils.ConstrainValue(value, (short)0, maxThreshold);
            }
            return -1;
        }

        public short CalcThresholdIndexFromTextIndBu(string text)
        {

            string str = Utils.RemoveStringSuffix(text,levelUnitIndBu);

            double d;
            if (double.TryParse(str, out d))
            {
                // Uses the same rounding as the dB parser; only the stripped suffix differs.
                short value = (short)(Math.Round(d - thresholdBase, 0, MidpointRounding.AwayFromZero));
                return Utils.ConstrainValue(value, (short)0, maxThreshold);
            }
            return -1;
        }

        public short CalcThresholdIndexFromTextInV(string text)
        {

            string str = Utils.RemoveStringSuffix(text, levelUnitInV);

            double line;
            // Zero, negative and non-numeric text yield -1, so the logarithm only ever sees
            // positive input.
            if (double.TryParse(str, out line) && line > 0)
            {
                double dB = GetDecibelsLevel(line);

                // "0.5 V" is about -3.81 dB, whose fraction 0.19 is below roundThreshold, so it
                // becomes -4 dB and index 26; "0.77 V" is about -0.06 dB with fraction 0.94, so it
                // rises to 0 dB and index 30.
                if (dB - Math.Floor(dB) < roundThreshold)
                {
                    dB = Math.Floor(dB);
                }
                else
                {
                    dB = Math.Ceiling(dB);
                }

                // dB is already whole here, so rounding to one decimal changes nothing before the
                // cast.
                short value = (short)(Math.Round(dB - thresholdBase, 1, MidpointRounding.AwayFromZero));
                return Utils.ConstrainValue(value, (short)0, maxThreshold);
            }
            return -1;
        }

        static double GetLinearLevel(double dB)
        {
            // 0 dB yields the 0.775 V reference, and each 20 dB higher multiplies the voltage by
            // ten.
            return Math.Pow(10, dB / 20.0) * refLevel;
        }

        static double GetDecibelsLevel(double line)
        {
            Debug.Assert(line > 0);

            return 20 * Math.Log10(line / refLevel);
        }
    }
}
