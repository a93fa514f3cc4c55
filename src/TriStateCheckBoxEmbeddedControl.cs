/*
 * Cell editor built on TriStateCheckBox that maps "True" to Checked, "False" to Unchecked and
 * every other text, "Null" included, to Indeterminate. Saving writes "True", "False" or "Null". A
 * check change raises Accept with an empty payload unless exactly one of Shift, Control or Alt is
 * held; that raises Cancel and skips the base handler. An unmodified Return raises GallavoKeyDown,
 * and unmodified Tab and navigation keys are forwarded from the key preview.
 */
using System;
using System.Windows.Forms;

namespace BranoNex
{
    public class TriStateCheckBoxEmbeddedControl : TriStateCheckBox, IGallavoCustomControl
    {
        GallavoListView tronlistview;
        public TriStateCheckBoxEmbeddedControl()
        {
            CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.PreviewKeyDown += new PreviewKeyDownEventHandler(GallaVoKeyPreview);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(actionGallavoMouseDown);
            if (gallavoListView != null)
            {
                tronlistview = gallavoListView();
            }
        }

        /// <summary>
        /// Matching is exact: an empty cell or "true" in lower case loads as Indeterminate and is
        /// then saved as "Null".
        /// </summary>
        public void getTLVText(ListViewItem.ListViewSubItem subItem)
        {
            if (subItem.Text == "True")
            {
                CheckState = CheckState.Checked;
            }
            else if (subItem.Text == "False")
            {
                CheckState = CheckState.Unchecked;
            }
            else if (subItem.Text == "Null")
            {
                CheckState = CheckState.Indeterminate;
            }
            else
            {
                CheckState = CheckState.Indeterminate;
            }
        }
        /// <summary>
        /// The final else is reached only for a CheckState outside the three named values.
        /// </summary>
        public void setTLVText(ListViewItem.ListViewSubItem subItem)
        {
            if (CheckState == CheckState.Checked)
            {
                subItem.Text = "True";
            }
            else if (CheckState == CheckState.Unchecked)
            {
                subItem.Text = "False";
            }
            else if (CheckState == CheckState.Indeterminate)
            {
                subItem.Text = "Null";
            }
            else
            {
                subItem.Text = "Null";
            }
        }

        public event GallavoListView.JsonEventHandler Accept;
        public event GallavoListView.CancelEventHandler Cancel;
        public event KeyEventHandler GallavoKeyDown;
        public event MouseEventHandler GallavoDoubleClick;
        public event EventHandler GallavoSpace;
        public event EventHandler GallavoBefore;
        public event GallavoListView.MouseEventHandlerExtra GallavoMouseDown;
        public event GallavoListView.GallavoListViewEventHandler gallavoListView;

        public bool incompleteEdit { get { return false; } set { } }

        /// <summary>
        /// Raises GallavoDoubleClick with the buttons held now and zero position, clicks and delta;
        /// the base DoubleClick is not raised.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            var me = new MouseEventArgs(Control.MouseButtons, 0, 0, 0, 0);
            GallavoDoubleClick?.Invoke(this, me);
        }
        protected void GallaVoKeyPreview(object sender, PreviewKeyDownEventArgs e)
        {
            // With Shift, Control or Alt held, the preview does nothing.
            if (((e.Modifiers & Keys.Shift) == Keys.Shift) || ((e.Modifiers & Keys.Control) == Keys.Control) || ((e.Modifiers & Keys.Alt) == Keys.Alt))
                return;
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right ||
                e.KeyCode == Keys.PageUp || e.KeyCode == Keys.PageDown || e.KeyCode == Keys.Home || e.KeyCode == Keys.End)
            {
                var newe = new KeyEventArgs(e.KeyData);
                GallavoKeyDown?.Invoke(this, newe);
                return;
            }
            if (e.KeyCode == Keys.Tab)
            {
                var newe = new KeyEventArgs(e.KeyData);
                GallavoKeyDown?.Invoke(this, newe);
                return;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // A key pressed with a modifier goes straight to the base handler. An unmodified
            // Return is passed as-is to GallavoKeyDown and marked handled, so the base does not
            // see it.
            if (((e.Modifiers & Keys.Shift) == Keys.Shift) || ((e.Modifiers & Keys.Control) == Keys.Control) || ((e.Modifiers & Keys.Alt) == Keys.Alt))
            {
                base.OnKeyDown(e);
                return;
            }
            if (e.KeyCode == Keys.Return)
            {
                GallavoKeyDown?.Invoke(this, e);
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            // Alt alone, Shift alone or Control alone cancels the change; no modifier, or two or
            // more held together, lets it through to Accept.
            if (((ModifierKeys & Keys.Shift) != Keys.Shift && (ModifierKeys & Keys.Control) != Keys.Control && (ModifierKeys & Keys.Alt) == Keys.Alt) ||
                ((ModifierKeys & Keys.Shift) == Keys.Shift && (ModifierKeys & Keys.Control) != Keys.Control && (ModifierKeys & Keys.Alt) != Keys.Alt) ||
                ((ModifierKeys & Keys.Shift) != Keys.Shift && (ModifierKeys & Keys.Control) == Keys.Control && (ModifierKeys & Keys.Alt) != Keys.Alt))
            {
                Cancel?.Invoke(this, EventArgs.Empty, GallavoListView.clearIncompleteEditSignal.notActivated);
                return;
            }
            // The base handler runs before Accept, so CheckedChanged subscribers run first.
            base.OnCheckedChanged(e);
            Accept?.Invoke(this, EventArgs.Empty, "");
        }
        private void actionGallavoMouseDown(object sender, MouseEventArgs e)
        {
            // Passes false as the extra argument, the same as the other editors' mouse-down
            // forwarding.
            GallavoMouseDown?.Invoke(this, e, false);
        }
    }
}
