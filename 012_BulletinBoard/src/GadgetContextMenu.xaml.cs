/*
 * Sets up a gadget frame's context menu again at every opening, from the gadget's optional
 * interfaces and the board's state. OnContextMenuOpening first undoes any multi-selection hiding
 * left from the last opening and replaces the previous custom items at the top. It then sets the
 * visibility and enabled state of the fixed items and lets the gadget and VegaSettings adjust the
 * menu. Only after that does it hide items for a multi-selection. The click handlers act on the
 * board's whole selection through the board and GadgetClipboard.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BulletinBoard.Gadget;
using BulletinBoard.Vega;

namespace BulletinBoard
{
    /// <summary>
    /// The context menu of a gadget's frame: the gadget's own items (IGadgetContextMenu) and its
    /// settings, then Cut, Copy and Unpin of the selected gadgets.
    /// </summary>
    public partial class GadgetContextMenu : ContextMenu
    {
        private GadgetBase _gadgetBase;
        private Board _board;

        /// <summary>
        /// The gadget's custom items currently at the top of the menu; they are asked for again at
        /// each opening.
        /// </summary>
        private List<object> _customItems = new List<object>();

        /// <summary>
        /// The visibility of every menu item, by index, saved while a multi-selection has hidden
        /// items; null when nothing is hidden.
        /// </summary>
        private List<Visibility> _originalVisibility = null;

        public GadgetContextMenu(GadgetBase gadgetBase, Board board)
        {
            _gadgetBase = gadgetBase;
            _board = board;
            InitializeComponent();
        }

        /// <summary>
        /// Called as the menu opens. isOnBoard is false for a gadget shown on a note grid, which
        /// gets only the gadget's own items. A menu left with nothing to show does not open.
        /// </summary>
        public void OnContextMenuOpening(ContextMenuEventArgs e, bool isOnBoard)
        {
            // This restore must come first: the saved visibilities are matched by index, so they
            // have to be put back before the custom items are removed and the item list shifts.
            MultiSelectionContextMenu(false);

            foreach (object item in _customItems)
            {
                this.Items.Remove(item);
            }
            _customItems.Clear();
            IGadgetContextMenu gadgetMenu = _gadgetBase.Gadget as IGadgetContextMenu;
            if (gadgetMenu != null && gadgetMenu.HasCustomMenuItems())
            {
                object[] items = gadgetMenu.GetCustomMenuItems();
                if (items != null)
                {
                    foreach (object item in items)
                    {
                        // Inserting at the current count keeps the gadget's order: items A and B
                        // go to index 0 and then 1, above the fixed items from XAML.
                        this.Items.Insert(_customItems.Count, item);
                        _customItems.Add(item);
                    }
                }
            }

            bool hasSettings = gadgetMenu != null && gadgetMenu.HasSettingsMenu();
            // Cut, Copy and Unpin show only on a board and only when the gadget does not ask to
            // suppress them. The separator also needs a settings item or custom items above it.
            bool isDefault = isOnBoard && !(gadgetMenu != null && gadgetMenu.SuppressDefaultContextMenu());
            menuSettings.Visibility = hasSettings ? Visibility.Visible : Visibility.Collapsed;
            menuSeparator.Visibility = (isDefault && (hasSettings || 0 < _customItems.Count)) ? Visibility.Visible : Visibility.Collapsed;
            menuCut.Visibility = isDefault ? Visibility.Visible : Visibility.Collapsed;
            menuCopy.Visibility = menuCut.Visibility;
            menuClear.Visibility = menuCut.Visibility;

            IGadget2 gadget2 = _gadgetBase.Gadget as IGadget2;
            // A gadget without IGadget2 counts as allowing both copy and unpin. Cut is enabled
            // only when both are allowed.
            bool canNotCopy = gadget2 != null && GetGadgetPropertyResult.True == gadget2.GetGadgetProperty(GadgetProperties.CanNotCopy);
            bool canNotUnpin = gadget2 != null && GetGadgetPropertyResult.True == gadget2.GetGadgetProperty(GadgetProperties.CanNotUnpin);
            // Visible board items can still be disabled: on a board where IsRunningEdittable is
            // false they show but cannot be clicked.
            bool isEdittable = isOnBoard && _board.IsRunningEdittable();
            menuCut.IsEnabled = isEdittable && !canNotCopy && !canNotUnpin;
            menuCopy.IsEnabled = isEdittable && !canNotCopy;
            menuClear.IsEnabled = isEdittable && !canNotUnpin;

            if (gadgetMenu != null)
            {
                gadgetMenu.OnGadgetContextMenuOpening(e, this);
            }
            // The gadget's hook and VegaSettings run before the multi-selection step, so whatever
            // they show or hide is captured in the snapshot and restored at the next opening.
            VegaSettings.SetupContextMenu(this);

            // With more than one gadget selected, only Cut, Copy and Unpin stay visible, and their
            // handlers act on the whole selection.
            if (isOnBoard && 1 < _board.GetSelectedGadgets().Count)
            {
                MultiSelectionContextMenu(true);
            }

            // Only the visibility this method computed is counted; items shown by the gadget hook
            // or by VegaSettings do not keep an otherwise empty menu open.
            if (!isDefault && !hasSettings && 0 == _customItems.Count)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The cast holds because the settings item is visible only when the gadget implements
        /// IGadgetContextMenu and reports a settings menu.
        /// </summary>
        private void settings_Click(object sender, RoutedEventArgs e)
        {
            ((IGadgetContextMenu)_gadgetBase.Gadget).OnSettingMenuClicked();
        }

        private void cut_Click(object sender, RoutedEventArgs e)
        {
            _board.CutSelectedGadgets(GadgetClipboard.Clipboard);
        }

        private void copy_Click(object sender, RoutedEventArgs e)
        {
            _board.CopySelectedGadgets(GadgetClipboard.Clipboard);
        }

        private void clear_Click(object sender, RoutedEventArgs e)
        {
            _board.UnpinSelectedGadgets(null);
        }

        public void MultiSelectionContextMenu(bool isMultiSelection)
        {
            try
            {
                if (isMultiSelection)
                {
                    // Only the first call with true takes the snapshot; a repeat call would
                    // otherwise record already-collapsed states as the originals.
                    if (_originalVisibility == null)
                    {
                        _originalVisibility = new List<Visibility>();
                        foreach (object item in this.Items)
                        {
                            UIElement uiItem = item as UIElement;
                            if (uiItem != null)
                            {
                                _originalVisibility.Add(uiItem.Visibility);
                                // 複数選択で表示するアイテムを決める
                                if (uiItem != menuCut && uiItem != menuCopy && uiItem != menuClear)
                                {
                                    uiItem.Visibility = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                // Items that are not UIElements get a placeholder entry so the
                                // indexes stay aligned with Items.
                                _originalVisibility.Add(Visibility.Visible);
                            }
                        }
                    }
                }
                else
                {
                    if (_originalVisibility != null)
                    {
                        for (int ix = 0; ix < _originalVisibility.Count; ix++)
                        {
                            // Index matching assumes Items still has the order it had when the
                            // snapshot was taken.
                            UIElement uiItem = this.Items[ix] as UIElement;
                            if (uiItem != null)
                            {
                                uiItem.Visibility = _originalVisibility[ix];
                            }
                        }
                        _originalVisibility = null;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the menu still opens.
                MyDebug.WriteLine(e);
            }
        }
    }
}
