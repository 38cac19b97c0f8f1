/*
 * Declares a gadget's file store, addressed by file name, with copying to and from local file
 * system paths.
 */
using System.IO;
using System.IO.Packaging;

namespace BulletinBoard.Gadget
{
	public interface IGadgetStorage
	{
		// WriteableStorage
		string[] GetFiles();
		bool FileExists( string file );
		Stream OpenRead( string file );
		void Create(string file, Stream contents);
		bool CreateNew(string file, Stream contents);
		void DeleteFile(string file);
        string CopyFromLocal(string localPath, bool deleteLocal);
		void CopyToLocal(string file, string localPath);
	}
}
