/*
 * User control that shows trashed boards as preview buttons and lets them be deleted for good or
 * restored. SetupBoards deserializes each BoardInfo into a Board through BulletinBoardMain and
 * registers it with the main window's dummy board. It then builds previews with PreviewPanel and
 * wires click and right-click handlers to each button. _boardsInfo is the caller's list, kept by
 * reference and edited in place by RemoveBoard. RemoveBoard also drops the board from _boards, the
 * panel and the dummy board, then passes the updated list back through SetRecycleBinBoards. The
 * delete and restore operations collect boards from checked buttons first and then call
 * RemoveBoard. RecycleBinTool must be assigned before any button is clicked.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using BulletinBoard.Gadget;
using System.Windows.Input;

namespace BulletinBoard
{
    /// <summary>
    /// RecycleBin.xaml の相互作用ロジック
    /// </summary>
    public partial class RecycleBin : UserControl
    {
        /// <summary>
        /// Builds the preview buttons in `panel` and maps each panel child back to its Board and
        /// BoardPreview.
        /// </summary>
        private PreviewPanel _previewPanel;
        private BulletinBoardMain _main;
        /// <summary>
        /// Boards that deserialized successfully. This can be shorter than _boardsInfo when some
        /// entries fail.
        /// </summary>
        private List<Board> _boards = new List<Board>();
        /// <summary>
        /// The caller's list, not a copy. RemoveBoard removes entries from it directly.
        /// </summary>
        private List<BoardInfo> _boardsInfo;

        public RecycleBin(BulletinBoardMain main)
        {
            InitializeComponent();
            _main = main;
            _previewPanel = new PreviewPanel(main, panel);
        }

        public void SetupBoards(List<BoardInfo> boardsInfo, Dictionary<string, IGadgetFactory> gadgetFactories)
        {
            // Entries that fail to deserialize stay in _boardsInfo, so they survive when the list
            // is written back, but they get no preview.
            _boardsInfo = boardsInfo;

            try
            {
                // Clearing both collections first lets SetupBoards be called again to rebuild the
                // view.
                _boards.Clear();
                panel.Children.Clear();

                Size boardSize = _main.BoardSize;

                //BoardInfoからボードをデシリアライズしてBoardsリストに入れる
                foreach (BoardInfo info in _boardsInfo)
                {
                    try
                    {
                        Board b = _main.DeserializeBoardFromBoardInfo(info);

                        // Every trashed board is given the main board's size before its preview is
                        // made.
                        b.Width = boardSize.Width;
                        b.Height = boardSize.Height;

                        // Registered with the main window's dummy board. Close and RemoveBoard
                        // remove it again.
                        _main.AddToDummyBoard(b);
                        _boards.Add(b);
                    }
                    catch (System.Exception e)
                    {
                        //ゴミ箱のボードをデシリアライズするのに失敗
                        //Boardsリストに入れる事ができないので、_boardsInfo からその要素を消すことはしない
                        ErrorMessage.ShowErrorMessage("READ_SETTING_ERROR", ErrorCode.DeserializeRecycleBin, e);
                    }
                }

                // Width passed to InitializePreview, which fills previewSize by ref. Its Height
                // becomes the panel's ItemHeight, so every item is the same height.
                double panelWidth = 90;
                Size previewSize = new Size();

                _previewPanel.InitializePreview(_boards, panelWidth,
                                false, //showMemo
                                false, //showShadow
                                ref previewSize);
                panel.ItemHeight = previewSize.Height;

                //previewPanel上のボードをクリックした時の Event を登録しなおす（この処理の中でボードも生成しているので
                //再登録する必要があった
                foreach (UIElement child in panel.Children)
                {
                    design.PreviewButton previewBtn = (design.PreviewButton)child;
                    previewBtn.Click += new RoutedEventHandler(previewButton_Click);

                    //ボードを右クリックしたときにボードのコンテキストメニューを表示させない
                    BoardPreview boardPreview = _previewPanel.GetBoardPreviewFromPanelChild(child);
                    Board b = boardPreview.Board;
                    // Removing the preview's own menu leaves only the button's
                    // RecycleBinContextMenu, which holds this board.
                    boardPreview.ContextMenu = null;

                    //右クリックでコンテキストメニューを表示させる
                    previewBtn.ContextMenu = new RecycleBinContextMenu(this, b);
                    previewBtn.MouseRightButtonDown += new MouseButtonEventHandler(previewButton_MouseRightButtonDown);
                }
            }
            catch (System.Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }

        /// <summary>
        /// プレビューボタンを右クリックしたら
        /// 1.右クリックしたボタンを選択
        /// 2.ほかのボタンの選択を解除（Ctrlを押下していたら行わない）
        /// </summary>
        void previewButton_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right-clicking a button that is already checked changes nothing, so a context-menu
            // action applies to every checked board.
            MyDebug.WriteLine("previewButton_MouseRightButtonDown");

            //右クリックした
            design.PreviewButton clickedButton = (design.PreviewButton)sender;

            //右クリックしたボタンを選択する
            if (clickedButton.IsChecked == false)
            {
                //Ctrlを押していなかったら選択を解除する必要がある
                if(IsCtrlButtonDown == false)
                {
                    //ほかのボタンの選択を解除する
                    foreach (UIElement child in panel.Children)
                    {
                        // The per-child try lets one failing child be skipped while the others are
                        // still unchecked.
                        try
                        {
                            design.PreviewButton btn = (design.PreviewButton)child;

                            if (btn != clickedButton)
                            {
                                btn.IsChecked = false;
                            }
                        }
                        catch (System.Exception e2)
                        {
                            MyDebug.WriteLine(e2);
                        }
                    }
                }

                //右クリックしたボタンを選択する
                clickedButton.IsChecked = true;
            }
        }

        /// <summary>
        /// True while either Ctrl key is down, read when the event fires.
        /// </summary>
        private bool IsCtrlButtonDown
        {
            get
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) == true ||
                    Keyboard.IsKeyDown(Key.RightCtrl) == true)
                {
                    return true;
                }

                return false;
            }
        }

        void previewButton_Click(object sender, RoutedEventArgs e)
        {
            MyDebug.WriteLine("previewButton_Click");

            design.PreviewButton button = (design.PreviewButton)sender;

            // RecycleBinTool is dereferenced without a null check and is set only through its
            // property, so it must be assigned before buttons can be clicked.
            RecycleBinTool.UpdateButtons();
        }

        public RecycleBinTool RecycleBinTool { get; set; }

        /// <summary>
        /// ゴミ箱を閉じる
        /// </summary>
        public void Close()
        {
            //ゴミ箱のプレビュー中はゴミ箱ボードを出してないので
            //必要ないのですが、ダミーを削除しないと忘れたGadgetがリソースを
            //解放しないので削除します

            foreach (Board board in _boards)
            {
                // Removes only the dummy registration. The boards stay in _boards and in the
                // panel.
                _main.RemoveFromDummyBoard(board);
            }
        }

        /// <summary>
        /// ごみ箱を削除する
        /// </summary>
        public void DeleteAllBoards()
        {
            // With an empty bin, returns without asking for confirmation.
            if (_boards.Count == 0)
            {
                return;
            }

            //本当に消して良いか聞く
            if (MessageBoxResult.Yes == AppMessage.AppMessageBox("EMPTY_RECYCLE_BIN", MessageBoxButton.YesNo, MessageBoxImage.Question))
            {
                //Boardsの要素にRemoveBoardをしてしまうと、_boardsが変更されて
                //Enumeratorが例外を起こしてしまい、きちんとすべてのBoardが消せなくなります
                //なので、RemoveBoard用のlistを作りそれを使ってRemoveします
                List<Board> callRemoveBoardBoards = new List<Board>();
                foreach (Board board in _boards)
                {
                    callRemoveBoardBoards.Add(board);
                }

                //すべてのボードを削除する
                foreach (Board board in callRemoveBoardBoards)
                {
                    // Passing true makes RemoveBoard also call board.Delete, removing the board's
                    // files.
                    RemoveBoard(board, true);
                }
            }
        }

        /// <summary>
        /// 選択されているプレビューを削除する
        /// </summary>
        public void DeleteSelectedBoards()
        {
            // Checked boards are collected first and removed afterwards, because RemoveBoard
            // removes children from panel.Children, which cannot change while it is being
            // enumerated.
            List<Board> selectedBoards = new List<Board>();

            foreach (UIElement child in panel.Children)
            {
                try
                {
                    design.PreviewButton btn = (design.PreviewButton)child;
                    Board b = _previewPanel.GetBoardFromPanelChild(child);

                    if (btn.IsChecked == true)
                    {
                        selectedBoards.Add(b);
                    }
                }
                catch (System.Exception e)
                {
                    MyDebug.WriteLine(e);
                }
            }

            // With nothing checked, returns without asking for confirmation.
            if (selectedBoards.Count == 0)
            {
                MyDebug.WriteLine("No board is seleced");
                return;
            }

            //本当に消して良いか聞く
            if (MessageBoxResult.Yes == AppMessage.AppMessageBox("DELETE_RECYCLE_BIN", MessageBoxButton.YesNo, MessageBoxImage.Question))
            {
                //すべてのボードを削除する
                foreach (Board board in selectedBoards)
                {
                    RemoveBoard(board, true);
                }
            }
        }

        /// <summary>
        /// 選択されているプレビューを復活する
        /// </summary>
        public void RestoreSelectedBoards()
        {
            //選択されているボードのリストを作る
            List<Board> selectedBoards = new List<Board>();

            //現在のプレビューを回りながら、ボードを作る
            foreach (UIElement child in panel.Children)
            {
                // A child whose cast or board lookup throws is logged and skipped.
                try
                {
                    design.PreviewButton btn = (design.PreviewButton)child;
                    Board b = _previewPanel.GetBoardFromPanelChild(child);

                    if (btn.IsChecked == true)
                    {
                        selectedBoards.Add(b);
                    }
                }
                catch (System.Exception e)
                {
                    MyDebug.WriteLine(e);
                }
            }

            //選択されているボードだけ実行する
            foreach (Board board in selectedBoards)
            {
                // CheckAddBoard is asked before each board, so restoring stops at the first
                // refusal. Boards restored earlier stay restored, and the rest stay in the bin.
                // RemoveBoard runs with false so the files remain for AddBoard to reuse.
                try
                {
                    //ボードが追加できるかどうか判定させる
                    if (_main.CheckAddBoard())
                    {
                        //1.ゴミ箱リストから削除する
                        RemoveBoard(board, false);
                        //2.新規に追加する
                        _main.AddBoard(board);
                    }
                    else
                    {
                        //ボード追加OKでないので、ループを抜ける
                        break;
                    }
                }
                catch (System.Exception e)
                {
                    MyDebug.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// ゴミ箱のリストからボードを削除します
        /// </summary>
        public void RemoveBoard(Board board, bool deleteParmanently)
        {
            //メインウインドウのダミーからも削除する
            _main.RemoveFromDummyBoard(board);

            //_boardsInfoとゴミ箱のリストから削除
            foreach (BoardInfo infoFromBoard in _boardsInfo)
            {
                // Matches by Guid because _boardsInfo holds info objects, not boards. Breaking
                // right after Remove ends the loop over the list that just changed, and only the
                // first match is removed.
                if (infoFromBoard.Guid == board.Guid)
                {
                    _boardsInfo.Remove(infoFromBoard);
                    break;
                }
            }

            //ゴミ箱のリストから削除
            _boards.Remove(board);

            Board delBoard;
            // Finds the child whose board is this same reference. Breaking right after removing it
            // keeps the enumeration of panel.Children valid.
            foreach (UIElement element in panel.Children)
            {
                //プレビューパネルからボード情報を取得する
                delBoard = _previewPanel.GetBoardFromPanelChild(element);
                if (board == delBoard)
                {
                    panel.Children.Remove(element);
                    break;
                }
            }

            //ボード自体からファイルは消す
            if (deleteParmanently == true)
            {
                // Only permanent deletion removes the board's files. Restore passes false because
                // the board is added back to the main window.
                board.Delete();
            }

            //メインウインドウのリングコンテンツに反映させます
            _main.SetRecycleBinBoards(_boardsInfo);
        }
       
        /// <summary>
        /// ごみ箱のボードの数を返す
        /// </summary>
        public int BoardCount
        {
            get
            {
                return _boards.Count;
            }
        }

        /// <summary>
        /// 選択されているボードがあるかどうか返す
        /// </summary>
        public bool IsSelected
        {
            get
            {
                // Scans every child without stopping at the first match. Any checked button makes
                // the result true, and every child is cast to design.PreviewButton.
                bool isSelected = false;

                foreach (UIElement child in panel.Children)
                {
                    design.PreviewButton btn = (design.PreviewButton)child;

                    if (btn.IsChecked == true)
                    {
                        isSelected = true;
                    }
                }

                return isSelected;
            }
        }
    }
}
