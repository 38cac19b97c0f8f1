using System;
using System.Windows.Forms;

using System.Security.Cryptography;

namespace FormBrowser
{
    /// <summary>
    /// Field order and types follow the Win32 COPYDATASTRUCT layout passed with WM_COPYDATA;
    /// reordering or resizing fields breaks marshaling across processes.
    /// </summary>
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }

    /// <summary>
    /// Values are implicit from declaration order, starting at zero; inserting or reordering
    /// members shifts codes both processes must agree on.
    /// </summary>
    enum TMSP_MSG
    {
        TMSP_MSG_RESTART,
        TMSP_MSG_SIZECHANGE,
        TMSP_MSG_POSCHANGE,
        TMSP_MSG_FULLSCREEN,
        TMSP_MSG_EXITSCREEN,
        TMSP_MSG_HOME,
        TMSP_MSG_BACK,
        TMSP_MSG_NEXT,
        TMSP_MSG_REFRESH,
        TMSP_MSG_DONE,
        TMSP_MSG_EXIT,
        TMSP_MSG_BACK_ISENABLE,
        TMSP_MSG_NEXT_ISENABLE,
        TMSP_MSG_DOCUMENTCOMPLETED,
        TMSP_MSG_NAVIGATE_URL,
        TMSP_MSG_PRINT,
        TMSP_MSG_NAVIGATING,
        TMSP_MSG_NAVIGATED,
        TMSP_MSG_PROGRESS,
        TMSP_MSG_DOWNLOAD_BEGIN,
        TMSP_MSG_DOWNLOAD_COMPLETE,
        TMSP_MSG_BROWSER_LOG,
        TMSP_MSG_BROWSER_SHOW_MESSAGE,
    }
}
