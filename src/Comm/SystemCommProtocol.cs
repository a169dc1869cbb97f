using System;
using System.Text;

namespace GARDENIA.Comm
{
    /// <summary>
    /// The system module's parameter addresses and the encodings of its text data.
    /// </summary>
    public class SystemCommProtocol
    {
        /// <summary>
        /// Mode names and custom device info texts are this many bytes, padded with zeros.
        /// </summary>
        public const int TextDataLength = 20;

        /// <summary>
        /// One-byte addresses in the system module. The command addresses 0x00 (mode name), 0x01
        /// (save mode), 0x0F/0x10 (module data), 0x30 (connection), 0x74/0x75 (custom device info)
        /// are used by CommProtocolBase directly. Where two names stand for one item, the second is
        /// an alias.
        /// </summary>
        public enum SystemParamAddr : byte
        {
            deviceModeSaveIndex = 0x02,
            deviceModeCallIndex = 0x03,
            musicInputGain = 0x04,
            systemPassword = 0x05,
            keyboardLockPassword = 0x06,
            musicStartVolume = 0x07,
            musicMaxVolume = 0x08,
            micStartVolume = 0x09,
            micMaxVolume = 0x0A,
            effectStartVolume = 0x0B,
            effectMaxVolume = 0x0C,
            userLogin = 0x0D,
            isLockKeyboard = 0x0E,
            musicInputPort = 0x11,
            isEnableRemote = 0x12,
            musicVolume = 0x13,
            micVolume = 0x14,
            effectVolume = 0x15,
            timbreControl = 0x16,
            musicMute = 0x17,
            micMute = 0x18,
            effectMute = 0x19,
            printTestValue = 0x1A,
            devicePrototypeModel = 0x1B,
            deviceFirmwareVersion = 0x1C,
            deviceFirmwareBuildNumber = 0x1D,
            deviceModel = 0x20,
            commKey = 0x28,
            systemStatus = 0x29,
            deviceActivationCode = 0x48,

            timbre = timbreControl,
            prototypeModel = devicePrototypeModel,
            firmwareVersion = deviceFirmwareVersion,
            firmwareBuildNumbers = deviceFirmwareBuildNumber,
        }

        public enum ConnectionFlag : byte
        {
            Disconnect = 0,
            Connect = 1,
            Online = 2
        }

        /// <summary>
        /// The four custom device info texts, in the order the device numbers them.
        /// </summary>
        public enum SystemCustomDeviceInfoData : short
        {
            Manufacturer = 0,
            DeviceModel = 1,
            Version = 2,
            Description = 3
        }

        public static byte[] PasswordEncode2PasswordData(string password)
        {
            return Encoding.ASCII.GetBytes(password ?? string.Empty);
        }

        public static string PasswordDataDecode2Password(byte[] data)
        {
            return Encoding.ASCII.GetString(data).TrimEnd('\0');
        }

        public static byte[] StringEncode2BinaryData(string text)
        {
            byte[] data = new byte[TextDataLength];
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            Array.Copy(bytes, data, Math.Min(bytes.Length, TextDataLength));
            return data;
        }

        public static string StringDataDecode2String(byte[] data)
        {
            return Encoding.UTF8.GetString(data).TrimEnd('\0');
        }

        /// <summary>
        /// Null unless data is a text.
        /// </summary>
        public static byte[] CustomDeviceInfoDataConvertToBytes(SystemCustomDeviceInfoData efd, object data)
        {
            string text = data as string;
            if (text == null)
            {
                return null;
            }
            byte[] result = new byte[TextDataLength];
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            Array.Copy(bytes, result, Math.Min(bytes.Length, TextDataLength));
            return result;
        }
    }

    public enum CommCmdType
    {
        Read,
        Write,
        Unknown
    }
}
