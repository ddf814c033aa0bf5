/*
 * Gives the caller facts about Word's active document and edits its bookmarks through static
 * methods, each reaching Word through Globals.ThisAddIn. Results come back through ref ints: 1 or
 * 0 for the position checks, and codes for the comparison. Bookmark names arrive as a pointer to
 * UTF-16 text plus its length in characters.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;

namespace TryAddin
{
    partial class Annotation
    {
        public static void Activate()
        {
            Globals.ThisAddIn.Application.ActiveDocument.Activate();
        }

        public static void AtStartOfDocument(ref int bAtStart)
        {
            bAtStart = Globals.ThisAddIn.Application.Selection.Start <= 0 ? 1 : 0;
        }

        public static void AtEndOfDocument(ref int bAtEnd)
        {
            bAtEnd = Globals.ThisAddIn.Application.Selection.End >= Globals.ThisAddIn.Application.ActiveDocument.Content.End ? 1 : 0;
        }

        /// <summary>
        /// Compares the places of two bookmarks: 0 the same, 1 the first lies below the second, 2
        /// above it, 3 below and overlapping, 4 above and overlapping, 13 a bookmark is missing.
        /// </summary>
        public static void CmpBookMarks(IntPtr lpBookmark1, int nLength1, IntPtr lpBookmark2, int nLength2, ref int nResult)
        {
            Bookmarks bookmarks = Globals.ThisAddIn.Application.ActiveDocument.Bookmarks;
            // nLength counts characters, not bytes. Exactly that many UTF-16 units are read, so
            // the name needs no terminating zero.
            string name1 = Marshal.PtrToStringUni(lpBookmark1, nLength1);
            string name2 = Marshal.PtrToStringUni(lpBookmark2, nLength2);
            if (!bookmarks.Exists(name1) || !bookmarks.Exists(name2))
            {
                nResult = 13;
                return;
            }
            Range r1 = bookmarks[name1].Range, r2 = bookmarks[name2].Range;
            // Ranges that only touch do not overlap: r1 = 10..20 and r2 = 20..30 give 2. r1 =
            // 15..25 and r2 = 10..20 give 3. Equal starts with different ends, such as 10..15
            // against 10..20, fall to 4.
            if (r1.Start == r2.Start && r1.End == r2.End)
                nResult = 0;
            else if (r1.Start >= r2.End)
                nResult = 1;
            else if (r1.End <= r2.Start)
                nResult = 2;
            else
                nResult = r1.Start > r2.Start ? 3 : 4;
        }

        public static void DeleteBookMark1(IntPtr lpBookmark, int nLength)
        {
            string name = Marshal.PtrToStringUni(lpBookmark, nLength);
            // A missing bookmark is ignored.
            if (Globals.ThisAddIn.Application.ActiveDocument.Bookmarks.Exists(name))
                Globals.ThisAddIn.Application.ActiveDocument.Bookmarks[name].Delete();
        }

        /// <summary>
        /// Marks the start of the first bookmark with the second one, as an insertion point.
        /// </summary>
        public static void SetStartOfBookMark(IntPtr lpBookmark1, int nLength1, IntPtr lpBookmark2, int nLength2)
        {
            Document doc = Globals.ThisAddIn.Application.ActiveDocument;
            string name1 = Marshal.PtrToStringUni(lpBookmark1, nLength1);
            string name2 = Marshal.PtrToStringUni(lpBookmark2, nLength2);
            // name1 has to exist; unlike DeleteBookMark1, nothing here checks it.
            object start = doc.Bookmarks[name1].Range.Start;
            // Start and end are the same position, so the new bookmark marks a point, not text.
            object range = doc.Range(ref start, ref start);
            doc.Bookmarks.Add(name2, ref range);
        }
    }
}
