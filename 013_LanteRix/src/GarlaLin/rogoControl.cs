/*
 * UserControl with no logic of its own; the constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using BulletinBoard.GadgetV1;

namespace GarlaLin{
	/// <summary>
	/// rogoControl.xaml の相互作用ロジック
	/// </summary>
	public partial class rogoControl : UserControl {
        public rogoControl(){
			this.InitializeComponent();
			}
	}
}
