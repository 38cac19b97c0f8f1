using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace BulletinBoard.Gadget
{
	/// <summary>
	/// The file gadget: the thumbnail or icon of a file, folder or link pinned to a board.
	/// SCAFFOLDING: declarations only, to be written for real (issue 7).
	/// </summary>
	partial class FileGadget : UserControl, IGadget, IPreviewable
	{
		public FileGadget(IShellFile file, string thumbPath, string iconPath, IGadgetStorage storage, double width, double height) { throw new NotImplementedException("scaffold"); }
		public FileGadget(Image image, IShellFile file, string cachePath, string cacheIconPath,
		                  string displayName, bool isIcon, bool isFolder, IGadgetStorage storage) { throw new NotImplementedException("scaffold"); }

		public static bool CanTrim(BitmapSource bitmap, int margin) { throw new NotImplementedException("scaffold"); }
		public static void SaveBitmapSource(BitmapSource bitmap, string fileName, IGadgetStorage storage) { throw new NotImplementedException("scaffold"); }
		public static BitmapSource CreateBitmapSoruceFromFile(string fileName, IGadgetStorage storage) { throw new NotImplementedException("scaffold"); }
		public static bool IsImageFileExtension(string path) { throw new NotImplementedException("scaffold"); }

		public bool IsRelative { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public bool IsCopy { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public bool IsCapturedPreview { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public void UpdateImage(ImageSource source) { throw new NotImplementedException("scaffold"); }

		// IGadget
		public FrameworkElement GetFrameworkElement() { throw new NotImplementedException("scaffold"); }
		public string GetGadgetClassName() { throw new NotImplementedException("scaffold"); }
		public void OnDoubleClick(Point pointOnGadget) { throw new NotImplementedException("scaffold"); }
		public bool IsWidthResizable() { throw new NotImplementedException("scaffold"); }
		public bool IsHeightResizable() { throw new NotImplementedException("scaffold"); }
		public ResizeType IsResizable() { throw new NotImplementedException("scaffold"); }
		public bool IsRotatable() { throw new NotImplementedException("scaffold"); }
		public bool HasTooltip() { throw new NotImplementedException("scaffold"); }
		public string GetTooltipText() { throw new NotImplementedException("scaffold"); }
		public bool IsDraggable(Point pointOnGadget) { throw new NotImplementedException("scaffold"); }
		public bool IsSerializable() { throw new NotImplementedException("scaffold"); }
		public void Serialize(XElement xmlElement, IGadgetStorage storage) { throw new NotImplementedException("scaffold"); }
		public void OnPinned(IBulletinBoard board) { throw new NotImplementedException("scaffold"); }
		public void OnUnpinned() { throw new NotImplementedException("scaffold"); }
		public void OnDestroy() { throw new NotImplementedException("scaffold"); }
		public Size GetSize() { throw new NotImplementedException("scaffold"); }
		public void SetSize(Size size, ResizeEdge edge) { throw new NotImplementedException("scaffold"); }
		public string GetDescription() { throw new NotImplementedException("scaffold"); }

		// IPreviewable
		public PreviewParam GetPreviewParam() { throw new NotImplementedException("scaffold"); }
		public ImageSource GetIconImageSource() { throw new NotImplementedException("scaffold"); }
	}
}
