using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;
using std;

namespace std {
  [NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
  internal unsafe struct NativeBuffer {
    [SpecialName]
    public static void CopyFrom(NativeBuffer* h, NativeBuffer* p) {
      Module1.aay(h, p);
    }
  }

  [NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
  internal unsafe struct NativeHandle {
    [SpecialName]
    public static void MoveFrom(NativeHandle* h, NativeHandle* p) {
      Module1.afk(h, p);
    }
  }
}

/// <summary>
/// Zooms the page shown by an IE WebBrowser control (optical zoom, as IE's own zoom does). COM is
/// initialized for the creating thread until Dispose.
/// </summary>
public class ZoomWebBrowserClass : IDisposable {
  const string INTERNET_EXPLORER_SERVER = "Internet Explorer_Server";
  const uint SMTO_ABORTIFHUNG = 0x0002;
  const uint OLECMDID_OPTICAL_ZOOM = 63;
  const uint OLECMDEXECOPT_DONTPROMPTUSER = 2;
  static readonly Guid IID_IHTMLDocument2 = new Guid("332C4425-26CB-11D0-B483-00C04FD90119");

  [ComImport, Guid("B722BCCB-4E68-101B-A2BC-00AA00404770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IOleCommandTarget {
    [PreserveSig]
    int QueryStatus(IntPtr pguidCmdGroup, uint cCmds, IntPtr prgCmds, IntPtr pCmdText);
    [PreserveSig]
    int Exec(IntPtr pguidCmdGroup, uint nCmdID, uint nCmdexecopt, ref object pvaIn, ref object pvaOut);
  }

  [DllImport("ole32.dll")]
  static extern int CoInitialize(IntPtr reserved);

  [DllImport("user32.dll", CharSet = CharSet.Unicode)]
  static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

  [DllImport("user32.dll", CharSet = CharSet.Unicode)]
  static extern uint RegisterWindowMessage(string name);

  [DllImport("user32.dll")]
  static extern IntPtr SendMessageTimeout(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam, uint flags, uint timeout, out IntPtr result);

  [DllImport("oleacc.dll")]
  static extern int ObjectFromLresult(IntPtr lResult, ref Guid riid, IntPtr wParam, out IntPtr ppvObject);

  // The document last found, released when the next is found or on Dispose.
  private IntPtr htmlDoc = IntPtr.Zero;

  // COM exists on Windows only; elsewhere (FormBrowser under Mono) there is nothing to initialize.
  static readonly bool HasCom = Environment.OSVersion.Platform == PlatformID.Win32NT;

  public ZoomWebBrowserClass() {
    if (HasCom) {
      CoInitialize(IntPtr.Zero);
    }
  }

  /// <summary>
  /// The IHTMLDocument2 pointer of the page shown in the "Internet Explorer_Server" window under
  /// hwnd (the WebBrowser control), or zero when there is none. It stays valid until the next call
  /// or Dispose.
  /// </summary>
  public IntPtr FindHtmlDoc(int hwnd) {
    ReleaseHtmlDoc();
    IntPtr server = FindDescendant(new IntPtr(hwnd));
    if (server == IntPtr.Zero) {
      return IntPtr.Zero;
    }
    IntPtr lResult;
    SendMessageTimeout(server, RegisterWindowMessage("WM_HTML_GETOBJECT"), IntPtr.Zero, IntPtr.Zero, SMTO_ABORTIFHUNG, 1000, out lResult);
    if (lResult == IntPtr.Zero) {
      return IntPtr.Zero;
    }
    Guid iid = IID_IHTMLDocument2;
    IntPtr doc;
    if (ObjectFromLresult(lResult, ref iid, IntPtr.Zero, out doc) != 0) {
      return IntPtr.Zero;
    }
    htmlDoc = doc;
    return doc;
  }

  /// <summary>
  /// Sets the document's zoom in percent; returns the HRESULT, 0 on success.
  /// </summary>
  public int WebZoom(IntPtr doc, int percent) {
    IOleCommandTarget target = Marshal.GetObjectForIUnknown(doc) as IOleCommandTarget;
    if (target == null) {
      return unchecked((int)0x80004002); // E_NOINTERFACE
    }
    try {
      object zoom = percent;
      object result = null;
      return target.Exec(IntPtr.Zero, OLECMDID_OPTICAL_ZOOM, OLECMDEXECOPT_DONTPROMPTUSER, ref zoom, ref result);
    } finally {
      Marshal.ReleaseComObject(target);
    }
  }

  /// <summary>
  /// Depth first: the direct child first, then each child's subtree.
  /// </summary>
  static IntPtr FindDescendant(IntPtr parent) {
    IntPtr found = FindWindowEx(parent, IntPtr.Zero, INTERNET_EXPLORER_SERVER, null);
    for (IntPtr child = FindWindowEx(parent, IntPtr.Zero, null, null); found == IntPtr.Zero && child != IntPtr.Zero; child = FindWindowEx(parent, child, null, null)) {
      found = FindDescendant(child);
    }
    return found;
  }

  private void ReleaseHtmlDoc() {
    if (htmlDoc != IntPtr.Zero) {
      Marshal.Release(htmlDoc);
      htmlDoc = IntPtr.Zero;
    }
  }

  private void UninitializeCom() {
    // CoUninitialize applies to the calling thread, so Dispose should run on the thread that
    // initialized COM.
    ReleaseHtmlDoc();
    if (HasCom) {
      Module1.CoUninitialize();
    }
  }

  /// <summary>
  /// Only the disposing path uninitializes COM; with no finalizer shown, a call with false does
  /// nothing, so COM teardown runs only through the public Dispose.
  /// </summary>
  protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
    if (disposing) {
      UninitializeCom();
    }
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }
}

[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB,
 StructLayout(LayoutKind.Sequential, Size = 4)]
internal unsafe struct ValueHandle {
  [SpecialName]
  public static unsafe void Assign(ValueHandle* h, ValueHandle* p) {
    Module1.adz(h, p);
  }

  [SpecialName]
  public static unsafe void Release(ValueHandle* h) {
    Module1.aea(h);
  }
}
