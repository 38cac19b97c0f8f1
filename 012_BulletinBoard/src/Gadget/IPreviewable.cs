using System.Windows;

namespace BulletinBoard.Gadget
{
	/// <summary>
	/// 미리보기가 가능한지 체크
	/// </summary>
	interface IPreviewable
	{
		PreviewParam GetPreviewParam();

		System.Windows.Media.ImageSource GetIconImageSource();
	}
}
