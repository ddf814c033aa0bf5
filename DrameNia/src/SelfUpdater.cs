/*
 * Helpers for replacing a localized DLL in the ru-RU folder by download, comparing its file
 * version with the executable's, and detecting a running setup process.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;

namespace DrameNia
{
    class SelfUpdater
    {
        public static void UpdateGUIDll(string fileName, bool x86 = true)
        {
            string dllPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            dllPath += "\\ru-RU\\" + fileName;
            try
            {
                // The old DLL is kept as ".old" until the download succeeds; File.Delete on a
                // missing path does not throw.
                if (File.Exists(dllPath)) File.Move(dllPath, dllPath + ".old");
                File.Delete(dllPath);

                WebProcessor web = new WebProcessor(x86, true);
                web.DownloadFile(fileName, dllPath);
                File.Delete(dllPath + ".old");
            }
            catch (Exception ex)
            {
                RestoreGUIDLL(dllPath, ex);
            }
        }

        private static void RestoreGUIDLL(string dllPath, Exception e)
        {
            try
            {
                // Restores only when a backup exists, removing any partial download first because
                // File.Move fails if the target exists.
                if (File.Exists(dllPath + ".old"))
                {
                    if (File.Exists(dllPath)) File.Delete(dllPath);
                    File.Move(dllPath + ".old", dllPath);
                }
                FileProcessor.AddToLogFile("UpdateGUIDll: " + e.ToString());
            }
            catch (Exception ex)
            {
                FileProcessor.AddToLogFile("RestoreGUIDLL: " + ex.ToString());
            }
        }

        public static bool CheckGUIVersion(string fileName, string exeFileName = "")
        {
            bool retval = true;
            try
            {
                string myExep = Assembly.GetExecutingAssembly().Location;
                // An empty exeFileName compares against the executing assembly itself.
                if (exeFileName != "")
                    myExep = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + exeFileName;

                string myVersion = FileVersionInfo.GetVersionInfo(myExep).FileVersion;
                string myDLL = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\ru-RU\\" + fileName;
                string dllVersion = FileVersionInfo.GetVersionInfo(myDLL).FileVersion;

                // Exact string comparison of FileVersion; any failure, such as a missing DLL,
                // returns false.
                retval = (myVersion == dllVersion);
            }
            catch (Exception) { retval = false; }
            return retval;
        }

        public static bool IsObrizoSetupRunning()
        {
            bool retval = false;
            try
            {
                // Matched by process name without extension; any error counts as not running.
                retval = (Process.GetProcessesByName("ObrizoSetup2").Length > 0);
            }
            catch(Exception) {}

            return retval;
        }
    }
}
