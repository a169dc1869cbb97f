/*
 * Tests the backup-management panel by hosting it in a shown form, binding it to a fresh
 * controller and event bus, and calling its private handlers and fields through the
 * SystemPanelTests reflection helpers. A handler may open modal prompts, so Answer answers them
 * from a polling timer and returns how many there were, and each step asserts that count. Saving,
 * listing, loading and deleting backups are covered, as are opening the backup folder through a
 * stubbed xdg-open, importing dropped files, factory presets per device model, and uploading a
 * loaded backup to a simulated device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GARDENIA.Comm;
using GARDENIA.Common;
using GARDENIA.Core;
using GARDENIA.Effectors;
using GARDENIA.Effectors.KX;
using GARDENIA.UI;
using Xunit;

namespace GARDENIA.Tests
{
    public class BackupPanelTests
    {
        /// <summary>
        /// Runs action and answers every modal dialog it opens; returns how many there were.
        /// </summary>
        internal static int Answer(DialogResult result, Action action)
        {
            // The counter is captured by the tick handler, so it also counts prompts opened deep
            // inside the action.
            int count = 0;
            // This is a Windows Forms timer, so its ticks are delivered by the message loop that
            // ShowDialog runs while a prompt is open. That is how it can answer a dialog that
            // blocks action() on this same thread.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // ToList takes a snapshot first, because setting DialogResult closes the form and
                // changes Application.OpenForms during the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    count++;
                    // Setting DialogResult on a modal form ends its ShowDialog call, which lets
                    // action() continue.
                    form.DialogResult = result;
                }
            };
            timer.Start();
            action();
            // If action opened no modal form, no tick found one and the result is 0.
            timer.Stop();
            return count;
        }

        private readonly EventBus mainEvent = new EventBus();
        private readonly MController controller;
        private readonly DataBackupMgtPanel panel = new DataBackupMgtPanel();
        private readonly Form form = new Form();

        public BackupPanelTests()
        {
            controller = new MController(mainEvent);
            // The panel sits on a form that is shown before binding, so its controls exist when
            // Binding fills them.
            form.Controls.Add(panel);
            form.Show();
            panel.Binding(controller, mainEvent);
        }

        private DataGridView grid
        {
            // Reads the panel's private grid. Column 1 holds the backup name, and every lookup in
            // these tests uses that column.
            get { return SystemPanelTests.Field<DataGridView>(panel, "dgvFile"); }
        }

        private void Click(string button)
        {
            // All buttons share one button_Click handler, which tells them apart by sender, so the
            // named button field is passed as sender.
            SystemPanelTests.Invoke(panel, "button_Click", SystemPanelTests.Field<object>(panel, button), EventArgs.Empty);
        }

        private void Select(string name)
        {
            // First throws if no row has this name, which makes a missing backup fail the test at
            // this point.
            DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[1].Value == name);
            // Setting CurrentCell makes the row the selection that the load, delete and drag
            // handlers act on.
            grid.CurrentCell = row.Cells[1];
        }

        private int SaveAs(string name, DialogResult answer = DialogResult.OK)
        {
            SystemPanelTests.Field<TextBox>(panel, "textBoxFileName").Text = name;
            // Returns the number of prompts the save raised. All of them get the same answer, OK
            // by default.
            return Answer(answer, () => Click("btnSave"));
        }

        [Fact]
        public void SaveListLoadAndDelete()
        {
            // A random six-character suffix keeps the name apart from backups left by other runs.
            string name = "Test " + Guid.NewGuid().ToString("N").Substring(0, 6);
            string path = panel.GetCurrModeFileFullPath(name);
            SystemModuleBase system = controller.currEffectorModel.system;
            system.musicVolume.v = 25;
            Assert.Equal(0, SaveAs(name));
            Assert.True(File.Exists(path));
            // Backslashes are turned into slashes so the check works for either path separator.
            Assert.EndsWith("Mode/VKx/" + name + ".xml", path.Replace('\\', '/'));
            // A new save is listed in the first row.
            Assert.Equal(name, grid.Rows[0].Cells[1].Value);
            // Saving under a name that already exists raises one prompt. Cancel is the answer
            // here.
            Assert.Equal(1, SaveAs(name, DialogResult.Cancel));
            int rows = grid.Rows.Count;
            // A name made only of spaces raises no prompt and adds no row.
            Assert.Equal(0, SaveAs("   "));
            Assert.Equal(rows, grid.Rows.Count);

            system.musicVolume.v = 90;
            Select(name);
            Assert.Equal(1, Answer(DialogResult.OK, () => Click("btnLoad")));
            Assert.Equal(25, system.musicVolume.v);
            // Echo 1 is a factory preset in the same list. Loading it sets the music volume to 0.
            Select("Echo 1");
            system.musicVolume.v = 90;
            Assert.Equal(1, Answer(DialogResult.OK, () => Click("btnLoad")));
            Assert.Equal(0, system.musicVolume.v);

            Select(name);
            // Delete lives in the context menu, whose items share tsmi_Click, so the menu item
            // field is passed as sender.
            Assert.Equal(1, Answer(DialogResult.OK, () => SystemPanelTests.Invoke(panel, "tsmi_Click", SystemPanelTests.Field<object>(panel, "tsmiDelete"), EventArgs.Empty)));
            Assert.False(File.Exists(path));
            Assert.DoesNotContain(grid.Rows.Cast<DataGridViewRow>(), r => (string)r.Cells[1].Value == name);

            // Dragging a backup whose file is gone offers its removal once.
            SaveAs(name);
            // The file is removed behind the panel's back, while its row stays listed.
            File.Delete(path);
            Select(name);
            Assert.Equal(1, Answer(DialogResult.Cancel, () =>
            {
                // Presses on cell (1, 0), where the new save sits on top, then moves twice to (60,
                // 60). The moves start a drag of the row.
                SystemPanelTests.Invoke(panel, "dgvFile_CellMouseDown", grid, new DataGridViewCellMouseEventArgs(1, 0, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)));
                // Two moves check that the prompt about the missing file is raised only once.
                for (int i = 0; i < 2; i++)
                {
                    SystemPanelTests.Invoke(panel, "dgvFile_CellMouseMove", grid, new DataGridViewCellMouseEventArgs(1, 0, 60, 60, new MouseEventArgs(MouseButtons.None, 0, 60, 60, 0)));
                }
            }));
        }

        [Fact]
        public void OpenFileLocationOpensTheBackupFolder()
        {
            // A private folder holds a fake xdg-open. The script appends each argument it gets to
            // the log file, so the folders the panel opens can be read back.
            string bin = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            string log = Path.Combine(bin, "opened");
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> " + log + "\n");
            // The script must be executable before the platform can run it.
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // With the folder placed first on PATH, the fake script is found ahead of any real
            // xdg-open.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                string name = "Open " + Guid.NewGuid().ToString("N").Substring(0, 6);
                SaveAs(name);
                // kx is the folder that holds the backups of the current model.
                string file = panel.GetCurrModeFileFullPath(name), kx = Path.GetDirectoryName(Path.GetFullPath(file));
                // Both a user backup and the factory preset Echo 1 open that same folder, which
                // gives the first two log entries.
                foreach (string row in new[] { name, "Echo 1" })
                {
                    Select(row);
                    SystemPanelTests.Invoke(panel, "tsmi_Click", SystemPanelTests.Field<object>(panel, "tsmiOpenFileLocation"), EventArgs.Empty);
                }
                Assert.True(controller.SwitchDeviceModel(DeviceModel.ELVIRA_ES5Ultra));
                panel.UpdateUIFromData();
                Assert.Equal(0, grid.Rows.Count);
                // A right-click on the empty grid still opens the folder, now the Ultra one, which
                // gives the third entry.
                SystemPanelTests.Invoke(panel, "dgvFile_MouseClick", grid, new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
                // The name x only serves to find the folder of the current model.
                string ultra = Path.GetDirectoryName(Path.GetFullPath(panel.GetCurrModeFileFullPath("x")));
                // The script runs apart from the test, so this waits up to 100 × 50 ms = 5 s for
                // three lines to appear in the log.
                for (int i = 0; i < 100 && (!File.Exists(log) || File.ReadAllLines(log).Length < 3); i++) System.Threading.Thread.Sleep(50);
                Assert.Equal(new[] { kx, kx, ultra }, File.ReadAllLines(log));
                // Opening the folder of the new model leaves that folder existing on disk.
                Assert.True(Directory.Exists(ultra));
                File.Delete(file);
            }
            finally
            {
                // Runs even if an assert fails, so PATH is restored and the fake script removed
                // for later tests.
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(bin, true);
            }
        }

        [Fact]
        public void ImportRefusesOtherFilesAndPrivateDataIsNotExported()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string imported = "Imported " + Guid.NewGuid().ToString("N").Substring(0, 6);
            // Three candidates: a non-XML file, an XML file holding only an Effector root element,
            // and a fully serialized KX model whose file name becomes the backup name.
            string text = Path.Combine(dir, "notes.txt"), bad = Path.Combine(dir, "bad.xml"), good = Path.Combine(dir, imported + ".xml");
            File.WriteAllText(text, "x");
            File.WriteAllText(bad, "<Effector type=\"VKx\"/>");
            File.WriteAllBytes(good, KXModelTests.EditedModel().Serialize("VKx"));
            // Each refused drop raises one prompt.
            Assert.Equal(1, Answer(DialogResult.OK, () => SystemPanelTests.Invoke(panel, "DropFile", text)));
            Assert.Equal(1, Answer(DialogResult.OK, () => SystemPanelTests.Invoke(panel, "DropFile", bad)));
            Assert.False(File.Exists(panel.GetCurrModeFileFullPath("bad")));
            // A valid model is imported without a prompt, copied into the mode folder under its
            // own name and listed first.
            Assert.Equal(0, Answer(DialogResult.OK, () => SystemPanelTests.Invoke(panel, "DropFile", good)));
            Assert.True(File.Exists(panel.GetCurrModeFileFullPath(imported)));
            Assert.Equal(imported, grid.Rows[0].Cells[1].Value);

            // With the private-data flag set, saving raises one prompt and writes no file.
            controller.currEffectorModel.dataIsPrivate = true;
            Assert.Equal(1, SaveAs("Private"));
            Assert.False(File.Exists(panel.GetCurrModeFileFullPath("Private")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FactoryPresetsFollowTheModel()
        {
            // The K320 has nine factory presets.
            MFactoryModeProvider[] presets = DataBackupMgtPanel.GetFactoryModeProviderList(DeviceModel.K320);
            Assert.Equal(9, presets.Length);
            MEffectorSeralizer serializer = new MEffectorSeralizer(new BelreLioEffectorModel(DeviceModel.K320));
            // Each preset deserializes into a KX model through a serializer built for the K320.
            Assert.All(presets, p => Assert.IsType<KXEffectorModel>(p.Deserialize(serializer)));
            Assert.Null(DataBackupMgtPanel.GetFactoryModeProviderList(DeviceModel.ELVIRA_ES5Ultra));
            Assert.True(controller.SwitchDeviceModel(DeviceModel.ELVIRA_ES5Pro));
            Assert.Equal("ELVIRA ES5 Pro", controller.mEffectorModel.currModelPresetFolder);
            panel.UpdateUIFromData();
            // After the switch to the ES5 Pro, the K320 presets (the Echo entries) are no longer
            // listed.
            Assert.All(grid.Rows.Cast<DataGridViewRow>(), r => Assert.DoesNotContain("Echo", (string)r.Cells[1].Value));
            // The switch to VHi returns false.
            Assert.False(controller.SwitchDeviceModel(DeviceModel.VHi));
        }

        [Fact]
        public void LoadingABackupOnlineUploadsItToTheDevice()
        {
            // Braces in the name test that such characters survive saving and selection.
            string braces = "Braces {" + Guid.NewGuid().ToString("N").Substring(0, 6) + "}";
            SaveAs(braces);
            using (Simulator simulator = new Simulator())
            {
                Assert.True(Simulator.Connect(controller, simulator.port).result);
                Select(braces);
                // Loading while online raises one prompt. Cancel is the answer for the user
                // backup, and its file is then removed.
                Assert.Equal(1, Answer(DialogResult.Cancel, () => Click("btnLoad")));
                File.Delete(panel.GetCurrModeFileFullPath(braces));
                Select("Echo 2");
                // WaitForEvent runs the action and returns the next completion event. Here that is
                // the result of loading Echo 2 with OK.
                CommProcessCompletedArgs completed = Simulator.WaitForEvent<CommProcessCompletedArgs>(controller,
                    () => Assert.Equal(1, Answer(DialogResult.OK, () => Click("btnLoad"))));
                Assert.Equal(CommProcess.ProModeUploadData, completed.process);
                Assert.True(completed.result, completed.message);
                // The simulator logs one write for each module index 0 to 4.
                for (int i = 0; i < 5; i++)
                {
                    Assert.True(simulator.WaitFor(l => l.StartsWith("WRITE MODULE " + i + " ")));
                }
                // Address 0x13 is the music volume (see CommTests), so the preset's volume of 0
                // reached the device.
                Assert.True(simulator.WaitFor(l => l == "WRITE SYSTEM addr=0x13 value=0"));
                Assert.Equal(0, controller.currEffectorModel.system.musicVolume.v);
                controller.Disconnect();
            }
        }
    }
}
