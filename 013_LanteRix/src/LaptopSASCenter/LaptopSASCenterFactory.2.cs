/*
 * Creates LaptopSASCenterGadget instances for the board: fresh ones with no settings, restored
 * ones from a saved XML element, and a preview image taken from the gadget's own resources.
 */
using BulletinBoard.GadgetV1;
using System.Xml;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using LanteRix;

namespace LaptopSASCenter
{
	public class LaptopSASCenterFactory : IGadgetFactory
	{
		#region IGadgetFactory Members

		public IGadget CreateGadget(double defaultWidth, double defaultHeight, object parameter)
		{
			LaptopSASCenterGadget gadget = new LaptopSASCenterGadget(null, defaultWidth, defaultHeight);
			return gadget;

		}

		public IGadget Deserialize(XmlElement xmlElement, string xmlFilePath, double width, double height)
		{
			// When a settings file path is given, the IconData/ImageFile entries go through
			// Functions.setFileMUIPath with that path first; an empty path skips this step.
			if (xmlFilePath != "")
			{
				xmlElement = Functions.setFileMUIPath(xmlElement, xmlFilePath, @"IconData/ImageFile");
			}

			LaptopSASCenterGadget gadget = new LaptopSASCenterGadget(xmlElement, width, height);
			return gadget;

		}

		public string GetDisplayName()
		{
			return "Laptop Sarvice and Support Center";
		}

		public string GetGadgetClassName()
		{
			return typeof(LaptopSASCenterGadget).FullName;
		}

		public FrameworkElement GetGadgetImage()
		{
			// A 1×1 gadget with no settings is built only to reach its resources; the preview is
			// empty if the resource is not a BitmapImage.
			LaptopSASCenterGadget Gadget = new LaptopSASCenterGadget(null,1,1);

			BitmapImage image = Gadget.FindResource("Laptop Service and Support Center") as BitmapImage;
			System.Windows.Controls.Image LaptopSASCenterGadgetImage = new System.Windows.Controls.Image { Source = image };
			return LaptopSASCenterGadgetImage;
		}

		public bool IsAvailable()
		{
			return true;
		}

		public void OnDisplay(IBulletinBoard board)
		{
		}

		#endregion
	}



}
