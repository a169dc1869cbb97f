using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using GARDENIA.Comm.FirmwareUpgrade;
using GARDENIA.Core;
using GARDENIA.Misc;

namespace GARDENIA.UI
{
    /// <summary>
    /// Writes a DSP image (and its programming parameters) through the programmer, reads the
    /// stored parameters and the programmer's UID, or writes the image straight into the DSP.
    /// </summary>
    public class FirmwareUpgradeForm : Form
    {
        private readonly Localization localization = Config.GetInstance().localization;
        private readonly FirmwareUpgradeService service = new FirmwareUpgradeService();
        private readonly SynchronizationContext syncContext;
        private readonly ComboBox portBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, 10), Width = 360 };
        private readonly TextBox fileBox = new TextBox { Location = new Point(110, 42), Width = 300 };
        private readonly CheckBox onlyParamsBox = new CheckBox { Location = new Point(110, 72), Width = 360 };
        private readonly TextBox outputBox = new TextBox { Location = new Point(10, 140), Size = new Size(560, 260), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        private readonly Label resultLabel = new Label { Location = new Point(10, 408), Width = 560 };
        private readonly List<Button> buttons = new List<Button>();
        private DspProgrammerParamsUploadTask readTask;

        public FirmwareUpgradeForm()
        {
            Text = localization["firmware.title"];
            ClientSize = new Size(580, 435);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            syncContext = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
            onlyParamsBox.Text = localization["firmware.onlyParams"];
            Controls.AddRange(new Control[] {
                new Label { Text = localization["firmware.port"], Location = new Point(10, 13), Width = 95 }, portBox,
                new Label { Text = localization["firmware.image"], Location = new Point(10, 45), Width = 95 }, fileBox,
                onlyParamsBox, outputBox, resultLabel });
            AddButton("...", new Point(415, 40), 55, Browse_Click);
            AddButton(localization["firmware.download"], new Point(110, 102), 115, (s, e) => Start(FirmwareUpgradeProcess.DSPProgrammerDownload));
            AddButton(localization["firmware.read"], new Point(232, 102), 115, (s, e) => Start(FirmwareUpgradeProcess.DSPProgrammerParamsUpload));
            AddButton(localization["firmware.dspDownload"], new Point(354, 102), 116, (s, e) => Start(FirmwareUpgradeProcess.DSPDownload));

            Config config = Config.GetInstance();
            foreach (string port in System.IO.Ports.SerialPort.GetPortNames())
            {
                portBox.Items.Add(new RS232CommPort(port));
            }
            portBox.Items.Add(new RS232CommPort(config.programmerPortName));
            portBox.Items.AddRange(HIDCommPort.GetPorts());
            portBox.SelectedIndex = portBox.Items.Count - 1 - HIDCommPort.GetPorts().Length;
            service.eventBus.RegisterHandler((s, e) => syncContext.Post(ServiceEvent, e));
        }

        private void AddButton(string text, Point location, int width, EventHandler click)
        {
            Button button = new Button { Text = text, Location = location, Width = width };
            button.Click += click;
            buttons.Add(button);
            Controls.Add(button);
        }

        private void Browse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    fileBox.Text = dialog.FileName;
                }
            }
        }

        private void Start(FirmwareUpgradeProcess process)
        {
            CommPort port = (CommPort)portBox.SelectedItem;
            object task;
            if (process == FirmwareUpgradeProcess.DSPProgrammerDownload)
            {
                task = new DspProgrammerDownloadTask(port, fileBox.Text, onlyParamsBox.Checked);
            }
            else if (process == FirmwareUpgradeProcess.DSPProgrammerParamsUpload)
            {
                task = readTask = new DspProgrammerParamsUploadTask(port);
            }
            else
            {
                task = new DownloadTask { CrcImageFilePath = fileBox.Text, CommPortName = port.displayName };
            }
            outputBox.Clear();
            resultLabel.Text = string.Empty;
            if (service.StartWork(new FirmwareUpgradeDSPProgrammerArgs(process, task)))
            {
                buttons.ForEach(b => b.Enabled = false);
            }
        }

        private void ServiceEvent(object state)
        {
            FirmwareUpgradeOutputArgs output = state as FirmwareUpgradeOutputArgs;
            if (output != null)
            {
                outputBox.AppendText(output.content.Replace("\n", Environment.NewLine).Replace("\r\r", "\r"));
                return;
            }
            FirmwareUpgradeCompletedArgs completed = state as FirmwareUpgradeCompletedArgs;
            if (completed != null)
            {
                if (completed.result && completed.process == FirmwareUpgradeProcess.DSPProgrammerParamsUpload)
                {
                    DspProgrammerDownloadParams read = readTask.downloadParams;
                    outputBox.AppendText(string.Join(Environment.NewLine, new[] {
                        string.Format(localization["firmware.fileLength"], Comm.FirmwareUpgrade.Utils.Uint32ToHexString(read.crcBinFileLength)),
                        string.Format(localization["firmware.binSize"], Comm.FirmwareUpgrade.Utils.Uint32ToHexString(read.crcBinSize)),
                        string.Format(localization["firmware.envAddr"], Comm.FirmwareUpgrade.Utils.Uint32ToHexString(read.envAddr)),
                        string.Format(localization["firmware.crc"], Comm.FirmwareUpgrade.Utils.Uint32ToHexString(read.binCrc)),
                        string.Format(localization["firmware.remarks"], read.remarks.TrimEnd('\0')), string.Empty }));
                }
                resultLabel.Text = localization[completed.result ? "firmware.success" : "firmware.failure"];
                resultLabel.ForeColor = completed.result ? Color.DarkGreen : Color.DarkRed;
                buttons.ForEach(b => b.Enabled = true);
            }
        }
    }
}
