/*
 * String constants naming XML elements and attributes: one set describes a folder and file tree
 * listing with names, ids, update times and sizes, and the other names the local storage file and
 * its root and token elements.
 */
using System.Windows;


using BulletinBoard.XmlSpec;

namespace BulletinBoard.BoxNet
{
	static class BoxNetFolder
	{
		internal const string TREE = "tree";

		internal const string FOLDERS = "folders";

		internal const string FOLDER = "folder";

		internal const string FOLDER_NAME = "name";

		internal const string ID = "id";

		internal const string FILES = "files";

		internal const string FILE = "file";

		internal const string FILE_NAME = "file_name";

		internal const string FILE_UPDATED = "updated";

		internal const string FILE_SIZE = "size";

	}

	static class BoxNetStorageXml
	{
		internal const string FILE_NAME = "BoxNetStorage.xml";

		internal const string ROOT_ELM = "BoxNetStorage";

		internal const string TOKEN = "Token";
	}
}
