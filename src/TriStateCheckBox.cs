/*
 * Turns a check box into a three-state control whose state is its ImageIndex. The constructor
 * draws five glyphs: unchecked, checked, and three alternative looks for the third state.
 * ThirdState picks which of those three the control uses, and checkedState refuses the two that
 * don't match. The hiding CheckState property maps the index to CheckState values and back, while
 * checkedState keeps the base Checked in step and raises the class's own CheckedChanged. A click
 * cycles unchecked, checked, third state, unchecked, then raises MouseClick and CheckedChanged.
 * EmbeddedControl limits painting and hit testing to the centre.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.ComponentModel;
using System.Drawing;

namespace BranoNex
{
    public class TriStateCheckBox : CheckBox
    {
        /// <summary>
        /// Kept out of the property grid; the constructor sets the base ThreeState to true
        /// directly.
        /// </summary>
        [Browsable(false)]
        public bool ThreeState { get; set; }

        /// <summary>
        /// Values double as image list indexes; the last three are alternative looks for the single
        /// third state.
        /// </summary>
        public enum CheckedStateMode
        {
            UnChecked = 0,
            Checked = 1,
            MixedUnChecked = 2,
            MixedChecked = 3,
            Undetermined = 4
        }

        /// <summary>
        /// Names which CheckedStateMode value serves as the third state; these numbers are not
        /// image indexes.
        /// </summary>
        public enum ThirdStateMode
        {
            MixedUnChecked = 0,
            MixedChecked = 1,
            Undetermined = 2
        }

        private bool embeddedControl;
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

        private TriStateCheckBox.ThirdStateMode thirdState = TriStateCheckBox.ThirdStateMode.Undetermined;
        /// <summary>
        /// Changing this leaves the current image as it is. A control showing an earlier third
        /// state still returns to UnChecked on the next click, because every third-state index maps
        /// there.
        /// </summary>
        public TriStateCheckBox.ThirdStateMode ThirdState
        {
            get
            {
                return thirdState;
            }

            set
            {
                thirdState = value;
            }

        }

        /// <summary>
        /// Only UnChecked, Checked and the value matching ThirdState get through; the others return
        /// silently. With ThirdState MixedChecked, setting Undetermined changes nothing. Setting
        /// MixedChecked moves the index to 3, sets the base Checked to true and raises
        /// CheckedChanged.
        /// </summary>
        [Browsable(false)]
        public TriStateCheckBox.CheckedStateMode checkedState
        {
            get
            {
                return (CheckedStateMode)this.ImageIndex;
            }

            set
            {
                if (this.thirdState == ThirdStateMode.Undetermined)
                {
                    if (value == CheckedStateMode.MixedUnChecked || value == CheckedStateMode.MixedChecked)
                        return;
                }
                if (this.thirdState == ThirdStateMode.MixedUnChecked)
                {
                    if (value == CheckedStateMode.Undetermined || value == CheckedStateMode.MixedChecked)
                        return;
                }
                if (this.thirdState == ThirdStateMode.MixedChecked)
                {
                    if (value == CheckedStateMode.MixedUnChecked || value == CheckedStateMode.Undetermined)
                        return;
                }

                // A value equal to the current index is ignored, so no event fires.
                if (this.ImageIndex == (int)value)
                    return;
                this.ImageIndex = (int)value;
                // Base Checked is true only for Checked and MixedChecked; every other value,
                // including the Undetermined look, leaves it false.
                switch (this.ImageIndex)
                {
                    case (int)CheckedStateMode.Checked:
                        this.Checked = true;
                        break;

                    case (int)CheckedStateMode.MixedChecked:
                        this.Checked = true;
                        break;

                    case (int)CheckedStateMode.UnChecked:
                        this.Checked = false;
                        break;

                    case (int)CheckedStateMode.MixedUnChecked:
                        this.Checked = false;
                        break;

                    case (int)CheckedStateMode.Undetermined:
                        this.Checked = false;
                        break;

                    default:
                        this.Checked = false;
                        break;
                }
                this.OnCheckedChanged(null);
            }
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
                // Centres the 16-pixel image: a 40 by 20 control draws it at (12, 2), and a half
                // size of 8 or less pins that side to 0.
                x = halfWidth > 8 ? halfWidth - 8 : 0;
                y = halfHeight > 8 ? halfHeight - 8 : 0;
                // The image list hands out a copy of the image, released once drawn.
                using (Image image = this.ImageList.Images[this.ImageIndex])
                    e.Graphics.DrawImage(image, new Point(x, y));
            }
            else
                base.OnPaint(e);
        }

        public event EventHandler CheckedChanged;
        protected virtual void OnCheckedChanged(EventArgs e)
        {
            if (CheckedChanged != null)
                CheckedChanged(this, e);
        }

        /// <summary>
        /// Hides the base CheckState. The getter reports 1 as Checked, 0 as Unchecked, and anything
        /// else, such as 2, 3, 4 or -1, as Indeterminate.
        /// </summary>
        public new CheckState CheckState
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
            // Writes ImageIndex directly, so unlike checkedState it neither updates the base
            // Checked nor raises CheckedChanged. Indeterminate takes its index from ThirdState;
            // for example, MixedUnChecked gives 2.
            set
            {
                if (value == CheckState.Checked)
                    this.ImageIndex = (int)CheckedStateMode.Checked;
                else if (value == CheckState.Unchecked)
                    this.ImageIndex = (int)CheckedStateMode.UnChecked;
                else
                {
                    if (this.thirdState == ThirdStateMode.Undetermined)
                        this.ImageIndex = (int)CheckedStateMode.Undetermined;
                    else if (this.thirdState == ThirdStateMode.MixedUnChecked)
                        this.ImageIndex = (int)CheckedStateMode.MixedUnChecked;
                    else if (this.thirdState == ThirdStateMode.MixedChecked)
                        this.ImageIndex = (int)CheckedStateMode.MixedChecked;
                }
            }

        }

        #region CheckBox
        public TriStateCheckBox() : base()
        {
            this.ImageList = new ImageList();
            for (int i = 0; i < 5; i++)
            {
                Bitmap b = new Bitmap(16, 16);
                Graphics g = Graphics.FromImage(b);
                switch (i)
                {
                    case (int)CheckedStateMode.UnChecked:
                        CheckBoxRenderer.DrawCheckBox(
                            g, new Point(0, 1), CheckBoxState.UncheckedNormal);
                        break;

                    case (int)CheckedStateMode.Checked:
                        CheckBoxRenderer.DrawCheckBox(
                            g, new Point(0, 1), CheckBoxState.CheckedNormal);
                        break;

                    case (int)CheckedStateMode.MixedUnChecked:
                        // The two mixed looks are drawn by hand as a coloured outlined box with a
                        // filled square inset by three pixels, plum for the unchecked look and
                        // aqua for the checked one.
                        g.DrawRectangle(Pens.Plum, 0, 1, 13, 13);
                        g.FillRectangle(Brushes.Plum, 3, 4, 8, 8);
                        break;

                    case (int)CheckedStateMode.MixedChecked:
                        g.DrawRectangle(Pens.Aqua, 0, 1, 13, 13);
                        g.FillRectangle(Brushes.Aqua, 3, 4, 8, 8);
                        break;

                    case (int)CheckedStateMode.Undetermined:
                        CheckBoxRenderer.DrawCheckBox(
                            g, new Point(0, 1), CheckBoxState.MixedNormal);
                        break;
                }
                g.Dispose();
                this.ImageList.Images.Add(b);
            }
            // Puts the base check box into three-state mode, separate from the ThreeState property
            // declared here.
            base.ThreeState = true;
        }

        protected override void OnCreateControl()
        {
            // A state loaded before the control was created is kept.
            if (this.ImageIndex < 0)
            {
                this.Checked = false;
                this.ImageIndex = (int)CheckedStateMode.UnChecked;
            }
            // All three back colours are the system control colour, so hovering, pressing or being
            // checked leaves the background as it is.
            this.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.Appearance = Appearance.Button;
            this.FlatStyle = FlatStyle.Flat;
            this.FlatAppearance.CheckedBackColor = SystemColors.Control;
            this.FlatAppearance.MouseDownBackColor = SystemColors.Control;
            this.FlatAppearance.MouseOverBackColor = SystemColors.Control;
            this.FlatAppearance.BorderSize = 0;
        }

        #endregion CheckBox
        #region MouseClick
        public event MouseEventHandler MouseClick;
        protected override void OnMouseClick(MouseEventArgs e)
        {
            // A zero-size control ignores the click: no state change, events or focus.
            if (this.Width == 0 || this.Height == 0)
                return;
            // Builds a 20 by 20 hit box around the centre, and a half size of 10 or less uses the
            // full extent. A 60 by 30 control accepts x from 20 to 40 and y from 5 to 25, edges
            // excluded.
            int halfWidth = this.Width / 2;
            int x1, y1, x2, y2;
            x1 = halfWidth > 10 ? halfWidth - 10 : 0;
            x2 = halfWidth > 10 ? halfWidth + 10 : this.Width;
            int halfHeight = this.Height / 2;
            y1 = halfHeight > 10 ? halfHeight - 10 : 0;
            y2 = halfHeight > 10 ? halfHeight + 10 : this.Height;
            if (!EmbeddedControl || e.X > x1 && e.X < x2 && e.Y > y1 && e.Y < y2)
            {
                // UnChecked goes to Checked, Checked goes to the look chosen by ThirdState, and
                // any third-state index or unknown value returns to UnChecked. With ThirdState
                // Undetermined, the cycle is 0, 1, 4, 0. Each branch sets the base Checked, the
                // hiding CheckState and ImageIndex; the last two write the same index.
                switch (this.ImageIndex)
                {
                    case (int)CheckedStateMode.UnChecked:
                        this.Checked = true;
                        this.CheckState = CheckState.Checked;
                        this.ImageIndex = (int)CheckedStateMode.Checked;
                        break;

                    case (int)CheckedStateMode.Checked:
                        // The CheckState setter already picks the index from ThirdState. The
                        // branches below also set the base Checked, which is true only for
                        // MixedChecked.
                        this.CheckState = CheckState.Indeterminate;
                        if (this.thirdState == ThirdStateMode.MixedChecked)
                        {
                            this.Checked = true;
                            this.ImageIndex = (int)CheckedStateMode.MixedChecked;
                        }
                        else if (this.thirdState == ThirdStateMode.MixedUnChecked)
                        {
                            this.Checked = false;
                            this.ImageIndex = (int)CheckedStateMode.MixedUnChecked;
                        }
                        else if (this.thirdState == ThirdStateMode.Undetermined)
                        {
                            this.Checked = false;
                            this.ImageIndex = (int)CheckedStateMode.Undetermined;
                        }
                        break;

                    case (int)CheckedStateMode.MixedUnChecked:
                        this.Checked = false;
                        this.CheckState = CheckState.Unchecked;
                        this.ImageIndex = (int)CheckedStateMode.UnChecked;
                        break;

                    case (int)CheckedStateMode.MixedChecked:
                        this.Checked = false;
                        this.CheckState = CheckState.Unchecked;
                        this.ImageIndex = (int)CheckedStateMode.UnChecked;
                        break;

                    case (int)CheckedStateMode.Undetermined:
                        this.Checked = false;
                        this.CheckState = CheckState.Unchecked;
                        this.ImageIndex = (int)CheckedStateMode.UnChecked;
                        break;

                    default:
                        this.Checked = false;
                        this.CheckState = CheckState.Unchecked;
                        this.ImageIndex = (int)CheckedStateMode.UnChecked;
                        break;
                }
            }

            if (MouseClick != null)
            {
                MouseClick(this, e);
            }
            this.Focus();
            // CheckedChanged fires after every click that passes the size check, even one outside
            // the hit box.
            this.OnCheckedChanged(null);
        }
        #endregion
    }
}
