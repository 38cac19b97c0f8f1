using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml;
using BulletinBoard.GadgetV1;

namespace LaptopSASCenter
{
    /// <summary>
    /// Creates the support-center gadget either fresh or restored from its saved XML element.
    /// </summary>
    public class LaptopSASCenterFactory : IGadgetFactory
    {
        /// <summary>
        /// Called to display this gadget in bulletin board.
        /// </summary>
        /// <param name="defaultWidth"></param>
        /// <param name="defaultHeight"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public IGadget CreateGadget(double defaultWidth, double defaultHeight, object parameter)
        {
            // A new gadget has no XmlElement; only Deserialize passes one.
            LaptopSASCenterGadget gadget = new LaptopSASCenterGadget(null, defaultWidth, defaultHeight);
            return gadget;
        }

        /// <summary>
        /// Deserialize gadget object with xmlElement.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <param name="xmlFilePath" >path to xml file</param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public IGadget Deserialize(XmlElement xmlElement, string xmlFilePath, double width, double height)
        {
            // The image path is rewritten relative to the xml file's location unless xmlFilePath
            // is "". A null path is not "", so it is still passed on.
            if (xmlFilePath != "")
            {
                xmlElement = LanteRix.Functions.setFileMUIPath(xmlElement, xmlFilePath, "IconData/ImageFile");
            }
            LaptopSASCenterGadget gadget = new LaptopSASCenterGadget(xmlElement, width, height);
            return gadget;
        }

        /// <summary>
        /// this gadget name.
        /// </summary>
        /// <returns></returns>
        public string GetDisplayName()
        {
            return "Laptop Sarvice and Support Center";
        }

        /// <summary>
        /// class full name.
        /// </summary>
        /// <returns></returns>
        public string GetGadgetClassName()
        {
            // This is the type's full name, so renaming or moving the class changes the value.
            return typeof(LaptopSASCenterGadget).FullName;
        }

        /// <summary>
        /// Gadget Icon Image.
        /// </summary>
        /// <returns></returns>
        public FrameworkElement GetGadgetImage()
        {
            // A throwaway 1x1 instance exists only to reach the gadget's resources. The key must
            // match the resource name exactly, spaces included.
            LaptopSASCenterGadget gadget = new LaptopSASCenterGadget(null, 1, 1);
            BitmapImage bitmap = gadget.FindResource("Laptop Service and Support Center") as BitmapImage;
            return new Image() { Source = bitmap };
        }

        /// <summary>
        /// このガジェットの提供可否
        /// </summary>
        /// <returns></returns>
        public bool IsAvailable()
        {
            // The gadget is always offered.
            return true;
        }

        /// <summary>
        /// 追加後呼ばれる
        /// </summary>
        /// <param name="board"></param>
        public void OnDisplay(IBulletinBoard board)
        {
        }
    }
}
