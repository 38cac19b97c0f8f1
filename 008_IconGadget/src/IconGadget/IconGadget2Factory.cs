/*
 * Gadget factory for the icon tile. CreateGadget builds a tile without settings, and Deserialize
 * builds one from its saved element at the stored size. The display name and preview image are
 * read from the tile's XAML resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using BulletinBoard.Gadget;

namespace IconGadget
{
	/// <summary>
	/// Loaded by the program from Gadgets/IconGadget/GadgetSettings.xml.
	/// </summary>
	public class IconGadget2Factory : IGadgetFactory
	{
		public IGadget CreateGadget(double defaultWidth, double defaultHeight, IGadgetStorage storage, object parameter)
		{
			IconGadget2 gadget = new IconGadget2(null, defaultWidth, defaultHeight);
			return gadget;
		}

		public string GetDisplayName()
		{
			// A tile is built here only to read the string resource from its XAML.
			return new IconGadget2(0, 0).FindResource("displayname") as String;
		}

		public string GetGadgetClassName() { return typeof(IconGadget2).FullName; }

		public IGadget Deserialize(XElement xmlElement, IGadgetStorage storage, double width, double height)
		{
			IconGadget2 gadget = new IconGadget2(xmlElement, width, height);
			return gadget;
		}

		public FrameworkElement GetGadgetImage()
		{
			// FindResource throws if the key is missing. If the resource is not a BitmapImage, the
			// cast gives null and the Image has no source.
			BitmapImage bm = new IconGadget2(0, 0).FindResource("manual") as BitmapImage;
			return new Image() { Source = bm };
		}

		public bool IsAvailable() { return true; }

		public void OnDisplay(IBulletinBoard board) { }
	}
}
