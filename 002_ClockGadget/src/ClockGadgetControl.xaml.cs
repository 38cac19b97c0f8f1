/*
 * A board gadget that shows the current time in a chosen time zone through one of four
 * interchangeable clock faces. showStyle puts one face control into LayoutRoot and keeps it as the
 * IClockStyle that UpdateTime draws to, so the constructors set the name, zone and face number
 * before calling it. OnPinned stores the board, hooks the timer and draws at once. Each tick
 * redraws and aims the next tick at the coming minute boundary, and OnUnpinned or OnDestroy unhook
 * the timer. The settings menu opens a dialog; an OK result replaces the three settings, notifies
 * the board, rebuilds the face and redraws.
 */
namespace ClockGadget
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Markup;
    using BulletinBoard.Gadget;
    using System.Xml.Linq;
    using System.Resources;

    public partial class ClockGadgetControl : UserControl, IGadget, IGadgetContextMenu
    {
        /// <summary>
        /// WinForms timer whose Interval is reset by every UpdateTime so that ticks fall near the
        /// start of each minute; its Tick handler is attached in OnPinned and detached in
        /// OnUnpinned and OnDestroy.
        /// </summary>
        System.Windows.Forms.Timer clockTimer = new System.Windows.Forms.Timer();

        public ClockGadgetControl()
        {
            InitializeComponent();
            _clockName = "";
            _clockFaceNo = 1;
            // Without arguments the clock is unnamed, follows the machine's local time zone and
            // uses face 1.
            string _zID = TimeZoneInfo.Local.Id;
            _timeZoneID = _zID;
            showStyle(_clockFaceNo);
        }

        public ClockGadgetControl(string clockName, string timeZoneID, int clockFaceNo)
        {
            InitializeComponent();
            _clockName = clockName;
            _timeZoneID = timeZoneID;
            _clockFaceNo = clockFaceNo;
            showStyle(_clockFaceNo);
        }

        /// <summary>
        /// Any number other than 2, 3 or 4 takes the default branch and shows face 1, so an
        /// out-of-range value still yields a clock. Face 3 sizes ClockControl to 144x82; the other
        /// faces use 166x166.
        /// </summary>
        public void showStyle(int no)
        {

            // Clearing first leaves only the new face in LayoutRoot, and _clockStyle is replaced
            // so that later updates go to it.
            LayoutRoot.Children.Clear();
            switch (no)
            {
                case 2:
                    ClockStyle2 cs2 = new ClockStyle2();
                    ClockControl.Height = 166;
                    ClockControl.Width = 166;
                    this.LayoutRoot.Children.Add(cs2);
                    _clockStyle = cs2;
                    break;
                case 3:
                    ClockStyle3 cs3 = new ClockStyle3();
                    ClockControl.Height = 82;
                    ClockControl.Width = 144;
                    this.LayoutRoot.Children.Add(cs3);
                    _clockStyle = cs3;
                    break;
                case 4:
                    ClockStyle4 cs4 = new ClockStyle4();
                    ClockControl.Height = 166;
                    ClockControl.Width = 166;
                    this.LayoutRoot.Children.Add(cs4);
                    _clockStyle = cs4;
                    break;
                default:
                    ClockStyle1 cs1 = new ClockStyle1();
                    ClockControl.Height = 166;
                    ClockControl.Width = 166;
                    this.LayoutRoot.Children.Add(cs1);
                    _clockStyle = cs1;
                    break;
            }
        }

        public void UpdateTime()
        {
            // FindSystemTimeZoneById throws if the stored id is not a time zone known to this
            // machine, for example an id read back from saved XML.
            TimeZoneInfo zinfo = TimeZoneInfo.FindSystemTimeZoneById(_timeZoneID);
            DateTime currentTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, zinfo);

            _clockStyle.forwordHands(currentTime, _clockName);
            // This is the number of milliseconds left until the next local minute. At 12:34:20.250
            // it is 60000 - 20000 - 250 = 39750, so the next redraw comes just after the minute
            // changes.
            clockTimer.Interval = 60000 - (DateTime.Now.Second * 1000) - DateTime.Now.Millisecond;
        }

        /// <summary>
        /// Tick handler that forwards to UpdateTime. It is removed with a new delegate for the same
        /// method and instance, which matches the one that was added.
        /// </summary>
        public void UpdateTime(Object source, EventArgs arg)
        {
            UpdateTime();
        }

        /// <summary>
        /// Element names shared with ClockGadgetFactory.Deserialize, so renaming one side breaks
        /// loading of saved clocks.
        /// </summary>
        public const string CLOCKNAME_ELEMENT = "clockname";
        public const string TIMEZONEID_ELEMENT = "timezoneid";
        public const string CLOCKFACE_ELEMENT = "clockfaceno";
        string _clockName;
        string _timeZoneID;
        int _clockFaceNo;
        IBulletinBoard _board;
        IClockStyle _clockStyle;

        
        /// <summary>
        /// The child window host is taken from _board, so this needs OnPinned to have stored the
        /// board first.
        /// </summary>
        void OpenClockDialog()
        {
            // input time zone
            ClockSettingWindow setWin = new ClockSettingWindow(_clockName, _timeZoneID, _clockFaceNo);            

            IBulletinBoardChildWindowHost cwinHost = _board.GetChildWindowHost();            
            ChildWindowResult result = cwinHost.ShowChildWindow(setWin, "", ChildWindowButton.OKCancel);

            if (result == ChildWindowResult.OK)
            {
                // The combo box holds TimeZoneInfo objects, so the selection is cast back to read
                // its Id.
                TimeZoneInfo selectedTimeZone = (TimeZoneInfo)setWin.timeZoneComboBox.SelectedItem;
                string clockName2 = setWin.NameTextBOX.Text;
                _clockName = clockName2;
                _timeZoneID = selectedTimeZone.Id;
                _clockFaceNo = setWin._clockFaceNo;
                if (_board != null)
                {
                    // The board is notified after the new values are stored in the fields, so
                    // anything it reads then sees the updated settings.
                    _board.OnGadgetSettingUpdated(this);
                }
                // The face is rebuilt and then drawn at once, so it shows the time without waiting
                // up to a minute for the next tick.
                this.showStyle(_clockFaceNo);
                this.UpdateTime();
            }
        }

        #region IGadget メンバ

        public FrameworkElement GetFrameworkElement()
        {
            return this;
        }

        public string GetGadgetClassName()
        {
            return typeof(ClockGadgetControl).FullName;
        }

        public Size GetSize()
        {
            return new Size(ActualWidth, ActualHeight);
        }

        public string GetTooltipText()
        {
            TimeZoneInfo zinfo = TimeZoneInfo.FindSystemTimeZoneById(_timeZoneID);
            DateTime currentTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, zinfo);
            string hour = currentTime.Hour.ToString();
            // Adding 100 and taking two characters zero-pads the minute: 7 becomes "107" and then
            // "07". The hour is not padded, giving for example "9:07".
            string min = (currentTime.Minute + 100).ToString().Substring(1, 2);
            string desc = hour + ":" + min;
            return desc;
        }

        public bool HasTooltip()
        {
            return true;
        }

        public bool IsDraggable(Point pointOnGadget)
        {
            return true;
        }

        public bool IsHeightResizable()
        {
            return false;
        }

        public ResizeType IsResizable()
        {
            return ResizeType.FreeSizing;
        }

        public bool IsRotatable()
        {
            return true;
        }

        public bool IsSerializable()
        {
            return true;
        }

        public bool IsWidthResizable()
        {
            return false;
        }

        public void OnDestroy()
        {
            // This mirrors OnUnpinned, so no tick reaches a destroyed gadget.
            clockTimer.Tick -= new EventHandler(UpdateTime);
            clockTimer.Enabled = false;
        }

        public void OnDoubleClick(Point pointOnGadget)
        {
        }

        public void OnPinned(IBulletinBoard board)
        {
            _board = board;
            clockTimer.Tick += new EventHandler(UpdateTime);
            clockTimer.Enabled = true;
            // Drawing immediately also sets the first Interval, so the first tick already falls
            // near the minute boundary.
            UpdateTime();
        }

        public void OnUnpinned()
        {
            clockTimer.Tick -= new EventHandler(UpdateTime);
            clockTimer.Enabled = false;
        }

        /// <summary>
        /// Each setting becomes a child element; the factory finds them again by name, searching at
        /// any depth.
        /// </summary>
        public void Serialize(XElement xmlElement, IGadgetStorage storage)
        {
            xmlElement.Add(new XElement(TIMEZONEID_ELEMENT, _timeZoneID));
            xmlElement.Add(new XElement(CLOCKNAME_ELEMENT, _clockName));
            xmlElement.Add(new XElement(CLOCKFACE_ELEMENT, _clockFaceNo.ToString()));
        }

        public void SetSize(Size size, ResizeEdge edge)
        {
            Width = size.Width;
            Height = size.Height;
        }

        public string GetDebugString()
        {
            return "Clock";
        }

        #endregion

        #region IGadget メンバ

        public string GetDescription()
        {
            // The display name comes from the control's "displayname" resource; as-cast gives null
            // if that resource is not a string.
            return FindResource("displayname") as string;
        }

        #endregion

        #region IGadgetContextMenu メンバ

        public object[] GetCustomMenuItems()
        {
            return null;
        }

        public bool HasCustomMenuItems()
        {
            return false;
        }

        public bool HasSettingsMenu()
        {
            return true;
        }

        public void OnGadgetContextMenuOpening(ContextMenuEventArgs e, ContextMenu contextMenu)
        {
        }

        public void OnSettingMenuClicked()
        {
            OpenClockDialog();
        }

        public bool SuppressDefaultContextMenu()
        {
            return false;
        }

        #endregion
    }
}
