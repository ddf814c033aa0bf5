using System;
using System.Security.Principal;
using System.Windows.Forms;

namespace DrameNia
{
    public partial class updateDetailsForm : Form
    {
        string[] filesUpdate;
        string localization;
        string server_version;
        uint totalSize;

        public updateDetailsForm(string[] filesToUpdate, string[] filesToCheck, string locale, uint size, string version)
        {
            InitializeComponent();

            // The array is copied so that later changes to the caller's array cannot alter the
            // list handed to DownloadForm.
            filesUpdate = (string[]) filesToUpdate.Clone();
            localization = locale;
            totalSize = size;
            server_version = version;

            // Integer division truncates, so a size of 1536 shows as 1.
            labelSize.Text = labelSize.Text.Replace("%s", (size / 1024).ToString());

            // This runs after InitializeComponent because HideAppsAffected resizes the form from
            // label4's layout.
            DisplayUpdates();
            DisplayAffectedApps(CrossReference(filesToCheck, filesToUpdate));
            
            // Checking admin rights
            if (!IsUserAdministrator())
                // Set the UAC shield icon next to installation button
                SendMessage(installButton.Handle, BCM_SETSHIELD, 0, 1);
        }

        // Cross reference two arrays of strings
        // The first is all the local files in Obrizo, eg. c:\program files\obrizo\*.*
        // The second is the array of Obrizo files to be updated, eg mylex.dll, obrizo.wll
        // Returns the c:\program files\obrizo files that are in conflict with the second array
        string[] CrossReference(string[] filesToCheck, string[] filesToUpdate, bool excludeObrizo = true)
        {
            string[] retval = new string[0];
            // A local file is added once for every update name it ends with, so it can appear more
            // than once. Names starting with "dramenia" are always skipped. The three orfo
            // prefixes are skipped unless excludeObrizo is false.
            for (int i = 0; i < filesToUpdate.Length; i++)
                for (int j = 0; j < filesToCheck.Length; j++)
                    // Compare last n letters of filesToCheck[x] to filesToUpdate[x]
                    if ( (filesToCheck[j].ToLower().EndsWith(filesToUpdate[i].ToLower())) &&
                        (!filesToUpdate[i].ToLower().StartsWith("dramenia")) &&
                        ((!excludeObrizo) ||
                        ((excludeObrizo) && !(filesToUpdate[i].ToLower().StartsWith("orfoagent") || filesToUpdate[i].ToLower().StartsWith("orfosetup") || filesToUpdate[i].ToLower().StartsWith("orfohook")))) )
                    {
                        Array.Resize(ref retval, retval.Length + 1);
                        retval[retval.Length - 1] = filesToCheck[j];
                    }

            return retval;
        }

        // Check if the code is running with administrative privileges
        public static bool IsUserAdministrator()
        {
            // Any failure leaves this false, so the shield is then shown on the install button.
            bool isAdmin = false;
            try
            {
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(user);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException) { }
            catch (Exception) { }
            return isAdmin;
        }

        private void DisplayAffectedApps(string[] filesUsed)
        {
            // Clear the existing first
            listAppsAffected.Items.Clear();
            if (filesUsed != null && filesUsed.Length > 0)
            {
                string[] apps = new string[0];
                try
                {
                    // On an error the failure is logged and apps stays empty, so the list is
                    // hidden.
                    apps = new RestartManager().GetAffectedApplications(filesUsed);
                }
                catch (Exception ex)
                {
                    FileProcessor.AddToLogFile(ex.ToString());
                }
                // Display the affected apps, if any...
                if (apps.Length > 0)
                    listAppsAffected.Items.AddRange(apps);
                else
                    HideAppsAffected();
            }
            else
                HideAppsAffected();
        }

        /// <summary>
        /// The form is shrunk to end 64 pixels below label4, and both buttons move up into label4's
        /// row.
        /// </summary>
        private void HideAppsAffected()
        {
            // hide the affected apps box
            this.Height = label4.Top + 64;
            label4.Visible = listAppsAffected.Visible = false;
            installButton.Top = buttonCancel.Top = label4.Top;
        }

        private void DisplayUpdates()
        {
            string[] updates = StringManager.GetUpdateDescription(filesUpdate, localization);
            listUpdates.Items.Clear();
            listUpdates.Items.AddRange(updates);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void updateDetailsForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing this form exits the whole application, which is why installButton_Click
            // hides it instead.
            Application.Exit();
        }

        private void installButton_Click(object sender, EventArgs e)
        {
            // Hide the details form first"
            Hide();
            // Show the download form. Don't want to open 2 child form dialogs.
            DownloadForm DLForm = new DownloadForm(filesUpdate, totalSize, localization, server_version);
            DLForm.ShowDialog();
        }
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "SendMessage")]
        static extern uint SendMessage(IntPtr hWnd, uint msg, uint wParam, uint lParam);
        /// <summary>
        /// The lParam of 1 passed with this message turns the shield icon on.
        /// </summary>
        private const uint BCM_SETSHIELD = 0x160C;
    }
}
