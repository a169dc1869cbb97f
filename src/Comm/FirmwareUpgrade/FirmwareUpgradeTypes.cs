/*
 * Holds the data types for updating firmware through a programmer: the selectable ports, the
 * programming parameters and their fixed wire size, the tasks and event payloads, and two
 * CommDevice transports. Both transports start a reader thread on Open that pushes each received
 * chunk into the shared receive buffer through AppendRecvData, and Close stops reading and closes
 * the port. The serial transport writes raw bytes, while the HID one splits each frame into output
 * reports and strips the report id from input reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GARDENIA.Core;
using GARDENIA.Tools;
using HidSharp;

namespace GARDENIA.Comm.FirmwareUpgrade
{
    public enum FirmwareUpgradeProcess
    {
        DSPProgrammerDownload,
        DSPProgrammerParamsUpload,
        DSPDownload,
    }

    public enum CommPortType
    {
        HID,
        RS232
    }

    /// <summary>
    /// ToString returns displayName, so anything that prints a port shows that name.
    /// </summary>
    public abstract class CommPort
    {
        public abstract CommPortType type { get; }
        public abstract string displayName { get; }

        public override string ToString()
        {
            return displayName;
        }
    }

    public class RS232CommPort : CommPort
    {
        public readonly string portName;

        public RS232CommPort(string portName_)
        {
            portName = portName_;
        }

        public override CommPortType type
        {
            get { return CommPortType.RS232; }
        }

        public override string displayName
        {
            get { return portName; }
        }
    }

    public class HIDCommPort : CommPort
    {
        public readonly string devicePath;
        private readonly string name;

        public HIDCommPort(string devicePath_, string name_)
        {
            devicePath = devicePath_;
            name = name_;
        }

        public override CommPortType type
        {
            get { return CommPortType.HID; }
        }

        public override string displayName
        {
            // A device named X shows as "HID: X".
            get { return "HID: " + name; }
        }

        /// <summary>
        /// The HID devices this machine has.
        /// </summary>
        public static HIDCommPort[] GetPorts()
        {
            try
            {
                // One port per HID device that the HidSharp local device list reports, labelled
                // with its friendly name.
                return DeviceList.Local.GetHidDevices().Select(d => new HIDCommPort(d.DevicePath, d.GetFriendlyName())).ToArray();
            }
            catch (Exception ex)
            {
                // Any enumeration error is logged and yields an empty array instead of an
                // exception.
                LogHelper.WriteInfo("HIDCommPort.GetPorts()... {0}", ex.Message);
                return new HIDCommPort[0];
            }
        }
    }

    /// <summary>
    /// The programming parameters the programmer keeps beside the image (104 bytes on the wire).
    /// </summary>
    public class DspProgrammerDownloadParams
    {
        public uint version { get; set; }
        public long timeStamp { get; set; }
        public uint retries { get; set; }
        public uint dspPowerResetDuration { get; set; }
        public uint dspBaudRate { get; set; }
        public uint crcBinFileLength { get; set; }
        public uint crcBinSize { get; set; }
        public uint envAddr { get; set; }
        public uint binCrc { get; set; }
        public string remarks { get; set; }

        public DspProgrammerDownloadParams()
        {
            version = 1;
            // Seconds since the Unix epoch, taken when the object is built.
            timeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            retries = 3;
            dspPowerResetDuration = 256;
            dspBaudRate = 1000000;
            remarks = string.Empty;
        }

        public static int GetSize()
        {
            // 4 (version, uint) + 8 (timeStamp, long) + 7 × 4 (the other uints) + 64 = 104 bytes.
            return 4 + 8 + 4 * 7 + 64;
        }
    }

    public class DeviceID
    {
        public readonly byte[] uid = new byte[12];

        public override string ToString()
        {
            // 12 bytes give 24 uppercase hex digits with the dashes removed, e.g. bytes 0A 1B
            // print as "0A1B".
            return BitConverter.ToString(uid).Replace("-", string.Empty);
        }
    }

    public class DspProgrammerDownloadTask
    {
        public readonly CommPort commPort;
        public readonly string CrcImageFilePath;
        public readonly bool isOnlyDownloadParams;
        public readonly DspProgrammerDownloadParams dspProgrammerDownloadParams = new DspProgrammerDownloadParams();
        public byte[] FileBuffer { get; set; }

        public DspProgrammerDownloadTask(CommPort commPort_, string crcImageFilePath, bool isOnlyDownloadParams_)
        {
            commPort = commPort_;
            CrcImageFilePath = crcImageFilePath;
            isOnlyDownloadParams = isOnlyDownloadParams_;
            // Remarks default to the file name without its folder: "dir/image.bin" gives
            // "image.bin".
            dspProgrammerDownloadParams.remarks = Path.GetFileName(crcImageFilePath);
        }
    }

    public class DspProgrammerParamsUploadTask
    {
        public readonly CommPort commPort;
        public readonly DspProgrammerDownloadParams downloadParams = new DspProgrammerDownloadParams();
        public readonly DeviceID deviceId = new DeviceID();

        public DspProgrammerParamsUploadTask(CommPort commPort_)
        {
            commPort = commPort_;
        }
    }

    public class FirmwareUpgradeDSPProgrammerArgs
    {
        public readonly FirmwareUpgradeProcess firmwareUpgradeProcess;
        public readonly object state;

        public FirmwareUpgradeDSPProgrammerArgs(FirmwareUpgradeProcess process, object state_)
        {
            firmwareUpgradeProcess = process;
            state = state_;
        }
    }

    public class FirmwareUpgradeCompletedArgs : EventBusArgs
    {
        public readonly FirmwareUpgradeProcess process;
        public readonly bool result;

        public FirmwareUpgradeCompletedArgs(FirmwareUpgradeProcess process_, bool result_)
            : base(EventType.FirmwareUpgradeCompleted)
        {
            process = process_;
            result = result_;
        }
    }

    public class FirmwareUpgradeOutputArgs : EventBusArgs
    {
        public readonly string content;
        public readonly bool isError;

        public FirmwareUpgradeOutputArgs(string content_, bool isError_)
            : base(EventType.FirmwareUpgradeOutput)
        {
            content = content_;
            isError = isError_;
        }
    }

    /// <summary>
    /// A port to the programmer; replies gather in the service's receive buffer.
    /// </summary>
    public abstract class FirmwareUpgradeDevice : CommDevice
    {
        /// <summary>
        /// Adds nothing to CommDevice; both programmer transports derive from it.
        /// </summary>
        protected FirmwareUpgradeDevice(CommProtocolDetector detector, List<byte> recvBuffer)
            : base(detector, recvBuffer)
        {
        }
    }

    public class FUSerialPortDevice : FirmwareUpgradeDevice
    {
        /// <summary>
        /// The 100 ms read timeout makes Read return regularly so the reader can notice Close;
        /// writes give up after writeTimeout (1000 ms).
        /// </summary>
        private readonly System.IO.Ports.SerialPort port = new System.IO.Ports.SerialPort { ReadTimeout = 100, WriteTimeout = writeTimeout };
        private Thread reader;
        private volatile bool isReading;

        public FUSerialPortDevice(CommProtocolDetector detector, List<byte> recvBuffer)
            : base(detector, recvBuffer)
        {
            // Starts at FirmwareUpgradeService.DefaultMCUBaudRate; the BaudRate property changes
            // it.
            BaudRate = FirmwareUpgradeService.DefaultMCUBaudRate;
        }

        public string portName
        {
            get { return port.PortName; }
            set { port.PortName = value; }
        }

        public int BaudRate
        {
            get { return port.BaudRate; }
            set { port.BaudRate = value; }
        }

        public override string connectionInfo
        {
            get { return portName; }
        }

        public override bool Open()
        {
            try
            {
                // A new reader thread starts on each successful Open; if the port fails to open,
                // no thread starts and false is returned.
                port.Open();
                isReading = true;
                reader = new Thread(ReadLoop) { IsBackground = true };
                reader.Start();
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfo("FUSerialPortDevice.Open()... {0}: {1}", portName, ex.Message);
                return false;
            }
        }

        private void ReadLoop()
        {
            byte[] buffer = new byte[8192];
            while (isReading)
            {
                try
                {
                    int count = port.Read(buffer, 0, buffer.Length);
                    // Only the bytes actually read are passed on: a 5-byte read into the 8192-byte
                    // buffer appends 5 bytes.
                    AppendRecvData(buffer.Take(count).ToArray());
                }
                catch (TimeoutException)
                {
                }
                catch (Exception)
                {
                    // Any error other than a read timeout ends the reader thread.
                    return;
                }
            }
        }

        /// <summary>
        /// The reader stops before the port closes, so it never reads from a port opened later.
        /// </summary>
        public override void Close()
        {
            // Join waits for the reader, which sees the cleared flag once its current read returns
            // or times out.
            isReading = false;
            if (reader != null)
            {
                reader.Join();
                reader = null;
            }
            port.Close();
        }

        protected override void Send(byte[] data)
        {
            // Writes the whole frame in one call, bounded by WriteTimeout.
            port.Write(data, 0, data.Length);
        }
    }

    /// <summary>
    /// The programmer on USB HID: frames go out in output reports and come back in input reports.
    /// </summary>
    public class FUHIDDevice : FirmwareUpgradeDevice
    {
        private HidStream stream;

        public FUHIDDevice(CommProtocolDetector detector, List<byte> recvBuffer)
            : base(detector, recvBuffer)
        {
        }

        public string devicePath { get; set; }

        public override string connectionInfo
        {
            get { return devicePath; }
        }

        public override bool Open()
        {
            try
            {
                // Matches by exact device path; a device no longer present makes Open return
                // false.
                HidDevice device = DeviceList.Local.GetHidDevices().FirstOrDefault(d => d.DevicePath == devicePath);
                if (device == null || !device.TryOpen(out stream))
                {
                    return false;
                }
                // Reads block until a report arrives or the stream closes, so Close ends the
                // reader by closing the stream.
                stream.ReadTimeout = Timeout.Infinite;
                // The read buffer is sized to the device's largest input report.
                new Thread(() => ReadLoop(device.GetMaxInputReportLength())) { IsBackground = true }.Start();
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfo("FUHIDDevice.Open()... {0}: {1}", devicePath, ex.Message);
                return false;
            }
        }

        private void ReadLoop(int reportLength)
        {
            byte[] report = new byte[reportLength];
            try
            {
                int count;
                // A read of 0 bytes or an exception, as when Close closes the stream, ends the
                // loop.
                while ((count = stream.Read(report, 0, report.Length)) > 0)
                {
                    // Byte 0 of each report is the report id and is dropped: a 65-byte read
                    // appends 64 bytes.
                    AppendRecvData(report.Skip(1).Take(count - 1).ToArray());
                }
            }
            catch (Exception)
            {
            }
        }

        public override void Close()
        {
            if (stream != null)
            {
                stream.Close();
                stream = null;
            }
        }

        /// <summary>
        /// Report id 0, then as much of the frame as a report holds, zero padded.
        /// </summary>
        protected override void Send(byte[] data)
        {
            // Each report carries one id byte plus length − 1 frame bytes. With length 65, a
            // 100-byte frame goes out as two reports: the first carries 64 bytes, the second 36
            // bytes followed by 28 zeros.
            int length = stream.Device.GetMaxOutputReportLength();
            for (int offset = 0; offset < data.Length; offset += length - 1)
            {
                byte[] report = new byte[length];
                Array.Copy(data, offset, report, 1, Math.Min(length - 1, data.Length - offset));
                stream.Write(report);
            }
        }
    }
}
