using System;
using System.Collections.Generic;
using System.IO;
using GARDENIA.Comm;
using GARDENIA.Comm.CommDevices;
using GARDENIA.Comm.KXComm;
using GARDENIA.Common;
using GARDENIA.Core;
using GARDENIA.Effectors;
using GARDENIA.Effectors.KX;
using GARDENIA.Misc;

namespace GARDENIA.UI
{
    /// <summary>
    /// The program's controller: holds the editor's model and its communication service, sends
    /// every edit to the connected device, takes loaded data into the editor, and tells the
    /// panels on controllerEvent.
    /// </summary>
    public class MController
    {
        public readonly EventBus controllerEvent = new EventBus();
        public readonly EventBus mainEvent;
        public readonly EventBus effectorEvent = new EventBus();
        public readonly BelreLioEffectorModel mEffectorModel;
        public readonly MEffectorSeralizer mEffectorSerializer;
        public readonly CustomModeDataFileManager customModeDataFileManager;
        public readonly CommServiceBase commSvc = new CommServiceBase();
        public MEffector currEffector { get; private set; }
        private List<MDeviceMode> presetsBeingWritten;

        public MController(EventBus mainEvent_)
        {
            mainEvent = mainEvent_;
            mEffectorModel = new BelreLioEffectorModel(ProductsConfig.BelreLioCorrespondingModel);
            mEffectorSerializer = new MEffectorSeralizer(mEffectorModel);
            customModeDataFileManager = new CustomModeDataFileManager(AppDomain.CurrentDomain.BaseDirectory);
            KXEffectorModel model = new KXEffectorModel(effectorEvent, mainEvent);
            model.InitFreqRespAndEQGraphic();
            currEffector = new MEffector(model, new KXCommService(model, commSvc));
            effectorEvent.RegisterHandler(EffectorEventHandler);
            commSvc.commEvent.RegisterHandler(CommEventHandler);
            mainEvent.RegisterHandler(MainEventHandler);
        }

        public EffectorModelBase currEffectorModel
        {
            get { return currEffector.effectorModel; }
        }

        public CommState commState
        {
            get { return commSvc.commState; }
        }

        public bool isConnected
        {
            get { return commState == CommState.Connected; }
        }

        public bool isSuperUserMode
        {
            get { return false; }
        }

        private CommProcess connectProcess
        {
            get { return Config.GetInstance().isEasyMode ? CommProcess.EasyModeConnectLoadData : CommProcess.ProModeConnectLoadData; }
        }

        public bool ConnectUdp(string host, int port)
        {
            UDPDevice device = new UDPDevice(CommServiceBase.CheckFrameIsCompleted, commSvc.recvBuffer);
            device.UpdateRemoteEP(host, port);
            return commSvc.Connect(device, connectProcess);
        }

        public bool ConnectSerial(string portName)
        {
            SerialPort device = new SerialPort(CommServiceBase.CheckFrameIsCompleted, commSvc.recvBuffer);
            device.portName = portName;
            return commSvc.Connect(device, connectProcess);
        }

        public void Disconnect()
        {
            commSvc.Disconnect();
        }

        /// <summary>
        /// Recalls a device mode; its data come into the editor when the recall completes.
        /// </summary>
        public bool CallDeviceMode(short modeIndex)
        {
            CommProcess process = Config.GetInstance().isEasyMode ? CommProcess.EasyModeCallDeviceMode : CommProcess.ProModeCallDeviceMode;
            return commSvc.StartProcess(process, modeIndex);
        }

        /// <summary>
        /// Saves what the device holds (the editor's data, since every edit is sent) into a mode
        /// under a name, after the edits still queued.
        /// </summary>
        public bool SaveDeviceMode(short modeIndex, string modeName)
        {
            if (!isConnected)
            {
                return false;
            }
            commSvc.PushCmd(commSvc.commProtocol.GetSaveDeviceModeCmd(modeIndex, modeName,
                () => controllerEvent.NotifyObserver(new EventBusArgs(EventType.StartSaveMode)),
                () =>
                {
                    SystemModuleBase system = currEffectorModel.system;
                    system.deviceModeList[modeIndex] = modeName;
                    system.deviceModeSaveIndex.initV = modeIndex;
                    controllerEvent.NotifyObserver(new EventBusArgs(EventType.SaveModeCompleted));
                }));
            return true;
        }

        /// <summary>
        /// Writes the presets into the device's modes (the first into mode 1) and recalls mode 1.
        /// </summary>
        public bool UploadMultiPresetData(List<MDeviceMode> modeList)
        {
            presetsBeingWritten = modeList;
            return commSvc.StartProcess(CommProcess.EasyModeUploadMultiModeData, modeList);
        }

        public void SerializeCurrEffectorModelToFile(string filePath)
        {
            File.WriteAllBytes(filePath, currEffectorModel.Serialize(mEffectorModel.currModelSerializeType));
        }

        /// <summary>
        /// Parameter and EQ changes of the editor go to the device.
        /// </summary>
        private void EffectorEventHandler(object sender, EventBusArgs e)
        {
            if (!isConnected)
            {
                return;
            }
            DataParamChangedArgs paramArgs = e as DataParamChangedArgs;
            if (paramArgs != null)
            {
                commSvc.PushCmd(commSvc.commProtocol.GetWriteModuleParamCmd(paramArgs.param));
                return;
            }
            EQChangedArgs eqArgs = e as EQChangedArgs;
            if (eqArgs != null)
            {
                byte addr = currEffector.commService.GetModuleEQAddr(eqArgs.moduleIndex);
                commSvc.PushCmd(commSvc.commProtocol.GetWriteEQParamCmd(eqArgs.moduleIndex, addr, eqArgs.eq));
            }
        }

        /// <summary>
        /// Loaded data goes into the editor (on connect with the device's model and identity),
        /// then everything is passed on to the panels.
        /// </summary>
        private void CommEventHandler(object sender, EventBusArgs e)
        {
            if (e.type == EventType.LoadDataCompleted)
            {
                mEffectorModel.currModel = commSvc.deviceModel;
                TakeData(((LoadDataCompletedArgs)e).effector, true);
            }
            else if (e.type == EventType.UploadDataCompleted)
            {
                TakeData(((UploadDataCompletedArgs)e).effector, false);
            }
            else if (e.type == EventType.CallDeviceModeCompleted)
            {
                TakeData(((CallDeviceModeCompletedArgs)e).effector, false);
                currEffectorModel.system.deviceModeCallIndex.initV = ((CallDeviceModeCompletedArgs)e).effector.system.deviceModeCallIndex.v;
            }
            else if (e.type == EventType.CommProcessCompleted && ((CommProcessCompletedArgs)e).process == CommProcess.EasyModeUploadMultiModeData
                && ((CommProcessCompletedArgs)e).result)
            {
                for (int i = 0; i < presetsBeingWritten.Count; i++)
                {
                    currEffectorModel.system.deviceModeList[i] = presetsBeingWritten[i].modeName;
                }
            }
            controllerEvent.NotifyObserver(e);
        }

        /// <summary>
        /// A mute announced by a panel is held by the editor's system module, which sends it; data
        /// for the device is uploaded; a refresh request goes to every panel.
        /// </summary>
        private void MainEventHandler(object sender, EventBusArgs e)
        {
            OutputMuteChangedArgs muteArgs = e as OutputMuteChangedArgs;
            if (muteArgs != null)
            {
                SystemModuleBase system = currEffectorModel.system;
                (muteArgs.src == MuteSource.Music ? system.musicMute : system.micMute).value = muteArgs.isMute;
            }
            else if (e.type == EventType.UploadDataToDevice)
            {
                commSvc.StartProcess(CommProcess.ProModeUploadData, ((UploadDataToDeviceArgs)e).model);
            }
            else if (e.type == EventType.UpdateUIFromData)
            {
                controllerEvent.NotifyObserver(e);
            }
        }

        /// <summary>
        /// Offline, the editor takes another supported model; its folder and presets follow.
        /// </summary>
        public bool SwitchDeviceModel(DeviceModel model)
        {
            if (commState != CommState.Idle || !AppConfig.DeviceModelIsSupported(model))
            {
                return false;
            }
            mEffectorModel.currModel = model;
            controllerEvent.NotifyObserver(new UpdateUIFromDataArgs());
            return true;
        }

        private void TakeData(EffectorModelBase data, bool isCopyAllSystem)
        {
            currEffectorModel.CopyFrom(data, isCopyAllSystem);
            currEffectorModel.InitFreqRespAndEQGraphic();
        }
    }
}
