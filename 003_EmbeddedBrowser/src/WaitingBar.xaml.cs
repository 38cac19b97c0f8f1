/*
 * Code-behind for a WPF window whose content is declared in its XAML.
 */
namespace EmbeddedBrowser {
    
    
    /// <summary>
    /// WaitingBar
    /// </summary>
    public partial class WaitingBar : System.Windows.Window {
        
        public WaitingBar() {
            InitializeComponent();
        }
    }
}
