/*
 * Enumerates error kinds reported across the board application, grouped by area: factory loading,
 * serialization in both directions, archive and restore, drops, layout, XML load and save, sharing
 * and sync, then a separately numbered Evernote block.
 */
namespace BulletinBoard
{
	/// <summary>
	/// Error
	/// </summary>
	public enum ErrorCode
	{
		// Factory
		LoadFactory,
		LoadFactoryDirectory,

		// Deserialize
		DeserializeRecycleBin,
		DeserializeSettings,
		DeserializeBoard,
		DeserializeInk,

		// Serialize
		SerializeRecycleBin,
		SerializeSettings,
		SerializeBoard,
		SerializeInk,

		Restore,
		RestoreFile,
		Archive,
		ArchiveFile,

		// Bulletin board library
		FailedToSerialize,
		FailedToDeserializeBoard,
		FailedToSerializeBoard,
		FailedToLoadGadgetFactory,
		FailedToCreateFile,
		FailedToDrop,
		ArchivedFileIsNotRestored,

		Drop,
		DropFile,

		Initialize,

		Tile,
		Pile,
		Run,

		LoadXml,
		LoadXmlBackup,
		SaveXml,
		SaveXmlBackup,

		DeserializeBoardDelayed,
		RestoreXml,
		ArchiveInvalidPath,
		RestoreInvalidPath,

		FileInputBox,
		FolderInputBox,

		RestoreXmlNotFound,
		DropFileDescriptionZero,
		DropFileContentNotSuported,
		DeserializeInvalidVersion,
		CanNotUploadFolderToSharedBoard,
		BoardFileConverterV2,

		ShareBoard,
		CreateSharedBoard,
		Sync,

		BoxNet,
		DragDropGadgets,

		/// <summary>
		/// UnhandledException takes the implicit value 48, counting from LoadFactory at 0, so all
		/// general codes stay below the explicit block that starts at 100.
		/// </summary>
		UnhandledException,

		// Evernote related errors
		Evernote = 100,
		/// <summary>
		/// From here on every value is explicit, 101 to 119, so these numbers stay fixed even if
		/// general codes are added above.
		/// </summary>
		EvernoteFullSync = 101,
		EvernoteSync = 102,
		EvernoteLogon = 103,
		NoteCacheGuidNotFound = 104,
		EvernoetAddNotebook = 105,
		EvernoteBoardGadgetAdded = 106,
		EvernoteBoardCannotConvert = 107,
		EvernoteAddShareFile = 108,
		OpenSharedBoard = 109,
		EvernoteSearch = 110,
		ImportWebClip = 111,
		CreateDropURLNote= 112,
		EvernoteDropNote = 113,
		EvernoteConvertGadget = 114,
		EvernoteAddClip = 115,
		EvernoteDropFiles = 116,
		EvernoteShare = 117,
		EvernoteDownloadResource = 118,
		EvernoteDownloadNotComplete = 119,
	}
}
