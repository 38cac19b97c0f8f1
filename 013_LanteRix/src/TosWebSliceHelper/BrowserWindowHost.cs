using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace TosWebSliceHelper
{
	/// <summary>
	/// Shows a web page drawn by the web-slice helper program (TosWebSlice32.exe) inside a WPF window.
	/// The helper is started by BrowserWindowHost_CreateWindow with the handle of a message window of
	/// this host, its size and the URL:
	///     TosWebSlice32.exe &lt;host window&gt; &lt;width&gt; &lt;height&gt; &lt;url&gt;
	/// and reports to that window by WM_COPYDATA (strings joined by '\n'):
	///     1 created    &lt;browser window&gt;\n&lt;helper window&gt;  the browser window to show here
	///     2 completed  &lt;1|0&gt;\n&lt;1|0&gt;\n&lt;url&gt;             download result, zoom result, url
	/// The host sends to the helper window:
	///     1 reload     &lt;width&gt;\n&lt;height&gt;\n&lt;url&gt;
	///     2 destroy
	/// The browser window is put into a child window of this element once that exists.
	/// </summary>
	public class BrowserWindowHost : HwndHost
	{
		public delegate void DownloadCompleted(bool DownloadResult, bool ScalingResult, string strUrl);
		/// <summary>
		/// Raised on the UI thread when the helper has loaded the page.
		/// </summary>
		public event DownloadCompleted OnDownloadCompleted;

		private const int WM_COPYDATA = 0x004A;
		private const uint CD_CREATED = 1;
		private const uint CD_COMPLETED = 2;
		private const uint CD_RELOAD = 1;
		private const uint CD_DESTROY = 2;
		private const int WS_CHILD = 0x40000000;
		private const int WS_VISIBLE = 0x10000000;
		private const int WS_CLIPCHILDREN = 0x02000000;
		private static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

		[StructLayout(LayoutKind.Sequential)]
		private struct COPYDATASTRUCT
		{
			public IntPtr dwData;
			public int cbData;
			public IntPtr lpData;
		}

		[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style,
			int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);
		[DllImport("user32.dll")]
		private static extern bool DestroyWindow(IntPtr hwnd);
		[DllImport("user32.dll")]
		private static extern IntPtr SetParent(IntPtr child, IntPtr newParent);
		[DllImport("user32.dll")]
		private static extern bool MoveWindow(IntPtr hwnd, int x, int y, int width, int height, bool repaint);
		[DllImport("user32.dll")]
		private static extern bool GetClientRect(IntPtr hwnd, out RECT rect);
		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

		[StructLayout(LayoutKind.Sequential)]
		private struct RECT
		{
			public int left, top, right, bottom;
		}

		private string _exePath;
		private HwndSource _receiver;	// the message window the helper reports to
		private IntPtr _container;		// child window of this element
		private IntPtr _browser;		// the helper's browser window
		private IntPtr _helper;			// the helper's command window

		public BrowserWindowHost(string exePath)
		{
			_exePath = exePath;
		}

		/// <summary>
		/// Starts the helper on the URL; the page is loaded while the window is still hidden.
		/// </summary>
		public void BrowserWindowHost_CreateWindow(int width, int height, string url)
		{
			HwndSourceParameters p = new HwndSourceParameters("TosWebSliceHelper");
			p.ParentWindow = HWND_MESSAGE;
			p.WindowStyle = 0;
			_receiver = new HwndSource(p);
			_receiver.AddHook(ReceiverHook);

			string args = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} \"{3}\"",
				_receiver.Handle.ToInt64(), width, height, url);
			Process.Start(new ProcessStartInfo(_exePath, args));
		}

		public void BrowserWindowHost_Reload(int width, int height, string url)
		{
			SendToHelper(CD_RELOAD, string.Format(CultureInfo.InvariantCulture, "{0}\n{1}\n{2}", width, height, url));
		}

		/// <summary>
		/// Ends the helper program.
		/// </summary>
		public void BrowserWindowHost_Destroy()
		{
			SendToHelper(CD_DESTROY, "");
			_helper = IntPtr.Zero;
			_browser = IntPtr.Zero;
			if (_receiver != null)
			{
				_receiver.Dispose();
				_receiver = null;
			}
		}

		private void SendToHelper(uint code, string text)
		{
			if (_helper == IntPtr.Zero)
				return;
			IntPtr data = Marshal.StringToHGlobalUni(text);
			try
			{
				COPYDATASTRUCT cd = new COPYDATASTRUCT();
				cd.dwData = new IntPtr(code);
				cd.cbData = (text.Length + 1) * 2;
				cd.lpData = data;
				SendMessage(_helper, WM_COPYDATA, _receiver.Handle, ref cd);
			}
			finally
			{
				Marshal.FreeHGlobal(data);
			}
		}

		private IntPtr ReceiverHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg != WM_COPYDATA)
				return IntPtr.Zero;

			COPYDATASTRUCT cd = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
			string[] fields = Marshal.PtrToStringUni(cd.lpData).Split('\n');
			if (cd.dwData.ToInt64() == CD_CREATED)
			{
				_browser = new IntPtr(long.Parse(fields[0], CultureInfo.InvariantCulture));
				_helper = new IntPtr(long.Parse(fields[1], CultureInfo.InvariantCulture));
				AttachBrowser();
			}
			else if (cd.dwData.ToInt64() == CD_COMPLETED)
			{
				if (OnDownloadCompleted != null)
					OnDownloadCompleted(fields[0] == "1", fields[1] == "1", fields[2]);
			}
			handled = true;
			return new IntPtr(1);
		}

		/// <summary>
		/// Puts the browser window into the child window, filling it.
		/// </summary>
		private void AttachBrowser()
		{
			if (_container == IntPtr.Zero || _browser == IntPtr.Zero)
				return;
			RECT rc;
			GetClientRect(_container, out rc);
			SetParent(_browser, _container);
			MoveWindow(_browser, 0, 0, rc.right, rc.bottom, true);
		}

		protected override HandleRef BuildWindowCore(HandleRef hwndParent)
		{
			_container = CreateWindowEx(0, "static", "", WS_CHILD | WS_VISIBLE | WS_CLIPCHILDREN,
				0, 0, 0, 0, hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			AttachBrowser();
			return new HandleRef(this, _container);
		}

		protected override void OnWindowPositionChanged(Rect rcBoundingBox)
		{
			base.OnWindowPositionChanged(rcBoundingBox);
			if (_browser != IntPtr.Zero)
				MoveWindow(_browser, 0, 0, (int)rcBoundingBox.Width, (int)rcBoundingBox.Height, true);
		}

		protected override void DestroyWindowCore(HandleRef hwnd)
		{
			DestroyWindow(hwnd.Handle);
			_container = IntPtr.Zero;
		}
	}
}
