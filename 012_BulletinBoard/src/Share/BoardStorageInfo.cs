using System;
using System.Collections.Generic;
using System.IO;

namespace BulletinBoard.Share
{
	/// <summary>
	/// A snapshot of the gadget files of a board storage and their last write times, per gadget
	/// GUID; BoardSync compares two of them.
	/// SCAFFOLDING: declarations only, to be written for real (issue 8).
	/// </summary>
	[Serializable]
	class BoardStorageInfo
	{
		public static BoardStorageInfo FromStorage(IBoardStorage storage) { throw new NotImplementedException("scaffold"); }
		public Dictionary<Guid, List<FileModifyInfo>> FileModifyInfos { get { throw new NotImplementedException("scaffold"); } }
		public List<FileModifyInfo> GetFileModifyInfosForGadget(Guid gadgetGuid) { throw new NotImplementedException("scaffold"); }
		public FileModifyInfo GetGadgetFileModifyInfo(Guid gadgetGuid, string fileName) { throw new NotImplementedException("scaffold"); }
		public void AddGadgetFiles(Guid gadgetGuid, ref List<string> files) { throw new NotImplementedException("scaffold"); }
		public BoardStorageInfo Clone() { throw new NotImplementedException("scaffold"); }
		public void Serialize(Stream stream) { throw new NotImplementedException("scaffold"); }
		public static BoardStorageInfo Deserialize(Stream stream) { throw new NotImplementedException("scaffold"); }
	}
}
