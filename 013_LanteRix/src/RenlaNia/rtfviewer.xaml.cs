/*
 * A window whose constructor only loads its XAML; the mouse-leave handler for grid1 is empty, so
 * leaving that grid does nothing.
 */
using System.Windows;
using System.Windows.Input;

namespace RenlaNia
{
    /// <summary>
    /// Interaction logic for RTFViewer.xaml
    /// </summary>
    public partial class RTFViewer : Window
    {
        public RTFViewer()
        {
            this.InitializeComponent();
        }

        private void grid1_MouseLeave(object sender, MouseEventArgs e)
        {

        }
    }
}
