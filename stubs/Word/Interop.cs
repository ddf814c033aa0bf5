// Stand-in for Word's object model (Microsoft.Office.Interop.Word and Microsoft.Office.Core), with
// only the members that the add-in calls. A document is its text; positions are character offsets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Imitates the parts of Word's object model that the add-in calls, over a document held as
    /// plain text in a StringBuilder. Ranges, the selection, bookmarks and tables are pairs of
    /// character offsets. Document.Replace edits the text and shifts the selection, bookmarks and
    /// tables to match, and Find turns Word's search options into a .NET Regex over the whole text.
    /// </summary>
    public enum MsoLanguageID { msoLanguageIDEnglishUS = 1033, msoLanguageIDGerman = 1031, msoLanguageIDRussian = 1049, msoLanguageIDUkrainian = 1058 }

    /// <summary>A loaded add-in, with the object it hands to other programs.</summary>
    public class COMAddIn
    {
        public string ProgId;
        public object Object;
    }

    public class COMAddIns
    {
        readonly List<COMAddIn> list = new List<COMAddIn>();

        internal void Add(string progId, object automationObject)
        {
            list.Add(new COMAddIn { ProgId = progId, Object = automationObject });
        }

        public COMAddIn Item(ref object Index)
        {
            string id = Index as string;
            return id != null ? list.First(a => string.Equals(a.ProgId, id, StringComparison.OrdinalIgnoreCase)) : list[Convert.ToInt32(Index) - 1];
        }
    }
}

namespace Microsoft.Office.Interop.Word
{
    public enum WdFindWrap { wdFindStop = 0, wdFindContinue = 1, wdFindAsk = 2 }
    public enum WdReplace { wdReplaceNone = 0, wdReplaceOne = 1, wdReplaceAll = 2 }
    public enum WdUnits { wdCharacter = 1, wdWord = 2, wdSentence = 3, wdParagraph = 4, wdLine = 5, wdStory = 6 }
    public enum WdMovementType { wdMove = 0, wdExtend = 1 }
    public enum WdGoToItem { wdGoToBookmark = -1, wdGoToField = 7 }
    public enum WdViewType { wdNormalView = 1, wdOutlineView = 2, wdPrintView = 3 }
    public enum WdColorIndex { wdAuto = 0, wdBlack = 1, wdBlue = 2, wdYellow = 7, wdRed = 6 }
    public enum WdSaveOptions { wdDoNotSaveChanges = 0, wdPromptToSaveChanges = -2, wdSaveChanges = -1 }
    public enum WdOriginalFormat { wdWordDocument = 0, wdOriginalDocumentFormat = 1 }
    public enum WdNewDocumentType { wdNewBlankDocument = 0 }
    public enum WdWordDialog { wdDialogFileSummaryInfo = 86 }
    public enum WdInternationalIndex { wdProductLanguageID = 26 }

    public class Application
    {
        public Microsoft.Office.Core.MsoLanguageID Language = Microsoft.Office.Core.MsoLanguageID.msoLanguageIDEnglishUS;
        public string Version = "16.0";
        public bool SpecialMode = false;
        public bool ScreenUpdating = true;
        public string StatusBar = "";
        public int Top = 0, Height = 768;
        public readonly Documents Documents;
        public readonly Selection Selection;
        public readonly Microsoft.Office.Core.COMAddIns COMAddIns = new Microsoft.Office.Core.COMAddIns();
        internal string clipboard = "";

        public Application()
        {
            Documents = new Documents(this);
            Selection = new Selection(this);
        }

        public Document ActiveDocument { get { return Documents.Active; } }
        public Window ActiveWindow { get { return ActiveDocument.ActiveWindow; } }
        public string Caption { get { return "Word"; } }
        public Dialogs Dialogs { get { return new Dialogs(this); } }

        /// <summary>
        /// The index is ignored and the host language id is always returned, unlike Word, which
        /// answers each index with its own setting.
        /// </summary>
        public object get_International(WdInternationalIndex index)
        {
            return (int)Language;
        }
    }

    public class Documents : IEnumerable<Document>
    {
        readonly Application app;
        readonly List<Document> list = new List<Document>();
        internal Document Active;

        internal Documents(Application application) { app = application; }

        public int Count { get { return list.Count; } }

        /// <summary>Opens a document holding the given text (the host's own call).</summary>
        public Document Open(string name, string path, string text)
        {
            var doc = new Document(app, name, path, text);
            list.Add(doc);
            Active = doc;
            app.Selection.SetRange(0, 0);
            return doc;
        }

        /// <summary>
        /// Every argument is ignored and a blank document always opens, unlike Word, which builds
        /// the document from the given template and type.
        /// </summary>
        public Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible)
        {
            return Open("Document" + (list.Count + 1), "", "");
        }

        internal void Remove(Document doc)
        {
            list.Remove(doc);
            if (Active == doc) Active = list.LastOrDefault();
            if (Active != null) app.Selection.SetRange(0, 0);
        }

        public IEnumerator<Document> GetEnumerator() { return list.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
    }

    public interface _Document
    {
        void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    public class Document : _Document
    {
        readonly Application app;
        internal readonly StringBuilder text;
        internal readonly Bookmarks bookmarks;
        internal readonly Tables tables;
        internal string title = "", keyWords = "";
        public readonly string Name, Path;
        public bool Saved = true;
        public readonly Window ActiveWindow;

        internal Document(Application application, string name, string path, string content)
        {
            app = application;
            Name = name;
            Path = path;
            text = new StringBuilder(content);
            bookmarks = new Bookmarks(this);
            tables = new Tables(this);
            ActiveWindow = new Window(this);
        }

        internal Application Application { get { return app; } }
        public string Text { get { return text.ToString(); } }
        public Bookmarks Bookmarks { get { return bookmarks; } }
        public Tables Tables { get { return tables; } }
        public Range Content { get { return new Range(this, 0, text.Length); } }

        public Range Range(ref object Start, ref object End)
        {
            int s = Start == null ? 0 : Convert.ToInt32(Start), e = End == null ? text.Length : Convert.ToInt32(End);
            return new Range(this, s, e);
        }

        /// <summary>
        /// SaveChanges is ignored and the document is dropped without saving or prompting, unlike
        /// Word.
        /// </summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            app.Documents.Remove(this);
        }

        public void Activate()
        {
            app.Documents.Active = this;
        }

        internal int Clamp(int pos) { return Math.Max(0, Math.Min(pos, text.Length)); }

        /// <summary>Replaces [start, end) with s; the selection, bookmarks and tables move with the text.</summary>
        internal void Replace(int start, int end, string s)
        {
            start = Clamp(start); end = Clamp(Math.Max(start, end));
            text.Remove(start, end - start).Insert(start, s);
            int delta = s.Length - (end - start);
            Func<int, int> shift = p => p >= end ? p + delta : (p > start ? start : p);
            foreach (Bookmark b in bookmarks.list) { b.start = shift(b.start); b.end = shift(b.end); }
            foreach (Table t in tables.list) { t.start = shift(t.start); t.end = shift(t.end); }
            if (app.ActiveDocument == this) app.Selection.SetRange(shift(app.Selection.start), shift(app.Selection.end));
            Saved = false;
        }
    }

    public class Window
    {
        readonly Document doc;
        public readonly View View = new View();

        internal Window(Document document) { doc = document; }

        public string Caption { get { return doc.Name + " - Word"; } }

        /// <summary>Screen point of a range: the text is laid out in lines of 80 characters.</summary>
        public void GetPoint(out int ScreenPixelsLeft, out int ScreenPixelsTop, out int ScreenPixelsWidth, out int ScreenPixelsHeight, object obj)
        {
            // Word gives the range's real screen position; here lines are 80 characters of 7 by 16
            // pixels from (100, 100), so offset 85 on the first line gives left 135 and top 116.
            Range r = obj as Range;
            int pos = r == null ? 0 : r.Start;
            string before = doc.Text.Substring(0, doc.Clamp(pos));
            int line = before.Count(c => c == '\n'), col = before.Length - before.LastIndexOf('\n') - 1;
            ScreenPixelsLeft = 100 + (col % 80) * 7;
            ScreenPixelsTop = 100 + (line + col / 80) * 16;
            ScreenPixelsWidth = (r == null ? 0 : r.End - r.Start) * 7;
            ScreenPixelsHeight = 16;
        }

        /// <summary>
        /// Does nothing here, while Word scrolls the window.
        /// </summary>
        public void SmallScroll(ref object Down, ref object Up, ref object ToRight, ref object ToLeft) { }

        public void ScrollIntoView(object obj, ref object Start) { }
    }

    public class View
    {
        public WdViewType Type = WdViewType.wdPrintView;
    }

    public class Font
    {
        public WdColorIndex ColorIndex = WdColorIndex.wdAuto;
        public int Hidden = 0;
    }

    public class Range
    {
        protected Document doc;
        internal int start, end;

        internal Range(Document document, int s, int e)
        {
            doc = document;
            start = document == null ? 0 : document.Clamp(s);
            end = document == null ? 0 : Math.Max(start, document.Clamp(e));
        }

        public virtual int Start { get { return start; } set { start = doc.Clamp(value); if (end < start) end = start; } }
        public virtual int End { get { return end; } set { end = doc.Clamp(value); if (start > end) start = end; } }

        public virtual string Text
        {
            get { return doc.Text.Substring(Start, End - Start); }
            set { int s = Start; doc.Replace(s, End, value ?? ""); start = s; end = s + (value ?? "").Length; }
        }

        public WdColorIndex HighlightColorIndex = WdColorIndex.wdAuto;

        public void Select() { doc.Application.Selection.SetRange(Start, End); }

        /// <summary>Deletes the range, or Count characters from a collapsed range.</summary>
        public int Delete(ref object Unit, ref object Count)
        {
            // Unit is ignored, so Count always counts characters, unlike Word, which deletes
            // words, sentences or other units.
            int n = Count == null ? 1 : Convert.ToInt32(Count);
            int s = Start, e = End > s ? End : doc.Clamp(s + n);
            doc.Replace(s, e, "");
            start = end = s;
            return e - s;
        }
    }

    public class Selection : Range
    {
        readonly Application app;
        public readonly Font Font = new Font();
        public readonly Find Find;
        public bool Active = true;

        internal Selection(Application application) : base(null, 0, 0)
        {
            app = application;
            Find = new Find(this);
        }

        internal Document Doc { get { return app.ActiveDocument; } }

        public override int Start { get { doc = Doc; return start; } set { doc = Doc; base.Start = value; } }
        public override int End { get { doc = Doc; return end; } set { doc = Doc; base.End = value; } }
        public override string Text { get { doc = Doc; return base.Text; } set { doc = Doc; base.Text = value; } }

        public Range Range { get { return new Range(Doc, Start, End); } }
        public Words Words { get { return new Words(Doc, Start, End); } }
        public Sentences Sentences { get { return new Sentences(Doc, Start); } }

        public void SetRange(int Start, int End)
        {
            doc = Doc;
            start = doc.Clamp(Math.Min(Start, End));
            end = doc.Clamp(Math.Max(Start, End));
        }

        public void WholeStory() { SetRange(0, Doc.text.Length); }

        /// <summary>
        /// Unit is ignored and the selection always goes to the story's start or end, unlike Word,
        /// whose default unit is the line.
        /// </summary>
        public int HomeKey(ref object Unit, ref object Extend) { return Key(0, Extend); }

        public int EndKey(ref object Unit, ref object Extend) { return Key(Doc.text.Length, Extend); }

        int Key(int pos, object extend)
        {
            int old = Start;
            if (Moves(extend)) SetRange(pos == 0 ? 0 : Start, pos == 0 ? End : pos);
            else SetRange(pos, pos);
            return Math.Abs(old - pos);
        }

        static bool Moves(object extend) { return extend != null && Convert.ToInt32(extend) == (int)WdMovementType.wdExtend; }

        public int MoveRight(ref object Unit, ref object Count, ref object Extend) { return Move(Unit, Count, Extend, 1); }

        public int MoveLeft(ref object Unit, ref object Count, ref object Extend) { return Move(Unit, Count, Extend, -1); }

        public int MoveDown(ref object Unit, ref object Count, ref object Extend) { return Move(Unit ?? WdUnits.wdParagraph, Count, Extend, 1); }

        public int MoveUp(ref object Unit, ref object Count, ref object Extend) { return Move(Unit ?? WdUnits.wdParagraph, Count, Extend, -1); }

        /// <summary>Moves the active end by Count units; a plain move first collapses the selection.</summary>
        int Move(object unit, object count, object extend, int dir)
        {
            string t = Doc.Text;
            int n = count == null ? 1 : Convert.ToInt32(count), moved = 0;
            int pos = dir > 0 ? End : Start;
            WdUnits u = unit == null ? WdUnits.wdCharacter : (WdUnits)Convert.ToInt32(unit);
            for (; moved < n; moved++)
            {
                int next = Step(t, pos, dir, u);
                if (next == pos) break;
                pos = next;
            }
            if (Moves(extend))
            {
                if (dir > 0) End = pos; else Start = pos;
            }
            else SetRange(pos, pos);
            return moved;
        }

        static int Step(string t, int pos, int dir, WdUnits unit)
        {
            if (dir > 0 && pos >= t.Length || dir < 0 && pos <= 0) return pos;
            switch (unit)
            {
                case WdUnits.wdWord:
                    return dir > 0 ? Words.NextWordStart(t, pos) : Words.PreviousWordStart(t, pos);
                case WdUnits.wdParagraph:
                // With no layout, a line moves like a paragraph; Word moves by lines as displayed.
                case WdUnits.wdLine:
                    if (dir > 0) { int nl = t.IndexOf('\n', pos); return nl < 0 ? t.Length : nl + 1; }
                    int prev = pos >= 2 ? t.LastIndexOf('\n', pos - 2) : -1;
                    return prev + 1;
                case WdUnits.wdStory:
                    return dir > 0 ? t.Length : 0;
                default:
                    return pos + dir;
            }
        }

        public Range GoTo(ref object What, ref object Which, ref object Count, ref object Name)
        {
            // Only bookmarks are handled and any other item throws, unlike Word, which also goes
            // to fields and other items.
            if (What != null && Convert.ToInt32(What) == (int)WdGoToItem.wdGoToBookmark)
            {
                Bookmark b = Doc.bookmarks[Convert.ToString(Name)];
                SetRange(b.start, b.end);
            }
            else
                throw new ArgumentException("The document has no such item");
            return Range;
        }

        /// <summary>
        /// Uses a string held by the Application, not the system clipboard that Word uses.
        /// </summary>
        public void Copy() { app.clipboard = Text; }

        public void Paste() { Text = app.clipboard; SetRange(End, End); }
    }

    public class Words
    {
        readonly Document doc;
        readonly int start, end;

        internal Words(Document document, int s, int e) { doc = document; start = s; end = e; }

        /// <summary>The first word of the range, with the spaces that follow it.</summary>
        public Range First
        {
            get
            {
                string t = doc.Text;
                int s = start;
                while (s > 0 && IsWordChar(t[s - 1]) && (s >= t.Length || IsWordChar(t[s]))) s--;
                return new Range(doc, s, NextWordStart(t, s));
            }
        }

        internal static bool IsWordChar(char c) { return char.IsLetterOrDigit(c) || c == '\'' || c == '’' || c == '_'; }

        internal static int NextWordStart(string t, int pos)
        {
            if (pos >= t.Length) return pos;
            if (IsWordChar(t[pos])) while (pos < t.Length && IsWordChar(t[pos])) pos++;
            else if (t[pos] != ' ') pos++;
            while (pos < t.Length && t[pos] == ' ') pos++;
            return pos;
        }

        internal static int PreviousWordStart(string t, int pos)
        {
            while (pos > 0 && t[pos - 1] == ' ') pos--;
            if (pos > 0 && IsWordChar(t[pos - 1])) while (pos > 0 && IsWordChar(t[pos - 1])) pos--;
            else if (pos > 0) pos--;
            return pos;
        }
    }

    public class Sentences
    {
        readonly Document doc;
        readonly int at;

        internal Sentences(Document document, int pos) { doc = document; at = pos; }

        /// <summary>The sentence at the position: from after the previous end mark to after its own, with the spaces that follow.</summary>
        public Range First
        {
            get
            {
                string t = doc.Text;
                int s = at;
                while (s > 0 && ".!?\n".IndexOf(t[s - 1]) < 0) s--;
                while (s < t.Length && t[s] == ' ') s++;
                int e = Math.Max(s, at);
                while (e < t.Length && ".!?\n".IndexOf(t[e]) < 0) e++;
                if (e < t.Length) e++;
                while (e < t.Length && t[e] == ' ') e++;
                return new Range(doc, s, e);
            }
        }
    }

    public class Bookmark
    {
        readonly Document doc;
        public readonly string Name;
        internal int start, end;

        internal Bookmark(Document document, string name, int s, int e) { doc = document; Name = name; start = s; end = e; }

        public Range Range { get { return new Range(doc, start, end); } }

        public void Delete() { doc.bookmarks.list.Remove(this); }
    }

    public class Bookmarks : IEnumerable<Bookmark>
    {
        readonly Document doc;
        internal readonly List<Bookmark> list = new List<Bookmark>();

        internal Bookmarks(Document document) { doc = document; }

        public int Count { get { return list.Count; } }

        public bool Exists(string Name) { return list.Any(b => string.Equals(b.Name, Name, StringComparison.OrdinalIgnoreCase)); }

        public Bookmark this[object Index]
        {
            get
            {
                // A number is read as a name here, while Word takes it as a position in the
                // collection.
                Bookmark b = list.FirstOrDefault(x => string.Equals(x.Name, Convert.ToString(Index), StringComparison.OrdinalIgnoreCase));
                if (b == null) throw new ArgumentException("The requested member of the collection does not exist.");
                return b;
            }
        }

        /// <summary>Adds a bookmark over the range, or replaces the one of that name.</summary>
        public Bookmark Add(string Name, ref object Range)
        {
            Range r = (Range)Range;
            list.RemoveAll(x => string.Equals(x.Name, Name, StringComparison.OrdinalIgnoreCase));
            var b = new Bookmark(doc, Name, r.Start, r.End);
            list.Add(b);
            return b;
        }

        public IEnumerator<Bookmark> GetEnumerator() { return list.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
    }

    public class Table
    {
        readonly Document doc;
        internal int start, end;

        internal Table(Document document, int s, int e) { doc = document; start = s; end = e; }

        public Range Range { get { return new Range(doc, start, end); } }

        public void Select() { doc.Application.Selection.SetRange(start, end); }
    }

    public class Tables
    {
        readonly Document doc;
        internal readonly List<Table> list = new List<Table>();

        internal Tables(Document document) { doc = document; }

        public int Count { get { return list.Count; } }

        /// <summary>Tables are numbered from 1, as in Word.</summary>
        public Table this[int Index] { get { return list[Index - 1]; } }

        /// <summary>Makes the range a table; its text stays as it is.</summary>
        public Table Add(Range Range, int NumRows, int NumColumns)
        {
            // NumRows and NumColumns are ignored and only the offsets are recorded, unlike Word,
            // which builds the cells.
            var t = new Table(doc, Range.Start, Range.End);
            list.Add(t);
            return t;
        }
    }

    public class Dialogs
    {
        readonly Application app;

        internal Dialogs(Application application) { app = application; }

        /// <summary>
        /// The index is ignored: every request gives the summary info dialog.
        /// </summary>
        public Dialog this[WdWordDialog Index] { get { return new SummaryInfoDialog(app.ActiveDocument); } }
    }

    /// <summary>A built-in dialog, as the interop declares it: its own settings are reached late-bound.</summary>
    public interface Dialog
    {
        void Execute();
    }

    /// <summary>The File Summary Info dialog: Title and KeyWords of the document, applied by Execute.</summary>
    public class SummaryInfoDialog : Dialog
    {
        readonly Document doc;

        internal SummaryInfoDialog(Document document)
        {
            doc = document;
            Title = document.title;
            KeyWords = document.keyWords;
        }

        public string Title { get; set; }
        public string KeyWords { get; set; }

        public void Execute()
        {
            doc.title = Title;
            doc.keyWords = KeyWords;
        }
    }

    public class Find
    {
        readonly Selection sel;
        public bool Found;

        internal Find(Selection selection) { sel = selection; }

        public void ClearFormatting() { }

        static bool Flag(object o) { return o != null && Convert.ToBoolean(o); }

        /// <summary>Word's wildcards as a regular expression: &lt; and &gt; word start and end, [..] and [!..] a set, * any text, ? one character, @ one or more.</summary>
        internal static string WildcardsToRegex(string w)
        {
            var r = new StringBuilder();
            for (int i = 0; i < w.Length; i++)
            {
                char c = w[i];
                switch (c)
                {
                    case '<': r.Append(@"\b(?=\w)"); break;
                    case '>': r.Append(@"\b(?<=\w)"); break;
                    case '*': r.Append(".*?"); break;
                    case '?': r.Append('.'); break;
                    case '@': r.Append('+'); break;
                    case '[':
                        int close = w.IndexOf(']', i + 1);
                        string set = w.Substring(i + 1, close - i - 1);
                        r.Append('[').Append(set.StartsWith("!") ? "^" + Regex.Escape(set.Substring(1)) : Regex.Escape(set).Replace(@"\-", "-")).Append(']');
                        i = close;
                        break;
                    case '{':
                        int end = w.IndexOf('}', i);
                        r.Append(w.Substring(i, end - i + 1).Replace(';', ','));
                        i = end;
                        break;
                    case '\\':
                        r.Append(Regex.Escape(w[++i].ToString()));
                        break;
                    default:
                        r.Append(Regex.Escape(c.ToString()));
                        break;
                }
            }
            return r.ToString();
        }

        public bool Execute(ref object FindText, ref object MatchCase, ref object MatchWholeWord, ref object MatchWildcards,
            ref object MatchSoundsLike, ref object MatchAllWordForms, ref object Forward, ref object Wrap, ref object Format,
            ref object ReplaceWith, ref object Replace, ref object MatchKashida, ref object MatchDiacritics,
            ref object MatchAlefHamza, ref object MatchControl)
        {
            Document doc = sel.Doc;
            string what = Convert.ToString(FindText);
            string pattern = Flag(MatchWildcards) ? WildcardsToRegex(what)
                           : (Flag(MatchWholeWord) ? @"\b" + Regex.Escape(what) + @"\b" : Regex.Escape(what));
            var options = Flag(MatchWildcards) || Flag(MatchCase) ? RegexOptions.None : RegexOptions.IgnoreCase;
            var regex = new Regex(pattern, options);
            bool forward = Forward == null || Flag(Forward);
            // wdFindAsk acts as wdFindStop without a prompt, and MatchSoundsLike,
            // MatchAllWordForms, Format and the script options are ignored, unlike Word.
            bool wrap = Wrap != null && Convert.ToInt32(Wrap) == (int)WdFindWrap.wdFindContinue;
            int mode = Replace == null ? 0 : Convert.ToInt32(Replace);
            string with = Convert.ToString(ReplaceWith ?? "");
            Found = false;
            if (what.Length == 0) return false;

            if (mode == (int)WdReplace.wdReplaceAll)
            {
                int from = wrap ? 0 : (forward ? sel.Start : 0), to = wrap || forward ? doc.text.Length : sel.End;
                string part = doc.Text.Substring(from, to - from);
                int count = 0;
                string replaced = regex.Replace(part, m => { count++; return with; });
                if (count > 0) doc.Replace(from, to, replaced);
                return Found = count > 0;
            }

            Match hit = Next(regex, doc.Text, forward, forward ? sel.End : sel.Start, wrap);
            if (hit == null) return false;
            sel.SetRange(hit.Index, hit.Index + hit.Length);
            if (mode == (int)WdReplace.wdReplaceOne) sel.Text = with;
            return Found = true;
        }

        static Match Next(Regex regex, string text, bool forward, int from, bool wrap)
        {
            List<Match> all = regex.Matches(text).Cast<Match>().Where(m => m.Length > 0).ToList();
            Match hit = forward ? all.FirstOrDefault(m => m.Index >= from) : all.LastOrDefault(m => m.Index + m.Length <= from);
            if (hit == null && wrap)
                hit = forward ? all.FirstOrDefault() : all.LastOrDefault();
            return hit;
        }
    }
}
