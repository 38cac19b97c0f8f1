/*
 * Connects WPF drag-and-drop on a board element to gadget creation. EnableDrop subscribes the
 * three drag handlers. OnDragEnter decides once per drag whether the data can be dropped and
 * stores _canDrop and _effect, and OnDragOver reuses them on every move. OnDrop classifies the
 * data again in a fixed priority order (file paths, URL, shell ID list, notes, file contents) and
 * scales the drop point from the target element to board coordinates. The board can cancel through
 * OnBoardDropping before gadgets are added. File-contents drops go through FileContentsDropTarget,
 * whose byte-array callback writes each payload to disk and appends the path to _copiedFiles,
 * which OnDrop reads right after Drop returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using BulletinBoard.Gadget;

namespace BulletinBoard.Input
{
    internal class BoardDragDrop
    {
        /// <summary>
        /// Clipboard format name checked and read here as a MemoryStream holding a packed array of
        /// shell item ID lists.
        /// </summary>
        private const string SHELL_ID_LIST_FORMAT = "Shell IDList Array";

        /// <summary>
        /// The file-contents target is created and subscribed once per instance. Its callback
        /// writes into _copiedFiles, which stays null until OnDrop allocates it for a file-contents
        /// drop.
        /// </summary>
        public BoardDragDrop(Board board)
        {
            _board = board;
            _fileDropTarget = new FileContentDrop.FileContentsDropTarget();
            _fileDropTarget.DroppedByteArrayAvailable += new FileContentDrop.DroppedByteArrayAvailableHandler(fileDropTarget_DroppedByteArrayAvailable);
        }
        /// <summary>
        /// Each call adds another subscription, so calling it twice on one element runs every
        /// handler twice per event.
        /// </summary>
        public void EnableDrop(FrameworkElement element)
        {
            element.AllowDrop = true;
            element.Drop += new DragEventHandler(OnDrop);
            element.DragOver += new DragEventHandler(OnDragOver);
            element.DragEnter += new DragEventHandler(OnDragEnter);
        }
        /// <summary>
        /// Removing a freshly built delegate works because delegates compare equal by target and
        /// method, so this undoes EnableDrop.
        /// </summary>
        public void DisableDrop(FrameworkElement element)
        {
            element.AllowDrop = false;
            element.Drop -= new DragEventHandler(OnDrop);
            element.DragOver -= new DragEventHandler(OnDragOver);
            element.DragEnter -= new DragEventHandler(OnDragEnter);
        }

        /// <summary>
        /// OnDrop uses this element for GetPosition and for the fallback size, so it must be set
        /// before any drop arrives.
        /// </summary>
        public FrameworkElement DropTargetElement { get; set; }
        /// <summary>
        /// A zero width or height here makes OnDrop use the element's ActualWidth and ActualHeight
        /// instead.
        /// </summary>
        public Size DropTargetSize { get; set; }

        /// <summary>
        /// Effect chosen by the most recent accepted OnDragEnter. It keeps its old value when a
        /// later drag is rejected or cancelled.
        /// </summary>
        public DragDropEffects Effects { get { return _effect; } }
        private bool IsDropFile(IDataObject data)
        {
            try
            {
                // The second argument allows format conversion. The data counts as a file drop
                // only when the list has at least one entry and the first one is non-empty.
                if (data.GetDataPresent(DataFormats.FileDrop, true))
                {
                    string[] files = (string[])data.GetData(DataFormats.FileDrop, true);
                    if (0 < files.Length)
                    {
                        if (!String.IsNullOrEmpty(files[0]))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure reading the data is logged and treated as "not a file drop", so
                // classification moves on to the next kind.
                MyDebug.WriteLine(e);
            }
            return false;
        }

        private bool IsDropShellIdList(IDataObject data)
        {
            try
            {
                // Counts only when the format is present and the stream holds at least one byte.
                // An empty stream returns false.
                if (data.GetDataPresent(SHELL_ID_LIST_FORMAT, true))
                {
                    System.IO.MemoryStream stream = (System.IO.MemoryStream)data.GetData(SHELL_ID_LIST_FORMAT, true);
                    MyDebug.WriteLine("ShellIdList: length [{0}]", stream.Length);
                    if (stream != null && 0 < stream.Length)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
            return false;
        }
        private bool IsDropUrl(IDataObject data)
        {
            try
            {
                // FireforからのDropだとUrlを載せてくる。
                if (data.GetDataPresent("UniformResourceLocator") || data.GetDataPresent("UniformResourceLocatorW"))
                {
                    // The URL text is read from the Unicode text format, not from the URL formats
                    // whose presence was checked. If that text is missing or empty, the result is
                    // false.
                    string url = (string)data.GetData(DataFormats.UnicodeText);
                    MyDebug.WriteLine("IsDropUrl [{0}]", url);
                    return !String.IsNullOrEmpty(url);
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
            return false;
        }

        private bool CanDrop(IDataObject data, ref DropType type)
        {
            // The board-state gates come first, so a hidden, disabled or non-editable board
            // refuses every kind of data before any format is examined.
            if (!_board.IsRunningEdittable())
            {
                return false;
            }
            if (_board.IsHidden)
            {
                return false;
            }
            if (!_board.EnableDrop)
            {
                return false;
            }

            // ファイルドロップか？
            if (IsDropFile(data))
            {
                // The first match wins, and the order matters: data offering both file paths and a
                // URL is classed as File. The OnDrop branch chain checks in the same order, so
                // both pick the same kind. When nothing matches, type is left as the caller passed
                // it.
                type = DropType.File;
                return true;
            }

            if (IsDropUrl(data))
            {
                type = DropType.Url;
                return true;
            }
            // ShellIdList
            if (IsDropShellIdList(data))
            {
                type = DropType.ShellIdList;
                return true;
            }
            // Evernote
            if (EvernoteBoard.DragNotes.IsDropNotes(data, _board))
            {
                type = DropType.Evernote;
                return true;
            }

            // 添付ファイルの処理
            if (IsDropFileContents(data))
            {
                type = DropType.FileContet;
                return true;
            }

            return false;
        }

        private DragDropEffects GetFileDropEffect(DragEventArgs e)
        {
            // Dragging notes always moves them, whatever effects the source allows.
            if (EvernoteBoard.DragNotes.IsDraggingNotes(e.Data))
            {
                return DragDropEffects.Move;
            }
            DragDropEffects de = DragDropEffects.None;
            DragDropEffects allowed = e.AllowedEffects;
            // Link is preferred over Copy, and Move is never offered for other data. With
            // AllowedEffects Copy|Link the result is Link, and with Move alone it is None.
            if ((allowed & DragDropEffects.Link) != 0)
            {
                de = DragDropEffects.Link;
            }
            else
            {
                if ((allowed & DragDropEffects.Copy) != 0)
                {
                    de = DragDropEffects.Copy;
                }
                else
                {
                    de = DragDropEffects.None;
                }
            }
            return de;
        }
        // After Enter occurs, DragOver and DragLeave.
        public void OnDragEnter(object sender, DragEventArgs e)
        {
            // The formats are enumerated with conversion enabled. Either of the board's own gadget
            // formats marks the drag as internal.
            MyDebug.WriteLine("OnDragEnter : AllowedEffects {0}", e.AllowedEffects);
            _dragInternal = false;

            string[] formats = e.Data.GetFormats(true);
            foreach(string format in formats)
            {
                MyDebug.WriteLine(" format [{0}]", format);
                if (format == "BulletinBoardGadgets")
                {
                    _dragInternal = true;
                }
                if (format == "BulletinBoardNoteGadgets")
                {
                    _dragInternal = true;
                }
            }

            // The type starts at 0 and is preset to DropType.Evernote for internal drags. If
            // CanDrop rejects the data, the board's DragEntering handler still sees that preset
            // type, because CanDrop leaves it unchanged on failure.
            DropType type = 0;
            if (_dragInternal)
            {
                type = DropType.Evernote;
            }
            _canDrop = CanDrop(e.Data, ref type);
            MyDebug.WriteLine("Type [{0}] Can drop [{1}]", type, _canDrop);

            DragDropEventArg arg = new DragDropEventArg();
            arg.DropType = type;

            // Only file drops pass their path list to the entering handler. Other kinds arrive
            // with no Param.
            if (type == DropType.File)
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, true);
                arg.Param = files;
            }

            // The board can veto the whole drag here. A cancel also clears _canDrop, so OnDragOver
            // keeps showing None for the rest of the drag.
            _board.OnBoardDragEntering(arg);
            if (arg.Cancel)
            {
                MyDebug.WriteLine("OnDragEnter: OnBoardDragEntering canceled");
                e.Effects = DragDropEffects.None;
                _canDrop = false;
                return;
            }
            if (_canDrop)
            {
                // The effect is stored so OnDragOver can repeat it without examining the data
                // again.
                _effect = GetFileDropEffect(e);
                e.Effects = _effect;
                MyDebug.WriteLine(" Can drop: effect [{0}]", e.Effects);
                e.Handled = true;
            }
            else
            {
                if (_dragInternal)
                {
                    // An internal drag that cannot drop is only marked handled, so it does not
                    // bubble further. Its Effects are not overwritten here.
                    e.Handled = true;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }

        }

        public void OnDragOver(object sender, DragEventArgs e)
        {
            // OnDragOver repeats the decision made at enter time and never checks the data or
            // board state again. Every move is marked handled, so parent elements do not process
            // it.
            if (_canDrop)
            {
                e.Effects = _effect;
                e.Handled = true;
            }
            else
            {
                if (_dragInternal)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            }
        }

        public void OnDrop(object sender, DragEventArgs e)
        {
            try
            {
                MyDebug.WriteLine("OnDrop");
                IDataObject data = e.Data;
                DropType type = 0;
                // Classification and board state are checked again at drop time rather than
                // trusting _canDrop, because the board may have changed during the drag.
                if (!CanDrop(data, ref type))
                {
                    return;
                }

                // A full board stops the drop before anything is added. CheckAddGadgetAsync has
                // already queued the "full" message.
                if (!CheckAddGadgetAsync())
                {
                    return;
                }
                e.Handled = true;
                // The point is scaled from target-element units to board units. For example, a
                // 200x100 target on an 800x400 board maps (50,25) to (200,100).
                Point pt = e.GetPosition(DropTargetElement);
                Size boardSize = _board.GetBoardSize();
                Size size = DropTargetSize;
                if (size.Width == 0 || size.Height == 0)
                {
                    size = new Size(DropTargetElement.ActualWidth, DropTargetElement.ActualHeight);
                }
                pt.X = pt.X * boardSize.Width / size.Width;
                pt.Y = pt.Y * boardSize.Height / size.Height;

                GetFileDropEffect(e);

                if (IsDropFile(data))
                {
                    string[] files = (string[])data.GetData(DataFormats.FileDrop, true);
                    DragDropEventArg arg = new DragDropEventArg();
                    arg.DropType = DropType.File;
                    arg.Point = pt;
                    arg.Param = files;
                    // Every cancellable drop offers the handler the point, the default gadget size
                    // and the items. A cancel abandons the drop with nothing added.
                    arg.Size = _board.DefaultGadgetSize;
                    _board.OnBoardDropping(arg);
                    if (arg.Cancel)
                    {
                        MyDebug.WriteLine("OnDrop: OnBoardDropping canceled");
                        return;
                    }
                    AddFiles(files, pt);
                }
                else if (IsDropUrl(data))
                {
                    string url = (string)data.GetData(DataFormats.UnicodeText);
                    MyDebug.WriteLine("Drop URL [{0}]", url);
                    string[] urls = new string[] { url };
                    DragDropEventArg arg = new DragDropEventArg();
                    arg.DropType = DropType.Url;
                    arg.Point = pt;
                    arg.Size = _board.DefaultGadgetSize;
                    arg.Param = urls;
                    _board.OnBoardDropping(arg);
                    if (arg.Cancel)
                    {
                        MyDebug.WriteLine("OnDrop: OnBoardDropping canceled");
                        return;
                    }
                    // The URL branch calls AddUrl directly, so the capacity check made above is
                    // the only one for this drop.
                    _board.AddUrl(url, pt);
                }
                else if(IsDropShellIdList(data))
                {
                    List<object> list = GetShellIdLists(data);
                    DragDropEventArg arg = new DragDropEventArg();
                    arg.DropType = DropType.ShellIdList;
                    arg.Point = pt;
                    arg.Size = _board.DefaultGadgetSize;
                    arg.Param = list;
                    _board.OnBoardDropping(arg);
                    if (arg.Cancel)
                    {
                        MyDebug.WriteLine("OnDrop: OnBoardDropping canceled");
                        return;
                    }
                    // Entries are path strings, or raw ID-list byte arrays for items with no
                    // file-system path. AddFiles handles both kinds.
                    AddFiles(list.ToArray(), pt);
                }
                else if(EvernoteBoard.DragNotes.IsDropNotes(data, _board))
                {
                    // Notes get a position taken relative to GadgetsCanvas, not the scaled board
                    // point, and they bypass OnBoardDropping, so the board cannot cancel them.
                    _board.EvernoteBoardGadget.DropNotes(e, e.GetPosition(_board.GadgetsCanvas));
                }
                else if (IsDropFileContents(data))
                {
                    // A fresh list is made before Drop so the byte-array callback can append to
                    // it. Only files written successfully appear in it.
                    _copiedFiles = new List<string>();
                    _fileDropTarget.Drop(data);

                    string[] files = _copiedFiles.ToArray();
                    DragDropEventArg arg = new DragDropEventArg();
                    arg.DropType = DropType.FileContet;
                    arg.Point = pt;
                    arg.Param = files;
                    arg.Size = _board.DefaultGadgetSize;
                    _board.OnBoardDropping(arg);
                    if (arg.Cancel)
                    {
                        MyDebug.WriteLine("OnDrop: OnBoardDropping canceled");
                        return;
                    }
                    AddFiles(files, pt);
                }
            }
            catch (Exception ex)
            {
                // Any unexpected failure in the drop is shown to the user as a drop error rather
                // than propagating into WPF's drag loop.
                ErrorMessage.ShowErrorMessage("FATAL_ERROR", ErrorCode.Drop, ex);
            }
        }

        private void AddFiles(object[] files, Point pt)
        {
            // Each successful insert shifts the next one by (20,20), so three files dropped at
            // (100,100) land at (100,100), (120,120) and (140,140). A failed insert does not shift
            // the point.
            Vector offset = new Vector(20, 20);
            foreach (var file in files)
            {
                try
                {
                    if (file is string)
                    {
                        string path = (string)file;
                        // Paths that no longer exist are skipped silently, with no error and no
                        // offset.
                        if (!File.Exists(path) && !Directory.Exists(path))
                        {
                            continue;
                        }
                        MyDebug.WriteLine("Drop file ({0})", path);

                        if (CheckAddGadgetAsync())
                        {
                            GadgetBase inserted = null;

                            // For a URL-shortcut file, a URL gadget is tried first. If the URL
                            // cannot be read or AddUrl returns null, the file itself is added as a
                            // plain file gadget.
                            if (Utility.IsUrlFile(path))
                            {
                                string url = ApiAccessor.ApiHelper.GetUrlFromUrlFile(path);
                                if (!String.IsNullOrEmpty(url))
                                {
                                    MyDebug.WriteLine("Drop URL ({0})", url);
                                    inserted = _board.AddUrl(url, pt);
                                }
                            }
                            if (inserted == null)
                            {
                                inserted = _board.AddFile(new ShellFilePath(path), pt);
                            }
                            if (inserted != null)
                            {
                                pt += offset;
                            }
                            else
                            {
                                ErrorMessage.ShowErrorMessage("FATAL_ERROR", ErrorCode.DropFile, null, path);
                            }
                        }
                        else
                        {
                            // Once the board is full, the remaining string entries are not
                            // processed.
                            break;
                        }
                    }
                    else if (file is byte[])
                    {
                        MyDebug.WriteLine("Drop ItemIdList");
                        if (CheckAddGadgetAsync())
                        {
                            // ItemIdList がそのまま入ってきた。
                            GadgetBase inserted = _board.AddFile(new ShellFileItemIdList((byte[])file), pt);
                            if (inserted != null)
                            {
                                pt += offset;
                            }
                            else
                            {
                                ErrorMessage.ShowErrorMessage("FATAL_ERROR", ErrorCode.DropFile, null,
                                    "ItemIdList:" + MyDebug.Dump((byte[])file));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one item is reported with that item's text, and the loop
                    // continues with the next item.
                    ErrorMessage.ShowErrorMessage("FATAL_ERROR", ErrorCode.DropFile, ex, file.ToString());
                }
            }
        }

        /// <summary>
        /// ガジェット追加可能かCheckする。追加可能最大数は[Settings]-[General]-[Appearance]にて設定している。
        /// 最大数以上の場合は BeginInvoke によってメッセージを表示する。
        /// </summary>
        private bool CheckAddGadgetAsync()
        {
            // This is called once in OnDrop and again for each item in AddFiles. Each call that
            // finds the board full queues its own message, and the method returns at once without
            // waiting for the message box.
            bool canAdd = _board.CanAddGadget;
            if (!canAdd)
            {
                // 通常の Invoke だとドラッグが終わるまで待たされてしまう。
                _board.Dispatcher.BeginInvoke(new AppMessageBoxDeletage(AppMessage.AppMessageBox), "GADGET_FULL", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return canAdd;
        }

        private bool IsDropFileContents(IDataObject data)
        {
            try
            {
                // The WPF data object is cast to the COM interface the file-contents target
                // expects. If that cast or the check throws, the error is logged and the result is
                // false.
                return _fileDropTarget.CanDrop((System.Runtime.InteropServices.ComTypes.IDataObject)data);
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
            return false;
        }

        /// <summary>
        /// Reads the whole stream, splits it into per-item ID lists and resolves each one to a
        /// path. Items with no path are kept as raw byte arrays, so the result mixes strings and
        /// byte[] to match the two branches of AddFiles. If an error occurs, it is logged and the
        /// items gathered so far are returned.
        /// </summary>
        List<object> GetShellIdLists(IDataObject data)
        {
            List<object> list = new List<object>();
            try
            {
                if (data.GetDataPresent(SHELL_ID_LIST_FORMAT, true))
                {
                    System.IO.MemoryStream stream = (System.IO.MemoryStream)data.GetData(SHELL_ID_LIST_FORMAT, true);
                    if (stream != null && 0 < stream.Length)
                    {
                        long size = stream.Length;
                        byte[] bytes = new byte[size];
                        stream.Read(bytes, 0, (int)size);
                        MyDebug.WriteLine("Shell IdList Array:\n{0}", MyDebug.Dump(bytes));
                        List<List<byte>> lists = BulletinBoard.ApiAccessor.ShellItem.ParseIDListArray(bytes.ToList<byte>());
                        foreach (var l in lists)
                        {
                            string path = BulletinBoard.ApiAccessor.ShellItem.GetPathFromIDList(l);
                            MyDebug.WriteLine(" -IdList: \n{0}\n path [{1}]", MyDebug.Dump(l.ToArray()), path);
                            if (String.IsNullOrEmpty(path))
                            {
                                list.Add(l.ToArray());
                            }
                            else
                            {
                                list.Add(path);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
            return list;
        }

        /// <summary>
        /// Parses the stream in the same way as GetShellIdLists but adds every item directly at the
        /// same point. It runs no capacity check, applies no offset and does not call
        /// OnBoardDropping. Errors are logged.
        /// </summary>
        void DropShellIdList(IDataObject data, Point pt)
        {
            try
            {
                if (data.GetDataPresent(SHELL_ID_LIST_FORMAT, true))
                {
                    System.IO.MemoryStream stream = (System.IO.MemoryStream)data.GetData(SHELL_ID_LIST_FORMAT, true);
                    if (stream != null && 0 < stream.Length)
                    {
                        long size = stream.Length;
                        byte[] bytes = new byte[size];
                        stream.Read(bytes, 0, (int)size);
                        MyDebug.WriteLine("Shell IdList Array:\n{0}", MyDebug.Dump(bytes));
                        List<List<byte>> lists = BulletinBoard.ApiAccessor.ShellItem.ParseIDListArray(bytes.ToList<byte>());
                        foreach (var l in lists)
                        {
                            string path = BulletinBoard.ApiAccessor.ShellItem.GetPathFromIDList(l);
                            MyDebug.WriteLine(" -IdList: \n{0}\n path [{1}]", MyDebug.Dump(l.ToArray()), path);
                            if (String.IsNullOrEmpty(path))
                            {
                                _board.AddFile(new ShellFileItemIdList(l.ToArray()), pt);
                            }
                            else
                            {
                                _board.AddFile(new ShellFilePath(path), pt);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }

        /// <summary>
        /// Runs for each file-contents payload. It writes the bytes to a unique name built from the
        /// dropped name and extension inside the copies directory. If a write fails, the error is
        /// logged and that file is left out of _copiedFiles, so no gadget is made for it.
        /// </summary>
        private void fileDropTarget_DroppedByteArrayAvailable(object sender, string fileName, byte[] bytes)
        {
            try {
                string path = _board.Main.GetCopiesDir(true);
                string copyFile = Utility.CreateUniqueFilePath(path, System.IO.Path.GetFileNameWithoutExtension(fileName), System.IO.Path.GetExtension(fileName));
                using (FileStream stream = new FileStream(copyFile, FileMode.Create))
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                _copiedFiles.Add(copyFile);
                MyDebug.WriteLine("DroppedByteArrayAvailable [{0}] copy to [{1}]", fileName, copyFile);
            }catch(Exception e)
            {
                MyDebug.WriteLine(e);
            }
        }

        private Board _board;
        /// <summary>
        /// _canDrop and _effect are written by OnDragEnter and read by OnDragOver. _dragInternal
        /// marks drags carrying the board's own gadget formats.
        /// </summary>
        private bool _canDrop;
        private bool _dragInternal;
        private DragDropEffects _effect;
        private FileContentDrop.FileContentsDropTarget _fileDropTarget;
        private List<string> _copiedFiles;
    }
}
