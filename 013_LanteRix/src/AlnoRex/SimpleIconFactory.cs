using System;
using System.Xml;
using LaptopCenter;
using LanteRix;

namespace AlnoRex
{
	/// <summary>
	/// Factory class - create new class instance if shortcut type is simple
	/// </summary>
	public class SimpleIconFactory : IconFactory
	{
		public SimpleIconFactory()
		{
		}
		/// <summary>
		/// Called for each simple shortcut entry; the path is the folder its image files are
		/// resolved against.
		/// </summary>
		public LaptopCenter.Icon CreateIcon(LaptopCenter.ILaptopCenter lc, String name, XmlElement xmlelm, String path)
		{
			return new SimpleIcon(lc, name, xmlelm,path);
		}
	}
}
