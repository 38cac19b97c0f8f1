/*
 * Uses a Window subclass only as a holder for content, title, size and buttons, and never displays
 * the window itself. Show and ShowDialog build a BulletinBoardChildWindow, copy the owner, startup
 * location and size settings into it, move this window's Content into it, and display it. The
 * child window's Loaded, Closing and Closed events are re-raised through `new` events on this
 * class. Footer buttons added with AddAdditionalButton are handed over only at show time, so they
 * must be added before showing. Close and Window act on the current child window, which exists
 * only between showing and closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard
{
    public class BulletinBoardDialog : System.Windows.Window
    {
        /// <summary>
        /// Null before the first show and again after the child window raises Closed.
        /// </summary>
        protected BulletinBoardChildWindow _childWindow;

        List<Button> _additionalButtons = new List<Button>();

        public void ShowDialog()
        {
            ShowInternal(true);
        }

        public void Show()
        {
            ShowInternal(false);
        }

        private void ShowInternal(bool dialog)
        {
            _childWindow = new BulletinBoardChildWindow();
            _childWindow.Owner = Owner;
            _childWindow.WindowStartupLocation = WindowStartupLocation;
            _childWindow.Width = this.Width;
            _childWindow.MinWidth = this.MinWidth;
            _childWindow.Height = this.Height;
            _childWindow.MinHeight = this.MinHeight;
            _childWindow.SizeToContent = SizeToContent;
            _childWindow.Loaded += new RoutedEventHandler(_childWindow_Loaded);
            _childWindow.Closed += new EventHandler(childWindow_Closed);
            _childWindow.Closing += new System.ComponentModel.CancelEventHandler(childWindow_Closing);

            // Content is detached before it is passed on because a WPF element can have only one
            // logical parent. A second show finds Content already null.
            FrameworkElement content = (FrameworkElement)Content;
            Content = null;

            _childWindow.SetFooterButtons(_additionalButtons);

            // With dialog true, ShowChildWindow is called. Otherwise ShowChildWindowModeless is
            // called. Both receive the OK button choice.
            if (dialog)
                _childWindow.ShowChildWindow(content, Title, BulletinBoard.Gadget.ChildWindowButton.OK);
            else
                _childWindow.ShowChildWindowModeless(content, Title, BulletinBoard.Gadget.ChildWindowButton.OK);
        }

        private void childWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The child window is passed through as the sender, while Loaded and Closed report
            // this dialog as the sender.
            if (Closing != null)
                Closing(sender, e);
        }

        private void _childWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (Loaded != null)
                Loaded(this, e);
        }

        public void AddAdditionalButton(System.Windows.Controls.Button button)
        {
            _additionalButtons.Add(button);
        }

        private void childWindow_Closed(object sender, EventArgs e)
        {
            if (Closed != null)
                Closed(this, e);
            // Clearing the reference makes a later Close do nothing and makes Window return null.
            if (_childWindow != null)
                _childWindow = null;
        }

        /// <summary>
        /// These hide the Window events of the same names. Only subscribers that reach them through
        /// a BulletinBoardDialog-typed reference receive the forwarded events.
        /// </summary>
        public new event EventHandler Closed;
        public new event RoutedEventHandler Loaded;
        public new event System.ComponentModel.CancelEventHandler Closing;

        public void Close()
        {
            if (_childWindow != null)
                _childWindow.Close();
        }

        public System.Windows.Window Window
        {
            get { return _childWindow; }
        }
    }
}
