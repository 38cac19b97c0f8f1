/*
 * Resizable, non-rotating icon gadget whose tooltip, saving, settings dialog and launch action are
 * all handed to an IconGadgetGlobal built from the XML element and the image control. The board
 * reaches it only after OnPinned stores the board references. Before that, a right-click does
 * nothing, a click always runs the action, and a failed launch goes unreported. After pinning, a
 * right-click in edit mode opens the settings. A click either shows the parent Grid's tooltip text
 * as a one-click tooltip or runs the action.
 */
using System;
using System.Xml;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using LanteRix;
using BulletinBoard.GadgetV1;

namespace IconGadget
{
    /// <summary>
    /// IconGadget5.xaml の相互作用ロジック
    /// </summary>
    public partial class IconGadget5 : UserControl, IGadget {
        /// <summary>
        /// Both board references stay null until OnPinned, and the click handlers check for null
        /// before using them.
        /// </summary>
        IBulletinBoard _bulletinboard = null;
        IBulletinBoardInternal _bulletinboardinternal = null;

        IconGadgetGlobal _global;

        /// <summary>
        /// w and h are not used; GetSize reports the laid-out ActualWidth and ActualHeight instead.
        /// </summary>
        public IconGadget5(XmlElement elm, double w, double h) {
            this.InitializeComponent();
            _global = new IconGadgetGlobal(elm, this.image1, null);
        }

        public FrameworkElement GetFrameworkElement() {
            return this;
        }

        public String GetGadgetClassName() {
            return typeof(IconGadget5).FullName;
        }

        public void OnDoubleClick(MouseButtonEventArgs e) {
        }

        public bool IsWidthResizable() {
            return true;
        }

        public bool IsHeightResizable() {
            return true;
        }

        public ResizeType IsResizable() {
            return ResizeType.Resiable;
        }

        public bool IsRotatable() {
            return false;
        }

        public bool HasTooltip() {
            // A tooltip counts as present whenever it differs from the empty string.
            return _global.__tooltip != "";
        }

        public string GetTooltipText() {
            return _global.__tooltip;
        }

        public bool IsDraggable(System.Windows.Point pointOnGadget) {
            return true;
        }

        public bool IsSerializable() {
            return true;
        }

        public void Serialize(XmlElement xmlElement, string xmlFilePath) {
            _global.SaveXml(xmlElement);
        }

        public void OnPinned(IBulletinBoard board) {
            _bulletinboard = board;
            // The direct cast throws if the board does not also implement IBulletinBoardInternal.
            _bulletinboardinternal = (IBulletinBoardInternal)board;
        }

        public void OnUnpinned() {
            
        }

        public void OnDestroy() {
        }

        public Size GetSize() {
            return new Size(this.ActualWidth, this.ActualHeight);
        }

        public void SetSize(Size size, ResizeEdge edge) {
            //サイズ変更は不可
        }

        public bool IsDraggable(MouseButtonEventArgs e) {
            return true;
        }

        private void RClickUp(object sender, MouseButtonEventArgs e) {
            if (_bulletinboardinternal != null) {
                // Outside edit mode the right-click is ignored.
                if (!_bulletinboardinternal.IsEditting()) {
                    return;
                } else {
                    //設定ダイアログを起動
                    _global.EditProperty(_bulletinboard.GetWindow());
                }
            }
        }

        private void OnClick(object sender, RoutedEventArgs e) {
            // When the board wants one-click tooltips, the text is read from the parent Grid's
            // ToolTip TextBlock rather than from _global. Any other parent or content shows
            // nothing and does not launch.
            if (_bulletinboard != null && _bulletinboard.isShowToolTipOneClick(this)) {
                object par = (object)this.Parent;
                if (par is Grid) {
                    Grid baseGrid = (Grid)par;
                    try {
                        ToolTip tool = baseGrid.ToolTip as ToolTip;
                        if (tool != null &&
                            tool.Content is TextBlock) {
                            TextBlock tb = (TextBlock)tool.Content;
                            _bulletinboard.showTextToolTip(tb.Text, this);
                        }
                    } catch (Exception ex) {
                        // Exceptions while reading the tooltip are only logged.
                        MyDebug.WriteLine(ex);
                    }
                }
            } else {
                // A false return from OnAction means the launch failed. The message text is the
                // LaunchError resource.
                if (!_global.OnAction()) { 		//アプリケーションの起動
                    //起動失敗メッセージ
                    if (_bulletinboard != null) {
                        _bulletinboard.ShowErrorMessage((string)(this.FindResource("LaunchError")), null, null);
                    }
                }
            }
        }
    }
}
