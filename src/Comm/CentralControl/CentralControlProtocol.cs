/*
 * Builds and checks the six-byte frames used on a central control link. GetCommand sends a
 * CentralControlCmd to the builder for its type. Each builder takes a frame from GetCmd that
 * already holds the three header bytes and the command byte, writes the payload byte, then writes
 * the verification byte. A reply is expected to be the same six bytes with only the first byte
 * replaced by ResponseHeader1. So CheckResponseIsCompleted waits for exactly six received bytes,
 * and CheckResponseIsOK compares the reply with the frame that was sent. GetResponse builds such a
 * reply from a command frame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GARDENIA.Core;

namespace GARDENIA.Comm.CentralControl
{
    public class CentralControlProtocol
    {
        /// <summary>
        /// The underlying byte value of each member is written as-is into the frame's command byte,
        /// so changing a value changes what goes on the wire.
        /// </summary>
        public enum Commmand : byte
        {
            SetMusicVolume = 0x22,
            SetMicVolume = 0x33,
            SetEffectVolume = 0x44,
            RecallPreset = 0x55,
            SetMusicInputPort = 0x66
        }

        /// <summary>
        /// Byte positions inside the fixed six-byte frame: three header bytes, the command byte,
        /// one payload byte, then the verification byte.
        /// </summary>
        protected enum CmdFrame
        {
            Header1Index    = 0,
            Header2Index    = 1,
            Header3Index    = 2,
            CmdIndex        = 3,
            PayloadIndex    = 4,
            VerificationIndex = 5
        }

        public const byte CmdHeader1 = 0xFE;
        public const byte CmdHeader2 = 0xFD;
        public const byte CmdHeader3 = 0xFB;
        /// <summary>
        /// Replies begin with this byte where commands begin with CmdHeader1. It has the same value
        /// as CmdHeader3.
        /// </summary>
        public const byte ResponseHeader1 = 0xFB;
        private const int CmdLength = 6;

        public static byte[] GetCommand(CentralControlCmd cmd)
        {
            // A Commmand value that is not listed here, such as a byte cast to the enum, falls to
            // default and gets null instead of a frame.
            switch (cmd.cmdType)
            {
                case CentralControlProtocol.Commmand.SetMusicVolume:
                    return GetSetMusicVolumeCmd(cmd.cmdPayload);

                case CentralControlProtocol.Commmand.SetMicVolume:
                    return GetSetMicVolumeCmd(cmd.cmdPayload);

                case CentralControlProtocol.Commmand.SetEffectVolume:
                    return GetSetEffectVolumeCmd(cmd.cmdPayload);

                case CentralControlProtocol.Commmand.RecallPreset:
                    return GetRecallPresetCmd(cmd.cmdPayload);

                case CentralControlProtocol.Commmand.SetMusicInputPort:
                    return GetSetMusicInputPortCmd(cmd.cmdPayload);

                default:
                    return null;
            }
        }

        public static bool CheckResponseIsCompleted(List<byte> buffer)
        {
            Debug.Assert(buffer != null);
            // Only an exact count of six means complete. A buffer that has grown past six bytes
            // also returns false.
            return buffer.Count == CmdLength;
        }

        public static bool CheckResponseIsOK(byte[] cmd, byte[] response)
        {
            // A wrong length on either side fails at once, before any byte is read, so the index
            // loop below cannot run past the end.
            if (cmd.Length != CmdLength || response.Length != CmdLength)
                return false;

            if (response[(int)CmdFrame.Header1Index] != ResponseHeader1)
                return false;

            // Bytes 1 to 5 must echo the command: the two remaining header bytes, the command, the
            // payload and the verification byte.
            for (int i = (int)CmdFrame.Header2Index; i < CmdLength; ++i)
                if (response[i] != cmd[i])
                    return false;

            return true;
        }

        /// <summary>
        /// Example: volume 0x10 gives FE FD FB 22 10 32, where 0x32 is 0x22 XOR 0x10.
        /// </summary>
        public static byte[] GetSetMusicVolumeCmd(byte volume)
        {
            byte[] cmd = GetCmd(CentralControlProtocol.Commmand.SetMusicVolume);
            FillUint8ToBuffer(cmd, (int)CmdFrame.PayloadIndex, volume);
            FillVerification(cmd);
            return cmd;
        }

        public static byte[] GetSetMicVolumeCmd(byte volume)
        {
            byte[] cmd = GetCmd(CentralControlProtocol.Commmand.SetMicVolume);
            FillUint8ToBuffer(cmd, (int)CmdFrame.PayloadIndex, volume);
            FillVerification(cmd);
            return cmd;
        }

        public static byte[] GetSetEffectVolumeCmd(byte volume)
        {
            byte[] cmd = GetCmd(CentralControlProtocol.Commmand.SetEffectVolume);
            FillUint8ToBuffer(cmd, (int)CmdFrame.PayloadIndex, volume);
            FillVerification(cmd);
            return cmd;
        }

        public static byte[] GetRecallPresetCmd(byte presetModeIndex)
        {
            byte[] cmd = GetCmd(CentralControlProtocol.Commmand.RecallPreset);
            FillUint8ToBuffer(cmd, (int)CmdFrame.PayloadIndex, presetModeIndex);
            FillVerification(cmd);
            return cmd;
        }

        public static byte[] GetSetMusicInputPortCmd(byte musicInputPortIndex)
        {
            byte[] cmd = GetCmd(CentralControlProtocol.Commmand.SetMusicInputPort);
            FillUint8ToBuffer(cmd, (int)CmdFrame.PayloadIndex, musicInputPortIndex);
            FillVerification(cmd);
            return cmd;
        }

        /// <summary>
        /// Writes into the array it is given and returns that same array, so the caller's command
        /// frame is turned into the reply frame.
        /// </summary>
        public static byte[] GetResponse(byte[] cmd)
        {
            cmd[(int)CmdFrame.Header1Index] = ResponseHeader1;
            return cmd;
        }

        /// <summary>
        /// Fills only the first four bytes. The payload and verification bytes stay zero until the
        /// caller fills them, and verification must be written after the payload.
        /// </summary>
        private static byte[] GetCmd(Commmand command)
        {
            byte[] buffer = new byte[CmdLength];
            int index = (int)CmdFrame.Header1Index;
            index = FillUint8ToBuffer(buffer, index, CmdHeader1);
            index = FillUint8ToBuffer(buffer, index, CmdHeader2);
            index = FillUint8ToBuffer(buffer, index, CmdHeader3);
            index = FillUint8ToBuffer(buffer, index, (byte)command);
            return buffer;
        }

        private static byte GetVerification(byte[] data)
        {
            Debug.Assert(data != null && data.Length >= CmdLength);
            // The check covers only the command and payload bytes; the headers are not included.
            // For command 0x55 with payload 0x01 it gives 0x54.
            byte verification = (byte)(data[(int)CmdFrame.CmdIndex] ^ data[(int)CmdFrame.PayloadIndex]);
            return verification;
        }

        private static void FillVerification(byte[] cmd)
        {
            cmd[(int)CmdFrame.VerificationIndex] = GetVerification(cmd);
        }

        private static int FillUint8ToBuffer(byte[] buffer, int index, byte data)
        {
            buffer[index] = (byte)(data & 0xFF);
            // Returns the next free index so calls can be chained, as GetCmd does.
            return index + 1;
        }

        /// <summary>
        /// Writes low byte first (little-endian). For example, 0x1234 becomes 34 12, and the
        /// returned index moves ahead by two.
        /// </summary>
        private static int FillUint16ToBuffer(byte[] buffer, int index, UInt16 data)
        {
            buffer[index] = (byte)(data & 0xFF);
            buffer[index + 1] = (byte)((data >> 8) & 0xFF);
            return index + 2;
        }

        /// <summary>
        /// Writes four bytes, least significant first. For example, 0x11223344 becomes 44 33 22 11.
        /// </summary>
        private static int FillUint32ToBuffer(byte[] buffer, int index, UInt32 data)
        {
            buffer[index] = (byte)(data & 0xFF);
            buffer[index + 1] = (byte)((data >> 8) & 0xFF);
            buffer[index + 2] = (byte)((data >> 16) & 0xFF);
            buffer[index + 3] = (byte)((data >> 24) & 0xFF);
            return index + 4;
        }
    }
}
