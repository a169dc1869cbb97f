using System;

namespace GARDENIA.RTA.Utils
{
    public class StereoBuffer
    {
        public readonly double[] left;
        public readonly double[] right;

        public StereoBuffer(int length)
        {
            left = new double[length];
            right = new double[length];
        }
    }

    public static class Utility
    {
        /// <summary>
        /// Shifts dest towards its start by src's length and puts src at its end.
        /// </summary>
        public static void CopyData2ArrayEnd(double[] src, double[] dest)
        {
            int count = Math.Min(src.Length, dest.Length);
            Array.Copy(dest, count, dest, 0, dest.Length - count);
            Array.Copy(src, src.Length - count, dest, dest.Length - count, count);
        }
    }
}
