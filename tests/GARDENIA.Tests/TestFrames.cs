/*
 * Builds device read-response frames, header, module, address, payload and check byte, plus
 * little-endian payloads of shorts, for feeding device code.
 */
using System.Collections.Generic;

namespace GARDENIA.Tests
{
    /// <summary>
    /// Builds device read responses: FC 31 len A0 module addr payload check.
    /// </summary>
    internal static class TestFrames
    {
        public static byte[] ReadResponse(byte module, byte addr, params byte[] payload)
        {
            List<byte> frame = new List<byte> { 0xFC, 0x31, 0, 0xA0, module, addr };
            frame.AddRange(payload);
            frame.Add(0);
            // The length counts every byte after the first three: a 2-byte payload gives a 9-byte
            // frame and a length of 6.
            frame[2] = (byte)(frame.Count - 3);
            int sum = frame[0];
            // The sum skips the 0x31 byte and the length byte; its low byte is then XORed with
            // 0x31.
            for (int i = 3; i < frame.Count - 1; i++) sum += frame[i];
            frame[frame.Count - 1] = (byte)((sum & 0xFF) ^ frame[1]);
            return frame.ToArray();
        }

        public static byte[] Shorts(IEnumerable<short> values)
        {
            List<byte> bytes = new List<byte>();
            // Low byte first, so -2 becomes 0xFE, 0xFF.
            foreach (short v in values) { bytes.Add((byte)(v & 0xFF)); bytes.Add((byte)((v >> 8) & 0xFF)); }
            return bytes.ToArray();
        }
    }
}
