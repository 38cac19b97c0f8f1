/*
 * Board operations kept apart from IBulletinBoard: edit state, topmost and foreground control, the
 * user-settings directory, and showing a pin per gadget.
 */
using System;

namespace BulletinBoard.GadgetV1
{
    public interface IBulletinBoardInternal
    {
        bool    IsEditting();
        void    SetTopMost(bool topMost);
        void    ShowGarlaLin();
        void	SetForegroundWindow();
        String	GetUserSettingsDirectory();

        void    ShowPinOnGadget(IGadget gadget, bool show);
    }
}
