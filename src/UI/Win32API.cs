/*
 * Wraps user32 calls through P/Invoke for Windows Forms controls. The calls read and write the cue
 * banner (the grey prompt shown in an empty edit box), query and set scroll bar state, post
 * messages, beep, and check a control's scroll bar style bits. For a ComboBox, the cue banner
 * calls first fetch COMBOBOXINFO to reach the embedded edit window, because the messages target
 * that child. The structs and enums mirror native layouts and flag values for callers passing them
 * to the scroll functions.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GARDENIA.UI
{
    public static class Win32API
    {
        /// <summary>
        /// These are the edit control messages that set and get the cue banner text.
        /// </summary>
        private const int EM_SETCUEBANNER = 0x1501;
        private const int EM_GETCUEBANNER = 0x1502;

        public const int SB_THUMBTRACK = 5;   //用户拖动滚动条滑块位置

        public const int WM_HSCROLL = 276; //水平滚动栏消息值 276
        public const int WM_VSCROLL = 277;  //垂直滚动条消息值 277
        private const int WS_HSCROLL = 0x00100000;  //带水平滚动条窗口类型
        private const int WS_VSCROLL = 0x00200000;    //带垂直滚动条窗口类型
        private const int GWL_STYLE = (-16);    //用来获取窗口类型reserved number

        /// <summary>
        /// The SendMessage overloads differ only in parameter types: this one marshals the text as
        /// a wide string for setting, the StringBuilder one gives Windows a buffer to fill, and the
        /// IntPtr one takes raw values.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hWnd,
                int msg, int wParam, [MarshalAs(UnmanagedType.LPWStr)] string lParam);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SendMessage(IntPtr hwnd, int msg, StringBuilder wParam, int lParam);
        [DllImport("user32.dll")]
        private static extern bool GetComboBoxInfo(IntPtr hwnd, ref COMBOBOXINFO pcbi);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int MessageBeep(uint uType);

        [DllImport("user32.dll")]
        public static extern bool GetScrollInfo(IntPtr hwnd, int fnBar, ref SCROLLINFO lpsi);

        [DllImport("user32.dll")]
        public static extern int SetScrollInfo(IntPtr hwnd, int fnBar, [In] ref SCROLLINFO lpsi, bool fRedraw);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, long wParam, int lParam);


        [DllImport("user32.dll")]
        public static extern int GetScrollPos(int hwnd, int nBar);


        [DllImport("user32", CharSet = CharSet.Auto)]
        private extern static int GetWindowLong(IntPtr hwnd, int nIndex);


        /// <summary>
        /// Field order must match the native COMBOBOXINFO layout, and cbSize must hold the struct
        /// size before the call.
        /// </summary>
        private struct COMBOBOXINFO
        {
            public int cbSize;
            public RECT rcItem;
            public RECT rcButton;
            public IntPtr stateButton;
            public IntPtr hwndCombo;
            public IntPtr hwndItem;
            public IntPtr hwndList;
        }

        /// <summary>
        /// 矩形大小（The rect size）
        /// </summary>
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// 滚动条结构体（Scroll bar structure)
        /// </summary>
        public struct SCROLLINFO
        {
            /// <summary>
            /// 参数大小（Parameter size）
            /// </summary>
            public uint cbSize;
            /// <summary>
            /// 验证哪些参数可用（Validation parameters of availability）
            /// </summary>
            public uint fMask;
            /// <summary>
            /// 滚动条位置的最小值（The scrollbar position minimum）
            /// </summary>
            public Int32 nMin;
            /// <summary>
            /// 滚动条位置最大值（Scroll bar position of the maximum）
            /// </summary>
            public Int32 nMax;
            /// <summary>
            /// 滚动条滚动一页（Scroll bar scrolls one page）
            /// </summary>
            public uint nPage;
            /// <summary>
            /// 滚动条位置（Scroll bar position）
            /// </summary>
            public Int32 nPos;
            /// <summary>
            /// 滚动条位置拖动（Scrollbar position drag）
            /// </summary>
            public Int32 nTrackPos;
        }

        /// <summary>
        /// 滚动条方向枚举类型（Scroll bar direction）
        /// </summary>
        public enum ScrollBarDirection
        {
            SB_HORZ = 0,
            SB_VERT = 1,
            SB_CTL = 2,
            SB_BOTH = 3,
        }

        /// <summary>
        /// 滚动条参数（The scroll bar parameters）
        /// </summary>
        public enum ScrollInfoMask
        {
            SIF_RANGE = 0x0001,
            SIF_PAGE = 0x0002,
            SIF_POS = 0x0004,
            SIF_DISABLENOSCROLL = 0x0008,
            SIF_TRACKPOS = 0x0010,
            /// <summary>
            /// SIF_ALL combines range, page, position and track position but not
            /// SIF_DISABLENOSCROLL, so its value is 0x17.
            /// </summary>
            SIF_ALL = SIF_RANGE | SIF_PAGE | SIF_POS | SIF_TRACKPOS,
        }


        public enum fMask
        {
            SIF_ALL = 0,
            SIF_DISABLENOSCROLL = 16,
            SIF_PAGE = 2,
            SIF_POS = 4,
            SIF_RANGE = 1,
            SIF_TRACKPOS = 8,
        }

        public enum fnBar
        {
            SB_HORZ = 0,
            SB_VERT = 1,
            SB_CTL = 2,
        }

        /// <summary>
        /// 滚动条结构体（Scroll bar structure)
        /// </summary>
        public struct tagSCROLLINFO
        {
            /// <summary>
            /// Has the same field layout as SCROLLINFO, so either can be marshaled as the native
            /// structure.
            /// </summary>
            public uint cbSize;
            public uint fMask;
            public Int32 nMin;
            public Int32 nMax;
            public uint nPage;
            public Int32 nPos;
            public Int32 nTrackPos;
        }

        public static void SetCueText(Control control, string text)
        {



            // For a ComboBox the banner goes to hwndItem, its edit child; other controls get the
            // message on their own handle, which takes effect for edit controls such as a TextBox.
            if (control is ComboBox)
            {
                // Set the cue banner on the Edit control portion of the combobox           
                SendMessage(GetComboBoxInfo(control).hwndItem, EM_SETCUEBANNER, 0, text);



            }
            else
            {
                // Set the cue banner on the control
                SendMessage(control.Handle, EM_SETCUEBANNER, 0, text);
            }
        }

        private static COMBOBOXINFO GetComboBoxInfo(Control control)
        {
            COMBOBOXINFO cBoxInfo = new COMBOBOXINFO();
            // Windows checks cbSize against the struct size, so it is filled in before
            // GetComboBoxInfo runs.
            cBoxInfo.cbSize = Marshal.SizeOf(cBoxInfo);
            GetComboBoxInfo(control.Handle, ref cBoxInfo);

            return cBoxInfo;
        }
        public static string GetCueText(Control control)
        {
            // s.Capacity is sent as the buffer length in characters, so the returned text is
            // limited to what fits in the builder's current capacity.
            StringBuilder s = new StringBuilder();

            if (control is ComboBox)
            {
                // Create COMBOBOXINFO object
                COMBOBOXINFO comboBoxInfo = new COMBOBOXINFO();
                // Assign size of structure
                comboBoxInfo.cbSize = Marshal.SizeOf(comboBoxInfo);
                // Get the comboBox info
                GetComboBoxInfo(control.Handle, ref comboBoxInfo);
                // Get the cue banner from the Edit control portion of the combobox          
                SendMessage(comboBoxInfo.hwndItem, EM_GETCUEBANNER, s, s.Capacity);

            }
            else
            {
                // Get the cue banner from the control
                SendMessage(control.Handle, EM_GETCUEBANNER, s, s.Capacity);
            }

            return s.ToString();
        }


        public static int MakeLong(short lowPart, short highPart)
        {
            // lowPart goes through ushort so a negative value does not spread its sign into the
            // high word: MakeLong(5, 2) is 0x00020005 and MakeLong(-1, 0) is 65535.
            return (int)(((ushort)lowPart) | (uint)(highPart << 16));
        }


        internal static bool IsVerticalScrollBarVisible(Control ctrl)
        {
            // Reading Handle on a control that has none would create the window, so such a control
            // reports no scroll bar instead.
            if (!ctrl.IsHandleCreated)
            {
                return false;
            }
            // Checks the WS_VSCROLL bit of the style returned for GWL_STYLE.
            return ((GetWindowLong(ctrl.Handle, GWL_STYLE) & WS_VSCROLL) != 0);
        }
        internal static bool IsHorizontalScrollBarVisible(Control ctrl)
        {
            if (!ctrl.IsHandleCreated)
            {
                return false;
            }
            // Makes the same check with WS_HSCROLL for the horizontal bar.
            return ((GetWindowLong(ctrl.Handle, GWL_STYLE) & WS_HSCROLL) != 0);
        }
    }
}
