using System.Windows;
using System.Windows.Controls;

namespace LanteRix.RenlaNia
{
    /// <summary>
    /// Interaction logic for textToolTip.xaml
    /// </summary>
    public partial class textToolTip : Window
    {
        /// <summary>
        /// Named elements from the XAML are null until InitializeComponent runs.
        /// </summary>
        public textToolTip()
        {
            InitializeComponent();
        }
    }
}
