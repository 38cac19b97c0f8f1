using System.Runtime.InteropServices;
using std;

/// <summary>
/// The native helpers of the mixed-mode helper DLL that rterror.cs calls: value copies of the
/// native handle structs, and COM's per-thread teardown.
/// </summary>
internal static unsafe class Module1
{
	[DllImport("ole32.dll")]
	internal static extern void CoUninitialize();

	internal static void aay(NativeBuffer* h, NativeBuffer* p) { *h = *p; }

	internal static void afk(NativeHandle* h, NativeHandle* p) { *h = *p; *p = default(NativeHandle); }

	internal static void adz(ValueHandle* h, ValueHandle* p) { *h = *p; }

	internal static void aea(ValueHandle* h) { *h = default(ValueHandle); }
}
