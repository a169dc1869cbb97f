using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GARDENIA.Misc
{
    /// <summary>
    /// The display strings of one language, read from Language/&lt;language&gt;.lang beside the exe
    /// (key=value lines, UTF-8). A missing key gives the key itself.
    /// </summary>
    public class Localization
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public Localization(string language)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language", language + ".lang");
            if (!File.Exists(path))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                int index = line.IndexOf('=');
                if (index > 0 && !line.StartsWith("#"))
                {
                    strings[line.Substring(0, index).Trim()] = line.Substring(index + 1).Replace("\\n", "\n");
                }
            }
        }

        public string this[string key]
        {
            get
            {
                string text;
                return strings.TryGetValue(key, out text) ? text : key;
            }
        }
    }
}
