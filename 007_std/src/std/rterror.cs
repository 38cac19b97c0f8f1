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

public class ZoomWebBrowserClass : IDisposable {
  private void UninitializeCom() {
    // CoUninitialize applies to the calling thread, so Dispose should run on the thread that
    // initialized COM.
    Module1.CoUninitialize();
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
