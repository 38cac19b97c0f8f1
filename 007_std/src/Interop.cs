using System;
using System.Runtime.InteropServices;

/// <summary>
/// Win32 calls shared by the board program and its browser helper.
/// </summary>
public static partial class Interop
{
	[DllImport("gdi32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool DeleteObject(IntPtr hObject);

	public static void Sleep(int milliseconds)
	{
		System.Threading.Thread.Sleep(milliseconds);
	}
}
