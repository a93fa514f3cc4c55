/*
 * Shows a cell's text in a read-only, borderless text box; the text is edited in a FormTextEdit
 * dialog rather than in place. Space, or a single mouse click, opens the dialog through
 * ActivateForm. OK writes the dialog's text back and raises Accept; any other result raises
 * Cancel. Mouse presses go to a Click instance, whose DoubleClick, MouseClick and MouseDown events
 * lead to GallavoDoubleClick, ActivateForm and GallavoMouseDown. Return, Tab, the navigation keys
 * and Shift+F1/F2 go to the list through GallavoKeyDown.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using static BranoNex.GallavoListView;
using CancelEventHandler = BranoNex.GallavoListView.CancelEventHandler;

namespace BranoNex
{
    public class TextCellEditorEmbeddedControl : TextBox, IGallavoCustomControl
    {
        private GallavoListView tronlistview;

        /// <summary>
        /// Fed only from OnMouseDown through MousePress. Its events are wired in the constructor.
        /// </summary>
        private Click click = new Click();


        public TextCellEditorEmbeddedControl()
        {
            click.DoubleClick += ClickDoubleClick;
            click.MouseClick += ClickMouseClick;
            click.MouseDown += ActionGallavoMouseDown;

            // Read-only keeps typing out of the box, so its text changes only through the dialog
            // or getTLVText.
            this.ReadOnly = true;
            this.BorderStyle = BorderStyle.None;
            this.PreviewKeyDown += GallaVoKeyPreview;

            if (gallavoListView != null)
            {
                tronlistview = gallavoListView();
            }

        }

        //Specific Control implementation
        public event JsonEventHandler Accept;
        public event CancelEventHandler Cancel;
        public event KeyEventHandler GallavoKeyDown;
        public event MouseEventHandler GallavoDoubleClick;
        public event EventHandler GallavoSpace;
        public event EventHandler GallavoBefore;  //  for EDIT link only

        public event MouseEventHandlerExtra GallavoMouseDown;

        public event GallavoListViewEventHandler gallavoListView;

        public bool incompleteEdit
        {
            get { return false; }
            set { }
        }  //  not used in this Link type - nothing to edit

        /// <summary>
        /// Copies the text unchanged in both directions.
        /// </summary>
        public void getTLVText(System.Windows.Forms.ListViewItem.ListViewSubItem subItem)
        {
            this.Text = subItem.Text;
        }


        public void setTLVText(System.Windows.Forms.ListViewItem.ListViewSubItem subItem)
        {
            subItem.Text = this.Text;
        }



        /// <summary>
        /// Only Shift+F1 and Shift+F2 without Control or Alt are relayed, on release, as a new
        /// KeyEventArgs. Every other release goes to base.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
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
            // Escape is handled only when a Cancel handler is attached; otherwise it falls through
            // to base.
            if (e.KeyCode == Keys.Escape)
            {
                if (Cancel != null)
                {
                    Cancel?.Invoke(this, EventArgs.Empty, GallavoListView.clearIncompleteEditSignal.notActivated);
                    e.Handled = true;
                    return;
                }
            }
            // Space opens the dialog and is marked handled, so the key itself never reaches base.
            if (e.KeyCode == Keys.Space)
            {
                ActivateForm();
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Tab, with or without Shift, and the unmodified arrow, page, Home and End keys are
        /// relayed here. They are taken as dialog keys before KeyDown would be raised.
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
        /// Base is never called, so the control's own MouseDown event is not raised. Presses with
        /// Shift, Control or Alt held are dropped entirely and never open the dialog.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if ((Control.ModifierKeys & (Keys.Shift)) == Keys.Shift || (Control.ModifierKeys & Keys.Control) == Keys.Control || (Control.ModifierKeys & Keys.Alt) == Keys.Alt)
            {
                return;
            }
            click.MousePress(this, e);
        }

        private void ActivateForm()
        {
            // GallavoBefore is raised before the dialog opens. The dialog then gets the current text,
            // and the cell text changes only on OK; any other result raises Cancel.
            GallavoBefore?.Invoke(this, EventArgs.Empty);
            FormTextEdit dlg = new FormTextEdit(this.Text);
            // If the new dialog is already disposed, nothing is shown, and neither Accept nor
            // Cancel follows the GallavoBefore raised above.
            if (!dlg.IsDisposed)
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
                // Blocks until the dialog closes, with this control as its owner.
                dlg.ShowDialog(this);

                // A dialog disposed while shown counts as cancelled, the same as any result other
                // than OK.
                if (!dlg.IsDisposed && dlg.DialogResult == DialogResult.OK)
                {
                    this.Text = dlg.EditText;
                    this.Accept?.Invoke(this, EventArgs.Empty, "");
                }
                else
                    this.Cancel?.Invoke(this, EventArgs.Empty, GallavoListView.clearIncompleteEditSignal.notActivated);

                // A form shown with ShowDialog is not disposed when it closes, so it is released
                // here.
                dlg.Dispose();
            }
            else
                return;

            this.Select(0, 0);//deselects text
        }

        /// <summary>
        /// A single click opens the dialog the same way Space does.
        /// </summary>
        private void ClickMouseClick(object sender, MouseEventArgs e)
        {
            ActivateForm();
        }

        private void ClickDoubleClick(Object sender, MouseEventArgs e)
        {
            if (GallavoDoubleClick != null)
            {
                GallavoDoubleClick(this, e);
            }
        }

        private void ActionGallavoMouseDown(object sender, MouseEventArgs e)
        {
            GallavoMouseDown?.Invoke(this, e, false);
        }

    }
}
