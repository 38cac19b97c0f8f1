// Stands in for the Microsoft.mshtml interop assembly: the POINT and RECT structures of mshtml.idl,
// used by the IDocHostUIHandler declaration in 004's ExtendedBrowser.
using System.Runtime.InteropServices;

namespace mshtml
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct tagPOINT
    {
        public int x;
        public int y;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct tagRECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
