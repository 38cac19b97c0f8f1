using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BulletinBoard
{
    /// <summary>
    /// Helpers for reading command-line switches; every switch comparison ignores case.
    /// </summary>
    public static class CmdLine
    {
        public const string CMDLINE_EDIT = "/edit";
        public const string DEFAULT_BOARDS_DIR = "default";
        /// <summary>
        /// Expands to "default\default".
        /// </summary>
        public const string DEFAULT_DEFAULT_BOARDS_DIR = DEFAULT_BOARDS_DIR + "\\" + DEFAULT_BOARDS_DIR;
        public const string CMDLINE_GARLALIN = "/garlalin";
        public const string CMDLINE_KILL = "/kill";
        public const string CMDLINE_NEXT_BOARD = "/nextboard";
        public const string CMDLINE_PREV_BOARD = "/prevboard";
        public const string CMDLINE_HW_BUTTON = "/hwbutton";
        public const string CMDLINE_NO_LAUNCH = "/nolaunch";
        public const string CMDLINE_CLEAR_USER_DATA = "/clearuserdata";
        public const string CMDLINE_PROFILE = "/profile";
        public const string CMDLINE_VEGA_HOME = "/home";
        public const string CMDLINE_VEGA_RECT = "/rect";
        public const string CMDLINE_VEGA_RECT2 = "/rect2";
        public const string CMDLINE_ADD_FILE = "/add";
        public const string CMDLINE_DELETE_FILE = "/delete";
        public const string CMDLINE_SHOW = "/show";
        public const string CMDLINE_HIDE = "/hide";
        public const string CMDLINE_CLOSE = "/close";
        public const string CMDLINE_SHOWANIMATION = "/showanimation";
        public const string CMDLINE_HIDEANIMATION = "/hideanimation";
        public const string CMDLINE_WEBCLIP = "/webclip";
        public const string CMDLINE_SENDTO = "/sendto";
        public const string CMDLINE_URLDROP_FAILED = "/urldropfailed";   // launched by url drop to evernote from chrome
        public const string CMDLINE_NAVIGATE_BROWSE = "/navigate";      // launched by another program to navigate specified url

        /// <summary>
        /// True if any argument equals the switch ignoring case; args must not be null.
        /// </summary>
        public static bool IsIncluded(string[] args, string arg)
        {
            foreach (string t in args)
            {
                if (string.Compare(t, arg, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the argument after the first matching switch that has one; null when the switch
        /// is missing or is the last argument, e.g. {"/profile"} gives null.
        /// </summary>
        public static string GetArgValue(string[] args, string arg)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (string.Compare(args[i], arg, true) == 0)
                {
                    if (i + 1 < args.Length)
                    {
                        return args[i + 1];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Accepts null, unlike the other helpers here.
        /// </summary>
        public static bool IsEmpty(string[] args)
        {
            if (args == null)
            {
                return true;
            }
            if (args.Length == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins with single spaces and no quoting, so {"a b","c"} becomes "a b c" and the original
        /// split is lost.
        /// </summary>
        public static string GetArgs(string[] args)
        {
            string str = "";
            for (int i = 0; i < args.Length; i++)
            {
                str += args[i];
                if (i != args.Length - 1)
                {
                    str += " ";
                }
            }
            return str;
        }
    }
}
