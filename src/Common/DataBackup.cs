/*
 * Builds file paths for one device model's Mode and Preset XML files from a startup path, touching
 * the disk only to check that the startup directory exists. The paths are fixed at construction.
 * The name lists start empty and are exposed as the same List instances, which callers can change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using GARDENIA.Core;
using GARDENIA.Comm;
using GARDENIA.Misc;
using GARDENIA.XMLData;
using GARDENIA.Tools;

namespace GARDENIA.Common
{
    /// <summary>
    /// 数据备份，用于以列表文件形式读取、保存模式、预设数据
    /// </summary>
    public class DataBackup
    {
        private readonly string modeDir = string.Empty;
        private readonly string presetDataDir = string.Empty;
        private List<string> _nameList = new List<string>();
        private List<string> _presetPathList = new List<string>();
        public const string BackupFileExtensionName = ".xml";

        public List<string> nameList
        {
            get { return _nameList; }
        }

        /// <summary>
        /// Builds a new list on each read by mapping each name in nameList to its Mode path. For
        /// example, name "A" for model "VK3" under "D:\Tool\" gives "D:\Tool\Mode\VK3\A.xml".
        /// </summary>
        public List<string> filePathList
        {
            get
            {
                List<string> path_list = new List<string>();

                foreach (string name in _nameList)
                {
                    path_list.Add(GetModeFileFullPath(name));
                }

                return path_list;
            }
        }

        public List<string> presetPathList
        {
            get
            {
                return _presetPathList;
            }
        }

        /// <summary>
        /// A startup path that does not exist falls back to the application base directory. A
        /// trailing backslash is added before the model folders are appended.
        /// </summary>
        public DataBackup(string deviceModel_, string startupPath)
        {
            Debug.Assert(!string.IsNullOrEmpty(deviceModel_) && startupPath != null);

            if (!Directory.Exists(startupPath))
            {
                startupPath = AppDomain.CurrentDomain.BaseDirectory;
            }

            if (!startupPath.EndsWith("\\"))
            {
                startupPath += "\\";
            }

            // These folder names match the Mode\ and Preset\ constants used by
            // CustomModeDataFileManager.
            modeDir = startupPath + "Mode\\" + deviceModel_ + "\\";
            presetDataDir = startupPath + "Preset\\" + deviceModel_ + "\\";
        }

        public string GetModeFileFullPath(string name)
        {
            // The name must not include the extension. Nothing is checked or created here.
            return modeDir + name + BackupFileExtensionName;
        }

        public string GetPresetFileFullPath(string name)
        {
            return presetDataDir + name + BackupFileExtensionName;
        }

        public string GetModeDir()
        {
            return modeDir;
        }

        public string GetPresetModeDir()
        {
            return presetDataDir;
        }
    }    
}
