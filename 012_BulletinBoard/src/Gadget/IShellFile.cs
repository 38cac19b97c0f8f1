using System.Windows;
using System.Windows.Media.Effects;


using System.Xml.Linq;

using BulletinBoard.ApiAccessor;
using BulletinBoard.XmlSpec;



namespace BulletinBoard.Gadget
{
	/// <summary>
	/// 다음과 같은 종류를 고려
	/// 1. 로컬디스크의 파일
	/// 2. 인터넷상의 URL
	/// 3. other
	/// </summary>
	public interface IShellFile
	{
		string FileName
		{
			get;
		}

		string FilePath
		{
			get;
		}

		string PreviewPath
		{
			get;
		}

		string ToolTipDescription
		{
			get;
		}

		string TargetPath
		{
			get;
		}

		// P2P의 Shell에서는 실행하면 안된다
		bool IsExecutable
		{
			get;
		}

		// FilePath가 실제 로컬 파일 Path인지 확인
		bool IsFilePath
		{
			get;
		}

		ThumbnailBuilder CreateThumbnailBuilder();

		/// <summary>
		/// SHFileOperation을 위한 ShellItem을 리턴
		/// </summary>
		ShellItem CreateShellItem();

		void Execute();
		void ExecuteCopy(string path);

		void GetShellItemInfo(out string displayName, out bool isFolder);

		/// <summary>
		/// isRelative stores the path relative to the board so the board can be moved.
		/// </summary>
		void Serialize(XElement xmlElement, bool isRelative);
	}
}
