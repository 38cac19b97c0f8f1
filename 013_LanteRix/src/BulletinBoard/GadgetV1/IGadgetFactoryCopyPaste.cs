/*
 * Factory callbacks for copy, cut and paste, each given the gadget's XML element and the XML file
 * path.
 */
using System.Xml;

namespace BulletinBoard.GadgetV1
{
    public interface IGadgetFactoryCopyPaste
    {
        void OnGadgetCopy(System.Xml.XmlElement gadgetElement, string xmlFilePath);
        void OnGadgetCut(System.Xml.XmlElement gadgetElement, string xmlFilePath);
        void OnGadgetPaste(System.Xml.XmlElement gadgetElement, string xmlFilePath);
    }
}
