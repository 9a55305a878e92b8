using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CSTargetWindow;
using Xunit;

// PMACSupport's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CSTargetWindow.Tests
{
    /// <summary>
    /// Starts the program's main window, which opens the device stand-in, and reaches the
    /// windows' private parts.
    /// </summary>
    internal static class Harness
    {
        // Windows are kept for the whole run: the PMACSupport destructor closes the device.
        private static readonly List<Form> windows = new List<Form>();

        private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

        public static CNCRunTarget Start()
        {
            CNCRunTarget window = new CNCRunTarget();
            windows.Add(window);
            return window;
        }

        public static List<string> Lines(CNCRunTarget window)
        {
            return Field<ListBox>(window, "lbOutput").Items.Cast<string>().ToList();
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, Any).GetValue(owner);
        }

        /// <summary>
        /// Calls a private method; owner is the object, or the Type for a static method.
        /// </summary>
        public static object Call(object owner, string name, params object[] args)
        {
            Type type = owner as Type ?? owner.GetType();
            return type.GetMethod(name, Any).Invoke(owner is Type ? null : owner, args);
        }

        public static void Enter(Configure dlg, string box, string text)
        {
            Field<TextBox>(dlg, box).Text = text;
            Call(dlg, box + "_KeyDown", null, new KeyEventArgs(Keys.Return));
        }

        public static string TempFile(params string[] lines)
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, lines);
            return file;
        }

        public static int Short(int address)
        {
            int value;
            bool ok;
            return PMACSupport.DPRGetShort(address, out value, out ok);
        }

        public static double Float(int address)
        {
            double value;
            bool ok;
            return Math.Round(PMACSupport.DPRGetFloat(address, out value, out ok), 4);
        }
    }
}
