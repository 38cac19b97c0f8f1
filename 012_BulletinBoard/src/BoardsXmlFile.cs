using System;
using System.Collections.Generic;
using System.Xml.Linq;
using BulletinBoard.XmlSpec;

namespace BulletinBoard
{
	/// <summary>
	/// Boards.xml, the list of the boards: root BoardSettings (version 1.6) with a Boards list and
	/// a TrashBin list (the recycle bin) of Board entries written by BoardInfo. A version 1 file
	/// has the Board entries right under its root Boards.
	/// </summary>
	static class BoardsXmlFile
	{
		public static XDocument Serialize(IEnumerable<BoardInfo> boards, IEnumerable<BoardInfo> recycleBin)
		{
			XElement root = new XElement(BoardsXml.BOARDS_ROOT_ELEMENT);
			root.SetAttribute(BoardsXml.FILE_VERSION, BoardsXml.CURRENT_VERSION);
			SerializeList(root.AppendElement(BoardsXml.NORMAL_BOARDS_ELEMENT), boards);
			SerializeList(root.AppendElement(BoardsXml.RECYCLEBIN_BOARDS_ELEMENT), recycleBin);
			return new XDocument(root);
		}

		static void SerializeList(XElement listElement, IEnumerable<BoardInfo> infos)
		{
			foreach (BoardInfo info in infos)
			{
				info.Serialize(listElement.AppendElement(BoardsXml.BOARD_ELEMENT));
			}
		}

		/// <summary>
		/// Fills the lists from the file; an entry that cannot be read is left out. A file of a
		/// newer version is refused.
		/// </summary>
		public static void Deserialize(XDocument doc, List<BoardInfo> boards, List<BoardInfo> recycleBin)
		{
			XElement root = doc.Root;
			if (root.IsNameEqual(BoardsXml_V1.BOARDS_ROOT_ELEMENT))
			{
				DeserializeList(root, boards);
				return;
			}
			if (!root.IsNameEqual(BoardsXml.BOARDS_ROOT_ELEMENT))
			{
				throw new BulletinBoardException(ErrorCode.DeserializeSettings, null, "Unknown root " + root.Name);
			}
			if (CheckVersion.Check(root, BoardsXml.FILE_VERSION, BoardsXml.CURRENT_VERSION) == CheckVersion.CheckVersionResult.Newer)
			{
				throw new BulletinBoardException(ErrorCode.DeserializeInvalidVersion, null, root.GetAttribute(BoardsXml.FILE_VERSION));
			}
			DeserializeList(root.SelectSingleNode(BoardsXml.NORMAL_BOARDS_ELEMENT), boards);
			DeserializeList(root.SelectSingleNode(BoardsXml.RECYCLEBIN_BOARDS_ELEMENT), recycleBin);
		}

		static void DeserializeList(XElement listElement, List<BoardInfo> infos)
		{
			if (listElement == null)
			{
				return;
			}
			foreach (XElement element in listElement.SelectNodes(BoardsXml.BOARD_ELEMENT))
			{
				try
				{
					BoardInfo info = new BoardInfo();
					info.Deserialize(element);
					infos.Add(info);
				}
				catch (Exception ex)
				{
					ErrorMessage.WriteErrorLog("Boards.xml: a board entry cannot be read", element.ToString(), ex);
				}
			}
		}
	}
}
