/*
 * Tests each editor type inside a grid: the keys it handles or passes to the grid, the text it
 * writes, and what BeforeLabelEdit and AfterLabelEdit report. Editor<T> finds an editor by its row
 * through getEmbeddedObject, Edits records every AfterLabelEdit, and OpenClickEditor brings a
 * click editor's editing control up. The combo test moves the real pointer with xdotool, so it
 * needs a display with xdotool installed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BranoNex.Tests
{
    public class EditorTests
    {
        /// <summary>
        /// Sorting by the row from getEmbeddedObject makes the index equal the row only when each
        /// row has one T; in the two-column grid at 666 only index 0 is asked for, which is still a
        /// row-0 editor.
        /// </summary>
        private static T Editor<T>(GallavoListView grid, int row) where T : Control
        {
            return grid.Controls.OfType<T>().OrderBy(c => grid.getEmbeddedObject(c).row).ElementAt(row);
        }

        /// <summary>
        /// The handler is attached before the form shows, so every write is recorded. The json is
        /// appended directly, so an entry is only the text when json is empty, as it is for the
        /// spinner.
        /// </summary>
        private static List<string> Edits(GallavoListView grid)
        {
            var edits = new List<string>();
            grid.AfterLabelEdit += (s, a, json) => edits.Add(a.subItem.Text + json);
            return edits;
        }

        [Fact]
        public void TextBoxSendsArrowsAndReturnToTheGridAndShiftArrowsMoveTheCaret()
        {
            var grid = Ui.Grid(c => new TextBoxEmbeddedControl(), new[] { "abc", "d" }, new[] { "e", "f" });
            using (grid.FindForm())
            {
                var box = Editor<TextBoxEmbeddedControl>(grid, 0);
                Ui.ClickCell(grid, 0, 0);
                box.SelectionStart = 1;
                // From 1 in "abc", Shift+Up moves the caret right to 2 and two Shift+Downs bring
                // it back to 0, while the plain Right and Return below go to the grid.
                Ui.Key(box, Keys.Shift | Keys.Up);
                Assert.Equal(2, box.SelectionStart);
                Ui.Key(box, Keys.Shift | Keys.Down);
                Ui.Key(box, Keys.Shift | Keys.Down);
                Assert.Equal(0, box.SelectionStart);
                Ui.Key(box, Keys.Right);
                Assert.Equal(1, grid.Focussedsubitem.column);
                Ui.Key(box, Keys.Return);
                Assert.True(grid.Focussedsubitem.selected);
            }
        }

        /// <summary>
        /// Called before the key or click that opens the dialog. The callback fills the dialog's
        /// only text box and clicks the button with the given caption.
        /// </summary>
        private static void AnswerTheDialog(string text, string button)
        {
            Ui.WhenShown<FormTextEdit>(dialog =>
            {
                dialog.Controls.OfType<TextBox>().Single().Text = text;
                dialog.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
            });
        }

        [Fact]
        public void TextCellEditorEditsInItsDialogOkWritesAndCancelLeavesTheCell()
        {
            var grid = Ui.Grid(c => new TextCellEditorEmbeddedControl(), new[] { "old" });
            var edits = Edits(grid);
            var before = new List<string>();
            grid.BeforeLabelEdit += (s, a) => before.Add(a.subItem.Text);
            using (grid.FindForm())
            {
                var cell = Editor<TextCellEditorEmbeddedControl>(grid, 0);
                Ui.ClickCell(grid, 0, 0);
                AnswerTheDialog("new", "OK");
                // Space opens the dialog and OK writes "new"; the second opening comes from a
                // single click confirmed by waiting past DoubleClickTime, and its Cancel leaves
                // "new".
                Ui.Key(cell, Keys.Space);
                Assert.Equal("new", grid.Items[0].Text);
                AnswerTheDialog("other", "Cancel");
                Ui.Call(cell, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
                Ui.Pump(SystemInformation.DoubleClickTime + 400);
                Assert.Equal("new", grid.Items[0].Text);
                Assert.Equal("new", cell.Text);
                // BeforeLabelEdit fires at each opening with the text before the edit, but
                // AfterLabelEdit fires only for the OK.
                Assert.Equal(new[] { "old", "new" }, before);
                Assert.Equal(new[] { "new" }, edits);
            }
        }

        [Fact]
        public void CheckBoxWritesItsModesSpellingAndAToggleWithShiftHeldCancels()
        {
            // In TF01 mode, "1" loads checked and "True" loads unchecked, and unchecking writes
            // "0".
            var grid = Ui.Grid(c => new CheckBoxEmbeddedControl { modetf = CheckBoxEmbeddedControl.modeTF.TF01 }, new[] { "1" }, new[] { "True" });
            var edits = Edits(grid);
            using (var form = grid.FindForm())
            {
                var box = Editor<CheckBoxEmbeddedControl>(grid, 0);
                Assert.True(box.Checked);
                Assert.False(Editor<CheckBoxEmbeddedControl>(grid, 1).Checked);
                Ui.ClickCell(grid, 0, 0);
                box.Checked = false;
                Assert.Equal("0", grid.Items[0].Text);
                // With Shift held, checking is refused: the cell stays "0", the box goes back to
                // unchecked and nothing is reported.
                Ui.Holding(form, "shift", () => box.Checked = true);
                Assert.Equal("0", grid.Items[0].Text);
                Assert.False(box.Checked);
                Assert.Equal(new[] { "0" }, edits);
            }
        }

        [Fact]
        public void GallavoCheckBoxTogglesOnSpaceAndOnlyInItsCentreWhenEmbedded()
        {
            var grid = Ui.Grid(c => new GallavoCheckBoxEmbeddedControl { modetf = GallavoCheckBoxEmbeddedControl.modeTF.LowerCaseTF }, new[] { "true" });
            using (grid.FindForm())
            {
                var box = Editor<GallavoCheckBoxEmbeddedControl>(grid, 0);
                Assert.True(box.Checked);
                Ui.ClickCell(grid, 0, 0);
                Ui.Key(box, Keys.Space);
                Assert.Equal("false", grid.Items[0].Text);
                // Once EmbeddedControl is set, only a click near the middle toggles. With the
                // width at 60, a click at x 2 does nothing and one at x 30 writes "true".
                box.EmbeddedControl = true;
                box.Width = 60;
                Ui.Call(box, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
                Ui.Pump(SystemInformation.DoubleClickTime + 300);
                Assert.Equal("false", grid.Items[0].Text);
                Ui.Call(box, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 30, box.Height / 2, 0));
                Ui.Pump(SystemInformation.DoubleClickTime + 300);
                Assert.Equal("true", grid.Items[0].Text);
            }
            // Checked set before the control is shown must survive its creation.
            var setBeforeCreation = new GallavoCheckBox { Checked = true };
            using (Ui.Show(setBeforeCreation))
                Assert.True(setBeforeCreation.Checked);
        }

        /// <summary>
        /// There is no wait between clicks, so every click must write its state at once for the
        /// check after it to pass.
        /// </summary>
        private static void ClickCycle(GallavoListView grid, Control box, params string[] expected)
        {
            Ui.ClickCell(grid, 0, 0);
            foreach (string text in expected)
            {
                Ui.Call(box, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, box.Width / 2, box.Height / 2, 0));
                Assert.Equal(text, grid.Items[0].Text);
            }
        }

        [Fact]
        public void TriStateClicksCycleThroughTheThirdState()
        {
            // Text that is not a known state, "bad", loads as Indeterminate.
            var grid = Ui.Grid(c => new TriStateCheckBoxEmbeddedControl(), new[] { "False" }, new[] { "bad" });
            using (grid.FindForm())
            {
                Assert.Equal(CheckState.Indeterminate, Editor<TriStateCheckBoxEmbeddedControl>(grid, 1).CheckState);
                ClickCycle(grid, Editor<TriStateCheckBoxEmbeddedControl>(grid, 0), "True", "Null", "False");
            }
            var setBeforeCreation = new TriStateCheckBox { CheckState = CheckState.Checked };
            using (Ui.Show(setBeforeCreation))
                Assert.Equal(CheckState.Checked, setBeforeCreation.CheckState);
        }

        [Fact]
        public void QuadStateClicksCycleThroughBothMixedStates()
        {
            var grid = Ui.Grid(c => new QuadStateCheckBoxEmbeddedControl(), new[] { "False" });
            using (grid.FindForm())
            {
                // Starting from False, the clicks go NullFalse, True, NullTrue and back to False.
                ClickCycle(grid, Editor<QuadStateCheckBoxEmbeddedControl>(grid, 0), "NullFalse", "True", "NullTrue", "False");
            }
        }

        [Fact]
        public void SpinnerLoadsBadTextAsZeroWritesWholeNumbersAndStepsByItsKeys()
        {
            // "x" loads as 0; from 4.5, UpButton adds the increment of 2 and the cell gets "6", so
            // only whole numbers are written.
            var grid = Ui.Grid(c => new NumericUpDownEmbeddedControl { DecimalPlaces = 1, Increment = 2 }, new[] { "4.5" }, new[] { "x" });
            var edits = Edits(grid);
            using (grid.FindForm())
            {
                var spinner = Editor<NumericUpDownEmbeddedControl>(grid, 0);
                Assert.Equal(0, Editor<NumericUpDownEmbeddedControl>(grid, 1).Value);
                Ui.ClickCell(grid, 0, 0);
                spinner.UpButton();
                Assert.Equal("6", grid.Items[0].Text);
                // The cell text goes 6, 12, 8, matching three steps of 2 up with Ctrl and two
                // steps down with Ctrl+Alt.
                Ui.Call(spinner, "OnKeyUp", new KeyEventArgs(Keys.Control | Keys.NumPad3));
                Assert.Equal("12", grid.Items[0].Text);
                Ui.Call(spinner, "OnKeyUp", new KeyEventArgs(Keys.Control | Keys.Alt | Keys.NumPad2));
                Assert.Equal("8", grid.Items[0].Text);
                // With ConditionalAcceptance on, Shift+Down and the typed "3" write nothing;
                // Escape restores "8.0", shown with one decimal place, and only Return writes.
                spinner.ConditionalAcceptance = true;
                Ui.Call(spinner, "OnKeyUp", new KeyEventArgs(Keys.Shift | Keys.Down));
                Assert.Equal("8", grid.Items[0].Text);
                spinner.Controls.OfType<TextBox>().Single().SelectedText = "3";
                Ui.Key(spinner, Keys.Escape);
                Assert.Equal("8.0", spinner.Text);
                Assert.Equal(8, spinner.Value);
                spinner.Text = "3";
                Ui.Key(spinner, Keys.Return);
                Assert.Equal("3", grid.Items[0].Text);
                Assert.Equal(new[] { "6", "12", "8", "3" }, edits);
            }
        }

        [Fact]
        public void AClickIntoASpinnersEditBoxFocusesItsCellWhereTypedTextIsWrittenOnReturn()
        {
            var grid = Ui.Grid(c => new NumericUpDownEmbeddedControl(), new[] { "1" }, new[] { "2" });
            using (grid.FindForm())
            {
                Ui.ClickCell(grid, 0, 0);
                var spinner = Editor<NumericUpDownEmbeddedControl>(grid, 1);
                var box = spinner.Controls.OfType<TextBox>().Single();
                // Clicking into row 1's inner text box moves the focus to row 1; inserting "5"
                // after the "2" gives "25", which Return writes.
                Ui.Click(box);
                Assert.Equal(1, grid.Focussedsubitem.row);
                box.Select(1, 0);
                box.SelectedText = "5";
                Ui.Key(spinner, Keys.Return);
                Assert.Equal("25", grid.Items[1].Text);
            }
        }

        /// <summary>
        /// A click on a click editor's display, as the grid takes it: the click timer, then the
        /// swap to the editing control.
        /// </summary>
        private static Control OpenClickEditor(GallavoListView grid, Control display)
        {
            // The cell is focused first, then its display is clicked; waiting past DoubleClickTime
            // lets the click count as single, after which the editing control is visible and the
            // display hidden.
            var cell = grid.getEmbeddedObject(display);
            Ui.ClickCell(grid, cell.row, cell.column);
            Ui.Click(display);
            Ui.Pump(SystemInformation.DoubleClickTime + 400);
            var editing = ((IGallavoClickControl)display).clickcontrol;
            Assert.True(editing.Visible);
            Assert.False(display.Visible);
            return editing;
        }

        [Fact]
        public void ClickCheckBoxMarksAnIncompleteEditThatReturnAcceptsAndEscapeDrops()
        {
            var grid = Ui.Grid(c => new CheckBoxClickEmbeddedControl(), new[] { "False" });
            var edits = Edits(grid);
            var before = new List<string>();
            grid.BeforeLabelEdit += (s, a) => before.Add(a.subItem.Text);
            using (grid.FindForm())
            {
                var display = Editor<CheckBoxClickEmbeddedControl>(grid, 0);
                var box = (GallavoCheckBox)OpenClickEditor(grid, display);
                // BeforeLabelEdit fires when the editor opens, with the cell's text before the
                // edit.
                Assert.Equal(new[] { "False" }, before);
                box.Checked = true;
                // Checking the box only marks an incomplete edit; Escape drops it, leaving "False"
                // and showing the display again.
                Assert.True(display.incompleteEdit);
                Ui.Key(box, Keys.Escape);
                Assert.Equal("False", grid.Items[0].Text);
                Assert.True(display.Visible);
                box = (GallavoCheckBox)OpenClickEditor(grid, display);
                box.Checked = true;
                // Return accepts: the cell and the display both read "True", and this is the only
                // edit reported.
                Ui.Key(box, Keys.Return);
                Assert.Equal("True", grid.Items[0].Text);
                Assert.Equal("True", display.Text);
                Assert.Equal(new[] { "True" }, edits);
            }
        }

        [Fact]
        public void ComboAcceptsItsIndexOnReturnOrADoubleClickAndEscapeLeavesTheCell()
        {
            var grid = Ui.Grid(c => new ComboBoxClickEmbeddedControl(), new[] { "blue" }, new[] { "red" });
            var edits = Edits(grid);
            using (grid.FindForm())
            {
                var display = Editor<ComboBoxClickEmbeddedControl>(grid, 1);
                var combo = (ComboBox)display.clickcontrol;
                // The choices are added after the grid has loaded the row's "red".
                combo.Items.AddRange(new object[] { "red", "green", "blue" });
                OpenClickEditor(grid, display);
                combo.SelectedIndex = 2;
                // Escape after choosing index 2 leaves the cell at "red"; Return after index 1
                // writes "green" with ComboIndex 1 in the json.
                Ui.Key(combo, Keys.Escape);
                Assert.Equal("red", grid.Items[1].Text);
                OpenClickEditor(grid, display);
                combo.SelectedIndex = 1;
                Ui.Key(combo, Keys.Return);
                OpenClickEditor(grid, display);
                combo.SelectedIndex = 2;
                // A point 10 in from the left and at mid-height lies in the combo's text area,
                // where xdotool then sends two button-1 clicks 80 ms apart.
                var inText = combo.PointToScreen(new System.Drawing.Point(10, combo.Height / 2));
                Process.Start("xdotool", $"mousemove {inText.X} {inText.Y} click --repeat 2 --delay 80 1").WaitForExit();
                Ui.Pump(300);
                Assert.Equal(new[] { "green{ \"ComboIndex\": 1 }", "blue{ \"ComboIndex\": 2 }" }, edits);
            }
        }

        [Fact]
        public void TwoPressesOnAClickCellNotYetSwappedInRaiseDoubleClickAndActionSelection()
        {
            var grid = Ui.Grid(c => new ComboBoxClickEmbeddedControl(), new[] { "red" });
            var reports = new List<string>();
            grid.DoubleClick += (s, a, e) => reports.Add("double");
            grid.ActionSelection += (s, a) => reports.Add("action");
            using (grid.FindForm())
            {
                var display = Editor<ComboBoxClickEmbeddedControl>(grid, 0);
                // Both presses land on the display before any swap to the combo, and the grid
                // answers with DoubleClick and then ActionSelection.
                Ui.Click(display);
                // As Mono's read-only text box takes a second press.
                Ui.Call(display, "OnDoubleClick", EventArgs.Empty);
                Ui.Pump(300);
                Assert.Equal(new[] { "double", "action" }, reports);
            }
        }

        [Fact]
        public void DatePickerOpensOnSpaceAndWritesItsFormatOnReturn()
        {
            var grid = Ui.Grid(c => new DateTimePickerClickEmbeddedControl(), new[] { "2024-03-05 14:07:09" }, new[] { "no date" });
            using (grid.FindForm())
            {
                var display = Editor<DateTimePickerClickEmbeddedControl>(grid, 0);
                var picker = (DateTimePicker)display.clickcontrol;
                // The cell's text is parsed into the picker, and unparseable text such as "no
                // date" loads MinDate.
                Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9), picker.Value);
                var other = (DateTimePicker)Editor<DateTimePickerClickEmbeddedControl>(grid, 1).clickcontrol;
                Assert.Equal(other.MinDate, other.Value);
                int drops = 0;
                picker.DropDown += (s, e) => drops++;
                OpenClickEditor(grid, display);
                // Space drops the calendar down once, and the picker stays visible because nothing
                // has been accepted yet.
                Ui.Key(picker, Keys.Space);
                Ui.Pump(200);
                Assert.Equal(1, drops);
                Assert.True(picker.Visible);
                picker.Value = new DateTime(2025, 12, 24, 8, 30, 0);
                Ui.Key(picker, Keys.Return);
                Assert.Equal("2025-12-24 08:30:00", grid.Items[0].Text);
                // The written text follows the picker's CustomFormat, so after this change the
                // same value is written as day, month and year.
                picker.CustomFormat = "dd.MM.yyyy";
                OpenClickEditor(grid, display);
                Ui.Key(picker, Keys.Return);
                Assert.Equal("24.12.2025", grid.Items[0].Text);
            }
        }
    }
}
