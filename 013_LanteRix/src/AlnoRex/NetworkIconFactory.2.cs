/*
 * Creates a NetworkIcon for the laptop center, passing every argument through unchanged.
 */
using System.Xml;

namespace AlnoRex
{
	public class NetworkIconFactory :  LaptopCenter.IconFactory
	{
		public NetworkIconFactory()
		{
		}

		public LaptopCenter.Icon CreateIcon(LaptopCenter.ILaptopCenter lc, string name, XmlElement xmlelm, string path)
		{
			return new NetworkIcon(lc, name, xmlelm, path);
		}
	}
}
