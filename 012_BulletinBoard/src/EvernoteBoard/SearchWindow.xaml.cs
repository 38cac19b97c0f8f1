/*
 * Implements the Evernote search window: a filter panel of tree views (notebooks, tags, created
 * and updated dates, contained items, source) plus a keyword box, beside a notes viewer that shows
 * the matching notes. Search builds a space-separated query from the checked attribute items and
 * the keyword. It hands the query to a lazily started worker thread through a lock-guarded field
 * and a ManualResetEvent. The worker calls the cache's FindNotes, fills _notes and queues
 * UpdateResult on the UI thread, which narrows _notes by checked notebooks and then by checked
 * tags before handing the list to the viewer. A second group of handlers reacts to tree expansion,
 * layout and scroll events: it stretches the leaf selection buttons to the filter panel width and
 * keeps expanded items in view. Closing this window or the main window sets _closed and signals
 * the event so the worker returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Threading;
using System.Linq;

using Evernote.EDAM.Type;
using EvernoteLib;
using BulletinBoard;
using static BulletinBoard.EvernoteBoard.NoteGadget;

using GadgetBase = BulletinBoard.GadgetBase;
using Board = BulletinBoard.Board;
using System.Windows.Threading;
using BulletinBoard.Gadget;
using BulletinBoard.Input;
using System.Windows.Markup;

namespace BulletinBoard.EvernoteBoard {
    /// <summary>
    /// SearchWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchWindow : Window, IComponentConnector {

        //FlickWheelの対応のため追加。
        private int MouseWheelUnit = 120;

        //スクロールバーの移動量を上書きする。
        private double ScrollUnit = -1;

        /// <summary>
        /// Set in the constructor and cleared by SearchWindow_Closed, so a non-null value is the
        /// window currently open; CloseSearchWindow closes through it.
        /// </summary>
        public static SearchWindow Instance { get; set; }
        /// <summary>
        /// 描画サイズ調整に使用する最初の描画サイズ変更であればTrueを格納するフラグ
        /// </summary>
        bool firstSizeChangeFlag = false;

        /// <summary>
        /// タグ詳細表示が描画サイズ調整に使用されたかのフラグ
        /// </summary>
        bool TagsSizeChangeFlag = false;

        /// <summary>
        /// ノートブック詳細表示が描画サイズ調整に使用されたかのフラグ
        /// </summary>
        bool notebookSizeChangeFlag = false;

        /// <summary>
        /// 描画サイズ調整に使用された(Create since)かのフラグ
        /// </summary>
        bool CreateSinceSizeChangeFlag = false;

        /// <summary>
        /// 描画サイズ調整に使用された(Created before)かのフラグ
        /// </summary>
        bool CreateBeforeSizeChangeFlag = false;

        /// <summary>
        /// 描画サイズ調整に使用された(Updated since)かのフラグ
        /// </summary>
        bool UpdateSinceSizeChangeFlag = false;

        /// <summary>
        /// 描画サイズ調整に使用された(Updated before)かのフラグ
        /// </summary>
        bool UpdateBeforeSizeChangeFlag = false;

        /// <summary>
        /// 描画サイズ調整に使用された(検索する項目)かのフラグ
        /// </summary>
        bool ContainsSizeChangeFlag = false;

        /// <summary>
        /// 描画サイズ調整に使用された(Source)かのフラグ
        /// </summary>
        bool SourceSizeChangeFlag = false;

        /// <summary>
        /// フィルター領域の変化前の幅を格納
        /// </summary>
        double viewWidthBeforeWidth;

        /// <summary>
        /// Set by either Closing handler before the event is signalled; the worker checks it right
        /// after each wake-up and returns when it is true.
        /// </summary>
        bool _closed;
        /// <summary>
        /// Pending query for the worker: SetQuery writes it and ThreadProc takes and empties it. If
        /// two queries arrive before the worker wakes, only the later one is searched.
        /// </summary>
        string _searchQuery = "";
        // _searchQuery itself is reassigned inside the lock, so the lock is this object.
        readonly object _searchQueryLock = new object();
        /// <summary>
        /// Last query passed through SetQuery. An unchanged non-empty query does not trigger
        /// another search; Attributes_Checked clears this to force one.
        /// </summary>
        string _savSearchQuery = "";
        /// <summary>
        /// Created by the first Search call; once set it stays signalled until the worker resets it
        /// after waking.
        /// </summary>
        ManualResetEvent _searchStartEvent;
        /// <summary>
        /// Worker running ThreadProc, started by the first Search and kept for the life of the
        /// window.
        /// </summary>
        System.Threading.Thread sThread;
        /// <summary>
        /// Notes of the latest search, or the whole cache when no query applies; written by the
        /// worker and read on the UI thread, always under lock(_notes).
        /// </summary>
        List<NoteCache> _notes = new List<NoteCache>();
        /// <summary>
        /// Subset of _notes left after the notebook filter, rebuilt by UpdateResult and reused by
        /// Tags_Checked so that tag changes skip the notebook pass.
        /// </summary>
        List<NoteCache> _notes2 = new List<NoteCache>();
        Dictionary<NoteCache, GadgetBase> _gadgetBases = new Dictionary<NoteCache, GadgetBase>();

        /// <summary>
        /// Screen position of the expanded item taken at expansion time; Expanded_UpdateDone shifts
        /// the scroll offset by how far the item has moved since.
        /// </summary>
        private Point savPoint;
        /// <summary>
        /// Item whose expansion awaits the next LayoutUpdated; while it is non-null,
        /// Expanded_UpdateDone still has work to do.
        /// </summary>
        private Object savExpandedObj;
        /// <summary>
        /// Top of the expanded item inside scrollFilter at expansion time, used to test whether its
        /// children will fit below it.
        /// </summary>
        private double savElemY;


        /// <summary>
        /// Supplies the notebooks and tags for the filter trees, the full note list when no query
        /// applies, and the FindNotes searches.
        /// </summary>
        EvernoteCache _cache;
        BulletinBoardMain _main;
        EvernoteBoardMain _evernoteMain;

        string _query;   // 現在表示中のクエリ（フィルター適用時）

        /// <summary>
        /// True between a left press on the title bar or title text and the first mouse move, which
        /// then starts a single drag.
        /// </summary>
        bool _mouseDownOnToolbar;   // タイトルバーをクリックした状態
        /// <summary>
        /// Normal-state position computed when dragging out of the maximized state;
        /// SearchWindow_StateChanged applies its Left and Top.
        /// </summary>
        System.Windows.Rect RestoreBoundsCustom;

        Board _board;

        internal SearchWindow(EvernoteCache cache, BulletinBoardMain main, EvernoteBoardMain evernoteMain) {
            Instance = this;
            this.InitializeComponent();

            // Enter in the keyword box runs Search; other keys pass through to the box.
            textKeyword.PreviewKeyDown += new KeyEventHandler(textKeyword_PreviewKeyDown);
            scrollFilter.PreviewMouseWheel += new MouseWheelEventHandler(scrollFilter_PreviewMouseWheel);
            // All three trees send LayoutUpdated to Expanded_UpdateDone, which finishes width and
            // scroll adjustments once an expanded item's children are measured.
            treeNotebooks.LayoutUpdated += new EventHandler(treeNotebooks_LayoutUpdated);
            treeTags.LayoutUpdated += new EventHandler(treeTags_LayoutUpdated);
            treeAttributes.LayoutUpdated += new EventHandler(treeAttributes_LayoutUpdated);

            _cache = cache;
            _main = main;
            _evernoteMain = evernoteMain;

            _board = main.CreateNewBoard();
            Closing += SearchWindow_Closing;

            // The viewer draws the results in the grid layout meant for this window.
            notesViewer.Initialize(_main, _cache ,null ,GadgetBase.LayoutMode.GridLayoutSearchWindow);

            // Must follow the cache assignment above, since it fills the notebook and tag trees
            // from _cache.
            Initialize(); //フィルターツリービュー等

            // Listening to the main window's Closing releases the worker thread even when the app
            // closes while this window is still open; SearchWindow_Closing removes this handler.
            System.Windows.Application.Current.MainWindow.Closing += MainWindow_Closing;

            // Waits for SourceInitialized because the window's native handle only exists from that
            // event on.
            SourceInitialized += (_, _2) => Interop.DisableFlickOnly(this);

            // Lets a return to normal state place the window at the position computed during a
            // title-bar drag.
            this.StateChanged += SearchWindow_StateChanged;    //タスクバークリック時に復元するように
        }

        /// <summary>
        /// ノートブックのレイアウト更新時に発火する。
        /// </summary>
        private void treeNotebooks_LayoutUpdated(object sender, EventArgs e)
        {
            // Any layout pass of the notebook tree may complete a pending expansion.
            Expanded_UpdateDone();
        }

        private void scrollFilter_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Scrolls only when there is overflow; the two conditions stop at the top when
            // scrolling up and at the bottom when scrolling down.
            if (scrollFilter.ScrollableHeight > 0)
            {
                if ((e.Delta > 0 && scrollFilter.VerticalOffset > 0)
                    || (e.Delta < 0 && scrollFilter.ScrollableHeight > scrollFilter.VerticalOffset)
                    )
                {
                    // e.Delta / MouseWheelUnit is integer division, so one notch (120) counts 1
                    // and deltas under 120 in magnitude count 0. The count is multiplied by
                    // ScrollUnit, the row height set by Expanded_UpdateDone: with 20-pixel rows
                    // one forward notch moves the offset from 100 to 80. Before any expansion
                    // ScrollUnit is -1, so the same notch gives offset + 1.
                    scrollFilter.ScrollToVerticalOffset(scrollFilter.VerticalOffset - (e.Delta / MouseWheelUnit * ScrollUnit));
                }
            }
        }


        //表示サイズ調整-------------------------------------------------------------------Start
        /// <summary>
        /// 属性のTreeViewでレイアウト更新があったときに発火。
        /// </summary>
        private void treeAttributes_LayoutUpdated(object sender, EventArgs e) {
            Expanded_UpdateDone();        //折り畳み更新処理
        }

        /// <summary>
        /// タグのTreeViewでレイアウト更新があったときに発火。
        /// </summary>
        private void treeTags_LayoutUpdated(object sender, EventArgs e)
        {
            Expanded_UpdateDone();        //折り畳み更新処理
        }

        /// <summary>
        ///  属性の折り畳み表示変更あと必要があれば横幅を合わせる。
        /// </summary>
        private void AttributesWidthChange()
        {
            //まだ表示サイズ調整タイミングでないなら早期終了
            if (firstSizeChangeFlag == false) return;


            //---------Created
            //作成時のsinceが調整済でないかつ表示状態かつ、アイテムが1以上
            if (CreateSinceSizeChangeFlag == false && createdSince.IsExpanded == true && createdSince.Items.Count > 0)
            {
                // Each of the six blocks in this method repeats one measurement for its own
                // subtree. Its flag is set only after the widths are written, so a failed or
                // unmeasured pass is retried on the next LayoutUpdated.
                try
                {
                    //ビュー左端の座標を取得
                    Point pos = new Point(0, 0);

                    //createされた中にある子アイテム（テキストボックスのWidth変更対象）の取得
                    MultiSelectionTreeViewItem item = createdSince.Items[0] as MultiSelectionTreeViewItem;

                    //子の座標とCanvas領域座標の取得
                    if (item != null && item.IsMeasureValid)
                    {
                        //子アイテムのテキストボックス領域位置
                        Point posText = item.SelectButton.PointToScreen(pos);

                        //タグリストの親位置
                        Point posFilterPanel = filterPanel.PointToScreen(pos);

                        //両者の座標をビュー領域の左端原点で取得する
                        Point posWindowText = PointFromScreen(posText);
                        // Both points are converted to window coordinates so their X values can be
                        // subtracted directly.
                        Point posWindowFilterPanel = PointFromScreen(posFilterPanel);

                        //増加幅の計算
                        double AddClientSizeWidth = 0;

                        if (filterPanel.Width <= 0)  //filterPanelのWidthにデータが格納されていない場合はActualWidthを使用する
                        {
                            // The width runs from the button's left edge to the panel's right
                            // edge. Example: a panel at X 10 with width 300 ends at 310, so a
                            // button starting at X 60 gets 250 before padding is removed. A
                            // non-positive Width falls back to ActualWidth.
                            AddClientSizeWidth = (posWindowFilterPanel.X + filterPanel.ActualWidth) - posWindowText.X;
                        }
                        else
                        {
                            AddClientSizeWidth = (posWindowFilterPanel.X + filterPanel.Width) - posWindowText.X;
                        }

                        double AddClientSizeWidthDiff; //TextBoxのWidthから差し引く値

                        // Removes the horizontal padding of the item and of its parent item:
                        // paddings 2 + 2 and 3 + 3 turn 250 into 240.
                        AddClientSizeWidthDiff = item.Padding.Left + item.Padding.Right
                            + ((TreeViewItem)item.Parent).Padding.Left + ((TreeViewItem)item.Parent).Padding.Right;

                        //表示変更対象の各アイテムの表示幅を変更する
                        foreach (MultiSelectionTreeViewItem child in createdSince.Items)
                        {
                            // The width measured on the first child is applied to every sibling in
                            // the same subtree.
                            child.SelectButton.Width = AddClientSizeWidth - AddClientSizeWidthDiff;
                        }

                        // Setting the flag only here keeps this subtree from being resized again
                        // until ButtonWidthUpdate clears the flags.
                        CreateSinceSizeChangeFlag = true;
                    }
                }
                catch
                {
                    // Any exception leaves the flag false, so the next pass tries again; every
                    // block logs the same message.
                    MyDebug.WriteLine("tagWidthChange error !!");
                }
            }

            //---------Created
            //作成時のbeforeが調整済でないかつ表示状態かつ、アイテムが1以上
            if (CreateBeforeSizeChangeFlag == false && createdBefore.IsExpanded == true && createdBefore.Items.Count > 0)
            {
                // Same measurement as the createdSince block, applied to the createdBefore items.
                try
                {
                    //ビュー左端の座標を取得
                    Point pos = new Point(0, 0);

                    //createされた中にある子アイテム（テキストボックスのWidth変更対象）の取得
                    MultiSelectionTreeViewItem item = createdBefore.Items[0] as MultiSelectionTreeViewItem;

                    //子の座標とCanvas領域座標の取得
                    if (item != null && item.IsMeasureValid)
                    {
                        //子アイテムのテキストボックス領域位置
                        Point posText = item.SelectButton.PointToScreen(pos);

                        //タグリストの親位置
                        Point posFilterPanel = filterPanel.PointToScreen(pos);

                        //両者の座標をビュー領域の左端原点で取得する
                        Point posWindowText = PointFromScreen(posText);
                        Point posWindowFilterPanel = PointFromScreen(posFilterPanel);

                        //増加幅の計算
                        double AddClientSizeWidth = 0;

                        if (filterPanel.Width <= 0)  //filterPanelのWidthにデータが格納されていない場合はActualWidthを使用する
                        {
                            AddClientSizeWidth = (posWindowFilterPanel.X + filterPanel.ActualWidth) - posWindowText.X;
                        }
                        else
                        {
                            AddClientSizeWidth = (posWindowFilterPanel.X + filterPanel.Width) - posWindowText.X;
                        }

                        double AddClientSizeWidthDiff; //TextBoxのWidthから差し引く値

                        AddClientSizeWidthDiff = item.Padding.Left + item.Padding.Right
                            + ((TreeViewItem)item.Parent).Padding.Left + ((TreeViewItem)item.Parent).Padding.Right;

                        //表示変更対象の各アイテムの表示幅を変更する
                        foreach (MultiSelectionTreeViewItem child in createdBefore.Items)
                        {
                            child.SelectButton.Width = AddClientSizeWidth - AddClientSizeWidthDiff;
                        }

                        // Marks the createdBefore items as sized for the current panel width.
                        CreateBeforeSizeChangeFlag = true;
                    }
                }
                catch
                {
                    MyDebug.WriteLine("tagWidthChange error !!");
                }
            }



            //---------Updated
            //更新時のsinceが調整済でないかつ表示状態かつ、アイテムが1以上
            if (UpdateSinceSizeChangeFlag == false && updatedSince.IsExpanded == true && updatedSince.Items.Count > 0)
            {
                // Same measurement, applied to the updatedSince items.
                try
                {
                    //ビュー左端の座標を取得
                    Point pos = new Point(0, 0);

                    //updatedの中にある子アイテム（テキストボックスのWidth変更対象）の取得
                    MultiSelectionTreeViewItem item = updatedSince.Items[0] as MultiSelectionTreeViewItem;

                    //子の座標とCanvas領域座標の取得
                    if (item != null && item.IsMeasureValid)
                    {
                        //子アイテムのテキストボックス領域位置
                        Point posText = item.SelectButton.PointToScreen(pos);

                        //タグリストの親位置
                        Point posFilterPanel = filterPanel.PointToScreen(pos);

                        //両者の座標をビュー領域の左端原点で取得する
                        Point posWindowText = PointFromScreen(posText);
                        Point posWindowFilterPanel = PointFromScreen(posFilterPanel);

                        //増加幅の計算
                        double AddClientSizeWidth = 0;

                        if (filterPanel.Width <= 0)  //filterPanelのWidthにデータが格納されていない場合はActualWidthを使用する
                        {
                            AddClientSizeWidth = (posWindowFilterPanel.X + filterPanel.ActualWidth) - posWindowText.X;
                        }
                        else
                        {
                            AddClientSizeWidth = (posWindowFilterPanel.X + filterPanel.Width) - posWindowText.X;
                        }

                        double AddClientSizeWidthDiff; //TextBoxのWidthから差し引く値

                        AddClientSizeWidthDiff = item.Padding.Left + item.Padding.Right
                            + ((TreeViewItem)item.Parent).Padding.Left + ((TreeViewItem)item.Parent).Padding.Right;

                        //表示変更対象の各アイテムの表示幅を変更する
                        foreach (MultiSelectionTreeViewItem child in updatedSince.Items)
                        {
                            child.SelectButton.Width = AddClientSizeWidth - AddClientSizeWidthDiff;
                        }

                        UpdateSinceSizeChangeFlag = true;
                    }
                }
                catch
                {
                    MyDebug.WriteLine("tagWidthChange error !!");
                }
            }

            //---------Updated
            //更新時のbeforeが調整済でないかつ表示状態かつ、アイテムが1以上
            if (UpdateBeforeSizeChangeFlag == false && updatedBefore.IsExpanded == true && updatedBefore.Items.Count > 0)
            {
                // Same measurement, applied to the updatedBefore items.
                try
                {
                    //ビュー左端の座標を取得
                    Point pos = new Point(0, 0);

                    //updatedの中にある子アイテム（テキストボックスのWidth変更対象）の取得
                    MultiSelectionTreeViewItem item = updatedBefore.Items[0] as MultiSelectionTreeViewItem;

                    //子の座標とCanvas領域座標の取得
                    if (item != null && item.IsMeasureValid)
                    {
                        //子アイテムのテキストボックス領域位置
                        Point posText = item.SelectButton.PointToScreen(pos);

                        //タグリストの親位置
                        Point posFilterPanel = filterPanel.PointToScreen(pos);

                        //両者の座標をビュー領域の左端原点で取得する
                        Point posWindowText = PointFromScreen(posText);
                        Point posWindowFilterPanel = PointFromScreen(posFilterPanel);

                        //増加幅の計算
                        double AddClientSizeWidth = 0;

                        if (filterPanel.Width <= 0)  //filterPanelのWidthにデータが格納されていない場合はActualWidthを使用する
                        {
                            AddClientSizeWidth = (posWindowFilterPanel.X + filterPanel.ActualWidth) - posWindowText.X;
                        }
                        else
                        {
                            AddClientSizeWidth = (posWindowFilterPanel.X + filterPanel.Width) - posWindowText.X;
                        }

                        double AddClientSizeWidthDiff; //TextBoxのWidthから差し引く値

                        AddClientSizeWidthDiff = item.Padding.Left + item.Padding.Right
                            + ((TreeViewItem)item.Parent).Padding.Left + ((TreeViewItem)item.Parent).Padding.Right;

                        //表示変更対象の各アイテムの表示幅を変更する
                        foreach (MultiSelectionTreeViewItem child in updatedBefore.Items)
                        {
                            child.SelectButton.Width = AddClientSizeWidth - AddClientSizeWidthDiff;
                        }

                        UpdateBeforeSizeChangeFlag = true;
                    }
                }
                catch
                {
                    MyDebug.WriteLine("tagWidthChange error !!");
                }
            }

            //---------含む
            if (ContainsSizeChangeFlag == false && treeContains.IsExpanded == true && treeContains.Items.Count > 0)
            {
                // Same measurement, applied to the items under treeContains.
                try
                {
                    //ビュー左端の座標を取得
                    Point pos = new Point(0, 0);

                    //中にある子アイテム（テキストボックスのWidth変更対象）の取得
                    MultiSelectionTreeViewItem item = treeContains.Items[0] as MultiSelectionTreeViewItem;

                    //子の座標とCanvas領域座標の取得
                    if (item != null && item.IsMeasureValid)
                    {
                        //子アイテムのテキストボックス領域位置
                        Point posText = item.SelectButton.PointToScreen(pos);

                        //タグリストの親位置
                        Point posFilterPanel = filterPanel.PointToScreen(pos);

                        //両者の座標をビュー領域の左端原点で取得する
                        Point posWindowText = PointFromScreen(posText);
                        Point posWindowFilterPanel = PointFromScreen(posFilterPanel);

                        //増加幅の計算
                        double AddClientSizeWidth = 0;

                        if (filterPanel.Width <= 0)  //filterPanelのWidthにデータが格納されていない場合はActualWidthを使用する
                        {
                            AddClientSizeWidth = (posWindowFilterPanel.X + filterPanel.ActualWidth) - posWindowText.X;
                        }
                        else
                        {
                            AddClientSizeWidth = (posWindowFilterPanel.X + filterPanel.Width) - posWindowText.X;
                        }

                        double AddClientSizeWidthDiff; //TextBoxのWidthから差し引く値

                        AddClientSizeWidthDiff = item.Padding.Left + item.Padding.Right
                            + ((TreeViewItem)item.Parent).Padding.Left + ((TreeViewItem)item.Parent).Padding.Right;

                        //表示変更対象の各アイテムの表示幅を変更する
                        foreach (MultiSelectionTreeViewItem child in treeContains.Items)
                        {
                            child.SelectButton.Width = AddClientSizeWidth - AddClientSizeWidthDiff;
                        }

                        ContainsSizeChangeFlag = true;
                    }
                }
                catch
                {
                    MyDebug.WriteLine("tagWidthChange error !!");
                }
            }

            //-----Source
            if (SourceSizeChangeFlag == false && treeSource.IsExpanded == true && treeSource.Items.Count > 0)
            {
                // Same measurement, applied to the items under treeSource.
                try
                {
                    //ビュー左端の座標を取得
                    Point pos = new Point(0, 0);

                    //中にある子アイテム（テキストボックスのWidth変更対象）の取得
                    MultiSelectionTreeViewItem item = treeSource.Items[0] as MultiSelectionTreeViewItem;

                    //子の座標とCanvas領域座標の取得
                    if (item != null && item.IsMeasureValid)
                    {
                        //子アイテムのテキストボックス領域位置
                        Point posText = item.SelectButton.PointToScreen(pos);

                        //タグリストの親位置
                        Point posFilterPanel = filterPanel.PointToScreen(pos);

                        //両者の座標をビュー領域の左端原点で取得する
                        Point posWindowText = PointFromScreen(posText);
                        Point posWindowFilterPanel = PointFromScreen(posFilterPanel);

                        //増加幅の計算
                        double AddClientSizeWidth = 0;

                        if (filterPanel.Width <= 0)  //filterPanelのWidthにデータが格納されていない場合はActualWidthを使用する
                        {
                            AddClientSizeWidth = (posWindowFilterPanel.X + filterPanel.ActualWidth) - posWindowText.X;
                        }
                        else
                        {
                            AddClientSizeWidth = (posWindowFilterPanel.X + filterPanel.Width) - posWindowText.X;
                        }

                        double AddClientSizeWidthDiff; //TextBoxのWidthから差し引く値

                        AddClientSizeWidthDiff = item.Padding.Left + item.Padding.Right
                            + ((TreeViewItem)item.Parent).Padding.Left + ((TreeViewItem)item.Parent).Padding.Right;

                        //表示変更対象の各アイテムの表示幅を変更する
                        foreach (MultiSelectionTreeViewItem child in treeSource.Items)
                        {
                            child.SelectButton.Width = AddClientSizeWidth - AddClientSizeWidthDiff;
                        }

                        SourceSizeChangeFlag = true;
                    }
                }
                catch
                {
                    MyDebug.WriteLine("tagWidthChange error !!");
                }
            }
        }

        /// <summary>
        /// ノートブックの折り畳み表示変更あと必要があれば横幅を合わせる。
        /// </summary>
        private void notebooksWidthChange()
        {
            //まだ表示サイズ調整タイミングでないなら早期終了
            if (firstSizeChangeFlag == false) return;

            //親項目が折り畳み状態であるなら早期終了
            if (treeNotebooks.IsExpanded == false) return;

            //サイズ調整が実施済かつ現状が展開表示状態であるなら早期終了
            if (notebookSizeChangeFlag == true && treeNotebooks.IsExpanded == true) return;

            //子がいないなら特に何もしない。
            if (treeNotebooks.Items.Count > 0)
            {
                // Runs only after viewWidthBeforeWidthSet has opened the gate, only while the
                // notebook tree is expanded, and once per ButtonWidthUpdate. It uses the same
                // width formula as the attribute blocks.
                try
                {
                    //ビュー左端の座標を取得
                    Point pos = new Point(0, 0);

                    //親にある子アイテム（テキストボックスのWidth変更対象）の取得
                    MultiSelectionTreeViewItem item = treeNotebooks.Items[0] as MultiSelectionTreeViewItem;

                    //子の座標とCanvas領域座標の取得
                    if (item != null && item.IsMeasureValid)
                    {
                        //子アイテムのテキストボックス領域位置
                        Point posText = item.SelectButton.PointToScreen(pos);

                        //タグリストの親位置
                        Point posFilterPanel = filterPanel.PointToScreen(pos);

                        //両者の座標をビュー領域の左端原点で取得する
                        Point posWindowText = PointFromScreen(posText);
                        Point posWindowFilterPanel = PointFromScreen(posFilterPanel);

                        //増加幅の計算
                        double AddClientSizeWidth = 0;

                        if (filterPanel.Width <= 0)  //filterPanelのWidthにデータが格納されていない場合はActualWidthを使用する
                        {
                            AddClientSizeWidth = (posWindowFilterPanel.X + filterPanel.ActualWidth) - posWindowText.X;
                        }
                        else
                        {
                            AddClientSizeWidth = (posWindowFilterPanel.X + filterPanel.Width) - posWindowText.X;
                        }

                        double AddClientSizeWidthDiff; //TextBoxのWidthから差し引く値

                        AddClientSizeWidthDiff = item.Padding.Left + item.Padding.Right
                            + ((TreeViewItem)item.Parent).Padding.Left + ((TreeViewItem)item.Parent).Padding.Right;

                        //表示変更対象の各アイテムの表示幅を変更する
                        foreach (MultiSelectionTreeViewItem child in treeNotebooks.Items)
                        {
                            child.SelectButton.Width = AddClientSizeWidth - AddClientSizeWidthDiff;
                        }

                        // Later passes return early until ButtonWidthUpdate clears this flag.
                        notebookSizeChangeFlag = true;
                    }
                }
                catch
                {
                    // On failure the flag stays false and the next layout pass retries.
                    MyDebug.WriteLine("notebookWidthChange error !!");
                }
            }
        }

        /// <summary>
        /// タグの折り畳み表示変更あと必要があれば横幅を合わせる。
        /// </summary>
        private void tagWidthChange()
        {
            //まだ表示サイズ調整タイミングでないなら早期終了
            if (firstSizeChangeFlag == false) return;

            //親項目が折り畳み状態であるなら早期終了
            if (treeTags.IsExpanded == false) return;

            //サイズ調整が実施済かつ現状が展開表示状態であるなら早期終了
            if (TagsSizeChangeFlag == true && treeTags.IsExpanded == true) return;

            //子がいないなら特に何もしない。
            if (treeTags.Items.Count > 0)
            {
                // Same gate and formula as the notebook tree, applied to the tag items.
                try
                {
                    //ビュー左端の座標を取得
                    Point pos = new Point(0, 0);

                    //タグリストにある子アイテム（テキストボックスのWidth変更対象）の取得
                    MultiSelectionTreeViewItem item = treeTags.Items[0] as MultiSelectionTreeViewItem;

                    //子の座標とCanvas領域座標の取得
                    if (item != null && item.IsMeasureValid)
                    {
                        //子アイテムのテキストボックス領域位置
                        Point posText = item.SelectButton.PointToScreen(pos);

                        //タグリストの親位置
                        Point posFilterPanel = filterPanel.PointToScreen(pos);

                        //両者の座標をビュー領域の左端原点で取得する
                        Point posWindowText = PointFromScreen(posText);
                        Point posWindowFilterPanel = PointFromScreen(posFilterPanel);

                        //増加幅の計算
                        double AddClientSizeWidth = 0;

                        if (filterPanel.Width <= 0)  //filterPanelのWidthにデータが格納されていない場合はActualWidthを使用する
                        {
                            AddClientSizeWidth = (posWindowFilterPanel.X + filterPanel.ActualWidth) - posWindowText.X;
                        }
                        else
                        {
                            AddClientSizeWidth = (posWindowFilterPanel.X + filterPanel.Width) - posWindowText.X;
                        }

                        double AddClientSizeWidthDiff; //TextBoxのWidthから差し引く値

                        AddClientSizeWidthDiff = item.Padding.Left + item.Padding.Right
                            + ((TreeViewItem)item.Parent).Padding.Left + ((TreeViewItem)item.Parent).Padding.Right;

                        //表示変更対象の各アイテムの表示幅を変更する
                        foreach (MultiSelectionTreeViewItem child in treeTags.Items)
                        {
                            child.SelectButton.Width = AddClientSizeWidth - AddClientSizeWidthDiff;
                        }

                        // Later passes return early until ButtonWidthUpdate clears this flag.
                        TagsSizeChangeFlag = true;
                    }
                }
                catch
                {
                    MyDebug.WriteLine("tagWidthChange error !!");
                }
            }
        }

        /// <summary>
        /// フィルター領域の描画サイズ初期値を格納する
        /// </summary>
        private void viewWidthBeforeWidthSet()
        {
            // Records the panel width once and then opens the gate for the resize methods;
            // scrollFilter_SizeChanged closes it again so the next ButtonWidthUpdate re-records.
            if (firstSizeChangeFlag == true) return;

            try
            {
                // Later compared in scrollFilter_ScrollChanged to detect a real width change.
                viewWidthBeforeWidth = filterPanel.ActualWidth;

                //初期化が完了したのでフラグを立てる
                firstSizeChangeFlag = true;
            }
            catch
            {
                MyDebug.WriteLine("viewWidthBeforeWidthSet error !!");
            }
        }


        /// <summary>
        /// フィルター領域のサイズが変化したタイミングでノートブック・属性の描画サイズも変更する。
        /// </summary>
        private void scrollFilter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only width changes matter; height changes leave the button widths alone.
            if (e.WidthChanged == true)
            {
                if (scrollFilter.IsMeasureValid && scrollFilter.ViewportWidth > 0)
                {
                    // The panel fills the scroll viewer's viewport minus its own margins: a
                    // viewport of 320 with margins 5 and 5 gives 310.
                    filterPanel.Width = scrollFilter.ViewportWidth - (filterPanel.Margin.Left + filterPanel.Margin.Right);
                }

                //表示位置調整が完了したかを初期化する
                firstSizeChangeFlag = false;

                //ボタン幅を再調整する
                ButtonWidthUpdate();
            }
        }


        /// <summary>
        /// ボタンの幅を更新する。
        /// </summary>
        private void ButtonWidthUpdate()
        {
            //前やっておいた表示の横変更を解除しておき、再度必要なタイミングでの
            //フラグを初期化しておく。
            notebookSizeChangeFlag = false;
            // With every per-tree flag false, each expanded tree is re-measured for the new width.
            TagsSizeChangeFlag = false;
            CreateSinceSizeChangeFlag = false;
            CreateBeforeSizeChangeFlag = false;
            UpdateSinceSizeChangeFlag = false;
            UpdateBeforeSizeChangeFlag = false;
            ContainsSizeChangeFlag = false;
            SourceSizeChangeFlag = false;

            //viewWidthBeforeWidthが初期化中でなければ測定する
            viewWidthBeforeWidthSet();

            // Each resize call returns early unless its tree is expanded and the gate just set is
            // open; collapsed trees are sized later from Expanded_UpdateDone.
            notebooksWidthChange();
            tagWidthChange();
            AttributesWidthChange();
        }
        //表示サイズ調整-------------------------------------------------------------------End





        private void MainWindow_Closing(object sender, CancelEventArgs e) {
            // Releases the worker: it wakes from WaitOne, sees _closed and returns.
            _closed = true;
            // The event is null until the first search, and until then there is no worker to
            // release.
            if (_searchStartEvent != null) {
                _searchStartEvent.Set();
            }
        }

        void textKeyword_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Only Enter starts a search and is marked handled; other keys return early so they
            // still reach the text box.
            if (e.Key == Key.Return) {
                Search();
            } else {
                return;
            }

            e.Handled = true;
        }

        void SearchWindow_Closing(object sender, CancelEventArgs e) {
            // Same release of the worker as MainWindow_Closing, for when this window closes on its
            // own.
            _closed = true;
            if (_searchStartEvent != null) {
                _searchStartEvent.Set();
            }
            notesViewer.CheckAndUpdateNoteGadgetWrapper(false);
            // Detaches so a closed window no longer reacts to the main window closing.
            System.Windows.Application.Current.MainWindow.Closing -= MainWindow_Closing;
        }


        /// <summary>
        /// Each Set wakes this loop once to run the most recent pending query; it ends only through
        /// the _closed check.
        /// </summary>
        public void ThreadProc(Object obj) {
            while (!_closed) {
                _searchStartEvent.WaitOne();
                // The reset comes before the query is read, so a query stored after this point
                // sets the event again and gets its own pass instead of being lost.
                _searchStartEvent.Reset();
                if (_closed) {
                    MyDebug.WriteLine("Closed");
                    return;
                }

                string query = "";
                // Taking and clearing under the lock pairs with SetQuery; an empty value, such as
                // after a wake-up from closing, runs no search.
                lock (_searchQueryLock) {
                    query = _searchQuery;
                    _searchQuery = "";
                }
                try {
                    if (!string.IsNullOrEmpty(query)) {
                        MyDebug.WriteLine(query);
                        // The search runs here on the worker thread, not on the UI thread.
                        FindNotesResult result = _cache.FindNotes(query, 0);
                        MyDebug.WriteLine("Total [{0}]", result.TotalNotes);
                        lock (_notes) {
                            _notes.Clear();
                            foreach (NoteCache nc in result.Notes) {
                                // Notes whose Source begins with the hidden prefix are left out of
                                // the results and only logged.
                                if (!nc.Source.BeginsWith("app.SolvimexBulletinBoard.Hidden")) {
                                    MyDebug.WriteLine("Found " + nc);
                                    _notes.Add(nc);
                                } else {
                                    MyDebug.WriteLine("Hidden " + nc);
                                }
                            }
                            // UpdateResult touches the tree views and the viewer, so it is queued
                            // to the UI thread; the queued call takes lock(_notes) itself and can
                            // only proceed after this block releases it.
                            this.Dispatcher.BeginInvoke(new Action(UpdateResult));
                        }
                    }
                } catch (Exception ex) {
                    // Errors show the Evernote search error message, and the loop goes back to
                    // waiting for the next query.
                    EvernoteBoardCommon.ShowEvernoteErrorMessage(null, ErrorCode.EvernoteSearch, ex);
                }
            }
        }

        void SetQuery(string query) {
            // A non-empty query that differs from the last one goes to the worker; anything else
            // is handled here on the UI thread. Example: pressing Enter twice on the same keyword
            // searches once, and the second press only redisplays _notes.
            if (!query.IsNullOrEmpty() && !this._savSearchQuery.Equals(query)) {
                lock (_searchQueryLock) {
                    _searchQuery = query;
                    // 別スレッドでクエリ処理をしてもらう
                    _searchStartEvent.Set();
                }
            } else {
                //フィルタが無い場合は、検索等で絞り込まれた結果か、ノートブック検索の結果にする
                lock (_notes) {
                    // The cache's full note list is loaded when nothing is loaded yet, or when a
                    // previous query has just become empty; otherwise the existing results are
                    // kept and only redisplayed.
                    if (_notes.IsNullOrEmpty() ||
                        (!_savSearchQuery.IsNullOrEmpty() && query.IsNullOrEmpty())) {
                        _notes.Clear();
                        _notes.AddRange(_cache.Notes);
                    }
                }
                // Runs synchronously here, unlike the worker's queued call.
                UpdateResult();
            }

            // Stored in both branches, so the next call compares against this query even when it
            // was empty.
            _savSearchQuery = query;    //今回の検索条件を格納する
        }

        // 検索開始
        public void Search() {
            // The event and the worker are created on first use; the thread is an STA thread
            // started with a null argument.
            if (_searchStartEvent == null) {
                _searchStartEvent = new ManualResetEvent(false);
            }
            if (sThread == null) {
                sThread = new System.Threading.Thread(
                    new ParameterizedThreadStart(ThreadProc));
                sThread.SetApartmentState(ApartmentState.STA);
                sThread.Start(null);
            }
            try {
                // Exceptions from building or dispatching the query are reported with the Evernote
                // search error message instead of reaching the caller.
                string query = GetQuery();
                SetQuery(query);
            } catch (Exception ex) {
                EvernoteBoardCommon.ShowEvernoteErrorMessage(null, ErrorCode.EvernoteSearch, ex);
            }
        }

        private delegate void SerchItemDelegate();

        private void SerchItem()
        {
            // Keeps the built query in _query before passing it to SetQuery.
            _query = GetQuery();
            SetQuery(_query);
        }

        private void buttonSearch_Click(object sender, RoutedEventArgs e)
        {
            Search();
        }

        /// <summary>
        /// Two-stage filter: notebooks into _notes2, then tags into a fresh list that goes to the
        /// viewer.
        /// </summary>
        void UpdateResult() {
            List<NoteCache> filterNotes = new List<NoteCache>();
            // _notes2 is rebuilt from empty each time, so repeated calls never accumulate notes.
            _notes2.Clear();
            // The lock keeps the worker from replacing _notes while both filters read it.
            lock(_notes) {
                CheckNotebook ( _notes2 );
                filterNotes.AddRange( CheckTag ( _notes2 ) );
            }
            UpdateResult( filterNotes );
        }

        /// <summary>
        /// 選択されているノートブックから一意のノートをノート一覧に返す
        /// </summary>
        void CheckNotebook( List<NoteCache> notes) {
            // Items[0] is the "all notebooks" entry added first in Initialize; while it is checked
            // every loaded note passes.
            if ( ((MultiSelectionTreeViewItem)treeNotebooks.Items[0]).IsChecked == false ) {
                // Otherwise a note passes when its NotebookCacheGuid equals the Tag of a checked
                // notebook item; the unchecked "all" item is skipped by the IsChecked test.
                foreach (MultiSelectionTreeViewItem item in treeNotebooks.Items) {
                    if ( item.IsChecked == true ) {
                        string guid = item.Tag as string;
                        foreach (NoteCache note in _notes) {
                            // Any exception while comparing a note is swallowed and that note is
                            // left out.
                            try {
                                if (note.NotebookCacheGuid.Equals(guid)) {
                                    notes.Add(note);
                                }
                            } catch {
                            }
                        }
                    }
                }
            } else {
                notes.AddRange( _notes );
            }
        }


        /// <summary>
        /// 選択されているタグから、一意のノートをノート一覧に返す
        /// 絞り込み検索
        /// </summary>
        List<NoteCache> CheckTag( List<NoteCache> notes ) {
            // 選択されているタグがいくつかあるか。
            bool use_selected = false;
            List<NoteCache> filterNotes = new List<NoteCache>();
            // This first pass only decides whether any tag is checked; with none, every input note
            // passes unchanged.
            foreach (MultiSelectionTreeViewItem item in treeTags.Items) {
                if (item.IsChecked == true) {
                    use_selected = true;
                }
            }
            // 選択されているアイテムから候補を探して行く

            if ( use_selected ) {
                // A note passes only if it carries every checked tag. Example: with tags A and B
                // checked, a note tagged A and B passes, while a note tagged only A fails at B.
                foreach (NoteCache note in notes) {
                    bool tag_match = false;
                    foreach (MultiSelectionTreeViewItem item in treeTags.Items) {
                        if (item.IsChecked == true) {
                            // Reset for each checked tag; finding the tag sets it true, and the
                            // loop breaks at the first checked tag that is not found.
                            tag_match = false;
                            // A note without tags keeps tag_match false and fails at the first
                            // checked tag.
                            if (!note.TagsCacheGuid.IsNullOrEmpty()) {
                                foreach (string tagGuid in note.TagsCacheGuid) {
                                    if (item.Tag.Equals(tagGuid)) {
                                        tag_match = true;
                                        break;
                                    }
                                    MyDebug.WriteLine("CheckTag " + item.Tag + "--" + tagGuid);
                                }
                            }
                            // 一つでも一致しない場合、全部外す。
                            if (!tag_match) {
                                break;
                            }
                        }
                    }
                    if (tag_match) {
                        filterNotes.Add(note);
                    }
                }
            } else {
                filterNotes.AddRange( notes );
            }
            return filterNotes;
        }


        /// <summary>
        /// ノートを描画する。
        /// </summary>
        /// <param name="notes"></param>
        void UpdateResult( List<NoteCache> notes) {
            // ノートを生成して、描画する。
            notesViewer.UpdateNotes(notes);
        }

        string FormatName(string name) {
            // Escapes double quotes with a backslash, then wraps the name in quotes only if it
            // contains a space: My "Book" 2 becomes "My \"Book\" 2", while Work stays Work.
            string q = name.Replace("\"", "\\\"");
            if (q.Contains(' '))   // 空白が入っていたら
            {
                return "\"" + q + "\""; // クォートで括る
            }
            return q;
        }

        string GetQuery() {
            string query = "";

            // Each date range contributes at most one item: the first checked since-item and the
            // last checked before-item.
            AddFirstCheckedItem(ref query, createdSince);
            AddLastCheckedItem(ref query, createdBefore);
            AddFirstCheckedItem(ref query, updatedSince);
            AddLastCheckedItem(ref query, updatedBefore);

            // Every checked contains and source item is then added, and the keyword text comes
            // last, all joined by single spaces: fragments X and Y with keyword abc give "X Y
            // abc".
            foreach (MultiSelectionTreeViewItem item in treeContains.Items)
            {
                if (item.IsChecked == true)
                {
                    AddIfNotEmpty(ref query, GetAttributesString(item));
                }
            }

            foreach (MultiSelectionTreeViewItem item in treeSource.Items) {
                if (item.IsChecked == true) {
                    AddIfNotEmpty(ref query, GetAttributesString(item));
                }
            }

            // The keyword text is appended as typed, after all attribute fragments; an empty box
            // adds nothing.
            AddIfNotEmpty(ref query, textKeyword.Text);

            return query;
        }

        void AddLastCheckedItem(ref string query, TreeViewItem parent)
        {
            //すでに見つかっていたものを上書きするので、
            //一番最後のチェック項目が検索対象になる。
            MultiSelectionTreeViewItem target = null;
            // With nothing checked, target stays null, GetAttributesString returns "" and nothing
            // is added.
            foreach (MultiSelectionTreeViewItem item in parent.Items)
            {
                if (item.IsChecked == true)
                {
                    target = item;
                }
            }
            AddIfNotEmpty(ref query, GetAttributesString(target));
        }

        void AddFirstCheckedItem(ref string query, TreeViewItem parent) {
            //すでに見つかっていたものを上書きするのではなく、最初のチェック項目を優先する。
            MultiSelectionTreeViewItem target = null;
            // The break keeps the first checked item; nothing checked adds nothing.
            foreach (MultiSelectionTreeViewItem item in parent.Items)
            {
                if (item.IsChecked == true)
                {
                    target = item;
                    break;
                }
            }
            AddIfNotEmpty(ref query, GetAttributesString(target));
        }

        void AddIfNotEmpty(ref string str, string add) {
            // Empty additions are dropped, and a space goes only between two non-empty parts: ""
            // plus "a" gives "a", then "a" plus "b" gives "a b".
            if (!string.IsNullOrEmpty(add)) {
                if (!string.IsNullOrEmpty(str)) { str = str + " "; }
                str = str + add;
            }
        }

        string GetAttributesString(object obj) {
            // The query fragment is the element's Tag string; null objects, non-elements and empty
            // or non-string Tags all yield "".
            FrameworkElement elem = obj as FrameworkElement;
            if (elem != null) {
                string tag = elem.Tag as string;
                if (!string.IsNullOrEmpty(tag)) { return tag; }
            }
            return "";
        }

        string NotebookQuery(NotebookCache nb) {
            // Builds a notebook: filter term from the notebook's name, quoted by FormatName when
            // needed.
            return "notebook:" + FormatName(nb.Notebook.Name);
        }

        void Initialize() {
            //マウスのダブルクリックイベント
            MouseDoubleClick += new MouseButtonEventHandler(SearchWindow_MouseDoubleClick);

            //サイズ調整用

            scrollFilter.ScrollChanged += scrollFilter_ScrollChanged;
            // SizeChanged and ScrollChanged drive the width adjustment, and both end in
            // ButtonWidthUpdate.
            scrollFilter.SizeChanged += scrollFilter_SizeChanged;

            // A left press on the search button also runs Search.
            SearchButton.MouseLeftButtonDown += SearchButton_MouseLeftButtonDown;

            // 全てのノートブックのチェックボックス
            MultiSelectionTreeViewItem allNotebooks = new MultiSelectionTreeViewItem();
            allNotebooks.Text = App.GetResourceString("EVERNOTE_ALL_NOTEBOOKS");

            // Starting checked makes CheckNotebook pass every note until a specific notebook is
            // chosen.
            allNotebooks.SelectButton.IsChecked = true;     // 初期状態では ON にしておく
            allNotebooks.SelectButton.Checked += Notebooks_Checked;
            // The preview handler swallows clicks on an already checked button, so clicking a
            // checked notebook item cannot uncheck it.
            allNotebooks.SelectButton.PreviewMouseDown += Notebooks_PreviewMouseDown;

            treeNotebooks.Items.Add(allNotebooks);

            foreach (NotebookCache nb in _cache.Notebooks) {
                MultiSelectionTreeViewItem item = new MultiSelectionTreeViewItem();
                item.Text = nb.Notebook.Name;
                // The cache guid in Tag is what CheckNotebook and SetNotebook compare against.
                item.Tag = nb.CacheGuid;
                item.IsUnCheckAll = true;    //自身のチェックONで全チェックがOFFになるかのフラグ

                // 選択時イベント
                item.SelectButton.Checked += Notebooks_Checked;
                item.SelectButton.PreviewMouseDown += Notebooks_PreviewMouseDown;
                treeNotebooks.Items.Add(item);
            }

            // The notebook, tag and attribute trees share Treeview_Expanded for scroll
            // positioning.
            treeNotebooks.Expanded += Treeview_Expanded;

            foreach (TagCache tc in _cache.Tags) {
                MultiSelectionTreeViewItem item = new MultiSelectionTreeViewItem();
                item.Text = tc.Tag.Name;
                // Compared in CheckTag against each note's TagsCacheGuid entries.
                item.Tag = tc.CacheGuid;
                item.IsUnCheckAll = false;

                //チェックON/OFF時にタグで絞り込む
                item.SelectButton.Checked += Tags_Checked;
                // Unchecking re-filters too, through the same handler.
                item.SelectButton.Unchecked += Tags_Checked;

                treeTags.Items.Add(item);
            }
            treeTags.Expanded += Treeview_Expanded;

            treeAttributes.Expanded += Treeview_Expanded;

            //子孫が3階層あるため、再帰関数でないが3階層探索する
            try
            {
                // Leaf MultiSelectionTreeViewItems at the first, second or third level get
                // Attributes_Checked for both Checked and Unchecked, and nodes with children get
                // Treeview_Expanded.
                foreach (var child1 in treeAttributes.Items)
                {
                    TreeViewItem child1tv = child1 as TreeViewItem;

                    //さらに見つかりましたら実施
                    if (child1tv.Items.Count > 0)
                    {
                        foreach (var child2 in child1tv.Items)
                        {
                            TreeViewItem child2tv = child2 as TreeViewItem;

                            //さらに見つかりましたら実施
                            if (child2tv.Items.Count > 0)
                            {
                                //--2階層目
                                foreach (MultiSelectionTreeViewItem tv in child2tv.Items)
                                {
                                    if (tv != null)
                                    {
                                        tv.SelectButton.Checked += Attributes_Checked;
                                        tv.SelectButton.Unchecked += Attributes_Checked;
                                    }
                                }

                                // Intermediate nodes also need the expansion handler so their
                                // leaves are sized and scrolled into view.
                                child2tv.Expanded += Treeview_Expanded;
                            }
                            else
                            {
                                MultiSelectionTreeViewItem tv2 = child2 as MultiSelectionTreeViewItem;

                                if (tv2 != null)
                                {
                                    tv2.SelectButton.Checked += Attributes_Checked;
                                    tv2.SelectButton.Unchecked += Attributes_Checked;
                                }
                            }

                        }
                    }
                    else
                    {
                        //--1階層目
                        MultiSelectionTreeViewItem tv1 = child1 as MultiSelectionTreeViewItem;

                        if (tv1 != null)
                        {
                            tv1.SelectButton.Checked += Attributes_Checked;
                            tv1.SelectButton.Unchecked += Attributes_Checked;
                        }
                    }

                    //--共通
                    child1tv.Expanded += Treeview_Expanded;
                }
            }
            catch (Exception a)
            {
                // A failure stops the walk and is only logged; handlers attached before it stay in
                // place.
                MyDebug.WriteLine("Attributes_Checked : " + a);
            }



            //ノートブック変更時に結果を更新する
            notesViewer.NotebookChanged +=
                () => {
                    try {
                        // A notebook change in the viewer re-runs both filters on the current
                        // results; errors are only logged.
                        UpdateResult();
                    } catch (Exception ex) {
                        MyDebug.WriteLine(ex);
                    }
                };
        }

        //検索ワードが確定したので検索する。
        private void SearchButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Search();
        }


        void Notebooks_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            // sender is the select button of a notebook item.
            design.VeldeVio tt = sender as design.VeldeVio;
            if (tt != null) {
                if (tt.IsChecked == true) {
                    // Marking the press handled keeps the checked button from toggling, so a click
                    // cannot uncheck it.
                    e.Handled = true;
                }
            }

            var p = ((Grid)tt.Parent).Parent;
        }



        private void Treeview_Expanded(object sender, RoutedEventArgs e)
        {
            // Expanded bubbles up from nested items; comparing sender with OriginalSource limits
            // handling to the item that was itself expanded, so its parents do not react.
            if (sender.Equals(e.OriginalSource))
            {
                //展開された要素を取得
                TreeViewItem tvi = sender as TreeViewItem;

                if (tvi != null)
                {
                    // For items holding leaf selection items, positions are saved and the rest
                    // waits for Expanded_UpdateDone, since the children are measured only after
                    // layout.
                    if (tvi.Items.Count > 0 && tvi.Items[0] is MultiSelectionTreeViewItem)  //一番下まで展開されているもの。
                    {
                        //ビュー左端の座標を取得
                        savExpandedObj = sender;        //更新処理が完了したら呼び出すように、クリックした項目を格納しておく

                        Point pos = new Point(0, 0);
                        //自身のスクリーン座標
                        savPoint = tvi.PointToScreen(pos);

                        //自身の座標と大きさ
                        Point posElem = new Point(0, 0);

                        //スクリーン領域座標での領域開始位置を取得する
                        Point posElemScreen = tvi.PointToScreen(posElem);

                        //ビュー領域開始座標から今回の領域開始位置を採り、そこを開始点とした
                        //現在値のscrollFilterでのY位置を取る
                        Point pointScrollFilter = scrollFilter.PointFromScreen(posElemScreen);
                        // Stored relative to scrollFilter so it can be compared with the viewport
                        // height.
                        savElemY = pointScrollFilter.Y;       //要素の左上座標を格納しておく
                    }
                    else if (tvi.Items.Count > 0 && tvi.Items[0] is TreeViewItem)   //最初に1行のみ見えているもの。
                    {
                        //挿入されたのが属性なのでタグよりできる限り下。
                        var child = tvi.Items[tvi.Items.Count - 1];

                        // For a group whose children are themselves groups, the item is scrolled
                        // to the top of the viewport when its top edge lies below the visible
                        // area.
                        double moveValue = 0;

                        if (tvi.Items.Count <= 0)
                        {
                            moveValue = tvi.ActualHeight;
                            ScrollUnit = moveValue;
                        }

                        //下まで操作表示がされているかを調べる
                        Point posFilter0 = new Point(0, 0);

                        //スクリーン領域内の座標を取得する
                        Point posFilterScreen0 = tvi.PointToScreen(posFilter0);

                        //ビュー領域内の座標への変換する
                        Point posFilterPoint0 = scrollFilter.PointFromScreen(posFilterScreen0);

                        //エレメントが描画エリア外だったらスクロールする
                        if (((posFilterPoint0.Y + moveValue) > scrollFilter.ActualHeight) == true)
                        {
                            double nowScrollVphos;
                            // The new offset is the item's Y in the viewport plus the current
                            // offset, which puts its top at the viewport's top: Y 450 with offset
                            // 100 gives 550.
                            nowScrollVphos = posFilterPoint0.Y + scrollFilter.VerticalOffset;
                            scrollFilter.ScrollToVerticalOffset(nowScrollVphos);       //再度、再移動
                        }

                    }
                    else
                    {
                        //何もしない
                        MyDebug.WriteLine("TreeViewItem でもMultiSelectionTreeViewItemでもない");
                    }
                }

            }
        }

        /// <summary>
        /// Treeview_Expanded内で保存した項目について、LayoutUpdatedにより展開された処理が完了した際に
        /// 横幅とスクロール位置を調整する。
        /// </summary>
        private void Expanded_UpdateDone()
        {
            //展開された項目が記録されていなければ何もしない
            if (savExpandedObj == null) return;

            // Called from every LayoutUpdated of the three trees; it returns at once unless an
            // expansion is pending, and keeps the item pending until its last child has been
            // measured.
            var tvi = savExpandedObj as TreeViewItem;

            //最後の子要素を取得
            FrameworkElement last = tvi.Items[tvi.Items.Count - 1] as FrameworkElement;

            //計測が済んでいなければ次回に持ち越す
            if (!last.IsMeasureValid) return;

            //念の為、サイズ調整を最初から再確認し再度実行する
            notebooksWidthChange();
            // Widths are redone before the pending item is cleared; the width changes cause more
            // layout passes, which then return early.
            tagWidthChange();
            AttributesWidthChange();
            //終了したら初期化する
            savExpandedObj = null;

            //属性の展開時に下まで表示されない問題処置-----------------------------------------------------Start
            //展開した要素の座標、想定高さ、子の数を取得して着地位置を調整する。

            //子要素の高さ × (子の数 + 親1)
            double size = last.DesiredSize.Height * (tvi.Items.Count + 1);

            //領域の座標を取得する
            Point posFilter = new Point(0, 0);

            //要素のスクリーン座標とfilterPanel・scrollFilterから見た座標を取得する
            Point posFilterScreen = tvi.PointToScreen(posFilter);
            Point posFilterFilterPanel = filterPanel.PointFromScreen(posFilterScreen);
            // size estimates the expanded block as one row per child plus the header row: 20-pixel
            // rows with 5 children give 120.
            Point posFilterScrollFilter = scrollFilter.PointFromScreen(posFilterScreen);

            // From now on each wheel notch in scrollFilter_PreviewMouseWheel moves one child row.
            ScrollUnit = last.DesiredSize.Height;

            //対象エレメント位置 + 想定サイズ が描画エリア以上の場合はスクロールを調整する
            if ((savElemY + size) > scrollFilter.ActualHeight)
            {
                //ScrollViewer枠の中でのYを基準に調整する。
                double nowScrollVphos = posFilterScrollFilter.Y + size
                     - (scrollFilter.ActualHeight - scrollFilter.VerticalOffset);

                // Example: item Y 300, size 120, viewport 400 and offset 50 give 300 + 120 - 350 =
                // 70, raising the offset by 20 so the last row just shows.
                if (size > scrollFilter.ActualHeight)
                {
                    // When the block is taller than the viewport, the excess is subtracted so the
                    // header lands at the top instead: size 500 gives 450 - 100 = 350, which is
                    // 300 + 50.
                    nowScrollVphos -= size - scrollFilter.ActualHeight;
                }

                scrollFilter.ScrollToVerticalOffset(nowScrollVphos);       //再度、再移動
                // Returns so the position-restoring step below does not undo this scroll.
                return;
            }
            //属性の展開時に下まで表示されない問題処置-----------------------------------------------------End


            //展開で押した座標から要素が移動していたら位置調整する。
            double posVPos = 0;

            // Otherwise the item is held where it was clicked: if it moved from screen Y 500 to
            // 470, the offset drops by 30 and it shows at 500 again.
            posVPos = scrollFilter.VerticalOffset;     //一旦、現在位置で代入しておく。

            //押された場所と展開後の座標を比べて同じ場合は調整しない
            if (posFilterScreen.Y != savPoint.Y)
            {
                //クリックした座標とのずれを戻す
                posVPos = posVPos - (savPoint.Y - posFilterScreen.Y);
            }

            scrollFilter.ScrollToVerticalOffset(posVPos);       //再度、再移動
        }

        /// <summary>
        /// スクロールサイズが変化したタイミングで最新の領域サイズと一致しているかの確認
        ///  →属性の行数によってスクロールバーが出たり出なかったりして位置幅が狂う
        /// ので調整する。
        /// </summary>
        private void scrollFilter_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            //ビューポート幅が変化した時のみ調整する
            if (e.ViewportWidthChange != 0
                && firstSizeChangeFlag == true
                && scrollFilter.IsMeasureValid && scrollFilter.ActualWidth > 0
                && scrollFilter.ViewportWidth != 0)
            {
                // ViewportWidth changes when the vertical scrollbar appears or disappears. The
                // panel follows it, and the buttons are re-measured only when the width really
                // changed and the gate is already open.
                filterPanel.Width = scrollFilter.ViewportWidth - (filterPanel.Margin.Left + filterPanel.Margin.Right);

                if (viewWidthBeforeWidth != filterPanel.Width)
                {
                    viewWidthBeforeWidth = filterPanel.Width;
                    ButtonWidthUpdate();
                }
            }

            //スクロールバーが横向きに動いてしまった場合は横移動を戻す
            if (e.HorizontalChange > 0)
            {
                // Any rightward horizontal scroll is undone at once.
                ScrollViewer sv = sender as ScrollViewer;
                sv.ScrollToLeftEnd();       //横を左端に戻す。
            }
        }
        //表示サイズ調整-------------------------------------------------------------------End



        void SearchWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            Type t = e.OriginalSource.GetType();
            MyDebug.WriteLine("SearchWindow_MouseDoubleClick : " + t);
            var pos = e.GetPosition(this);

            try {
                // Under touch input, double clicks are ignored.
                if (BulletinBoard.Input.BoardTouchFactory.IsTouch == true) {
                    //タッチフィードバックしてないことがあるので、強制抑止
                    MyDebug.WriteLine("OnPreviewDoubleClick: Touch. ignore");
                    return;
                }

                if (e.ChangedButton == MouseButton.Left) {
                    MyDebug.WriteLine("OnPreviewDoubleClick: OriginalSource [{0}]", e.OriginalSource);
                    // Walks up the logical Parent chain from the clicked element until a
                    // GadgetBase is found; an element that is neither a FrameworkElement nor a
                    // FrameworkContentElement ends the walk.
                    object s = e.OriginalSource;

                    //フォーカスしたときと同じく、ダブルクリックも本体のGadgetを探す
                    while (s != null) {
                        if (s is GadgetBase) {
                            GadgetBase gadget = (GadgetBase)s;

                            // Exposed through LastDoubleClickTimestamp.
                            LastDoubleClickTimestamp = e.Timestamp;

                            // The position given to OnDoubleClick is relative to the gadget's
                            // element.
                            MyDebug.WriteLine(" DoubleClick gadget [{0}]", gadget.Gadget);

                            // Boardにあるのと同じ動きをする。
                            gadget.OnDoubleClick(e.GetPosition(gadget.GadgetElement));
                            break;
                        } else if (s is FrameworkElement) {
                            s = ((FrameworkElement)s).Parent;
                        } else if (s is FrameworkContentElement) {
                            s = ((FrameworkContentElement)s).Parent;
                        } else {
                            s = null;
                        }
                    }
                }
            } catch (Exception ex) {
                // Exceptions from the gadget are logged and go no further.
                MyDebug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Event timestamp of the last double click passed to a gadget; 0 until one happens.
        /// </summary>
        public int LastDoubleClickTimestamp { get; private set; }





        void Tags_Checked(object sender, RoutedEventArgs e) {
            List<NoteCache> filterNotes = new List<NoteCache>();
            // Only the tag filter reruns, on the notebook-filtered _notes2 saved by the last
            // UpdateResult.
            lock (_notes) {
                filterNotes.AddRange(CheckTag(_notes2));
            }
            UpdateResult( filterNotes );
        }


        void Notebooks_Checked(object sender, RoutedEventArgs e) {
            // Nothing is redisplayed before any notes are loaded.
            if (!_notes.IsNullOrEmpty()) {
                UpdateResult();
            }
        }

        //属性をチェックして検索する
        void Attributes_Checked(object sender, RoutedEventArgs e) {
            // With both cleared, SetQuery either searches even when the query text equals the
            // previous one, or reloads the whole cache when the query is empty.
            _savSearchQuery = "";       //属性Checkedが絡む時は、一意のクエリにするため初期化する。
            _notes.Clear();             //現在分かっているデータを検索前にクリアしておく
            Search();                   //検索する
        }


        public void ShowWindow(bool disablePositionCheck) {
            // Owned by the main window and kept off the taskbar.
            this.Owner = LocalApp.GetMainWindow();
            this.ShowInTaskbar = false;

            // タイトルバーの変更
            BulletinBoardDialogModifier cfBordDialog = new BulletinBoardDialogModifier(
                Gadget.ChildWindowButton.None, false);
            // The modifier replaces the title bar; its border and its text get the same press,
            // move and release handlers, so dragging works from either.
            cfBordDialog.SetSearchWindowMode();
            cfBordDialog.DisablePositionCheck = disablePositionCheck;
            cfBordDialog.Initialize(this);

            //マウスの移動イベント
            cfBordDialog.borderTitle.MouseMove += new MouseEventHandler(borderTitle_MouseMove);
            cfBordDialog.borderTitle.MouseLeftButtonDown += new MouseButtonEventHandler(borderTitle_MouseLeftButtonDown);
            cfBordDialog.borderTitle.MouseLeftButtonUp += new MouseButtonEventHandler(borderTitle_MouseLeftButtonUp);

            //マウスの移動イベント
            cfBordDialog.textTitle.MouseMove += new MouseEventHandler(borderTitle_MouseMove);
            cfBordDialog.textTitle.MouseLeftButtonDown += new MouseButtonEventHandler(borderTitle_MouseLeftButtonDown);
            cfBordDialog.textTitle.MouseLeftButtonUp += new MouseButtonEventHandler(borderTitle_MouseLeftButtonUp);

            // Focus goes to the keyword box only after the window has loaded.
            this.Loaded += (s, e) => {
                //キーワード入力欄にフォーカスを当てる
                Keyboard.Focus(textKeyword);
            };

            // Clearing Instance on Closed lets a later call create a new window.
            this.Closed += SearchWindow_Closed;
            this.Show();
        }

        void SearchWindow_StateChanged(object sender, EventArgs e)
        {

            MyDebug.WriteLine("SearchWindow_StateChangedv {0}", WindowState.ToString());
            // On return to normal state, the window is placed at the position computed in
            // borderTitle_MouseMove.
            if (WindowState == WindowState.Normal)
            {
                Left = RestoreBoundsCustom.Left;
                Top = RestoreBoundsCustom.Top;
            }
        }

        void borderTitle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            MyDebug.WriteLine("borderTitle_MouseLeftButtonUp");
            _mouseDownOnToolbar = false;
        }

        void borderTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            MyDebug.WriteLine("borderTitle_MouseLeftButtonDown");
            _mouseDownOnToolbar = true;
        }

        void borderTitle_MouseMove(object sender, MouseEventArgs e) {
            // Only the first move after a title press acts; the flag is cleared at once, so one
            // press starts one drag.
            if (_mouseDownOnToolbar) {
                MyDebug.WriteLine("borderTitle_MouseMove");
                // Mouse capture is released before DragMove takes over the drag.
                Mouse.Capture(null);
                _mouseDownOnToolbar = false;
                if (WindowState == WindowState.Maximized) {
                    try {
                        Window w = this;

                        //ドラッグ開始位置にあったウインドウ位置に修正。
                        Point posClick = e.GetPosition(w);
                        Point posScreenClick = new Point(posClick.X + w.Left, posClick.Y + w.Top);
                        System.Windows.Rect backupInfo = RestoreBounds;
                        // Keeps the cursor at the same relative spot in the restored window: a
                        // click at X 960 in a 1920-wide maximized window with an 800-wide restore
                        // size gives ratioX 400, so the left edge goes 400 left of the cursor.
                        double ratioX = posClick.X * backupInfo.Width / w.ActualWidth;
                        double ratioY = posClick.Y * backupInfo.Height / w.ActualHeight;
                        double XPos = posScreenClick.X - ratioX;
                        double YPos = posScreenClick.Y - ratioY;

                        RestoreBoundsCustom = new System.Windows.Rect(XPos, YPos,
                            backupInfo.Width, backupInfo.Height);

                        // Switching to Normal raises StateChanged, which moves the window to
                        // RestoreBoundsCustom.
                        WindowState = WindowState.Normal;

                    } catch (Exception ex) {
                        MyDebug.WriteLine(ex);
                    }

                }

                try {
                    // DragMove throws InvalidOperationException when the left button is no longer
                    // down; that case is ignored.
                    DragMove();
                } catch (System.InvalidOperationException) {
                    // たまにマウスドラッグできなくなる問題の対処
                }
            }
        }

        void SearchWindow_Closed(object sender, EventArgs e) {
            // Lets the static handle and CloseSearchWindow tell that no window is open.
            SearchWindow.Instance = null;
        }

        public void SetKeyword(String keyword) {
            textKeyword.Text = keyword;
        }

        public void SetNotebook(String notebookGuid) {
            NotebookCache nc;

            // An unknown guid leaves every item as it is. A match checks the item whose Tag equals
            // the guid, which raises Notebooks_Checked; the "all notebooks" item has no Tag and is
            // skipped.
            if (_cache.TryGetNotebookFromGuid(notebookGuid, out nc)) {
                string notebook = NotebookQuery(nc);

                foreach (MultiSelectionTreeViewItem item in treeNotebooks.Items) {
                    if (item.Tag != null) {
                        string guid = item.Tag as string;
                        if (guid.Equals(notebookGuid)) {
                            item.IsChecked = true;
                            break;
                        }
                    }
                }
            }

            // Expanded in every case, which also runs Treeview_Expanded.
            treeNotebooks.IsExpanded = true;
        }


        public static void CloseSearchWindow() {
            // Closing raises SearchWindow_Closing and SearchWindow_Closed, which release the
            // worker and clear Instance.
            if (SearchWindow.Instance != null) {
                MyDebug.WriteLine("CloseSearchWindow");
                SearchWindow.Instance.Close();
            }
        }
    }
}
