/*
 * Code-behind for a WPF window that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace LanteRix.RenlaNia
{
    /// <summary>
    /// textToolTip.xaml の相互作用ロジック
    /// </summary>
    public partial class textToolTip : Window
    {
        public textToolTip()
        {
            InitializeComponent();
        }
    }
}
