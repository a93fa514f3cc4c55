/*
 * These tests work a TrainControl through its own buttons, radio buttons and text box, each found
 * by its text. Every change is reported through OnChanged as what changed, the direction and the
 * speed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BranoNex.Tests
{
    public class TrainControlTests
    {
        /// <summary>
        /// Walks the tree depth first, so controls nested inside containers are found too.
        /// </summary>
        private static IEnumerable<Control> All(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (Control grandchild in All(child))
                    yield return grandchild;
            }
        }

        /// <summary>
        /// Single fails the test if no button, or more than one button, carries the text.
        /// </summary>
        private static Button ButtonOf(TrainControl train, string text)
        {
            return All(train).OfType<Button>().Single(b => b.Text == text);
        }

        private static RadioButton Radio(TrainControl train, string text)
        {
            return All(train).OfType<RadioButton>().Single(b => b.Text == text);
        }

        [Fact]
        public void SpeedComesFromTheButtonsAndTypedDigitsAndIsReported()
        {
            var train = new TrainControl();
            var reports = new List<string>();
            train.OnChanged += (s, what, dir, speed, e) => reports.Add(what + " " + dir + " " + speed);
            using (Ui.Show(train))
            {
                // The speed starts at 0 and moves 0 → 20 → 25 → 24. Each step is reported with the
                // direction still "stop".
                ButtonOf(train, "+20").PerformClick();
                ButtonOf(train, "+5").PerformClick();
                ButtonOf(train, "-1").PerformClick();
                Assert.Equal(24, train.Speed);
                // Typed digits set the speed too. 150 is held at 100, and that capped value is the
                // one reported.
                All(train).OfType<TextBox>().Single().Text = "150";
                Assert.Equal(100, train.Speed);
                ButtonOf(train, "-20").PerformClick();
                Assert.Equal(new[] { "speed stop 20", "speed stop 25", "speed stop 24", "speed stop 100", "speed stop 80" }, reports);
            }
        }

        [Fact]
        public void AReversalWhileMovingIsRefusedWhenProtected()
        {
            var train = new TrainControl();
            var reports = new List<string>();
            train.OnChanged += (s, what, dir, speed, e) => reports.Add(what + " " + dir);
            using (Ui.Show(train))
            {
                // The train moves forward at speed 5 before the reversal is tried.
                Radio(train, "F").PerformClick();
                ButtonOf(train, "+5").PerformClick();
                // Reversing while moving is refused. The direction stays forward, F is checked
                // again, and nothing is reported beyond the first two changes.
                Radio(train, "R").PerformClick();
                Assert.Equal(Direction.forward, train.Direction);
                Assert.True(Radio(train, "F").Checked);
                Assert.Equal(new[] { "direction forward", "speed forward" }, reports);

                // With the protection off, the same click reverses the train.
                train.ProtectReversal = false;
                Radio(train, "R").PerformClick();
                Assert.Equal(Direction.reverse, train.Direction);

                train.ProtectReversal = true;
                // A speed and direction set from code, rather than by the buttons, are protected
                // just the same.
                train.SpeedAndDirection(5, Direction.forward);
                Radio(train, "R").PerformClick();
                Assert.Equal(Direction.forward, train.Direction);
            }
            // Values set before the control is shown are protected as soon as it appears.
            var setBeforeLoad = new TrainControl { Direction = Direction.forward, Speed = 5 };
            using (Ui.Show(setBeforeLoad))
            {
                Radio(setBeforeLoad, "R").PerformClick();
                Assert.Equal(Direction.forward, setBeforeLoad.Direction);
                Assert.True(Radio(setBeforeLoad, "F").Checked);
            }
        }
    }
}
