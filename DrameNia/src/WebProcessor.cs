/*
 * Talks to the update server. It posts the licence, locale, OS details and per-file data, turns
 * the XML reply into a list of file names plus status, version and size fields, and downloads
 * files into an "updates" folder under the startup directory. The constructor appends the
 * architecture suffix to both base addresses and loads an optional proxy from proxy.xml; every
 * request then uses that proxy and bypasses the cache. GetFilesToUpdateFromServer sets status,
 * version, downloadSize, header, text and obrizoAgentUpdate, which callers read before
 * downloading. Files in the localizable list are fetched from a subfolder named after the first
 * two letters of the locale.
 */
using System;
using System.Net;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace DrameNia
{
    class WebProcessor
    {
        public struct PROCESS_INFORMATION
        {
            IntPtr hProcess;
            IntPtr hThread;
            uint dwProcessId;
            uint dwThreadId;
        }
        /// <summary>
        /// The field order and sizes follow the Win32 STARTUPINFOW layout; cb is expected to hold
        /// the structure's size before the structure is passed to the platform.
        /// </summary>
        public struct STARTUPINFOW
        {
            public uint cb;
            public IntPtr lpReserved;
            public IntPtr lpDesktop;
            public IntPtr lpTitle;
            public uint dwX;
            public uint dwY;
            public uint dwXSize;
            public uint dwYSize;
            public uint dwXCountChars;
            public uint dwYCountChars;
            public uint dwFillAttribute;
            public uint dwFlags;
            public ushort wShowWindow;
            public ushort cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }
        /// <summary>
        /// The values 0 to 3 follow the platform's genuine-state enumeration; SL_GEN_STATE_LAST
        /// serves as the starting value in GetOSGenuine.
        /// </summary>
        public enum SL_GENUINE_STATE
        {
            SL_GEN_STATE_IS_GENUINE = 0,
            SL_GEN_STATE_INVALID_LICENSE = SL_GEN_STATE_IS_GENUINE + 1,
            SL_GEN_STATE_TAMPERED = SL_GEN_STATE_INVALID_LICENSE + 1,
            SL_GEN_STATE_LAST = SL_GEN_STATE_TAMPERED + 1
        }


        public string obrizoServer = "http://www.spellcheck-vendor.example/updates/win2016/";
        public string obrizoDownloadServer = "http://update.spellcheck-vendor.example/win2016/";
        private WebProxy webProxy = null;
        
        /// <summary>
        /// DownloadFiles and DownloadFile compare these entries with fileName.ToLower(), so every
        /// entry must stay lower-case.
        /// </summary>
        private static string[] localizableFiles = { "hyph.chm", "manual.chm", "orfoword.chm", "teach_br.chm", "teach_de.chm", "teach_en.chm", "teach_es.chm",
                                "teach_fr.chm", "teach_it.chm", "teach_pt.chm", "teach_ru.chm", "teach_uk.chm", "unhyph.chm", "orfogr32.hlp", "fnd_rplc.wll",
                                "summy_32.wll", "orfosetup2.resources.dll", "dramenia.resources.dll", "clouddictionaries.resources.dll", "heritageclient.resources.dll"};
        
        /// <summary>
        /// header and text come from the server's message element when the status is not OK.
        /// </summary>
        public string header = "";
        public string text = "";
        /// <summary>
        /// A byte count kept as a string; it comes from the reply's size attribute and
        /// CheckUpdateResources adds fixed amounts to it.
        /// </summary>
        public string downloadSize = "0";
        /// <summary>
        /// Only ever set to true, never reset, so it stays true after any reply that lists an agent
        /// or hook file.
        /// </summary>
        public bool obrizoAgentUpdate;
        public bool silentStart;
        public string status;
        public string version;

        /// <summary>
        /// A return value of 0 means success; only in that case is genuineState read.
        /// </summary>
        [DllImport("Slwga.dll")]
        internal static extern uint SLIsGenuineLocal(ref Guid slid, [In, Out] ref SL_GENUINE_STATE genuineState, IntPtr val3);

        /// <summary>
        /// Each instance appends the suffix once; for example, x86 true gives the base address
        /// followed by "x86/". ParseProxy runs before any request, so webProxy is ready when the
        /// first download starts.
        /// </summary>
        public WebProcessor(bool x86, bool silent)
        {
            silentStart = silent;
            if (x86)
            {
                obrizoServer += "x86/";
                obrizoDownloadServer += "x86/";
            }
            else
            {
                obrizoServer += "x64/";
                obrizoDownloadServer += "x64/";
            }
            ParseProxy();
            FileProcessor.AddToLogFile(DateTime.Now.ToString() + " starting update for " + (x86 ? "x86" : "x64"));
        }

        /// <summary>
        /// fileName is resolved relative to BaseAddress, and pathOnDisk is used exactly as the
        /// caller gives it, without the updates-folder check.
        /// </summary>
        public void DownloadFile(string fileName, string pathOnDisk)
        {
            WebClient client = new WebClient();
            client.BaseAddress = obrizoDownloadServer;
            client.Proxy = webProxy;
            client.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

            client.DownloadFile(fileName, pathOnDisk);
        }

        /// <summary>
        /// Downloads the files synchronously, one after another; an exception on any file stops the
        /// remaining ones and reaches the caller. For example, locale "ru-RU" and file "manual.chm"
        /// fetch from the base address plus "ru/". A localizable file needs a locale of at least
        /// two characters, or Substring throws.
        /// </summary>
        public void DownloadFiles(string[] filesDownloading, string localization)
        {
            foreach (string fileName in filesDownloading)
            {
                bool localizable = Array.IndexOf(localizableFiles, fileName.ToLower()) >= 0;
                WebClient client = new WebClient();
                client.BaseAddress = obrizoDownloadServer + ( localizable ? localization.Substring(0,2) + "/" : "");
                client.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                client.Proxy = webProxy;
                
                string pathOnDisk = GetUpdatePath(fileName);

                client.DownloadFile(fileName, pathOnDisk);
            }
        }

        /// <summary>
        /// Only starts the download. true means it was queued, and completion or failure arrives
        /// through eCompleted. An absolute Uri is built here, so BaseAddress has no effect on the
        /// request. Returns false if setup throws, for example when GetUpdatePath rejects the name.
        /// </summary>
        public bool DownloadFile(string fileName, DownloadProgressChangedEventHandler eProgress, AsyncCompletedEventHandler eCompleted, string localization)
        {
            bool result = false;

            try
            {
                bool localizable = Array.IndexOf(localizableFiles, fileName.ToLower()) >= 0;
                WebClient client = new WebClient();
                client.BaseAddress = obrizoDownloadServer + (localizable ? localization.Substring(0,2) + "/" : "");

                client.DownloadProgressChanged += eProgress;
                client.DownloadFileCompleted += eCompleted;
                client.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

                string path = obrizoDownloadServer + (localizable ? localization.Substring(0,2) + "/" : "") + fileName;
                string pathOnDisk = GetUpdatePath(fileName);
                FileProcessor.AddToLogFile("StartedDownload of " + path);
                client.Proxy = webProxy;
                client.DownloadFileAsync(new Uri(path, UriKind.Absolute), pathOnDisk);

                result = true;
            }
            catch (Exception e)
            {
                FileProcessor.AddToLogFile(e.ToString());
            }

            return result;
        }

        /// <summary>
        /// Returns null on any exception and also when the server status is not OK, because
        /// ParseXML then returns null; exceptions rethrown by ParseXML are logged here and do not
        /// propagate.
        /// </summary>
        public string[] GetFilesToUpdateFromServer(string license, string localization, string[] filesFromDir, string[] fileInfo)
        {
            string[] filesNeedToUpdate = null;
            try
            {
                // Only the first two letters of the locale go into the query, while the full
                // locale goes into the body.
                string allLanguage = obrizoServer + "?lang=" + localization.Substring(0,2);

                WebRequest webRequest = WebRequest.Create(allLanguage);
                webRequest.Timeout = 60000;
                webRequest.Method = "POST";
                webRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                webRequest.Proxy = webProxy;
                webRequest.ContentType = "application/x-www-form-urlencoded";

                // osversion combines Environment.OSVersion's text with ":64" or ":32" according to
                // the OS bitness.
                string postData = "license=" + license + "&locale=" + localization + "&osversion=" + Environment.OSVersion + ":" + (Environment.Is64BitOperatingSystem ? "64" : "32") + "&username=" + Uri.EscapeDataString(Environment.UserName) +
                                    "&osgenuine=" + GetOSGenuine();

                // filesFromDir and fileInfo must be parallel, as getFileInfo produces them. Each
                // key is the lower-cased bare file name, and the first occurrence wins: for
                // "C:\a\Foo.dll" followed by "D:\b\foo.dll", only the first file's data is sent.
                for (int i = 0; i < filesFromDir.Length; i++)
                {
                    string file = filesFromDir[i].Substring(filesFromDir[i].LastIndexOf('\\') + 1).ToLower();
                    if (postData.IndexOf("&" + file + "=") == -1)
                        postData += "&" + file + "=" + fileInfo[i];
                }

                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(postData);

                // ContentLength must be set before GetRequestStream is called.
                webRequest.ContentLength = byteArray.Length;

                Stream reqStream = webRequest.GetRequestStream();
                reqStream.Write(byteArray, 0, byteArray.Length);
                reqStream.Close();

                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                reqStream = webResponse.GetResponseStream();
                StreamReader sr = new StreamReader(reqStream);
                string xml = sr.ReadToEnd();
                sr.Close();

                filesNeedToUpdate = ParseXML(xml, localization);
            }
            catch (Exception e)
            {
                FileProcessor.AddToLogFile("Exception in GetFilesToUpdateFromServer: " + e.ToString());
            }

            return filesNeedToUpdate;
        }

        /// <summary>
        /// Expects an "update" element with a status attribute. When the status is "OK" it reads
        /// version, size and the child entries; otherwise it takes header and text from a single
        /// "message" element. A missing element or attribute throws, which is logged and rethrown.
        /// Setting XmlResolver to null stops external DTDs and entities from being fetched.
        /// </summary>
        private string[] ParseXML(string xml, string localization)
        {
            string[] filesNeedToUpdate = null;

            try
            {
                XmlDocument documentXml = new XmlDocument();
                documentXml.XmlResolver = null;
                documentXml.LoadXml(xml);

                XmlNode nodeUpdate = documentXml.GetElementsByTagName("update")[0];
                status = nodeUpdate.Attributes.GetNamedItem("status").Value;

                if (status == "OK")
                {
                    version = nodeUpdate.Attributes.GetNamedItem("version").Value;
                    downloadSize = nodeUpdate.Attributes.GetNamedItem("size").Value;
                    filesNeedToUpdate = GetFilesArrayFromXML(filesNeedToUpdate, nodeUpdate, localization);
                }
                else
                {
                    XmlNodeList list = documentXml.GetElementsByTagName("message");
                    if (list != null && list.Count == 1)
                    {
                        header = list[0].Attributes.GetNamedItem("header").Value;
                        text = list[0].Attributes.GetNamedItem("text").Value;
                    }

                    // The message box appears only when both texts are non-empty and the updater
                    // was not started silently.
                    if (!String.IsNullOrEmpty(header) && !String.IsNullOrEmpty(text))
                        if (!silentStart)
                            MessageBox.Show(text, header, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception e)
            {
                FileProcessor.AddToLogFile("Exception in ParseXML: " + e.ToString());
                throw e;
            }

            return filesNeedToUpdate;
        }

        /// <summary>
        /// Every child of "update" must carry a name attribute; each name sets its flags by
        /// case-insensitive substring match, for example "x64\HeritageClient.exe" sets
        /// herResources.
        /// </summary>
        private string[] GetFilesArrayFromXML(string[] filesNeedToUpdate, XmlNode nodeUpdate, string localization)
        {
            bool addinManifestUpdate = false;
            bool updateResource = false;
            bool setupResources = false;
            bool cloudResourses = false;
            bool herResources = false;
            XmlNodeList list = nodeUpdate.ChildNodes;
            filesNeedToUpdate = new string[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                filesNeedToUpdate[i] = list[i].Attributes.GetNamedItem("name").Value;
                // The agent and hook test needs the match after the first character, so a name
                // such as "bin\agent32.exe" sets the flag.
                if (filesNeedToUpdate[i].ToLower().IndexOf("agent32.exe") > 0 || filesNeedToUpdate[i].ToLower().IndexOf("hook32.dll") > 0 ||
                    filesNeedToUpdate[i].ToLower().IndexOf("agent64.exe") > 0 || filesNeedToUpdate[i].ToLower().IndexOf("hook64.dll") > 0)
                    obrizoAgentUpdate = true;
                addinManifestUpdate |= filesNeedToUpdate[i].ToLower().IndexOf("orfoaddin2012.dll") >= 0;
                updateResource |= filesNeedToUpdate[i].ToLower().IndexOf("dramenia.exe") >= 0;
                setupResources |= filesNeedToUpdate[i].ToLower().IndexOf("orfosetup2.exe") >= 0;
                cloudResourses |= filesNeedToUpdate[i].ToLower().IndexOf("clouddictionaries.exe") >= 0;
                herResources |= filesNeedToUpdate[i].ToLower().IndexOf("heritageclient.exe") >= 0;
            }
            // Locales starting with "en" download only the listed files; every other locale also
            // gets the companion resource files.
            if (!localization.ToLower().StartsWith("en"))
                filesNeedToUpdate = CheckUpdateResources(filesNeedToUpdate, addinManifestUpdate, updateResource, setupResources, cloudResourses, herResources);
            return filesNeedToUpdate;
        }

        /// <summary>
        /// Each set flag appends one file name, and every flag except the manifest also adds a
        /// fixed byte estimate. For example, size "500000" with updateResource and cloudResourses
        /// gives 500000 + 1048576 + 48000 = 1596576. A non-numeric size makes Convert.ToInt32 throw
        /// inside ParseXML.
        /// </summary>
        private string[] CheckUpdateResources(string[] filesNeedToUpdate, bool addinManifestUpdate, bool updateResource, bool setupResources, bool cloudResourses, bool herResources)
        {
            if (addinManifestUpdate) //если обновляется ObrizoAddin2012.dll - обновить манифест (нужен для регистрации)
            {
                Array.Resize<string>(ref filesNeedToUpdate, filesNeedToUpdate.Length + 1);
                filesNeedToUpdate[filesNeedToUpdate.Length - 1] = "ObrizoAddin2012.dll.manifest";
            }
            if (updateResource) //если обновляется Dramenia.exe - обновить ресурсы
            {
                Array.Resize<string>(ref filesNeedToUpdate, filesNeedToUpdate.Length + 1);
                filesNeedToUpdate[filesNeedToUpdate.Length - 1] = "DrameNia.resources.dll";
                downloadSize = (Convert.ToInt32(downloadSize) + 1024 * 1024).ToString();
            }
            if (setupResources) //если обновляется Orfosetup2.exe - обновить ресурсы
            {
                Array.Resize<string>(ref filesNeedToUpdate, filesNeedToUpdate.Length + 1);
                filesNeedToUpdate[filesNeedToUpdate.Length - 1] = "ObrizoSetup2.resources.dll";
                downloadSize = (Convert.ToInt32(downloadSize) + 1024 * 35).ToString();
            }
            if (cloudResourses) //если обновляется CloudDictionaries.exe - обновить ресурсы
            {
                Array.Resize<string>(ref filesNeedToUpdate, filesNeedToUpdate.Length + 1);
                filesNeedToUpdate[filesNeedToUpdate.Length - 1] = "CloudDictionaries.resources.dll";
                downloadSize = (Convert.ToInt32(downloadSize) + 48000).ToString();
            }
            if (herResources) //если обновляется HeritageClient.exe - обновить ресурсы
            {
                Array.Resize<string>(ref filesNeedToUpdate, filesNeedToUpdate.Length + 1);
                filesNeedToUpdate[filesNeedToUpdate.Length - 1] = "HeritageClient.resources.dll";
                downloadSize = (Convert.ToInt32(downloadSize) + 400000).ToString();
            }
            return filesNeedToUpdate;
        }

        /// <summary>
        /// Resolves fileName under the startup directory's "updates" folder and throws
        /// ArgumentException if the result lands outside it. "sub\a.dll" is accepted, while
        /// "..\x.exe" is rejected. The trailing separator in the prefix test also rejects a sibling
        /// folder such as "updates2".
        /// </summary>
        private static string GetUpdatePath(string fileName)
        {
            string baseDir = Path.GetFullPath(Path.Combine(Application.StartupPath, "updates")).TrimEnd(Path.DirectorySeparatorChar);
            string fullPath = Path.GetFullPath(Application.StartupPath + "\\updates\\" + fileName);
            if (!fullPath.StartsWith(baseDir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Invalid file name: " + fileName);
            return fullPath;
        }

        /// <summary>
        /// Stays "genuine" unless the platform call succeeds and reports any other state; a missing
        /// DLL or a throwing call also leaves "genuine".
        /// </summary>
        private static string GetOSGenuine()
        {
            string genuine = "genuine";
            try
            {
                Guid slid = new Guid("55c92734-d682-4d71-983e-d6ec3f16059f");
                Guid gi = slid;
                SL_GENUINE_STATE state = SL_GENUINE_STATE.SL_GEN_STATE_LAST;
                uint r = SLIsGenuineLocal(ref gi, ref state, IntPtr.Zero);
                if (r == 0)
                {
                    if (state != SL_GENUINE_STATE.SL_GEN_STATE_IS_GENUINE)
                        genuine = "not genuine";
                }
            }
            catch (Exception)
            {
            }

            return genuine;
        }


        /// <summary>
        /// Reads /proxy/url and /proxy/port from proxy.xml in the startup directory. If the file is
        /// absent or parsing fails, webProxy stays null, and a null Proxy on WebClient or
        /// WebRequest means no proxy is used.
        /// </summary>
        private void ParseProxy()
        {
            try
            {
                if (System.IO.File.Exists(Application.StartupPath + "\\proxy.xml"))
                {
                    XmlDocument documentXml = new XmlDocument();
                    documentXml.XmlResolver = null;
                    documentXml.Load(Application.StartupPath + "\\proxy.xml");
                    string urlString = documentXml.SelectSingleNode("/proxy/url").InnerText;
                    string portString = documentXml.SelectSingleNode("/proxy/port").InnerText;
                    webProxy = new System.Net.WebProxy(urlString, Convert.ToInt32(portString));
                }
            }
            catch (Exception e)
            {
                FileProcessor.AddToLogFile("ParseProxy() error: " + e.ToString());
            }
        }

    }
}
