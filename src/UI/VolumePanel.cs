/*
 * Draws one volume as a row: the tag in the left 44 px, a mute box in the next 22 px, a level bar,
 * and the number in the right 30 px. The user can change the volume with the mouse. Binding
 * attaches a ShortParam and a BoolParam; with no mute bound, the box is neither drawn nor
 * clickable. Clicking the box toggles mute.value and raises MuteChanged. Other clicks and
 * left-button drags set the volume from x through LevelBar.ValueAt, and the wheel steps it through
 * LevelBar.Step, each followed by a repaint. All input is ignored while canBeChanged is false.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GARDENIA.Core;

namespace GARDENIA.UI
{
    /// <summary>
    /// One volume: its tag, a mute box, the level bar (click, drag or wheel; never above
    /// upperLimit) and the value.
    /// </summary>
    public class VolumePanel : Control
    {
        private const int TagWidth = 44;
        private const int MuteWidth = 22;
        private const int ValueWidth = 30;
        private ShortParam volume;
        private BoolParam mute;
        private short _upperLimit = 100;

        public event EventHandler MuteChanged;

        public VolumePanel()
        {
            // ResizeRedraw matters because muteRect and barRect are computed from the current
            // Width and Height on every paint.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
                | ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint, true);
            ForeColor = Color.White;
        }

        public bool canBeChanged { get; set; }

        public string tag
        {
            get { return Text; }
            set { Text = value; Invalidate(); }
        }

        public short upperLimit
        {
            get { return _upperLimit; }
            set { _upperLimit = value; Invalidate(); }
        }

        public void Binding(ShortParam volume_, BoolParam mute_)
        {
            volume = volume_;
            mute = mute_;
            Invalidate();
        }

        /// <summary>
        /// Only repaints, because OnPaint reads volume.v and mute.value directly.
        /// </summary>
        public void UpdateUIFromData()
        {
            Invalidate();
        }

        private Rectangle muteRect
        {
            // The box is 18 px wide, leaving a 4 px gap before the bar at x 66; for example,
            // Height 24 gives a box 17 px tall starting at y 3.
            get { return new Rectangle(TagWidth, 3, MuteWidth - 4, Height - 7); }
        }

        private Rectangle barRect
        {
            // For example, Width 200 gives a bar from x 66 that is 104 px wide; a very narrow
            // control still gets a 1 px bar.
            get { return new Rectangle(TagWidth + MuteWidth, Height / 2 - 3, Math.Max(Width - TagWidth - MuteWidth - ValueWidth, 1), 6); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, tag, Font, new Rectangle(0, 0, TagWidth, Height), ForeColor, TextFormatFlags.VerticalCenter);
            if (mute != null)
            {
                e.Graphics.FillRectangle(mute.value ? Brushes.OrangeRed : Brushes.DimGray, muteRect);
                TextRenderer.DrawText(e.Graphics, "M", Font, muteRect, Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
            // While muted, the bar is drawn as not changeable, but clicks, drags and the wheel
            // still change the volume.
            LevelBar.Paint(e.Graphics, barRect, volume, upperLimit, canBeChanged && (mute == null || !mute.value));
            TextRenderer.DrawText(e.Graphics, volume == null ? string.Empty : volume.v.ToString(), Font,
                new Rectangle(Width - ValueWidth, 0, ValueWidth, Height), ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Right);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!canBeChanged)
            {
                return;
            }
            // The mute box is tested first, so a click on it never moves the volume.
            if (mute != null && muteRect.Contains(e.Location))
            {
                mute.value = !mute.value;
                Invalidate();
                // Raised after the flip, so handlers read the new mute.value.
                if (MuteChanged != null)
                {
                    MuteChanged(this, EventArgs.Empty);
                }
            }
            else
            {
                SetFromX(e.X);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Drags that start over the tag, more than 4 px left of the bar, do not change the
            // volume.
            if (canBeChanged && e.Button == MouseButtons.Left && e.X >= barRect.Left - 4)
            {
                SetFromX(e.X);
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (canBeChanged && volume != null)
            {
                LevelBar.Step(volume, e.Delta, upperLimit);
                Invalidate();
            }
        }

        private void SetFromX(int x)
        {
            // canBeChanged is not checked here; both callers check it before calling.
            if (volume != null)
            {
                volume.v = LevelBar.ValueAt(barRect, x, volume, upperLimit);
                Invalidate();
            }
        }
    }
}
