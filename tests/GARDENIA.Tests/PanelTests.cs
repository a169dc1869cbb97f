/*
 * Drives the system parameter panel against a real controller and event bus and checks that volume
 * caps and mute clicks reach the model. Field and Invoke reach private instance fields and methods
 * by reflection, so a VolumePanel can be clicked without showing a form; the RTA tests reuse
 * Field. Each test binds a fresh panel to its controller before touching the model.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using GARDENIA.Common;
using GARDENIA.Core;
using GARDENIA.UI;
using Xunit;

namespace GARDENIA.Tests
{
    public class SystemPanelTests
    {
        /// <summary>
        /// Finds a non-public instance field on the runtime type of owner; an unknown name makes
        /// GetField return null, so the call fails with a NullReferenceException.
        /// </summary>
        internal static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Calls a non-public instance method with args as given; an exception thrown inside
        /// arrives wrapped in a TargetInvocationException.
        /// </summary>
        internal static void Invoke(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        [Fact]
        public void LoweringAMaximumPullsTheVolumeDown()
        {
            EventBus mainEvent = new EventBus();
            MController controller = new MController(mainEvent);
            SystemParamControlPanel panel = new SystemParamControlPanel();
            panel.Binding(controller, mainEvent);
            SystemModuleBase system = controller.currEffectorModel.system;
            system.musicVolume.v = 80;
            // Dropping the music cap to 60 below the current 80 must pull the volume down to 60,
            // while raising the mic cap to 50 above its 30 leaves the mic volume alone.
            system.musicMaxVolume.v = 60;
            Assert.Equal(60, system.musicVolume.v);
            system.micVolume.v = 30;
            system.micMaxVolume.v = 50;
            Assert.Equal(30, system.micVolume.v);
            VolumePanel music = Field<VolumePanel>(panel, "volumePanelMusic");
            Assert.Equal(60, music.upperLimit);
            // A left click 31 pixels in from the right edge: whatever level that spot maps to, the
            // volume must stay at the 60 cap.
            Invoke(music, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, music.Width - 31, 10, 0));
            Assert.Equal(60, system.musicVolume.v);
        }

        [Fact]
        public void MuteIsAnnouncedAndHeldByTheModel()
        {
            EventBus mainEvent = new EventBus();
            MController controller = new MController(mainEvent);
            SystemParamControlPanel panel = new SystemParamControlPanel();
            panel.Binding(controller, mainEvent);
            OutputMuteChangedArgs announced = null;
            // Keeps the last OutputMuteChangedArgs seen; any other event type leaves announced
            // unchanged through the ?? fallback.
            mainEvent.RegisterHandler((s, e) => announced = e as OutputMuteChangedArgs ?? announced);
            VolumePanel mic = Field<VolumePanel>(panel, "volumePanelMic");
            Invoke(mic, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 50, 10, 0));
            Assert.Equal(MuteSource.Mic, announced.src);
            Assert.True(announced.isMute);
            Assert.True(controller.currEffectorModel.system.micMute.value);
            // Cleared so the effect click below can be shown to announce nothing while it still
            // sets the model's mute flag.
            announced = null;
            VolumePanel effect = Field<VolumePanel>(panel, "volumePanelEffect");
            Invoke(effect, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 50, 10, 0));
            Assert.Null(announced);
            Assert.True(controller.currEffectorModel.system.effectMute.value);
        }
    }
}
