namespace BulletinBoard.XmlSpec
{
	static class FileSpec
	{
		/// <summary>
		/// Boards라는 이름의 디렉토리에 Gadget등이 저장됨
		/// </summary>
		internal const string BOARDS_DIR = "Boards";

		internal const string FILE_THUMBNAIL_DIR = "Thumbnails";

		internal const string FILE_COPY_DIR = "Copies";

		internal const string TEMP_DIR = "Temp";

		/// <summary>
		/// Shell shortcut extension, used to recognise links apart from target files.
		/// </summary>
		internal const string LINK_EXT = ".lnk";
	}
}
