/*
 * Exposes Word automation to native code as a table of callbacks. CreateDelegates fills a 63-slot
 * array of function pointers, and each filled slot is bound to a static method that acts on the
 * running Word instance through Globals.ThisAddIn.Application. Native code passes strings in as
 * UTF-16 pointers with explicit lengths. It gets results back through ref ints or as characters
 * copied into buffers it supplies. Many callbacks act on the shared Selection or ActiveDocument,
 * so their effect depends on earlier calls: EditFindFound reports the last find, and SetSelRange
 * sets the range that later calls use.
 */
using System;
using System.Linq;
using Microsoft.Office.Core;
using System.Runtime.InteropServices;
using Microsoft.Office.Tools.Word;
using Microsoft.Office.Interop.Word;

namespace TryAddin
{
    partial class Annotation
    {
        /// <summary>
        /// Both arguments are raw pointers, so GetHwnd can pass IntPtr.Zero as the class name and a
        /// BSTR pointer as the title. The handle comes back as an int, and it is zero when no
        /// top-level window matches.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindowW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int FindWindow(IntPtr className, IntPtr windowName);

        /// <summary>
        /// Used by GetHwnd as a fallback: the handle of the window with keyboard focus on the
        /// calling thread, returned as an int.
        /// </summary>
        [DllImport("User32.Dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetFocus();

        /// <summary>
        /// Keeps alive the delegates whose function pointers CreateDelegates hands out. A pointer
        /// stays callable only while its delegate is reachable, so this field must live as long as
        /// native code may call through the table.
        /// </summary>
        private Delegate[] CallBackDelegate;

        /// <summary>
        /// Builds the callback table that native code indexes by slot number. Slots never assigned,
        /// such as 4, 12, 0x11, 0x27 to 0x2a and 62, stay IntPtr.Zero in the returned array. Slots
        /// 0 and 3 both reach GetApplicationLanguage through separate delegate instances. Calling
        /// this again replaces CallBackDelegate, after which the earlier delegates can be
        /// collected, so pointers from an earlier call must not be used.
        /// </summary>
        public IntPtr[] CreateDelegates()
        {
            IntPtr[] pointers = new IntPtr[63];
            this.CallBackDelegate = new Delegate[63];
            this.CallBackDelegate[0] = new GetApplicationLanguageDelegate(Annotation.GetApplicationLanguage);
            this.CallBackDelegate[1] = new ActivateDelegate(Annotation.Activate);
            this.CallBackDelegate[2] = new ApplicationInformationDelegate(Annotation.ApplicationInformation);
            this.CallBackDelegate[3] = new GetApplicationLanguageDelegate(Annotation.GetApplicationLanguage);
            this.CallBackDelegate[5] = new AtStartOfDocumentDelegate(Annotation.AtStartOfDocument);
            this.CallBackDelegate[6] = new AtEndOfDocumentDelegate(Annotation.AtEndOfDocument);
            this.CallBackDelegate[7] = new SetBkColorDelegate(Annotation.SetBkColor);
            this.CallBackDelegate[8] = new SetCharColorDelegate(Annotation.SetCharColor);
            this.CallBackDelegate[9] = new CharLeftDelegate(Annotation.CharLeft);
            this.CallBackDelegate[10] = new CharRightDelegate(Annotation.CharRight);
            this.CallBackDelegate[11] = new CmpBookMarksDelegate(Annotation.CmpBookMarks);
            this.CallBackDelegate[13] = new DeleteBookMark1Delegate(Annotation.DeleteBookMark1);
            this.CallBackDelegate[14] = new EditClearDelegate(Annotation.EditClear);
            this.CallBackDelegate[15] = new EditCopyDelegate(Annotation.EditCopy);
            this.CallBackDelegate[0x10] = new EditFindDelegate(Annotation.EditFind);
            this.CallBackDelegate[0x12] = new EditFindFoundDelegate(Annotation.EditFindFound);
            this.CallBackDelegate[0x13] = new EditGoToDelegate(Annotation.EditGoTo);
            this.CallBackDelegate[20] = new EditGoToDestDelegate(Annotation.EditGoToDest);
            this.CallBackDelegate[0x15] = new EditPasteDelegate(Annotation.EditPaste);
            this.CallBackDelegate[0x16] = new EditReplaceDelegate(Annotation.EditReplace);
            this.CallBackDelegate[0x17] = new SelectAllDelegate(Annotation.SelectAll);
            this.CallBackDelegate[0x18] = new EndOfDocumentDelegate(Annotation.EndOfDocument);
            this.CallBackDelegate[0x19] = new ExistingBookMarkDelegate(Annotation.ExistingBookMark);
            this.CallBackDelegate[0x1a] = new FileNameDelegate(Annotation.FileName);
            this.CallBackDelegate[0x1b] = new FileCloseDelegate(Annotation.FileClose);
            this.CallBackDelegate[0x1c] = new FileNewDelegate(Annotation.FileNew);
            this.CallBackDelegate[0x1d] = new FileSummaryInfoDelegate(Annotation.FileSummaryInfo);
            this.CallBackDelegate[30] = new FindHeadingDelegate(Annotation.FindHeading);
            this.CallBackDelegate[0x1f] = new FindPatternDelegate(Annotation.FindPattern);
            this.CallBackDelegate[0x20] = new GetHwndDelegate(Annotation.GetHwnd);
            this.CallBackDelegate[0x21] = new GetScreenUpdatingDelegate(Annotation.GetScreenUpdating);
            this.CallBackDelegate[0x22] = new GetSelStartPosDelegate(Annotation.GetSelStartPos);
            this.CallBackDelegate[0x23] = new GetSelEndPosDelegate(Annotation.GetSelEndPos);
            this.CallBackDelegate[0x24] = new GetTextDelegate(Annotation.GetText);
            this.CallBackDelegate[0x25] = new GetViewModeDelegate(Annotation.GetViewMode);
            this.CallBackDelegate[0x26] = new HiddenDelegate(Annotation.Hidden);
            this.CallBackDelegate[0x2b] = new ParaDownDelegate(Annotation.ParaDown);
            this.CallBackDelegate[0x2c] = new ParaUpDelegate(Annotation.ParaUp);
            this.CallBackDelegate[0x2d] = new PrintMessageDelegate(Annotation.PrintMessage);
            this.CallBackDelegate[0x30] = new ScreenUpdatingDelegate(Annotation.ScreenUpdating);
            this.CallBackDelegate[0x31] = new SelectCurrentSentenceDelegate(Annotation.SelectCurrentSentence);
            this.CallBackDelegate[50] = new SelectCurWordDelegate(Annotation.SelectCurWord);
            this.CallBackDelegate[0x33] = new SelectionTextDelegate(Annotation.SelectionText);
            this.CallBackDelegate[0x34] = new SetDocumentDirtyDelegate(Annotation.SetDocumentDirty);
            this.CallBackDelegate[0x35] = new SetSelRangeDelegate(Annotation.SetSelRange);
            this.CallBackDelegate[0x36] = new SetStartOfBookMarkDelegate(Annotation.SetStartOfBookMark);
            this.CallBackDelegate[0x37] = new StartOfDocumentDelegate(Annotation.StartOfDocument);
            this.CallBackDelegate[0x38] = new SetViewModeDelegate(Annotation.SetViewMode);
            this.CallBackDelegate[0x39] = new TableSelectTableDelegate(Annotation.TableSelectTable);
            this.CallBackDelegate[0x3a] = new ToolsProtectDocumentDelegate(Annotation.ToolsProtectDocument);
            this.CallBackDelegate[0x3b] = new ToolsUnProtectDocumentDelegate(Annotation.ToolsUnProtectDocument);
            this.CallBackDelegate[60] = new WaitCursorDelegate(Annotation.WaitCursor);
            this.CallBackDelegate[0x3d] = new WindowNameDelegate(Annotation.WindowName);
            // The loop covers indexes 0 to 61. Null slots are skipped because
            // GetFunctionPointerForDelegate throws on a null delegate.
            for (int i = 0; i < 0x3e; i++)
            {
                if (this.CallBackDelegate[i] != null)
                {
                    pointers[i] = Marshal.GetFunctionPointerForDelegate(this.CallBackDelegate[i]);
                }
            }
            return pointers;
        }
        /// <summary>
        /// Writes the integer value of Word's MsoLanguageID user-interface language into the
        /// caller's int.
        /// </summary>
        public static void GetApplicationLanguage(ref int wLang)
        {
            wLang = Convert.ToInt32(Globals.ThisAddIn.Application.Language);
        }

        /// <summary>
        /// Reads nLength UTF-16 characters from lpStr and runs one search on the selection with no
        /// replacement. The wMask bits are: 1 forward, 2 whole word, 4 match case, 8 wildcards,
        /// 0x10 sounds-like, 0x40 match formatting, and 0x80 wrap around instead of stopping. For
        /// example, 0x85 searches forward, case-sensitive and wrapping. A hit moves the selection
        /// onto the match, and EditFindFound reports the outcome.
        /// </summary>
        public static void EditFind(IntPtr lpStr, int nLength, int wMask)
        {
            string strFind = Marshal.PtrToStringUni(lpStr, nLength);
            object findText = strFind;
            object falseVal = false;
            object replaceWith = "";
            object forward = ((wMask & 1) != 0);
            object findWrap = ((wMask & 0x80) == 0) ? WdFindWrap.wdFindStop : WdFindWrap.wdFindContinue;
            object format = ((wMask & 0x40) != 0);
            object matchWildcards = ((wMask & 8) != 0);
            object wholeWord = (wMask & 2) != 0;
            object soundsLike = (wMask & 0x10) != 0;
            object matchCase = (wMask & 4) != 0;
            object rep = WdReplace.wdReplaceNone;
            // Arguments follow Find.Execute's positional order. falseVal fills all-word-forms and
            // the four trailing script-specific options.
            Globals.ThisAddIn.Application.Selection.Find.Execute(ref findText, ref matchCase,
                ref wholeWord, ref matchWildcards, ref soundsLike,
                ref falseVal, ref forward, ref findWrap, ref format, ref replaceWith, ref rep, ref falseVal, ref falseVal,
                ref falseVal, ref falseVal);
        }

        /// <summary>
        /// Reads Found from the selection's shared Find object, so it reflects whichever of
        /// EditFind, EditReplace or FindPattern ran last: 1 for a match, 0 otherwise.
        /// </summary>
        public static void EditFindFound(ref int lpFound)
        {
            lpFound = Globals.ThisAddIn.Application.Selection.Find.Found ? 1 : 0;
        }

        /// <summary>
        /// Uses the same wMask search bits as EditFind. A replacement mode is chosen only when a
        /// bit is set in both wMask and wFlags: 0x200 replaces one match, and 0x400 replaces all
        /// and wins when both are present. With wMask 0x201 and wFlags 0, for instance, rep stays
        /// wdReplaceNone and the call only finds.
        /// </summary>
        public static void EditReplace(IntPtr lpFindStr, int nFindLength, IntPtr lpReplaceStr, int nReplaceLength, int wMask, int wFlags)
        {
            string strFind = Marshal.PtrToStringUni(lpFindStr, nFindLength);
            string strReplace = Marshal.PtrToStringUni(lpReplaceStr, nReplaceLength);
            object findText = strFind;
            object falseVal = false;
            object forward = ((wMask & 1) != 0);
            object findWrap = ((wMask & 0x80) == 0) ? WdFindWrap.wdFindStop : WdFindWrap.wdFindContinue;
            object format = ((wMask & 0x40) != 0);
            object matchWildcards = ((wMask & 8) != 0);
            object wholeWord = (wMask & 2) != 0;
            object soundsLike = (wMask & 0x10) != 0;
            object matchCase = (wMask & 4) != 0;
            object rep = WdReplace.wdReplaceNone;
            object replaceWith = strReplace;
            if (((wMask & wFlags) & 0x200) != 0)
            {
                rep = WdReplace.wdReplaceOne;
            }
            if (((wMask & wFlags) & 0x400) != 0)
            {
                rep = WdReplace.wdReplaceAll;
            }
            Globals.ThisAddIn.Application.Selection.Find.Execute(ref findText, ref matchCase, 
                ref wholeWord, ref matchWildcards, ref soundsLike, 
                ref falseVal, ref forward, ref findWrap, ref format, ref replaceWith, ref rep, ref falseVal, ref falseVal,
                ref falseVal, ref falseVal);
        }

        /// <summary>
        /// Creates a new visible blank document from the template path read from lpStr. Passing
        /// newTemplate as false makes the result a document rather than a template.
        /// </summary>
        public static void FileNew(IntPtr lpStr, int nLength)
        {
            object oTemplate = Marshal.PtrToStringUni(lpStr, nLength);
            object newTemplate = false;
            object visible = true;
            object docType = WdNewDocumentType.wdNewBlankDocument;
            Globals.ThisAddIn.Application.Documents.Add(ref oTemplate, ref newTemplate, ref docType, ref visible);
        }

        /// <summary>
        /// Sets the document's summary Title and KeyWords through Word's built-in summary-info
        /// dialog without displaying it. Dialog fields are not on the typed Dialog interface, so
        /// they are read and written by late-bound InvokeMember. The current values are fetched
        /// first, so a zero length for either string leaves that field as it was. Execute then
        /// applies both values.
        /// </summary>
        public static void FileSummaryInfo(IntPtr Title, int nTLength, IntPtr KeyWords, int nKWLength)
        {
            string strTitle = "";
            string strKeyWords = "";
            Dialog objDialog = Globals.ThisAddIn.Application.Dialogs[WdWordDialog.wdDialogFileSummaryInfo];
            Type dlgType = objDialog.GetType();

            strTitle = (string)dlgType.InvokeMember("Title", System.Reflection.BindingFlags.GetProperty |
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public,
                null, objDialog, null);
            strKeyWords = (string)dlgType.InvokeMember("KeyWords", System.Reflection.BindingFlags.GetProperty |
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public,
                null, objDialog, null);

            if (nTLength > 0)
            {
                strTitle = Marshal.PtrToStringUni(Title, nTLength);
            }

            if (nKWLength > 0)
            {
                strKeyWords = Marshal.PtrToStringUni(KeyWords, nKWLength);
            }

            dlgType.InvokeMember("Title", System.Reflection.BindingFlags.SetProperty |
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance,
                null, objDialog, new object[] { strTitle });
            dlgType.InvokeMember("KeyWords", System.Reflection.BindingFlags.SetProperty |
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance,
                null, objDialog, new object[] { strKeyWords });
            objDialog.Execute();
        }

        /// <summary>
        /// Writes the active document's full name plus a null into strFileName: Path, a backslash
        /// and Name, or Name alone when Path is empty for an unsaved document. At most nBufLength
        /// characters are copied, and a negative length is clamped to zero. For path C:\a and name
        /// x.docx, nLen is 12, and a buffer of 8 receives C:\a\x.d with no terminator.
        /// </summary>
        public static void FileName(IntPtr strFileName, int nBufLength, int nNumber)
        {
            string strFName;

            if (Globals.ThisAddIn.Application.ActiveDocument.Path != "")
            {
                strFName = Globals.ThisAddIn.Application.ActiveDocument.Path + "\\" +
                           Globals.ThisAddIn.Application.ActiveDocument.Name + "\0";
            }
            else
            {
                strFName = Globals.ThisAddIn.Application.ActiveDocument.Name + "\0";
            }

            int nLen = strFName.Length;
            if (nLen > 0)
            {
                Marshal.Copy(strFName.ToCharArray(), 0, strFileName, Math.Min(Math.Max(nBufLength, 0), nLen));
            }
        }

        /// <summary>
        /// Answers one query chosen by nInfo: 2 gives the Word version string, 3 gives "1" or "0"
        /// for SpecialMode, and 16 gives the product language ID as decimal text. Any other nInfo
        /// writes nothing. The answer and its null terminator are copied into lpVer with no size
        /// argument, so the caller's buffer must be able to hold it.
        /// </summary>
        public static void ApplicationInformation(IntPtr lpVer, int nInfo)
        {
            string strVersion = "";
            if (nInfo == 2)
            {
                strVersion = Globals.ThisAddIn.Application.Version;
            }

            if (nInfo == 3)
            {

                if (Globals.ThisAddIn.Application.SpecialMode)
                {
                    strVersion = "1";
                }
                else
                {
                    strVersion = "0";
                }
            }

            if (nInfo == 16)
            {
                strVersion = Globals.ThisAddIn.Application.get_International(WdInternationalIndex.wdProductLanguageID).ToString();
            }


            if (strVersion.Length > 0)
            {
                Marshal.Copy((strVersion + "\0").ToCharArray(), 0, lpVer, strVersion.Length + 1);
            }
        }

        /// <summary>
        /// Moves the active end one character left with wdExtend, so an existing selection grows or
        /// shrinks instead of collapsing.
        /// </summary>
        public static void CharLeft()
        {
            Object unit = WdUnits.wdCharacter;
            Object Count = 1;
            Object extend = WdMovementType.wdExtend;
            Globals.ThisAddIn.Application.Selection.MoveLeft(ref unit, ref Count, ref extend);
        }

        /// <summary>
        /// Moves one character right with wdMove, which collapses any selection and moves the
        /// insertion point.
        /// </summary>
        public static void CharRight()
        {
            Object unit = WdUnits.wdCharacter;
            Object Count = 1;
            Object extend = WdMovementType.wdMove;
            Globals.ThisAddIn.Application.Selection.MoveRight(ref unit, ref Count, ref extend);
        }

        /// <summary>
        /// Jumps the selection to the bookmark named by the decoded string. Any exception from GoTo
        /// is swallowed, so the callback returns normally to native code.
        /// </summary>
        public static void EditGoTo(IntPtr lpBookMark, int nLength)
        {
            string strBookMark = Marshal.PtrToStringUni(lpBookMark, nLength);
            try
            {
                Object name = strBookMark;
                Object What = WdGoToItem.wdGoToBookmark;
                Object which = null;
                Object count = null;
                Globals.ThisAddIn.Application.Selection.GoTo(ref What, ref which, ref count, ref name);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Goes to a field, passing the decoded string as GoTo's Name argument. Unlike EditGoTo,
        /// exceptions here propagate out of the callback.
        /// </summary>
        public static void EditGoToDest(IntPtr lpItem, int nLength)
        {
            object strItem = Marshal.PtrToStringUni(lpItem, nLength);
            Object What = WdGoToItem.wdGoToField;
            Object which = null;
            Object count = null;
            Globals.ThisAddIn.Application.Selection.GoTo(ref What, ref which, ref count, ref strItem);
        }

        /// <summary>
        /// Extends the selection over the whole current story.
        /// </summary>
        public static void SelectAll()
        {
            Globals.ThisAddIn.Application.Selection.WholeStory();

        }

        /// <summary>
        /// Goes to the start of the story. An nFlag equal to wdMove (0) collapses the selection
        /// there, and any other value, such as 1, extends the selection from its anchor to the
        /// start.
        /// </summary>
        public static void StartOfDocument(int nFlag)
        {
            Object oExtend = WdMovementType.wdExtend;
            object unit = WdUnits.wdStory;

            if (nFlag == Convert.ToInt32(WdMovementType.wdMove))
            {
                oExtend = WdMovementType.wdMove;
            }
            Globals.ThisAddIn.Application.Selection.HomeKey(ref unit, ref oExtend);
        }

        /// <summary>
        /// Same rule as StartOfDocument, but the target is the end of the story.
        /// </summary>
        public static void EndOfDocument(int nFlag)
        {
            Object oExtend = WdMovementType.wdExtend;

            Object unit = WdUnits.wdStory;

            if (nFlag == Convert.ToInt32(WdMovementType.wdMove))
            {
                oExtend = WdMovementType.wdMove;
            }

            Globals.ThisAddIn.Application.Selection.EndKey(ref unit, ref oExtend);
        }

        /// <summary>
        /// Only 0 selects normal view, and any other value selects print layout.
        /// </summary>
        public static void SetViewMode(int nMode)
        {
            Globals.ThisAddIn.Application.ActiveDocument.ActiveWindow.View.Type = (nMode == 0) ? WdViewType.wdNormalView : WdViewType.wdPrintView;
            return;
        }

        /// <summary>
        /// Returns WdViewType's raw number rather than the 0 or 1 that SetViewMode accepts. After
        /// SetViewMode(0) this yields 1 (wdNormalView), and after SetViewMode(1) it yields 3
        /// (wdPrintView).
        /// </summary>
        public static void GetViewMode(ref int nViewMode)
        {
            nViewMode = (int)Globals.ThisAddIn.Application.ActiveDocument.ActiveWindow.View.Type;
            return;
        }

        /// <summary>
        /// Selects the document's first table; COM collections start at index 1. nRetCode becomes 0
        /// on success and stays 5003 when there is no table or any call throws.
        /// </summary>
        public static void TableSelectTable(ref int nRetCode)
        {
            nRetCode = 5003;
            try
            {
                if (Globals.ThisAddIn.Application.ActiveDocument.Tables.Count > 0)
                {
                    Globals.ThisAddIn.Application.ActiveDocument.Tables[1].Select();
                    nRetCode = 0;
                }

            }
            catch (Exception)
            {
            }
            return;
        }

        public static void WaitCursor(int nFlag)
        {
            return;
        }

        /// <summary>
        /// nStart and nEnd are character positions in the selection's story, in the same units as
        /// GetSelStartPos and GetSelEndPos return.
        /// </summary>
        public static void SetSelRange(int nStart, int nEnd)
        {
            Globals.ThisAddIn.Application.Selection.SetRange(nStart, nEnd);
            return;

        }

        public static void GetSelStartPos(ref int nStartPos)
        {
            nStartPos = Globals.ThisAddIn.Application.Selection.Start;
            return;
        }

        public static void GetSelEndPos(ref int nEndPos)
        {
            nEndPos = Globals.ThisAddIn.Application.Selection.End;
            return;
        }

        public static void FindHeading(int nStartPos, int nHeadValue, ref int bFound)
        {
            string strHeading;
            if (Globals.ThisAddIn.Application.Language == MsoLanguageID.msoLanguageIDRussian)
            {
                strHeading = "Заголовок " + nHeadValue.ToString(); 
            }
            else
            {
                strHeading = "Heading " + nHeadValue.ToString();
            }
            bFound = 0;
            return;
        }

        /// <summary>
        /// Casts wColor to WdColorIndex with no range check and applies it as highlighting to the
        /// selection's range.
        /// </summary>
        public static void SetBkColor(int wColor)
        {
            Globals.ThisAddIn.Application.Selection.Range.HighlightColorIndex = (WdColorIndex)wColor;
            return;
        }

        /// <summary>
        /// Sets the selection's font colour by WdColorIndex number.
        /// </summary>
        public static void SetCharColor(int wColor)
        {
            Globals.ThisAddIn.Application.Selection.Font.ColorIndex = (WdColorIndex)wColor;
            return;
        }

        /// <summary>
        /// Any exception from Copy is swallowed, so native code never sees a failure.
        /// </summary>
        public static void EditCopy()
        {
            try
            {
                Globals.ThisAddIn.Application.Selection.Copy();
            }
            catch (Exception)
            {
            }
            return;
        }

        /// <summary>
        /// Deletes through the selection's Range, passing character units and nCountClear as Word's
        /// Count argument.
        /// </summary>
        public static void EditClear(int nCountClear)
        {
            Object unit = WdUnits.wdCharacter;
            object oCount = nCountClear;
            Globals.ThisAddIn.Application.Selection.Range.Delete(ref unit, ref oCount);
            return;
        }

        /// <summary>
        /// Pastes the clipboard over the selection. Unlike EditCopy, exceptions are not caught
        /// here.
        /// </summary>
        public static void EditPaste()
        {
            Globals.ThisAddIn.Application.Selection.Paste();
            return;
        }

        /// <summary>
        /// Maps the caller's flag through 2 - nCloseFlag before closing the active document. Flag 0
        /// becomes 2 and saves changes, flag 1 stays 1 and prompts the user, and flag 2 becomes 0
        /// and discards changes. Any other flag also discards changes.
        /// </summary>
        public static void FileClose(int nCloseFlag)
        {
            nCloseFlag = 2 - nCloseFlag;
            Object SaveChange = WdSaveOptions.wdDoNotSaveChanges;
            Object OrigForm = WdOriginalFormat.wdOriginalDocumentFormat;
            Object RouteDoc = false;
            if (nCloseFlag == 1)
            {
                SaveChange = WdSaveOptions.wdPromptToSaveChanges;
            }

            if (nCloseFlag == 2)
            {
                SaveChange = WdSaveOptions.wdSaveChanges;
            }
            _Document activeDocument = Globals.ThisAddIn.Application.ActiveDocument;
            activeDocument.Close(ref SaveChange, ref OrigForm, ref RouteDoc);
            return;
        }

        /// <summary>
        /// Gives 1 while Word redraws the screen and 0 otherwise; it pairs with ScreenUpdating.
        /// </summary>
        public static void GetScreenUpdating(ref int bUpdating)
        {
            bUpdating = Globals.ThisAddIn.Application.ScreenUpdating ? 1 : 0;
            return;
        }

        /// <summary>
        /// Any nonzero value turns redrawing on, and only 0 turns it off.
        /// </summary>
        public static void ScreenUpdating(int bUpdating)
        {
            Globals.ThisAddIn.Application.ScreenUpdating = bUpdating != 0;
            return;
        }

        /// <summary>
        /// Saved is the inverse of dirty: a nonzero bDirty marks the document as unsaved, so Word
        /// treats it as changed, and 0 marks it as saved.
        /// </summary>
        public static void SetDocumentDirty(int bDirty)
        {
            Globals.ThisAddIn.Application.ActiveDocument.Saved = bDirty == 0;
            return;
        }

        /// <summary>
        /// Copies the selection text plus a null into lpBuffer, at most nBufSize characters. "abc"
        /// needs 4 characters, so with nBufSize 3 the text arrives without its terminator.
        /// </summary>
        public static void SelectionText(IntPtr lpBuffer, int nBufSize)
        {
            string strText = Globals.ThisAddIn.Application.Selection.Text + "\0";
            Marshal.Copy(strText.ToCharArray(), 0, lpBuffer, Math.Min(nBufSize, strText.Length));
            return;
        }

        /// <summary>
        /// Gives 1 if the active document has a bookmark with the decoded name, and 0 otherwise.
        /// </summary>
        public static void ExistingBookMark(IntPtr lpBuffer, int nLength, ref int nFlagExists)
        {
            string bookMarkName = Marshal.PtrToStringUni(lpBuffer, nLength);
            nFlagExists = Globals.ThisAddIn.Application.ActiveDocument.Bookmarks.Exists(bookMarkName) ? 1 : 0;
            return;
        }

        /// <summary>
        /// Finds Word's top-level window by matching the application caption as the window title.
        /// FindWindowW reads the BSTR as an ordinary wide string up to its first null, and the BSTR
        /// is freed right after the lookup. If no window matches, the window with focus on this
        /// thread is returned instead.
        /// </summary>
        public static void GetHwnd(ref int lpHWND)
        {
            string caption = Globals.ThisAddIn.Application.Caption + "\0";
            IntPtr windowName = Marshal.StringToBSTR(caption);
            lpHWND = FindWindow(System.IntPtr.Zero, windowName);
            Marshal.FreeBSTR(windowName);

            if (lpHWND == 0)
            {
                lpHWND = GetFocus();
            }
            return;
        }

        /// <summary>
        /// Copies the text of the document range from nStart to nEnd, plus a null, into lpStr,
        /// limited to nBufSize characters.
        /// </summary>
        public static void GetText(IntPtr lpStr, int nBufSize, int nStart, int nEnd)
        {

            object intStart = nStart;
            object intEnd = nEnd;
            string strText = Globals.ThisAddIn.Application.ActiveDocument.Range(ref intStart, ref intEnd).Text + "\0";
            if (strText.Length > 0)
            {
                nBufSize = Math.Min(nBufSize, strText.Length);
                Marshal.Copy(strText.ToCharArray(), 0, lpStr, Math.Min(nBufSize, strText.Length));
            }
            return;
        }

        /// <summary>
        /// Any nonzero flag marks the selection's font hidden (1), and 0 makes it visible.
        /// </summary>
        public static void Hidden(int nFlagHidden)
        {
            Globals.ThisAddIn.Application.Selection.Font.Hidden = ((nFlagHidden == 0) ? 0 : 1);
            return;
        }

        /// <summary>
        /// Searches for the pattern starting just beyond the current selection and wraps at the
        /// document end. Going forward (fTowardsBegin 0), the selection first collapses one
        /// character past its anchor; going backward, it collapses one character before its start,
        /// so the current text is not found again. With an Active selection from 10 to 15, a
        /// forward search starts at 16 and a backward one at 9.
        /// </summary>
        public static void FindPattern(IntPtr lpStr, int nLength, int fTowardsBegin, int fMatchCase)
        {
            int startPos = Globals.ThisAddIn.Application.Selection.Start;
            int anchorPos = Globals.ThisAddIn.Application.Selection.Start;
            if (Globals.ThisAddIn.Application.Selection.Active)
            {
                anchorPos = Globals.ThisAddIn.Application.Selection.End;
            }
            if (fTowardsBegin == 0)
            {
                Globals.ThisAddIn.Application.Selection.Start = anchorPos + 1;
                Globals.ThisAddIn.Application.Selection.End = anchorPos + 1;
            }
            else
            {
                Globals.ThisAddIn.Application.Selection.End = startPos - 1;
                Globals.ThisAddIn.Application.Selection.Start = startPos - 1;
            }
            object replaceWith = "";
            object rep = WdReplace.wdReplaceNone;
            object findWrap = WdFindWrap.wdFindContinue;
            object falseVal = false;
            object findText = Marshal.PtrToStringUni(lpStr, nLength);
            object forward = fTowardsBegin == 0;
            string pattern = Marshal.PtrToStringUni(lpStr, nLength);
            object wildcards, matchCase;
            // Wildcard matching is switched on when '[' or '<' appears at any index above zero in
            // the pattern.
            wildcards = pattern.IndexOfAny(new char[] { '[', '<' }) > 0;
            matchCase = (fMatchCase != 0);
            // Removes formatting criteria left on the shared Find object by earlier searches
            // before this one runs.
            Globals.ThisAddIn.Application.Selection.Find.ClearFormatting();
            Globals.ThisAddIn.Application.Selection.Find.Execute(ref findText,
                ref matchCase, ref wildcards, ref wildcards,
                ref falseVal, ref falseVal, ref forward, ref findWrap, ref falseVal,
                ref replaceWith, ref rep, ref falseVal, ref falseVal,
                ref falseVal, ref falseVal);
            return;
        }

        /// <summary>
        /// Selects the word at the selection's start, then trims the trailing spaces Word includes
        /// in a word. For "hello " the loop runs once and ends on "hello". The Start &lt; End test
        /// stops the loop once the selection is empty.
        /// </summary>
        public static void SelectCurWord()
        {
            Globals.ThisAddIn.Application.Selection.Words.First.Select();
            while (Globals.ThisAddIn.Application.Selection.End > Globals.ThisAddIn.Application.Selection.Start &&
                   Globals.ThisAddIn.Application.Selection.Text[Globals.ThisAddIn.Application.Selection.Text.Length - 1] == ' ')
            {
                Globals.ThisAddIn.Application.Selection.End = Globals.ThisAddIn.Application.Selection.End - 1;
            }
            return;
        }

        /// <summary>
        /// Expands the selection to the first sentence it touches.
        /// </summary>
        public static void SelectCurrentSentence()
        {
            Globals.ThisAddIn.Application.Selection.Sentences.First.Select();
            return;
        }

        /// <summary>
        /// Copies the active window caption plus a null into lpBuffer with no size limit. An empty
        /// caption leaves the buffer untouched.
        /// </summary>
        public static void WindowName(IntPtr lpBuffer)
        {
            string caption = Globals.ThisAddIn.Application.ActiveWindow.Caption;
            if (caption.Length > 0)
            {
                caption = caption + "\0";
                Marshal.Copy(caption.ToCharArray(), 0, lpBuffer, caption.Length);
            }
            return;
        }

        public static void ToolsProtectDocument()
        {
            return;
        }

        public static void ToolsUnProtectDocument()
        {
            return;
        }

        /// <summary>
        /// Shows the decoded string on Word's status bar.
        /// </summary>
        public static void PrintMessage(IntPtr lpString, int nLength)
        {
            string strMessage = Marshal.PtrToStringUni(lpString, nLength);
            Globals.ThisAddIn.Application.StatusBar = strMessage;
            return;
        }

        /// <summary>
        /// Moves down nCount paragraphs. An fSelect equal to wdMove (0) moves the insertion point,
        /// and any other value extends the selection.
        /// </summary>
        public static void ParaDown(int nCount, int fSelect)
        {
            Object oExtend = WdMovementType.wdMove;
            if (fSelect != Convert.ToInt32(WdMovementType.wdMove))
            {
                oExtend = WdMovementType.wdExtend;
            }
            object unit = WdUnits.wdParagraph;
            object Count = nCount;
            Globals.ThisAddIn.Application.Selection.MoveDown(ref unit, ref Count, ref oExtend);
            return;
        }

        /// <summary>
        /// Mirrors ParaDown, with the same fSelect rule, but moves up by nCount paragraphs.
        /// </summary>
        public static void ParaUp(int nCount, int fSelect)
        {
            Object oExtend = WdMovementType.wdMove;
            if (fSelect != Convert.ToInt32(WdMovementType.wdMove))
            {
                oExtend = WdMovementType.wdExtend;
            }
            object unit = WdUnits.wdParagraph;
            object Count = nCount;
            Globals.ThisAddIn.Application.Selection.MoveUp(ref unit, ref Count, ref oExtend);
            return;
        }

    }

}
