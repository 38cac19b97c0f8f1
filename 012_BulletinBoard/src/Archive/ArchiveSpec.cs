/*
 * Fixed archive paths for the board XML and its files folder, plus a progress callback type.
 */
namespace BulletinBoard.Archive
{
	static class ArchiveSpec
	{
		internal const string ARCHIVE_XML_URI = "/board.xml";

		internal const string ARCHIVE_FILES_URI = "/files/";
	}

	public delegate void ProgressWindowHandler(object value);
}
