using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using BulletinBoard.Gadget;

namespace IconGadget
{
	/// <summary>
	/// The icon tile: an image and its caption; a double click launches the item, and in edit
	/// mode a right click opens the property dialog. The settings live in IconGadgetGlobal.
	/// </summary>
	public partial class IconGadget2 : UserControl, IGadget
	{
		IBulletinBoard _bulletinboard;
		IBulletinBoardInternal _bulletinboardinternal;

		IconGadgetGlobal _global;

		/// <summary>
		/// A tile without settings, which IconGadgetGlobal builds only to read the resources.
		/// </summary>
		public IconGadget2(double w, double h)
		{
			this.InitializeComponent();

			this.Width = w;
			this.Height = h;
		}

		/// <summary>
		/// elm is null for a new tile.
		/// </summary>
		public IconGadget2(XElement elm, double w, double h)
			: this(w, h)
		{
			_global = new IconGadgetGlobal(elm, image1, label1);
		}

		public FrameworkElement GetFrameworkElement() { return this; }

		public string GetGadgetClassName() { return typeof(IconGadget2).FullName; }

		public void OnDoubleClick(Point pointOnGadget)
		{
			if (!_global.OnAction())
				_bulletinboard.ShowErrorMessage((String)FindResource("LaunchError"), null, null);
		}

		public bool IsWidthResizable() { return true; }
		public bool IsHeightResizable() { return true; }
		public ResizeType IsResizable() { return ResizeType.Resiable; }
		public bool IsRotatable() { return false; }

		public bool HasTooltip() { return !String.IsNullOrEmpty(_global.__tooltip); }
		public string GetTooltipText() { return _global.__tooltip; }

		public bool IsDraggable(Point pointOnGadget) { return true; }

		public bool IsSerializable() { return true; }

		public void Serialize(XElement xmlElement, IGadgetStorage storage)
		{
			_global.SaveXml(xmlElement);
		}

		public void OnPinned(IBulletinBoard board)
		{
			_bulletinboard = board;
			_bulletinboardinternal = board as IBulletinBoardInternal;
			_global.OnPinned(board);
		}
		public void OnUnpinned() { }
		public void OnDestroy() { }

		public Size GetSize() { return new Size(this.ActualWidth, this.ActualHeight); }

		public void SetSize(Size size, ResizeEdge edge)
		{
			this.Width = size.Width;
			this.Height = size.Height;
		}

		public string GetDescription() { return _global.__content; }

		/// <summary>
		/// The property dialog opens only while the board is in edit mode; the board then saves
		/// what the dialog changed.
		/// </summary>
		private void RClickUp(object sender, MouseButtonEventArgs e)
		{
			if (_bulletinboardinternal == null)
				return;
			if (!_bulletinboardinternal.IsEditting())
				return;

			_global.EditProperty(Window.GetWindow(this));
			_bulletinboard.OnGadgetSettingUpdated(this);
		}
	}
}
