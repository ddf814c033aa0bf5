/*
 * Checks a server for component updates for the installed suite, then either shows the outcome in
 * a small progress window or, when started by the agent, writes it to a file and exits. The
 * constructor prepares the working folder, the interface language and the serial number, then
 * starts ThreadCheck. ThreadCheck collects local file details, asks WebProcessor which files need
 * updating and stores its answers in the form's fields. In window mode ThreadCheck runs on a
 * worker thread while a timer polls inCheckThread; once the flag is false, the tick handler shows
 * the buy-key message, the update details dialog or the no-update message. In agent mode the same
 * check runs synchronously and ProcessFromAgentCall reports the status.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Resources;
using System.Globalization;

namespace DrameNia
{
    public class CheckProgressForm : Form
    {
        private IContainer components = null;
        /// <summary>
        /// Culture name used for the thread's UI culture and, through its first two letters, for
        /// StringManager lookups; SetLanguageByINI overwrites it before any use.
        /// </summary>
        string localization = "en-us";
        /// <summary>
        /// Worker running ThreadCheck in window mode. It is null in agent mode and after the timer
        /// has handled the result, so FormClosing aborts only a check that is still running.
        /// </summary>
        Thread checkThread = null;
        int downloadSize = 0;

        /// <summary>
        /// Stays true unless GetSerialNumber, running in a 64-bit process, finds the DLL loadable;
        /// ThreadCheck passes it to WebProcessor.
        /// </summary>
        public static bool obrizoX86 = true;

        private Button cancelButton;
        private Label label1;
        private ProgressBar progressCheckBar;
        private System.Windows.Forms.Timer timerCheck;

        string license;
        string version;
        string header;
        string text;
        string status;
        /// <summary>
        /// Set true before the worker starts and cleared as the last step of ThreadCheck, after
        /// every result field is written, so the timer reads complete results once it sees false.
        /// </summary>
        bool inCheckThread;
        public static bool fromAgent;
        // Имена всех файлов, которые можно обновить
        string[] filesToUpdate;
        // Имена всех файлов, которые нужно проверить
        string[] filesToCheck;

        public CheckProgressForm()
        {
            // The updates folder and the language file are found relative to the startup folder,
            // so the current directory is set first.
            Directory.SetCurrentDirectory(Application.StartupPath);
            CleanUpUpdatesDirectory();
            // Runs before InitializeComponent so that ApplyResources picks the control texts for
            // the chosen thread UI culture.
            SetLanguageByINI();
            InitializeComponent();

            // Also sets obrizoX86, which ThreadCheck passes to WebProcessor, so it must run before
            // RunCheckUpdate.
            license = GetSerialNumber();
            string[] args = Environment.GetCommandLineArgs();
            // Agent mode needs "agent" after the first character of the first argument: "/agent"
            // matches, while a bare "agent" gives index 0 and does not.
            fromAgent = (args.Length > 1) && (args[1].IndexOf("agent") > 0);
            RunCheckUpdate();
        }

        private static void CleanUpUpdatesDirectory()
        {
            try
            {
                // A missing updates folder throws and is ignored; only files are deleted, and
                // subfolders stay.
                string [] list = Directory.GetFiles(Directory.GetCurrentDirectory()+"\\updates");
                if (list != null && list.Length > 0)
                    foreach (string file in list) File.Delete(file);
            }
            catch (Exception e)
            {

            }
        }

        private void RunCheckUpdate()
        {
            if (fromAgent)
            {
                // The check runs on the constructor's thread, and the process exits before the
                // form is ever shown.
                ThreadCheck(this);
                ProcessFromAgentCall();
                Environment.Exit(0);
            }
            else
            {
            inCheckThread = true;
            checkThread = new Thread(ThreadCheck);
            checkThread.Start(this);
            // The timer ticks on the UI thread, so the result dialogs are opened there rather than
            // from the worker.
            timerCheck.Enabled = true;
            }
        }

        private void timerCheck_Tick(object sender, EventArgs e)
        {
            if (!inCheckThread && timerCheck.Enabled)
            {
                // Disabling first stops later ticks, which keep firing while a modal dialog pumps
                // messages, from opening a second dialog.
                timerCheck.Enabled = false;
                // Dropping the finished thread keeps FormClosing from calling Abort on it.
                checkThread = null;
                // A "BuyNewKey" status wins over any file list returned alongside it.
                if (status == "BuyNewKey")
                {
                    this.Hide();
                    MessageBox.Show(StringManager.GetString("BUYNEWKEY", this.localization), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Close();
                }
                else
                if ((filesToUpdate != null) && (filesToUpdate.Length > 0))
                {
                    this.Hide();
                    updateDetailsForm df = new updateDetailsForm(filesToUpdate, filesToCheck, localization, (uint)downloadSize, version);
                    df.ShowDialog();
                    // The dialogs' Application.Exit ends only the nested loops under Mono; the
                    // outer Application.Run would wait on with no window.
                    Environment.Exit(0);
                }
                else
                {
                    this.Hide();
                    MessageBox.Show(StringManager.GetString("NOUPDATE", this.localization), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Close();
                }
           }
        }
        /// <summary>
        /// Status "OK" with updates becomes "UpdatesAvailable". When FileProcessor.IsLexBinOnly
        /// accepts the list, the files are instead downloaded and copied without a window. Any
        /// other status, and "OK" with no files, is written unchanged.
        /// </summary>
        private void ProcessFromAgentCall()
        {
            try
            {
                string s = status;
                if (status == "OK" && filesToUpdate != null && filesToUpdate.Length > 0)
                {
                    if (!FileProcessor.IsLexBinOnly(filesToUpdate)) s = "UpdatesAvailable";
                    else
                    {
                        DownloadForm df = new DownloadForm(filesToUpdate, 1000000, localization, version);
                        df.DownloadFiles(false);
                        // A failed copy leaves the updates to be installed.
                        s = CopyFiles.CopyObrizoFiles(true, version) ? "DictionariesUpdatedSilently" : "UpdatesAvailable";
                    }
                }
                string[] a = Environment.GetCommandLineArgs();
                // The argument after the agent flag names the result file; without it nothing is
                // written. Example: status "OK" with header "H" and text "T" writes "OK;H;T".
                if (a.Length > 2)
                {
                    File.WriteAllText(a[2].Replace("\"", null), s);
                    if (!String.IsNullOrEmpty(header) && !String.IsNullOrEmpty(text))
                        File.AppendAllText(a[2].Replace("\"", null), ";" + header + ";" + text);
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, and the process still exits with code 0 afterwards.
                FileProcessor.AddToLogFile("ProcessFromAgentCall: "+e.ToString());
            }
        }

        /// <summary>
        /// Runs on the worker thread or, in agent mode, directly; the argument is the form whose
        /// fields receive the results.
        /// </summary>
        static void ThreadCheck(object formDisplay)
        {
            CheckProgressForm frm = (CheckProgressForm)formDisplay;
            FileProcessor fp = new FileProcessor();
            string[] filesC = fp.GetUpdateableFiles();
            // getFileInfo takes filesC by reference, so filesToCheck holds whatever that call
            // leaves in it.
            string[] filesInfo = fp.getFileInfo(ref filesC);
            
            frm.filesToCheck = filesC;
            WebProcessor webp = new WebProcessor(obrizoX86, fromAgent);

            frm.filesToUpdate = webp.GetFilesToUpdateFromServer(frm.license, frm.localization, frm.filesToCheck, filesInfo);
            frm.header = webp.header;
            frm.text = webp.text;
            frm.downloadSize = Convert.ToInt32(webp.downloadSize);
            frm.version = webp.version;
            frm.status = webp.status;
            // The flag is cleared only after this one-second pause and after every field above is
            // set.
            Thread.Sleep(1000);
            frm.inCheckThread = false;
        }

        #region "Service functions"

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr LoadLibrary(
            [MarshalAs(UnmanagedType.LPWStr)]
            string lpDllName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr FreeLibrary(
            IntPtr DllHandle);

        /// <summary>
        /// Success means trial_obrizo.dll loads into this 64-bit process, so the installed suite is
        /// 64-bit.
        /// </summary>
        public static bool CouldLoadDll()
        {
            // Only whether loading succeeds matters: the handle is freed at once, and a zero
            // handle means failure.
            IntPtr hModule = LoadLibrary(Application.StartupPath + "\\trial_obrizo.dll");
            FreeLibrary(hModule);
            return hModule != IntPtr.Zero;
        }
        private String GetSerialNumber()
        {
            string regSn = "";
            try
            {
                RegistryKey regKey = null;
                // A 4-byte IntPtr means a 32-bit process. It opens the key through the registry
                // view given to 32-bit processes, and obrizoX86 stays true.
                if (IntPtr.Size == 4)
                    regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Renrilix\\User\\Obrizo");
                else
                {
                    if (CouldLoadDll())
                    {
                        obrizoX86 = false;
                        regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Renrilix\\User\\Obrizo");
                        FileProcessor.AddToLogFile("Updater: OBRIZO is 64-bit");
                    }
                    else
                    {
                        // A 64-bit process must name the Wow6432Node path explicitly to read the
                        // key that a 32-bit install writes.
                        regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Renrilix\\User\\Obrizo");
                        FileProcessor.AddToLogFile("Updater: OBRIZO is 32-bit");
                    }
                }
                if (regKey != null)
                    regSn = (String)regKey.GetValue("SN");
            }
            catch (Exception ex)
            {
                FileProcessor.AddToLogFile("Exception in GetSerialNumber: "+ex.ToString());
                // Logged and passed on, so the constructor fails with it.
                throw ex;
            }
            return regSn;
        }
        private void SetLanguageByINI()
        {
            TextReader tr = null;
            try
            {
                tr = File.OpenText(Application.StartupPath + "\\setup32.inf");
                string str = tr.ReadLine();
                while (str != null)
                {
                    if ((str.IndexOf("[INTERFACE LANGUAGE]") >= 0))
                    {
                        // The line after the section header holds the language code, and its first
                        // four characters are compared.
                        str = tr.ReadLine();
                        break;
                    }
                    str = tr.ReadLine();
                }
                // If the section is absent, str is null here; a line shorter than four characters
                // also throws. Both cases reach the catch.
                str = str.Substring(0, 4);
                switch (str)
                {
                    case "1049":
                        localization = "ru-RU";
                        break;
                    case "1031":
                        localization = "de-DE";
                        break;
                    default:
                        localization = "en-US";
                        break;
                }
                tr.Close();
            }
            catch (Exception ex)
            {
                // The fallback is the system UI culture in lower case, e.g. "ru-ru"; StringManager
                // uses only its first two letters.
                localization = System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower();
                FileProcessor.AddToLogFile("Init parsing error: " + ex.ToString());
                if (tr != null) tr.Close();
            }
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(localization);
        }
        #endregion

        #region "Designer generated code"

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CheckProgressForm));
            this.cancelButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.progressCheckBar = new System.Windows.Forms.ProgressBar();
            this.timerCheck = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // progressCheckBar
            // 
            resources.ApplyResources(this.progressCheckBar, "progressCheckBar");
            this.progressCheckBar.Name = "progressCheckBar";
            this.progressCheckBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // timerCheck
            // 
            this.timerCheck.Tick += new System.EventHandler(this.timerCheck_Tick);
            // 
            // CheckProgressForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.progressCheckBar);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "CheckProgressForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CheckProgressForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion


        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Closing raises FormClosing, which aborts a running check and ends the application.
            Close();
        }

        private void CheckProgressForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // checkThread is still set only while the check is running, so cancelling mid-check
            // stops the worker.
            if (checkThread != null) checkThread.Abort();
            // Application.Exit raises FormClosing again with ApplicationExitCall; the exit is
            // already under way then, and calling it again would recurse.
            if (e.CloseReason != CloseReason.ApplicationExitCall) Application.Exit();
        }

    }
}
