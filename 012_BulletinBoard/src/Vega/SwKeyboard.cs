using System;
using System.Windows;
using System.Diagnostics;


namespace BulletinBoard.Vega
{
    /// <summary>
    /// Starts and closes the software keyboard executable, and finds its window by class name.
    /// </summary>
    class SwKeyboard
    {
        #region ** FIELD

        private const string SWKB_PATH = @"SOLVIMEX\Libretto\TOSSWKBA.exe";
        private const string CLASS_NAME = "TOSSWKBAWndClass";

        private const string COMMANDLINE_CLOSE = "/close";

        private const int WAIT_TIMEOUT = 1 * 1000;

        private static string _swKeyboardPath;

        #endregion FIELD

        #region ** LOGIC

        /// <summary>
        /// Looked up again until a non-null path is found. IsInstalled treats both null and empty
        /// as not installed.
        /// </summary>
        private static string SwKeyboardPath
        {
            get
            {
                if (_swKeyboardPath == null)
                {
                    _swKeyboardPath = Utility.GetProgramFilesPath(SwKeyboard.SWKB_PATH);
                    MyDebug.WriteLine("SWKB Path [{0}]", _swKeyboardPath);
                }

                return _swKeyboardPath;
            }
        }

        /// <summary>
        /// check if SWKB is installed
        /// Does not check if SWKB is running.
        /// </summary>
        /// <returns></returns>
        public static bool IsInstalled()
        {
            return !string.IsNullOrEmpty(SwKeyboardPath);
        }

        /// <summary>
        /// run "Software Input Panel SOLVIMEX"
        /// </summary>
        public static void Launch()
        {
            if (IsInstalled())
            {
                try
                {
                    Process process = Process.Start(SwKeyboardPath);
                    // Waits at most WAIT_TIMEOUT (1 s) for the window to accept input. A timeout
                    // is only logged.
                    bool inputIdle = process.WaitForInputIdle(WAIT_TIMEOUT);

                    MyDebug.WriteLine("Launch [{0}] running [{1}]", inputIdle, IsRunning());
                }
                catch (Exception e)
                {
                    MyDebug.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// close "Software Input Panel SOLVIMEX"
        /// </summary>
        public static void Close()
        {
            // The keyboard executable is started again with /close so that it shuts itself down.
            Process.Start(SwKeyboardPath, COMMANDLINE_CLOSE);
        }

        /// <summary>
        /// check if "Software Input Panel SOLVIMEX" is running.
        /// </summary>
        public static bool IsRunning()
        {
            // Running means a visible window of CLASS_NAME with non-zero width and height.
            Rect rc = GetSwkbRect();
            if (rc != Rect.Empty)
            {
                MyDebug.WriteLine("IsRunning [{0}]", rc);
                return ((0 < rc.Width) && (0 < rc.Height));
            }
            return false;
        }

        /// <summary>
        /// Checks if SWKB is displayed on primary display.
        /// Returns TRUE also if SWKB is hiding.
        /// </summary>
        public static bool IsOnPrimaryDisplay(Rect rect)
        {
            // Only the keyboard's vertical band counts: its rectangle is stretched to the screen's
            // full width and shrunk by 1 px top and bottom. A keyboard at Y=1080, height 300, next
            // to a screen spanning 0..1080, gives the band 1081..1379, which misses the screen.
            Int32Rect rcScreen = VegaSettings.PrimaryDisplayRectScreen/*  using DPI*/;

            Rect rect2 = new Rect(rcScreen.X, rcScreen.Y, rcScreen.Width, rcScreen.Height);

            // expand the SWKB control region to both walls of the screen
            Rect rectExpand = new Rect(rect2.X, rect.Y + 1, rect2.Width, rect.Height - 2);

            bool onPrimaryDisplay = rect2.IntersectsWith(rectExpand);
            MyDebug.WriteLine("IsOnPrimaryDisplay: [{0}] display [{1}] SWKB [{2}]", onPrimaryDisplay, rect2, rect);

            return onPrimaryDisplay;
        }

        /// <summary>
        /// Gets the SWKB control region
        /// </summary>
        public static Rect GetSwkbRect()
        {
            // Returns Rect.Empty when there is no such window or it is hidden.
            IntPtr hWnd = Interop.FindWindow(CLASS_NAME, null);
            if ((IntPtr.Zero != hWnd) && Interop.IsWindowVisible(hWnd))
            {
                Rect rc = Interop.GetWindowRect(hWnd);
                return rc;
            }
            return Rect.Empty;
        }

        #endregion LOGIC
    }
}
