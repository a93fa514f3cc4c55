using System;
using System.Diagnostics;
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
