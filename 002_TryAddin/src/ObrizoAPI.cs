using System;
using System.Windows.Forms;

namespace TryAddin
{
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
    public delegate void WindowNameDelegate(IntPtr lpBuffer);
}
