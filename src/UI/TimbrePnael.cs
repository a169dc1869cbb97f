/*
 * Draws a timbre value as a bar to the right of the text padding, with the number at the right
 * edge, and lets the user set it with the mouse. Binding attaches the ShortParam; while it is
 * null, an empty number is drawn and input is ignored. Mouse-down and left-button drags pass x
 * through SetFromX to LevelBar.ValueAt, and the wheel passes its delta to LevelBar.Step. Each
 * change is followed by a repaint, and nothing changes while canBeChanged is false.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GARDENIA.Core;
using GARDENIA.UI.Controls;

namespace GARDENIA.UI
{
    /// <summary>
    /// The timbre: its text, then a level bar (click, drag or wheel) and the value.
    /// </summary>
    public class TimbrePnael : MContainerControl
    {
        private const int ValueWidth = 30;
        private ShortParam timbre;
        /// <summary>
        /// Passed to LevelBar as the limit when painting, on clicks and drags, and on wheel steps.
        /// </summary>
        private short _upperLimit = 100;

        public bool canBeChanged { get; set; }

        public short upperLimit
        {
            get { return _upperLimit; }
            set { _upperLimit = value; Invalidate(); }
        }

        public void Binding(ShortParam timbre_)
        {
            timbre = timbre_;
            Invalidate();
        }

        /// <summary>
        /// Only repaints, because OnPaint reads timbre.v directly; call it after the bound
        /// parameter is changed elsewhere.
        /// </summary>
        public void UpdateUIFromData()
        {
            Invalidate();
        }

        private Rectangle barRect
        {
            get
            {
                // The bar starts 4 px past the left edge of the right text padding and takes the
                // width that is left minus ValueWidth, but never less than 1. For example, Width
                // 200 and TextPadding.Right 120 give left 84 and width 86; Height 24 gives top 9.
                int left = Width - TextPadding.Right + 4;
                return new Rectangle(left, Height / 2 - 3, Math.Max(Width - left - ValueWidth, 1), 6);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The background is filled first so that LevelBar.Paint draws over it.
            using (Brush fill = new SolidBrush(fillColor))
            {
                e.Graphics.FillRectangle(fill, barRect);
            }
            LevelBar.Paint(e.Graphics, barRect, timbre, upperLimit, canBeChanged);
            TextRenderer.DrawText(e.Graphics, timbre == null ? string.Empty : timbre.v.ToString(), Font,
                new Rectangle(Width - ValueWidth, 0, ValueWidth, Height), ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Right);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            SetFromX(e.X);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.Left)
            {
                SetFromX(e.X);
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (canBeChanged && timbre != null)
            {
                LevelBar.Step(timbre, e.Delta, upperLimit);
                Invalidate();
            }
        }

        private void SetFromX(int x)
        {
            // Clicks or drags more than 4 px left of the bar, over the text, leave the value as it
            // is.
            if (canBeChanged && timbre != null && x >= barRect.Left - 4)
            {
                timbre.v = LevelBar.ValueAt(barRect, x, timbre, upperLimit);
                Invalidate();
            }
        }
    }
}
