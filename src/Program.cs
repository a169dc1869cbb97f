/*
 * Loads the settings before any UI, creating the file if it is missing, then runs MainForm on the
 * STA thread until it closes.
 */
using System;
using System.Windows.Forms;
using GARDENIA.Misc;
using GARDENIA.UI;

namespace GARDENIA
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Config.GetInstance();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
