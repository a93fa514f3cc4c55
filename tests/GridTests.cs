/*
 * These tests drive a GallavoListView on a shown form through the Ui helpers. Ui.Grid adds the
 * columns first and then the rows, and a per-column callback chooses each cell's editor. Keys,
 * clicks and protected handlers are invoked by reflection, and the message queue is pumped after
 * each step so that timers and deferred layout can run before the assertions. The assertions cover
 * column display order, focused-cell movement, the reported events, scroll positions and where the
 * editors and pictures sit compared with getSubItmBound. Because the assembly disables parallel
 * tests, every test here has the display and message queue to itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BranoNex.Tests
{
    public class GridTests
    {
        /// <summary>
        /// Gives every cell the text "row.column", so a cell's text names its place. For example,
        /// Rows(2, 2) yields {"0.0","0.1"} and {"1.0","1.1"}, which lets the tests check the
        /// focused cell through FocussedSubitemText.
        /// </summary>
        private static string[][] Rows(int count, int columns)
        {
            return Enumerable.Range(0, count).Select(r => Enumerable.Range(0, columns).Select(c => r + "." + c).ToArray()).ToArray();
        }

        [Fact]
        public void ShowsColumnsRowsAndEachEditorOverItsLoadedCell()
        {
            // Only column 1 gets an editor. Two rows go in through Ui.Grid, and a third is added
            // after the form is shown, to check that a later item also gets its editor.
            var grid = Ui.Grid(c => c == 1 ? new TextBoxEmbeddedControl() : null, new[] { "a", "b" }, new[] { "c", "d" });
            using (grid.FindForm())
            {
                grid.TlvItems.Add(new ListViewItem(new[] { "e", "f" }));
                Ui.Pump(100);
                Assert.Equal(2, grid.Columns.Count);
                Assert.Equal(3, grid.TlvItems.Count);
                var editors = grid.Controls.OfType<TextBoxEmbeddedControl>().ToList();
                // Each editor holds the text of its own column-1 cell, in row order. That is why
                // the single editor list can be indexed by row in the loop below.
                Assert.Equal(new[] { "b", "d", "f" }, editors.Select(e => e.Text));
                for (int row = 0; row < 3; row++)
                    Assert.Equal(grid.getSubItmBound(grid.Items[row], 1).Location, editors[row].Location);
            }
        }

        [Fact]
        public void ColumnOrderFollowsSetColumnDisplayOrderAndRefusesWhatIsNoPermutation()
        {
            var grid = Ui.Grid(c => null, new[] { "a", "b", "c" });
            using (grid.FindForm())
            {
                // The first argument holds a duplicate and the second has the wrong length. Both
                // are refused, and the next assertion shows that neither one changed the order.
                Assert.False(grid.setColumnDisplayOrder(new[] { 0, 0, 1 }));
                Assert.False(grid.setColumnDisplayOrder(new[] { 1, 0 }));
                Assert.Equal(new[] { 0, 1, 2 }, grid.GetColumnOrder());
                // The read-back is the inverse permutation of the argument. Column 0 is shown
                // second, column 1 third and column 2 first, so {2,0,1} reads back as {1,2,0}.
                Assert.True(grid.setColumnDisplayOrder(new[] { 2, 0, 1 }));
                Assert.Equal(new[] { 1, 2, 0 }, grid.GetColumnOrder());
            }
        }

        [Fact]
        public void KeysMoveTheFocusedCellWithinTheEdgesSelectActScrollAndTabAway()
        {
            // Thirty rows are more than the 150-pixel grid shows, so the page key below has
            // something to scroll. The TextBox placed below the grid is the target for Tab.
            var grid = Ui.Grid(c => null, Rows(30, 2));
            var next = new TextBox { Top = 200 };
            grid.FindForm().Controls.Add(next);
            grid.nextTabControl = next;
            var actions = new List<int>();
            grid.ActionSelection += (s, a) => actions.Add(a.itemindex);
            using (grid.FindForm())
            {
                grid.Focus();
                // Traced from the first cell: Down gives (1,0) and Up gives (0,0). Left is held at
                // column 0 and Right gives (0,1). The second Right is held at the last column, and
                // Down ends at (1,1).
                foreach (Keys key in new[] { Keys.Down, Keys.Up, Keys.Left, Keys.Right, Keys.Right, Keys.Down })
                    Ui.Key(grid, key);
                Assert.Equal(new[] { 1, 1 }, new[] { grid.Focussedsubitem.row, grid.Focussedsubitem.column });
                // The page key moves the view but not the focused row.
                Ui.Key(grid, Keys.Next);
                Assert.True(grid.VScrollPos > 0);
                Assert.Equal(1, grid.Focussedsubitem.row);
                // The first Return only selects the cell. The second Return raises ActionSelection
                // with the focused row.
                Ui.Key(grid, Keys.Return);
                Assert.True(grid.Focussedsubitem.selected);
                Assert.Empty(actions);
                Ui.Key(grid, Keys.Return);
                Assert.Equal(new[] { 1 }, actions);
                Ui.Key(grid, Keys.Tab);
                // The pump lets the focus change finish before it is checked. Returning focus to
                // the grid then restores the same cell, (1,1), whose text is "1.1".
                Ui.Pump(700);
                Assert.True(next.Focused);
                grid.Focus();
                Ui.Pump(700);
                Assert.True(grid.Focussedsubitem.focussed);
                Assert.Equal("1.1", grid.FocussedSubitemText);

                string help = null;
                // Shift+F2 opens FormHelp modally, so the answer has to be arranged beforehand.
                // The timer in WhenShown gathers the dialog's texts and clicks its only button,
                // which closes the dialog and lets Ui.Key return.
                Ui.WhenShown<FormHelp>(dialog =>
                {
                    help = string.Join(" ", dialog.Controls.Cast<Control>().Select(c => c.Text));
                    dialog.Controls.OfType<Button>().Single().PerformClick();
                });
                Ui.Key(grid, Keys.Shift | Keys.F2);
                Assert.Contains(GallavoListView.GallavoListViewVersion(), help);
            }
        }

        [Fact]
        public void AClickFocusesAndReportsTheCellAltSelectsADoubleClickActsAndBelowTheRowsClears()
        {
            // The handlers record every report in order, and cancel decides whether a double click
            // goes on to raise ActionSelection.
            var grid = Ui.Grid(c => null, Rows(2, 2));
            var reports = new List<string>();
            bool cancel = false;
            grid.MouseDown += (s, a, e) => reports.Add($"down {a.itemindex} {a.subItemIndex} {a.reorderedItemindex} {a.reorderedSubItemIndex}");
            grid.DoubleClick += (s, a, e) => { reports.Add($"double {a.itemindex} {a.subItemIndex}"); a.cancelled = cancel; };
            grid.ActionSelection += (s, a) => reports.Add($"action {a.itemindex} {a.subItemIndex}");
            using (var form = grid.FindForm())
            {
                // With the two columns swapped, column 0 sits at display position 1. That is why
                // the click on row 1, column 0 reports reordered indices "1 1" next to the plain
                // "1 0".
                Assert.True(grid.setColumnDisplayOrder(new[] { 1, 0 }));
                Ui.Pump(700);
                Ui.ClickCell(grid, 1, 0);
                // The first double click is not cancelled, so it is followed by "action 1 0". The
                // second sets cancelled, so it raises no action.
                Ui.Call(grid, "OnDoubleClick", System.EventArgs.Empty);
                cancel = true;
                Ui.Call(grid, "OnDoubleClick", System.EventArgs.Empty);
                // A press near the bottom edge, below both rows, reports -1 for every index and
                // clears the focused row.
                Ui.Call(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, grid.ClientSize.Height - 5, 0));
                Assert.Equal(-1, grid.Focussedsubitem.row);
                Assert.Equal(new[] { "down 1 0 1 1", "double 1 0", "action 1 0", "double 1 0", "down -1 -1 -1 -1" }, reports);
                // Ui.Holding holds Alt on the display so that Control.ModifierKeys sees it. With
                // Alt held, the click both selects the cell and focuses row 0.
                Ui.Holding(form, "alt", () => Ui.ClickCell(grid, 0, 1));
                Assert.True(grid.Focussedsubitem.selected);
                Assert.Equal(0, grid.Focussedsubitem.row);
            }
        }

        [Fact]
        public void ScrollingFromCodeMovesThePositionsRaisesTheEventsAndPlacesTheEditorsAgain()
        {
            // Eight columns of 120 pixels are wider than the 600-pixel grid, so ScrollH has room
            // to move.
            var grid = Ui.Grid(c => c == 1 ? new TextBoxEmbeddedControl() : null, Rows(40, 8));
            var reported = new List<string>();
            grid.VerticalScroll += (s, a) => reported.Add("v " + a.verticalScrollPosition);
            grid.HorizontalScroll += (s, a) => reported.Add("h " + a.horizontalScrollPosition);
            using (grid.FindForm())
            {
                foreach (ColumnHeader column in grid.Columns)
                    column.Width = 120;
                Ui.Pump(100);
                Assert.Equal(0, grid.VScrollPos);
                grid.ScrollV(GallavoListView.scrollvmode.end);
                Assert.True(grid.VScrollPos > 0);
                grid.ScrollV(GallavoListView.scrollvmode.home);
                grid.ScrollV(16);
                grid.ScrollH(50);
                // The value reached by the end scroll is not fixed, so the expected list copies it
                // from the first report. The later scrolls must report exactly 0, 16 and 50.
                Assert.Equal(new[] { "v " + reported[0].Substring(2), "v 0", "v 16", "h 50" }, reported);
                Assert.Equal(16, grid.VScrollPos);
                Assert.Equal(50, grid.HScrollPos);
                // The sixth editor belongs to row 5. After the scrolls it still has to sit on that
                // row's column-1 cell.
                var editor = grid.Controls.OfType<TextBoxEmbeddedControl>().ElementAt(5);
                Assert.Equal(grid.getSubItmBound(grid.Items[5], 1).Location, editor.Location);
            }
        }

        [Fact]
        public void AtTheEndNoEditorOrPictureCoversTheHeaderAndARepaintKeepsTheirPlaces()
        {
            // The grid has column-0 editors, grid lines, and a picture in every row's column 1, so
            // editors, pictures and lines are all drawn together.
            var grid = Ui.Grid(c => c == 0 ? new TextBoxEmbeddedControl() : null, Rows(40, 2));
            grid.GridLines = true;
            var images = new ImageList();
            images.Images.Add(new System.Drawing.Bitmap(16, 16));
            grid.gallavoImageList = images;
            using (grid.FindForm())
            {
                foreach (TLVItem item in grid.TlvItems)
                    item.SubItems[1].ImageIndex = 0;
                grid.ScrollV(GallavoListView.scrollvmode.end);
                // The child bounds are recorded before the repaint. The header's own entry is
                // dropped from this list below, and the remaining bounds must come back unchanged
                // after Refresh.
                var placed = grid.Controls.Cast<Control>().Select(c => c.Bounds).ToList();
                grid.Refresh();
                Ui.Pump(100);
                var header = Ui.Get<Control>(grid, "header_control");
                var parts = grid.Controls.Cast<Control>().Where(c => c != header).ToList();
                Assert.Equal(placed.Where(b => b != header.Bounds), parts.Select(c => c.Bounds));
                Assert.DoesNotContain(parts, c => c.Visible && c.Bounds.IntersectsWith(header.Bounds));
                // A height at which the end of Mono's range lies between whole rows.
                grid.Height = 148;
                grid.ScrollV(GallavoListView.scrollvmode.end);
                // After scrolling to the end at this height, the last row lies wholly inside the
                // client area rather than partly clipped.
                Assert.True(grid.ClientRectangle.Contains(grid.Items[39].Bounds));
            }
        }

        [Fact]
        public void AModifiedArrowOnAPlainCellLeavesTheFocusInTheGrid()
        {
            var grid = Ui.Grid(c => null, Rows(3, 2));
            var form = grid.FindForm();
            form.Controls.Add(new TextBox { Top = 200 });
            using (form)
            {
                Ui.ClickCell(grid, 0, 0);
                grid.Focus();
                // As the program's message loop takes the key before the grid.
                var down = Message.Create(grid.Handle, 0x100, (System.IntPtr)Keys.Down, System.IntPtr.Zero);
                Ui.Holding(form, "shift", () => grid.PreProcessMessage(ref down));
                // The modified arrow on a plain cell must not move the focus on to the added
                // TextBox.
                Assert.True(grid.Focused);
            }
        }

        [Fact]
        public void AHeaderDragKeepsTheFocusedCellOnItsColumnOnceTheTimerHasRun()
        {
            var grid = Ui.Grid(c => null, Rows(3, 3));
            using (grid.FindForm())
            {
                Ui.ClickCell(grid, 1, 0);
                Assert.Equal(0, grid.Focussedsubitem.column);
                // The drag of column 0 to the last place, as Mono's header does it.
                Ui.Call(grid, "ReorderColumn", grid.Columns[0], 2, true);
                // The pump gives the grid's timer time to run after the reorder.
                Ui.Pump(800);
                Assert.Equal(new[] { 1, 2, 0 }, grid.GetColumnOrder());
                // The focused column now reads 2, the new display position, while the text still
                // shows the same cell, "1.0".
                Assert.Equal(2, grid.Focussedsubitem.column);
                Assert.Equal("1.0", grid.FocussedSubitemText);
            }
        }

        [Fact]
        public void APointerMoveOverTheHeaderReportsItsColumn()
        {
            var grid = Ui.Grid(c => null, Rows(2, 3));
            var columns = new List<int>();
            grid.MouseMoveHeaderLV += (s, e, eLV, column, columnsorted) => columns.Add(columnsorted);
            using (grid.FindForm())
            {
                var header = Ui.Get<Control>(grid, "header_control");
                // The point lies halfway across column 1 in the header. Both the screen pointer
                // and the event's own point are set to it.
                var inHeader = new System.Drawing.Point(grid.Columns[0].Width + grid.Columns[1].Width / 2, 5);
                Cursor.Position = header.PointToScreen(inHeader);
                Ui.Pump(50);
                Ui.Call(header, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, inHeader.X, inHeader.Y, 0));
                Assert.NotEmpty(columns);
                // Every report made during the move names column 1.
                Assert.All(columns, c => Assert.Equal(1, c));
            }
        }
    }
}
