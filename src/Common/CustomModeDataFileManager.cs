/*
 * Locates, lists and deletes per-model XML files under a Mode folder and a Preset folder beneath
 * the startup path. On first use it also merges the VK3 and VK5 Mode files into a shared VKx
 * folder. Directory paths and file-name lists are cached per model in dictionaries the first time
 * they are requested. After that, the name lists change only through UpdateModeFile and
 * DeleteModeFile, never by rereading the disk. Name lists are ordered newest first by last write
 * time, and UpdateModeFile keeps that order by moving a name to the front. The constructor runs
 * the merge only while the Config flag is unset, and sets the flag once a merge succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using GARDENIA.Core;
using GARDENIA.Comm;
using GARDENIA.Misc;
using GARDENIA.XMLData;
using GARDENIA.Tools;

namespace GARDENIA.Common
{
    public class CustomModeDataFileManager
    {
        /// <summary>
        /// 配置文件后缀
        /// </summary>
        public const string BackupFileExtensionName = ".xml";
        /// <summary>
        /// 模式配置文件根目录
        /// </summary>
        public const string ModeDataDir = @"Mode\";
        /// <summary>
        /// 预设配置文件的根目录
        /// </summary>
        public const string PresetDataDir = @"Preset\";

        /// <summary>
        /// 软件启动路径
        /// </summary>
        private readonly string startupPath = string.Empty;
        /// <summary>
        /// 模式配置文件目录的缓存
        /// </summary>
        private readonly Dictionary<string, string> modeDataDirMap = new Dictionary<string, string>();
        /// <summary>
        /// 预设配置文件目录的缓存
        /// </summary>
        private readonly Dictionary<string, string> presetDataDirMap = new Dictionary<string, string>();
        /// <summary>
        /// 各型号对应的模式文件列表
        /// </summary>
        private readonly Dictionary<string, List<string>> modeDataFilesMap = new Dictionary<string, List<string>>();
        /// <summary>
        /// 各型号对应的预设文件列表
        /// </summary>
        private readonly Dictionary<string, List<string>> presetDataFilesMap = new Dictionary<string, List<string>>();


        /// <summary>
        /// A startup path that does not exist falls back to the application base directory. A
        /// trailing backslash is then added so the concatenations below form valid paths; for
        /// example, "D:\Tool" becomes "D:\Tool\".
        /// </summary>
        public CustomModeDataFileManager(string startupPath_)
        {
            Debug.Assert(null != startupPath_);

            startupPath = startupPath_;
            if (!Directory.Exists(startupPath))
            {
                startupPath = AppDomain.CurrentDomain.BaseDirectory;
            }
            if (!startupPath.EndsWith("\\"))
            {
                startupPath += "\\";
            }

            // The merge is attempted on every construction until it returns true once. A failed
            // merge leaves the flag unset, so the next instance retries it.
            if (!Config.GetInstance().mergeVK3AndVK5Presets && MergeVK3AndVK5PresetFilesToVKxDirectory())
            {
                Config.GetInstance().mergeVK3AndVK5Presets = true;
            }
        }
        /// <summary>
        /// 获取模式数据文件目录
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string GetModeDataFileDir(string model)
        {
            if (!modeDataDirMap.ContainsKey(model))
            {
                // For model "VK3", this gives "<startup>Mode\VK3\".
                string modeDataDir = startupPath + ModeDataDir + model + "\\";

                // The path is cached before the create attempt, so a failed create is not retried
                // on later calls.
                modeDataDirMap[model] = modeDataDir;

                // Creation errors are swallowed, and the path is still returned even when the
                // directory could not be made.
                try
                {
                    if (!Directory.Exists(modeDataDir))
                    {
                        Directory.CreateDirectory(modeDataDir);
                    }
                }
                catch
                {

                }
            }

            return modeDataDirMap[model];
        }
        /// <summary>
        /// 获取预设模式的数据文件目录
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string GetPresetDataFileDir(string model)
        {
            // Uses the same caching and directory creation as GetModeDataFileDir, but under the
            // Preset folder.
            if (!presetDataDirMap.ContainsKey(model))
            {
                string dataDir = startupPath + PresetDataDir + model + @"\";

                presetDataDirMap[model] = dataDir;

                try
                {
                    if (!Directory.Exists(dataDir))
                    {
                        Directory.CreateDirectory(dataDir);
                    }
                }
                catch
                {
 
                }
            }

            return presetDataDirMap[model];
        }
        /// <summary>
        /// 获取模式文件全路径
        /// </summary>
        /// <param name="model"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetModeFileFullPath(string model, string name)
        {
            string dir = GetModeDataFileDir(model);
            // The name is used as given, so it must not include the ".xml" extension; "A" gives
            // "<mode dir>A.xml".
            return dir + name + BackupFileExtensionName;
        }
        /// <summary>
        /// 获取预设文件全路径
        /// </summary>
        /// <param name="model"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetPresetFileFullPath(string model, string name)
        {
            string dir = GetPresetDataFileDir(model);
            return dir + name + BackupFileExtensionName;
        }

        /// <summary>
        /// Changes only the cached list: it moves or inserts the name at index 0 so it ranks as
        /// newest, and writes no file. If the list was not cached yet, it is first loaded from
        /// disk.
        /// </summary>
        public void UpdateModeFile(string model, string name)
        {
            List<string> backupNameList = GetModeFileList(model);

            if (backupNameList.Contains(name))
            {
                // Remove drops only the first matching entry and compares case-sensitively.
                backupNameList.Remove(name);
            }
            backupNameList.Insert(0, name);
        }

        /// <summary>
        /// Removes the name from the cached list before deleting the file, so the list changes even
        /// if the delete then fails silently.
        /// </summary>
        public void DeleteModeFile(string model, string name)
        {
            string fileFullPath = GetModeFileFullPath(model, name);
            List<string> backupNameList = GetModeFileList(model);

            if (backupNameList.Contains(name))
            {
                backupNameList.Remove(name);
            }

            if (File.Exists(fileFullPath))
            {
                try
                {
                    File.Delete(fileFullPath);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Orders paths newest first by last write time for Array.Sort, which passes the paths as
        /// objects that must be strings.
        /// </summary>
        private class TimeComparer : IComparer
        {
            public int Compare(object info1, object info2)
            {
                FileInfo fi1 = new FileInfo((string)info1);
                FileInfo fi2 = new FileInfo((string)info2);

                // FileInfo reports a very early LastWriteTime for a path that does not exist, so
                // such paths sort to the end.
                DateTime dt1 = ((null == fi1) ? default(DateTime) : fi1.LastWriteTime);
                DateTime dt2 = ((null == fi2) ? default(DateTime) : fi2.LastWriteTime);

                // Returning -1 when the first file is newer puts the newer file ahead.
                if (dt1 > dt2)
                {
                    return -1;
                }
                else if (dt1 < dt2)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// 读取模式文件列表
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public List<string> GetModeFileList(string model)
        {
            // The first call for a model reads the disk. Later calls return the cached list, even
            // if files were added or removed outside this class.
            if (!modeDataFilesMap.ContainsKey(model))
            {
                string modeDir = GetModeDataFileDir(model);
                List<string> modeFileList = new List<string>();

                try
                {
                    // Searches only the top directory, with the pattern "*.xml".
                    string[] files = Directory.GetFiles(modeDir, "*" + BackupFileExtensionName);
                    TimeComparer timeComparer = new TimeComparer();

                    Array.Sort(files, timeComparer);

                    foreach (string file in files)
                    {
                        string fileName = Path.GetFileNameWithoutExtension(file);
                        modeFileList.Add(fileName);
                    }
                }
                catch
                {
                    //正常情况不会异常,故不显示错误
                }

                // Cached even when empty or after a read error, so a failure is not retried for
                // this model while this manager lives.
                modeDataFilesMap[model] = modeFileList;
            }
            
            return modeDataFilesMap[model];
        }
        /// <summary>
        /// 获取预设文件列表
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public List<string> GetPresetFileList(string model)
        {
            // Works like GetModeFileList but for the Preset folder. No method here updates this
            // cached list afterwards.
            if (!presetDataFilesMap.ContainsKey(model))
            {
                string dir = GetPresetDataFileDir(model);
                List<string> presetFileList = new List<string>();

                try
                {
                    string[] files = Directory.GetFiles(dir, "*" + BackupFileExtensionName);
                    TimeComparer timeComparer = new TimeComparer();

                    Array.Sort(files, timeComparer);

                    foreach (string file in files)
                    {
                        string name = Path.GetFileNameWithoutExtension(file);
                        presetFileList.Add(name);
                    }
                }
                catch
                {
                    //正常情况不会异常,故不显示错误
                }

                presetDataFilesMap[model] = presetFileList;
            }

            return presetDataFilesMap[model];
        }
        /// <summary>
        /// 合并同名的VK3和VK5预设文件至VKx目录下
        ///  Mode/VKx/A.xml    --是VK3或VK5中的同名文件
        ///  Mode/VKx/A_VK3.xml
        ///  Mode/VKx/A_VK5.xml
        /// </summary>
        /// <returns></returns>
        public bool MergeVK3AndVK5PresetFilesToVKxDirectory()
        {
            // Reads the Mode folders, because GetPresets looks under Mode\<model>\.
            try
            {
                List<string> vk3FilePathList = GetPresets("VK3");
                List<string> vk5FilePathList = GetPresets("VK5");

                // There are three cases: only VK3 has files, only VK5 has files, or both do. When
                // neither has any, nothing is copied and the method still returns true.
                if (vk3FilePathList.Count > 0 && vk5FilePathList.Count == 0)
                {
                    CopyPresetFilesToTargetDir(vk3FilePathList, "VKx");
                }
                else if (vk5FilePathList.Count > 0 && vk3FilePathList.Count == 0)
                {
                    CopyPresetFilesToTargetDir(vk5FilePathList, "VKx");
                }
                else if (vk3FilePathList.Count > 0 && vk5FilePathList.Count > 0)
                {
                    string destDir = startupPath + ModeDataDir + "VKx" + @"\";

                    //创建VKx的预设目录
                    if (!Directory.Exists(destDir))
                    {
                        Directory.CreateDirectory(destDir);
                    }

                    // Collects names, without extension, found in both folders, ignoring case; for
                    // example, VK3 "Hall.xml" and VK5 "hall.xml" give "Hall".
                    List<string> intersections = GetIntersection(vk3FilePathList, vk5FilePathList);//交集

                    //处理VK3中文件
                    foreach (string vk3FilePath in vk3FilePathList)
                    {
                        string fileName = Path.GetFileNameWithoutExtension(vk3FilePath);
                        // A shared name is copied as "<name>_VK3.xml" so it cannot clash with the
                        // VK5 copy. Other names keep their own name.
                        if (intersections.Contains(fileName, StringComparer.OrdinalIgnoreCase))//交集
                        {
                            string fileName_ = Path.GetFileNameWithoutExtension(vk3FilePath);
                            string destFilePath = destDir + fileName_ + "_VK3.xml";

                            FileInfo fileInfo = new FileInfo(vk3FilePath);

                            // Never overwrites: an existing destination file is left as it is,
                            // which also makes rerunning the merge harmless.
                            if (fileInfo.Exists && !File.Exists(destFilePath))
                            {
                                fileInfo.CopyTo(destFilePath, false);
                            }
                        }
                        else
                        {
                            string fileName_ = Path.GetFileNameWithoutExtension(vk3FilePath);
                            string destFilePath = destDir + fileName_ + BackupFileExtensionName;

                            FileInfo fileInfo = new FileInfo(vk3FilePath);

                            if (fileInfo.Exists && !File.Exists(destFilePath))
                            {
                                fileInfo.CopyTo(destFilePath, false);
                            }
                        }
                    }

                    //处理VK5中文件
                    foreach (string vk5FilePath in vk5FilePathList)
                    {
                        string fileName = Path.GetFileNameWithoutExtension(vk5FilePath);
                        if (intersections.Contains(fileName, StringComparer.OrdinalIgnoreCase))//交集
                        {
                            string fileName_ = Path.GetFileNameWithoutExtension(vk5FilePath);
                            string destFilePath = destDir + fileName_ + "_VK5.xml";

                            FileInfo fileInfo = new FileInfo(vk5FilePath);

                            if (fileInfo.Exists && !File.Exists(destFilePath))
                            {
                                fileInfo.CopyTo(destFilePath, false);
                            }
                        }
                        else
                        {
                            string fileName_ = Path.GetFileNameWithoutExtension(vk5FilePath);
                            string destFilePath = destDir + fileName_ + BackupFileExtensionName;

                            FileInfo fileInfo = new FileInfo(vk5FilePath);

                            if (fileInfo.Exists && !File.Exists(destFilePath))
                            {
                                fileInfo.CopyTo(destFilePath, false);
                            }
                        }
                    }
                }

                // Reached after any successful branch, including the case where neither source
                // folder has files.
                return true;
            }
            catch(Exception ex)
            {
                // Any failure, such as a copy error partway through, is logged and reported as
                // false. Files already copied stay in place.
                LogHelper.WriteInfo("CustomModeDataFileManager.MergeVK3AndVK5PresetFilesToVKxDirectory()...出现异常", ex);
            }

            return false;
        }

        /// <summary>
        /// Copies every listed file into Mode\&lt;targetModel&gt;\ under its own name plus ".xml".
        /// It skips files that are missing or already exist at the destination. Errors from
        /// creating the folder or copying pass to the caller.
        /// </summary>
        public void CopyPresetFilesToTargetDir(List<string> filePathList, string targetModel)
        {
            Debug.Assert(filePathList != null && !string.IsNullOrEmpty(targetModel));
            string destDir = startupPath + ModeDataDir + targetModel + "\\";

            //创建目标型号的预设目录
            if (!Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }

            foreach (string filePath in filePathList)
            {
                string fileName = Path.GetFileNameWithoutExtension(filePath);
                string destFilePath = destDir + fileName + BackupFileExtensionName;

                FileInfo fileInfo = new FileInfo(filePath);

                if (fileInfo.Exists && !File.Exists(destFilePath))
                {
                    fileInfo.CopyTo(destFilePath, false);
                }
            }
        }

        /// <summary>
        /// Unlike GetModeFileList, this returns full paths and reads the disk on every call without
        /// caching. It also does not create the directory, so a missing directory gives an empty
        /// list.
        /// </summary>
        public List<string> GetPresets(string model)
        {
            List<string> filesList = new List<string>();

            string modeDir = startupPath + ModeDataDir + model + "\\";

            if (!Directory.Exists(modeDir))
            {
                return filesList;
            }

            string[] files = Directory.GetFiles(modeDir, "*" + BackupFileExtensionName);
            TimeComparer timeComparer = new TimeComparer();

            Array.Sort(files, timeComparer);

            foreach (string file in files)
            {
                filesList.Add(file);
            }

            return filesList;
        }

        /// <summary>
        /// Compares every pair, so the cost is the product of the two list sizes. A name from A is
        /// added once for each entry in B with the same name, ignoring case.
        /// </summary>
        public static List<string> GetIntersection(List<string> A, List<string> B)
        {
            Debug.Assert(A != null && B != null);

            List<string> intersection = new List<string>();

            foreach (string fileA in A)
            {
                string fileNameWithoutExtensionA = Path.GetFileNameWithoutExtension(fileA);

                foreach (string fileB in B)
                {
                    string fileNameWithoutExtensionB = Path.GetFileNameWithoutExtension(fileB);

                    if (string.Equals(fileNameWithoutExtensionA, fileNameWithoutExtensionB, StringComparison.OrdinalIgnoreCase))//文件名相同，注意：文件名才是预设存储的名字
                    {
                        // Keeps the spelling from A, so callers must compare names ignoring case,
                        // as the merge does.
                        intersection.Add(fileNameWithoutExtensionA);
                    }
                }
            }

            return intersection;
        }
    }

}
