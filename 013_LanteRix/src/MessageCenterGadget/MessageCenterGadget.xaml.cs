/*
 * Receives notifications from a TNCReciever and shows them as NotificationNote gadgets laid out
 * along the bottom of the board. Critical and normal notes are kept apart, each with its own note
 * list, fixed-size display slots and active note. OnPinned creates and starts the receiver and
 * retries on a DispatcherTimer until the start succeeds or the retry count runs out. Each add,
 * remove, activate or unpin rebuilds the layout through RelocateNotes. The owner IDs of pending
 * messages are forwarded to a static LaptopCenterGadget, and the static fields let that gadget and
 * this one be set up in either order.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml;
using BulletinBoard.GadgetV1;
using LanteRix;


namespace MessageCenterGadget
{
	public partial class MessageCenterGadget : UserControl, IGadget, TNCNotification, IGadgetTNC
	{
		/// <summary>
		/// A struct held in two fields and passed by ref to the placement overload, so the new slot
		/// arrays it assigns land in the fields themselves.
		/// </summary>
		private struct NotificationsData
		{
			public ArrayList notes;
			public NotificationNote[] displayed;
			public NotificationNote active;
			/// <summary>
			/// Animates only the active note, or the first filled slot when there is none. At most
			/// one note animates.
			/// </summary>
			public void AnimateActiveNote()
			{
				if(active != null)
				{
					active.Animation();
					return;
				}
				foreach(NotificationNote nn in displayed)
				{
					if(nn != null)
					{
						nn.Animation();
						return;
					}
				}
				return;
			}
			public void AnimateNotes()
			{
				foreach(NotificationNote nn in displayed)
				{
					if(nn != null)
					{
						nn.Animation();
					}
				}
			}
			/// <summary>
			/// True as soon as any display slot holds a note.
			/// </summary>
			public Boolean IsVisible
			{
				get
				{
					foreach(NotificationNote nn in displayed)
					{
						if(nn != null)
							return true;
					}
					return false;
				}
			}
		};
		/// <summary>
		/// Sorts by GetDate64, larger values first. For example, d1 = 5 and d2 = 3 return -1, so n1
		/// comes before n2.
		/// </summary>
		private class DateSort : IComparer
		{
			public int Compare(object n1, object n2)
			{
				UInt64 d1 = ((NotificationNote)n1).GetData().GetDate64();
				UInt64 d2 = ((NotificationNote)n2).GetData().GetDate64();
				if(d1 == d2)
					return 0;
				if(d1 < d2)
					return 1;
				return -1;
			}
		};
		private enum InitializeTimerState
		{
			BeforePinned,
			Working,
			Initialized,
			Timeout
		};
		private InitializeTimerState timerstate;
		private DispatcherTimer timer;
		private int timercount;
		private IBulletinBoard _bulletinboard;
		private IBulletinBoardInternal _bulletinboardinternal;
		private TNCReciever tnc;
		/// <summary>
		/// True only while RelocateNotes removes displayed notes from the board. Unpin does nothing
		/// while it is set, so calls made during that loop leave the lists unchanged.
		/// </summary>
		private Boolean relocating;

		private NotificationsData notifications_normal;
		private NotificationsData notifications_critical;

		/// <summary>
		/// Set in OnPinned and cleared in OnUnpinned. It lets the static SetLaptopCenter push IDs
		/// to the pinned instance.
		/// </summary>
		public static MessageCenterGadget mscobject;

		/////////////////
		//  for LaptopCenter and LaptopCenterGadget
		static LaptopCenterGadget.LaptopCenterGadget laptopcenter;

		// for animation in balloon
		public void AnimateNotificationNotes()
		{
			notifications_normal.AnimateNotes();
			notifications_critical.AnimateNotes();
		}

		public MessageCenterGadget(XmlElement elm, double width, double height){
			MyDebug.Enter();
			InitializeComponent();
			Configulation.Load();
			relocating = false;
			notifications_normal.notes = new ArrayList();
			notifications_critical.notes = new ArrayList();
			// The slot counts come from configuration. Notes beyond those counts stay in the notes
			// lists but are never placed.
			notifications_normal.displayed = new NotificationNote[Configulation.MessageCenterNonCriticalMaxCount];
			notifications_critical.displayed = new NotificationNote[Configulation.MessageCenterCriticalMaxCount];

			MyDebug.WriteLine("TimerState = BeforePinned");
			timerstate = InitializeTimerState.BeforePinned;
		}

		public void Resync()
		{
			MyDebug.Enter();
			// Needs tnc, which only exists after OnPinned.
			tnc.Resync();
		}

		/// <summary>
		/// Takes every displayed note off the board, then empties both lists and replaces the slot
		/// arrays with new empty ones of the configured sizes.
		/// </summary>
		private void FlushNotes()
		{
			MyDebug.Enter();
			foreach(NotificationNote n in notifications_normal.displayed)
			{
				if(n != null && _bulletinboard.IsGadgetOnBoard(n))
				{
					_bulletinboard.RemoveGadget(n);
				}
			}
			notifications_normal.notes.Clear();
			notifications_normal.displayed = new NotificationNote[Configulation.MessageCenterNonCriticalMaxCount];

			foreach(NotificationNote n in notifications_critical.displayed)
			{
				if(n != null && _bulletinboard.IsGadgetOnBoard(n))
				{
					_bulletinboard.RemoveGadget(n);
				}
			}
			notifications_critical.notes.Clear();
			notifications_critical.displayed = new NotificationNote[Configulation.MessageCenterCriticalMaxCount];
		}

		private NotificationNote AddNote(TNCNotifyPacket p)
		{
			MyDebug.Enter();
			// Only records the note. Placing it is left to the caller, either through ActiveNote
			// or a direct RelocateNotes.
			NotificationNote note = new NotificationNote(this, tnc, p);
			if(p.isCritical())
			{
				notifications_critical.notes.Add(note);
			}
			else
			{
				notifications_normal.notes.Add(note);
			}
			return note;
		}
		private void RemoveNote(TNCNotifyPacket p)
		{
			MyDebug.Enter();
			if(p.isCritical())
			{
				// The active reference is cleared by ID so that placement doesn't look for a note
				// that has gone.
				if(notifications_critical.active != null && notifications_critical.active.GetData().GetID() == p.GetID())
				{
					notifications_critical.active = null;
				}
			}
			else
			{
				if(notifications_normal.active != null && notifications_normal.active.GetData().GetID() == p.GetID())
				{
					notifications_normal.active = null;
				}
			}
			foreach(NotificationNote n in notifications_normal.notes)
			{
				if(n.GetID() == p.GetID())
				{
					// The break must stay, because removing from an ArrayList during foreach
					// invalidates the enumerator. Only the first note with a matching ID is
					// removed from each list.
					notifications_normal.notes.Remove(n);
					break;
				}
			}
			foreach(NotificationNote n in notifications_critical.notes)
			{
				if(n.GetID() == p.GetID())
				{
					notifications_critical.notes.Remove(n);
					break;
				}
			}
			RelocateNotes();
		}
		public void ActiveNote(NotificationNote act)
		{
			MyDebug.Enter();
			// The active note of its group is placed on the board last, which is why a change of
			// active note triggers a relocation.
			if(act.GetData().isCritical())
			{
				notifications_critical.active = act;
			}
			else
			{
				notifications_normal.active = act;
			}
			RelocateNotes();
		}
		public void Click(NotificationNote act)
		{
			MyDebug.Enter();
			ActiveNote(act);
			// The pin is shown only for normal notes, since critical ones can't be unpinned.
			if(!act.GetData().isCritical())
			{
				_bulletinboardinternal.ShowPinOnGadget(act , true);
			}
			act.scrollviewer.Focus();
		}
		public void Unpin(NotificationNote note)
		{
			MyDebug.Enter();
			if(note.GetData().isCritical())
			{
				// Critical gadget cannot be removed
				return;
			}
			if(!relocating)
			{
				// A note is removed only if it is both displayed and active; any other note is
				// just relocated. The neighbour becomes active: with the note in slot 2, slot 1
				// does; with it in slot 0, slot 1 does, and that may be null.
				for(int i = 0; i < notifications_normal.displayed.Length; i++)
				{
					if(notifications_normal.displayed[i] == notifications_normal.active &&
					   notifications_normal.displayed[i] == note)
					{
						notifications_normal.active = (i > 0 ? notifications_normal.displayed[i - 1] : null);
						if(notifications_normal.active == null)
						{
							notifications_normal.active = (i + 1 < notifications_normal.displayed.Length ? notifications_normal.displayed[i + 1] : null);
						}
						notifications_normal.notes.Remove(notifications_normal.displayed[i]);
						break;
					}
				}
				RelocateNotes();
			}
		}

		private void RelocateNotes()
		{
			MyDebug.Enter();
            relocating = true;
			// Exceptions while taking notes off the board are caught and ignored, so placement
			// still runs.
			try
			{
                foreach (NotificationNote n in notifications_critical.displayed)
                {
                    if (n != null && _bulletinboard.IsGadgetOnBoard(n))
                    {
                        _bulletinboard.RemoveGadget(n);
                    }
                }
                notifications_critical.displayed = new NotificationNote[Configulation.MessageCenterCriticalMaxCount];
                foreach (NotificationNote n in notifications_normal.displayed)
                {
                    if (n != null && _bulletinboard.IsGadgetOnBoard(n))
                    {
                        _bulletinboard.RemoveGadget(n);
                    }
                }
                notifications_normal.displayed = new NotificationNote[Configulation.MessageCenterNonCriticalMaxCount];
			}
			catch
			{
			}
            relocating = false;
			_bulletinboard.GetTransparentArea();
			Size s = _bulletinboard.GetBoardSize();
			// Both groups are placed 15 units above the board's bottom edge, each with its own
			// configured start X and spacing.
			RelocateNotes((double)Configulation.MessageCenterNonCriticalX, s.Height - 15, (double)Configulation.MessageCenterNonCriticalInterval, ref notifications_normal);
			RelocateNotes((double)Configulation.MessageCenterCriticalX, s.Height - 15, (double)Configulation.MessageCenterCriticalInterval, ref notifications_critical);
            bool isvisible = notifications_normal.IsVisible || notifications_critical.IsVisible;
            // The board must be the GarlaLin gadget type here, or the cast throws.
            RenlaNia.GarlaLin_Gadget tg = (RenlaNia.GarlaLin_Gadget)_bulletinboard ;
            // Tells the board whether any note is currently shown.
            tg.HasNotificationNote = isvisible;
		}
		private void RelocateNotes(double x, double y, double inc, ref NotificationsData nd)
		{
			MyDebug.Enter();
			int max = nd.displayed.Length;
			Point[] pos = new Point[max];
			int i = 0;
			int active;

			// Fills the slots newest first and records the active note's index, which defaults to
			// 0. The start X moves by one step per unfilled slot. With max 3, two notes, x 100 and
			// inc 20, the positions are 120, 140 and 160, and the notes take 120 and 140.
			nd.notes.Sort(new DateSort());
			active = 0;
			foreach (NotificationNote node in nd.notes)
			{
				if(nd.active == node)
					active = i;
				nd.displayed[i] = node;
				i++;
				if(i >= max)
				{
					break;
				}
			}
			x = x + ((max - i) * inc);
			for(int n = 0 ; n < max ; n++)
			{
				pos[n] = new Point(x, y);
				x = x + inc;
			}
			i--;
			// Notes after the active one are added from the last slot down, then slots 0 through
			// active, so the active note is added last. With no notes, i becomes -1, this loop is
			// skipped, and the null check below handles slot 0.
			for(; i > active ; i--)
			{
				nd.displayed[i].Width = Configulation.MessageCenterNoteWidth;
				nd.displayed[i].Height = Configulation.MessageCenterNoteHeight;
				_bulletinboard.AddGadget(nd.displayed[i], pos[i]);
			}
			for(i = 0 ; i <= active ; i++)
			{
				if(nd.displayed[i] != null)
				{
					nd.displayed[i].Width = Configulation.MessageCenterNoteWidth;
					nd.displayed[i].Height = Configulation.MessageCenterNoteHeight;
					_bulletinboard.AddGadget(nd.displayed[i], pos[i]);
				}
			}
		}

		private void DisplayMessages()
		{
			MyDebug.Enter();
			ArrayList list = tnc.GetMessageList();
			// The remaining count is formatted into the MessageCenterRemainingMessages resource
			// string.
			if(list.Count > 0)
			{
				text.Text = string.Format((String)FindResource("MessageCenterRemainingMessages"), list.Count);
			}
			else
			{
				text.Text = (String)FindResource("MessageCenterNoMessages");
			}
		}
		/////////////////////////////
		public static void SetLaptopCenter(LaptopCenterGadget.LaptopCenterGadget gadget)
		{
			MyDebug.Enter();

			// When no instance is pinned yet, OnPinned sends the IDs later instead.
			laptopcenter = gadget;
			if(mscobject != null)
				mscobject.SendToLaptopCenter();
		}
		///////////////////////////////
		// from NotificationNote
		public void NotifyFromNotificationNote()
		{
		}
		///////////////////////////////
		// from TNC
		public void AddNotificationFromTNC(TNCNotifyPacket p){
			MyDebug.Enter();
			// The count text and laptop center are updated first; ActiveNote then places the new
			// note as active before it animates.
			DisplayMessages();
			SendToLaptopCenter();
			NotificationNote n = AddNote(p);
			ActiveNote(n);
			n.Animation();
		}
		public void AddNotificationsFromTNC(ArrayList p){
			MyDebug.Enter();
			// Replaces everything: the old notes are flushed, all packets are added, and the
			// layout is rebuilt once at the end.
			FlushNotes();
			DisplayMessages();
			SendToLaptopCenter();
			foreach(TNCNotifyPacket pack in p)
			{
				AddNote(pack);
			}
			RelocateNotes();
		}
		public void RemoveNotificationFromTNC(TNCNotifyPacket p){
			MyDebug.Enter();
			DisplayMessages();
			SendToLaptopCenter();
			RemoveNote(p);
		}
		public void OpenTosBoardFromTNC(){
			MyDebug.Enter();
			_bulletinboardinternal.ShowGarlaLin();
			_bulletinboardinternal.SetForegroundWindow();
		}
		public void AlwaysTopFromTNC(Boolean enable){
			MyDebug.Enter();
			_bulletinboardinternal.SetTopMost(enable);
		}
		public void ForegroundBulletinBoard()
		{
			MyDebug.Enter();
			_bulletinboardinternal.SetForegroundWindow();
		}
		//////////////////////////////

		private void SendToLaptopCenter()
		{
			MyDebug.Enter();
			ArrayList ids = new ArrayList();
			// Collects one owner per pending message, duplicates included, and does nothing
			// further while no laptop center is set.
			foreach (TNCNotifyPacket pack in tnc.GetMessageList()) {
				ids.Add(pack.GetMessageOwner());
			}
			// Send to LaptopCenter
			if(laptopcenter!=null)
				laptopcenter.ChangeNotify(ids);
		}

		private void StartTimer()
		{
			MyDebug.Enter();
			// The counter is reset on every start, and the interval is in seconds. With a count of
			// 3, four failed ticks pass before the timeout, since the timeout check happens before
			// the decrement.
			timercount = Configulation.MessageCenterInitializeRetryCount;
			MyDebug.WriteLine("TimerState = Working");
			timerstate = InitializeTimerState.Working;
			timer = new DispatcherTimer();
			timer.Interval = new TimeSpan(0, 0, Configulation.MessageCenterInitializeTimer);
			timer.Tick += new EventHandler(InitializeIntervalTimer);
			timer.Start();
		}
		private void StopTimer()
		{
			MyDebug.Enter();
			timer.Stop();
		}
		private void InitializeTNC()
		{
			MyDebug.Enter();
			// The first start attempt runs at once; the timer only takes over after a failure.
			if(!tnc.Start())
			{
				// retry start TNC service
				StartTimer();
				return;
			}
			MyDebug.WriteLine("TimerState = Initialized");
			timerstate = InitializeTimerState.Initialized;
			DisplayMessages();
		}
		private void InitializeIntervalTimer(object o, EventArgs e)
		{
			MyDebug.Enter();
			if(tnc.Start())
			{
				StopTimer();
				MyDebug.WriteLine("TimerState = Initialized");
				timerstate = InitializeTimerState.Initialized;
				DisplayMessages();
				return;
			}
			// timeout
			if(timercount == 0)
			{
				StopTimer();
				MyDebug.WriteLine("TimerState = Timeout");
				timerstate = InitializeTimerState.Timeout;
				text.Text = (String)FindResource("MessageCenterNotReady");
				return;
			}
			timercount--;
			MyDebug.WriteLine("Decrement counter {0}", timercount);
		}

		//////////////////////////////////////////////////////////////
		//  for BulletinBoard
		// From IGadget interface
		public System.Windows.FrameworkElement GetFrameworkElement() {
			return this;
		}
		public String GetGadgetClassName() {
 			return typeof(MessageCenterGadget).FullName;
		}
		public void OnDoubleClick(MouseButtonEventArgs e)
		{
		}
		public Boolean IsWidthResizable(){
			return false;
		}
		public Boolean IsHeightResizable(){
			return false;
		}
		public ResizeType IsResizable()
		{
			return ResizeType.None;
		}
		public Boolean IsRotatable(){
			return false;
		}
		public Boolean HasTooltip(){
			return false;
		}
		public String GetTooltipText(){
			return "";
		}
		public bool IsDraggable(Point pointOnGadget){
			return true;
		}
		public Boolean IsSerializable(){
			return false;
		}
		public void Serialize(XmlElement xmlElement,String xmlFilePath){
		}
		public void OnPinned(IBulletinBoard board)
		{
			// The board references are stored before the receiver is created and started, because
			// the notification handlers use them. The direct cast throws if the board lacks
			// IBulletinBoardInternal.
			_bulletinboard = board;
			_bulletinboardinternal = (IBulletinBoardInternal)board;
			tnc = new TNCReciever(this);
			InitializeTNC();
			mscobject = this;
			if(laptopcenter != null)
				SendToLaptopCenter();
		}
		public void OnUnpinned(){
			// Notes are flushed from the board before the receiver is disposed. Clearing mscobject
			// stops SetLaptopCenter from pushing to this instance.
			FlushNotes();
			tnc.Dispose();
			mscobject = null;
		}
		public void OnDestroy(){
		}
		public Size GetSize()
		{
			return new Size(ActualWidth, ActualHeight);
		}
		public void SetSize(Size size, ResizeEdge edge)
		{
		}
		//for V228
		public bool IsDraggable(MouseButtonEventArgs e) {
			return true;
		}
		// for TNC
		public bool IsTNC()
		{
			return true;
		}
		public bool IsVolatile()
		{
			return false;
		}
		private void Button_Click(object sender, RoutedEventArgs e) {
			tnc.OpenTNC();
		}
	}
}
