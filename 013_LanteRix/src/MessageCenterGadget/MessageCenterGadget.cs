/*
 * Interop definitions for exchanging notifications with native code. COPYDATASTRUCT mirrors the
 * Win32 structure carried by WM_COPYDATA. The packet structs describe a notification as fixed
 * fields of counts and offsets, and the variable-length data sits outside them. TNCI holds the
 * command codes, and the category, flag, response and result enums give the values stored in or
 * returned with those fields. A receiver implements TNCNotification to add or remove notifications
 * and to control the board window.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Windows.Interop;
using System.Windows;
using System.Runtime.InteropServices;

namespace MessageCenterGadget
{
    /// <summary>
    /// Sequential layout keeps the fields in declaration order so the marshaled struct matches the
    /// native one; reordering them would break the exchange.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        /// <summary>
        /// Byte size of the block at lpData. It is an int, as in the Win32 definition.
        /// </summary>
        public int cbData;
        public IntPtr lpData;
    }

    public interface TNCNotification
    {
        void RemoveNotificationFromTNC(TNCNotifyPacket p);
        void AddNotificationFromTNC(TNCNotifyPacket p);
        void AddNotificationsFromTNC(System.Collections.ArrayList list);

        void AlwaysTopFromTNC(bool enable);
        void OpenTosBoardFromTNC();
        void ForegroundBulletinBoard();
    }

    public enum TNCI : uint
    {
        TNCI_INITIALIZE_UIDLL,
        TNCI_UNINITILIZE_UIDLL,
        TNCI_ADD_MESSAGE,
        TNCI_ADD_MULTIPLE_MESSAGES,
        TNCI_UPDATE_NOTIFUI_RES,
        TNCI_ADD_SYSTRAY_ICON,
        TNCI_REMOVE_SYSTRAY_ICON,
        TNCI_MODIFY_SYSTRAY_ICON,
        TNCI_ICON_CLICKED,
        /// <summary>
        /// The explicit 10 leaves 9 unassigned, and each later member counts up from it, so
        /// TNCI_BLETTIN_ACTIVE is 28; inserting a member above shifts every code after it.
        /// </summary>
        TNCI_NOTIFUI_CLOSED = 10,
        TNCI_OPEN_MAINUI_CLICKED,
        TNCI_OPEN_MAINUI,
        TNCI_MAINUI_CLOSED,
        TNCI_SETTING_UPDATED,
        TNCI_SETTING_CLICKED,
        TNCI_OPEN_SETTING,
        TNCI_HELP_CLICKED,
        TNCI_VERSION_CLICKED,
        TNCI_CLOSE_MAINUI,
        TNCI_NOTIFUI_OPENED,
        TNCI_ICON_DUBLE_CLICKED,
        TNCI_IMMIDIATE_RES,
        TNCI_DELETE_TABLE_ITEM,
        TNCI_TNC_ACTIVE,	// alway stop 
        TNCI_TNC_ACTIVE_KEEP,
        TNCI_TNC_ASK_ACTIVE,
        TNCI_BLETTIN_ASK_ACTIVE,
        TNCI_BLETTIN_ACTIVE,

        // SOLVIMEX BUlletin Board Specific
        TNCI_BB_ALWAYSTOP = TNCI_TNC_ACTIVE,
        /// <summary>
        /// These aliases reuse the values 24, 26 and 27, so a switch over TNCI cannot list an alias
        /// and its original as separate cases.
        /// </summary>
        TNCI_OPEN_TOSBOARD = TNCI_TNC_ASK_ACTIVE,
        TNCI_FORGROUND_BB = TNCI_BLETTIN_ASK_ACTIVE,

        TNCI_EXIT_CLICKED = 99
    }

    // Message Category Defines
    public  enum TNC_CATEGORY_ENUM : uint
    {
        TNC_CAT_SECURITY,
        TNC_CAT_SERVICE,
        TNC_CAT_GENERAL,
        TNC_CAT_AFFILIATE,
        TNC_CAT_AGREEMENT,
        /// <summary>
        /// TNC_CAT_NUM equals the count of categories before it (5), so it works as an array size
        /// or an upper bound.
        /// </summary>
        TNC_CAT_NUM
    }

    // Message Active Behavior Defines
    public  enum TNC_FLAG_ENUM : uint
    {
        /// <summary>
        /// Each value is a single bit, so flags combine with OR in dwFlag and are tested with AND;
        /// for example, 0x9 is IMMEDIATE together with CRITICAL.
        /// </summary>
        TNC_FLAG_IMMEDIATE		= 0x00000001,	/* after show message, reponse filter will be removed                */
        TNC_FLAG_STATIC			= 0x00000002,	/* message reponse will be hold on                                   */
        TNC_FLAG_CLOSEWINDOW	= 0x00000004, 	/* close window after response                                       */
        TNC_FLAG_CRITICAL       = 0x00000008,   /* make head-up comment but is not added to the message list  */
        TNC_FLAG_TRANSIENT      = 0x00000010    /* is shown only Baloon */
    }
    /// <summary>
    /// The flags TNCNotifyPacket tests in dwFlag, on the same bits as TNC_FLAG_ENUM.
    /// </summary>
    public enum TNC_NOTIFY_FLAGS : uint
    {
        /// <summary>
        /// Each value is cast from TNC_FLAG_ENUM, so changing a bit there changes it here too.
        /// </summary>
        TNC_NOTIFY_IMMEDIATE    = (uint)TNC_FLAG_ENUM.TNC_FLAG_IMMEDIATE,
        TNC_NOTIFY_STATIC       = (uint)TNC_FLAG_ENUM.TNC_FLAG_STATIC,
        TNC_NOTIFY_CLOSE_ON_RES = (uint)TNC_FLAG_ENUM.TNC_FLAG_CLOSEWINDOW,
        TNC_NOTIFY_CRITICAL     = (uint)TNC_FLAG_ENUM.TNC_FLAG_CRITICAL,
        /* shown only as a balloon, so not kept in the message list */
        TNC_NOTIFY_NOT_QUEUED   = (uint)TNC_FLAG_ENUM.TNC_FLAG_TRANSIENT
    }

    /// <summary>
    /// The Win32 SYSTEMTIME, as the service writes it into the packet header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEMTIME
    {
        /// <summary>
        /// Eight ushorts in the Win32 order, 16 bytes; wDayOfWeek sits between month and day and
        /// must stay there.
        /// </summary>
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TNC_NOTIFY_PACKET
    {
        public uint dwCategory;
        public uint dwResType;
        public uint dwFlag;
        public uint dwMessageId;
        /// <summary>
        /// Each variable part is a pair: the cb field gives its size and the matching Offset field
        /// locates it. The text itself is not in this struct, which holds only fourteen uints, 56
        /// bytes.
        /// </summary>
        public uint cbMessageOwner;
        public uint dwMessageOwnerOffset;
        public uint cbWndMessage;
        public uint dwWndMessageOffset;
        public uint cbCompoName;
        public uint dwCompoNameOffset;
        public uint cbMessage;
        public uint dwMessageOffset;
        public uint cbExtraXml;
        public uint dwExtraXmlOffset;
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct TNC_NOTIFY_PACKET_HEADER
    {
        /// <summary>
        /// cbSize and ID take 4 bytes each and the inline SYSTEMTIME takes 16, so the header is 24
        /// bytes.
        /// </summary>
        public uint cbSize;
        public Int32 ID;
        public SYSTEMTIME date;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TNC_NOTIFY_PACKET_TABLE
    {
        /// <summary>
        /// The header comes first at offset 0 and the packet follows at offset 24, for 80 bytes in
        /// all.
        /// </summary>
        public TNC_NOTIFY_PACKET_HEADER header;
        public TNC_NOTIFY_PACKET packet;
    }

    public enum TNC_RESPONSE_ENUM : uint
    {
        TNC_RESPONSE_OPEN,
        TNC_RESPONSE_ENROLL,
        TNC_RESPONSE_ACCEPT,
        TNC_RESPONSE_DECLINE,
        /// <summary>
        /// TNC_RESPONSE_NUM is 4, the count of responses before it; TNC_RESTYPE_NUM below is
        /// likewise 4.
        /// </summary>
        TNC_RESPONSE_NUM
    }

    public enum TNC_RESPONSE_TYPE_ENUM : uint
    {
        TNC_RESTYPE_NONE,
        TNC_RESTYPE_OPEN,
        TNC_RESTYPE_ENROLL,
        TNC_RESTYPE_ACCEPT_DECLINE,
        TNC_RESTYPE_NUM
    }

    public enum TNC_RESULT_ENUM : uint
    {
        /// <summary>
        /// OK is 0, and the other seven members run from 1 to 7.
        /// </summary>
        TNC_RESULT_OK,
        TNC_RESULT_INVALID_ARG,
        TNC_RESULT_NO_MEMORY,
        TNC_RESULT_NO_TNC,
        TNC_RESULT_OTHER_ERROR,
        TNC_RESULT_FAIL_REG_WNDMSG,
        TNC_RESULT_FAIL_CHG_WM_FLTR,
        TNC_RESULT_NOT_READY
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct _MySize
    {
        /// <summary>
        /// Holds a position (x, y) as well as width and height, as four 32-bit ints in order, 16
        /// bytes.
        /// </summary>
        public Int32 x;
        public Int32 y;
        public Int32 width;
        public Int32 height;
    }
}
