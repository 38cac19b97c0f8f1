/*
 * Shows application message boxes through the app's own child-window dialog instead of the system
 * MessageBox. The resource-key overloads look up their text with App.GetResourceString and pass it
 * to MessageBox with a null caption. MessageBox translates the WPF button set into
 * ChildWindowButton, shows the dialog through App.InvokeUiThread, and maps the ChildWindowResult
 * back to a MessageBoxResult. The UiThread variants wrap the same call in one more InvokeUiThread
 * and start from Cancel as the fallback result.
 */
using BulletinBoard.Gadget;
using System.Windows;

namespace BulletinBoard
{
    // 通常のアプリケーションのメッセージ表示用ユーティリティメソッド
    public class AppMessage
    {
        // メッセージボックスを表示する
        // 引数resoruceIdはResourceのキー名を入れる
        public static MessageBoxResult AppMessageBox(string resoruceId, MessageBoxButton button)
        {
            // The short overload shows no icon.
            return AppMessageBox(resoruceId, button, MessageBoxImage.None);
        }

        public static MessageBoxResult AppMessageBox(string resoruceId, MessageBoxButton button, MessageBoxImage icon)
        {
            // The resource key is resolved here, so what an unknown key shows depends on
            // App.GetResourceString.
            return MessageBox(App.GetResourceString(resoruceId), null, button, icon);
        }
        public static MessageBoxResult AppMessageBoxText(string text, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox(text, null, button, icon);
        }


        /// <summary>
        /// Converts the button set, shows the dialog, then converts the answer back.
        /// </summary>
        public static MessageBoxResult MessageBox(string text, string caption, MessageBoxButton button,
                    MessageBoxImage icon)
        {
            // A button value not matched below leaves ChildWindowButton.None.
            ChildWindowButton cwButton = ChildWindowButton.None;
            switch (button)
            {
                case MessageBoxButton.OK:
                    cwButton = ChildWindowButton.OK;
                    break;
                case MessageBoxButton.OKCancel:
                    cwButton = ChildWindowButton.OKCancel;
                    break;
                case MessageBoxButton.YesNo:
                    cwButton = ChildWindowButton.YesNo;
                    break;
                case MessageBoxButton.YesNoCancel:
                    cwButton = ChildWindowButton.YesNoCancel;
                    break;
            }

            ChildWindowResult cwResult = ChildWindowResult.None;
            // The delegate writes cwResult, and the switch below reads whatever value it holds
            // once InvokeUiThread returns; that is None if it was never assigned.
            App.InvokeUiThread(delegate()
            {
                cwResult = BulletinBoardChildWindow.ShowMessageBox(text, caption, cwButton, icon);
            });

            MessageBoxResult mbResult = MessageBoxResult.None;
            // Any result other than OK, Cancel, Yes or No, including None, becomes
            // MessageBoxResult.None.
            switch(cwResult)
            {
                case ChildWindowResult.OK:
                    mbResult = MessageBoxResult.OK;
                    break;
                case ChildWindowResult.Cancel:
                    mbResult = MessageBoxResult.Cancel;
                    break;
                case ChildWindowResult.Yes:
                    mbResult = MessageBoxResult.Yes;
                    break;
                case ChildWindowResult.No:
                    mbResult = MessageBoxResult.No;
                    break;
            }
            return mbResult;
        }

        // UIスレッドに表示させる。
        public static MessageBoxResult AppMessageBoxUiThread(string resoruceId, MessageBoxButton button)
        {
            // Cancel is returned if the delegate has not assigned result by the time
            // InvokeUiThread returns.
            MessageBoxResult result = MessageBoxResult.Cancel;
            App.InvokeUiThread(delegate()
            {
                result = AppMessageBox(resoruceId, button);
            });

            return result;
        }

        public static MessageBoxResult AppMessageBoxUiThread(string resoruceId, MessageBoxButton button, MessageBoxImage icon)
        {
            MessageBoxResult result = MessageBoxResult.Cancel;
            App.InvokeUiThread(delegate()
            {
                result = AppMessageBox(resoruceId, button, icon);
            });

            return result;
        }


    }
}
