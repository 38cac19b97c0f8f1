/*
 * Code-behind for a WPF user control that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenlaNia
{
    /// <summary>
    /// WebUpdateConfirmDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class WebUpdateConfirmDialog : UserControl
    {
        public WebUpdateConfirmDialog()
        {
            InitializeComponent();
        }
    }
}
