/*
 * Applies the update files found in the updates folder under the startup directory to their
 * install locations. CopyObrizoFiles takes one of two paths. The full pass gathers every target
 * path, asks RestartManager to shut down whatever holds those paths, copies each file and then
 * restarts. The dictionaries-only pass waits until same-named files in the startup folder are
 * unlocked, then copies into that folder only. Target lookups share FileProcessor's parallel lists
 * outObrizoDirFiles and outObrizoDirFilePathes, read by index through IsOutObrizoFile. Copy errors
 * are rethrown after cleanup or restart, then logged and turned into a false result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using System.Threading;

namespace DrameNia
{
    class CopyFiles
    {
        /// <summary>
        /// Returns false when any step throws; the exception is logged instead of being propagated.
        /// version.txt is written only when version is longer than one character, so the default ""
        /// or a value such as "7" leaves it untouched.
        /// </summary>
        public static bool CopyObrizoFiles(bool onlyDictionaries = false, string version = "")
        {
            bool noerr = true;
            try
            {
                FileProcessor fProc = new FileProcessor();
                IEnumerable<string> files = Directory.EnumerateFiles(Application.StartupPath + @"\updates\", "*.*");
                if (!onlyDictionaries)
                {
                    // Called before FindPathesFilesBelongTo, which reads the outObrizo lists of
                    // fProc.
                    fProc.GetOutOfObrizoFiles();
                    string[] pathes = FindPathesFilesBelongTo(files, fProc);
                    RestartAppsAndCopyFiles(fProc, files, pathes);
                }
                else InstallDictionariesSilent(files);
                if (version.Length > 1)
                {
                    TextWriter tw = File.CreateText(Application.StartupPath + @"\version.txt");
                    tw.Write(version);
                    tw.Close();
                }
            }
            catch (Exception exc) { FileProcessor.AddToLogFile("CopyObrizoFiles: " + exc.ToString()); noerr = false; }
            return noerr;
        }

        private static void InstallDictionariesSilent(IEnumerable<string> files)
        {
            // Materialising the lazy listing here, before ready.upd is created in the same folder,
            // keeps the marker out of the copy list.
            string[] filearr = files.ToArray<string>();
            // The marker exists only while copying runs. It is deleted afterwards even on failure,
            // and only then is the caught exception rethrown.
            TextWriter tw = File.CreateText(Application.StartupPath + @"\updates\ready.upd");
            tw.Write(DateTime.Now.ToString());
            tw.Close();

            Exception exc = null;
            try
            {
                UnLockFiles(filearr);
                // Passing null skips the outObrizo targets, so files go only to the startup
                // folder.
                foreach (string f in filearr)
                    CopySingleFile(null, f);
            }
            catch (Exception e) { FileProcessor.AddToLogFile(e.ToString()); exc = e; }

            if (File.Exists(Application.StartupPath + @"\updates\ready.upd")) File.Delete(Application.StartupPath + @"\updates\ready.upd");
            if (exc != null) throw exc;
        }

        /// <summary>
        /// Only files in the startup folder with the same names as the updates are checked. When
        /// one is locked, the loop sleeps 10 ms and rescans from the first file, since c = -1
        /// becomes 0 after the increment. After about 1000 retries (roughly 10 s of sleeping) it
        /// throws FileLoadException.
        /// </summary>
        private static void UnLockFiles(string[] fileArray)
        {
            int maxBlockTry = 10 * 100;
            for (int c = 0; c < fileArray.Length; c++)
            {
                if (IsFileLocked(new FileInfo(Application.StartupPath + @"\" + Path.GetFileName(fileArray[c]))))
                {
                    Thread.Sleep(10);
                    c = -1;
                    if ((--maxBlockTry) < 0) throw new FileLoadException("File is still locked");
                }
            }
        }

        /// <summary>
        /// Treats the file as locked when it cannot be opened read-write with no sharing. A missing
        /// file counts as unlocked.
        /// </summary>
        protected static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                if (file.Exists)  //if the file was deleted, we don't care
                    stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// Files named dramenia.exe or dramenia.resources.dll are skipped. Three named resource
        /// DLLs go to a culture folder through CopyResourceFile. A copy failure is held so that
        /// rm.Restart still runs, and it is rethrown wrapped afterwards.
        /// </summary>
        private static void RestartAppsAndCopyFiles(FileProcessor fProc, IEnumerable<string> files, string[] pathes)
        {
            RestartManager rm = new RestartManager();

            // UInt32.MaxValue is the value treated below as a failed session.
            uint sessionId = rm.ShutDown(pathes);
            Exception exc = null;
            try
            {
                // files is a lazy enumeration, so the updates folder is listed again here instead
                // of reusing the earlier listing.
                foreach (string f in files)
                {
                    if (f.ToLower().Contains(@"heritageclient.resources.dll") || f.ToLower().Contains(@"orfosetup2.resources.dll") || f.ToLower().Contains(@"clouddictionaries.resources.dll"))
                    {
                        CopyResourceFile(f);
                    }
                    else if (!f.ToLower().Contains(@"dramenia.exe") && !f.ToLower().Contains(@"dramenia.resources.dll"))
                        CopySingleFile(fProc, f);
                }
                // Permissions are reapplied to these satellite files whenever they exist, whether
                // or not this run copied them.
                if (File.Exists(Application.StartupPath + @"\ru-RU\DrameNia.resources.dll")) SetPermissions(Application.StartupPath + @"\ru-RU\DrameNia.resources.dll");
                if (File.Exists(Application.StartupPath + @"\de-DE\DrameNia.resources.dll")) SetPermissions(Application.StartupPath + @"\de-DE\DrameNia.resources.dll");
                if (File.Exists(Application.StartupPath + @"\ru-RU\HeritageClient.resources.dll")) SetPermissions(Application.StartupPath + @"\ru-RU\HeritageClient.resources.dll");
                if (File.Exists(Application.StartupPath + @"\de-DE\HeritageClient.resources.dll")) SetPermissions(Application.StartupPath + @"\de-DE\HeritageClient.resources.dll");
            }
            catch (Exception e) { exc = new Exception("RestartAppsAndCopyFiles", e); }
            if (sessionId != UInt32.MaxValue) rm.Restart(sessionId);
            else FileProcessor.AddToLogFile("Restart manager error: session id is wrong");
            
            if (exc != null) throw exc;
        }

        /// <summary>
        /// Replaces the file in ru-RU if it already exists there, otherwise in de-DE if it exists
        /// there. When neither folder has it, the file is copied new into ru-RU.
        /// </summary>
        private static void CopyResourceFile(string f)
        {
            if (File.Exists(Application.StartupPath + @"\ru-RU\" + Path.GetFileName(f)))
            {
                File.Delete(Application.StartupPath + @"\ru-RU\" + Path.GetFileName(f));
                File.Copy(f, Application.StartupPath + @"\ru-RU\" + Path.GetFileName(f));
                SetPermissions(Application.StartupPath + @"\ru-RU\" + Path.GetFileName(f));
            }
            else
            {
                if (File.Exists(Application.StartupPath + @"\de-DE\" + Path.GetFileName(f)))
                {
                    File.Delete(Application.StartupPath + @"\de-DE\" + Path.GetFileName(f));
                    File.Copy(f, Application.StartupPath + @"\de-DE\" + Path.GetFileName(f));
                    SetPermissions(Application.StartupPath + @"\de-DE\" + Path.GetFileName(f));
                }
                else
                {
                    File.Copy(f, Application.StartupPath + @"\ru-RU\" + Path.GetFileName(f));
                    SetPermissions(Application.StartupPath + @"\ru-RU\" + Path.GetFileName(f));
                }
            }
        }

        /// <summary>
        /// For each update file, collects every outObrizo path whose name matches, plus the
        /// same-named file in the startup folder if one exists, except dramenia.exe. The buffer
        /// holds twice the file count plus 50 entries and is trimmed to the number filled.
        /// </summary>
        private static string[] FindPathesFilesBelongTo(IEnumerable<string> files, FileProcessor fProc)
        {
            int i = 0;
            string[] pathes = new string[files.Count() * 2 + 50];
            
            foreach (string f in files)
            {
                int index = 0;
                // IsOutObrizoFile leaves index on the match; index++ moves the search past it so
                // later duplicates are found too.
                while (IsOutObrizoFile(Path.GetFileName(f), fProc, ref index))
                    pathes[i++] = fProc.outObrizoDirFilePathes[index++];

                if (File.Exists(Application.StartupPath + @"\" + Path.GetFileName(f)) && !f.ToLower().Contains(@"dramenia.exe"))
                    pathes[i++] = Application.StartupPath + @"\" + Path.GetFileName(f);
            }
            Array.Resize(ref pathes, i);
            return pathes;
        }
        

        private static void CopySingleFile(FileProcessor fProc, string f)
        {
            string fileName = Path.GetFileName(f);
            // With fProc null, only the startup folder is written.
            if (fProc != null)
            {
                int index = 0;
                while (IsOutObrizoFile(fileName, fProc, ref index))
                {
                    string p = fProc.outObrizoDirFilePathes[index++];
                    File.Delete(p);
                    File.Copy(f, p);
                    SetPermissions(p);
                }
            }
            // && binds tighter than ||, so the file is copied when it already exists in the
            // startup folder, or when its name ends in "lex" but not "ru.lex". For example, a new
            // de.lex is added and a new ru.lex is not.
            if (File.Exists(Application.StartupPath + @"\" + fileName) || fileName.ToLower().EndsWith(@"lex") && !fileName.ToLower().EndsWith(@"ru.lex"))
            {
                if (File.Exists(Application.StartupPath + @"\" + fileName)) File.Delete(Application.StartupPath + @"\" + fileName);
                File.Copy(f, Application.StartupPath + @"\" + fileName);
                SetPermissions(Application.StartupPath + @"\" + fileName);
            }
        }

        /// <summary>
        /// Grants FullControl allow to each NTAccount identity already present in the file's
        /// explicit or inherited rules. Identities that cannot be mapped are logged and skipped.
        /// Any other failure is logged without being thrown, so a copy never fails over
        /// permissions.
        /// </summary>
        private static void SetPermissions(string file)
        {
            try
            {
                FileSecurity fSecurity = File.GetAccessControl(file);
                AuthorizationRuleCollection uSecurity = fSecurity.GetAccessRules(true, true, typeof(NTAccount));

                for (int i = 0; i < uSecurity.Count; i++) 
                    try { fSecurity.AddAccessRule(new FileSystemAccessRule(uSecurity[i].IdentityReference, FileSystemRights.FullControl, AccessControlType.Allow)); }
                    catch (IdentityNotMappedException) { FileProcessor.AddToLogFile("SetPermissions, IdentityNotMappedException: " + uSecurity[i].IdentityReference.ToString()); }
                File.SetAccessControl(file, fSecurity);
            }
            catch (Exception e) { FileProcessor.AddToLogFile("SetPermissions: " + e.ToString()); }
        }

        /// <summary>
        /// Searches outObrizoDirFiles case-insensitively from position index onward. On a match it
        /// returns true with index set to that position; otherwise index becomes the list length
        /// and it returns false. For [a, b, a] and "A", successive calls with the caller's index++
        /// yield 0, then 2, then false.
        /// </summary>
        private static bool IsOutObrizoFile(string fileName, FileProcessor fProc, ref int index)
        {
            bool result = false;
            int i = 0;

            // A null list means no targets, and index is left unchanged.
            if (fProc.outObrizoDirFiles != null)
            {
                foreach (string s in fProc.outObrizoDirFiles)
                {
                    if (i >= index)
                        if ((result = result || fileName.ToLower() == s.ToLower()))
                            break;
                    i++;
                }
                index = i;
            }
            return result;
        }
    }
}
