/*
 * Edits a boolean grid cell through a read-only, borderless TextBox that shows the cell text and
 * owns a GallavoCheckBox, which it exposes as clickcontrol. getTLVText loads a subitem's text into
 * both the box and the check state, and setTLVText writes the check state back as "True" or
 * "False". Keys reach the hosting grid by two routes. The checkbox's own KeyDown turns Return and
 * Escape into Accept and Cancel, while this box's preview, key-down and key-up handlers forward
 * Tab, Space, navigation keys and Shift+F1/F2. A change of check state marks the edit incomplete
 * and asks the grid to redraw.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BranoNex
{
    public class CheckBoxClickEmbeddedControl : TextBox, IGallavoCustomControl, IGallavoClickControl
    {
        /// <summary>
        /// Created once in the constructor and handed out by clickcontrol; its KeyDown,
        /// CheckedChanged, VisibleChanged and DoubleClick events go to the Cc handlers below.
        /// </summary>
        private readonly GallavoCheckBox cb;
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
        /// Backing flag for incompleteEdit. Any check change sets it, and any change to the
        /// checkbox's Visible clears it, so each new showing or hiding of the checkbox starts as
        /// complete.
        /// </summary>
        private bool incompleteedit;

        public bool incompleteEdit { 
            
            get => incompleteedit;
            set { incompleteedit = value; }
        }

        public CheckBoxClickEmbeddedControl() : base()
        {
            ReadOnly = true;
            BorderStyle = BorderStyle.None;
            cb = new GallavoCheckBox() { CheckAlign = ContentAlignment.MiddleCenter, EmbeddedControl = true };
            cb.KeyDown += new KeyEventHandler(CcKeyDown);
            cb.CheckedChanged += new EventHandler(CcCheckedChanged);
            cb.VisibleChanged += new EventHandler(CcVisibleChanged);
            cb.DoubleClick += new MouseEventHandler(CcDoubleClick);
            this.PreviewKeyDown += new PreviewKeyDownEventHandler(GallaVoKeyPreview);
            this.MouseDown += new MouseEventHandler(ActionGallavoMouseDown);

            if (gallavoListView != null)
            {
                tronlistview = gallavoListView();
            }
            SetStyle(ControlStyles.StandardClick, true);
        }

        public Control clickcontrol {
            get => cb;
        }

        private void CcVisibleChanged(object? sender, EventArgs e)
        {
            incompleteedit = false;
        }

        private void CcCheckedChanged(object? sender, EventArgs e)
        {
            // The flag is set before the redraw request, so it already holds the new state when
            // RedrawItem runs.
            incompleteedit = true;

            InvalidateThis();
        }

        /// <summary>
        /// Resolves the grid lazily at first use, because the constructor runs before any handler
        /// is attached to gallavoListView.
        /// </summary>
        private void InvalidateThis()
        {
            if (gallavoListView != null && tronlistview == null)
            {
                tronlistview = gallavoListView();
            }

            // If no handler is attached yet, the redraw is skipped and the lookup is tried again
            // on the next change.
            if (tronlistview != null)
            {
                tronlistview.RedrawItem();
            }
        }
        private void CcDoubleClick(object? sender, EventArgs e)
        {
            // A double click on the checkbox accepts the edit, with the checkbox as sender and an
            // empty payload.
            Accept?.Invoke(cb, EventArgs.Empty,"");
        }

        private void CcKeyDown(object? sender, KeyEventArgs e)
        {
            // Lone Alt, Ctrl and Shift presses are ignored, and so is any key held with a
            // modifier; only plain Return, Space and Escape are acted on.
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
                Accept?.Invoke(cb, EventArgs.Empty, "");
                e.Handled = true;
                return;
            }
            // Space is marked handled here; the toggle comes through GallavoSpace from this box's
            // preview handler.
            if (e.KeyCode == Keys.Space)
            {
                e.Handled = true;
                return;
            }
            if (e.KeyCode == Keys.Escape)
            {
                Cancel?.Invoke(cb, EventArgs.Empty, GallavoListView.clearIncompleteEditSignal.notActivated);
                e.Handled = true;
                return;
            }
        }

        public void getTLVText(ListViewItem.ListViewSubItem subItem)
        {
            Text = subItem.Text;
            // Only the exact text "True" checks the box; "true", "1", an empty cell or any other
            // text leaves it unchecked.
            cb.Checked = subItem.Text == "True";
        }

        public void setTLVText(ListViewItem.ListViewSubItem subItem)
        {
            // The chained assignment writes the same string to both the subitem and this box's
            // Text, keeping the shown text in step with the stored value.
            subItem.Text = Text = cb.Checked ? "True" : "False";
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

            // A TextBox that does not accept tabs never raises KeyDown for Tab, so Tab is caught
            // here and passed to GallavoKeyDown as a new KeyEventArgs built from its key data.
            if (e.KeyCode == Keys.Tab)
            {
                KeyEventArgs k0 = new KeyEventArgs(e.KeyData);
                GallavoKeyDown?.Invoke(this, k0);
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
            // Only Shift held alone with F1 or F2 is forwarded. Shift+F2 goes to GallavoKeyDown,
            // while Ctrl+Shift+F2 or a plain F2 falls through to the base handler.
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
            // Return and Escape are taken only when a handler is attached; with none, the key
            // falls through to the TextBox. Return also reaches GallavoKeyDown after Accept.
            if (e.KeyCode == Keys.Return && Accept != null)
            {
                Accept(this, EventArgs.Empty, "");
                GallavoKeyDown?.Invoke(this, e);
                e.Handled = true;
                return;
            }
            if (e.KeyCode == Keys.Escape && Cancel != null)
            {
                Cancel(this, EventArgs.Empty, GallavoListView.clearIncompleteEditSignal.notActivated);
                e.Handled = true;
                return;
            }
            // Navigation keys are marked handled so the TextBox caret stays put; the grid receives
            // them through GallavoKeyDown instead.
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
                GallavoKeyDown?.Invoke(this, e);
                e.Handled = true;
                return;
            }


            base.OnKeyDown(e);
        }

        private void ActionGallavoMouseDown(object? sender, MouseEventArgs e)
        {
            GallavoMouseDown?.Invoke(this, e, false);
        }

        public void ClickControlMouseClick(object? sender, MouseEventArgs e)
        {
            GallavoMouseDown?.Invoke(this, e, false);
        }

        /// <summary>
        /// The press is reported before the double click, with the same mouse arguments.
        /// </summary>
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
}
