/*
 * Plays the native side of the add-in's callback table. The constructor opens a two-paragraph
 * document in a Host with language 1049 and gets the TryAddin COM add-in's automation object. It
 * then calls CreateDelegates on that object by reflection to obtain an array of function pointers.
 * Each test turns a slot into a delegate, calls it, and checks the Host's selection, document,
 * bookmarks, tables and dialogs, or the text written into a shared unmanaged buffer. xUnit builds
 * a new instance for each test, so every test starts from a fresh document and buffer, and Dispose
 * frees the buffer.
 */
using System;
using System.Runtime.InteropServices;
using TryAddin;
using WordStub;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace Tests
{
    /// <summary>
    /// Plays the suite's native engine: takes the Annotation the add-in hands to Word, asks it for
    /// its callback table and drives the stand-in document through the function pointers.
    /// </summary>
    public class AnnotationCallbacksTests : IDisposable
    {
        readonly Host host;
        readonly IntPtr[] table;
        /// <summary>
        /// 512 bytes hold 256 UTF-16 characters, the capacity the tests pass along with the buffer.
        /// </summary>
        readonly IntPtr buffer = Marshal.AllocHGlobal(512);

        public AnnotationCallbacksTests()
        {
            host = Host.Open("/tmp/Report.txt", "Дом стоит. У дома сад.\nВторой абзац.", typeof(ThisAddIn).Assembly.Location, 1049);
            object index = "TryAddin";
            object automation = host.Application.COMAddIns.Item(ref index).Object;
            table = (IntPtr[])automation.GetType().GetMethod("CreateDelegates").Invoke(automation, null);
        }

        public void Dispose() { Marshal.FreeHGlobal(buffer); }

        T Callback<T>(int slot) { return Marshal.GetDelegateForFunctionPointer<T>(table[slot]); }

        Word.Selection Selection { get { return host.Application.Selection; } }
        string Text { get { return host.Application.ActiveDocument.Text; } }

        /// <summary>
        /// Unmanaged UTF-16 copies, which the tests free in finally.
        /// </summary>
        static IntPtr Str(string s) { return Marshal.StringToHGlobalUni(s); }

        /// <summary>
        /// Reads exactly chars characters, so a written terminator appears as a trailing \0 in the
        /// expected strings.
        /// </summary>
        string Read(int chars) { return Marshal.PtrToStringUni(buffer, chars); }

        int Flag<T>(int slot) where T : class
        {
            // Starts at -1, so a callback that never writes its output yields -1; DynamicInvoke
            // copies the by-ref value back into args.
            int v = -1;
            object d = Callback<T>(slot);
            object[] args = { v };
            ((Delegate)d).DynamicInvoke(args);
            return (int)args[0];
        }

        [Fact]
        public void SelectionAndTextAreReadThroughTheTable()
        {
            Assert.Equal(63, table.Length);
            // Slot 4 holds no callback.
            Assert.Equal(IntPtr.Zero, table[4]);
            // Selects 4 to 9, the word стоит.
            Callback<SetSelRangeDelegate>(0x35)(4, 9);
            Assert.Equal(4, Flag<GetSelStartPosDelegate>(0x22));
            Assert.Equal(9, Flag<GetSelEndPosDelegate>(0x23));
            Callback<SelectionTextDelegate>(0x33)(buffer, 256);
            Assert.Equal("стоит\0", Read(6));
            Callback<GetTextDelegate>(0x24)(buffer, 256, 13, 17);
            Assert.Equal("дома\0", Read(5));
            // A buffer too small gets the text cut, with no terminator.
            Callback<GetTextDelegate>(0x24)(buffer, 2, 0, 3);
            // With room for 2 characters, only До of the range 0 to 3 is written.
            Assert.Equal("До", Read(2));

            Assert.Equal(0, Flag<AtStartOfDocumentDelegate>(5));
            Callback<StartOfDocumentDelegate>(0x37)(0);
            Assert.Equal(1, Flag<AtStartOfDocumentDelegate>(5));
            Assert.Equal(0, Flag<AtEndOfDocumentDelegate>(6));
            // After this call the selection runs from 0 to the end of the text.
            Callback<EndOfDocumentDelegate>(0x18)(1);
            Assert.Equal(0, Selection.Start);
            Assert.Equal(Text.Length, Selection.End);
            Assert.Equal(1, Flag<AtEndOfDocumentDelegate>(6));

            Callback<FileNameDelegate>(0x1a)(buffer, 256, 0);
            // The folder and the name are joined with a backslash, although the document path uses
            // a slash.
            Assert.Equal("/tmp\\Report.txt\0", Read(16));
            // The summary's title is set, and a zero length keeps the keywords.
            IntPtr title = Str("Отчёт");
            Callback<FileSummaryInfoDelegate>(0x1d)(title, 5, IntPtr.Zero, 0);
            Marshal.FreeHGlobal(title);
            Word.Dialog summary = host.Application.Dialogs[Word.WdWordDialog.wdDialogFileSummaryInfo];
            Assert.Equal("Отчёт", summary.GetType().GetProperty("Title").GetValue(summary));
            Assert.Equal("", summary.GetType().GetProperty("KeyWords").GetValue(summary));
            Callback<ApplicationInformationDelegate>(2)(buffer, 2);
            // The second argument chooses the item: 2 returns 16.0, and 16 returns 1049, the
            // language the Host was opened with.
            Assert.Equal("16.0\0", Read(5));
            Callback<ApplicationInformationDelegate>(2)(buffer, 16);
            Assert.Equal("1049\0", Read(5));
            Assert.Equal(1049, Flag<GetApplicationLanguageDelegate>(0));
        }

        [Fact]
        public void FindAndReplaceChangeTheDocument()
        {
            IntPtr sad = Str("сад"), dom = Str("дом"), les = Str("лес");
            try
            {
                // Forward (1) and case (4): "дом" only at 13.
                Callback<EditFindDelegate>(0x10)(dom, 3, 5);
                // Flags 5 are forward and match case, so Дом at 0 is passed over and the lowercase
                // дом inside дома at 13 is found; searching again from there finds nothing.
                Assert.Equal(1, Flag<EditFindFoundDelegate>(0x12));
                Assert.Equal(13, Selection.Start);
                Callback<EditFindDelegate>(0x10)(dom, 3, 5);
                Assert.Equal(0, Flag<EditFindFoundDelegate>(0x12));

                // Replace one when 0x200 is in both the mask and the flags, all with 0x400.
                Callback<SetSelRangeDelegate>(0x35)(0, 0);
                // From 0, the first сад (in У дома сад) becomes лес; the next call, whose flags
                // lack 0x200, changes nothing.
                Callback<EditReplaceDelegate>(0x16)(sad, 3, les, 3, 0x201, 0x200);
                Assert.Equal("Дом стоит. У дома лес.\nВторой абзац.", Text);
                Callback<EditReplaceDelegate>(0x16)(dom, 3, sad, 3, 0x201, 0);
                Assert.Equal("Дом стоит. У дома лес.\nВторой абзац.", Text);
                Callback<SetSelRangeDelegate>(0x35)(0, 0);
                // 0x481 lacks the case bit 4, so both Дом and дом are replaced, each by the
                // lowercase сад exactly as given.
                Callback<EditReplaceDelegate>(0x16)(dom, 3, sad, 3, 0x481, 0x400);
                Assert.Equal("сад стоит. У сада лес.\nВторой абзац.", Text);
            }
            finally { Marshal.FreeHGlobal(sad); Marshal.FreeHGlobal(dom); Marshal.FreeHGlobal(les); }
        }

        [Fact]
        public void BookmarksAndTablesAreReachedByName()
        {
            Word.Document doc = host.Application.ActiveDocument;
            // first covers Дом (0 to 3), and second covers дома (13 to 17).
            object r1 = new Word.Range(doc, 0, 3), r2 = new Word.Range(doc, 13, 17);
            doc.Bookmarks.Add("first", ref r1);
            doc.Bookmarks.Add("second", ref r2);
            IntPtr first = Str("first"), second = Str("second"), mark = Str("mark"), none = Str("none");
            try
            {
                var exists = Callback<ExistingBookMarkDelegate>(0x19);
                int flag = -1, result = -1;
                // Names are passed with their lengths, and the found flag comes back through ref.
                exists(second, 6, ref flag);
                Assert.Equal(1, flag);
                exists(none, 4, ref flag);
                Assert.Equal(0, flag);

                Callback<EditGoToDelegate>(0x13)(second, 6);
                Assert.Equal("дома", Selection.Text);
                Callback<EditGoToDelegate>(0x13)(none, 4);
                // Going to an unknown name leaves the selection where it was.
                Assert.Equal("дома", Selection.Text);

                var cmp = Callback<CmpBookMarksDelegate>(11);
                cmp(first, 5, second, 6, ref result);
                Assert.Equal(2, result);
                cmp(second, 6, first, 5, ref result);
                Assert.Equal(1, result);
                cmp(first, 5, none, 4, ref result);
                Assert.Equal(13, result);

                // mark is created empty at the start of second, 13.
                Callback<SetStartOfBookMarkDelegate>(0x36)(second, 6, mark, 4);
                Assert.Equal(13, doc.Bookmarks["mark"].Range.Start);
                Assert.Equal(13, doc.Bookmarks["mark"].Range.End);
                Callback<DeleteBookMark1Delegate>(13)(mark, 4);
                Assert.False(doc.Bookmarks.Exists("mark"));
                // Deleting a name that does not exist must not throw.
                Callback<DeleteBookMark1Delegate>(13)(none, 4);

                // Editing before a bookmark moves it with its text.
                Callback<SetSelRangeDelegate>(0x35)(0, 3);
                // Clearing Дом shifts the text left by three, and second still selects дома.
                Callback<EditClearDelegate>(14)(3);
                Callback<EditGoToDelegate>(0x13)(second, 6);
                Assert.Equal("дома", Selection.Text);
            }
            finally { Marshal.FreeHGlobal(first); Marshal.FreeHGlobal(second); Marshal.FreeHGlobal(mark); Marshal.FreeHGlobal(none); }

            int code = -1;
            Callback<TableSelectTableDelegate>(0x39)(ref code);
            // With no table in the document the call reports 5003; once a table covers 20 to 33,
            // it reports 0 and selects that range.
            Assert.Equal(5003, code);
            doc.Tables.Add(new Word.Range(doc, 20, 33), 1, 1);
            Callback<TableSelectTableDelegate>(0x39)(ref code);
            Assert.Equal(0, code);
            Assert.Equal(20, Selection.Start);
            Assert.Equal(33, Selection.End);
        }
    }
}
