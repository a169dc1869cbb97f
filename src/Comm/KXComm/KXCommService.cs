/*
 * Drives device exchanges for one effector model on top of a shared CommServiceBase, using two
 * models: effector, supplied by the caller, and tempEffector, a private staging copy. Reads parse
 * device replies into tempEffector, and the completion events hand tempEffector to observers.
 * Uploads serialize tempEffector, which UpdateToBeUploadedData or the multi-preset loop fills
 * first. Each exchange follows one pattern: build a command from commProtocol, send it
 * synchronously with retransmission, then parse decryptedReceivedData or check recvBuffer. A
 * failure reports failed progress and returns false at once, while a success adds a fixed fraction
 * to the progress bar.
 */
using System;
using System.Collections.Generic;
using GARDENIA.Effectors.KX;
using GARDENIA.Common;
using GARDENIA.Core;
using GARDENIA.Tools;

namespace GARDENIA.Comm.KXComm
{
    public class KXCommService:AbstractCommService
    {
        /// <summary>
        /// Caller-owned model; in this class only UploadMultiPresetData writes back into it, and
        /// only into its system module.
        /// </summary>
        private readonly KXEffectorModel effector;
        /// <summary>
        /// Staging model built with null arguments. Every load parses into it and every upload
        /// reads from it, so between calls it holds whatever the last load, UpdateToBeUploadedData
        /// or preset copy left there.
        /// </summary>
        private readonly KXEffectorModel tempEffector=new KXEffectorModel(null, null);

        public KXCommService(KXEffectorModel effector_,CommServiceBase commSvc_)
            :base(commSvc_)
        {
            effector=effector_;
        }

        public CommProtocolBase commProtocol { get { return commSvc.commProtocol; } }

        public override bool InitCommKey()
        {
            return commSvc.InitRandKey();
        }

        public override void LoadDataCompleted(CommProcess commProcess)
        {
            // Observers receive tempEffector itself, so they see the data just parsed by the load
            // steps.
            commSvc.commEvent.NotifyObserver(new LoadDataCompletedArgs(commProcess, tempEffector));
        }

        public override void CallDeviceModeCompleted(CommProcess commProcess)
        {
            commSvc.commEvent.NotifyObserver(new CallDeviceModeCompletedArgs(commProcess, tempEffector));
        }

        public override void UploadDataCompleted()
        {
            commSvc.commEvent.NotifyObserver(new UploadDataCompletedArgs(tempEffector));
        }

        public override SystemModuleBase GetSystemModule()
        {
            // Returns the staging model's system module, not the one in effector.
            return tempEffector.system;
        }

        public override byte GetModuleEQAddr(byte moduleIndex)
        {
            // Looks the index up in KXCommProtocol.eqAddrDict; an index with no entry throws
            // instead of returning a default address.
            if (KXCommProtocol.eqAddrDict.ContainsKey(moduleIndex))
                return KXCommProtocol.eqAddrDict[moduleIndex];

            throw new Exception("GetModuleEQAddr()...moduleIndex超出索引");
        }

        public override byte GetModuleDEQParamAddr(DeqParamType paramType)
        {
            // Always throws, whatever the parameter type, so callers must not ask this service for
            // DEQ addresses.
            throw new Exception("KXCommService.GetModuleDEQAddr()...V系列不存在DEQ参数!");
        }

        public override bool LoadNonSystemModuleData(CommProcess commProcess)
        {

            // Pro-mode connect and recall read every non-system module in order, while easy-mode
            // connect and recall read only the music module. Any other process sends nothing and
            // returns true. The first module whose reply fails to parse logs its index and returns
            // false, and modules read before it stay parsed into tempEffector.
            if (commProcess == CommProcess.ProModeConnectLoadData || commProcess == CommProcess.ProModeCallDeviceMode)
            {
                foreach (ModuleBase module in tempEffector.nonSystemModules)
                {
                    string tipText = KXCommProtocol.GetModuleName(module.moduleIndex);
                    commSvc.UpdateCommProgress(String.Format(localization["comm.loadXModuleData"], tipText));

                    byte[] requestCmd = commProtocol.GetReadModuleCmd(module.moduleIndex);
                    // The parse below reads decryptedReceivedData after this synchronous call
                    // returns, so it depends on this exchange having completed.
                    commSvc.SyncSendCmdAndRetransmission(requestCmd, CommServiceBase.DefWaitTime);
                    if(!KXCommProtocol.ParseNonSystemModuleData(module.moduleIndex, commSvc.decryptedReceivedData, tempEffector))
                    {
                        LogHelper.WriteInfo("KXCommService.ParseNonSystemModuleData()... Module index: {0} Failed!",
                            module.moduleIndex);
                        commSvc.UpdateCommFailedProgress(true);
                        return false;
                    }
                    
                    // Each parsed module adds the per-process fraction, for example 0.06 per
                    // module during pro-mode connect.
                    commSvc.UpdateCommSuccessProgress(GetLoadNonSystemModuleDataProgressIncrease(commProcess));
                }
            }
            else if (commProcess == CommProcess.EasyModeConnectLoadData || commProcess == CommProcess.EasyModeCallDeviceMode)
            {
                
                ModuleBase module = tempEffector.music;
                string tipText = KXCommProtocol.GetModuleName(module.moduleIndex);
                commSvc.UpdateCommProgress(String.Format(localization["comm.loadXModuleData"], tipText));

                byte[] requestCmd = commProtocol.GetReadModuleCmd(module.moduleIndex);
                commSvc.SyncSendCmdAndRetransmission(requestCmd, CommServiceBase.DefWaitTime);
                if (!KXCommProtocol.ParseNonSystemModuleData(module.moduleIndex, commSvc.decryptedReceivedData,
                    tempEffector))
                {
                    LogHelper.WriteInfo("ParseNonSystemModuleData()... Module index: {0} Failed!",
                        module.moduleIndex);
                    commSvc.UpdateCommFailedProgress(true);
                    return false;
                }

                commSvc.UpdateCommSuccessProgress(GetLoadNonSystemModuleDataProgressIncrease(commProcess));
            }
            return true;
        }

        public override bool UploadNonSystemModuleData(CommProcess commProcess, float progressRatio = 1.0f)
        {
            // Writes each non-system module of tempEffector in turn: it gathers the module's
            // values as Int16, wraps them in a write command, sends it and checks the raw
            // recvBuffer for an OK write response. progressRatio scales the per-module progress so
            // several presets can share the bar. For example, a pro upload adds 0.10 per module at
            // ratio 1, while four easy-mode presets add 0.07 × 0.25 = 0.0175 per module.
            LogHelper.WriteDebug("KXCommService.UploadNonSystemModuleData()...");
            
            foreach (var module in tempEffector.nonSystemModules)
            {
                string tipText = KXCommProtocol.GetModuleName(module.moduleIndex);
                LogHelper.WriteDebug("KXCommService.UploadNonSystemModuleData()...Update \" {0} \" Module Data", tipText);
                commSvc.UpdateCommProgress(String.Format(localization["comm.uploadXModuleData"], tipText));

                List<Int16> dataBlock = KXCommProtocol.GetNonSystemModuleData(module.moduleIndex, tempEffector);
                byte[] cmd = commProtocol.GetWriteNonSystemModuleCmd(module.moduleIndex, dataBlock);
                // Passes 6144 as the wait value here instead of CommServiceBase.DefWaitTime.
                commSvc.SyncSendCmdAndRetransmission(cmd, 6144);
                if(!CommProtocolBase.CheckWriteResponseIsOk(commSvc.recvBuffer))
                {
                    commSvc.UpdateCommFailedProgress(true);
                    return false;
                }
                commSvc.UpdateCommSuccessProgress(GetUploadNonSystemModuleDataProgressIncrease(commProcess) * progressRatio);
            }

            return true;
        }

        public override bool UploadMultiPresetData(object state)
        {
            // Accepts only a List<MDeviceMode>; any other state, or an empty list, returns false
            // without sending anything.
            if (state is List<MDeviceMode>)
            {
                List<MDeviceMode> modeList = state as List<MDeviceMode>;

                if (modeList == null || modeList.Count == 0)
                    return false;

                // Each preset's share of the bar; with 3 presets, each gets 1/3.
                float deviceModeWriteRatio = 1.0f / modeList.Count;//除以mode个数，占全部数据写入Mode组件的百分比
                // Runs from the last preset to the first, so index 0 is staged last and
                // tempEffector still holds preset 0 when the loop ends, matching the recall of
                // slot 0 and the copy into effector below. For each preset the steps are: stage
                // it, upload its non-system modules, upload its system module, then save it into
                // device slot i under its name.
                for (int i = modeList.Count - 1; i >= 0; i--)
                {
                    MDeviceMode deviceMode = modeList[i];
                    // Overwrites the staging model with this preset before any of its upload steps
                    // run.
                    tempEffector.CopyFrom(deviceMode.effector, false);

                    commSvc.UpdateCommProgress(String.Format(localization["comm.updateXModeData"], deviceMode.modeName), true);

                    if (!UploadNonSystemModuleData(CommProcess.EasyModeUploadMultiModeData, deviceModeWriteRatio))
                    {
                        commSvc.UpdateUploadDataFailedProgress();
                        commSvc.OnCommFailed();
                        return false;
                    }

                    if (!commSvc.UploadSystemModuleData(CommProcess.EasyModeUploadMultiModeData, deviceModeWriteRatio))
                    {
                        commSvc.UpdateUploadDataFailedProgress();
                        commSvc.OnCommFailed();
                        return false;
                    }

                    commSvc.UpdateCommProgress(String.Format(localization["comm.saveXDataToYMode"], deviceMode.modeName,
                        i + 1));
                    // The slot number equals the list index, so preset i is stored in device mode
                    // i.
                    byte[] cmd = commProtocol.GetSaveDeviceModeCmd((Int16)i, deviceMode.modeName);
                    commSvc.SyncSendCmdAndRetransmission(cmd, CommServiceBase.DefWaitTime);
                    if (!CommProtocolBase.CheckWriteResponseIsOk(commSvc.recvBuffer))
                    {
                        commSvc.UpdateUploadDataFailedProgress();
                        commSvc.OnCommFailed();
                        return false;
                    }
                    // The save step adds a quarter of this preset's share; with four presets that
                    // is 0.25 × 0.25 = 0.0625.
                    commSvc.UpdateCommSuccessProgress(0.25f * deviceModeWriteRatio);
                }

                // call default
                if (!commSvc.UpdateDeviceModeCall(CommProcess.EasyModeUploadMultiModeData, 0))
                {
                    // Reached only if recalling device mode 0 fails; in that case nothing is
                    // copied into effector.
                    commSvc.OnCommFailed();
                    commSvc.UpdateCallDeviceModeFailedProgress();
                    return false;
                }
                // Copies preset 0's system module, as just recalled, into the live model, then
                // records mode 0 as both the current recall index and the current save index.
                effector.system.CopyFrom(tempEffector.system, false);
                effector.system.dataIsPrivate = modeList[0].effector.system.dataIsPrivate;
                effector.system.deviceModeCallIndex.v = 0;
                effector.system.deviceModeSaveIndex.v = 0;
                
                return true;
            }
            return false;
        }

        public override void UpdateToBeUploadedData(EffectorModelBase effectorModel)
        {
            tempEffector.CopyFrom(effectorModel, false);
        }

        public override bool ParseSystemStatusData(byte[] data)
        {
            // 获取系统数据并解析
            DeviceStatus dStatus = KXCommProtocol.ParseSystemStatusData(data);
            // Observers are notified only when the status parses to a non-null DeviceStatus, and
            // the return value tells the caller the same.
            if (dStatus != null)
                commSvc.commEvent.NotifyObserver(new DeviceStatusLoadedArgs(dStatus));
            return dStatus != null;
        }

        // V-Series 新版固件扩展功能读全部参数过程 V1.6 或以前固件不可用
        public bool ReadCustomDeviceInfoEnable(SystemModuleBase system)
        {
            // Reads the flag that says whether custom device info is enabled and parses it into
            // system; success adds 0.01 progress.
            byte[] requestCmd = commProtocol.GetReadCustomDeviceInfoEnable();
            commSvc.UpdateCommProgress(String.Format(localization["comm.loadSystemXData"],
                localization["comm.isEnableCustomDeviceInfo"]));
            commSvc.SyncSendCmdAndRetransmission(requestCmd, CommServiceBase.DefWaitTime);
            if (!commProtocol.ParseCustomDeviceInfoEnable(commSvc.decryptedReceivedData, system))
            {
                LogHelper.WriteInfo("LoadSystemExtendedFunctionData()...ReadDeviceExtendedFunctionState...Failed!");
                commSvc.UpdateCommFailedProgress(true);
                return false;
            }
            commSvc.UpdateCommSuccessProgress(0.01f);

            return true;
        }

        // V-Series 新版固件扩展功能读全部参数过程 V1.6 或以前固件不可用
        public override bool LoadCustomDeviceInfo(SystemModuleBase system)
        {
            // The enable flag must be read first; if that read fails, no part is requested.
            if (!ReadCustomDeviceInfoEnable(system))
            {
                return false;
            }

            // Requests parts 0 to 3 one at a time and parses each into system; a failure in any
            // part stops the rest. Progress adds 0.01 once after all four parts, not once per
            // part.
            List<Int16> part = new List<Int16>() { 0, 1, 2, 3 };
            commSvc.UpdateCommProgress(String.Format(localization["comm.loadSystemXData"],
                localization["comm.customDeviceInfoData"]));

            foreach (Int16 partName in part)
            {
                byte[] requestCmd = commProtocol.GetReadDeviceExtendedFunctionData(partName);
                commSvc.SyncSendCmdAndRetransmission(requestCmd, CommServiceBase.DefWaitTime);
                if (!commProtocol.ParseSystemExtendedFunctionData(partName, commSvc.decryptedReceivedData, system))
                {
                    LogHelper.WriteInfo("LoadSystemExtendedFunctionData()...ReadDeviceExtendedFunctionState...Failed!");
                    commSvc.UpdateCommFailedProgress(true);
                    return false;
                }
            }
            commSvc.UpdateCommSuccessProgress(0.01f);
            return true;
        }

        

        // 连接设备并加载参数时，读取系统模块参数指令序列
        public override SystemParamComment[] GetSystemParamsForConnectAndLoad()
        {
            List<SystemParamComment> systemParamList =
                    new List<SystemParamComment>(base.GetSystemParamsForConnectAndLoad());
            // 插入V的特殊系统参数
            int iIndex = systemParamList.Count > 9 ? 9 : 0;
            // Inserts timbre and the three mute parameters after the ninth base entry when the
            // base list has more than nine entries, otherwise at the front. A base list of 12 puts
            // them at positions 9 to 12 and shifts old entry 9 to position 13, while a base list
            // of exactly 9 puts them first. The three entries appended below always come last.
            systemParamList.InsertRange(iIndex, new SystemParamComment[]{
                    new SystemParamComment(SystemCommProtocol.SystemParamAddr.timbre, localization["comm.timbre"]),
                    new SystemParamComment(SystemCommProtocol.SystemParamAddr.musicMute, localization["comm.musicMute"]),
                    new SystemParamComment(SystemCommProtocol.SystemParamAddr.micMute, localization["comm.micMute"]),
                    new SystemParamComment(SystemCommProtocol.SystemParamAddr.effectMute, localization["comm.effectMute"])
                });

			// 追加V的特殊系统参数
			systemParamList.Add(new SystemParamComment(SystemCommProtocol.SystemParamAddr.prototypeModel, localization["comm.prototypeModel"]));
			systemParamList.Add(new SystemParamComment(SystemCommProtocol.SystemParamAddr.firmwareVersion, localization["comm.firmwareVersion"]));
			systemParamList.Add(new SystemParamComment(SystemCommProtocol.SystemParamAddr.firmwareBuildNumbers, localization["comm.firmwareBuildNumbers"]));

			return systemParamList.ToArray();
        }

        // 调用Mode，写入系统模块参数指令序列
        public override SystemParamComment[] GetSystemParamsForRecall()
        {
            List<SystemParamComment> systemParamList =
                    new List<SystemParamComment>(base.GetSystemParamsForRecall());
            // Uses the same position rule as the connect list, but inserts only timbre.
            int iIndex = systemParamList.Count > 9 ? 9 : 0;
            systemParamList.InsertRange(iIndex, new SystemParamComment[]{
                    new SystemParamComment(SystemCommProtocol.SystemParamAddr.timbre, localization["comm.timbre"])
                });

            return systemParamList.ToArray();
        }

        // 将软件系统模块参数按指令序列顺序排列
        public override SystemParamCommentValue[] GetSystemParamsForUpload(SystemModuleBase system)
        {
            List<SystemParamCommentValue> systemParamList =
                    new List<SystemParamCommentValue>(base.GetSystemParamsForUpload(system));

            int iIndex = systemParamList.Count > 9 ? 9 : 0;
            // Uses the same position rule again, inserting timbre with its current value from
            // system.timbreControl.
            systemParamList.InsertRange(iIndex, new SystemParamCommentValue[] {
                    new SystemParamCommentValue(SystemCommProtocol.SystemParamAddr.timbre,
                        localization["comm.timbre"], system.timbreControl.v)
                });

            return systemParamList.ToArray();
        }

        /// <summary>
        /// Fraction added per module read, chosen by process; processes not listed add nothing. In
        /// pro mode it applies to every module, in easy mode to the music module alone.
        /// </summary>
        protected float GetLoadNonSystemModuleDataProgressIncrease(CommProcess commProcess)
        {
            switch (commProcess)
            {
                case CommProcess.ProModeConnectLoadData:
                    return 0.06f;

                case CommProcess.ProModeCallDeviceMode:
                    return 0.07f;

                case CommProcess.EasyModeConnectLoadData:
                    return 0.132f;

                case CommProcess.EasyModeCallDeviceMode:
                    return 0.16f;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Fraction added per module written, before scaling by progressRatio; processes not listed
        /// add nothing.
        /// </summary>
        protected float GetUploadNonSystemModuleDataProgressIncrease(CommProcess commProcess)
        {
            switch (commProcess)
            {
                case CommProcess.ProModeUploadData:
                    return 0.10f;

                case CommProcess.EasyModeUploadMultiModeData:
                    return 0.07f;

                default:
                    return 0.0f;
            }
        }
    }
}
