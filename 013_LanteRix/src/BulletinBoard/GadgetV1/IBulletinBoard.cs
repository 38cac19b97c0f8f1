/*
 * Services the board host offers to gadgets: popup windows, error logging and messages, web-access
 * state, lifetime callbacks, per-class gadget counts, adding or removing gadgets, and board
 * geometry. A gadget gets this interface through IGadget.OnPinned and calls back through it. For
 * example, a scalable gadget calls OnGadgetSizeChanged after its size changes, and the host can
 * then read the new size with GetSize.
 */
using System;
using System.Windows;

namespace BulletinBoard.GadgetV1
{
    public interface IBulletinBoard
    {
        // -----------------------------------------------------------------
        // Container Methods:
        void	ShowGadgetPopupWindow(Window popupWindow, FrameworkElement gadgetElement, double timeout, Action closeAction, bool allowShift); // timeout is in seconds. timeout of <=0 means permanently.
        void	WriteErrorLog(String text, Exception ex);
        bool	hasWebAccess { set; get; }
        bool	ShowWebUpdateConfirmDialog();
        bool	isVega { get; }

        bool	isShowToolTipOneClick(System.Windows.UIElement item);
        void	showTextToolTip(string tooltip, FrameworkElement element);

        // -----------------------------------------------------------------
        Window	GetWindow();
        FrameworkElement GetBoard();
        void	OnGadgetSettingUpdated(IGadget gadget);
        void	OnGadgetUpdated(IGadget gadget);
        void	OnGadgetSizeChanged(IGadget gadget); // invoked by ScalableGadget if its size is changed
        /// <summary>
        /// These two counts take the same class-name string and differ only in scope: this board,
        /// or every board.
        /// </summary>
        int		GetClassGadgetCountOnBoard(String gadgetClassName);
        int		GetClassGadgetCountOnAllBoard(String gadgetClassName);
        void	RemoveGadget(IGadget gadget);
        void	UnpinGadget(IGadget gadget);

        String	GetBoardXmlFilePath();
        bool	HasLabel();

        // -----------------------------------------------------------------
        void	AddGadget(IGadget gadget, Point pt);
        /// <summary>
        /// GetBoardSize and GetTransparentArea give the board's extent and a margin Thickness,
        /// which callers can use to place a gadget before calling AddGadget.
        /// </summary>
        Size	GetBoardSize();
        Thickness GetTransparentArea();

        void	ShowErrorMessage(String text, String errorInfo, Exception ex);
        String	GetTempDirectory();
        bool	IsGadgetOnBoard(IGadget gadget);

        FrameworkElement GetParentOfFactoryImage(IGadgetFactory factory);

        System.Windows.Controls.Canvas GetBoardCanvas();
    }
}
