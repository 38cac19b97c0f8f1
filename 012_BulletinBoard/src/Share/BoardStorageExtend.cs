/*
 * Adds a Create overload that forwards to IBoardStorage.Create, passing null as the third
 * argument.
 */
using System.IO;

namespace BulletinBoard.Share
{
	public static class BoardStorageExtend
    {
		public static void Create(this IBoardStorage storage, string file, Stream contents)
        {
			storage.Create(file, contents, null);
        }
    }
}
