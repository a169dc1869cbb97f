/*
 * Lays out music, mic and effect volume panels plus a timbre panel in one row and ties them to the
 * system module of the controller's current effector model. Binding stores the controller and
 * event bus, subscribes to the bus and then calls ReBindingSystem, which must run before
 * UpdateUIFromData or any bus event, since both read systemModule. Events reporting a new maximum
 * volume raise a panel's upper limit and clamp the stored volume to it, and volume events refresh
 * a panel. Mute toggles on the music and mic panels are sent back onto the bus as
 * OutputMuteChangedArgs.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using GARDENIA.Core;
using GARDENIA.Common;
using GARDENIA.Misc;
using GARDENIA.UI.Controls;

namespace GARDENIA.UI {
    public partial class SystemParamControlPanel : MContainerControl {
        public SystemParamControlPanel() {
            InitializeComponent();
            InitFont();

            // Music and mic share one handler that tells them apart by sender; the effect panel
            // gets no subscription, so its mute changes are never forwarded.
            volumePanelMusic.MuteChanged += new EventHandler(volumePanel_MuteChanged);
            volumePanelMic.MuteChanged += new EventHandler(volumePanel_MuteChanged);

        }
        private void InitFont() {
           
        }
        private MController mController;
        private EventBus mainEventBus;
        private SystemModuleBase systemModule;
        // 绑定所有
        public void Binding(MController mController_, EventBus mainEventBus_) {
            // Debug.Assert checks only in debug builds; in release a null argument is stored and
            // fails later when used.
            Debug.Assert(mController_ != null && mainEventBus_ != null);
            mController = mController_;
            mainEventBus = mainEventBus_;
            mainEventBus.RegisterHandler(EventHandler);
            ReBindingSystem();
        }
        //重新绑定数据
        public void ReBindingSystem() {
            // Reads the module again on each call, so after the current effector model changes
            // this reattaches every panel to the new module's values and limits.
            systemModule = mController.currEffectorModel.system;
            volumePanelMusic.Binding(systemModule.musicVolume, systemModule.musicMute);
            volumePanelMic.Binding(systemModule.micVolume, systemModule.micMute);
            volumePanelEffect.Binding(systemModule.effectVolume, systemModule.effectMute);
            volumePanelMusic.upperLimit =systemModule.musicMaxVolume.v;
            volumePanelMic.upperLimit = systemModule.micMaxVolume.v;
            volumePanelEffect.upperLimit = systemModule.effectMaxVolume.v;
            timbrePnael.Binding(systemModule.timbreControl);
        }

        //加载数据方法
        public void UpdateUIFromData() {
            // Limits are applied before each refresh so every panel draws its value against the
            // current maximum.
            volumePanelMusic.upperLimit = systemModule.musicMaxVolume.v;
            volumePanelMic.upperLimit = systemModule.micMaxVolume.v;
            volumePanelEffect.upperLimit = systemModule.effectMaxVolume.v;
            volumePanelMusic.UpdateUIFromData();
            volumePanelMic.UpdateUIFromData();
            volumePanelEffect.UpdateUIFromData();
            timbrePnael.UpdateUIFromData();
        }

        public bool showTimbre {
            set { timbrePnael.Visible = value; }
        }

        private void EventHandler(object sender, EventBusArgs e) {
            if (e.type == EventType.MusicMaxVolumeChanged) {
                volumePanelMusic.upperLimit = systemModule.musicMaxVolume.v;
                // Example: if the music maximum drops to 60 while the volume is 80, the stored
                // volume is lowered to 60.
                if (systemModule.musicVolume.v > systemModule.musicMaxVolume.v) {
                    systemModule.musicVolume.v = systemModule.musicMaxVolume.v;
                }
            } else if (e.type == EventType.MicMaxVolumeChanged) {
                volumePanelMic.upperLimit = systemModule.micMaxVolume.v;
                if (systemModule.micVolume.v > systemModule.micMaxVolume.v) {
                    systemModule.micVolume.v = systemModule.micMaxVolume.v;
                }
            } else if (e.type == EventType.EffectMaxVolumeChanged) {
                volumePanelEffect.upperLimit = systemModule.effectMaxVolume.v;
                if (systemModule.effectVolume.v > systemModule.effectMaxVolume.v) {
                    systemModule.effectVolume.v = systemModule.effectMaxVolume.v;
                }
            } else if (e.type == EventType.MusicVolumeChanged) {
                volumePanelMusic.UpdateUIFromData();
            }
            else if (e.type == EventType.MicVolumeChanged) {
                volumePanelMic.UpdateUIFromData();
            }
            else if (e.type == EventType.EffectVolumeChanged) {
                volumePanelEffect.UpdateUIFromData();
            }
        }
        #region volumePanel

        private void volumePanel_MuteChanged(object sender, EventArgs e) {
            // Any other sender, including the effect panel, falls through and raises nothing.
            if (sender.Equals(volumePanelMusic)) {
                OutputMuteChanged(MuteSource.Music);
            }
            else if (sender.Equals(volumePanelMic)) {
                OutputMuteChanged(MuteSource.Mic);
            }
        }

        private void OutputMuteChanged(MuteSource src) {
            // Mute changes that arrive before Binding has stored the bus are dropped.
            if (mainEventBus == null) { return; }
            if (src == MuteSource.Music) {
                if(systemModule.musicMute!=null)
                    mainEventBus.NotifyObserver(new OutputMuteChangedArgs(src, systemModule.musicMute.value));
            }
            else if (src == MuteSource.Mic) {
                if(systemModule.micMute!=null)
                    mainEventBus.NotifyObserver(new OutputMuteChangedArgs(src,systemModule.micMute.value));
            }
        }
        #endregion

        /// <summary>
        /// Captured once when the panel is constructed; UpdateDisplayLanguage reads labels through
        /// this same instance.
        /// </summary>
        private Localization localization = Config.GetInstance().localization;
        public void UpdateDisplayLanguage() {
            volumePanelMusic.tag = localization["musicVol"];
            volumePanelMic.tag = localization["micVol"];
            volumePanelEffect.tag = localization["effectVol"];
            timbrePnael.Text = localization["timbre"];
            // Invalidate marks the panel for repaint and Update paints it at once, so the new
            // labels show without waiting for the next paint message.
            this.Invalidate();
            this.Update();
        }
        #region 系統代碼
        protected override void Dispose(bool disposing) {
            // components is only disposed when called from Dispose rather than from a finalizer.
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }
        private IContainer components;
        private VolumePanel volumePanelMusic;
        private VolumePanel volumePanelMic;
        private VolumePanel volumePanelEffect;
        private TimbrePnael timbrePnael;
        /// <summary>
        /// Places the panels side by side at x 0, 180, 360 and 540, each 25 pixels high, inside a
        /// 734 by 32 container.
        /// </summary>
        private void InitializeComponent() {
            this.volumePanelEffect = new GARDENIA.UI.VolumePanel();
            this.volumePanelMic = new GARDENIA.UI.VolumePanel();
            this.volumePanelMusic = new GARDENIA.UI.VolumePanel();
            this.timbrePnael = new GARDENIA.UI.TimbrePnael();
            this.SuspendLayout();
            // volumePanelEffect
            this.volumePanelEffect.BackColor = System.Drawing.Color.Transparent;
            this.volumePanelEffect.canBeChanged = true;
            this.volumePanelEffect.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.volumePanelEffect.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.volumePanelEffect.Location = new System.Drawing.Point(360, 3);
            this.volumePanelEffect.Name = "volumePanelEffect";
            this.volumePanelEffect.Size = new System.Drawing.Size(178, 25);
            this.volumePanelEffect.TabIndex = 2;
            this.volumePanelEffect.tag = "效果";
            this.volumePanelEffect.upperLimit = 100;
            // volumePanelMic
            this.volumePanelMic.BackColor = System.Drawing.Color.Transparent;
            this.volumePanelMic.canBeChanged = true;
            this.volumePanelMic.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.volumePanelMic.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.volumePanelMic.Location = new System.Drawing.Point(180, 3);
            this.volumePanelMic.Name = "volumePanelMic";
            this.volumePanelMic.Size = new System.Drawing.Size(178, 25);
            this.volumePanelMic.TabIndex = 2;
            this.volumePanelMic.tag = "话筒";
            this.volumePanelMic.upperLimit = 100;
            // volumePanelMusic
            this.volumePanelMusic.BackColor = System.Drawing.Color.Transparent;
            this.volumePanelMusic.canBeChanged = true;
            this.volumePanelMusic.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.volumePanelMusic.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.volumePanelMusic.Location = new System.Drawing.Point(0, 3);
            this.volumePanelMusic.Name = "volumePanelMusic";
            this.volumePanelMusic.Size = new System.Drawing.Size(178, 25);
            this.volumePanelMusic.TabIndex = 2;
            this.volumePanelMusic.tag = "音乐";
            this.volumePanelMusic.upperLimit = 100;
            // timbrePnael
            this.timbrePnael.BackColor = System.Drawing.Color.Transparent;
            this.timbrePnael.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(47)))), ((int)(((byte)(100)))), ((int)(((byte)(189)))));
            this.timbrePnael.BorderWidth = 1F;
            this.timbrePnael.canBeChanged = true;
            this.timbrePnael.fillColor = System.Drawing.Color.FromArgb(((int)(((byte)(96)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))));
            this.timbrePnael.Font = new System.Drawing.Font("迷你简准圆", 13.3F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.timbrePnael.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(139)))), ((int)(((byte)(195)))), ((int)(((byte)(74)))));
            this.timbrePnael.Location = new System.Drawing.Point(540, 3);
            this.timbrePnael.Name = "timbrePnael";
            this.timbrePnael.Radius = 0;
            this.timbrePnael.ShowBorder = false;
            this.timbrePnael.ShowText = true;
            this.timbrePnael.Size = new System.Drawing.Size(192, 25);
            this.timbrePnael.TabIndex = 3;
            this.timbrePnael.Text = "音色";
            this.timbrePnael.TextAlignment = System.Drawing.ContentAlignment.MiddleRight;
            this.timbrePnael.TextPadding = new System.Windows.Forms.Padding(0, 2, 146, -2);
            this.timbrePnael.upperLimit = 100;
            // SystemParamControlPanel
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.timbrePnael);
            this.Controls.Add(this.volumePanelEffect);
            this.Controls.Add(this.volumePanelMic);
            this.Controls.Add(this.volumePanelMusic);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "SystemParamControlPanel";
            this.Radius = 0;
            this.ShowBorder = false;
            this.ShowText = false;
            this.Size = new System.Drawing.Size(734, 32);
            this.ResumeLayout(false);


        }
        #endregion
    }
}
