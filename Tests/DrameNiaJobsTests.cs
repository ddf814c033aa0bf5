/*
 * Runs DrameNia's interactive check and install, its agent mode and its copy mode through
 * start-dramenia.sh; the SCENARIO variable chooses what the update server offers. xdotool drives
 * the interactive runs, finding windows by title and sending keys or clicks, and Suite.WaitFor
 * polls for the effect. Results are read from the suite folder. Installed files are compared byte
 * for byte with the catalogue's x86 copies, and version.txt, message.log or the agent's result
 * file show what happened. Each interactive test kills the start's children in finally if it is
 * still running, so a failed assert leaves no process behind.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DrameNia's four jobs, each run from its start (stubs/start-dramenia.sh) against the update
    /// server stand-in.
    /// </summary>
    public class DrameNiaJobsTests
    {
        static string SuiteFile(string name) { return Path.Combine(Suite.Run, "suite", name); }

        static string CatalogueFile(string name) { return Path.Combine(Suite.Run, "catalogue", "x86", name); }

        [Fact]
        public void InteractiveCheckListsTheHolderAndInstallRestartsItAndCopiesEverywhere()
        {
            using (var p = Suite.Start("start-dramenia.sh", "", "SCENARIO=dict", "HOLD=1"))
            {
                try
                {
                    // HOLD=1 keeps this outside copy open in a tail -f process; its process id
                    // before and after the install shows whether it was restarted.
                    string holder = Path.Combine(Suite.Run, "external", "spru.lex");
                    Assert.True(Suite.WaitFor(() => Suite.Output("xdotool", "search --name \"DrameNia: updates\"") != "", 60));
                    string before = Suite.Output("pgrep", "-f \"tail -n 0 -f " + holder + "\"");
                    Assert.NotEqual("", before);
                    System.Threading.Thread.Sleep(1000);
                    // Return presses the updates window's default button, which starts the install
                    // here because applications are listed.
                    Suite.Output("xdotool", "search --name \"DrameNia: updates\" windowfocus key Return");
                    Assert.True(Suite.WaitFor(() => File.Exists(SuiteFile("version.txt")), 60));
                    Assert.Equal("2016.2", File.ReadAllText(SuiteFile("version.txt")));
                    // Both the listed dictionary and grrunorm.lex must match the catalogue byte
                    // for byte.
                    Assert.Equal(File.ReadAllBytes(CatalogueFile("spru.lex")), File.ReadAllBytes(SuiteFile("spru.lex")));
                    Assert.Equal(File.ReadAllBytes(CatalogueFile("grrunorm.lex")), File.ReadAllBytes(SuiteFile("grrunorm.lex")));
                    // addfiles.xml names the outside copy: it is updated, and its holder was shut
                    // down and started again by the Restart Manager.
                    Assert.Equal(File.ReadAllBytes(CatalogueFile("spru.lex")), File.ReadAllBytes(holder));
                    Assert.True(Suite.WaitFor(() => { string now = Suite.Output("pgrep", "-f \"tail -n 0 -f " + holder + "\""); return now != "" && now != before; }, 10));
                    // Close on "ALL DONE" ends the program, and with it the start command. Space
                    // clicks on its release: a Return would end it while the key is still down.
                    System.Threading.Thread.Sleep(1000);
                    Suite.Output("xdotool", "search --name \"DrameNia: installing\" windowfocus key space");
                    Assert.True(p.WaitForExit(20000));
                    Assert.Equal(0, p.ExitCode);
                }
                finally
                {
                    // pkill -P ends the start script's child processes, and the wait lets the
                    // script exit before the using block disposes it.
                    if (!p.HasExited) Suite.Output("pkill", "-P " + p.Id);
                    p.WaitForExit(20000);
                }
            }
        }

        [Fact]
        public void AFileAlteredAfterSigningIsNotInstalled()
        {
            using (var p = Suite.Start("start-dramenia.sh", "", "SCENARIO=tampered"))
            {
                try
                {
                    Assert.True(Suite.WaitFor(() => Suite.Output("xdotool", "search --name \"DrameNia: updates\"") != "", 60));
                    // The copy present before the install, kept to show that the altered file left
                    // it untouched.
                    byte[] installed = File.ReadAllBytes(SuiteFile("orfogr32.dll"));
                    System.Threading.Thread.Sleep(1000);
                    // Install; with no applications listed, Return would go to Cancel.
                    Suite.Output("xdotool", "search --name \"DrameNia: updates\" windowfocus mousemove --window %1 309 204 click 1");
                    // The signature failure is read from message.log; version.txt stays absent
                    // because nothing was installed.
                    Assert.True(Suite.WaitFor(() => File.Exists(SuiteFile("message.log")) &&
                        File.ReadAllText(SuiteFile("message.log")).Contains("Digital signatute is not valid"), 60));
                    Assert.Equal(installed, File.ReadAllBytes(SuiteFile("orfogr32.dll")));
                    Assert.False(File.Exists(SuiteFile("version.txt")));
                }
                finally
                {
                    if (!p.HasExited) Suite.Output("pkill", "-P " + p.Id);
                    p.WaitForExit(20000);
                }
            }
        }

        [Fact]
        public void AgentWritesTheResultOfEachKindOfAnswer()
        {
            string result = Path.Combine(Suite.Run, "agent-result.txt");

            // Each agent run must exit with 0 whatever it finds, and the kind of answer is written
            // to the result file.
            Assert.Equal(0, Suite.Exec("start-dramenia.sh", "/agent " + result, "SCENARIO=dict"));
            Assert.Equal("DictionariesUpdatedSilently", File.ReadAllText(result));
            Assert.Equal(File.ReadAllBytes(CatalogueFile("spru.lex")), File.ReadAllBytes(SuiteFile("spru.lex")));

            Assert.Equal(0, Suite.Exec("start-dramenia.sh", "/agent " + result, "SCENARIO=unsigned"));
            Assert.Equal("UpdatesAvailable", File.ReadAllText(result));
            Assert.False(File.Exists(SuiteFile("version.txt")));

            Assert.Equal(0, Suite.Exec("start-dramenia.sh", "/agent " + result, "SCENARIO=message"));
            // In the message scenario the result joins three fields with semicolons.
            Assert.Equal("NoPlatform;Update server;No updates are published for the x86 version.", File.ReadAllText(result));
        }

        [Fact]
        public void CopyInstallsTheUpdatesFolderOrFails()
        {
            // The start lays out the suite with no updates folder: nothing to copy.
            Assert.Equal(1, Suite.Exec("start-dramenia.sh", "/copy /ver:2016.3", "SCENARIO=none"));
            // Exit code 1 and no version.txt show that nothing was copied.
            Assert.False(File.Exists(SuiteFile("version.txt")));

            Directory.CreateDirectory(SuiteFile("updates"));
            // Encoding.UTF8 writes a byte order mark, and File.ReadAllText below skips it, so the
            // comparison sees only the text.
            File.WriteAllText(SuiteFile("updates/grrunorm.lex"), "сад\r\n", Encoding.UTF8);
            // The program is started directly in the suite folder, because the start script lays
            // out the suite without an updates folder; MONO_IOMAP=all lets Mono resolve the
            // program's paths regardless of case and separator.
            var psi = new System.Diagnostics.ProcessStartInfo("mono", "DrameNia.exe /copy /ver:2016.3")
            { UseShellExecute = false, WorkingDirectory = SuiteFile("") };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = System.Diagnostics.Process.Start(psi))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
            // /ver: sets the version written to version.txt, and the file from the updates folder
            // replaces the installed grrunorm.lex.
            Assert.Equal("2016.3", File.ReadAllText(SuiteFile("version.txt")));
            Assert.Equal("сад\r\n", File.ReadAllText(SuiteFile("grrunorm.lex")));
        }
    }
}
