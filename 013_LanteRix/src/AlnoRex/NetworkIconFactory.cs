/*
 * Builds a NetworkIcon, passing all four arguments through unchanged.
 */
using System.Xml;
using LaptopCenter;

namespace AlnoRex
{
    public class NetworkIconFactory : IconFactory
    {
        public NetworkIconFactory()
        {
        }

	    public Icon CreateIcon(ILaptopCenter lc, string name, XmlElement xmlelm, string path)
	    {
		    return new NetworkIcon(lc, name, xmlelm, path);
	    }
    }
}
