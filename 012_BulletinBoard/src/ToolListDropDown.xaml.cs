using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard
{
	public partial class ToolListDropDown : UserControl
	{        
		public ToolListDropDown()
		{
			// Loads the markup; tabGrid, tabBorder and canvas stay null until then.
			this.InitializeComponent();            
		}
	}
}
