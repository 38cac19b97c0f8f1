/*
 * Restores a board from its saved XML. Deserialize checks the format version first and returns a
 * result marked InvalidVersion for a newer file. Otherwise it loads shared-board sync info and
 * local share settings from the board's local storage, then takes the board GUID and size,
 * background and ink, and rebuilds each gadget through DeserializeGadget. Ink failures and
 * single-gadget failures do not stop the load: they are collected into a DeserializeResult, which
 * stays null when nothing failed and is created on the first problem.
 * DefaultDeserializeResultHandler turns that result into messages and an optional cleanup of the
 * failed gadget settings kept on the board.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using System.Windows;

using BulletinBoard.Gadget;
using BulletinBoard.XmlSpec;
using BulletinBoard.Share;

namespace BulletinBoard
{
    /// <summary>
    /// Outcome of Deserialize. Each property is set only for its own kind of failure, so a caller
    /// checks each one separately, and Deserialize returns null instead of an empty instance when
    /// nothing failed.
    /// </summary>
    public class DeserializeResult
    {
        public DeserializeResult()
        {
            // Only the version check changes this; ink and gadget failures leave NoError and use
            // the other two properties.
            this.ErrorType = DeserializeErrorType.NoError;
        }

        /// <summary>
        /// Holds the first exception from the ink fallback chain, which stops at its first throw,
        /// so at most one is kept.
        /// </summary>
        public Exception InkException
        {
            get;
            set;
        }

        /// <summary>
        /// Null until the first non-silent gadget failure, then one entry per failed gadget in
        /// document order; silent GadgetException failures are not added.
        /// </summary>
        public List<Exception> GadgetExceptions
        {
            get;
            set;
        }

        public DeserializeErrorType ErrorType
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Holds the target board and the position scale factors that Deserialize computes for
    /// DeserializeGadget, so the ratios only reflect the saved size after Deserialize has run on
    /// this instance.
    /// </summary>
    class BoardDeserialize
    {
        /// <summary>
        /// Gates position scaling in DeserializeGadget; Deserialize sets it to false after
        /// computing the ratios, so gadgets keep their saved coordinates.
        /// </summary>
        bool _needResize = false;
        Board _board;
        /// <summary>
        /// Live board width over saved width, and height likewise below; both stay 1.0 until
        /// Deserialize runs.
        /// </summary>
        double _boardWidthRatio = 1.0;
        double _boardHeightRatio = 1.0;

        public BoardDeserialize(Board board)
        {
            this._board = board;
        }

        /// <summary>
        /// Expects a top-level element named Board and returns null when everything loaded.
        /// </summary>
        public DeserializeResult Deserialize(XDocument doc)
        {
            DeserializeResult result = null;

            // On a document, SelectSingleNode looks only at top-level nodes, so Board is found
            // only as the root element.
            XElement boardElm = doc.SelectSingleNode("Board");

            // バージョンチェック
            if (CheckVersion.CheckVersionResult.Newer == CheckVersion.Check(boardElm, "version", "1.6"))
            {
                // Rejected documents return here, before any storage, ink or gadget state of the
                // board is touched.
                result = new DeserializeResult();
                result.ErrorType = DeserializeErrorType.InvalidVersion;
                return result;
            }

            // Shared boards first reload their sync bookkeeping; an exception there is not caught
            // and ends Deserialize.
            if (this._board.IsSharedBoard())
            {
                // ローカルストレージからの更新情報を確認する
                this.DeserializeModifyInfo();
            }

            // ローカルストレージとの共有情報
            this.DeserializeLocalShareSettings();

            // GUID
            string guid = boardElm.GetAttribute("BoardGuid");
            // A missing or empty BoardGuid leaves the board GUID unchanged; a malformed one makes
            // the Guid constructor throw FormatException, which is not caught here.
            if (!string.IsNullOrEmpty(guid))
            {
                Guid g = new Guid(guid);
                // The XML GUID is adopted only while the board has none; an already assigned GUID
                // wins and a mismatch is only logged.
                if (this._board.Guid == Guid.Empty)
                {
                    // この管理クラス生成時なら新規に登録
                    this._board.Guid = g;
                }
                else
                {
                    if (g != this._board.Guid)
                    {
                        MyDebug.WriteLine("Deserialize: Current GUID [{0}], XML Guid [{1}]. Use current", this._board.Guid, g);
                    }
                }
            }

            // ボードサイズ
            // 最初のボード作成は Window_Loaded の呼び出しで行われるが、
            // この時点で ActualHeight が Min サイズになっていてうまく取れないようだ。
            // (app.Current.MainWindow.Width など)
            // Window_SizeChanged で取ろうとすると unloading で原因必要
            // Windows7tab などでエラーとなるため、
            // inBoardGrid.ActualWidth では取れなかった。

            string width = boardElm.GetAttribute("Width");
            string height = boardElm.GetAttribute("Height");
            // The ratios below compare this live size with the saved one; for example, a live 2324
            // x 946 board against a saved 1162 x 473 gives 2.0 for both width and height.
            Size currentBoardSize = this._board.Main.BoardSize;
            Size defaultBoardSize;
            // サイズ情報がなければデフォルトサイズ
            if (!string.IsNullOrEmpty(width) && !string.IsNullOrEmpty(height))
            {
                // Non-numeric Width or Height falls back to the same fixed size as missing
                // attributes instead of failing the load.
                try
                {
                    int w = int.Parse(width);
                    int h = int.Parse(height);
                    defaultBoardSize = new Size(w, h);
                }
                catch (Exception e)
                {
                    MyDebug.WriteLine(e);
                    defaultBoardSize = new Size(1162, 473);
                }
            }
            else
            {
                defaultBoardSize = new Size(1162, 473);
                MyDebug.WriteLine("Deserialize: use default board size [{0}]", defaultBoardSize);
            }

            // この情報で読むときにリサイズにする
            this._boardWidthRatio = currentBoardSize.Width / defaultBoardSize.Width;
            this._boardHeightRatio = currentBoardSize.Height / defaultBoardSize.Height;
            // リサイズは今はサポートしていない
            this._needResize = false;

            // ボード設定
            // 現在はボード上のガジェットの位置とインクの情報のみ
            XElement boardSettingElm = boardElm.SelectSingleNode("BoardSettings");

            // 背景は先に設定しておき、存在しなければ常駐ガジェットで決める
            this._board.SetBorderBackgroundResourceName(boardSettingElm.ReadElementText("Background", ""), false);

            // Ink
            try
            {
                // 現状では常に BoardSettings/InkData
                string ink = boardElm.ReadElementText("InkData", null);
                // The first of four places that exists is used: Board/InkData, then
                // BoardSettings/InkData, then the older BoardSettings/Ink text through DecodeOld,
                // then an external file named by BoardSettings/InkName.
                if (ink != null)
                {
                    this._board.SetInk(ink);
                }
                else
                {
                    // When BoardSettings is missing, boardSettingElm is null; ReadElementText
                    // still returns its default through SelectSingleNode's catch, so these lookups
                    // yield null and the chain falls through without throwing.
                    ink = boardSettingElm.ReadElementText("InkData", null);
                    if (ink != null)
                    {
                        this._board.SetInk(ink);
                    }
                    else
                    {
                        // 旧バージョンの XML
                        ink = boardSettingElm.ReadElementText("Ink", null);
                        if (ink != null)
                        {
                            // 旧式形式
                            this._board.InkBoard.DecodeOld(ink);
                        }
                        else
                        {
                            // 外部ファイルなのでストレージを直接変更する特殊コード
                            string inkName = boardSettingElm.ReadElementText("InkName", null);
                            // The external-file form is read only when the storage is the concrete
                            // LocalStorage type, whose GetPath locates the file; any other storage
                            // skips ink without error.
                            if (inkName != null && this._board.LocalStorage is LocalStorage)
                            {
                                // 古い形式なので、外部ファイルで自アプリケーション固有の場所
                                string path = ((LocalStorage)this._board.LocalStorage).GetPath(inkName);
                                this._board.InkBoard.Deserialize(path);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Ink failure is recorded and loading continues, so gadgets still appear on a
                // board whose ink could not be read.
                if (result == null)
                {
                    result = new DeserializeResult();
                }
                result.InkException = e;
            }

            // ガジェット復帰
            XElement gadgetsElm = boardElm.SelectSingleNode("Gadgets");
            GadgetBase gadgetBase;
            // Each gadget has its own try, so one bad gadget does not stop the rest; gadgets are
            // added in document order.
            foreach (XElement gadgetElm in gadgetsElm.SelectNodes("Gadget"))
            {
                gadgetBase = null;
                try
                {
                    // Guid.Empty lets each gadget keep the GUID stored in its XML, or get a new
                    // one if it has none, and false makes these additions non-undoable.
                    gadgetBase = this.DeserializeGadget(gadgetElm, Guid.Empty, false, GadgetAddSource.BoardData);
                }
                catch (Exception e)
                {
                    // Silent failures are only logged: no settings are kept and nothing reaches
                    // the result, so the handler shows no prompt for them.
                    if (e is GadgetException && ((GadgetException)e).Type == GadgetExceptionType.Silent)
                    {
                        // no ui
                        ErrorMessage.WriteErrorLog("READ_SETTING_ERROR: GadgetException.Silent", null, e);
                    }
                    else
                    {
                        // The raw XML kept by AddDeserializeFailedSettings below is what
                        // DefaultDeserializeResultHandler can later discard through
                        // ClearDeserializeFailedGadgetSettings.
                        ErrorMessage.WriteErrorLog("READ_SETTING_ERROR", null, e);

                        // ガジェットを復元できなかったら、設定を保存する
                        // (常駐は読み込めなかった時点で終了しているので、
                        // ここで保存するものは常時表示なので _board.IsCommon を調べる必要なし)
                        this._board.AddDeserializeFailedSettings(gadgetElm.SaveElement());

                        // 設定のダンプを格納
                        if (result == null)
                        {
                            result = new DeserializeResult();
                        }
                        if (result.GadgetExceptions == null)
                        {
                            result.GadgetExceptions = new List<Exception>();
                        }
                        result.GadgetExceptions.Add(e);

                        // 中途半端に画面にのっているかもしれないので、取り消す
                        if (gadgetBase != null && this._board.GadgetBases.ContainsValue(gadgetBase))
                        {
                            this._board.GadgetBases.Remove(gadgetBase.GadgetElement);
                        }
                    }
                }
            }

            // インクボードを一番上にする
            this._board.SetTopElement(this._board.InkBoard);

            // Null here means the version check, the ink and every non-silent gadget all
            // succeeded.
            return result;
        }

        /// <summary>
        /// Reads the three sync files in a fixed order, each stream closed by its using block
        /// before the next opens; any exception from OpenRead or the Deserialize calls propagates
        /// out of Deserialize.
        /// </summary>
        void DeserializeModifyInfo()
        {
            using (Stream s = this._board.LocalStorage.OpenRead("LastModifyInfo.dat"))
            {
                this._board.LastModifyInfo = BoardModifyInfo.Deserialize(s);
            }

            using (Stream s = this._board.LocalStorage.OpenRead("LocalStorageInfo.dat"))
            {
                this._board.LocalStorageInfo = BoardStorageInfo.Deserialize(s);
                MyDebug.WriteLine("LocalModifyInfo \r\n{0}", this._board.LocalStorageInfo);
            }
            
            using (Stream s = this._board.LocalStorage.OpenRead("RemoteStorageInfo.dat"))
            {
                this._board.RemoteStorageInfo = BoardStorageInfo.Deserialize(s);
                MyDebug.WriteLine("RemoteModifyInfo \r\n{0}", this._board.RemoteStorageInfo);
            }
        }

        /// <summary>
        /// Runs for every board, shared or not, and does nothing when LocalShareSettings.xml is
        /// absent.
        /// </summary>
        void DeserializeLocalShareSettings()
        {
            if (this._board.LocalStorage.FileExists("LocalShareSettings.xml"))
            {
                var doc = this._board.Main.LoadXml(this._board.LocalStorage, "LocalShareSettings.xml", true);
                // If the file lacks a LocalShareSettings root, root is null; the helpers then
                // return their defaults, so ChangeLogTime becomes 0 and LocalCopies is skipped.
                var root = doc.SelectSingleNode("LocalShareSettings");
                string timeString = root.ReadElementText("ChangelogTime", "0");
                long time;
                // An unparsable ChangelogTime is logged and leaves ChangeLogTime at its previous
                // value; a missing one parses the default "0" to 0.
                try
                {
                    time = long.Parse(timeString);
                    this._board.ChangeLogTime = time;
                }
                catch (Exception e)
                {
                    MyDebug.WriteLine(e);
                }

                // ローカル複製ガジェットの GUID を復元
                XElement localCopies = root.SelectSingleNode("LocalCopies");
                if (localCopies != null)
                {
                    this._board.LocalCopy.Deserialize(localCopies);
                }
            }
        }

        /// <summary>
        /// Builds one gadget from its XML and places it on the board. It returns null when there is
        /// no class name or when AddGadget declines. A non-empty guid argument overrides the stored
        /// GUID. Parse and factory exceptions are not caught here.
        /// </summary>
        public GadgetBase DeserializeGadget(XElement gadgetElm, Guid guid, bool canUndo, GadgetAddSource source)
        {
            // ガジェットの Guid は、アップロード時などで、復元後の guid が変更していることがある。

            // デフォルトサイズ
            string className = null;
            IGadget gadget = null;
            double x = 0;
            double y = 0;
            // Values the XML does not give keep these defaults: position at the origin, the
            // board's default size, no rotation, scale 1 and z 0.
            double w = this._board.DefaultGadgetSize.Width;
            double h = this._board.DefaultGadgetSize.Height;
            double angle = 0;
            double scale = 1.0;
            int zIndex = 0;

            className = gadgetElm.ReadElementText("ClassName", null);

            // GUID
            string goodGuidString = gadgetElm.ReadElementText("GadgetGuid", null);
            // Cases: stored and caller GUIDs are both non-empty and different, so the XML is
            // rewritten to the caller's; the caller passes Empty or the same GUID, so the stored
            // one is used; neither is given, so a fresh GUID is made; only the caller's is given,
            // so it is used and the XML gains no GadgetGuid.
            if (!string.IsNullOrEmpty(goodGuidString))
            {
                Guid good = new Guid(goodGuidString);
                if (Guid.Empty != guid && guid != good)
                {
                    // 異なる Guid なので上書き
                    MyDebug.WriteLine("Override gadget guid [{0}] with [{1}]", good, guid);
                    // Writing the caller's GUID back keeps gadgetElm in step with the GUID used
                    // for storage and AddGadget below.
                    gadgetElm.WriteElement("GadgetGuid", guid.ToString());
                }
                else
                {
                    guid = good;
                }
            }
            else if (Guid.Empty == guid)
            {
                guid = Guid.NewGuid();
            }

            // レイアウト情報
            XElement layout = gadgetElm.SelectSingleNode("Layout");
            // Each Layout child is read on its own; a missing or unparsable value keeps the
            // current default, and numbers use XmlHelper's culture-independent format.
            if (layout != null)
            {
                x = layout.ReadElementDouble("X", x);
                y = layout.ReadElementDouble("Y", y);
                zIndex = layout.ReadElementInt("Z", zIndex);
                w = layout.ReadElementDouble("Width", w);
                h = layout.ReadElementDouble("Height", h);
                angle = layout.ReadElementDouble("Angle", angle);
                scale = layout.ReadElementDouble("Scale", scale);
            }

            // 旧式
            if (className == null)
            {
                // Older files carry ClassName and layout as attributes. This path runs only when
                // there is no ClassName element, and any attribute present overrides a Layout
                // value. These parse with the current culture and throw on bad text.
                if (gadgetElm.HasAttribute("ClassName"))
                {
                    className = gadgetElm.GetAttribute("ClassName");
                }
                if (gadgetElm.HasAttribute("X"))
                {
                    x = double.Parse(gadgetElm.GetAttribute("X"));
                }
                if (gadgetElm.HasAttribute("Y"))
                {
                    y = double.Parse(gadgetElm.GetAttribute("Y"));
                }
                if (gadgetElm.HasAttribute("Width"))
                {
                    w = double.Parse(gadgetElm.GetAttribute("Width"));
                }
                if (gadgetElm.HasAttribute("Height"))
                {
                    h = double.Parse(gadgetElm.GetAttribute("Height"));
                }
                if (gadgetElm.HasAttribute("Angle"))
                {
                    angle = double.Parse(gadgetElm.GetAttribute("Angle"));
                }
                if (gadgetElm.HasAttribute("Scale"))
                {
                    scale = double.Parse(gadgetElm.GetAttribute("Scale"));
                }
                if (gadgetElm.HasAttribute("Z"))
                {
                    zIndex = int.Parse(gadgetElm.GetAttribute("Z"));
                }
            }

            // ボードのサイズ変更に合わせて位置を調整する
            if (this._needResize)
            {
                // Only positions are scaled, never size; for example, ratio 2.0 moves a saved x of
                // 100 to 200.
                x *= this._boardWidthRatio;
                y *= this._boardHeightRatio;
            }

            MyDebug.WriteLine("DeserializeGadget: [{0}], x [{1}] y [{2}] z [{3}] w [{4}] h [{5}] angle [{6}] scale [{7}]", className, x, y, zIndex, w, h, angle, scale);

            // クラス読み込み
            if (className != null && 0 < className.Length)
            {
                // Storage is resolved from the final GUID, so an overriding GUID also selects the
                // gadget's storage.
                IGadgetStorage sub = this._board.GetStorage(guid);
                // A missing GadgetSettings element reaches the factory as null.
                XElement data = gadgetElm.SelectSingleNode("GadgetSettings");

                IGadgetFactory factory = this._board.GadgetFacories[className];
                gadget = factory.Deserialize(data, sub, w, h);

                // AddGadget は UI スレッドで実行されるまで復帰しないので、
                // 例外は別スレッドに行ってしまい、ここまでこない。

                // Silent 例外が発生したら以降は実行しないで終了する
                Board.AddGadgetParam param = new Board.AddGadgetParam();
                param.Angle = angle;
                param.Scale = scale;
                param.ZIndex = zIndex;
                GadgetBase ret = this._board.AddGadget(gadget, new Point(x, y), canUndo, source, guid, param);
                if (ret == null)
                {
                    // 別スレッドですでに UI からガジェット初期化中
                    MyDebug.WriteLine("AddGadget failed");
                    return null;
                }

                // Layout is refreshed first so ChangePositionToFitInWindow sees current sizes
                // before moving the scaled gadget inside the window.
                if (this._needResize)
                {
                    this._board.UpdateLayout();
                    this._board.ChangePositionToFitInWindow(ret);
                }

                return ret;
            }
            return null;
        }

        /// <summary>
        /// A null result shows nothing; otherwise each failure kind is handled separately, in the
        /// order version, ink, gadgets.
        /// </summary>
        public static void DefaultDeserializeResultHandler(Board board, DeserializeResult result)
        {
            // デフォルトのエラー処理
            if (result != null)
            {
                if (result.ErrorType == DeserializeErrorType.InvalidVersion)
                {
                    ErrorMessage.ShowErrorMessage("ERROR_ARCHIVE_VERSION", ErrorCode.DeserializeInvalidVersion, null, "InvalidVersion");
                }

                if (result.InkException != null)
                {
                    ErrorMessage.ShowErrorMessage("READ_SETTING_ERROR", ErrorCode.DeserializeInk, result.InkException, "Failed to load ink");
                }

                // The removal prompt appears only when IsRunningEdittable is true; answering No
                // keeps the stored failed settings for a later attempt.
                if (result.GadgetExceptions != null && board.IsRunningEdittable())
                {
                    MessageBoxResult r = AppMessage.AppMessageBox("ASK_REMOVE_ERROR_GADGET",
                        MessageBoxButton.YesNo, MessageBoxImage.Error);

                    if (r == MessageBoxResult.Yes)
                    {
                        board.ClearDeserializeFailedGadgetSettings();
                    }
                }
            }
        }
    }
}
