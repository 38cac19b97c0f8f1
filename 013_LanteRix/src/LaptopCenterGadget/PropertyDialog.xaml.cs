/*
 * Property window whose constructor loads the XAML layout and then creates six ListBoxItem objects
 * in a loop.
 */
using System.Windows;
using System.Windows.Controls;

namespace LaptopCenterGadget
{
    /// <summary>
    /// Interaction logic for PropertyDialog.xaml
    /// </summary>

    public partial class PropertyDialog : Window
    {
        public PropertyDialog(LaptopCenterGadget obj)
        {
            InitializeComponent();
            for (int i = 0; i < 6; i++)
            {
                ListBoxItem item = new ListBoxItem();
            }
        }
    }
}
