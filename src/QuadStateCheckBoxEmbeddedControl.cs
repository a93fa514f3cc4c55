/*
 * Cell editor built on QuadStateCheckBox that maps four cell texts to four check states: "True",
 * "False", "NullTrue" and "NullFalse". Any other text loads as unchecked, and any other state
 * saves as "False". A change to the check state raises Accept with an empty payload, unless
 * exactly one of Shift, Control or Alt is held; then Cancel is raised and the base change handler
 * is skipped. An unmodified Return raises GallavoKeyDown, and Tab and the navigation keys pressed
 * without modifiers are re-raised as GallavoKeyDown from the key preview.
 */
using System;
using System.Windows.Forms;

namespace BranoNex
{
    public class QuadStateCheckBoxEmbeddedControl : QuadStateCheckBox, IGallavoCustomControl
    {
        public QuadStateCheckBoxEmbeddedControl()
        {
            CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.PreviewKeyDown += new PreviewKeyDownEventHandler(GallaVoKeyPreview);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(actionGallavoMouseDown);
            if (gallavoListView != null)
            {
                tronlistview = gallavoListView();
            }
        }
        private void checkbox_LostFocus(object sender, EventArgs e)
        {
            BackColor = origcol;
        }
        System.Drawing.Color origcol;
        /// <summary>
        /// Saves the current back color before turning green, so checkbox_LostFocus can put it
        /// back.
        /// </summary>
        private void checkbox_GotFocus(object sender, EventArgs e)
        {
            origcol = BackColor;
            BackColor = System.Drawing.Color.Green;
        }

        public void getTLVText(ListViewItem.ListViewSubItem subItem)
        {
            // Matching is exact and case-sensitive: "true" or an empty cell loads as UnChecked.
            if (subItem.Text == "True")
            {
                QChecked = CheckedState.Checked;
            }
            else if (subItem.Text == "False")
            {
                QChecked = CheckedState.UnChecked;
            }
            else if (subItem.Text == "NullTrue")
            {
                QChecked = CheckedState.MixedChecked;
            }
            else if (subItem.Text == "NullFalse")
            {
                QChecked = CheckedState.MixedUnChecked;
            }
            else
            {
                QChecked = CheckedState.UnChecked;
            }
        }
        public void setTLVText(ListViewItem.ListViewSubItem subItem)
        {
            // A cell read as "NullTrue" becomes MixedChecked and is written back as "NullTrue",
            // but unknown text does not survive a round trip: it loads as UnChecked and saves as
            // "False".
            if (QChecked == CheckedState.Checked)
            {
                subItem.Text = "True";
            }
            else if (QChecked == CheckedState.UnChecked)
            {
                subItem.Text = "False";
            }
            else if (QChecked == CheckedState.MixedChecked)
            {
                subItem.Text = "NullTrue";
            }
            else if (QChecked == CheckedState.MixedUnChecked)
            {
                subItem.Text = "NullFalse";
            }
            else
            {
                subItem.Text = "False";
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

        GallavoListView tronlistview;
        public bool incompleteEdit { get { return false; } set { } }

        /// <summary>
        /// Raises GallavoDoubleClick with the buttons held now and zero position, clicks and delta.
        /// base.OnDoubleClick is not called, so ordinary DoubleClick handlers on this control are
        /// not raised.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            var me = new MouseEventArgs(Control.MouseButtons, 0, 0, 0, 0);
            GallavoDoubleClick?.Invoke(this, me);
        }
        protected void GallaVoKeyPreview(object sender, PreviewKeyDownEventArgs e)
        {
            // With any modifier held, the preview does nothing and the key goes on as usual.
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
            // ModifierKeys is read when the change happens. Cancel fires when exactly one of
            // Shift, Control or Alt is held, so Shift alone cancels, while no modifier, or Shift
            // with Control, lets the change through and raises Accept.
            if (((ModifierKeys & Keys.Shift) != Keys.Shift && (ModifierKeys & Keys.Control) != Keys.Control && (ModifierKeys & Keys.Alt) == Keys.Alt) ||
                ((ModifierKeys & Keys.Shift) == Keys.Shift && (ModifierKeys & Keys.Control) != Keys.Control && (ModifierKeys & Keys.Alt) != Keys.Alt) ||
                ((ModifierKeys & Keys.Shift) != Keys.Shift && (ModifierKeys & Keys.Control) == Keys.Control && (ModifierKeys & Keys.Alt) != Keys.Alt))
            {
                Cancel?.Invoke(this, EventArgs.Empty, GallavoListView.clearIncompleteEditSignal.notActivated);
                return;
            }
            // The base handler runs first, so CheckedChanged subscribers run before Accept.
            base.OnCheckedChanged(e);
            Accept?.Invoke(this, EventArgs.Empty, "");
        }
        private void actionGallavoMouseDown(object sender, MouseEventArgs e)
        {
            GallavoMouseDown?.Invoke(this, e, false);
        }
    }
}
