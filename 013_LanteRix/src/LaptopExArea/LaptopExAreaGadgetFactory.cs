/*
 * Creates LaptopExAreaGadget instances for the board in three ways: a blank one at the default
 * size, one restored from saved XML, and a throwaway 1x1 instance used only to read the preview
 * image from its resources. When a file path is given, Deserialize first rewrites two path nodes
 * through setFileMUIPath, so the gadget is built from the adjusted XML.
 */
namespace LaptopExArea {
    public class LaptopExAreaGadgetFactory : BulletinBoard.GadgetV1.IGadgetFactory {
        #region IGadgetFactory Member
        public BulletinBoard.GadgetV1.IGadget CreateGadget(double defaultWidth, double defaultHeight, object parameter)
        {
            LaptopExAreaGadget elm = new LaptopExAreaGadget(null, null, defaultWidth, defaultHeight);
            return elm;
        }

        public BulletinBoard.GadgetV1.IGadget Deserialize(System.Xml.XmlElement xmlElement, string xmlFilePath, double width, double height)
        {
            //MUI
            if (xmlFilePath != "")
            {
                xmlElement = LanteRix.Functions.setFileMUIPath(xmlElement, xmlFilePath, "IconData/ImageFile");
                xmlElement = LanteRix.Functions.setFileMUIPath(xmlElement, xmlFilePath, "IconData/RTF/Name");
            }

            LaptopExAreaGadget elm = new LaptopExAreaGadget(xmlElement, xmlFilePath, width, height);
            return elm;
        }

        public string GetDisplayName()
        {
            return "Laptop Ex Area";
        }

        public string GetGadgetClassName()
        {
            return typeof(LaptopExAreaGadget).FullName;
        }

        public System.Windows.FrameworkElement GetGadgetImage()
        {
            // The 1x1 instance exists only so FindResource has an element whose resources it can
            // search. If nothing is stored under that key, the as cast yields null and the Image
            // control gets a null Source.
            LaptopExAreaGadget elm = new LaptopExAreaGadget(null, null, 1, 1);
            System.Windows.Media.Imaging.BitmapImage image = elm.FindResource("Laptop Ex Area") as System.Windows.Media.Imaging.BitmapImage;

            System.Windows.Controls.Image imageControl = new System.Windows.Controls.Image();
            imageControl.Source = image;
            return imageControl;
        }

        public bool IsAvailable()
        {
            return true;
        }

        public void OnDisplay(BulletinBoard.GadgetV1.IBulletinBoard board)
        {
        }
        #endregion
    }
}
