/*
 * Implements the board's gadget factory for BackPanelGadget. New gadgets and gadgets restored from
 * XML are both built by constructing BackPanelGadget with the size the board supplies, and the
 * palette image comes from that gadget's "Backpanel" resource.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using BulletinBoard.GadgetV1;
using System.Xml;

namespace BackPanelGadget
{
	public class BackPanelGadgetFactory : IGadgetFactory
	{

		public IGadget CreateGadget(double defaultWidth, double defaultHeight, object parameter) {

			BackPanelGadget gadget = new BackPanelGadget(defaultWidth, defaultHeight);
			return gadget;
		}

		public string GetDisplayName() {
			return "Back Panel";
		}

		public String GetGadgetClassName() {
			return typeof(BackPanelGadget).FullName;
		}

		public IGadget Deserialize(XmlElement xmlElement, string xmlFilePath, double width, double height) {
			return new BackPanelGadget(xmlElement, width, height);
		}

		public System.Windows.FrameworkElement GetGadgetImage() {
            // A 1x1 instance with no XML is built only so FindResource can reach the gadget's
            // resources. A missing or non-bitmap resource yields an Image with a null Source.
            BackPanelGadget gadget = new BackPanelGadget((XmlElement)null, 1, 1);
			BitmapImage image = gadget.FindResource("Backpanel") as BitmapImage;
			return new Image() { Source = image };
		}

		public bool IsAvailable() {
			return true;
		}

		public void OnDisplay(IBulletinBoard board) {
		}
	}
}
