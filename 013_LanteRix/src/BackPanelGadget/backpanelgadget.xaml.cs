/*
 * Presents four editable text labels as a fixed back panel on a bulletin board, implementing the
 * gadget interfaces the host calls into. The constructor restores the label texts from child
 * elements of a saved XML element, and Serialize writes them back as child elements with the same
 * names. OnPinned must run before any label edit, because the edit handlers use the board
 * references it stores to check edit mode and to own the dialog. Each edit opens
 * GlobalPropertyDialog with only its content field shown and copies the result back into the
 * label.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Xml;

using BulletinBoard.GadgetV1;                // アドオンで提供されているインターフェイスが定義されている名前空間
using LanteRix;

namespace BackPanelGadget
{
	public partial class BackPanelGadget : UserControl, IGadget, IGadgetInternal, GlobalPropertyDialog.NotifyChanged
	{
		#region Loacal member
		/// <summary>
		/// The host board, set in OnPinned and null until then; it supplies the owner window for
		/// edit dialogs.
		/// </summary>
		IBulletinBoard					_bulletinboard;							// ガジェットをホストしているSticky Noteを識別するインスタンス
		/// <summary>
		/// The same board cast to its internal interface, used only to ask whether the board is in
		/// edit mode.
		/// </summary>
		IBulletinBoardInternal _bulletinboardinternal;
		#endregion
		/// <summary>
		/// w and h are not used, so this constructor sets no size.
		/// </summary>
		public BackPanelGadget(double w, double h)
		{
            this.InitializeComponent();				// 必须调用此方法以初始化各组件
		}

		public BackPanelGadget(XmlElement elm, double w, double h)
		{		
			this.InitializeComponent();				// 必须调用此方法以初始化各组件

			// A null element, as for a new gadget, leaves every label at its markup text.
			if (elm != null)
			{
				// Lookups are by child name, so the order in which Serialize writes the elements
				// does not matter.
				XmlNode node = elm.SelectSingleNode("LaptopService");
				if (node != null)
				{
                    // An element that is present but empty, e.g. <LaptopService/>, keeps the
                    // markup default instead of blanking the label, because only non-empty text
                    // replaces it.
                    if (node.InnerText != "")
						labelLaptopService.Text = node.InnerText;
				}
				node = elm.SelectSingleNode("LaptopCenter");
				if (node != null)
				{
					if (node.InnerText != "")
						labelLaptopCenter.Text = node.InnerText;
				}
				node = elm.SelectSingleNode("MessageCenter");
				if (node != null)
				{
					if (node.InnerText != "")
						labelMessageCenter.Text = node.InnerText;
				}
				node = elm.SelectSingleNode("FeaturedPrograms");
				if (node != null)
				{
					if (node.InnerText != "")
						labelFeaturedPrograms.Text = node.InnerText;
				}
			}
		}

		public FrameworkElement GetFrameworkElement() { return this; }

		public string GetGadgetClassName() { return typeof(BackPanelGadget).FullName; }

		
		public void OnDoubleClick(MouseButtonEventArgs e) 
		{
		}

		/// <summary>
		/// The size is fixed: both axes and the combined ResizeType report no resizing, and
		/// rotation is off.
		/// </summary>
		public bool IsWidthResizable() { return false; }
		public bool IsHeightResizable() { return false; }
		public ResizeType IsResizable() { return ResizeType.None; }
		public bool IsRotatable() { return false; }

		public bool HasTooltip() { return false; }
		public string GetTooltipText() { return ""; }

		public bool IsDraggable(Point pointOnGadget) { return true; }

		public bool IsSerializable() { return false; }
		/// <summary>
		/// Appends one child element per label, named as the constructor reads them, so a saved
		/// element can be passed back through the constructor to rebuild the same labels.
		/// </summary>
		public void Serialize(System.Xml.XmlElement xmlElement, string xmlFilePath) {
			
			// A null target writes nothing.
			if (xmlElement != null)
			{
                XmlDocument doc = xmlElement.OwnerDocument;
				XmlElement elm;

				elm = doc.CreateElement("MessageCenter");
				if (elm != null)
				{
					elm.InnerText = labelMessageCenter.Text;
					xmlElement.AppendChild(elm);
				}

				elm = doc.CreateElement("LaptopCenter");
				if (elm != null)
				{
					elm.InnerText = labelLaptopCenter.Text;
					xmlElement.AppendChild(elm);
				}

				elm = doc.CreateElement("LaptopService");
				if (elm != null)
				{
					elm.InnerText = labelLaptopService.Text;
					xmlElement.AppendChild(elm);
				}

				elm = doc.CreateElement("FeaturedPrograms");
				if (elm != null)
				{
					elm.InnerText = labelFeaturedPrograms.Text;
					xmlElement.AppendChild(elm);
				}
			}
		}

		/// <summary>
		/// The cast throws InvalidCastException if the host board does not also implement
		/// IBulletinBoardInternal.
		/// </summary>
		public void OnPinned(IBulletinBoard board)
		{
			this._bulletinboard = board;
			this._bulletinboardinternal = (IBulletinBoardInternal)board;
		}
		public void OnUnpinned() { }
		public void OnDestroy() { }
		/// <summary>
		/// Reports the rendered size, which lags behind SetSize until WPF runs a layout pass,
		/// because SetSize only sets Width and Height.
		/// </summary>
		public Size GetSize() { return new Size(ActualWidth, ActualHeight); }

		public void SetSize(Size size, ResizeEdge edge)
		{
            this.Width = size.Width;
			this.Height = size.Height;
		}

		public bool IsDraggable(MouseButtonEventArgs e) { return true; }

		public void SetEditable(bool editable)
		{
		}

		public bool IsBottomMost() { return true; }

		/// <summary>
		/// Runs only while the board is in edit mode; outside it, a mouse press on the label does
		/// nothing.
		/// </summary>
		private void EditLaptopCenter(object sender, MouseButtonEventArgs e)
		{
			if (!_bulletinboardinternal.IsEditting())
				return;
            GlobalPropertyDialog.Data data;
            data = new GlobalPropertyDialog.Data();
            data.content = labelLaptopCenter.Text;
            // The four false flags hide the tooltip, launch item, image file and background
            // sections, so only the content text can be edited.
            GlobalPropertyDialog dialog = new GlobalPropertyDialog(this, data, false, false, false, false);
            Window owner = _bulletinboard.GetWindow();
            dialog.Owner = owner;
            // Do leaves data untouched on cancel, so the next line writes back the label's
            // original text; on OK it holds the new content.
            dialog.Do(ref data);
			labelLaptopCenter.Text = data.content;
        }

		/// <summary>
		/// Same flow as EditLaptopCenter, for the message center label.
		/// </summary>
		private void EditMessageCenter(object sender, MouseButtonEventArgs e)
		{
			if (!_bulletinboardinternal.IsEditting())
				return;
            GlobalPropertyDialog.Data data;
            data = new GlobalPropertyDialog.Data();
            data.content = labelMessageCenter.Text;
            GlobalPropertyDialog dialog = new GlobalPropertyDialog(this, data, false, false, false, false);
            Window owner = _bulletinboard.GetWindow();
            dialog.Owner = owner;
            dialog.Do(ref data);
			labelMessageCenter.Text = data.content;
        }

		/// <summary>
		/// Same flow as EditLaptopCenter, for the laptop service label.
		/// </summary>
		private void EditLaptopService(object sender, MouseButtonEventArgs e)
		{
			if (!_bulletinboardinternal.IsEditting())
				return;
            GlobalPropertyDialog.Data data;
            data = new GlobalPropertyDialog.Data();
            data.content = labelLaptopService.Text;
            GlobalPropertyDialog dialog = new GlobalPropertyDialog(this, data, false, false, false, false);
            Window owner = _bulletinboard.GetWindow();
            dialog.Owner = owner;
            dialog.Do(ref data);
			labelLaptopService.Text = data.content;
        }

		/// <summary>
		/// Same flow as EditLaptopCenter, for the featured programs label.
		/// </summary>
		private void EditFeaturedPrograms(object sender, MouseButtonEventArgs e)
		{
			if (!_bulletinboardinternal.IsEditting())
				return;
            GlobalPropertyDialog.Data data;
            data = new GlobalPropertyDialog.Data();
            data.content = labelFeaturedPrograms.Text;
            GlobalPropertyDialog dialog = new GlobalPropertyDialog(this, data, false, false, false, false);
            Window owner = _bulletinboard.GetWindow();
            dialog.Owner = owner;
            dialog.Do(ref data);
			labelFeaturedPrograms.Text = data.content;
        }

		/// <summary>
		/// The dialog's OK button calls this before the dialog closes; the label is updated from
		/// Do's result instead, so nothing happens here.
		/// </summary>
		public void Changed(GlobalPropertyDialog.Data data)
		{
		}
	}
}
