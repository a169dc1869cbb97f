/*
 * Non-generic IComparer for Array.Sort over file path strings, which reads each path's last write
 * time from disk on every comparison. Non-string elements make the cast throw
 * InvalidCastException. Equal times return 0, so the relative order of such files is not fixed.
 */
using System;
using System.Collections;
using System.IO;

namespace GARDENIA.Common
{
    /// <summary>
    /// 按文件最后修改时间从新到旧排序
    /// </summary>
    internal class TimeComparer : IComparer
    {
        public int Compare(object info1, object info2)
        {
            FileInfo fi1 = new FileInfo((string)info1);
            FileInfo fi2 = new FileInfo((string)info2);

            DateTime dt1 = ((null == fi1) ? default(DateTime) : fi1.LastWriteTime);
            DateTime dt2 = ((null == fi2) ? default(DateTime) : fi2.LastWriteTime);

            // The reversed comparison puts the newer file first.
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
}
