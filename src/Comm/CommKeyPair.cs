/*
 * Splits a 16-bit key into its low byte (key1) and high byte (key2), both zero until Update is
 * called; for example, 0x1234 gives key1 0x34 and key2 0x12.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

using GARDENIA.Comm.CommDevices;
using GARDENIA.Effectors;
using GARDENIA.Tools;
using GARDENIA.Core;

namespace GARDENIA.Comm
{
    public class CommKeyPair
    {
        public byte key1 { get; private set; }
        public byte key2 { get; private set; }

        public CommKeyPair()
        {
            key1 = 0; key2 = 0;
        }

        public void Update(Int16 key)
        {
            key1 = (byte)(key & 0xFF);
            key2 = (byte)((key >> 8) & 0xFF);
        }
    }
}
