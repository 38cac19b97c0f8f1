/*
 * A resizable board tile that shows an image and a caption and launches an item when clicked. Its
 * settings, launching, tooltip, saving and property editing are held by an IconGadgetGlobal built
 * from the saved XML. The tile forwards its IGadget calls and mouse events to that object and to
 * the board received at OnPinned. IconGadgetFactory creates the tile and rebuilds it from saved
 * XML. It also builds a throwaway two-argument instance only to look up an image resource.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml;
using BulletinBoard.GadgetV1;
using LanteRix;

namespace IconGadget
{
    /// <summary>
    /// Icon tile with image and caption; a click launches its item. Its resources also hold the
    /// images and strings that the other tiles look up through an IconGadget.
    /// </summary>
    public partial class IconGadget : UserControl, IGadget
    {
        private IBulletinBoard _bulletinboard;
        private IBulletinBoardInternal _bulletinboardinternal;
        /// <summary>
        /// Set only by the three-argument constructor. An instance built with the two-argument
        /// constructor has none and serves only for resource lookup.
        /// </summary>
        private IconGadgetGlobal _global;

        /// <summary>
        /// Builds the control only, to reach its resources; it holds no settings.
        /// </summary>
        public IconGadget(double w, double h)
        {
            InitializeComponent();
        }

        public IconGadget(XmlElement elm, double w, double h)
        {
            InitializeComponent();
            // IconGadgetGlobal receives the image and caption controls along with the saved
            // element.
            _global = new IconGadgetGlobal(elm, image1, label1);
        }

        public FrameworkElement GetFrameworkElement()
        {
            return this;
        }

        public string GetGadgetClassName()
        {
            return typeof(IconGadget).FullName;
        }

        public void OnDoubleClick(MouseButtonEventArgs e)
        {
        }

        public bool IsWidthResizable()
        {
            return true;
        }

        public bool IsHeightResizable()
        {
            return true;
        }

        public ResizeType IsResizable()
        {
            return ResizeType.Resiable;
        }

        public bool IsRotatable()
        {
            return false;
        }

        public bool HasTooltip()
        {
            // A tooltip exists only when its text is not empty.
            return _global.__tooltip != "";
        }

        public string GetTooltipText()
        {
            return _global.__tooltip;
        }

        public bool IsDraggable(Point pointOnGadget)
        {
            return true;
        }

        public bool IsSerializable()
        {
            return true;
        }

        public void Serialize(XmlElement xmlElement, string xmlFilePath)
        {
            _global.SaveXml(xmlElement);
        }

        public void OnPinned(IBulletinBoard board)
        {
            _bulletinboard = board;
            // This is a hard cast: pinning to a board that does not implement
            // IBulletinBoardInternal throws here.
            _bulletinboardinternal = (IBulletinBoardInternal)board;
        }

        public void OnUnpinned()
        {
        }

        public void OnDestroy()
        {
        }

        public Size GetSize()
        {
            return new Size(ActualWidth, ActualHeight);
        }

        public void SetSize(Size size, ResizeEdge edge)
        {
        }

        /// <summary>
        /// The property dialog opens only while the board is in edit mode.
        /// </summary>
        private void RClickUp(object sender, MouseButtonEventArgs e)
        {
            if (_bulletinboardinternal != null)
            {
                if (!_bulletinboardinternal.IsEditting())
                    return;
                _global.EditProperty(_bulletinboard.GetWindow());
            }
        }

        /// <summary>
        /// In one-click tooltip mode a click shows the tooltip of the cell the tile sits in;
        /// otherwise it launches the item.
        /// </summary>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            // In one-click tooltip mode the click never launches. It shows the parent Grid's
            // TextBlock tooltip text and returns; it does nothing more when the parent is not a
            // Grid or the tooltip holds no TextBlock.
            if (_bulletinboard != null && _bulletinboard.isShowToolTipOneClick(this))
            {
                Grid cell = this.Parent as Grid;
                if (cell != null)
                {
                    ToolTip tip = cell.ToolTip as ToolTip;
                    if (tip != null && tip.Content is TextBlock)
                    {
                        _bulletinboard.showTextToolTip(((TextBlock)tip.Content).Text, this);
                    }
                }
                return;
            }
            // OnAction reports a failed launch by returning false. The message needs the board, so
            // an unpinned tile fails silently.
            if (!_global.OnAction() && _bulletinboard != null)
            {
                _bulletinboard.ShowErrorMessage((string)FindResource("LaunchError"), null, null);
            }
        }
    }

    public class IconGadgetFactory : IGadgetFactory
    {
        public IGadget CreateGadget(double defaultWidth, double defaultHeight, object parameter)
        {
            // A new tile passes a null element to the XML constructor, and so to IconGadgetGlobal.
            return new IconGadget((XmlElement)null, defaultWidth, defaultHeight);
        }

        public string GetDisplayName()
        {
            return "Icon";
        }

        public string GetGadgetClassName()
        {
            return typeof(IconGadget).FullName;
        }

        public IGadget Deserialize(XmlElement xmlElement, string xmlFilePath, double width, double height)
        {
            return new IconGadget(xmlElement, width, height);
        }

        public FrameworkElement GetGadgetImage()
        {
            // The 1x1 instance exists only to look up the help bitmap in its resources. A resource
            // of another type gives an Image with no source.
            IconGadget icon = new IconGadget(1d, 1d);
            BitmapImage bmp = icon.FindResource("help") as BitmapImage;
            return new Image() { Source = bmp };
        }

        public bool IsAvailable()
        {
            return true;
        }

        public void OnDisplay(IBulletinBoard board)
        {
        }
    }
}
