/*
 * Declares only void delegate types, each mirroring the signature of an entry point that takes raw
 * pointers and ints and no managed strings or objects, and nothing in this file invokes or binds
 * them. Text moves through an IntPtr paired, in most signatures, with an int length or buffer
 * size, and values coming back arrive through ref int parameters. Flags, counts, positions and
 * colours all travel as plain 32-bit ints.
 */
using System;
using System.Windows.Forms;

namespace TryAddin
{
    public delegate void ActivateDelegate();
    /// <summary>
    /// Unlike most pointer parameters here, lpVer has no length beside it, so this signature cannot
    /// carry the capacity of the buffer it points to.
    /// </summary>
    public delegate void ApplicationInformationDelegate(IntPtr lpVer, int nInfo);
    public delegate void AtEndOfDocumentDelegate(ref int bAtEnd);
    public delegate void AtStartOfDocumentDelegate(ref int bAtStart);
    public delegate void CharLeftDelegate();
    public delegate void CharRightDelegate();
    /// <summary>
    /// Each bookmark is a separate pointer with its own length, so the two names need not be the
    /// same size, and the comparison outcome is written into nResult.
    /// </summary>
    public delegate void CmpBookMarksDelegate(IntPtr lpBookmark1, int nLength1, IntPtr lpBookmark2, int nLength2, ref int nResult);
    public delegate void DeleteBookMark1Delegate(IntPtr lpBookmark, int nLength);
    public delegate void EditClearDelegate(int nCountClear);
    public delegate void EditCopyDelegate();
    public delegate void EditFindDelegate(IntPtr lpStr, int nLength, int wMask);
    public delegate void EditFindFoundDelegate(ref int lpFound);
    public delegate void EditGoToDelegate(IntPtr lpBookMark, int nLength);
    public delegate void EditGoToDestDelegate(IntPtr lpItem, int nLength);
    public delegate void EditPasteDelegate();
    /// <summary>
    /// The find and replace texts each carry their own length; wMask and wFlags are passed through
    /// as plain ints with no meaning fixed by this declaration.
    /// </summary>
    public delegate void EditReplaceDelegate(IntPtr lpFindStr, int nFindLength, IntPtr lpReplaceStr, int nReplaceLength, int wMask, int wFlags);
    public delegate void EndOfDocumentDelegate(int nFlag);
    public delegate void ExistingBookMarkDelegate(IntPtr lpBuffer, int nLength, ref int nFlagExists);
    public delegate void FileCloseDelegate(int nCloseFlag);
    /// <summary>
    /// nBufLength is the only bound the callee gets for strFileName, so it must not exceed the
    /// memory actually allocated behind that pointer.
    /// </summary>
    public delegate void FileNameDelegate(IntPtr strFileName, int nBufLength, int nNumber);
    public delegate void FileNewDelegate(IntPtr lpStr, int nLength);
    public delegate void FileSummaryInfoDelegate(IntPtr Title, int nTLength, IntPtr KeyWords, int nKWLength);
    public delegate void FindHeadingDelegate(int nStartPos, int nHeadValue, ref int bFound);
    public delegate void FindPatternDelegate(IntPtr lpStr, int nLength, int fTowardsBegin, int fMatchCase);
    public delegate void GetApplicationLanguageDelegate(ref int wLang);
    public delegate void GetHwndDelegate(ref int lpHWND);
    public delegate void GetScreenUpdatingDelegate(ref int bUpdating);
    public delegate void GetSelEndPosDelegate(ref int nEndPos);
    public delegate void GetSelStartPosDelegate(ref int nStartPos);
    /// <summary>
    /// One buffer size and two positions travel together here, so a caller must size lpStr to hold
    /// the span from nStart to nEnd as the callee writes it.
    /// </summary>
    public delegate void GetTextDelegate(IntPtr lpStr, int nBufSize, int nStart, int nEnd);
    public delegate void GetViewModeDelegate(ref int nViewMode);
    public delegate void HiddenDelegate(int nFlagHidden);
    public delegate void ParaDownDelegate(int nCount, int fSelect);
    public delegate void ParaUpDelegate(int nCount, int fSelect);
    public delegate void PrintMessageDelegate(IntPtr lpString, int nLength);
    /// <summary>
    /// Boolean flags are passed as int, presumably nonzero meaning true.
    /// </summary>
    public delegate void ScreenUpdatingDelegate(int bUpdating);
    public delegate void SelectAllDelegate();
    public delegate void SelectCurWordDelegate();
    public delegate void SelectCurrentSentenceDelegate();
    /// <summary>
    /// The callee writes into unmanaged memory at lpBuffer, so nBufSize must give the buffer's real
    /// capacity; a larger value lets the write run past it.
    /// </summary>
    public delegate void SelectionTextDelegate(IntPtr lpBuffer, int nBufSize);
    /// <summary>
    /// Int32 is the same type as int, so colours pass exactly like the other integer parameters.
    /// </summary>
    public delegate void SetBkColorDelegate(Int32 wColor);
    public delegate void SetCharColorDelegate(Int32 wColor);
    public delegate void SetDocumentDirtyDelegate(int bDirty);
    public delegate void SetSelRangeDelegate(int nStart, int nEnd);
    public delegate void SetStartOfBookMarkDelegate(IntPtr lpBookmark1, int nLength1, IntPtr lpBookmark2, int nLength2);
    public delegate void SetViewModeDelegate(int nMode);
    public delegate void StartOfDocumentDelegate(int nFlag);
    /// <summary>
    /// The result comes back through nRetCode instead of a return value, so callers must pass an
    /// initialised variable.
    /// </summary>
    public delegate void TableSelectTableDelegate(ref int nRetCode);
    public delegate void ToolsProtectDocumentDelegate();
    public delegate void ToolsUnProtectDocumentDelegate();
    public delegate void WaitCursorDelegate(int nFlag);
    /// <summary>
    /// lpBuffer comes without any size argument, so this signature gives the callee no limit for
    /// writing into it.
    /// </summary>
    public delegate void WindowNameDelegate(IntPtr lpBuffer);
}
