namespace EmbeddedBrowser
{
    /// <summary>
    /// The first field of each WM_COPYDATA message (code 1234) between the board program and
    /// FormBrowser, in both directions. Values are implicit from declaration order, starting at
    /// zero (the order of FormBrowser's former TMSP_MSG_* codes); both processes must agree on
    /// them, so members are not inserted or reordered.
    /// </summary>
    public enum Req
    {
        Req_ShowBrowser,            // to FormBrowser: show it again after Req_Done
        Req_Resize,                 // to FormBrowser: x, y, width, height
        Req_PosChange,              // not handled by FormBrowser
        Req_FullScreen,             // not handled by FormBrowser
        Req_ExitWebBrowser,         // from FormBrowser: url to leave for ("" on Escape)
        Req_Home,
        Req_Back,
        Req_Next,
        Req_Refresh,
        Req_Done,                   // to FormBrowser: hide it
        Req_End,                    // to FormBrowser: end it
        Req_CanGoBackChanged,       // from FormBrowser: True or False
        Req_CanGoForwardChanged,    // from FormBrowser: True or False
        Req_DocumentCompleted,      // from FormBrowser: url
        Req_Navigate,               // to FormBrowser: url
        Req_Print,                  // to FormBrowser: image file to save the page to
        Req_BeforeNavigate,         // from FormBrowser: url
        Req_Navigated,              // from FormBrowser: url, browser url
        Req_ProgressChanged,        // from FormBrowser: current, maximum
        Req_DownloadBegin,
        Req_DownloadComplete,
        Req_Version,                // from FormBrowser: log lines (its version, script errors)
        Req_ShowMessage,            // from FormBrowser: hwnd, text, caption, MB_* type; the reply is the ID* result
    }
}
