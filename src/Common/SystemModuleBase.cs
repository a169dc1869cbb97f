/*
 * Holds the device's system parameters as ShortParam and BoolParam objects, each built at its
 * SystemParamAddr address with a maximum and the shared OnParamChanged handler, plus plain members
 * for the mode names, passwords and device identity. dataParams lists the parameters a backup
 * carries. GetParam finds a parameter by address. CopyFrom pairs the dataParams of two modules by
 * position, so that order must stay fixed. ResetData, run last in the constructor, sets the data
 * parameters to their defaults.
 */
using System;
using GARDENIA.Comm;
using GARDENIA.Core;

namespace GARDENIA.Common
{
    /// <summary>
    /// The device's system module: volumes, mutes, timbre, modes, passwords and the device's
    /// identity. Every parameter sits at its SystemCommProtocol.SystemParamAddr address.
    /// </summary>
    public class SystemModuleBase : ModuleBase
    {
        /// <summary>
        /// Upper limit of every volume, gain and timbre parameter, and the value the three max
        /// volumes reset to.
        /// </summary>
        public const short MaxVolume = 100;
        /// <summary>
        /// Sizes deviceModeList and sets the largest mode index, deviceModeCount - 1, so mode
        /// indices run 0 to 7.
        /// </summary>
        public const short DefDeviceModeCount = 8;

        public readonly ShortParam deviceModeSaveIndex;
        public readonly ShortParam deviceModeCallIndex;
        public readonly ShortParam musicInputGain;
        public readonly ShortParam musicStartVolume;
        public readonly ShortParam musicMaxVolume;
        public readonly ShortParam micStartVolume;
        public readonly ShortParam micMaxVolume;
        public readonly ShortParam effectStartVolume;
        public readonly ShortParam effectMaxVolume;
        public readonly ShortParam user;
        public readonly BoolParam isLockKeyboard;
        public readonly ShortParam musicInputPort;
        public readonly BoolParam isEnableRemote;
        public readonly ShortParam musicVolume;
        public readonly ShortParam micVolume;
        public readonly ShortParam effectVolume;
        public readonly ShortParam timbreControl;
        public readonly BoolParam musicMute;
        public readonly BoolParam micMute;
        public readonly BoolParam effectMute;

        public readonly short deviceModeCount = DefDeviceModeCount;
        public readonly string[] deviceModeList = new string[DefDeviceModeCount];
        public string systemPassword { get; private set; }
        public string keyboardLockPassword { get; private set; }
        /// <summary>
        /// Fixed at four bytes; CopyFrom copies all four.
        /// </summary>
        public readonly byte[] deviceId = new byte[4];
        public string devicePrototypeModel { get; set; }
        public uint deviceFirmwareVersion { get; set; }
        public uint deviceFirmwareBuildNumber { get; set; }
        public readonly ExtendedFunctionData extendedFunctionData = new ExtendedFunctionData();
        public readonly ExtendedFunctionState extendedFunctionState = new ExtendedFunctionState();
        public bool deviceIsActivated { get; set; }
        public bool isLockUserOperation { get; set; }

        public SystemModuleBase(byte index, EventBus effectorEvent_)
            : base(index, effectorEvent_)
        {
            EventHandler<DataParamChangedArgs> handler = OnParamChanged;
            deviceModeSaveIndex = Param(SystemCommProtocol.SystemParamAddr.deviceModeSaveIndex, (short)(deviceModeCount - 1), handler);
            deviceModeCallIndex = Param(SystemCommProtocol.SystemParamAddr.deviceModeCallIndex, (short)(deviceModeCount - 1), handler);
            musicInputGain = Param(SystemCommProtocol.SystemParamAddr.musicInputGain, MaxVolume, handler);
            musicStartVolume = Param(SystemCommProtocol.SystemParamAddr.musicStartVolume, MaxVolume, handler);
            musicMaxVolume = Param(SystemCommProtocol.SystemParamAddr.musicMaxVolume, MaxVolume, handler);
            micStartVolume = Param(SystemCommProtocol.SystemParamAddr.micStartVolume, MaxVolume, handler);
            micMaxVolume = Param(SystemCommProtocol.SystemParamAddr.micMaxVolume, MaxVolume, handler);
            effectStartVolume = Param(SystemCommProtocol.SystemParamAddr.effectStartVolume, MaxVolume, handler);
            effectMaxVolume = Param(SystemCommProtocol.SystemParamAddr.effectMaxVolume, MaxVolume, handler);
            // user may go up to short.MaxValue.
            user = Param(SystemCommProtocol.SystemParamAddr.userLogin, short.MaxValue, handler);
            // BoolParam takes no maximum. The arrays below hold BoolParams as ShortParams, so
            // BoolParam derives from ShortParam.
            isLockKeyboard = new BoolParam(index, (byte)SystemCommProtocol.SystemParamAddr.isLockKeyboard, handler);
            // The music input port allows values up to 3.
            musicInputPort = Param(SystemCommProtocol.SystemParamAddr.musicInputPort, 3, handler);
            isEnableRemote = new BoolParam(index, (byte)SystemCommProtocol.SystemParamAddr.isEnableRemote, handler);
            musicVolume = Param(SystemCommProtocol.SystemParamAddr.musicVolume, MaxVolume, handler);
            micVolume = Param(SystemCommProtocol.SystemParamAddr.micVolume, MaxVolume, handler);
            effectVolume = Param(SystemCommProtocol.SystemParamAddr.effectVolume, MaxVolume, handler);
            timbreControl = Param(SystemCommProtocol.SystemParamAddr.timbreControl, MaxVolume, handler);
            musicMute = new BoolParam(index, (byte)SystemCommProtocol.SystemParamAddr.musicMute, handler);
            micMute = new BoolParam(index, (byte)SystemCommProtocol.SystemParamAddr.micMute, handler);
            effectMute = new BoolParam(index, (byte)SystemCommProtocol.SystemParamAddr.effectMute, handler);
            // Called only after every parameter exists, because ResetData writes to them.
            ResetData();
        }

        private ShortParam Param(SystemCommProtocol.SystemParamAddr addr, short max, EventHandler<DataParamChangedArgs> handler)
        {
            // Every parameter is built with this module's own moduleIndex.
            return new ShortParam(moduleIndex, (byte)addr, max, handler);
        }

        /// <summary>
        /// The parameters that a backup holds and a recall brings, in that order.
        /// </summary>
        public ShortParam[] dataParams
        {
            get
            {
                // A new array is built on each get; ResetData and CopyFrom walk it, and GetParam
                // searches it first.
                return new ShortParam[] { musicInputGain, musicStartVolume, musicMaxVolume, micStartVolume, micMaxVolume,
                    effectStartVolume, effectMaxVolume, musicInputPort, isEnableRemote, musicVolume, micVolume, effectVolume,
                    timbreControl, musicMute, micMute, effectMute };
            }
        }

        /// <summary>
        /// The parameter at a system address; null for an address that holds no parameter.
        /// </summary>
        public ShortParam GetParam(SystemCommProtocol.SystemParamAddr addr)
        {
            foreach (ShortParam param in dataParams)
            {
                if (param.addr == (byte)addr)
                {
                    return param;
                }
            }
            // Parameters outside dataParams are searched second: the mode indices, user and the
            // keyboard lock. Aliases such as timbre match through their shared value.
            foreach (ShortParam param in new ShortParam[] { deviceModeSaveIndex, deviceModeCallIndex, user, isLockKeyboard })
            {
                if (param.addr == (byte)addr)
                {
                    return param;
                }
            }
            // An address that holds no parameter, such as systemPassword (0x05) or deviceModel
            // (0x20), ends here.
            return null;
        }

        /// <summary>
        /// The new modifier hides the base member with a settable one over the _dataIsPrivate
        /// field. Code that reaches this module through a ModuleBase reference uses the base member
        /// instead.
        /// </summary>
        public new bool dataIsPrivate
        {
            get { return _dataIsPrivate; }
            set { _dataIsPrivate = value; }
        }

        public bool isSupportDataEncryption
        {
            // Always true for this class.
            get { return true; }
        }

        public string systemPasswordInit
        {
            // A write-only way to set systemPassword, whose own setter is private.
            set { systemPassword = value; }
        }

        public string keyboardLockPasswordInit
        {
            set { keyboardLockPassword = value; }
        }

        public override void ResetData()
        {
            foreach (ShortParam param in dataParams)
            {
                // Every data parameter, mutes and remote flag included, starts at 0, and the three
                // max volumes then go to 100. The mode indices, user, keyboard lock and passwords
                // keep their values.
                param.initV = 0;
            }
            musicMaxVolume.initV = MaxVolume;
            micMaxVolume.initV = MaxVolume;
            effectMaxVolume.initV = MaxVolume;
            for (int i = 0; i < deviceModeList.Length; i++)
            {
                // Default names run from "Mode 1" to "Mode 8".
                deviceModeList[i] = string.Format("Mode {0}", i + 1);
            }
        }

        /// <summary>
        /// Copies the data parameters and the privacy flag; isCopyAll also copies the modes, the
        /// passwords and what identifies the device.
        /// </summary>
        public void CopyFrom(SystemModuleBase other, bool isCopyAll)
        {
            ShortParam[] mine = dataParams, others = other.dataParams;
            for (int i = 0; i < mine.Length; i++)
            {
                // Each target takes the source's current v through initV, paired by position in
                // dataParams.
                mine[i].initV = others[i].v;
            }
            // The privacy flag is copied even when isCopyAll is false.
            dataIsPrivate = other.dataIsPrivate;
            if (!isCopyAll)
            {
                return;
            }
            deviceModeSaveIndex.initV = other.deviceModeSaveIndex.v;
            deviceModeCallIndex.initV = other.deviceModeCallIndex.v;
            user.initV = other.user.v;
            isLockKeyboard.initV = other.isLockKeyboard.v;
            // Both lists are readonly arrays of DefDeviceModeCount names, so all 8 are copied.
            Array.Copy(other.deviceModeList, deviceModeList, deviceModeList.Length);
            systemPassword = other.systemPassword;
            keyboardLockPassword = other.keyboardLockPassword;
            Array.Copy(other.deviceId, deviceId, deviceId.Length);
            devicePrototypeModel = other.devicePrototypeModel;
            deviceFirmwareVersion = other.deviceFirmwareVersion;
            deviceFirmwareBuildNumber = other.deviceFirmwareBuildNumber;
            // The extended function data and state are copied into this module's own readonly
            // instances, which stay in place.
            extendedFunctionData.CopyFrom(other.extendedFunctionData);
            extendedFunctionState.CopyFrom(other.extendedFunctionState);
            deviceIsActivated = other.deviceIsActivated;
            isLockUserOperation = other.isLockUserOperation;
        }
    }
}
