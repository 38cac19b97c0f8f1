/*
 * WPF user control code-behind whose constructor just loads the XAML-declared layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace GarlaLin
{
    public partial class rogoControl : UserControl
    {
        public rogoControl()
        {
            // Named XAML elements are null until this runs.
            InitializeComponent();
        }
    }
}
