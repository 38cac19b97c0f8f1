/*
 * Builds the right-click menu for one board and passes each command to the main window object,
 * which does the pasting, deleting, archiving, recoloring, hiding and Evernote import. The
 * constructor sets visibility that stays fixed for the menu's life: edit mode, preview mode,
 * Evernote boards and the Vega setting. OnContextMenuOpening recomputes, at each opening, the
 * state that depends on the board's current condition. Close drops both references, so no handler
 * may run after it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using BulletinBoard.Vega;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace BulletinBoard
{
    /// <summary>
    /// Interaction logic for BoardContextMenu.xaml
    /// </summary>
    public partial class BoardContextMenu : ContextMenu
    {
        /// <summary>
        /// Both references are set in the constructor and cleared by Close; every handler reads
        /// them.
        /// </summary>
        private BulletinBoardMain _main;
        private Board _board;

        public BoardContextMenu(BulletinBoardMain main, Board board, bool isPreview)
        {
            _main = main;
            _board = board;
            InitializeComponent();

            VegaSettings.SetupContextMenu(this);

            if (!App.IsEditting)
            {
                this.menuColorGarlaLin.Visibility = System.Windows.Visibility.Collapsed;
            }


            // One shared handler serves every color entry, and the chosen color travels in the
            // entry's header rather than in separate handlers.
            foreach (System.Windows.Controls.ItemsControl menuItem in this.backgroundColorMenu.Items)
            {
                System.Windows.Controls.MenuItem menuItemColor = menuItem as System.Windows.Controls.MenuItem;
                if (menuItemColor != null)
                {
                    menuItemColor.Click += new System.Windows.RoutedEventHandler(backgroundColor_Click);
                }
            }

            // A preview board offers no paste, and its separator is collapsed with it so no stray
            // line is left.
            if (isPreview)
            {
                this.menuPaste.Visibility = Visibility.Collapsed;
                this.menuPasteSeparator.Visibility = Visibility.Collapsed;
            }

            if (!board.IsRunningEdittable())
            {
                this.menuHide.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Initial check state only; it is read again from the board on each opening and after
            // each toggle.
            this.menuHide.IsChecked = _board.IsHidden;

            if (!board.IsEvernoteBoard())
            {
                this.menuImportToEvernote.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.menuImportToEvernote.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (VegaSettings.IsVega)
                this.menuColor0.Visibility = System.Windows.Visibility.Collapsed;
        }

        #region ** ContextMenu

        /// <summary>
        /// For a hidden board, the color, delete and archive entries collapse. Paste needs both
        /// something pasteable on the gadget clipboard and a board that is running editable.
        /// </summary>
        public void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            menuHide.IsChecked = _board.IsHidden;
            backgroundColorMenu.Visibility = _board.IsHidden ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            menuDelete.Visibility = _board.IsHidden ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            menuArchive.Visibility = _board.IsHidden ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            menuPaste.IsEnabled = GadgetClipboard.Clipboard.CanPaste && _board.IsRunningEdittable();
            menuArchive.IsEnabled = _board.CanArchive();
            backgroundColorMenu.IsEnabled = _board.IsRunningEdittable();

            // Evernote boards in grid layout never get a background color, even when editable, so
            // this overrides the line above.
            if (_board.IsEvernoteBoard() && _board.IsGridLayout())
            {
                backgroundColorMenu.IsEnabled = false;
            }

            menuImportToEvernote.IsEnabled = _main.IsAddEvernoteButtonEnable;
        }


        public void Close()
        {
            this._main = null;
            this._board = null;
        }

        #endregion ** ContextMenu

        #region ** handler

        private void paste_Click(object sender, RoutedEventArgs e)
        {
            // Pastes at the current mouse position, measured relative to the board's gadget canvas
            // rather than to the menu.
            GadgetClipboard.Clipboard.PasteTo(_board, Mouse.GetPosition(_board.GadgetsCanvas));
        }

        private void delete_Click(object sender, RoutedEventArgs e)
        {
            _main.AskAndRemoveBoard(_board);
        }

        /// <summary>
        /// Archvie the current board
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void archive_Click(object sender, RoutedEventArgs e)
        {
            _main.ArchiveBoard(_board);
        }

        private void backgroundColor_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                // The color is the Tag string of the Rectangle used as the item's header; an item
                // whose header is not a Rectangle does nothing.
                Rectangle rectangle = item.Header as Rectangle;
                if (rectangle != null)
                {
                    string color = rectangle.Tag as string;
                    _main.SetBoardBackgroundColor(_board, color);
                }
            }
        }

        private void hide_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the hidden state, then reads it back so the check mark shows what the main
            // window actually applied.
            _main.HideBoard(_board, !_board.IsHidden);
            menuHide.IsChecked = _board.IsHidden;
        }

        private void importToEvernote_Click(object sender, RoutedEventArgs e)
        {
            _main.EvernoteBoardMain.Import(_board);
        }

        #endregion ** handler
    }
}
