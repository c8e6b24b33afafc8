/*
 * The entry point runs the server's main form in a Windows Forms message loop on a single-threaded
 * apartment, and returns when that form closes.
 */
using System;
using System.Windows.Forms;

namespace SimpleSpinConnectServer
{
    static class Program
    {
        /// <summary>
        /// Programmets start: åbner serverens hovedvindue.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SpinConnectMainF());
        }
    }
}
