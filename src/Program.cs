/*
 * Starts the application: enables visual styles, creates the main window, hands it to
 * SpectrumMergerExecutable, then runs the message loop.
 */
using System;
using System.Windows.Forms;

namespace SpectrumMerger
{
    static class Program
    {
        /// <summary>
        /// Opens the main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Form1 form = new Form1();
            SpectrumMergerExecutable.setForm(form);
            Application.Run(form);
        }
    }
}
