// Stands in for the Microsoft.mshtml interop assembly: the element, style and DOM-node interfaces of
// IE's DOM (mshtml.idl) that 004's ExtendedBrowser and 011's HtmlXmlConverter call. Only the called
// members are declared; they are dispatch interfaces with the real interface IDs and DISPIDs
// (mshtmdid.h), so a cast of an IE element queries the real interface and each call goes through
// IDispatch::Invoke. The collections enumerate through DISPID_NEWENUM, as the interop assembly does.
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.CustomMarshalers;

namespace mshtml
{
    [ComImport, Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement
    {
        [DispId(-2147417610)]
        object getAttribute(string strAttributeName, int lFlags);

        [DispId(-2147417108)]
        string tagName { get; }

        [DispId(-2147418104)]
        IHTMLElement parentElement { get; }

        [DispId(-2147418038)]
        IHTMLStyle style { get; }

        [DispId(-2147417094)]
        object document { get; }

        [DispId(-2147417086)]
        string innerHTML { set; }

        [DispId(-2147417084)]
        string outerHTML { get; }
    }

    [ComImport, Guid("3050F25E-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLStyle
    {
        [DispId(-2147413013)]
        string cssText { get; }
    }

    [ComImport, Guid("3050F5DA-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDOMNode
    {
        [DispId(-2147417066)]
        int nodeType { get; }

        [DispId(-2147417063)]
        object childNodes { get; }

        [DispId(-2147417062)]
        object attributes { get; }

        [DispId(-2147417037)]
        object nodeValue { get; }
    }

    [ComImport, Guid("3050F4B0-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDOMAttribute
    {
        [DispId(1000)]
        string nodeName { get; }

        [DispId(1001)]
        bool specified { get; }

        [DispId(1002)]
        object nodeValue { get; }
    }

    [ComImport, Guid("3050F4C3-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLAttributeCollection : IEnumerable
    {
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(EnumeratorToEnumVariantMarshaler))]
        new IEnumerator GetEnumerator();
    }

    [ComImport, Guid("3050F5AB-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDOMChildrenCollection : IEnumerable
    {
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(EnumeratorToEnumVariantMarshaler))]
        new IEnumerator GetEnumerator();
    }

    [ComImport, Guid("3050F240-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLImgElement
    {
        [DispId(1003)]
        string src { get; }
    }

    [ComImport, Guid("3050F1DA-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLAnchorElement
    {
        [DispId(0)]
        string href { get; }
    }
}
