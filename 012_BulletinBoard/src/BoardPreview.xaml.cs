/*
 * Shows a labelled board thumbnail. The constructor stores the board and its cache flag and sets
 * the label, SetPreview swaps the preview element inside _grid, and ShowShareImage overlays a
 * centered share icon.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace BulletinBoard
{
	/// <summary>
	/// Interaction logic for BoardPreview.xaml
	/// </summary>
	public partial class BoardPreview : System.Windows.Controls.Border
	{
		/// <summary>
		/// The preview currently in _grid, kept so SetPreview can remove it before adding a
		/// replacement; null until the first call.
		/// </summary>
		private FrameworkElement _preview;

		public BoardPreview(Board board, bool isCache)
		{
			InitializeComponent();
			Board = board;
			IsCache = isCache;

			textName.Text = board.GetLabel();
		}

		public void ShowShareImage(double height)
		{
			// For converting a preview, use FindResource instead of _grid.FindResource method.
			Image shareImage = new Image();
			shareImage.Source = (BitmapImage)FindResource("shareImage");
			shareImage.HorizontalAlignment = HorizontalAlignment.Center;
			shareImage.VerticalAlignment = VerticalAlignment.Center;
			shareImage.Width  = height;
			shareImage.Height = height;
			_grid.Children.Add(shareImage);
			Panel.SetZIndex(shareImage, 10);
		}
		public Board Board { get; set; }
		public bool IsCache { get; set; }

		public void SetPreview(FrameworkElement preview)
		{
			if(_preview != null) _grid.Children.Remove(_preview);

			_preview = preview;
			_grid.Children.Add(_preview);

			// Raising boarder to z-index 20 keeps it above the preview and above the share image
			// at 10, whichever was added later.
			Panel.SetZIndex(boarder, 20);
		}
	}
}
