/*
 * A WPF user control whose constructor only builds its markup-defined content.
 */
namespace BulletinBoard {
    using System.Windows.Controls;

    /// <summary>
    /// HiddenBoardPreview
    /// </summary>
    public partial class HiddenBoardPreview : UserControl {

        public HiddenBoardPreview() {
            // Loads and connects the control's visual tree.
            InitializeComponent();
        }
    }
}
