/*
 * Gathers user32, gdi32, kernel32 and wininet calls in one static partial class. It covers window
 * geometry and lookup, cursor position, messages, caption style, tablet pen flags for WPF windows
 * and a cookie setter. Several native calls get managed overloads that turn RECT and POINT into
 * WPF Rect and Point. The WM_COPYDATA helpers carry a list of strings between processes:
 * JoinCopyDataStrings escapes and joins them, SendCopyDataStrings copies the text to unmanaged
 * memory and sends it, and the receiver calls SplitCopyDataStrings to undo the escaping.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;

/// <summary>
/// Win32 calls shared by the board program, the embedded browser and its browser program.
/// </summary>
public static partial class Interop
{
	/// <summary>
	/// Posted to the board window to switch boards; wParam is the board index.
	/// </summary>
	public const int WM_SWITCH_BOARD = 0x8001;
	public const uint WM_MOUSEWHEEL = 0x020A;
	/// <summary>
	/// SetWindowPos flags that can be ORed together: NOSIZE ignores cx and cy, and NOMOVE ignores x
	/// and y.
	/// </summary>
	public const uint SWP_NOSIZE = 0x0001;
	public const uint SWP_NOMOVE = 0x0002;

	const int WM_COPYDATA = 0x004A;
	/// <summary>
	/// ESC marks an escaped character inside a field. It differs from the '\n' separator, so an
	/// escaped newline never splits a field.
	/// </summary>
	const string COPYDATA_ESCAPE = "\u001B";
	const int GWL_STYLE = -16;
	const int WS_SYSMENU = 0x00080000;
	const uint GA_PARENT = 1;
	// Tablet PC pen service property: disables the gestures whose bits are set.
	const string TABLET_PEN_SERVICE_PROPERTY = "MicrosoftTabletPenServiceProperty";
	/// <summary>
	/// DisableFlick sets both bits; DisableFlickOnly sets only the flicks bit.
	/// </summary>
	const int TABLET_DISABLE_PRESSANDHOLD = 0x00000001;
	const int TABLET_DISABLE_FLICKS = 0x00010000;

	[StructLayout(LayoutKind.Sequential)]
	public struct POINT
	{
		public int x;
		public int y;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;

		public RECT(int left, int top, int right, int bottom)
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct WINDOWPOS
	{
		public IntPtr hwnd;
		public IntPtr hwndInsertAfter;
		public int x;
		public int y;
		public int cx;
		public int cy;
		public uint flags;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct COPYDATASTRUCT
	{
		/// <summary>
		/// dwData is pointer-sized, like the native ULONG_PTR, and carries the message code that
		/// the receiver compares as a number.
		/// </summary>
		public UIntPtr dwData;
		public int cbData;
		public IntPtr lpData;
	}

	[DllImport("gdi32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool DeleteObject(IntPtr hObject);

	public static void Sleep(int milliseconds)
	{
		System.Threading.Thread.Sleep(milliseconds);
	}

	[DllImport("user32.dll", CharSet = CharSet.Unicode)]
	public static extern IntPtr FindWindow(string className, string windowName);

	[DllImport("user32.dll", EntryPoint = "GetWindowRect")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool GetWindowRect(IntPtr hwnd, ref RECT rect);

	public static Rect GetWindowRect(IntPtr hwnd)
	{
		RECT r = new RECT();
		GetWindowRect(hwnd, ref r);
		// Native edges become x, y, width and height: left 10 and right 110 give a width of 100.
		return new Rect(r.left, r.top, r.right - r.left, r.bottom - r.top);
	}

	public static Rect GetWindowRect(Window window)
	{
		return GetWindowRect(new WindowInteropHelper(window).Handle);
	}

	[DllImport("user32.dll", EntryPoint = "GetClientRect")]
	[return: MarshalAs(UnmanagedType.Bool)]
	static extern bool GetClientRectNative(IntPtr hwnd, out RECT rect);

	public static bool GetClientRect(IntPtr hwnd, out Rect rect)
	{
		RECT r;
		bool ok = GetClientRectNative(hwnd, out r);
		// Client coordinates start at 0,0, so the Rect is the client width and height at the
		// origin. The native result is returned so a failure can be told apart from an empty area.
		rect = new Rect(r.left, r.top, r.right - r.left, r.bottom - r.top);
		return ok;
	}

	[DllImport("user32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool ClientToScreen(IntPtr hwnd, ref POINT point);

	[DllImport("user32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool GetCursorPos(out POINT point);

	public static Point GetCursorPos()
	{
		POINT p;
		GetCursorPos(out p);
		return new Point(p.x, p.y);
	}

	[DllImport("user32.dll")]
	public static extern IntPtr GetForegroundWindow();

	[DllImport("user32.dll")]
	public static extern IntPtr GetWindow(IntPtr hwnd, uint command);

	[DllImport("user32.dll")]
	public static extern int GetWindowLong(IntPtr hwnd, int index);

	[DllImport("user32.dll")]
	static extern int SetWindowLong(IntPtr hwnd, int index, int value);

	[DllImport("user32.dll", CharSet = CharSet.Unicode)]
	public static extern int GetWindowText(IntPtr hwnd, StringBuilder text, int maxCount);

	[DllImport("user32.dll")]
	static extern int GetWindowTextLength(IntPtr hwnd);

	public static string GetWindowText(IntPtr hwnd)
	{
		// The capacity adds one for the terminating null that GetWindowText writes. A length of 5
		// gives a capacity of 6 and returns 5 characters.
		StringBuilder text = new StringBuilder(GetWindowTextLength(hwnd) + 1);
		GetWindowText(hwnd, text, text.Capacity);
		return text.ToString();
	}

	[DllImport("user32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool IsWindow(IntPtr hwnd);

	[DllImport("user32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool IsWindowVisible(IntPtr hwnd);

	[DllImport("user32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool IsIconic(IntPtr hwnd);

	[DllImport("user32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool PtInRect(ref RECT rect, POINT point);

	public static bool PtInRect(RECT rect, POINT point)
	{
		return PtInRect(ref rect, point);
	}

	[DllImport("user32.dll")]
	static extern IntPtr WindowFromPoint(POINT point);

	public static IntPtr WindowFromCursorPos()
	{
		POINT p;
		GetCursorPos(out p);
		return WindowFromPoint(p);
	}

	[DllImport("user32.dll")]
	static extern IntPtr GetAncestor(IntPtr hwnd, uint flags);

	/// <summary>
	/// True when parent is child itself or one of its ancestors.
	/// </summary>
	public static bool IsDescendantOf(IntPtr child, IntPtr parent)
	{
		// Child itself is tested first, so IsDescendantOf(h, h) is true. The loop ends when
		// GetAncestor returns zero above the desktop; a zero child returns false at once.
		for (IntPtr h = child; h != IntPtr.Zero; h = GetAncestor(h, GA_PARENT))
		{
			if (h == parent)
			{
				return true;
			}
		}
		return false;
	}

	[DllImport("user32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool SetWindowPos(IntPtr hwnd, IntPtr insertAfter, int x, int y, int cx, int cy, uint flags);

	[DllImport("user32.dll")]
	public static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

	[DllImport("user32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool PostMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

	/// <summary>
	/// Sends the strings joined by '\n' (JoinCopyDataStrings) as one UTF-16 string in WM_COPYDATA,
	/// with dwData = code. Returns what the receiver's window procedure returned.
	/// </summary>
	public static IntPtr SendCopyDataStrings(IntPtr to, IntPtr from, uint code, string[] strings)
	{
		string text = JoinCopyDataStrings(strings);
		IntPtr data = Marshal.StringToHGlobalUni(text);
		IntPtr cds = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(COPYDATASTRUCT)));
		// Freeing both blocks in finally after SendMessage works because SendMessage does not
		// return until the receiver's window procedure has finished with WM_COPYDATA.
		try
		{
			COPYDATASTRUCT cd = new COPYDATASTRUCT();
			cd.dwData = new UIntPtr(code);
			// cbData counts bytes: two per UTF-16 unit plus the terminating null. For "ab" it is
			// (2 + 1) * 2 = 6.
			cd.cbData = (text.Length + 1) * 2;
			cd.lpData = data;
			Marshal.StructureToPtr(cd, cds, false);
			return SendMessage(to, WM_COPYDATA, from, cds);
		}
		finally
		{
			Marshal.FreeHGlobal(cds);
			Marshal.FreeHGlobal(data);
		}
	}

	/// <summary>
	/// The strings joined by '\n', a null string as ""; a '\n' inside a string travels as ESC 'n'
	/// and an ESC as two, so that SplitCopyDataStrings gives each back as it was, whatever it holds.
	/// </summary>
	public static string JoinCopyDataStrings(string[] strings)
	{
		string[] fields = new string[strings.Length];
		for (int i = 0; i < strings.Length; i++)
		{
			// ESC is doubled before newlines are replaced, so the ESC that ESC n introduces is not
			// doubled again. "a\nb" becomes a, ESC, n, b.
			fields[i] = (strings[i] ?? "").Replace(COPYDATA_ESCAPE, COPYDATA_ESCAPE + COPYDATA_ESCAPE).Replace("\n", COPYDATA_ESCAPE + "n");
		}
		return string.Join("\n", fields);
	}

	public static string[] SplitCopyDataStrings(string text)
	{
		// Split always yields at least one field, so an empty array joined to "" arrives as one
		// empty string.
		string[] fields = text.Split('\n');
		for (int i = 0; i < fields.Length; i++)
		{
			// Each match consumes ESC and the character after it, left to right. ESC ESC n
			// therefore gives a literal ESC followed by n, while ESC n alone gives a newline.
			fields[i] = Regex.Replace(fields[i], COPYDATA_ESCAPE + "(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value, RegexOptions.Singleline);
		}
		return fields;
	}

	/// <summary>
	/// Removes the system menu (and so the close box) from the window's caption.
	/// </summary>
	public static void DisableSystemMenu(Window window)
	{
		IntPtr hwnd = new WindowInteropHelper(window).Handle;
		// Only the WS_SYSMENU bit is cleared, and the other style bits are written back unchanged.
		// The handle is zero until the window's native window exists.
		SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
	}

	[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
	static extern ushort GlobalAddAtom(string name);

	[DllImport("user32.dll", CharSet = CharSet.Unicode)]
	[return: MarshalAs(UnmanagedType.Bool)]
	static extern bool SetProp(IntPtr hwnd, string name, IntPtr data);

	static void SetTabletPenServiceFlags(Window window, int flags)
	{
		IntPtr hwnd = new WindowInteropHelper(window).Handle;
		// The name is added as a global atom before SetProp uses it. The flags travel as the
		// property's numeric value, not as a pointer.
		GlobalAddAtom(TABLET_PEN_SERVICE_PROPERTY);
		SetProp(hwnd, TABLET_PEN_SERVICE_PROPERTY, new IntPtr(flags));
	}

	/// <summary>
	/// Turns off pen flicks and press-and-hold on the window.
	/// </summary>
	public static void DisableFlick(Window window)
	{
		SetTabletPenServiceFlags(window, TABLET_DISABLE_FLICKS | TABLET_DISABLE_PRESSANDHOLD);
	}

	/// <summary>
	/// Turns off pen flicks on the window, keeping press-and-hold.
	/// </summary>
	public static void DisableFlickOnly(Window window)
	{
		SetTabletPenServiceFlags(window, TABLET_DISABLE_FLICKS);
	}

	[DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool InternetSetCookie(string url, string cookieName, string cookieData);
}
