using System;
using System.Windows.Forms;

namespace SELVANO.SELVANOSuite.VisioImporter
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This must run before any window is created, or the runtime throws.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new VisioImportForm());
        }
    }
}
