/*
 * Shows a Windows Forms message box on a separate thread and returns the answer as a Win32
 * MessageBox code, while the calling thread brings the box to the front and keeps it over the
 * application's main window. Show copies its arguments into static fields and starts a thread that
 * passes them to ShowInternal and stores the answer in _result. Meanwhile Show polls for the
 * dialog until it appears or the thread ends. ShowInternal can also be called directly to show the
 * box on the current thread without this positioning.
 */
using System;
using System.Windows.Forms;
using EmbeddedBrowserHelper;
using MsgBox = System.Windows.Forms.MessageBox;
using Message = System.Windows.Forms.Message;
using System.Windows.Interop;

namespace EmbeddedBrowser
{
    class ShowMessageBox
    {
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetDesktopWindow")]
        static extern IntPtr GetDesktopWindow();

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "InvalidateRect")]
        public static extern bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, bool bErase);

        /// <summary>
        /// These fields carry arguments and the result between Show and its thread; Show writes
        /// them all before Start and reads _result only after the thread has ended.
        /// </summary>
        static IntPtr _hwnd;
        static string _text;
        static string _caption;
        static uint _type;
        static IntPtr _result;
        public static IntPtr Show(IntPtr hwnd, string text, string caption, uint type)
        {
            _hwnd = hwnd;
            _text = text;
            _caption = caption;
            _type = type;
            _result = IntPtr.Zero;

            System.Threading.Thread t = new System.Threading.Thread(ThreadProc);

            t.Start();

            // If the box is never found, polling goes on every 100 ms until the user closes it and
            // the thread ends.
            while (t.IsAlive)
            {
                // The box is matched only by the standard dialog class #32770 and by its caption.
                IntPtr _hwndMsgBox = Interop.FindWindow("#32770", caption);
                if (_hwndMsgBox != IntPtr.Zero)
                {
                    MyDebug.WriteLine("MessageBox found " + _hwndMsgBox.ToString("x"));

                    SetForegroundWindow(_hwndMsgBox);
                    Helper2.SetAbsoluteForegroundWindow(_hwndMsgBox);

                    // center msgbox if necessary
                    System.Windows.Rect mainWindow = Interop.GetWindowRect(System.Windows.Application.Current.MainWindow);
                    System.Windows.Rect msgBox = Interop.GetWindowRect(_hwndMsgBox);
                    // The box moves only when an edge lies outside the main window, and is then
                    // centred on it, e.g. main Left 100, Width 800 and box Width 300 give x = 100
                    // + (800 - 300) / 2 = 350.
                    if (msgBox.Left < mainWindow.Left || msgBox.Top < mainWindow.Top || mainWindow.Bottom < msgBox.Bottom || mainWindow.Right < msgBox.Right)
                    {
                        Interop.SetWindowPos(_hwndMsgBox, IntPtr.Zero, (int)(mainWindow.Left + (mainWindow.Width - msgBox.Width) / 2), (int)(mainWindow.Top + (mainWindow.Height - msgBox.Height) / 2), 0, 0, Interop.SWP_NOSIZE);
                    }
                    else
                    {
                        // With both moving and sizing suppressed, this call only puts the box at
                        // the top of the Z order, since IntPtr.Zero is the insert-after handle.
                        Interop.SetWindowPos(_hwndMsgBox, IntPtr.Zero, 0, 0, 0, 0, Interop.SWP_NOSIZE | Interop.SWP_NOMOVE);
                    }

                    // After positioning, the caller blocks until the box is closed and _result is
                    // stored, which also ends the loop.
                    t.Join();
                }
                else
                {
                    Interop.Sleep(100);
                }
            }

            return _result;
        }

        static void ThreadProc()
        {
            _result = ShowInternal(_hwnd, _text, _caption, _type);
        }

        /// <summary>
        /// Turns the type bits into Windows Forms buttons and an icon, shows the box owned by hwnd
        /// when hwnd is non-zero, and maps the answer back to a Win32 code.
        /// </summary>
        public static IntPtr ShowInternal(IntPtr hwnd, string text, string caption, uint type)
        {
            MessageBoxButtons buttons = MessageBoxButtons.OK;
            // The first test that matches wins, so a type whose bits cover several values gets the
            // earliest branch: Retry/Cancel (5) comes before Yes/No (4), whose bits it holds. With
            // no match the box shows OK only.
            if (MessageType.RetryCancel == (type & MessageType.RetryCancel))
            {
                buttons = MessageBoxButtons.RetryCancel;
            }
            else if (MessageType.YesNo == (type & MessageType.YesNo))
            {
                buttons = MessageBoxButtons.YesNo;
            }
            else if (MessageType.YesNoCancel == (type & MessageType.YesNoCancel))
            {
                buttons = MessageBoxButtons.YesNoCancel;
            }
            else if (MessageType.OKCancel == (type & MessageType.OKCancel))
            {
                buttons = MessageBoxButtons.OKCancel;
            }

            // Icons follow the same first-match rule as the buttons; with no match the box has no
            // icon.
            MessageBoxIcon icon = MessageBoxIcon.None;
            if (MessageType.Infomation == (type & MessageType.Infomation))
            {
                icon = MessageBoxIcon.Information;
            }
            else if (MessageType.Exclamation == (type & MessageType.Exclamation))
            {
                icon = MessageBoxIcon.Exclamation;
            }
            else if (MessageType.Question == (type & MessageType.Question))
            {
                icon = MessageBoxIcon.Question;
            }
            else if (MessageType.StopSign == (type & MessageType.StopSign))
            {
                icon = MessageBoxIcon.Hand;
            }

            DialogResult result = DialogResult.None;
            if (hwnd == IntPtr.Zero)
            {
                result = MsgBox.Show(text, caption, buttons, icon);
            }
            else
            {
                result = MsgBox.Show(new Win32Window(hwnd), text, caption, buttons, icon);
            }

            IntPtr iRet = IntPtr.Zero;

            // These are the Win32 MessageBox codes IDOK 1, IDCANCEL 2, IDRETRY 4, IDYES 6 and IDNO
            // 7. Any other result gives zero.
            if (result == DialogResult.OK)
            {
                iRet = new IntPtr(1);
            }
            else if (result == DialogResult.Cancel)
            {
                iRet = new IntPtr(2);
            }
            else if (result == DialogResult.Retry)
            {
                iRet = new IntPtr(4);
            }
            else if (result == DialogResult.Yes)
            {
                iRet = new IntPtr(6);
            }
            else if (result == DialogResult.No)
            {
                iRet = new IntPtr(7);
            }
            else if (result == DialogResult.None)
            {
                iRet = new IntPtr(0);
            }

            return iRet;
        }

        /// <summary>
        /// Wraps a raw window handle so it can be passed as the owner argument of MessageBox.Show.
        /// </summary>
        private class Win32Window : System.Windows.Forms.IWin32Window
        {
            private IntPtr _hwnd;
            public Win32Window(IntPtr hwnd)
            {
                _hwnd = hwnd;
            }

            #region IWin32Window Members

            public IntPtr Handle
            {
                get { return _hwnd; }
            }

            #endregion
        }
    }
}
