// Stand-in for a KX karaoke DSP effector (the hardware this machine does not have). It speaks the
// device's frame format on UDP (127.0.0.1) and/or a pty with its own small codec, keeps one memory
// block per module, the system parameters, the mode names and the saved modes, and logs every write
// it receives. Its activation code never passes the program's check.
//   mono DeviceSimulator.exe --udp <port> [--pty <path>] [--model <code>] [--drop-first] [--no-save]
// --drop-first drops its first reply; --no-save leaves mode saves unanswered (a failing device).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceSimulator
{
    class Device
    {
        const byte Header = 0xFC, Identity = 0x31, Read = 0xA0, Write = 0xA7, SystemModule = 10;
        const int ModeCount = 8;
        // Block lengths in shorts and where the EQ group starts: music then four outputs.
        static readonly int[] blockLength = { 54, 46, 46, 46, 46 };
        static readonly int[] eqOffset = { 2, 0, 0, 0, 0 };

        readonly object stateLock = new object();
        readonly uint modelCode;
        bool dropNext;
        public bool refuseSaves;
        byte key;
        bool encrypted;
        short[][] modules = blockLength.Select(n => new short[n]).ToArray();
        Dictionary<byte, short> system = new Dictionary<byte, short>();
        readonly string[] modeNames = Enumerable.Range(1, ModeCount).Select(i => "Preset " + i).ToArray();
        readonly Dictionary<int, Tuple<short[][], Dictionary<byte, short>>> savedModes = new Dictionary<int, Tuple<short[][], Dictionary<byte, short>>>();
        int tick;

        public Device(uint modelCode_, bool dropFirst)
        {
            modelCode = modelCode_;
            dropNext = dropFirst;
            foreach (byte addr in new byte[] { 0x08, 0x0A, 0x0C }) system[addr] = 100;   // maximum volumes
            system[0x13] = 30; system[0x14] = 40; system[0x15] = 50; system[0x16] = 5;  // volumes, timbre
        }

        static void Log(string format, params object[] args)
        {
            Console.WriteLine(format, args);
            Console.Out.Flush();
        }

        /// <summary>
        /// The reply to one whole frame, or null when none is due.
        /// </summary>
        public byte[] Handle(byte[] frame)
        {
            lock (stateLock)
            {
                // Each session starts in plain text: a plain handshake ends an earlier session's key.
                if (encrypted && IsPlainHandshake(frame)) encrypted = false;
                if (encrypted) Xor(frame);
                if (frame[frame.Length - 1] != CheckSum(frame))
                {
                    Log("BAD CHECKSUM {0}", BitConverter.ToString(frame));
                    return null;
                }
                byte[] reply = frame[3] == Write ? HandleWrite(frame) : HandleRead(frame);
                if (reply != null && dropNext)
                {
                    dropNext = false;
                    Log("DROPPED reply");
                    return null;
                }
                return reply;
            }
        }

        byte[] HandleWrite(byte[] f)
        {
            byte module = f[4], addr = f[5];
            short value = f.Length > 8 ? BitConverter.ToInt16(f, 6) : (short)0;
            byte[] ack = { 0xFE, 0xBB };
            if (module != SystemModule)
            {
                if (module >= modules.Length) return null;
                if (addr == 0x20)
                {
                    short[] eq = Enumerable.Range(0, 6).Select(i => BitConverter.ToInt16(f, 6 + 2 * i)).ToArray();
                    Array.Copy(eq, 1, modules[module], eqOffset[module] + 2 + 5 * eq[0], 5);
                    Log("WRITE EQ module={0} band={1} type={2} freq={3} gain={4} q={5}", module, eq[0], eq[1], eq[2], eq[3], eq[4]);
                }
                else
                {
                    int index = ParamIndex(module, addr);
                    if (index < 0) return null;
                    modules[module][index] = value;
                    Log("WRITE PARAM module={0} addr=0x{1:X2} value={2}", module, addr, value);
                }
                return ack;
            }
            switch (addr)
            {
                case 0x30:
                    Log(value == 0 ? "OFFLINE" : value == 1 ? "CONNECT" : "HEARTBEAT");
                    if (value != 2) encrypted = false;
                    break;
                case 0x28:
                    key = (byte)((value & 0xFF) ^ ((value >> 8) & 0xFF));
                    encrypted = true;
                    Log("KEY set");
                    break;
                case 0x0F:
                    {
                        int index = BitConverter.ToInt16(f, 6);
                        if (index >= modules.Length) return null;
                        for (int i = 0; i < modules[index].Length && 8 + 2 * i + 1 < f.Length - 1; i++)
                            modules[index][i] = BitConverter.ToInt16(f, 8 + 2 * i);
                        Log("WRITE MODULE {0} ({1} values)", index, (f.Length - 9) / 2);
                    }
                    break;
                case 0x01:
                    if (refuseSaves)
                    {
                        Log("SAVE REFUSED");
                        return null;
                    }
                    {
                        int index = BitConverter.ToInt16(f, 6);
                        modeNames[index] = Encoding.UTF8.GetString(f, 8, 20).TrimEnd('\0');
                        savedModes[index] = Tuple.Create(modules.Select(m => (short[])m.Clone()).ToArray(), new Dictionary<byte, short>(system));
                        Log("SAVE MODE {0} \"{1}\"", index, modeNames[index]);
                    }
                    break;
                case 0x03:
                    if (savedModes.ContainsKey(value))
                    {
                        modules = savedModes[value].Item1.Select(m => (short[])m.Clone()).ToArray();
                        system = new Dictionary<byte, short>(savedModes[value].Item2);
                    }
                    system[addr] = value;
                    Log("RECALL MODE {0}", value);
                    break;
                default:
                    system[addr] = value;
                    Log("WRITE SYSTEM addr=0x{0:X2} value={1}", addr, value);
                    break;
            }
            return ack;
        }

        static bool IsPlainHandshake(byte[] f)
        {
            return f.Length == 9 && f[3] == Write && f[4] == SystemModule && f[5] == 0x30
                && f[6] == 1 && f[7] == 0 && f[8] == CheckSum(f);
        }

        static int ParamIndex(byte module, byte addr)
        {
            if (module == 0) return addr == 1 ? 0 : addr == 2 ? 1 : addr == 3 ? 3 : -1;
            if (addr >= 1 && addr <= 9) return 36 + addr;
            return addr == 0x0A ? 1 : -1;
        }

        byte[] HandleRead(byte[] f)
        {
            byte addr = f[5];
            List<byte> payload = new List<byte>();
            switch (addr)
            {
                case 0x20: payload.AddRange(BitConverter.GetBytes((ushort)modelCode)); break;
                case 0x48: payload.AddRange(new byte[8]); break;
                case 0x00: payload.AddRange(Text(modeNames[f[6] % ModeCount], 20)); break;
                case 0x74: payload.AddRange(new byte[4]); break;
                case 0x75: payload.AddRange(Text("", 20)); break;
                case 0x05: payload.AddRange(Encoding.ASCII.GetBytes("000000")); break;
                case 0x06: payload.AddRange(Encoding.ASCII.GetBytes("0000")); break;
                case 0x1A: payload.AddRange(new byte[] { 0x4B, 0x58, 0x00, 0x01 }); break;
                case 0x1B: payload.AddRange(Text("KX-SIM", 16)); break;
                case 0x1C: payload.AddRange(BitConverter.GetBytes(0x00010002u)); break;
                case 0x1D: payload.AddRange(BitConverter.GetBytes(42u)); break;
                case 0x10:
                    {
                        int index = f[6];
                        if (index >= modules.Length) return null;
                        Log("READ MODULE {0}", index);
                        payload.AddRange(BitConverter.GetBytes((short)index));
                        foreach (short v in modules[index]) payload.AddRange(BitConverter.GetBytes(v));
                    }
                    break;
                case 0x29: payload.AddRange(Status()); break;
                default:
                    short value;
                    system.TryGetValue(addr, out value);
                    payload.AddRange(BitConverter.GetBytes(value));
                    break;
            }
            return Response(addr, payload);
        }

        /// <summary>
        /// Levels in dB from the volumes and mutes, moving a little with every status read.
        /// </summary>
        IEnumerable<byte> Status()
        {
            tick++;
            float music = Get(0x17) != 0 ? -100f : -60f + 0.5f * Get(0x13);
            float mic = Get(0x18) != 0 ? -100f : -60f + 0.5f * Get(0x14);
            float wobble = (tick % 5) - 2;
            List<float> levels = new List<float> { -30f };
            levels.AddRange(Enumerable.Repeat(-40f, 5));
            levels.AddRange(Enumerable.Range(0, 8).Select(i => Math.Max(music, mic) + wobble - i));
            levels.AddRange(new[] { music + wobble, music + wobble });
            levels.AddRange(new[] { mic + wobble, mic + wobble });
            return levels.SelectMany(BitConverter.GetBytes);
        }

        short Get(byte addr)
        {
            short value;
            system.TryGetValue(addr, out value);
            return value;
        }

        byte[] Response(byte addr, List<byte> payload)
        {
            List<byte> frame = new List<byte> { Header, Identity, 0, Read, SystemModule, addr };
            frame.AddRange(payload);
            frame.Add(0);
            frame[2] = (byte)(frame.Count - 3);
            byte[] result = frame.ToArray();
            result[result.Length - 1] = CheckSum(result);
            if (encrypted) Xor(result);
            return result;
        }

        static byte[] Text(string text, int length)
        {
            byte[] data = new byte[length];
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            Array.Copy(bytes, data, Math.Min(bytes.Length, length));
            return data;
        }

        void Xor(byte[] frame)
        {
            for (int i = 6; i < frame.Length - 1; i++) frame[i] ^= key;
        }

        static byte CheckSum(byte[] frame)
        {
            int sum = frame[0];
            for (int i = 3; i < frame.Length - 1; i++) sum += frame[i];
            return (byte)((sum & 0xFF) ^ frame[1]);
        }

        /// <summary>
        /// Takes whole frames off the front of a byte stream.
        /// </summary>
        public static IEnumerable<byte[]> Frames(List<byte> pending)
        {
            while (pending.Count > 0)
            {
                int start = pending.IndexOf(Header);
                if (start < 0) { pending.Clear(); yield break; }
                pending.RemoveRange(0, start);
                if (pending.Count < 3 || pending.Count < pending[2] + 3) yield break;
                int length = pending[2] + 3;
                byte[] frame = pending.Take(length).ToArray();
                pending.RemoveRange(0, length);
                yield return frame;
            }
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            int udpPort = 0;
            string ptyPath = null;
            uint model = 0x01;
            bool dropFirst = false, noSave = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--udp": udpPort = int.Parse(args[++i]); break;
                    case "--pty": ptyPath = args[++i]; break;
                    case "--model": model = Convert.ToUInt32(args[++i], args[i].StartsWith("0x") ? 16 : 10); break;
                    case "--drop-first": dropFirst = true; break;
                    case "--no-save": noSave = true; break;
                    default: Console.Error.WriteLine("usage: DeviceSimulator --udp <port> [--pty <path>] [--model <code>] [--drop-first] [--no-save]"); return 2;
                }
            }
            Device device = new Device(model, dropFirst) { refuseSaves = noSave };
            if (ptyPath != null)
            {
                new Thread(() => ServePty(device, ptyPath)) { IsBackground = true }.Start();
            }
            if (udpPort > 0)
            {
                UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort));
                Console.WriteLine("LISTENING udp {0} model 0x{1:X2}", udpPort, model);
                Console.Out.Flush();
                while (true)
                {
                    IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] datagram = udp.Receive(ref remote);
                    foreach (byte[] frame in Device.Frames(new List<byte>(datagram)))
                    {
                        byte[] reply = device.Handle(frame);
                        if (reply != null) udp.Send(reply, reply.Length, remote);
                    }
                }
            }
            Console.WriteLine("LISTENING pty {0} model 0x{1:X2}", ptyPath, model);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        static void ServePty(Device device, string path)
        {
            // A raw line without echo, whatever the pty was made with.
            System.Diagnostics.Process.Start("stty", "-F " + path + " raw -echo").WaitForExit();
            // Separate unbuffered streams: one buffer shared by reads and writes would send read bytes back.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
            using (FileStream output = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
            {
                List<byte> pending = new List<byte>();
                byte[] buffer = new byte[1024];
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending.AddRange(buffer.Take(n));
                    foreach (byte[] frame in Device.Frames(pending).ToList())
                    {
                        byte[] reply = device.Handle(frame);
                        if (reply != null) { output.Write(reply, 0, reply.Length); output.Flush(); }
                    }
                }
            }
        }
    }
}
