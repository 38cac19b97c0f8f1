/*
 * Declares the COM interface through which MSHTML asks its host about context menus, UI,
 * accelerators, drop targets, the external object, URLs and data objects. A host class implements
 * it and registers it with the document, and MSHTML then calls back into managed code for each of
 * these.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ExtendedBrowser
{
    /// <summary>
    /// MSHTML's IDocHostUIHandler, through which the host replaces IE's context menu and UI
    /// (ICustomDoc.SetUIHandler). The methods keep the order of the native vtable; those returning
    /// an HRESULT the host chooses are PreserveSig.
    /// </summary>
    [ComImport()]
    [Guid("BD3F23C0-D43E-11CF-893B-00AA00BDCE1A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDocHostUIHandler
    {
        /// <summary>
        /// With PreserveSig, the returned uint is the HRESULT itself. S_OK from ShowContextMenu
        /// tells MSHTML the host has handled the menu, so MSHTML shows none of its own.
        /// </summary>
        [PreserveSig]
        uint ShowContextMenu(uint dwID, ref mshtml.tagPOINT ppt,
            [MarshalAs(UnmanagedType.IUnknown)] object pcmdtReserved,
            [MarshalAs(UnmanagedType.IDispatch)] object pdispReserved);

        /// <summary>
        /// Without PreserveSig, the managed method returns void. An exception thrown by the
        /// implementation reaches MSHTML as a failing HRESULT.
        /// </summary>
        void GetHostInfo(ref DOCHOSTUIINFO pInfo);

        [PreserveSig]
        uint ShowUI(uint dwID,
            [MarshalAs(UnmanagedType.Interface)] ref object pActiveObject,
            [MarshalAs(UnmanagedType.Interface)] ref object pCommandTarget,
            [MarshalAs(UnmanagedType.Interface)] ref object pFrame,
            [MarshalAs(UnmanagedType.Interface)] ref object pDoc);

        void HideUI();

        void UpdateUI();

        void EnableModeless(int fEnable);

        void OnDocWindowActivate(int fActivate);

        void OnFrameWindowActivate(int fActivate);

        void ResizeBorder(ref mshtml.tagRECT prcBorder, int pUIWindow, int fRameWindow);

        [PreserveSig]
        uint TranslateAccelerator(ref tagMSG lpMsg, ref Guid pguidCmdGroup, uint nCmdID);

        void GetOptionKeyPath([MarshalAs(UnmanagedType.BStr)] ref string pchKey, uint dw);

        [PreserveSig]
        uint GetDropTarget([MarshalAs(UnmanagedType.Interface)] object pDropTarget,
            [MarshalAs(UnmanagedType.Interface)] out object ppDropTarget);

        /// <summary>
        /// ppDispatch is the object that page script reaches as window.external.
        /// </summary>
        [PreserveSig]
        uint GetExternal([MarshalAs(UnmanagedType.IDispatch)] out object ppDispatch);

        [PreserveSig]
        uint TranslateUrl(uint dwTranslate, [MarshalAs(UnmanagedType.BStr)] string pchURLIn,
            [MarshalAs(UnmanagedType.BStr)] ref string ppchURLOut);

        [PreserveSig]
        uint FilterDataObject(IDataObject pDO, out IDataObject ppDORet);
    }
}
