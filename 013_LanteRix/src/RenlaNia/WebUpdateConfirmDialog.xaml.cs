/*
 * WPF user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;
using System.Windows;

namespace RenlaNia
{
    public partial class WebUpdateConfirmDialog : UserControl
    {
        public WebUpdateConfirmDialog()
        {
            InitializeComponent();
        }
    }
}
