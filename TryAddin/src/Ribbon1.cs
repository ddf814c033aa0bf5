/*
 * Builds two ribbon buttons that open the find/replace dialog, passing 0 for Find and 1 for
 * Replace along with Word's language. It also holds static helpers used elsewhere in the add-in:
 * the foreground window, the installer's UI language, a localized internal-error text and a log
 * file in the temp folder. The UI language is looked up afresh on each call, via the registry to
 * setup32.inf. Every failure on that path is logged and gives 1033.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Win32;

namespace TryAddin
{
    /// <summary>
    /// The add-in's ribbon: Find and Replace open the Find/Replace dialog on its tab.
    /// </summary>
    public class Ribbon1 : RibbonBase
    {
        public const string obrizoHeader = "OBRIZO";

        internal RibbonButton buttonFind;
        internal RibbonButton buttonReplace;

        public Ribbon1()
        {
            buttonFind = new RibbonButton();
            buttonFind.Label = "Find (all forms)";
            buttonFind.Click += new RibbonControlEventHandler(this.buttonFind_Click);
            buttonReplace = new RibbonButton();
            buttonReplace.Label = "Replace (all forms)";
            buttonReplace.Click += new RibbonControlEventHandler(this.buttonReplace_Click);
        }

        private void buttonFind_Click(object sender, RibbonControlEventArgs e)
        {
            FindReplaceDlg.CreateDialog(0, (short)Globals.ThisAddIn.Application.Language).Show();
        }

        private void buttonReplace_Click(object sender, RibbonControlEventArgs e)
        {
            FindReplaceDlg.CreateDialog(1, (short)Globals.ThisAddIn.Application.Language).Show();
        }

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindowNative();

        public static IntPtr GetForegroundWindow()
        {
            return GetForegroundWindowNative();
        }

        /// <summary>
        /// The UI language chosen in the installer: the first four characters of the line after
        /// "[INTERFACE LANGUAGE]" in setup32.inf of the suite's folder. 1049 and 1031 stay, anything
        /// else, or a missing file, gives 1033.
        /// </summary>
        public static int GetLidUIFromInf()
        {
            try
            {
                // When the Options key is absent, GetValue gives null and ToString throws. A
                // missing value gives "", so the file is looked for as \setup32.inf.
                string dir = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Renrilix\\Obrizo\\" + ObrizoService.GetObrizoVersion() + "\\Options",
                                               "Obrizo startup dir", "").ToString();
                using (TextReader tr = File.OpenText(dir + "\\setup32.inf"))
                {
                    string str = tr.ReadLine();
                    while (str != null && str.IndexOf("[INTERFACE LANGUAGE]") < 0)
                        str = tr.ReadLine();
                    // Only the first four characters count, so "1049 extra" gives 1049. A file
                    // without the header, or a shorter line, throws here, and the catch falls back
                    // to 1033.
                    str = tr.ReadLine().Substring(0, 4);
                    if (str == "1049" || str == "1031")
                        return Convert.ToInt32(str);
                }
            }
            catch (Exception ex)
            {
                SaveExceptionToLog("GetLidUIFromInf: " + ex.ToString());
            }
            return ObrizoConst.LANGID_US;
        }

        public static string GetInternalErrorMessage()
        {
            switch (GetLidUIFromInf())
            {
                case ObrizoConst.LANGID_RU: return "Внутренняя ошибка. Подробности записаны в журнал.";
                case 1031: return "Interner Fehler. Die Einzelheiten stehen im Protokoll.";
                default: return "Internal error. The details are written to the log.";
            }
        }

        public static void SaveExceptionToLog(string message)
        {
            try
            {
                // Each entry is local time, the message and a blank line. Any write failure is
                // swallowed, so logging cannot throw into the caller.
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "TryAddin.log"), DateTime.Now.ToString() + " " + message + "\r\n\r\n");
            }
            catch (Exception)
            {
            }
        }
    }
}
