/*
 * Code-behind for a WPF user control whose layout is defined in its XAML markup.
 */
namespace EmbeddedBrowser {
    
    
    /// <summary>
    /// FullScreenButtonControl
    /// </summary>
    public partial class FullScreenButtonControl : System.Windows.Controls.UserControl {
        
        public FullScreenButtonControl() {
            // Builds the control's content from that XAML.
            InitializeComponent();
        }
    }
}
