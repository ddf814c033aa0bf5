using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DrameNia;
using Xunit;

namespace Tests
{
    public class DrameNiaRulesTests
    {
        [Fact]
        public void GetStringReadsTheResourceOfTheLocalesLanguage()
        {
            Assert.Equal("No updates needed", StringManager.GetString("NOUPDATE", "en-US"));
            Assert.Equal("Не требуется обновления", StringManager.GetString("NOUPDATE", "ru-RU"));
            // A locale too short for its language gives "", one without resources null.
            Assert.Equal("", StringManager.GetString("NOUPDATE", "r"));
            Assert.Null(StringManager.GetString("NOUPDATE", "de-DE"));
        }

        [Fact]
        public void GetUpdateDescriptionNamesEachComponentOnce()
        {
            // Names that match no component (x.bin, foo.dll) add nothing. Both sides are sorted
            // before comparing, so only the set of descriptions is checked, not their order.
            string[] en = StringManager.GetUpdateDescription(
                new[] { "Gram_Mod.dll", "orfogr32.dll", "spru.lex", "x.bin", "foo.dll", "thrunorm.lex" }, "en-US");
            Assert.Equal(new[] { "ASSIST components, wrong spellings", "Grammar-module", "Spelling dictionary", "Thesaurus" },
                         en.OrderBy(s => s).ToArray());

            // The same lookup in ru-RU gives Russian text, one entry per recognised file.
            string[] ru = StringManager.GetUpdateDescription(new[] { "grrunorm.lex", "orfosetup2.exe" }, "ru-RU");
            Assert.Equal(new[] { "Грамматический словарь", "Обновление установки" }, ru.OrderBy(s => s).ToArray());
        }

        [Fact]
        public void IsLexBinOnlyAcceptsOnlyDictionaries()
        {
            // Case is ignored (SpRu.lex, GrRuNorm.lex). Yet thrunorm.lex makes the answer false
            // just as a DLL does, so not every .lex file counts as a dictionary here.
            Assert.True(FileProcessor.IsLexBinOnly(new[] { "SpRu.lex", "hyph.bin", "GrRuNorm.lex" }));
            Assert.False(FileProcessor.IsLexBinOnly(new[] { "spru.lex", "thrunorm.lex" }));
            Assert.False(FileProcessor.IsLexBinOnly(new[] { "spru.lex", "orfogr32.dll" }));
        }
    
        /// <summary>
        /// Compiles an empty library whose only content is an AssemblyFileVersion attribute, so the
        /// output carries exactly that file version. mcs must be on the PATH, and the call blocks
        /// until it exits. The output takes the name as given, so it may end in .dll or .exe, and
        /// the source is deleted afterwards.
        /// </summary>
        static string Dll(string folder, string name, string version)
        {
            string src = Path.Combine(folder, name + ".cs"), dll = Path.Combine(folder, name);
            File.WriteAllText(src, "[assembly: System.Reflection.AssemblyFileVersion(\"" + version + "\")] public class C {}");
            Process.Start(new ProcessStartInfo("mcs", "-nologo -target:library -out:" + dll + " " + src) { UseShellExecute = false }).WaitForExit();
            File.Delete(src);
            return dll;
        }

        /// <summary>
        /// Gives an empty folder under Suite.Run: a folder of that name left by an earlier run is
        /// deleted with its contents first.
        /// </summary>
        static string NewFolder(string name)
        {
            string dir = Path.Combine(Suite.Run, name);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void InstalledFilesAreListedWithVersionsSizesAndAddfiles()
        {
            string dir = NewFolder("installed");
            string dll = Dll(dir, "orfogr32.dll", "3.2.1.0");
            File.WriteAllText(Path.Combine(dir, "spru.lex"), "dom sad\r\n");
            string[] files = { dll, Path.Combine(dir, "spru.lex"), Path.Combine(dir, "missing.lex") };
            // One entry per path, in order: the DLL's file version, the dictionary's size in bytes
            // ("dom sad\r\n" is 9), and "0" for a file that does not exist.
            Assert.Equal(new[] { "3.2.1.0", "9", "0" }, new FileProcessor().getFileInfo(ref files));

            string xml = Path.Combine(dir, "addfiles.xml");
            File.WriteAllText(xml, "<files><file name=\"SpRu.lex\" fullpath=\"C:\\Ext\\SpRu.lex\"/></files>");
            // Names and full paths from addfiles.xml come back lower-cased: SpRu.lex turns into
            // spru.lex, and C:\Ext\SpRu.lex into c:\ext\spru.lex.
            IFilesForUpdateCheck external = new XmlExternalFilesUpdateCheck(xml);
            Assert.Equal(new[] { "spru.lex" }, external.getFilenames());
            Assert.Equal(new[] { "c:\\ext\\spru.lex" }, external.getFullFilepaths());
            // A missing or broken addfiles.xml names nothing.
            Assert.Empty(new XmlExternalFilesUpdateCheck(Path.Combine(dir, "none.xml")).getFullFilepaths());
        }

        [Fact]
        public void ServerAnswersGiveFilesNewReleaseOrMessage()
        {
            string cat = NewFolder("catalogue-rules");
            // Only an x86 catalogue is built, with localizable files in a ru subfolder. The
            // request for the other platform further down is answered with NoPlatform.
            string x86 = Path.Combine(cat, "x86");
            Directory.CreateDirectory(Path.Combine(x86, "ru"));
            Dll(x86, "orfogr32.dll", "1.5.0.0");
            Dll(x86, "DrameNia.exe", "1.1.0.0");
            File.WriteAllText(Path.Combine(x86, "spru.lex"), "dom sad\r\n");
            File.WriteAllText(Path.Combine(x86, "ru", "fnd_rplc.wll"), "wll");
            File.WriteAllText(Path.Combine(x86, "HeritageClient.resources.dll"), "gui");
            // Where UpdateGUIDll is expected to put the fetched GUI resource; the finally block
            // deletes it.
            string gui = Path.Combine(Application.StartupPath, "ru-RU", "HeritageClient.resources.dll");
            File.WriteAllText(Path.Combine(Application.StartupPath, "proxy.xml"), "<proxy><url>127.0.0.1</url><port>8938</port></proxy>");
            var server = Process.Start(new ProcessStartInfo("python3", Path.Combine(Suite.Top, "stubs", "update_server.py") +
                " --port 8938 --version 2016.5 --catalogue " + cat) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            try
            {
                // Waits for the stub's first output line before any request, so the requests do
                // not race its start-up.
                server.StandardOutput.ReadLine();
                string[] names = { "C:\\Suite\\orfogr32.dll", "C:\\Suite\\spru.lex", "C:\\Suite\\fnd_rplc.wll", "C:\\Suite\\DrameNia.exe" };

                // OK: the differing files (localizable ones from the language's folder), their size
                // and the suite's version; a Russian UI also gets the updater's resources.
                var web = new WebProcessor(true, true);
                string[] files = web.GetFilesToUpdateFromServer("SN", "ru-RU", names, new[] { "1.0.0.0", "9", "1.0.0.0", "1.0.0.0" });
                Assert.Equal(new[] { "DrameNia.exe", "fnd_rplc.wll", "orfogr32.dll", "DrameNia.resources.dll" }, files);
                Assert.Equal("OK", web.status);
                Assert.Equal("2016.5", web.version);
                // The expected size sums the two compiled binaries, the 3-byte fnd_rplc.wll, and a
                // flat 1048576 bytes counted for DrameNia.resources.dll.
                long size = new FileInfo(Path.Combine(x86, "orfogr32.dll")).Length + new FileInfo(Path.Combine(x86, "DrameNia.exe")).Length + 3 + 1024 * 1024;
                Assert.Equal(size.ToString(), web.downloadSize);

                web = new WebProcessor(true, true);
                // In en-US neither the ru folder's file nor the updater's resources are offered,
                // leaving the two older binaries.
                Assert.Equal(new[] { "DrameNia.exe", "orfogr32.dll" }, web.GetFilesToUpdateFromServer("SN", "en-US", names, new[] { "1.0.0.0", "9", "1.0.0.0", "1.0.0.0" }));

                web = new WebProcessor(true, true);
                // When every file is current the answer is an empty array, not null.
                Assert.Empty(web.GetFilesToUpdateFromServer("SN", "en-US", names, new[] { "1.5.0.0", "9", "1.0.0.0", "1.1.0.0" }));

                web = new WebProcessor(true, true);
                // Null instead of a list marks an answer other than OK. Here the stub answers
                // BuyNewKey for orfogr32.dll at 0.9.0.0.
                Assert.Null(web.GetFilesToUpdateFromServer("SN", "en-US", names, new[] { "0.9.0.0", "9", "1.0.0.0", "1.1.0.0" }));
                Assert.Equal("BuyNewKey", web.status);

                // false as the first constructor argument asks for the x64 files, which the
                // catalogue lacks. The server's message arrives in header and text.
                web = new WebProcessor(false, true);
                Assert.Null(web.GetFilesToUpdateFromServer("SN", "en-US", names, new[] { "1.0.0.0", "9", "1.0.0.0", "1.0.0.0" }));
                Assert.Equal("NoPlatform", web.status);
                Assert.Equal("Update server", web.header);
                Assert.Equal("No updates are published for the x64 version.", web.text);

                // A GUI library missing from ru-RU is out of date, and is fetched.
                Assert.False(SelfUpdater.CheckGUIVersion("HeritageClient.resources.dll"));
                // Copies the served HeritageClient.resources.dll into StartupPath\ru-RU, whose
                // content the next line reads back.
                SelfUpdater.UpdateGUIDll("HeritageClient.resources.dll");
                Assert.Equal("gui", File.ReadAllText(gui));
            }
            finally
            {
                // Killing the stub in finally frees port 8938 even when an assertion fails.
                server.Kill();
                File.Delete(gui);
                File.Delete(Path.Combine(Application.StartupPath, "proxy.xml"));
            }
        }

        [Fact]
        public void ASilentInstallThatCannotCopyFailsAndWritesNoVersion()
        {
            string updates = Path.Combine(Application.StartupPath, "updates"), target = Path.Combine(Application.StartupPath, "grrunorm.lex");
            Directory.CreateDirectory(updates);
            File.WriteAllText(Path.Combine(updates, "grrunorm.lex"), "dom\r\n");
            // The installed dictionary stays locked: the copy gives up after ten seconds.
            var locked = new FileStream(target, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            try
            {
                // true requests the silent install. Copying grrunorm.lex from updates onto the
                // locked file must fail, and version.txt with 2016.9 must stay unwritten.
                Assert.False(CopyFiles.CopyObrizoFiles(true, "2016.9"));
                Assert.False(File.Exists(Path.Combine(Application.StartupPath, "version.txt")));
            }
            finally
            {
                // The lock is released before cleanup deletes the file it holds.
                locked.Close();
                Directory.Delete(updates, true);
                File.Delete(target);
                File.Delete(Path.Combine(Application.StartupPath, "version.txt"));
            }
        }

        [Fact]
        public void TheRussianLayoutKeepsThePlaceholdersTheFormsFill()
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("ru-RU");
            try
            {
                // 8192 bytes are shown in kilobytes: 8192 / 1024 gives 8.
                using (var details = new updateDetailsForm(new[] { "spru.lex" }, new string[0], "ru-RU", 8192, "2016.2"))
                    Assert.Equal("Размер загрузки: 8 КБ", details.Controls.Find("labelSize", true)[0].Text);
                // One component takes the singular.
                using (var download = new DownloadForm(new[] { "spru.lex" }, 8192, "ru-RU", "2016.2"))
                    Assert.Equal("Установка 1 компонента", download.Controls.Find("labelInstalling", true)[0].Text);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
            }
        }

        [Fact]
        public void TheLanguageComesFromSetup32Inf()
        {
            string inf = Path.Combine(Application.StartupPath, "setup32.inf");
            string cwd = Directory.GetCurrentDirectory();
            // localization is private, so it is read through reflection after each form is built.
            FieldInfo localization = typeof(CheckProgressForm).GetField("localization", BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                foreach (var c in new[] { new[] { "1049", "ru-RU" }, new[] { "1031", "de-DE" }, new[] { "1033", "en-US" } })
                {
                    // Each pass rewrites setup32.inf with the language header followed by one LCID
                    // line, the layout the form reads.
                    File.WriteAllText(inf, "[SETUP]\r\n[INTERFACE LANGUAGE]\r\n" + c[0] + "\r\n");
                    using (var form = new CheckProgressForm())
                        Assert.Equal(c[1], localization.GetValue(form));
                }
                // No header: the UI culture's name, lower-cased.
                File.WriteAllText(inf, "[SETUP]\r\n");
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("ru-RU");
                using (var form = new CheckProgressForm())
                    Assert.Equal("ru-ru", localization.GetValue(form));
            }
            finally
            {
                File.Delete(inf);
                Directory.SetCurrentDirectory(cwd);
                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
            }
        }
    }
}
