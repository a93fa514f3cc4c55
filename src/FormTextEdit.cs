/*
 * Shows a multiline text box preloaded with the text passed in, above OK and Cancel buttons whose
 * DialogResult closes the dialog. The caller checks DialogResult and then reads EditText. Only
 * Cancel has a key, Escape, because no AcceptButton is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BranoNex
{
    /// <summary>
    /// The dialog that TextCellEditorEmbeddedControl opens. OK sets DialogResult.OK and EditText to
    /// the edited text; Cancel leaves the cell alone.
    /// </summary>
    public class FormTextEdit : Form
    {
        private readonly TextBox textBox = new TextBox();

        public FormTextEdit(string text)
        {
            Text = "Edit";
            ClientSize = new Size(360, 160);
            textBox.Multiline = true;
            textBox.Bounds = new Rectangle(10, 10, 340, 105);
            textBox.Text = text;
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Bounds = new Rectangle(190, 125, 75, 25);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Bounds = new Rectangle(275, 125, 75, 25);
            Controls.Add(textBox);
            Controls.Add(ok);
            Controls.Add(cancel);
            CancelButton = cancel;
        }

        /// <summary>
        /// Reads the box on every call, so after Cancel it still returns the typed text; that is
        /// why the DialogResult must be checked first.
        /// </summary>
        public string EditText
        {
            get { return textBox.Text; }
        }
    }
}
