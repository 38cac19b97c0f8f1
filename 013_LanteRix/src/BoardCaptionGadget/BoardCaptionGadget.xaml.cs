/*
 * A fixed-size board gadget that shows a caption label. The text comes from a Content element when
 * one is given, and otherwise from the label's own XAML content. A right-click in edit mode opens
 * GlobalPropertyDialog with the current title. The dialog's Changed callback stores the new title
 * and refreshes the label. Serialize writes the title back as Content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml;
using BulletinBoard.GadgetV1;
using LanteRix;



namespace BoardCaptionGadget
{
	public partial class BoardCaptionGadget : UserControl, IGadget, IGadgetLabel, GlobalPropertyDialog.NotifyChanged
	{
		private IBulletinBoard _bulletinboard;
		private IBulletinBoardInternal _bulletinboardinternal;

		private string defaulttitle;
		private string title;

		public BoardCaptionGadget(System.Xml.XmlElement elm, double width, double height) {
			InitializeComponent();
			// The XAML label text is read before any title is applied, so it stays available as
			// the fallback whenever the title is null or empty.
			this.defaulttitle = (string)logo.label.Content;
			if(elm != null) {
				//Application settings
				XmlNode node = elm.SelectSingleNode("Content");
				if(node != null) {
					title = node.InnerText;
				}
			}
			LoadText();
		}

		/// <summary>
		/// Uses the same null-or-empty rule as GetLabel, so the displayed text and the reported
		/// label always agree.
		/// </summary>
		private void LoadText() {
			if(title != null && title != "") {
				logo.label.Content = title;
			} else {
				logo.label.Content = defaulttitle;
			}
		}
		//////////////////////////////////////////////////////////////
		//  for BulletinBoard
		// From IGadget interface
		public System.Windows.FrameworkElement GetFrameworkElement() {
			return this;
		}
		public string GetGadgetClassName() {
				return typeof(BoardCaptionGadget).FullName;
		}
		public void OnDoubleClick(MouseButtonEventArgs e) {
		}
		public bool IsWidthResizable() {
			return false;
		}
		public bool IsHeightResizable() {
			return false;
		}
		public ResizeType IsResizable()
		{
			return ResizeType.None;
		}
		public bool IsRotatable() {
			return false;
		}
		public bool HasTooltip() {
			return false;
		}
		public string GetTooltipText() {
			return "";
		}
		public bool IsDraggable(Point pointOnGadget) {
			return true;
		}
		public bool IsSerializable() {
			return false;
		}
		/// <summary>
		/// Writes the current title into a Content child, which is the element the constructor
		/// reads back when the gadget is rebuilt.
		/// </summary>
		public void Serialize(XmlElement xmlElement, string xmlFilePath) {
			if(xmlElement != null) {
				//Application settings
				XmlDocument doc = xmlElement.OwnerDocument;
				XmlElement elm = doc.CreateElement("Content");
				if(elm != null) {
					elm.InnerText = title;
					xmlElement.AppendChild(elm);
				}
			}
		}
		public void OnPinned(IBulletinBoard board) {
			_bulletinboard = board;
			// A board that doesn't implement IBulletinBoardInternal leaves this field null. The
			// right-click handler dereferences it without checking.
			_bulletinboardinternal = board as IBulletinBoardInternal;
		}
		public void OnUnpinned() {
		}
		public void OnDestroy() {
		}
		public Size GetSize() {
			return new Size(this.ActualWidth, this.ActualHeight);
		}
		public void SetSize(Size size, ResizeEdge edge) {
		}
		//for V228
		public bool IsDraggable(MouseButtonEventArgs e) {
			return true;
		}

		//From IGadgetLabel interface
		public bool HasLabel() {
			return true;
		}
		public string GetLabel() {
			if(title != null && title != "") {
				return title;
			} else {
				return defaulttitle;
			}
		}

		private void MouseRightButtonUpEvent(object sender, MouseButtonEventArgs e) {
			// When not Editting
			if(!_bulletinboardinternal.IsEditting()) {
				return ;
			}
			GlobalPropertyDialog.Data data = new GlobalPropertyDialog.Data();
			data.content = this.title;
			// This gadget is passed in as the change listener. ShowDialog blocks until the dialog
			// closes, and the dialog is owned by the board window.
			GlobalPropertyDialog globalproperty = new GlobalPropertyDialog(this, data, false, false, false, false);
			Window w = _bulletinboard.GetWindow();
			globalproperty.Owner = w;
			globalproperty.ShowDialog();
		}
		public void Changed(GlobalPropertyDialog.Data data) {
			// LoadText runs straight after the assignment so the label follows the edit; an empty
			// string brings back the default text.
			this.title = data.content;;
			LoadText();
		}
	}
}
