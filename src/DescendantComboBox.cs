/*
 * Combo box that feeds mouse presses to a ClickThread only while its parent GallavoListView
 * reports it focussed and it is visible. It turns a double click into Accept, carrying the
 * selected index as a small JSON string. The message it watches depends on the style. For the
 * editable DropDown style it watches parent notifications of a left press, and for DropDownList it
 * watches left-button releases with no key or other button held.
 */
using System;
using System.Windows.Forms;

namespace BranoNex
{
    public class DescendantComboBox : ComboBox, IClickThread
    {
        private ClickThread click;

        const int WM_LBUTTONDOWN             = 0x0201;
        const int WM_LBUTTONUP             = 0x0202;
        const int WM_PARENTNOTIFY = 0x210;

        public event GallavoListView.JsonEventHandler Accept;
        public event GallavoListView.MouseEventHandlerExtra GallavoMouseDown;
        private bool closedup;
        public DescendantComboBox()
        {
            DropDown += new EventHandler(CcDropDown);
            VisibleChanged += new EventHandler(CcVisibleChanged);
            click = new ClickThread(this);
        }

        protected override void WndProc(ref Message m)
        {
            if ( this.DropDownStyle == ComboBoxStyle.DropDown)
            { 
                // With the DropDown style, a left press on the edit portion reaches the combo as
                // WM_PARENTNOTIFY, with WM_LBUTTONDOWN in wParam.
                if (m.Msg == WM_PARENTNOTIFY && m.WParam == (IntPtr)WM_LBUTTONDOWN)
                {
                    GallavoListView tlv = this.Parent as GallavoListView;
                    if (tlv != null)
                    {
                        if (tlv.isSubitemFocussed(this))
                        {
                            if (this.Visible)
                            {
                                click.MousePress(this, null);
                            }
                        }

                    }
                }
            }
            if (this.DropDownStyle == ComboBoxStyle.DropDownList)
            {
                // A zero wParam on WM_LBUTTONUP means no modifier key or other mouse button is
                // held.
                if (m.Msg == WM_LBUTTONUP && m.WParam == IntPtr.Zero)
                {
                    GallavoListView tlv = this.Parent as GallavoListView;
                    if (tlv != null)
                    {
                        if (tlv.isSubitemFocussed(this))
                        {
                            if (this.Visible)
                            {
                                click.MousePress(this, null);
                            }
                        }

                    }
                }
            }

            base.WndProc(ref m);
        }



        /// <summary>
        /// Mono tells the parent of the first press of a double click alone; the second reaches
        /// MouseDown with two clicks. On .NET Framework a press more ends in the empty
        /// ClickMouseClick.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (this.DropDownStyle == ComboBoxStyle.DropDown && e.Clicks == 2 && this.Visible)
            {
                click.MousePress(this, null);
            }
        }

        private void CcVisibleChanged(object? sender, EventArgs e)
        {
        }

        private void CcDropDown(object? sender, EventArgs e)
        {
            closedup = false;
        }

        public void ClickMouseClick(object? sender, MouseEventArgs e)
        {

        }

        public void ClickDoubleClick(object? sender, MouseEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, giving { "ComboIndex": -1 }; the
            // fourth entry gives { "ComboIndex": 3 }.
            string json = "{ \"ComboIndex\": " + SelectedIndex.ToString() + " }";
            GallavoMouseDown?.Invoke(this, e, false);
            Accept?.Invoke(this, e, json);
        }
        public void ClickMouseDown(object? sender, MouseEventArgs e)
        {

        }
    }
}
