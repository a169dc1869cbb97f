using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace GARDENIA.UI
{
    /// <summary>
    /// A styled vertical scroll bar: an up and a down button, a track and a thumb; Scroll is raised
    /// whenever the user changes Value.
    /// </summary>
    public class VScrollbar : Control
    {
        private int _value;
        private int dragOffset = -1;

        public event EventHandler Scroll;

        public VScrollbar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            Maximum = 100;
            LargeChange = 10;
            SmallChange = 1;
            wheelStep = 1;
            BtnHeight = 16;
        }

        public int BtnHeight { get; set; }
        public int CornerRadius { get; set; }
        public Color FillColor { get; set; }
        public bool IsRadius { get; set; }
        public bool IsShowRect { get; set; }
        public int LargeChange { get; set; }
        public int Maximum { get; set; }
        public int Minimum { get; set; }
        public Color RectColor { get; set; }
        public int RectWidth { get; set; }
        public int SmallChange { get; set; }
        public Color ThumbColor { get; set; }
        public int wheelStep { get; set; }

        public int Value
        {
            get { return _value; }
            set
            {
                _value = Math.Max(Minimum, Math.Min(value, Math.Max(Minimum, Maximum - LargeChange + 1)));
                Invalidate();
            }
        }

        private Rectangle trackRect
        {
            get { return new Rectangle(0, BtnHeight, Width, Math.Max(Height - 2 * BtnHeight, 1)); }
        }

        private Rectangle thumbRect
        {
            get
            {
                Rectangle track = trackRect;
                int range = Math.Max(Maximum - Minimum + 1, 1);
                int height = Math.Max(track.Height * Math.Min(LargeChange, range) / range, 8);
                int span = Math.Max(range - LargeChange, 1);
                int top = track.Top + (track.Height - height) * (Value - Minimum) / span;
                return new Rectangle(2, top, Width - 4, height);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Brush fill = new SolidBrush(FillColor))
            using (Brush thumb = new SolidBrush(ThumbColor))
            {
                e.Graphics.FillRectangle(fill, ClientRectangle);
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                e.Graphics.FillRectangle(thumb, thumbRect);
                Arrow(e.Graphics, thumb, BtnHeight / 2, -1);
                Arrow(e.Graphics, thumb, Height - BtnHeight / 2, 1);
            }
            if (IsShowRect)
            {
                using (Pen pen = new Pen(RectColor, RectWidth))
                {
                    e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
                }
            }
        }

        private void Arrow(Graphics g, Brush brush, int y, int direction)
        {
            int x = Width / 2;
            g.FillPolygon(brush, new[] { new Point(x - 4, y - 2 * direction), new Point(x + 4, y - 2 * direction), new Point(x, y + 3 * direction) });
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Y < BtnHeight)
            {
                ChangeValue(-SmallChange);
            }
            else if (e.Y >= Height - BtnHeight)
            {
                ChangeValue(SmallChange);
            }
            else if (thumbRect.Contains(e.Location))
            {
                dragOffset = e.Y - thumbRect.Top;
            }
            else
            {
                ChangeValue(e.Y < thumbRect.Top ? -LargeChange : LargeChange);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragOffset >= 0)
            {
                Rectangle track = trackRect;
                int free = Math.Max(track.Height - thumbRect.Height, 1);
                int span = Math.Max(Maximum - Minimum + 1 - LargeChange, 0);
                ChangeValue(Minimum + (e.Y - dragOffset - track.Top) * span / free - Value);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragOffset = -1;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            ChangeValue(-Math.Sign(e.Delta) * wheelStep);
        }

        private void ChangeValue(int delta)
        {
            int old = Value;
            Value = old + delta;
            if (Value != old && Scroll != null)
            {
                Scroll(this, EventArgs.Empty);
            }
        }
    }
}
