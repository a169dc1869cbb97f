using System;
using System.Drawing;
using GARDENIA.Core;

namespace GARDENIA.UI
{
    /// <summary>
    /// The level bar of the volume and timbre controls: a track over 0..param.max, filled up to the
    /// value, with the part above the upper limit shaded.
    /// </summary>
    internal static class LevelBar
    {
        private static readonly Brush trackBrush = new SolidBrush(Color.FromArgb(64, 64, 64));
        private static readonly Brush lockedBrush = new SolidBrush(Color.FromArgb(40, 40, 40));
        private static readonly Brush levelBrush = new SolidBrush(Color.FromArgb(3, 168, 243));

        public static void Paint(Graphics g, Rectangle bar, ShortParam param, short upperLimit, bool enabled)
        {
            g.FillRectangle(trackBrush, bar);
            if (param == null || param.max <= 0)
            {
                return;
            }
            int limitX = bar.Left + bar.Width * Math.Min(upperLimit, param.max) / param.max;
            g.FillRectangle(lockedBrush, limitX, bar.Top, bar.Right - limitX, bar.Height);
            int width = bar.Width * param.v / param.max;
            g.FillRectangle(enabled ? levelBrush : Brushes.Gray, bar.Left, bar.Top, width, bar.Height);
        }

        /// <summary>
        /// The value at x on the bar, kept under the upper limit.
        /// </summary>
        public static short ValueAt(Rectangle bar, int x, ShortParam param, short upperLimit)
        {
            int value = (int)Math.Round((double)(x - bar.Left) * param.max / Math.Max(bar.Width, 1));
            return (short)Math.Max(0, Math.Min(value, Math.Min(upperLimit, param.max)));
        }

        /// <summary>
        /// One wheel notch up or down, kept under the upper limit.
        /// </summary>
        public static void Step(ShortParam param, int delta, short upperLimit)
        {
            param.v = (short)Math.Max(0, Math.Min(param.v + Math.Sign(delta), upperLimit));
        }
    }
}
