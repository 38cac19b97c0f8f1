using System;
using System.Collections.Generic;
using System.Linq;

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
        /// The /edit switch's language folder (its value), or DEFAULT_DEFAULT_BOARDS_DIR, the
        /// shipped defaults, when no value follows it.
        /// </summary>
        public static string GetEditLanguage(string[] args)
        {
            string lang = GetArgValue(args, CMDLINE_EDIT);
            if (string.IsNullOrEmpty(lang) || IsSwitch(lang))
            {
                return DEFAULT_DEFAULT_BOARDS_DIR;
            }
            return lang;
        }

        static bool IsSwitch(string arg)
        {
            return arg.StartsWith("/");
        }

        /// <summary>
        /// Switches read once at start-up, each followed by a value, which is not a command.
        /// </summary>
        static readonly string[] StartupSwitchesWithValue = { CMDLINE_PROFILE, CMDLINE_VEGA_RECT, CMDLINE_VEGA_RECT2 };

        /// <summary>
        /// The commands of a command line, in order: what the running program does for it (the
        /// start-up switches /edit, /profile, /clearuserdata, /nolaunch, /home, /rect and /rect2
        /// are read at start-up and lead to none). A file of Globals.EVERNOTE_SHARE_KEY_EXT,
        /// which the file association opens with the program, opens that share key.
        /// </summary>
        public static List<CmdLineCommand> GetCommands(string[] args)
        {
            var commands = new List<CmdLineCommand>();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                string value = (i + 1 < args.Length) ? args[i + 1] : null;
                CmdLineAction action;
                if (Is(arg, CMDLINE_EDIT))
                {
                    // The language is optional.
                    if (value != null && !IsSwitch(value)) i++;
                    continue;
                }
                if (StartupSwitchesWithValue.Any(s => Is(arg, s)))
                {
                    i++;
                    continue;
                }
                if (ValueSwitches.TryGetValue(arg.ToLowerInvariant(), out action))
                {
                    if (value != null)
                    {
                        commands.Add(new CmdLineCommand(action, value));
                        i++;
                    }
                    continue;
                }
                if (Is(arg, CMDLINE_WEBCLIP))
                {
                    // /webclip "<file>" "<url>": the URL may be missing.
                    if (value != null)
                    {
                        string url = (i + 2 < args.Length) ? args[i + 2] : "";
                        commands.Add(new CmdLineCommand(CmdLineAction.WebClip, value, url));
                        i += (i + 2 < args.Length) ? 2 : 1;
                    }
                    continue;
                }
                if (Is(arg, CMDLINE_SENDTO))
                {
                    // Every file after it, up to the next switch.
                    var files = new List<string>();
                    while (i + 1 < args.Length && !IsSwitch(args[i + 1]))
                    {
                        files.Add(args[++i]);
                    }
                    commands.Add(new CmdLineCommand(CmdLineAction.SendTo, files.ToArray()));
                    continue;
                }
                if (SimpleSwitches.TryGetValue(arg.ToLowerInvariant(), out action))
                {
                    commands.Add(new CmdLineCommand(action));
                    continue;
                }
                if (!IsSwitch(arg) && arg.EndsWith(Globals.EVERNOTE_SHARE_KEY_EXT, StringComparison.OrdinalIgnoreCase))
                {
                    commands.Add(new CmdLineCommand(CmdLineAction.OpenShareFile, arg));
                }
            }
            return commands;
        }

        static bool Is(string arg, string cmd)
        {
            return string.Compare(arg, cmd, true) == 0;
        }

        /// <summary>
        /// The switches followed by one value, given to the command.
        /// </summary>
        static readonly Dictionary<string, CmdLineAction> ValueSwitches = new Dictionary<string, CmdLineAction>
        {
            { CMDLINE_ADD_FILE, CmdLineAction.AddFile },
            { CMDLINE_DELETE_FILE, CmdLineAction.DeleteFile },
            { CMDLINE_URLDROP_FAILED, CmdLineAction.UrlDropFailed },
            { CMDLINE_NAVIGATE_BROWSE, CmdLineAction.Navigate },
        };

        /// <summary>
        /// The switches without a value that lead to a command (the start-up ones lead to none).
        /// </summary>
        static readonly Dictionary<string, CmdLineAction> SimpleSwitches = new Dictionary<string, CmdLineAction>
        {
            { CMDLINE_SHOW, CmdLineAction.Show },
            { CMDLINE_HIDE, CmdLineAction.Hide },
            { CMDLINE_CLOSE, CmdLineAction.Close },
            { CMDLINE_SHOWANIMATION, CmdLineAction.ShowAnimation },
            { CMDLINE_HIDEANIMATION, CmdLineAction.HideAnimation },
            { CMDLINE_KILL, CmdLineAction.Kill },
            { CMDLINE_NEXT_BOARD, CmdLineAction.NextBoard },
            { CMDLINE_PREV_BOARD, CmdLineAction.PrevBoard },
            { CMDLINE_HW_BUTTON, CmdLineAction.HwButton },
            { CMDLINE_GARLALIN, CmdLineAction.GarlaLin },
        };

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

    /// <summary>
    /// What a command-line switch has the running program do.
    /// </summary>
    public enum CmdLineAction
    {
        /// <summary>Show, hide or close the main window, with or without a fade.</summary>
        Show, Hide, Close, ShowAnimation, HideAnimation,
        /// <summary>End the running program.</summary>
        Kill,
        NextBoard, PrevBoard,
        /// <summary>The device's hardware button: bring the program to the front, or, when it is
        /// in front already, go to the next board.</summary>
        HwButton,
        /// <summary>Pin a file (Values[0]) on the current board, or unpin the gadgets of it.</summary>
        AddFile, DeleteFile,
        /// <summary>Pin the files of the shell's Send To menu (Values) on the current board.</summary>
        SendTo,
        GarlaLin,
        /// <summary>Import a web clip (Values[0], the page's URL Values[1]) as a note.</summary>
        WebClip,
        /// <summary>A URL dropped on an Evernote board (Values[0]) could not be clipped.</summary>
        UrlDropFailed,
        /// <summary>Show a web page (Values[0]) in the embedded browser.</summary>
        Navigate,
        /// <summary>Open an Evernote share key file (Values[0]).</summary>
        OpenShareFile,
    }

    public class CmdLineCommand
    {
        public CmdLineCommand(CmdLineAction action, params string[] values)
        {
            Action = action;
            Values = values;
        }

        public CmdLineAction Action { get; private set; }
        public string[] Values { get; private set; }

        public override string ToString()
        {
            return Action + " " + string.Join(" ", Values);
        }
    }
}
