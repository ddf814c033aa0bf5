/*
 * Checks the find-and-replace dialog that the add-in's ribbon opens. LayOut prepares an
 * installation for a given interface language. Open starts a Host on a document with a document
 * language, clicks a ribbon button and returns the one open dialog. Field reads the dialog's
 * private controls by reflection. The tests assert the selected tab, the offered languages, the
 * localized captions, and how typed input enables the buttons and sets the status text. Each test
 * closes its dialog in finally, because Open expects exactly one dialog among the open forms.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TryAddin;
using WordStub;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The add-in's dialog, opened through its ribbon in the Word stand-in as the host does, on a
    /// sample installation laid out by stubs/word-suite.sh.
    /// </summary>
    public class AddinDialogTests
    {
        internal static void LayOut(string uiLang)
        {
            // Runs word-suite.sh for the word folder under Suite.Run, with LANGID set to the
            // interface language and the current MONO_REGISTRY_PATH passed on; any exit code other
            // than 0 fails the test before a dialog is opened.
            Assert.Equal(0, Suite.Exec("word-suite.sh", Path.Combine(Suite.Run, "word"), "LANGID=" + uiLang,
                                       "MONO_REGISTRY_PATH=" + Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")));
        }

        internal static FindReplaceDlg Open(string text, string button, int wordLanguage, out Host host)
        {
            host = Host.Open("document.txt", text, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TryAddin.dll"), wordLanguage);
            host.Click(button);
            // Single throws when no dialog or more than one is open, so a dialog left open by an
            // earlier step would fail this call.
            return Application.OpenForms.OfType<FindReplaceDlg>().Single();
        }

        internal static T Field<T>(object o, string name)
        {
            // Reads an instance field of any visibility. GetField gives null for a missing name,
            // so a renamed control shows up here as a NullReferenceException; a wrong T shows up
            // as an InvalidCastException.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        [Fact]
        public void RibbonOpensTheDialogOnItsTabWithTheInstalledLanguages()
        {
            Host host;
            LayOut("1033");
            FindReplaceDlg dlg = Open("Дом стоит.", "buttonReplace", 1049, out host);
            try
            {
                // The Replace button opens the second tab (index 1), and further down Find opens
                // the first; document language 1049 preselects Russian while the interface stays
                // English.
                Assert.Equal(1, Field<TabControl>(dlg, "tabFindReplace").SelectedIndex);
                ComboBox languages = Field<ComboBox>(dlg, "comboLanguage");
                // Sorted before comparing, so the order in which the dialog adds languages plays
                // no part.
                Assert.Equal(new[] { "English", "Russian", "Ukrainian" }, languages.Items.Cast<object>().Select(i => i.ToString()).OrderBy(s => s).ToArray());
                Assert.Equal("Russian", languages.SelectedItem.ToString());
                Assert.Equal("Enter word to find", Field<ToolStripStatusLabel>(dlg, "statusValue").Text);
                Assert.Equal("Find&Replace (all forms)", dlg.Text);
            }
            finally { dlg.Close(); }

            // Russian interface (setup32.inf 1049); Find opens the first tab.
            LayOut("1049");
            dlg = Open("Дом стоит.", "buttonFind", 1033, out host);
            try
            {
                Assert.Equal(0, Field<TabControl>(dlg, "tabFindReplace").SelectedIndex);
                Assert.Equal("Поиск и замена (во всех формах)", dlg.Text);
                // With the interface switched, the document language 1033 is shown under its
                // Russian name.
                Assert.Equal("Английский", Field<ComboBox>(dlg, "comboLanguage").SelectedItem.ToString());
                Assert.Equal("Введите слово для поиска", Field<ToolStripStatusLabel>(dlg, "statusValue").Text);
            }
            finally { dlg.Close(); }
        }

        [Fact]
        public void InputIsOneWordOfTheChosenLanguage()
        {
            Host host;
            LayOut("1033");
            FindReplaceDlg dlg = Open("", "buttonReplace", 1049, out host);
            try
            {
                ComboBox languages = Field<ComboBox>(dlg, "comboLanguage");
                TextBox find = Field<TextBox>(dlg, "textFind2"), replace = Field<TextBox>(dlg, "textReplace");
                Button btnFind = Field<Button>(dlg, "btnFind"), btnReplace = Field<Button>(dlg, "btnReplace");
                ToolStripStatusLabel status = Field<ToolStripStatusLabel>(dlg, "statusValue");
                // Selects a language by its display text; First throws if no item has that name.
                Action<string> language = name => languages.SelectedItem = languages.Items.Cast<object>().First(i => i.ToString() == name);

                var cases = new[]
                {
                    new { Lang = "Russian", Good = new[] { "Ёжик", "из-за", "д'Артаньян" }, Bad = new[] { "дом1", "два слова", "house", "хiта", "ї" } },
                    new { Lang = "Ukrainian", Good = new[] { "хата", "Їжак", "ґанок", "Є" }, Bad = new[] { "ы", "Ъ", "э", "house", "ё" } },
                    new { Lang = "English", Good = new[] { "house", "don't", "well-known" }, Bad = new[] { "дом", "naïve", "a1" } },
                };
                foreach (var c in cases)
                {
                    language(c.Lang);
                    foreach (string good in c.Good)
                    {
                        find.Text = good;
                        Assert.True(btnFind.Enabled, c.Lang + ": " + good);
                        // With only the word to find filled in, Find is enabled and the status
                        // asks for the replacement; clearing textReplace at the end of each pass
                        // puts the next word back in this state.
                        Assert.Equal("Enter word to replace", status.Text);
                        replace.Text = good;
                        Assert.True(btnReplace.Enabled, c.Lang + ": " + good);
                        Assert.Equal("Ready to find/replace", status.Text);
                        replace.Text = "";
                    }
                    foreach (string bad in c.Bad)
                    {
                        find.Text = bad;
                        // Bad words are typed while the replacement is empty, and both buttons
                        // must stay disabled.
                        Assert.False(btnFind.Enabled, c.Lang + ": " + bad);
                        Assert.False(btnReplace.Enabled, c.Lang + ": " + bad);
                        Assert.Equal("Incorrect input", status.Text);
                    }
                }
                find.Text = "";
                Assert.Equal("Enter word to find", status.Text);
            }
            finally { dlg.Close(); }
        }
    }
}
