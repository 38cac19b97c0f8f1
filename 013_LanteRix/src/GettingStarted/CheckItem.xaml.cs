/*
 * Row control that forwards its label click, delete click and checkbox change to the owning
 * GettingStarted object, each tagged with the id the row was built with.
 */
using System.Windows;
using System.Windows.Controls;

namespace GettingStarted
{
	/// <summary>
	/// CheckItem.xaml の相互作用ロジック
	/// </summary>
	public partial class CheckItem : UserControl
	{
		private GettingStarted _gs;
		private int _id;

		public CheckItem(GettingStarted gs, int id) {
			this.InitializeComponent();
			_gs = gs;
			_id = id;
		}

		private void label1_Click(object sender, RoutedEventArgs e) {
			_gs.NotifyClick(_id);
		}

		private void deleteButton_Click(object sender, RoutedEventArgs e) {
			_gs.NotifyDelete(_id);
		}

		private void checkBox1_Checked(object sender, RoutedEventArgs e) {
			// A null (indeterminate) IsChecked is reported as false.
			if (checkBox1.IsChecked == true)
				_gs.NotifyCheck(_id, true);
			else
				_gs.NotifyCheck(_id, false);
		}
	}
}
