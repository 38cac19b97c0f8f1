using System.Windows;
using System.Windows.Controls;

namespace Common
{
	static class ContextMenuHelper
	{
		/// <summary>
		/// Takes the items out of root, so that they can be added to another menu, and hooks
		/// handler to the Click of each MenuItem among them. Separators come along unchanged.
		/// </summary>
		public static object[] GetMenuItems(ItemsControl root, RoutedEventHandler handler)
		{
			object[] items = new object[root.Items.Count];
			root.Items.CopyTo(items, 0);
			root.Items.Clear();
			foreach (object item in items)
			{
				MenuItem menuItem = item as MenuItem;
				if (null != menuItem)
				{
					menuItem.Click += handler;
				}
			}
			return items;
		}
	}
}
