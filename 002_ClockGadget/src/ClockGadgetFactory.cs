/*
 * Creates clock gadgets for the board, either new with default settings or rebuilt from the XML
 * that ClockGadgetControl.Serialize writes. The display name and the catalog image are read from
 * the resources of a temporary control instance.
 */
namespace ClockGadget
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media.Animation;
    using BulletinBoard.Gadget;
    using System.Xml.Linq;
    using System.Windows.Markup;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    class ClockGadgetFactory : IGadgetFactory
    {
        #region IGadgetFactory メンバ

        public IGadget CreateGadget(double defaultWidth, double defaultHeight, IGadgetStorage storage, object parameter)
        {
            // The default size arguments are ignored. A new clock always starts at 166x166, in
            // local time, with face 1.
            var control = new ClockGadgetControl
            {
                Width = 166,
                Height = 166
            };
            return control;
        }

        public IGadget Deserialize(XElement xmlElement, IGadgetStorage storage, double width, double height)
        {
            // First throws if the name or time-zone element is missing, so both are required. The
            // face element, by contrast, is optional.
            XElement cNameElement = xmlElement.Descendants().First<XElement>(elm => elm.Name == ClockGadgetControl.CLOCKNAME_ELEMENT);
            String cName = cNameElement.Value;
            XElement zElement = xmlElement.Descendants().First<XElement>(elm => elm.Name == ClockGadgetControl.TIMEZONEID_ELEMENT);
            String zID = zElement.Value;
            int cNo;
            try
            {
                // If the face element is missing or not numeric, the catch falls back to face 1,
                // so clocks saved without a face number still load.
                XElement cNoElement = xmlElement.Descendants().First<XElement>(elm => elm.Name == ClockGadgetControl.CLOCKFACE_ELEMENT);
                cNo = int.Parse(cNoElement.Value);
            }
            catch 
            {
                cNo = 1;
            }

            ClockGadgetControl gadget = new ClockGadgetControl(cName, zID, cNo);

            return gadget;
        }

        public string GetDisplayName()
        {
            // A control is built only so that FindResource can reach its resources.
            ClockGadgetControl gadget = new ClockGadgetControl();            
            return gadget.FindResource("displayname") as String;
        }

        public string GetGadgetClassName()
        {
            return typeof(ClockGadgetControl).FullName;
        }

        public FrameworkElement GetGadgetImage()
        {
            ClockGadgetControl gadget = new ClockGadgetControl();
            BitmapImage bi = gadget.FindResource("clockimage") as BitmapImage;
            var control = new Image();
            control.Source = bi;
            return control;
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
