/*
 * Registers the IconGadget7 tile as a separate gadget type that differs only in its class name. A
 * factory creates it, rebuilds it from saved XML and supplies its picker image.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml;
using BulletinBoard.GadgetV1;

namespace IconGadget
{
    /// <summary>
    /// The IconGadget7 tile (an image button, tooltip from its cell or the help center) under its
    /// own class name.
    /// </summary>
    public class IconGadget6 : IconGadget7, IGadget
    {
        public IconGadget6(double w, double h)
            : base(w, h)
        {
        }

        public IconGadget6(XmlElement elm, double w, double h)
            : base(elm, w, h)
        {
        }

        /// <summary>
        /// This hides the base method. Because the class lists IGadget again, calls through IGadget
        /// use this version, while calls through an IconGadget7 reference still get the base name.
        /// </summary>
        public new string GetGadgetClassName()
        {
            return typeof(IconGadget6).FullName;
        }
    }

    public class IconGadget6Factory : IGadgetFactory
    {
        public IGadget CreateGadget(double defaultWidth, double defaultHeight, object parameter)
        {
            return new IconGadget6((XmlElement)null, defaultWidth, defaultHeight);
        }

        public string GetDisplayName()
        {
            return "Affiliate Icon2";
        }

        public string GetGadgetClassName()
        {
            return typeof(IconGadget6).FullName;
        }

        public IGadget Deserialize(XmlElement xmlElement, string xmlFilePath, double width, double height)
        {
            return new IconGadget6(xmlElement, width, height);
        }

        public FrameworkElement GetGadgetImage()
        {
            // The picker image is looked up in an IconGadget instance built only for its
            // resources; a resource of another type leaves the Image empty.
            IconGadget g = new IconGadget(1, 1);
            BitmapImage ii = g.FindResource("Affiliate Link2") as BitmapImage;
            return new Image() { Source = ii };
        }

        public bool IsAvailable()
        {
            return true;
        }

        public void OnDisplay(IBulletinBoard board)
        {
        }
    }
}
