using System;
using System.Drawing;
using System.Windows.Forms;

namespace GARDENIA.UI
{
    /// <summary>
    /// A user control with a title.
    /// </summary>
    public class gtUserControl : UserControl
    {
        public string title { get; set; }
    }

    /// <summary>
    /// A button drawn from its state images (normal, hover, pressed, disabled) with its text on top.
    /// </summary>
    public class gtButton : Control
    {
        private bool isHover;
        private bool isPressed;

        public gtButton()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
                | ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint, true);
        }

        public Image backNormal { get; set; }
        public Image backHover { get; set; }
        public Image backPressed { get; set; }
        public Image backDisabled { get; set; }
        /// <summary>
        /// The image fills the button; otherwise it is drawn at its own size, centred.
        /// </summary>
        public bool isStretch { get; set; }
        /// <summary>
        /// The text is drawn over the image.
        /// </summary>
        public bool userGDIPaint { get; set; }

        protected virtual Image currImage
        {
            get { return !Enabled ? backDisabled : isPressed ? backPressed : isHover ? backHover : backNormal; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Image image = currImage ?? backNormal;
            if (image != null)
            {
                Rectangle rect = isStretch ? ClientRectangle
                    : new Rectangle((Width - image.Width) / 2, (Height - image.Height) / 2, image.Width, image.Height);
                e.Graphics.DrawImage(image, rect);
            }
            if (userGDIPaint || image == null)
            {
                TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Enabled ? ForeColor : Color.Gray,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            isHover = true;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            isHover = isPressed = false;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            isPressed = e.Button == MouseButtons.Left;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            isPressed = false;
            Invalidate();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }
    }

    /// <summary>
    /// A gtButton that keeps a checked state, shown with the pressed image.
    /// </summary>
    public class gtCheckBox : gtButton
    {
        private bool _isChecked;

        public event EventHandler CheckedChanged;

        /// <summary>
        /// A click toggles the state.
        /// </summary>
        public bool isAutoCheck { get; set; }
        public bool isShowCheckedBackWhenDisabled { get; set; }

        public bool isChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    Invalidate();
                    if (CheckedChanged != null)
                    {
                        CheckedChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        protected override Image currImage
        {
            get
            {
                if (!Enabled)
                {
                    return isChecked && isShowCheckedBackWhenDisabled ? backPressed : backDisabled;
                }
                return isChecked ? backPressed : base.currImage;
            }
        }

        protected override void OnClick(EventArgs e)
        {
            if (isAutoCheck)
            {
                isChecked = !isChecked;
            }
            base.OnClick(e);
        }
    }

    public class gtLabel : Control
    {
        public enum AlignMent
        {
            Left,
            Center,
            Right
        }

        public gtLabel()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        public AlignMent alignment { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextFormatFlags flags = TextFormatFlags.VerticalCenter
                | (alignment == AlignMent.Right ? TextFormatFlags.Right : alignment == AlignMent.Center ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Left);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, flags);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }
    }

    /// <summary>
    /// A grid whose vertical scroll bar can be read, so a styled one can follow it.
    /// </summary>
    public class gtDataGridView : DataGridView
    {
        public ScrollBar VScrollbar
        {
            get { return VerticalScrollBar; }
        }
    }

    public static class gtMessageBox
    {
        public static DialogResult ShowMessage(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}
