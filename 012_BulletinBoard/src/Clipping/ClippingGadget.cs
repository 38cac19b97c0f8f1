using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using BulletinBoard.Gadget;

namespace BulletinBoard.Clipping
{
	/// <summary>
	/// The gadget that shows a screen clipping, with the URL and title of the page it came from.
	/// It is saved as a file gadget whose file is the clip image in its storage (so archives take
	/// the image along), marked as a clipping; FileGadgetFactory reads it back through
	/// ClippingGadgetFactory.
	/// </summary>
	partial class ClippingGadget : UserControl, IGadget, IGadgetContextMenu, IGadgetConvertToNote
	{
		ClippingGadgetCreateParam _param;
		Image _image;
		ClippingGadgetContextMenu _contextMenu;

		public ClippingGadget(ClippingGadgetCreateParam param, double width, double height)
		{
			_param = param;
			_image = new Image();
			_image.Source = param.Image;
			_image.Stretch = Stretch.Uniform;
			this.Content = _image;
			this.Width = width;
			this.Height = height;
		}

		/// <summary>
		/// The class name it is saved under: that of the file gadget.
		/// </summary>
		public static string GetClassName()
		{
			return typeof(FileGadget).FullName;
		}

		bool HasUrl
		{
			get { return !string.IsNullOrEmpty(_param.Url) && Utility.IsUrl(_param.Url); }
		}

		void OpenImage()
		{
			try
			{
				BulletinBoard.ApiAccessor.ApiHelper.ShellExecuteFile(_param.ImageFilePath, null);
			}
			catch (Exception ex)
			{
				ErrorMessage.ShowErrorMessage("ERROR_OPEN_FILE", ErrorCode.Run, ex, _param.ImageFilePath);
			}
		}

		void OpenUrl()
		{
			try
			{
				Process.Start(_param.Url);
			}
			catch (Exception ex)
			{
				ErrorMessage.ShowErrorMessage("ERROR_OPEN_FILE", ErrorCode.Run, ex, _param.Url);
			}
		}

		#region IGadget

		public FrameworkElement GetFrameworkElement()
		{
			return this;
		}

		public string GetGadgetClassName()
		{
			return GetClassName();
		}

		/// <summary>
		/// Opens the page the clip came from, or the image when the page is not known.
		/// </summary>
		public void OnDoubleClick(Point pointOnGadget)
		{
			if (HasUrl)
			{
				OpenUrl();
			}
			else
			{
				OpenImage();
			}
		}

		/// <summary>
		/// Resized as a whole only, keeping the clip's aspect.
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

		/// <summary>
		/// Title, URL and clipping time, each on its own line when known.
		/// </summary>
		public string GetTooltipText()
		{
			var lines = new List<string>();
			if (!string.IsNullOrEmpty(_param.Title))
			{
				lines.Add(_param.Title);
			}
			if (!string.IsNullOrEmpty(_param.Url))
			{
				lines.Add(_param.Url);
			}
			if (_param.DateTime != DateTime.MinValue)
			{
				lines.Add(_param.DateTime.ToString());
			}
			return string.Join("\n", lines.ToArray());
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
		/// The image file (relative to the storage) and the clipping elements that
		/// ClippingGadgetFactory.DeserializeClippingGadget reads; the time as DateTime.ToBinary.
		/// </summary>
		public void Serialize(XElement xmlElement, IGadgetStorage storage)
		{
			xmlElement.AppendElement("file", ClippingGadgetFactory.IMAGE_FILE_NAME);
			xmlElement.AppendElement("relative", true);
			xmlElement.AppendElement(ClippingGadgetFactory.CLIPPING_ELEMENT, true);
			xmlElement.AppendElement(ClippingGadgetFactory.URL_ELEMENT, _param.Url ?? "");
			xmlElement.AppendElement(ClippingGadgetFactory.TITLE_ELEMENT, _param.Title ?? "");
			xmlElement.AppendElement(ClippingGadgetFactory.DATETIME_ELEMENT, _param.DateTime.ToBinary().ToString());
		}

		public void OnPinned(IBulletinBoard board)
		{
		}

		public void OnUnpinned()
		{
		}

		public void OnDestroy()
		{
		}

		public Size GetSize()
		{
			return new Size(this.Width, this.Height);
		}

		public void SetSize(Size size, ResizeEdge edge)
		{
			this.Width = size.Width;
			this.Height = size.Height;
		}

		public string GetDescription()
		{
			return string.IsNullOrEmpty(_param.Title) ? ClippingGadgetFactory.IMAGE_FILE_NAME : _param.Title;
		}

		#endregion

		#region IGadgetContextMenu

		/// <summary>
		/// The items of ClippingGadgetContextMenu, moved into the gadget's context menu.
		/// </summary>
		public object[] GetCustomMenuItems()
		{
			_contextMenu = new ClippingGadgetContextMenu();
			_contextMenu.menuOpenImage.Click += (sender, e) => OpenImage();
			_contextMenu.menuOpenURL.Click += (sender, e) => OpenUrl();
			_contextMenu.menuOpenURL.Visibility = HasUrl ? Visibility.Visible : Visibility.Collapsed;

			var items = new List<object>();
			while (0 < _contextMenu.Items.Count)
			{
				object item = _contextMenu.Items[0];
				_contextMenu.Items.RemoveAt(0);
				items.Add(item);
			}
			return items.ToArray();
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
		}

		#endregion

		#region IGadgetConvertToNote

		/// <summary>
		/// A clipping becomes a note holding the clip image, with the page's title, URL and the
		/// clipping time.
		/// </summary>
		public bool CanConvertToNote()
		{
			return File.Exists(_param.ImageFilePath);
		}

		/// <summary>
		/// With no title the note takes the URL (the Evernote board does that), else the image name.
		/// </summary>
		public string NoteTitle()
		{
			if (string.IsNullOrEmpty(_param.Title) && string.IsNullOrEmpty(_param.Url))
			{
				return ClippingGadgetFactory.IMAGE_FILE_NAME;
			}
			return _param.Title;
		}

		public string NoteSourceUrl()
		{
			return _param.Url;
		}

		public bool HasResource()
		{
			return true;
		}

		public byte[] ResourceData()
		{
			return File.ReadAllBytes(_param.ImageFilePath);
		}

		public string ResourceFileName()
		{
			return ClippingGadgetFactory.IMAGE_FILE_NAME;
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
			if (_param.DateTime == DateTime.MinValue)
			{
				return null;
			}
			return _param.DateTime;
		}

		#endregion
	}
}
