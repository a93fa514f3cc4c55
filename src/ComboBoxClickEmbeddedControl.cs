/*
 * Shows a list-view cell's text in a read-only, borderless text box, while a separate
 * DescendantComboBox, exposed through clickcontrol, does the choosing. getTLVText copies the
 * sub-item text into both the box and the combo. setTLVText writes the combo's text back into
 * both. Return or Escape pressed in the combo raises Accept with the selected index, or Cancel.
 * Tab, the navigation keys, Space and Shift+F1/F2 on the text box raise GallavoKeyDown or
 * GallavoSpace, and mouse presses and the public click methods raise GallavoMouseDown with false
 * as the extra argument.
 */
using System;
using System.Windows.Forms;

namespace BranoNex
{
    public class ComboBoxClickEmbeddedControl : TextBox, IGallavoCustomControl, IGallavoClickControl
    {
        /// <summary>
        /// The combo that holds the edited value: its text is what setTLVText stores, and it is
        /// given the Accept and GallavoMouseDown handlers in getTLVText.
        /// </summary>
        readonly DescendantComboBox cc;
        /// <summary>
        /// Always reads false and ignores assignment, so this editor never reports an unfinished
        /// edit.
        /// </summary>
        public bool incompleteEdit { get { return false; } set { } }
        public ComboBoxClickEmbeddedControl()
        {
            // The user cannot type into this box; its text only follows the combo through
            // getTLVText and setTLVText.
            this.ReadOnly = true;
            this.BorderStyle = BorderStyle.None;
            cc = new DescendantComboBox();
            this.PreviewKeyDown += new PreviewKeyDownEventHandler(GallaVoKeyPreview);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(actionGallavoMouseDown);
            // Return and Escape are watched on the combo rather than on this box; see cc_KeyDown.
            cc.KeyDown += new System.Windows.Forms.KeyEventHandler(cc_KeyDown);
            if (gallavoListView != null)
            {
                tronlistview = gallavoListView();
            }
            // Turns on the standard Click behavior for this control.
            this.SetStyle(ControlStyles.StandardClick, true);
        }
        public event GallavoListView.JsonEventHandler Accept;
        public event GallavoListView.CancelEventHandler Cancel;
        public event KeyEventHandler GallavoKeyDown;
        public event MouseEventHandler GallavoDoubleClick;
        public event EventHandler GallavoSpace;
        public event EventHandler GallavoBefore;
        public event GallavoListView.MouseEventHandlerExtra GallavoMouseDown;
        public event GallavoListView.GallavoListViewEventHandler gallavoListView;

        /// <summary>
        /// Hands out the combo, not this text box, as the control that receives clicks.
        /// </summary>
        public Control clickcontrol { get { return cc; } }
        GallavoListView tronlistview;

        // IGallavoCustomControl methods
        bool getdoneonce = false;
        /// <summary>
        /// The combo's Accept and GallavoMouseDown are hooked to whatever handlers this control has on
        /// the first call only; handlers added to this control later never reach the combo.
        /// </summary>
        public void getTLVText(ListViewItem.ListViewSubItem subItem)
        {
            if (!getdoneonce)
            {
                cc.Accept += Accept;
                cc.GallavoMouseDown += GallavoMouseDown;
                getdoneonce = true;
            }
            this.Text = subItem.Text;
            cc.Text = subItem.Text;
        }
        public void setTLVText(ListViewItem.ListViewSubItem subItem)
        {
            // The combo's text wins: it is copied to this box and that same value to the sub-item,
            // so whatever the combo shows is what the cell stores.
            subItem.Text = this.Text = cc.Text;
        }

        /// <summary>
        /// Any key pressed while Shift, Control or Alt is held is ignored, as are the bare Control
        /// and Shift keys; only an unmodified Return or Escape does anything.
        /// </summary>
        private void cc_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Alt)
                return;
            if (e.KeyCode == Keys.ControlKey)
                return;
            if (e.KeyCode == Keys.ShiftKey)
                return;
            if (((e.Modifiers & Keys.Shift) == Keys.Shift) || ((e.Modifiers & Keys.Control) == Keys.Control) || ((e.Modifiers & Keys.Alt) == Keys.Alt))
                return;
            if (e.KeyCode == Keys.Return)
            {
                // The accept payload carries the selected index, for example { "ComboIndex": 2
                // }, or -1 when nothing is selected.
                var json = "{ \"ComboIndex\": " + cc.SelectedIndex.ToString() + " }";
                // Suppressing the key press keeps Return from also reaching the combo as a
                // character, and Handled stops further processing.
                e.SuppressKeyPress = true;
                Accept?.Invoke(cc, EventArgs.Empty, json);
                e.Handled = true;
                return;
            }
            if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                // Escape cancels with the notActivated signal, and the sender is the combo, not
                // this box.
                Cancel?.Invoke(cc, EventArgs.Empty, GallavoListView.clearIncompleteEditSignal.notActivated);
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Runs before the text box sees the key. With no Shift, Control or Alt held, Tab and the
        /// eight navigation keys are re-raised as GallavoKeyDown with a new KeyEventArgs built from
        /// the same key data, Space raises GallavoSpace, and other keys fall through untouched.
        /// </summary>
        protected void GallaVoKeyPreview(object sender, PreviewKeyDownEventArgs e)
        {
            if (((e.Modifiers & Keys.Shift) == Keys.Shift) || ((e.Modifiers & Keys.Control) == Keys.Control) || ((e.Modifiers & Keys.Alt) == Keys.Alt))
                return;
            if (e.KeyCode == Keys.Tab)
            {
                var newe = new KeyEventArgs(e.KeyData);
                GallavoKeyDown?.Invoke(this, newe);
                return;
            }
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right ||
                e.KeyCode == Keys.PageUp || e.KeyCode == Keys.PageDown || e.KeyCode == Keys.Home || e.KeyCode == Keys.End)
            {
                var newe = new KeyEventArgs(e.KeyData);
                GallavoKeyDown?.Invoke(this, newe);
                return;
            }
            if (e.KeyCode == Keys.Space)
            {
                GallavoSpace?.Invoke(this, EventArgs.Empty);
                return;
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Only Shift held alone qualifies: Shift+F2 is forwarded as GallavoKeyDown on key-up
            // and marked handled, while plain F2 or Control+Shift+F2 goes to the base handler.
            if (((e.Modifiers & Keys.Control) != Keys.Control) && ((e.Modifiers & Keys.Alt) != Keys.Alt) && ((e.Modifiers & Keys.Shift) == Keys.Shift))
            {
                if (e.KeyCode == Keys.F1 || e.KeyCode == Keys.F2)
                {
                    var newe = new KeyEventArgs(e.KeyData);
                    GallavoKeyDown?.Invoke(this, newe);
                    e.Handled = true;
                    return;
                }
            }
            base.OnKeyUp(e);
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        private void actionGallavoMouseDown(object sender, MouseEventArgs e)
        {
            GallavoMouseDown?.Invoke(this, e, false);
        }

        public void ClickControlMouseClick(object sender, MouseEventArgs e)
        {
            GallavoMouseDown?.Invoke(this, e, false);
        }

        /// <summary>
        /// Raises the mouse-down event first and then GallavoDoubleClick, in that order.
        /// </summary>
        public void ClickControlDoubleClick(object sender, MouseEventArgs e)
        {
            GallavoMouseDown?.Invoke(this, e, false);
            GallavoDoubleClick?.Invoke(this, e);
        }

        public void clickControlMouseDown(object sender, MouseEventArgs e) { }
        /// <summary>
        /// Always answers cancelNoClick, and clickControlMouseDown above does nothing.
        /// </summary>
        public clickControlCancelClickMode clickControlCancelClick()
        {
            return clickControlCancelClickMode.cancelNoClick;
        }
    }
}
