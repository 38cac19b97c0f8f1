/*
 * Single-method contract whose OnPinned receives the board, with the same signature as
 * IGadget.OnPinned.
 */
using BulletinBoard.GadgetV1;

namespace LaptopCenterGadget
{
    public interface iconOnGarlaLin
    {
        void OnPinned(IBulletinBoard board);
    }
}
