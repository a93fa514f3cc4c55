/*
 * Edits a date-time grid cell through a read-only, borderless TextBox that shows the stored text
 * and owns a DescendantDateTimePicker, which it exposes as clickcontrol. getTLVText parses the
 * subitem text into the picker, and setTLVText formats the picker value back into both the subitem
 * and this box. The picker's KeyDown turns Return and Escape into Accept and Cancel, and Space
 * opens its calendar. This box's preview handler forwards Tab, Return, navigation keys and Space
 * to the grid. DescendantDateTimePicker passes left-button releases to a ClickThread while its
 * parent grid has it focussed, and its double-click callback raises Accept.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace BranoNex
{
     public class DateTimePickerClickEmbeddedControl : TextBox, IGallavoCustomControl, IGallavoClickControl
    {
        [DllImport("user32.dll", EntryPoint = "SendMessage", SetLastError = true)]
        private extern static int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        /// <summary>
        /// Open sends this message with the Down key, imitating the Alt+Down keystroke that drops
        /// down a date-time picker's calendar.
        /// </summary>
        private const uint WM_SYSKEYDOWN = 0x0104;

        private readonly DescendantDateTimePicker cc;
        private GallavoListView tronlistview = null;

        public event GallavoListView.GallavoListViewEventHandler gallavoListView;

        public event GallavoListView.JsonEventHandler Accept;
        public event GallavoListView.CancelEventHandler Cancel;
        public event KeyEventHandler GallavoKeyDown;
        public event MouseEventHandler GallavoDoubleClick;
        public event EventHandler GallavoSpace;
        public event EventHandler GallavoBefore;
        public event GallavoListView.MouseEventHandlerExtra GallavoMouseDown;

        /// <summary>
        /// Always reads false and ignores writes, so this editor never reports an incomplete edit.
        /// </summary>
        public bool incompleteEdit { get => false; set { } }

        /// <summary>
        /// Guards the one-time wiring in getTLVText; it stays false until the first load.
        /// </summary>
        private bool getdoneonce = false;

        public DateTimePickerClickEmbeddedControl() : base()
        {
            ReadOnly = true;
            BorderStyle = BorderStyle.None;

            cc = new DescendantDateTimePicker();
            cc.CloseUp += new EventHandler(CcCloseUp);
            cc.DropDown += new EventHandler(CcDropDown);
            cc.KeyDown += new KeyEventHandler(CcKeyDown);
            cc.VisibleChanged += new EventHandler(CcVisibleChanged);
            
            this.PreviewKeyDown += new PreviewKeyDownEventHandler(GallaVoKeyPreview);

            if (gallavoListView != null)
            {
                tronlistview = gallavoListView();
            }
            SetStyle(ControlStyles.StandardClick, true);

            if (gallavoListView != null)
            {
                tronlistview = gallavoListView?.Invoke();
            }
        }

        public Control clickcontrol
        {
            get => cc;
        }
        private void CcVisibleChanged(object? sender, EventArgs e)
        {
        }
        private void CcCloseUp(object? sender, EventArgs e)
        {
        }

        private void CcDropDown(object? sender, EventArgs e)
        {
        }

        private void Open()
        {
            // Open sends straight to the picker's window handle with lParam 0, so no repeat count
            // or key flags go with the keystroke.
            if (cc == null)
                return;
            SendMessage(cc.Handle, WM_SYSKEYDOWN, (int)Keys.Down, 0);
        }

        private void CcKeyDown(object? sender, KeyEventArgs e)
        {

            if (e.KeyCode == Keys.Alt)
                return;
            if (e.KeyCode == Keys.ControlKey)
                return;
            if (e.KeyCode == Keys.ShiftKey)
                return;

            if ((e.Modifiers & Keys.Shift) == Keys.Shift ||
                (e.Modifiers & Keys.Control) == Keys.Control ||
                (e.Modifiers & Keys.Alt) == Keys.Alt)
            {
                return;
            }

            if (e.KeyCode == Keys.Return)
            {
                Accept?.Invoke(cc, EventArgs.Empty, "");
                e.Handled = true;
                return;
            }
            if (e.KeyCode == Keys.Space)
            {
                // Space opens the calendar instead of reaching the picker, and it is marked
                // handled.
                Open();
                e.Handled = true;
                return;
            }
            if (e.KeyCode == Keys.Escape)
            {
                Cancel?.Invoke(cc, EventArgs.Empty, GallavoListView.clearIncompleteEditSignal.notActivated);
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Forwards Accept and GallavoMouseDown on first load, not in the constructor, because no
        /// handlers are attached before then.
        /// </summary>
        public void getTLVText(ListViewItem.ListViewSubItem subItem)
        {
            if (!getdoneonce)
            {
                // Using this class's own event fields with += adds only the handlers attached at
                // this moment. Handlers attached to Accept or GallavoMouseDown after the first
                // load are not forwarded to the picker. If none are attached yet, nothing is
                // added, but getdoneonce still becomes true.
                cc.Accept += Accept;
                cc.GallavoMouseDown += GallavoMouseDown;
                getdoneonce = true;
            }
            Text = subItem.Text;
            try
            {
                // Convert.ToDateTime parses with the current culture. An empty or unparsable text
                // throws FormatException, and a date outside the picker's MinDate to MaxDate range
                // makes the Value setter throw. The catch handles both by showing MinDate, while
                // Text keeps the original string.
                cc.Value = Convert.ToDateTime(subItem.Text);
            }
            catch
            {
                cc.Value = cc.MinDate;
            }
        }

        public void setTLVText(ListViewItem.ListViewSubItem subItem)
        {
            // A non-empty CustomFormat is used even when the picker's Format is not Custom.
            // Otherwise the value is written in a fixed year-first form with a 24-hour clock and
            // seconds.
            if (cc.CustomFormat != null && cc.CustomFormat != "")
            {
                subItem.Text = Text = cc.Value.ToString(cc.CustomFormat);
                return;
            }
            subItem.Text = Text = cc.Value.ToString("yyyy-MM-dd HH:mm:ss");
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if ((e.Modifiers & Keys.Control) != Keys.Control &&
                (e.Modifiers & Keys.Alt) != Keys.Alt &&
                (e.Modifiers & Keys.Shift) == Keys.Shift)
            {
                if (e.KeyCode == Keys.F1 || e.KeyCode == Keys.F2)
                {
                    KeyEventArgs ka = new KeyEventArgs(e.KeyData);
                    GallavoKeyDown?.Invoke(this, ka);
                    e.Handled = true;
                    return;
                }
            }

            base.OnKeyUp(e);
        }

        /// <summary>
        /// Every branch ends in base.OnKeyDown, so this box does no key handling of its own at
        /// key-down; its keys are routed in GallaVoKeyPreview.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            //  Special key ..  used in list view
            if (e.KeyCode == Keys.Alt)
            {
                base.OnKeyDown(e);
                return;
            }
            if (e.KeyCode == Keys.ControlKey)
            {
                base.OnKeyDown(e);
                return;
            }
            if (e.KeyCode == Keys.ShiftKey)
            {
                base.OnKeyDown(e);
                return;
            }
            if ((e.Modifiers & Keys.Shift) == Keys.Shift ||
                (e.Modifiers & Keys.Control) == Keys.Control ||
                (e.Modifiers & Keys.Alt) == Keys.Alt)
            {
                base.OnKeyDown(e);
                return;
            }

            base.OnKeyDown(e);
        }


        protected void GallaVoKeyPreview(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
        {
            //  Special key ..  used in list view
            if (e.KeyCode == Keys.Alt)
            {
                return;
            }
            if (e.KeyCode == Keys.ControlKey)
            {
                return;
            }
            if (e.KeyCode == Keys.ShiftKey)
            {
                return;
            }
            if ((e.Modifiers & Keys.Shift) == Keys.Shift ||
                (e.Modifiers & Keys.Control) == Keys.Control ||
                (e.Modifiers & Keys.Alt) == Keys.Alt)
            {
                return;
            }

            // Tab is forwarded as a new KeyEventArgs built from its key data, ahead of the focus
            // handling that would otherwise consume it.
            if (e.KeyCode == Keys.Tab)
            {
                KeyEventArgs k0 = new KeyEventArgs(e.KeyData);
                GallavoKeyDown?.Invoke(this, k0);
                return;
            }

            // Return goes to GallavoKeyDown here, not to Accept as it does in the picker's own
            // KeyDown. Each listed key is passed on as a new KeyEventArgs built from its key data.
            if (e.KeyCode == Keys.Up ||
                e.KeyCode == Keys.Down ||
                e.KeyCode == Keys.Left ||
                e.KeyCode == Keys.Right ||
                e.KeyCode == Keys.Return ||
                e.KeyCode == Keys.Prior ||
                e.KeyCode == Keys.Next ||
                e.KeyCode == Keys.Home ||
                e.KeyCode == Keys.End
                )
            {
                KeyEventArgs k0 = new KeyEventArgs(e.KeyData);
                GallavoKeyDown?.Invoke(this, k0);
                return;
            }

            // Space on this box raises GallavoSpace; Space pressed on the picker itself opens the
            // calendar instead.
            if (e.KeyCode == Keys.Space)
            {
                GallavoSpace?.Invoke(this, EventArgs.Empty);
                return;
            }
        }

        public void ClickControlMouseClick(object? sender, MouseEventArgs e)
        {
            GallavoMouseDown?.Invoke(this, e, false);
        }

        public void ClickControlDoubleClick(object? sender, MouseEventArgs e)
        {
            GallavoMouseDown?.Invoke(this, e, false);
            GallavoDoubleClick?.Invoke(this, e);
        }

        public void clickControlMouseDown(object? sender, MouseEventArgs e)
        {

        }

        public clickControlCancelClickMode clickControlCancelClick()
        {
            return clickControlCancelClickMode.cancelNoClick;
        }

    }

    /// <summary>
    /// Date-time picker that hands left-button releases to a ClickThread and tracks whether its
    /// calendar is open, so that losing focus to its own open calendar is not reported.
    /// </summary>
    public class DescendantDateTimePicker : DateTimePicker, IClickThread
    {
        private ClickThread click;

        const int WM_LBUTTONUP = 0x0202;

        public event GallavoListView.JsonEventHandler Accept;
        public event GallavoListView.MouseEventHandlerExtra GallavoMouseDown;
        /// <summary>
        /// Starts true, so focus lost before any drop-down is reported; DropDown clears it and
        /// CloseUp sets it again.
        /// </summary>
        private bool closedup = true;
        public DescendantDateTimePicker()
        {
            CloseUp += new EventHandler(CcCloseUp);
            DropDown += new EventHandler(CcDropDown);
            VisibleChanged += new EventHandler(CcVisibleChanged);
            click = new ClickThread(this);
        }

        protected override void WndProc(ref Message m)
        {
            // A WM_LBUTTONUP wParam holds the key and button state flags, so zero means no
            // modifier key or other mouse button is held. The press goes to the ClickThread only
            // if the parent is a GallavoListView that reports this picker as its focussed subitem
            // and the picker is visible. base.WndProc runs in every case.
            if (m.Msg == WM_LBUTTONUP && m.WParam == IntPtr.Zero)
            {
                GallavoListView tlv = this.Parent as GallavoListView;
                if (tlv != null)
                {
                    if (tlv.isSubitemFocussed(this))
                    {
                        if (this.Visible)
                        {
                            click.MousePress(this, null);
                        }
                    }

                }
            }
            base.WndProc(ref m);
        }



        private void CcVisibleChanged(object? sender, EventArgs e)
        {
        }

        /// <summary>
        /// Mono's calendar takes the focus as it opens, before DropDown is raised; on Windows the
        /// picker keeps it. Once DropDown has had its turn, only a real leaving is reported.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            // closedup is read when the posted delegate runs, not at the moment focus is lost.
            BeginInvoke((MethodInvoker)delegate { if (closedup) base.OnLostFocus(e); });
        }
        private void CcCloseUp(object? sender, EventArgs e)
        {
            closedup = true;
        }

        private void CcDropDown(object? sender, EventArgs e)
        {
            closedup = false;
        }

        public void ClickMouseClick(object? sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Reports a mouse press and then accepts, with the mouse arguments as event data and an
        /// empty payload; the other two IClickThread callbacks do nothing.
        /// </summary>
        public void ClickDoubleClick(object? sender, MouseEventArgs e)
        {
            GallavoMouseDown?.Invoke(this, e, false);
            Accept?.Invoke(this, e, "");
        }
        public void ClickMouseDown(object? sender, MouseEventArgs e)
        {

        }

    }
}
