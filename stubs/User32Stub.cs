// Stand-in for the Windows user32.dll under Mono: libuser32.so (user32.c) hands SendMessage,
// GetScrollPos and GetWindowRect here, and each answers from the Mono control that the handle
// names. Mono keeps a ListView's header and scroll bars in private fields, read by reflection.
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace User32Stub
{
    public static class User32
    {
        private const int LVM_FIRST = 0x1000;
        private const int LVM_SCROLL = LVM_FIRST + 20;
        private const int LVM_GETHEADER = LVM_FIRST + 31;
        private const int LVM_GETCOLUMNORDERARRAY = LVM_FIRST + 59;
        private const int WM_VSCROLL = 0x0115;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int SB_PAGEUP = 2, SB_PAGEDOWN = 3, SB_TOP = 6, SB_BOTTOM = 7;
        private const int VK_DOWN = 0x28;

        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        private static T Field<T>(Control control, string name) where T : class
        {
            for (Type t = control.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Private | BindingFlags.DeclaredOnly);
                if (f != null)
                    return f.GetValue(control) as T;
            }
            return null;
        }

        private static ScrollBar Bar(Control control, int bar)
        {
            return Field<ScrollBar>(control, bar == 0 ? "h_scroll" : "v_scroll");
        }

        /// <summary>
        /// A Details list scrolls vertically by whole rows, as on Windows: the row height; else 1.
        /// </summary>
        private static int Row(Control control)
        {
            ListView list = control as ListView;
            return list != null && list.View == View.Details && list.Items.Count > 0 ? Math.Max(1, list.Items[0].Bounds.Height) : 1;
        }

        /// <summary>
        /// Moves a scroll bar to a whole step, or to the end of its range, which shows the last row
        /// whole (Mono takes back a value past its range); the list follows the bar's value.
        /// </summary>
        private static void ScrollTo(ScrollBar bar, int value, int step = 1)
        {
            if (bar == null || !bar.Visible)
                return;
            int last = Math.Max(bar.Minimum, bar.Maximum - bar.LargeChange + 1);
            bar.Value = Math.Max(bar.Minimum, Math.Min(last, value / step * step));
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
                return IntPtr.Zero;
            int w = unchecked((int)wParam.ToInt64()), l = unchecked((int)lParam.ToInt64());
            IntPtr result = IntPtr.Zero;
            ListView list = control as ListView;
            if (list != null && msg == LVM_GETCOLUMNORDERARRAY && w == list.Columns.Count)
            {
                int[] order = new int[w];
                foreach (ColumnHeader column in list.Columns)
                    order[column.DisplayIndex] = column.Index;
                Marshal.Copy(order, 0, lParam, w);
                result = new IntPtr(1);
            }
            else if (list != null && msg == LVM_GETHEADER)
            {
                Control header = Field<Control>(list, "header_control");
                result = header != null ? header.Handle : IntPtr.Zero;
            }
            else if (msg == LVM_SCROLL)
            {
                ScrollBar h = Bar(control, 0), v = Bar(control, 1);
                int row = Row(control);
                if (h != null && w != 0)
                    ScrollTo(h, h.Value + w);
                if (v != null && l != 0)
                    ScrollTo(v, v.Value + (int)Math.Round((double)l / row) * row, row);
                result = new IntPtr(1);
            }
            else if (msg == WM_VSCROLL && Bar(control, 1) != null)
            {
                ScrollBar v = Bar(control, 1);
                int row = Row(control), page = Math.Max(row, v.LargeChange / row * row);
                if (w == SB_PAGEUP || w == SB_PAGEDOWN)
                    ScrollTo(v, v.Value + (w == SB_PAGEUP ? -page : page), row);
                else if (w == SB_TOP || w == SB_BOTTOM)
                    ScrollTo(v, w == SB_TOP ? v.Minimum : v.Maximum, row);
            }
            else if (msg == WM_SYSKEYDOWN && w == VK_DOWN && control is DateTimePicker)
            {
                MethodInfo open = typeof(DateTimePicker).GetMethod("DropDownMonthCalendar", Private);
                if (open != null)
                    open.Invoke(control, null);
            }
            // As on Windows, the message also reaches the control's own WndProc.
            Message m = Message.Create(hWnd, msg, wParam, lParam);
            object[] args = { m };
            typeof(Control).GetMethod("WndProc", Private).Invoke(control, args);
            return result;
        }

        /// <summary>
        /// Bar 0 is the horizontal bar and bar 1 the vertical one; a hidden bar stands at 0.
        /// </summary>
        public static int GetScrollPos(IntPtr hWnd, int nBar)
        {
            Control control = Control.FromHandle(hWnd);
            ScrollBar bar = control != null ? Bar(control, nBar) : null;
            return bar != null && bar.Visible ? bar.Value : 0;
        }

        /// <summary>
        /// Writes the control's screen rectangle as left, top, right, bottom.
        /// </summary>
        public static int GetWindowRect(IntPtr hWnd, IntPtr rect)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
                return 0;
            Rectangle r = control.Parent != null ? control.Parent.RectangleToScreen(control.Bounds) : control.Bounds;
            Marshal.Copy(new[] { r.Left, r.Top, r.Right, r.Bottom }, 0, rect, 4);
            return 1;
        }
    }
}
