/*
 * Connects a controller to an external simulator process and checks that it reads the device's
 * model and values, sends each edit as a write that the simulator logs, and goes back to Idle on
 * disconnect. Simulator.Connect returns the completion arguments of the connect process, and
 * simulator.WaitFor matches lines in the simulator's log. Further cases start the simulator with
 * options to report other model codes or to drop its first reply, or kill it to simulate a lost
 * device.
 */
using System;
using System.Linq;
using GARDENIA.Comm;
using GARDENIA.Common;
using GARDENIA.Core;
using GARDENIA.Effectors;
using GARDENIA.Effectors.KX;
using GARDENIA.UI;
using Xunit;

namespace GARDENIA.Tests
{
    public class CommTests
    {
        [Fact]
        public void ConnectLoadEditAndDisconnect()
        {
            using (Simulator simulator = new Simulator())
            {
                MController controller = new MController(new EventBus());
                CommProcessCompletedArgs completed = Simulator.Connect(controller, simulator.port);
                Assert.True(completed.result, completed.message);
                Assert.True(controller.isConnected);
                // With no options, the simulator reports a K320.
                Assert.Equal(DeviceModel.K320, controller.mEffectorModel.currModel);
                SystemModuleBase system = controller.currEffectorModel.system;
                Assert.Equal("Preset 2", system.deviceModeList[1]);
                // These are the starting music, mic and effect volumes the simulator sends.
                Assert.Equal(new short[] { 30, 40, 50 }, new[] { system.musicVolume.v, system.micVolume.v, system.effectVolume.v });
                Assert.False(system.deviceIsActivated);
                Assert.Equal(0, ((KXEffectorModel)controller.currEffectorModel).music.eqGroup.eqList[0].gainIndex);
                // Passes a no-op action and waits up to 8000 ms for the status read that follows
                // the connect.
                Assert.NotNull(Simulator.WaitForEvent<DeviceStatusLoadedArgs>(controller, () => { }, 8000));
                // Setting the value is enough to cause the write, with no explicit send. The log
                // shows music volume at address 0x13.
                system.musicVolume.v = 77;
                Assert.True(simulator.WaitFor(l => l == "WRITE SYSTEM addr=0x13 value=77"));
                KXEffectorModel model = (KXEffectorModel)controller.currEffectorModel;
                model.main.eqGroup.eqList[2].gainIndex = 130;
                model.main.UpdateEQParam(model.main.eqGroup.eqList[2]);
                Assert.True(simulator.WaitFor(l => l.StartsWith("WRITE EQ module=1 band=2") && l.Contains("gain=130")));
                model.main.hpf.freqParam.v = 25;
                Assert.True(simulator.WaitFor(l => l == "WRITE PARAM module=1 addr=0x02 value=25"));
                controller.Disconnect();
                Assert.True(simulator.WaitFor(l => l == "OFFLINE"));
                Assert.Equal(CommState.Idle, controller.commState);
                // The device keeps what was written; a second session reads it back over the offline edits.
                for (int session = 0; session < 2; session++)
                {
                    system.musicVolume.v = 5;
                    model.main.eqGroup.eqList[2].gainIndex = 10;
                    model.main.hpf.freqParam.v = 3;
                    completed = Simulator.Connect(controller, simulator.port);
                    Assert.True(completed.result, completed.message);
                    // The system and model are fetched again after the connect, so the asserts
                    // read the controller's current model.
                    system = controller.currEffectorModel.system;
                    model = (KXEffectorModel)controller.currEffectorModel;
                    Assert.Equal(77, system.musicVolume.v);
                    Assert.Equal(130, model.main.eqGroup.eqList[2].gainIndex);
                    Assert.Equal(25, model.main.hpf.freqParam.v);
                    controller.Disconnect();
                }
            }
        }

        /// <summary>
        /// Option 0x32 is a known code that is refused as unsupported, and 0x77 is unknown. The
        /// message shows the code as four hex digits, and the controller ends Idle.
        /// </summary>
        [Theory]
        [InlineData("0x32", "This device model (0x0032) is not supported.")]
        [InlineData("0x77", "Unknown device model (0x0077).")]
        public void UnsupportedAndUnknownModelsEndTheConnection(string code, string message)
        {
            using (Simulator simulator = new Simulator("--model " + code))
            {
                MController controller = new MController(new EventBus());
                CommProcessCompletedArgs completed = Simulator.Connect(controller, simulator.port);
                Assert.False(completed.result);
                Assert.Equal(message, completed.message);
                Assert.Equal(CommState.Idle, controller.commState);
            }
        }

        [Fact]
        public void LostDeviceTakesTheProgramOffline()
        {
            using (Simulator simulator = new Simulator())
            {
                MController controller = new MController(new EventBus());
                Assert.True(Simulator.Connect(controller, simulator.port).result);
                // Kills the simulator without a disconnect. Up to 20 s are allowed for the
                // controller to notice and go back to Idle.
                simulator.Kill();
                CommStateChangedArgs changed = Simulator.WaitForEvent<CommStateChangedArgs>(controller, () => { }, 20000);
                Assert.Equal(CommState.Idle, changed.state);
                Assert.False(controller.isConnected);
            }
        }

        [Fact]
        public void DroppedReplyIsSentAgain()
        {
            // The simulator drops its first reply. The connect still succeeds and the simulator
            // logs the drop, so the request must have been sent again.
            using (Simulator simulator = new Simulator("--drop-first"))
            {
                MController controller = new MController(new EventBus());
                Assert.True(Simulator.Connect(controller, simulator.port).result);
                Assert.True(simulator.WaitFor(l => l == "DROPPED reply", 100));
                controller.Disconnect();
            }
        }
    }
}
