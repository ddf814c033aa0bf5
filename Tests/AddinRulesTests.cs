/*
 * Tests the rules beneath the dialog's jobs by calling InWF32ml and the dialog's private methods
 * directly. The rules covered are the search templates and form lists built from the dictionaries,
 * and the stemmer's failure on an unreadable dictionary. Also covered are the language list of an
 * installation that lacks one language, the merging of homonyms and the dropping of missing forms.
 * The last group is the dialog's matching, capital mask and replacement post-processing. Call and
 * the reflection lines reach non-public instance methods, and arrays passed by ref are read back
 * from the args array.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TryAddin;
using WordStub;
using Xunit;
using static Tests.AddinDialogTests;

namespace Tests
{
    /// <summary>The rules the dialog's jobs rest on.</summary>
    public class AddinRulesTests
    {
        static object Call(object target, string method, params object[] args)
        {
            // GetMethod looks a method up by name only, so an overloaded name throws
            // AmbiguousMatchException; ref parameters are written back into args.
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        static string Dictionary(string name) { return Path.Combine(Suite.Run, "word", name); }

        [Fact]
        public void TemplatesCoverEveryFormInBothCasesAndYoWhenNotStrict()
        {
            LayOut("1033");
            var stemmer = new InWF32ml("InWF32ML.dll", new[] { Dictionary("ru.lex") }, Dictionary("user_ru.voc"), 1049, 1033, false);
            try
            {
                string[] forms = null;
                // Each stem letter becomes a bracket of both cases, then * for any ending, between
                // the word bounds < and >. forms receives the word's forms and may repeat them, so
                // the assert removes duplicates and sorts.
                Assert.Equal("<[дД][оО][мМ]*>", stemmer.GetTemplateForWordAndAllForms("дома", 1049, false, ref forms));
                Assert.Equal(new[] { "дом", "дома", "домам", "домами", "домах", "доме", "домов", "домом", "дому" }, forms.Distinct().OrderBy(f => f).ToArray());
                // Ё is not strict here, so ё widens to е, Е, ё and Ё.
                Assert.Equal("<[еЕёЁ][жЖ]*>", stemmer.GetTemplateForWordAndAllForms("ёж", 1049, false, ref forms));
                // Forms a word lacks ("-") take no part; an unknown word has no template.
                string milk = stemmer.GetTemplateForWordAndAllForms("молоко", 1049, false, ref forms);
                Assert.StartsWith("<[мМ][оО][лЛ][оО][кК][", milk);
                Assert.DoesNotContain("-", milk);
                forms = null;
                // An unknown word gives an empty template and leaves forms null.
                Assert.Equal("", stemmer.GetTemplateForWordAndAllForms("кот", 1049, false, ref forms));
                Assert.Null(forms);
            }
            finally { stemmer.Terminate(); }

            // A dictionary that can't be read fails the stemmer with the library's code.
            Assert.Equal("2", Assert.Throws<Exception>(() => new InWF32ml("InWF32ML.dll", new[] { Dictionary("none.lex") }, "", 1049, 1033, false)).Message);
            // So does one before a dictionary that opens.
            Assert.Equal("2", Assert.Throws<Exception>(() => new InWF32ml("InWF32ML.dll", new[] { Dictionary("none.lex"), Dictionary("ru.lex") }, "", 1049, 1033, false)).Message);
        }

        [Fact]
        public void AnInstallationWithoutUkrainianOffersItsTwoLanguagesAndTeachesEnglish()
        {
            Host host;
            LayOut("1033");
            // Removes the 1058 options key from the installation LayOut just made, so only two
            // languages remain on offer.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Renrilix\\Obrizo\\2016\\Options\\1058");
            FindReplaceDlg dlg = Open("The cat and the houses.", "buttonFind", 1033, out host);
            try
            {
                ComboBox languages = Field<ComboBox>(dlg, "comboLanguage");
                Assert.Equal(new[] { "English", "Russian" }, languages.Items.Cast<object>().Select(i => i.ToString()).OrderBy(s => s).ToArray());
                Assert.Equal("English", languages.SelectedItem.ToString());
                Field<TextBox>(dlg, "textFind1").Text = "cat";
                // cat is unknown; with Yes it is taught into user_en.voc and still found.
                using (var modals = new Modals(yes: true))
                    Call(dlg, "btnFind2_Click", null, EventArgs.Empty);
                Assert.Equal("cat", host.Application.Selection.Text);
                Assert.Equal("0 cat\r\n", File.ReadAllText(Dictionary("user_en.voc")));
            }
            finally { dlg.Close(); }
        }

        [Fact]
        public void HomonymsOfOnePartOfSpeechAreMergedAndDashesDropped()
        {
            var words = new[] { Word("берёза", 0), Word("береза", 0), Word("береза", 1), Word("дом", 0), Word("Дом", 0), Word("сад", 0), Word("дом", 0) };
            object[] args = { words };
            // The instance is created without running its constructor, so no library is loaded;
            // the resulting array is read back from args[0].
            typeof(InWF32ml).GetMethod("LeaveUniqueWordForms", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(InWF32ml)), args);
            // Neighbours of one part of speech that differ only in Ё or case merge into the first
            // spelling (берёза, дом). береза as an adjective stays, and the last дом survives
            // because it is not next to the first.
            Assert.Equal(new[] { "берёза/wfnoun", "береза/wfadject", "дом/wfnoun", "сад/wfnoun", "дом/wfnoun" },
                         ((InWF32ml.WordPos[])args[0]).Select(w => w.word + "/" + w.pos).ToArray());

            string[] result = { "-", "a", "-", "-", "b", "-" };
            InWF32ml.RemoveMissingForms(ref result);
            // Entries equal to - are dropped, and the rest keep their order.
            Assert.Equal(new[] { "a", "b" }, result);
        }

        static InWF32ml.WordPos Word(string w, int pos) { return new InWF32ml.WordPos { word = w, pos = (InWF32ml.WFPOS)pos }; }

        [Fact]
        public void HitsCapitalsAndSupplementsFollowTheDialogsOptions()
        {
            Host host;
            LayOut("1033");
            FindReplaceDlg dlg = Open("ДОМА и Дома.", "buttonReplace", 1049, out host);
            try
            {
                CheckBox strict = Field<CheckBox>(dlg, "checkYoSearch"), yoReplace = Field<CheckBox>(dlg, "checkYoReplace");
                string[] forms = { "ёж", "ежа" };
                // IsRightWord ignores case and, with strict Ё off, treats Ё as Е: Еж matches ёж
                // and ЕЖА matches ежа, but ежи is no listed form.
                Assert.True((bool)Call(dlg, "IsRightWord", forms, "Еж"));
                Assert.True((bool)Call(dlg, "IsRightWord", forms, "ЕЖА"));
                Assert.False((bool)Call(dlg, "IsRightWord", forms, "ежи"));
                strict.Checked = true;
                Assert.False((bool)Call(dlg, "IsRightWord", forms, "Еж"));
                Assert.True((bool)Call(dlg, "IsRightWord", forms, "Ёж"));

                // One bit per capital at its index: A at 0, D at 3 and F at 5 give 1 + 8 + 32 =
                // 41.
                Assert.Equal(41UL, (ulong)Call(dlg, "GetCapMask", "AbcDeFg"));
                // Only the hit's first capital is kept; Ё stays only when asked for; no duplicates.
                object[] args = { new[] { "сады", "ёжики", "сады" } };
                // The hit is ДОМА, all capitals, yet only the first capital is passed on; ёжики
                // loses its Ё and the second сады is dropped.
                host.Application.Selection.SetRange(0, 4);
                Call(dlg, "PostProcessReplacements", args);
                Assert.Equal(new[] { "Ежики", "Сады" }, ((string[])args[0]).OrderBy(s => s).ToArray());
                yoReplace.Checked = true;
                args[0] = new[] { "ёжики" };
                host.Application.Selection.SetRange(7, 11);
                Call(dlg, "PostProcessReplacements", args);
                // With checkYoReplace on and the hit Дома at 7 to 11, the Ё is kept.
                Assert.Equal(new[] { "Ёжики" }, args[0]);

                // "Normal" is the main dictionary; the other supplements follow it.
                Assert.Equal(new[] { "main.lex", Dictionary("ru_med.lex") }, (string[])Call(dlg, "BuildLEXList", "main.lex", (short)1049));
                Assert.Equal(new[] { "main.lex" }, (string[])Call(dlg, "BuildLEXList", "main.lex", (short)1033));

                // Outside Russian there is no Ё folding.
                Field<ComboBox>(dlg, "comboLanguage").SelectedIndex = Field<ComboBox>(dlg, "comboLanguage").Items.Cast<FindReplaceDlg.Item>().ToList().FindIndex(i => i.Value == 1058);
                Assert.False((bool)Call(dlg, "IsRightWord", forms, "еж"));
            }
            finally { dlg.Close(); }
        }
    }
}
