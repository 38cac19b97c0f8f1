/*
 * Code-behind for a context menu whose items all come from its XAML, loaded by
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;


namespace BulletinBoard.Clipping
{
    public partial class ClippingGadgetContextMenu : ContextMenu
    {
        public ClippingGadgetContextMenu()
        {
            InitializeComponent();
        }
    }
}
