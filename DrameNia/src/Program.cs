/*
 * Refuses to run when the OS major version is below 6, and otherwise picks a mode from the command
 * line. With /copy, it runs the copy procedure and exits with its result as the process exit code.
 * Without /copy, it shows the check form.
 */
using System;
using System.Windows.Forms;

namespace DrameNia
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main()
        {
            if (Environment.OSVersion.Version.Major < 6)
            {
                MessageBox.Show("This OS version is not supported for this program", "DrameNia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string[] args = Environment.GetCommandLineArgs();
            if (Array.IndexOf(args, "/copy") >= 0)
            {
                String ver = "";
                // The last /ver: argument wins, and its text after the prefix becomes the version
                // passed to the copy.
                foreach (String arg in args)
                    if (arg.StartsWith("/ver:")) ver = arg.Substring(5);
                PerformAdminCopy(ver);
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new CheckProgressForm());
        }

        private static void PerformAdminCopy(String version)
        {
            FileProcessor.AddToLogFile("Copy procedure: " + (updateDetailsForm.IsUserAdministrator() ? "user-admin" : "user-user"));
            // The exit code is 0 when CopyObrizoFiles returned true and 1 otherwise.
            Environment.Exit(CopyFiles.CopyObrizoFiles(false, version) ? 0 : 1);
        }
    }
}
