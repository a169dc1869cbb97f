using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;

namespace GARDENIA.Comm.FirmwareUpgrade
{
    /// <summary>
    /// Firmware upgrade protocol class
    /// </summary>
    public class FirmwareUpgradeProtocol
    {
        /// <summary>
        /// The first byte of command header
        /// </summary>
        public const byte CmdHeader1 = 0xFD;
        /// <summary>
        /// The second byte of command header
        /// </summary>
        public const byte CmdHeader2 = 0xCC;
        /// <summary>
        /// The first byte of response header
        /// </summary>
        public const byte ResponseHeader1 = 0xFB;
        /// <summary>
        /// The second byte of response header
        /// </summary>
        public const byte ResponseHeader2 = 0xEE;

        /// <summary>
        /// Commands
        /// </summary>
        public enum FUCommmand : byte
        {
            /// <summary>
            /// Read the state of Firmware upgrade system, the returned value are "WORKING" or "IDLE"
            /// </summary>
            ReadState = 0x00,

            /// <summary>
            /// Read the value of the MCU register, command payload data: UINT32 "reg index"
            /// </summary>
            ReadRegister = 0x01,

            /// <summary>
            /// Write the value of the MCU register,  command payload data: UINT32 "reg index", UINT32 "reg value"
            /// </summary>
            WriteRegister = 0x02,

            /// <summary>
            /// Set the baudrate to communicate with remote system  command payload data: UINT32 "baud rate", UINT32 "delay time(ms)". After set baudrate, it will apply to the system after "delay time(ms)". IF the delay time == 0, the system will apply to the new baudrate immediatly.
            /// </summary>
            SetBaudRate = 0x03, 

            /// <summary>
            /// DSP power on off control, command payload data: "DSP power index", "On/Off value (1:on, 0:off)", "On delay time (0~1000, ms)", "Off delay time (0~1000, ms)"
            /// </summary>
            DSPPowerControl = 0x04, 

            /// <summary>
            /// Clear the DSP recieve buffer
            /// </summary>
            ClearDSPRecvBuffer = 0x05, 

            /// <summary>
            /// The serial data of this command will be sent to DSP straightlly
            /// </summary>
            DSPControlDirectly = 0x10, 

            /// <summary>
            /// Configure the DSP IAP environment acrroding to the configure in command. Command payload data: "retries", "DSP index", "DSP power reset duration", "DSP baud rate", "DSP image size"
            /// </summary>
            DSPPreDownload = 0x11, 

            /// <summary>
            ///  Download 4K binary data to DSP "XMEM" 0x3B000 , command payload data: "DSP index", "binary data address", "4k binary data"
            /// </summary>
            DSPDownload = 0x12,  

            /// <summary>
            /// Finish the iap IAP process, release the resources, etc.
            /// </summary>
            DSPEndDownload = 0x13, 

            /// <summary>
            ///  Download 4K binary data to MCU internal Flash , command payload data: "DSP index", "binary data address", "4k binary data"
            /// </summary>
            MCUExternalFlashDownload = 0x20, 

            /// <summary>
            ///  Upload 4K binary data from MCU internal Flash , command payload data: "DSP index", "binary data address"
            /// </summary>
            MCUExternalFlashUpload = 0x21, 

            /// <summary>
            ///  Save the params to MCU internal Flash , command payload data: "version", "timestamp", "retries", "DSP power reset duration", "DSP baud rate", "Binary data Length", "Binary data CRC", "ENV Addr", "Binary data Length", "Binary data Length", "Binary data Length"
            /// </summary>
            WriteMCUProgrammingParams = 0x22, 

            /// <summary>
            ///  Read the params from MCU internal Flash , command payload data: "DSP index"
            /// </summary>
            ReadMCUProgrammingParams = 0x23, 

            /// <summary>
            ///  Read the UUID from MCU internal Flash
            /// </summary>
            ReadMCUUID = 0x24, 

            /// <summary>
            ///  Start the application
            /// </summary>
            LoadApp = 0xD0, 

            /// <summary>
            /// Reset the MCU be the bootloader and stay in the firmware update mode
            /// </summary>
            MCUResetToBootloader = 0xE0, 

            /// <summary>
            /// Read the prototype information of the MCU, the response may not unique of the specific MCU. But the response must be unique for the system.
            /// </summary>
            ReadMCUPrototype = 0xE1, 

            /// <summary>
            /// Read the version information of the MCU, the response may not unique of the specific MCU. But it can be used to distinguish the different version.
            /// </summary>
            ReadMCUVersion = 0xE2, 

            /// <summary>
            /// Clear all preset data (include the programming parameters and UUID), Please use this command when farcotry reset.
            /// </summary>
            MCUClearPresetData = 0xE3, 

            /// <summary>
            ///  Mute control, command payload data: "DSP index", "On/Off value (1:on, 0:off)"
            /// </summary>
            MCUMuteControl = 0xE4, 
        }

        /// <summary>
        /// Status codes returned by the device for a DSP pre-download; 0x1xx values reject a
        /// command field, 0x2xx values report a failed step on the device.
        /// </summary>
        public enum PreDownloadStatusCode : uint
        {
            IAP_DSP_PRE_DOWNLOAD_STATUS_OK = 0x000,
            Success = IAP_DSP_PRE_DOWNLOAD_STATUS_OK,
            IAP_DSP_PRE_DOWNLOAD_STATUS_CMD_LENGTH_ERROR = 0x100,
            IAP_DSP_PRE_DOWNLOAD_STATUS_CMD_RETRIES_ERROR = 0x101,
            IAP_DSP_PRE_DOWNLOAD_STATUS_CMD_DSP_INDEX_ERROR = 0x102,
            IAP_DSP_PRE_DOWNLOAD_STATUS_CMD_DSP_POWER_RESET_DURATION_ERROR = 0x103,
            IAP_DSP_PRE_DOWNLOAD_STATUS_CMD_DSP_BAUDRATE_ERROR = 0x104,
            IAP_DSP_PRE_DOWNLOAD_STATUS_CMD_DSP_IMAGE_SIZE_ERROR = 0x105,
            IAP_DSP_PRE_DOWNLOAD_STATUS_CHECK_LINK_ERROR = 0x200,
            IAP_DSP_PRE_DOWNLOAD_STATUS_STAY_BOOT_ROM_ERROR = 0x201,
            IAP_DSP_PRE_DOWNLOAD_STATUS_GPIO15_PULL_UP_ERROR = 0x202,
            IAP_DSP_PRE_DOWNLOAD_STATUS_SET_BAUDRATE_ERROR = 0x203,
            IAP_DSP_PRE_DOWNLOAD_STATUS_GET_FLASH_MID_ERROR = 0x204,
            IAP_DSP_PRE_DOWNLOAD_STATUS_GET_FLASH_INFO_ERROR = 0x205,
            IAP_DSP_PRE_DOWNLOAD_STATUS_FLASH_BOOT_UNPROTECT_ERROR = 0x206,
            IAP_DSP_PRE_DOWNLOAD_STATUS_FLASH_ERASE_ERROR = 0x207,

            /// <summary>
            /// Returned by GetPreDownloadStatusCode for any value not listed above.
            /// </summary>
            IAP_DSP_PRE_DOWNLOAD_STATUS_UNKONOWN_ERROR = 0xFFFFFFFF,
        }

        /// <summary>
        /// Status codes for a DSP 4K block download; unlisted values map to the unknown error.
        /// </summary>
        public enum DownloadStatusCode : uint
        {
            IAP_DSP_DOWNLOAD_STATUS_OK = 0x000,
            Success = IAP_DSP_DOWNLOAD_STATUS_OK,
            IAP_DSP_DOWNLOAD_STATUS_CMD_LENGTH_ERROR = 0x100,
            IAP_DSP_DOWNLOAD_STATUS_CMD_DSP_INDEX_ERROR = 0x101,
            IAP_DSP_DOWNLOAD_STATUS_CMD_ADDRESS_ERROR = 0x102,

            IAP_DSP_DOWNLOAD_STATUS_CMD_WRITE_FLASH_ERROR = 0x200,

            IAP_DSP_DOWNLOAD_STATUS_UNKONOWN_ERROR = 0xFFFFFFFF,
        }

        /// <summary>
        /// Status codes for a 4K block download to MCU flash; unlisted values map to the unknown
        /// error.
        /// </summary>
        public enum MCUFlashDownloadStatusCode : uint
        {
            IAP_DSP_MCU_FLASH_DOWNLOAD_STATUS_OK = 0x000,
            Success = IAP_DSP_MCU_FLASH_DOWNLOAD_STATUS_OK,
            IAP_DSP_MCU_FLASH_DOWNLOAD_STATUS_CMD_LENGTH_ERROR = 0x100,
            IAP_DSP_MCU_FLASH_DOWNLOAD_STATUS_CMD_DSP_INDEX_ERROR = 0x101,
            IAP_DSP_MCU_FLASH_DOWNLOAD_STATUS_CMD_ADDRESS_ERROR = 0x102,

            IAP_DSP_MCU_FLASH_DOWNLOAD_STATUS_CMD_WRITE_FLASH_ERROR = 0x200,

            IAP_DSP_MCU_FLASH_DOWNLOAD_STATUS_UNKONOWN_ERROR = 0xFFFFFFFF,
        }

        public enum WriteMCUProgrammingParamsResp : uint
        {
            Success = 0x000,
        }

        /// <summary>
        /// Byte offsets in a frame: two header bytes, a little-endian UInt16 length at 2-3, the
        /// command byte at 4, then the payload. The length field counts the command byte plus the
        /// payload.
        /// </summary>
        protected enum CmdFrame
        { 
            Header1Index = 0,
            Header2Index = 1,
            LengthIndex = 2,
            CmdIndex = 4,
            PayloadIndex =5,
        }

        /// <summary>
        /// A parsed response: the command byte echoed by the device and the payload bytes after it.
        /// </summary>
        public class FUResponse
        {
            public readonly FUCommmand cmd;
            public readonly byte[] payloadData;

            public FUResponse(FUCommmand cmd_, byte[] payloadData_)
            {
                cmd = cmd_;
                payloadData = payloadData_;
            }
        }

        /// <summary>
        /// Block size used by both 4K download commands; each frame always carries exactly this
        /// many image bytes.
        /// </summary>
        private const int Size4K = 4096;

        /// <summary>
        /// Payload is the baud rate followed by the delay, 8 bytes in all, both little-endian.
        /// </summary>
        public static byte[] GetUpdateBaudRateCmd(uint baudRate, uint delay)
        {
            byte[] cmdBuffer = GetCmd(FUCommmand.SetBaudRate, 8);
            int index = (int)CmdFrame.PayloadIndex;
            index = FillUint32ToBuffer(cmdBuffer, index, baudRate);
            index = FillUint32ToBuffer(cmdBuffer, index, delay);
            return cmdBuffer;
        }

        /// <summary>
        /// Five little-endian UInt32 fields, 20 bytes of payload; the field order is part of the
        /// wire format.
        /// </summary>
        public static byte[] GetDSPPreDownloadCmd(uint retries, uint dspIndex, uint powerResetDuration, uint dspBaudRate,
            uint imageBufferLength)
        {
            byte[] cmdBuffer = GetCmd(FUCommmand.DSPPreDownload,
                4 + 4 + 4 + 4 + 4);
            int index = (int)CmdFrame.PayloadIndex;
            index = FillUint32ToBuffer(cmdBuffer, index, retries);
            index = FillUint32ToBuffer(cmdBuffer, index, dspIndex);
            index = FillUint32ToBuffer(cmdBuffer, index, powerResetDuration);
            index = FillUint32ToBuffer(cmdBuffer, index, dspBaudRate);
            index = FillUint32ToBuffer(cmdBuffer, index, imageBufferLength);
            return cmdBuffer;
        }

        public static byte[] GetDSPEndDownloadCmd(uint srcBinSize, uint targetCRC)
        {
            byte[] cmdBuffer = GetCmd(FUCommmand.DSPEndDownload,
                4 + 4);
            int index = (int)CmdFrame.PayloadIndex;
            index = FillUint32ToBuffer(cmdBuffer, index, srcBinSize);
            index = FillUint32ToBuffer(cmdBuffer, index, targetCRC);
            return cmdBuffer;
        }

        /// <summary>
        /// Copies the 4K block that starts at "address" in the image, so the image must reach
        /// address + 4096. The same address is also written into the frame, so it is both the
        /// source offset and the address the device gets.
        /// </summary>
        public static byte[] GetDSPDownload4kCmd(uint dspIndex, uint address, byte[] buffer)
        {
            // Checked only in Debug builds; in Release a short image makes Array.Copy throw.
            Debug.Assert(buffer.Length >= address + Size4K);

            byte[] cmdBuffer = GetCmd(FUCommmand.DSPDownload,
                4 + 4 + Size4K);

            int index = (int)CmdFrame.PayloadIndex;
            index = FillUint32ToBuffer(cmdBuffer, index, dspIndex);
            index = FillUint32ToBuffer(cmdBuffer, index, address);
            Array.Copy(buffer, address, cmdBuffer, index, Size4K);
            return cmdBuffer;
        }

        /// <summary>
        /// Same layout as GetDSPDownload4kCmd, sent with the MCUExternalFlashDownload command code.
        /// </summary>
        public static byte[] GetDSPDownload4kToMCUCmd(uint dspIndex, uint address, byte[] buffer)
        {
            Debug.Assert(buffer.Length >= address + Size4K);

            byte[] cmdBuffer = GetCmd(FUCommmand.MCUExternalFlashDownload,
                 4 + 4 + Size4K);

            int index = (int)CmdFrame.PayloadIndex;
            index = FillUint32ToBuffer(cmdBuffer, index, dspIndex);
            index = FillUint32ToBuffer(cmdBuffer, index, address);
            Array.Copy(buffer, address, cmdBuffer, index, Size4K);
            return cmdBuffer;
        }

        /// <summary>
        /// The field order and widths here must match ParseDownloadParamsFromBuffer and
        /// DspProgrammerDownloadParams.GetSize(). The timestamp is the only 8-byte field.
        /// </summary>
        public static byte[] GetWriteMCUProgrammingParamsCmd(DspProgrammerDownloadParams downloadParams)
        {
            byte[] cmdBuffer = GetCmd(FUCommmand.WriteMCUProgrammingParams,
                 DspProgrammerDownloadParams.GetSize());

            int index = (int)CmdFrame.PayloadIndex;
            index = FillUint32ToBuffer(cmdBuffer, index, downloadParams.version);
            index = FillUint64ToBuffer(cmdBuffer, index, (ulong)downloadParams.timeStamp);
            index = FillUint32ToBuffer(cmdBuffer, index, downloadParams.retries);
            index = FillUint32ToBuffer(cmdBuffer, index, downloadParams.dspPowerResetDuration);
            index = FillUint32ToBuffer(cmdBuffer, index, downloadParams.dspBaudRate);
            index = FillUint32ToBuffer(cmdBuffer, index, downloadParams.crcBinFileLength);
            index = FillUint32ToBuffer(cmdBuffer, index, downloadParams.crcBinSize);
            index = FillUint32ToBuffer(cmdBuffer, index, downloadParams.envAddr);
            index = FillUint32ToBuffer(cmdBuffer, index, downloadParams.binCrc);
            // Remarks are UTF-8 and cut to 64 bytes, so a multi-byte character can be split at the
            // limit. Shorter text leaves the rest of the buffer at zero.
            byte[] remarkBytes = Encoding.UTF8.GetBytes(downloadParams.remarks);
            int remarkCopyLen = remarkBytes.Length < 64 ? remarkBytes.Length : 64;
            Array.Copy(remarkBytes, 0, cmdBuffer, index, remarkCopyLen);

            return cmdBuffer;
        }

        public static byte[] GetReadMCUProgrammingParamsCmd()
        {
            return GetCmd(FUCommmand.ReadMCUProgrammingParams, 0);
        }

        public static byte[] GetReadMCUUIDCmd()
        {
            return GetCmd(FUCommmand.ReadMCUUID, 0);
        }

        /// <summary>
        /// Returns null until the buffer holds a full response. The buffer is not consumed here, so
        /// the caller must remove the frame bytes itself.
        /// </summary>
        public static FUResponse ParseResponse(List<byte> buffer)
        {
            if (!CheckResponseIsCompleted(buffer))
            {
                return null;
            }

            byte[] bufferData = buffer.ToArray();
            // The total frame size is 4 header/length bytes plus the length field. For example, a
            // length of 9 gives 13 bytes: 5 for the header and command, then 8 of payload.
            int datagramLength = 4 + BitConverter.ToUInt16(bufferData, (int)CmdFrame.LengthIndex); 
            byte responseCmd = bufferData[(int)CmdFrame.CmdIndex];
            // A length field of 0 would make this size negative, and the array allocation would
            // throw.
            byte[] responsePayLoad = new byte[datagramLength - 5];
            Array.Copy(bufferData, (int)CmdFrame.PayloadIndex, responsePayLoad, 0, responsePayLoad.Length);
            return new FUResponse((FUCommmand)responseCmd, responsePayLoad);
        }

        /// <summary>
        /// Reads the fields in the same order that GetWriteMCUProgrammingParamsCmd writes them. It
        /// returns false and leaves downloadParams untouched if the size does not match exactly.
        /// </summary>
        public static bool ParseDownloadParamsFromBuffer(byte[] buffer, DspProgrammerDownloadParams downloadParams)
        {
            if (buffer.Length != DspProgrammerDownloadParams.GetSize())
            {
                return false;
            }

            int index = 0;
            downloadParams.version = ParseUint32FromBuffer(buffer, ref index);
            downloadParams.timeStamp = (long)ParseUint64FromBuffer(buffer, ref index);
            downloadParams.retries = ParseUint32FromBuffer(buffer, ref index);
            downloadParams.dspPowerResetDuration = ParseUint32FromBuffer(buffer, ref index);
            downloadParams.dspBaudRate = ParseUint32FromBuffer(buffer, ref index);
            downloadParams.crcBinFileLength = ParseUint32FromBuffer(buffer, ref index);
            downloadParams.crcBinSize = ParseUint32FromBuffer(buffer, ref index);
            downloadParams.envAddr = ParseUint32FromBuffer(buffer, ref index);
            downloadParams.binCrc =  ParseUint32FromBuffer(buffer, ref index);
            // Decodes all 64 remark bytes, so zero padding stays in the string as NUL characters.
            downloadParams.remarks = Encoding.UTF8.GetString(buffer, index, 64);

            return true;
        }

        /// <summary>
        /// Copies the response into the start of uid. A shorter response leaves the rest of uid as
        /// it was, and a longer one returns false.
        /// </summary>
        public static bool ParseMCUUIDFromBuffer(byte[] buffer, byte[] uid)
        {
            if (buffer.Length > uid.Length)
            {
                return false;
            }

            Array.Copy(buffer, uid, buffer.Length);

            return true;
        }

        /// <summary>
        /// True once a response header is seen and enough bytes for the declared length have
        /// arrived. Bytes past the frame are allowed. A buffer that does not start with the
        /// response header stays false however much data follows.
        /// </summary>
        public static bool CheckResponseIsCompleted(List<byte> buffer)
        {
            Debug.Assert(buffer != null);
            // At least the header, length and command byte must be present before the length field
            // can be read.
            if (buffer.Count < 5)
            {
                return false;
            }

            byte[] bufferData = buffer.ToArray();
            if (bufferData[(int)CmdFrame.Header1Index] == ResponseHeader1 &&
                bufferData[(int)CmdFrame.Header2Index] == ResponseHeader2)
            {
                UInt16 datagramLength = BitConverter.ToUInt16(bufferData, (int)CmdFrame.LengthIndex); 
                return ((4 + datagramLength) <= bufferData.Length);
            }

            return false;
        }

        public static byte[] GetDSPDownloadCmd(byte dspIndex)
        {
            byte[] cmdBuffer = GetCmd(FUCommmand.DSPDownload,
                4);
            FillUint32ToBuffer(cmdBuffer, (int)CmdFrame.PayloadIndex, dspIndex);
            return cmdBuffer;            
        }

        public static byte[] GetDSPEndDownloadCmd()
        {
            return GetCmd(FUCommmand.DSPEndDownload, 0);
        }

        /// <summary>
        /// Allocates the whole frame and fills the header, length and command. The payload bytes
        /// start at zero and are left for the caller to fill.
        /// </summary>
        private static byte[] GetCmd(FUCommmand command, int payloadLength)
        {
            int datagramLength = GetCmdLength(payloadLength);

            byte[] cmdBuffer = new byte[datagramLength];
            int index = 0;
            index = FillUint8ToBuffer(cmdBuffer, index, CmdHeader1);
            index = FillUint8ToBuffer(cmdBuffer, index, CmdHeader2);
            // The length field counts the command byte as well as the payload, hence the +1.
            index = FillUint16ToBuffer(cmdBuffer, index, (UInt16)(payloadLength + 1));
            index = FillUint8ToBuffer(cmdBuffer, index, (byte)command);
            return cmdBuffer;
        }

        /// <summary>
        /// 2 header bytes, 2 length bytes and 1 command byte come before the payload.
        /// </summary>
        public static int GetCmdLength(int payloadLength)
        {
            return (5 + payloadLength);
        }

        #region "Help methods"
        private static int FillUint8ToBuffer(byte[] buffer, int index, byte data)
        {
            buffer[index] = (byte)(data & 0x0FF);
            return index + 1;
        }

        /// <summary>
        /// Little-endian, low byte first, the same as the other Fill helpers.
        /// </summary>
        private static int FillUint16ToBuffer(byte[] buffer, int index, UInt16 data)
        {
            buffer[index] = (byte)(data & 0x0FF);
            buffer[index + 1] = (byte)((data >> 8) & 0x0FF);
            return index + 2;
        }

        private static int FillUint32ToBuffer(byte[] buffer, int index, UInt32 data)
        {
            buffer[index] = (byte)(data & 0x0FF);
            buffer[index + 1] = (byte)((data >> 8) & 0x0FF);
            buffer[index + 2] = (byte)((data >> 16) & 0x0FF);
            buffer[index + 3] = (byte)((data >> 24) & 0x0FF);
            return index + 4;
        }

        /// <summary>
        /// BitConverter uses the host byte order, which is little-endian on the platforms .NET
        /// Framework targets, matching the hand-written Fill helpers.
        /// </summary>
        private static int FillUint64ToBuffer(byte[] buffer, int index, UInt64 data)
        {
            byte[] dataByte = BitConverter.GetBytes(data);
            Array.Copy(dataByte, 0, buffer, index, dataByte.Length);
            return index + dataByte.Length;
        }

        /// <summary>
        /// Reads a UInt32 at index and moves index past it.
        /// </summary>
        private static UInt32 ParseUint32FromBuffer(byte[] buffer, ref int index)
        {
            int start = index;
            index += 4;
            return BitConverter.ToUInt32(buffer, start);
        }

        private static UInt64 ParseUint64FromBuffer(byte[] buffer, ref int index)
        {
            int start = index;
            index += 8;
            return BitConverter.ToUInt64(buffer, start);
        }

        /// <summary>
        /// Maps a raw device value to the enum with a linear search. Any value not in the enum
        /// becomes the unknown error instead of an undefined enum value.
        /// </summary>
        public static PreDownloadStatusCode GetPreDownloadStatusCode(uint status)
        {
            foreach (PreDownloadStatusCode statusCode in Enum.GetValues(typeof(PreDownloadStatusCode)))
            {
                if ((uint)statusCode == status)
                {
                    return statusCode;
                }
            }

            return PreDownloadStatusCode.IAP_DSP_PRE_DOWNLOAD_STATUS_UNKONOWN_ERROR;
        }

        public static DownloadStatusCode GetDownloadStatusCode(uint status)
        {
            foreach (DownloadStatusCode statusCode in Enum.GetValues(typeof(DownloadStatusCode)))
            {
                if ((uint)statusCode == status)
                {
                    return statusCode;
                }
            }

            return DownloadStatusCode.IAP_DSP_DOWNLOAD_STATUS_UNKONOWN_ERROR;
        }

        public static MCUFlashDownloadStatusCode GetMCUFlashDownloadStatusCode(uint status)
        {
            foreach (MCUFlashDownloadStatusCode statusCode in Enum.GetValues(typeof(MCUFlashDownloadStatusCode)))
            {
                if ((uint)statusCode == status)
                {
                    return statusCode;
                }
            }

            return MCUFlashDownloadStatusCode.IAP_DSP_MCU_FLASH_DOWNLOAD_STATUS_UNKONOWN_ERROR;
        }
        #endregion
    }
}
