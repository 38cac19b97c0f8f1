using System;
using System.IO;
using System.Windows;
using System.Xml.Linq;

namespace BulletinBoard.Share
{
	/// <summary>
	/// Reports the bytes written so far while a file is uploaded to storage.
	/// </summary>
	public delegate void CreateProgressHandler(long sizeWritten);

	/// <summary>
	/// Network상 저장될 Board.xml과 gadget용 리소스들이 저장되는 StorageFactory를 구성해야한다
	/// </summary>
	public interface IBoardStorage
	{
		/// <summary>
		/// Backs one shared board: Board.xml plus gadget resources, either local or on a network
		/// store.
		/// </summary>
		string[] GetDirectories();

		string[] GetFiles();

		#region IO
		bool FileExists(System.String file);
		bool DirectoryExists(System.String directory);

		Stream OpenRead(string file);


		/// <summary>
		/// Contents are written under the given name, with progress reported through the handler.
		/// </summary>
		void Create(string file, Stream contents, CreateProgressHandler progressHandler);
		void CreateDirectory(string dir);

		void DeleteFile(string file);
		void DeleteDirectory(string directory);
		#endregion

		/// <summary>
		/// 현재 Storage에서 사용하는 file을 복제한다.
		/// </summary>
		/// <param name="fileName">파일이름</param>
		/// <param name="localPath">복제할 파일 경로</param>
		void CopyToLocalPath(string fileName, string localPath);

		#region Lock
		/// <summary>
		/// Takes the write lock for the named user; returns false when the storage is already
		/// locked.
		/// </summary>
		bool TryLock(string userName);
		void Unlock();
		#endregion

		void RefreshStorageInfo();

		/// <summary>
		/// Returns a storage rooted at the named child directory.
		/// </summary>
		IBoardStorage GetSubDirectory(string directory);

		// 현재 연결 상태인지 리턴
		bool IsConnected();

		bool IsEqual(IBoardStorage another);

		/// <summary>
		/// Returned as a long, so callers compare values rather than read them as a date.
		/// </summary>
		long GetFileLastWrittenTime(string file);

		long GetFileSize(string file);

		#region Serialize/Deserialize
		void DeleteStorage();

		// XML로 설정을 저장
		void Serialize(XElement xmlElement);

		// XML에서 읽어올 수 있는 고유 storage Factory 이름
		// Deserialize는 Factory별로 개별적으로 처리된다. 비로컬스토리지인 경우 Shared Storage를 XML로 초기화하는 과정이 추가로 필요하기 때문
		string GetStorageClassName();

		// Board 목록에서 보일
		string GetDescription();
		#endregion Serialize/Deserialize
	}

	/// <summary>
	/// Rebuilds a storage from its saved XML; picked by matching GetStorageClassName against the
	/// saved class name.
	/// </summary>
	public interface IBoardStorageFactory
	{
		// XML에서 Storage를 복원
		IBoardStorage Deserialize(System.Xml.Linq.XElement xmlElement);

		string GetStorageClassName();
	}
}
