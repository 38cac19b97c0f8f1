/*
 * Lets the board create IconGadget3 gadgets, either empty with null XML or from a saved element,
 * and supplies their display name and preview image.
 */
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Windows.Media.Imaging;

using BulletinBoard.GadgetV1;

namespace IconGadget{
	public class IconGadget3Factory:IGadgetFactory{
		public IGadget CreateGadget(double defaultWidth,double defaultHeight,object parameter){
			IconGadget3 b=new IconGadget3(null,defaultWidth,defaultHeight);
			return b;
			}
		public string GetDisplayName(){
			return "Manual icon";
			}
		public string GetGadgetClassName(){
			return (typeof(IconGadget3)).FullName;
			}
		public IGadget Deserialize(XmlElement xmlElement,string xmlFilePath,double width,double height){
			IconGadget3 btn=new IconGadget3(xmlElement,width,height);
			return btn;
			}
        public System.Windows.FrameworkElement GetGadgetImage() {
			// A temporary IconGadget is created only to look up the "manual" bitmap resource; if
			// that resource is not a BitmapImage, the preview image has no source.
			IconGadget o=new IconGadget(1.0,1.0);
			BitmapImage img=o.FindResource("manual") as BitmapImage;
			return new Image(){Source=img};
            }
        public bool IsAvailable() {
			return true;
            }
        public void OnDisplay(IBulletinBoard board) {
            }
		}
	}
