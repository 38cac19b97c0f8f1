/*
 * Reads the display's pixels per inch through GDI and caches the value per axis. Each query
 * creates a display device context wrapped in DCSafeHandle, so the DC is deleted when the using
 * block ends, and asks GetDeviceCaps for the horizontal or vertical value.
 */
using System.Windows.Controls;
using System.Security;
using System.Runtime.InteropServices;
using System;
using Microsoft.Win32.SafeHandles;

namespace BulletinBoard {
	public class DeviceHelper {
		public const int DEFAULT_DPI = 96;
		private static int _dpiX = 0;
		private static int _dpiY = 0;

		public static int PixelsPerInch(Orientation orientation) {
			// Picks the GetDeviceCaps index for the requested axis; if the DC cannot be created,
			// 96 is returned instead.
			int index = (orientation == Orientation.Horizontal ? 88 : 90);
			using (DCSafeHandle dc = UnsafeNativeMethods.CreateDC("DISPLAY")) {
				return dc.IsInvalid ? DEFAULT_DPI : UnsafeNativeMethods.GetDeviceCaps(dc, index);
			}
		}

		public static int DpiX {
			get {
				// Zero marks a value not yet read, so a device that reports 0 is queried again on
				// every access.
				if (_dpiX == 0) {
					_dpiX = PixelsPerInch(Orientation.Horizontal);
				}
				return _dpiX;
			}
		}
		public static int DpiY {
			get {
				if (_dpiY == 0) {
					_dpiY = PixelsPerInch(Orientation.Vertical);
				}
				return _dpiY;
			}
		}
	}

	sealed class DCSafeHandle : SafeHandleZeroOrMinusOneIsInvalid {
		/// <summary>
		/// The private parameterless constructor lets P/Invoke create the handle as the return
		/// value of IntCreateDC; passing true makes the handle own the DC and release it.
		/// </summary>
		private DCSafeHandle() : base(true) {}
		protected override bool ReleaseHandle() {
			return UnsafeNativeMethods.DeleteDC(handle);
		}
	}

	[SuppressUnmanagedCodeSecurity]
	internal static class UnsafeNativeMethods {
		[DllImport("gdi32.dll", EntryPoint = "DeleteDC", ExactSpelling = true, CharSet = CharSet.Auto)]
		public static extern bool DeleteDC(IntPtr hDC);
		[DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps", ExactSpelling = true, CharSet = CharSet.Auto)]
		public static extern int GetDeviceCaps(DCSafeHandle hDC, int nIndex);
		[DllImport("gdi32.dll", EntryPoint = "CreateDC", CharSet = CharSet.Auto)]
		public static extern DCSafeHandle IntCreateDC(string lpszDriver, string lpszDeviceName, string lpszOutput, IntPtr devMode);

		/// <summary>
		/// Only the driver name is passed; device, output and mode are null.
		/// </summary>
		public static DCSafeHandle CreateDC(string lpszDriver) {
			return UnsafeNativeMethods.IntCreateDC(lpszDriver, null, null, IntPtr.Zero);
		}
	}

}
