/*
 * Hosts a NumericUpDown in a GallavoListView cell. It loads the cell's text into Value and writes
 * Value back as a whole number, reporting edits through Accept, Cancel and GallavoKeyDown. The
 * textchanged flag, exposed as incompleteEdit, marks a pending edit. Return commits it with Accept
 * and Escape drops it with Cancel. Spinner steps, Shift+Up/Down and Control+numpad digits pass
 * through conditionalAccept, which commits at once unless ConditionalAcceptance is set. Unmodified
 * navigation keys go to the list on key press; the stepping keys act on release. noupdownpermitted
 * carries state between OnKeyDown, OnKeyUp, NUD_MouseDown and the button overrides.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using static BranoNex.GallavoListView;
using CancelEventHandler = BranoNex.GallavoListView.CancelEventHandler;

namespace BranoNex
{
    public class NumericUpDownEmbeddedControl : NumericUpDown, IGallavoCustomControl
    {
        /// <summary>
        /// Set by every TextChanged, including the ones raised when Value changes. It is cleared by
        /// Return, Escape, conditionalAccept, an accepting double click and the Shift+arrow steps.
        /// </summary>
        private bool textchanged = false;
        /// <summary>
        /// Recomputed by WndProc on each left press while the list reports this subitem as focused.
        /// OnDoubleClick does nothing while it is false.
        /// </summary>
        private bool allowdoubleclick = true;
        private GallavoListView tronlistview;
        /// <summary>
        /// Keeps the first subitem passed to getTLVText or setTLVText. Later calls with other
        /// subitems do not replace it.
        /// </summary>
        private ListViewItem.ListViewSubItem NUD_SubItem;

        private const int WM_MOUSEACTIVATE = 0x21;
        private const int WM_LBUTTONDBLCLK = 0x203;
        private const int WM_LBUTTONDOWN = 0x201;
        private const int WM_LBUTTONUP = 0x202;
        private const int WM_NCHITTEST = 0x84;
        private const int WM_SETCURSOR = 0x20;
        private const int WM_PARENTNOTIFY = 0x210;

        private bool oneupdownbuttons = false;
        private bool keyupdown = false;
        /// <summary>
        /// Set by an unmodified Up or Down key press, so UpButton and DownButton do nothing until
        /// OnKeyUp or NUD_MouseDown clears it.
        /// </summary>
        private bool noupdownpermitted = false;
        private bool NUDbutton = false;
        private int donotrevert = 0;

     public NumericUpDownEmbeddedControl()
        {
            Font = new Font("Microsoft Sans Serif", 7, FontStyle.Regular);

            Click += NUD_Click;
            PreviewKeyDown += GallaVoKeyPreview;
            MouseDown += NUD_MouseDown;
            TextChanged += NUD_TextChanged;
            // The arrow keys step only through OnKeyUp, as on .NET Framework: Mono's base steps on
            // any arrow before OnKeyDown sees it, and its edit box keeps its key releases and its
            // clicks to itself (on .NET the edit box raises the spinner's clicks instead of its own).
            InterceptArrowKeys = false;
            // Routing the edit box's key releases, clicks and double clicks to this control's
            // overrides lets the handlers below also run while the caret is in the edit box.
            foreach (Control child in Controls)
                if (child is TextBox)
                {
                    child.KeyUp += (sender, e) => OnKeyUp(e);
                    child.Click += (sender, e) => OnClick(e);
                    child.DoubleClick += (sender, e) => OnDoubleClick(e);
                }
            if (gallavoListView != null)
            {
                tronlistview = gallavoListView();
            }

        }

        public void getTLVText(System.Windows.Forms.ListViewItem.ListViewSubItem subItem)
        {
            if (NUD_SubItem == null) NUD_SubItem = subItem;

            // Typed text is dropped, not parsed when Value changes. An unchanged Value leaves it in
            // the edit box, so the cell's value is shown again; an unchanged text raises no
            // TextChanged to clear ChangingText, which would take the next typed text for the
            // spinner's own.
            UserEdit = false;
            // Text that does not parse as a decimal in the current culture throws, and Value
            // becomes 0. Example: "abc" loads as 0. A number outside Minimum..Maximum makes the
            // Value setter throw and also lands on 0.
            try
            {
                this.Value = Convert.ToDecimal(subItem.Text);
            }
            catch
            {
                this.Value = 0;
            }
            UpdateEditText();
            ChangingText = false;
        }

        public void setTLVText(System.Windows.Forms.ListViewItem.ListViewSubItem subItem)
        {
            if (NUD_SubItem == null) NUD_SubItem = subItem;
            // The cast truncates toward zero, so 12.7 is written as "12" and -3.9 as "-3". Values
            // beyond the int range throw from the cast.
            subItem.Text = ((int)(this.Value)).ToString();
        }
        /// <summary>
        /// Runs before every key press. It leaves noupdownpermitted alone, so a held Up or Down key
        /// keeps blocking the button overrides.
        /// </summary>
        protected void GallaVoKeyPreview(object sender, PreviewKeyDownEventArgs e)
        {
            donotrevert = 0;
            oneupdownbuttons = false;
            NUDbutton = false;
        }

        public event JsonEventHandler Accept;
        public event CancelEventHandler Cancel;
        public event KeyEventHandler GallavoKeyDown;
        public event MouseEventHandler GallavoDoubleClick;
        public event EventHandler GallavoSpace;
        public event EventHandler GallavoBefore;

        /// <summary>
        /// This hides Control.Click. NUD_MouseDown raises it, and the constructor's subscription
        /// binds to this event, not the base one.
        /// </summary>
        public new event EventHandler<EventArgs> Click;

        public event MouseEventHandlerExtra GallavoMouseDown;

        public event GallavoListViewEventHandler gallavoListView;

        /// <summary>
        /// Exposes textchanged directly. Setting it to false drops the pending mark without raising
        /// Accept or Cancel.
        /// </summary>
        public bool incompleteEdit
        {
            get
            { return this.textchanged; }
            set
            { textchanged = value; }
        }

        private bool conditionalacceptance = false;
        public bool ConditionalAcceptance
        {
            get
            { return this.conditionalacceptance; }
            set
            { this.conditionalacceptance = value; }
        }

        /// <summary>
        /// With ConditionalAcceptance off, each step commits at once by clearing textchanged and
        /// raising Accept. With it on, nothing happens here, and the step waits in textchanged for
        /// Return or a double click.
        /// </summary>
        public void conditionalAccept()
        {

            if (!conditionalacceptance)
            {
                // Accept these immediately
                this.textchanged = false;
                Accept?.Invoke(this, EventArgs.Empty, "");
            }
        }

        protected override void WndProc(ref Message m)
        {
            // A left press on a child window reaches this control as WM_PARENTNOTIFY. Only the
            // focused subitem updates allowdoubleclick; otherwise the previous value stays.
            if (m.Msg == WM_PARENTNOTIFY && m.WParam == (IntPtr)WM_LBUTTONDOWN)
            {

                if (this.Parent is GallavoListView TLV)
                {
                    {
                        if (TLV.isSubitemFocussed(this))
                        {
                            // The low 16 bits of LParam hold the press x in this control's
                            // coordinates. The mask keeps it non-negative.
                            Int32 x = (int)(m.LParam) & 0xffff;
                            // Example: with Width 60, presses at x 43 through 60 block double
                            // clicks, while a press at x 10 allows them.
                            if (!(x > Width) && !(x < (Width - 17)))
                            {
                                allowdoubleclick = false;  //  So we don't kill edits
                            }
                            else
                            {
                                allowdoubleclick = true;
                            }
                        }
                    }
                }
            }
            // Every message, including the one inspected above, still reaches base handling.
            base.WndProc(ref m);
        }

        /// <summary>
        /// A typed character and a Value change both mark the edit pending and redraw the owning
        /// item.
        /// </summary>
        private void NUD_TextChanged(object sender, EventArgs e)
        {
            textchanged = true;
            {
                InvalidateThis();
            }
        }

        /// <summary>
        /// Fetches the owning list once from the gallavoListView handler and redraws the item. If no
        /// handler is attached, nothing is redrawn.
        /// </summary>
        private void InvalidateThis()
        {
            if ((gallavoListView != null) && tronlistview == null)
            {
                tronlistview = gallavoListView();
            }
            if (tronlistview != null) tronlistview.RedrawItem();
        }

        /// <summary>
        /// Base is not called, so DoubleClick subscribers never see it. With ConditionalAcceptance
        /// on and text pending, the double click commits. Otherwise it is relayed with the current
        /// MouseButtons and a zero position.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            if (!allowdoubleclick)
            {
                return;
            }

            if (this.conditionalacceptance && this.textchanged)
            {
                this.textchanged = false;
                this.Accept?.Invoke(this, EventArgs.Empty, "");
            }
            else
            {
                MouseEventArgs f = new MouseEventArgs(MouseButtons, 0, 0, 0, 0);
                this.GallavoDoubleClick?.Invoke(this, f);
            }
            return;
        }

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            keyupdown = false;  //  Stop conditional acceptance for upcoming updates
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Every release clears noupdownpermitted, so an Up or Down key press blocks spinner
            // steps only until that key comes up.
            donotrevert = 0;
            NUDbutton = false;
            oneupdownbuttons = false;
            noupdownpermitted = false;

            if (e.KeyCode == Keys.Alt)
            {
                base.OnKeyUp(e);
                return;
            }
            else if (e.KeyCode == Keys.ControlKey)
            {
                base.OnKeyUp(e);
                return;
            }
            else if (e.KeyCode == Keys.ShiftKey)
            {
                base.OnKeyUp(e);
                return;
            }

            else if ((e.Modifiers & Keys.Shift) != Keys.Shift && (e.Modifiers & Keys.Control) == Keys.Control)
            {
                if (e.KeyCode == Keys.NumPad1 || e.KeyCode == Keys.NumPad2 || e.KeyCode == Keys.NumPad3 || e.KeyCode == Keys.NumPad4 || e.KeyCode == Keys.NumPad5 || e.KeyCode == Keys.NumPad6
                    || e.KeyCode == Keys.NumPad7 || e.KeyCode == Keys.NumPad8 || e.KeyCode == Keys.NumPad9 || e.KeyCode == Keys.NumPad0)
                {
                    bool altheld = (e.Modifiers & Keys.Alt) == Keys.Alt;
                    int incrmod = 0;

                    switch (e.KeyCode)
                    {
                        case Keys.NumPad1:
                            incrmod = 1;
                            break;
                        case Keys.NumPad2:
                            incrmod = 2;
                            break;
                        case Keys.NumPad3:
                            incrmod = 3;
                            break;
                        case Keys.NumPad4:
                            incrmod = 4;
                            break;
                        case Keys.NumPad5:
                            incrmod = 5;
                            break;
                        case Keys.NumPad6:
                            incrmod = 6;
                            break;
                        case Keys.NumPad7:
                            incrmod = 7;
                            break;
                        case Keys.NumPad8:
                            incrmod = 8;
                            break;
                        case Keys.NumPad9:
                            incrmod = 9;
                            break;
                        case Keys.NumPad0:
                            incrmod = 10;
                            break;
                        default:
                            incrmod = 0;
                            break;
                    }
                    try
                    {
                        if (altheld)
                            Text = ((Convert.ToDecimal(Text) - Increment * incrmod)).ToString();
                        else
                            Text = ((Convert.ToDecimal(Text) + Increment * incrmod)).ToString();
                        // Mono takes every other Text set for an edit; validating now reads each.
                        ValidateEditText();
                    }
                    catch
                    {
                        // ignored
                    }
                    // Runs even when the step above threw, so Accept can be raised with Value
                    // unchanged.
                    conditionalAccept();

                    e.Handled = true;
                    return;
                }
            }

            else if ((e.Modifiers & Keys.Control) != Keys.Control && (e.Modifiers & Keys.Alt) != Keys.Alt)
            {
                // Tab, Shift+F1 and Shift+F2 are relayed as a copy built from KeyData and marked
                // handled.
                if (e.KeyCode == Keys.Tab || (((e.Modifiers & Keys.Shift) == Keys.Shift) && (e.KeyCode == Keys.F1 || e.KeyCode == Keys.F2)))
                {

                    KeyEventArgs w = new KeyEventArgs(e.KeyData);
                    this.GallavoKeyDown?.Invoke(this, w);
                    e.Handled = true;
                    return;
                }


                else if (((e.Modifiers & Keys.Shift) == Keys.Shift) && (e.KeyCode == Keys.Next || e.KeyCode == Keys.Down))
                {
                    // base.DownButton bypasses this class's override. noupdownpermitted does not
                    // block it, and the list is neither cleared nor sent GallavoMouseDown. The
                    // step's TextChanged sets textchanged again. conditionalAccept then clears it,
                    // or leaves it set for Return under ConditionalAcceptance.
                    textchanged = false;
                    base.DownButton();
                    conditionalAccept();
                    e.Handled = true;
                    InvalidateThis();
                    return;
                }
                else if (((e.Modifiers & Keys.Shift) == Keys.Shift) && (e.KeyCode == Keys.Prior || e.KeyCode == Keys.Up))
                {
                    // Mirrors the step-down branch with base.UpButton.
                    textchanged = false;
                    base.UpButton();
                    conditionalAccept();
                    e.Handled = true;
                    InvalidateThis();
                    return;
                }
            }
            if (((e.Modifiers & Keys.Shift) == Keys.Shift) ||
                ((e.Modifiers & Keys.Control) == Keys.Control) || ((e.Modifiers & Keys.Alt) == Keys.Alt))
            {
                base.OnKeyUp(e);
                return;
            }
            {
                base.OnKeyUp(e);
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // keyData must equal Keys.Tab exactly, so Shift+Tab falls to base processing.
            // Returning true stops the plain Tab from moving focus out of the cell.
            if (((Control.ModifierKeys & Keys.Control) != Keys.Control) && ((Control.ModifierKeys & Keys.Alt) != Keys.Alt) && (keyData == Keys.Tab))
            {
                KeyEventArgs w = new KeyEventArgs(keyData);
                this.GallavoKeyDown?.Invoke(this, w);
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }




        protected override void OnKeyDown(KeyEventArgs e)
        {
            keyupdown = false;
            donotrevert = 0;
            oneupdownbuttons = false;
            NUDbutton = false;

            // Any modified key, and the bare modifier keys below, only raises KeyDown here. Their
            // real handling happens in OnKeyUp, on key release.
            if ((e.Modifiers & Keys.Shift) == Keys.Shift || (e.Modifiers & Keys.Control) == Keys.Control || (e.Modifiers & Keys.Alt) == Keys.Alt)
            {
                base.OnKeyDown(e);
                return;
            }

            if (e.KeyCode == Keys.ShiftKey)
            {
                base.OnKeyDown(e);
                return;
            }
            if (e.KeyCode == Keys.ControlKey)
            {
                base.OnKeyDown(e);
                return;
            }

            if (e.KeyCode == Keys.Alt)
            {
                base.OnKeyDown(e);
                return;
            }

            // Check accepted keys:
            // Return - accept if changed
            // Escape - cancel

            if (e.KeyCode == Keys.Return)
            {
                // With nothing pending, Return is relayed to the list. With a pending edit it
                // clears textchanged, raises Accept and redraws. That branch has no return, so it
                // continues through the tests below and ends in base.OnKeyDown.
                if (textchanged == false)
                {
                    this.GallavoKeyDown?.Invoke(this, e);
                    e.Handled = e.SuppressKeyPress = true;
                    return;
                }
                textchanged = false;
                e.Handled = true;
                e.SuppressKeyPress = true;  //  Dings

                this.Accept?.Invoke(this, EventArgs.Empty, "");
                InvalidateThis();
            }

            // Escape is always marked handled. With nothing pending nothing else happens. Cancel
            // is raised before textchanged is cleared, so Cancel handlers still see incompleteEdit
            // as true.
            if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                if (textchanged == false)
                {
                    return;
                }
                e.SuppressKeyPress = true;  //  Dings
                this.Cancel?.Invoke(this, EventArgs.Empty, GallavoListView.clearIncompleteEditSignal.notActivated);
                textchanged = false;
                InvalidateThis();
                return;
            }

            // Blocks the button overrides for this press and hands Up to the list as navigation
            // instead of a value step.
            if (e.KeyCode == Keys.Up)
            {
                noupdownpermitted = true;
                GallavoKeyDown?.Invoke(this, e);
                keyupdown = true;
                e.Handled = true;
                return;
            }
            if (e.KeyCode == Keys.Down)
            {
                noupdownpermitted = true;
                GallavoKeyDown?.Invoke(this, e);
                keyupdown = true;
                e.Handled = true;
                return;
            }

            // The remaining navigation keys are relayed to the list and marked handled, so base
            // never sees them.
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Prior || e.KeyCode == Keys.Next || e.KeyCode == Keys.Home
                || e.KeyCode == Keys.End)

            {
                GallavoKeyDown?.Invoke(this, e);
                keyupdown = true; 
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }


        /// <summary>
        /// Does nothing while an Up or Down key press is pending. Otherwise it steps, runs
        /// conditionalAccept, fetches the owning list once if a handler exists, and clears the
        /// list's selected controls. It then raises GallavoMouseDown with null arguments and a true
        /// flag, and invalidates the list. GallavoMouseDown handlers must accept null arguments
        /// when the flag is true.
        /// </summary>
        public override void UpButton()
        {
            if (!noupdownpermitted)
            {
                base.UpButton();
                donotrevert = 2;
                NUDbutton = true;
                noupdownpermitted = false;

                conditionalAccept();

                if ((gallavoListView != null) && tronlistview == null)
                {
                    tronlistview = gallavoListView();
                }
                if (tronlistview != null)
                {
                    tronlistview.ClearSelectedControls();
                }

                GallavoMouseDown?.Invoke(this, null, true);

                if (tronlistview != null)
                {
                    tronlistview.Invalidate();
                }
            }
        }

        /// <summary>
        /// Same sequence as UpButton, stepping down through base.DownButton.
        /// </summary>
        public override void DownButton()
        {
            if (!noupdownpermitted)
            {
                base.DownButton();
                donotrevert = 2;
                NUDbutton = true;
                noupdownpermitted = false;

                conditionalAccept();

                if ((gallavoListView != null) && tronlistview == null)
                {
                    tronlistview = gallavoListView();
                }
                if (tronlistview != null)
                {
                    tronlistview.ClearSelectedControls();
                }

                GallavoMouseDown?.Invoke(this, null, true);

                if (tronlistview != null)
                {
                    tronlistview.Invalidate();
                }
            }
        }

        private void NUD_Click(object sender, EventArgs e)
        {
            keyupdown = false; //  Stop conditional acceptance for upcoming updates
        }

        /// <summary>
        /// A mouse press lifts the Up/Down block, raises this class's own Click (handled by
        /// NUD_Click), then relays the press with a false flag.
        /// </summary>
        private void NUD_MouseDown(object sender, MouseEventArgs e)
        {
            noupdownpermitted = false;

            Click?.Invoke(this, new EventArgs());
            GallavoMouseDown?.Invoke(this, e, false);
        }
    }
}
