/*
 * Callback type carrying a dropped file's name and its raw bytes.
 */
using System.Windows;

namespace BulletinBoard.FileContentDrop
{
	public delegate void DroppedByteArrayAvailableHandler(object sender, string filename, byte[] bytes);
}
