/*
 * Checks that a GallavoCheckBox waits out the double-click time before acting on a click. A single
 * click toggles only after that wait, and two quick clicks raise one DoubleClick and leave the box
 * unchanged.
 */
using System.Windows.Forms;
using Xunit;

namespace BranoNex.Tests
{
    public class ClickTimerTests
    {
        private static MouseEventArgs Centre(Control c)
        {
            return new MouseEventArgs(MouseButtons.Left, 1, c.Width / 2, c.Height / 2, 0);
        }

        [Fact]
        public void SingleClickTogglesOnceTheDoubleClickTimeHasPassed()
        {
            var box = new GallavoCheckBox { Width = 40, Height = 20 };
            using (Ui.Show(box))
            {
                Ui.Call(box, "OnMouseClick", Centre(box));
                // It is still unchecked right after the click because the toggle waits for the
                // timer to rule out a second press.
                Assert.False(box.Checked);
                // The 300 ms past DoubleClickTime gives the click timer, whose interval is
                // DoubleClickTime, room to tick.
                Ui.Pump(SystemInformation.DoubleClickTime + 300);
                Assert.True(box.Checked);
            }
        }

        [Fact]
        public void TwoQuickPressesRaiseDoubleClickAndNoToggle()
        {
            var box = new GallavoCheckBox { Width = 40, Height = 20 };
            int doubles = 0;
            box.DoubleClick += (s, e) => doubles++;
            using (Ui.Show(box))
            {
                Ui.Call(box, "OnMouseClick", Centre(box));
                Ui.Call(box, "OnMouseClick", Centre(box));
                Ui.Pump(SystemInformation.DoubleClickTime + 300);
                Assert.Equal(1, doubles);
                Assert.False(box.Checked);
            }
        }
    }
}
