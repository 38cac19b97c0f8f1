using System;
using System.IO;

namespace BulletinBoard
{
	/// <summary>
	/// Where the user settings and boards live; NormalModeDataStore and EditModeDataStore fill it.
	/// The user folder is %APPDATA%\SOLVIMEX\BulletinBoard (or the /profile folder under it, or
	/// the /profile path itself when it is rooted); the defaults are the "default" folder beside
	/// the program: default\default\default holds the shipped Boards.xml and Boards folder,
	/// default\default\&lt;lang&gt; a language's, and default\&lt;lang&gt; the ones edited with
	/// /edit &lt;lang&gt;, which the normal mode finds through the MUI lookup of default\Boards.xml.
	/// </summary>
	abstract class DataStore
	{
		const string USER_DIR = @"SOLVIMEX\BulletinBoard";

		/// <summary>
		/// The /profile switch's value: a folder of its own for the user data; null for none.
		/// </summary>
		public static string Profile { get; set; }

		protected DataStore()
		{
			_userDir = GetUserDir();
			_defaultSettingDir = Path.Combine(Utility.GetExecutableDirectory(), CmdLine.DEFAULT_BOARDS_DIR);
		}

		public static string GetUserDir()
		{
			string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), USER_DIR);
			if (!string.IsNullOrEmpty(Profile))
			{
				// A rooted profile replaces the folder (Path.Combine keeps the rooted part).
				dir = Path.Combine(dir, Profile);
			}
			return dir;
		}

		/// <summary>
		/// The /clearuserdata switch: deletes the user folder with its boards and settings, so the
		/// next start copies the defaults again.
		/// </summary>
		public static void ClearUserData()
		{
			string dir = GetUserDir();
			if (Directory.Exists(dir))
			{
				Directory.Delete(dir, true);
				MyDebug.WriteLine("ClearUserData [{0}]", dir);
			}
		}

		protected string _userDir;
		protected string _defaultSettingDir;

		protected string GetDefaultSettingsDirectoryPath(string name)
		{
			return Path.Combine(_defaultSettingDir, name);
		}

		protected string GetUserDirectoryPath(string name)
		{
			return Path.Combine(_userDir, name);
		}

		/// <summary>
		/// The board files of a Boards.xml are in the Boards folder beside it.
		/// </summary>
		protected string GetBoardsDir(string boardsFile)
		{
			return Path.Combine(Path.GetDirectoryName(boardsFile), XmlSpec.FileSpec.BOARDS_DIR);
		}

		/// <summary>
		/// Boards.xml, the list of the boards, beside the folder of their files.
		/// </summary>
		public string BoardsFilePath
		{
			get { return Path.Combine(Path.GetDirectoryName(UserBoardsStorage.RootDir), XmlSpec.BoardsXml.FILE_NAME); }
		}

		public abstract Share.LocalStorage UserSettingsStorage { get; }
		public abstract Share.LocalStorage UserBoardsStorage { get; }
		public abstract Share.LocalStorage DefaultBoardsStorage { get; }
	}
}
