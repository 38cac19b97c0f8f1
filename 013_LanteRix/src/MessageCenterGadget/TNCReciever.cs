/*
 * A hidden Windows Forms window that exchanges window messages with another process's window,
 * found by the title "TNCBaseWindow". Start creates the handle, lets WM_COPYDATA and a registered
 * message through the message filter, and sends command 20 to that window. Incoming WM_COPYDATA
 * carries either one notify packet (tag 2) or a whole list (tag 3). These are parsed into
 * TNCNotifyPacket objects, kept in MessageList and passed to the TNCNotification given to the
 * constructor. Registered-message commands remove entries or forward board actions, and every
 * outgoing call goes through MessageToMainWindow, which finds and caches the target handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics;

namespace MessageCenterGadget {
    public class TNCReciever : Form
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "TNCReciever";
        }

        // the structure for the WM_COPYDATA message
	    public struct COPYDATASTRUCT 
        {
	        /// <summary>
	        /// Layout matches the Win32 COPYDATASTRUCT: dwData is used here as a tag for the
	        /// payload type, cbData is the byte count, and lpData points to the sender's buffer.
	        /// </summary>
	        public IntPtr dwData;
	        public int cbData;
            public IntPtr lpData;
        }

        #region const value definition

        // const value "SMTO_ABORTIFHUNG"
        private const int SMTO_ABORTIFHUNG = 0x0002;
	    // timeout value for SendMessage
        private const int sendmessage_timeout = 10000;
	    // offset values for the message registration
        private const int WM_USER = 0x0400;
        private const int WM_USER_BASE = 1000;
	    // define user's action
        private const int WM_TNC_USER_ACTION = (WM_USER_BASE + 25);
        private const int WM_TNC_REMIND_SET = (WM_USER_BASE + 26);
	    // the size of a packet receiving buffer
        private const int PACKET_BUF_SIZE = 8192;
        private const int TNC_NOTIFY = 0x4E434E54;
        private const int TNC_RESPONSE = 0x52434E54;
        private const string TNC_TARGET_WINDOW_NAME = "TNCBaseWindow";
        public const int WM_COPYDATA = 0x004a;
        #endregion

        #region import/export-ed function from user32.dll

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern int SendMessageTimeout(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, int fuFlags, int uTimeout, ref IntPtr lpdwResult);

        [DllImport("User32.dll")]
        public static extern IntPtr FindWindow(
                string lpClassName,
                string lpWindowName);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, ref IntPtr lpdwProcessId);

        [DllImport("user32.dll")]
        public static extern IntPtr ChangeWindowMessageFilter(IntPtr message, IntPtr flag);

        [DllImport("user32.dll")]
        private static extern int AllowSetForegroundWindow(uint dwProcessId);

        #endregion
        #region MessageDefinition
        
        /// <summary>
        /// Id returned by RegisterWindowMessage; processes registering the same string get the same
        /// id, so both sides agree on it.
        /// </summary>
        int WM_TNCI_PACKET;
			
        /// <summary>
        /// Zero means the target window has not been found; IsActive tests exactly this.
        /// </summary>
        IntPtr MainWindowHWND = IntPtr.Zero;
        IntPtr MainWindowProcessID = IntPtr.Zero;

        /// <summary>
        /// Holds TNCNotifyPacket objects; GetMessageList hands out this same list, not a copy.
        /// </summary>
        ArrayList MessageList;

        #endregion

        #region Member funciton

        TNCNotification notification;

        public TNCReciever(TNCNotification noti)
        {
            MyDebug.Enter();
            notification = noti;
            InitializeComponent();

            MessageList = new ArrayList();
            this.Text = "Bulletin Board";
	
			    // Must run before Start, which adds this id to the message filter, and before
			    // WndProc compares against it.
			    WM_TNCI_PACKET = (int)RegisterWindowMessage("WM_TNCI_PACKET");
	    }

        ~TNCReciever()
        {
            // Sends command 10, the same command Resync sends first.
            MessageToMainWindow( WM_TNCI_PACKET, 10, IntPtr.Zero);
        }
		    
        public bool Start()
        {
            // Done only once; flag 1 adds each message to the allowed filter so it can arrive from
            // processes with lower privilege.
            if (!this.IsHandleCreated)
            {
                this.CreateHandle();
                ChangeWindowMessageFilter((IntPtr)WM_COPYDATA, (IntPtr)1);
                ChangeWindowMessageFilter((IntPtr)WM_TNCI_PACKET, (IntPtr)1);
            }

            MessageToMainWindow( WM_TNCI_PACKET, 20, IntPtr.Zero); 
			
			// True only if the target window was found, here or earlier.
			return IsActive();
        }

        public void Resync()
        {
            MessageToMainWindow(WM_TNCI_PACKET, 10, IntPtr.Zero);
            MessageToMainWindow(WM_TNCI_PACKET, 20, IntPtr.Zero);
        }

        public bool IsActive()
        {
            return MainWindowHWND != IntPtr.Zero;
        }
        
        public ArrayList GetMessageList()
        {
            return MessageList;
        }

        public void RemoveData(int id)
        {
            // Only the first packet with a matching id is removed; returning right after Remove
            // stops the enumerator, which would throw on its next MoveNext over a changed list.
            IEnumerator e = MessageList.GetEnumerator();
            while (e.MoveNext()) 
            {
                TNCNotifyPacket p = (TNCNotifyPacket)e.Current;
                if (p.GetID() == id)
                {
                                MessageList.Remove(p);
                    notification.RemoveNotificationFromTNC(p);
                    return;
                }
            }
        }

        /// <summary>
        /// Linear scan; returns the first match or null if none.
        /// </summary>
        public TNCNotifyPacket SearchPacketFromID(int id)
        {
            foreach (TNCNotifyPacket p in MessageList)
            {
                if (p.GetID() == id)
                {
                    return p;                    
                }
            }
            return null;
        }

        #endregion

        #region WndProc
        private bool OnCopyData(IntPtr hWnd, COPYDATASTRUCT cds)
        {
            IntPtr p_packet = cds.lpData;
			// Tag 2 is one packet, tag 3 replaces the whole list, WM_TOS_FORE_BOARD only raises
			// the board; any other tag is ignored.
			uint tag = (uint)((IntPtr)cds.dwData);

			if (tag == 2)
			{
				// Too short for a header: the message is dropped but still reported as handled.
				if (cds.cbData < Marshal.SizeOf(typeof(TNC_NOTIFY_PACKET_HEADER)))
				{
					return true;
				}
				// packet header parsing
				TNC_NOTIFY_PACKET_HEADER NotifyHeader = (TNC_NOTIFY_PACKET_HEADER)Marshal.PtrToStructure( p_packet, typeof(TNC_NOTIFY_PACKET_HEADER));
				// skip header
				p_packet = new IntPtr(p_packet.ToInt64() + Marshal.SizeOf(NotifyHeader));

				// Header and body must both fit: for example, with a 40-byte header and cbSize
				// 100, cbData must be at least 140 or the packet is silently dropped.
				int datasize = cds.cbData;
				uint data = NotifyHeader.cbSize;
				SYSTEMTIME date = NotifyHeader.date;

            // get packet
				if (datasize >= Marshal.SizeOf(NotifyHeader) + data) 
				{
	            // register new packet for id

					int nid = NotifyHeader.ID;

					/* add message to the list */
					TNCNotifyPacket p = new TNCNotifyPacket(p_packet, data);
                    p.SetID(nid);
                    p.SetDate(date);
                    // Packets for which isNotQueued is true are neither listed nor notified.
                    if (!p.isNotQueued())
                    {
                        MessageList.Add(p);
                        notification.AddNotificationFromTNC(p);
                    }
				}
			}
			else if (tag == 3)
			{
				// The list is cleared first and rebuilt from consecutive header+body records.
				ClearTable();
                int num = cds.cbData;
                int i = 0;
                int headerSize = Marshal.SizeOf(typeof(TNC_NOTIFY_PACKET_HEADER));
                // num is the count of unread bytes; the loop stops when less than a header remains
                // or a body overruns, so a truncated last record is dropped and earlier ones are
                // kept.
                while (headerSize <= num)
                {
                    TNC_NOTIFY_PACKET_HEADER NotifyHeader = (TNC_NOTIFY_PACKET_HEADER)Marshal.PtrToStructure(p_packet, typeof(TNC_NOTIFY_PACKET_HEADER));
                    p_packet = new IntPtr(p_packet.ToInt64() + Marshal.SizeOf(NotifyHeader));
                    num -= Marshal.SizeOf(NotifyHeader);
                    int id = NotifyHeader.ID;
                    uint size = NotifyHeader.cbSize;
                    if (size > (uint)num)
                    {
                        break;
                    }
                    SYSTEMTIME date = NotifyHeader.date;
                    TNCNotifyPacket p = new TNCNotifyPacket(p_packet, size);
                    p.SetID(id);
                    p.SetDate(date);
                    if (!p.isNotQueued())
                    {
                        MessageList.Add(p);
                    }
                    // Advance past the body to the next header.
                    p_packet = new IntPtr(p_packet.ToInt64() + size);
                    num -= (int)size;
                    Debug.WriteLine(Convert.ToString(i) + "target" + p.getcontrolName() + "procurtype" +p.GetProcRuleID()  );
                    i++;
                }
                // send all messages
                notification.AddNotificationsFromTNC(MessageList);
            }
            else if (tag == (uint)TOS_MESSAGE.WM_TOS_FORE_BOARD)
            {
                notification.ForegroundBulletinBoard();
            }
    		
            return true;
        }

        private bool OnTnciPacket(IntPtr wParam, IntPtr lParam)
        {
            // lParam carries the packet id for removal; for WM_SET_ALWAYS_TOP, 1 means on.
            int id = (int)((IntPtr)lParam);
            uint msg = (uint)((IntPtr)wParam);

            if (msg == (uint)TOS_MESSAGE.WM_TNCI_PACKET_REMOVE) 
            {
                RemoveData(id);
            }
            else if (msg == (uint)TOS_MESSAGE.WM_TOSBOARD_OPEN)
            {
                notification.OpenTosBoardFromTNC();
            }
            else if (msg == (uint)TOS_MESSAGE.WM_SET_ALWAYS_TOP)
            {
                notification.AlwaysTopFromTNC(((int)((IntPtr)lParam)) == 1);
            }
            else if (msg == (uint)TOS_MESSAGE.WM_TOS_FORE_BOARD)
            {
                notification.ForegroundBulletinBoard();
            }

            return true;
        }

        /// <summary>
        /// WM_COPYDATA's buffer belongs to the sender and is valid only during this call, so it is
        /// parsed synchronously here; the two handled messages skip base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if ( m.Msg == TNCReciever.WM_COPYDATA )
            {
                OnCopyData( m.WParam, (COPYDATASTRUCT)Marshal.PtrToStructure( m.LParam, typeof(COPYDATASTRUCT) ) );
            }
            else if ( m.Msg == WM_TNCI_PACKET )
            {
                OnTnciPacket( m.WParam, m.LParam );
            }
            else
                base.WndProc(ref m);
        }

        #endregion

        #region internal function
        private void ClearTable()
        {
            MessageList.Clear();
        }

        private IntPtr UI_Initialize()
        {
            MainWindowProcessID = IntPtr.Zero;
            // Matches on title only (class is null), so the first window with that title is used.
            MainWindowHWND = FindWindow( null, TNC_TARGET_WINDOW_NAME );
            if ( MainWindowHWND != IntPtr.Zero )
            {
                IntPtr nullIntPtr = IntPtr.Zero;
                // The process id is written through the ref argument; the returned thread id is
                // discarded.
                GetWindowThreadProcessId(MainWindowHWND, ref nullIntPtr);
                MainWindowProcessID = nullIntPtr;
            }
            return MainWindowHWND;
        }

        private bool MessageToMainWindow( int cmd, int msg, IntPtr para )
        {
            // The lookup is retried on every send while the handle is zero; once found, the handle
            // is reused and never looked up again.
            if ((this.MainWindowHWND == IntPtr.Zero) && (UI_Initialize() == IntPtr.Zero))
            {
                return false;
            }
            IntPtr result = IntPtr.Zero;

            // SMTO_ABORTIFHUNG returns at once if the target is hung; otherwise it waits up to
            // 10000 ms. A zero return means failure or timeout.
            if (SendMessageTimeout(this.MainWindowHWND, cmd, (IntPtr)msg, para, SMTO_ABORTIFHUNG,
                sendmessage_timeout, ref result) == 0)
            {
                    return false;
            }
            return true;
        }
        #endregion

        #region external function
        public void ReplyMessage(TNCNotifyPacket packet)
        {
            // UInt32.MaxValue is ASFW_ANY, letting any process take the foreground, so the main
            // window can come forward after this reply.
            AllowSetForegroundWindow(UInt32.MaxValue);
            // Types 0 and 1 both send command 4 with the id in the high 16 bits and the type in
            // the low 16 bits: id 5 gives 0x0005FFFF for type 0 and 0x00050000 for type 1. Any
            // other type sends command 11.
            int res_type = packet.GetResType();
            if (res_type == 0)
            {
                int param = packet.GetID();
                param <<= 16;
                param |= 0xffff;
                MessageToMainWindow(WM_TNCI_PACKET, 4, (IntPtr)param);
            }
            else if (res_type == 1)
            {
                int param = packet.GetID();
                param <<= 16;
                param = param | 0x0000;
                MessageToMainWindow(WM_TNCI_PACKET, 4, (IntPtr)param);
            }
            else
            {
                MessageToMainWindow( WM_TNCI_PACKET, 11, IntPtr.Zero);
            }
        }
        public void OpenTNC()
        {
            // Same command as the fallback branch of ReplyMessage.
            MessageToMainWindow(WM_TNCI_PACKET, 11, IntPtr.Zero);
        }
        #endregion
    }
}
