/*
 * Provides a whole-number input made of a text box and six step buttons on one panel inside the
 * control. Every route to the number goes through the Value setter: typing, a button click or
 * code. That setter clamps to Minimum..Maximum, rewrites the text when it differs, and raises
 * OnChanged only when the stored number actually changes. Key presses and preview keys in the text
 * box, and leaving the control, are passed on as the control's own events, with the control as
 * sender.
 */
using System;
using System.Windows.Forms;

namespace BranoNex
{
    public delegate void OnChangedEventHandler(object sender, int value, System.EventArgs e);
    public delegate void OnLeaveMnudEventHandler( object sender, System.EventArgs e );
    public delegate void OnKeyDownTextBoxEventHandler( object sender, KeyEventArgs e );
    public delegate void OnPreviewKeyDownMnudEventHandler( object sender, PreviewKeyDownEventArgs e );

    /// <summary>
    /// Up/down control for a whole number: a panel, bordered by MnudPanelBorder, holding a text box
    /// that shows Value and takes digits, and up and down buttons that step by the major, mid and
    /// minor increments. Value stays within Minimum..Maximum.
    /// </summary>
    public class MultiNumericUpDown : UserControl
    {
        private readonly Panel panel = new Panel();
        private readonly TextBox textBox = new TextBox();
        /// <summary>
        /// Index i sits in column i / 2 (0 major, 1 mid, 2 minor) and row i % 2 (0 adds, 1
        /// subtracts); the layout loop, Increment, ShowIncrements and ButtonClick all rely on this
        /// order.
        /// </summary>
        private readonly Button[] buttons = new Button[6];
        private readonly ToolTip toolTip = new ToolTip();
        private int mnudvalue = 0, minimum = 0, maximum = 100;
        private int majorincrement = 10, midincrement = 5, minorincrement = 1;
        private string mnudlabel = "";

        public event OnChangedEventHandler OnChanged;
        public event OnKeyDownTextBoxEventHandler OnTextBoxKeyDown;
        public event OnPreviewKeyDownMnudEventHandler OnPreviewKeyDownMnud;
        public event OnLeaveMnudEventHandler OnLeaveMnud;

        public MultiNumericUpDown()
        {
            panel.Dock = DockStyle.Fill;
            textBox.Location = new System.Drawing.Point(2, 5);
            textBox.Width = 30;
            // Set before the TextChanged handler is attached, so this first text does not pass
            // through Value.
            textBox.Text = "0";
            textBox.KeyDown += new KeyEventHandler(TextBoxKeyDown);
            textBox.KeyPress += new KeyPressEventHandler(TextBoxKeyPress);
            textBox.TextChanged += new EventHandler(TextBoxTextChanged);
            textBox.PreviewKeyDown += new PreviewKeyDownEventHandler(TextBoxPreviewKeyDown);
            panel.Controls.Add(textBox);
            // One column a step size, major to minor: the up button above, the down button below.
            for (int i = 0; i < 6; i++)
            {
                buttons[i] = new Button();
                buttons[i].Font = new System.Drawing.Font(Font.FontFamily, 6F);
                // Example: i = 3 gives column 1 and row 1, so x = 56 and y = 15, the mid-step down
                // button.
                buttons[i].Bounds = new System.Drawing.Rectangle(34 + 22 * (i / 2), 15 * (i % 2), 22, 15);
                buttons[i].Click += new EventHandler(ButtonClick);
                panel.Controls.Add(buttons[i]);
            }
            Controls.Add(panel);
            Leave += new EventHandler(MnudLeave);
            // Labels the buttons now that all six exist; the increment setters call the same
            // method later.
            ShowIncrements();
        }

        public int Value
        {
            get { return mnudvalue; }
            set
            {
                // Example: 130 with 0..100 gives 100, and -5 gives 0; if Minimum exceeds Maximum
                // the result is always Minimum, since Math.Max is applied last.
                int v = Math.Max(minimum, Math.Min(maximum, value));
                bool changed = v != mnudvalue;
                mnudvalue = v;
                // Writing the text fires TextChanged, which parses the same number and calls this
                // setter again; there the text already matches and nothing changed, so the round
                // trip stops. The caret goes to the end so typing continues after the digits.
                if (textBox.Text != v.ToString())
                {
                    textBox.Text = v.ToString();
                    textBox.SelectionStart = textBox.Text.Length;
                }
                if (changed) OnChanged?.Invoke(this, v, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reassigning the current value clamps it into the new bound and may raise OnChanged.
        /// </summary>
        public int Minimum { get { return minimum; } set { minimum = value; Value = mnudvalue; } }
        public int Maximum { get { return maximum; } set { maximum = value; Value = mnudvalue; } }
        public int MajorIncrement { get { return majorincrement; } set { majorincrement = value; ShowIncrements(); } }
        public int MidIncrement { get { return midincrement; } set { midincrement = value; ShowIncrements(); } }
        public int MinorIncrement { get { return minorincrement; } set { minorincrement = value; ShowIncrements(); } }

        /// <summary>
        /// The tool tip text of the text box and the buttons.
        /// </summary>
        public string MnudLabel
        {
            get { return mnudlabel; }
            set
            {
                mnudlabel = value;
                toolTip.SetToolTip(textBox, value);
                foreach (Button b in buttons) toolTip.SetToolTip(b, value);
            }
        }

        public BorderStyle MnudPanelBorder
        {
            get { return panel.BorderStyle; }
            set { panel.BorderStyle = value; }
        }

        public bool ButtonTabStop
        {
            // Reads only the first button; the setter writes all six.
            get { return buttons[0].TabStop; }
            set { foreach (Button b in buttons) b.TabStop = value; }
        }

        /// <summary>
        /// true highlights the text box, false restores its colour.
        /// </summary>
        public void FocusColorTextBox(bool focus)
        {
            textBox.BackColor = focus ? System.Drawing.Color.LightYellow : System.Drawing.SystemColors.Window;
        }

        private int Increment(int button)
        {
            // Example: button 5 is in column 2, so step is minorincrement, and being odd it
            // returns -minorincrement, -1 by default.
            int step = button / 2 == 0 ? majorincrement : button / 2 == 1 ? midincrement : minorincrement;
            return button % 2 == 0 ? step : -step;
        }

        private void ShowIncrements()
        {
            for (int i = 0; i < 6; i++)
                buttons[i].Text = (i % 2 == 0 ? "+" : "-") + Math.Abs(Increment(i));
        }

        private void ButtonClick(object sender, EventArgs e)
        {
            // The sender's index picks the signed step, and the sum goes through Value, so a step
            // past a bound stops at that bound, e.g. 95 + 10 gives 100.
            Value = mnudvalue + Increment(Array.IndexOf(buttons, sender));
        }

        private void TextBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits and control keys such as Backspace get through, so a minus sign cannot
            // be typed.
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar)) e.Handled = true;
        }

        private void TextBoxTextChanged(object sender, EventArgs e)
        {
            int typed;
            // Text that does not parse, such as an empty box, leaves Value unchanged. A typed
            // number outside the range is clamped and the box rewritten, e.g. 150 becomes 100, and
            // 007 becomes 7.
            if (int.TryParse(textBox.Text, out typed)) Value = typed;
        }

        private void TextBoxKeyDown(object sender, KeyEventArgs e)
        {
            OnTextBoxKeyDown?.Invoke(this, e);
        }

        private void TextBoxPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            OnPreviewKeyDownMnud?.Invoke(this, e);
        }

        private void MnudLeave(object sender, EventArgs e)
        {
            OnLeaveMnud?.Invoke(this, e);
        }
    }

    public enum BitOrByte { bit, byte1dig, byte2dig, byte3dig, byte4dig, byte5dig, byte6dig, byte7dig, byte8dig }
}
