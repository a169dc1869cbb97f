/*
 * Keeps the program's settings in one lazily created instance. GetInstance creates it under a lock
 * and loads the file, which writes over the built-in defaults. The string indexer is the only path
 * for reads and writes; the typed properties parse or format through it. Each changed value
 * rewrites the whole file at once. Keys are kept sorted, so the file is written in key order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GARDENIA.Misc
{
    /// <summary>
    /// The program's settings, kept as key=value lines in GARDENIA.ini beside the exe. The file is
    /// written with the defaults when it is missing, and again whenever a setting changes.
    /// </summary>
    public class Config
    {
        public enum ThresholdUnit
        {
            IndBu,
            InV
        }

        /// <summary>
        /// Guarded by instanceLock only while it is created; later reads and writes of settings
        /// take no lock.
        /// </summary>
        private static Config instance;
        private static readonly object instanceLock = new object();

        public static readonly string settingsFilePath
            = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GARDENIA.ini");

        /// <summary>
        /// Defaults for every known key. Load only writes over entries, so keys missing from the
        /// file keep these values, and unknown keys in the file are kept and written back.
        /// </summary>
        private readonly SortedDictionary<string, string> settings = new SortedDictionary<string, string>
        {
            {"language", "en"},
            {"thresholdUnit", ThresholdUnit.IndBu.ToString()},
            {"mergeVK3AndVK5Presets", "False"},
            {"deviceHost", "127.0.0.1"},
            {"devicePort", "60001"},
            {"serialPortName", "/dev/ttyS0"},
            {"programmerPortName", "/dev/ttyS1"},
            {"easyMode", "False"},
            {"rtaMode", "0"},
            {"spFftSize", "2"},
            {"spWindow", "0"},
            {"spAverageMode", "0"},
            {"spScale", "0"},
            {"spMap", "0"},
            {"tfFftSize", "2"},
            {"tfWindow", "0"},
            {"tfAverageMode", "0"},
            {"tfSmooth", "0"},
            {"freqRespMap", "0"},
            {"outputSignalType", "0"},
            {"rtaInputDevice", "AudioLoopback"},
            {"rtaOutputDevice", "AudioLoopback"},
            {"loopbackDelay", "480"},
        };

        private Localization _localization;

        public static Config GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new Config();
                    // Load runs inside the lock, so no caller gets the instance before the file
                    // has been read or created.
                    instance.Load();
                }
                return instance;
            }
        }

        private void Load()
        {
            if (File.Exists(settingsFilePath))
            {
                foreach (string line in File.ReadAllLines(settingsFilePath, Encoding.UTF8))
                {
                    int index = line.IndexOf('=');
                    // Lines with no '=', or starting with one, are skipped. The value is
                    // everything after the first '=', so "a=b=c" stores "b=c" under "a".
                    if (index > 0)
                    {
                        settings[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                    }
                }
            }
            else
            {
                // A missing file is created from the defaults. Save ignores IO and access errors,
                // so in a read-only directory the settings live only in memory.
                Save();
            }
        }

        private void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in settings)
            {
                lines.Add(pair.Key + "=" + pair.Value);
            }
            try
            {
                File.WriteAllLines(settingsFilePath, lines.ToArray(), Encoding.UTF8);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        public string this[string key]
        {
            get
            {
                string value;
                return settings.TryGetValue(key, out value) ? value : null;
            }
            set
            {
                // Writing an equal value does not touch the file. Writing null to an absent key
                // does nothing, because the getter also returns null for it.
                if (this[key] != value)
                {
                    settings[key] = value;
                    Save();
                }
            }
        }

        public Localization localization
        {
            get
            {
                if (_localization == null)
                {
                    // Created once, at first use, from the current language; later changes to the
                    // language key do not reload it.
                    _localization = new Localization(language);
                }
                return _localization;
            }
        }

        public string language
        {
            get { return this["language"]; }
        }

        public ThresholdUnit thresholdUnit
        {
            get
            {
                ThresholdUnit unit;
                // Enum.TryParse also takes numbers, so "1" reads as InV; missing or unknown text
                // falls back to IndBu.
                return Enum.TryParse(this["thresholdUnit"], out unit) ? unit : ThresholdUnit.IndBu;
            }
            set { this["thresholdUnit"] = value.ToString(); }
        }

        public bool mergeVK3AndVK5Presets
        {
            // Compared case-sensitively with "True", so a hand-edited "true" reads as false. The
            // setter writes "True" or "False".
            get { return this["mergeVK3AndVK5Presets"] == bool.TrueString; }
            set { this["mergeVK3AndVK5Presets"] = value.ToString(); }
        }

        public string deviceHost
        {
            get { return this["deviceHost"]; }
        }

        public int devicePort
        {
            // int.Parse throws FormatException if the stored text is not a whole number, such as
            // an empty value.
            get { return int.Parse(this["devicePort"]); }
        }

        public string serialPortName
        {
            get { return this["serialPortName"]; }
        }

        /// <summary>
        /// Connect and recall read only the music module.
        /// </summary>
        public bool isEasyMode
        {
            get { return this["easyMode"] == bool.TrueString; }
        }

        public string programmerPortName
        {
            get { return this["programmerPortName"]; }
        }
    }
}
