/*
 * Finds a web camera application under Program Files, checks its version in the registry, and
 * starts it placed on the secondary display. Exists does the check once and caches the answer in
 * _exists, keyed on _cameraAppPath being filled. RunCameraApp starts the path that Exists stored,
 * so Exists must be called first. CameraButtonTooltip builds the camera button's tooltip from two
 * resource strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Xml.Linq;

namespace BulletinBoard.Vega
{
    static class CameraApp
    {
        private const string CAMERA_APP_PATH = @"SOLVIMEX\SOLVIMEX Web Camera Application\TWebCamera.exe";
        private const string REG_KEY_WEBCAM = @"SOFTWARE\SOLVIMEX\Web Camera Application";
        private const string REG_KEY_WEBCAM_WOW64 = @"SOFTWARE\Wow6432Node\SOLVIMEX\Web Camera Application";
        private const string REG_VAL_VERSION = "CurrentVersion";

        /// <summary>
        /// Compared part by part against the installed version, most significant part first.
        /// </summary>
        private static readonly int[] MIN_VERSION = { 1, 1, 5 };

        const int MIN_VERSION_1 = 1;
        const int MIN_VERSION_2 = 1;
        const int MIN_VERSION_3 = 5;

        /// <summary>
        /// A version that starts with this string is accepted without the MIN_VERSION check.
        /// </summary>
        const string VERSION_VEGA = "1.1.3";

        private static bool _exists = false;
        private static string _cameraAppPath = null;

        public static bool Exists()
        {
            // 初回は存在チェックのみ
            if (string.IsNullOrEmpty(_cameraAppPath))
            {
                // The check reruns only while _cameraAppPath is null or empty, so a path that was
                // not found is looked up again on the next call.
                _cameraAppPath = Utility.GetProgramFilesPath(CAMERA_APP_PATH);

                bool exists = false;
                if (_cameraAppPath != null)
                {
                    try
                    {
                        bool result = true;

                        // 64/32 bit check
                        RegistryKey key = Registry.LocalMachine.OpenSubKey(REG_KEY_WEBCAM);
                        // The native key is tried first, then the Wow6432Node copy that 32-bit
                        // installs get on 64-bit Windows.
                        if (key == null)
                        {
                            key = Registry.LocalMachine.OpenSubKey(REG_KEY_WEBCAM_WOW64);
                            if (key != null)
                            {
                                MyDebug.WriteLine("Read from Wow6432Node");
                            }
                        }
                        // With no key or no version value, result stays true, so finding the path
                        // alone makes Exists true.
                        if (key != null)
                        {
                            using (key)
                            {
                                string ver = (string)key.GetValue(REG_VAL_VERSION, null);

                                MyDebug.WriteLine("Camera App Version {0}", ver);

                                if (!string.IsNullOrEmpty(ver))
                                {
                                    // remove 'V'
                                    if (Char.IsLetter(ver[0]))
                                    {
                                        ver = ver.Substring(1);
                                    }

                                    // A version shorter than VERSION_VEGA makes Substring throw,
                                    // and the catch below then leaves exists false.
                                    if (ver.Substring(0, VERSION_VEGA.Length) == VERSION_VEGA)
                                    {
                                        MyDebug.WriteLine("version for Vega");
                                    }
                                    else
                                    {
                                        List<string> tokens = ver.Tokenize('.');
                                        // Fewer than three parts skips the comparison and leaves
                                        // result true.
                                        if (MIN_VERSION.Length <= tokens.Count)
                                        {
                                            // Stops at the first part that differs: "1.2.0" passes
                                            // at index 1 since 2 > 1, while "1.1.4" fails at index
                                            // 2 since 4 < 5.
                                            for (int i = 0; i < MIN_VERSION.Length; i++)
                                            {
                                                // A part that is not a number throws, and the catch
                                                // then leaves exists false.
                                                int val = int.Parse(tokens[i]);
                                                if (val < MIN_VERSION[i])
                                                {
                                                    // reject!
                                                    MyDebug.WriteLine("Not supported index [{0}] val [{1}] min val [{2}]", i, val, MIN_VERSION[i]);
                                                    result = false;
                                                    break;
                                                }
                                                if (val > MIN_VERSION[i])
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        exists = result;
                    }
                    catch (Exception ex)
                    {
                        MyDebug.WriteLine(ex);
                    }
                }

                // Also reached after an exception, so a failed check is cached as false.
                _exists = exists;
                
                MyDebug.WriteLine("Camera App Path [{0}]", _cameraAppPath);
            }
            return _exists;
        }

        public static void RunCameraApp()
        {
            Int32Rect rect = VegaSettings.SecondaryDisplayRectScreen;
            // Passes the secondary display's left, top, right and bottom plus this program's path:
            // X 1024, Y 0, width 800 and height 600 give "/bulletinboard 1024 0 1824 600" followed
            // by the quoted path.
            string args = string.Format("/bulletinboard {0} {1} {2} {3} \"{4}\"",
                rect.X, rect.Y, rect.X + rect.Width, rect.Y + rect.Height,
                App.ExePath);

            MyDebug.WriteLine("RunCameraApp [{0}] [{1}]", _cameraAppPath, args);

            Process.Start(_cameraAppPath, args);
        }

        public static string CameraButtonTooltip
        {
            get
            {
                // The TOOLTIP_LAUNCH format is filled with the application's display name, so the
                // format's placeholder decides where the name goes.
                string format = App.GetResourceString("TOOLTIP_LAUNCH");
                string appName = App.GetResourceString("CAMERA_APP_DISPLAY_NAME");

                return string.Format(format, appName);
            }
        }
    }
}
