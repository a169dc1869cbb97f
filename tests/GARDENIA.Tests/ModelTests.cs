/*
 * Tests for the KX effector model: serialization to buffers and files, protocol frames for
 * modules, status and system data, model copying, device-model naming rules and the custom-mode
 * file manager. EditedModel builds a model with one value changed in several modules.
 * AssertSameData compares two models through the protocol's per-module data, the system parameter
 * values and the privacy flag, and other test classes reuse both helpers. Frames come from
 * TestFrames.ReadResponse, whose first argument is 10 in every frame expected to parse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GARDENIA.Comm;
using GARDENIA.Comm.KXComm;
using GARDENIA.Common;
using GARDENIA.Core;
using GARDENIA.Effectors;
using GARDENIA.Effectors.KX;
using Xunit;

namespace GARDENIA.Tests
{
    public class KXModelTests
    {
        internal static KXEffectorModel EditedModel()
        {
            KXEffectorModel model = new KXEffectorModel(null, null);
            model.music.workModeParam.v = 1;
            // Each edit touches a different module, so a module that fails to serialize or copy
            // shows up in AssertSameData.
            model.music.eqGroup.eqList[3].gainIndex = 150;
            model.main.hpf.freqIndex = 60;
            model.aux2.lpf.type = FilterType.Butterworth48dB;
            model.sur.outputChannel.delay.v = 321;
            model.sur.eqGroup.isBypassParam = true;
            model.system.musicVolume.v = 42;
            model.system.timbreControl.v = 7;
            model.system.dataIsPrivate = true;
            return model;
        }

        internal static void AssertSameData(KXEffectorModel expected, KXEffectorModel actual)
        {
            // Non-system modules are compared through the values the protocol would send for them,
            // so a value lost in a round trip shows up without field-by-field checks.
            foreach (ModuleBase module in expected.nonSystemModules)
            {
                Assert.Equal(KXCommProtocol.GetNonSystemModuleData(module.moduleIndex, expected),
                    KXCommProtocol.GetNonSystemModuleData(module.moduleIndex, actual));
            }
            // System parameters are compared by value, in list order.
            Assert.Equal(expected.system.dataParams.Select(p => p.v), actual.system.dataParams.Select(p => p.v));
            Assert.Equal(expected.system.dataIsPrivate, actual.system.dataIsPrivate);
        }

        [Fact]
        public void SerializedDataLoadsBackFromBufferAndFile()
        {
            KXEffectorModel model = EditedModel();
            // The buffer is written with type VKx and read back through the VKx type check.
            byte[] buffer = model.Serialize("VKx");
            KXEffectorModel loaded = (KXEffectorModel)KXDataStorage.Buffer2Effector(buffer, MEffectorSeralizer.CheckVKxEffectorPresetModel, false);
            AssertSameData(model, loaded);
            // The sur module's response, and not only its parameters, must match after loading.
            Assert.Equal(model.sur.freqResp.amps, loaded.sur.freqResp.amps);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, buffer);
            AssertSameData(model, (KXEffectorModel)KXDataStorage.LoadFromFile(path, MEffectorSeralizer.CheckVKxEffectorPresetModel));
            // Three inputs must be refused: a file of type VX3, an XML text that ends after one
            // module, and the valid file with the first value of module 1 removed.
            foreach (string text in new[] { Encoding.UTF8.GetString(model.Serialize("VX3")), "<Effector type=\"VKx\"><Module index=\"0\">1 2</Module>",
                Encoding.UTF8.GetString(buffer).Replace("<Module index=\"1\">0 ", "<Module index=\"1\">") })
            {
                File.WriteAllText(path, text);
                // Each of them must throw InvalidDataException.
                Assert.Throws<InvalidDataException>(() => KXDataStorage.LoadFromFile(path, MEffectorSeralizer.CheckVKxEffectorPresetModel));
            }
            File.Delete(path);
        }

        [Fact]
        public void ModuleFramesRoundTripAndShortBlocksAreRefused()
        {
            KXEffectorModel model = EditedModel(), parsed = new KXEffectorModel(null, null);
            foreach (ModuleBase module in model.nonSystemModules)
            {
                List<short> data = KXCommProtocol.GetNonSystemModuleData(module.moduleIndex, model);
                // A module frame carries the module index followed by its data values, under
                // address 0x10.
                byte[] frame = TestFrames.ReadResponse(10, 0x10, TestFrames.Shorts(new[] { (short)module.moduleIndex }.Concat(data)));
                Assert.True(KXCommProtocol.ParseNonSystemModuleData(module.moduleIndex, frame, parsed));
                // Leaving out the first data value makes the block one value short, and it must be
                // refused.
                byte[] shortFrame = TestFrames.ReadResponse(10, 0x10, TestFrames.Shorts(new[] { (short)module.moduleIndex }.Concat(data.Skip(1))));
                Assert.False(KXCommProtocol.ParseNonSystemModuleData(module.moduleIndex, shortFrame, new KXEffectorModel(null, null)));
                // Changing the last byte of a good frame must also make parsing fail.
                frame[frame.Length - 1] ^= 0xFF;
                Assert.False(KXCommProtocol.ParseNonSystemModuleData(module.moduleIndex, frame, new KXEffectorModel(null, null)));
            }
            // System data is not part of these frames, so it is copied across before the whole
            // model is compared.
            parsed.system.CopyFrom(model.system, false);
            AssertSameData(model, parsed);
            // The bypass flag set on the sur EQ group survives the frame round trip.
            Assert.True(parsed.sur.eqGroup.isBypass);
        }

        [Fact]
        public void StatusFrameGivesTheLevels()
        {
            // Each status value is its index minus 60, so the expected levels below give each
            // field's slot: micCompressor 0, mainOutputLimiter 1, mainOutputLeft 6, musicInputLeft
            // 14, micInputB 17.
            float[] levels = Enumerable.Range(0, KXCommProtocol.StatusValueCount).Select(i => -60f + i).ToArray();
            // Values go out as 4-byte floats in BitConverter byte order.
            byte[] payload = levels.SelectMany(BitConverter.GetBytes).ToArray();
            DeviceStatus status = KXCommProtocol.ParseSystemStatusData(TestFrames.ReadResponse(10, 0x29, payload));
            Assert.Equal(-60, status.micCompressor);
            Assert.Equal(-59, status.mainOutputLimiter);
            Assert.Equal(-54, status.mainOutputLeft);
            Assert.Equal(-46, status.musicInputLeft);
            Assert.Equal(-43, status.micInputB);
            // Two floats, 8 bytes, are too few and give null; a frame with address 0x13 instead of
            // 0x29 gives null too.
            Assert.Null(KXCommProtocol.ParseSystemStatusData(TestFrames.ReadResponse(10, 0x29, payload.Take(8).ToArray())));
            Assert.Null(KXCommProtocol.ParseSystemStatusData(TestFrames.ReadResponse(10, 0x13, payload)));
        }

        [Fact]
        public void CopyFromTakesTheDataWithoutRaisingAndKeepsTheDeviceUnlessAskedTo()
        {
            EventBus bus = new EventBus();
            int raised = 0;
            // Every event on the bus increments raised, so it counts all notifications, including
            // any raised during the copy.
            bus.RegisterHandler((s, e) => raised++);
            KXEffectorModel target = new KXEffectorModel(bus, null), source = EditedModel();
            source.system.deviceModeList[1] = "Party";
            source.system.deviceIsActivated = true;
            // With false, the data comes across without raising any event, but the target keeps
            // its own device mode names.
            target.CopyFrom(source, false);
            AssertSameData(source, target);
            Assert.Equal(0, raised);
            Assert.NotEqual("Party", target.system.deviceModeList[1]);
            // With true, the mode names and the activation flag are copied as well.
            target.CopyFrom(source, true);
            Assert.Equal("Party", target.system.deviceModeList[1]);
            Assert.True(target.system.deviceIsActivated);
            target.system.micVolume.v = 3;
            // A later edit raises exactly once, so the target's event wiring still works after
            // copying.
            Assert.Equal(1, raised);
        }
    }

    public class ProtocolTests
    {
        [Fact]
        public void DeviceModelCodes()
        {
            CommProtocolBase protocol = new CommProtocolBase();
            DeviceModel model = DeviceModel.None;
            string message = null;
            // The code 0x0001 is sent low byte first, as 01 00, and maps to K320.
            Assert.True(protocol.ParseEffectorModelData(TestFrames.ReadResponse(10, 0x20, 0x01, 0x00), ref model, ref message));
            Assert.Equal(DeviceModel.K320, model);
            // 0x0032 and 0x0077 fail with different messages: the first names an unsupported
            // model, the second an unknown one.
            Assert.False(protocol.ParseEffectorModelData(TestFrames.ReadResponse(10, 0x20, 0x32, 0x00), ref model, ref message));
            Assert.Equal("This device model (0x0032) is not supported.", message);
            Assert.False(protocol.ParseEffectorModelData(TestFrames.ReadResponse(10, 0x20, 0x77, 0x00), ref model, ref message));
            Assert.Equal("Unknown device model (0x0077).", message);
        }

        [Fact]
        public void SystemDataForEachAddress()
        {
            CommProtocolBase protocol = new CommProtocolBase();
            SystemModuleBase system = new KXEffectorModel(null, null).system;
            Dictionary<SystemCommProtocol.SystemParamAddr, ShortParam> shorts = new Dictionary<SystemCommProtocol.SystemParamAddr, ShortParam>
            {
                {SystemCommProtocol.SystemParamAddr.deviceModeSaveIndex, system.deviceModeSaveIndex},
                {SystemCommProtocol.SystemParamAddr.deviceModeCallIndex, system.deviceModeCallIndex},
                {SystemCommProtocol.SystemParamAddr.musicInputGain, system.musicInputGain},
                {SystemCommProtocol.SystemParamAddr.musicStartVolume, system.musicStartVolume},
                {SystemCommProtocol.SystemParamAddr.musicMaxVolume, system.musicMaxVolume},
                {SystemCommProtocol.SystemParamAddr.micStartVolume, system.micStartVolume},
                {SystemCommProtocol.SystemParamAddr.micMaxVolume, system.micMaxVolume},
                {SystemCommProtocol.SystemParamAddr.effectStartVolume, system.effectStartVolume},
                {SystemCommProtocol.SystemParamAddr.effectMaxVolume, system.effectMaxVolume},
                {SystemCommProtocol.SystemParamAddr.userLogin, system.user},
                {SystemCommProtocol.SystemParamAddr.isLockKeyboard, system.isLockKeyboard},
                {SystemCommProtocol.SystemParamAddr.musicInputPort, system.musicInputPort},
                {SystemCommProtocol.SystemParamAddr.isEnableRemote, system.isEnableRemote},
                {SystemCommProtocol.SystemParamAddr.musicVolume, system.musicVolume},
                {SystemCommProtocol.SystemParamAddr.micVolume, system.micVolume},
                {SystemCommProtocol.SystemParamAddr.effectVolume, system.effectVolume},
                {SystemCommProtocol.SystemParamAddr.timbre, system.timbreControl},
                {SystemCommProtocol.SystemParamAddr.musicMute, system.musicMute},
                {SystemCommProtocol.SystemParamAddr.micMute, system.micMute},
                {SystemCommProtocol.SystemParamAddr.effectMute, system.effectMute},
            };
            // Every short-parameter address gets the value 1, sent low byte first as 1 0, and must
            // parse into its own parameter.
            foreach (var pair in shorts)
            {
                Assert.True(protocol.ParseSystemData(TestFrames.ReadResponse(10, (byte)pair.Key, 1, 0), system), pair.Key.ToString());
                Assert.Equal(1, pair.Value.v);
            }
            // Address 0x05 accepts six characters and 0x06 accepts four; five characters at 0x06
            // are refused.
            Assert.True(protocol.ParseSystemData(TestFrames.ReadResponse(10, 0x05, Encoding.ASCII.GetBytes("123456")), system));
            Assert.Equal("123456", system.systemPassword);
            Assert.True(protocol.ParseSystemData(TestFrames.ReadResponse(10, 0x06, Encoding.ASCII.GetBytes("4321")), system));
            Assert.Equal("4321", system.keyboardLockPassword);
            Assert.False(protocol.ParseSystemData(TestFrames.ReadResponse(10, 0x06, Encoding.ASCII.GetBytes("12345")), system));
            // Address 0x1A stores the four bytes as the device id, in the order sent.
            Assert.True(protocol.ParseSystemData(TestFrames.ReadResponse(10, 0x1A, 9, 8, 7, 6), system));
            Assert.Equal(new byte[] { 9, 8, 7, 6 }, system.deviceId);
            // The prototype name is zero-padded to 16 bytes and read back without the padding.
            byte[] prototype = new byte[16];
            Encoding.ASCII.GetBytes("KX-PROTO").CopyTo(prototype, 0);
            Assert.True(protocol.ParseSystemData(TestFrames.ReadResponse(10, (byte)SystemCommProtocol.SystemParamAddr.prototypeModel, prototype), system));
            Assert.Equal("KX-PROTO", system.devicePrototypeModel);
            Assert.True(protocol.ParseSystemData(TestFrames.ReadResponse(10, (byte)SystemCommProtocol.SystemParamAddr.firmwareVersion, 4, 3, 2, 1), system));
            // The firmware bytes 04 03 02 01, read low byte first, give 0x01020304.
            Assert.Equal(0x01020304u, system.deviceFirmwareVersion);
            Assert.True(protocol.ParseSystemData(TestFrames.ReadResponse(10, (byte)SystemCommProtocol.SystemParamAddr.firmwareBuildNumbers, 7, 0, 0, 0), system));
            Assert.Equal(7u, system.deviceFirmwareBuildNumber);
            // The unknown address 0x7F is refused, and so is a frame built with 3 as its first
            // argument.
            Assert.False(protocol.ParseSystemData(TestFrames.ReadResponse(10, 0x7F, 1, 0), system));
            Assert.False(protocol.ParseSystemData(TestFrames.ReadResponse(3, 0x13, 1, 0), system));
        }
    }

    public class DeviceModelRuleTests
    {
        [Fact]
        public void PresetFolderAndSerializeType()
        {
            BelreLioEffectorModel model = new BelreLioEffectorModel(DeviceModel.K220);
            // K220 uses the VKx folder and serialize type. ELVIRA_ES5Pro has its own folder name,
            // but the VKx check accepts its serialize type. M_Audio serializes under M-Audio.
            Assert.Equal("VKx", model.currModelPresetFolder);
            Assert.Equal("VKx", model.currModelSerializeType);
            model.currModel = DeviceModel.ELVIRA_ES5Pro;
            Assert.Equal("ELVIRA ES5 Pro", model.currModelPresetFolder);
            Assert.True(MEffectorSeralizer.CheckVKxEffectorPresetModel(model.currModelSerializeType));
            model.currModel = DeviceModel.M_Audio;
            Assert.Equal("M-Audio", model.currModelSerializeType);
            // V5 belongs to the VX family, and a model built with None falls back to K320.
            Assert.Equal(MEffectorFamily.VX, ProductsConfig.EffectorModelToFamily(DeviceModel.V5));
            Assert.Equal(DeviceModel.K320, new BelreLioEffectorModel(DeviceModel.None).currModel);
        }

        [Fact]
        public void ThresholdLabelsFollowTheModel()
        {
            BelreLioEffectorModel model = new BelreLioEffectorModel(DeviceModel.K320);
            MEffectorThreshold threshold = new MEffectorThreshold(model);
            // The label at index 0 follows the current model: -37 dB for K320, -30 dB for VHi and
            // -36 dB for E300; the maxLevel for VHi is 21.
            Assert.Equal("-37 dB", threshold.GetThresholdLabelIndB(0));
            model.currModel = DeviceModel.VHi;
            Assert.Equal("-30 dB", threshold.GetThresholdLabelIndB(0));
            Assert.Equal(21, threshold.maxLevel);
            model.currModel = DeviceModel.E300;
            Assert.Equal("-36 dB", threshold.GetThresholdLabelIndB(0));
        }

        [Fact]
        public void SerializerWritesAndReadsEachKxModelUnderItsType()
        {
            BelreLioEffectorModel model = new BelreLioEffectorModel(DeviceModel.K320);
            MEffectorSeralizer serializer = new MEffectorSeralizer(model);
            KXEffectorModel edited = KXModelTests.EditedModel();
            // Serializing for the next model writes that model's display name as the type
            // attribute.
            model.nextModel = DeviceModel.ELVIRA_ES5Pro;
            Assert.Contains("type=\"ELVIRA ES5 Pro\"", Encoding.UTF8.GetString(serializer.NextEffectorSerializeToBinary(edited, false)));
            // For each of these models, data written under the current model's type must read back
            // unchanged.
            foreach (DeviceModel kx in new[] { DeviceModel.K320, DeviceModel.M_Audio, DeviceModel.VELTAVIA_GARDENIA })
            {
                model.currModel = kx;
                KXModelTests.AssertSameData(edited, (KXEffectorModel)serializer.DeserializeToCurrEffectorFromBuffer(serializer.CurrEffectorSerializeToBinary(edited, false)));
            }
        }
    }

    public class CustomModeFileTests
    {
        [Fact]
        public void MergesVK3AndVK5AndListsNewestFirst()
        {
            // A unique temporary root keeps other files out of the test, and the trailing slash
            // lets the paths below be joined by concatenation.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(root + "Mode/VK3");
            Directory.CreateDirectory(root + "Mode/VK5");
            File.WriteAllText(root + "Mode/VK3/A.xml", "3");
            File.WriteAllText(root + "Mode/VK3/B.xml", "3");
            // B exists in both VK3 and VK5, while A exists only in VK3.
            File.WriteAllText(root + "Mode/VK5/B.xml", "5");
            CustomModeDataFileManager manager = new CustomModeDataFileManager(root);
            Assert.True(manager.MergeVK3AndVK5PresetFilesToVKxDirectory());
            // A keeps its name, and the clashing B files get _VK3 and _VK5 suffixes in VKx.
            Assert.Equal(new[] { "A.xml", "B_VK3.xml", "B_VK5.xml" }, Directory.GetFiles(root + "Mode/VKx").Select(Path.GetFileName).OrderBy(n => n));
            // A is made an hour older, so it must be listed last. The test does not fix the order
            // of the two B files, so only the first four characters of each name are compared.
            File.SetLastWriteTime(root + "Mode/VKx/A.xml", DateTime.Now.AddHours(-1));
            Assert.Equal(new[] { "B_VK", "B_VK", "A" }, manager.GetModeFileList("VKx").Select(n => n.Substring(0, Math.Min(4, n.Length))));
            // A file is deleted by its name without the extension, and it must then be gone from
            // both the folder and the list.
            manager.DeleteModeFile("VKx", "A");
            Assert.False(File.Exists(root + "Mode/VKx/A.xml"));
            Assert.DoesNotContain("A", manager.GetModeFileList("VKx"));
            Directory.Delete(root, true);
        }
    }
}
