/*
 * Borderless preview window that lists the boards through a PreviewPanel built over the panel
 * element. Clicking a board, clicking the new-board entry and pressing the maximize button all
 * leave preview mode through RestoreFromPreviewMode. The main window keeps the preview in sync by
 * calling OnUpdateBoardBackgroundColor and OnRemoveBoard.
 */
using System.Windows;
using System.Windows.Input;

using System.Collections.Generic;
using BulletinBoard;
using BulletinBoard.Gadget;
using System.Windows.Controls;

namespace BulletinBoard
{
    public partial class PreviewMode : Window
    {
        private PreviewPanel _previewPanel;
        private BulletinBoardMain _main;

        public PreviewMode(BulletinBoardMain main, List<Board> boards)
        {
            _main = main;
            InitializeComponent();

            // DragMove works only while the left mouse button is down, which is why it is started
            // from this handler. This lets the window be moved by its tool bar.
            toolBarBorder.MouseLeftButtonDown += new MouseButtonEventHandler(toolBarBorder_MouseLeftButtonDown);

            _previewPanel = new PreviewPanel(main, panel);
            _previewPanel.NewBoardClicked += OnClickNewBoard;
            _previewPanel.BoardClicked += OnClickBoard;
            
            Size newBoardSize = new Size();
            _previewPanel.InitializePreview(boards, 100, _main.CanAddBoard, false, ref newBoardSize);
        }

        public void OnUpdateBoardBackgroundColor(Board board)
        {
            _previewPanel.UpdateBoardBackgroundColor(board);
        }

        public void OnRemoveBoard(Board board)
        {
            _previewPanel.RemoveBoard(board);
        }

        void toolBarBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
                      this.DragMove();
        }

        private void buttonMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void buttonMaximize_Click(object sender, RoutedEventArgs e)
        {
            // The maximize button does not maximize this window; it leaves preview mode and brings
            // back the main window.
            _main.RestoreFromPreviewMode();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing the preview also asks LocalApp to close the main window.
            this.Close();
            LocalApp.CloseMainWindow();
        }

        public void OnClickBoard(Board board)
        {
            // The clicked board is not passed on; any board click simply leaves preview mode.
            _main.RestoreFromPreviewMode();
        }

        public void OnClickNewBoard(Board board)
        {
            _main.RestoreFromPreviewMode();
        }

    }
}
