/*
 * Starts the Windows Forms app on a single-threaded apartment thread and runs the DDE_Test form
 * until it closes.
 */
using System;
using System.Windows.Forms;

namespace excel_dde
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new DDE_Test());
        }
    }
}
