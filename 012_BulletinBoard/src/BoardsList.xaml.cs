/*
 * Shows every board of _main as a clickable preview and lets the user reorder boards or drop
 * gadgets onto them, in one of two layouts. The tool-list constructor wraps previews in a
 * WrapPanel sized for 4, 6 or 8 per row, while the sized constructor lines them up in a horizontal
 * StackPanel inside a BoardsScrollView that is kept scrolled to the checked board. Construct
 * builds the PreviewPanel and subscribes to seven _main board events; structural changes rebuild
 * everything through SetupBoards, other changes patch one preview, and Close must detach the same
 * handlers. Mouse handlers on each preview button drive reordering through a DragItem and an
 * insertion cursor. Drag handlers either pass foreign data to that board's BoardDragDrop or
 * compute gadget effects that preview_Drop later reads back from _dragDropEffects.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BulletinBoard;
using BulletinBoard.Input;
using BulletinBoard.EvernoteBoard;


namespace BulletinBoard
{
    /// <summary>
    /// BoardsList.xaml の相互作用ロジック
    /// </summary>
    public partial class BoardsList : UserControl
    {
        private const DragDropEffects DEFAULT_EFFECT = DragDropEffects.Copy;

        /// <summary>
        /// True only for the parameterless-size tool-list constructor; it decides the sharing
        /// button, the 4/6/8 items-per-line rule, whether adding boards is offered, and whether a
        /// removal calls TrimBoardsList.
        /// </summary>
        private bool IsBoardsTool { get; set; }

        /// <summary>
        /// Holds the preview buttons in display order; reordering works directly on its Children
        /// indices, so that order must match _main's board order after each SetupBoards.
        /// </summary>
        private Panel _panel;
        public Panel Panel { get { return _panel; } }
        private DragDropEffects _dragDropEffects;
        /// <summary>
        /// Rebuilt in SetupBoards with one entry per preview button; the drag handlers look up
        /// their sender here, so a button that is not a key would make the indexer throw.
        /// </summary>
        private Dictionary<design.PreviewButton, KeyValuePair<Board, BoardDragDrop>> _dragDrop
                                                                                    = new Dictionary<design.PreviewButton, KeyValuePair<Board, BoardDragDrop>>();
        /// <summary>
        /// Set in preview_DragEnter from the current board's selection and read by
        /// GetDragDropEffect to refuse a label onto a board that already has one.
        /// </summary>
        private bool _isDraggingGadgetIncludesLabel;
        /// <summary>
        /// Reset on every preview_DragEnter and set when the data offers the note-gadget format,
        /// whatever the target board is.
        /// </summary>
        private bool _isDraggingNotes;
        /// <summary>
        /// Only the full-screen constructor creates this; in tool mode it stays null, which
        /// UpdateScrollPos, UpdatePanel and SetupBoards check for.
        /// </summary>
        private BoardsScrollView _scrollView;
        private BulletinBoardMain _main;
        private PreviewPanel _previewPanel;
        /// <summary>
        /// Preview button pressed for a possible reorder; set in preview_MouseLeftButtonDown and
        /// cleared in preview_MouseLeftButtonUp.
        /// </summary>
        private design.PreviewButton _draggingBoard;
        /// <summary>
        /// Index of the pressed button in _panel.Children at press time, used to skip no-op insert
        /// positions and to correct the index after removal.
        /// </summary>
        private int _draggingBoardIndex;
        /// <summary>
        /// Target index in _panel.Children for the reorder, or -1 when the cursor is hidden and
        /// release must not reorder.
        /// </summary>
        private int _insertIndex;
        /// <summary>
        /// Base preview height before SetupBoards scales it down for 6 or 8 items per line.
        /// </summary>
        private double _previewHeight;
        private DragItem _dragItem;
        /// <summary>
        /// Vector from the mouse to the pressed button's centre, added to later mouse positions so
        /// the insert position follows the dragged preview's centre rather than the pointer.
        /// </summary>
        private Vector _centerOffsetFromMouse;

        public BoardsList(BulletinBoardMain main)
        {
            InitializeComponent();

            this._main = main;
            // Tool-list layout: previews wrap into rows whose width SetupBoards fixes.
            this.boardsBorder.Style = (Style)FindResource("toolListBorderStyle");
            this.IsBoardsTool = true;

            WrapPanel panel = new WrapPanel();
            panel.Orientation = Orientation.Horizontal;
            panel.Margin = new Thickness(5, 5, 5, 5);
            _panel = panel;

            this.grid.Children.Add(_panel);

            // Fixed base preview height for the tool list; SetupBoards halves it at 8 per line and
            // takes two thirds of it at 6 per line.
            _previewHeight = 100;

            // Construct needs _panel and _previewHeight already set, since PreviewPanel receives
            // _panel and SetupBoards reads the height.
            this.Construct();
        }
        public BoardsList(BulletinBoardMain main, double width, double height)
        {
            InitializeComponent();

            this._main = main;
            // Full-screen layout sized by the caller, with previews in a single centred row that
            // scrolls.
            this.boardsBorder.Style = (Style)FindResource("fullScreenBoardsBorderStyle");
            this.IsBoardsTool = false;
            this.Width = width;
            this.Height = height;

            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            panel.Margin = new Thickness(5, 5, 5, 5);
            panel.HorizontalAlignment = HorizontalAlignment.Center;
            _panel = panel;

            _scrollView = new BoardsScrollView();
            // Lets the scroll view re-sync to the checked board whenever its item set changes.
            _scrollView.ItemsUpdated += scrollView_ItemsUpdated;
            _scrollView.Width = width;
            _scrollView.Height = height;
            _scrollView.SetPanel(panel);

            this.grid.Children.Add(_scrollView);

            // Example: height 200 gives 200 − 5 − 5 − 8 = 182 for each preview.
            _previewHeight = height - panel.Margin.Top - panel.Margin.Bottom - 2*4;

            this.Construct();
        }

        /// <summary>
        /// BoardsScrollView.ItemsUpdatedイベントハンドラ.
        /// </summary>
        private void scrollView_ItemsUpdated()
        {
            this.UpdateScrollPos();
        }

        /// <summary>
        /// アイテムのスクロール位置を現在のアイテム数にあわせて更新する.
        /// </summary>
        public void UpdateItems()
        {
            _scrollView.UpdateItems();
        }

        /// <summary>
        /// 表示されているアイテムのスクロール位置を選択中のボードの表示位置にあわせて更新する.
        /// </summary>
        public void UpdateScrollPos()
        {
            // Runs only in full-screen mode and only when ScrollSize is positive; with nothing
            // checked currentIndex stays 0, and with several checked the last one wins.
            if (_scrollView != null && 0 < _scrollView.ScrollSize)
            {
                int i =  0;
                int currentIndex = 0;
                foreach (KeyValuePair<Board, design.PreviewButton> prKV in _previewPanel.PreviewButtons)
                {
                    if (((design.PreviewButton)prKV.Value).IsChecked == true)
                    {
                        currentIndex = i;
                    }
                    i++;
                }
                int startIndex = _scrollView.ScrollPos;
                // Example: ItemCount 10, ScrollSize 4, ScrollPos 2 gives startIndex 2 and endIndex
                // 8, so indices 2 to 7 count as visible.
                int endIndex = _scrollView.ScrollPos + _scrollView.ItemCount - _scrollView.ScrollSize;
                MyDebug.WriteLine("Scroll cur board {0} Visible {1} to {2}", currentIndex, startIndex, endIndex);

                // When endIndex passes ItemCount, ScrollPos is reset to ItemCount − ScrollSize;
                // the checks below still use the startIndex and endIndex computed before this
                // reset.
                if (_scrollView.ItemCount < endIndex)
                {
                    int newScrollPos = _scrollView.ItemCount - _scrollView.ScrollSize;
                    _scrollView.ScrollPos = newScrollPos;
                    MyDebug.WriteLine(" scroll to {0}", _scrollView.ScrollPos);
                }
                // Scrolls forward just enough for the checked board to become the last visible
                // one; example: ScrollPos 2, endIndex 8, current 9 gives 2 + (9 − 8 + 1) = 4.
                if (endIndex <= currentIndex)
                {
                    int newScrollPos = _scrollView.ScrollPos + (currentIndex - endIndex + 1);
                    _scrollView.ScrollPos = newScrollPos;
                    MyDebug.WriteLine(" scroll to {0}", _scrollView.ScrollPos);
                }
                else if (currentIndex < startIndex)
                {
                    // Scrolls back so the checked board becomes the first visible one; example:
                    // ScrollPos 2, current 0 gives 2 + (0 − 2) = 0.
                    int newScrollPos = _scrollView.ScrollPos + (currentIndex - startIndex);
                    _scrollView.ScrollPos = newScrollPos;
                    MyDebug.WriteLine(" scroll to {0}", _scrollView.ScrollPos);
                }
            }
        }

        /// <summary>
        /// Shared tail of both constructors: creates the preview panel, hooks _main's board events
        /// and builds the first set of previews.
        /// </summary>
        private void Construct()
        {
            this._previewPanel = new PreviewPanel(this._main, this._panel);
            // A new board (from the panel's new-board buttons) closes the list.
            this._previewPanel.NewBoardClicked += (board) =>
            {
                // A null board means nothing was created, so the list stays open.
                if (board != null)
                {
                    this._main.HideToolList();
                }
            };
            // Sharing is offered in the tool list only.
            this.buttonOpenSharedBoard.Visibility = (this.IsBoardsTool && Configuration.EnableShare) ? Visibility.Visible : Visibility.Collapsed;

            // _main keeps these delegates, and with them this control, until Close removes them;
            // while hooked, every board change rebuilds or patches these previews.
            this._main.BoardColorChanged += this.boardColorChanged;
            this._main.BoardRemoved += this.boardRemoved;
            this._main.BoardAdded += this.boardAdded;
            this._main.BoardHidden += this.boardHidden;
            this._main.CurrentBoardChanged += this.currentBoardChanged;
            this._main.BoardOrderChanged += this.boardOrderChanged;
            this._main.BoardPreviewUpdated += this.boardPreviewUpdated;

            this.SetupBoards();
        }

        private void boardPreviewUpdated(Board board, object param)
        {
            _previewPanel.UpdateBoardPreview(board);
        }

        /// <summary>
        /// Order, add and remove events recreate every button through SetupBoards and then re-sync
        /// the scroll position to the checked board.
        /// </summary>
        private void boardOrderChanged(Board board, object param)
        {
            this.SetupBoards();
            this.UpdateScrollPos();
        }

        private void boardHidden(Board board, object param)
        {
            // Redraws the hidden board's preview at the preview's own size and cache setting; a
            // board missing from PreviewButtons or any other failure is only logged.
            try
            {
                design.PreviewButton boardPropView = _previewPanel.PreviewButtons[board];
                BoardPreview preview = _previewPanel.GetBoardPreviewFromPanelChild(boardPropView);
                preview.SetPreview(board.GetPreviewElement(preview.Width, preview.Height, preview.IsCache));
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }

        private void currentBoardChanged(Board board, object param)
        {
            // Only the checked state changes here, so no rebuild is needed before re-syncing the
            // scroll.
            _previewPanel.UpdateCurrentBoard(board);
            this.UpdateScrollPos();
        }

        private void boardAdded(Board board, object param)
        {
            this.SetupBoards();
            this.UpdateScrollPos();
        }

        private void boardRemoved(Board board, object param)
        {
            this.SetupBoards();
            this.UpdateScrollPos();
            // Only the tool-list instance hands itself to _main.TrimBoardsList after rebuilding.
            if (this.IsBoardsTool)
            {
                _main.TrimBoardsList(this);
            }
        }

        private void boardColorChanged(Board board, object param)
        {
            this._previewPanel.UpdateBoardBackgroundColor(board);
        }

        /// <summary>
        /// Refreshes the scroll view's items when one exists and then re-syncs to the checked
        /// board.
        /// </summary>
        private void UpdatePanel()
        {
            if (_scrollView != null)
            {
                _scrollView.UpdateItems();
            }

            this.UpdateScrollPos();
        }

        /// <summary>
        /// Detaches exactly the seven handlers attached in Construct; call it when this list is
        /// discarded so _main stops driving it.
        /// </summary>
        public void Close()
        {
            this._main.BoardColorChanged -= this.boardColorChanged;
            this._main.BoardRemoved -= this.boardRemoved;
            this._main.BoardAdded -= this.boardAdded;
            this._main.BoardHidden -= this.boardHidden;
            this._main.CurrentBoardChanged -= this.currentBoardChanged;
            this._main.BoardOrderChanged -= this.boardOrderChanged;
            this._main.BoardPreviewUpdated -= this.boardPreviewUpdated;
        }


        private void buttonOpenSharedBoard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If OpenSharedBoard throws, HideToolList is skipped and the error is only logged,
                // so the list stays open.
                this._main.OpenSharedBoard();
                this._main.HideToolList();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        private void buttonNewBoard_Click(object sender, RoutedEventArgs e)
        {
            // When _main refuses a new board nothing happens; the list also stays open when
            // AddNewBoard returns null.
            if (this._main.CheckAddBoard() == false)
            {
                return;
            }
            try
            {
                Board newBoard = _main.AddNewBoard();
                if (newBoard != null)
                {
                    this._main.HideToolList();
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Rebuilds every preview button from _main.Boards, rewires its handlers and drag-drop
        /// entry, and sizes the wrap layout.
        /// </summary>
        private void SetupBoards()
        {
            List<Board> boards = _main.Boards;

            _panel.Children.Clear();
            _dragDrop.Clear();

            // Counts one item more than there are boards.
            int itemCount = boards.Count + 1;
            int itenMaxPerLine = 4;
            // Tool mode only: more than 18 items gives 8 per line, 9 to 18 gives 6, otherwise 4;
            // the full-screen strip keeps 4, which only affects height scaling.
            if (this.IsBoardsTool)
            {
                if (18 < itemCount)
                {
                    itenMaxPerLine = 8;
                }
                else if (8 < itemCount)
                {
                    itenMaxPerLine = 6;
                }
            }

            double previewHeight = this._previewHeight;
            if (itenMaxPerLine > 4)
            {
                // Shrinks previews so a row of more items takes about the width of 4; example: 100
                // at 8 per line gives 100 × 4/8 = 50, at 6 per line about 66.7.
                double newHeightRate = (double)4 / itenMaxPerLine;
                previewHeight = previewHeight * newHeightRate;
            }

            Size itemSize = new Size();
            // Adding is offered only in tool mode, when an Evernote login or CanAddBoard allows
            // it, and when either a normal or a shared board may be added.
            bool canAddBoard = IsBoardsTool &&
                               (EvernoteBoardMain.IsLoggedOn || _main.CanAddBoard) &&
                               (_main.CanAddBoard || _main.CanAddSharedBoard);

            // InitializePreview fills _panel and reports one item's size through itemSize; the
            // flag passed after canAddBoard is true in full-screen mode.
            _previewPanel.InitializePreview(boards, previewHeight,
                                            canAddBoard, !IsBoardsTool, ref itemSize);
            if (_panel is WrapPanel)
            {
                var p = (WrapPanel)_panel;
                p.ItemHeight = itemSize.Height;
                // Fixing the width to itemsPerLine items makes the WrapPanel break rows after
                // exactly that many; example: item width 120 at 6 per line gives 720.
                p.Width = itemSize.Width * itenMaxPerLine;
            }

            // プレビュー設定
            foreach (KeyValuePair<Board, design.PreviewButton> kv in this._previewPanel.PreviewButtons)
            {
                design.PreviewButton boardPropView = kv.Value;
                Board board = kv.Key;
                boardPropView.Click += new RoutedEventHandler(this.preview_Click);
                // The checked state mirrors _main.CurrentBoard, and UpdateScrollPos relies on it
                // to find the current index.
                boardPropView.IsChecked = _main.CurrentBoard == board;
                boardPropView.PreviewMouseLeftButtonDown
                                        += new MouseButtonEventHandler(this.preview_MouseLeftButtonDown);
                boardPropView.PreviewMouseLeftButtonUp
                                        += new MouseButtonEventHandler(this.preview_MouseLeftButtonUp);
                boardPropView.PreviewMouseMove
                                        += new MouseEventHandler(this.preview_MouseMove);

                boardPropView.DragEnter += this.preview_DragEnter;
                boardPropView.DragOver += this.preview_DragOver;
                boardPropView.Drop += this.preview_Drop;
                // Every preview accepts drops; whether a drop is allowed is decided per event in
                // the DragEnter and DragOver handlers.
                boardPropView.AllowDrop = true;

                BoardDragDrop dragDrop = new BoardDragDrop(board);
                dragDrop.DropTargetElement = boardPropView;
                dragDrop.DropTargetSize = new Size(boardPropView.ActualWidth, boardPropView.ActualHeight);

                // Dictionary.Add throws on a repeated key, so each preview button must appear once
                // in PreviewButtons.
                _dragDrop.Add(boardPropView, new KeyValuePair<Board, BoardDragDrop>(board, dragDrop));
            }
            // The rebuilt buttons invalidate any earlier insertion position, so the reorder cursor
            // is hidden.
            this.cursor.Visibility = Visibility.Hidden;

            if (_scrollView != null)
            {
                _scrollView.UpdateItems();
            }
        }

        private void preview_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                design.PreviewButton boardPropView = (design.PreviewButton)sender;
                Board board = _previewPanel.GetBoardFromPanelChild(sender);
                MyDebug.WriteLine("board_LeftButtonDown " + board);
                // A hidden board can't be made current: its button is unchecked again and the list
                // stays open.
                if (board.IsHidden)
                {
                    boardPropView.IsChecked = false;
                    return;
                }
                else
                {
                    _main.SetCurrentBoard(board);
                }
                this._main.HideToolList();
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        private void preview_DragEnter(object sender, DragEventArgs e)
        {
            design.PreviewButton preview = (design.PreviewButton)sender;
            Board board = _dragDrop[preview].Key;
            BoardDragDrop dragDrop = _dragDrop[preview].Value;

            this._isDraggingNotes = false;
            // The gadget format is always acceptable, while the note-gadget format is acceptable
            // only when the target is an Evernote board.
            string[] formats = e.Data.GetFormats(true);
            bool isFormatGood = false;
            foreach (string format in formats)
            {
                if (format == "BulletinBoardGadgets")
                {
                    isFormatGood = true;
                }
                else if (format == "BulletinBoardNoteGadgets")
                {
                    MyDebug.WriteLine("Globals.DRAG_FORMAT_NOTE_GADGETS");
                    this._isDraggingNotes = true;
                    if (board.IsEvernoteBoard())
                    {
                        isFormatGood = true;
                    }
                }
            }
            if (isFormatGood)
            {
                this._isDraggingGadgetIncludesLabel = false;
                // The dragged gadgets are taken to be the current board's selection; a single
                // label in it sets the label flag.
                List<GadgetBase> selectedGadgets = _main.CurrentBoard.GetSelectedGadgets();
                foreach (GadgetBase gadget in selectedGadgets)
                {
                    if (gadget.IsLabel)
                    {
                        this._isDraggingGadgetIncludesLabel = true;
                    }
                }
                // The effect is stored in the field so preview_Drop can tell later whether the
                // gadget path accepted this drop.
                _dragDropEffects = this.GetDragDropEffect(board, e.AllowedEffects);
                e.Effects = _dragDropEffects;
                e.Handled = true;
                MyDebug.WriteLine("preview_DragEnter: effect [{0}]", _dragDropEffects);
            }
            else
            {
                // Data in neither gadget format is offered to the target's BoardDragDrop; if it
                // accepts, that object has already set the event's effect and this handler leaves
                // it alone.
                dragDrop.OnDragEnter(sender, e);
                if (dragDrop.Effects != DragDropEffects.None)
                {
                    MyDebug.WriteLine("preview_DragEnter: BoardDragDrop [{0}]", dragDrop.Effects);
                    return;
                }

                // When BoardDragDrop rejects the data, no drop is allowed.
                _dragDropEffects = DragDropEffects.None;
                e.Effects = _dragDropEffects;
                e.Handled = true;
            }
        }
        /// <summary>
        /// ドロップ時の動作を判定する.
        /// </summary>
        /// <param name="board"></param>
        /// <param name="allowedEffects"></param>
        /// <returns></returns>
        private DragDropEffects GetDragDropEffect(Board board, DragDropEffects allowedEffects)
        {
            // Rejections in order: the target is the current board the gadgets come from, is not
            // editable, is hidden, is a notes target that is not Evernote or is shared, or would
            // receive a second label. Otherwise Shift with Move allowed gives Move, then Copy if
            // allowed, then Move if allowed. Example: Copy|Move allowed without Shift gives Copy,
            // which preview_Drop turns into a Move/Copy/Cancel question.
            if (board == _main.CurrentBoard)
            {
                return DragDropEffects.None;
            }
            if (board.IsRunningEdittable() == false)
            {
                return DragDropEffects.None;
            }
            if (board.IsHidden)
            {
                return DragDropEffects.None;
            }
            if (this._isDraggingNotes)
            {
                if (!board.IsEvernoteBoard())
                {
                    return DragDropEffects.None;
                }
                // An Evernote board counts as shared when its ShareCacheDirName is not empty, and
                // notes can't be dropped onto it.
                bool isShared = !String.IsNullOrEmpty(board.EvernoteBoardInfo.ShareCacheDirName);
                MyDebug.WriteLine(" isShared " + isShared);
                if (isShared)
                {
                    return DragDropEffects.None;
                }
            }
            if (this._isDraggingGadgetIncludesLabel && board.HasLabel())
            {
                MyDebug.WriteLine("Can not copy label");
                return DragDropEffects.None;
            }

            if (WpfUtility.IsShiftKeyDown() && (allowedEffects & DragDropEffects.Move) != 0)
            {
                return DragDropEffects.Move;
            }
            else if ((allowedEffects & DragDropEffects.Copy) != 0)
            {
                return DragDropEffects.Copy;
            }
            else if ((allowedEffects & DragDropEffects.Move) != 0)
            {
                return DragDropEffects.Move;            
            }

            return DragDropEffects.None;
        }

        private void preview_Drop(object sender, DragEventArgs e)
        {
            // The body runs later on the UI thread through BeginInvokeUiThread, so the modal
            // copy/move question and the paste happen after this handler has returned.
            App.BeginInvokeUiThread(
            () =>
            {
                try
                {
                    design.PreviewButton preview = (design.PreviewButton)sender;
                    Board board = _dragDrop[preview].Key;
                    BoardDragDrop dragDrop = _dragDrop[preview].Value;

                    string[] formats = e.Data.GetFormats(true);
                    // Recomputed here instead of read from _isDraggingNotes, and true only for
                    // note data over an Evernote board.
                    bool isDraggingNotes = false;
                    foreach (string format in formats)
                    {
                        if (format == "BulletinBoardNoteGadgets")
                        {
                            MyDebug.WriteLine("Globals.DRAG_FORMAT_NOTE_GADGETS");
                            if (board.IsEvernoteBoard())
                            {
                                isDraggingNotes = true;
                            }
                        }
                    }
                    // Proceeds only if the last DragEnter or DragOver accepted the drop, either
                    // through BoardDragDrop or through the gadget effect.
                    if (dragDrop.Effects != DragDropEffects.None ||
                        _dragDropEffects != DragDropEffects.None)
                    {
                        // A board whose deserialization is still delayed is loaded first so the
                        // paste has content to land in.
                        if (board.IsDeserializeDelaying)
                        {
                            board.DeserializeDelayed();
                        }
                        // When both report an effect, BoardDragDrop takes the drop and the gadget
                        // path is skipped.
                        if (dragDrop.Effects != DragDropEffects.None)
                        {
                            dragDrop.OnDrop(sender, e);
                        }
                        else if (_dragDropEffects != DragDropEffects.None)
                        {
                            #region GadgetOnDrop
                            try
                            {
                                Point pt = e.GetPosition(preview);
                                // If the target refuses more gadgets, nothing is pasted,
                                // serialized or redrawn, though the effect is still reported.
                                if (board.CheckAddGadget())
                                {
                                    // リストサイズから、実ボードのサイズへスケーリングして設定
                                    pt.X = pt.X * board.ActualWidth / preview.ActualWidth;
                                    // Example: a drop at (60, 40) on a 120×80 preview of a
                                    // 1200×800 board lands at (600, 400).
                                    pt.Y = pt.Y * board.ActualHeight / preview.ActualHeight;

                                    if (isDraggingNotes)
                                    {
                                        board.EvernoteBoardGadget.DropNotes(e, pt);
                                        if (board.IsGridLayout())
                                        {
                                            board.EvernoteBoardGadget.UpdateGridViewerNotes();
                                        }
                                    }
                                    else
                                    {
                                        GadgetClipboard cb = new GadgetClipboard();
                                        // A Move effect, which needs Shift, skips the question; a
                                        // Copy effect asks, where answer 0 moves, 1 copies and
                                        // anything else returns from the lambda, skipping layout,
                                        // save and preview refresh.
                                        bool isMove = _dragDropEffects == DragDropEffects.Move;
                                        if (_dragDropEffects == DragDropEffects.Copy)
                                        {
                                            string[] btns = new string[]{ App.GetResourceString("BUTTON_MOVE"),
                                                                            App.GetResourceString("BUTTON_COPY"),
                                                                            App.GetResourceString("BUTTON_TEXT_CENCEL")};
                                            int ans = BulletinBoardChildWindow.ShowCustomMessageBox(App.GetResourceString("ASK_COPY_MOVE"), "", btns);
                                            if (ans == 0)
                                            {
                                                isMove = true;
                                            }
                                            else if (1 == ans)
                                            {
                                                isMove = false;
                                            }
                                            else // Canceled.
                                            {
                                                return;
                                            }
                                        }
                                        MyDebug.WriteLine("Drop [{0}] to [{1}], pt [{2}], move [{3}]", _main.CurrentBoard, board, pt, isMove);

                                        if (isMove)
                                        {
                                            // Both paths go through one GadgetClipboard: a move
                                            // cuts the selection from the current board and a copy
                                            // leaves it, then the clipboard pastes at the scaled
                                            // point.
                                            _main.CurrentBoard.CutSelectedGadgets(cb);
                                        }
                                        else
                                        {
                                            _main.CurrentBoard.CopySelectedGadgets(cb);
                                        }
                                        cb.PasteTo(board, pt);
                                    }
                                    // The target is laid out before it is serialized so the pasted
                                    // gadgets are saved.
                                    board.UpdateLayout();
                                    board.Serialize();
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure while pasting is shown as a fatal DragDropGadgets
                                // error, after which the effect is still written to the event.
                                ErrorMessage.ShowFatalErrorMessage(ErrorCode.DragDropGadgets, ex, null);
                            }
                            e.Effects = _dragDropEffects;
                            e.Handled = true;
                            #endregion
                        }

                        // Only cached previews are redrawn here, because a cached preview would
                        // otherwise keep showing the board from before the drop.
                        BoardPreview boardPreview = _previewPanel.GetBoardPreviewFromPanelChild(preview);
                        if (boardPreview.IsCache)
                        {
                            // キャッシュしている場合はドロップで保存.
                            boardPreview.SetPreview(board.GetPreviewElement(boardPreview.Width, boardPreview.Height, true));
                        }
                    }
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine(ex);
                }
            }
            );
        }

        private void preview_DragOver(object sender, DragEventArgs e)
        {
            design.PreviewButton preview = (design.PreviewButton)sender;
            Board board = _dragDrop[preview].Key;
            BoardDragDrop dragDrop = _dragDrop[preview].Value;

            MyDebug.WriteLine("preview_DragOver {0}", dragDrop.Effects);
            // Once BoardDragDrop accepted on DragEnter, it keeps handling every DragOver for that
            // preview.
            if (dragDrop.Effects != DragDropEffects.None)
            {
                dragDrop.OnDragOver(sender, e);
            }
            else
            {
                // Recomputed on every move so pressing or releasing Shift switches between Move
                // and Copy while hovering; the flags from DragEnter still apply.
                _dragDropEffects = (e.Data.GetDataPresent("BulletinBoardGadgets") || e.Data.GetDataPresent("BulletinBoardNoteGadgets"))
                                   ? this.GetDragDropEffect(board, e.AllowedEffects) : DragDropEffects.None;
                MyDebug.WriteLine("preview_DragOver effect {0}", _dragDropEffects);
                e.Effects = _dragDropEffects;
                e.Handled = true;
            }
        }

        private void preview_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MyDebug.WriteLine("preview_MouseLeftButtonUp");
            // A reorder happens only when the last move left a valid insert index and a press
            // started on an editable board.
            if (0 <= _insertIndex && _draggingBoard != null)
            {
                // 並べ替え.
                this._panel.Children.Remove(_draggingBoard);
                // Removing the dragged button shifts later indices down by one; example: dragging
                // index 1 to insert index 4 places it at 3, which is also the index passed to
                // ChangeBoardOrder.
                if (_draggingBoardIndex < _insertIndex)
                    _insertIndex -= 1;
                this._panel.Children.Insert(_insertIndex, _draggingBoard);
                _main.ChangeBoardOrder(_previewPanel.GetBoardFromPanelChild(_draggingBoard), _insertIndex);
            }
            _draggingBoard = null;

            if (_dragItem != null)
            {
                // Only when DragItem reports the release as the end of its drag is the drag
                // finished; failures are logged.
                if (_dragItem.OnMouseLeftButtonUp(sender))
                {
                    try
                    {
                        FrameworkElement dropTargetArea;
                        Vector positionOffseFromTarget;
                        _dragItem.OnDragFinished(out dropTargetArea, out positionOffseFromTarget);
                    }
                    catch (Exception ex)
                    {
                        MyDebug.WriteLine(ex);
                    }
                }
                _dragItem = null;
            }
            cursor.Visibility = Visibility.Hidden;
            // Reset so a later release without a drag does not reorder.
            _insertIndex = -1;
        }

        private void preview_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MyDebug.WriteLine("preview_MouseLeftButtonDown");
            _draggingBoard = (design.PreviewButton)sender;
            Board board = _previewPanel.GetBoardFromPanelChild(_draggingBoard);
            // Boards that are not editable while running can't be picked up for reordering.
            if (board.IsRunningEdittable() == false)
            {
                _draggingBoard = null;
                return;
            }
            _draggingBoardIndex = _panel.Children.IndexOf(_draggingBoard);

            _insertIndex = -1;
            // The drag visual is hosted on the main window's grid and limited to this control's
            // area.
            _dragItem = new DragItem(this._main.mainGrid, true);
            _dragItem.SetArea(this);
            // Example: a 100×80 button pressed at (20, 30) gives an offset of (30, 10) to its
            // centre.
            _centerOffsetFromMouse = new Point(_draggingBoard.ActualWidth / 2, _draggingBoard.ActualHeight / 2)
                                        - e.GetPosition(_draggingBoard);
            _dragItem.OnMouseLeftButtonDownOnElement(this._previewPanel.GetBoardPreviewFromPanelChild(_draggingBoard),
                                                     e.GetPosition(_dragItem.Parent));
        }

        /// <summary>
        /// Before the threshold, each move asks DragItem whether a drag starts; after it, the
        /// preview's centre is mapped to an insert index and the cursor is placed at that gap.
        /// </summary>
        private void preview_MouseMove(object sender, MouseEventArgs e)
        {
            if (_draggingBoard != null)
            {
                if (_dragItem.IsDragging)
                {
                    _dragItem.OnMouseMove_Dragging(sender, e.GetPosition(_dragItem.Parent));

                    // 表示位置を計算して並べ替え位置を調べる.
                    Point center = e.GetPosition(this._panel) + _centerOffsetFromMouse;

                    int newIndex = -1;
                    bool addLast = false;
                    // Children are scanned in display order; non-FrameworkElements and previews of
                    // non-editable boards are skipped and can't be insert targets.
                    for (int i = 0; i < _panel.Children.Count; i++)
                    {
                        // パネルの子：ボードプレビューを取得
                        FrameworkElement elem = _panel.Children[i] as FrameworkElement;
                        if (elem == null)
                        {
                            continue;
                        }
                        Board board = this._previewPanel.GetBoardFromPanelChild(elem);
                        if (board != null && !board.IsEditableBoard)
                        {
                            continue;
                        }

                        Point botoomLeft = elem.TranslatePoint(new Point(0, 0), _panel);
                        Point topRight = elem.TranslatePoint(new Point(elem.ActualWidth, elem.ActualHeight), _panel);
                        // Down Rightを示す座標.
                        // Top LeftはbotoomLeftで得られている.
                        if (center.Y < topRight.Y && botoomLeft.Y <= center.Y)
                        {
                            // In the left half of an element, the dragged board goes before it.
                            if (center.X < (botoomLeft.X + topRight.X) / 2)
                            {
                                newIndex = i;
                                break;
                            }
                            else if (i == _panel.Children.Count - 1
                                     && elem != this._previewPanel.NewBoardButton)
                            {
                                newIndex = i + 1;
                                addLast = true;
                                MyDebug.WriteLine(" - Insert last board[{0}]", i);
                                break;
                            }
                            else if (i < _panel.Children.Count - 1)
                            {
                                FrameworkElement nextElem
                                        = _panel.Children[i + 1] as FrameworkElement;
                                Point nextBotoomLeft = nextElem.TranslatePoint(new Point(0, 0), _panel);
                                // When the next child starts further left it has wrapped to the
                                // next row, so the right half of this element means the end of its
                                // row; otherwise the scan goes on to the next element on the row.
                                if (nextBotoomLeft.X < botoomLeft.X)
                                {
                                    newIndex = i + 1;
                                    addLast = true;
                                    break;
                                }
                            }
                        }
                    } // End for
                    MyDebug.WriteLine("Insert index [{0}] Center [{1}], Offset [{2}]",
                                newIndex, center, _centerOffsetFromMouse);
                    // カーソル表示位置の設定
                    if (0 <= newIndex && newIndex != _draggingBoardIndex &&
                        newIndex != _draggingBoardIndex + 1)
                    {
                        this.cursor.Visibility = Visibility.Visible;
                        if (!addLast)
                        {
                            FrameworkElement newIndexElem = _panel.Children[newIndex]
                                                                        as FrameworkElement;
                            Point topLeft = newIndexElem.TranslatePoint(new Point(0, 0), this);
                            Canvas.SetTop(this.cursor, topLeft.Y);
                            // Centres the cursor in the margin gap left of the target; example:
                            // left 200, margins 5 and 5, cursor width 4 gives 200 − 7 = 193.
                            Canvas.SetLeft(this.cursor,
                                topLeft.X
                                - (newIndexElem.Margin.Left + newIndexElem.Margin.Right
                                   + this.cursor.Width) / 2);
                            this.cursor.Height = newIndexElem.ActualHeight;
                        }
                        else
                        {
                            FrameworkElement newIndexElem
                                        = _panel.Children[newIndex - 1] as FrameworkElement;
                            Point topRight = newIndexElem.TranslatePoint(
                                                            new Point(newIndexElem.ActualWidth, 0), this);
                            Canvas.SetTop(this.cursor, topRight.Y);
                            // Centres the cursor in the margin gap right of the previous element;
                            // example: right edge 300, margins 5 and 5, cursor width 4 gives 300 +
                            // 3 = 303.
                            Canvas.SetLeft(this.cursor,
                                    topRight.X
                                        + (newIndexElem.Margin.Left + newIndexElem.Margin.Right
                                           - this.cursor.Width) / 2);
                            this.cursor.Height = newIndexElem.ActualHeight;
                        }
                        _insertIndex = newIndex;
                    }
                    else
                    {
                        this.cursor.Visibility = Visibility.Hidden;
                        _insertIndex = -1;
                    }
                }
                else if (_dragItem.OnMouseMove_TestDragStart(sender, e.GetPosition(_dragItem.Parent)))
                {
                    MyDebug.WriteLine("DragStart");
                    _dragItem.DragStart(sender);
                }
            }
        }

        public void OnUpdateBoardBackgroundColor(Board board)
        {
            this._previewPanel.UpdateBoardBackgroundColor(board);
        }

        /// <summary>
        /// Takes a point in this control's coordinates and returns true as soon as one panel child
        /// contains it, after first requiring that the panel itself contains it.
        /// </summary>
        public bool IsPointOnPreview(Point point)
        {
            Point pt = this.TranslatePoint(point, this._panel);
            if (WpfUtility.PointOnElement(this._panel, pt))
            {
                foreach (FrameworkElement previewButton in this._panel.Children)
                {
                    Point p = this.TranslatePoint(point, previewButton);
                    if (WpfUtility.PointOnElement(previewButton, p))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    } // End public partial class BoardsList
}
