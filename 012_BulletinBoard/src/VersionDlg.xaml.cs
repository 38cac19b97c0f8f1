/*
 * Dialog window that closes itself when a mouse button is pressed.
 */
using System.Windows;
using System.Windows.Input;

namespace BulletinBoard
{
	public partial class VersionDlg : Window
	{
		public VersionDlg()
		{
			InitializeComponent();
		}

		private void VersionInfoControl_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// The handler closes on any mouse button, since it never checks which one.
			Close();
		}
	}
}
