using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using BulletinBoard.Gadget;

namespace StickyNote
{
	/// <summary>
	/// A sticky note. Its text is edited in a RichTextBox; its background is a brush of
	/// NoteBrushes.xaml, named in the settings (noteBrush1..4 from the colour menu, label_color_0..4
	/// from the label picker). While the text has the keyboard focus, the FormatPanel floats on the
	/// board canvas beside the note; a note that may not be changed (SetEditable) shows none.
	/// </summary>
	public partial class StickyNoteGadget : UserControl, IGadget, IGadgetContextMenu, IGadgetInternal
	{
		// Settings elements, the same names as TextNoteGadgetWrapper reads and writes.
		public const string TEXT_ELEMENT = "text";
		public const string RICH_TEXT_ELEMENT = "richText";
		public const string COLOR_ELEMENT = "color";

		public const string DEFAULT_BRUSH_NAME = "noteBrush1";

		private string _brushName;
		private IBulletinBoard _board;
		private FormatPanel _formatPanel;

		public StickyNoteGadget(string brushName)
		{
			InitializeComponent();
			SetBackgroundBrush(brushName);
		}

		public Brush BackgroundBrush
		{
			get { return grid.Background; }
		}

		/// <summary>
		/// brushName must be a key of NoteBrushes.xaml; FindResource throws for any other.
		/// </summary>
		public void SetBackgroundBrush(string brushName)
		{
			grid.Background = (Brush)FindResource(brushName);
			_brushName = brushName;
			if (null != _formatPanel)
			{
				_formatPanel.UpdateBackgroundColor();
			}
		}

		/// <summary>
		/// Click of the colour items (StickyNoteContextMenu), in the gadget's context menu and in
		/// the FormatPanel's background menu. The item's Tag is the brush key.
		/// </summary>
		public void menu_Click(object sender, RoutedEventArgs e)
		{
			MenuItem item = (MenuItem)sender;
			SetBackgroundBrush((string)item.Tag);
			if (null != _board)
			{
				_board.OnGadgetSettingUpdated(this);
			}
		}

		/// <summary>
		/// Loads the text of saved settings: the XAML of richText, or, failing that, the plain
		/// text of the text element.
		/// </summary>
		public void LoadText(XElement xmlElement)
		{
			TextRange range = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
			XElement richText = xmlElement.Element(RICH_TEXT_ELEMENT);
			if (null != richText)
			{
				MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(richText.Value));
				range.Load(stream, DataFormats.Xaml);
			}
			else
			{
				XElement text = xmlElement.Element(TEXT_ELEMENT);
				if (null != text)
				{
					range.Text = text.Value;
				}
			}
		}

		private void richTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Also raised by LoadText, before the note is pinned.
			if (null != _board)
			{
				_board.OnGadgetSettingUpdated(this);
			}
		}

		private void richTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (null == _board || richTextBox.IsReadOnly)
			{
				return;
			}
			if (null == _formatPanel)
			{
				_formatPanel = new FormatPanel(this, richTextBox);
			}
			// Focus coming back from the panel or its menus leaves the panel where it is.
			if (null == _formatPanel.Parent)
			{
				Canvas canvas = _board.GetBoardCanvas();
				canvas.Children.Add(_formatPanel);
				// Show places the panel by its size, which the layout gives.
				_formatPanel.UpdateLayout();
				_formatPanel.Show(canvas);
			}
		}

		private void richTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Focus moving to the panel's buttons or to a menu (the panel's colour menus) keeps
			// the panel up.
			Visual newFocus = e.NewFocus as Visual;
			if (null != newFocus && null != _formatPanel &&
				(_formatPanel.IsAncestorOf(newFocus) || newFocus is MenuItem || newFocus is ContextMenu))
			{
				return;
			}
			HideFormatPanel();
		}

		private void HideFormatPanel()
		{
			if (null != _formatPanel && null != _formatPanel.Parent)
			{
				((Canvas)_formatPanel.Parent).Children.Remove(_formatPanel);
			}
		}

		#region IGadget

		public FrameworkElement GetFrameworkElement()
		{
			return this;
		}

		public string GetGadgetClassName()
		{
			return typeof(StickyNoteGadget).FullName;
		}

		/// <summary>
		/// A double click starts editing the text.
		/// </summary>
		public void OnDoubleClick(Point pointOnGadget)
		{
			richTextBox.Focus();
		}

		public bool IsWidthResizable()
		{
			return true;
		}

		public bool IsHeightResizable()
		{
			return true;
		}

		public ResizeType IsResizable()
		{
			return ResizeType.FreeSizing;
		}

		public bool IsRotatable()
		{
			return true;
		}

		public bool HasTooltip()
		{
			return false;
		}

		public string GetTooltipText()
		{
			return null;
		}

		/// <summary>
		/// While the text is edited, a press on it selects text; the margin around it still moves
		/// the note.
		/// </summary>
		public bool IsDraggable(Point pointOnGadget)
		{
			if (!richTextBox.IsKeyboardFocusWithin)
			{
				return true;
			}
			Point pt = TranslatePoint(pointOnGadget, scrollViewer);
			return !new Rect(scrollViewer.RenderSize).Contains(pt);
		}

		public bool IsSerializable()
		{
			return true;
		}

		public void Serialize(XElement xmlElement, IGadgetStorage storage)
		{
			TextRange range = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
			MemoryStream stream = new MemoryStream();
			range.Save(stream, DataFormats.Xaml);
			stream.Seek(0, SeekOrigin.Begin);
			string text = new StreamReader(stream).ReadToEnd();
			xmlElement.Add(new XElement(RICH_TEXT_ELEMENT, text));
			xmlElement.Add(new XElement(COLOR_ELEMENT, _brushName));
		}

		public void OnPinned(IBulletinBoard board)
		{
			_board = board;
		}

		public void OnUnpinned()
		{
			HideFormatPanel();
		}

		public void OnDestroy()
		{
			HideFormatPanel();
		}

		public Size GetSize()
		{
			return new Size(Width, Height);
		}

		public void SetSize(Size size, ResizeEdge edge)
		{
			Width = size.Width;
			Height = size.Height;
		}

		public string GetDescription()
		{
			return FindResource("displayname") as string;
		}

		#endregion

		#region IGadgetInternal

		/// <summary>
		/// Not editable (a read-only board, a note of a notebook that may not be changed): the
		/// text is read-only and the format bar stays hidden.
		/// </summary>
		public void SetEditable(bool editable)
		{
			richTextBox.IsReadOnly = !editable;
			if (!editable)
			{
				HideFormatPanel();
			}
		}

		public bool IsBottomMost()
		{
			return false;
		}

		#endregion

		#region IGadgetContextMenu

		public bool HasCustomMenuItems()
		{
			return true;
		}

		public object[] GetCustomMenuItems()
		{
			StickyNoteContextMenu contextMenu = new StickyNoteContextMenu();
			return Common.ContextMenuHelper.GetMenuItems(contextMenu.menuRoot, new RoutedEventHandler(menu_Click));
		}

		public bool SuppressDefaultContextMenu()
		{
			return false;
		}

		public bool HasSettingsMenu()
		{
			return false;
		}

		public void OnSettingMenuClicked()
		{
		}

		public void OnGadgetContextMenuOpening(ContextMenuEventArgs e, ContextMenu contextMenu)
		{
		}

		#endregion
	}
}
