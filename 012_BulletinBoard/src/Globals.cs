/*
 * Application-wide constants shared across the program: board, gadget, undo and recycle limits;
 * file extensions with their wildcard filters; drag-and-drop format names; layout sizes, margins
 * and corner radii; and delays and timer intervals.
 */
using System.Windows;

namespace BulletinBoard
{
    static class Globals
    {
        public const string MUTEX_NAME = "AlbeLioMutex";
        /// <summary>
        /// A WPF Thickness takes left, top, right, bottom: 50 on each side, none on top and 100
        /// below.
        /// </summary>
        public static readonly Thickness MAIN_FRAME_MARGIN = new Thickness(50, 0, 50, 100);
        /// <summary>
        /// The same frame with the side margins cut to 10; top and bottom stay as in
        /// MAIN_FRAME_MARGIN.
        /// </summary>
        public static readonly Thickness NETBOOK_MAIN_FRAME_MARGIN = new Thickness(10, 0, 10, 100);
        public const int MAX_BOARDS = 8;
        public const int MAX_SHARED_BOARDS = 48;
        public const int MAX_GADGETS = 200;
        public const int MAX_RECYCLED_BOARDS = 10;
        public const double RECYCLE_BOARD_PREVIEW_HEIGHT = 90;
        public const double BOARD_PREVIEW_HEIGHT = 100;
        public const double PREVIEW_BUTTON_MARGIN_HEIGHT = 8;
        /// <summary>
        /// Each filter is the wildcard form of the extension next to it. The same holds for the
        /// share board and share key pairs, so change each pair together.
        /// </summary>
        public const string ARCHIVE_FILTER = "*.tbb";
        public const string ARCHIVE_EXT = ".tbb";
        public const string TEMP_ARCHIVE_EXT = ".tmp";
        public const string BACKUP_EXT = ".bak";
        public const string SAVING_EXT = ".saving";
        public const int SHIFT_ANGLE_UNIT = 15;
        public const int SHIFT_MOVE_UNIT = 20;
        /// <summary>
        /// Symmetric bounds of 5 % above and below a scale of 1.
        /// </summary>
        public const double SHIFT_SCALE_MAX = 1.05;
        public const double SHIFT_SCALE_MIN = 0.95;
        public const int UNDO_STACK_SIZE = 6;
        public const int AUT_SAVE_DELAY_SEC_DEFAULT = 10;
        /// <summary>
        /// WPF measures in device-independent units of 1/96 inch, so 96 DPI corresponds to a scale
        /// of 1.
        /// </summary>
        public const double DEFAULT_DPI = 96;
        public const double TOOL_TIP_MAX_WIDTH = 300;
        public const double TOUCH_RESIZE_AREA_RATIO = 3;
        public const string DEFAULT_BACKGROUND_BRUSH_NAME = "bg_color_5";
        public const double DEFAULT_MAXIMIZED_TOP_MARGIN = 0;
        public const int SHUTDOWN_TIMER_INTERVAL = 30 * 1000;
        public const double DEFAULT_PREVIEW_WIDTH = 300.0;
        public const double DEFAULT_PREVIEW_HEIGHT = 300.0;
        public const string INVALID_FILE_VERSION_MESSSAGE = "ERROR_ARCHIVE_VERSION";
        public const string SHARE_BOARD_FILTER = "*.tbbs";
        public const string SHARE_BOARD_EXT = ".tbbs";
        public const string DRAG_FORMAT_INTERNAL = "BulletinBoardGadgets";
        public const string DRAG_FORMAT_NOTE_GADGETS = "BulletinBoardNoteGadgets";
        public const string SCREENSHOT_FILENAME = "screenshot.png";
        public const double SHARE_IMAGE_HEIGHT_RATIO = 0.4;
        public const double NOTIFY_IMAGE_HEIGHT_RATIO = 0.4;
        public const double FULLSCREEN_BOARD_PREVIEW_HEIGHT = 80;
        public const double FULLSCREEN_BOARD_PREVIEW_MAX_HEIGHT = 110;
        public const int UPDATE_PREVIEW_DELAY = 1000;
        public const int DEFAULT_MAINGRID_WIDTH = 1166;
        public const int DEFAULT_MAINGRID_HEIGHT = 528;
        public const int DEFAULT_BOARD_WIDTH = 1162;
        public const int DEFAULT_BOARD_HEIGHT = 473;
        public const double DEFAULT_BOARD_CORNER_RADIUS_VALUE = 4.0;
        public const double VEGA_BOARD_CORNER_RADIUS_VALUE = 10;
        /// <summary>
        /// CornerRadius takes top-left, top-right, bottom-right, bottom-left, so only the bottom
        /// corners are rounded, by the same 10 as VEGA_BOARD_CORNER_RADIUS_VALUE.
        /// </summary>
        public static readonly CornerRadius VEGA_BOARD_CORNER_RADIUS = new CornerRadius(0, 0, 10, 10);
        /// <summary>
        /// A Guid in its default string form is 32 hex digits plus 4 hyphens, which gives 36
        /// characters.
        /// </summary>
        public const int GUID_STRING_LEN = 36;
        public const string TRANSPARENT_BACKGROUND_BRUSH_NAME = "bg_color_0";
        public const string HOME_SCREENSHOT_FILENAME = "home.png";
        /// <summary>
        /// 複数のファイルをドロップするとき、位置をずらして貼り付ける場合のオフセット
        /// </summary>
        public const int MULTIPLE_FILE_DROP_OFFSET = 20;
        public const string EVERNOTE_SHARE_KEY_EXT = ".tbs";
        public const string EVERNOTE_SHARE_KEY_FILTER = "*.tbs";
        public const string EVERNOTE_SHARE_KEY_FILETYPE = "SolvimexBulletinBoard.Share";
        public const int CAPTURE_WAIT_TIME = 50;
    }
}
