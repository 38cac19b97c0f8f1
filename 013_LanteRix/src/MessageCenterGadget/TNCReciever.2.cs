/*
 * A hidden Windows Forms window that exchanges notification packets with another process's window
 * titled TNCBaseWindow. Incoming WM_COPYDATA messages carry either one packet or a full table of
 * packets. The packets kept are stored in MessageList and forwarded to the TNCNotification object.
 * The registered message WM_TNCI_PACKET is used in both directions. Outgoing commands go through
 * MessageToMainWindow, which finds and caches the target window on first use, and incoming ones
 * are decoded by OnTnciPacket. Start creates the window handle needed to receive messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections;
using System.Web;

namespace MessageCenterGadget
{
    public class TNCReciever : Form
    {
        private const int SMTO_ABORTIFHUNG = 2;
        /// <summary>
        /// Timeout in milliseconds passed to SendMessageTimeout.
        /// </summary>
        private const int sendmessage_timeout = 10000;
        private const int WM_USER = 0x0400;
        private const int WM_USER_BASE = 1000;

        private const int WM_TNC_USER_ACTION = 2025;
        //2010/03/24 Created
        private const int WM_TNC_REMIND_SET = 2026;

        private const int PACKET_BUF_SIZE = 8192;

        private const int TNC_NOTIFY = 0x4E434E54;      //*(int32 *)"TNCN",
        private const int TNC_RESPONSE = 0x52434E54;    //*(int32 *)"TNCR",

        private const string TNC_TARGET_WINDOW_NAME = "TNCBaseWindow";
        public const int WM_COPYDATA = 0x004A;

        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Text = "TNCReciever";
        }

        #endregion


        /// <summary>
        /// Set in the constructor. RegisterWindowMessage returns the same value in every process
        /// that registers the same string, which is how both sides agree on it.
        /// </summary>
        private int WM_TNCI_PACKET;
        /// <summary>
        /// Zero until UI_Initialize finds the target window; after that it is reused without
        /// another lookup.
        /// </summary>
        private IntPtr MainWindowHWND;
        private IntPtr MainWindowProcessID;
        /// <summary>
        /// Packets kept from WM_COPYDATA. GetMessageList hands out this same list object, not a
        /// copy.
        /// </summary>
        private ArrayList MessageList;

        private TNCNotification notification;

        /// <summary>
        /// Mirrors the Win32 COPYDATASTRUCT layout, with a pointer-sized dwData, so it can be read
        /// directly from a WM_COPYDATA lParam.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            /// <summary>
            ///COPYDATASTRUCT 構造体　参照：MSDN 
            ///</summary>
            /// <remarks> 
            ///dwData 
            ///任意の32ビット整数値。
            ///cbData 
            ///lpDataが指すデータのバイト数。
            ///lpData 
            /// </remarks> 
            public System.IntPtr dwData;
            public int cbData;
            public System.IntPtr lpData;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);


        [DllImport("user32.dll")]
        public static extern int SendMessageTimeout(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, int fuFlags, int uTimeout, ref IntPtr lpdwResult);

        [DllImport("User32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, ref IntPtr lpdwProcessId);

        
        //2010/03/25
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int AllowSetForegroundWindow(uint dwProcessId);

        [DllImport("user32.dll")]
        public static extern IntPtr ChangeWindowMessageFilter(IntPtr message, IntPtr flag);

        public TNCReciever(TNCNotification noti)
        {
            MyDebug.Enter();

            notification = noti;
            InitializeComponent();
            MessageList = new ArrayList();
            this.Text = "Bulletin Board";
            WM_TNCI_PACKET = (int)RegisterWindowMessage("WM_TNCI_PACKET");
        }

        /// <summary>
        /// On finalization, sends command 10, the same command Resync sends before 20.
        /// </summary>
        ~TNCReciever()
        {
            MessageToMainWindow(WM_TNCI_PACKET, 10, IntPtr.Zero);
        }

        /// <summary>
        /// On the first call, creates the handle and adds WM_COPYDATA and WM_TNCI_PACKET to the
        /// process message filter (flag 1), so they are accepted from lower-privileged senders.
        /// Then sends command 20 and returns whether the target window was found.
        /// </summary>
        public bool Start()
        {
            if (!base.IsHandleCreated)
            {
                base.CreateHandle();
                //2010/03/25
                ChangeWindowMessageFilter((IntPtr)WM_COPYDATA, (IntPtr)1);
                ChangeWindowMessageFilter((IntPtr)WM_TNCI_PACKET, (IntPtr)1);            
            }
            

            MessageToMainWindow(WM_TNCI_PACKET, 20, IntPtr.Zero);

            return IsActive();
        }

        /// <summary>
        /// Sends command 10 followed by command 20. Either send fails quietly if the target window
        /// cannot be found.
        /// </summary>
        public void Resync()
        {
            MessageToMainWindow(WM_TNCI_PACKET, 10, IntPtr.Zero);
            MessageToMainWindow(WM_TNCI_PACKET, 20, IntPtr.Zero);
        }

        public bool IsActive()
        {
            return (MainWindowHWND != IntPtr.Zero);
        }

        public ArrayList GetMessageList()
        {
            return this.MessageList;
        }

        /// <summary>
        /// Removes only the first packet with this ID and tells the notification object. Returning
        /// right away keeps the enumerator from being advanced after the list has changed, which
        /// ArrayList would reject with an exception.
        /// </summary>
        public void RemoveData(int id)
        {
            IEnumerator e = MessageList.GetEnumerator();
            while(e.MoveNext())
            {
                TNCNotifyPacket p = (TNCNotifyPacket) e.Current;
                if(p.GetID() == id)
                {
                    MessageList.Remove(p);
                    notification.RemoveNotificationFromTNC(p);
                    return ;
                }
            }
            return;
        }

        /// <summary>
        /// Linear search; returns null when no packet has the ID.
        /// </summary>
        public TNCNotifyPacket SearchPacketFromID(int id)
        {
            IEnumerator e = MessageList.GetEnumerator();
            while(e.MoveNext())
            {
                TNCNotifyPacket p = (TNCNotifyPacket) e.Current;
                if(p.GetID() == id)
                {
                    return p;
                }
            }             
            return null;
        }

        /// <summary>
        /// dwData selects the format. 2 is one header followed by its payload, 3 is a run of
        /// header-plus-payload records that replaces the whole list, and 27 brings the board to the
        /// front. Other values are ignored, and the result is always true.
        /// </summary>
        private bool OnCopyData(IntPtr hWnd, COPYDATASTRUCT cds)
        {
            IntPtr lpData = cds.lpData;
            uint dwData = (uint)cds.dwData;

            
            if (dwData == 0x00000002)
            {
                if (lpData == IntPtr.Zero || cds.cbData < Marshal.SizeOf(typeof(TNC_NOTIFY_PACKET_HEADER)))
                {
                    return true;
                }

                TNC_NOTIFY_PACKET_HEADER header = (TNC_NOTIFY_PACKET_HEADER)Marshal.PtrToStructure(lpData, typeof(TNC_NOTIFY_PACKET_HEADER));
                lpData = new IntPtr(lpData.ToInt64() + Marshal.SizeOf(header));
                int total_size = cds.cbData;
                uint cbsize = (uint)header.cbSize;
                SYSTEMTIME sys_time = header.date;

                // Accepts the packet only if the header's cbSize fits in the data sent. With
                // cbData 100 bytes larger than the header, a cbSize of 100 is read and a cbSize of
                // 101 is dropped.
                if (total_size >= Marshal.SizeOf(header) + cbsize)
                {
                    int _id = (int)header.ID;

                    TNCNotifyPacket packet = new TNCNotifyPacket(lpData, cbsize);
                    packet.SetID(_id);
                    packet.SetDate(sys_time);
                    // Packets for which isNotQueued is true are neither stored nor forwarded.
                    if(!packet.isNotQueued())
                    {
                        MessageList.Add(packet);
                        notification.AddNotificationFromTNC(packet);
                    }
                }

            }
            else if (dwData == 0x00000003)
            {
                // The table replaces earlier packets, so the list is cleared before parsing.
                ClearTable();

                int total_size = cds.cbData;
                int packet_counter = 0;

                // Each pass reads one header and then its payload, moving lpData forward and
                // reducing total_size by both. A header or payload that runs past the remaining
                // bytes ends the loop, and the packets read so far are kept.
                while (0 < total_size)
                {
                    if (lpData == IntPtr.Zero || total_size < Marshal.SizeOf(typeof(TNC_NOTIFY_PACKET_HEADER)))
                    {
                        break;
                    }

                    TNC_NOTIFY_PACKET_HEADER header = (TNC_NOTIFY_PACKET_HEADER)Marshal.PtrToStructure(lpData, typeof(TNC_NOTIFY_PACKET_HEADER));
                    lpData = new IntPtr(lpData.ToInt64() + Marshal.SizeOf(header));
                    total_size -= Marshal.SizeOf(header);
                    int _id = (int)header.ID;
                    uint cbsize = (uint)header.cbSize;
                    SYSTEMTIME sys_time = header.date;

                    if (cbsize > (uint)total_size)
                    {
                        break;
                    }

                    TNCNotifyPacket packet = new TNCNotifyPacket(lpData, cbsize);
                    packet.SetID(_id);
                    packet.SetDate(sys_time);
                    if (!packet.isNotQueued())
                    {
                        MessageList.Add(packet);
                    }
                    lpData = new IntPtr(lpData.ToInt64() + cbsize);
                    total_size -= (int)cbsize;
                    packet_counter++;
                }
                // Forwarded once, after the loop, as the whole list rather than packet by packet.
                notification.AddNotificationsFromTNC(MessageList);
            }
            else if(dwData == 27)
            {
                notification.ForegroundBulletinBoard();
            }

            return true;
        }

        /// <summary>
        /// The command code arrives in the message's wParam and its argument in lParam; the local
        /// names hold them the other way round, so wparam is the packet ID or flag and lparam is
        /// the code. Code 23 removes a packet by ID, and codes 26 and 27 call the notification
        /// object. For code 24, an lParam of 1 turns always-on-top on and any other value turns it
        /// off.
        /// </summary>
        private bool OnTnciPacket(IntPtr wParam, IntPtr lParam)
        {
           
            int wparam = (int)lParam;
            uint lparam = (uint)wParam;
            if (lparam == 23)
            {
                RemoveData(wparam);
            }
            else if (lparam == 26)
            {
                notification.OpenTosBoardFromTNC();
            }
            else if (lparam == 24)  //WM_TNC_ONTOP_SET
            {
                notification.AlwaysTopFromTNC((lParam == (IntPtr)1)?true:false);
                
            }
            else if (lparam == 27)
            {
                notification.ForegroundBulletinBoard();
            }
            return true;
        }

        /// <summary>
        /// Both handled messages return without calling the base procedure; every other message
        /// gets the default handling.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_COPYDATA)
            {
                // lParam points to a COPYDATASTRUCT that is valid only while this message is being
                // handled.
                OnCopyData(m.WParam, (COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(COPYDATASTRUCT)));
                return;
            }
            else if (m.Msg == WM_TNCI_PACKET)
            {
                OnTnciPacket(m.WParam, m.LParam);
                return;
            }

            base.WndProc(ref m);
        }

        private void ClearTable()
        {
            MessageList.Clear();
        }

        /// <summary>
        /// Finds the target by window title alone, with a null class name, and records its process
        /// ID. Returns zero when no such window exists.
        /// </summary>
        private IntPtr UI_Initialize()
        {
            MainWindowProcessID = (IntPtr)0;
            MainWindowHWND = FindWindow(null, TNC_TARGET_WINDOW_NAME);
            if (MainWindowHWND != IntPtr.Zero)
            {
                IntPtr Id = new IntPtr();
                GetWindowThreadProcessId(MainWindowHWND, ref Id);
                MainWindowProcessID = (IntPtr)Id;
            }
            return MainWindowHWND;
        }

        /// <summary>
        /// Sends synchronously with SMTO_ABORTIFHUNG and a 10-second limit. Returns false when the
        /// window cannot be found or when SendMessageTimeout reports failure or a timeout.
        /// </summary>
        private bool MessageToMainWindow(int cmd, int msg, IntPtr para)
        {
            if (MainWindowHWND == IntPtr.Zero)
            {
                if (UI_Initialize() == IntPtr.Zero)
                {
                    return false;
                }
            }

            IntPtr result;
            result = new IntPtr();
            int g = SendMessageTimeout(MainWindowHWND, cmd, (IntPtr)msg, para, SMTO_ABORTIFHUNG, sendmessage_timeout, ref result);
            if (g == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// AllowSetForegroundWindow with 0xFFFFFFFF lets any process take the foreground. Response
        /// types 0 and 1 send command 4 with the ID in the upper 16 bits: for ID 5, type 0 sends
        /// 0x0005FFFF and type 1 sends 0x00050000. Any other type sends the general open command
        /// 11, as OpenTNC does.
        /// </summary>
        public void ReplyMessage(TNCNotifyPacket packet)
        {
            //2010/03/25
            AllowSetForegroundWindow(unchecked(0xffffffff));

            int type = packet.GetResType();

            if (type == 0)
            {
                int _id = packet.GetID();
                _id <<= 16;
                _id |= (int)0xFFFF;

                MessageToMainWindow(WM_TNCI_PACKET, 4, (IntPtr)_id);
            }
            else if (type == 1)
            {
                int _id = packet.GetID();
                _id <<= 16;
                _id = _id & unchecked((int)0xFFFF0000);

                MessageToMainWindow(WM_TNCI_PACKET, 4, (IntPtr)_id);
            }
            else
            {
                //general open request message to TNC
                MessageToMainWindow(WM_TNCI_PACKET, 11, (IntPtr)0);
 
            }
        }

        public void OpenTNC()
        {
            MessageToMainWindow(WM_TNCI_PACKET, 11, (IntPtr)0);
        }
    }
}
