namespace GARDENIA.RTA.Core
{
    /// <summary>
    /// Inside GARDENIA.RTA.* the name Utils means the namespace GARDENIA.RTA.Utils, so the RTA
    /// classes reach GARDENIA.Core.Utils through this class.
    /// </summary>
    public static class Utils
    {
        public static string RemoveStringSuffix(string text, string suffix)
        {
            return GARDENIA.Core.Utils.RemoveStringSuffix(text, suffix);
        }

        public static string RemoveStringPrefix(string text, string prefix)
        {
            return GARDENIA.Core.Utils.RemoveStringPrefix(text, prefix);
        }
    }
}
