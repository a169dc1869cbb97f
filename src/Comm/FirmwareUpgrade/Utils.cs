/*
 * Static helpers for the firmware-upgrade code. They format numbers and byte arrays as fixed-width
 * uppercase hex for display. They also test whether a byte pattern sits at a given offset, at the
 * tail of a received byte list, or matches another array exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;

namespace GARDENIA.Comm.FirmwareUpgrade
{
    public class Utils
    {
        public static string ByteToHexString(byte data)
        {
            // ToString("X") drops leading zeros, so PadLeft restores the width: 0x0A gives "0x0A",
            // and 0x1F as a UInt16 gives "0x001F" in the next method.
            return string.Format("0x{0}", data.ToString("X").PadLeft(2, '0'));
        }

        public static string Uint16ToHexString(UInt16 data)
        {
            return string.Format("0x{0}", data.ToString("X").PadLeft(4, '0'));
        }

        public static string Uint32ToHexString(UInt32 data)
        {
            return string.Format("0x{0}", data.ToString("X").PadLeft(8, '0'));
        }

        public static string ByteArrayToHexStr(byte[] bytes, string span = " ")
        {
            StringBuilder sb = new StringBuilder();
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Every byte, the last included, is followed by span, so {0x01, 0xAB} gives
                    // "01 AB "; a null array gives an empty string.
                    sb.Append(bytes[i].ToString("X").PadLeft(2, '0'));
                    sb.Append(span);
                }
            }
            return sb.ToString();
        }

        public static bool CheckBinaryData(byte[] checkedData, int offset, byte[] data)
        {
            // The bounds are only asserted, so release builds rely on the caller; an empty data
            // array returns true.
            Debug.Assert(checkedData != null && data != null && offset >= 0 && (offset + data.Length <= checkedData.Length));
            for (int i = 0; i < data.Length; ++i)
            {
                if (checkedData[i + offset] != data[i])
                {
                    return false;
                }
            }

            return true;
        }

        public static bool CheckBinaryData(byte[] checkedData, int offset, string text)
        {
            Debug.Assert(text != null);

            // The text is matched as its ASCII bytes.
            return CheckBinaryData(checkedData, offset, Encoding.ASCII.GetBytes(text));
        }

        public static bool CheckByteListLastData(List<byte> list, byte[] byteArray)
        {
            byte[] listBuffer = list.ToArray();
            if (byteArray.Length <= listBuffer.Length)
            {
                for (int index = 0; index < byteArray.Length; ++index)
                {
                    // Aligns byteArray with the end of the list: for list {1,2,3,4} and pattern
                    // {3,4}, it compares against positions 2 and 3.
                    if (byteArray[index] != listBuffer[listBuffer.Length - byteArray.Length + index])
                    {
                        return false;
                    }
                }
                return true;
            }

            return false;
        }

        public static bool CheckByteListLastData(List<byte> list, byte[] byteArray, int length)
        {
            byte[] listBuffer = list.ToArray();
            // Only the first length bytes of byteArray are compared, still aligned as if the whole
            // array sat at the list's tail, and length must be below byteArray.Length or the
            // result is false. For example, list {1,2,3,4}, pattern {2,3,9} and length 2 give
            // true.
            if (byteArray.Length <= listBuffer.Length && byteArray.Length > length)
            {
                for (int index = 0; index < byteArray.Length && index < length ; ++index)
                {
                    if (byteArray[index] != listBuffer[listBuffer.Length - byteArray.Length + index])
                    {
                        return false;
                    }
                }
                return true;
            }

            return false;
        }

        public static bool CompareByteArray(byte[] data1, byte[] data2)
        {
            if (data1.Length == data2.Length)
            {
                for (int i = 0; i < data1.Length; ++i)
                {
                    if (data1[i] != data2[i])
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        public static bool CompareByteArray(byte[] data1, int index, byte[] data2)
        {
            // True when data2 occurs in data1 starting at index; a match that would run past
            // data1's end returns false.
            if (data1.Length >= (index + data2.Length))
            {
                for (int i = 0; i < data2.Length; ++i)
                {
                    if (data1[index + i] != data2[i])
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }
    }
}
