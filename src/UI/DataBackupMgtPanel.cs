/*
 * Lists the current device model's backup presets and lets the user save, load, delete, drag out
 * and drop in preset files. Binding supplies the controller and the main event bus, and must come
 * before any member that reaches the controller or its file manager. mdpList and the grid rows are
 * kept in step: index i of the list describes row i, with custom files first and factory presets
 * after them. Saving and dropping add a custom entry at the top of both; deleting removes the same
 * index from both. Loading either sends the chosen data to the device through the main bus or
 * copies it into the local model.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using GARDENIA.Effectors;
using GARDENIA.Misc;
using GARDENIA.Common;
using GARDENIA.Core;
using GARDENIA.Tools;
using GARDENIA.Comm;
using GARDENIA.Properties;
namespace GARDENIA.UI {
    public partial class DataBackupMgtPanel : gtUserControl {
        #region fields
        /// <summary>
        /// Set only by Binding; the folder and directory properties below dereference it without a
        /// null check.
        /// </summary>
        MController mController;
        EventBus mainEventBus;
        /// <summary>
        /// The controller's own bus; kept so its handler can be removed from the same bus it was
        /// added to.
        /// </summary>
        EventBus controllerEvent;
        /// <summary>
        /// Captured on the constructing thread so controller events can be posted back to it before
        /// controls are touched.
        /// </summary>
        SynchronizationContext syncContext;

        /// <summary>
        /// Preset folder the list was last built for; a change in the controller's folder triggers
        /// a rebuild.
        /// </summary>
        string currEffectorPresetFolder = string.Empty;
        /// <summary>
        /// Armed by a left press on a custom row; cleared on mouse up, when a drag starts, and when
        /// a drag is dropped or cancelled.
        /// </summary>
        bool readyToDragDrop;
        /// <summary>
        /// Cell-relative point of that press, the centre of the drag threshold box.
        /// </summary>
        Point mouseDownPosition;
        List<MEffectorModeDataProvider> mdpList = new List<MEffectorModeDataProvider>();

        #endregion

        #region property
        /// <summary>
        /// Taken from the Config singleton when the panel is created; every visible text is looked
        /// up through it.
        /// </summary>
        Localization localization = Config.GetInstance().localization;
        /// <summary>
        /// Null until Binding has run, so callers that use it are reached only after binding.
        /// </summary>
        public EffectorModelBase effectorModel {
            get {
                if (mController != null) {
                    return mController.currEffector.effectorModel;
                }
                return null;
            }
        }

        public CustomModeDataFileManager customModeDataFileManager {
            get {
                if (mController != null) {
                    return mController.customModeDataFileManager;
                }
                return null;
            }
        }

        /// <summary>
        /// Used by every file-path helper below, so all custom file paths resolve inside the
        /// current model's folder.
        /// </summary>
        string currModelPresetFolder {
            get {
                return mController.mEffectorModel.currModelPresetFolder;
            }
        }
        public string currModeDataFileDir {
            get {
                return customModeDataFileManager.GetModeDataFileDir(currModelPresetFolder);
            }
        }
        #endregion

        #region constructor
        public DataBackupMgtPanel() {
            InitializeComponent();
            InitFont();
            // If this thread has no context, Current is null and nothing is stored.
            syncContext = SynchronizationContext.Current;
            // Odd rows keep the default cell colour from the designer; even rows get this darker
            // colour.
            dgvFile.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(64, 64, 64);
            dgvFile.Columns[0].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dgvFile.Scroll += new ScrollEventHandler(dgvFile_Scroll);
            vScrollbar.Scroll += new EventHandler(vScrollbar_Scroll);
            // Each time the panel is shown, the custom scrollbar is re-read from the grid, whose
            // scrollbar state may have changed while hidden.
            VisibleChanged += DataBackupMgtPanel_VisibleChanged;
        }

        private void DataBackupMgtPanel_VisibleChanged(object sender, EventArgs e) {
            if (Visible) {
                UpdateNewVScrollbar();
            }
        }
        private void InitFont() {
            Font = FontHelper.CreateFont10();
            dgvFile.RowsDefaultCellStyle.Font = FontHelper.CreateFont10();
            lblBackupFileName.Font = FontHelper.CreateFont10();
            btnSave.Font = FontHelper.CreateFont10();
            btnLoad.Font = FontHelper.CreateFont10();
        }
        #endregion

        #region binding
        /// <summary>
        /// Removing before reassigning controllerEvent detaches the handler from the previous
        /// controller's bus, so repeated binding never leaves two handlers registered. The list is
        /// rebuilt only when the preset folder differs from the last one, but the grid is always
        /// refilled.
        /// </summary>
        public void Binding(MController mController_, EventBus eventBus_) {
            mController = mController_;
            mainEventBus = eventBus_;

            RemoveEventBus();
            controllerEvent = mController.controllerEvent;
            RegisterEventBus();

            if (currEffectorPresetFolder != mController.mEffectorModel.currModelPresetFolder) {
                currEffectorPresetFolder = mController.mEffectorModel.currModelPresetFolder;
                InitModeDataProviderList();
            }
            InitUI();
        }

        /// <summary>
        /// Unlike Binding, this touches the grid only when the preset folder changed, so the
        /// current selection survives an ordinary data refresh.
        /// </summary>
        public void UpdateUIFromData() {
            if (currEffectorPresetFolder != mController.mEffectorModel.currModelPresetFolder) {
                currEffectorPresetFolder = mController.mEffectorModel.currModelPresetFolder;
                InitModeDataProviderList();
                InitUI();
            }
        }

        public void Close() {
            RemoveEventBus();
        }

        public string GetCurrModeFileFullPath(string name) {
            return customModeDataFileManager.GetModeFileFullPath(currModelPresetFolder, name);
        }
        public void UpdateModeFile(string name) {
            customModeDataFileManager.UpdateModeFile(currModelPresetFolder, name);
        }
        public void DeleteModeFile(string name) {
            customModeDataFileManager.DeleteModeFile(currModelPresetFolder, name);
        }
        #endregion
        #region dataprovider
        /// <summary>
        /// Custom files are added before factory presets, which places every custom row above the
        /// factory rows; a null array from either source adds nothing.
        /// </summary>
        private void InitModeDataProviderList() {
            mdpList.Clear();

            MCustomModeProvider[] customModeDataProviderList = GetCustomModeProviderList(mController.mEffectorModel.currModelPresetFolder);
            if (customModeDataProviderList != null) {
                mdpList.AddRange(customModeDataProviderList);
            }
            MFactoryModeProvider[] factoryModeDataProviderList = GetFactoryModeProviderList(mController.mEffectorModel.currModel);
            if (factoryModeDataProviderList != null) {
                mdpList.AddRange(factoryModeDataProviderList);
            }
        }
        #endregion
        #region ui operation
        /// <summary>
        /// Rebuilds the grid from mdpList in list order, so row indices match list indices. The
        /// number column is one-based: the list's first entry shows "1". Factory rows get a green
        /// text colour and a factory tooltip; custom rows keep the default colour.
        /// </summary>
        private void InitUI() {
            dgvFile.Rows.Clear();
            foreach (MEffectorModeDataProvider mdp in mdpList) {
                int iRow = dgvFile.Rows.Add();
                dgvFile.Rows[iRow].Cells[0].Value = (iRow + 1).ToString();
                dgvFile.Rows[iRow].Cells[1].Value = mdp.name;
                dgvFile.Rows[iRow].Cells[1].ToolTipText = mdp.isCustomData ? localization["panelSystem.dataBackupMgt.customerData"] : localization["panelSystem.dataBackupMgt.factoryMode"];
                if (!mdp.isCustomData) {
                    dgvFile.Rows[iRow].Cells[1].Style.ForeColor = Color.FromArgb(156, 204, 74);
                }
            }

            // With at least one row, the first row is selected and its name copied into the
            // file-name box; with none, the box is emptied.
            if (mdpList.Count > 0) {
                int iFirstRow = 0;
                dgvFile.Rows[iFirstRow].Selected = true;
                textBoxFileName.Text = dgvFile.Rows[iFirstRow].Cells[1].Value.ToString();
                dgvFile.FirstDisplayedScrollingRowIndex = iFirstRow;
            } else {
                textBoxFileName.Clear();
            }
            UpdateNewVScrollbar();
        }
        #endregion

        #region ui event handler
        /// <summary>
        /// Both buttons share this handler; the sender picks save or load.
        /// </summary>
        private void button_Click(object sender, EventArgs e) {
            if (sender.Equals(btnSave)) {
                SaveDataToLocalFile();
            } else if (sender.Equals(btnLoad)) {
                LoadDataToDevice();
            }
        }
        #endregion

        #region controller event handler
        void RegisterEventBus() {
            if (controllerEvent != null) {
                controllerEvent.RegisterHandler(CommStateChanged);
            }
        }

        void RemoveEventBus() {
            if (controllerEvent != null) {
                controllerEvent.RemoveHandler(CommStateChanged);
            }
        }

        /// <summary>
        /// Private data can be exported only in super-user mode. The trimmed name is written back
        /// to the box, and an empty name does nothing. An existing file needs confirmation before
        /// it is overwritten.
        /// </summary>
        void SaveDataToLocalFile() {
            if (!mController.isSuperUserMode && effectorModel.dataIsPrivate) {
                gtMessageBox.ShowMessage(FindForm(), localization["panelSystem.dataBackupMgt.dataIsEncryptedAndCannotBeExported"], "GARDENIA", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            textBoxFileName.Text = textBoxFileName.Text.Trim();
            if (textBoxFileName.TextLength > 0) {
                string fileName = textBoxFileName.Text;
                string fileFullPath = GetCurrModeFileFullPath(fileName);
                if (File.Exists(fileFullPath)) {
                    if (DialogResult.OK != gtMessageBox.ShowMessage(FindForm(), string.Format(localization["panelSystem.dataBackupMgt.askForSaveAndOverwriteFile"], fileName), "GARDENIA", MessageBoxButtons.OKCancel, MessageBoxIcon.Question)) {
                        return;
                    }
                }

                // The old entry is looked up before serialising so that, once the write succeeds,
                // its row can be replaced; if serialising throws, the list and grid stay
                // unchanged.
                int oldMdpIndex = FindModeDataFormCustomMode(fileName);
                bool containOldFile = oldMdpIndex >= 0;

                try {
                    mController.SerializeCurrEffectorModelToFile(fileFullPath);
                } catch (Exception ex) {
                    gtMessageBox.ShowMessage(FindForm(), string.Format(localization["panelSystem.dataBackupMgt.failedToSaveFile"], ex.Message), "GARDENIA", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                // The stale entry is dropped from both the list and the grid so that the insert
                // below does not leave a duplicate name.
                if (containOldFile) {
                    mdpList.RemoveAt(oldMdpIndex);
                    for (int i = 0; i < dgvFile.Rows.Count; i++) {
                        if (dgvFile.Rows[i].Cells[1].Value.ToString() == fileName) {
                            dgvFile.Rows.RemoveAt(i);
                            break;
                        }
                    }
                }
                //添加新文件到datagridview
                InsertCustomData2DGVFirstRow(fileName);
                //更新文件
                UpdateModeFile(fileName);
            }
        }

        /// <summary>
        /// The current grid row index selects the provider in mdpList. A custom entry is used only
        /// if its file still exists. loadDesc joins the name and the localized data kind with
        /// full-width parentheses for the confirm prompt.
        /// </summary>
        void LoadDataToDevice() {
            LogHelper.WriteDebug("LoadDataToDevice()...");
            if (dgvFile.CurrentRow == null) {
                return;
            }
            int currIndex = dgvFile.CurrentRow.Index;
            if (currIndex >= 0 && currIndex < mdpList.Count) {
                MEffectorModeDataProvider mdp = mdpList[currIndex];
                string loadDesc = string.Empty;
                EffectorModelBase tempModel = null;

                if (mdp.isCustomData) {
                    MCustomModeProvider customModeDataProvider = mdp as MCustomModeProvider;
                    if (customModeDataProvider == null) {
                        return;
                    }
                    if (!File.Exists(customModeDataProvider.path)) {
                        gtMessageBox.ShowMessage(FindForm(), localization["panelSystem.dataBackupMgt.failedToLoadDataAndFileNotExist"], "GARDENIA", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    loadDesc = string.Format("{0}（{1}）", customModeDataProvider.name, localization["panelSystem.dataBackupMgt.customerData"]);
                } else {
                    MFactoryModeProvider factoryModeModeDataProvider = mdp as MFactoryModeProvider;
                    if (factoryModeModeDataProvider == null) {
                        return;
                    }
                    loadDesc = string.Format("{0}（{1}）", factoryModeModeDataProvider.name, localization["panelSystem.dataBackupMgt.factoryMode"]);
                }

                //新的实现方式  直接通过序列化得到Model
                try {
                    // The temporary model is initialised before the provider deserialises through
                    // the controller's serializer; any exception here is shown as a data error and
                    // ends the load.
                    effectorModel.InitTempModel();
                    tempModel = mdp.Deserialize(mController.mEffectorSerializer);
                } catch (Exception) {
                    gtMessageBox.ShowMessage(FindForm(), localization["panelSystem.dataBackupMgt.failedToLoadDataAndFileDataError"], "GARDENIA", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                LogHelper.WriteDebug("Load The Data To Be Updated Successfully.");
                // When connected, a confirmed load is sent to the device through an
                // UploadDataToDeviceArgs on the main bus. Offline, the data is copied into the
                // local model, the response and EQ graphics are rebuilt, and the main bus is asked
                // to refresh the UI.
                if (tempModel != null) {
                    if (mController.isConnected) {
                        if (DialogResult.OK == gtMessageBox.ShowMessage(FindForm(), string.Format(localization["panelSystem.dataBackupMgt.askForLoadAndOverwriteData"], loadDesc), "GARDENIA", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning)) {
                            LogHelper.WriteDebug("Fire Update Data Event()...");
                            mainEventBus.NotifyObserver(new UploadDataToDeviceArgs(tempModel));
                        }
                    } else {
                        if (DialogResult.OK == gtMessageBox.ShowMessage(FindForm(), string.Format(localization["panelSystem.dataBackupMgt.askForContinueLoadingData"], loadDesc), "GARDENIA", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning)) {
                            effectorModel.CopyFrom(tempModel, false);
                            effectorModel.InitFreqRespAndEQGraphic();
                            mainEventBus.NotifyObserver(new UpdateUIFromDataArgs());
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Any button press on a cell copies that row's name into the file-name box; a failure to
        /// read the cell is only logged. A right press moves the current cell to the pressed row,
        /// so the menu items act on it. Delete is enabled only for custom rows. A left press on a
        /// custom row arms a drag.
        /// </summary>
        void dgvFile_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e) {
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && e.RowIndex < dgvFile.Rows.Count) {
                try {
                    string dataName = dgvFile.Rows[e.RowIndex].Cells[1].Value.ToString();
                    textBoxFileName.Text = dataName;

                } catch (Exception ex) {
                    LogHelper.WriteInfo("DataBackupMgtPanel.dgvFile_CellMouseDown().... Exception: ", ex);
                }

                if (e.Button == MouseButtons.Right) {
                    dgvFile.CurrentCell = dgvFile[1, e.RowIndex];
                    if (e.RowIndex < mdpList.Count) {
                        tsmiDelete.Enabled = mdpList[e.RowIndex].isCustomData;
                        contextMenuStrip.Show(MousePosition);
                    }
                } else if (e.Button == MouseButtons.Left && e.RowIndex >= 0 && e.RowIndex < mdpList.Count) {
                    if (mdpList[e.RowIndex].isCustomData) {
                        readyToDragDrop = true;
                        mouseDownPosition = e.Location;
                    }
                }
            }
        }

        /// <summary>
        /// The threshold box is centred on the press point. With a 4x4 drag size and a press at
        /// (10,10), the box starts at (8,8). The move (11,10) stays inside it, while (12,10) falls
        /// outside and starts the drag.
        /// </summary>
        void dgvFile_CellMouseMove(object sender, DataGridViewCellMouseEventArgs e) {
            if (readyToDragDrop) {
                Point dragPoint = new Point(mouseDownPosition.X - (SystemInformation.DragSize.Width / 2), mouseDownPosition.Y - (SystemInformation.DragSize.Height / 2));
                Rectangle dragRect = new Rectangle(dragPoint, SystemInformation.DragSize);
                if (!dragRect.Contains(e.Location)) {
                    BeginDoDropFile();
                }
            }
        }

        void dgvFile_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e) {
            readyToDragDrop = false;
        }

        private void BeginDoDropFile() {
            // One press arms one drag, whether or not it starts.
            readyToDragDrop = false;
            // The name is read from the current row and resolved in the current model's folder;
            // the drag offers that one path as a FileDrop for copying.
            string fileName = dgvFile.CurrentRow.Cells[1].Value.ToString();
            string fullFileName = GetCurrModeFileFullPath(fileName);
            if (File.Exists(fullFileName)) {
                string[] files = { fullFileName };
                dgvFile.DoDragDrop(new DataObject(DataFormats.FileDrop, files), DragDropEffects.Copy);
            } else {
                // A listed file missing from disk can be removed from the list once the user
                // confirms.
                if (DialogResult.OK == gtMessageBox.ShowMessage(FindForm(), string.Format(localization["panelSystem.dataBackupMgt.fileNotExist"], fileName), "GARDENIA", MessageBoxButtons.OKCancel, MessageBoxIcon.Error)) {
                    DeleteHandler(fileName);
                }
            }
        }

        /// <summary>
        /// With no rows there is no context menu to open, so a right click on the empty grid opens
        /// the backup folder.
        /// </summary>
        private void dgvFile_MouseClick(object sender, MouseEventArgs e) {
            if (dgvFile.Rows.Count == 0 && e.Button == MouseButtons.Right) {
                FileHelper.OpenDirectory(currModeDataFileDir);
            }
        }

        /// <summary>
        /// Handlers run on the context captured in the constructor, so control state is only
        /// changed there.
        /// </summary>
        void CommStateChanged(object sender, EventBusArgs e) {
            syncContext.Post(new SendOrPostCallback(ProcessCommEvent), e);
        }

        /// <summary>
        /// While the controller is Connecting, save, load and the menu's load item are disabled.
        /// Idle re-enables the two buttons. A save-mode start disables them, and its completion
        /// re-enables them. The menu item changes only on comm state events.
        /// </summary>
        void ProcessCommEvent(object state) {
            EventBusArgs ebargs = state as EventBusArgs;
            if (ebargs.type == EventType.CommStateChanged) {
                btnSave.Enabled = !(mController.commState == CommState.Connecting);
                btnLoad.Enabled = !(mController.commState == CommState.Connecting);
                tsmiLoadData.Enabled = !(mController.commState == CommState.Connecting);
                if (mController.commState == CommState.Idle) {
                    CommIdleHandler();
                }
            } else if (ebargs.type == EventType.StartSaveMode) {
                StartSaveModeHandler();
            } else if (ebargs.type == EventType.SaveModeCompleted) {
                SaveModeCompleteHandler();
            }
        }

        void StartSaveModeHandler() {
            btnSave.Enabled = false;
            btnLoad.Enabled = false;
        }

        void SaveModeCompleteHandler() {
            CommIdleHandler();
        }

        void CommIdleHandler() {
            btnSave.Enabled = true;
            btnLoad.Enabled = true;
        }

        /// <summary>
        /// The three context-menu items share this handler and are told apart by sender.
        /// </summary>
        private void tsmi_Click(object sender, EventArgs e) {
            if (sender.Equals(tsmiLoadData)) {
                LoadDataToDevice();
            } else if (sender.Equals(tsmiOpenFileLocation)) {
                OpenFileLocation();
            } else if (sender.Equals(tsmiDelete)) {
                DeleteFile();
            }
        }

        /// <summary>
        /// For a custom row the file's location is opened. If FileHelper reports failure, the user
        /// may drop the entry. A factory row has no file of its own, so the backup folder is opened
        /// instead.
        /// </summary>
        private void OpenFileLocation() {
            if (dgvFile.CurrentRow == null) {
                return;
            }
            if (dgvFile.CurrentRow.Index >= 0 && dgvFile.CurrentRow.Index < mdpList.Count) {
                var mdp = mdpList[dgvFile.CurrentRow.Index];
                if (mdp.isCustomData) {
                    var fileName = dgvFile.CurrentRow.Cells[1].Value.ToString();
                    var filePath = GetCurrModeFileFullPath(fileName);
                    if (!FileHelper.OpenFileLocation(filePath)) {
                        if (DialogResult.OK == gtMessageBox.ShowMessage(FindForm(), string.Format(localization["panelSystem.dataBackupMgt.fileNotExist"], fileName), "GARDENIA", MessageBoxButtons.OKCancel, MessageBoxIcon.Error)) {
                            DeleteHandler(fileName);
                        }
                    }
                } else {
                    FileHelper.OpenDirectory(currModeDataFileDir);
                }
            }

        }

        /// <summary>
        /// This method does not check the row type; factory rows are kept out because the Delete
        /// item is disabled for them on right press.
        /// </summary>
        private void DeleteFile() {
            if (dgvFile.CurrentRow == null) {
                return;
            }
            var fileName = dgvFile.CurrentRow.Cells[1].Value.ToString();
            var filePath = GetCurrModeFileFullPath(fileName);
            if (DialogResult.OK == gtMessageBox.ShowMessage(FindForm(), string.Format(localization["panelSystem.dataBackupMgt.askForDeleteBackupFile"], fileName), "GARDENIA", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning)) {
                DeleteHandler(fileName);
            }

        }

        /// <summary>
        /// Only a custom entry with this name is removed, at the same index in both list and grid.
        /// Rows after it are renumbered. Deleting index 2 of five rows shifts the last two rows to
        /// indices 2 and 3, showing "3" and "4". The name box then follows the new current row, or
        /// is cleared.
        /// </summary>
        private void DeleteHandler(string deleteName) {
            DeleteModeFile(deleteName);
            int oldMdpIndex = FindModeDataFormCustomMode(deleteName);
            if (oldMdpIndex >= 0) {
                mdpList.RemoveAt(oldMdpIndex);
                if (oldMdpIndex < dgvFile.Rows.Count) {
                    dgvFile.Rows.RemoveAt(oldMdpIndex);
                    for (int i = oldMdpIndex; i < dgvFile.Rows.Count; i++) {
                        dgvFile.Rows[i].Cells[0].Value = (i + 1).ToString();
                    }
                    if (dgvFile.CurrentRow != null) {
                        textBoxFileName.Text = dgvFile.CurrentRow.Cells[1].Value.ToString();
                    } else {
                        textBoxFileName.Clear();
                    }
                }
                UpdateNewVScrollbar();
            }
        }

        /// <summary>
        /// Only vertical grid scrolling is mirrored; the grid shows no horizontal scrollbar.
        /// </summary>
        private void dgvFile_Scroll(object sender, ScrollEventArgs e) {
            if (e.ScrollOrientation == ScrollOrientation.VerticalScroll) {
                UpdateNewVScrollbar();
            }
        }
        private void vScrollbar_Scroll(object sender, EventArgs e) {
            UpdateOwnVScrollbar();
        }

        /// <summary>
        /// Copies visibility, maximum, page size and position from the grid's built-in scrollbar to
        /// the drawn one, so the drawn bar always reflects the grid.
        /// </summary>
        private void UpdateNewVScrollbar() {
            vScrollbar.Visible = dgvFile.VScrollbar.Visible;
            if (dgvFile.VScrollbar.Visible) {
                System.Windows.Forms.ScrollBar dgvScrollBar = dgvFile.VScrollbar;
                vScrollbar.Maximum = dgvScrollBar.Maximum;
                vScrollbar.LargeChange = dgvScrollBar.LargeChange;
                vScrollbar.Value = dgvScrollBar.Value;
            }
        }

        /// <summary>
        /// Pushes the drawn bar's position back into the grid and scrolls by whole rows, dividing
        /// by 23, the row template height. A value of 69 shows row 3 first, and 80 also gives row
        /// 3.
        /// </summary>
        private void UpdateOwnVScrollbar() {
            if (dgvFile.VScrollbar.Visible) {
                System.Windows.Forms.ScrollBar dgvScrollBar = dgvFile.VScrollbar;
                dgvScrollBar.Value = vScrollbar.Value;
                int row = vScrollbar.Value / 23;
                dgvFile.FirstDisplayedScrollingRowIndex = row;
            }
        }

        /// <summary>
        /// While the file-name box has focus, dialog-key handling by this control and its parents
        /// is skipped, so keys such as Enter reach the box's KeyDown handler.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData) {
            if (textBoxFileName.Focused) {
                return false;
            }
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Only file drops are accepted, and only as a copy.
        /// </summary>
        private void dgvFile_DragEnter(object sender, DragEventArgs e) {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                e.Effect = DragDropEffects.Copy;
            } else {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// A drop is ignored while a press in this grid has armed a drag that has not started. Of
        /// several dropped files only the first is used.
        /// </summary>
        private void dgvFile_DragDrop(object sender, DragEventArgs e) {
            if (readyToDragDrop) {
                return;
            }
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            string fileName = files.GetValue(0).ToString();
            DropFile(fileName);
        }

        /// <summary>
        /// The file must exist and have exactly the extension ".xml". It is deserialised into the
        /// current effector before any copy, and a parse failure stops here.
        /// </summary>
        private void DropFile(string path) {
            if (!File.Exists(path)) {
                return;
            }

            string extension = Path.GetExtension(path);
            if (extension != ".xml") {
                gtMessageBox.ShowMessage(FindForm(), localization["panelSystem.dataBackupMgt.fileTypeError"], "GARDENIA", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try {
                mController.mEffectorSerializer.DeserializeToCurrEffectorFromFile(path, false);
            } catch (Exception) {
                gtMessageBox.ShowMessage(FindForm(), localization["panelSystem.dataBackupMgt.fileDataError"], "GARDENIA", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }


            // A trailing backslash is added so the plain string comparison matches the form of the
            // mode folder path.
            string pathDir = Path.GetDirectoryName(path) + "\\";
            string fileName = Path.GetFileNameWithoutExtension(path).Trim();
            string fileFullPath = GetCurrModeFileFullPath(fileName);

            // A file dropped from another folder is copied into the mode folder, replacing any
            // file of that name. Confirmation is asked only when a custom entry with that name
            // exists and its file exists; cancelling stops before the copy.
            if (pathDir != currModeDataFileDir) {
                int oldMdpIndex = FindModeDataFormCustomMode(fileName);
                bool containOldFile = oldMdpIndex >= 0;
                if (containOldFile && File.Exists(fileFullPath)) {
                    if (DialogResult.OK != gtMessageBox.ShowMessage(FindForm(), string.Format(localization["panelSystem.dataBackupMgt.askForSaveAndOverwriteFile"], fileName), "GARDENIA", MessageBoxButtons.OKCancel, MessageBoxIcon.Question)) {
                        return;
                    }
                }
                try {
                    File.Copy(path, fileFullPath, true);
                } catch (Exception ex) {
                    gtMessageBox.ShowMessage(FindForm(), string.Format(localization["panelSystem.dataBackupMgt.failedToCopyFile"], ex.Message), "GARDENIA", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            // An existing custom row with this name is selected; otherwise a new entry is added at
            // the top. The file manager is then told about the file.
            textBoxFileName.Text = fileName;
            if (!SelectCustomModeRow(fileName)) {
                InsertCustomData2DGVFirstRow(fileName);
            }
            UpdateModeFile(fileName);
        }

        /// <summary>
        /// Returns false when no custom entry has this name, or its index has no matching grid row.
        /// </summary>
        bool SelectCustomModeRow(string name) {
            int i = FindModeDataFormCustomMode(name);
            if (i >= 0 && i < dgvFile.Rows.Count) {
                dgvFile.Rows[i].Selected = true;
                dgvFile.FirstDisplayedScrollingRowIndex = i;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Adds the entry at index 0 of both mdpList and the grid, keeping them parallel. The new
        /// row is made current and given the custom tooltip. Every later row is renumbered from
        /// "2": three old rows become "2", "3" and "4".
        /// </summary>
        void InsertCustomData2DGVFirstRow(string name) {
            mdpList.Insert(0, new MCustomModeProvider(name, GetCurrModeFileFullPath(name)));

            DataGridViewRow row = new DataGridViewRow();
            DataGridViewTextBoxCell num = new DataGridViewTextBoxCell();
            num.Value = 1.ToString();
            DataGridViewTextBoxCell nm = new DataGridViewTextBoxCell();
            nm.Value = name;
            row.Cells.Add(num);
            row.Cells.Add(nm);

            dgvFile.Rows.Insert(0, row);
            dgvFile.Rows[0].Selected = true;
            dgvFile.CurrentCell = dgvFile.Rows[0].Cells[1];
            dgvFile.Rows[0].Cells[1].ToolTipText = localization["panelSystem.dataBackupMgt.customerData"];
            for (int i = 1; i < dgvFile.Rows.Count; i++) {
                dgvFile.Rows[i].Cells[0].Value = (i + 1).ToString();
            }

            dgvFile.FirstDisplayedScrollingRowIndex = 0;
            UpdateNewVScrollbar();
        }
        /// <summary>
        /// Ending a drag, by drop or cancel, disarms it so a later drop onto the grid is not
        /// ignored.
        /// </summary>
        private void dgvFile_QueryContinueDrag(object sender, QueryContinueDragEventArgs e) {
            if (e.Action == DragAction.Cancel || e.Action == DragAction.Drop) {
                readyToDragDrop = false;
            }
        }

        /// <summary>
        /// Returns the first custom entry whose name matches exactly, or -1; factory entries with
        /// the same name are never matched.
        /// </summary>
        int FindModeDataFormCustomMode(string name) {
            return mdpList.FindIndex((MEffectorModeDataProvider md) => {
                if (md.isCustomData && md.name == name) {
                    return true;
                } else {
                    return false;
                }
            });
        }
        /// <summary>
        /// Enter saves directly. Suppressing the key press keeps the key from being passed on to
        /// the text box.
        /// </summary>
        private void textBoxFileName_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return) {
                e.SuppressKeyPress = true;
                SaveDataToLocalFile();
            }
        }
        #endregion
        #region update display language
        /// <summary>
        /// Tooltips are re-read per row from mdpList by the same index, relying on rows and list
        /// staying parallel.
        /// </summary>
        public void UpdateDisplayLanguage() {
            title = localization["panelSystem.dataBackupMgt"];
            dgvFile.Columns[0].HeaderCell.Value = localization["panelSystem.dataBackupMgt.number"];
            dgvFile.Columns[1].HeaderCell.Value = localization["panelSystem.dataBackupMgt.dataName"];
            lblBackupFileName.Text = localization["panelSystem.dataBackupMgt.backupFileName"];
            btnSave.Text = localization["panelSystem.dataBackupMgt.save"];
            btnLoad.Text = localization["panelSystem.dataBackupMgt.load"];
            tsmiLoadData.Text = localization["panelSystem.dataBackupMgt.loadData"];
            tsmiOpenFileLocation.Text = localization["panelSystem.dataBackupMgt.openFileLocation"];
            tsmiDelete.Text = localization["panelSystem.dataBackupMgt.delete"];
            for (int i = 0; i < dgvFile.Rows.Count; i++) {
                MEffectorModeDataProvider mdp = mdpList[i];
                dgvFile.Rows[i].Cells[1].ToolTipText = mdp.isCustomData ? localization["panelSystem.dataBackupMgt.customerData"] : localization["panelSystem.dataBackupMgt.factoryMode"];
            }
            Invalidate();
        }
        #endregion

        /// <summary>
        /// The names come from the manager for the given folder, while each path is built from the
        /// current model folder. InitModeDataProviderList calls this with the current folder, so
        /// both refer to the same place.
        /// </summary>
        public MCustomModeProvider[] GetCustomModeProviderList(string model) {
            List<string> backupListByModel = customModeDataFileManager.GetModeFileList(model);
            List<MCustomModeProvider> mdpList = new List<MCustomModeProvider>();
            foreach (string name in backupListByModel) {
                string filePath = GetCurrModeFileFullPath(name);
                mdpList.Add(new MCustomModeProvider(name, filePath));
            }
            return mdpList.ToArray();
        }

        /// <summary>
        /// DeviceModel.None is replaced by a configured model before the checks. Models outside the
        /// brand check get null. Brand models not handled by the switch throw. K320, A300 and K220
        /// share one preset table. Each table key becomes one provider carrying that key's byte
        /// data.
        /// </summary>
        public static MFactoryModeProvider[] GetFactoryModeProviderList(DeviceModel model) {
            Dictionary<string, byte[]> modeList = null;
            if (model == DeviceModel.None) {
                model = ProductsConfig.BelreLioCorrespondingModel;
            }
            if (!ProductsConfig.ProductIsMellariaBrand(model)) {
                return null;
            }
            switch (model) {
                case DeviceModel.VHi:
                    modeList = FactoryPresetsModeData.vhiFactoryModeList;
                    break;
                case DeviceModel.V0:
                    modeList = FactoryPresetsModeData.v0FactoryModeList;
                    break;
                case DeviceModel.V5:
                    modeList = FactoryPresetsModeData.v5FactoryModeList;
                    break;
                case DeviceModel.E300:
                    modeList = FactoryPresetsModeData.e300FactoryModeList;
                    break;
                case DeviceModel.M5Pro:
                    modeList = FactoryPresetsModeData.m5ProFactoryModeList;
                    break;
                case DeviceModel.A100:
                    modeList = FactoryPresetsModeData.a100FactoryModeList;
                    break;
                case DeviceModel.K320:
                case DeviceModel.A300:
                case DeviceModel.K220:
                    modeList = FactoryPresetsModeData.vkxFactoryModeList;
                    break;
                default:
                    throw new Exception("未知效果器型号!");
            }
            if (modeList == null) {
                return null;
            }
            List<MFactoryModeProvider> mdpList = new List<MFactoryModeProvider>();
            foreach (string name in modeList.Keys) {
                mdpList.Add(new MFactoryModeProvider(name, modeList[name]));
            }
            return mdpList.ToArray();
        }
    }
}
