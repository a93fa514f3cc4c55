/*
 * Borderless text box used as a cell editor, whose text is the cell text itself, copied in by
 * getTLVText and out by setTLVText. Every text change raises Accept with an empty payload,
 * including one made by getTLVText when the text differs. Keys are split three ways: Control or
 * Alt combinations reach the base text box, Shift with an arrow key edits the caret, and
 * navigation keys, Return and Tab are handed to the owner through GallavoKeyDown.
 */
using System;
using System.Windows.Forms;

namespace BranoNex
{
    public class TextBoxEmbeddedControl : TextBox, IGallavoCustomControl
    {
        public TextBoxEmbeddedControl()
        {
            this.BorderStyle = BorderStyle.None;
            this.PreviewKeyDown += new PreviewKeyDownEventHandler(GallaVoKeyPreview);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(actionGallavoMouseDown);
            if (gallavoListView != null)
            {
                tronlistview = gallavoListView();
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

        public void getTLVText(ListViewItem.ListViewSubItem subItem)
        {
            Text = subItem.Text;
        }
        public void setTLVText(ListViewItem.ListViewSubItem subItem)
        {
            subItem.Text = Text;
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            var me = new MouseEventArgs(Control.MouseButtons, 0, 0, 0, 0);
            GallavoDoubleClick?.Invoke(this, me);
        }
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Accept?.Invoke(this, EventArgs.Empty, "");
        }
        protected void GallaVoKeyPreview(object sender, PreviewKeyDownEventArgs e)
        {
            // Unlike the check-box editors, Shift does not block this preview, so Shift+Tab is
            // forwarded too.
            if (((e.Modifiers & Keys.Control) == Keys.Control) || ((e.Modifiers & Keys.Alt) == Keys.Alt))
                return;
            if (e.KeyCode == Keys.Tab)
            {
                var newe = new KeyEventArgs(e.KeyData);
                GallavoKeyDown?.Invoke(this, newe);
                return;
            }
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Only Shift held alone qualifies: Shift+F1 or Shift+F2 goes to GallavoKeyDown on
            // key-up and is marked handled, and every other key-up reaches the base.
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
            if (((e.Modifiers & Keys.Control) == Keys.Control) || ((e.Modifiers & Keys.Alt) == Keys.Alt))
            {
                base.OnKeyDown(e);
                return;
            }
            // Shift+Left and Shift+Right keep the text box's own behavior.
            if (((e.Modifiers & Keys.Shift) == Keys.Shift) && e.KeyCode == Keys.Left)
            {
                base.OnKeyDown(e);
                return;
            }
            if (((e.Modifiers & Keys.Shift) == Keys.Shift) && e.KeyCode == Keys.Right)
            {
                base.OnKeyDown(e);
                return;
            }
            // Shift+Up moves the caret one place right and Shift+Down one place left, clearing any
            // selection. With the caret at 3, Shift+Up puts it at 4 and Shift+Down at 2, and
            // Shift+Down at 0 stays at 0.
            if (((e.Modifiers & Keys.Shift) == Keys.Shift) && e.KeyCode == Keys.Up)
            {
                SelectionStart += 1;
                SelectionLength = 0;
                e.Handled = true;
                return;
            }
            if (((e.Modifiers & Keys.Shift) == Keys.Shift) && e.KeyCode == Keys.Down)
            {
                SelectionStart = SelectionStart > 0 ? SelectionStart - 1 : 0;
                SelectionLength = 0;
                e.Handled = true;
                return;
            }
            // The remaining navigation keys, Shift+Home or Shift+PageUp included, are passed to
            // GallavoKeyDown with the original arguments and marked handled, so the text box never
            // acts on them itself.
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right ||
                e.KeyCode == Keys.PageUp || e.KeyCode == Keys.PageDown || e.KeyCode == Keys.Home || e.KeyCode == Keys.End)
            {
                GallavoKeyDown?.Invoke(this, e);
                e.Handled = true;
                return;
            }
            if (e.KeyCode == Keys.Return)
            {
                // SuppressKeyPress keeps Return from reaching the text box as a character.
                e.SuppressKeyPress = true;
                GallavoKeyDown?.Invoke(this, e);
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }

        private void actionGallavoMouseDown(object sender, MouseEventArgs e)
        {
            GallavoMouseDown?.Invoke(this, e, false);
        }
    }
}
