/*
 * Converts between frequency and gain and the pixel positions of an EQ plot, and paints the plot's
 * grid, its bypass label and a thumbnail response curve. The constructor fixes plotRect from the
 * view size and the margins, then precomputes the X of each FreqResp key frequency from it, and
 * every mapping method reads that rectangle. GetCurrInstance hands out a static current instance,
 * 800 by 300 until CreateCurrInstance replaces it. The point classes pair a plotted center with
 * the EQ or filter it stands for.
 */
using System;
using System.Drawing;
using GARDENIA.Core;

namespace GARDENIA.Common
{
    /// <summary>
    /// Maps frequency (log scale, 20 Hz to 20 kHz) and gain (-18 dB to +18 dB) to the pixels of an
    /// EQ view of a given size, and paints the view's background. One instance is current at a
    /// time, made for the size of the view that shows it.
    /// </summary>
    public class EQGraphicHelper
    {
        public const double MinFreq = 20;
        public const double MaxFreq = 20000;
        public const double MaxGain = 18;
        public const double MinGain = -18;
        private const int LeftMargin = 40;
        private const int BottomMargin = 20;
        private const int TopMargin = 8;
        private const int RightMargin = 12;
        private static readonly Size ThumbnailSize = new Size(120, 40);
        public static readonly Rectangle ThumbnailClipRect = new Rectangle(Point.Empty, ThumbnailSize);
        private static readonly double[] gridFreqs = { 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000 };
        private static readonly Font gridFont = new Font(FontFamily.GenericSansSerif, 9F, GraphicsUnit.Pixel);
        private static readonly Font passFont = new Font(FontFamily.GenericSansSerif, 20F, FontStyle.Bold, GraphicsUnit.Pixel);

        /// <summary>
        /// Until CreateCurrInstance runs, callers get an 800 by 300 helper whose plotRect is (40,
        /// 8, 748, 272).
        /// </summary>
        private static EQGraphicHelper currInstance = new EQGraphicHelper(new Size(800, 300));

        public readonly Rectangle plotRect;
        public readonly float[] freqrespFreq2XTable;

        public EQGraphicHelper(Size size)
        {
            // Width and height are held at 1 or more, so a view smaller than its margins still
            // gives the mapping methods a nonzero divisor.
            plotRect = new Rectangle(LeftMargin, TopMargin, Math.Max(size.Width - LeftMargin - RightMargin, 1),
                Math.Max(size.Height - TopMargin - BottomMargin, 1));
            // Filled after plotRect is set, since Freq2PanelX reads it; the X values suit only
            // this instance's size.
            freqrespFreq2XTable = new float[FreqResp.keyFreqListLength];
            for (int i = 0; i < freqrespFreq2XTable.Length; i++)
            {
                freqrespFreq2XTable[i] = Freq2PanelX(FreqResp.keyFreqList[i]);
            }
        }

        public static EQGraphicHelper GetCurrInstance()
        {
            return currInstance;
        }

        /// <summary>
        /// Makes a helper for a view of this size the current one.
        /// </summary>
        public static EQGraphicHelper CreateCurrInstance(Size size)
        {
            // Helpers fetched earlier keep their old size; only later GetCurrInstance calls see
            // the new one.
            currInstance = new EQGraphicHelper(size);
            return currInstance;
        }

        public float Freq2PanelX(double freq)
        {
            // Log scale: in the default plot 20 Hz maps to 40, 20 kHz to 788, and about 632 Hz,
            // the log midpoint, to 414. Frequencies outside the range land outside the plot, and 0
            // gives negative infinity.
            return plotRect.Left + (float)(Math.Log(freq / MinFreq) / Math.Log(MaxFreq / MinFreq) * plotRect.Width);
        }

        public double PanelX2Freq(float x)
        {
            // Inverse of Freq2PanelX with no clamping, so an x left of the plot yields less than
            // 20 Hz.
            return MinFreq * Math.Pow(MaxFreq / MinFreq, (x - plotRect.Left) / plotRect.Width);
        }

        /// <summary>
        /// Gains far outside the view are held a little beyond its edges.
        /// </summary>
        public float Gain2PanelY(double gain)
        {
            // Gain is clamped to twice the range, -36 to +36 dB. In the default plot 0 dB maps to
            // y 144 and +36 dB to -128, above the plot's top.
            gain = Math.Max(Math.Min(gain, 2 * MaxGain), 2 * MinGain);
            return plotRect.Top + (float)((MaxGain - gain) / (MaxGain - MinGain) * plotRect.Height);
        }

        public double PanelY2Gain(float y)
        {
            // Inverse of Gain2PanelY without its clamp: in the default plot y 8 gives +18 and y
            // 280 gives -18.
            return MaxGain - (y - plotRect.Top) / plotRect.Height * (MaxGain - MinGain);
        }

        public PointF GetEQLocation(EQ eq)
        {
            return new PointF(Freq2PanelX(eq.freq), Gain2PanelY(eq.gain));
        }

        /// <summary>
        /// A filter point sits on the 0 dB line at its cut-off.
        /// </summary>
        public PointF GetFilterLocation(XPFilterBase filter)
        {
            return new PointF(Freq2PanelX(filter.freq), Gain2PanelY(0));
        }

        public void PaintBackground(Graphics g)
        {
            g.FillRectangle(new SolidBrush(EQGraphic.deepGray), plotRect);
            foreach (double freq in gridFreqs)
            {
                float x = Freq2PanelX(freq);
                g.DrawLine(EQGraphic.darkGrayPen, x, plotRect.Top, x, plotRect.Bottom);
                // Labels read 20, 50, 100, 200, 500, then 1k, 2k, 5k, 10k, 20k.
                string text = freq >= 1000 ? (freq / 1000) + "k" : freq.ToString();
                g.DrawString(text, gridFont, Brushes.Gray, x - 8, plotRect.Bottom + 3);
            }
            // Seven lines, -18 to +18 in 6 dB steps. The steps are exact in double, so the gain ==
            // 0 test finds the middle line and draws it with grayPen; the "+0;-0;0" format labels
            // the lines +6, -6 and 0.
            for (double gain = MinGain; gain <= MaxGain; gain += 6)
            {
                float y = Gain2PanelY(gain);
                g.DrawLine(gain == 0 ? EQGraphic.grayPen : EQGraphic.darkGrayPen, plotRect.Left, y, plotRect.Right, y);
                g.DrawString(gain.ToString("+0;-0;0"), gridFont, Brushes.Gray, 4, y - 6);
            }
        }

        /// <summary>
        /// The mark shown while the EQ is bypassed.
        /// </summary>
        public void PaintEQPass(Graphics g)
        {
            StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            g.DrawString("EQ BYPASS", passFont, new SolidBrush(Color.FromArgb(160, Color.Orange)), plotRect, sf);
        }

        /// <summary>
        /// One point per key frequency across the thumbnail, on its middle line.
        /// </summary>
        public static PointF[] InitThumbnailCurve()
        {
            PointF[] curve = new PointF[FreqResp.keyFreqListLength];
            for (int i = 0; i < curve.Length; i++)
            {
                // X spreads the points evenly from 0 to 119, the thumbnail width minus one; Y
                // starts at 20, half its height.
                curve[i] = new PointF((float)i * (ThumbnailSize.Width - 1) / (curve.Length - 1), ThumbnailSize.Height / 2f);
            }
            return curve;
        }

        public static void UpdateRespFreqThumbnailCurve(PointF[] curve, double[] amps)
        {
            // Stops at the shorter array and leaves any remaining points as they were.
            for (int i = 0; i < curve.Length && i < amps.Length; i++)
            {
                // Clamps to ±18 dB, narrower than Gain2PanelY, so the curve stays inside the
                // thumbnail: +18 gives y 0, 0 gives 19.5 and -18 gives 39.
                double gain = Math.Max(Math.Min(amps[i], MaxGain), MinGain);
                curve[i].Y = (float)((MaxGain - gain) / (MaxGain - MinGain) * (ThumbnailSize.Height - 1));
            }
        }
    }

    /// <summary>
    /// A plotted point's center, which can be moved; the subclasses add the EQ or filter the point
    /// stands for.
    /// </summary>
    public class EQGraphicPoint
    {
        public PointF center { get; set; }

        public EQGraphicPoint(PointF center_)
        {
            center = center_;
        }
    }

    public class EQPoint : EQGraphicPoint
    {
        public readonly EQ eq;

        public EQPoint(EQ eq_, PointF center_)
            : base(center_)
        {
            eq = eq_;
        }
    }

    public class HPFPoint : EQGraphicPoint
    {
        public readonly HighPassFilter hpf;

        public HPFPoint(HighPassFilter hpf_, PointF center_)
            : base(center_)
        {
            hpf = hpf_;
        }
    }

    public class LPFPoint : EQGraphicPoint
    {
        public readonly LowPassFilter lpf;

        public LPFPoint(LowPassFilter lpf_, PointF center_)
            : base(center_)
        {
            lpf = lpf_;
        }
    }
}
