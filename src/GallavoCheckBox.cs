/*
 * Turns a check box into a two-state control whose state is its ImageIndex: the constructor draws
 * an unchecked glyph at index 0 and a checked one at index 1. Checked, checkedState and CheckState
 * all read or write that index. A real change raises the class's own CheckedChanged event with
 * null arguments. Mouse clicks go to a Click helper, whose MouseClick and DoubleClick events call
 * back into this class. A click or the space key toggles the state. With EmbeddedControl set, only
 * the centred image is painted and only clicks near the centre toggle.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.ComponentModel;
using System.Drawing;

namespace BranoNex
{
    public class GallavoCheckBox : CheckBox
    {
        [Browsable(false)]
        public bool ThreeState { get; set; }

        /// <summary>
        /// Each value is also the index of its glyph in the image list, so casting between this
        /// enum and ImageIndex converts the state.
        /// </summary>
        public enum CheckedStateMode
        {
            UnChecked = 0,
            Checked = 1
        }
        private bool embeddedControl;
        private Click click = new Click();

        public bool EmbeddedControl
        {
            get
            {
                return embeddedControl;
            }
            set
            {
                embeddedControl = value;
            }
        }

        public GallavoCheckBox() : base()
        {
            this.ImageList = new ImageList();
            for (int i = 0; i < 2; i++)
            {
                Bitmap b = new Bitmap(16, 16);
                Graphics g = Graphics.FromImage(b);
                switch (i)
                {
                    case (int)CheckedStateMode.UnChecked:
                        CheckBoxRenderer.DrawCheckBox(g, new Point(0, 1), CheckBoxState.UncheckedNormal);
                        break;

                    case (int)CheckedStateMode.Checked:
                        CheckBoxRenderer.DrawCheckBox(g, new Point(0, 1), CheckBoxState.CheckedNormal);
                        break;
                }
                g.Dispose();
                this.ImageList.Images.Add(b);
            }
            base.ThreeState = false;
            
            this.KeyPress += new KeyPressEventHandler(GallaVoKeyPress);

            click.DoubleClick += new MouseEventHandler(ClickDoubleClick);
            click.MouseClick += new MouseEventHandler(ClickMouseDown);
            // These two styles switch off the standard click and double-click behaviour Windows
            // Forms gives a control.
            this.SetStyle(ControlStyles.StandardClick, false);
            this.SetStyle(ControlStyles.StandardDoubleClick, false);
        }

        /// <summary>
        /// Reads the state straight from ImageIndex; before any image is set the index is -1, which
        /// casts to no named value. The setter does nothing when the index already matches, so
        /// CheckedChanged fires only on a real change, for example from 0 to 1.
        /// </summary>
        [Browsable(false)]
        public GallavoCheckBox.CheckedStateMode checkedState
        {
            get
            {
                return (CheckedStateMode)this.ImageIndex;
            }

            set
            {
                if (this.ImageIndex == (int)value)
                    return;
                this.ImageIndex = (int)value;
                this.OnCheckedChanged(null);
            }
        }

        /// <summary>
        /// Hides the base Checked: it is true exactly when ImageIndex is 1. Setting it goes through
        /// checkedState, so it raises this class's CheckedChanged and leaves the base Checked value
        /// alone.
        /// </summary>
        public bool Checked
        {
            get
            {
                if (this.checkedState == CheckedStateMode.Checked)
                {
                    return true;
                }

                else
                {
                    return false;
                }
            }
            set
            {

                if (value == true)
                {
                    this.checkedState = CheckedStateMode.Checked;
                    
                }
                else
                {
                    this.checkedState = CheckedStateMode.UnChecked;
                }
            }
        }

        public event EventHandler CheckedChanged;
        protected virtual void OnCheckedChanged(EventArgs e)
        {
            if (CheckedChanged != null)
                CheckedChanged(this, e);
        }
        
        public CheckState CheckState
        {
            get
            {
                if (this.checkedState.Equals(CheckedStateMode.Checked))
                    return CheckState.Checked;
                else if (this.checkedState.Equals(CheckedStateMode.UnChecked))
                    return CheckState.Unchecked;
                else
                    return CheckState.Indeterminate;
            }
        }

        /// <summary>
        /// Empty, so the inherited double-click notification raises nothing; double clicks reach
        /// callers only through the DoubleClick event declared further down, fed by the helper.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (SolidBrush brush = new SolidBrush(this.BackColor))
                e.Graphics.FillRectangle(brush, 0, 0, this.Width, this.Height);
            if (EmbeddedControl)
            {
                int x,y;
                int halfWidth = this.Width / 2;
                int halfHeight = this.Height / 2;
                // Centres the 16-pixel image. A 40 by 20 control gives halfWidth 20 and x 12, and
                // halfHeight 10 and y 2. A half size of 8 or less pins that side to 0.
                x = halfWidth > 8 ? halfWidth - 8 : 0;
                y = halfHeight > 8 ? halfHeight - 8 : 0;
                // Throws unless ImageIndex is 0 or 1.
                // The image list hands out a copy of the image, released once drawn.
                using (Image image = this.ImageList.Images[this.ImageIndex])
                    e.Graphics.DrawImage(image, new Point(x, y));
            }
            else
                base.OnPaint(e);
        }

        #region OnCreateControl
        protected override void OnCreateControl()
        {
            // A state loaded before the control was created is kept.
            if (this.ImageIndex < 0)
            {
                // Routed through checkedState, this moves ImageIndex from -1 to 0 and raises
                // CheckedChanged; the next line then writes the same index.
                this.Checked = false;
                this.ImageIndex = (int)CheckedStateMode.UnChecked;
            }
            this.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.Appearance = Appearance.Button;
            this.FlatStyle = FlatStyle.Flat;
            this.FlatAppearance.CheckedBackColor = SystemColors.Control;
            this.FlatAppearance.MouseDownBackColor = SystemColors.Control;
            this.FlatAppearance.MouseOverBackColor = SystemColors.Control;
            this.FlatAppearance.BorderSize = 0;
        }
        #endregion

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode ==  Keys.Space)
            {
                this.Checked = !this.Checked;
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
        }

        protected void GallaVoKeyPress(Object sender, KeyPressEventArgs e)
        {
            
        }

        #region MouseClick
        /// <summary>
        /// Every click goes to the helper instead of the base handler; the toggling happens in
        /// ClickMouseDown when the helper raises MouseClick.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            this.click.MousePress(this, e);
        }

        private void ClickMouseDown(object sender, MouseEventArgs e)
        {
            // Builds a 20 by 20 pixel hit box around the centre, and a half size of 10 or less
            // uses the full extent. A 60 by 30 control gives x from 20 to 40 and y from 5 to 25,
            // edges excluded. A click at (25, 10) then toggles and one at (50, 10) does not.
            int halfWidth = this.Width / 2;
            int x1, y1, x2, y2;
            x1 = halfWidth > 10 ? halfWidth - 10 : 0;
            x2 = halfWidth > 10 ? halfWidth + 10 : this.Width;
            int halfHeight = this.Height / 2;
            y1 = halfHeight > 10 ? halfHeight - 10 : 0;
            y2 = halfHeight > 10 ? halfHeight + 10 : this.Height;

            if (!EmbeddedControl || e.X > x1 && e.X < x2 && e.Y > y1 && e.Y < y2)
            {
                this.Checked = !this.Checked;
            }
            this.Focus();
        }

        private void ClickDoubleClick(object sender, MouseEventArgs e)
        {
            this.OnDoubleClick(sender, e);
        }

        public event MouseEventHandler DoubleClick;
        protected virtual void OnDoubleClick(object sender, MouseEventArgs e)
        {
            if (this.DoubleClick != null)
            {
                DoubleClick(sender, e);
            }
        }
        #endregion

    }
}
