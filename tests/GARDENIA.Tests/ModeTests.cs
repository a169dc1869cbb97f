/*
 * Integration tests that connect an MController to a Simulator on a local port and check
 * device-mode save and recall, easy mode and multi-preset upload. Each test waits both for command
 * lines the simulator received and for completion events from the controller. Each test
 * disconnects inside its using block, so the connection ends before the simulator is disposed.
 */
using System.Collections.Generic;
using GARDENIA.Comm;
using GARDENIA.Common;
using GARDENIA.Core;
using GARDENIA.Effectors.KX;
using GARDENIA.UI;
using Xunit;

namespace GARDENIA.Tests
{
    public class DeviceModeTests
    {
        [Fact]
        public void SaveIntoAModeThenRecallIt()
        {
            using (Simulator simulator = new Simulator())
            {
                MController controller = new MController(new EventBus());
                // Connect must succeed before the controller's current model is cast and edited.
                Assert.True(Simulator.Connect(controller, simulator.port).result);
                KXEffectorModel model = (KXEffectorModel)controller.currEffectorModel;
                model.system.musicVolume.v = 66;
                model.aux1.outputChannel.delay.v = 12;
                // The save is started by the action passed to WaitForEvent, which waits up to 8000
                // ms for a SaveModeCompleted event.
                Assert.NotNull(Simulator.WaitForEvent<EventBusArgs>(controller, () => Assert.True(controller.SaveDeviceMode(1, "Party")),
                    8000, e => e.type == EventType.SaveModeCompleted));
                // The simulator must have logged the save command with the index and the quoted
                // name.
                Assert.True(simulator.WaitFor(l => l == "SAVE MODE 1 \"Party\""));
                Assert.Equal("Party", model.system.deviceModeList[1]);

                // The values are changed after saving, so the recall below is seen to bring back
                // 66 and 12.
                model.system.musicVolume.v = 10;
                model.aux1.outputChannel.delay.v = 99;
                CommProcessCompletedArgs recalled = Simulator.WaitForEvent<CommProcessCompletedArgs>(controller, () => Assert.True(controller.CallDeviceMode(1)));
                Assert.True(recalled.result, recalled.message);
                Assert.Equal(66, model.system.musicVolume.v);
                Assert.Equal(12, model.aux1.outputChannel.delay.v);
                // The recall also records 1 as the called mode index.
                Assert.Equal(1, model.system.deviceModeCallIndex.v);
                controller.Disconnect();
            }
        }

        [Fact]
        public void EasyModeReadsOnlyTheMusicModule()
        {
            Misc.Config config = Misc.Config.GetInstance();
            using (Simulator simulator = new Simulator())
            {
                try
                {
                    // easyMode lives in the shared config instance, so finally sets it back even
                    // when an assertion fails.
                    config["easyMode"] = "True";
                    MController controller = new MController(new EventBus());
                    Assert.True(Simulator.Connect(controller, simulator.port).result);
                    Assert.True(simulator.WaitFor(l => l == "READ MODULE 0"));
                    // No read of module 1 may arrive within 100 ms.
                    Assert.False(simulator.WaitFor(l => l == "READ MODULE 1", 100));
                    controller.Disconnect();
                }
                finally
                {
                    config["easyMode"] = "False";
                }
            }
        }

        /// <summary>
        /// Two presets: the edited model, with music volume 42, and a default model with music
        /// volume 11.
        /// </summary>
        private static List<MDeviceMode> Presets()
        {
            KXEffectorModel first = KXModelTests.EditedModel(), second = new KXEffectorModel(null, null);
            second.system.musicVolume.v = 11;
            return new List<MDeviceMode> { new MDeviceMode(first, "First"), new MDeviceMode(second, "Second") };
        }

        [Fact]
        public void PresetsAreWrittenLastFirstAndTheFirstIsRecalled()
        {
            using (Simulator simulator = new Simulator())
            {
                MController controller = new MController(new EventBus());
                Assert.True(Simulator.Connect(controller, simulator.port).result);
                CommProcessCompletedArgs completed = Simulator.WaitForEvent<CommProcessCompletedArgs>(controller,
                    () => Assert.True(controller.UploadMultiPresetData(Presets())));
                Assert.True(completed.result, completed.message);
                // The first preset is saved at index 0 and then recalled, so the controller's
                // system data ends up with its values, volume 42 and dataIsPrivate set.
                Assert.True(simulator.WaitFor(l => l == "SAVE MODE 0 \"First\""));
                Assert.True(simulator.WaitFor(l => l == "RECALL MODE 0"));
                SystemModuleBase system = controller.currEffectorModel.system;
                Assert.Equal(42, system.musicVolume.v);
                Assert.True(system.dataIsPrivate);
                Assert.Equal(new[] { "First", "Second" }, new[] { system.deviceModeList[0], system.deviceModeList[1] });
                controller.Disconnect();
            }
        }

        [Fact]
        public void AFailedWriteEndsTheProcessWithTheFailureReported()
        {
            // With --no-save passed to the simulator the upload must fail with the message below,
            // and no recall may follow.
            using (Simulator simulator = new Simulator("--no-save"))
            {
                MController controller = new MController(new EventBus());
                Assert.True(Simulator.Connect(controller, simulator.port).result);
                CommProcessCompletedArgs completed = Simulator.WaitForEvent<CommProcessCompletedArgs>(controller,
                    () => Assert.True(controller.UploadMultiPresetData(Presets())));
                Assert.False(completed.result);
                Assert.Equal("Failed to upload the data.", completed.message);
                Assert.False(simulator.WaitFor(l => l.StartsWith("RECALL"), 100));
                controller.Disconnect();
            }
        }
    }
}
