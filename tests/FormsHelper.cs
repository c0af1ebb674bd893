using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Windows Forms under Mono keeps one display connection: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Shows controls on a real Form and drives them through their own (protected or private)
    /// handlers, as Windows Forms does when the user acts.
    /// </summary>
    static class FormsHelper
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static Form Show(params Control[] controls)
        {
            // The pointer is kept away from the forms, so no hover interferes with the keys the tests send
            Cursor.Position = new System.Drawing.Point(1200, 1000);
            var form = new Form { Width = 400, Height = 200, StartPosition = FormStartPosition.Manual, Location = new System.Drawing.Point(0, 0) };
            form.Controls.AddRange(controls);
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static object Call(object target, string method, params object[] args)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(All | BindingFlags.DeclaredOnly))
                    if (m.Name == method && m.GetParameters().Length == args.Length)
                        return m.Invoke(target, args);
            throw new MissingMethodException(target.GetType().Name, method);
        }

        public static T Field<T>(object target, string name)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, All | BindingFlags.DeclaredOnly);
                if (f != null)
                    return (T)f.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public static MouseEventArgs Mouse(MouseButtons button, int x, int y) => new MouseEventArgs(button, 1, x, y, 0);

        public static void Wait(int ms, Func<bool> until)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
        }
    }
}
