using System;

namespace BulletinBoard
{
	/// <summary>
	/// Where the user settings and boards live; NormalModeDataStore and EditModeDataStore fill it.
	/// SCAFFOLDING: declarations only, to be written for real (issue 6).
	/// </summary>
	abstract class DataStore
	{
		protected DataStore() { throw new NotImplementedException("scaffold"); }

		public static string GetUserDir() { throw new NotImplementedException("scaffold"); }
		protected string _userDir;
		protected string _defaultSettingDir;
		protected string GetDefaultSettingsDirectoryPath(string name) { throw new NotImplementedException("scaffold"); }
		protected string GetUserDirectoryPath(string name) { throw new NotImplementedException("scaffold"); }
		protected string GetBoardsDir(string boardsFile) { throw new NotImplementedException("scaffold"); }
		public abstract Share.LocalStorage UserSettingsStorage { get; }
		public abstract Share.LocalStorage UserBoardsStorage { get; }
		public abstract Share.LocalStorage DefaultBoardsStorage { get; }
	}
}
