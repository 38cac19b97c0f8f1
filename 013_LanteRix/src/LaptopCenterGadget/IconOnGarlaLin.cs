/*
 * Callback through which an icon receives the board it has been pinned to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;

using TosWebSliceHelper;

using LaptopCenter;
using BulletinBoard.GadgetV1;

namespace LaptopCenterGadget{
interface iconOnGarlaLin{
	void OnPinned(IBulletinBoard board);
	}
}
