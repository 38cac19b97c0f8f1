/*
 * Factory that registers IconGadget5 under the display name "Weblink Icon". It creates the gadget
 * with a null XML element for a new instance and with the saved element when restoring. The width
 * and height it passes are ignored by IconGadget5.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using BulletinBoard.GadgetV1;
using LanteRix;
using System.Xml;

namespace IconGadget
{
    /// <summary>
    /// IconGadget5のファクトリーです。
    /// </summary>
    public class IconGadget5Factory : IGadgetFactory {

        public IGadget CreateGadget(double defaultWidth, double defaultHeight, object parameter) {
            //新しいガジェットを生成して返す。
            return new IconGadget5(null, defaultWidth, defaultHeight);
        }

        public string GetDisplayName() {
            // ひとつのファクトリに複数の画像、複数の名前を付けてもいい
            return "Weblink Icon";
        }

        public String GetGadgetClassName() {
            return typeof(IconGadget5).FullName;
        }

        public IGadget Deserialize(XmlElement xmlElement, string xmlFilePath, double width, double height) {
            return new IconGadget5(xmlElement, width, height);
        }

        public System.Windows.FrameworkElement GetGadgetImage() {
            // The palette image is looked up in the resources of a 1x1 IconGadget, not an
            // IconGadget5, under the key "Web thumbnail". A missing key gives an Image with no
            // source.
            IconGadget iconGadget = new IconGadget(1, 1);
            BitmapImage image = iconGadget.FindResource("Web thumbnail") as BitmapImage;
            return new Image() { Source = image };
        }

        public bool IsAvailable() {
            return true;
        }

        public void OnDisplay(IBulletinBoard board) {
        }
    }
}
