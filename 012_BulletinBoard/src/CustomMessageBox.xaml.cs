/*
 * Shows a modal dialog with a message and one button per caller-supplied caption, then returns the
 * index of the button that closed it. Show builds the buttons, blocks in ShowDialog, then reads
 * _result, which button_Click sets just before closing; ShowFromResoruce only turns resource keys
 * into strings before calling Show.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard
{
	/// <summary>
	/// messageパラメータで指定した文字列から結果ダイアログを生成.
	/// 結果で表示するボタン数を可変にできる.
	/// ウィンドウの外観とかは何も変えていない.
	/// </summary>
	public partial class CustomMessageBox : Window
	{
		/// <summary>
		/// Stays -1 when the dialog is closed without a button, for example from the title bar.
		/// </summary>
		private int _result = -1;

		public CustomMessageBox()
		{
			InitializeComponent();
		}

		
		/// <summary>
		/// buttonsがダイアログに生成されるボタン。
		/// </summary>
		/// <returns>指定したボタンの配列のインデックス。指定したボタンで閉じなかったら -1.</returns>
		public int Show(Window owner, string title, string message, string[] buttons)
		{
			this.Owner = owner;
			this.Title = title;
			this.message.Text = message;
			for (int i = 0; i < buttons.Length; ++i)
			{
				Button button = new Button();
				button.Content = buttons[i];
				// The Tag holds the caption's index, so button_Click yields 0 for the first
				// caption, 1 for the second, and so on.
				button.Tag = i;
				button.Click += new RoutedEventHandler(this.button_Click);
				this.buttonPanel.Children.Add(button);
			}
			this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			this.ShowDialog();
			return _result;
		}

		public int ShowFromResoruce(Window owner, string titleKey, string messageKey, string[] buttonsKey)
		{
			string title = App.GetResourceString(titleKey);
			string message = App.GetResourceString(messageKey);
			string[] buttons = new string[buttonsKey.Length];
			for (int i = 0; i < buttonsKey.Length; ++i)
			{
				buttons[i] = App.GetResourceString(buttonsKey[i]);
			}
			return Show(owner, title, message, buttons);
		}
		
		private void button_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Button button = (Button) sender;
				_result = (int) button.Tag;
			}
			catch(Exception ex) {
				MyDebug.WriteLine(ex);
			}
			Close();
		}
	}
}
