using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using BulletinBoard.Share;
using BulletinBoard.XmlSpec;

namespace BulletinBoard.Gadget
{
	/// <summary>
	/// The file gadget: the thumbnail or icon of a file, folder or link pinned to a board. The
	/// images are cached in the gadget storage (thumbnail, icon), so a board loads without asking
	/// the shell again. On a shared board the file itself is copied into the storage (IsCopy) and
	/// opened through a local copy that the sync writes back.
	/// </summary>
	partial class FileGadget : UserControl, IGadget, IGadget2, IPreviewable, IGadgetContextMenu, IGadgetConvertToNote
	{
		/// <summary>
		/// One preview size for every file gadget; the preview window writes a resized size back.
		/// </summary>
		static PreviewSize _previewSize = new PreviewSize(400, 300);

		/// <summary>
		/// The formats GDI+ reads (the image preview and the image thumbnails are made with it).
		/// </summary>
		static readonly string[] IMAGE_EXTENSIONS = { ".bmp", ".gif", ".jpg", ".jpeg", ".jpe", ".png", ".tif", ".tiff" };

		IShellFile _shellFile;
		IGadgetStorage _storage;
		IBulletinBoard _board;
		string _displayName;
		bool _isIcon;
		bool _isFolder;
		/// <summary>
		/// The image shown (thumbnail or icon), the icon, and the name a thumbnail is saved under
		/// (for a gadget read back as an icon, chosen when a preview is captured).
		/// </summary>
		string _cachePath;
		string _cacheIconPath;
		string _thumbnailPath;
		/// <summary>
		/// Image files only: the thumbnail is rebuilt from the file when the gadget grows or shrinks.
		/// </summary>
		ImageThumbnailBuilder _thumbnailBuilder;

		Image _image;
		TextBlock _nameText;
		FileGadgetContextMenu _contextMenu;

		/// <summary>
		/// New gadget: asks the shell for the icon and the thumbnail and caches both in the storage.
		/// Throws when neither could be made (the factory then gives no gadget).
		/// </summary>
		public FileGadget(IShellFile file, string thumbPath, string iconPath, IGadgetStorage storage, double width, double height)
		{
			_storage = storage;
			_shellFile = ToShellFileLink(file, storage);
			IsRelative = _shellFile is ShellFileLink;
			_thumbnailPath = thumbPath;
			_shellFile.GetShellItemInfo(out _displayName, out _isFolder);

			bool isImage = !_isFolder && _shellFile.IsFilePath && IsImageFileExtension(_shellFile.FilePath);
			bool iconSaved;
			bool thumbnailSaved;
			new FileImageExtractorThread().CreateCache(_shellFile, !_isFolder && !isImage,
				out iconSaved, out thumbnailSaved, storage, iconPath, thumbPath);
			if (iconSaved)
			{
				_cacheIconPath = iconPath;
			}

			ImageSource source = null;
			if (isImage)
			{
				try
				{
					_thumbnailBuilder = new ImageThumbnailBuilder(_shellFile.FilePath, true);
					source = _thumbnailBuilder.GetThumbnailBitmapSource(width, height);
					SaveThumbnailCache();
					thumbnailSaved = true;
				}
				catch (Exception ex)
				{
					// An image GDI+ cannot read is shown by its icon.
					MyDebug.WriteLine(ex);
					_thumbnailBuilder = null;
					source = null;
				}
			}

			if (thumbnailSaved)
			{
				_cachePath = thumbPath;
				_isIcon = false;
			}
			else if (iconSaved)
			{
				_cachePath = iconPath;
				_isIcon = true;
			}
			else
			{
				MyDebug.WriteLine("FileGadget: no image for [{0}]", _shellFile);
				throw new GadgetException();
			}

			InitializeElements(new Image());
			_image.Source = source ?? CreateBitmapSoruceFromFile(_cachePath, storage);

			// A thumbnail takes its own aspect within the default size; an icon keeps the default.
			Size size = new Size(width, height);
			if (!_isIcon && _image.Source != null)
			{
				size = WpfUtility.ShrinkToFit(new Size(_image.Source.Width, _image.Source.Height), size);
			}
			this.Width = size.Width;
			this.Height = size.Height;
		}

		/// <summary>
		/// Gadget read back from its cache (FileGadgetFactory.DeserializeCached); image holds the
		/// cached picture at the saved size.
		/// </summary>
		public FileGadget(Image image, IShellFile file, string cachePath, string cacheIconPath,
		                  string displayName, bool isIcon, bool isFolder, IGadgetStorage storage)
		{
			_storage = storage;
			_shellFile = file;
			_cachePath = cachePath;
			_cacheIconPath = cacheIconPath;
			_displayName = displayName;
			_isIcon = isIcon;
			_isFolder = isFolder;
			_thumbnailPath = isIcon ? null : cachePath;

			if (!isIcon && file.IsFilePath && IsImageFileExtension(file.FilePath))
			{
				_thumbnailBuilder = new ImageThumbnailBuilder(file.FilePath, true);
				// GDI+ reads the bitmap from the stream for as long as it lives, so it gets a copy.
				var cache = new MemoryStream();
				using (Stream s = storage.OpenRead(cachePath))
				{
					s.CopyTo(cache);
				}
				_thumbnailBuilder.LoadThumbnailCache(cache);
			}

			this.Width = image.Width;
			this.Height = image.Height;
			InitializeElements(image);
		}

		/// <summary>
		/// The image fills the gadget; an icon keeps its own size at most and shows the name below.
		/// </summary>
		void InitializeElements(Image image)
		{
			_image = image;
			_image.Width = double.NaN;
			_image.Height = double.NaN;
			_image.Stretch = Stretch.Uniform;

			_nameText = new TextBlock();
			_nameText.TextAlignment = TextAlignment.Center;
			_nameText.TextTrimming = TextTrimming.CharacterEllipsis;
			_nameText.HorizontalAlignment = HorizontalAlignment.Center;
			_nameText.Padding = new Thickness(4, 1, 4, 1);
			_nameText.Background = new SolidColorBrush(Color.FromArgb(0xC0, 0xFF, 0xFF, 0xFF));

			var grid = new Grid();
			grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
			Grid.SetRow(_image, 0);
			Grid.SetRow(_nameText, 1);
			grid.Children.Add(_image);
			grid.Children.Add(_nameText);
			this.Content = grid;

			UpdateLook();
		}

		void UpdateLook()
		{
			_image.StretchDirection = _isIcon ? StretchDirection.DownOnly : StretchDirection.Both;
			_nameText.Text = _displayName;
			_nameText.Visibility = _isIcon ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// A dropped shortcut is kept as a copy of the .lnk in the storage (ShellFileLink); when that
		/// fails the path stays, and Serialize marks it so the next load tries again.
		/// </summary>
		static IShellFile ToShellFileLink(IShellFile file, IGadgetStorage storage)
		{
			var shellFilePath = file as ShellFilePath;
			if (shellFilePath != null && IsLinkPath(shellFilePath.FilePath))
			{
				try
				{
					return new ShellFileLink(shellFilePath, storage);
				}
				catch (Exception ex)
				{
					MyDebug.WriteLine(ex);
				}
			}
			return file;
		}

		static bool IsLinkPath(string path)
		{
			return Utility.IsEqualIgnoreCase(Path.GetExtension(path), FileSpec.LINK_EXT);
		}

		#region Static helpers

		/// <summary>
		/// True when the outer margin pixels on every side are fully transparent, i.e. the picture
		/// would lose nothing if that frame were cut away. An image with no alpha never can be.
		/// </summary>
		public static bool CanTrim(BitmapSource bitmap, int margin)
		{
			if (bitmap == null)
			{
				return false;
			}
			int width = bitmap.PixelWidth;
			int height = bitmap.PixelHeight;
			if (width <= margin * 2 || height <= margin * 2)
			{
				return false;
			}
			BitmapSource pbgra = bitmap.Format == PixelFormats.Pbgra32 ? bitmap
				: new FormatConvertedBitmap(bitmap, PixelFormats.Pbgra32, null, 0);
			int stride = width * 4;
			var pixels = new byte[stride * height];
			pbgra.CopyPixels(pixels, stride, 0);
			for (int y = 0; y < height; y++)
			{
				bool isFrameRow = y < margin || height - margin <= y;
				for (int x = 0; x < width; x++)
				{
					if ((isFrameRow || x < margin || width - margin <= x) && pixels[y * stride + x * 4 + 3] != 0)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Saves the bitmap as PNG under fileName in the storage.
		/// </summary>
		public static void SaveBitmapSource(BitmapSource bitmap, string fileName, IGadgetStorage storage)
		{
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bitmap));
			using (var stream = new MemoryStream())
			{
				encoder.Save(stream);
				storage.Create(fileName, stream);
			}
		}

		/// <summary>
		/// Reads a cached image from the storage into a frozen bitmap (the file is not kept open, and
		/// the preview thread may use it); null when it cannot be read.
		/// </summary>
		public static BitmapSource CreateBitmapSoruceFromFile(string fileName, IGadgetStorage storage)
		{
			try
			{
				using (Stream stream = storage.OpenRead(fileName))
				{
					var frame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
					frame.Freeze();
					return frame;
				}
			}
			catch (Exception ex)
			{
				MyDebug.WriteLine(ex);
				return null;
			}
		}

		public static bool IsImageFileExtension(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}
			string extension = Path.GetExtension(path);
			return Array.Exists(IMAGE_EXTENSIONS, ext => Utility.IsEqualIgnoreCase(ext, extension));
		}

		#endregion

		/// <summary>
		/// The file sits in the gadget storage (a copied shortcut or file): saved as a name only.
		/// </summary>
		public bool IsRelative { get; set; }

		/// <summary>
		/// The file was copied into the storage of a shared board; it is opened through a local copy.
		/// </summary>
		public bool IsCopy { get; set; }

		/// <summary>
		/// The image is a capture of the preview window, kept instead of the shell's thumbnail.
		/// </summary>
		public bool IsCapturedPreview { get; set; }

		/// <summary>
		/// Shows a captured preview as the gadget's image and caches it as the thumbnail.
		/// </summary>
		public void UpdateImage(ImageSource source)
		{
			if (_thumbnailPath == null)
			{
				_thumbnailPath = _shellFile.FileName + FileGadgetFactory.THUMBNAIL_EXT;
			}
			SaveBitmapSource((BitmapSource)source, _thumbnailPath, _storage);
			if (_isIcon)
			{
				// The icon file stays, for the preview and the tooltip.
				_cacheIconPath = _cachePath;
			}
			_cachePath = _thumbnailPath;
			_isIcon = false;
			_thumbnailBuilder = null;
			_image.Source = source;
			UpdateLook();
			if (_board != null)
			{
				_board.OnGadgetUpdated(this);
			}
		}

		void SaveThumbnailCache()
		{
			using (Stream stream = _thumbnailBuilder.CurrentImageToStream())
			{
				_storage.Create(_thumbnailPath, stream);
			}
			_thumbnailBuilder.IsThumbnailUpdated = false;
		}

		#region Open

		/// <summary>
		/// The path a program opens: the local copy of a copied file (made on first use), else the
		/// file (a shortcut's target).
		/// </summary>
		string GetExecutePath()
		{
			if (IsCopy)
			{
				return _board.CreateLocalCopy(_storage, Path.GetFileName(_shellFile.FilePath));
			}
			return _shellFile.PreviewPath;
		}

		void Execute()
		{
			try
			{
				if (IsCopy)
				{
					_shellFile.ExecuteCopy(GetExecutePath());
				}
				else
				{
					_shellFile.Execute();
				}
			}
			catch (Exception ex)
			{
				ErrorMessage.ShowErrorMessage("ERROR_OPEN_FILE", ErrorCode.Run, ex, _shellFile.ToString());
			}
		}

		/// <summary>
		/// On a shared board a local file is copied into the gadget storage, so that the board
		/// carries it to the other members. Folders and programs stay where they are.
		/// </summary>
		void CopyToSharedStorage()
		{
			if (IsCopy || IsRelative || !(_shellFile is ShellFilePath) || _isFolder
				|| !File.Exists(_shellFile.FilePath) || _shellFile.IsExecutable)
			{
				return;
			}
			try
			{
				string name = _storage.CopyFromLocal(_shellFile.FilePath, false);
				MyDebug.WriteLine("FileGadget: copied [{0}] to the shared board as [{1}]", _shellFile.FilePath, name);
				_shellFile = new ShellFilePath(((GadgetStorage)_storage).GetPath(name));
				IsRelative = true;
				IsCopy = true;
				_board.OnGadgetUpdated(this);
			}
			catch (Exception ex)
			{
				MyDebug.WriteLine(ex);
			}
		}

		#endregion

		#region IGadget

		public FrameworkElement GetFrameworkElement()
		{
			return this;
		}

		public string GetGadgetClassName()
		{
			return typeof(FileGadget).FullName;
		}

		public void OnDoubleClick(Point pointOnGadget)
		{
			FileGadgetPreview.CancelPreview();
			Execute();
		}

		/// <summary>
		/// Resized as a whole only, keeping the picture's aspect.
		/// </summary>
		public bool IsWidthResizable()
		{
			return false;
		}

		public bool IsHeightResizable()
		{
			return false;
		}

		public ResizeType IsResizable()
		{
			return ResizeType.Scalable;
		}

		public bool IsRotatable()
		{
			return true;
		}

		public bool HasTooltip()
		{
			return true;
		}

		public string GetTooltipText()
		{
			string description = _shellFile.ToolTipDescription;
			if (string.IsNullOrEmpty(description))
			{
				return _displayName;
			}
			return _displayName + "\n" + description;
		}

		public bool IsDraggable(Point pointOnGadget)
		{
			return true;
		}

		public bool IsSerializable()
		{
			return true;
		}

		/// <summary>
		/// Writes what FileGadgetFactory.Deserialize reads back: the file, and the cache that lets
		/// the gadget load without the shell.
		/// </summary>
		public void Serialize(XElement xmlElement, IGadgetStorage storage)
		{
			_shellFile.Serialize(xmlElement, IsRelative);
			// Edit mode writes the default boards: their paths hold special folders to decode.
			if (App.IsEditting && !IsRelative && _shellFile is ShellFilePath)
			{
				xmlElement.AppendElement("preinstall", true);
			}

			if (_thumbnailBuilder != null && _thumbnailBuilder.IsThumbnailUpdated)
			{
				try
				{
					SaveThumbnailCache();
				}
				catch (Exception ex)
				{
					MyDebug.WriteLine(ex);
				}
			}
			xmlElement.AppendElement("cache", _cachePath);
			if (!string.IsNullOrEmpty(_cacheIconPath))
			{
				xmlElement.AppendElement("cacheIcon", _cacheIconPath);
			}
			xmlElement.AppendElement("displayName", _displayName);
			xmlElement.AppendElement("icon", _isIcon);
			xmlElement.AppendElement("folder", _isFolder);
			if (_shellFile is ShellFilePath && IsLinkPath(_shellFile.FilePath))
			{
				xmlElement.AppendElement("link", true);
			}
			if (IsCopy)
			{
				xmlElement.AppendElement("copy", true);
			}
			if (IsCapturedPreview)
			{
				xmlElement.AppendElement("capturedPreview", true);
			}
		}

		public void OnPinned(IBulletinBoard board)
		{
			_board = board;
			if (board.IsSharedBoard())
			{
				CopyToSharedStorage();
			}
		}

		public void OnUnpinned()
		{
			FileGadgetPreview.CancelPreview();
		}

		public void OnDestroy()
		{
		}

		public Size GetSize()
		{
			return new Size(this.Width, this.Height);
		}

		/// <summary>
		/// An image file's thumbnail is rebuilt from the file when the size has moved far enough
		/// from the one it was made for; a captured preview is kept as it is.
		/// </summary>
		public void SetSize(Size size, ResizeEdge edge)
		{
			this.Width = size.Width;
			this.Height = size.Height;
			if (_thumbnailBuilder != null && !IsCapturedPreview)
			{
				try
				{
					if (_thumbnailBuilder.NeedsUpdate(size.Width, size.Height))
					{
						_image.Source = _thumbnailBuilder.GetThumbnailBitmapSource(size.Width, size.Height);
					}
				}
				catch (Exception ex)
				{
					// The file is gone or unreadable: the cached picture stays.
					MyDebug.WriteLine(ex);
				}
			}
		}

		public string GetDescription()
		{
			return _displayName;
		}

		#endregion

		#region IGadget2

		/// <summary>
		/// A file that can be previewed gets the preview window instead of a tooltip; any other
		/// gets the tooltip with its icon, name and path.
		/// </summary>
		public ToolTipType ToolTipOpening(ref object customContent)
		{
			if (FileGadgetPreview.StartPreview(this, _shellFile.PreviewPath, true))
			{
				return ToolTipType.None;
			}
			var toolTip = new FileGadgetToolTip();
			toolTip.SetImageSource(GetIconImageSource());
			toolTip.FileName = _displayName;
			toolTip.FilePath = _shellFile.ToolTipDescription;
			customContent = toolTip;
			return ToolTipType.Custom;
		}

		public GetGadgetPropertyResult GetGadgetProperty(GadgetProperties property)
		{
			switch (property)
			{
				case GadgetProperties.PreviewableContent:
					return GetGadgetPropertyResult.Implemented;
				default:
					return GetGadgetPropertyResult.NotImplemented;
			}
		}

		#endregion

		#region IPreviewable

		/// <summary>
		/// Called on the preview thread: reads fields only.
		/// </summary>
		public PreviewParam GetPreviewParam()
		{
			var param = new PreviewParam();
			param.Gadget = this;
			param.Element = this;
			param.DisplayName = _displayName;
			param.FilePath = _shellFile.PreviewPath;
			param.ToolTipPath = _shellFile.ToolTipDescription;
			param.PreviewSize = _previewSize;
			return param;
		}

		/// <summary>
		/// The cached icon (an icon gadget's own image); null when there is none.
		/// </summary>
		public ImageSource GetIconImageSource()
		{
			string iconPath = _isIcon ? _cachePath : _cacheIconPath;
			if (string.IsNullOrEmpty(iconPath))
			{
				return null;
			}
			return CreateBitmapSoruceFromFile(iconPath, _storage);
		}

		#endregion

		#region IGadgetContextMenu

		/// <summary>
		/// The items of FileGadgetContextMenu, moved into the gadget's context menu.
		/// </summary>
		public object[] GetCustomMenuItems()
		{
			_contextMenu = new FileGadgetContextMenu();
			_contextMenu.menuOpen.Click += (sender, e) => Execute();
			_contextMenu.menuOpenLocation.Click += menuOpenLocation_Click;
			UpdateContextMenu();

			var items = new List<object>();
			while (0 < _contextMenu.Items.Count)
			{
				object item = _contextMenu.Items[0];
				_contextMenu.Items.RemoveAt(0);
				items.Add(item);
			}
			return items.ToArray();
		}

		void UpdateContextMenu()
		{
			// A copy's location is the board's storage, and an item ID list has no path.
			bool hasLocation = !IsCopy && !string.IsNullOrEmpty(_shellFile.PreviewPath);
			_contextMenu.menuOpenLocation.Visibility = hasLocation ? Visibility.Visible : Visibility.Collapsed;

			bool canOpenWith = !_isFolder && _shellFile.IsFilePath;
			_contextMenu.menuOpenWith.Visibility = canOpenWith ? Visibility.Visible : Visibility.Collapsed;
			if (canOpenWith)
			{
				_contextMenu.UpdateOpenWith(Path.GetExtension(_shellFile.PreviewPath), GetExecutePath);
			}
		}

		void menuOpenLocation_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Process.Start("explorer.exe", "/select,\"" + _shellFile.PreviewPath + "\"");
			}
			catch (Exception ex)
			{
				ErrorMessage.ShowErrorMessage("ERROR_OPEN_FOLDER", ErrorCode.Run, ex, _shellFile.PreviewPath);
			}
		}

		public bool HasCustomMenuItems()
		{
			return true;
		}

		public bool SuppressDefaultContextMenu()
		{
			return false;
		}

		public bool HasSettingsMenu()
		{
			return false;
		}

		public void OnSettingMenuClicked()
		{
		}

		public void OnGadgetContextMenuOpening(ContextMenuEventArgs e, ContextMenu contextMenu)
		{
			FileGadgetPreview.CancelPreview();
			if (_contextMenu != null)
			{
				UpdateContextMenu();
			}
		}

		#endregion

		#region IGadgetConvertToNote

		/// <summary>
		/// A file becomes a note holding the file (an Evernote board, or a board imported to one).
		/// </summary>
		public bool CanConvertToNote()
		{
			return !_isFolder && _shellFile.IsFilePath && File.Exists(_shellFile.PreviewPath);
		}

		public string NoteTitle()
		{
			return _displayName;
		}

		public string NoteSourceUrl()
		{
			return null;
		}

		public bool HasResource()
		{
			return true;
		}

		public byte[] ResourceData()
		{
			return File.ReadAllBytes(_shellFile.PreviewPath);
		}

		public string ResourceFileName()
		{
			return Path.GetFileName(_shellFile.PreviewPath);
		}

		public bool HasContent()
		{
			return false;
		}

		public string ContentEnnote()
		{
			return null;
		}

		public DateTime? NoteCreatedTime()
		{
			return null;
		}

		#endregion

		public override string ToString()
		{
			return "FileGadget [" + _shellFile + "]";
		}
	}
}
