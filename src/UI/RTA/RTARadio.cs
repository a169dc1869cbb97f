/*
 * Draws a small image-based radio button and tints it while the pointer hovers over it or presses
 * it. The image is one of four, picked from two flags: a checked flag and a signal flag. The mouse
 * handlers track a hover/press status and repaint, and the paint path reads that status after
 * drawing the image. Checking one instance through Checked, Check or UpdateCheck clears every
 * other RTARadio under the same Parent directly, without raising their events, so exclusivity
 * holds per parent container. Clicking an unchecked button checks it and raises CheckedChanged;
 * clicking an already checked one invokes the Actived delegate instead.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;

namespace GARDENIA.UI.RTA
{
    public class RTARadio : Control
    {
        #region 事件与回调函数

        /// <summary>
        /// Raised only by the Checked setter, and only when the stored value actually changes;
        /// isChecked, Check, Uncheck and UpdateCheck all change the state without raising it.
        /// </summary>
        public event EventHandler<System.EventArgs> CheckedChanged;

        #endregion 事件与回调函数

        /// <summary>
        /// Hover/press state, used only to choose the translucent overlay in PaintRdo.
        /// </summary>
        public enum BtnStatus
        {
            Normal = 0,
            MouseOver = 1,
            Pressed = 2,
            Disbaled = 3,
        }

        /// <summary>
        /// Set by the mouse handlers; Normal means no overlay is drawn.
        /// </summary>
        private BtnStatus status = BtnStatus.Normal;

        private static Color borderColor = Color.FromArgb(65, 157, 212);

        private static Color disabledColor = Color.FromArgb(204, 204, 204);

        private static Color normalColor = Color.FromArgb(225, 225, 225);

        private static Color overColor = Color.FromArgb(229, 241, 251);

        private static Color pressedColor = Color.FromArgb(204, 228, 247);

        /// <summary>
        /// These brushes and the pen are static, so one set is shared by every RTARadio instance.
        /// normalBrush and borderPen draw the fallback square when the matching image is null.
        /// </summary>
        private static Brush disabledBrush = new SolidBrush(disabledColor);

        private static Brush normalBrush = new SolidBrush(normalColor);

        private static Brush blackBrush = new SolidBrush(Color.Black);

        private static Pen borderPen = new Pen(borderColor);

        private static StringFormat sf = new StringFormat();

        /// <summary>
        /// Alpha 32 of 255 lightens the image slightly on hover; pressedBrush below darkens it with
        /// the same low alpha.
        /// </summary>
        private static Brush overBrush = new SolidBrush(Color.FromArgb(32, 255, 255, 255));

        private static Brush pressedBrush = new SolidBrush(Color.FromArgb(32, 64, 64, 64));

        #region 字段

        /// <summary>
        /// Corner radius in pixels of the hover/press overlay only; the images and the fallback
        /// square are drawn with square corners.
        /// </summary>
        private int _CornerRadius = 5;

        private bool _isChecked = false;

        /// <summary>
        /// Selects between the signal_* and nosignal_* image pairs when painting.
        /// </summary>
        private bool _isSignal = false;

        #endregion 字段

        public RTARadio()
        {
            InitializeComponent();
            // Init switches the control to user-drawn, double-buffered painting with a transparent
            // background and a default 24x24 size.
            this.Init();
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            this.PaintRdo(pe.Graphics);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            status = BtnStatus.MouseOver;
            this.Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            this.Cursor = System.Windows.Forms.Cursors.Arrow;
            status = BtnStatus.Normal;
            this.Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // While a button is held, the control keeps receiving moves outside its bounds.
            // Leaving them drops the status to Normal, and moving back in restores MouseOver
            // unless a press is still recorded.
            if (this.ClientRectangle.Contains(e.Location))
            {
                this.Cursor = System.Windows.Forms.Cursors.Hand;
                if (status != BtnStatus.Pressed)
                    status = BtnStatus.MouseOver;
            }
            else
            {
                this.Cursor = System.Windows.Forms.Cursors.Arrow;
                status = BtnStatus.Normal;
            }
            this.Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Any mouse button sets Pressed; the status is cleared again on release or when the
            // pointer leaves.
            status = BtnStatus.Pressed;
            this.Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // Releasing inside the bounds returns to the hover look, and releasing outside returns
            // to Normal. The check change itself happens in OnClick, not here.
            if (this.ClientRectangle.Contains(e.Location))
            {
                this.Cursor = System.Windows.Forms.Cursors.Hand;
                status = BtnStatus.MouseOver;
            }
            else
            {
                this.Cursor = System.Windows.Forms.Cursors.Arrow;
                status = BtnStatus.Normal;
            }
            this.Invalidate();
            Invalidate();
        }

        private void Init()
        {
            // UserPaint with AllPaintingInWmPaint leaves all drawing to PaintRdo.
            // SupportsTransparentBackColor must be on before BackColor can be Transparent, and
            // ResizeRedraw repaints on every size change.
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.Selectable, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = Color.Transparent;
            this.Size = new Size(24, 24);
        }

        #region 属性

        /// <summary>
        /// Sets the flag directly: no sibling is cleared and CheckedChanged is not raised. Update
        /// forces the repaint to happen now instead of at the next idle paint.
        /// </summary>
        public bool isChecked
        {
            get { return _isChecked; }
            set
            {
                if (value != _isChecked)
                {
                    _isChecked = value;
                    this.Invalidate();
                    this.Update();
                }
            }
        }

        /// <summary>
        /// Changing the flag swaps which image pair PaintRdo uses. Like isChecked, it repaints at
        /// once and only when the value changes.
        /// </summary>
        public bool isSignal
        {
            get { return _isSignal; }
            set
            {
                if (value != _isSignal)
                {
                    _isSignal = value;
                    this.Invalidate();
                    this.Update();
                }
            }
        }

        /// <summary>
        /// Any of these four images may be null; PaintRdo then draws a light grey square with a
        /// blue border in its place.
        /// </summary>
        public Image nosignal_checked { get; set; }

        public Image nosignal_unchecked { get; set; }

        public Image signal_checked { get; set; }

        public Image signal_unchecked { get; set; }

        #endregion 属性

        #region MyRegion

        private void PaintRdo(Graphics g)
        {
            // The shrunken rectangle is for outline drawing, because DrawRectangle covers Width+1
            // by Height+1 pixels. For a 24x24 control rc becomes 23x23, so the border lands on
            // pixels 0 through 23, inside the client area. Images still use the full
            // ClientRectangle.
            Rectangle rc = this.ClientRectangle;

            rc.Width -= 1;
            rc.Height -= 1;

            // Four cases come from the two flags: signal and checked, signal and unchecked,
            // nosignal and checked, nosignal and unchecked. Each falls back to the same square
            // when its image is missing.
            if (_isSignal)
            {
                if (_isChecked)
                {
                    if (this.signal_checked != null)
                    {
                        g.DrawImage(this.signal_checked, this.ClientRectangle);
                    }
                    else
                    {
                        g.FillRectangle(normalBrush, rc);
                        g.DrawRectangle(borderPen, rc);
                    }
                }
                else
                {
                    if (this.signal_unchecked != null)
                    {
                        g.DrawImage(this.signal_unchecked, this.ClientRectangle);
                    }
                    else
                    {
                        g.FillRectangle(normalBrush, rc);
                        g.DrawRectangle(borderPen, rc);
                    }
                }
            }
            else
            {
                if (_isChecked)
                {
                    if (this.nosignal_checked != null)
                    {
                        g.DrawImage(this.nosignal_checked, this.ClientRectangle);
                    }
                    else
                    {
                        g.FillRectangle(normalBrush, rc);
                        g.DrawRectangle(borderPen, rc);
                    }
                }
                else
                {
                    if (this.nosignal_unchecked != null)
                    {
                        g.DrawImage(this.nosignal_unchecked, this.ClientRectangle);
                    }
                    else
                    {
                        g.FillRectangle(normalBrush, rc);
                        g.DrawRectangle(borderPen, rc);
                    }
                }
            }

            // The overlay is painted after the image so that it tints it; Normal draws nothing
            // here.
            if (this.status == BtnStatus.MouseOver)
            {
                FillRoundedRect(g, rc, overBrush);
            }
            else if (this.status == BtnStatus.Pressed)
            {
                FillRoundedRect(g, rc, pressedBrush);
            }
        }

        #endregion MyRegion

        #region 绘图方法

        /// <summary>
        /// 填充圆角矩形
        /// </summary>
        /// <param name="g">GDI+ Graphics对象</param>
        /// <param name="rect">要填充的矩形区域</param>
        private void FillRoundedRect(Graphics g, Rectangle rect, Brush brush)
        {
            // RoundRectangle builds the rounded outline from rect and the current corner radius,
            // and the path is disposed right after filling.
            Utility.RoundRectangle roundRect = new Utility.RoundRectangle(rect, _CornerRadius);
            using (GraphicsPath path = roundRect.ToGraphicsBezierPath())
            {
                g.FillPath(brush, path);
            }
        }

        #endregion 绘图方法

        #region 公共方法
        /// <summary>
        /// 圆角半径
        /// </summary>
        public int CornerRadius
        {
            // There is no range check. The value is read at each overlay paint, but setting it
            // does not repaint by itself.
            get { return _CornerRadius; }
            set { _CornerRadius = value; }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            
            // When unchecked, setting Checked clears the siblings and raises CheckedChanged. When
            // already checked, the state stays the same and the Actived delegate is invoked, so a
            // repeat click is still reported.
            if (!this.Checked)
            {
                this.Checked = true;
            }
            else
            {
                if (this.Actived != null)
                {
                    this.Actived(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 取消同一组合框的其他对象的选中
        /// </summary>
        private void UnCheckOtherRdoBox()
        {
            // Only RTARadio controls sharing this Parent are affected, and radios in other
            // containers keep their state. Siblings have their field cleared and repaint at once,
            // but they do not raise CheckedChanged.
            Control ctrlParent = this.Parent;
            if (ctrlParent != null && ctrlParent.HasChildren)
            {
                foreach (Control ctl in ctrlParent.Controls)
                {
                    if (ctl != this && ctl is RTARadio)
                    {
                        RTARadio rdo = ctl as RTARadio;
                        rdo._isChecked = false;
                        rdo.Invalidate();
                        rdo.Update();
                    }
                }
            }
        }

        public void Check()
        {
            // Returns early when already checked, so siblings are cleared only on a real change;
            // no event is raised either way.
            if (_isChecked)
            {
                return;
            }

            UnCheckOtherRdoBox();
            this._isChecked = true;
            this.Invalidate();
            this.Update();
        }

        public void Uncheck()
        {
            if (!_isChecked)
            {
                return;
            }
            // Does not touch siblings, so after Uncheck no button in the container may be checked.
            _isChecked = false;
            this.Invalidate();
            this.Update();
        }

        /// <summary>
        /// Acts like Check and Uncheck combined: siblings are cleared only when turning on, and no
        /// event is raised.
        /// </summary>
        public void UpdateCheck(bool check)
        {
            if (check != _isChecked)
            {
                if (check)
                {
                    UnCheckOtherRdoBox();
                }

                _isChecked = check;
                this.Invalidate();
                this.Update();
            }
        }

        /// <summary>
        /// 指示是否通过设置按键属性来引发CheckChanged事件.
        /// </summary>
        public bool Checked
        {
            get { return _isChecked; }
            set
            {
                // Siblings are cleared whenever true is assigned, even if this button was already
                // checked. The event below fires only when this button's own value changed, for
                // example from false to true.
                if (value)
                {
                    UnCheckOtherRdoBox();
                }
                bool prevCheck = _isChecked;
                _isChecked = value;
                this.Invalidate();
                this.Update();
                if (prevCheck != _isChecked)
                {
                    if (this.CheckedChanged != null)
                    {
                        this.CheckedChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// A public delegate field rather than an event; OnClick invokes it when a checked button
        /// is clicked again.
        /// </summary>
        public EventHandler Actived;

        #endregion 公共方法

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            // The static brushes and pen belong to the class, not the instance, and are not
            // disposed here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
