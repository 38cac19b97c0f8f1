using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace BulletinBoard.Share
{
	/// <summary>
	/// A snapshot of the gadget files of a board storage and their last write times, per gadget
	/// GUID; BoardSync compares two of them.
	/// </summary>
	[Serializable]
	class BoardStorageInfo
	{
		Dictionary<Guid, List<FileModifyInfo>> _fileModifyInfos = new Dictionary<Guid, List<FileModifyInfo>>();

		/// <summary>
		/// Lists the files of every gadget directory, a directory named by a GUID; other
		/// directories (LocalCopy) are left out.
		/// </summary>
		public static BoardStorageInfo FromStorage(IBoardStorage storage)
		{
			var info = new BoardStorageInfo();
			foreach (var directory in storage.GetDirectories())
			{
				Guid guid;
				if (!Guid.TryParse(directory, out guid))
				{
					continue;
				}
				var subStorage = storage.GetSubDirectory(directory);
				var files = new List<FileModifyInfo>();
				foreach (var file in subStorage.GetFiles())
				{
					files.Add(new FileModifyInfo { FileName = file, LastWrittenTime = subStorage.GetFileLastWrittenTime(file) });
				}
				info._fileModifyInfos[guid] = files;
			}
			return info;
		}

		public Dictionary<Guid, List<FileModifyInfo>> FileModifyInfos
		{
			get { return _fileModifyInfos; }
		}

		/// <summary>
		/// Null when the gadget has no directory in this snapshot.
		/// </summary>
		public List<FileModifyInfo> GetFileModifyInfosForGadget(Guid gadgetGuid)
		{
			List<FileModifyInfo> infos;
			_fileModifyInfos.TryGetValue(gadgetGuid, out infos);
			return infos;
		}

		/// <summary>
		/// Null when the file is not in the snapshot.
		/// </summary>
		public FileModifyInfo GetGadgetFileModifyInfo(Guid gadgetGuid, string fileName)
		{
			var infos = GetFileModifyInfosForGadget(gadgetGuid);
			if (infos == null)
			{
				return null;
			}
			return infos.Find(f => f.FileName == fileName);
		}

		/// <summary>
		/// Adds the gadget's file names that the list does not hold yet.
		/// </summary>
		public void AddGadgetFiles(Guid gadgetGuid, ref List<string> files)
		{
			var infos = GetFileModifyInfosForGadget(gadgetGuid);
			if (infos == null)
			{
				return;
			}
			foreach (var info in infos)
			{
				if (!files.Contains(info.FileName))
				{
					files.Add(info.FileName);
				}
			}
		}

		public BoardStorageInfo Clone()
		{
			// Deep copy, so that changing a time in the copy leaves this snapshot as it was.
			MemoryStream ms = new MemoryStream();
			Serialize(ms);
			ms.Seek(0, SeekOrigin.Begin);
			return Deserialize(ms);
		}

		public void Serialize(Stream stream)
		{
			BinaryFormatter bf = new BinaryFormatter();
			bf.Serialize(stream, this);
		}

		public static BoardStorageInfo Deserialize(Stream stream)
		{
			BinaryFormatter bf = new BinaryFormatter();
			bf.Binder = new ModifyInfoBinder();
			return (BoardStorageInfo)bf.Deserialize(stream);
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			foreach (var pair in _fileModifyInfos)
			{
				foreach (var info in pair.Value)
				{
					sb.AppendFormat("{0} [{1}] [{2}]\r\n", pair.Key, info.FileName, Utility.FileTimeToString(info.LastWrittenTime));
				}
			}
			return sb.ToString();
		}
	}
}
