/*
 * Builds a fixed help dialog in its constructor: a label with the key list followed by a blank
 * line and GallavoListView.GallavoListViewVersion(), and a single button. That button is both
 * AcceptButton and CancelButton and carries DialogResult.OK, so Return, Escape and a click each
 * close the dialog with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BranoNex
{
    /// <summary>
    /// The help dialog that Shift+F2 opens: the grid's keys and GallavoListViewVersion(), closed
    /// with OK.
    /// </summary>
    public class FormHelp : Form
    {
        public FormHelp()
        {
            Text = "GallavoListView";
            ClientSize = new Size(360, 250);
            Label label = new Label();
            label.Bounds = new Rectangle(10, 10, 340, 190);
            // The label is 190 tall for about ten lines, and the \r\n breaks are what split the
            // text into lines.
            label.Text = "Arrow keys: move the focused cell\r\n" +
                "PageUp, PageDown, Home, End: scroll\r\n" +
                "Return: select the row, again: action\r\n" +
                "Tab: next control\r\n" +
                "Alt+click: select the row\r\n" +
                "Double click: action\r\n" +
                "Shift+F2: this help\r\n\r\n" +
                GallavoListView.GallavoListViewVersion();
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Bounds = new Rectangle(275, 215, 75, 25);
            Controls.Add(label);
            Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = ok;
        }
    }
}
