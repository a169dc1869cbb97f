/*
 * Turns typed compressor text into the index of the nearest entry in an ordered value table,
 * returning -1 when the number cannot be parsed.
 */
using System;
using GARDENIA.Core;

namespace GARDENIA.Common {
    public class ParamGetIndexHelper {
        protected const string attackUnit = "ms";
        protected const string releaseUnit = "×";

        /// <summary>
        /// Example: "12.5 ms" loses its suffix, trims to "12.5", parses to 12.5, and returns the
        /// index of the closest value in compressorAttackList.
        /// </summary>
        public static short CalcAttackIndexFromText(string text) {
            // "ms"
            var s = Utils.RemoveStringSuffix(text, attackUnit);
            s = s.Trim();

            double value;
            if (Double.TryParse(s, out value)) {
                return DataUtils.FindNearestIndexFromOrderedList(value, DataUtils.compressorAttackList);
            }

            return -1;
        }

        /// <summary>
        /// Release text is parsed as an integer after removing the "×" suffix, so "4×" works but
        /// "1.5×" returns -1.
        /// </summary>
        public static short CalcReleaseIndexFromText(string text) {
            // "×"
            var s = Utils.RemoveStringSuffix(text, releaseUnit);
            s = s.Trim();

            int value;
            if (Int32.TryParse(s, out value)) {
                return DataUtils.FindNearestIndexFromOrderedList(value, DataUtils.compressorReleaseList);
            }

            return -1;
        }

        /// <summary>
        /// Ratio text has no suffix removed, so only a plain number such as "2.5" parses.
        /// </summary>
        public static short CalcRatioIndexFromText(string text) {
            text = text.Trim();

            double value;
            if (Double.TryParse(text, out value)) {
                return DataUtils.FindNearestIndexFromOrderedList(value, DataUtils.compressorRatioList);
            }

            return -1;
        }
    }
}
