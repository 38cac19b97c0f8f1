using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace ExtendedBrowser
{
    /// <summary>
    /// The Guid must equal the MSHTML interface ID, or the browser's query for this interface
    /// fails.
    /// </summary>
    [ComImport()]
    [Guid("3050F6D0-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDocHostUIHandler2: IDocHostUIHandler
    {
        // ------------------------------------------
        ///  <summary>
        ///   IDocHostUIHandler method scriptOverrideKeyPath
        ///  </summary>
        ///  <param name="pchKey">[in] - path of reg key, in HKCU, to find overriding key values
        ///  May be in form "Software\\MyKey\\Toolbar".  Must not be null or empty.</param>
        void GetOverrideKeyPath(
            [In, MarshalAs(UnmanagedType.BStr)] ref string pchKey, uint dw);
    }
}
