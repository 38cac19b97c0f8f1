/*
 * Provides the application's own dialog window, used both as a modal message box and as a host for
 * arbitrary content. It implements IBulletinBoardChildWindowHost so hosted controls can toggle its
 * buttons and open nested windows. Each static Show helper builds a new window owned by the main
 * window and centered on it, sets up the message area or content, then calls ShowChildWindow.
 * ShowChildWindow lays out the buttons and title in PrepareChildWindow and blocks in the modal
 * ShowDialog. The standard buttons close the window through CloseChildWindow, which records Result
 * before closing, and the helper returns that Result afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using BulletinBoard.Gadget;

namespace BulletinBoard
{
    public partial class BulletinBoardChildWindow : IBulletinBoardChildWindowHost
    {
        /// <summary>
        /// Content element currently shown: the caller's element, or gridMessageBox for message
        /// boxes.
        /// </summary>
        private FrameworkElement _content;

        internal BulletinBoardChildWindow()
        {
            InitializeComponent();

            // Cancel is the default, so a window closed without any of the standard result buttons
            // reports Cancel.
            Result = ChildWindowResult.Cancel;

            buttonClose.Click += new System.Windows.RoutedEventHandler(buttonClose_Click);
            buttonOk.Click += new System.Windows.RoutedEventHandler(buttonOk_Click);
            buttonCancel.Click += new System.Windows.RoutedEventHandler(buttonCancel_Click);
            buttonYes.Click += new System.Windows.RoutedEventHandler(buttonYes_Click);
            buttonNo.Click += new System.Windows.RoutedEventHandler(buttonNo_Click);

            // Lets the user drag the window by its title border or title text.
            this.borderTitle.MouseLeftButtonDown += (sender, e) => { DragMove(); };
            this.textTitle.MouseLeftButtonDown += (sender, e) => { DragMove(); };
            // Keeps the window inside the screen work area once its window handle has been
            // created.
            this.SourceInitialized += new EventHandler(BulletinBoardChildWindow_SourceInitialized);
            // The close button's IsActive follows window activation and deactivation.
            Activated += (sender, e) => { buttonClose.IsActive = true; };
            Deactivated += (sender, e) =>
            {
                buttonClose.IsActive = false;
            };
        }

        /// <summary>
        /// Shifts the window so its edges fall inside the work area. Example: a work area from 0 to
        /// 1920 and a window at Left -50 gives dx 50, moving it to Left 0. A window at Left 1700
        /// with width 400 has Right 2100, so dx is -180 and Left becomes 1520. A window at -50 with
        /// width 2000 gets both corrections, 50 - 30 = 20.
        /// </summary>
        private void BulletinBoardChildWindow_SourceInitialized(object sender, EventArgs e)
        {
            Rect workarea = ResizeBoard.GetWorkArea();
            Rect myRect = new Rect(this.Left, this.Top, this.ActualWidth, this.ActualHeight);
            double dx = 0;
            double dy = 0;
            if (myRect.X < workarea.X)
            {
                dx += workarea.X - myRect.X;
            }
            if (myRect.Y < workarea.Y)
            {
                dy += workarea.Y - myRect.Y;
            }
            if( workarea.Right < myRect.Right )
            {
                dx += workarea.Right - myRect.Right;
            }
            if( workarea.Bottom < myRect.Bottom )
            {
                dy += (workarea.Bottom - myRect.Bottom);
            }

            MyDebug.WriteLine(
                    "Point [{0}], workarea [{1}], offset {2}, {3}"
                    ,myRect
                    ,workarea
                    ,dx
                    ,dy
                    );
            // The position is only written when an offset is nonzero.
            if (0 != dx)
            {
                this.Left += dx;
            }
            if (0 != dy)
            {
                this.Top += dy;
            }
        }

        void buttonClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CloseChildWindow(ChildWindowResult.Cancel);
        }

        void buttonNo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CloseChildWindow(ChildWindowResult.No);
        }

        void buttonYes_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CloseChildWindow(ChildWindowResult.Yes);
        }

        void buttonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CloseChildWindow(ChildWindowResult.Cancel);
        }

        void buttonOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CloseChildWindow(ChildWindowResult.OK);
        }

        /// <summary>
        /// Shows text with one of four icons; any other MessageBoxImage value leaves the icon
        /// untouched. Returns the clicked button's result, or Cancel when the window is closed any
        /// other way.
        /// </summary>
        public static ChildWindowResult ShowMessageBox(string content, string title, ChildWindowButton button, System.Windows.MessageBoxImage icon)
        {
            BulletinBoardChildWindow dlg = new BulletinBoardChildWindow();
            dlg.Owner = LocalApp.GetMainWindow();
            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            dlg.gridMessageBox.Visibility = System.Windows.Visibility.Visible;
            dlg.textMessageBox.Text = content;
            // Message boxes swap the normal background bg for bgMessageBox.
            dlg.bg.Visibility = System.Windows.Visibility.Hidden;
            dlg.bgMessageBox.Visibility = System.Windows.Visibility.Visible;

            switch (icon)
            {
                case System.Windows.MessageBoxImage.Error:
                    dlg.imageMessageBox.Visibility = System.Windows.Visibility.Visible;
                    dlg.imageMessageBox.Source = (BitmapImage)System.Windows.Application.Current.FindResource("errorMessageImage");
                    break;
                case System.Windows.MessageBoxImage.Warning:
                    dlg.imageMessageBox.Visibility = System.Windows.Visibility.Visible;
                    dlg.imageMessageBox.Source = (BitmapImage)System.Windows.Application.Current.FindResource("warningMessageImage");
                    break;
                case System.Windows.MessageBoxImage.Information:
                    dlg.imageMessageBox.Visibility = System.Windows.Visibility.Visible;
                    dlg.imageMessageBox.Source = (BitmapImage)System.Windows.Application.Current.FindResource("infoMessageImage");
                    break;
                case System.Windows.MessageBoxImage.Question:
                    dlg.imageMessageBox.Visibility = System.Windows.Visibility.Visible;
                    dlg.imageMessageBox.Source = (BitmapImage)System.Windows.Application.Current.FindResource("questionMessageImage");
                    break;
            }

            dlg.ShowChildWindow(null, title, button);
            return dlg.Result;
        }

        /// <summary>
        /// Same layout as ShowMessageBox, always with the error icon and an OK button only.
        /// </summary>
        public static ChildWindowResult ShowErrorMessageBox(string content, string title, string detail)
        {
            BulletinBoardChildWindow dlg = new BulletinBoardChildWindow();
            dlg.Owner = LocalApp.GetMainWindow();
            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            dlg.gridMessageBox.Visibility = System.Windows.Visibility.Visible;
            dlg.textMessageBox.Text = content;
            dlg.bg.Visibility = System.Windows.Visibility.Hidden;
            dlg.bgMessageBox.Visibility = System.Windows.Visibility.Visible;
            dlg.imageMessageBox.Visibility = System.Windows.Visibility.Visible;
            dlg.imageMessageBox.Source = (BitmapImage)System.Windows.Application.Current.FindResource("errorMessageImage");
            dlg.ShowChildWindow(null, title, ChildWindowButton.OK);
            return dlg.Result;
        }

        /// <summary>
        /// Shows one button per caption and returns the index of the clicked caption, or -1 when
        /// the window closes any other way, such as through the close button.
        /// </summary>
        public static int ShowCustomMessageBox(string content, string title, string[] buttons )
        {
            BulletinBoardChildWindow dlg = new BulletinBoardChildWindow();
            dlg.Owner = LocalApp.GetMainWindow();
            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            dlg.gridMessageBox.Visibility = System.Windows.Visibility.Visible;
            dlg.textMessageBox.Text = content;
            dlg.bg.Visibility = System.Windows.Visibility.Hidden;
            dlg.bgMessageBox.Visibility = System.Windows.Visibility.Visible;

            int result = -1;

            for (int i = 0; i < buttons.Length; i++)
            {
                // A copy per iteration is needed because the for loop's i is a single variable;
                // lambdas capturing it would all see buttons.Length after the loop.
                int btnIndex = i;
                var button = new System.Windows.Controls.Button() { Content = buttons[i] };
                button.Click += (sender, e) =>
                    {
                        result = btnIndex;
                        dlg.Close();
                    };
                // Inserting at index i keeps the captions in array order, ahead of any children
                // panelButtons already has.
                dlg.panelButtons.Children.Insert(btnIndex, button);
            }
            
            // None hides the standard result buttons, so only the custom ones act.
            dlg.ShowChildWindow(null, title, ChildWindowButton.None);
            return result;
        }

        /// <summary>
        /// Hosts a caller's element as the window content; while shown, the element can use the
        /// IBulletinBoardChildWindowHost methods.
        /// </summary>
        public static ChildWindowResult ShowDialog(System.Windows.FrameworkElement content, string title, ChildWindowButton button)
        {
            BulletinBoardChildWindow dlg = new BulletinBoardChildWindow();
            dlg.Owner = LocalApp.GetMainWindow();
            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            dlg.ShowChildWindow(content, title, button);
            return dlg.Result;
        }

        /// <summary>
        /// Moves each button out of its current panel, since an element can belong to only one
        /// parent, and inserts them at the front of panelButtons in list order.
        /// </summary>
        public void SetFooterButtons(List<Button> footerButtons)
        {
            int i = 0;
            foreach (Button footerButton in footerButtons)
            {
                Panel parentPanel = footerButton.Parent as Panel;
                if (parentPanel != null)
                {
                    parentPanel.Children.Remove(footerButton);
                }
                panelButtons.Children.Insert(i, footerButton);
				++i;
            }
        }

        /// <summary>
        /// Modal entry point that throws if the window is already visible. Result is returned after
        /// ShowDialog returns, that is, once the window has closed.
        /// </summary>
        public ChildWindowResult ShowChildWindow(FrameworkElement content, string title, ChildWindowButton button)
        {            
            if (IsVisible)
            {
                throw new System.InvalidOperationException("ShowChildWindow: already shown");
            }

            PrepareChildWindow(content, title, button);
            ShowDialog();

            return Result;
        }

        /// <summary>
        /// Each ChildWindowButton value maps to a set of visible buttons. OK, OKCancel and YesNo
        /// also mark a default button that Enter activates and give it focus.
        /// </summary>
        private void PrepareChildWindow(FrameworkElement content, string title, ChildWindowButton button)
        {
            // Perpare buttons
            if (button == ChildWindowButton.None)
            {
                // None hides the four buttons but does not change gridButtons' visibility.
                buttonOk.Visibility = System.Windows.Visibility.Hidden;
                buttonCancel.Visibility = System.Windows.Visibility.Hidden;
                buttonYes.Visibility = System.Windows.Visibility.Hidden;
                buttonNo.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                gridButtons.Visibility = System.Windows.Visibility.Visible;
                if (button == ChildWindowButton.OK)
                {
                    buttonOk.Visibility = System.Windows.Visibility.Visible;
                    buttonCancel.Visibility = System.Windows.Visibility.Hidden;
                    buttonYes.Visibility = System.Windows.Visibility.Hidden;
                    buttonNo.Visibility = System.Windows.Visibility.Hidden;
                    SetDefaultButton(buttonOk);
                }
                else if (button == ChildWindowButton.OKCancel)
                {
                    buttonOk.Visibility = System.Windows.Visibility.Visible;
                    buttonCancel.Visibility = System.Windows.Visibility.Visible;
                    buttonYes.Visibility = System.Windows.Visibility.Hidden;
                    buttonNo.Visibility = System.Windows.Visibility.Hidden;
                    SetDefaultButton(buttonOk);
                }
                else if (button == ChildWindowButton.YesNo)
                {
                    buttonOk.Visibility = System.Windows.Visibility.Hidden;
                    buttonCancel.Visibility = System.Windows.Visibility.Hidden;
                    buttonYes.Visibility = System.Windows.Visibility.Visible;
                    buttonNo.Visibility = System.Windows.Visibility.Visible;
                    // YesNo also hides the close button, leaving Yes and No as the buttons
                    // offered.
                    gridCloseButton.Visibility = System.Windows.Visibility.Hidden;
                    SetDefaultButton(buttonYes);
                }
                else if (button == ChildWindowButton.YesNoCancel)
                {
                    buttonOk.Visibility = System.Windows.Visibility.Hidden;
                    buttonCancel.Visibility = System.Windows.Visibility.Visible;
                    buttonYes.Visibility = System.Windows.Visibility.Visible;
                    buttonNo.Visibility = System.Windows.Visibility.Visible;
                }
                else if (button == ChildWindowButton.Cancel)
                {
                    buttonOk.Visibility = System.Windows.Visibility.Hidden;
                    buttonCancel.Visibility = System.Windows.Visibility.Visible;
                    buttonYes.Visibility = System.Windows.Visibility.Hidden;
                    buttonNo.Visibility = System.Windows.Visibility.Hidden;
                }                
            }
            // An empty title hides the title text and leaves the window's Title unchanged.
            if (string.IsNullOrEmpty(title))
            {
                textTitle.Visibility = Visibility.Hidden;
            }
            else
            {
                textTitle.Visibility = Visibility.Visible;
                textTitle.Text = title;
                Title = title;
            }

            // Prepare content
            if (content != null)
            {
                _content = content;
                _content.Margin = new System.Windows.Thickness(5);
                // Caller content goes into row 1 of the root grid with a margin of 5; a message
                // box keeps using gridMessageBox instead.
                Grid.SetRow(content, 1);
                root.Children.Add(content);
            }
            else
            {
                _content = gridMessageBox;
            }
        }

        /// <summary>
        /// Same preparation as ShowChildWindow, but it returns at once, so Result is only
        /// meaningful after the window closes.
        /// </summary>
        public void ShowChildWindowModeless(FrameworkElement content, string title, ChildWindowButton button)
        {
            if (IsVisible)
            {
                throw new System.InvalidOperationException("ShowChildWindow: already shown");
            }

            PrepareChildWindow(content, title, button);

            Show();
        }

        private void SetDefaultButton(Button button)
        {
            button.IsDefault = true;
            button.Focus();
        }

        public ChildWindowResult Result{ get; set; }

        /// <summary>
        /// Every standard button handler goes through here. Result is set before Close so
        /// ShowChildWindow returns it after the modal loop ends.
        /// </summary>
        public void CloseChildWindow(ChildWindowResult result)
        {
            Result = result;
            Close();
        }

        /// <summary>
        /// Maps a result value to its button and ignores any value without one. BoxNetOpenSetting
        /// uses this to keep OK disabled until a board is picked.
        /// </summary>
        public void EnableButton(ChildWindowResult button, bool enable)
        {
            switch (button)
            {
                case ChildWindowResult.OK:
                    buttonOk.IsEnabled = enable;
                    break;
                case ChildWindowResult.Cancel:
                    buttonCancel.IsEnabled = enable;
                    break;
                case ChildWindowResult.Yes:
                    buttonYes.IsEnabled = enable;
                    break;
                case ChildWindowResult.No:
                    buttonNo.IsEnabled = enable;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Creates a new window, not yet shown, owned by this one and centered on it, for content
        /// that needs its own nested dialog.
        /// </summary>
        public IBulletinBoardChildWindowHost GetChildWindowHost()
        {
            return new BulletinBoardChildWindow()
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
        }

        /// <summary>
        /// Forwards the interface event to Window.Loaded so hosted controls can wait until the
        /// window has loaded.
        /// </summary>
        event System.Windows.RoutedEventHandler IBulletinBoardChildWindowHost.Loaded
        {
            add { Loaded += value; }
            remove { Loaded -= value; }
        }
    }
}
