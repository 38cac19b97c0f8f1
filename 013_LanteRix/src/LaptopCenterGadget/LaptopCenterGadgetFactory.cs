/*
 * Creates LaptopCenterGadget instances for the bulletin board: blank ones for new placement, ones
 * rebuilt from saved XML, and a throwaway 1×1 instance whose "Laptop Center" resource supplies the
 * preview image.
 */
using System.Xml;
using BulletinBoard.GadgetV1;
using System.Windows.Controls;
using System.Windows;
using LanteRix;


namespace LaptopCenterGadget
{
	public class LaptopCenterGadgetFactory : IGadgetFactory {

		public IGadget CreateGadget(double defaultWidth,
			double defaultHeight, object parameter) {
			LaptopCenterGadget n = new LaptopCenterGadget(null,defaultWidth,defaultHeight);
			return n;
		}
		// From IGadgetFactory
		public string GetDisplayName() {
			return "Laptop Center";
		}
		public string GetGadgetClassName() {
			return typeof(LaptopCenterGadget).FullName;
		}
		public IGadget Deserialize(XmlElement xmlElement, string xmlFilePath, double width, double height) {
			// When the XML came from a file, IconData/ImageFile entries are adjusted by
			// Functions.setFileMUIPath against that file path before the gadget is built.
			if(xmlFilePath != "")
			    xmlElement = Functions.setFileMUIPath(xmlElement, xmlFilePath, "IconData/ImageFile");
			LaptopCenterGadget n = new LaptopCenterGadget(xmlElement,width,height);
			return n;
		}
     
		public System.Windows.FrameworkElement GetGadgetImage() {
			LaptopCenterGadget n = new LaptopCenterGadget(null,1,1);
			// The as cast gives null if the resource isn't a BitmapImage, and the preview image is
			// then empty.
			System.Windows.Media.Imaging.BitmapImage b = n.FindResource("Laptop Center") as System.Windows.Media.Imaging.BitmapImage;
			Image image = new Image();
			image.Source = b;
			return image;
		}
		// for V228
		public bool IsAvailable() {
			return true;
		}
		public void OnDisplay(IBulletinBoard board) {
		}
	}
}
