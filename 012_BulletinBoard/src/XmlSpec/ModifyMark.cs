using System;
using System.Xml.Linq;
using BulletinBoard.Share;

namespace BulletinBoard.XmlSpec
{
	/// <summary>
	/// The ModifiedUser and ModifiedTime attributes that a shared board's XML carries on
	/// BoardSettings, InkData and each gadget's Layout and GadgetSettings; BoardSync reads them
	/// back through ModifyInfo.
	/// </summary>
	static class ModifyMark
	{
		/// <summary>
		/// With compareContent, a part whose content differs from the recorded one gets user and
		/// time, and an unchanged one keeps the recorded user and time. Without it (the XML of a
		/// sync) the recorded user and time are taken as they are. A part with no record gets
		/// user and time.
		/// </summary>
		internal static void Mark(XElement element, ModifyInfo recorded, bool compareContent, Guid user, long time)
		{
			if (recorded != null)
			{
				if (!compareContent || !recorded.IsContentModified(new ModifyInfo(element)))
				{
					user = recorded.ModifiedUserGuid;
					time = recorded.ModifiedTime;
				}
			}
			element.SetAttribute(BoardXml.MODIFIED_USER_GUID, user.ToString());
			element.SetAttribute(BoardXml.MODIFIED_TIME, time.ToString());
		}
	}
}
