using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BulletinBoard
{
    public partial class GadgetContextMenu : ContextMenu
    {
        /// <summary>
        /// Saved visibility of every menu item by index while in multi-selection mode; null means
        /// the menu is in its normal state.
        /// </summary>
        private List<Visibility> _originalVisibility = null;

        public GadgetContextMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps only Cut, Copy and Clear for several selected items and restores the saved state
        /// when called with false.
        /// </summary>
        public void MultiSelectionContextMenu(bool isMultiSelection)
        {
            try
            {
                if (isMultiSelection)
                {
                    // A second call with true while already trimmed does nothing, so the saved
                    // state is not replaced by the trimmed one.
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
                                // Non-UIElement items get a placeholder so indices stay aligned
                                // with Items.
                                _originalVisibility.Add(Visibility.Visible);
                            }
                        }
                    }
                }
                else
                {
                    if (_originalVisibility != null)
                    {
                        // Restore relies on the Items list being unchanged since it was saved; a
                        // changed list breaks the index mapping.
                        for (int ix = 0; ix < _originalVisibility.Count; ix++)
                        {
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
                MyDebug.WriteLine(e);
            }
        }
    }
}
