/*
 * An icon gadget whose settings, image and launch action are held in an IconGadgetGlobal built
 * from the saved XML element; this control forwards the board's interface calls to that object.
 * OnPinned stores the board. After that, a right-button release opens the property editor in edit
 * mode, and a click either shows a tooltip or runs the launch action. The gadget reports itself as
 * resizable, draggable and serializable but not rotatable, and Serialize writes through
 * IconGadgetGlobal.SaveXml.
 */
using System;
using System.Xml;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using BulletinBoard.GadgetV1;
using LanteRix;
using LaptopHelpCenter;

namespace IconGadget
{
    /// <summary>
    /// IconGadget.xaml の相互作用ロジック
    /// </summary>
    public partial class IconGadget7 : UserControl, IGadget
    {
        private BulletinBoard.GadgetV1.IBulletinBoard _bulletinboard;
        private BulletinBoard.GadgetV1.IBulletinBoardInternal _bulletinboardinternal;
        private IconGadgetGlobal _global;

        /// <summary>
        /// This constructor ignores its size arguments and leaves _global null, while the tooltip,
        /// save and click members all read _global.
        /// </summary>
        public IconGadget7(double w, double h)
        {
            this.InitializeComponent();
        }

        public IconGadget7(XmlElement elm, double w, double h)
        {
            this.InitializeComponent();
            // This must come after InitializeComponent, because image1 is only assigned once the
            // XAML has been loaded.
            _global = new IconGadgetGlobal(elm,  image1, null );
        }

        #region IGadget メンバ

        public FrameworkElement GetFrameworkElement()
        {
            return this;
        }

        public string GetGadgetClassName()
        {
            //自クラスの完全名前空間名を返す。
            return typeof(IconGadget7).FullName;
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
            // An empty tooltip string counts as having no tooltip.
            return (_global.__tooltip != "");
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
        /// 保存
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <param name="xmlFilePath"></param>
        public void Serialize(XmlElement xmlElement, string xmlFilePath)
        {
           _global.SaveXml(xmlElement);
        }

        public void OnPinned(IBulletinBoard board)
        {
            _bulletinboard = board;
            // The explicit cast throws InvalidCastException if the board does not also implement
            // IBulletinBoardInternal.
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

        public bool IsDraggable(MouseButtonEventArgs e)
        {
            return true;
        }

        private void RClickUp(object sender, MouseButtonEventArgs e)
        {
            // Before OnPinned the internal board is null, so the release does nothing.
            if (_bulletinboardinternal != null)
            {
                if (!_bulletinboardinternal.IsEditting())
                {
                    //ガジェットの編集モード以外では動作しない
                    return;
                }
                //ガジェットの編集メニューをここで処理する
                _global.EditProperty(_bulletinboard.GetWindow());
            }
        }
    #endregion

        private void OnClick(object sender, RoutedEventArgs e)
        {
            //ToolTip表示
            if (_bulletinboard.isShowToolTipOneClick(this))
            {
                FrameworkElement p = this.Parent as FrameworkElement;
                // Only a Grid parent is handled. If the Grid has a ToolTip whose content is a
                // TextBlock, that text goes to the board. If there is no ToolTip, the code climbs
                // two more parents and lets an enclosing LaptopHelpCenterGadget show the tooltip
                // for that grid.
                if (p is Grid)
                {
                    Grid g = (Grid)p;
                    try{
                    ToolTip tp = g.ToolTip as ToolTip;
                    if (tp != null)
                    {
                        if (tp.Content is TextBlock)
                        {
                            TextBlock txtbk = (TextBlock)tp.Content;
                            _bulletinboard.showTextToolTip(txtbk.Text, this);
                        }

                    }
                    else
                    {
                        FrameworkElement fk2 = g.Parent as FrameworkElement;
                        // This cast throws if the grid's parent is not a Grid; the catch below
                        // passes the exception to MyDebug.WriteLine, whose body is empty.
                        Grid g2 = (Grid)fk2;
                        FrameworkElement fk3 = g2.Parent as FrameworkElement;
                        if (fk3 is LaptopHelpCenterGadget)
                        {

                        LaptopHelpCenterGadget lh =  (LaptopHelpCenterGadget) fk3;
                        lh.ShowTooltip(g);

                        }
                    }
                    }catch(Exception eee){
                        MyDebug.WriteLine(eee);
                    }
                }
                // In one-click tooltip mode the launch action does not run.
                return;
            }

            // When OnAction returns false, the board shows the LaunchError resource string as an
            // error message.
            if (!_global.OnAction())
            {
                if (_bulletinboard != null)
                {
                    _bulletinboard.ShowErrorMessage((String)this.FindResource("LaunchError"), null,null);
                }
            }
        }
    }
}
