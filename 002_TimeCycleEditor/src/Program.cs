/*
 * Starts the editor: enables visual styles, then runs MainForm's message loop until that form
 * closes.
 */
using System;
using System.Windows.Forms;
using TimeCycleEditor.userviews;

namespace TimeCycleEditor
{
    static class Program
    {
        /// <summary>
        /// Runs the editor's main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Must run before any form is created, or its controls draw without visual styles.
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
