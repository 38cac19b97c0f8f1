/*
 * Creates web-link gadgets, either new from a URL string or rebuilt from saved XML, and carries
 * the gadget's CACHEFILE entry through archiving, restoring and V2 setting conversion. The host
 * discovers the class through the assembly-level GadgetFactory attribute. The archive, restore and
 * conversion methods each rewrite the CACHEFILE element's text to the file name that the host or
 * storage returns.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using WebThumbnailShared;
using WebThumbnailHelper;
using BulletinBoard.Gadget;
using BulletinBoard.Gadget.Controls;
using BulletinBoard.Gadget.Attribute;
using System.IO.Pipes;
using System.IO;

[assembly: GadgetFactory(typeof(WebThumbnailGadget.WebThumbnailGadgetFactory))]

namespace WebThumbnailGadget
{
	public class WebThumbnailGadgetFactory : IGadgetFactory , IGadgetFactoryArchive, IGadgetFactoryConverterV2
	{
		public WebThumbnailGadgetFactory()
		{
		}

		public IGadget CreateGadget(double defaultWidth, double defaultHeight, IGadgetStorage storage, object parameter)
		{
			// A null XML element marks a new gadget; a parameter that is not a string reaches
			// OpenURL as null.
			WebThumbnailGadget g = new WebThumbnailGadget(null, storage, defaultWidth, defaultHeight);
			g.OpenURL(parameter as string);
			return g;
		}

		public string GetDisplayName()
		{
			return "Web link";
		}

		public string GetGadgetClassName()
		{
			return typeof(WebThumbnailGadget).FullName;
		}

		public IGadget Deserialize(XElement xmlElement
			, IGadgetStorage storage
			, double width, double height)
		{
			WebThumbnailGadget g = new WebThumbnailGadget(xmlElement, storage, width, height);
			return g;
		}

		public FrameworkElement GetGadgetImage()
		{

			return null;
		}

		public bool IsAvailable()
		{
			return true;
		}

		public void OnDisplay(IBulletinBoard board)
		{
		}

		public bool ArchiveGadget(XElement xmlElement
			, IGadgetStorage storage
			, Dictionary<string, string> archivedFiles)
		{
			foreach (var pair in archivedFiles)
			{
				// Only the first entry of archivedFiles is used, because the loop breaks after the
				// first write; an empty dictionary leaves the element unchanged.
				XElement ele = xmlElement.SelectSingleNode("CACHEFILE");
				if (ele != null)
				{
					ele.Value = pair.Value;
					break;
				}
			}
			return true;
		}

		public string[] GetAssociatedFiles(XElement xmlElement
			, IGadgetStorage storage)
		{
			// Returns a one-element array holding the cached file name, or null when no CACHEFILE
			// element exists.
			string[] ret = new string[1];

			XElement ele = xmlElement.SelectSingleNode("CACHEFILE");
			if (ele != null)
			{
				string val = ele.Value;
				ret[0] = val;
				return ret;
			}
			return null;
		}

		public bool RestoreGadget(XElement xmlElement
			, IGadgetStorage storage
			, Dictionary<string, string> restoredFiles)
		{
			foreach (var pair in restoredFiles)
			{
				XElement ele = xmlElement.SelectSingleNode("CACHEFILE");
				// Only the entry whose key equals the stored cache name is copied into storage,
				// and the returned name replaces the old one.
				if (ele != null && ele.Value == pair.Key)
				{
					var cachedFile = storage.CopyFromLocal(pair.Value, true);
					ele.Value = cachedFile;
					break;
				}
			}
			return true;
		}

		public void ConvertSettingForV2(XElement xmlElement
			, string originalXmlPath
			, IGadgetStorage storage)
		{
			XElement ele = xmlElement.SelectSingleNode("CACHEFILE");
			if (ele != null)
			{
				var cachedFile = ele.Value;
				// The stored name is resolved against the original XML's folder: original
				// "C:\boards\a.xml" with cache "x.png" gives "C:\boards\x.png".
				string fullpath
					= Path.Combine(Path.GetDirectoryName(originalXmlPath), cachedFile);
				string newcachedFile = storage.CopyFromLocal(fullpath, true);
				xmlElement.WriteElement("CACHEFILE", newcachedFile);
			}
		}
	}
}
