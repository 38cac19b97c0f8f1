/*
 * Snapshots a board's settings, ink and per-gadget layout and settings XML so two snapshots can be
 * compared for content changes. ModifyInfo moves the ModifiedUser and ModifiedTime attributes into
 * properties and keeps the rest as an unformatted string, which IsModified compares. The XElements
 * are not serialized and are rebuilt from those strings after binary deserialization. Clone
 * round-trips through BinaryFormatter, with ModifyInfoBinder limiting which type names may be
 * read.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace BulletinBoard.Share
{
	[Serializable]
	class BoardModifyInfo
	{
		public BoardModifyInfo()
		{
			GadgetModifyInfos = new Dictionary<Guid, GadgetModifyInfo>();
		}

		public ModifyInfo BoardSettingsModifyInfo { get; set; }
		public ModifyInfo InkModifyInfo { get; set; }

		/// <summary>
		/// Keyed by gadget Guid; IsModified matches gadgets across snapshots by this key.
		/// </summary>
		public Dictionary<Guid, GadgetModifyInfo> GadgetModifyInfos { get; set; }

		public void Serialize(Stream stream)
		{
			BinaryFormatter bf = new BinaryFormatter();
			bf.Serialize(stream, this);
		}

		public static BoardModifyInfo Deserialize(Stream stream)
		{
			BinaryFormatter bf = new BinaryFormatter();
			bf.Binder = new ModifyInfoBinder();
			BoardModifyInfo ret = (BoardModifyInfo)bf.Deserialize(stream);
			return ret;
		}

		/// <summary>
		/// Check modified information between selected board and edited board.
		/// </summary>
		public static bool IsModified(BoardModifyInfo lhs, BoardModifyInfo rhs)
		{
			// Settings and ink are compared by content only; both ModifyInfo properties must be
			// non-null on each side.
			if (lhs.BoardSettingsModifyInfo.IsModified(rhs.BoardSettingsModifyInfo)) return true;
			if (lhs.InkModifyInfo.IsModified(rhs.InkModifyInfo)) return true;
			// Equal counts plus every lhs key found in rhs means the key sets match, so extra
			// gadgets in rhs are caught too.
			if (lhs.GadgetModifyInfos.Count != rhs.GadgetModifyInfos.Count) return true;
			foreach (KeyValuePair<Guid, GadgetModifyInfo> prevGadget in lhs.GadgetModifyInfos)
			{
				GadgetModifyInfo editedGadget;
				if (rhs.GadgetModifyInfos.TryGetValue(prevGadget.Key, out editedGadget))
				{
					if (prevGadget.Value.LayoutModifyInfo.IsModified(editedGadget.LayoutModifyInfo) ||
						prevGadget.Value.SettingsModifyInfo.IsModified(editedGadget.SettingsModifyInfo))
					{
						return true;
					}
				}
				else
				{
					return true;
				}
			}
			return false;
		}

		public BoardModifyInfo Clone()
		{
			// Deep copy: serializing and reading back yields new objects, with OnDeserialization
			// rebuilding each XElement from its string.
			MemoryStream ms = new MemoryStream();
			Serialize(ms);
			ms.Seek(0, SeekOrigin.Begin);
			return Deserialize(ms);
		}
	}

	sealed class ModifyInfoBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			// Returning null lets the formatter resolve these types its usual way; any other type
			// name stops deserialization with an exception.
			if (typeName.StartsWith("BulletinBoard.Share.", StringComparison.Ordinal) ||
				typeName == "System.Guid" ||
				typeName.StartsWith("System.Collections.Generic.", StringComparison.Ordinal))
			{
				return null;
			}
			throw new SerializationException("Unexpected type: " + typeName);
		}
	}

	[Serializable]
	class ModifyInfo : IDeserializationCallback
	{
		[NonSerialized]
		private XElement _element;

		public ModifyInfo(XElement settingsElement)
		{
			// Works on a copy, so removing the attributes below leaves the caller's element
			// untouched.
			_element = new XElement(settingsElement);

			var userGuid = Element.Attribute("ModifiedUser");
			if (userGuid != null)
			{
				ModifiedUserGuid = new Guid(userGuid.Value);
				userGuid.Remove();
			}

			var modifiedTime = Element.Attribute("ModifiedTime");
			if (modifiedTime != null)
			{
				// Parsed as a long; a non-numeric value throws FormatException.
				ModifiedTime = long.Parse(modifiedTime.Value);
				modifiedTime.Remove();
			}

			// Content excludes the two removed attributes, so snapshots differing only in user or
			// time compare equal in IsModified.
			Content = Element.ToString(SaveOptions.DisableFormatting);
		}

		public bool IsModifiedByUserInfo(ModifyInfo rhs)
		{
			return this.ModifiedUserGuid != rhs.ModifiedUserGuid || this.ModifiedTime != rhs.ModifiedTime;
		}

		public bool IsContentModified(ModifyInfo rhs)
		{
			return Content != rhs.Content;
		}

		/// <summary>
		/// Ignores user and time; IsModifiedByUserInfo compares those.
		/// </summary>
		public bool IsModified(ModifyInfo rhs)
		{
			return IsContentModified(rhs);
		}

		public void CopyModifiedInfoFrom(ModifyInfo anothter)
		{
			ModifiedUserGuid = anothter.ModifiedUserGuid;
			ModifiedTime = anothter.ModifiedTime;
		}

		public Guid ModifiedUserGuid { get; set; }
		public long ModifiedTime { get; set; }

		public XElement Element { get { return _element; } }
		public string Content { get; private set; }

		public void OnDeserialization(object sender)
		{
			// Content is serialized while _element is not, so the element is rebuilt here, without
			// the user and time attributes removed in the constructor.
			_element = XElement.Parse(Content, LoadOptions.None);
		}
	}

	[Serializable]
	class GadgetModifyInfo : IDeserializationCallback
	{
		[NonSerialized]
		private XElement _gadgetElement;

		public GadgetModifyInfo(XElement gadgetElement, XElement layoutElement, XElement settingsElement)
		{
			// Kept by reference, unlike ModifyInfo, which copies its element.
			_gadgetElement = gadgetElement;
			LayoutModifyInfo = new ModifyInfo(layoutElement);
			SettingsModifyInfo = new ModifyInfo(settingsElement);
			GadgetElementString = _gadgetElement.ToString(SaveOptions.DisableFormatting);
		}

		public ModifyInfo LayoutModifyInfo { get; private set; }
		public ModifyInfo SettingsModifyInfo { get; private set; }

		public string GadgetElementString { get; set; }

		public XElement GadgetElement { get { return _gadgetElement; } }

		public void OnDeserialization(object sender)
		{
			// Same rebuild as ModifyInfo: the serialized string restores the non-serialized
			// element.
			_gadgetElement = XElement.Parse(GadgetElementString, LoadOptions.None);
		}
	}
}
