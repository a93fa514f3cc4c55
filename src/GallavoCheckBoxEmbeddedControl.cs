/*
 * Edits a boolean grid cell directly as a GallavoCheckBox, reading and writing the subitem text in
 * one of three spellings chosen by modetf. Each change of check state is reported at once: Accept
 * when no modifier key is held, and Cancel when Shift, Ctrl or Alt is. The preview and key-down
 * handlers forward navigation keys, Tab and Return to the grid through GallavoKeyDown, and
 * Shift+F1/F2 go the same way on key-up. Mouse presses are raised as GallavoMouseDown and double
 * clicks as GallavoDoubleClick.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BranoNex
{
    public class GallavoCheckBoxEmbeddedControl : GallavoCheckBox, IGallavoCustomControl
    {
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
        /// Text forms per mode: LeadingUppercaseTF uses "True"/"False", LowerCaseTF uses
        /// "true"/"false", and TF01 uses "1"/"0".
        /// </summary>
        public enum modeTF
        {
            LeadingUppercaseTF,
            LowerCaseTF,
            TF01
        }
        /// <summary>
        /// A public field that is never set holds LeadingUppercaseTF, the enum's zero value.
        /// </summary>
        public modeTF modetf;

        public bool incompleteEdit { get => false; set { } }

        public GallavoCheckBoxEmbeddedControl() : base()
        {
            CheckAlign = ContentAlignment.MiddleCenter;

            this.PreviewKeyDown += new PreviewKeyDownEventHandler(GallaVoKeyPreview);
            this.MouseDown += new MouseEventHandler(ActionGallavoMouseDown);

            if (gallavoListView != null)
            {
                tronlistview = gallavoListView();
            }
        }

        protected override void OnDoubleClick(object sender, MouseEventArgs e)
        {
            GallavoDoubleClick?.Invoke(this, e);
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            // ModifierKeys is read at the moment the state changes, so a toggle made while Shift,
            // Ctrl or Alt is held raises Cancel instead of Accept.
            if ((ModifierKeys & Keys.Shift) == Keys.Shift || (ModifierKeys & Keys.Control) == Keys.Control || (ModifierKeys & Keys.Alt) == Keys.Alt)
            {
                Cancel?.Invoke(this, EventArgs.Empty, GallavoListView.clearIncompleteEditSignal.notActivated);
                return;
            }
            Accept?.Invoke(this, EventArgs.Empty, "");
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

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if ((e.Modifiers & Keys.Shift) == Keys.Shift ||
                (e.Modifiers & Keys.Control) == Keys.Control ||
                (e.Modifiers & Keys.Alt) == Keys.Alt)
            {
                base.OnKeyDown(e);
                return;
            }
            // Return raises no Accept here, since Accept is already raised on each check change;
            // Return only goes to GallavoKeyDown and is marked handled.
            if (e.KeyCode == Keys.Return)
            {
                GallavoKeyDown?.Invoke(this, e);
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }

        protected void GallaVoKeyPreview(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
        {
            //  Special key ..  used in list view
            if ((e.Modifiers & Keys.Shift) == Keys.Shift ||
                (e.Modifiers & Keys.Control) == Keys.Control ||
                (e.Modifiers & Keys.Alt) == Keys.Alt)
            {
                return;
            }
            // The listed keys go to the grid as new KeyEventArgs built from their key data. Space
            // is not intercepted and is left to the base checkbox.
            if (e.KeyCode == Keys.Up ||
                        e.KeyCode == Keys.Down ||
                        e.KeyCode == Keys.Left ||
                        e.KeyCode == Keys.Right ||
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

            if (e.KeyCode == Keys.Tab)
            {
                KeyEventArgs k0 = new KeyEventArgs(e.KeyData);
                GallavoKeyDown?.Invoke(this, k0);
                return;
            }


        }

        private void ActionGallavoMouseDown(object? sender, MouseEventArgs e)
        {
            GallavoMouseDown?.Invoke(this, e, false);
        }

        public void getTLVText(ListViewItem.ListViewSubItem subItem)
        {
            // Matching is exact and case-sensitive. In LowerCaseTF mode "True" reads as unchecked,
            // and in TF01 mode only "1" checks the box. A modetf value outside the three named
            // ones unchecks it.
            switch (modetf)
            {
                case modeTF.LeadingUppercaseTF:
                    Checked = subItem.Text == "True";
                    return;

                case modeTF.LowerCaseTF:
                    Checked = subItem.Text == "true";
                    return;

                case modeTF.TF01:
                    Checked = subItem.Text == "1";
                    return;

                default:
                    Checked = false;
                    break;
            }
        }

        public void setTLVText(ListViewItem.ListViewSubItem subItem)
        {
            switch (modetf)
            {
                case modeTF.LeadingUppercaseTF:
                    subItem.Text = Checked ? "True" : "False";
                    return;

                case modeTF.LowerCaseTF:
                    subItem.Text = Checked ? "true" : "false";
                    return;

                case modeTF.TF01:
                    subItem.Text = Checked ? "1" : "0";
                    return;

                // A modetf value outside the three named ones breaks out of the switch, and the
                // subitem text is cleared to an empty string.
                default:
                    break;
            }
            subItem.Text = "";
        }

    
    }
}
