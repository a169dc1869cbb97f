/*
 * Builds the main window's menus, status line and tabbed panels in code, and passes every device
 * action to the MController it creates over the form's own mainEvent bus. Menu items call the
 * controller directly to connect, recall, save, write presets or switch models. Results come back
 * as controllerEvent notifications, which are posted to the window's synchronization context
 * before any label or panel is touched. The panels are bound to the same controller and bus, so
 * one refresh redraws them all from the editor's data. UpdateCommState derives the status text and
 * which menu items are enabled from the communication state; it runs at construction and after
 * each refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using GARDENIA.Comm;
using GARDENIA.Common;
using GARDENIA.Core;
using GARDENIA.Effectors;
using GARDENIA.Misc;

namespace GARDENIA.UI
{
    /// <summary>
    /// The main window: the menu bar, the panels and the status line.
    /// </summary>
    public class MainForm : Form
    {
        private readonly Localization localization = Config.GetInstance().localization;
        private readonly EventBus mainEvent = new EventBus();
        private readonly MController mController;
        private readonly SynchronizationContext syncContext;
        private MenuStrip menuStrip;
        private ToolStripMenuItem deviceMenu;
        private ToolStripMenuItem toolsMenu;
        private ToolStripMenuItem connectUdpItem;
        private ToolStripMenuItem connectSerialItem;
        private ToolStripMenuItem disconnectItem;
        private ToolStripMenuItem recallModeItem;
        private ToolStripMenuItem saveModeItem;
        private ToolStripMenuItem writePresetsItem;
        private SystemParamControlPanel systemParamControlPanel;
        private DataBackupMgtPanel dataBackupMgtPanel;
        private EQView eqView;
        private RTAPage rtaPage;
        private TabControl tabControl;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel stateLabel;
        private ToolStripStatusLabel progressLabel;
        private ToolStripStatusLabel connectionLabel;
        private ToolStripStatusLabel levelLabel;

        public MainForm()
        {
            this.Text = "GARDENIA";
            this.ClientSize = new Size(1000, 640);
            // Captured on the thread that builds the form, so later posts run there. If no context
            // is installed yet, a WindowsFormsSynchronizationContext is created for this thread.
            this.syncContext = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
            // The controller gets the form's mainEvent, so the panels bound to that bus below
            // reach the controller through it.
            this.mController = new MController(mainEvent);

            this.menuStrip = new MenuStrip();
            this.deviceMenu = new ToolStripMenuItem(localization["menu.device"]);
            this.toolsMenu = new ToolStripMenuItem(localization["menu.tools"]);
            this.connectUdpItem = new ToolStripMenuItem(localization["menu.connectUdp"], null, ConnectUdp_Click);
            this.connectSerialItem = new ToolStripMenuItem(localization["menu.connectSerial"]);
            this.connectSerialItem.DropDownOpening += ConnectSerial_DropDownOpening;
            // A placeholder child makes the item open as a submenu, so DropDownOpening fires. The
            // handler then replaces the placeholder with the real port list.
            this.connectSerialItem.DropDownItems.Add(new ToolStripMenuItem());
            this.disconnectItem = new ToolStripMenuItem(localization["menu.disconnect"], null, (s, e) => mController.Disconnect());
            this.recallModeItem = new ToolStripMenuItem(localization["menu.recallMode"]);
            // Same placeholder trick: the mode list is built only when the submenu opens.
            this.recallModeItem.DropDownItems.Add(new ToolStripMenuItem());
            this.recallModeItem.DropDownOpening += RecallMode_DropDownOpening;
            this.saveModeItem = new ToolStripMenuItem(localization["menu.saveMode"], null, SaveMode_Click);
            this.writePresetsItem = new ToolStripMenuItem(localization["menu.writePresets"], null, WritePresets_Click);
            this.deviceMenu.DropDownItems.AddRange(new ToolStripItem[] { connectUdpItem, connectSerialItem, disconnectItem,
                new ToolStripSeparator(), recallModeItem, saveModeItem, writePresetsItem });
            // Each switch entry is labelled with a model's display name. SwitchDeviceModel_Click
            // maps that text back to the model.
            if (AppConfig.IsShowSwitchDeviceModelMenuItem())
            {
                ToolStripMenuItem switchItem = new ToolStripMenuItem(localization["menu.switchDeviceModel"]);
                foreach (string name in AppConfig.GetSupportedDeviceModelList())
                {
                    switchItem.DropDownItems.Add(name, null, SwitchDeviceModel_Click);
                }
                this.deviceMenu.DropDownItems.Add(switchItem);
            }
            this.menuStrip.Items.Add(this.deviceMenu);
            this.toolsMenu.DropDownItems.Add(localization["menu.firmwareUpgrade"], null, (s, e) =>
            {
                // Shown modally and disposed as soon as it closes.
                using (FirmwareUpgradeForm form = new FirmwareUpgradeForm())
                {
                    form.ShowDialog(this);
                }
            });
            this.menuStrip.Items.Add(this.toolsMenu);

            this.statusStrip = new StatusStrip();
            this.stateLabel = new ToolStripStatusLabel();
            this.progressLabel = new ToolStripStatusLabel();
            this.connectionLabel = new ToolStripStatusLabel();
            // Spring makes this label take all the width the other three leave, so the levels sit
            // at the right end of the status line.
            this.levelLabel = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleRight };
            this.statusStrip.Items.AddRange(new ToolStripItem[] { stateLabel, progressLabel, connectionLabel, levelLabel });

            this.BackColor = Color.FromArgb(32, 32, 32);
            this.systemParamControlPanel = new SystemParamControlPanel { Dock = DockStyle.Top };
            this.dataBackupMgtPanel = new DataBackupMgtPanel();
            this.tabControl = new TabControl { Dock = DockStyle.Fill };
            this.eqView = new EQView { Dock = DockStyle.Fill };
            AddPage(eqView, localization["page.eq"]);
            AddPage(dataBackupMgtPanel, localization["panelSystem.dataBackupMgt"]);
            this.rtaPage = new RTAPage { Dock = DockStyle.Fill };
            AddPage(rtaPage, localization["page.rta"]);
            // Closing the window switches the RTA engine off.
            this.FormClosing += (s, e) => rtaPage.SwitchRTA(false);

            // Docking is laid out from the last added control to the first. The menu takes the top
            // edge first, then the status strip the bottom, then the parameter panel the top below
            // the menu, and the tab control fills what remains; adding them in another order
            // changes the layout.
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.systemParamControlPanel);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;

            // Panels are bound before the form registers its own handler, and UpdateCommState runs
            // once so the menus start in the idle state.
            systemParamControlPanel.Binding(mController, mainEvent);
            systemParamControlPanel.UpdateDisplayLanguage();
            eqView.Binding(mController);
            dataBackupMgtPanel.Binding(mController, mainEvent);
            dataBackupMgtPanel.UpdateDisplayLanguage();
            mController.controllerEvent.RegisterHandler(ControllerEventHandler);
            UpdateCommState();
        }

        private void AddPage(Control panel, string title)
        {
            TabPage page = new TabPage(title) { BackColor = Color.FromArgb(37, 37, 37) };
            page.Controls.Add(panel);
            tabControl.TabPages.Add(page);
        }

        private void SwitchDeviceModel_Click(object sender, EventArgs e)
        {
            // Reverse lookup by display text. If no supported model has that name, nothing
            // happens. While connected or connecting, the controller refuses the switch and the
            // editor keeps its model.
            string name = ((ToolStripItem)sender).Text;
            foreach (DeviceModel model in AppConfig.supportedDeviceModelList)
            {
                if (ProductsConfig.deviceModelMap[model] == name)
                {
                    mController.SwitchDeviceModel(model);
                    return;
                }
            }
        }

        private void RecallMode_DropDownOpening(object sender, EventArgs e)
        {
            // Rebuilt on every opening, so names saved or written since the last opening appear.
            recallModeItem.DropDownItems.Clear();
            string[] modes = mController.currEffectorModel.system.deviceModeList;
            for (short i = 0; i < modes.Length; i++)
            {
                // Copied per iteration because a for loop's variable is shared by all lambdas
                // created in it; without the copy, every item would recall the index after the
                // loop.
                short index = i;
                // Labels are 1-based while the recalled index is 0-based: index 0 shows as "1.
                // name".
                recallModeItem.DropDownItems.Add(string.Format("{0}. {1}", i + 1, modes[i]), null, (s, a) => mController.CallDeviceMode(index));
            }
        }

        /// <summary>
        /// Asks for the mode and the name, then saves the editor's data there.
        /// </summary>
        private void SaveMode_Click(object sender, EventArgs e)
        {
            string[] modes = mController.currEffectorModel.system.deviceModeList;
            using (Form dialog = new Form { Text = localization["menu.saveMode"], ClientSize = new Size(320, 110), FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                ComboBox modeBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(10, 10), Width = 300 };
                for (int i = 0; i < modes.Length; i++)
                {
                    modeBox.Items.Add(string.Format("{0}. {1}", i + 1, modes[i]));
                }
                // The last recalled mode is preselected. A negative call index is raised to 0, so
                // the first mode is selected; an index of 3 selects "4. …".
                modeBox.SelectedIndex = Math.Max(0, (int)mController.currEffectorModel.system.deviceModeCallIndex.v);
                // The name is limited to the text length the system protocol carries.
                TextBox nameBox = new TextBox { Location = new Point(10, 42), Width = 300, MaxLength = Comm.SystemCommProtocol.TextDataLength };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(150, 76) };
                Button cancel = new Button { Text = localization["menu.cancel"], DialogResult = DialogResult.Cancel, Location = new Point(235, 76) };
                dialog.Controls.AddRange(new Control[] { modeBox, nameBox, ok, cancel });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                // Cancel, or a name that is empty after trimming, saves nothing. The trimmed name
                // is sent, and the dropdown position is the mode index.
                if (dialog.ShowDialog(this) == DialogResult.OK && nameBox.Text.Trim().Length > 0)
                {
                    mController.SaveDeviceMode((short)modeBox.SelectedIndex, nameBox.Text.Trim());
                }
            }
        }

        /// <summary>
        /// Writes the presets the backup panel lists, as many as the device has modes.
        /// </summary>
        private void WritePresets_Click(object sender, EventArgs e)
        {
            // Custom presets from the current model's folder come first, then the factory ones. A
            // null factory list counts as empty.
            List<MEffectorModeDataProvider> providers = new List<MEffectorModeDataProvider>(
                dataBackupMgtPanel.GetCustomModeProviderList(mController.mEffectorModel.currModelPresetFolder));
            providers.AddRange(DataBackupMgtPanel.GetFactoryModeProviderList(mController.mEffectorModel.currModel) ?? new MFactoryModeProvider[0]);
            List<MDeviceMode> modes = new List<MDeviceMode>();
            // Take runs before deserializing, so a preset that fails still uses up a slot. With
            // eight device modes and one failing preset among the first eight, seven are written.
            foreach (MEffectorModeDataProvider provider in providers.Take(mController.currEffectorModel.system.deviceModeCount))
            {
                try
                {
                    modes.Add(new MDeviceMode(provider.Deserialize(mController.mEffectorSerializer), provider.name));
                }
                catch (Exception ex)
                {
                    // A failing preset is logged and skipped. Later presets move up one mode,
                    // because the controller writes the list in order from mode 1.
                    Tools.LogHelper.WriteInfo("MainForm.WritePresets_Click()... {0}: {1}", provider.name, ex.Message);
                }
            }
            mController.UploadMultiPresetData(modes);
        }

        private void ConnectUdp_Click(object sender, EventArgs e)
        {
            Config config = Config.GetInstance();
            // Host and port come from the settings; there is no prompt.
            mController.ConnectUdp(config.deviceHost, config.devicePort);
        }

        /// <summary>
        /// Lists the serial ports that can be opened, and the configured one.
        /// </summary>
        private void ConnectSerial_DropDownOpening(object sender, EventArgs e)
        {
            connectSerialItem.DropDownItems.Clear();
            string configured = Config.GetInstance().serialPortName;
            // The configured port is skipped here and added last, so it appears exactly once, at
            // the bottom, even if the enumeration does not report it.
            foreach (string port in Comm.CommDevices.SerialPort.GetOrderedPortName(configured))
            {
                if (port != configured)
                {
                    connectSerialItem.DropDownItems.Add(port, null, (s, a) => mController.ConnectSerial(port));
                }
            }
            connectSerialItem.DropDownItems.Add(configured, null, (s, a) => mController.ConnectSerial(configured));
        }

        /// <summary>
        /// The controller may report from the communication threads; the window is updated on its
        /// own thread.
        /// </summary>
        private void ControllerEventHandler(object sender, EventBusArgs e)
        {
            // Post queues the work and returns at once, so the reporting thread never waits on the
            // window.
            syncContext.Post(ProcessControllerEvent, e);
        }

        private void ProcessControllerEvent(object state)
        {
            EventBusArgs e = (EventBusArgs)state;
            switch (e.type)
            {
                case EventType.CommStateChanged:
                    UpdateCommState();
                    break;
                case EventType.CommProgress:
                    CommProgressArgs progress = (CommProgressArgs)e;
                    // The progress value is a fraction: 0.37 is shown as "text 37%".
                    progressLabel.Text = string.Format("{0} {1:0}%", progress.text, progress.progress * 100);
                    break;
                case EventType.CommProcessCompleted:
                    CommProcessCompletedArgs completed = (CommProcessCompletedArgs)e;
                    // On failure, the process's own message replaces the progress text. The panels
                    // are refreshed either way.
                    progressLabel.Text = completed.result ? localization["status.done"] : completed.message;
                    UpdateUIFromData();
                    break;
                case EventType.LoadDataCompleted:
                case EventType.UpdateUIFromData:
                case EventType.UploadDataCompleted:
                case EventType.CallDeviceModeCompleted:
                    UpdateUIFromData();
                    break;
                case EventType.DeviceStatusLoaded:
                    DeviceStatus status = ((DeviceStatusLoadedArgs)e).status;
                    // The localized pattern receives four readings: music input left, mic input A,
                    // main output left and the main output limiter.
                    levelLabel.Text = string.Format(localization["status.levels"], status.musicInputLeft, status.micInputA,
                        status.mainOutputLeft, status.mainOutputLimiter);
                    break;
            }
        }

        /// <summary>
        /// Every panel shows the editor's data again.
        /// </summary>
        private void UpdateUIFromData()
        {
            systemParamControlPanel.UpdateUIFromData();
            dataBackupMgtPanel.UpdateUIFromData();
            eqView.UpdateUIFromData();
            UpdateCommState();
        }

        private void UpdateCommState()
        {
            CommState state = mController.commState;
            // Connected shows the device's model label. Every state other than Connected and Idle
            // is shown as connecting.
            stateLabel.Text = state == CommState.Connected
                ? string.Format("{0}: {1}", localization["status.connected"], mController.mEffectorModel.modelLabel)
                : localization[state == CommState.Idle ? "status.offline" : "status.connecting"];
            connectionLabel.Text = state == CommState.Idle ? string.Empty : mController.commSvc.connectionInfo;
            // Connecting is offered only when idle. Device actions work only once connected, so
            // nothing can be queued while a connection is still being set up.
            connectUdpItem.Enabled = connectSerialItem.Enabled = state == CommState.Idle;
            disconnectItem.Enabled = recallModeItem.Enabled = saveModeItem.Enabled = writePresetsItem.Enabled = state == CommState.Connected;
            if (state == CommState.Idle)
            {
                // Going idle clears the last levels so stale readings do not stay on screen.
                levelLabel.Text = string.Empty;
            }
        }
    }
}
