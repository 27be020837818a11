/*
 * Sets visual styles and the default text rendering, then runs the message loop for a new main
 * form on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace Demo1
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new main());
        }
    }
}
