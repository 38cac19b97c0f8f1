/*
 * Optional hooks a gadget offers into its context menu: it can add custom items, suppress the
 * default menu, expose a settings entry, and adjust the menu as it opens.
 */
using System.Windows.Controls;

namespace BulletinBoard.GadgetV1
{
    public interface IGadgetContextMenu
    {
        bool                         HasCustomMenuItems();
        object[]                     GetCustomMenuItems();
        bool                         SuppressDefaultContextMenu();

        bool                         HasSettingsMenu();
        void                         OnSettingMenuClicked();

         void                        OnGadgetContextMenuOpening(System.Windows.Controls.ContextMenuEventArgs e, ContextMenu contextMenu);
    }
}
