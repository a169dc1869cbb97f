using System;
using System.IO;

namespace GARDENIA.Tools
{
    /// <summary>
    /// Writes log lines to the console (AppConfig.isLogOutputToConsole) and to GARDENIA.log beside
    /// the exe; debug lines only when AppConfig.isOutputDebugLog is set.
    /// </summary>
    public static class LogHelper
    {
        private static readonly object fileLock = new object();
        private static readonly string logFilePath
            = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GARDENIA.log");

        public static void WriteInfo(string format, params object[] args)
        {
            Write("INFO", format, args);
        }

        public static void WriteDebug(string format, params object[] args)
        {
            if (AppConfig.isOutputDebugLog)
            {
                Write("DEBUG", format, args);
            }
        }

        private static void Write(string level, string format, object[] args)
        {
            string text = format;
            if (args != null && args.Length > 0)
            {
                try
                {
                    text = string.Format(format, args);
                }
                catch (FormatException)
                {
                    text = format + " " + string.Join(" ", args);
                }
                if (args[args.Length - 1] is Exception && !format.Contains("{"))
                {
                    text = format + " " + args[args.Length - 1];
                }
            }
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, text);
            if (AppConfig.isLogOutputToConsole)
            {
                Console.WriteLine(line);
            }
            lock (fileLock)
            {
                try
                {
                    File.AppendAllText(logFilePath, line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
            }
        }
    }

    public static class Log
    {
        public static void OutputLine(string format, params object[] args)
        {
            LogHelper.WriteInfo(format, args);
        }
    }
}
