// Stand-in for the DSP firmware programmer (hardware this machine does not have). On a pty it
// answers every command of the firmware upgrade protocol that the program sends: it keeps its own
// flash image, the programming parameters it is sent, the DSP's flash and a fixed UID, and logs
// each step. Frames: commands FD CC len(2) cmd payload, answers FB EE len(2) cmd payload, where len
// counts the command byte and the payload.
//   mono FirmwareProgrammer.exe --pty <path>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace FirmwareProgrammer
{
    static class Program
    {
        const int FlashSize = 4 * 1024 * 1024, Block = 4096;
        static readonly byte[] mcuFlash = Enumerable.Repeat((byte)0xFF, FlashSize).ToArray();
        static readonly byte[] dspFlash = Enumerable.Repeat((byte)0xFF, FlashSize).ToArray();
        static byte[] parameters = new byte[104];
        static readonly byte[] uid = { 0x47, 0x41, 0x52, 0x44, 0x45, 0x4E, 0x49, 0x41, 0x00, 0x00, 0x00, 0x01 };
        static FileStream output;

        static void Log(string format, params object[] args)
        {
            Console.WriteLine(format, args);
            Console.Out.Flush();
        }

        static int Main(string[] args)
        {
            if (args.Length != 2 || args[0] != "--pty")
            {
                Console.Error.WriteLine("usage: FirmwareProgrammer --pty <path>");
                return 2;
            }
            System.Diagnostics.Process.Start("stty", "-F " + args[1] + " raw -echo").WaitForExit();
            using (FileStream input = new FileStream(args[1], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
            using (output = new FileStream(args[1], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
            {
                Log("LISTENING pty {0}", args[1]);
                List<byte> pending = new List<byte>();
                byte[] buffer = new byte[8192];
                int n;
                while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending.AddRange(buffer.Take(n));
                    while (pending.Count >= 5)
                    {
                        int start = pending.FindIndex(b => b == 0xFD);
                        if (start < 0) { pending.Clear(); break; }
                        pending.RemoveRange(0, start);
                        if (pending.Count < 5) break;
                        int length = 4 + BitConverter.ToUInt16(pending.ToArray(), 2);
                        if (pending.Count < length) break;
                        byte[] frame = pending.Take(length).ToArray();
                        pending.RemoveRange(0, length);
                        if (frame[1] == 0xCC) Handle(frame[4], frame.Skip(5).ToArray());
                    }
                }
            }
            return 0;
        }

        static uint U32(byte[] data, int index)
        {
            return BitConverter.ToUInt32(data, index);
        }

        static void Answer(byte cmd, params byte[][] parts)
        {
            byte[] payload = parts.SelectMany(p => p).ToArray();
            List<byte> frame = new List<byte> { 0xFB, 0xEE };
            frame.AddRange(BitConverter.GetBytes((ushort)(payload.Length + 1)));
            frame.Add(cmd);
            frame.AddRange(payload);
            output.Write(frame.ToArray(), 0, frame.Count);
            output.Flush();
        }

        /// <summary>
        /// CRC-32 (reflected, polynomial 0xEDB88320) from the given seed, without a final inversion.
        /// </summary>
        static uint Crc(uint crc, byte[] data, int length)
        {
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }

        static void Handle(byte cmd, byte[] payload)
        {
            byte[] ok = BitConverter.GetBytes(0u);
            switch (cmd)
            {
                case 0x03:
                    Log("BAUDRATE {0}", U32(payload, 0));
                    Thread.Sleep((int)U32(payload, 4));
                    Answer(cmd, payload);
                    break;
                case 0x11:
                    Log("PREDOWNLOAD image size 0x{0:X8}", U32(payload, 16));
                    Answer(cmd, ok);
                    break;
                case 0x12:
                case 0x20:
                    {
                        uint address = U32(payload, 4);
                        bool valid = payload.Length == 8 + Block && address % Block == 0 && address + Block <= FlashSize;
                        if (valid) Array.Copy(payload, 8, cmd == 0x12 ? dspFlash : mcuFlash, address, Block);
                        Log("{0} 0x{1:X8} {2}", cmd == 0x12 ? "DSP" : "FLASH", address, valid ? "OK" : "ERROR");
                        Answer(cmd, BitConverter.GetBytes(address), BitConverter.GetBytes(valid ? 0u : 0x102u));
                    }
                    break;
                case 0x13:
                    {
                        uint length = U32(payload, 0), expected = U32(payload, 4);
                        uint crc = Crc(uint.MaxValue, dspFlash, (int)Math.Min(length, (uint)FlashSize));
                        Log("ENDDOWNLOAD crc 0x{0:X8} {1}", crc, crc == expected ? "OK" : "ERROR");
                        Answer(cmd, BitConverter.GetBytes(crc == expected ? 0u : 0x100u));
                    }
                    break;
                case 0x22:
                    if (payload.Length == parameters.Length)
                    {
                        parameters = payload;
                        uint fileLength = U32(payload, 24), binSize = U32(payload, 28), env = U32(payload, 32), binCrc = U32(payload, 36);
                        Log("PARAMS file 0x{0:X8} bin 0x{1:X8} env 0x{2:X8} crc 0x{3:X8} remarks {4}", fileLength, binSize, env, binCrc,
                            Encoding.UTF8.GetString(payload, 40, 64).TrimEnd('\0'));
                        Log("MCU FLASH crc 0x{0:X8}", Crc(uint.MaxValue, mcuFlash, (int)Math.Min(fileLength, (uint)FlashSize)));
                    }
                    Answer(cmd, BitConverter.GetBytes(payload.Length == parameters.Length ? 0u : 0x100u));
                    break;
                case 0x23:
                    Answer(cmd, parameters);
                    break;
                case 0x24:
                    Answer(cmd, uid);
                    break;
                default:
                    Log("UNKNOWN 0x{0:X2}", cmd);
                    break;
            }
        }
    }
}
