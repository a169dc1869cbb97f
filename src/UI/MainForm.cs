using System;
using System.Drawing;
using System.Windows.Forms;
using GARDENIA.Misc;

namespace GARDENIA.UI
{
    /// <summary>
    /// The main window: the menu bar, the panels and the status line.
    /// </summary>
    public class MainForm : Form
    {
        private readonly Localization localization = Config.GetInstance().localization;
        private MenuStrip menuStrip;
        private ToolStripMenuItem deviceMenu;
        private ToolStripMenuItem toolsMenu;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel stateLabel;
        private ToolStripStatusLabel progressLabel;
        private ToolStripStatusLabel connectionLabel;
        private ToolStripStatusLabel levelLabel;

        public MainForm()
        {
            this.Text = "GARDENIA";
            this.ClientSize = new Size(1000, 640);

            this.menuStrip = new MenuStrip();
            this.deviceMenu = new ToolStripMenuItem(localization["menu.device"]);
            this.toolsMenu = new ToolStripMenuItem(localization["menu.tools"]);
            this.menuStrip.Items.Add(this.deviceMenu);
            this.menuStrip.Items.Add(this.toolsMenu);

            this.statusStrip = new StatusStrip();
            this.stateLabel = new ToolStripStatusLabel(localization["status.offline"]);
            this.progressLabel = new ToolStripStatusLabel();
            this.connectionLabel = new ToolStripStatusLabel();
            this.levelLabel = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleRight };
            this.statusStrip.Items.AddRange(new ToolStripItem[] { stateLabel, progressLabel, connectionLabel, levelLabel });

            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
        }
    }
}
