/*
 * Provides the gadget's right-click menu, which forwards each item's click to the owning gadget.
 * SetThumbnailMenu shows only the items that fit the current display mode.
 */
using System.Windows;
using System.Windows.Controls;

namespace WebThumbnailGadget
{
  /// <summary>
  /// Interaction logic for contextmenu.xaml
  /// </summary>
  public partial class ContextMenu_1 : ContextMenu
  {
    private WebThumbnailGadget gadget;
    public ContextMenu_1(WebThumbnailGadget g)
    {
      this.gadget = g;
      InitializeComponent();
    }

    public void SetThumbnailMenu(bool isthumbnail)
    {
      // In thumbnail mode the menu offers a switch to icon mode plus Reload; in icon mode it
      // offers only the switch back to thumbnail mode.
      if (isthumbnail)
      {
        this.Thumbnail.Visibility = Visibility.Collapsed;
        this.Icon.Visibility = Visibility.Visible;
        this.Reload.Visibility = System.Windows.Visibility.Visible;
      }
      else
      {
        this.Thumbnail.Visibility = System.Windows.Visibility.Visible;
        this.Icon.Visibility = Visibility.Collapsed;
        this.Reload.Visibility = System.Windows.Visibility.Collapsed;
      }
    }

    private void clickReload(object o, RoutedEventArgs e)
    {
      gadget.Reload();
    }

    private void clickThumbnail(object o, RoutedEventArgs e)
    {
      gadget.SetThumbnailMode(true);
    }

    private void clickIcon(object o, RoutedEventArgs e)
    {
      gadget.SetThumbnailMode(false);
    }

    private void clickOpen(object o, RoutedEventArgs e)
    {
      gadget.Open();
    }

    private void clickDelete(object o, RoutedEventArgs e)
    {
      gadget.Delete();
    }
  }
}
