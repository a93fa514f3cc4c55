/*
 * Hosts a check box in a GallavoListView cell and converts between the cell's text and Checked,
 * using one of the three text forms chosen by modetf. Toggling with no modifier key held raises
 * Accept at once, so no edit is ever left pending. Toggling while Shift, Control or Alt is held
 * raises Cancel instead. Return, Tab, the navigation keys and Shift+F1/F2 go to the list through
 * GallavoKeyDown. Mouse presses and double clicks are relayed with the same sender.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using static BranoNex.GallavoListView;
using CancelEventHandler = BranoNex.GallavoListView.CancelEventHandler;

namespace BranoNex
{
    public class CheckBoxEmbeddedControl : CheckBox, IGallavoCustomControl
    {
        private GallavoListView tronlistview;

        /// <summary>
        /// LeadingUppercaseTF pairs "True"/"False", LowerCaseTF pairs "true"/"false", and TF01
        /// pairs "1"/"0". The field starts as LeadingUppercaseTF because that member is 0.
        /// </summary>
        public enum modeTF { LeadingUppercaseTF = 0, LowerCaseTF = 1, TF01 = 2 };
        public modeTF modetf;



        public CheckBoxEmbeddedControl()
        {
            this.CheckAlign = ContentAlignment.MiddleCenter;

            this.PreviewKeyDown += GallaVoKeyPreview;
            this.MouseDown += ActionGallavoMouseDown;

            if (gallavoListView != null)
            {
                tronlistview = gallavoListView();
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive, so any other text reads as unchecked. In
        /// LowerCaseTF, "True" reads unchecked. Setting Checked to a new value runs
        /// OnCheckedChanged, so loading a cell can raise Accept.
        /// </summary>
        public void getTLVText(System.Windows.Forms.ListViewItem.ListViewSubItem subItem)
        {
            if (this.modetf == modeTF.LeadingUppercaseTF)
                Checked = subItem.Text == "True";
            else if (this.modetf == modeTF.LowerCaseTF)
                Checked = subItem.Text == "true";
            else if (this.modetf == modeTF.TF01)
                Checked = subItem.Text == "1";
            else Checked = false;
        }


        /// <summary>
        /// Example: with TF01, a checked box writes "1". A modetf value outside the three members
        /// writes no text, and getTLVText reads that back as unchecked.
        /// </summary>
        public void setTLVText(System.Windows.Forms.ListViewItem.ListViewSubItem subItem)
        {
            if (this.modetf == modeTF.LeadingUppercaseTF)
                subItem.Text = (Checked ? "True" : "False");
            else if (this.modetf == modeTF.LowerCaseTF)
                subItem.Text = (Checked ? "true" : "false");
            else if (this.modetf == modeTF.TF01)
                subItem.Text = (Checked ? "1" : "0");
            else subItem.Text = "";


        }



        //Specific Control implementation
        public event JsonEventHandler Accept;
        public event CancelEventHandler Cancel;
        public event KeyEventHandler GallavoKeyDown;
        public event MouseEventHandler GallavoDoubleClick;
        public event EventHandler GallavoSpace;
        public event EventHandler GallavoBefore;

        public event MouseEventHandlerExtra GallavoMouseDown;

        public event GallavoListViewEventHandler gallavoListView;

        /// <summary>
        /// Always reads false and ignores writes. A toggle is committed by Accept as it happens.
        /// </summary>
        public bool incompleteEdit
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Base is not called, so the control's own DoubleClick event is not raised. The relayed
        /// arguments carry the current MouseButtons but zero clicks and a zero position.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            if (GallavoDoubleClick != null)
            {
                GallavoDoubleClick(this, new MouseEventArgs(MouseButtons, 0, 0, 0, 0));
            }
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            // Reads the live keyboard state, because CheckedChanged carries no key data. Checked
            // has already flipped by this point. Only the base CheckedChanged event and Accept are
            // skipped.
            if (((Control.ModifierKeys & Keys.Shift) == Keys.Shift) || ((Control.ModifierKeys & Keys.Control) == Keys.Control) || ((Control.ModifierKeys & Keys.Alt) == Keys.Alt))
            {
                this.Cancel?.Invoke(this, EventArgs.Empty, GallavoListView.clearIncompleteEditSignal.notActivated);
                return;
            }
            base.OnCheckedChanged(e);
            this.Accept?.Invoke(this, EventArgs.Empty, "");
        }

        /// <summary>
        /// Only Shift+F1 and Shift+F2 without Control or Alt are relayed, and only on release, as a
        /// new KeyEventArgs built from KeyData. Every other release goes to base.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            //  Allow keys to pass up except Shift-F1 and Shift-F2.

            if ((e.Modifiers & Keys.Control) != Keys.Control && (e.Modifiers & Keys.Alt) != Keys.Alt)
            {
                if ((e.Modifiers & Keys.Shift) == Keys.Shift)
                {
                    if (e.KeyCode == Keys.F1 || e.KeyCode == Keys.F2)
                    {
                        KeyEventArgs w = new KeyEventArgs(e.KeyData);
                        GallavoKeyDown?.Invoke(this, w);
                        e.Handled = true;
                        return;
                    }
                }
            }
            base.OnKeyUp(e);
        }

        /// <summary>
        /// Any key with a modifier goes straight to base. An unmodified Return is relayed to the
        /// list and marked handled.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if ((e.Modifiers & Keys.Shift) == Keys.Shift || (e.Modifiers & Keys.Control) == Keys.Control || (e.Modifiers & Keys.Alt) == Keys.Alt)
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

        /// <summary>
        /// Tab and the arrow keys are normally taken as dialog keys before KeyDown is raised, so
        /// they are relayed here. Tab is relayed with or without Shift. The remaining navigation
        /// keys are relayed only when no modifier is held.
        /// </summary>
        protected void GallaVoKeyPreview(object sender, PreviewKeyDownEventArgs e)
        {
            if (((e.Modifiers & Keys.Control) != Keys.Control) && ((e.Modifiers & Keys.Alt) != Keys.Alt))
            {
                if (e.KeyCode == Keys.Tab)
                {
                    KeyEventArgs w = new KeyEventArgs(e.KeyData);
                    GallavoKeyDown?.Invoke(this, w);
                    return;
                }
                // The outer test has already ruled out Control and Alt, so this returns for
                // Shift-modified keys other than Tab.
                if (((e.Modifiers & Keys.Shift) == Keys.Shift) || ((e.Modifiers & Keys.Control) == Keys.Control) || ((e.Modifiers & Keys.Alt) == Keys.Alt))
                {
                    return;
                }
                if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Prior || e.KeyCode == Keys.Next
                    || e.KeyCode == Keys.Home || e.KeyCode == Keys.End)
                {
                    KeyEventArgs w = new KeyEventArgs(e.KeyData);
                    GallavoKeyDown?.Invoke(this, w);
                    return;
                }
            }
        }

        /// <summary>
        /// Passes false as the extra flag. NumericUpDownEmbeddedControl's spinner steps pass true
        /// with null arguments.
        /// </summary>
        private void ActionGallavoMouseDown(object sender, MouseEventArgs e)
        {
            if (GallavoMouseDown != null)
            {
                GallavoMouseDown(this, e, false);
            }
        }
    }
}
