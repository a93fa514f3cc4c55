/*
 * Tests how editor changes reach the grid's cells and events: the accept veto, reverting
 * incomplete spinner edits, typing around a timer tick, header sorts, image cells, cell values set
 * from code, and Clear. Each grid is built from a lambda that maps a column index to an editor or
 * to null, plus one string array per row; each test then works inside the grid's form, which a
 * using block disposes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BranoNex.Tests
{
    public class EditingTests
    {
        [Fact]
        public void AnAcceptWritesTheCellAndReportsItUnlessTheHandlerCancels()
        {
            var grid = Ui.Grid(c => c == 0 ? new TextBoxEmbeddedControl() : null, new[] { "a", "x" }, new[] { "b", "y" });
            var reports = new List<string>();
            bool veto = false;
            // The handler copies veto into a.cancelled, so the same handler lets the first edit
            // through and stops the second.
            grid.AfterLabelEditCancelOrAccept += (s, a, json) => { reports.Add("accept " + a.itemindex + " " + a.subItem.Text); a.cancelled = veto; };
            grid.AfterLabelEdit += (s, a, json) => reports.Add("edited " + a.itemindex + " " + a.subItem.Text);
            using (grid.FindForm())
            {
                // The test relies on the last text box being row 1's, because it then checks
                // Items[1].
                var editor = grid.Controls.OfType<TextBoxEmbeddedControl>().Last();
                Ui.ClickCell(grid, 1, 0);
                editor.Text = "b2";
                Assert.Equal("b2", grid.Items[1].Text);
                // With the veto on, the cell keeps "b2", the editor is put back to "b2", and no
                // "edited" entry follows "accept 1 b3".
                veto = true;
                editor.Text = "b3";
                Assert.Equal("b2", grid.Items[1].Text);
                Assert.Equal("b2", editor.Text);
                Assert.Equal(new[] { "accept 1 b2", "edited 1 b2", "accept 1 b3" }, reports);
            }
        }

        [Fact]
        public void AnIncompleteEditIsRevertedWhenTheArrowsMoveAway()
        {
            // ConditionalAcceptance makes typed text an incomplete edit instead of a write, so "9"
            // must not reach the cell.
            var grid = Ui.Grid(c => new NumericUpDownEmbeddedControl { ConditionalAcceptance = true }, new[] { "5" }, new[] { "6" });
            using (grid.FindForm())
            {
                var spinner = grid.Controls.OfType<NumericUpDownEmbeddedControl>().First();
                Ui.ClickCell(grid, 0, 0);
                spinner.Text = "9";
                Assert.True(spinner.incompleteEdit);
                // Moving down to row 1 drops the edit: the spinner reloads 5 and the cell still
                // reads "5".
                Ui.Key(spinner, Keys.Down);
                Assert.Equal(1, grid.Focussedsubitem.row);
                Assert.Equal(5, spinner.Value);
                Assert.Equal("5", grid.Items[0].Text);
            }
        }

        [Fact]
        public void AClickAwayRevertsAnIncompleteEditThatTheArrowsLedInto()
        {
            var grid = Ui.Grid(c => c == 0 ? new NumericUpDownEmbeddedControl { ConditionalAcceptance = true } : null, new[] { "22", "a" }, new[] { "33", "b" });
            using (grid.FindForm())
            {
                var spinner = grid.Controls.OfType<NumericUpDownEmbeddedControl>().First();
                // Focus starts on column 1 and Left moves it into the spinner's column, so the
                // edit is begun from the arrows rather than from a click.
                Ui.ClickCell(grid, 0, 1);
                Ui.Key(grid, Keys.Left);
                spinner.Text = "922";
                // A click on another row ends the edit: incompleteEdit clears and the spinner
                // shows the cell's "22" again.
                Ui.ClickCell(grid, 1, 1);
                Assert.False(spinner.incompleteEdit);
                Assert.Equal("22", spinner.Text);
            }
        }

        [Fact]
        public void TwoCharactersTypedWithATimerTickBetweenThemLandInOrder()
        {
            var grid = Ui.Grid(c => new TextBoxEmbeddedControl(), new[] { "text" });
            using (grid.FindForm())
            {
                var box = grid.Controls.OfType<TextBoxEmbeddedControl>().Single();
                Ui.ClickCell(grid, 0, 0);
                box.Focus();
                // Putting the caret at 4, the end of "text", makes both insertions append.
                box.Select(4, 0);
                box.SelectedText = "X";
                // The tick is called directly between the two insertions; "textXY" shows it
                // neither reorders nor drops a character.
                grid.timerTick(grid, System.EventArgs.Empty);
                box.SelectedText = "Y";
                Assert.Equal("textXY", grid.Items[0].Text);
            }
        }

        [Fact]
        public void AClickThatAcceptsBeforeAnyCellHasTheFocusIsWrittenAndReported()
        {
            var grid = Ui.Grid(c => c == 0 ? new CheckBoxEmbeddedControl() : (IGallavoCustomControl)new NumericUpDownEmbeddedControl(), new[] { "True", "4" });
            var edits = new List<string>();
            grid.AfterLabelEdit += (s, a, json) => edits.Add(a.subItem.Text);
            using (grid.FindForm())
            {
                // The checkbox is clicked before any cell has been focused, and "True" still
                // becomes "False".
                Ui.Click(grid.Controls.OfType<CheckBoxEmbeddedControl>().Single());
                Assert.Equal("False", grid.Items[0].Text);
                // A row of -1 means no focused cell, yet UpButton's change from 4 to 5 is written
                // and reported after the checkbox's.
                grid.Focussedsubitem.row = -1;
                grid.Controls.OfType<NumericUpDownEmbeddedControl>().Single().UpButton();
                Assert.Equal(new[] { "False", "5" }, edits);
            }
        }

        [Fact]
        public void AHeaderClickSortsByTheColumnsTypeTogglesAndKeepsTheFocusedItem()
        {
            var grid = Ui.Grid(c => c == 1 ? new TextBoxEmbeddedControl() : null,
                new[] { "$1,250.50", "a", "2024-03-01" }, new[] { "$99.00", "b", "2023-12-31" }, new[] { "$1,000", "c", "2024-01-15" });
            // Column 0 compares as decimals, so "$1,000" without cents sorts between 99.00 and
            // 1,250.50, giving b, c, a.
            grid.TlvColumns[0].SortType = TLVColumn.sorttype.stDecimal;
            grid.TlvColumns[2].SortType = TLVColumn.sorttype.stDate;
            using (grid.FindForm())
            {
                Ui.ClickCell(grid, 0, 1);
                Ui.Call(grid, "OnColumnClick", new ColumnClickEventArgs(0));
                Assert.Equal(new[] { "b", "c", "a" }, grid.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
                Assert.Equal("a", grid.FocussedSubitemText);
                // This second click, on another column, sorts descending, a, c, b, by the date
                // column, where b's date is earliest; the direction toggles from one header click
                // to the next.
                Ui.Call(grid, "OnColumnClick", new ColumnClickEventArgs(2));
                Assert.Equal(new[] { "a", "c", "b" }, grid.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
                // The focus follows the item "a" through both sorts instead of staying on a row
                // position.
                Assert.Equal("a", grid.FocussedSubitemText);
                Ui.Pump(100);
                // Ordering the editors by Top after the pause shows they were moved to their rows'
                // new positions.
                var editors = grid.Controls.OfType<TextBoxEmbeddedControl>().OrderBy(e => e.Top).Select(e => e.Text);
                Assert.Equal(new[] { "a", "c", "b" }, editors);
                // After switching column 1 to stNoLibrarySort, a click on its header leaves a, c,
                // b in place.
                grid.TlvColumns[1].SortType = TLVColumn.sorttype.stNoLibrarySort;
                Ui.Call(grid, "OnColumnClick", new ColumnClickEventArgs(1));
                Assert.Equal(new[] { "a", "c", "b" }, grid.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
            }
        }

        [Fact]
        public void AnImageIndexShowsAPictureThatTakesTheFocusAndMinusOneRemovesIt()
        {
            var grid = Ui.Grid(c => null, new[] { "a", "" }, new[] { "b", "" });
            var images = new ImageList();
            images.Images.Add(new Bitmap(16, 16));
            grid.gallavoImageList = images;
            var raised = new List<int>();
            grid.SetPictureBoxProperties += (s, a) => raised.Add(a.itemindex);
            using (grid.FindForm())
            {
                var cell = grid.TlvItems[1].SubItems[1];
                // Setting the index raises SetPictureBoxProperties once, for item 1, and adds
                // cell.pb to the grid's controls.
                cell.ImageIndex = 0;
                Assert.Equal(new[] { 1 }, raised);
                Assert.Contains(cell.pb, grid.Controls.Cast<Control>());
                // A mouse down on cell.pb focuses that cell, row 1 and column 1.
                Ui.Call(cell.pb, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
                Assert.Equal(1, grid.Focussedsubitem.row);
                Assert.Equal(1, grid.Focussedsubitem.column);
                // The reference is kept because cell.pb is null after the index is set to -1, and
                // the old object must be checked for disposal.
                var pb = cell.pb;
                cell.ImageIndex = -1;
                Assert.Null(cell.pb);
                Assert.True(pb.IsDisposed);
            }
        }

        [Fact]
        public void CellValuesFromCodeWriteTheCellReloadTheEditorAndReadByItsKind()
        {
            var grid = Ui.Grid(c => c == 0 ? new CheckBoxEmbeddedControl() : c == 1 ? (IGallavoCustomControl)new NumericUpDownEmbeddedControl() : new TextBoxEmbeddedControl(),
                new[] { "False", "1", "a" });
            using (grid.FindForm())
            {
                var cells = grid.TlvItems[0].SubItems;
                // Setting Checked writes "True" and reloads the checkbox, and setting Value
                // reloads the spinner and reads back 7.
                cells[0].Checked = true;
                Assert.Equal("True", cells[0].Text);
                Assert.True(grid.Controls.OfType<CheckBoxEmbeddedControl>().Single().Checked);
                cells[1].Value = 7;
                Assert.Equal(7, grid.Controls.OfType<NumericUpDownEmbeddedControl>().Single().Value);
                Assert.Equal(7, cells[1].Value);
                cells[2].Text = "z";
                Assert.Equal("z", grid.Controls.OfType<TextBoxEmbeddedControl>().Single().Text);
                // A text cell holding "z" reads as unchecked and as value 0, and setting Checked
                // on it leaves the text empty.
                Assert.False(cells[2].Checked);
                Assert.Equal(0, cells[2].Value);
                cells[2].Checked = true;
                Assert.Equal("", cells[2].Text);
            }
        }

        [Fact]
        public void ClearRemovesEveryRowAndDisposesEveryEditorAndPicture()
        {
            var grid = Ui.Grid(c => c == 0 ? new ComboBoxClickEmbeddedControl() : null, new[] { "a", "" }, new[] { "b", "" });
            var images = new ImageList();
            images.Images.Add(new Bitmap(16, 16));
            grid.gallavoImageList = images;
            using (grid.FindForm())
            {
                grid.TlvItems[0].SubItems[1].ImageIndex = 0;
                // Five controls for two rows of combo editors plus the one picture; they are
                // collected before Clear so their disposal can be checked afterwards.
                var parts = grid.Controls.Cast<Control>().ToList();
                Assert.Equal(5, parts.Count);
                grid.TlvItems.Clear();
                Assert.Equal(0, grid.Items.Count);
                Assert.Equal(0, grid.TlvItems.Count);
                Assert.All(parts, p => Assert.True(p.IsDisposed));
            }
        }

        [Fact]
        public void ClearWithAFocusedCellThenAddShowsTheNewRow()
        {
            var grid = Ui.Grid(c => new NumericUpDownEmbeddedControl(), new[] { "1" }, new[] { "2" });
            using (grid.FindForm())
            {
                // Focusing row 1 and then clearing leaves the focus on a removed row; the new
                // row's spinner must still load 7.
                Ui.ClickCell(grid, 1, 0);
                grid.TlvItems.Clear();
                grid.TlvItems.Add(new TLVItem(new[] { "7" }));
                Assert.Equal(7, grid.Controls.OfType<NumericUpDownEmbeddedControl>().Single().Value);
            }
        }
    }
}
