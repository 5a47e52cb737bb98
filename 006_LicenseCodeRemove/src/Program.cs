/*
 * Starts the Windows Forms application with its main window and hands it the first command-line
 * argument.
 */
using System;
using System.Configuration.Install;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceModel;
using System.Windows.Forms;


namespace Obnofen.SoftwareLicenseUtility
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.SetCompatibleTextRenderingDefault(false);
            // Only args[0] is passed on: with no arguments FormMain gets an empty string, and any
            // further arguments are ignored.
            Application.Run(new FormMain(args.Length!=0 ? args[0] : string.Empty));
        }
    }
}
