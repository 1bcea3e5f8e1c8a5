/*
 * Entry point of the Windows Forms setup tool: runs FormDefault as the main window on an STA
 * thread, with visual styles and GDI text rendering.
 */
using System;
using System.Windows.Forms;

namespace UI.Setup
{
    internal static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormDefault());
        }
    }
}
