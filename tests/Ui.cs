using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// Controls share one display and one message queue: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BranoNex.Tests
{
    /// <summary>
    /// Shows controls on a form and pumps its messages, so timers and events run as in a program.
    /// </summary>
    public static class Ui
    {
        public static Form Show(params Control[] controls)
        {
            Form form = new Form { Width = 700, Height = 400 };
            form.Controls.AddRange(controls);
            form.Show();
            Pump(100);
            return form;
        }

        /// <summary>
        /// A grid on a shown form, as the example joins it: the columns first, then once the form
        /// is shown the rows, each cell given the editor that editorFor returns for its column.
        /// </summary>
        public static GallavoListView Grid(Func<int, IGallavoCustomControl> editorFor, params string[][] rows)
        {
            var grid = new GallavoListView { View = View.Details, Bounds = new System.Drawing.Rectangle(5, 5, 600, 150) };
            Show(grid);
            for (int i = 0; i < rows[0].Length; i++)
                grid.TlvColumns.Add("C" + i);
            grid.ProcessEmbeddedObjectsInColumns += (sender, args) => editorFor(args.subItemIndex);
            foreach (string[] row in rows)
                grid.TlvItems.Add(new TLVItem(row));
            Pump(100);
            return grid;
        }

        /// <summary>
        /// A press of the left button at the centre of a cell, as the list receives it.
        /// </summary>
        public static void ClickCell(GallavoListView grid, int row, int column)
        {
            var r = grid.getSubItmBound(grid.Items[row], column);
            Call(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0));
        }

        public static void Key(Control control, Keys key)
        {
            Call(control, "OnKeyDown", new KeyEventArgs(key));
        }

        public static void Click(Control control)
        {
            Call(control, "OnClick", EventArgs.Empty);
        }

        /// <summary>
        /// Holds a modifier key down on the display (xdotool) while the action runs, so that
        /// Control.ModifierKeys reads it as a person's held key.
        /// </summary>
        public static void Holding(Form form, string key, Action action)
        {
            Cursor.Position = form.PointToScreen(new System.Drawing.Point(form.ClientSize.Width / 2, form.ClientSize.Height / 2));
            Process.Start("xdotool", "keydown " + key).WaitForExit();
            Pump(200);
            try
            {
                action();
            }
            finally
            {
                Process.Start("xdotool", "keyup " + key).WaitForExit();
                Pump(200);
            }
        }

        /// <summary>
        /// Answers the next dialog of type T once its modal loop runs.
        /// </summary>
        public static void WhenShown<T>(Action<T> answer) where T : Form
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (dialog == null)
                    return;
                timer.Dispose();
                answer(dialog);
            };
            timer.Start();
        }

        public static void Pump(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            } while (watch.ElapsedMilliseconds < milliseconds);
        }

        /// <summary>
        /// Calls a protected or private method, as the framework would on a real event.
        /// </summary>
        public static object Call(object target, string method, params object[] args)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
                if (m != null && m.GetParameters().Length == args.Length)
                    return m.Invoke(target, args);
            }
            throw new MissingMethodException(target.GetType().Name, method);
        }

        public static T Get<T>(object target, string field)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
                if (f != null)
                    return (T)f.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
