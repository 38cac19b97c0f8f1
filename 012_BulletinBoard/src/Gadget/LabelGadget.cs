/*
 * Wraps an existing sticky-note gadget and turns it into a single-line label. The constructor
 * reaches into the note's visual tree to darken its background, shrink its height to about two
 * text lines, centre the text and cap it at 50 characters. A TextChanged handler strips typed line
 * breaks. Almost every interface member is forwarded to the wrapped gadget; the exceptions are its
 * own class name, a no-op double click, IsBottomMost always returning false and the label-text
 * accessors.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

namespace BulletinBoard.Gadget
{
	/// <summary>
	/// 付箋の一番奥に移動できないようにしたもの。
	/// </summary>
	public class LabelGadget : IGadget, IGadgetInternal, IGadgetLabel
	{
		private IGadget _stickyNoteGadget = null;
		private TextBox _textBox = null;

		// 高さは文字の高さの倍まで。
		private const double HEIGHT_RATIO = 2.0;
		private const double LABEL_MARGIN = 8.0;

		public LabelGadget(IGadget stickyNoteGadget)
		{
			_stickyNoteGadget = stickyNoteGadget;

			// 付箋のフレームやtextboxに触る
			UserControl frameElement = (UserControl) _stickyNoteGadget.GetFrameworkElement();
			// The casts assume the note's control is laid out as UserControl > Border > Border >
			// ScrollViewer > TextBox; any other layout throws InvalidCastException here.
			Border roundBorder = (Border) frameElement.Content;
			Border effectBorder = (Border) roundBorder.Child;
			ScrollViewer scrollViewer = (ScrollViewer) effectBorder.Child;
			// 付箋よりちょっと暗目にしておく
			effectBorder.Background = (Brush) Application.Current.FindResource("labelEffectBrush");

			_textBox = (TextBox) scrollViewer.Content;
			scrollViewer.Margin = new Thickness(0, LABEL_MARGIN, 0, LABEL_MARGIN);

			// Makes the last item of the text box's context menu visible for labels.
			MenuItem menu = (MenuItem) _textBox.ContextMenu.Items[_textBox.ContextMenu.Items.Count - 1];
			menu.Visibility = Visibility.Visible;
			_textBox.TextChanged += new TextChangedEventHandler(this.text_TextChanged);

			// Example: font size 12 gives 12*2 + 8 + 8 plus the text box padding, so 40 with zero
			// padding.
			double labelHeight = _textBox.FontSize * HEIGHT_RATIO + scrollViewer.Margin.Top + scrollViewer.Margin.Bottom
			                     + _textBox.Padding.Top + _textBox.Padding.Bottom;
			// 付箋の高さを普通の付箋より小さくしたいため、前後をちょっと暗くして付箋の高さを小さくする。
			//	xaml の方で設定した部分にも軽く被るがざっくりでおｋ。
			frameElement.Height = labelHeight;

			// ついでに文字の位置とか変更する
			_textBox.VerticalContentAlignment = VerticalAlignment.Center;
			_textBox.TextAlignment = TextAlignment.Center;
			// とりあえず文字数制限もかけてみよう
			_textBox.MaxLength = 50;
		}

		private void text_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			try
			{
				foreach (TextChange change in e.Changes)
				{
					// Only an insertion whose text is exactly "\r\n", as an Enter key press
					// produces, is removed; pasted text that has a line break among other
					// characters is kept.
					if (0 < change.AddedLength)
					{
						String str = this._textBox.Text.Substring(change.Offset, change.AddedLength);
						if (str == "\r\n")
						{
							String canceled = this._textBox.Text.Remove(change.Offset, change.AddedLength);
							MyDebug.WriteLine("Cancel new line [{0}]", canceled);
							// Assigning Text raises TextChanged again, and that pass runs through
							// this same check.
							this._textBox.Text = canceled;
						}
					}
				}
			}
			catch(Exception ex) {
				MyDebug.WriteLine(ex);
			}
		}

		public FrameworkElement GetFrameworkElement()
		{
			return _stickyNoteGadget.GetFrameworkElement();
		}

		public string GetGadgetClassName()
		{
			// Returns the label type rather than the wrapped note's type, the same string that
			// LabelGadgetFactory.GetGadgetClassName returns.
			return typeof(LabelGadget).FullName;
		}

		public void OnDoubleClick(Point pointOnGadget)
		{
			// 特に動作無し
		}

		public bool IsWidthResizable()
		{
			return _stickyNoteGadget.IsWidthResizable();
		}

		public bool IsHeightResizable()
		{
			return _stickyNoteGadget.IsHeightResizable();
		}

		public ResizeType IsResizable()
		{
			return _stickyNoteGadget.IsResizable();
		}

		public bool IsRotatable()
		{
			return _stickyNoteGadget.IsRotatable();
		}

		public bool IsSerializable()
		{
			return _stickyNoteGadget.IsSerializable();
		}

		public bool HasTooltip()
		{
			return _stickyNoteGadget.HasTooltip();
		}

		public string GetTooltipText()
		{
			return _stickyNoteGadget.GetTooltipText();
		}

		public bool IsDraggable(Point pointOnGadget)
		{
			return _stickyNoteGadget.IsDraggable(pointOnGadget);
		}

		public void Serialize(XElement xmlElement, IGadgetStorage storage)
		{
			_stickyNoteGadget.Serialize(xmlElement, storage);
		}

		public string GetDescription()
		{
			return _stickyNoteGadget.GetDescription();
		}

		public void OnPinned(IBulletinBoard board)
		{
			_stickyNoteGadget.OnPinned(board);
		}

		public void OnUnpinned()
		{
			_stickyNoteGadget.OnUnpinned();
		}

		public void OnDestroy()
		{
			_stickyNoteGadget.OnDestroy();
		}

		public Size GetSize()
		{
			return _stickyNoteGadget.GetSize();
		}

		public void SetSize(Size size, ResizeEdge edge)
		{
			MyDebug.WriteLine("SetSize {0}", size);
			_stickyNoteGadget.SetSize(size, edge);
		}

		public void SetEditable(bool editable)
		{
			// Forwarded only when the wrapped gadget also implements IGadgetInternal; otherwise
			// the call does nothing.
			IGadgetInternal internalGadget = _stickyNoteGadget as IGadgetInternal;
			if(internalGadget != null)
			{
				internalGadget.SetEditable(editable);
			}
		}

		public bool IsBottomMost()
		{
			// Always false, so a label is never reported as bottom-most, and the wrapped note's
			// answer is not consulted.
			return false;
		}

		// 内部テキストボックスの文字を返す
		public String GetLabel()
		{
			return _textBox.Text;
		}

		// 文字がある場合のみtrueを返す
		public bool HasLabel()
		{
			return 0 < _textBox.Text.Length;
		}
	}
}
