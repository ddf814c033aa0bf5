/*
 * Collects the paths of files to check for updates from two sources supplied by FileSourceFactory,
 * and produces matching data for each file: a version string for binaries and a byte count for
 * everything else. GetUpdateableFiles first calls GetOutOfObrizoFiles, which fills the two public
 * arrays that callers also read. It then appends the second source's paths and removes duplicates.
 * getFileInfo returns an array parallel to its input, index for index. Failures are appended to
 * message.log, and that logger swallows its own errors so that logging never throws.
 */
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;

namespace DrameNia
{
    class FileProcessor
    {
        /// <summary>
        /// Filled by GetOutOfObrizoFiles together with the next field; after that call both are
        /// non-null, and both are empty if the source failed.
        /// </summary>
        public string[] outObrizoDirFiles = null;
        public string[] outObrizoDirFilePathes = null;
        
        public FileProcessor()
        {

        }

        /// <summary>
        /// Returns the full paths of the files to check for updates
        /// </summary>
        public string[] GetUpdateableFiles()
        {
            // Starting from an empty array sets the merged order: paths from the first source come
            // first, then those from the second source.
            string[] result = new string[0];
            try
            {
                GetOutOfObrizoFiles();
                
                if (outObrizoDirFilePathes != null && outObrizoDirFilePathes.Length > 0)
                    result = result.Concat(outObrizoDirFilePathes).ToArray();

                IFilesForUpdateCheck obrizoDir = FileSourceFactory.getObrizoDirSource();
                string[] obrizoDirFiles = obrizoDir.getFullFilepaths();

                if (obrizoDirFiles != null && obrizoDirFiles.Length > 0)
                    result = result.Concat(obrizoDirFiles).ToArray();

                // Distinct uses ordinal, case-sensitive string equality, so "C:\A.dll" and
                // "c:\a.dll" both stay in the list.
                result = result.Distinct().ToArray();

            }
            catch (Exception e)
            {
                AddToLogFile("Exception in GetUpdateableFiles: " + e.ToString());
                // GetOutOfObrizoFiles never throws, so failures that reach this point come from
                // the second source or the merge; the caller gets the exception rather than a
                // partial list.
                throw e;
            }

            return result;
        }

        /// <summary>
        /// The result has the same length and order as files, so result[i] describes files[i]; null
        /// or empty input gives an empty array.
        /// </summary>
        public string[] getFileInfo(ref string[] files)
        {
            if (files == null || files.Length <= 0)
                return new string[0];

            string[] dataFiles = new string[files.Length];
            ProcessArrayFiles(files, ref dataFiles);
            return dataFiles;
        }

        public void GetOutOfObrizoFiles()
        {
            try
            {
                IFilesForUpdateCheck external = FileSourceFactory.getExternalFileSource();
                outObrizoDirFilePathes = external.getFullFilepaths();
                outObrizoDirFiles = external.getFilenames();
                
                if (outObrizoDirFilePathes == null)
                    outObrizoDirFilePathes = new string[0];

                if (outObrizoDirFiles == null)
                    outObrizoDirFiles = new string[0];
            }
            catch (Exception e)
            {
                // The chained assignment leaves both fields pointing at the same empty array.
                outObrizoDirFiles = outObrizoDirFilePathes = new string[0];
                AddToLogFile("Exception in GetOutOfObrizoFiles: " + e.ToString());
            }
        }

        public static void AddToLogFile(String sMessage)
        {
            try
            {
                // The relative name resolves against the current working directory, and each entry
                // is followed by a blank line.
                System.IO.File.AppendAllText("message.log", sMessage + "\r\n\r\n");
            }
            catch (Exception)
            {
            }
        }

        #region private methods

        /// <summary>
        /// Both arrays must be the same length; i advances once per name, so fileInfo[i] always
        /// describes names[i]. The extension test ignores case, so "Hook.DLL" gets a version and
        /// "readme.txt" gets a size.
        /// </summary>
        private void ProcessArrayFiles(string[] names, ref string[] fileInfo)
        {
            int i = 0;
            foreach (string file in names)
            {
                if (file.ToLower().EndsWith(".dll") ||
                    file.ToLower().EndsWith(".exe") ||
                    file.ToLower().EndsWith(".wll") ||
                    file.ToLower().EndsWith(".pln"))
                    fileInfo[i++] = GetVersionFromStorage(file);
                else
                    fileInfo[i++] = GetFileSizeFromStorage(file).ToString();
            }
        }

        /// <summary>
        /// Returns "0" when the file has no version resource or cannot be read, so a DLL without
        /// version info is reported as "0".
        /// </summary>
        private string GetVersionFromStorage(string fileName) // for exe and dll
        {
            string dataResult = "0";

            try
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(fileName);
                if (info.FileVersion != null)
                    dataResult = info.FileVersion;
            }
            catch (Exception e)
            {
                AddToLogFile("Exception in GetVersionFromStorage: " + e.ToString());
            }

            return dataResult;
        }

        /// <summary>
        /// Returns 0 on failure, which the caller cannot tell apart from an empty file.
        /// </summary>
        private Int64 GetFileSizeFromStorage(string fileName)  // for other files
        {
            Int64 dataResult = 0;
            try
            {
                FileStream info = File.OpenRead(fileName);
                dataResult = (int)info.Length;
                info.Close();
            }
            catch (Exception e)
            {
                AddToLogFile("Exception in GetFileSizeFromStorage: " +  fileName + " : " + e.ToString());
            }
            return dataResult;
        }

        /// <summary>
        /// Returns true only if every name matches, and true for an empty array. Examples:
        /// "SPen.lex" and "data.bin" match, as does "grrunorm.lex"; "main.lex" does not.
        /// </summary>
        public static bool IsLexBinOnly (string[] filesNeedToUpdate)
        {
            //if it is distribution of lexicons only
            bool lexonly = true;
            foreach (string name in filesNeedToUpdate)
            {
                string nameLow = name.ToLower();
                lexonly = lexonly && (((nameLow.StartsWith("sp") && nameLow.EndsWith(".lex")) || nameLow.EndsWith(".bin")) || (nameLow == "grrunorm.lex"));
            }
            return lexonly;
        }

        #endregion
    }
}
