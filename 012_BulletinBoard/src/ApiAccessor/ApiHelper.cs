using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace BulletinBoard.ApiAccessor
{
    /// <summary>
    /// The bounds and work area of one monitor, in screen pixels.
    /// </summary>
    public class MonitorInfo
    {
        public System.Windows.Rect monitor;
        public System.Windows.Rect work;
    }

    /// <summary>
    /// A Win32 RECT, as the shell's preview handlers take it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public RECT(System.Windows.Rect rect)
        {
            left = (int)rect.Left;
            top = (int)rect.Top;
            right = (int)rect.Right;
            bottom = (int)rect.Bottom;
        }
    }

    /// <summary>
    /// Win32 and shell calls of the program.
    /// </summary>
    public static class ApiHelper
    {
        const uint MUI_LANGUAGE_NAME = 0x8;
        const uint MUI_USER_PREFERRED_UI_LANGUAGES = 0x10;
        const uint MUI_NON_LANG_NEUTRAL_FILE = 0x200;
        const uint ABM_NEW = 0x0;
        const uint ABM_REMOVE = 0x1;
        const uint SEE_MASK_IDLIST = 0x4;
        const int SW_SHOWNORMAL = 1;
        const string APPBAR_MESSAGE = "BulletinBoard.AppBarMessage";
        const string BEGIN_ROTATION_MESSAGE = "CYTERO_BeginRotation";
        const string URL_SECTION = "[InternetShortcut]";
        const string URL_KEY = "URL";

        /// <summary>
        /// Returns the copy of a file in the language folder beside it that best fits the user's
        /// UI languages (dir\ja-JP\file for dir\file), or null when there is none.
        /// </summary>
        public static string GetMUIPath(string path)
        {
            var language = new StringBuilder(85);
            uint languageLength = (uint)language.Capacity;
            var muiPath = new StringBuilder(NativeMethods.MAX_PATH * 4);
            uint muiPathLength = (uint)muiPath.Capacity;
            ulong enumerator = 0;
            if (NativeMethods.GetFileMUIPath(MUI_LANGUAGE_NAME | MUI_USER_PREFERRED_UI_LANGUAGES | MUI_NON_LANG_NEUTRAL_FILE,
                path, language, ref languageLength, muiPath, ref muiPathLength, ref enumerator))
            {
                return muiPath.ToString();
            }
            return null;
        }

        public static List<MonitorInfo> GetMonitorInfoList()
        {
            var list = new List<MonitorInfo>();
            NativeMethods.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero,
                delegate(IntPtr hMonitor, IntPtr hdc, ref Interop.RECT rect, IntPtr data)
                {
                    var info = new NativeMethods.MONITORINFO();
                    info.cbSize = Marshal.SizeOf(typeof(NativeMethods.MONITORINFO));
                    if (NativeMethods.GetMonitorInfo(hMonitor, ref info))
                    {
                        list.Add(new MonitorInfo { monitor = ToRect(info.rcMonitor), work = ToRect(info.rcWork) });
                    }
                    return true;
                }, IntPtr.Zero);
            return list;
        }

        /// <summary>
        /// Reads URL= from the [InternetShortcut] section of a .url file; null when it has none.
        /// </summary>
        public static string GetUrlFromUrlFile(string path)
        {
            bool inSection = false;
            foreach (string line in File.ReadAllLines(path, Encoding.Default))
            {
                string text = line.Trim();
                if (text.StartsWith("["))
                {
                    inSection = string.Compare(text, URL_SECTION, true) == 0;
                }
                else if (inSection)
                {
                    int eq = text.IndexOf('=');
                    if (0 < eq && string.Compare(text.Substring(0, eq).Trim(), URL_KEY, true) == 0)
                    {
                        return text.Substring(eq + 1).Trim();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Makes the window an appbar so that the taskbar tells it when it moves (ABN_POSCHANGED
        /// in wParam). Returns the notification message, or 0 when that fails.
        /// </summary>
        public static int RegisterAppBarMessage(IntPtr hwnd)
        {
            var data = new NativeMethods.APPBARDATA();
            data.cbSize = Marshal.SizeOf(typeof(NativeMethods.APPBARDATA));
            data.hWnd = hwnd;
            data.uCallbackMessage = NativeMethods.RegisterWindowMessage(APPBAR_MESSAGE);
            if (data.uCallbackMessage == 0 || NativeMethods.SHAppBarMessage(ABM_NEW, ref data) == UIntPtr.Zero)
            {
                return 0;
            }
            return (int)data.uCallbackMessage;
        }

        public static void UnregisterAppBarMessage(IntPtr hwnd)
        {
            var data = new NativeMethods.APPBARDATA();
            data.cbSize = Marshal.SizeOf(typeof(NativeMethods.APPBARDATA));
            data.hWnd = hwnd;
            NativeMethods.SHAppBarMessage(ABM_REMOVE, ref data);
        }

        /// <summary>
        /// The message the two-screen device sends before it turns the screens.
        /// </summary>
        public static int RegisterBeginRotationMessage()
        {
            return (int)NativeMethods.RegisterWindowMessage(BEGIN_ROTATION_MESSAGE);
        }

        /// <summary>
        /// Brings the window to the front even when another program's window is in front, by
        /// attaching to that window's input thread for the call.
        /// </summary>
        public static void SetForegroundWindowAbsolute(IntPtr hwnd)
        {
            uint foregroundThread = NativeMethods.GetWindowThreadProcessId(Interop.GetForegroundWindow(), IntPtr.Zero);
            uint thisThread = NativeMethods.GetCurrentThreadId();
            bool attached = foregroundThread != thisThread && NativeMethods.AttachThreadInput(thisThread, foregroundThread, true);
            try
            {
                NativeMethods.SetForegroundWindow(hwnd);
                NativeMethods.BringWindowToTop(hwnd);
            }
            finally
            {
                if (attached)
                {
                    NativeMethods.AttachThreadInput(thisThread, foregroundThread, false);
                }
            }
        }

        /// <summary>
        /// Opens the file with the verb given (null: the default verb).
        /// </summary>
        public static void ShellExecuteFile(string path, string verb)
        {
            var info = new NativeMethods.SHELLEXECUTEINFO();
            info.cbSize = Marshal.SizeOf(typeof(NativeMethods.SHELLEXECUTEINFO));
            info.lpVerb = verb;
            info.lpFile = path;
            info.lpDirectory = Path.GetDirectoryName(path);
            info.nShow = SW_SHOWNORMAL;
            if (!NativeMethods.ShellExecuteEx(ref info))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), path);
            }
        }

        /// <summary>
        /// Opens the shell item (file, folder or virtual item) an ID list points to.
        /// </summary>
        public static void ShellExecuteItemIdList(List<byte> idList)
        {
            IntPtr pidl = NativeMethods.AllocIDList(idList);
            try
            {
                var info = new NativeMethods.SHELLEXECUTEINFO();
                info.cbSize = Marshal.SizeOf(typeof(NativeMethods.SHELLEXECUTEINFO));
                info.fMask = SEE_MASK_IDLIST;
                info.lpIDList = pidl;
                info.nShow = SW_SHOWNORMAL;
                if (!NativeMethods.ShellExecuteEx(ref info))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(pidl);
            }
        }

        /// <summary>
        /// Copies what the window shows on screen into a new bitmap (the caller disposes it).
        /// </summary>
        public static Bitmap WindowBlt(IntPtr hwnd)
        {
            var rect = new Interop.RECT();
            Interop.GetWindowRect(hwnd, ref rect);
            var bitmap = new Bitmap(Math.Max(1, rect.right - rect.left), Math.Max(1, rect.bottom - rect.top));
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                IntPtr hdcDest = graphics.GetHdc();
                IntPtr hdcSrc = NativeMethods.GetWindowDC(hwnd);
                try
                {
                    NativeMethods.BitBlt(hdcDest, 0, 0, bitmap.Width, bitmap.Height, hdcSrc, 0, 0, NativeMethods.SRCCOPY);
                }
                finally
                {
                    NativeMethods.ReleaseDC(hwnd, hdcSrc);
                    graphics.ReleaseHdc(hdcDest);
                }
            }
            return bitmap;
        }

        static System.Windows.Rect ToRect(Interop.RECT rect)
        {
            return new System.Windows.Rect(rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top);
        }
    }
}
