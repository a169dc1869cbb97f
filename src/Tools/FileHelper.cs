/*
 * Opens folders, or a file's folder, in the platform's file manager: explorer.exe on Windows NT,
 * xdg-open elsewhere. Launch failures are logged, never thrown.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;

namespace GARDENIA.Tools
{
    /// <summary>
    /// Shows folders and files in the system's file manager.
    /// </summary>
    public static class FileHelper
    {
        private static bool isWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        public static void OpenDirectory(string dir)
        {
            // Full and without the closing separator: a backslash before the closing quote escapes it.
            Open(isWindows ? "explorer.exe" : "xdg-open", "\"" + Path.GetFullPath(dir).TrimEnd('\\', '/') + "\"");
        }

        /// <summary>
        /// False when the file is gone.
        /// </summary>
        public static bool OpenFileLocation(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }
            if (isWindows)
            {
                // The /select switch opens the folder with this file highlighted.
                Open("explorer.exe", "/select,\"" + filePath + "\"");
            }
            else
            {
                // xdg-open cannot highlight a file, so only its containing folder is opened.
                Open("xdg-open", "\"" + Path.GetDirectoryName(Path.GetFullPath(filePath)) + "\"");
            }
            return true;
        }

        private static void Open(string program, string arguments)
        {
            try
            {
                // With UseShellExecute off, the program is started directly, without the shell.
                Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false });
            }
            catch (Exception ex)
            {
                // The error is swallowed after logging, so OpenFileLocation still returns true
                // when the launch fails.
                LogHelper.WriteInfo("FileHelper.Open()... {0} {1}: {2}", program, arguments, ex.Message);
            }
        }
    }

    public static class FontHelper
    {
        public static Font CreateFont10()
        {
            return new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point);
        }
    }
}
