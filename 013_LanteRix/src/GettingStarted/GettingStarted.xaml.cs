/*
 * A board gadget that shows a titled checklist of up to six items read from its saved XML. The
 * constructor fills the fixed slot array from that XML, and LoadText turns the filled slots into
 * CheckItem rows. Serialize writes the same slots back in the same element layout, so a saved
 * gadget reloads unchanged. Clicks, checks and deletes change a slot and then report through the
 * board given at OnPinned; that board is null until then, so earlier changes are not reported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using BulletinBoard.GadgetV1;
using LanteRix;

namespace GettingStarted
{
	/// <summary>
	/// Getting-started checklist: a title and up to six items. A click on an item launches it; an
	/// item whose condition is AfterLaunch is then checked. In edit mode a right click opens the
	/// PropertyDialog.
	/// </summary>
	public partial class GettingStarted : UserControl, IGadget
	{
		public struct Data
		{
			public enum ConditionOfClicked
			{
				None,
				AfterLaunch
			}
			public string content;
			public string launchitem;
			public string parameters;
			public string launchitem64;
			public string parameters64;
			public ConditionOfClicked conditionofclicked;
			public bool check;
		}

		/// <summary>
		/// Fixed slot count. An item's saved ID is its index into the slot array, so IDs must lie
		/// between 0 and 5.
		/// </summary>
		private const int MAX_ITEMS = 6;

		/// <summary>
		/// One slot per item; a slot whose content is null is empty.
		/// </summary>
		internal Data[] _data = new Data[MAX_ITEMS];
		internal string title;

		private IBulletinBoard _bulletinboard;
		private IBulletinBoardInternal _bulletinboardinternal;

		public GettingStarted(XmlElement elm, double width, double height)
		{
			InitializeComponent();
			if (elm != null)
			{
				XmlNode root = elm.SelectSingleNode(IconElementName.GS_ROOT);
				if (root != null)
				{
					title = Functions.getInterText(root, IconElementName.TITLE);
					foreach (XmlNode item in root.SelectNodes(IconElementName.ITEM))
					{
						// The ID picks the slot. A duplicate ID overwrites the earlier item, and a
						// non-numeric or out-of-range ID throws here.
						int id = int.Parse(Functions.getInterText(item, IconElementName.ID));
						_data[id].content = Functions.getInterText(item, IconElementName.CONTENT);
						_data[id].launchitem = Functions.getInterText(item, IconElementName.LAUNCHITEM32);
						_data[id].parameters = Functions.getInterText(item, IconElementName.PARAMETERS32);
						_data[id].launchitem64 = Functions.getInterText(item, IconElementName.LAUNCHITEM64);
						_data[id].parameters64 = Functions.getInterText(item, IconElementName.PARAMETERS64);
						// Only the exact text "true" checks the item; any other text reads as
						// unchecked.
						_data[id].check = Functions.getInterText(item, IconElementName.CHECK) == "true";
						// Any condition text other than the after-launch marker becomes None,
						// including the "None" that Serialize writes.
						_data[id].conditionofclicked = Functions.getInterText(item, IconElementName.CONDITION) == IconElementName.AFTERLAUNCH
							? Data.ConditionOfClicked.AfterLaunch : Data.ConditionOfClicked.None;
					}
				}
			}
			LoadText();
		}

		/// <summary>
		/// Shows the title and one CheckItem per filled slot.
		/// </summary>
		public void LoadText()
		{
			labelTitle.Text = title;
			// Rows are rebuilt from scratch on every call, so a slot change shows only after
			// LoadText runs again.
			items.Children.Clear();
			for (int i = 0; i < MAX_ITEMS; i++)
			{
				if (_data[i].content == null)
					continue;
				// The row keeps its slot index, not its position in the list, so gaps left by
				// deleted items do not shift later items.
				CheckItem item = new CheckItem(this, i);
				item.button.Content = _data[i].content;
				item.checkBox1.IsChecked = _data[i].check;
				// Items are edited in the property dialog.
				item.textBox1.Visibility = Visibility.Collapsed;
				items.Children.Add(item);
			}
		}

		public void NotifyClick(int id)
		{
			// Data is a struct, so d is a copy. The check below updates the slot itself through
			// NotifyCheck.
			Data d = _data[id];
			// On a failed launch the error is shown (only once pinned), and the item is not
			// checked.
			if (!Functions.ExecuteCommandLine3264(d.launchitem, d.parameters, d.launchitem64, d.parameters64))
			{
				if (_bulletinboard != null)
					_bulletinboard.ShowErrorMessage((string)FindResource("LaunchError"), null, null);
				return;
			}
			if (d.conditionofclicked == Data.ConditionOfClicked.AfterLaunch)
			{
				NotifyCheck(id, true);
				// NotifyCheck does not rebuild the rows, so this rebuild is what sets the new
				// check mark on the row.
				LoadText();
			}
		}

		public void NotifyDelete(int id)
		{
			// A default Data has null content, which marks the slot empty for both LoadText and
			// Serialize.
			_data[id] = default(Data);
			LoadText();
			SettingUpdated();
		}

		public void NotifyCheck(int id, bool check)
		{
			// There is no rebuild here; NotifyClick calls LoadText itself after calling this.
			_data[id].check = check;
			SettingUpdated();
		}

		private void SettingUpdated()
		{
			if (_bulletinboard != null)
				_bulletinboard.OnGadgetSettingUpdated(this);
		}

		private void RClickUp(object sender, MouseButtonEventArgs e)
		{
			// The dialog opens only in edit mode, and only on a board that implements
			// IBulletinBoardInternal (see OnPinned).
			if (_bulletinboardinternal == null || !_bulletinboardinternal.IsEditting())
				return;
			PropertyDialog dialog = new PropertyDialog(this);
			dialog.Owner = _bulletinboard.GetWindow();
			dialog.ShowDialog();
		}

		#region IGadget

		public FrameworkElement GetFrameworkElement()
		{
			return this;
		}

		public string GetGadgetClassName()
		{
			return typeof(GettingStarted).FullName;
		}

		public void OnDoubleClick(MouseButtonEventArgs e)
		{
		}

		public bool IsWidthResizable()
		{
			return false;
		}

		public bool IsHeightResizable()
		{
			return false;
		}

		public ResizeType IsResizable()
		{
			return ResizeType.None;
		}

		public bool IsRotatable()
		{
			return false;
		}

		public bool HasTooltip()
		{
			return false;
		}

		public string GetTooltipText()
		{
			return "";
		}

		public bool IsDraggable(Point pointOnGadget)
		{
			return true;
		}

		public bool IsSerializable()
		{
			return true;
		}

		public void Serialize(XmlElement xmlElement, string xmlFilePath)
		{
			XmlDocument doc = xmlElement.OwnerDocument;
			// Writes the same GS_ROOT layout the constructor reads under the given element. Empty
			// slots are skipped, and each item's slot index is written as its ID.
			XmlElement root = doc.CreateElement(IconElementName.GS_ROOT);
			xmlElement.AppendChild(root);
			root.AppendChild(doc.CreateElement(IconElementName.TITLE)).InnerText = title;
			for (int i = 0; i < MAX_ITEMS; i++)
			{
				if (_data[i].content == null)
					continue;
				XmlElement item = doc.CreateElement(IconElementName.ITEM);
				root.AppendChild(item);
				item.AppendChild(doc.CreateElement(IconElementName.ID)).InnerText = i.ToString();
				item.AppendChild(doc.CreateElement(IconElementName.CONTENT)).InnerText = _data[i].content;
				item.AppendChild(doc.CreateElement(IconElementName.LAUNCHITEM32)).InnerText = _data[i].launchitem;
				item.AppendChild(doc.CreateElement(IconElementName.PARAMETERS32)).InnerText = _data[i].parameters;
				item.AppendChild(doc.CreateElement(IconElementName.LAUNCHITEM64)).InnerText = _data[i].launchitem64;
				item.AppendChild(doc.CreateElement(IconElementName.PARAMETERS64)).InnerText = _data[i].parameters64;
				item.AppendChild(doc.CreateElement(IconElementName.CHECK)).InnerText = _data[i].check ? "true" : "false";
				item.AppendChild(doc.CreateElement(IconElementName.CONDITION)).InnerText =
					_data[i].conditionofclicked == Data.ConditionOfClicked.AfterLaunch ? IconElementName.AFTERLAUNCH : "None";
			}
		}

		public void OnPinned(IBulletinBoard board)
		{
			_bulletinboard = board;
			// This is a soft cast: a board without the internal interface leaves this null, which
			// turns off the right-click dialog.
			_bulletinboardinternal = board as IBulletinBoardInternal;
		}

		public void OnUnpinned()
		{
		}

		public void OnDestroy()
		{
		}

		public Size GetSize()
		{
			return new Size(ActualWidth, ActualHeight);
		}

		public void SetSize(Size size, ResizeEdge edge)
		{
		}

		#endregion
	}
}
