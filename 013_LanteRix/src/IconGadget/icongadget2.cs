/*
 * Shows an icon image that launches an item on double-click, handing its settings, tooltip and XML
 * persistence to an IconGadgetGlobal instance built around image1. The factory creates the gadget
 * either fresh, with no XML, or from a saved element, and supplies a preview picture for the
 * host's gadget list. Editing by right-click needs the board references stored by OnPinned and
 * works only in edit mode.
 */
using System;
using System.Management;
using System.Management.Instrumentation ;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Xml;

using BulletinBoard.GadgetV1;

namespace IconGadget
{
	/// <summary>
	/// IconGadget2.xaml の相互作用ロジック
	/// </summary>
	public partial class IconGadget2 : UserControl, IGadget
	{
		#region Loacal member
		IBulletinBoard _bulletinboard;
		IBulletinBoardInternal _bulletinboardinternal;

		/// <summary>
		/// Holds the launch settings and tooltip; every action, save and edit goes through it.
		/// </summary>
		IconGadgetGlobal _global;
		#endregion

		public IconGadget2(XmlElement elm, double w, double h)
		{
			this.InitializeComponent();

			this.Width = w;
			this.Height = h;

			// elm is null when the factory's CreateGadget builds the gadget, and is the saved
			// element when it is deserialized.
			_global = new IconGadgetGlobal(elm, image1, null);
		}

		public FrameworkElement GetFrameworkElement() { return this; }

		public string GetGadgetClassName() { return typeof(IconGadget2).FullName; }

		public void OnDoubleClick(MouseButtonEventArgs e) 
		{
			// When the launch returns false, the host reports it using the LaunchError string
			// resource.
			if (!_global.OnAction())
				_bulletinboard.ShowErrorMessage((String)FindResource("LaunchError"), null, null);
		}

		public bool IsWidthResizable() { return true; }
		public bool IsHeightResizable() { return true; }
		public BulletinBoard.GadgetV1.ResizeType IsResizable() { return BulletinBoard.GadgetV1.ResizeType.Resiable; }
		public bool IsRotatable() { return false; }

		/// <summary>
		/// An empty tooltip string means no tooltip is shown.
		/// </summary>
		public bool HasTooltip() { return (_global.__tooltip != ""); }
		public string GetTooltipText() { return _global.__tooltip; }

		public bool IsDraggable(Point pointOnGadget) { return true; }

		public bool IsSerializable() { return true; }

		public void Serialize(System.Xml.XmlElement xmlElement, string xmlFilePath) 
		{
			_global.SaveXml(xmlElement);
		}

		public void OnPinned(IBulletinBoard board)
		{
			_bulletinboard = board;
			_bulletinboardinternal = (IBulletinBoardInternal)board;
		}
		public void OnUnpinned() { }
		public void OnDestroy() { }

		public Size GetSize() { return new Size(this.ActualWidth, this.ActualHeight); }

		public void SetSize(Size size, ResizeEdge edge)
		{
			this.Width = size.Width;
			this.Height = size.Height;
		}

		public bool IsDraggable(MouseButtonEventArgs e) { return true; }

		private void RClickUp(object sender, MouseButtonEventArgs e)
		{
			// Before OnPinned the internal board is null, so a right-click is ignored instead of
			// throwing.
			if (_bulletinboardinternal == null)
				return;
			if (!_bulletinboardinternal.IsEditting())
				return;

			_global.EditProperty(_bulletinboard.GetWindow());
		}
		private void OnClick(object sender, RoutedEventArgs e)
		{

		}
	}

	public class IconGadget2Factory : IGadgetFactory
	{
		public IGadget CreateGadget(double defaultWidth, double defaultHeight, Object parameter)
		{
			// A null element makes IconGadgetGlobal start from no saved settings.
			IconGadget2 gadget = new IconGadget2(null, defaultWidth, defaultHeight);
			return gadget;
		}
		public string GetDisplayName() { return "manual for default board"; }
		public string GetGadgetClassName() { return typeof(IconGadget2).FullName; }
		public IGadget Deserialize(System.Xml.XmlElement xmlElement, string xmlFilePath, double width, double height)
		{
			IconGadget2 gadget = new IconGadget2(xmlElement, width, height);

			return gadget;
		}
		public FrameworkElement GetGadgetImage()
		{
			// A 1x1 IconGadget is built only to reach its resources; the as-cast yields null if
			// the resource is not a BitmapImage, which gives an Image with no source.
			IconGadget res = new IconGadget(1.0, 1.0);

			String id = "Affiliate Link1";
			BitmapImage bm = res.FindResource(id) as BitmapImage;

			return new Image() { Source = bm };
		}

		public bool IsAvailable() { return true; }

		public void OnDisplay(IBulletinBoard board) { }
	}
}
