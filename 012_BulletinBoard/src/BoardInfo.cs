/*
 * Stores one board's settings and converts them to and from XML: Serialize appends child elements
 * to the given element, and Deserialize reads the same element names back. Deserialize requires a
 * FileName element and otherwise falls back to defaults for missing entries. Remote storage is
 * written as a class name plus a settings element, and is rebuilt from both through
 * StorageFactories. The Evernote settings element is written wrapped in an EvernoteBoard element,
 * and the wrapper is removed again on read.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using BulletinBoard.Share;

namespace BulletinBoard
{
	public class BoardInfo
	{
		public string BoardImageCacheFileName{get;set;}
		public string BoardFileName{get;set;}
		public string BoardBackground{get;set;}
		public string BoardLabel{get;set;}
		public bool IsBoardEdittable{get;set;}
		/// <summary>
		/// Written by Serialize as its class name plus a settings element, and rebuilt only when
		/// Deserialize finds both.
		/// </summary>
		public IBoardStorage BoardRemoteStorage{get;set;}

		public Guid Guid{get;set;}

		/// <summary>
		/// 隠すかどうかのフラグ。隠すと、掲示板はアイコンから消える
		/// アイコンからの行為で、変更
		/// </summary>
		public bool IsHidden{get;set;}

		public XElement EvernoteBoardSettings{get;set;}

		public void Serialize( XElement emelent )
		{
			// object -> XML
			XmlHelper.AppendElement(emelent, "FileName", BoardFileName);
			XmlHelper.AppendElement(emelent, "Edittable", IsBoardEdittable);
			XmlHelper.AppendElement(emelent, "Background", BoardBackground);
			XmlHelper.AppendElement(emelent, "Label", BoardLabel);
			XmlHelper.AppendElement(emelent, "BoardGuid", Guid.ToString() );
			XmlHelper.AppendElement(emelent, "Hidden", IsHidden.ToString());

			// Cache is only written when set; on read, a missing Cache element leaves the property
			// null.
			if (false == string.IsNullOrEmpty(BoardImageCacheFileName))
			{
				XmlHelper.AppendElement(emelent, "Cache", BoardImageCacheFileName);
			}

			if (null != EvernoteBoardSettings)
			{
				// The settings element is wrapped so Deserialize can find it by the fixed
				// EvernoteBoard name whatever the inner element is called.
				XmlHelper.AppendChild(emelent, new XElement( "EvernoteBoard", EvernoteBoardSettings ));
			}

			// Remote storage is written for every board that has one, editable or not.
			if( null != BoardRemoteStorage )
			{
				XmlHelper.WriteElement(emelent, "ShareStorageClass", BoardRemoteStorage.GetStorageClassName());
				XElement sxe = XmlHelper.AppendElement(emelent, "ShareStorageSettings");
				// The storage writes its own settings into the new element, so the XML layout
				// inside it is defined by the storage class.
				BoardRemoteStorage.Serialize(sxe);
			}
		}

		/// <summary>
		/// Reads elements by the names Serialize writes; a missing element takes the default passed
		/// to the reader, such as true for Edittable and false for Hidden.
		/// </summary>
		public void Deserialize(XElement element)
		{
			// XML-> object
			BoardFileName = XmlHelper.ReadElementText(element, "FileName", null);
			if (null == BoardFileName)
			{
				// FileName is the one required entry; without it the board cannot be restored, so
				// loading stops here.
				throw new BulletinBoardException(ErrorCode.FailedToDeserializeBoard, null);
			}

			IsBoardEdittable = XmlHelper.ReadElementBool(element, "Edittable", true );
			BoardBackground = XmlHelper.ReadElementText(element, "Background", null);
			BoardLabel = XmlHelper.ReadElementText(element, "Label", null );
			BoardImageCacheFileName = XmlHelper.ReadElementText(element, "Cache", null);
			string guidString = XmlHelper.ReadElementText(element, "BoardGuid", null);
			// When BoardGuid is absent the Guid property keeps its current value; a malformed
			// string makes the Guid constructor throw.
			if (null != guidString)
			{
				Guid = new Guid(guidString);
			}

			string shareProviderClassName = XmlHelper.ReadElementText(element, "ShareStorageClass", null);
			XElement shareSetting = XmlHelper.SelectSingleNode(element, "ShareStorageSettings");
			if (false == string.IsNullOrEmpty(shareProviderClassName) && null != shareSetting)
			{
				BoardRemoteStorage = Share.StorageFactories.Deserialize(shareProviderClassName, shareSetting);
			}

			XElement evernoteSettingElement = XmlHelper.SelectSingleNode( element, "EvernoteBoard" );
			if( null != evernoteSettingElement )
			{
				// Unwraps the EvernoteBoard element by taking its first child element; First
				// throws if the wrapper has no child elements.
				EvernoteBoardSettings = evernoteSettingElement.Elements().First();
			}

			IsHidden = XmlHelper.ReadElementBool(element, "Hidden", false);
		}

		/// <summary>
		/// キャッシュ手続きのために存在する
		/// </summary>
		/// <returns></returns>
		public bool IsCacheValid()
		{
			// True only when both a cache file name and a background are set; an empty string
			// counts as unset.
			return (false == string.IsNullOrEmpty(BoardImageCacheFileName) &&
					false == string.IsNullOrEmpty(BoardBackground));
		}


	}
}
