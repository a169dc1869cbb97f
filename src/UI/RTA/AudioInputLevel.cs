/*
 * Draws a horizontal audio level meter: a gradient-filled bar whose length follows a dB value
 * clamped to -96..0, a border around it, a tick ruler beneath it and a numeric readout at the
 * right. Setting level clamps the value and turns it into a bar width through CalcLevelWidth. That
 * method maps dB onto six equal-width sections between the tick values, so the scale is piecewise
 * linear rather than linear in dB. ResizeClient rebuilds the bar rectangle, the tick positions and
 * the gradient brush from the control width, and CalcLevelWidth reads that rectangle. OnPaint then
 * renders the bar, the border and the ticks in that order.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using gt;

namespace GARDENIA.UI.RTA
{
    public class AudioInputLevel : Control
    {
        #region Const Members
        /// <summary>
        /// The level setter clamps values into minLevel..maxLevel, and both ends also short-circuit
        /// CalcLevelWidth and CalcLevelGrade.
        /// </summary>
        private const int minLevel = -96;
        private const int maxLevel = 0;
        /// <summary>
        /// The bar starts levelLeftPadding pixels from the left and ends labelWidth pixels before
        /// the right edge, and that right strip holds the numeric readout.
        /// </summary>
        private const int levelLeftPadding = 6;
        private const int labelWidth = 72;
        private const int levelHeight = 24;
        private const int labelLeftPadding = 4;
        private const int tickLineHeight = 4;
        private const int colorBlendCount = 7;
        #endregion

        #region Static Members
        /// <summary>
        /// Tick values must stay ascending, with the first equal to minLevel and the last to
        /// maxLevel: each adjacent pair bounds one equal-width section (six here), and
        /// CalcLevelGrade's search relies on the order.
        /// </summary>
        static private readonly int[] ticks = new int[] { minLevel, -48, -24, -12, -6, -3, 0 };

        static private readonly Color borderColor = Color.FromArgb(96, 96, 96);
        static private readonly Color tickLineColor = Color.FromArgb(188, 188, 188);

        /// <summary>
        /// The fonts, pens, brush and string format are static, so every instance of the control
        /// shares them.
        /// </summary>
        static private Font labelFont = new Font("Segoe UI", 15, FontStyle.Regular, GraphicsUnit.Pixel);
        static private Font tickLabelFont = new Font("Segoe UI", 12, FontStyle.Regular, GraphicsUnit.Pixel);

        static private readonly Pen borderPen = new Pen(borderColor);
        static private readonly Pen tickLinePen = new Pen(tickLineColor);
        static private readonly Brush tickLabelBrush = new SolidBrush(tickLineColor);

        static private readonly StringFormat sf;

        static AudioInputLevel()
        {
            // Centred horizontally and top-aligned, so each tick label hangs centred just below
            // the end of its tick line.
            sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Near;
        }

        #endregion


        private bool _isShowLevel;
        public bool isShowLevel
        {
            get { return _isShowLevel; }
            set
            {
                if (_isShowLevel != value)
                {
                    _isShowLevel = value;
                    Invalidate();
                    // Update forces the repaint at once, unlike isShowTick, which only invalidates
                    // and waits for the next paint.
                    Update();
                }
            }
        }

        private bool _isShowTick = true;
        public bool isShowTick
        {
            get { return _isShowTick; }
            set
            {
                if (_isShowTick != value)
                {
                    _isShowTick = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Writes the fields directly instead of going through the level setter; the bar stays
        /// hidden until isShowLevel is set again, and then empty until a level arrives.
        /// </summary>
        public void Reset()
        {
            _level = minLevel;
            levelWidth = 0;
            _isShowLevel = false;
            Invalidate();
            Update();
        }

        private int levelGrade;			/* 当前所在区间 */
        private int levelWidth;			/* 电平条宽度 */
        private double _level = minLevel; public double level
        {
            set
            {
                // Clamping keeps CalcLevelWidth inside the tick range: +3 becomes 0 and fills the
                // bar, and -120 becomes -96 and gives zero width.
                _level = Math.Min(Math.Max(value, minLevel), maxLevel);
                levelGrade = CalcLevelGrade(_level);
                levelWidth = CalcLevelWidth(_level);
                Invalidate();
                // Each set repaints synchronously, so a caller feeding levels at a high rate
                // triggers one paint per value.
                Update();
            }
        }

        /// <summary>
        /// ResizeClient fills this rectangle, and its width is the reference for every bar-width
        /// and tick calculation.
        /// </summary>
        private Rectangle levelRect = new Rectangle();


        /// <summary>
        /// One point per entry in ticks, placed on the bar's bottom edge by ResizeClient.
        /// </summary>
        private PointF[] tickLines;					// 标尺的线

        private ColorBlend colorBlend;				// 指标颜色的分度值
        private LinearGradientBrush linearGradientBrush;			// 电平条的渐变色画笔
        #region Initialized
        public AudioInputLevel()
            : base()
        {
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            // Double buffering avoids flicker from the frequent repaints, and ResizeRedraw
            // repaints the whole control after a size change.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Selectable, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            // A transparent back colour is accepted only because SupportsTransparentBackColor is
            // set above.
            BackColor = Color.Transparent;
        }

        #endregion

        #region overrides
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Recomputes the geometry before the repaint that ResizeRedraw requests.
            ResizeClient();
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);

            // Draw this control on the form
            Render(pe.Graphics);
        }

        #endregion
        #region UI
        private void Render(Graphics g)
        {
            // 1 绘制电平柱
            if (_isShowLevel)
            {
                // The bar is drawn before the border so the border outline stays visible over the
                // fill.
                PaintLevel(g);
                PaintLevelValue(g);
            }

            // 2 绘制边框
            PaintBorder(g);

            if (_isShowTick)
            {
                // 3 绘制指标标尺
                DrawTicks(g);
            }
        }

        private void DrawTicks(Graphics g)
        {
            g.TextRenderingHint = TextRenderingHint.SystemDefault;

            for (int i = 0; i < tickLines.Length; i++)
            {
                PointF tickPoint;
                tickPoint = new PointF();
                tickPoint.X = tickLines[i].X;
                tickPoint.Y = tickLines[i].Y;
                PointF tickLineEnd;
                tickLineEnd = new PointF();
                tickLineEnd.X = tickPoint.X;
                tickLineEnd.Y = tickPoint.Y + tickLineHeight;
                g.DrawLine(tickLinePen, tickPoint, tickLineEnd);

                // The first tick sits at minLevel and is labelled with the unit instead of its
                // number.
                string tickLabel = i > 0 ? ticks[i].ToString() : "dB";
                g.DrawString(tickLabel, tickLabelFont, tickLabelBrush, tickLineEnd, sf);
            }
        }

        private void PaintBorder(Graphics g)
        {
            g.DrawRectangle(borderPen, levelRect);
        }

        private void PaintLevel(Graphics g)
        {
            // Zero width (a level at or below -96) or no brush (a control too narrow for a bar)
            // draws nothing.
            if (levelWidth > 0 && (linearGradientBrush != null))
            {
                Rectangle rect = levelRect;
                // Only the width is cut while the brush still spans the full rectangle, so each x
                // keeps a fixed colour and a short bar shows only the green end.
                rect.Width = levelWidth;

                g.FillRectangle(linearGradientBrush, rect);
            }
        }

        private void PaintLevelValue(Graphics g)
        {
            // The readout fills the reserved strip right of the bar, 68 px wide and 24 px tall; a
            // level of -18 shows as "-18.0 dB".
            Rectangle labelRect = new Rectangle(Width - labelWidth + labelLeftPadding, 0,
                labelWidth - labelLeftPadding, levelHeight);
            string label = String.Format("{0:0.0} dB", _level);
            TextRenderer.DrawText(g, label, labelFont, labelRect, ForeColor,
                TextFormatFlags.VerticalCenter);
        }
        #endregion
        #region Calculation & Functions

        private void ResizeClient()
        {
            levelRect.X = levelLeftPadding;
            levelRect.Y = 1;
            // A 678 px wide control gives a 600 px bar, which is 100 px per section.
            levelRect.Width = Width - levelLeftPadding - labelWidth;
            // Y 1 plus height 23 puts levelRect.Bottom at 24, where the tick lines start.
            levelRect.Height = levelHeight - 1;

            if (tickLines == null || tickLines.Length != ticks.Length)
            {
                tickLines = new PointF[ticks.Length];
            }

            for (int i = 0; i < tickLines.Length; i++)
            {
                // This must follow the width update above, because CalcLevelWidth reads levelRect;
                // with a 600 px bar the -24 tick lands at 200 + 6 = 206.
                tickLines[i].X = CalcLevelWidth(ticks[i]) + levelLeftPadding;
                tickLines[i].Y = levelRect.Bottom;
            }

            // The stored level is mapped again against the new width, so the bar keeps its dB
            // position after a resize.
            levelWidth = CalcLevelWidth(_level);
            InitColorBlend();

            if (linearGradientBrush != null)
            {
                // The brush is rebuilt because its gradient is bound to the previous levelRect,
                // and the old GDI+ object is released first.
                linearGradientBrush.Dispose();
                linearGradientBrush = null;
            }
            // A control too narrow for a bar has no brush, and PaintLevel then draws no bar.
            if (levelRect.Width <= 0)
            {
                return;
            }
            // InterpolationColors on the next line replaces the two end colours given here.
            linearGradientBrush = new LinearGradientBrush(levelRect,
                Color.FromArgb(55, 239, 70),
                Color.FromArgb(245, 70, 70),
                LinearGradientMode.Horizontal);
            linearGradientBrush.InterpolationColors = colorBlend;
            linearGradientBrush.GammaCorrection = true;
        }

        /// <summary>
        /// The blend is created once and reused for every rebuilt brush.
        /// </summary>
        private void InitColorBlend()
        {
            if (colorBlend == null)
            {
                colorBlend = new ColorBlend(colorBlendCount);
                colorBlend.Colors = new Color[7] {
                Color.FromArgb(55, 140, 70),
                Color.FromArgb(55, 167, 70),
                Color.FromArgb(55, 222, 70),
                Color.FromArgb(170, 239, 70),
                Color.FromArgb(245, 208, 70),
                Color.FromArgb(245, 139, 70),
                Color.FromArgb(245, 70, 70)
            };
                // Stops sit every 1/6 of the width, matching the six tick sections, so each colour
                // lands on a tick: dark green at -96, bright green at -24, yellow near -6 and red
                // only at 0 dB.
                colorBlend.Positions = new float[7] { 0, 1.0f / 6, 1.0f / 3, 0.5f, 2.0f / 3, 5.0f / 6, 1.0f };
            }
        }

        /// <summary>
        /// Finds the section that holds the level, then interpolates within it; with a 600 px bar,
        /// -18 lies in section 2 (-24..-12), 6 of 12 dB in, giving 200 + 50 = 250 px.
        /// </summary>
        private int CalcLevelWidth(double level)
        {
            if (level <= minLevel)
            {
                return 0;
            }

            if (level >= maxLevel)
            {
                return levelRect.Width;
            }

            // Reached only for levels strictly between the ends, so grade is 0..5 and grade + 1
            // stays inside ticks.
            int levelGrade = CalcLevelGrade(level);
            double levelOffset = level - ticks[levelGrade];
            double sectionWidth = (double)levelRect.Width / (ticks.Length - 1);
            double sectionStart = sectionWidth * levelGrade;
            double sectionOffset = (levelOffset / (ticks[levelGrade + 1] - ticks[levelGrade]) * sectionWidth);

            double levelX = sectionStart + sectionOffset;

            // The cast truncates, so fractional pixels round down.
            return (int)levelX;
        }

        /// <summary>
        /// Returns g such that ticks[g] &lt;= level &lt; ticks[g+1]; a level exactly on a tick
        /// belongs to the section starting there, and 0 dB or above gives the last index, 6.
        /// </summary>
        private int CalcLevelGrade(double level)
        {
            if (level <= minLevel) return 0;
            if (level >= maxLevel) return ticks.Length - 1;

            int grade = 0;
            for (; grade < ticks.Length - 1; grade++)
            {
                if (level >= ticks[grade] && level < ticks[grade + 1])
                {
                    break;
                }
            }

            return grade;
        }
        #endregion

        #region 释放资源

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The static pens, brush and fonts are shared by all instances, so only the
            // per-instance gradient brush is disposed here.
            if (disposing && (linearGradientBrush != null))
            {
                linearGradientBrush.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }


        #endregion

        private System.ComponentModel.IContainer components;
    }
}
