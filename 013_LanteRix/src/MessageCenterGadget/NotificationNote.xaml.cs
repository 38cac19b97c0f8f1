/*
 * Shows one notification packet as a note on the bulletin board: the component name in bold on the
 * first line, the message below it, and a background colour chosen by criticality. Double-clicks
 * on the note or its text send a reply for the packet through the TNC receiver. Left-button
 * presses on the grid or text are reported to the owning message center, and unpinning asks that
 * center to unpin the note. It describes itself to the board as a fixed-size, draggable,
 * non-serializable, volatile TNC gadget and exposes the packet and its ID.
 */
using System;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Documents;
using BulletinBoard.GadgetV1;
using System.Windows.Media.Animation;
using System.Resources;
using TosWebSliceHelper;

namespace MessageCenterGadget
{
    /// <summary>
    /// Interaction logic for NotificationNote.xaml
    /// </summary>
    public partial class NotificationNote : UserControl, IGadget, IGadgetTNC
    {
        /// <summary>
        /// Set in OnPinned; the internal interface is obtained by casting the same board.
        /// </summary>
        BulletinBoard.GadgetV1.IBulletinBoard _bulletinboard;
        IBulletinBoardInternal _bulletinboardinternal;
        /// <summary>
        /// The owning message center, which receives clicks and unpin requests.
        /// </summary>
        MessageCenterGadget center;
        /// <summary>
        /// Receives the reply when the note is double-clicked.
        /// </summary>
        TNCReciever tnc;
        /// <summary>
        /// The notification shown; GetID and GetData read from it.
        /// </summary>
        TNCNotifyPacket packet;

        public NotificationNote(MessageCenterGadget mcg, TNCReciever t, TNCNotifyPacket p)
        {
            MyDebug.Enter();
            center = mcg;
            packet = p;
            tnc = t;

            InitializeComponent();

            this.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(NotificationNote_MouseDoubleClick);

            textBox.FontSize = LanteRix.Configulation.MessageCenterFontSize;
            // With a line spacing setting of 0, BlockLineHeight forces every line to exactly the
            // font size. Any other value keeps the default line stacking.
            if(LanteRix.Configulation.MessageCenterLineSpacing == 0)
            {
                textBox.LineHeight = textBox.FontSize;
                textBox.LineStackingStrategy = System.Windows.LineStackingStrategy.BlockLineHeight;
            }
            // Clears the inlines before adding the name run and the message run, so only this
            // packet's text is shown.
            textBox.Inlines.Clear();
            Run run1 = new Run();
            run1.Text = p.GetCompoName() + "\r\n";
            run1.FontWeight = FontWeights.Bold;
            textBox.Inlines.Add(run1);
            Run run2 = new Run();
            run2.Text = p.GetMessage();
            textBox.Inlines.Add(run2);

            // Critical packets use label_color_5, all others label_color_6.
            if (p.isCritical() == true)
            {
                background.Fill = (Brush)FindResource("label_color_5");
            }
            else
            {
                background.Fill = (Brush)FindResource("label_color_6");
            }
        }

        /// <summary>
        /// Replies only when the element under the mouse is not from
        /// System.Windows.Controls.Primitives, so a double-click on a ScrollBar does not send a
        /// reply. If nothing is under the pointer, ele is null and GetType throws.
        /// </summary>
        private void NotificationNote_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            System.Windows.IInputElement ele = System.Windows.Input.Mouse.DirectlyOver;
            System.Type sType = ele.GetType();
            if (String.Compare(sType.Namespace, "System.Windows.Controls.Primitives") != 0)
            {
                tnc.ReplyMessage(packet);
            }
        }


        /// <summary>
        /// Grid and text presses both report this note to the center.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MyDebug.Enter();
            center.Click(this);
        }

        private void TextBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MyDebug.Enter();
            center.Click(this);
        }


        private void MouseLButtonDown_Event(object sender, MouseButtonEventArgs e)
        {
            // シングルクリックのアクションはなし
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
        }

        // IGadgetTNC
        public int GetID()
        {
            return (packet.GetID());
        }

        public TNCNotifyPacket GetData()
        {
            return (packet);
        }

        /// <summary>
        /// Starts the "flicker" storyboard with this note as the target scope for its animations.
        /// </summary>
        public void Animation()
        {
            MyDebug.Enter();
            Storyboard sb = (Storyboard)FindResource("flicker");
            sb.Begin(this);
        }


        // IGadget
        public FrameworkElement GetFrameworkElement()
        {
            return this;
        }

        public string GetGadgetClassName()
        {
            return typeof(NotificationNote).FullName;
        }
        /// <summary>
        /// Hit-tests at the pointer position. A direct hit on textBox replies at once and leaves
        /// isHit false, so only one reply is sent. Otherwise a hit on any of the text's inlines
        /// sets isHit and replies once.
        /// </summary>
        public void OnDoubleClick(MouseButtonEventArgs e)
        {
            MyDebug.Enter();
            Point p = e.GetPosition(this);
            IInputElement hitElement = InputHitTest(p);
            Boolean isHit = false;
            if (hitElement == textBox)
            {
                tnc.ReplyMessage(packet);
            }
            else
            {
                foreach(IInputElement inline in textBox.Inlines)
                {
                    if(hitElement == inline)
                    {
                        isHit =true;
                        break;
                    }
                }
            }
            if(isHit)
            {
                tnc.ReplyMessage(packet);
            }
        }
        public bool IsWidthResizable()
        {
            return false;
        }

        public bool IsHeightResizable()
        {
            return false;
        }

        public ResizeType IsResizable()
        {
            return (ResizeType.None);
        }

        public bool IsRotatable()
        {
            return false;
        }

        public bool HasTooltip()
        {
            return false;
        }
        public String GetTooltipText()
        {
            return "";
        }

        public bool IsDraggable(Point pointOnGadget)
        {
            return true;
        }

        public bool IsSerializable()
        {
            return false;
        }

        public void Serialize(XmlElement xmlElement, String xmlFilePath)
        {
        }

        /// <summary>
        /// The cast throws InvalidCastException if the board does not also implement
        /// IBulletinBoardInternal.
        /// </summary>
        public void OnPinned(IBulletinBoard board)
        {
            MyDebug.Enter();
            _bulletinboard = board;
            _bulletinboardinternal = (IBulletinBoardInternal)board;
        }

        /// <summary>
        /// The center decides what happens to the note once it is unpinned.
        /// </summary>
        public void OnUnpinned()
        {
            MyDebug.Enter();
            center.Unpin(this);
        }

        public void OnDestroy()
        {
        }

        /// <summary>
        /// Reports the rendered size, which is zero before the first layout pass.
        /// </summary>
        public Size GetSize()
        {
            return new Size(ActualWidth, ActualHeight);
        }


        public void SetSize(Size size, ResizeEdge edge)
        {
        }

        public bool IsDraggable(MouseButtonEventArgs e)
        {
            return true;
        }
        /// <summary>
        /// Both flags are always true: the note is a TNC gadget and is volatile.
        /// </summary>
        public bool IsTNC()
        {
            return true;
        }

        public bool IsVolatile()
        {
            return true;
        }
    }
}
