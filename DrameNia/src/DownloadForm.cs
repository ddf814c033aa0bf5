/*
 * Downloads a list of update files one at a time into the "updates" folder under the startup path,
 * showing progress, then checks the Authenticode signatures of the downloaded DLLs and EXEs and
 * installs them. Each completion callback advances curFile and starts the next download, so only
 * one transfer runs at a time and the byte counters grow file by file. When the list finishes with
 * no errors, a worker thread checks signatures and then either copies the files itself (when
 * running as administrator) or relaunches this executable elevated with "/copy". Results reach the
 * form through Invoke with two static delegates, and the static currentForm lets the static thread
 * methods reach the form instance.
 */
using System;
using System.IO;
using System.Threading;
using System.Security.Principal;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Net;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace DrameNia
{
    public partial class DownloadForm : Form
    {
        /// <summary>
        /// Copy of the names passed to the constructor; each file is saved under its own name in
        /// the updates folder, which is where the completion callback looks for it.
        /// </summary>
        string[] filesDownloading;
        private WebProcessor webProcessor = null;
        /// <summary>
        /// Expected total bytes for all files, as given by the caller; divisor for every percentage
        /// and shown in KB.
        /// </summary>
        private uint totalSize;
        /// <summary>
        /// Bytes of files already finished, summed from their real sizes on disk rather than from
        /// the expected total.
        /// </summary>
        private uint downloadedSize;
        /// <summary>
        /// Index into filesDownloading of the file now downloading; only the completion callback
        /// advances it.
        /// </summary>
        private uint curFile = 0;

        /// <summary>
        /// Downloads that ended with an error; any non-zero count at the end stops the install.
        /// </summary>
        public uint errors = 0;
        private string localization;
        private string server_version;
        /// <summary>
        /// Set by the constructor so the static CheckDSandCopy and RestartAndCopy can reach the
        /// form; a later form replaces it.
        /// </summary>
        public static DownloadForm currentForm = null;

        public DownloadForm(string[] filesToDownload, uint downloadSize, string locale, string version)
        {
            InitializeComponent();
            currentForm = this;

            localization = locale;
            server_version = version;

            // CreateDirectory does nothing when the folder already exists, so this is harmless on
            // repeat runs.
            Directory.CreateDirectory(Application.StartupPath + "\\updates\\");

            progressDownload.Value = 0;
            totalSize = downloadSize;
            // The resource text carries a "%s" placeholder for the file count; for exactly one
            // file the plural word is swapped for its singular form.
            labelInstalling.Text = labelInstalling.Text.Replace("%s", filesToDownload.Length.ToString());
            if (filesToDownload.Length == 1)
                labelInstalling.Text = labelInstalling.Text.Replace("компонентов", "компонента");

            curFile = 0;
            // Cloned so later changes to the caller's array cannot alter the download order.
            filesDownloading = (string[])filesToDownload.Clone();
            // Shows "0 of total" before the first progress event arrives.
            SetDownloadValue(0);
        }

        private void DownloadForm_Shown(object sender, EventArgs e)
        {
            // Lets the form finish painting before the first download starts; in async mode
            // DownloadFiles returns right after starting it.
            Application.DoEvents();
            DownloadFiles();
        }

        void SetDownloadValue(int value)
        {
            // Fills the localized template: %1 becomes the value passed in (KB so far) and %2 the
            // total in KB, e.g. 512 and 2048 for 524,288 of 2,097,152 bytes.
            string str = StringManager.GetString("DOWNPROG", localization);
            str = str.Replace("%1", value.ToString());
            str = str.Replace("%2", (totalSize/1024).ToString());

            labelSize.Text = str;
        }

        public void DownloadFiles(bool async = true)
        {
            // A new WebProcessor on every call; in async mode only file curFile is fetched and the
            // completion callback calls this again for the next one, while sync mode hands over
            // the whole list at once.
            webProcessor = new WebProcessor(CheckProgressForm.obrizoX86, CheckProgressForm.fromAgent);

            if (async)
            {
                webProcessor.DownloadFile(filesDownloading[curFile],
                    new DownloadProgressChangedEventHandler(DownloadProgressCallback),
                    new AsyncCompletedEventHandler(DownloadFileCompletedCallback),
                    localization);
            }
            else
                webProcessor.DownloadFiles(filesDownloading, localization);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Closing raises FormClosed, which starts the agent and exits the application, so
            // Cancel ends the whole program.
            Close();
        }

        private void DownloadForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // Prefers the 32-bit agent and falls back to the 64-bit one; launch errors are
                // swallowed so Application.Exit still runs.
                string strPath = Application.StartupPath + "\\ObrizoAgent32.exe";
                if (!File.Exists(strPath))
                    strPath = Application.StartupPath + "\\ObrizoAgent64.exe";

                if (File.Exists(strPath))
                {
                    ProcessStartInfo psi = new ProcessStartInfo(strPath, "");
                    System.Diagnostics.Process.Start(psi);
                }
            }
            catch (Exception) { }
            Application.Exit();
        }

        private void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            // Completed bytes plus bytes of the current file, widened to ulong before multiplying
            // by 100 so the product cannot overflow; e.g. 300,000 done plus 100,000 received of
            // 800,000 gives 50. Clamped because real sizes can exceed the expected total.
            int progress = (int)(100*((ulong)downloadedSize + (ulong)e.BytesReceived)/totalSize);
            if (progress > 100) progress = 100;
            progressDownload.Value = progress;
            SetDownloadValue(((int)downloadedSize + (int)e.BytesReceived) / 1024);
        }

        private void DownloadFileCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // Measures the file actually written; a missing file adds nothing to
                // downloadedSize.
                FileInfo downloaded = new FileInfo(Application.StartupPath + "\\updates\\" + filesDownloading[curFile]);
                if (downloaded.Exists) downloadedSize += (uint)downloaded.Length;
                int progress = (int)(100UL * downloadedSize/totalSize);
                if (progress > 100) progress = 100;
                progressDownload.Value = progress;
                SetDownloadValue((int) downloadedSize/1024);

                // An error is logged and counted but the loop still moves on; the decision is left
                // to OnCompleteDownload.
                if (e.Error != null)
                {
                    FileProcessor.AddToLogFile("Error occured for file: " + filesDownloading[curFile]);
                    FileProcessor.AddToLogFile(e.Error.ToString());
                    errors++;
                }
                // Pre-increment advances before comparing: with 3 files, finishing index 2 makes
                // curFile 3 and ends the list.
                if (++curFile < filesDownloading.Length)
                    DownloadFiles();
                else
                {
                    progressDownload.Value = 100;
                    OnCompleteDownload();
                }
            }
            catch(Exception ex)
            {
                // Any exception here ends the application after a message, so the remaining files
                // are never fetched.
                FileProcessor.AddToLogFile("DownloadFileCompletedCallback: " + ex.ToString());
                MessageBox.Show(StringManager.GetString("COPYERRORS", localization), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Application.Exit();
            }
        }

        // Complete the form and restart it to copy all the updated files
        private void OnCompleteDownload()
        {
            // A single failed download aborts the install; Close then leads to the FormClosed
            // handler.
            if (errors > 0)
            {
                MessageBox.Show(StringManager.GetString("DLERRORS", localization), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
            else
            {
                // Marquee because the signature check and copy report no progress; the delegates
                // are assigned before the thread starts because that thread invokes them.
                progressDownload.Style = ProgressBarStyle.Marquee;
                changeLabelStatus = ChangeLabelStatusMethod;
                finalUISetup = FinalUISetupMethod;
                labelStatus.Text = StringManager.GetString("DIGSIGCHECK", localization);
                labelSize.Visible = false;

                // Installing files in another thread
                Thread newThread = new Thread(CheckDSandCopy);
                // The worker thread keeps the UI thread free; it reports back only through Invoke.
                newThread.Start();
            }
        }

        /// <summary>
        /// On a bad signature only a message is shown and the form stays open; otherwise the pauses
        /// space the status messages, an administrator copies in-process, and anyone else goes
        /// through RestartAndCopy, whose result arrives later in CopyFinished.
        /// </summary>
        private static void CheckDSandCopy()
        {
            // Checking digital signature
            if (!currentForm.CheckDigitalSignature())
            {
                MessageBox.Show(StringManager.GetString("DSIGERRORS", currentForm.localization), currentForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                Thread.Sleep(1000);
                currentForm.Invoke(changeLabelStatus, currentForm, StringManager.GetString("INSTALLUPD", currentForm.localization));
                Thread.Sleep(1000);
                // checking if we have local administrator right to copy files
                if (updateDetailsForm.IsUserAdministrator())
                {
                    currentForm.Invoke(changeLabelStatus, currentForm,
                            StringManager.GetString(CopyFiles.CopyObrizoFiles(false, currentForm.server_version) ? "ALLDONE" : "COPYERRORS", currentForm.localization));
                    currentForm.Invoke(finalUISetup, currentForm);
                }
                else
                    RestartAndCopy(currentForm.server_version);
            }
        }

        /// <summary>
        /// Handles two cases: the elevated copy process exiting (exit code 0 means ALLDONE,
        /// anything else COPYERRORS) and a failed launch, which RestartAndCopy reports with a null
        /// sender. Exited is raised off the UI thread, hence Invoke.
        /// </summary>
        private void CopyFinished(object sender, EventArgs e)
        {
            if (sender is System.Diagnostics.Process)
            {
                var process = (System.Diagnostics.Process)sender;
                string retMessage = StringManager.GetString(process.ExitCode!=0 ? "COPYERRORS" : "ALLDONE", localization);
                currentForm.Invoke(changeLabelStatus, currentForm, retMessage);
                currentForm.Invoke(finalUISetup, currentForm);
            }

            if (sender == null)
            {
                string retMessage = StringManager.GetString("COPYERRORS", localization);
                currentForm.Invoke(changeLabelStatus, currentForm, retMessage);
                currentForm.Invoke(finalUISetup, currentForm);
            }
        }

        private static void RestartAndCopy(string ver)
        {
            try
            {
                // Relaunches this same executable with the "runas" verb to request elevation,
                // passing the server version; EnableRaisingEvents makes Exited fire. If Start
                // throws, for example when the elevation prompt is declined, the catch reports
                // COPYERRORS.
                ProcessStartInfo procInfo = new ProcessStartInfo(Application.ExecutablePath, "/copy /ver:" + ver);
                procInfo.Verb = "runas";
                procInfo.CreateNoWindow = true;
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo = procInfo;
                process.EnableRaisingEvents = true;
                process.Exited += currentForm.CopyFinished;
                process.Start();
            }
            catch (Exception e)
            {
                FileProcessor.AddToLogFile("RestartAndCopy: " + e.ToString());
                currentForm.CopyFinished(null, null);
            }
        }

        private bool CheckDigitalSignature()
        {
            bool valid = true;
            // Find all DLLs and EXEs in the updates folder.
            IEnumerable<string> files = Directory.EnumerateFiles(Application.StartupPath + "\\updates\\", "*.*");
            foreach (var file in files)
            {
                if (file.ToLower().EndsWith(".dll") || file.ToLower().EndsWith(".exe"))
                {
                    valid &= CheckDigitalSignature(file);
                    if (!valid)
                    {
                        FileProcessor.AddToLogFile("Digital signatute is not valid for " + file);
                        break;
                    }
                }
            }
            return valid;
        }

        private static bool CheckDigitalSignature(string file)
        {
            try
            {
                bool valid = false;

                // CreateFromSignedFile throws for an unsigned file, which the catch turns into
                // false. The chain is built without revocation checks, then the subject must
                // contain a fixed name and WinVerifyTrust must return 0.
                X509Certificate cert = X509Certificate.CreateFromSignedFile(file);
                var signer = new X509Certificate2(cert);

                // establish the chain of certificate issuers
                var chain = new X509Chain() { ChainPolicy = { RevocationMode = X509RevocationMode.NoCheck } };
                bool chainIsValid = chain.Build(signer);
                // The certificate alone says nothing of the file's bytes: its signature must match them too.
                if (chainIsValid)
                    valid = cert.Subject.ToLower().IndexOf("renrilix ltd") >= 0 && VerifyFileSignature(file) == 0;

                if (!valid) FileProcessor.AddToLogFile("CheckDigitalSignature: " + file + " seems to be not ok!");
                return valid;
            }
            catch (Exception ex)
            {
                FileProcessor.AddToLogFile("CheckDigitalSignature: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Managed mirror of the native file-info struct; cbStruct holds its own marshaled size as
        /// the native API expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        class WINTRUST_FILE_INFO
        {
            public uint cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            public string pcwszFilePath;
            public IntPtr hFile = IntPtr.Zero;
            public IntPtr pgKnownSubject = IntPtr.Zero;
        }

        /// <summary>
        /// Sequential layout, so field order must match the native WINTRUST_DATA struct exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class WINTRUST_DATA
        {
            public uint cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            public IntPtr pPolicyCallbackData = IntPtr.Zero;
            public IntPtr pSIPClientData = IntPtr.Zero;
            public uint dwUIChoice = 2;          // WTD_UI_NONE
            public uint fdwRevocationChecks = 0; // WTD_REVOKE_NONE
            public uint dwUnionChoice = 1;       // WTD_CHOICE_FILE
            public IntPtr pFile;
            public uint dwStateAction = 0;
            public IntPtr hWVTStateData = IntPtr.Zero;
            public IntPtr pwszURLReference = IntPtr.Zero;
            public uint dwProvFlags = 0;
            public uint dwUIContext = 0;
            public IntPtr pSignatureSettings = IntPtr.Zero;
        }

        /// <summary>
        /// The Guid is marshaled as a pointer to the struct, and the class instance is passed by
        /// reference.
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, WINTRUST_DATA pWVTData);

        // WINTRUST_ACTION_GENERIC_VERIFY_V2: the Authenticode hash, signature and chain of the file.
        private static int VerifyFileSignature(string file)
        {
            WINTRUST_DATA data = new WINTRUST_DATA();
            // pFile must point to unmanaged memory: the struct is copied in, DestroyStructure
            // frees the marshaled path string, and the finally frees the block even if the call
            // throws.
            data.pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            try
            {
                Marshal.StructureToPtr(new WINTRUST_FILE_INFO() { pcwszFilePath = file }, data.pFile, false);
                int result = WinVerifyTrust(IntPtr.Zero, new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"), data);
                Marshal.DestroyStructure(data.pFile, typeof(WINTRUST_FILE_INFO));
                return result;
            }
            finally { Marshal.FreeHGlobal(data.pFile); }
        }

        // UI: Change label status
        public delegate void ChangeLabelStatus(DownloadForm dForm, string status);
        /// <summary>
        /// Null until OnCompleteDownload assigns it; the worker thread and CopyFinished call it
        /// through Invoke.
        /// </summary>
        private static ChangeLabelStatus changeLabelStatus = null;
        public static void ChangeLabelStatusMethod(DownloadForm obrizoForm, string status)
        {
            obrizoForm.labelStatus.Text = status;
        }
        // UI: Final UI Setup
        public delegate void FinalUISetup(DownloadForm dForm);
        private static FinalUISetup finalUISetup = null;
        /// <summary>
        /// Returns the bar to a full continuous state and relabels Cancel to CLOSE; the button
        /// still closes the form.
        /// </summary>
        public static void FinalUISetupMethod(DownloadForm obrizoForm)
        {
            obrizoForm.progressDownload.Style = ProgressBarStyle.Continuous;
            obrizoForm.progressDownload.Value = 100;
            obrizoForm.buttonCancel.Text = StringManager.GetString("CLOSE", obrizoForm.localization);
        }
    }
}
