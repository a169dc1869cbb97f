/*
 * Reads layout facts out of a flash image held in a byte array and computes CRCs over it. GetFDL
 * reads a size code near the chip keyword at the image start, and GetBK3288EnvAddr uses that flash
 * size to find the environment block near the end. The TLV routines then search onward from that
 * block for a record such as base info, whose value BinBaseInfo decodes. DownloadTask carries one
 * direct-download job.
 */
using System;
using System.Text;
using GARDENIA.Tools;
using System.Diagnostics;

namespace GARDENIA.Comm.FirmwareUpgrade
{
    public class CrcImageHelper
    {
        public const string ChipKeyword = "BK3288";
        public const string EnvAddrKeyword = "BK328801";

        private const int TLV_BUFFER_SIZE = 4096;
        private const UInt16 TLV_TYPE_BASE_INFO = 0xBA10;

        #region CRC校验

        /// <summary>
        /// Computes one CRC-32 table entry on demand by shifting the byte index eight times with
        /// the reflected polynomial 0xEDB88320, so no 256-entry table is kept.
        /// </summary>
        static UInt32 crc_table(UInt32 index)
        {
            UInt32 crc = index;

            UInt32 mask = 0xEDB88320;
            for (int i = 0; i < 8; i++)
            {
                crc = ((crc & 1) > 0) ? (mask) ^ (crc >> 1) : crc >> 1;
            }

            return crc;
        }

        /// <summary>
        /// Updates the register byte by byte over buffer[index, index+length) and returns it with
        /// no final XOR. The caller supplies the start value (the service passes UInt32.MaxValue),
        /// and passing the result back in continues the CRC over a further range. The assert runs
        /// only in debug builds.
        /// </summary>
        public static UInt32 CheckCRC(UInt32 crc, byte[] buffer, int index, int length)
        {
            Debug.Assert(buffer != null && !(buffer.Length < index + length));
            for (int i = index; i < index + length; i++)
            {
                crc = crc_table((crc ^ buffer[i]) & 0xFF) ^ (crc >> 8);
            }
            return crc;
        }

        #endregion

        /// <summary>
        /// Takes the code byte 9 bytes past the keyword, which is checked at offset 256 and then
        /// 272, and returns 0 if neither check passes. Codes 0, 1, 2 and 4 give 2 MB, 512 KB, 1 MB
        /// and 4 MB, and any other code falls back to 2 MB.
        /// </summary>
        public static int GetFDL(byte[] data)
        {
            int fdl = 0;
            if (Utils.CheckBinaryData(data, 256, ChipKeyword))
            {
                fdl = data[256 + 9];
            }
            else if (Utils.CheckBinaryData(data, 272, ChipKeyword))
            {
                fdl = data[272 + 9];
            }
            else
            {
                return 0;
            }

            switch (fdl)
            {
                case 0:
                    return 2 * 1024 * 1024;
                case 1:
                    return 512 * 1024;
                case 2:
                    return 1024 * 1024;
                case 4:
                    return 4 * 1024 * 1024;
            }

            return 2 * 1024 * 1024;
        }

        /// <summary>
        /// Tries flash size minus 20480 and then minus 8192, and returns -1 if the size is unknown
        /// or neither place holds the keyword. For 2 MB (2097152) the candidates are 0x1FB000 and
        /// 0x1FE000.
        /// </summary>
        public static int GetBK3288EnvAddr(byte[] data)
        {
            int fdl = GetFDL(data);
            if (fdl == 0)
            {
                return -1;
            }

            if (Utils.CheckBinaryData(data, fdl - 20480, EnvAddrKeyword))
            {
                return fdl - 20480;
            }
            else if (Utils.CheckBinaryData(data, fdl - 8192, EnvAddrKeyword))
            {
                return fdl - 8192;
            }
            else
            {
                return -1;
            }
        }

        #region 解析 TLV数据

        public static TLV_Type TLV_FindBaseInfo(byte[] buffer, int startIndex)
        {
            return TLV_Find(TLV_TYPE_BASE_INFO, buffer, startIndex);
        }

        /// <summary>
        /// Records follow the keyword back to back: a 2-byte type, a 2-byte length and that many
        /// value bytes, so the next record starts 4 + length bytes later. The walk returns the
        /// first matching type, or null once a record would start 4091 or more bytes past
        /// startIndex. A length running past the buffer end makes BitConverter or Array.Copy throw.
        /// </summary>
        public static TLV_Type TLV_Find(ushort tlvType, byte[] buffer, int startIndex)
        {
            int first = TLV_GetFirst(buffer, startIndex);
            if (first < 0)
            {
                return null;
            }
            int index = first;

            TLV_Type pCurrentType = new TLV_Type();
            pCurrentType.type = BitConverter.ToUInt16(buffer, index);
            pCurrentType.length = BitConverter.ToUInt16(buffer, index + 2);
            pCurrentType.value = new byte[pCurrentType.length];
            Array.Copy(buffer, index + 4, pCurrentType.value, 0, pCurrentType.length);
            if (pCurrentType.type == tlvType)
            {
                return pCurrentType;
            }

            for (; ; )
            {
                TLV_Type pNextType = new TLV_Type();

                int offset = index + 4 + pCurrentType.length;
                if (offset - startIndex >= TLV_BUFFER_SIZE - 5)
                {
                    return null;
                }
                pNextType.type = BitConverter.ToUInt16(buffer, offset);
                pNextType.length = BitConverter.ToUInt16(buffer, offset + 2);
                pNextType.value = new byte[pNextType.length];
                Array.Copy(buffer, offset + 4, pNextType.value, 0, pNextType.length);
                if (pNextType.type == tlvType)
                {
                    return pNextType;
                }

                index = offset;
                pCurrentType = pNextType;
            }
        }

        /// <summary>
        /// Returns the index just past a keyword found within 4096 bytes of startIndex, or -1 if
        /// the keyword is absent or ends at the buffer's last byte.
        /// </summary>
        public static int TLV_GetFirst(byte[] buffer, int startIndex)
        {
            int keywordOffset = FindFromBuffer(buffer, startIndex, TLV_BUFFER_SIZE, EnvAddrKeyword);
            if (keywordOffset < 0 || keywordOffset + Encoding.ASCII.GetBytes(EnvAddrKeyword).Length >= buffer.Length)
            {
                return -1;
            }
            return keywordOffset + Encoding.ASCII.GetBytes(EnvAddrKeyword).Length;
        }

        /// <summary>
        /// Linear search for the ASCII bytes of target that stays inside both the size-byte window
        /// and the buffer, returning the first match or -1.
        /// </summary>
        public static int FindFromBuffer(byte[] buffer, int startIndex, int size, string target)
        {
            byte[] targetBytes = Encoding.ASCII.GetBytes(target);
            for (int bufferIndex = startIndex; bufferIndex < startIndex + size - targetBytes.Length &&
                    bufferIndex < buffer.Length - targetBytes.Length; bufferIndex++)
            {
                if (Utils.CompareByteArray(buffer, bufferIndex, targetBytes))
                {
                    return bufferIndex;
                }
            }

            return -1;
        }

        #endregion
    }

    public class TLV_Type
    { 
        public ushort type { get; set; }
        public ushort length { get; set; }
        public byte[] value { get; set; }
    }

    public class BinBaseInfo
    {
        public UInt32 szSrcBin { get; set; }
        public UInt32 szWav { get; set; }
        public UInt16 szCfg { get; set; }
        public UInt32 crcSrcBin { get; set; }
        public UInt16 pid { get; set; }

        /// <summary>
        /// Each field sits in its own 4-byte slot at offsets 0, 4, 8, 12 and 16, and the 16-bit
        /// fields szCfg and pid take the first two bytes of their slot.
        /// </summary>
        public static BinBaseInfo ParseFromBuffer(byte[] data)
        {
            Debug.Assert(data != null && data.Length >= 28);
            int offset = 0;
            BinBaseInfo info = new BinBaseInfo()
            {
                szSrcBin = BitConverter.ToUInt32(data, 4 * offset++),
                szWav = BitConverter.ToUInt32(data, 4 * offset++),
                szCfg = BitConverter.ToUInt16(data, 4 * offset++),
                crcSrcBin = BitConverter.ToUInt32(data, 4 * offset++),
                pid = BitConverter.ToUInt16(data, 4 * offset++),
            };
            return info;
        }
    }

    public class DownloadTask
    {
        public string CrcImageFilePath { get; set; }

        public string CommPortName { get; set; }

        public UInt32 CommBaudRate { get; set; }

        public byte[] fileBuffer { get; set; }

        public DownloadTask()
        {
            CommBaudRate = FirmwareUpgradeService.DefaultDSPBaudRate;
        }
    }
}
