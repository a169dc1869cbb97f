/*
 * Tests firmware download and parameter read-back against a stub programmer connected through a
 * socat pseudo-terminal pair, together with the CRC and TLV search helpers. Programmer starts
 * socat and then the stub under mono, and collects the stub's output lines. MakeImage builds a
 * synthetic firmware file and Run drives a FirmwareUpgradeService until its completion event.
 * Tests assert on the stub's log, the service's output events, the firmware dialog's output and
 * the parameters the dialog read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GARDENIA.Comm.FirmwareUpgrade;
using GARDENIA.Core;
using GARDENIA.UI;
using Xunit;

namespace GARDENIA.Tests
{
    /// <summary>
    /// stubs/FirmwareProgrammer on one end of a socat pty pair; portName is the other end.
    /// </summary>
    internal sealed class Programmer : IDisposable
    {
        /// <summary>
        /// The end of the pty pair that the code under test opens. The stub holds end B.
        /// </summary>
        public readonly string portName;
        private readonly Process socat, programmer;
        public readonly List<string> log = new List<string>();

        public Programmer()
        {
            // A random link prefix in the temp folder keeps concurrent pairs apart.
            string link = Path.Combine(Path.GetTempPath(), "gardenia-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            portName = link + "A";
            // socat makes two linked raw ptys without echo, reachable through the links prefixA
            // and prefixB. ignoreeof keeps it running when a side reads end of file.
            socat = Process.Start(new ProcessStartInfo("socat", string.Format("pty,raw,echo=0,ignoreeof,link={0}A pty,raw,echo=0,ignoreeof,link={0}B", link)) { UseShellExecute = false });
            // Waits up to 5 s for link B, since the stub is started on it.
            for (int i = 0; i < 100 && !File.Exists(link + "B"); i++) Thread.Sleep(50);
            // The stub's path is relative to the test output folder, so the stub must already be
            // built in Release.
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "../../../../../stubs/FirmwareProgrammer/bin/Release/net48/FirmwareProgrammer.exe"));
            programmer = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" --pty {1}B", exe, link))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Output arrives on another thread, so the log is locked. Null data marks the end of
            // the stream.
            programmer.OutputDataReceived += (s, e) => { if (e.Data != null) lock (log) log.Add(e.Data); };
            programmer.BeginOutputReadLine();
            // The first line from the stub is the readiness signal. This waits up to 10 s for it.
            for (int i = 0; i < 200 && Lines().Length == 0; i++) Thread.Sleep(50);
        }

        public string[] Lines()
        {
            // Returns a copy, so callers can enumerate while the stub is still writing lines.
            lock (log) return log.ToArray();
        }

        public void Dispose()
        {
            // The stub is stopped before socat, which still holds the other end of its pty.
            foreach (Process p in new[] { programmer, socat })
            {
                if (!p.HasExited) p.Kill();
                p.WaitForExit();
            }
        }
    }

    public class FirmwareTests
    {
        /// <summary>
        /// 524288 − 8192 = 516096 = 0x7E000, the last 8 KB sector but one. It matches the DSP block
        /// 0x0007E000 expected below.
        /// </summary>
        private const int EnvAddr = 512 * 1024 - 8192;

        /// <summary>
        /// A 512 KB image: the chip keyword at 272 (flash size code 1), the env block with the
        /// base-info TLV (szSrcBin 20000) 8 KB from the end, pseudo-random data elsewhere.
        /// </summary>
        internal static string MakeImage(bool withKeyword = true)
        {
            // The file is 100 bytes short of 512 KB, so code that needs a full image must pad it.
            // The tests model that padding with 0xFF.
            byte[] image = new byte[512 * 1024 - 100];
            // A fixed seed gives the same bytes on every run, so CRCs are the same from run to
            // run.
            new Random(7).NextBytes(image);
            if (withKeyword)
            {
                Encoding.ASCII.GetBytes(CrcImageHelper.ChipKeyword).CopyTo(image, 272);
            }
            image[281] = 1;
            Encoding.ASCII.GetBytes(CrcImageHelper.EnvAddrKeyword).CopyTo(image, EnvAddr);
            // The TLV header after the keyword: type 0xBA10 and length 28, both little-endian
            // ushorts.
            BitConverter.GetBytes((ushort)0xBA10).CopyTo(image, EnvAddr + 8);
            BitConverter.GetBytes((ushort)28).CopyTo(image, EnvAddr + 10);
            // Zeroes the 28 value bytes, so only the size field set next is non-zero.
            Array.Clear(image, EnvAddr + 12, 28);
            // szSrcBin of 20000 is the bin size that read-back later reports rounded up to 20480.
            BitConverter.GetBytes(20000u).CopyTo(image, EnvAddr + 12);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, image);
            return path;
        }

        private static uint Crc(byte[] data, int length)
        {
            // Starts from 0xFFFFFFFF over the first length bytes. The result has no final
            // inversion, as CrcAndTlvSearch shows.
            return CrcImageHelper.CheckCRC(uint.MaxValue, data, 0, length);
        }

        private static bool Run(FirmwareUpgradeProcess process, object task, List<FirmwareUpgradeOutputArgs> output = null)
        {
            // Each run gets a new service, so events from earlier runs cannot finish this one.
            FirmwareUpgradeService service = new FirmwareUpgradeService();
            FirmwareUpgradeCompletedArgs completed = null;
            ManualResetEvent done = new ManualResetEvent(false);
            service.eventBus.RegisterHandler((s, e) =>
            {
                if (e is FirmwareUpgradeOutputArgs && output != null) output.Add((FirmwareUpgradeOutputArgs)e);
                if (e is FirmwareUpgradeCompletedArgs) { completed = (FirmwareUpgradeCompletedArgs)e; done.Set(); }
            });
            // StartWork must accept the task. The completion event then arrives later on another
            // thread.
            Assert.True(service.StartWork(new FirmwareUpgradeDSPProgrammerArgs(process, task)));
            // Allows up to two minutes for the run before failing.
            Assert.True(done.WaitOne(120000));
            Assert.Equal(process, completed.process);
            return completed.result;
        }

        /// <summary>
        /// Read in the firmware dialog on the given port; returns the output box once it ends.
        /// </summary>
        private static string ReadInForm(FirmwareUpgradeForm form, string portName)
        {
            ComboBox ports = SystemPanelTests.Field<ComboBox>(form, "portBox");
            // The port is added and selected, so Start uses it instead of a real serial port.
            ports.SelectedIndex = ports.Items.Add(new RS232CommPort(portName));
            Label result = SystemPanelTests.Field<Label>(form, "resultLabel");
            SystemPanelTests.Invoke(form, "Start", FirmwareUpgradeProcess.DSPProgrammerParamsUpload);
            // Pumps messages until the result label has text, which the form sets when the read
            // ends.
            RTAPageTests.Pump(() => result.Text.Length > 0);
            return SystemPanelTests.Field<TextBox>(form, "outputBox").Text;
        }

        [Fact]
        public void DownloadThenReadTheParameters()
        {
            string image = MakeImage();
            // 524188 image bytes plus 100 bytes of 0xFF give the full 524288 bytes that the
            // expected CRCs cover.
            byte[] padded = File.ReadAllBytes(image).Concat(Enumerable.Repeat((byte)0xFF, 100)).ToArray();
            using (Programmer programmer = new Programmer())
            using (FileStream openElsewhere = new FileStream(image, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                List<FirmwareUpgradeOutputArgs> output = new List<FirmwareUpgradeOutputArgs>();
                Assert.True(Run(FirmwareUpgradeProcess.DSPProgrammerDownload,
                    new DspProgrammerDownloadTask(new RS232CommPort(programmer.portName), image, false), output));
                // 524288 / 4096 = 128 flashed sectors, each reported OK.
                Assert.Equal(128, programmer.Lines().Count(l => l.StartsWith("FLASH") && l.EndsWith("OK")));
                Assert.Contains(string.Format("MCU FLASH crc 0x{0:X8}", Crc(padded, padded.Length)), programmer.Lines());
                // 0x0007F000 is the last 4 KB sector, 0x7F000 + 0x1000 = 0x80000.
                Assert.Contains(output, o => o.content.StartsWith("Write Flash Sector") && o.content.Contains("0x0007F000"));

                using (FirmwareUpgradeForm form = new FirmwareUpgradeForm())
                {
                    string shown = ReadInForm(form, programmer.portName);
                    DspProgrammerParamsUploadTask read = SystemPanelTests.Field<DspProgrammerParamsUploadTask>(form, "readTask");
                    Assert.Equal((uint)padded.Length, read.downloadParams.crcBinFileLength);
                    // 20000 rounded up to whole 4096-byte blocks: 5 × 4096 = 20480. The bin CRC is
                    // taken over that length of the padded image.
                    Assert.Equal(20480u, read.downloadParams.crcBinSize);
                    Assert.Equal((uint)EnvAddr, read.downloadParams.envAddr);
                    Assert.Equal(Crc(padded, 20480), read.downloadParams.binCrc);
                    Assert.Equal("4741524445", read.deviceId.ToString().Substring(0, 10));
                    // The dialog shows what the programmer was sent: PARAMS file .. bin .. env .. crc .. remarks ..
                    string[] sent = programmer.Lines().Last(l => l.StartsWith("PARAMS")).Split(' ');
                    Assert.Contains(string.Format("File length = {0}\r\nBin size = {1}\r\nEnv address = {2}\r\nCRC = {3}\r\nRemarks = {4}",
                        sent[2], sent[4], sent[6], sent[8], Path.GetFileName(image)).Replace("\r\n", Environment.NewLine), shown);
                    Assert.Contains("MCU UID = " + read.deviceId, shown);
                    // Reading from a port that does not exist shows no parameter block.
                    Assert.DoesNotContain("File length", ReadInForm(form, "/dev/gardenia-none"));
                }

                // A second download with the final flag true still succeeds but writes no further
                // FLASH lines.
                int flashLines = programmer.Lines().Count(l => l.StartsWith("FLASH"));
                Assert.True(Run(FirmwareUpgradeProcess.DSPProgrammerDownload,
                    new DspProgrammerDownloadTask(new RS232CommPort(programmer.portName), image, true)));
                Assert.Equal(flashLines, programmer.Lines().Count(l => l.StartsWith("FLASH")));
            }
        }

        [Fact]
        public void DirectDspDownloadEndsWithTheCrcCheck()
        {
            string image = MakeImage();
            using (Programmer programmer = new Programmer())
            {
                Assert.True(Run(FirmwareUpgradeProcess.DSPDownload, new DownloadTask { CrcImageFilePath = image, CommPortName = programmer.portName }));
                string[] lines = programmer.Lines();
                Assert.StartsWith("BAUDRATE 115200", lines[1]);
                Assert.StartsWith("PREDOWNLOAD", lines[2]);
                string[] blocks = lines.Where(l => l.StartsWith("DSP")).ToArray();
                // Blocks 0x1000 to 0x5000 cover the 20480 bytes of the bin size, then comes the
                // env sector at EnvAddr, and block 0 is written last.
                Assert.Equal(new[] { "DSP 0x00001000 OK", "DSP 0x00002000 OK", "DSP 0x00003000 OK", "DSP 0x00004000 OK",
                    "DSP 0x00005000 OK", "DSP 0x0007E000 OK", "DSP 0x00000000 OK" }, blocks);
                Assert.EndsWith("OK", lines.Last(l => l.StartsWith("ENDDOWNLOAD")));
            }
        }

        [Fact]
        public void CrcAndTlvSearch()
        {
            // 0xCBF43926 is the standard CRC-32 check value of "123456789". CheckCRC leaves out
            // the final inversion, so its result is the complement.
            Assert.Equal(~0xCBF43926u, CrcImageHelper.CheckCRC(uint.MaxValue, Encoding.ASCII.GetBytes("123456789"), 0, 9));
            byte[] buffer = new byte[8192];
            Encoding.ASCII.GetBytes(CrcImageHelper.EnvAddrKeyword).CopyTo(buffer, 100);
            // Two little-endian TLVs: type 0x0001 with the two bytes AA BB, then base-info type
            // 0xBA10 with the three bytes 1, 2, 3. They are placed 8 bytes after the keyword.
            byte[] tlvs = { 0x01, 0x00, 0x02, 0x00, 0xAA, 0xBB, 0x10, 0xBA, 0x03, 0x00, 1, 2, 3 };
            tlvs.CopyTo(buffer, 108);
            // The search starts at offset 50, before the keyword, and skips the first TLV to
            // return the base-info value.
            TLV_Type found = CrcImageHelper.TLV_FindBaseInfo(buffer, 50);
            Assert.Equal(new byte[] { 1, 2, 3 }, found.value);
            Assert.Equal(0x0001, CrcImageHelper.TLV_Find(0x0001, buffer, 50).type);
            // A buffer without the keyword gives null.
            Assert.Null(CrcImageHelper.TLV_FindBaseInfo(new byte[8192], 0));
            Assert.Equal((byte)FirmwareUpgradeProtocol.FUCommmand.DSPEndDownload, FirmwareUpgradeProtocol.GetDSPEndDownloadCmd()[4]);
            // The download command carries its block count as a 32-bit little-endian value right
            // after the command byte at index 4.
            Assert.Equal(new byte[] { (byte)FirmwareUpgradeProtocol.FUCommmand.DSPDownload, 3, 0, 0, 0 }, FirmwareUpgradeProtocol.GetDSPDownloadCmd(3).Skip(4).Take(5));
        }

        [Fact]
        public void BadImagesAndMissingPortsFail()
        {
            List<FirmwareUpgradeOutputArgs> output = new List<FirmwareUpgradeOutputArgs>();
            // An image without the chip keyword fails before any output names the port.
            Assert.False(Run(FirmwareUpgradeProcess.DSPProgrammerDownload,
                new DspProgrammerDownloadTask(new RS232CommPort("/dev/gardenia-none"), MakeImage(false), false), output));
            Assert.DoesNotContain(output, o => o.content.Contains("/dev/gardenia-none"));
            Assert.False(Run(FirmwareUpgradeProcess.DSPProgrammerDownload,
                new DspProgrammerDownloadTask(new RS232CommPort("/dev/gardenia-none"), "/tmp/gardenia-missing.bin", false)));
            output.Clear();
            // A parameter read on a missing port fails and reports an error that names the port.
            Assert.False(Run(FirmwareUpgradeProcess.DSPProgrammerParamsUpload, new DspProgrammerParamsUploadTask(new RS232CommPort("/dev/gardenia-none")), output));
            Assert.Contains(output, o => o.isError && o.content.Contains("/dev/gardenia-none"));
        }
    }
}
