/*
 * Unit tests for the device-communication, configuration, audio-product, smoothing and delay
 * helpers. Each test builds its objects locally and checks results with xUnit assertions. The
 * network tests use loopback sockets, and ManualResetEvent handles let the test wait, with a
 * three-second timeout, for events raised on the clients' own threads. NetTests reads a private
 * field through the Field helper of SystemPanelTests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GARDENIA.AudioProducts;
using GARDENIA.Comm;
using GARDENIA.Comm.CentralControl;
using GARDENIA.Comm.CommDevices;
using GARDENIA.Comm.Net;
using GARDENIA.Common;
using GARDENIA.Effectors;
using GARDENIA.RTA.Core;
using Xunit;

namespace GARDENIA.Tests
{
    public class CentralControlTests
    {
        [Fact]
        public void CommandsAreFramedAndResponsesEchoThem()
        {
            // Every value of the command enum is checked, so an enum member without a framing rule
            // in GetCommand fails here.
            foreach (CentralControlProtocol.Commmand type in Enum.GetValues(typeof(CentralControlProtocol.Commmand)))
            {
                byte[] cmd = CentralControlProtocol.GetCommand(new CentralControlCmd(type, 7));
                // Each frame starts with the fixed bytes FE FD FB, then the command type, then the
                // 7 passed to the constructor; bytes after the fifth are not checked.
                Assert.Equal(new byte[] { 0xFE, 0xFD, 0xFB, (byte)type, 7 }, cmd.Take(5).ToArray());
                Assert.True(CentralControlProtocol.CheckResponseIsCompleted(cmd.ToList()));
                // A clone of the command serves as the response, so a device echo must be accepted
                // while the original frame stays intact for the comparison.
                byte[] response = CentralControlProtocol.GetResponse((byte[])cmd.Clone());
                Assert.True(CentralControlProtocol.CheckResponseIsOK(cmd, response));
                // Flipping the low bit of byte 4, which holds the 7, must make the echo fail the
                // check.
                response[4] ^= 1;
                Assert.False(CentralControlProtocol.CheckResponseIsOK(cmd, response));
            }
            // An undefined command value yields null rather than a frame.
            Assert.Null(CentralControlProtocol.GetCommand(new CentralControlCmd((CentralControlProtocol.Commmand)0x99, 1)));
            // A two-byte list that does not begin with the FE FD FB header is not reported
            // complete.
            Assert.False(CentralControlProtocol.CheckResponseIsCompleted(new List<byte> { 0xFB, 0xFD }));
        }
    }

    public class NetTests
    {
        [Fact]
        public void TcpClientExchangesDataAndReportsDisconnect()
        {
            // Port 0 lets the operating system pick a free port, which is read back from
            // LocalEndpoint on the next lines.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            TCPClient client = new TCPClient();
            // Each client event is turned into a handle that the test waits on with a timeout.
            ManualResetEvent connected = new ManualResetEvent(false), received = new ManualResetEvent(false),
                disconnected = new ManualResetEvent(false);
            byte[] got = null;
            client.ServerConnected += (s, e) => connected.Set();
            client.ServerDisconnected += (s, e) => disconnected.Set();
            client.DatagramReceived += (s, e) => { got = e.Datagram; received.Set(); };
            // Connect runs before AcceptTcpClient, and the blocking accept then completes the
            // connection the client started.
            client.Connect(IPAddress.Loopback, port);
            using (TcpClient server = listener.AcceptTcpClient())
            {
                Assert.True(connected.WaitOne(3000));
                client.Send(new byte[] { 1, 2, 3 });
                byte[] buffer = new byte[3];
                int n = 0;
                // A stream read may return fewer bytes than asked for, so the loop reads until all
                // three have arrived.
                while (n < 3) { n += server.GetStream().Read(buffer, n, 3 - n); }
                Assert.Equal(new byte[] { 1, 2, 3 }, buffer);
                server.GetStream().Write(new byte[] { 9, 8 }, 0, 2);
                Assert.True(received.WaitOne(3000));
                Assert.Equal(new byte[] { 9, 8 }, got);
            }
            // Disposing the server end at the close of the using block must raise
            // ServerDisconnected.
            Assert.True(disconnected.WaitOne(3000));
            // Close releases a client whose connect failed.
            listener.Stop();
            ManualResetEvent refused = new ManualResetEvent(false);
            client.ConnectionRefused += (s, e) => refused.Set();
            client.Connect(IPAddress.Loopback, port);
            Assert.True(refused.WaitOne(3000));
            client.Close();
            // The private _client field must be null after Close.
            Assert.Null(SystemPanelTests.Field<TcpClient>(client, "_client"));
        }

        [Fact]
        public void UdpClientSendsAndReceivesDatagrams()
        {
            // Init binds both clients, and bindPort then gives each one's port.
            UDPClient a = new UDPClient(), b = new UDPClient();
            a.Init();
            b.Init();
            ManualResetEvent received = new ManualResetEvent(false);
            UdpClientDatagramReceivedEventArgs<byte[]> args = null;
            b.DatagramReceived += (s, e) => { args = e; received.Set(); };
            a.SyncSendData(new IPEndPoint(IPAddress.Loopback, b.bindPort), new byte[] { 5, 6 });
            Assert.True(received.WaitOne(3000));
            Assert.Equal(new byte[] { 5, 6 }, args.Datagram);
            // The remote end point reported to b carries the port that a is bound to.
            Assert.Equal(a.bindPort, args.remoteEndPoint.Port);
            a.Close();
            b.Close();
            // Opening, closing and opening again checks that Close leaves the device able to open
            // a second time.
            UDPDevice device = new UDPDevice(CommServiceBase.CheckFrameIsCompleted, new List<byte>());
            Assert.True(device.Open());
            device.Close();
            Assert.True(device.Open());
            device.Close();
        }
    }

    public class CommBasicsTests
    {
        [Fact]
        public void CmdQueueMergesCommandsWithTheSameIdentity()
        {
            // The queue sets this event on a push, so a consumer waiting on it can wake.
            AutoResetEvent signal = new AutoResetEvent(false);
            CmdQueue queue = new CmdQueue(signal);
            queue.Push(new CommCmd(new byte[] { 1 }, 10));
            queue.Push(new CommCmd(new byte[] { 2 }, 20, CmdType.ReadSystemStatus));
            // A second push with identity 10 merges with the first: the later payload {3} wins,
            // but the command keeps its place ahead of identity 20, as the pops below show.
            queue.Push(new CommCmd(new byte[] { 3 }, 10));
            Assert.True(signal.WaitOne(0));
            Assert.True(queue.IsContainNormalCmd());
            CommCmd first = queue.Pop();
            Assert.Equal(10, first.identity);
            Assert.Equal(new byte[] { 3 }, first.cmd);
            // Once both commands are popped, Pop returns null and no normal command remains.
            Assert.Equal(20, queue.Pop().identity);
            Assert.Null(queue.Pop());
            Assert.False(queue.IsContainNormalCmd());
        }

        [Fact]
        public void CommKeyPairSplitsTheKey()
        {
            CommKeyPair pair = new CommKeyPair();
            // 0xA412 splits into its low byte 0x12 for key1 and its high byte 0xA4 for key2.
            pair.Update(unchecked((short)0xA412));
            Assert.Equal(0x12, pair.key1);
            Assert.Equal(0xA4, pair.key2);
        }
    }

    public class AppConfigTests
    {
        [Fact]
        public void SupportedModelsAreTheKxProducts()
        {
            Assert.True(AppConfig.DeviceModelIsSupported(DeviceModel.K320));
            Assert.True(AppConfig.DeviceModelIsSupported(DeviceModel.GARDENIA300_4I));
            Assert.False(AppConfig.DeviceModelIsSupported(DeviceModel.VHi));
            Assert.True(AppConfig.IsShowSwitchDeviceModelMenuItem());
            // Both the order and the display names are compared exactly, so renaming or reordering
            // a supported model fails this test.
            Assert.Equal(new[] { "K320", "K220", "A300", "ELVIRA ES5 Pro", "ELVIRA ES5 Ultra", "VELTAVIA GARDENIA" },
                AppConfig.GetSupportedDeviceModelList());
        }
    }

    public class AudioProductTests
    {
        [Fact]
        public void ValidityRangesAndLabels()
        {
            // Power is valid from 100 to 2000, and 99 is rejected; size 21, loudspeaker impedance
            // 0, amplifier impedance 101 and microphone volume 101 are out of range; sensitivity
            // 0.01 passes and 5.1 fails.
            Assert.True(Loudspeaker.PowerIsValid(100) && Loudspeaker.PowerIsValid(2000));
            Assert.False(Loudspeaker.PowerIsValid(99) || Loudspeaker.SizeIsValid(21) || Loudspeaker.ImpedanceIsValid(0));
            Assert.True(PowerAmplifier.SensitivityIsValid(0.01f) && !PowerAmplifier.SensitivityIsValid(5.1f));
            Assert.False(PowerAmplifier.ImpedanceIsValid(101) || Microphone.RecommendedVolumeIsValid(101));
            // The loudspeaker label puts brand and model on one line, and power, size and
            // impedance on the next, joined by the platform newline.
            Assert.Equal("Brand: B, Model: M" + Environment.NewLine + "Power: 500W, Size: 12″, Impedance: 8 ohms",
                new Loudspeaker("B", "M", 500, 12, 8).label);
            Assert.Equal("Brand: B, Model: M", new Microphone("B", "M").label);
            Assert.StartsWith("Power amplifier: ", new PowerAmplifier("B", "M", 500, 8, 1f).basicInfo);
            // Two microphones that differ only in letter case make a single set entry, so equality
            // and hashing ignore the case of brand and model.
            Assert.Single(new HashSet<AudicProductBase> { new Microphone("Brand", "M1"), new Microphone("BRAND", "m1") });
        }
    }

    public class SmoothingTests
    {
        [Fact]
        public void LinearValueSmootherWeighsTheHistory()
        {
            LinearValueSmoother smoother = LinearValueSmoother.Create3thOrderSmoother();
            smoother.GetSmoothValue(12);
            smoother.GetSmoothValue(6);
            // Inputs 12 and 6 followed by 0 give 2.5 rather than 0, so earlier inputs count toward
            // each result.
            Assert.Equal(2.5, smoother.GetSmoothValue(0), 6);
            smoother.Clear();
            // After Clear the history is gone, and a lone 12 gives 8.
            Assert.Equal(8, smoother.GetSmoothValue(12), 6);
        }

        [Fact]
        public void PeakValueHolderHoldsThenFalls()
        {
            // Values clamp to the 0 to 100 range given first, so 150 becomes a peak of 100.
            PeakValueHolder holder = new PeakValueHolder(0, 100, 0, 48f);
            Assert.True(holder.UpdateCurrValue(150));
            Assert.Equal(100, holder.peakValue);
            // A lower value leaves the held peak in place, so the call reports no change.
            Assert.False(holder.UpdateCurrValue(50));
            // Moving the trigger time one second back lets FreeFall act at once; the current value
            // must then have dropped into 70 to 80.
            holder.peakTriggerTime = DateTime.Now.AddSeconds(-1);
            Assert.True(holder.FreeFall());
            Assert.InRange(holder.currValue, 70, 80);
            holder.Reset();
            // After Reset there is nothing left to fall.
            Assert.False(holder.FreeFall());
        }
    }

    public class DelayTests
    {
        [Fact]
        public void LabelsAndIndexFromText()
        {
            Delay delay = new Delay(48000);
            // At 48000 Hz, 480 samples is 10 ms, and the 3.44 m figure matches 10 ms at 344 m/s.
            Assert.Equal("10.00ms   (3.44m)", Delay.GetLabel(480, 48000));
            Assert.Equal(480, delay.CalcDelayIndex("10ms"));
            // One metre at 344 m/s is about 2.907 ms, or 139.5 samples at 48000 Hz, which becomes
            // 140; a space before the unit is accepted.
            Assert.Equal(140, delay.CalcDelayIndex("1m"));
            Assert.Equal(140, delay.CalcDelayIndex("1 m"));
            // A bare number is taken as milliseconds, so 1 gives 48 samples.
            Assert.Equal(48, delay.CalcDelayIndex("1"));
            Assert.Equal(-1, delay.CalcDelayIndex(" "));
            Assert.Equal(-1, delay.CalcDelayIndex("x ms"));
            // An offset at its maximum must survive both a sample-rate change and Init at the new
            // rate.
            delay.delayOffset = Delay.maxOffset;
            delay.UpdateSr(96000);
            Assert.Equal(Delay.maxOffset, delay.delayOffset);
            delay.Init(96000, 200);
            Assert.Equal(Delay.maxOffset, delay.delayOffset);
        }
    }
}
