/*
 * Turns a check box into a four-state control whose state is its ImageIndex, with one glyph per
 * state drawn by the constructor. QChecked sets a state, keeps the base Checked true for the two
 * checked states and false otherwise, and raises the class's own CheckedChanged. A click walks the
 * states in a fixed cycle by writing ImageIndex and the base Checked directly, then raises
 * MouseClick and CheckedChanged. With EmbeddedControl set, only the centred image is painted and
 * only clicks near the centre move the state.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;

namespace BranoNex
{
    public class QuadStateCheckBox : CheckBox
    {
        /// <summary>
        /// Each value is also the index of its glyph in the image list, so the numeric order is not
        /// the order a click follows.
        /// </summary>
        public enum CheckedState
        {
            UnChecked = 0,
            Checked = 1,
            MixedUnChecked = 2,
            MixedChecked = 3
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

        /// <summary>
        /// Ignores a value equal to the current index. Otherwise the base Checked follows the new
        /// value: Checked and MixedChecked give true, while UnChecked, MixedUnChecked and any other
        /// cast integer give false.
        /// </summary>
        public QuadStateCheckBox.CheckedState QChecked
        {
            get
            {
                return (CheckedState)this.ImageIndex;
            }

            set
            {
                if (this.ImageIndex == (int)value)
                    return;
                this.ImageIndex = (int)value;
                switch (this.ImageIndex)
                {
                    case (int)CheckedState.Checked:
                        this.Checked = true;
                        break;

                    case (int)CheckedState.MixedChecked:
                        this.Checked = true;
                        break;

                    case (int)CheckedState.UnChecked:
                        this.Checked = false;
                        break;

                    case (int)CheckedState.MixedUnChecked:
                        this.Checked = false;
                        break;

                    default:
                        this.Checked = false;
                        break;
                }
                // Setting the base Checked above goes through the base class's own notification;
                // the event declared in this class is raised only by explicit calls such as this
                // one.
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
                // Centres the 16-pixel image: a 40 by 20 control draws it at (12, 2).
                x = halfWidth > 8 ? halfWidth - 8 : 0;
                y = halfHeight > 8 ? halfHeight - 8 : 0;
                // Throws if ImageIndex lies outside the four images, so ImageIndex must never be
                // set beyond 3.
                // The image list hands out a copy of the image, released once drawn.
                using (Image image = this.ImageList.Images[this.ImageIndex])
                    e.Graphics.DrawImage(image, new Point(x, y));
            }
            else
                base.OnPaint(e);
        }
        public QuadStateCheckBox() : base()
        {
            this.ImageList = new ImageList();
            for (int i = 0; i < 4; i++)
            {
                Bitmap b = new Bitmap(16, 16);
                Graphics g = Graphics.FromImage(b);
                switch (i)
                {
                    case (int)CheckedState.UnChecked:
                        CheckBoxRenderer.DrawCheckBox(
                            g, new Point(0, 1), CheckBoxState.UncheckedNormal);
                    break;

                case (int)CheckedState.Checked:
                        CheckBoxRenderer.DrawCheckBox(
                            g, new Point(0, 1), CheckBoxState.CheckedNormal);
                    break;

                case (int)CheckedState.MixedUnChecked:
                        // This look uses no renderer state: a red outlined box with a smaller
                        // filled red square inset by three pixels.
                        g.DrawRectangle(Pens.Red, 0, 1, 13, 13);
                        g.FillRectangle(Brushes.Red, 3, 4, 8, 8);
                        break;

                    case (int)CheckedState.MixedChecked:
                        CheckBoxRenderer.DrawCheckBox(
                            g, new Point(0, 1), CheckBoxState.MixedHot);
                    break;
                }
                g.Dispose();
                this.ImageList.Images.Add(b);
            }
        }

        public event EventHandler CheckedChanged;
        protected virtual void OnCheckedChanged(EventArgs e)
        {
            if (CheckedChanged != null)
                CheckedChanged(this, e);
        }

        #region OnCreateControl
        protected override void OnCreateControl()
        {
            // Every state change is also drawn through ImageIndex, so creation sets both to
            // unchecked, unless a state was loaded before, and turns the base control into a flat
            // borderless button that shows only the image.
            if (this.ImageIndex < 0)
            {
                this.Checked = false;
                this.ImageIndex = (int)CheckedState.UnChecked;
            }
            // All three back colours are the system control colour, so hovering, pressing or being
            // checked leaves the background unchanged.
            this.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.Appearance = Appearance.Button;
            this.FlatStyle = FlatStyle.Flat;
            this.FlatAppearance.CheckedBackColor = SystemColors.Control;
            this.FlatAppearance.MouseDownBackColor = SystemColors.Control;
            this.FlatAppearance.MouseOverBackColor = SystemColors.Control;
            this.FlatAppearance.BorderSize = 0;
        }
        #endregion
        #region MouseClick
        /// <summary>
        /// Hides the base MouseClick; raised from the override below with the control as sender,
        /// whether or not the click moved the state.
        /// </summary>
        public event MouseEventHandler MouseClick;
        protected override void OnMouseClick(MouseEventArgs e)
        {
            // A zero-size control ignores the click entirely: no state change, no events, no
            // focus.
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
                // The cycle runs UnChecked 0, MixedUnChecked 2, Checked 1, MixedChecked 3 and back
                // to 0, so reaching checked from unchecked takes two clicks. An index outside 0 to
                // 3, such as -1, restarts at UnChecked. ImageIndex is written directly, bypassing
                // QChecked.
                switch (this.ImageIndex)
                {
                    case (int)CheckedState.UnChecked:
                        this.Checked = false;
                        this.ImageIndex = (int)CheckedState.MixedUnChecked;
                        break;

                    case (int)CheckedState.Checked:
                        this.Checked = true;
                        this.ImageIndex = (int)CheckedState.MixedChecked;
                        break;

                    case (int)CheckedState.MixedUnChecked:
                        this.Checked = true;
                        this.ImageIndex = (int)CheckedState.Checked;
                        break;

                    case (int)CheckedState.MixedChecked:
                        this.Checked = false;
                        this.ImageIndex = (int)CheckedState.UnChecked;
                        break;

                    default:
                        this.Checked = false;
                        this.ImageIndex = (int)CheckedState.UnChecked;
                        break;
                }
            }

            if (MouseClick != null)
            {
                MouseClick(this, e);
            }
            this.Focus();
            // CheckedChanged is raised after every click that passes the size check, even one
            // outside the hit box.
            this.OnCheckedChanged(null);
        }
        #endregion
    }
}
