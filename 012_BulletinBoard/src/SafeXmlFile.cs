using System;
using System.IO;
using System.Xml.Linq;
using BulletinBoard.Share;

namespace BulletinBoard
{
	/// <summary>
	/// Saves the program's XML files so that a crash while writing never loses both the old and
	/// the new contents: the new one is written to "&lt;file&gt;.saving" (Globals.SAVING_EXT), the
	/// old one becomes "&lt;file&gt;.bak" (Globals.BACKUP_EXT), then the new one takes the file's
	/// name. A load with useBackup falls back on the backup when the file is missing or broken.
	/// A storage that is not a folder of this computer gets the backup as a copy, and a remote
	/// storage (the share) neither.
	/// </summary>
	static class SafeXmlFile
	{
		public static XDocument Load(string path, bool useBackup)
		{
			try
			{
				return XDocument.Load(path);
			}
			catch (Exception ex)
			{
				string backup = path + Globals.BACKUP_EXT;
				if (!useBackup || !File.Exists(backup))
				{
					throw;
				}
				ErrorMessage.WriteErrorLog("LoadXml: the backup is read", path, ex);
				return XDocument.Load(backup);
			}
		}

		public static void Save(string path, XDocument doc, bool useBackup)
		{
			string saving = path + Globals.SAVING_EXT;
			string backup = path + Globals.BACKUP_EXT;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			doc.Save(saving);
			if (File.Exists(path))
			{
				if (useBackup)
				{
					if (File.Exists(backup))
					{
						File.Delete(backup);
					}
					File.Move(path, backup);
				}
				else
				{
					File.Delete(path);
				}
			}
			File.Move(saving, path);
		}

		public static XDocument Load(IBoardStorage storage, string fileName, bool useBackup)
		{
			LocalStorage local = storage as LocalStorage;
			if (local != null)
			{
				return Load(local.GetPath(fileName), useBackup);
			}
			try
			{
				return LoadRemote(storage, fileName);
			}
			catch (Exception ex)
			{
				string backup = fileName + Globals.BACKUP_EXT;
				if (!useBackup || !storage.FileExists(backup))
				{
					throw;
				}
				ErrorMessage.WriteErrorLog("LoadXml: the backup is read", fileName, ex);
				return LoadRemote(storage, backup);
			}
		}

		public static void Save(IBoardStorage storage, string fileName, XDocument doc, bool useBackup)
		{
			LocalStorage local = storage as LocalStorage;
			if (local != null)
			{
				Save(local.GetPath(fileName), doc, useBackup);
				return;
			}
			if (useBackup && storage.FileExists(fileName))
			{
				using (Stream old = storage.OpenRead(fileName))
				{
					storage.Create(fileName + Globals.BACKUP_EXT, old);
				}
			}
			SaveRemote(storage, fileName, doc);
		}

		public static XDocument LoadRemote(IBoardStorage storage, string fileName)
		{
			using (Stream stream = storage.OpenRead(fileName))
			{
				if (stream == null)
				{
					throw new FileNotFoundException(fileName);
				}
				return XDocument.Load(stream);
			}
		}

		public static void SaveRemote(IBoardStorage storage, string fileName, XDocument doc)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				doc.Save(stream);
				stream.Seek(0, SeekOrigin.Begin);
				storage.Create(fileName, stream);
			}
		}
	}
}
