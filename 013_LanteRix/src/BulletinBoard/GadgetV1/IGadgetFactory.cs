/*
 * Creates gadgets of one class, either new at a default size with a parameter or from a saved XML
 * element and size, and supplies the display name and image for that class.
 */
using System;
using System.Windows;
using System.Xml;

namespace BulletinBoard.GadgetV1
{
    public interface IGadgetFactory
    {
        IGadget				CreateGadget(double defaultWidth, double defaultHeight, Object parameter);
        String				GetDisplayName();
        String				GetGadgetClassName();
        FrameworkElement	GetGadgetImage();
        IGadget				Deserialize(XmlElement xmlElement, String xmlFilePath, double width, double height);

        void				OnDisplay(IBulletinBoard board);

        bool				IsAvailable();
    }
}
