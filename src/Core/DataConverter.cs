/*
 * Converts raw Int16 values from the device into bool and enum settings, and converts bool back to
 * Int16. Each enum mapping falls back to a default for unrecognized codes instead of throwing, so
 * out-of-range data still yields a usable value.
 */
using System;

namespace GARDENIA.Core
{
    public class DataConverter
    {
        /// <summary>
        /// Any non-zero value is true; for example, -1 and 2 both give true.
        /// </summary>
        public static bool Short2Bool(Int16 value)
        {
            return value != 0;
        }

        /// <summary>
        /// Returns only 0 or 1, so a round trip through Short2Bool turns any non-zero value into 1.
        /// </summary>
        public static Int16 Bool2Short(bool value)
        {
            return (Int16)(value ? 1 : 0);
        }

        /// <summary>
        /// Unknown codes, such as 5, fall back to Peaking, the same result as code 0.
        /// </summary>
        public static EQType Short2EQType(Int16 value)
        {
            switch (value)
            {
                case 0x00:
                    return EQType.Peaking;

                case 0x01:
                    return EQType.LowShelf;

                case 0x02:
                    return EQType.HighShelf;

                default:
                    return EQType.Peaking;
            }
        }

        /// <summary>
        /// Unknown codes fall back to Off, the same result as code 0.
        /// </summary>
        public static DEQControlMode Short2DEQControlMode(Int16 value)
        {
            switch (value)
            {
                case 0x00:
                    return DEQControlMode.Off;

                case 0x01:
                    return DEQControlMode.Below;

                case 0x02:
                    return DEQControlMode.Above;

                default:
                    return DEQControlMode.Off;
            }
        }

        /// <summary>
        /// Unknown codes fall back to Fast, the same result as code 0.
        /// </summary>
        public static CompressorMode Short2CompressorMode(Int16 value)
        {
            switch (value)
            {
                case 0x00:
                    return CompressorMode.Fast;
                case 0x01:
                    return CompressorMode.Medium;
                case 0x02:
                    return CompressorMode.Slow;

                default:
                    return CompressorMode.Fast;
            }
        }

        /// <summary>
        /// Unknown codes fall back to Linkage, the same result as code 0.
        /// </summary>
        public static EQControlMode Short2EQControlMode(Int16 value)
        {
            switch (value)
            {
                case 0x00:
                    return EQControlMode.Linkage;

                case 0x01:
                    return EQControlMode.Left;

                case 0x02:
                    return EQControlMode.Right;

                default:
                    return EQControlMode.Linkage;
            }
        }

        // control mode for Auto / Manual switch
        public static WorkMode Short2WorkMode(Int16 workMode)
        {
            // Only 0 means Auto; every other value, negatives included, gives Manual.
            return workMode == 0 ? WorkMode.Auto : WorkMode.Manual;
        }

        public static WorkSelect Short2WorkSelect(Int16 workSelect)
        {
            // Only 0 means Sing; any other value gives Disco.
            return workSelect == 0 ? WorkSelect.Sing : WorkSelect.Disco;
        }

        /// <summary>
        /// Codes 0 to 16 run from FirstOrder through the Bessel, Butterworth and Linkwitz-Riley
        /// slopes to the two user types. Unlike the other mappings, the fallback is Butterworth12dB
        /// (code 2) rather than FirstOrder (code 0), so Short2FilterType(20) returns
        /// Butterworth12dB.
        /// </summary>
        public static FilterType Short2FilterType(Int16 filterMode)
        {
            switch (filterMode)
            {
                case 0:
                    return FilterType.FirstOrder;

                case 1:
                    return FilterType.Bessel12dB;

                case 2:
                    return FilterType.Butterworth12dB;

                case 3:
                    return FilterType.LinkwitzRiley12dB;

                case 4:
                    return FilterType.Bessel18dB;

                case 5:
                    return FilterType.Butterworth18dB;

                case 6:
                    return FilterType.Bessel24dB;

                case 7:
                    return FilterType.Butterworth24dB;

                case 8:
                    return FilterType.LinkwitzRiley24dB;

                case 9:
                    return FilterType.Bessel36dB;

                case 10:
                    return FilterType.Butterworth36dB;

                case 11:
                    return FilterType.LinkwitzRiley36dB;

                case 12:
                    return FilterType.Bessel48dB;

                case 13:
                    return FilterType.Butterworth48dB;

                case 14:
                    return FilterType.LinkwitzRiley48dB;

                case 15:
                    return FilterType.User12dB;

                case 16:
                    return FilterType.User24dB;

                default:
                    return FilterType.Butterworth12dB;
            }
        }
    }
}
