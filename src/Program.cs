/*
 * Starts the WinForms application: it creates the CNCRunTarget form, keeps it in the static
 * ActiveForm field, runs the message loop on it and shows any escaping exception in a message box.
 * It also declares an enum and two sequential-layout structs for passing data to native code.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace CSTargetWindow
{
    public enum WhichWindow { TRAKING = 1, CNCRUN = 2 };

    /// <summary>
    /// Sequential layout keeps the fields in the same order as the Win32 COPYDATASTRUCT, so it can
    /// be marshaled as that struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT 
    {
        public UIntPtr dwData;
        public int cbData;                      // size of message
        public IntPtr lpData;                   // agent for buffer containing our data
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MyData 
    {
        public int n;
        /// <summary>
        /// ByValTStr stores each string inline as a fixed 255-character array, so the struct has a
        /// constant size and longer strings are cut when marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string msg1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string msg2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string msg3;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string msg4;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string msg5;
    }

    static class Program
    {
        public static CNCRunTarget ActiveForm;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The try covers both building the form and the whole message loop, so an exception
            // from either ends the run after its text is shown.
            try
            {
                ActiveForm = new CNCRunTarget();
                Application.Run(ActiveForm);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }
    }
}
