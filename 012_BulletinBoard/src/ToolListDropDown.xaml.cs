using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard
{
	/// <summary>
	/// The frame of a drop-down tool list (the boards, the gadgets, the recycle bin, the Evernote
	/// menu) below its toolbar button: it takes the size of the list it holds.
	/// </summary>
	public partial class ToolListDropDown : UserControl
	{        
		public ToolListDropDown()
		{
			// Loads the markup; tabGrid, tabBorder and canvas stay null until then.
			this.InitializeComponent();            
		}

		public FrameworkElement ListContent
		{
			get { return canvas.Children.Count == 0 ? null : (FrameworkElement)canvas.Children[0]; }
		}

		public void SetContent(FrameworkElement content)
		{
			canvas.Children.Clear();
			if (content != null)
			{
				canvas.Children.Add(content);
				Adjust();
			}
		}

		/// <summary>
		/// Takes the size of the list again, e.g. after boards were removed from it.
		/// </summary>
		public void Adjust()
		{
			FrameworkElement content = ListContent;
			if (content == null)
			{
				return;
			}
			content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			canvas.Width = content.DesiredSize.Width;
			canvas.Height = content.DesiredSize.Height;
		}

		/// <summary>
		/// Takes the list out, so that it can be shown again elsewhere.
		/// </summary>
		public void RemoveContent()
		{
			canvas.Children.Clear();
		}
	}
}
