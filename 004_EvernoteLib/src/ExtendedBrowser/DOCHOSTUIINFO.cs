/*
 * Host UI settings structure handed to MSHTML; cbSize holds the size of the struct, and both
 * strings marshal as BSTRs.
 */
using System.Runtime.InteropServices;

namespace ExtendedBrowser
{
    public struct DOCHOSTUIINFO
    {
        public uint cbSize;
        public uint dwFlags;
        public uint dwDoubleClick;
        [MarshalAs(UnmanagedType.BStr)]
        public string pchHostCss;
        [MarshalAs(UnmanagedType.BStr)]
        public string pchHostNS;
    }
}
