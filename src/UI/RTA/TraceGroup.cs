/*
 * Shows one reference-trace group as a row of controls: a gtCheckBox that toggles whether the
 * group is shown, and four RTARadio buttons that pick the group's current trace, indices 0 to 3.
 * UpdateGroupTraceUI copies a TraceGroupBase's trace validity, current index and show flag into
 * these controls. Selecting a radio that way raises no index event. User actions flow the other
 * way: the switch raises GroupShowChangedHandler, and a newly checked radio raises
 * GroupCurrIndexChangedHandler. Clicking an already checked radio turns the switch on and reports
 * show. Hovering a radio shows that trace's details in a tooltip, and isActive marks one
 * TraceGroup per parent with a green underline.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using GARDENIA.RTA.Core;

namespace GARDENIA.UI.RTA
{
    public class TraceGroup : UserControl
    {
        public TraceGroup()
        {
            // InitializeComponent creates and places the child controls before Init wires the
            // handlers. As a result, the Checked and isChecked values it sets never reach this
            // control's handlers.
            InitializeComponent();
            this.Init();
        }

        #region 公共方法

        private void Init()
        {
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.Selectable, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = Color.Transparent;
            

            // The group A images are the default until the group property assigns another set.
            chkBoxSwitch.backNormal = Properties.Resources.group_a_unchecked;
            chkBoxSwitch.backHover = Properties.Resources.group_a_unchecked;
            chkBoxSwitch.backPressed = Properties.Resources.group_a_checked;
            chkBoxSwitch.backDisabled = Properties.Resources.group_a_unchecked;
            chkBoxSwitch.CheckedChanged += chkBoxSwitch_CheckedChanged;
            // All four radios share each handler; the handlers find the index by comparing the
            // sender with each radio field.
            this.rdoTrace0.CheckedChanged += rdoTrace_CheckedChanged;
            this.rdoTrace1.CheckedChanged += rdoTrace_CheckedChanged;
            this.rdoTrace2.CheckedChanged += rdoTrace_CheckedChanged;
            this.rdoTrace3.CheckedChanged += rdoTrace_CheckedChanged;

            // Actived is a plain delegate field, so += combines handlers just as it would for an
            // event.
            this.rdoTrace0.Actived += Group_Actived;
            this.rdoTrace1.Actived += Group_Actived;
            this.rdoTrace2.Actived += Group_Actived;
            this.rdoTrace3.Actived += Group_Actived;

            // MouseHover and MouseLeave drive the trace tooltip.
            this.rdoTrace0.MouseHover += MouseHoverTrace;
            this.rdoTrace1.MouseHover += MouseHoverTrace;
            this.rdoTrace2.MouseHover += MouseHoverTrace;
            this.rdoTrace3.MouseHover += MouseHoverTrace;

            this.rdoTrace0.MouseLeave += MouseLeaveTrace;
            this.rdoTrace1.MouseLeave += MouseLeaveTrace;
            this.rdoTrace2.MouseLeave += MouseLeaveTrace;
            this.rdoTrace3.MouseLeave += MouseLeaveTrace;

            this.toolTip.ToolTipIcon = ToolTipIcon.Info;
        }

        #endregion 公共方法

        #region 事件与回调函数

        /// <summary>
        /// Public delegate fields, so handlers receive plain EventArgs and must cast them. This one
        /// gets ShowChangedEventArgs with this group's id and the switch state.
        /// </summary>
        public EventHandler GroupShowChangedHandler;

        /// <summary>
        /// Receives GroupCurrIndexChangedEventArgs whenever a radio's Checked property turns it on.
        /// </summary>
        public EventHandler GroupCurrIndexChangedHandler;

        #endregion 事件与回调函数

        #region 组件私有方法

        /// <summary>
        /// 组显示/隐藏状态发生变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkBoxSwitch_CheckedChanged(object sender, EventArgs e)
        {
            // Reports the switch's new isChecked state with this group's id; nothing happens if no
            // handler is attached.
            if (GroupShowChangedHandler != null)
            {
                GroupShowChangedHandler(this, new ShowChangedEventArgs(this._group, chkBoxSwitch.isChecked));
            }
        }

        /// <summary>
        /// 当前组激活
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Group_Actived(object sender, EventArgs e)
        {
            // Reached when an already checked radio is clicked again. The switch is turned on and
            // show is reported, so re-picking the current trace also makes the group visible. The
            // switch is left unchanged when no handler is attached.
            if (GroupShowChangedHandler != null)
            {
                chkBoxSwitch.isChecked = true;
                GroupShowChangedHandler(this, new ShowChangedEventArgs(this._group, chkBoxSwitch.isChecked));
            }
        }

        /// <summary>
        /// One tooltip per group, shown directly from the hover handler instead of through
        /// SetToolTip.
        /// </summary>
        private ToolTip toolTip = new ToolTip();

        private void MouseHoverTrace(object sender, EventArgs e)
        {
            RTARadio rdo = sender as RTARadio;
            // Stays 0 if the sender matches none of the four radios.
            int newIndex = 0;
            if (rdo.Equals(this.rdoTrace0))
            {
                newIndex = 0;
            }
            else if (rdo.Equals(this.rdoTrace1))
            {
                newIndex = 1;
            }
            else if (rdo.Equals(this.rdoTrace2))
            {
                newIndex = 2;
            }
            else if (rdo.Equals(this.rdoTrace3))
            {
                newIndex = 3;
            }

            // Nothing is shown until UpdateGroupTraceUI has stored a group, and invalid traces
            // show no tooltip. The text is whatever the trace's ToString returns.
            if (this.trace_group != null)
            {
                RefTraceInfoBase ti = this.trace_group.GetTrace(newIndex);
                if (ti.isValid)
                {
                    toolTip.ToolTipTitle = "参考曲线信息";
                    toolTip.Show(ti.ToString(), rdo);
                }
            }
        }

        private void MouseLeaveTrace(object sender, EventArgs e)
        {
            RTARadio rdo = sender as RTARadio;
            // Hides the tooltip shown for this radio once the pointer leaves it.
            this.toolTip.Hide(rdo);
        }

        private void rdoTrace_CheckedChanged(object sender, EventArgs e)
        {
            RTARadio rdo = sender as RTARadio;
            // Unchecked radios are ignored. Because siblings are cleared without events, each
            // selection change produces one call here, from the newly checked radio.
            if (rdo.isChecked)
            {
                int newIndex = 0;
                if (rdo.Equals(this.rdoTrace0))
                {
                    newIndex = 0;
                }
                else if (rdo.Equals(this.rdoTrace1))
                {
                    newIndex = 1;
                }
                else if (rdo.Equals(this.rdoTrace2))
                {
                    newIndex = 2;
                }
                else if (rdo.Equals(this.rdoTrace3))
                {
                    newIndex = 3;
                }

                if (GroupCurrIndexChangedHandler != null)
                {
                    GroupCurrIndexChangedHandler(this, new GroupCurrIndexChangedEventArgs(this._group, newIndex));
                }
            }
        }

        #endregion 组件私有方法

        #region 组件私有变量

        /// <summary>
        /// 组标识
        /// </summary>
        private RefTraceGroupNum _group;

        /// <summary>
        /// 组是否处在激活状态.激活状态的组由UI设置状态.一旦显示点击此组.
        /// </summary>
        private bool _isActive = false;

        /// <summary>
        /// 关联的组
        /// </summary>
        private TraceGroupBase trace_group;

        /// <summary>
        /// Green pen 2 pixels wide for the active underline; it is disposed in Dispose.
        /// </summary>
        private Pen active_pen = new Pen(Color.FromArgb(51, 255, 64), 2);

        #endregion 组件私有变量

        #region 属性

        /// <summary>
        /// 此组有的标识
        /// </summary>
        public RefTraceGroupNum group
        {
            get
            {
                return this._group;
            }
            set
            {
                // Each of groups A to E gets its own switch images. Any other value keeps the
                // current images but is still stored and sent in later events.
                switch (value)
                {
                    case RefTraceGroupNum.GroupA:
                        this.chkBoxSwitch.backNormal = Properties.Resources.group_a_unchecked;
                        this.chkBoxSwitch.backHover = Properties.Resources.group_a_unchecked;
                        this.chkBoxSwitch.backPressed = Properties.Resources.group_a_checked;
                        this.chkBoxSwitch.backDisabled = Properties.Resources.group_a_unchecked; ;
                        break;
                    case RefTraceGroupNum.GroupB:
                        this.chkBoxSwitch.backNormal = Properties.Resources.group_b_unchecked;
                        this.chkBoxSwitch.backHover = Properties.Resources.group_b_unchecked;
                        this.chkBoxSwitch.backPressed = Properties.Resources.group_b_checked;
                        this.chkBoxSwitch.backDisabled = Properties.Resources.group_b_unchecked; ;
                        break;
                    case RefTraceGroupNum.GroupC:
                        this.chkBoxSwitch.backNormal = Properties.Resources.group_c_unchecked;
                        this.chkBoxSwitch.backHover = Properties.Resources.group_c_unchecked;
                        this.chkBoxSwitch.backPressed = Properties.Resources.group_c_checked;
                        this.chkBoxSwitch.backDisabled = Properties.Resources.group_c_unchecked; ;
                        break;
                    case RefTraceGroupNum.GroupD:
                        this.chkBoxSwitch.backNormal = Properties.Resources.group_d_unchecked;
                        this.chkBoxSwitch.backHover = Properties.Resources.group_d_unchecked;
                        this.chkBoxSwitch.backPressed = Properties.Resources.group_d_checked;
                        this.chkBoxSwitch.backDisabled = Properties.Resources.group_d_unchecked; ;
                        break;
                    case RefTraceGroupNum.GroupE:
                        this.chkBoxSwitch.backNormal = Properties.Resources.group_e_unchecked;
                        this.chkBoxSwitch.backHover = Properties.Resources.group_e_unchecked;
                        this.chkBoxSwitch.backPressed = Properties.Resources.group_e_checked;
                        this.chkBoxSwitch.backDisabled = Properties.Resources.group_e_unchecked; ;
                        break;
                }
                // Stored after the images are swapped, then the switch repaints once with the new
                // set.
                this._group = value;
                this.chkBoxSwitch.Invalidate();
                this.chkBoxSwitch.Update();
            }
        }

        /// <summary>
        /// UI上显示当前对象是否反映到UI上进行显示.如果关联的trace_group此属性是false.那么在此处同样是false.
        /// 即可见性.
        /// </summary>
        public bool isShowGroup
        {
            // Reads and writes the switch directly; there is no separate field behind this
            // property.
            get { return this.chkBoxSwitch.isChecked; }
            set { this.chkBoxSwitch.isChecked = value; }
        }

        #endregion 属性

        #region 重写方法
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            this.DrawBackground(e.Graphics);
        }

        #endregion 重写方法

        #region 绘图

        private void DrawBackground(Graphics g)
        {
            // A 2-pixel line centred on Height-2 stays inside the bottom edge. At the designed
            // 153x36 size it runs from (0,34) to (152,34).
            if (this._isActive)
            {
                Point p1 = new Point(0, this.Height - 2);
                Point p2 = new Point(this.Width - 1, p1.Y);
                g.DrawLine(this.active_pen, p1, p2);
            }
        }

        #endregion 绘图

        /// <summary>
        /// 组是否处于激活状态.
        /// </summary>
        public bool isActive
        {
            get { return this._isActive; }
            set
            {
                // Deactivating siblings first keeps at most one active TraceGroup per parent.
                // Their setter receives false, so it does not loop back here.
                if (value)
                {
                    this.UnactiveOtherGroup();
                }

                bool old = this._isActive;
                this._isActive = value;
                // Repaints only on a real change, so setting false on an inactive group draws
                // nothing.
                if (old != value)
                {
                    this.Invalidate();
                    this.Update();
                }
            }
        }

        private void UnactiveOtherGroup()
        {
            Control parentCtl = this.Parent;
            if (parentCtl != null && parentCtl.HasChildren)
            {
                foreach (Control ctl in parentCtl.Controls)
                {
                    if (ctl != this && ctl is TraceGroup)
                    {
                        TraceGroup tg = ctl as TraceGroup;
                        if (tg.isActive)
                        {
                            tg.isActive = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// UI设置当前曲线索引号.设置.Check对应的索引号选择框.
        /// </summary>
        public int currTraceIndex
        {
            set
            {
                // Uses Check, which clears the other radios without raising CheckedChanged, so
                // setting the index from code never raises GroupCurrIndexChangedHandler. Values
                // outside 0 to 3 are ignored, and the property has no getter.
                switch (value)
                {
                    case 0:
                        this.rdoTrace0.Check();
                        break;
                    case 1:
                        this.rdoTrace1.Check();
                        break;
                    case 2:
                        this.rdoTrace2.Check();
                        break;
                    case 3:
                        this.rdoTrace3.Check();
                        break;
                }
            }
        }

        /// <summary>
        /// 更新UI界面
        /// </summary>
        /// <param name="group"></param>
        public void UpdateGroupTraceUI(TraceGroupBase group)
        {
            // The assertion acts only in debug builds; otherwise a null group fails at
            // group.traces.
            System.Diagnostics.Debug.Assert(group != null);
            this.trace_group = group;
            // UpdateTraceIsValid ignores indices above 3, so only the first four traces reach the
            // UI.
            for (int i = 0; i < group.traces.Length; i++)
            {
                this.UpdateTraceIsValid(i, group.traces[i].isValid);
            }

            // Selection is applied after validity and before visibility. isActive is cleared last,
            // which repaints the underline away if it was shown.
            this.currTraceIndex = group.currIndex;

            this.isShowGroup = group.isShow;

            isActive = false;
        }

        /// <summary>
        /// 更新当前曲线是否有效
        /// </summary>
        /// <param name="isValid"></param>
        public void UpdateCurrTrace(bool isValid)
        {
            // Only the first checked radio, in order 0 to 3, is updated; if none is checked the
            // call has no effect.
            if (this.rdoTrace0.Checked)
            {
                this.rdoTrace0.isSignal = isValid;
            }
            else if (this.rdoTrace1.Checked)
            {
                this.rdoTrace1.isSignal = isValid;
            }
            else if (this.rdoTrace2.Checked)
            {
                this.rdoTrace2.isSignal = isValid;
            }
            else if (this.rdoTrace3.Checked)
            {
                this.rdoTrace3.isSignal = isValid;
            }
        }

        /// <summary>
        /// * 实际上是设定谱组trace是否有效.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="isValid"></param>
        private void UpdateTraceIsValid(int index, bool isValid)
        {
            // isSignal chooses between the radio's rta_trace_ok and rta_trace_ng image pairs.
            switch (index)
            {
                case 0:
                    this.rdoTrace0.isSignal = isValid;
                    break;
                case 1:
                    this.rdoTrace1.isSignal = isValid;
                    break;
                case 2:
                    this.rdoTrace2.isSignal = isValid;
                    break;
                case 3:
                    this.rdoTrace3.isSignal = isValid;
                    break;
                default:
                    break;
            }
        }

        private System.ComponentModel.IContainer components = null;

        private gtCheckBox chkBoxSwitch;

        private RTARadio rdoTrace0;

        private RTARadio rdoTrace1;

        private RTARadio rdoTrace2;

        private RTARadio rdoTrace3;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The tooltip and pen are created per instance by field initializers, so they are
            // released here together with components.
            if (disposing)
            {
                toolTip.Dispose();
                active_pen.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Radios sit at x = 50, 76, 102 and 128, each 24 pixels wide with a 2-pixel gap, to the
        /// right of the 48x32 switch. Because they share this control as Parent, RTARadio's sibling
        /// clearing makes them mutually exclusive.
        /// </summary>
        private void InitializeComponent()
        {
            this.rdoTrace3 = new RTARadio();
            this.rdoTrace2 = new RTARadio();
            this.rdoTrace1 = new RTARadio();
            this.rdoTrace0 = new RTARadio();
            this.chkBoxSwitch = new gtCheckBox();
            this.SuspendLayout();
            // 
            // rdoTrace3
            // 
            this.rdoTrace3.BackColor = Color.Transparent;
            this.rdoTrace3.Checked = false;
            this.rdoTrace3.CornerRadius = 5;
            this.rdoTrace3.isChecked = false;
            this.rdoTrace3.isSignal = false;
            this.rdoTrace3.Location = new Point(128, 4);
            this.rdoTrace3.Name = "rdoTrace3";
            this.rdoTrace3.nosignal_checked = Properties.Resources.rta_trace_ng_checked;
            this.rdoTrace3.nosignal_unchecked = Properties.Resources.rta_trace_ng_unchecked;
            this.rdoTrace3.signal_checked = Properties.Resources.rta_trace_ok_checked;
            this.rdoTrace3.signal_unchecked = Properties.Resources.rta_trace_ok_unchecked;
            this.rdoTrace3.Size = new Size(24, 24);
            this.rdoTrace3.TabIndex = 2;
            this.rdoTrace3.Text = "rtaRadio1";
            // 
            // rdoTrace2
            // 
            this.rdoTrace2.BackColor = Color.Transparent;
            this.rdoTrace2.Checked = false;
            this.rdoTrace2.CornerRadius = 5;
            this.rdoTrace2.isChecked = false;
            this.rdoTrace2.isSignal = false;
            this.rdoTrace2.Location = new Point(102, 4);
            this.rdoTrace2.Name = "rdoTrace2";
            this.rdoTrace2.nosignal_checked = Properties.Resources.rta_trace_ng_checked;
            this.rdoTrace2.nosignal_unchecked = Properties.Resources.rta_trace_ng_unchecked;
            this.rdoTrace2.signal_checked = Properties.Resources.rta_trace_ok_checked;
            this.rdoTrace2.signal_unchecked = Properties.Resources.rta_trace_ok_unchecked;
            this.rdoTrace2.Size = new Size(24, 24);
            this.rdoTrace2.TabIndex = 2;
            this.rdoTrace2.Text = "rtaRadio1";
            // 
            // rdoTrace1
            // 
            this.rdoTrace1.BackColor = Color.Transparent;
            this.rdoTrace1.Checked = false;
            this.rdoTrace1.CornerRadius = 5;
            this.rdoTrace1.isChecked = false;
            this.rdoTrace1.isSignal = false;
            this.rdoTrace1.Location = new Point(76, 4);
            this.rdoTrace1.Name = "rdoTrace1";
            this.rdoTrace1.nosignal_checked = Properties.Resources.rta_trace_ng_checked;
            this.rdoTrace1.nosignal_unchecked = Properties.Resources.rta_trace_ng_unchecked;
            this.rdoTrace1.signal_checked = Properties.Resources.rta_trace_ok_checked;
            this.rdoTrace1.signal_unchecked = Properties.Resources.rta_trace_ok_unchecked;
            this.rdoTrace1.Size = new Size(24, 24);
            this.rdoTrace1.TabIndex = 2;
            this.rdoTrace1.Text = "rtaRadio1";
            // 
            // rdoTrace0
            // 
            this.rdoTrace0.BackColor = Color.Transparent;
            this.rdoTrace0.Checked = false;
            this.rdoTrace0.CornerRadius = 5;
            this.rdoTrace0.isChecked = false;
            this.rdoTrace0.isSignal = false;
            this.rdoTrace0.Location = new Point(50, 4);
            this.rdoTrace0.Name = "rdoTrace0";
            this.rdoTrace0.nosignal_checked = Properties.Resources.rta_trace_ng_checked;
            this.rdoTrace0.nosignal_unchecked = Properties.Resources.rta_trace_ng_unchecked;
            this.rdoTrace0.signal_checked = Properties.Resources.rta_trace_ok_checked;
            this.rdoTrace0.signal_unchecked = Properties.Resources.rta_trace_ok_unchecked;
            this.rdoTrace0.Size = new Size(24, 24);
            this.rdoTrace0.TabIndex = 2;
            this.rdoTrace0.Text = "rtaRadio1";
            // 
            // chkBoxSwitch
            // 
            this.chkBoxSwitch.BackColor = Color.Transparent;
            this.chkBoxSwitch.backDisabled = Properties.Resources.group_a_unchecked;
            this.chkBoxSwitch.backHover = Properties.Resources.group_a_unchecked;
            this.chkBoxSwitch.backNormal = Properties.Resources.group_a_unchecked;
            this.chkBoxSwitch.backPressed = Properties.Resources.group_a_unchecked;
            this.chkBoxSwitch.Cursor = Cursors.Hand;
            this.chkBoxSwitch.isAutoCheck = true;
            this.chkBoxSwitch.isChecked = false;
            this.chkBoxSwitch.isShowCheckedBackWhenDisabled = false;
            this.chkBoxSwitch.isStretch = false;
            this.chkBoxSwitch.Location = new Point(0, 0);
            this.chkBoxSwitch.Name = "chkBoxSwitch";
            this.chkBoxSwitch.Size = new Size(48, 32);
            this.chkBoxSwitch.TabIndex = 0;
            this.chkBoxSwitch.userGDIPaint = false;
            // 
            // TraceGroup
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.Controls.Add(this.rdoTrace3);
            this.Controls.Add(this.rdoTrace2);
            this.Controls.Add(this.rdoTrace1);
            this.Controls.Add(this.rdoTrace0);
            this.Controls.Add(this.chkBoxSwitch);
            this.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.Margin = new Padding(3, 4, 3, 4);
            this.Name = "TraceGroup";
            this.Size = new Size(153, 36);
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Carries the group id and its new shown state for GroupShowChangedHandler.
    /// </summary>
    public class ShowChangedEventArgs : EventArgs
    {
        public RefTraceGroupNum _gn;

        public bool _isShow;

        public ShowChangedEventArgs(RefTraceGroupNum gn, bool isShow)
        {
            _gn = gn;
            _isShow = isShow;
        }
    }

    /// <summary>
    /// Carries the group id and the trace index, 0 to 3, that became current.
    /// </summary>
    public class GroupCurrIndexChangedEventArgs : EventArgs
    {
        public RefTraceGroupNum _gn;

        public int _currIndex;

        public GroupCurrIndexChangedEventArgs(RefTraceGroupNum gn, int currIndex)
        {
            _gn = gn;
            _currIndex = currIndex;
        }
    }
}
