/*
 * Keeps one Windows taskbar thumbnail tab, a BoardThumbnailManager, for each visible board of the
 * main window, in the same order as the board list. The manager dictionary is the shared state: it
 * is created only when the taskbar supports thumbnails, and it is set to null to turn the feature
 * off, which turns every public method into a no-op. Adding, removing or reordering goes through
 * AddBoardToTaskbarThumbnail and RemoveBoardFromTaskbarThumbnail, followed by
 * UpdateTaskbarThumbnailOrder and UpdateActiveTab. Errors are logged, and some of them disable
 * thumbnails altogether.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows7Taskbar;
using System.Windows.Forms;

namespace BulletinBoard
{
    class TaskbarThumbnails
    {
        BulletinBoardMain _main;
        /// <summary>
        /// Null means thumbnails are unsupported or disabled. Otherwise it holds exactly the boards
        /// that currently have a registered tab.
        /// </summary>
        Dictionary<Board, BoardThumbnailManager> _taskbarThumbnailManagers;

        public TaskbarThumbnails(BulletinBoardMain main)
        {
            _main = main;
        }

        /// <summary>
        /// The thumbnail badge changes only for a board that has a tab. The overlay icon on the
        /// main window's taskbar button is set or cleared whether or not thumbnails are on.
        /// </summary>
        public void ShowNotifyIcon( Board board, bool showNotifyOnThumbnail, bool showNotifyOnIcon, bool evernote)
        {
            try
            {
                BoardThumbnailManager manager;
                if (_taskbarThumbnailManagers != null && _taskbarThumbnailManagers.TryGetValue(board, out manager))
                {
                    manager.Notify = showNotifyOnThumbnail;
                    manager.ShowNotify(showNotifyOnThumbnail, evernote);
                }

                if (showNotifyOnIcon)
                {
                    // アイコン表示
                    if (evernote)
                    {
                        Windows7Taskbar.Taskbar.SetTaskbarOverlayIcon(LocalApp.GetWindowHandle(), PublicResources.EvernoteNotifyIcon, "");
                    }
                    else
                    {
                        Windows7Taskbar.Taskbar.SetTaskbarOverlayIcon(LocalApp.GetWindowHandle(), PublicResources.NotifyIcon, "");
                    }

                }
                else
                {
                    // Passes a null icon when showNotifyOnIcon is false, so no overlay image is
                    // set.
                    Taskbar.SetTaskbarOverlayIcon(LocalApp.GetWindowHandle(), null, "");
                }


            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }



        public void InitializeTaskbarThumbnail()
        {

            // On an unsupported taskbar the dictionary stays null, and all later calls do nothing.
            if (Taskbar.IsSupported())
            {
                try
                {
                    _taskbarThumbnailManagers = new Dictionary<Board, BoardThumbnailManager>();
                    foreach (var board in _main.Boards)
                    {
                        // A hidden board has no thumbnail, as in ChangeBoardOrder.
                        if (!board.IsHidden)
                        {
                            AddBoardToTaskbarThumbnail(board);
                        }
                    }

                    // Tabs are first registered one at a time and then chained into board order.
                    // The current board is marked active last.
                    UpdateTaskbarThumbnailOrder();
                    UpdateActiveTab();
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine(ex);
                    // A failure part way through closes any tabs already created and switches
                    // thumbnails off.
                    this.DisableTaskbarThumbnail();

                }

            }

        }
        public void DisableTaskbarThumbnail()
        {
            // Close only closes the managers; nulling the dictionary is what disables the feature.
            Close();
            _taskbarThumbnailManagers = null;
        }

        public void UpdateActiveTab()
        {
            if (_taskbarThumbnailManagers != null && _main.CurrentBoard != null && _taskbarThumbnailManagers.ContainsKey(_main.CurrentBoard))
            {
                try
                {
                    BoardThumbnailManager tpbMgr;
                    if (_taskbarThumbnailManagers.TryGetValue(_main.CurrentBoard, out tpbMgr))
                    {
                        tpbMgr.SetActive();
                    }
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine(ex);
                }

            }
        }

        public void RestoreProxyWindowState()
        {
            if (_taskbarThumbnailManagers != null)
            {
                // The proxy forms are put back to Normal only while the main window itself is not
                // minimized.
                if (!LocalApp.IsMinimized())
                {
                    foreach (var mgr in _taskbarThumbnailManagers.Values)
                    {
                        mgr.ProxyWindowForm.WindowState = System.Windows.Forms.FormWindowState.Normal;
                    }
                }
            }
        }
        public void Close()
        {
            if (_taskbarThumbnailManagers != null)
            {
                foreach (var mgr in _taskbarThumbnailManagers.Values)
                {
                    mgr.Close();
                }
            }
        }
        public void Update(Board board)
        {
            if (_taskbarThumbnailManagers != null)
            {
                BoardThumbnailManager mgr;
                if (_taskbarThumbnailManagers.TryGetValue(board, out mgr))
                {
                    // A board without a label keeps its old tab text and preview.
                    if (board.HasLabel())
                    {
                        mgr.Text = board.GetLabel();
                        mgr.InvalidatePreviews();
                    }
                }
            }
        }
        public void Invalidate()
        {
            if (_taskbarThumbnailManagers != null)
            {
                foreach (var mgr in _taskbarThumbnailManagers.Values)
                {
                    mgr.InvalidatePreviews();
                }
            }
        }
        public void RemoveBoardFromTaskbarThumbnail(Board board)
        {
            // タスクバーのサムネイルを削除
            try
            {
                BoardThumbnailManager mgr;
                if (_taskbarThumbnailManagers != null && _taskbarThumbnailManagers.TryGetValue(board, out mgr))
                {
                    // The tab is unregistered before its manager is closed. A board with no entry
                    // is ignored, so calling this for any board is harmless.
                    mgr.UnregisterTab();
                    mgr.Close();
                    _taskbarThumbnailManagers.Remove(board);
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        public void ShowBoardTaskbarThumbnail(Board board, bool show)
        {
            try
            {
                if (_taskbarThumbnailManagers != null)
                {
                    if (show)
                    {
                        // Showing a board that already has a tab does nothing.
                        if (!_taskbarThumbnailManagers.ContainsKey(board))
                        {
                            if (AddBoardToTaskbarThumbnail(board))
                            {
                                // Falls back to the last index if the board is not in the list.
                                int index = _main.Boards.Count - 1;
                                for (int i = 0; i < _main.Boards.Count; ++i)
                                {
                                    if (board == _main.Boards[i])
                                    {
                                        index = i;
                                        break;
                                    }
                                }

                                // A new tab has to take its place among the later boards. For
                                // example, with boards A, B, C and B being shown, index 1 removes
                                // B and C and then re-adds them in order.
                                ChangeBoardOrder(board, index);
                            }
                        }

                    }
                    else
                    {
                        // 非表示は削除
                        if (_taskbarThumbnailManagers.ContainsKey(board))
                        {
                            RemoveBoardFromTaskbarThumbnail(board);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
                DisableTaskbarThumbnail();
            }
        }
        public void ChangeBoardOrder(Board board, int index)
        {
            try
            {
                if (_taskbarThumbnailManagers != null)
                {
                    // Every tab from index onward is dropped and re-registered, so their
                    // registration order follows the board list.
                    for (int i = index; i < _main.Boards.Count; ++i)
                    {
                        RemoveBoardFromTaskbarThumbnail(_main.Boards[i]);
                    }
                    for (int i = index; i < _main.Boards.Count; ++i)
                    {
                        if (!_main.Boards[i].IsHidden)
                        {
                            AddBoardToTaskbarThumbnail(_main.Boards[i]);
                        }
                    }
                    UpdateTaskbarThumbnailOrder();
                    UpdateActiveTab();
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }

        }

        public void SetActive(Board board)
        {
            BoardThumbnailManager tpbMgr;
            if (_taskbarThumbnailManagers != null && _taskbarThumbnailManagers.TryGetValue(board, out tpbMgr))
            {
                tpbMgr.SetActive();
            }
        }




        /// <summary>
        /// Returns false when thumbnails are off or when creating, registering or storing the
        /// manager throws. A board already in the dictionary makes Add throw, which ends up in the
        /// catch and returns false.
        /// </summary>
        bool AddBoardToTaskbarThumbnail(Board board)
        {
            if (_taskbarThumbnailManagers != null)
            {
                try
                {
                    var proxyManager = new BoardThumbnailManager(_main, board, false);
                    proxyManager.RegisterTab();
                    proxyManager.Text = board.GetLabel();
                    _taskbarThumbnailManagers.Add(board, proxyManager);
                    return true;
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine("Failed to add taskbar thumbnail: count [{0}] exception [{1}]",
                        _taskbarThumbnailManagers.Count, ex);
                }

            }
            return false;
        }
        public void AddBoard(Board board)
        {
            try
            {
                if (_taskbarThumbnailManagers != null)
                {
                    AddBoardToTaskbarThumbnail(board);
                    UpdateActiveTab();
                    UpdateTaskbarThumbnailOrder();
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
                DisableTaskbarThumbnail();
            }


        }
        public void UpdateTaskbarThumbnailOrder()
        {
            try
            {
                if (_taskbarThumbnailManagers != null)
                {
                    BoardThumbnailManager prev = null;
                    // Walks the boards from last to first, so each manager is ordered relative to
                    // the nearest later board that has a tab. For A, B, C: C gets null, B gets C,
                    // and A gets B. Boards without a tab are skipped.
                    for (int i = _main.Boards.Count - 1; 0 <= i; --i)
                    {
                        BoardThumbnailManager mgr;
                        if (_taskbarThumbnailManagers.TryGetValue(_main.Boards[i], out mgr))
                        {
                            mgr.SetTabOrder(prev);
                            prev = mgr;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }

        }

        public bool Contains(Board board)
        {
            return _taskbarThumbnailManagers != null && _taskbarThumbnailManagers.ContainsKey(board);
        }
    }
}
