/*
 * Programs firmware images into a DSP, either directly over a serial link or by staging them in
 * the programmer's MCU flash, and reads back the programmer's stored parameters and UID. StartWork
 * hands a request to a background worker, which runs one of three flows and then posts a
 * completion event with the result on eventBus; progress and error text go out on the same bus.
 * Each flow closes any open device, opens a new one with InitPort, runs its protocol steps in
 * order and closes the device again in a finally block. Every step sends one command with SyncSend
 * and parses the reply from _recvBuffer, which is shared with the device InitPort creates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using GARDENIA.Tools;
using System.ComponentModel;
using GARDENIA.Core;
using GARDENIA.Comm.FirmwareUpgrade;

namespace GARDENIA.Comm.FirmwareUpgrade
{
    public class FirmwareUpgradeService
    {
        public enum FlashOperateSize
        {
            Size64k = 65536,
            Size32k = 32768,
            Size4k = 4096,
            Size1k = 1024,
        }

        public const int DefaultDSPBaudRate = 115200;
        public const int DefaultMCUBaudRate = 57600;
        public const int DownloadDataMCUBaudRate = 115200;
        /// <summary>
        /// Base unit for reply timeouts, and the waits below are multiples of it. For example,
        /// PreDownloadWait is 16 × 1024 = 16384 ms, and the end-download step waits 10 ×
        /// EndDownloadWait = 81920 ms.
        /// </summary>
        public const int CommWaitTimeUnit = 1024; // ms
        public const int PreDownloadWait = 16*CommWaitTimeUnit;
        public const int Download4KWait = 1*CommWaitTimeUnit;
        public const int EndDownloadWait = 8 * CommWaitTimeUnit;
        public const int SetBaudRateDelay = 256; // ms

        /// <summary>
        /// Retries, DspIndex, DSPResetDuration and DownloadBaudRate go into the pre-download
        /// command, and DSPResetDuration must also be echoed in the baud-rate reply.
        /// </summary>
        private const uint Retries = 3;
        private const uint DspIndex = 0;
        private const uint DSPResetDuration = 256;
        private const uint DownloadBaudRate = 1000000;

        /// <summary>
        /// Length sent in the pre-download command; 0x1FF000 is 2093056 bytes.
        /// </summary>
        private const uint CrcFileLength = 0x1FF000;

        private const int Size4K = (int)FlashOperateSize.Size4k;
        /// <summary>
        /// In a direct download the bin area is written from offset 4096; DSP_Download writes the
        /// 4K block at 0 separately, last.
        /// </summary>
        private const int BIN_WRITE_START_ADDRESS = Size4K;
        private const byte DefaultFillData = 0xFF;

        /// <summary>
        /// Passed to every device InitPort creates, and every ParseResponse call reads from this
        /// same list. When requests go through StartWork, the IsBusy check keeps it to one flow at
        /// a time.
        /// </summary>
        private readonly List<byte> _recvBuffer = new List<byte>();
        private BackgroundWorker bgwComm;

        public readonly EventBus eventBus = new EventBus();

        /// <summary>
        /// Device for the current flow, or null when closed: InitPort sets it only after a
        /// successful open, and CloseCommDevice clears it.
        /// </summary>
        protected FirmwareUpgradeDevice fuDevice;

        public FirmwareUpgradeService()
        {
            bgwComm = new BackgroundWorker();
            bgwComm.DoWork += bgwComm_DoWork;
        }

        /// <summary>
        /// Runs on the worker thread. A null or wrong argument type returns with no completion
        /// event. A state of the wrong type throws InvalidCastException, which is only logged, so
        /// observers get no completion event then either. An unknown process still posts completion
        /// with false.
        /// </summary>
        private void bgwComm_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                bool rc = false;
                FirmwareUpgradeDSPProgrammerArgs args = e.Argument as FirmwareUpgradeDSPProgrammerArgs;
                if (args == null)
                {
                    return;
                }
                switch (args.firmwareUpgradeProcess)
                {
                    case FirmwareUpgradeProcess.DSPProgrammerDownload:
                        rc = DspProgrammerDownload((DspProgrammerDownloadTask)args.state);
                        break;
                    case FirmwareUpgradeProcess.DSPProgrammerParamsUpload:
                        rc = DspProgrammerParamsUpload((DspProgrammerParamsUploadTask)args.state);
                        break;
                    case FirmwareUpgradeProcess.DSPDownload:
                        rc = DspDownload((DownloadTask)args.state);
                        break;
                    default:
                        break;
                }
                
                eventBus.NotifyObserver(new FirmwareUpgradeCompletedArgs(args.firmwareUpgradeProcess, rc));
            }
            catch (System.Exception ex)
            {
                Log.OutputLine("bgwComm_DoWork()...异常：", ex.Message);
            }
        }
 

        #region public 接口方法
        
        /// <summary>
        /// Reads the stored programming parameters into task.downloadParams and then the MCU UID
        /// into task.deviceId, returning true only if both succeed. The finally block closes the
        /// device on every path, the early returns included.
        /// </summary>
        public bool DspProgrammerParamsUpload(DspProgrammerParamsUploadTask task)
        {
            try 
            {
                CloseCommDevice();
                if (!InitPort(task.commPort))
                {
                    return false;
                }
                if (!DSP_ReadProgrammingParams(task.downloadParams))
                {
                    return false;
                }
                if (!DSP_ReadDeviceId(task.deviceId))
                {
                    return false;
                }
                LogHelper.WriteInfo("发送数据完成");
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfo("DspProgrammerParamsUpload()...异常：{0}", ex.Message);
                return false;
            }
            finally
            {
                CloseCommDevice();
            }
            return true;
        }

        /// <summary>
        /// The image is loaded and checked into task.FileBuffer before the port is opened. Unless
        /// isOnlyDownloadParams is set, the whole padded image goes to MCU flash before the
        /// programming parameters are written.
        /// </summary>
        public bool DspProgrammerDownload(DspProgrammerDownloadTask task)
        {
            try 
            {
                if (!CheckCrcFilePath(task))
                {
                    OutputErrorInfoLine("CRC文件检测失败！");
                    return false;
                }
                CloseCommDevice();
                if (!InitPort(task.commPort))
                {
                    return false;
                }
                if (!task.isOnlyDownloadParams)
                {
                    if (!DSP_DownloadBinToMCUFlash(task))
                    {
                        return false;
                    }
                }
                if (!DSP_WriteProgrammingParams(task))
                {
                    return false;
                }
                LogHelper.WriteInfo("发送数据完成");
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfo("DspProgrammerDownload()...异常：{0}", ex.Message);
                return false;
            }
            finally
            {
                CloseCommDevice();
            }
            return true;
        }
       

        /// <summary>
        /// Writes the image straight into the DSP through the programmer's serial port: the file is
        /// checked and loaded as for the programmer, then the baud rate is switched, and the
        /// pre-download, the blocks and the CRC check follow.
        /// </summary>
        public bool DspDownload(DownloadTask task)
        {
            // A programmer task with no port is built only so CheckCrcFilePath can load and pad
            // the file into its FileBuffer.
            DspProgrammerDownloadTask fileTask = new DspProgrammerDownloadTask(null, task.CrcImageFilePath, false);
            try
            {
                if (!CheckCrcFilePath(fileTask))
                {
                    OutputErrorInfoLine("CRC文件检测失败！");
                    return false;
                }
                task.fileBuffer = fileTask.FileBuffer;
                CloseCommDevice();
                // The && chain stops at the first step that returns false. The port here is always
                // RS232, and UpdateBaudRate returns true for any other device type.
                return InitPort(new RS232CommPort(task.CommPortName)) && UpdateBaudRate() && DSP_PreDownload()
                    && DSP_Download(task) && DSP_EndDownload(task);
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfo("DspDownload()...异常：{0}", ex.Message);
                return false;
            }
            finally
            {
                CloseCommDevice();
            }
        }

        /// <summary>
        /// Returns false without queueing if a job is already running; the result of an accepted
        /// job arrives later as a completion event on eventBus.
        /// </summary>
        public bool StartWork(FirmwareUpgradeDSPProgrammerArgs firmwareUpgradeArgs)
        {
            if (bgwComm.IsBusy)
            {
                return false;
            }
            bgwComm.RunWorkerAsync(firmwareUpgradeArgs);

            return true;
        }

        #endregion

        #region private 方法

        /// <summary>
        /// Reads the file into task.FileBuffer rounded up to a multiple of 4096 and filled with
        /// 0xFF. It then rejects files under 4096 bytes or without the chip keyword at offset 272.
        /// Example: a 5000-byte file gives an 8192-byte buffer whose bytes 5000 to 8191 are 0xFF.
        /// </summary>
        private bool CheckCrcFilePath(DspProgrammerDownloadTask task)
        {
            if (!File.Exists(task.CrcImageFilePath))
            {
                LogHelper.WriteInfo("文件 {0} 不存在！", Path.GetFileName(task.CrcImageFilePath));
                return false;
            }
            FileInfo info = new FileInfo(task.CrcImageFilePath);

            using (FileStream fStream = File.Open(task.CrcImageFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                int length = (int)fStream.Length;
                // 文件长度非4K对齐，则补至4K对齐
                if ((length & 0xFFF) != 0)
                {
                    length = (length / Size4K + 1) * Size4K;
                }
                // Keeps the raw length if rounding up produced a smaller value, as happens when
                // the int multiplication overflows.
                if (length < fStream.Length)
                {
                    length = (int)fStream.Length;
                }
                task.FileBuffer = new byte[length];
                fStream.Read(task.FileBuffer, 0, task.FileBuffer.Length);

                // 文件尾部以0xFF补充
                for (int i = (int)fStream.Length; i < length; i++) 
                {
                    task.FileBuffer[i] = DefaultFillData;
                }
            }

            // The minimum-size check uses the original file length, not the padded buffer length.
            if (task.FileBuffer == null || info.Length < Size4K)
            {
                LogHelper.WriteInfo("CRC镜像文件 {0} 大小错误，不能小于4K！", info.Name);
                return false;
            }

            if (!Utils.CheckBinaryData(task.FileBuffer, 256 + 16, CrcImageHelper.ChipKeyword))
            {
                LogHelper.WriteInfo("CRC镜像文件 {0} 错误！", info.Name);
                return false;
            }

            LogHelper.WriteInfo("检测文件 {0} OK！", Path.GetFileName(info.Name));
            OutputInfoLine("检测文件 {0} OK！", Path.GetFileName(info.Name));

            return true;
        }

        /// <summary>
        /// Writes 4K blocks with DSP_Download4K in three stages: the bin area from offset 4096,
        /// then the block at the environment address, then the block at 0. The bin length is
        /// szSrcBin from the base-info record rounded up to 4096. Example: szSrcBin 10000 gives
        /// 12288, so blocks go to 0x1000, 0x2000 and 0x3000.
        /// </summary>
        private bool DSP_Download(DownloadTask task)
        {
            int envAddr = CrcImageHelper.GetBK3288EnvAddr(task.fileBuffer);
            TLV_Type info = CrcImageHelper.TLV_FindBaseInfo(task.fileBuffer, envAddr);
            if (info == null)
            {
                LogHelper.WriteInfo("查找 BaseInfo 失败");
                return false;
            }
            BinBaseInfo baseInfo = BinBaseInfo.ParseFromBuffer(info.value);
            int binLength = (int)(((baseInfo.szSrcBin + Size4K - 1) / Size4K) * Size4K);
            int downloadLength = 0;
            for (int addr = BIN_WRITE_START_ADDRESS; addr < BIN_WRITE_START_ADDRESS + binLength; )
            {
                LogHelper.WriteInfo("Write Flash Sector...地址：{0}", Utils.Uint32ToHexString((uint)addr));
                // Each block must start on a 4K boundary and have a full 4096 bytes left in the
                // bin area; otherwise the download stops with false.
                if (((addr & 0xFFF) == 0))
                {
                    if (BIN_WRITE_START_ADDRESS + binLength - addr >= Size4K)
                    {
                        LogHelper.WriteInfo("Write Flash Sector...地址:{0}，长度4k...",
                            Utils.Uint32ToHexString((uint)addr));
                        // The whole file buffer is passed with the address, and the reply must
                        // echo that address.
                        if (!DSP_Download4K(DspIndex, (uint)addr, task.fileBuffer))
                        {
                            LogHelper.WriteInfo("失败！");
                            return false;
                        }
                        LogHelper.WriteInfo("OK");
                    }
                    else
                    {
                        LogHelper.WriteInfo("无法处理尾部数据！");
                        return false;
                    }
                    addr += Size4K;
                    downloadLength += Size4K;
                }
                else
                {
                    LogHelper.WriteInfo("Bin文件Size没有4K对齐处理！");
                    return false;
                }
            }

            LogHelper.WriteInfo("Write Flash Sector...（Env Config）地址:{0}，长度4k...",
                Utils.Uint32ToHexString((uint)envAddr));
            if (!DSP_Download4K(DspIndex, (uint)envAddr, task.fileBuffer))
            {
                LogHelper.WriteInfo("失败！");
                return false;
            }

            LogHelper.WriteInfo("Write Flash Sector...（0-th Sector）地址:{0}，长度4k...",
                Utils.Uint32ToHexString(0));
            if (!DSP_Download4K(DspIndex, 0, task.fileBuffer))
            {
                LogHelper.WriteInfo("失败！");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the whole padded buffer to the programmer's flash in 4K blocks at addresses 0,
        /// 4096, and so on. fileDataAddress runs 4096 ahead of fileDownloadAddress and only bounds
        /// the loop, so the block count is the buffer length divided by 4096. Example: an 8192-byte
        /// buffer goes out as blocks at 0 and 0x1000. The base-info record must be found before any
        /// block is sent.
        /// </summary>
        private bool DSP_DownloadBinToMCUFlash(DspProgrammerDownloadTask task)
        {
            Debug.Assert(fuDevice != null 
                    && task.FileBuffer != null);

            int envAddr = CrcImageHelper.GetBK3288EnvAddr(task.FileBuffer);
            TLV_Type info = CrcImageHelper.TLV_FindBaseInfo(task.FileBuffer, envAddr);
            if (info == null)
            {
                LogHelper.WriteInfo("查找 BaseInfo 失败");
                OutputErrorInfoLine("查找 BaseInfo 失败!");
                return false;
            }
            BinBaseInfo baseInfo = BinBaseInfo.ParseFromBuffer(info.value);
            // CheckCrcFilePath has already padded the buffer to a multiple of 4096, so this
            // rounding normally leaves the length unchanged.
            int encodeDataLength = (task.FileBuffer.Length + Size4K - 1) / Size4K * Size4K;
            // 从bin文件的偏移0地址开始烧写
            int fileDownloadAddress = 0;
            for (int fileDataAddress = BIN_WRITE_START_ADDRESS;
                fileDataAddress < BIN_WRITE_START_ADDRESS + encodeDataLength;
                )
            {
                LogHelper.WriteInfo("Write Flash Sector...地址：{0}", Utils.Uint32ToHexString((uint)fileDownloadAddress));
                if (((fileDownloadAddress & 0xFFF) == 0))
                {
                    // 剩余文件数据大于等于 4096
                    if (BIN_WRITE_START_ADDRESS + encodeDataLength - fileDataAddress >= Size4K)
                    {
                        LogHelper.WriteInfo("Write Flash Sector...地址:{0}，长度4k...",
                            Utils.Uint32ToHexString((uint)fileDownloadAddress));
                        OutputInfo("Write Flash Sector...地址:{0}，长度4k...",
                            Utils.Uint32ToHexString((uint)fileDownloadAddress));

                        if (!DSP_Download4KToMCU(DspIndex, (uint)fileDownloadAddress, task.FileBuffer))
                        {
                            LogHelper.WriteInfo("失败！");
                            OutputErrorInfoLine("失败！");
                            return false;
                        }
                        LogHelper.WriteInfo("OK");
                        OutputInfoLine("OK");
                    }
                    // 剩余文件数据小于4096
                    else
                    {
                        LogHelper.WriteInfo("无法处理尾部数据！");
                        OutputErrorInfoLine("无法处理尾部数据！");
                        return false;
                    }
                    fileDataAddress += Size4K;
                }
                else
                {
                    LogHelper.WriteInfo("Bin文件Size没有4K对齐处理！");
                    OutputErrorInfoLine("Bin文件Size没有4K对齐处理！");
                    return false;
                }
                fileDownloadAddress += Size4K;
            }
           
            OutputInfoLine("Download Bin 到 MCU Flash 成功.");

            return true;
        }

        /// <summary>
        /// Only an exact FUSerialPortDevice changes rate; any other device returns true. The rate
        /// command is sent with a wait of 0, the port is reopened at 115200, and the reply is read
        /// at the new rate for up to 5 × 1024 = 5120 ms. The reply must be an 8-byte SetBaudRate
        /// payload that echoes both 115200 and the reset duration 256.
        /// </summary>
        private bool UpdateBaudRate()
        {
            Debug.Assert(fuDevice != null);
            if (fuDevice.GetType() != typeof(FUSerialPortDevice))
            {
                return true;
            }
            FUSerialPortDevice dev = fuDevice as FUSerialPortDevice;
            dev.SyncSend(
                    FirmwareUpgradeProtocol.GetUpdateBaudRateCmd(DownloadDataMCUBaudRate, DSPResetDuration),
                    0);

            dev.Close();
            dev.BaudRate = DownloadDataMCUBaudRate;
            if (!dev.Open())
            {
                LogHelper.WriteInfo("更新波特率，打开端口：{0} 波特率：{1} 失败！", dev.portName, dev.BaudRate);
                return false;
            }
            dev.WaitResponse(CommWaitTimeUnit * 5);
            FirmwareUpgradeProtocol.FUResponse resp = FirmwareUpgradeProtocol.ParseResponse(_recvBuffer);
            if (resp == null)
            {
                LogHelper.WriteInfo("解析响应数据失败");
                return false;
            }
            if (resp.cmd != FirmwareUpgradeProtocol.FUCommmand.SetBaudRate
                || resp.payloadData.Length != 8)
            {
                LogHelper.WriteInfo("设置波特率响应数据有误！");
                return false;
            }
            uint newBaudRate = BitConverter.ToUInt32(resp.payloadData, 0);
            uint respDelay = BitConverter.ToUInt32(resp.payloadData, 4);
            if (newBaudRate != DownloadDataMCUBaudRate || respDelay != DSPResetDuration)
            {
                LogHelper.WriteInfo("设置波特率响应数据有误！");
                return false;
            }
            LogHelper.WriteInfo("设置波特率 {0} 成功！", DownloadDataMCUBaudRate);

            return true;
        }

        /// <summary>
        /// Sends the retry count, DSP index, reset duration, a 1000000 download rate and
        /// CrcFileLength, then waits up to 16384 ms for a 4-byte status that must map to Success.
        /// </summary>
        private bool DSP_PreDownload()
        {
            Debug.Assert(fuDevice != null);
            fuDevice.SyncSend(
                    FirmwareUpgradeProtocol.GetDSPPreDownloadCmd(Retries, DspIndex, DSPResetDuration,
                            DownloadBaudRate, CrcFileLength),
                    PreDownloadWait);

            FirmwareUpgradeProtocol.FUResponse resp = FirmwareUpgradeProtocol.ParseResponse(_recvBuffer);
            if (resp == null)
            {
                LogHelper.WriteInfo("解析响应数据失败");
                return false;
            }
            if (resp.cmd != FirmwareUpgradeProtocol.FUCommmand.DSPPreDownload
                || resp.payloadData.Length != 4)
            {
                LogHelper.WriteInfo("响应数据有误！");
                return false;
            }
            uint respStatusCode = BitConverter.ToUInt32(resp.payloadData, 0);
            FirmwareUpgradeProtocol.PreDownloadStatusCode code = FirmwareUpgradeProtocol.GetPreDownloadStatusCode(respStatusCode);
            if (code != FirmwareUpgradeProtocol.PreDownloadStatusCode.Success)
            {
                LogHelper.WriteInfo("预下载错误代码：{0}！", Utils.Uint32ToHexString(respStatusCode));
                return false;
            }
            LogHelper.WriteInfo("预下载成功.");

            return true;
        }

        /// <summary>
        /// Sends a length and CRC for the device to check. The length is szSrcBin rounded up to
        /// 4096, and the CRC is CheckCRC from 0xFFFFFFFF over buffer[0, length). Example: szSrcBin
        /// 10000 gives a CRC over bytes 0 to 12287. The reply status is decoded with the
        /// pre-download status mapping.
        /// </summary>
        private bool DSP_EndDownload(DownloadTask task)
        {
            int envAddr = CrcImageHelper.GetBK3288EnvAddr(task.fileBuffer);
            TLV_Type info = CrcImageHelper.TLV_FindBaseInfo(task.fileBuffer, envAddr);
            if (info == null)
            {
                LogHelper.WriteInfo("查找 BaseInfo 失败");
                return false;
            }
            BinBaseInfo baseInfo = BinBaseInfo.ParseFromBuffer(info.value);

            uint downloadLength = ((baseInfo.szSrcBin + Size4K - 1) / Size4K) * Size4K;
            LogHelper.WriteInfo("Check CRC...地址:{0}, 长度:{1}...", Utils.Uint32ToHexString(0), 
                Utils.Uint32ToHexString(downloadLength));

            uint binCRC = CrcImageHelper.CheckCRC(UInt32.MaxValue, task.fileBuffer, 0, (int)downloadLength);

            Debug.Assert(fuDevice != null);
            fuDevice.SyncSend(
                    FirmwareUpgradeProtocol.GetDSPEndDownloadCmd(downloadLength, binCRC),
                    10 * EndDownloadWait);

            FirmwareUpgradeProtocol.FUResponse resp = FirmwareUpgradeProtocol.ParseResponse(_recvBuffer);
            if (resp == null)
            {
                LogHelper.WriteInfo("解析响应数据失败");
                return false;
            }
            if (resp.cmd != FirmwareUpgradeProtocol.FUCommmand.DSPEndDownload
                || resp.payloadData.Length != 4)
            {
                LogHelper.WriteInfo("响应数据有误！");
                return false;
            }
            uint respStatusCode = BitConverter.ToUInt32(resp.payloadData, 0);
            FirmwareUpgradeProtocol.PreDownloadStatusCode code = FirmwareUpgradeProtocol.GetPreDownloadStatusCode(respStatusCode);
            if (code != FirmwareUpgradeProtocol.PreDownloadStatusCode.Success)
            {
                LogHelper.WriteInfo("结束下载错误代码：{0}！", Utils.Uint32ToHexString(respStatusCode));
                return false;
            }
            LogHelper.WriteInfo("结束下载成功.");
            return true;
        }

        /// <summary>
        /// Sends one 4K block for the DSP at address and accepts only an 8-byte DSPDownload reply
        /// whose first word echoes that address and whose second maps to Success.
        /// </summary>
        private bool DSP_Download4K(uint dspIndex, uint address, byte[] buffer)
        {
            Debug.Assert(fuDevice != null);
            fuDevice.SyncSend(
                    FirmwareUpgradeProtocol.GetDSPDownload4kCmd(dspIndex, address, buffer),
                    Download4KWait);

            FirmwareUpgradeProtocol.FUResponse resp = FirmwareUpgradeProtocol.ParseResponse(_recvBuffer);
            if (resp == null)
            {
                LogHelper.WriteInfo("解析响应数据失败");
                return false;
            }
            if (resp.cmd != FirmwareUpgradeProtocol.FUCommmand.DSPDownload
                || resp.payloadData.Length != 8)
            {
                LogHelper.WriteInfo("响应数据有误！");
                return false;
            }
            uint respAddress = BitConverter.ToUInt32(resp.payloadData, 0);
            if (respAddress != address)
            {
                LogHelper.WriteInfo("下载数据响应有误！");
                return false;
            }
            uint respStatusCode = BitConverter.ToUInt32(resp.payloadData, 4);
            FirmwareUpgradeProtocol.DownloadStatusCode code = FirmwareUpgradeProtocol.GetDownloadStatusCode(respStatusCode);
            if (code != FirmwareUpgradeProtocol.DownloadStatusCode.Success)
            {
                LogHelper.WriteInfo("下载错误代码：{0}！", Utils.Uint32ToHexString(respStatusCode));
                return false;
            }
            LogHelper.WriteInfo("下载数据成功，地址：{0}，长度：4K！", Utils.Uint32ToHexString(address));
            return true;
        }

        /// <summary>
        /// Same exchange as DSP_Download4K, but with the MCU external-flash command, reply type and
        /// status mapping.
        /// </summary>
        private bool DSP_Download4KToMCU(uint dspIndex, uint address, byte[] buffer)
        {
            Debug.Assert(fuDevice != null);

            fuDevice.SyncSend(
                    FirmwareUpgradeProtocol.GetDSPDownload4kToMCUCmd(dspIndex, address, buffer),
                    Download4KWait);

            FirmwareUpgradeProtocol.FUResponse resp = FirmwareUpgradeProtocol.ParseResponse(_recvBuffer);
            if (resp == null)
            {
                LogHelper.WriteInfo("解析响应数据失败");
                return false;
            }
            if (resp.cmd != FirmwareUpgradeProtocol.FUCommmand.MCUExternalFlashDownload
                || resp.payloadData.Length != 8)
            {
                LogHelper.WriteInfo("响应数据有误！");
                return false;
            }
            uint respAddress = BitConverter.ToUInt32(resp.payloadData, 0);
            if (respAddress != address)
            {
                LogHelper.WriteInfo("下载数据响应有误！");
                return false;
            }
            uint respStatusCode = BitConverter.ToUInt32(resp.payloadData, 4);
            FirmwareUpgradeProtocol.MCUFlashDownloadStatusCode code = FirmwareUpgradeProtocol.GetMCUFlashDownloadStatusCode(respStatusCode);
            if (code != FirmwareUpgradeProtocol.MCUFlashDownloadStatusCode.Success)
            {
                LogHelper.WriteInfo("下载错误代码：{0}！", Utils.Uint32ToHexString(respStatusCode));
                return false;
            }
            LogHelper.WriteInfo("下载数据成功，地址：{0}，长度：4K！", Utils.Uint32ToHexString(address));
            return true;
        }

        /// <summary>
        /// Fills the caller's parameter object before sending it. crcBinFileLength is the padded
        /// buffer length, envAddr the environment block offset, crcBinSize is szSrcBin rounded up
        /// to 4096, and binCrc is CheckCRC from 0xFFFFFFFF over buffer[0, crcBinSize). Fields
        /// already set stay in task.dspProgrammerDownloadParams if a later step fails.
        /// </summary>
        private bool DSP_WriteProgrammingParams(DspProgrammerDownloadTask task)
        {
            Debug.Assert(fuDevice != null 
                                && task.FileBuffer != null);
            OutputInfo("写入DSP编程下载参数...");
            task.dspProgrammerDownloadParams.crcBinFileLength = (uint)task.FileBuffer.Length;
            int envAddr = CrcImageHelper.GetBK3288EnvAddr(task.FileBuffer);
            TLV_Type info = CrcImageHelper.TLV_FindBaseInfo(task.FileBuffer, envAddr);
            if (info == null)
            {
                LogHelper.WriteInfo("查找 BaseInfo 失败");
                OutputErrorInfoLine("查找 BaseInfo 失败!");
                return false;
            }
            task.dspProgrammerDownloadParams.envAddr = (uint)envAddr;
            BinBaseInfo baseInfo = BinBaseInfo.ParseFromBuffer(info.value);
            task.dspProgrammerDownloadParams.crcBinSize = ((baseInfo.szSrcBin + Size4K - 1) / Size4K) * Size4K;
            task.dspProgrammerDownloadParams.binCrc = CrcImageHelper.CheckCRC(UInt32.MaxValue,
                    task.FileBuffer, 0, (int)task.dspProgrammerDownloadParams.crcBinSize);

            fuDevice.SyncSend(
                FirmwareUpgradeProtocol.GetWriteMCUProgrammingParamsCmd(task.dspProgrammerDownloadParams), 
                Download4KWait);
            FirmwareUpgradeProtocol.FUResponse resp = FirmwareUpgradeProtocol.ParseResponse(_recvBuffer);
            if (resp == null)
            {
                LogHelper.WriteInfo("解析响应数据失败");
                OutputErrorInfoLine("解析响应数据失败!");
                return false;
            }
            if (resp.cmd != FirmwareUpgradeProtocol.FUCommmand.WriteMCUProgrammingParams
                || resp.payloadData.Length != 4)
            {
                LogHelper.WriteInfo("响应数据有误！");
                OutputErrorInfoLine("响应数据有误!");
                return false;
            }

            uint respCode = BitConverter.ToUInt32(resp.payloadData, 0);
            // The 4-byte reply code must equal the Success value of WriteMCUProgrammingParamsResp.
            if (respCode != (uint)FirmwareUpgradeProtocol.WriteMCUProgrammingParamsResp.Success)
            {
                LogHelper.WriteInfo("设置编程参数错误代码：{0}！", Utils.Uint32ToHexString(respCode));
                OutputErrorInfoLine("错误代码：{0}！", Utils.Uint32ToHexString(respCode));
                return false;
            }
            LogHelper.WriteInfo("写入DSP编程下载参数成功");
            OutputInfoLine("OK.");

            return true;
        }

        /// <summary>
        /// Fills the caller's downloadParams from the reply payload, whose length is checked only
        /// by ParseDownloadParamsFromBuffer; a parse failure returns false without an output line.
        /// </summary>
        private bool DSP_ReadProgrammingParams(DspProgrammerDownloadParams downloadParams)
        {
            Debug.Assert(fuDevice != null);
            OutputInfo("读取DSP编程下载参数...");

            fuDevice.SyncSend(
                FirmwareUpgradeProtocol.GetReadMCUProgrammingParamsCmd(),
                Download4KWait);
            FirmwareUpgradeProtocol.FUResponse resp = FirmwareUpgradeProtocol.ParseResponse(_recvBuffer);
            if (resp == null)
            {
                LogHelper.WriteInfo("解析响应数据失败");
                OutputErrorInfoLine("解析响应数据失败!");
                return false;
            }
            if (resp.cmd != FirmwareUpgradeProtocol.FUCommmand.ReadMCUProgrammingParams)
            {
                LogHelper.WriteInfo("响应数据有误！");
                OutputErrorInfoLine("响应数据有误!");
                return false;
            }

            if (!FirmwareUpgradeProtocol.ParseDownloadParamsFromBuffer(resp.payloadData, downloadParams))
            {
                return false;
            }

            LogHelper.WriteInfo("读取DSP编程下载参数成功");
            OutputInfoLine("OK.");
            return true;
        }

        /// <summary>
        /// Parses the reply into deviceId.uid and then prints the whole DeviceID through its
        /// ToString.
        /// </summary>
        private bool DSP_ReadDeviceId(DeviceID deviceId)
        {
            Debug.Assert(fuDevice != null);
            OutputInfo("读取MCU UID...");

            fuDevice.SyncSend(
                FirmwareUpgradeProtocol.GetReadMCUUIDCmd(),
                Download4KWait);
            FirmwareUpgradeProtocol.FUResponse resp = FirmwareUpgradeProtocol.ParseResponse(_recvBuffer);
            if (resp == null)
            {
                LogHelper.WriteInfo("解析响应数据失败");
                OutputErrorInfoLine("解析响应数据失败!");
                return false;
            }
            if (resp.cmd != FirmwareUpgradeProtocol.FUCommmand.ReadMCUUID)
            {
                LogHelper.WriteInfo("响应数据有误！");
                OutputErrorInfoLine("响应数据有误!");
                return false;
            }
            if (!FirmwareUpgradeProtocol.ParseMCUUIDFromBuffer(resp.payloadData, deviceId.uid))
            {
                return false;
            }

            LogHelper.WriteInfo("读取读取 MCU UID 成功");
            OutputInfoLine("OK. MCU UID = {0}", deviceId.ToString());
            return true;
        }

        /// <summary>
        /// Does nothing when no device is open, and the flows call it both at their start and in
        /// finally. Clearing fuDevice makes the debug asserts in later steps catch use of a closed
        /// device.
        /// </summary>
        private void CloseCommDevice()
        {
            if (fuDevice != null)
            {
                OutputInfoLine("关闭通讯端口.");
                fuDevice.Close();
                fuDevice = null;
            }
        }

        /// <summary>
        /// Builds a HID or serial device bound to the shared _recvBuffer and to the protocol's
        /// reply-completion check. The device is stored in fuDevice only after Open succeeds, so a
        /// failed open leaves fuDevice as it was. An unsupported port type is logged but sends no
        /// output line.
        /// </summary>
        private bool InitPort(CommPort commPort)
        {
            Debug.Assert(commPort != null);
            if (commPort.type == CommPortType.HID)
            {
                HIDCommPort port = commPort as HIDCommPort;
                FUHIDDevice hidDevice = new FUHIDDevice(
                        FirmwareUpgradeProtocol.CheckResponseIsCompleted, _recvBuffer);

                hidDevice.devicePath = port.devicePath;
                if (!hidDevice.Open())
                {
                    LogHelper.WriteInfo("打开端口 {0} 失败！", port.displayName);
                    OutputErrorInfoLine("打开端口 {0} 失败！", port.displayName);
                    return false;
                }
                fuDevice = hidDevice;
            }
            else if (commPort.type == CommPortType.RS232)
            {
                RS232CommPort port = commPort as RS232CommPort;
                FUSerialPortDevice dev = new FUSerialPortDevice(
                        FirmwareUpgradeProtocol.CheckResponseIsCompleted, _recvBuffer);

                dev.portName = port.portName;
                if (!dev.Open())
                {
                    LogHelper.WriteInfo("打开端口 {0} 失败！", port.displayName);
                    OutputErrorInfoLine("打开端口 {0} 失败！", port.displayName);
                    return false;
                }
                fuDevice = dev;
            }
            else
            {
                LogHelper.WriteInfo("不支持的设备端口：{0}！", commPort.type);
                return false;
            }
            OutputInfoLine("打开端口 {0} 成功.", commPort.displayName);
            return true;
        }

        /// <summary>
        /// The output helpers format with String.Format and post to eventBus. The Line variants
        /// append Environment.NewLine, and the Error variants set the error flag of
        /// FirmwareUpgradeOutputArgs.
        /// </summary>
        protected void OutputInfo(string format, params object[] arg)
        {
            string content = String.Format(format, arg);
            eventBus.NotifyObserver(new FirmwareUpgradeOutputArgs(content, false));
        }

        protected void OutputInfoLine(string format, params object[] arg)
        {
            string content = String.Format(format, arg) + System.Environment.NewLine;
            eventBus.NotifyObserver(new FirmwareUpgradeOutputArgs(content, false));
        }

        protected void OutputErrorInfo(string format, params object[] arg)
        {
            string content = String.Format(format, arg);
            eventBus.NotifyObserver(new FirmwareUpgradeOutputArgs(content, true));
        }

        protected void OutputErrorInfoLine(string format, params object[] arg)
        {
            string content = String.Format(format, arg) + System.Environment.NewLine;
            eventBus.NotifyObserver(new FirmwareUpgradeOutputArgs(content, true));
        }
        #endregion
    }
}
