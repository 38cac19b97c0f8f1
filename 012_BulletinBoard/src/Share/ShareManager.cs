/*
 * Shares a board to another storage and opens boards that were shared that way. Sharing asks for a
 * target storage in a child window and refuses if any gadget reports itself unsharable. Otherwise
 * it lets the other gadgets prepare, writes the board locally and copies the local storage to the
 * remote one; a callback then marks the board shared and writes Board.tbbs and a change log.
 * Opening reads a .tbbs file and the board XML it names from a locked remote storage, then copies
 * that storage into a fresh local folder named by the board GUID. After the copy, the board is
 * built, added and made current.
 */
using BulletinBoard.Gadget;
using System;
using System.Windows;
using System.Xml.Linq;

namespace BulletinBoard.Share
{
    /// <summary>
    /// ボード共有を管理する。
    /// </summary>
    internal class ShareManager
    {
        /// <summary>
        /// ボードを共有する。
        /// 共有ボード設定ウィンドウを開き、ボードを共有する場所を設定する。
        /// </summary>
        /// <param name="board">共有するボード。</param>
        public static void ShareBoard(Board board)
        {
            IBulletinBoardChildWindowHost host = board.GetChildWindowHost();
            ShareThisBoardSetting setting = new ShareThisBoardSetting(host);
            host.ShowChildWindow(setting, App.GetResourceString("SHARE_THIS_BOARD_SETTING_TITLE"), ChildWindowButton.OKCancel);
            IBoardStorage storage = setting.ResultStorage;
            // A null ResultStorage leaves the board untouched; otherwise the private overload does
            // the sharing.
            if (storage != null)
            {
                ShareBoard(board, storage);
            }
        }

        /// <summary>
        /// ボードを共有する。
        /// </summary>
        /// <param name="board">共有するボード。</param>
        /// <param name="remoteStorage">共有するボードをコピーする先のストレージ。</param>
        private static void ShareBoard(Board board, IBoardStorage remoteStorage)
        {
            // Exceptions from the gadget checks, from serialization or from setting up the copy
            // are shown as ERROR_SHARE_BOARD together with the remote storage text.
            try
            {
                // 共有させないガジェットが含まれていたら終了する。
                foreach (GadgetBase gadgetBase in board.GadgetBases.Values)
                {
                    // Gadgets whose content does not implement IGadgetShare count as sharable and
                    // get no preparation.
                    IGadgetShare gadgetShare = gadgetBase.Gadget as IGadgetShare;
                    if (gadgetShare != null && !gadgetShare.IsSharable())
                    {
                        AppMessage.AppMessageBox("INCLUDE_UNSHARABLE_GAGET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        // One unsharable gadget stops the whole share before anything is prepared
                        // or written.
                        return;
                    }
                }
                // 共有前にやることを処理する。
                foreach (GadgetBase gadgetBase in board.GadgetBases.Values)
                {
                    // A separate second pass makes PrepareShare run only after every gadget has
                    // passed the check, so a later unsharable gadget cannot leave earlier ones
                    // prepared.
                    IGadgetShare gadgetShare = gadgetBase.Gadget as IGadgetShare;
                    if (gadgetShare != null && gadgetShare.IsSharable())
                    {
                        gadgetShare.PrepareShare();
                    }
                }
                // ボードをXMLファイルに書き込む。
                board.Serialize();
                // The XML, cache bitmap and thumbnail are written into the local storage before
                // the copy starts, so the copy carries the current state.
                board.SaveCacheBitmap();
                board.SaveThumbnail();

                IBoardStorage storageFrom = board.LocalStorage;
                IBoardStorage storageTo = remoteStorage;
                CopyBoardStorage copy = new CopyBoardStorage(
                    storageFrom,
                    storageTo,
                    () =>
                    {
                        // This runs after the copy. The board learns its remote storage first,
                        // then Board.tbbs and the change log go to the remote storage, and the
                        // share button is refreshed last.
                        board.OnBoardShared(remoteStorage);

                        // .tbbsファイルを書き込む。
                        WriteBoardShareFile(remoteStorage, board);
                        // ChangeLogTime keeps the value that WriteChangeLog returns for this
                        // user's GUID.
                        board.ChangeLogTime = BoardSync.WriteChangeLog(remoteStorage, board.Main.UserGuid.ToString());

                        board.Main.UpdateShareButtonState();
                    },
                    App.GetResourceString("SHARE_THIS_BOARD_AFTER_COPY"));
                copy.Start();
            }
            catch (Exception e)
            {
                ErrorMessage.ShowErrorMessage("ERROR_SHARE_BOARD", ErrorCode.ShareBoard, e, remoteStorage.ToString());
            }
        }

        /// <summary>
        /// 共有ボードファイルを書き込む。
        /// </summary>
        /// <param name="remoteStorage"></param>
        /// <param name="board"></param>
        private static void WriteBoardShareFile(IBoardStorage remoteStorage, Board board)
        {
            // Builds BoardShare with BoardFile holding the board's file name, Owner holding the
            // user GUID and Thumbnail fixed to Thumbnail.png; CreateSharedBoard reads BoardFile
            // and Owner back from it.
            XElement boardShare =
                new XElement("BoardShare",
                    new XElement("BoardFile", board.FileName),
                    new XElement("Owner", board.Main.UserGuid.ToString()),
                    new XElement("Thumbnail", "Thumbnail.png")
                );
            // Label is added only when the board has one, so readers of the .tbbs cannot rely on
            // it being present.
            if (board.HasLabel())
            {
                boardShare.Add(new XElement("Label", board.GetLabel()));
            }
            XDocument doc = new XDocument(boardShare);
            board.Main.SaveXmlRemote(remoteStorage, "Board.tbbs", doc);
        }

        /// <summary>
        /// 共有ボードを開く。
        /// </summary>
        /// <param name="main"></param>
        public static void OpenSharedBoard(BulletinBoardMain main)
        {
            IBulletinBoardChildWindowHost host = main.GetChildWindowHost();
            OpenSharedBoardSetting setting = new OpenSharedBoardSetting(host);
            host.ShowChildWindow(setting, App.GetResourceString("OPEN_SHARED_BOARD_SETTING_TITLE"), ChildWindowButton.OKCancel);
            OpenSharedBoardResult result = setting.OpenSharedBoardResult;
            // A null result leaves everything as it is; otherwise its storage and .tbbs name are
            // passed on.
            if (result != null)
            {
                CreateSharedBoard(main, result.BoardStorage, result.BoardShareFileName);
            }
        }

        /// <summary>
        /// 共有ボードを作る。
        /// </summary>
        /// <param name="main"></param>
        /// <param name="storage"></param>
        /// <param name="boardShareFileName"></param>
        private static void CreateSharedBoard(BulletinBoardMain main, IBoardStorage storage, string boardShareFileName)
        {
            try
            {
                MyDebug.WriteLine("CreateSharedBoard [{0}] [{1}]", StorageHelper.StorageToString(storage), boardShareFileName);
                // .tbbsファイルを読み込む。
                if (storage.TryLock(main.UserGuid.ToString()))
                {
                    // The .tbbs and the board XML are read while the remote storage is locked
                    // under the user GUID. The finally block unlocks it even when reading or
                    // starting the copy throws.
                    try
                    {
                        XDocument remoteBoardShareDoc = main.LoadXmlRemote(storage, boardShareFileName);
                        XElement remoteBoardShareElement = remoteBoardShareDoc.SelectSingleNode("BoardShare");
                        string fileName = remoteBoardShareElement.ReadElementText("BoardFile");
                        string owner = remoteBoardShareElement.ReadElementText("Owner");
                        // BoardFile names the board XML inside the same remote storage, and its
                        // root Board element carries the BoardGuid attribute.
                        XDocument remoteBoardDoc = main.LoadXmlRemote(storage, fileName);
                        XElement boardElement = remoteBoardDoc.SelectSingleNode("Board");
                        string boardGuidStr = boardElement.GetAttribute("BoardGuid");
                        // A malformed BoardGuid attribute makes the Guid constructor throw, which
                        // the outer catch reports as ERROR_OPEN_SHARED_BOARD.
                        Guid boardGuid = new Guid(boardGuidStr);
                        // 防御的プログラミング。
                        if (boardGuid == Guid.Empty)
                        {
                            // An empty GUID is rejected before it becomes the local folder name.
                            throw new BulletinBoardException(ErrorCode.CreateSharedBoard,
                                                            null,
                                                            "Invalid board GUID " + boardGuid);
                        }
                        string boardDir = System.IO.Path.Combine(main.UserBoardsStorage.RootDir, boardGuidStr);
                        if (System.IO.Directory.Exists(boardDir))
                        {
                            MyDebug.WriteLine("Board directory [{0}] exists. delete", boardDir);
                            // An existing folder for the same board GUID is deleted recursively,
                            // so the copy fills an empty folder and replaces any earlier local
                            // copy.
                            System.IO.Directory.Delete(boardDir, true);
                        }
                        LocalStorage storageTo = new LocalStorage(boardDir);
                        CopyBoardStorage copy = new CopyBoardStorage(
                            storage,
                            storageTo,
                            () =>
                            {
                                try
                                {
                                    string boardFile = System.IO.Path.Combine(boardDir, fileName);
                                    Board board = main.CreateBoard();
                                    board.FileName = fileName;
                                    // The new board is given both the local and the remote
                                    // storage. It is then deserialized from the XML read under the
                                    // lock, not from the copied file.
                                    board.SetStorage(storageTo, storage);
                                    board.InitializeShareLastModifyInfo();
                                    board.Deserialize(remoteBoardDoc);
                                    board.ChangeLogTime = BoardSync.WriteChangeLog(storage, board.Main.UserGuid.ToString());
                                    board.IsSkipAutoSync = true;
                                    main.AddBoard(board);
                                    main.SetCurrentBoard(board);
                                }
                                catch (Exception e)
                                {
                                    // Failures while building the board after the copy are
                                    // reported here with the same message key as the outer catch.
                                    ErrorMessage.ShowErrorMessage("ERROR_OPEN_SHARED_BOARD", ErrorCode.CreateSharedBoard, e, boardShareFileName);
                                }
                            },
                            App.GetResourceString("OPEN_SHARED_BOARD_AFTER_COPY"));
                        copy.Start();
                    }
                    finally
                    {
                        storage.Unlock();
                    }
                }
                else
                {
                    // When TryLock returns false, the attempt ends with ERROR_LOCKED and nothing
                    // is read or copied.
                    AppMessage.AppMessageBox("ERROR_LOCKED", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception e)
            {
                ErrorMessage.ShowErrorMessage("ERROR_OPEN_SHARED_BOARD", ErrorCode.CreateSharedBoard, e, boardShareFileName);
            }
        }
    }
}
