/*
 * Exercises the dialog's Find Next, Replace and Replace All jobs on Russian and English documents
 * by invoking its private click handlers directly, so the buttons' enabled state plays no part.
 * Each test fills the dialog's boxes, checks and direction, clicks, and then reads the Host's
 * selection, the document text and the replacement counter. Messages and menus raised during a
 * click are taken inside a Modals scope. The tests compare its Seen list, and its pick or yes
 * settings answer the menus and questions. Replace sets up the common case: English interface,
 * Russian document, Replace tab.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using TryAddin;
using WordStub;
using Xunit;
using static Tests.AddinDialogTests;
using Word = Microsoft.Office.Interop.Word;

namespace Tests
{
    /// <summary>
    /// The dialog's jobs, through the dialog as the ribbon opens it, on the stand-in document, with
    /// the morphology and teaching stand-ins and the sample dictionaries (stubs/dictionaries).
    /// </summary>
    public class AddinJobsTests
    {
        static void Click(FindReplaceDlg dlg, string handler)
        {
            // Passes a null sender and EventArgs.Empty; an exception thrown inside the handler
            // reaches the test wrapped in a TargetInvocationException.
            typeof(FindReplaceDlg).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dlg, new object[] { null, EventArgs.Empty });
        }

        static FindReplaceDlg Replace(string text, string find, string replace, out Host host)
        {
            LayOut("1033");
            FindReplaceDlg dlg = Open(text, "buttonReplace", 1049, out host);
            // Setting Text runs the dialog's input checks just as typing does, so both words must
            // be valid for the selected language.
            Field<TextBox>(dlg, "textFind2").Text = find;
            Field<TextBox>(dlg, "textReplace").Text = replace;
            return dlg;
        }

        [Fact]
        public void FindNextFindsEveryFormInEachDirection()
        {
            Host host;
            LayOut("1033");
            // Hits in this text: Дом at 0, дома at 13, Домом at 23, ДОМ at 39; Садом holds дом
            // only inside the word and is never among the hits.
            FindReplaceDlg dlg = Open("Дом стоит. У дома сад. Домом гордимся. ДОМ. Садом.", "buttonFind", 1049, out host);
            try
            {
                Word.Selection sel = host.Application.Selection;
                ComboBox direction = Field<ComboBox>(dlg, "comboDirection");
                Field<TextBox>(dlg, "textFind1").Text = "дом";
                // Each call clicks Find Next and reports the selection as text@start, so an empty
                // selection after a failed search shows as @position.
                Func<string> next = () => { Click(dlg, "btnFind2_Click"); return sel.Text + "@" + sel.Start; };
                using (var modals = new Modals())
                {
                    // Both: on past the end, back to the first.
                    Assert.Equal(new[] { "Дом@0", "дома@13", "Домом@23", "ДОМ@39", "Дом@0" }, Enumerable.Range(0, 5).Select(i => next()).ToArray());
                    // In the default direction the fifth click wraps from ДОМ at 39 back to Дом at
                    // 0, and no message is shown.
                    Assert.Empty(modals.Seen);

                    // Forward stops at the end of the document.
                    direction.SelectedIndex = 1;
                    sel.SetRange(24, 24);
                    Assert.Equal("ДОМ@39", next());
                    // Going forward from 24, inside Домом, the only hit left is ДОМ; the next
                    // click finds nothing and leaves an empty selection at 42, right after that
                    // hit (39 + 3).
                    Assert.Equal("@42", next());
                    Assert.Equal(new[] { "Text not found!" }, modals.Seen);

                    // Backward.
                    direction.SelectedIndex = 2;
                    // Backward starts from 42 and returns the hits in reverse order, ending at the
                    // first word.
                    Assert.Equal(new[] { "ДОМ@39", "Домом@23", "дома@13", "Дом@0" }, Enumerable.Range(0, 4).Select(i => next()).ToArray());

                    // Match case takes only the hits whose capitals are those of the typed word.
                    direction.SelectedIndex = 0;
                    Field<CheckBox>(dlg, "checkMatchCase").Checked = true;
                    Field<TextBox>(dlg, "textFind1").Text = "Дом";
                    sel.SetRange(0, 0);
                    // Дом has a capital only in first place, and so do Дом and Домом; дома (no
                    // capital) and ДОМ (all capitals) are skipped, and the search wraps to 0.
                    Assert.Equal(new[] { "Дом@0", "Домом@23", "Дом@0" }, Enumerable.Range(0, 3).Select(i => next()).ToArray());
                    Field<TextBox>(dlg, "textFind1").Text = "дОМ";
                    // Clearing Seen first makes the assert below count only this search's message.
                    modals.Seen.Clear();
                    next();
                    Assert.Equal(new[] { "Text not found!" }, modals.Seen);
                }
            }
            finally { dlg.Close(); }
        }

        [Fact]
        public void StrictYoFindsOnlyTheFormWithYo()
        {
            Host host;
            LayOut("1033");
            FindReplaceDlg dlg = Open("Еж и ёж.", "buttonFind", 1049, out host);
            try
            {
                Word.Selection sel = host.Application.Selection;
                Field<TextBox>(dlg, "textFind1").Text = "ёж";
                Click(dlg, "btnFind2_Click");
                // Without strict Ё, ёж also matches Еж, which comes first at 0.
                Assert.Equal("Еж", sel.Text);
                Field<CheckBox>(dlg, "checkYoSearch").Checked = true;
                Click(dlg, "btnFind2_Click");
                Assert.Equal("ёж", sel.Text);
                Click(dlg, "btnFind2_Click");
                Assert.Equal("ёж", sel.Text);
                // With strict Ё the only hit is ёж at 5 (after Еж, a space, и and a space), and
                // searching again comes back to it.
                Assert.Equal(5, sel.Start);
            }
            finally { dlg.Close(); }
        }

        [Fact]
        public void ReplacePutsTheMatchingFormAskingWhenSeveralFit()
        {
            Host host;
            FindReplaceDlg dlg = Replace("Дом стоит. У дома сад. Домом гордимся.", "дом", "сад", out host);
            try
            {
                using (var modals = new Modals(pick: v => v[0]))
                {
                    // Three clicks replace the three forms of дом, one each; only for дома does a
                    // menu offer two replacements, and pick takes the first, сада.
                    Click(dlg, "btnReplace_Click");
                    Click(dlg, "btnReplace_Click");
                    Click(dlg, "btnReplace_Click");
                    Assert.Equal(new[] { "menu: сада, сады" }, modals.Seen);
                }
                // Capitals follow the hit, so Дом and Домом give Сад and Садом; the сад already in
                // the text is no form of дом and stays.
                Assert.Equal("Сад стоит. У сада сад. Садом гордимся.", host.Application.ActiveDocument.Text);
                Assert.Equal("3", Field<Label>(dlg, "labelReplacements").Text);
            }
            finally { dlg.Close(); }

            // Ё is put only when asked for; a form the replacement lacks cannot be replaced.
            dlg = Replace("Сад. Сад.", "сад", "ёж", out host);
            try
            {
                using (var modals = new Modals(pick: v => v[0]))
                {
                    Click(dlg, "btnReplace_Click");
                    Field<CheckBox>(dlg, "checkYoReplace").Checked = true;
                    Click(dlg, "btnReplace_Click");
                    // Without checkYoReplace the menu offers Еж, and with it Ёж; the first entry
                    // is taken each time, giving Еж and then Ёж.
                    Assert.Equal(new[] { "menu: Еж, Ежа", "menu: Ёж, Ежа" }, modals.Seen);
                }
                Assert.Equal("Еж. Ёж.", host.Application.ActiveDocument.Text);
            }
            finally { dlg.Close(); }
            dlg = Replace("Много домов.", "дом", "молоко", out host);
            try
            {
                using (var modals = new Modals())
                {
                    Click(dlg, "btnReplace_Click");
                    // молоко has no form matching домов, so the message at index 1 of cantReplace
                    // is shown and the text stays as it was.
                    Assert.Equal(new[] { FindReplaceDlg.cantReplace[1] }, modals.Seen);
                }
                Assert.Equal("Много домов.", host.Application.ActiveDocument.Text);
            }
            finally { dlg.Close(); }

            // A last hit that is no form of the word is not replaced after "not found".
            dlg = Replace("Дом стоит. Домик.", "дом", "сад", out host);
            try
            {
                Field<ComboBox>(dlg, "comboDirection").SelectedIndex = 1;
                // Forward from 3, past Дом, the only word left is Домик, which is no form of дом;
                // the click ends in not found and changes nothing.
                host.Application.Selection.SetRange(3, 3);
                using (var modals = new Modals(pick: v => v[0]))
                {
                    Click(dlg, "btnReplace_Click");
                    Assert.Equal(new[] { "Text not found!" }, modals.Seen);
                }
                Assert.Equal("Дом стоит. Домик.", host.Application.ActiveDocument.Text);
            }
            finally { dlg.Close(); }
        }

        [Fact]
        public void ReplaceAllReplacesEveryHitWithTheDialogHidden()
        {
            Host host;
            FindReplaceDlg dlg = Replace("Дом стоит. У дома сад. Домом гордимся.", "дом", "сад", out host);
            try
            {
                using (var modals = new Modals(pick: v => v[1]))
                {
                    Click(dlg, "btnReplaceAll_Click");
                    // Replace All asks only once, for дома, and pick takes the second entry, сады;
                    // the other two hits need no choice.
                    Assert.Equal(new[] { "menu: сада, сады" }, modals.Seen);
                }
                Assert.Equal("Сад стоит. У сады сад. Садом гордимся.", host.Application.ActiveDocument.Text);
                Assert.Equal("3", Field<Label>(dlg, "labelReplacements").Text);
                // After the run the dialog is visible again.
                Assert.True(dlg.Visible);
            }
            finally { dlg.Close(); }
        }

        [Fact]
        public void UnknownWordsAreTaughtAndMismatchesWarned()
        {
            Host host;
            FindReplaceDlg dlg = Replace("Дом и кот.", "кот", "дом", out host);
            try
            {
                using (var modals = new Modals(yes: true))
                {
                    Click(dlg, "btnReplace_Click");
                    // кот is not in the dictionary; answering Yes to the message at index 1 of
                    // wordSearchNotFound teaches it, and the replacement goes ahead keeping the
                    // hit's lowercase.
                    Assert.Equal(new[] { FindReplaceDlg.wordSearchNotFound[1] }, modals.Seen);
                }
                Assert.Equal("Дом и дом.", host.Application.ActiveDocument.Text);
                string voc = File.ReadAllText(Path.Combine(Suite.Run, "word", "user_ru.voc"), Encoding.GetEncoding(1251));
                Assert.Equal("0 кот\r\n", voc);

                // Answering No teaches nothing and replaces nothing.
                Field<TextBox>(dlg, "textFind2").Text = "дом";
                Field<TextBox>(dlg, "textReplace").Text = "пёс";
                using (var modals = new Modals(yes: false))
                {
                    Click(dlg, "btnReplace_Click");
                    // пёс is unknown as the replacement; answering No to wordReplaceNotFound
                    // leaves the document unchanged.
                    Assert.Equal(new[] { FindReplaceDlg.wordReplaceNotFound[1] }, modals.Seen);
                }
                Assert.Equal("Дом и дом.", host.Application.ActiveDocument.Text);

                // A noun and a verb do not correspond.
                Field<TextBox>(dlg, "textReplace").Text = "стоять";
                using (var modals = new Modals())
                {
                    Click(dlg, "btnReplace_Click");
                    Assert.Equal(new[] { FindReplaceDlg.wordDoNotCorrespond[1] }, modals.Seen);
                }
            }
            finally { dlg.Close(); }

            // English "be" takes no part in replacements.
            LayOut("1033");
            dlg = Open("I will be there.", "buttonReplace", 1033, out host);
            try
            {
                Field<TextBox>(dlg, "textFind2").Text = "be";
                Field<TextBox>(dlg, "textReplace").Text = "go";
                using (var modals = new Modals())
                {
                    Click(dlg, "btnReplace_Click");
                    // Replacing be shows the message at index 1 of verbToBeDetected and leaves the
                    // sentence as it was.
                    Assert.Equal(new[] { FindReplaceDlg.verbToBeDetected[1] }, modals.Seen);
                }
                Assert.Equal("I will be there.", host.Application.ActiveDocument.Text);
            }
            finally { dlg.Close(); }
        }
    }
}
