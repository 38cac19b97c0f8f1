/*
 * WPF user control whose visual content is declared in its XAML; the code-behind only loads it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BulletinBoard
{
    /// <summary>
    ///ボード追加ボタンGUIクラスです
    /// </summary>
    public partial class AddBoardButtons : UserControl
    {
        public AddBoardButtons()
        {
            // Builds the XAML-declared elements; named children stay null until this call runs.
            InitializeComponent();
        }

    }
}
