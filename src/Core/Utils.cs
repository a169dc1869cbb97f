/*
 * Forwards hex formatting to the helpers in Comm.FirmwareUpgrade.Utils and adds generic clamping
 * and string trimming helpers. The methods keep no state, so they can be called in any order from
 * any caller.
 */
using System;

namespace GARDENIA.Core
{
    public static class Utils
    {
        public static string ByteArrayToHexStr(byte[] bytes, string span = " ")
        {
            return Comm.FirmwareUpgrade.Utils.ByteArrayToHexStr(bytes, span);
        }

        public static string ShortToHexStr(short value)
        {
            // The cast keeps the same 16 bits and passes them as an unsigned value, so -1 reaches
            // the helper as 65535.
            return Comm.FirmwareUpgrade.Utils.Uint16ToHexString((ushort)value);
        }

        public static string Uint32ToHexStr(uint value)
        {
            return Comm.FirmwareUpgrade.Utils.Uint32ToHexString(value);
        }

        public static T ConstrainMax<T>(T value, T max) where T : IComparable<T>
        {
            return value.CompareTo(max) > 0 ? max : value;
        }

        /// <summary>
        /// Min is tested before max, so ConstrainValue(-3, 0, 10) is 0, ConstrainValue(12, 0, 10)
        /// is 10 and ConstrainValue(5, 0, 10) is 5.
        /// </summary>
        public static T ConstrainValue<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
            {
                return min;
            }
            return value.CompareTo(max) > 0 ? max : value;
        }

        /// <summary>
        /// The text without surrounding blanks and without the suffix where it ends with it.
        /// </summary>
        public static string RemoveStringSuffix(this string text, string suffix)
        {
            text = (text ?? string.Empty).Trim();
            if (!string.IsNullOrEmpty(suffix) && text.EndsWith(suffix))
            {
                // The second Trim drops blanks that stood before the suffix, so "12 dB" with
                // suffix "dB" gives "12".
                text = text.Substring(0, text.Length - suffix.Length).Trim();
            }
            return text;
        }

        public static string RemoveStringPrefix(this string text, string prefix)
        {
            text = (text ?? string.Empty).Trim();
            if (!string.IsNullOrEmpty(prefix) && text.StartsWith(prefix))
            {
                // Same as the suffix case at the front: "ch 3" with prefix "ch" gives "3", and a
                // null text gives an empty string.
                text = text.Substring(prefix.Length).Trim();
            }
            return text;
        }
    }
}
