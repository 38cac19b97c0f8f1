/*
 * Implements a board gadget that shows an icon with a label and runs a launch action when clicked,
 * together with a factory that builds it either fresh or from saved XML. Loading, saving, tooltip
 * text, property editing and the launch itself are all handed to an IconGadgetGlobal built around
 * the image1 and label1 controls. The board reference arrives through OnPinned. Until then the
 * click handlers make no board calls, and a right-click does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using BulletinBoard.GadgetV1;
using System.Xml;
using System.Windows.Input;
using LaptopCenter;
using System.Security.Cryptography;
using Microsoft.Win32;
using LanteRix;

namespace IconGadget
{
    /// <summary>
    /// IconGadget4.xaml の相互作用ロジック
    /// </summary>
    public partial class IconGadget4 : UserControl, IGadget
    {
        private IBulletinBoard _bulletinboard;
        private IBulletinBoardInternal _bulletinboardinternal;
        private IconGadgetGlobal _global;

        /// <summary>
        /// elm is null when the factory creates a new gadget and is the saved element when the
        /// factory deserializes one.
        /// </summary>
        public IconGadget4(XmlElement elm,double w, double h)
        {
            InitializeComponent();
            _global = new IconGadgetGlobal(elm, image1, label1);
        }

        public FrameworkElement GetFrameworkElement()
        {
            return this;
        }

        public string GetGadgetClassName()
        {
            return typeof(IconGadget4).FullName;
        }

        public void OnDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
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

        /// <summary>
        /// An empty tooltip string means there is no tooltip. GetTooltipText returns the same
        /// string.
        /// </summary>
        public bool HasTooltip()
        {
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

        /// <summary>
        /// Writes the gadget's state into the element the board supplies, through IconGadgetGlobal.
        /// The file path is not passed on.
        /// </summary>
        public void Serialize(XmlElement xmlElement, string xmlFilePath)
        {
            _global.SaveXml(xmlElement);
        }

        /// <summary>
        /// The board is kept twice: as the public interface for window, tooltip and error calls,
        /// and cast to the internal interface for the editing check. A board that does not
        /// implement IBulletinBoardInternal makes this cast throw InvalidCastException.
        /// </summary>
        public void OnPinned(IBulletinBoard board)
        {
            _bulletinboard = board;
            _bulletinboardinternal = (IBulletinBoardInternal)board;
        }

        public void OnUnpinned()
        {
        }

        public void OnDestroy()
        {
        }

        /// <summary>
        /// SetSize below leaves the control unchanged, so this returns whatever size layout has
        /// produced.
        /// </summary>
        public Size GetSize()
        {
            return new Size(this.ActualWidth, this.ActualHeight);
        }

        public void SetSize(Size size, ResizeEdge edge)
        {
        }

        #region IGadget

        public bool IsDraggable(System.Windows.Input.MouseButtonEventArgs e)
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Opens the property editor, owned by the board window, only after the gadget is pinned
        /// and only while the board is in editing mode.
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
        /// In one-click tooltip mode, the click only shows the tooltip text already set on the
        /// parent Grid, and only when that tooltip holds a TextBlock. Otherwise, including before
        /// pinning, the click runs the launch action. If the action reports failure while the
        /// gadget is pinned, the LaunchError resource string is shown.
        /// </summary>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            if (_bulletinboard != null && _bulletinboard.isShowToolTipOneClick(this))
            {
                object parent = this.Parent;
                if (parent is Grid)
                {
                    Grid grid = (Grid)parent;
                    try
                    {
                        ToolTip tip = grid.ToolTip as ToolTip;
                        if (tip != null)
                        {
                            if (tip.Content is TextBlock)
                            {
                                //ここにきたら表示だけする
                                TextBlock block = (TextBlock)tip.Content;
                                _bulletinboard.showTextToolTip(block.Text, this);  //this = IGadgetのオブジェクト
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        // An exception while reading the tooltip is logged, and the click ends
                        // there without launching.
                        MyDebug.WriteLine(ex);
                    }
                }
            }
            else
            {
                if (!_global.OnAction() && _bulletinboard != null)
                {
                    _bulletinboard.ShowErrorMessage((string)this.FindResource("LaunchError"), null, null);
                }
            }
        }
    }


    /// <summary>
    /// IconGadget4
    /// </summary>
    public class IconGadget4Factory : IGadgetFactory
    {
        #region IGadgetFactory members

        public IGadget CreateGadget(double defaultWidth, double defaultHeight, object parameter)
        {
            // A newly placed gadget gets a null element; Deserialize below passes the saved one
            // instead.
            IconGadget4 gadget = new IconGadget4(null,defaultWidth,defaultHeight);
            return gadget;
        }

        public string GetDisplayName()
        {
            return "Web link";
        }

        public string GetGadgetClassName()
        {
            return typeof(IconGadget4).FullName;
        }

        public IGadget Deserialize(XmlElement xmlElement, string xmlFilePath,
            double width, double height)
        {
            IconGadget4 gadget = new IconGadget4(xmlElement,width,height);
            return gadget;
        }

        public FrameworkElement GetGadgetImage()
        {
            // A throwaway IconGadget is built only to look up the Weblink bitmap resource for the
            // palette image. If the lookup is not a BitmapImage, the Image gets a null Source.
            IconGadget icon = new IconGadget(1d, 1d);
            System.Windows.Media.Imaging.BitmapImage bmp = icon.FindResource("Weblink") as System.Windows.Media.Imaging.BitmapImage;
            return new Image()
            {
                Source = bmp
            };
        }

        public bool IsAvailable()
        {
            return true;
        }

        public void OnDisplay(IBulletinBoard board)
        {
        }
        #endregion
    }

  
}
