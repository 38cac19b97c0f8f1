// Stands in for the Microsoft.mshtml interop assembly: the document, window, frame and selection
// interfaces of IE's DOM (mshtml.idl) that 011's IxteTo calls. Only the called members are declared;
// they are dispatch interfaces with the real interface IDs and DISPIDs (mshtmdid.h), so a cast of
// IE's document object queries the real interface and each call goes through IDispatch::Invoke.
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport, Guid("332C4425-26CB-11D0-B483-00C04FD90119"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2
    {
        [DispId(1004)]
        IHTMLElement body { get; }

        [DispId(1012)]
        string title { get; }

        [DispId(1017)]
        IHTMLSelectionObject selection { get; }

        [DispId(1019)]
        IHTMLFramesCollection2 frames { get; }

        [DispId(1025)]
        string url { get; }

        [DispId(1067)]
        IHTMLElement createElement(string eTag);
    }

    [ComImport, Guid("3050F485-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument3
    {
        [DispId(1076)]
        IHTMLDocument2 createDocumentFragment();
    }

    [ComImport, Guid("332C4426-26CB-11D0-B483-00C04FD90119"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLFramesCollection2
    {
        [DispId(0)]
        object item(ref object pvarIndex);

        [DispId(1001)]
        int length { get; }
    }

    [ComImport, Guid("332C4427-26CB-11D0-B483-00C04FD90119"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLWindow2
    {
        [DispId(1151)]
        IHTMLDocument2 document { get; }
    }

    [ComImport, Guid("3050F25A-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLSelectionObject
    {
        [DispId(1001)]
        object createRange();

        [DispId(1004)]
        string type { get; }
    }

    [ComImport, Guid("3050F220-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLTxtRange
    {
        [DispId(1003)]
        string htmlText { get; }

        [DispId(1006)]
        IHTMLElement parentElement();
    }
}
