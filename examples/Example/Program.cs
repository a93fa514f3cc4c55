/*
 * Main builds the form, the grid and the train control, then hooks the grid's editor request to
 * EditorFor and a console printer to every event before any row exists. The twenty rows are added
 * only in the form's Load handler, and column 11 of each row gets an image index into a two-bitmap
 * list. Application.Run then blocks until the form closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BranoNex;

namespace Example
{
    /// <summary>
    /// The library's example: a grid with one column for each cell editor, a plain column and a
    /// picture column, and a train control below it. Every event they raise is printed.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Twelve names, one per column. Their order is what EditorFor's cases 0 to 9 and the sort
        /// types set on columns 6, 9, 10 and 11 rely on, so reordering the names moves editors and
        /// sort rules onto other columns.
        /// </summary>
        private static readonly string[] Headers = { "Text", "Dialog", "Check", "Gallavo", "Tri", "Quad", "Number", "Click", "Combo", "Date", "Price", "Picture" };

        /// <summary>
        /// Quoting the text keeps an empty cell, printed as "", apart from a missing subitem,
        /// printed as -.
        /// </summary>
        private static string Cell(TLVSubitem subItem)
        {
            return subItem == null ? "-" : "\"" + subItem.Text + "\"";
        }

        /// <summary>
        /// Called with the column index in args.subItemIndex and returns a new editor on every
        /// call, so no instance is shared between calls; columns 10 and 11 get null and so have no
        /// editor.
        /// </summary>
        private static IGallavoCustomControl EditorFor(object sender, SIEventArgs args)
        {
            switch (args.subItemIndex)
            {
                case 0: return new TextBoxEmbeddedControl();
                case 1: return new TextCellEditorEmbeddedControl();
                case 2: return new CheckBoxEmbeddedControl();
                case 3: return new GallavoCheckBoxEmbeddedControl();
                case 4: return new TriStateCheckBoxEmbeddedControl();
                case 5: return new QuadStateCheckBoxEmbeddedControl();
                // The Number texts are (i * 37) % 100, always 0 to 99, so they stay under this
                // maximum.
                case 6: return new NumericUpDownEmbeddedControl { Maximum = 1000 };
                case 7: return new CheckBoxClickEmbeddedControl();
                case 8:
                    // The combo's choices are filled in before it is returned, and they match the
                    // red, green and blue texts written into column 8.
                    var combo = new ComboBoxClickEmbeddedControl();
                    ((ComboBox)combo.clickcontrol).Items.AddRange(new object[] { "red", "green", "blue" });
                    return combo;
                case 9: return new DateTimePickerClickEmbeddedControl();
                default: return null;
            }
        }

        /// <summary>
        /// Windows Forms needs the UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // The client width of 1180 leaves a margin of 10 on each side of the grid's 1160, and
            // the train sits 10 below the grid's bottom edge at 310.
            var form = new Form { Text = "BranoNex example", ClientSize = new Size(1180, 430) };
            // AllowColumnReorder lets the user drag columns, which raises ColumnReordered and
            // makes the display column that MouseDown prints differ from the data column.
            var grid = new GallavoListView { View = View.Details, GridLines = true, AllowColumnReorder = true, Bounds = new Rectangle(10, 10, 1160, 300) };
            var train = new TrainControl { Location = new Point(10, 320), Label = "Track 1", TcToolTip = "Speed 0 to 100" };
            form.Controls.Add(grid);
            form.Controls.Add(train);
            grid.nextTabControl = train;

            // Two solid 16 by 16 bitmaps: red is index 0 and green is index 1. Only the Graphics
            // is disposed, because the list keeps the bitmaps.
            var images = new ImageList();
            foreach (Color c in new[] { Color.Red, Color.Green })
            {
                var b = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(b)) g.Clear(c);
                images.Images.Add(b);
            }
            grid.gallavoImageList = images;

            // The width loop reads grid.Columns, so it depends on TlvColumns.Add also adding to
            // Columns; the eleven columns at 90 plus the Dialog column at 110 total 1100, within
            // the grid's 1160.
            foreach (string h in Headers) grid.TlvColumns.Add(h);
            for (int i = 0; i < grid.Columns.Count; i++) grid.Columns[i].Width = i == 1 ? 110 : 90;
            grid.TlvColumns[6].SortType = TLVColumn.sorttype.stInteger;
            grid.TlvColumns[9].SortType = TLVColumn.sorttype.stDate;
            grid.TlvColumns[10].SortType = TLVColumn.sorttype.stDecimal;
            // With stNoLibrarySort, a header click leaves the row order as it is, as the sort test
            // shows.
            grid.TlvColumns[11].SortType = TLVColumn.sorttype.stNoLibrarySort;

            // This is wired before Load adds rows, so the handler is in place when each row's
            // cells ask for an editor.
            grid.ProcessEmbeddedObjectsInColumns += EditorFor;
            // The reordered indices are the row and column as displayed; after a sort or a column
            // drag they can differ from itemindex and subItemIndex.
            grid.MouseDown += (s, a, e) => Console.WriteLine($"MouseDown item {a.itemindex} column {a.subItemIndex} display row {a.reorderedItemindex} column {a.reorderedSubItemIndex}");
            grid.DoubleClick += (s, a, e) => Console.WriteLine($"DoubleClick item {a.itemindex} column {a.subItemIndex} cell {Cell(a.subItem)}");
            grid.ActionSelection += (s, a) => Console.WriteLine($"ActionSelection item {a.itemindex} column {a.subItemIndex} cell {Cell(a.subItem)}");
            grid.BeforeLabelEdit += (s, a) => Console.WriteLine($"BeforeLabelEdit item {a.itemindex} column {a.subItemIndex} cell {Cell(a.subItem)}");
            // This is raised before the cell is written; a handler that sets a.cancelled stops
            // both the write and the AfterLabelEdit that follows. This one only prints, so every
            // accept goes through.
            grid.AfterLabelEditCancelOrAccept += (s, a, json) => Console.WriteLine($"AfterLabelEditCancelOrAccept item {a.itemindex} column {a.subItemIndex} cell {Cell(a.subItem)} json {json}");
            grid.AfterLabelEdit += (s, a, json) => Console.WriteLine($"AfterLabelEdit item {a.itemindex} column {a.subItemIndex} cell {Cell(a.subItem)} json {json}");
            grid.VerticalScroll += (s, a) => Console.WriteLine($"VerticalScroll {a.verticalScrollPosition}");
            grid.HorizontalScroll += (s, a) => Console.WriteLine($"HorizontalScroll {a.horizontalScrollPosition}");
            grid.MouseMoveHeaderLV += (s, e, eLV, column, columnsorted) => Console.WriteLine($"MouseMoveHeaderLV column {column} {columnsorted}");
            grid.MouseMoveListView += (s, e, eLV, column, columnsorted, inheader) => Console.WriteLine($"MouseMoveListView column {column} {columnsorted} in header {inheader}");
            grid.ColumnReordered += (s, e) => Console.WriteLine($"ColumnReordered {e.OldDisplayIndex} to {e.NewDisplayIndex}");
            grid.ColumnClick += (s, e) => Console.WriteLine($"ColumnClick {e.Column}");
            train.OnChanged += (s, what, direction, speed, e) => Console.WriteLine($"TrainControl {what} direction {direction} speed {speed}");

            // Setting a cell's ImageIndex raises this once for that cell, so the loop below raises
            // it once per row.
            grid.SetPictureBoxProperties += (s, a) => Console.WriteLine($"SetPictureBoxProperties item {a.itemindex} column {a.subItemIndex}");
            // The rows come once the form is shown, so that each editor exists when it loads its
            // cell; a Mono list whose handle comes before its form's would hide its header.
            form.Load += (s, e) =>
            {
                // Each array has twelve texts in Headers order. For i = 5: Tri gets "Null" (5 % 3
                // = 2), Quad gets "False", Number gets 85 from 185 % 100, Combo gets "blue", the
                // date is month 6, day 8, and Price is 39595 % 5000 = 4595, formatted as
                // "$4,595.50".
                for (int i = 0; i < 20; i++)
                {
                    grid.TlvItems.Add(new TLVItem(new[] { "text " + i, "note " + i, i % 2 == 0 ? "True" : "False", i % 2 == 0 ? "True" : "False",
                        new[] { "True", "False", "Null" }[i % 3], new[] { "True", "False", "NullTrue", "NullFalse" }[i % 4], ((i * 37) % 100).ToString(),
                        i % 3 == 0 ? "True" : "False", new[] { "red", "green", "blue" }[i % 3], new DateTime(2024, 1 + i % 12, 1 + (i * 7) % 28, 12, 0, 0).ToString("yyyy-MM-dd HH:mm:ss"),
                        "$" + ((i * 7919) % 5000).ToString("#,0") + ".50", "" }));
                    // Even rows get red (index 0) and odd rows get green. SubItems[11] exists
                    // because every array has twelve entries, and TlvItems[i] is the row just
                    // added because the list starts empty in Load.
                    grid.TlvItems[i].SubItems[11].ImageIndex = i % 2;
                }
            };
            // Blocks on the message loop until the form closes; the events above only fire while
            // it runs.
            Application.Run(form);
        }
    }
}
