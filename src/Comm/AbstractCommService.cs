/*
 * Provides the base for a device family's part of the communication service. The constructor links
 * it both ways with a CommServiceBase, which then calls the abstract hooks while it connects,
 * recalls modes, uploads and polls status. The base itself supplies the system parameter lists
 * those processes walk. Connecting reads the common parameters and then the device ones, recalling
 * reads only the common ones, and uploading writes the common ones with their current values. Each
 * entry carries a label looked up in the localization table.
 */
using System.Collections.Generic;
using GARDENIA.Common;
using GARDENIA.Misc;

namespace GARDENIA.Comm
{
    /// <summary>
    /// What a device family's service adds to the communication service: its modules, its key
    /// exchange and the system parameters it reads and writes.
    /// </summary>
    public abstract class AbstractCommService
    {
        public readonly CommServiceBase commSvc;
        /// <summary>
        /// Shared by every subclass and fetched once, when the type is first used.
        /// </summary>
        protected static Localization localization = Config.GetInstance().localization;

        protected AbstractCommService(CommServiceBase commSvc_)
        {
            commSvc = commSvc_;
            // The back-reference lets CommServiceBase call these hooks, for example InitCommKey
            // during connect; a second service built on the same CommServiceBase replaces the
            // first.
            commSvc.commService = this;
        }

        /// <summary>
        /// ConnectAndLoad calls this right after the handshake is acknowledged; returning false
        /// ends the connection attempt.
        /// </summary>
        public abstract bool InitCommKey();
        public abstract void LoadDataCompleted(CommProcess commProcess);
        public abstract void CallDeviceModeCompleted(CommProcess commProcess);
        public abstract void UploadDataCompleted();
        public abstract SystemModuleBase GetSystemModule();
        public abstract byte GetModuleEQAddr(byte moduleIndex);
        public abstract byte GetModuleDEQParamAddr(Core.DeqParamType paramType);
        public abstract bool LoadNonSystemModuleData(CommProcess commProcess);
        public abstract bool UploadNonSystemModuleData(CommProcess commProcess, float progressRatio = 1.0f);
        public abstract bool UploadMultiPresetData(object state);
        public abstract void UpdateToBeUploadedData(EffectorModelBase effectorModel);
        /// <summary>
        /// The send loop calls this for each answered status read and ignores what it returns.
        /// </summary>
        public abstract bool ParseSystemStatusData(byte[] data);
        /// <summary>
        /// ConnectAndLoad calls this only when AppConfig.isLoadCustomDeviceInfo is set; false fails
        /// the connect.
        /// </summary>
        public abstract bool LoadCustomDeviceInfo(SystemModuleBase system);

        /// <summary>
        /// The parameters a mode holds, in the order the device expects them.
        /// </summary>
        private static readonly SystemCommProtocol.SystemParamAddr[] commonParams =
        {
            SystemCommProtocol.SystemParamAddr.musicInputGain,
            SystemCommProtocol.SystemParamAddr.musicStartVolume,
            SystemCommProtocol.SystemParamAddr.musicMaxVolume,
            SystemCommProtocol.SystemParamAddr.micStartVolume,
            SystemCommProtocol.SystemParamAddr.micMaxVolume,
            SystemCommProtocol.SystemParamAddr.effectStartVolume,
            SystemCommProtocol.SystemParamAddr.effectMaxVolume,
            SystemCommProtocol.SystemParamAddr.musicInputPort,
            SystemCommProtocol.SystemParamAddr.isEnableRemote,
            SystemCommProtocol.SystemParamAddr.musicVolume,
            SystemCommProtocol.SystemParamAddr.micVolume,
            SystemCommProtocol.SystemParamAddr.effectVolume,
        };

        /// <summary>
        /// Read only while connecting, after the common parameters; recall and upload leave them
        /// out.
        /// </summary>
        private static readonly SystemCommProtocol.SystemParamAddr[] deviceParams =
        {
            SystemCommProtocol.SystemParamAddr.deviceModeSaveIndex,
            SystemCommProtocol.SystemParamAddr.deviceModeCallIndex,
            SystemCommProtocol.SystemParamAddr.systemPassword,
            SystemCommProtocol.SystemParamAddr.keyboardLockPassword,
            SystemCommProtocol.SystemParamAddr.userLogin,
            SystemCommProtocol.SystemParamAddr.isLockKeyboard,
            SystemCommProtocol.SystemParamAddr.printTestValue,
        };

        private static SystemParamComment Comment(SystemCommProtocol.SystemParamAddr addr)
        {
            // The key is "comm." plus the enum member's name, so musicInputGain looks up
            // "comm.musicInputGain".
            return new SystemParamComment(addr, localization["comm." + addr]);
        }

        /// <summary>
        /// The mode's parameters, then what belongs to the device.
        /// </summary>
        public virtual SystemParamComment[] GetSystemParamsForConnectAndLoad()
        {
            // With the base lists this yields 19 entries, the 12 common ones first, and
            // CommServiceBase reads them in exactly this order.
            List<SystemParamComment> list = new List<SystemParamComment>();
            foreach (SystemCommProtocol.SystemParamAddr addr in commonParams)
            {
                list.Add(Comment(addr));
            }
            foreach (SystemCommProtocol.SystemParamAddr addr in deviceParams)
            {
                list.Add(Comment(addr));
            }
            return list.ToArray();
        }

        public virtual SystemParamComment[] GetSystemParamsForRecall()
        {
            // Builds a new array on each call, 12 entries with the base list, so a caller may keep
            // or change it freely.
            List<SystemParamComment> list = new List<SystemParamComment>();
            foreach (SystemCommProtocol.SystemParamAddr addr in commonParams)
            {
                list.Add(Comment(addr));
            }
            return list.ToArray();
        }

        /// <summary>
        /// The mode's parameters with their values, in the recall order.
        /// </summary>
        public virtual SystemParamCommentValue[] GetSystemParamsForUpload(SystemModuleBase system)
        {
            List<SystemParamCommentValue> list = new List<SystemParamCommentValue>();
            foreach (SystemCommProtocol.SystemParamAddr addr in commonParams)
            {
                // Takes the value the system module holds at call time; param.v is what goes to
                // the device.
                Core.ShortParam param = system.GetParam(addr);
                list.Add(new SystemParamCommentValue(addr, localization["comm." + addr], param.v));
            }
            return list.ToArray();
        }
    }

    /// <summary>
    /// Pairs a parameter address with its display label; both are fixed at construction.
    /// </summary>
    public class SystemParamComment
    {
        public readonly SystemCommProtocol.SystemParamAddr addr;
        public readonly string comment;

        public SystemParamComment(SystemCommProtocol.SystemParamAddr addr_, string comment_)
        {
            addr = addr_;
            comment = comment_;
        }
    }

    /// <summary>
    /// Adds the short value that the upload writes to the device for that address.
    /// </summary>
    public class SystemParamCommentValue : SystemParamComment
    {
        public readonly short value;

        public SystemParamCommentValue(SystemCommProtocol.SystemParamAddr addr_, string comment_, short value_)
            : base(addr_, comment_)
        {
            value = value_;
        }
    }
}
