using System;
using System.Runtime.InteropServices;

// The Win32 calls of this folder are the global Interop of the helper library (Helper.dll); this
// namespace holds the two helpers that only the embedded browser uses.
namespace EmbeddedBrowserHelper
{
    /// <summary>
    /// The button and icon bits of a Win32 MessageBox type (MB_*), as the browser sends them with
    /// a script alert or confirm.
    /// </summary>
    static class MessageType
    {
        public const uint OKCancel = 0x00000001;
        public const uint YesNoCancel = 0x00000003;
        public const uint YesNo = 0x00000004;
        public const uint RetryCancel = 0x00000005;
        public const uint StopSign = 0x00000010;
        public const uint Question = 0x00000020;
        public const uint Exclamation = 0x00000030;
        public const uint Infomation = 0x00000040;
    }

    static class Helper2
    {
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern uint GetWindowThreadProcessId(IntPtr hwnd, IntPtr processId);

        [DllImport("kernel32.dll")]
        static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, [MarshalAs(UnmanagedType.Bool)] bool attach);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool SetForegroundWindow(IntPtr hwnd);

        [DllImport("user32.dll")]
        static extern IntPtr SetActiveWindow(IntPtr hwnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool BringWindowToTop(IntPtr hwnd);

        /// <summary>
        /// Brings the window to the foreground even when another process owns the foreground: the
        /// calling thread shares the input state of the foreground window's thread meanwhile.
        /// </summary>
        public static void SetAbsoluteForegroundWindow(IntPtr hwnd)
        {
            uint foregroundThread = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
            uint thisThread = GetCurrentThreadId();
            bool attached = foregroundThread != thisThread && AttachThreadInput(thisThread, foregroundThread, true);
            try
            {
                BringWindowToTop(hwnd);
                SetForegroundWindow(hwnd);
                SetActiveWindow(hwnd);
            }
            finally
            {
                if (attached)
                {
                    AttachThreadInput(thisThread, foregroundThread, false);
                }
            }
        }
    }
}

// ButtonsControl.xaml.cs imports this namespace; nothing of it is used there.
namespace Yahoo
{
}
