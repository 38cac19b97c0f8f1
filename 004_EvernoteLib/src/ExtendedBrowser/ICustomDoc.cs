/*
 * COM interface, found by its GUID and called through IUnknown, that lets a host attach its own
 * IDocHostUIHandler to an MSHTML document.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace ExtendedBrowser
{
    [ComImport()]
    [Guid("3050F3F0-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICustomDoc
    {
        [PreserveSig()]
        void SetUIHandler(
            [In, MarshalAs(UnmanagedType.Interface)]
                IDocHostUIHandler theUIHandler);

    }
}
