/*
 * Starts and controls two external executables found under Program Files: a home application and a
 * file browser. Each path is looked up once through Utility.GetProgramFilesPath and then cached. A
 * null or empty path counts as not installed, and in that case every action does nothing except,
 * for the file browser, write a debug line. The home and file browser executables are started with
 * a show, close or hide argument, and the help page next to the home executable can be opened.
 */
using System;
using System.Diagnostics;
using System.IO;

using Microsoft.Win32;
using BulletinBoard.ApiAccessor;

namespace BulletinBoard.Vega
{
    class LibrettoHome
    {
        private const string HOME_PATH = "SOLVIMEX\\Libretto\\PrilaNia.exe";
        private const string FILE_BROWSER_PATH = "SOLVIMEX\\Libretto\\TalviVio.exe";

        private const string HELP_FILE = "top.htm";

        private const string COMMANDLINE_SHOW = "/show";
        private const string COMMANDLINE_CLOSE = "/close";
        private const string COMMANDLINE_HIDE = "/hide";
  
        private static string _appPath;
        private static string _fileBrowserPath;

        private static string HomePath
        {
            get
            {
                // Only null triggers a lookup, so a null result is retried on the next access,
                // while an empty string is cached.
                if (_appPath == null)
                {
                    _appPath = Utility.GetProgramFilesPath(HOME_PATH);
                    MyDebug.WriteLine("Libretto Home Path [{0}]", _appPath);
                }
                return _appPath;
            }
        }

        private static string FileBrowserPath
        {
            get
            {
                if (_fileBrowserPath == null)
                {
                    _fileBrowserPath = Utility.GetProgramFilesPath(FILE_BROWSER_PATH);
                    MyDebug.WriteLine("File Brower Path [{0}]", _fileBrowserPath);
                }
                return _fileBrowserPath;
            }
        }

        public static bool IsInstalled()
        {
            return !(String.IsNullOrEmpty(HomePath));
        }

        public static void Launch()
        {
            if (IsInstalled())
            {
                MyDebug.WriteLine("Launch Libretto Home [{0}]", HomePath);
                Process.Start(HomePath, COMMANDLINE_SHOW);
            }
        }

        public static void ShowHelp()
        {
            if (IsInstalled())
            {
                string dir = Path.GetDirectoryName(HomePath);
                // The help page is expected in the same folder as the home executable, and
                // GetMUIPath gives the path that is actually opened.
                string helpPath = Path.Combine(dir, HELP_FILE);
                string helpMUI = ApiAccessor.ApiHelper.GetMUIPath(helpPath);

                MyDebug.WriteLine("ShowHelp [{0}]", helpMUI);
                Process.Start(helpMUI);
            }
        }

        public static void Close()
        {
            if (IsInstalled())
            {
                // Closing is requested by starting the executable again with the close argument,
                // not by ending a running process.
                Process.Start(HomePath, COMMANDLINE_CLOSE);
            }
        }

        public static void HideFileBrowser()
        {
            // This checks the file browser's own path instead of IsInstalled, so it works whether
            // or not the home executable is found.
            if (!String.IsNullOrEmpty(FileBrowserPath))
            {
                MyDebug.WriteLine("HideFileBrowser [{0} {1}]", FileBrowserPath, COMMANDLINE_HIDE);
                Process.Start(FileBrowserPath, COMMANDLINE_HIDE);
            }
            else
            {
                MyDebug.WriteLine("HideFileBrowser: file browser not found");
            }
        }
    }
}
