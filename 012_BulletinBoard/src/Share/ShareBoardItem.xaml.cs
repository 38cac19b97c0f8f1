/*
 * List entry for a shared board: it shows the board's name and an open marker whose visibility is
 * the IsOpen state.
 */
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard.Share
{
    /// <summary>
    /// ShareBoardItem.xaml の相互作用ロジック
    /// </summary>
    public partial class ShareBoardItem : UserControl
    {
        public ShareBoardItem(string name, bool isOpen)
        {
            InitializeComponent();
            this.BoardName = name;
            this.IsOpen = isOpen;
        }

        public string BoardName
        {
            get
            {
                return boardName.Text;
            }
            set
            {
                boardName.Text = value;
            }
        }

        public bool IsOpen
        {
            get
            {
                return (open.Visibility == Visibility.Visible);
            }
            set
            {
                // Collapsed rather than Hidden, so a closed board's marker takes no layout space.
                if (value)
                {
                    open.Visibility = Visibility.Visible;
                }
                else
                {
                    open.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
