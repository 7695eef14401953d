/*
 * Starts the Windows Forms application on an STA thread with visual styles and GDI+ text rendering
 * settings, and runs MainForm.
 */
using System;
using System.Windows.Forms;

namespace AlleNo
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
