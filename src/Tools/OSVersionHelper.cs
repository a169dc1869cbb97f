using System;

namespace GARDENIA.Tools
{
    public static class OSVersionHelper
    {
        public static bool isWinXP()
        {
            OperatingSystem os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT && os.Version.Major == 5;
        }
    }
}
