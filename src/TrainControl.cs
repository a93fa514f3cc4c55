/*
 * Shows a train's direction as three radio buttons (forward, reverse, stop) and its speed in a
 * MultiNumericUpDown, and reports changes through one OnChanged event that says whether direction,
 * speed or both were set. The Direction and Speed setters serve both code and the user. A change
 * made in code is pushed into the widgets under externalblock, so the widget handlers return
 * early. A change made by the user reaches the setters under internalblock, so they do not write
 * back to the widgets. Keys typed in the up/down select a direction, and a moving train is kept
 * from switching straight between forward and reverse.
 */
using System;
using System.Windows.Forms;

namespace BranoNex
{
    public enum Direction { forward, reverse, stop }

    /// <summary>
    /// bothset is raised only by SpeedAndDirection, after both values are stored.
    /// </summary>
    public enum Changed { direction, speed, bothset }

    public delegate void OnChangedTrainEventHandler(object sender, Changed dirorspeed, Direction direction, int speed, System.EventArgs e);

    public partial class TrainControl : UserControl
    {
        /// <summary>
        /// Last direction taken, against which a click on F or R is judged; both the Direction
        /// setter and radioButton_CheckedChanged update it.
        /// </summary>
        private Direction previousDirection;
        /// <summary>
        /// externalblock marks a widget update made by the setters, internalblock a setter call
        /// made from a widget handler, and eventblock a combined set whose separate events are held
        /// back.
        /// </summary>
        private bool externalblock = false, internalblock = false, eventblock = false;
        private Direction direction = Direction.stop;
        private int speed = 0;
        private string label = "Track";
        private bool protectreversal = true;
        /// <summary>
        /// Set while a refused radio click is undone, so the re-check of the old button is ignored.
        /// </summary>
        private bool blocked = false;

        [System.ComponentModel.Category("Trains")]
        [System.ComponentModel.Description("Railway track direction")]
        [System.ComponentModel.Browsable(false)]

        public Direction Direction
        {
            get { return direction; }
            set
            {
                direction = value;
                // A direction set here counts as the previous one for the next click.
                previousDirection = value;
                // A radio button checked here bypasses the reversal guard, because
                // radioButton_CheckedChanged returns at once under externalblock.
                if (!internalblock)
                {
                    externalblock = true;
                    if (direction == Direction.forward) radioButtonF.Checked = true;
                    else if (direction == Direction.reverse) radioButtonR.Checked = true;
                    else if (direction == Direction.stop) radioButtonS.Checked = true;

                    externalblock = false;
                }

                // The event fires on every set, even when the direction is the same as before.
                if (!eventblock) RaiseOnChanged(Changed.direction, value, Speed, EventArgs.Empty);
            }
        }

        [System.ComponentModel.Category("Trains")]
        [System.ComponentModel.Description("Railway track speed")]
        [System.ComponentModel.Browsable(false)]

        public int Speed
        {
            get { return speed; }
            set
            {
                speed = value;
                if (!internalblock)
                {
                    externalblock = true;
                    // The up/down raises its own OnChanged for this, which
                    // multiNumericUpDown1_OnChanged drops while externalblock is set.
                    multiNumericUpDown1.Value = value;
                    externalblock = false;
                }
                if (!eventblock) RaiseOnChanged(Changed.speed, this.Direction, value, EventArgs.Empty);
            }
        }

        public void SpeedAndDirection( int _speed, Direction _direction )
        {
            // With events held back, the two setters only store values and update the widgets;
            // listeners then get one bothset event with the final values instead of separate speed
            // and direction events.
            eventblock = true;
            Speed = _speed;
            this.Direction = _direction;
            eventblock = false;
            RaiseOnChanged( Changed.bothset, this.Direction, Speed, EventArgs.Empty );
        }

        [System.ComponentModel.Category("Trains")]
        [System.ComponentModel.Description("Railway track label")]

        public string Label
        {
            get { return label; }
            set
            {
                label = value;
                label1.Text = value;
            }
        }

        [System.ComponentModel.Category("Trains")]
        [System.ComponentModel.Description("Railway track label")]

        public string TcToolTip
        {
            get
            {
                // The up/down is null until InitializeComponent has run, so before that the tool
                // tip reads as empty and a set is dropped.
                if (multiNumericUpDown1 != null)
                    return multiNumericUpDown1.MnudLabel;
                else
                    return String.Empty;
            }
            set
            {
                if (multiNumericUpDown1 != null)
                    multiNumericUpDown1.MnudLabel = value;
            }
        }

        [System.ComponentModel.Category("Trains")]
        [System.ComponentModel.Description("Railway track protect against direction reversal, while moving")]

        public Boolean ProtectReversal
        {
            get { return protectreversal; }
            set { protectreversal = value; }
        }

        [System.ComponentModel.Category("Trains")]
        [System.ComponentModel.Description("Border style of panel frame around MultiNumericUpDown visible")]

        public BorderStyle MnudPanelBorder
        {
            get { return multiNumericUpDown1.MnudPanelBorder; }
            set { multiNumericUpDown1.MnudPanelBorder = value; }
        }

        [ System.ComponentModel.Category("Trains"),
                System.ComponentModel.Description("Set all radio button TabStop values in train control")
        ]

        public bool RadioButtonTabStop
        {
            // True only when all three stop on Tab; RadioButtonTabStopFalse is true only when none
            // does, so a mix makes both false.
            get { return this.radioButtonF.TabStop && this.radioButtonR.TabStop && this.radioButtonS.TabStop; }

            set
            {
                this.radioButtonF.TabStop = value;
                this.radioButtonR.TabStop = value;
                this.radioButtonS.TabStop = value;
            }
        }

        public bool RadioButtonTabStopFalse
        {
            get { return !this.radioButtonF.TabStop && !this.radioButtonR.TabStop && !this.radioButtonS.TabStop; }
        }

        [ System.ComponentModel.Category("Trains"),
                System.ComponentModel.Description("Set all button TabStop values in UpDown control")
        ]
        public bool ButtonTabStop
        {
            get { return multiNumericUpDown1.ButtonTabStop; }
            set { multiNumericUpDown1.ButtonTabStop = value; }
        }

        public TrainControl()
        {
            InitializeComponent();
        }

        public event OnChangedTrainEventHandler OnChanged;
        /// <summary>
        /// Being protected and virtual, a derived class can override it to see every change before
        /// or instead of the listeners.
        /// </summary>
        protected virtual void RaiseOnChanged(Changed dirorspeed, Direction direction, int speed, EventArgs e)
        { if (OnChanged != null) OnChanged(this, dirorspeed, direction, speed, e); }

        private void multiNumericUpDown1_OnChanged(object sender, int value, EventArgs e)
        {
            // A change the Speed setter pushed into the up/down is already stored, so it is
            // ignored.
            if (externalblock) return;

            // A user edit stores the speed and raises a speed event, without writing the value
            // back to the up/down.
            internalblock = true;
            Speed = value;
            internalblock = false;
        }

        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            // externalblock means the Direction setter checked this button, and blocked means a
            // refused click is being undone; neither is a user choice.
            if (externalblock) return;
            if (blocked) return;
            // Only the button being checked chooses; the one being unchecked reports nothing.
            if (!((RadioButton)sender).Checked) return;
            // Keeps the Direction setter from re-checking the radio buttons this handler was
            // called from.
            internalblock = true;

            if (radioButtonF == sender)
            {
                // Example: at reverse and speed 30 with protection on, clicking F re-checks R and
                // leaves Direction as reverse, with no event; at speed 0 the train turns forward.
                // Going through S first is allowed, since S sets the previous direction to stop.
                if (previousDirection == Direction.reverse && protectreversal && Speed != 0)
                {
                    blocked = true;
                    // Re-checking R also unchecks F; both resulting CheckedChanged calls return
                    // early on blocked.
                    radioButtonR.Checked = true;
                    blocked = false;
                }
                else this.Direction = Direction.forward;
            }
            else if (radioButtonR == sender)
            {
                if (previousDirection == Direction.forward && protectreversal && Speed != 0)
                {
                    blocked = true;
                    radioButtonF.Checked = true;
                    blocked = false;
                }
                else this.Direction = Direction.reverse;
            }
            else if (radioButtonS == sender)
            {
                this.Direction = Direction.stop;
            }

            // After a refused click, this keeps the previous direction at the one still in force.
            previousDirection = this.Direction;
            internalblock = false;
        }

        private void TrainControl_Load(object sender, EventArgs e)
        {
            // Matches the button that is checked at start (S, unless Direction was set before), so
            // the first F or R is judged against the direction shown.
            previousDirection = this.Direction;

        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        private void TrainControl_Click(object sender, EventArgs e)
        {

        }

        private void TrainControl_Enter(object sender, EventArgs e)
        {

        }

        private void TrainControl_MouseDown(object sender, MouseEventArgs e)
        {
        }

        private void multiNumericUpDown1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Plain F, R and S keys act here like clicks on the matching radio button, so they go
            // through the reversal guard; unlike the text box path, modifier keys are not checked
            // here.
            if (e.KeyCode == Keys.F)
            {
                radioButtonF.PerformClick();
            }
            else if (e.KeyCode == Keys.R)
            {
                radioButtonR.PerformClick();
            }
            else if (e.KeyCode == Keys.S)
            {
                radioButtonS.PerformClick();
            }
            // Then passes the key to this control's own PreviewKeyDown listeners.
            this.OnPreviewKeyDown(e);
        }


        private void multiNumericUpDown1_OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Only unmodified keys select a direction, so for example Shift+F does nothing here.
            if (!e.Alt && !e.Control && !e.Shift)
            {
                // move forward 
                if (e.KeyCode == Keys.F)
                {
                    radioButtonF.PerformClick();
                    e.Handled = true;
                }

                // move reverse 
                else if (e.KeyCode == Keys.R)
                {
                    radioButtonR.PerformClick();
                    e.Handled = true;
                }

                // stop 
                else if (e.KeyCode == Keys.S)
                {
                    radioButtonS.PerformClick();
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.Right)
                {
                    // Right steps one place, from R to S or from S to F, and Left steps back. crb
                    // holds the button checked before the click, so the second test cannot match
                    // after the first one has moved. F with Right, or R with Left, stays put.
                    RadioButton crb = getCheckedRadioButton();
                    if (crb == radioButtonR) radioButtonS.PerformClick();
                    if (crb == radioButtonS) radioButtonF.PerformClick();
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.Left)
                {
                    RadioButton crb = getCheckedRadioButton();
                    if (crb == radioButtonF) radioButtonS.PerformClick();
                    if (crb == radioButtonS) radioButtonR.PerformClick();
                    e.Handled = true;
                }
            }
        }

        private RadioButton getCheckedRadioButton()
        {
            if (radioButtonF.Checked) return radioButtonF;
            if (radioButtonR.Checked) return radioButtonR;
            if (radioButtonS.Checked) return radioButtonS;
            // Null when no button is checked, in which case Left and Right do nothing.
            return null;
        }

        /// <summary>
        /// Hooked to Enter on all three direction buttons, so the text box is highlighted while any
        /// of them has focus. radioButton_Leave clears it.
        /// </summary>
        private void radioButton_Enter(object sender, EventArgs e)
        {
            multiNumericUpDown1.FocusColorTextBox(true);
        }

        private void radioButton_Leave(object sender, EventArgs e)
        {
            multiNumericUpDown1.FocusColorTextBox(false);
        }

        private void multiNumericUpDown1_OnLeaveMnud(object sender, EventArgs e)
        {

        }

        private void multiNumericUpDown1_OnPreviewKeyDownMnud(object sender, PreviewKeyDownEventArgs e)
        {
            // Passes the text box's preview keys on as this control's own PreviewKeyDown.
            this.OnPreviewKeyDown(e);
        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {

        }
    }
}
