/*
 * WPF user control that shows a board's label text beside an Evernote icon, and colours the icon,
 * background and tooltips to show how the board is shared. Initialize must run before
 * UpdateShareButton, because it stores the gadget's cache and notebook and creates the ToolTip
 * objects that UpdateShareButton later casts and fills. Any exception during an update is written
 * to debug output and swallowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BulletinBoard.EvernoteBoard
{
    /// <summary>
    /// EvernoteBoardLabel.xaml の相互作用ロジック
    /// </summary>
    public partial class EvernoteBoardLabel : System.Windows.Controls.UserControl
    {
        EvernoteLib.EvernoteCache _cache;
        EvernoteLib.NotebookCache _notebook;
        EvernoteBoardGadget _gadget;

        public EvernoteBoardLabel()
        {
            InitializeComponent();
        }

        #region 初期化

        /// <summary>
        /// Only references are kept here, so UpdateShareButton reads the sharing state of the
        /// gadget's cache and notebook at the time it is called.
        /// </summary>
        public void Initialize(EvernoteBoardGadget gadget)
        {
            _gadget = gadget;
            _cache = gadget.EvernoteCache;
            _notebook = gadget.Notebook;

            imageEvernote.ToolTip = new System.Windows.Controls.ToolTip();
            textBox.ToolTip = new System.Windows.Controls.ToolTip();
        }

        #endregion

        #region 表示ラベルの制御

        /// <summary>
        /// No separate field backs the label, so the text box's current content is the only source
        /// of the value.
        /// </summary>
        public string Label
        {
            get
            {
                return textBox.Text;
            }
            set
            {
                textBox.Text = value;
            }
        }

        public void UpdateShareButton()
        {
            try
            {
                // デフォルトのシェアボタン
                string tooltip = Label;

                // A shared cache shows the owner's username in the tooltip, and a modifiable or
                // view-only icon chosen by IsModifiable; otherwise the notebook's own
                // shared-notebook list decides the look.
                if (_cache.IsShared)
                {
                    // 共有中
                    // ツールチップ
                    if (_cache.IsModifiable)
                    {
                        tooltip = String.Format(App.GetResourceString("SHARED_MODIFIABLE_TOOLTIP"), _cache.Username);
                        imageEvernote.Source = (System.Windows.Media.Imaging.BitmapSource)FindResource("evernoteShareImage");
                    }
                    else
                    {
                        tooltip = String.Format(App.GetResourceString("SHARED_VIEW_TOOLTIP"), _cache.Username);
                        imageEvernote.Source = (System.Windows.Media.Imaging.BitmapSource)FindResource("evernoteShareViewImage");
                    }
                    // 既に共有済みの表示に変更
                    bg1.Fill = (Brush)FindResource("brushShare");
                }
                else
                {
                    var snlist = _cache.SharedNotebookFromNotebook(_notebook);
                    // An empty list falls to the not-shared tooltip and plain icon; both branches
                    // under this else use the normal background brush, even when the notebook is
                    // shared with others.
                    if ( 0 < snlist.Count )
                    {
                        string format = App.GetResourceString("SHARED_BOARD_TOOLTIP");
                        foreach (var sn in snlist)
                        {
                            // Each recipient's email is appended on its own indented line below
                            // the resource text.
                            format += "\n " + sn.Email;
                        }
                        tooltip = format;
                        imageEvernote.Source = (System.Windows.Media.Imaging.BitmapSource)FindResource("evernoteShareImage");
                    }
                    else
                    {
                        // 未共有
                        // ツールチップ
                        tooltip = App.GetResourceString("NOT_SHARED_BOARD_TOOLTIP");
                        imageEvernote.Source = (System.Windows.Media.Imaging.BitmapSource)FindResource("evernoteImage48");
                    }
                    // 未共有の表示に変更
                    bg1.Fill = (Brush)FindResource("brushNormal");
                }
                ((System.Windows.Controls.ToolTip)imageEvernote.ToolTip).Content = tooltip;
                ((System.Windows.Controls.ToolTip)textBox.ToolTip).Content = tooltip;
            }
            catch (Exception exception)
            {
                // Changes made before the failure, such as a new icon, remain in place, while
                // later steps like the tooltip content are skipped.
                global::MyDebug.WriteLine(exception);
            }
        }

        #endregion
    }
}
