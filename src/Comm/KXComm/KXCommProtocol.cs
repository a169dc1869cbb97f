/*
 * Converts KX effector modules to and from flat lists of shorts, and decodes the device status
 * frame. GetNonSystemModuleData builds a module's list. SetNonSystemModuleData reads a list back
 * in the same order, so the two must change together, and it takes the built list's length as the
 * least it needs. ParseNonSystemModuleData checks a read response, whose first short names the
 * module, before handing the rest on. ParseSystemStatusData turns a status response into a
 * DeviceStatus of float levels.
 */
using System;
using System.Collections.Generic;
using GARDENIA.Common;
using GARDENIA.Core;
using GARDENIA.Effectors.KX;

namespace GARDENIA.Comm.KXComm
{
    /// <summary>
    /// How the KX modules are laid out as the lists of shorts the device transfers, and the
    /// device status frame.
    /// Music: workMode, workSelect, EQ group. Output: EQ group, HPF type/freq/Q, LPF type/freq/Q,
    /// delay, mute, phase. A read module response holds the module index, then the list.
    /// Status: micCompressor, 5 limiters, 8 outputs, 2 music and 2 mic inputs, as float32 levels.
    /// </summary>
    public class KXCommProtocol : CommProtocolBase
    {
        public const byte EQAddr = 0x20;
        /// <summary>
        /// Number of values in one status frame: the mic compressor plus one per limiter, output,
        /// music input and mic input channel. ParseSystemStatusData needs this many values, each
        /// SystemLevelDataLength bytes, in the payload.
        /// </summary>
        public const int StatusValueCount = 1 + DeviceStatus.DeviceStatusOutputLimiterChannels + DeviceStatus.DeviceStatusOutputChannels
            + DeviceStatus.DeviceStatusMusicInputChannels + DeviceStatus.DeviceStatusMicInputChannels;

        /// <summary>
        /// Each of the five module indices maps to the same address, EQAddr.
        /// </summary>
        public static readonly Dictionary<byte, byte> eqAddrDict = new Dictionary<byte, byte>
        {
            {KXEffectorModel.MusicModuleIndex, EQAddr},
            {KXEffectorModel.MainModuleIndex, EQAddr},
            {KXEffectorModel.Aux1ModuleIndex, EQAddr},
            {KXEffectorModel.Aux2ModuleIndex, EQAddr},
            {KXEffectorModel.SurModuleIndex, EQAddr},
        };

        private static readonly string[] moduleNames = { "Music", "Main", "Aux1", "Aux2", "Surround" };

        public static string GetModuleName(byte moduleIndex)
        {
            // Names go by position in moduleNames, 0 to 4; any larger index falls back to its
            // number, so 7 gives "7".
            return moduleIndex < moduleNames.Length ? moduleNames[moduleIndex] : moduleIndex.ToString();
        }

        /// <summary>
        /// Linear search of the effector's non-system modules. An index that no module has throws
        /// ArgumentOutOfRangeException, and so do the get, set and parse methods that call this.
        /// </summary>
        private static ModuleBase GetModule(byte moduleIndex, KXEffectorModel effector)
        {
            foreach (ModuleBase module in effector.nonSystemModules)
            {
                if (module.moduleIndex == moduleIndex)
                {
                    return module;
                }
            }
            throw new ArgumentOutOfRangeException("moduleIndex");
        }

        public static List<short> GetNonSystemModuleData(byte moduleIndex, KXEffectorModel effector)
        {
            List<short> data = new List<short>();
            ModuleBase module = GetModule(moduleIndex, effector);
            KXMusicModule music = module as KXMusicModule;
            if (music != null)
            {
                // A music list is work mode, work select, then the EQ group as
                // AppendEQGroup2DataBuffer lays it out.
                data.Add(music.workModeParam.v);
                data.Add(music.workSelectParam.v);
                AppendEQGroup2DataBuffer(data, music.eqGroup);
                return data;
            }
            // A module that is not a KXMusicModule is taken as a KXOutputModule; any other type
            // makes this cast throw InvalidCastException.
            KXOutputModule output = (KXOutputModule)module;
            AppendEQGroup2DataBuffer(data, output.eqGroup);
            // HPF comes first, then LPF, with three values each: type, frequency, Q.
            foreach (XPFilterBase filter in new XPFilterBase[] { output.hpf, output.lpf })
            {
                data.Add(filter.typeParam.v);
                data.Add(filter.freqParam.v);
                data.Add(filter.qParam.v);
            }
            // Delay, mute and phase close the output list; SetNonSystemModuleData reads them back
            // in this order.
            data.Add(output.outputChannel.delay.v);
            data.Add(output.outputChannel.mute.v);
            data.Add(output.outputChannel.phase.v);
            return data;
        }

        /// <summary>
        /// False for a frame that fails its check, belongs to another module or is too short.
        /// </summary>
        public static bool ParseNonSystemModuleData(byte moduleIndex, byte[] data, KXEffectorModel effector)
        {
            if (data == null || !CheckReadResponseIsOk(data))
            {
                return false;
            }
            short[] list = GetModuleData2ShortList(data);
            // The first short must equal moduleIndex, so a response for another module is
            // rejected, and values start at position 1. The && short-circuits, so an empty list
            // never reaches list[0].
            return list.Length > 0 && list[0] == moduleIndex && SetNonSystemModuleData(moduleIndex, list, 1, effector);
        }

        /// <summary>
        /// Takes a module's list, from pointer on, into the effector; false when it is too short.
        /// </summary>
        public static bool SetNonSystemModuleData(byte moduleIndex, short[] list, int pointer, KXEffectorModel effector)
        {
            // The least length is the size of the list this module builds now; an output module,
            // for example, needs its EQ group count plus 9 values after pointer. Values past that
            // are ignored.
            if (list.Length - pointer < GetNonSystemModuleData(moduleIndex, effector).Count)
            {
                return false;
            }
            ModuleBase module = GetModule(moduleIndex, effector);
            KXMusicModule music = module as KXMusicModule;
            if (music != null)
            {
                // Each read advances pointer, so the order must mirror GetNonSystemModuleData.
                music.workModeParam.initV = list[pointer++];
                music.workSelectParam.initV = list[pointer++];
                // ParseDataList2EQGroup moves pointer by ref past the EQ group, so the next reads
                // start after it.
                ParseDataList2EQGroup(list, ref pointer, music.eqGroup);
            }
            else
            {
                KXOutputModule output = (KXOutputModule)module;
                ParseDataList2EQGroup(list, ref pointer, output.eqGroup);
                foreach (XPFilterBase filter in new XPFilterBase[] { output.hpf, output.lpf })
                {
                    filter.typeParam.initV = list[pointer++];
                    filter.freqParam.initV = list[pointer++];
                    filter.qParam.initV = list[pointer++];
                }
                output.outputChannel.delay.initV = list[pointer++];
                output.outputChannel.mute.initV = list[pointer++];
                output.outputChannel.phase.initV = list[pointer++];
            }
            // These run only after every value is written, so they work from the new values.
            module.eqGroup.InitBypassParam();
            module.InitFreqResp();
            return true;
        }

        /// <summary>
        /// Null unless data is a complete status frame.
        /// </summary>
        public static DeviceStatus ParseSystemStatusData(byte[] data)
        {
            // Frames whose address byte is not the systemStatus address are rejected, so other
            // read responses are not taken as status.
            if (data == null || !CheckReadResponseIsOk(data)
                || data[(int)DataFrame.DataAddressIndex] != (byte)SystemCommProtocol.SystemParamAddr.systemStatus)
            {
                return null;
            }
            byte[] payload = GetReadResponsePayload(data);
            // Too short a payload returns null rather than a partly filled status; extra bytes in
            // a longer one are ignored.
            if (payload == null || payload.Length < StatusValueCount * SystemLevelDataLength)
            {
                return null;
            }
            DeviceStatus status = new DeviceStatus();
            int index = 0;
            // index steps by one per value and runs on across all arrays: micCompressor is 0, then
            // come the limiter levels, outputs, music inputs and mic inputs. Each array is filled
            // up to its own length, so this order must match the frame.
            status.micCompressor = Get32Float(payload, index++);
            foreach (double[] levels in new[] { status.outputLimiter, status.outputLevel, status.musicInputLevel, status.micInputLevel })
            {
                for (int i = 0; i < levels.Length; i++)
                {
                    levels[i] = Get32Float(payload, index++);
                }
            }
            return status;
        }
    }
}
