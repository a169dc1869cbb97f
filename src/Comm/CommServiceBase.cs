/*
 * Drives one device connection over a CommDevice. Connect and StartProcess hand a CommProcess to a
 * BackgroundWorker, whose RunProcess walks the exchange step by step through
 * SyncSendCmdAndRetransmission and the AbstractCommService hooks. A separate send thread drains
 * the command queue only while connected and no process runs. The worker, the send thread and
 * Disconnect share the device through sendLock, while progress, failure text and state changes go
 * out on commEvent. Encryption starts only after the key write is acknowledged, and only if
 * AppConfig enables it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using GARDENIA.Common;
using GARDENIA.Core;
using GARDENIA.Effectors;
using GARDENIA.Misc;
using GARDENIA.Tools;

namespace GARDENIA.Comm
{
    /// <summary>
    /// Talks to one device: runs one CommProcess at a time on a background worker, sends the
    /// queued parameter writes on its own thread, keeps the connection alive with the heartbeat
    /// and reports everything on commEvent. Every frame after the key exchange is encrypted.
    /// </summary>
    public class CommServiceBase
    {
        /// <summary>
        /// Attempts per command: with DefWaitTime (2048 ms) a silent device costs up to 3 × 2048 =
        /// 6144 ms before a step fails.
        /// </summary>
        public const int RetransmissionCount = 3;
        public const int DefWaitTime = 2048;

        public readonly CommProtocolBase commProtocol = new CommProtocolBase();
        public readonly EventBus commEvent = new EventBus();
        /// <summary>
        /// Every read or clear here locks the list itself, the same lock CommDevice.AppendRecvData
        /// takes on its buffer.
        /// </summary>
        public readonly List<byte> recvBuffer = new List<byte>();
        /// <summary>
        /// The last answer, decrypted when encryption is on; the parsers read it right after each
        /// send.
        /// </summary>
        public byte[] decryptedReceivedData { get; private set; }
        public AbstractCommService commService { get; set; }
        public DeviceModel deviceModel { get; private set; }
        public CommState commState { get; private set; }

        private static readonly Localization localization = Config.GetInstance().localization;
        private CommDevice device;
        private readonly CommKeyPair keyPair = new CommKeyPair();
        /// <summary>
        /// Off until InitRandKey's key write is acknowledged and the config allows it; cleared
        /// again on every connect and every close.
        /// </summary>
        private bool isEncrypted;
        /// <summary>
        /// Serializes every send so the worker, the send thread and Disconnect never interleave
        /// frames on the device.
        /// </summary>
        private readonly object sendLock = new object();
        private readonly AutoResetEvent sendCmdEvent = new AutoResetEvent(false);
        /// <summary>
        /// Shares sendCmdEvent with SendLoop, which waits on that event between rounds.
        /// </summary>
        private readonly CmdQueue cmdQueue;
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private Timer heartbeatTimer;
        /// <summary>
        /// Share done, 0..1; reset to 0 at the start of each process and raised only by
        /// UpdateCommSuccessProgress.
        /// </summary>
        private float progress;
        private string progressText;
        /// <summary>
        /// Reason for the current process's failure; cleared when it starts and reported by
        /// Worker_RunWorkerCompleted.
        /// </summary>
        private string failedMessage;

        public CommServiceBase()
        {
            cmdQueue = new CmdQueue(sendCmdEvent);
            worker.DoWork += Worker_DoWork;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            // The loop never ends, and as a background thread it does not keep the application
            // alive at exit.
            new Thread(SendLoop) { IsBackground = true, Name = "CommSend" }.Start();
        }

        public string connectionInfo
        {
            // Empty before the first Connect; afterwards the last device's text, even once that
            // device is closed.
            get { return device == null ? string.Empty : device.connectionInfo; }
        }

        /// <summary>
        /// A write acknowledgement (FE BB) or a whole read response.
        /// </summary>
        public static bool CheckFrameIsCompleted(List<byte> bytes)
        {
            // Has the CommProtocolDetector signature, so it can serve as a device's frame
            // detector.
            return CommProtocolBase.CheckWriteResponseIsOk(bytes) || CommProtocolBase.CheckReadResponseIsCompleted(bytes);
        }

        #region Processes
        /// <summary>
        /// Opens the device and runs the connect-and-load process; false when already connected.
        /// </summary>
        public bool Connect(CommDevice device_, CommProcess process)
        {
            // Refuses while Connecting or Connected or while any process still runs.
            if (commState != CommState.Idle || worker.IsBusy)
            {
                return false;
            }
            device = device_;
            // The state changes before the worker starts, so a second Connect call is refused at
            // once.
            SetState(CommState.Connecting);
            // The worker gets the process and a null state; ConnectAndLoad does not use the state.
            worker.RunWorkerAsync(new object[] { process, null });
            return true;
        }

        /// <summary>
        /// Runs a recall (state: the mode index), an upload (state: the effector) or a multi-preset
        /// write (state: the list of MDeviceMode) on the connected device.
        /// </summary>
        public bool StartProcess(CommProcess process, object state)
        {
            // Needs a Connected device and no other process; false tells the caller nothing
            // started.
            if (commState != CommState.Connected || worker.IsBusy)
            {
                return false;
            }
            worker.RunWorkerAsync(new object[] { process, state });
            return true;
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // args[0] is the process, args[1] the state given to Connect or StartProcess.
            object[] args = (object[])e.Argument;
            CommProcess process = (CommProcess)args[0];
            progress = 0;
            failedMessage = null;
            bool result = false;
            try
            {
                result = RunProcess(process, args[1]);
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfo("CommServiceBase.RunProcess()... Exception: ", ex);
                // An exception anywhere in the process counts as a failure, and its message
                // becomes the reported reason.
                failedMessage = ex.Message;
            }
            // The process travels with the result because the completion handler needs both.
            e.Result = new object[] { process, result };
        }

        private bool RunProcess(CommProcess process, object state)
        {
            switch (process)
            {
                case CommProcess.ProModeConnectLoadData:
                case CommProcess.EasyModeConnectLoadData:
                    return ConnectAndLoad(process);

                case CommProcess.ProModeCallDeviceMode:
                case CommProcess.EasyModeCallDeviceMode:
                    // state must be a boxed short; an int there fails the unboxing cast, which
                    // Worker_DoWork turns into a failed process.
                    if (!UpdateDeviceModeCall(process, (short)state) || !commService.LoadNonSystemModuleData(process))
                    {
                        return false;
                    }
                    commService.CallDeviceModeCompleted(process);
                    return true;

                case CommProcess.ProModeUploadData:
                    // Order matters here: the hook takes the edited effector first, then the
                    // non-system modules go out, then the system parameters at progress ratio 1.
                    commService.UpdateToBeUploadedData((EffectorModelBase)state);
                    if (!commService.UploadNonSystemModuleData(process) || !UploadSystemModuleData(process, 1.0f))
                    {
                        return false;
                    }
                    commService.UploadDataCompleted();
                    return true;

                default:
                    // Only EasyModeUploadMultiModeData reaches here among the defined processes;
                    // its state goes to the hook unchanged.
                    return commService.UploadMultiPresetData(state);
            }
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            object[] result = (object[])e.Result;
            CommProcess process = (CommProcess)result[0];
            bool ok = (bool)result[1];
            // A failed connect closes the device and returns to Idle; a failed process on a
            // connected device leaves the connection up.
            if (!ok && commState == CommState.Connecting)
            {
                CloseDevice();
                SetState(CommState.Idle);
            }
            // A failure with no recorded reason reports the localized comm.noResponse text;
            // success always sends a null message.
            commEvent.NotifyObserver(new CommProcessCompletedArgs(process, ok, ok ? null : failedMessage ?? localization["comm.noResponse"]));
        }

        private bool ConnectAndLoad(CommProcess process)
        {
            // Runs in a fixed order: handshake, key exchange, device model, activation code,
            // system parameters, mode names, optional custom info, other modules. Any failed step
            // ends the attempt, and Worker_RunWorkerCompleted then closes the device.
            UpdateCommProgress(string.Format(localization["comm.connecting"], device.connectionInfo));
            // The handshake must go out plain, since no key is agreed yet.
            isEncrypted = false;
            if (!device.Open())
            {
                failedMessage = string.Format(localization["comm.failedToOpen"], device.connectionInfo);
                return false;
            }
            // The send result is not checked here; a send with no answer leaves recvBuffer
            // cleared, and the check below reads that buffer.
            SyncSendCmdAndRetransmission(commProtocol.handshakeCmd, DefWaitTime);
            if (!CommProtocolBase.CheckWriteResponseIsOk(recvBuffer) || !commService.InitCommKey())
            {
                return false;
            }

            // From here on, answers are read through decryptedReceivedData, which the send has
            // decrypted if encryption was switched on.
            SyncSendCmdAndRetransmission(commProtocol.GetReadSystemDataCmd(SystemCommProtocol.SystemParamAddr.deviceModel), DefWaitTime);
            DeviceModel model = DeviceModel.None;
            string message = null;
            if (!commProtocol.ParseEffectorModelData(decryptedReceivedData, ref model, ref message))
            {
                failedMessage = message;
                return false;
            }
            deviceModel = model;

            SystemModuleBase system = commService.GetSystemModule();
            SyncSendCmdAndRetransmission(commProtocol.GetReadDeviceActivationCode(), DefWaitTime);
            if (!commProtocol.ParseDeviceActivationCodeData(decryptedReceivedData, system))
            {
                return false;
            }
            foreach (SystemParamComment param in commService.GetSystemParamsForConnectAndLoad())
            {
                if (!ReadSystemParam(param, system))
                {
                    return false;
                }
            }
            UpdateCommProgress(localization["comm.readModeNames"]);
            // One read per mode, index 0 up to deviceModeCount − 1; the first bad answer stops the
            // loop.
            for (short i = 0; i < system.deviceModeCount; i++)
            {
                SyncSendCmdAndRetransmission(commProtocol.GetReadDeviceModeName(i), DefWaitTime);
                if (!commProtocol.ParseSystemModeNameData(i, decryptedReceivedData, system))
                {
                    UpdateCommFailedProgress(true);
                    return false;
                }
            }
            if (AppConfig.isLoadCustomDeviceInfo && !commService.LoadCustomDeviceInfo(system))
            {
                return false;
            }
            if (!commService.LoadNonSystemModuleData(process))
            {
                return false;
            }
            // Connected is set before the timer starts, so Heartbeat and PushCmd accept commands
            // from the first tick on.
            SetState(CommState.Connected);
            // The first tick comes after one interval, then one every interval.
            heartbeatTimer = new Timer(Heartbeat, null, CommProtocolBase.HeartbeatTimerInterval, CommProtocolBase.HeartbeatTimerInterval);
            commService.LoadDataCompleted(process);
            return true;
        }

        private bool ReadSystemParam(SystemParamComment param, SystemModuleBase system)
        {
            // Each successful read adds 1%; with the base lists a connect adds 19 × 0.01 = 0.19
            // and a recall adds 0.12.
            UpdateCommProgress(string.Format(localization["comm.loadSystemXData"], param.comment));
            SyncSendCmdAndRetransmission(commProtocol.GetReadSystemDataCmd(param.addr), DefWaitTime);
            if (!commProtocol.ParseSystemData(decryptedReceivedData, system))
            {
                // failedMessage names this parameter through the progress text set above.
                UpdateCommFailedProgress(true);
                return false;
            }
            UpdateCommSuccessProgress(0.01f);
            return true;
        }

        /// <summary>
        /// Picks a random key, tells the device, and encrypts from then on.
        /// </summary>
        public bool InitRandKey()
        {
            // Random.Next's upper bound is exclusive, so the key lies in 1..32766 and is never 0.
            short key = (short)new Random().Next(1, short.MaxValue);
            // Sent in whatever encryption state holds now; during connect that is plain, because
            // ConnectAndLoad cleared isEncrypted.
            SyncSendCmdAndRetransmission(commProtocol.GetWriteSystemDataCmd(SystemCommProtocol.SystemParamAddr.commKey, key), DefWaitTime);
            if (!CommProtocolBase.CheckWriteResponseIsOk(recvBuffer))
            {
                return false;
            }
            // The key pair changes only after the device acknowledged the key, so both sides
            // switch together.
            keyPair.Update(key);
            // With the config flag off the key is still stored, but frames stay plain.
            isEncrypted = AppConfig.isEncryptCommunication;
            return true;
        }

        /// <summary>
        /// Recalls a device mode and reads the system parameters it brings.
        /// </summary>
        public bool UpdateDeviceModeCall(CommProcess commProcess, short modeIndex)
        {
            // Shows the mode number one-based: index 0 reads as mode 1.
            UpdateCommProgress(string.Format(localization["comm.callDeviceMode"], modeIndex + 1));
            SyncSendCmdAndRetransmission(commProtocol.GetWriteSystemDataCmd(SystemCommProtocol.SystemParamAddr.deviceModeCallIndex, modeIndex), DefWaitTime);
            if (!CommProtocolBase.CheckWriteResponseIsOk(recvBuffer))
            {
                UpdateCallDeviceModeFailedProgress();
                return false;
            }
            SystemModuleBase system = commService.GetSystemModule();
            // Records the recalled index in the module before its parameters are read back.
            system.deviceModeCallIndex.initV = modeIndex;
            foreach (SystemParamComment param in commService.GetSystemParamsForRecall())
            {
                if (!ReadSystemParam(param, system))
                {
                    return false;
                }
            }
            return true;
        }

        public bool UploadSystemModuleData(CommProcess commProcess, float progressRatio)
        {
            SystemParamCommentValue[] values = commService.GetSystemParamsForUpload(commService.GetSystemModule());
            foreach (SystemParamCommentValue value in values)
            {
                UpdateCommProgress(string.Format(localization["comm.uploadSystemXData"], value.comment));
                SyncSendCmdAndRetransmission(commProtocol.GetWriteSystemDataCmd(value.addr, value.value), DefWaitTime);
                if (!CommProtocolBase.CheckWriteResponseIsOk(recvBuffer))
                {
                    UpdateCommFailedProgress(true);
                    return false;
                }
                // Each write adds 25% × progressRatio split over the list: 12 base parameters at
                // ratio 1 add about 0.0208 each, 0.25 in all. An empty list skips the loop, so the
                // division never runs.
                UpdateCommSuccessProgress(0.25f * progressRatio / values.Length);
            }
            return true;
        }
        #endregion

        #region Progress
        public void UpdateCommProgress(string text, bool isNewStep = false)
        {
            // Keeps the text so later increments and failure messages reuse it; progress itself is
            // unchanged.
            progressText = text;
            if (isNewStep)
            {
                LogHelper.WriteInfo(text);
            }
            commEvent.NotifyObserver(new CommProgressArgs(text, progress));
        }

        public void UpdateCommSuccessProgress(float increase)
        {
            // Clamped at the top: 0.99 plus 0.05 yields 1.0.
            progress = Math.Min(1.0f, progress + increase);
            commEvent.NotifyObserver(new CommProgressArgs(progressText, progress));
        }

        public void UpdateCommFailedProgress(bool isShowFailed)
        {
            // Builds the reason from the last progress text, which Worker_RunWorkerCompleted then
            // reports; isShowFailed only controls the extra progress event.
            failedMessage = string.Format(localization["comm.failed"], progressText);
            if (isShowFailed)
            {
                commEvent.NotifyObserver(new CommProgressArgs(failedMessage, progress));
            }
        }

        public void UpdateUploadDataFailedProgress()
        {
            // Only records the reason; no event goes out until the process ends.
            failedMessage = localization["comm.uploadDataFailed"];
        }

        public void UpdateCallDeviceModeFailedProgress()
        {
            failedMessage = localization["comm.callDeviceModeFailed"];
        }

        public void OnCommFailed()
        {
            // Only logs; it changes neither the state nor the device.
            LogHelper.WriteInfo("CommServiceBase.OnCommFailed()... {0}", failedMessage);
        }
        #endregion

        #region Sending
        /// <summary>
        /// Sends one command and waits for a whole frame, sending again up to RetransmissionCount
        /// times. Leaves the raw answer in recvBuffer and the decrypted one in
        /// decryptedReceivedData (empty when nothing came).
        /// </summary>
        public bool SyncSendCmdAndRetransmission(byte[] cmd, int waitTime)
        {
            lock (sendLock)
            {
                // Encrypting a copy leaves the caller's array unchanged, so the same command can
                // be sent again.
                byte[] data = (byte[])cmd.Clone();
                if (isEncrypted)
                {
                    CommProtocolBase.EncryptCmd(data, keyPair);
                }
                // Stops early if no device is set; each try clears the buffer and waits up to
                // waitTime.
                for (int i = 0; i < RetransmissionCount && device != null; i++)
                {
                    if (device.SyncSend(data, waitTime))
                    {
                        lock (recvBuffer)
                        {
                            // Copied under the buffer lock because the receive side may still be
                            // appending.
                            decryptedReceivedData = recvBuffer.ToArray();
                        }
                        if (isEncrypted)
                        {
                            // Decrypts the copy in place; recvBuffer keeps the raw bytes that the
                            // write-acknowledge checks read.
                            CommProtocolBase.DecryptData(decryptedReceivedData, keyPair);
                        }
                        return true;
                    }
                    LogHelper.WriteInfo("No answer, sending again ({0})...", i + 1);
                }
                lock (recvBuffer)
                {
                    // A parser run after a failed send therefore sees no bytes rather than an
                    // older answer.
                    recvBuffer.Clear();
                }
                decryptedReceivedData = new byte[0];
                return false;
            }
        }

        /// <summary>
        /// Queues a parameter write for the send thread; commands with the same identity merge.
        /// </summary>
        public void PushCmd(CommCmd cmd)
        {
            // Writes made while not Connected are dropped without notice.
            if (commState == CommState.Connected)
            {
                cmdQueue.Push(cmd);
            }
        }

        private void Heartbeat(object state)
        {
            // Skipped while a process runs, so the worker has the device to itself; each tick
            // queues a heartbeat, then a status read.
            if (commState == CommState.Connected && !worker.IsBusy)
            {
                cmdQueue.Push(commProtocol.GetHeartbeatCmd());
                cmdQueue.Push(commProtocol.GetReadSystemStatusCmd());
            }
        }

        /// <summary>
        /// Waits while a process runs; a command that gets no answer means the device is lost.
        /// </summary>
        private void SendLoop()
        {
            while (true)
            {
                // Wakes when sendCmdEvent is set or after one heartbeat interval, whichever comes
                // first.
                sendCmdEvent.WaitOne(CommProtocolBase.HeartbeatTimerInterval);
                // Leaves the loop once disconnected or once a process starts; the next wake checks
                // again.
                while (commState == CommState.Connected && !worker.IsBusy)
                {
                    CommCmd cmd = cmdQueue.Pop();
                    if (cmd == null)
                    {
                        break;
                    }
                    if (cmd.StartSendCmd != null)
                    {
                        cmd.StartSendCmd();
                    }
                    bool ok = SyncSendCmdAndRetransmission(cmd.cmd, cmd.commWaitTime);
                    if (ok && cmd.type == CmdType.ReadSystemStatus)
                    {
                        commService.ParseSystemStatusData(decryptedReceivedData);
                    }
                    // SendCmdComplete runs whether or not the send got an answer.
                    if (cmd.SendCmdComplete != null)
                    {
                        cmd.SendCmdComplete();
                    }
                    // Disconnect(false) skips the offline command, since the device has just
                    // stopped answering.
                    if (!ok)
                    {
                        UpdateCommProgress(localization["comm.deviceLost"]);
                        Disconnect(false);
                        break;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Ends the connection, telling the device first when sendOffline is set.
        /// </summary>
        public void Disconnect(bool sendOffline = true)
        {
            // The timer goes first, so no new heartbeat is queued during the teardown.
            if (heartbeatTimer != null)
            {
                heartbeatTimer.Dispose();
                heartbeatTimer = null;
            }
            cmdQueue.Clear();
            // The offline command is sent once, without retries, and its answer is ignored.
            if (sendOffline && commState == CommState.Connected)
            {
                lock (sendLock)
                {
                    byte[] data = commProtocol.OfflineCmd;
                    if (isEncrypted)
                    {
                        CommProtocolBase.EncryptCmd(data, keyPair);
                    }
                    device.SyncSend(data, DefWaitTime);
                }
            }
            CloseDevice();
            SetState(CommState.Idle);
        }

        private void CloseDevice()
        {
            // Under sendLock, so the device never closes in the middle of a send; the next connect
            // starts with plain frames.
            lock (sendLock)
            {
                if (device != null)
                {
                    device.Close();
                }
                isEncrypted = false;
            }
        }

        private void SetState(CommState state)
        {
            // Notifies on every call, even when the state is unchanged.
            commState = state;
            commEvent.NotifyObserver(new CommStateChangedArgs(state));
        }
    }
}
