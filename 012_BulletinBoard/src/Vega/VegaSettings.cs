using System;
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard.Vega
{
    /// <summary>
    /// Settings of the two-screen (Vega) mode, read from the command line the home program starts
    /// this one with: /home (the board is the device's home screen), /rect and /rect2 each followed
    /// by "left,top,right,bottom", the primary and the secondary display in screen pixels. Any of
    /// the three turns Vega mode on. A display not given is an empty rect.
    /// </summary>
    public static class VegaSettings
    {
        const string REG_ITEM_FLICK_DURATION = "ItemFlickDuration";
        const string REG_ITEM_DRAG_BOARD_SWITCH = "ItemDragBoardSwitch";
        /// <summary>
        /// The least size of a menu item or tool button under a finger.
        /// </summary>
        const double TOUCH_TARGET_SIZE = 40;

        static VegaSettings()
        {
            Initialize(Environment.GetCommandLineArgs());
        }

        internal static void Initialize(string[] args)
        {
            IsHome = CmdLine.IsIncluded(args, CmdLine.CMDLINE_VEGA_HOME);
            PrimaryDisplayRectScreen = ParseRect(CmdLine.GetArgValue(args, CmdLine.CMDLINE_VEGA_RECT));
            SecondaryDisplayRectScreen = ParseRect(CmdLine.GetArgValue(args, CmdLine.CMDLINE_VEGA_RECT2));
            IsVega = IsHome || CmdLine.IsIncluded(args, CmdLine.CMDLINE_VEGA_RECT) || CmdLine.IsIncluded(args, CmdLine.CMDLINE_VEGA_RECT2);
        }

        public static bool IsVega { get; private set; }
        public static bool IsHome { get; private set; }

        public static Int32Rect PrimaryDisplayRectScreen { get; private set; }
        public static Int32Rect SecondaryDisplayRectScreen { get; private set; }

        /// <summary>
        /// The primary display in WPF units.
        /// </summary>
        public static Rect PrimaryDisplayRect
        {
            get { return ToWpfRect(PrimaryDisplayRectScreen); }
        }

        public static Rect SecondaryDisplayRect
        {
            get { return ToWpfRect(SecondaryDisplayRectScreen); }
        }

        /// <summary>
        /// An item dragged sideways by a finger switches boards: on in Vega mode unless the
        /// registry value ItemDragBoardSwitch (0/1) says otherwise.
        /// </summary>
        public static bool ItemDragBoardSwitch
        {
            get
            {
                int value;
                return int.TryParse(RegistryHelper.ReadLocalMachineBulletinBoardString(REG_ITEM_DRAG_BOARD_SWITCH, null), out value)
                    ? value != 0 : IsVega;
            }
        }

        /// <summary>
        /// The flick interval of an item in ms from the registry value ItemFlickDuration; 0 keeps
        /// the default.
        /// </summary>
        public static int ItemFlickDuration
        {
            get
            {
                int value;
                return int.TryParse(RegistryHelper.ReadLocalMachineBulletinBoardString(REG_ITEM_FLICK_DURATION, null), out value)
                    ? value : 0;
            }
        }

        /// <summary>
        /// From the centre of the secondary display to the centre of the primary one; straight up
        /// when the displays are not known.
        /// </summary>
        public static Vector SecondaryToPrimaryDirection()
        {
            Int32Rect primary = PrimaryDisplayRectScreen;
            Int32Rect secondary = SecondaryDisplayRectScreen;
            if (primary.IsEmpty || secondary.IsEmpty)
            {
                return new Vector(0, -1);
            }
            return new Vector(primary.X + primary.Width / 2.0 - (secondary.X + secondary.Width / 2.0),
                primary.Y + primary.Height / 2.0 - (secondary.Y + secondary.Height / 2.0));
        }

        /// <summary>
        /// In Vega mode menu items get a finger-sized height.
        /// </summary>
        public static void SetupContextMenu(ContextMenu menu)
        {
            if (IsVega)
            {
                foreach (object item in menu.Items)
                {
                    var menuItem = item as MenuItem;
                    if (menuItem != null)
                    {
                        menuItem.MinHeight = TOUCH_TARGET_SIZE;
                    }
                }
            }
        }

        /// <summary>
        /// In Vega mode a tool's colour button gets a finger size.
        /// </summary>
        public static void SetupToolColorButton(FrameworkElement button)
        {
            if (IsVega)
            {
                button.MinWidth = TOUCH_TARGET_SIZE;
                button.MinHeight = TOUCH_TARGET_SIZE;
            }
        }

        /// <summary>
        /// "left,top,right,bottom"; Int32Rect.Empty when missing or not four integers.
        /// </summary>
        static Int32Rect ParseRect(string value)
        {
            if (value != null)
            {
                string[] parts = value.Split(',');
                int left, top, right, bottom;
                if (parts.Length == 4 && int.TryParse(parts[0], out left) && int.TryParse(parts[1], out top)
                    && int.TryParse(parts[2], out right) && int.TryParse(parts[3], out bottom))
                {
                    return new Int32Rect(left, top, right - left, bottom - top);
                }
            }
            return Int32Rect.Empty;
        }

        static Rect ToWpfRect(Int32Rect rect)
        {
            double scaleX = 96.0 / DeviceHelper.DpiX;
            double scaleY = 96.0 / DeviceHelper.DpiY;
            return new Rect(rect.X * scaleX, rect.Y * scaleY, rect.Width * scaleX, rect.Height * scaleY);
        }
    }
}
