/*
 * Creates SecurityIcon controls for the icon factory lookup, passing the launcher, caption, XML
 * element and directory through unchanged.
 */
using System.Xml;
using LaptopCenter;
using AlnoRex;

namespace AlnoRex
{
    public class SecurityIconFactory : IconFactory
    {
        public SecurityIconFactory()
        {
        }

        public Icon CreateIcon(ILaptopCenter lc, string name, XmlElement xmlelm, string path)
        {
            return new SecurityIcon(lc, name, xmlelm, path);
        }
    }
}
