/*
 * A floating formatting toolbar for a sticky note's RichTextBox. Its buttons send editing commands
 * to that box, and the text colour menu recolours the selection by replacing Runs one at a time.
 * The background colour menu reuses items from StickyNoteContextMenu, which are handled by the
 * sticky note. Show must be called before SetPosition or a drag, because BoardSize reads the
 * canvas that Show stores. The press, move and release handlers drag the panel, and FitToBoard
 * keeps it within the board.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Input;

namespace StickyNote
{
	public partial class FormatPanel : UserControl
	{
		/// <summary>
		/// Gap in pixels between the note's edge and the panel when Show places it.
		/// </summary>
		private const double SHOW_POINT_OFFSET = 10;
		private Boolean _isMouseDown = false;
		private Point _downMousePoint;
		private Point _downPanelPoint;
		private RichTextBox _currentTarget;
		private StickyNoteGadget _stickyNote;
		private Canvas _canvas;

		public FormatPanel(StickyNoteGadget stickyNote, RichTextBox target)
		{
			InitializeComponent();

			_stickyNote = stickyNote;
			_currentTarget = target;

			// ターゲット
			buttonCut.CommandTarget = (IInputElement)target;
			// Setting CommandTarget makes the command act on the note's RichTextBox, not on
			// whatever element has focus.
			buttonCopy.CommandTarget = (IInputElement)target;
			buttonPaste.CommandTarget = (IInputElement)target;
			buttonAlignLeft.CommandTarget = (IInputElement)target;
			buttonAlignCenter.CommandTarget = (IInputElement)target;
			buttonAlignRight.CommandTarget = (IInputElement)target;
			buttonAlignJustify.CommandTarget = (IInputElement)target;
			buttonBold.CommandTarget = (IInputElement)target;
			buttonItalic.CommandTarget = (IInputElement)target;
			buttonUnderline.CommandTarget = (IInputElement)target;
			buttonGrowFont.CommandTarget = (IInputElement)target;
			buttonShrinkFont.CommandTarget = (IInputElement)target;
			foreach (MenuItem item in textColorMenu.Items)
			{
				item.Click += menuFontColor_Click;
			}

			StickyNoteContextMenu contextMenu = new StickyNoteContextMenu();
			// The sticky note's menu_Click handles the copied items, so choosing a background runs
			// the note's own handler.
			object[] menuItems = Common.ContextMenuHelper.GetMenuItems(contextMenu.menuRoot, new RoutedEventHandler(_stickyNote.menu_Click));
			foreach (object menuItem in menuItems)
			{
				backgroundColorMenu.Items.Add(menuItem);
			}

			this.MouseLeftButtonDown += this.FormatPanel_MouseLeftButtonDown;
			this.MouseLeftButtonUp += this.FormatPanel_MouseLeftButtonUp;
			this.MouseMove += this.FormatPanel_MouseMove;

			buttonBackgroundColor.Click += (sender, e) => ShowContextMenu(backgroundColorMenu, buttonBackgroundColor);
			buttonTextColor.Click += (sender, e) => ShowContextMenu(textColorMenu, buttonTextColor);
		}
		private void buttonBackgroundColor_Click(object sender, RoutedEventArgs e)
		{
			backgroundColorMenu.PlacementTarget = buttonBackgroundColor;
			backgroundColorMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			backgroundColorMenu.IsOpen = true;
		}
		private void ShowContextMenu(ContextMenu menu, UIElement placementTarget)
		{
			menu.PlacementTarget = placementTarget;
			menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			menu.IsOpen = true;
		}
		private void menuFontColor_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menu = (MenuItem)sender;
			// Each text colour item needs a Rectangle header filled with a SolidColorBrush. These
			// casts sit outside the try.
			Rectangle rectangle = (Rectangle)menu.Header;
			SolidColorBrush brush = (SolidColorBrush)rectangle.Fill;

			TextSelection selectRange = _currentTarget.Selection;
			if (null != selectRange)
			{
				try
				{
					MyDebug.WriteLine("Selection: start [{0}] end [{1}]", selectRange.Start.GetTextInRun(LogicalDirection.Forward), selectRange.End.GetTextInRun(LogicalDirection.Backward));
					TextPointer start = selectRange.Start;
					TextPointer end = selectRange.End;
					var document = _currentTarget.Document;
					// When the selection ends at document level, end moves into the last Run. This
					// needs the last block to be a Paragraph and its last inline to be a Run.
					if (end.Parent == document)
					{
						Paragraph p = (Paragraph)document.Blocks.LastBlock;
						Run r = (Run)p.Inlines.LastInline;
						end = r.ContentEnd;
					}
					// Each call recolours one Run and returns the start of the next Run, or null
					// once the Run holding end is done.
					while (null != start)
					{
						start = ChangeRunTextColor(start, end, brush);
					}
				}
				catch (Exception ex)
				{
					MyDebug.WriteLine(ex);
				}
			}
		}

		/// <summary>
		/// 文字色を変える
		/// </summary>
		private TextPointer ChangeRunTextColor(TextPointer start, TextPointer end, Brush brush)
		{
			// Both pointers must lie inside Runs, or the cast throws and menuFontColor_Click logs
			// the exception.
			Run startRun = (Run)start.Parent;
			Run endRun = (Run)end.Parent;
			int offset = start.GetOffsetToPosition(end);
			// startとendが同じでRunは別な場合OffsetはInlineUIContainerの数に影響される
			MyDebug.WriteLine(" Run: start [{0}] end [{1}] offset [{2}]", startRun.Text, endRun.Text, offset);
			// With an empty selection, the whole Run around the caret takes the colour.
			if (offset <= 0)
			{
				MyDebug.WriteLine(" no selection: offset [{0}]", offset);
				startRun.Foreground = brush;
				return null;
			}
			if (startRun == endRun)
			{
				// 選択範囲が１つのRun内に収まる場合
				int length = start.GetOffsetToPosition(end);
				string text = start.GetTextInRun(LogicalDirection.Forward);
				// Example: the text from start is "world" and length is 3. Then "wor" is deleted
				// and put back as a new Run at start with the brush and the old Run's font
				// settings.
				string selected = text.Substring(0, Math.Min(length, text.Length));
				MyDebug.WriteLine(" selection in a run: text [{0}]", selected);
				start.DeleteTextInRun(selected.Length);    // Run内のテキストを削除
				Run selectedRun = new Run(selected, start);
				selectedRun.Foreground = brush;
				CopyRunFont(selectedRun, startRun);
				return null;
			}
			// 選択範囲が複数のRunに渡る場合
			// 次の処理用のstartを取得する
			TextPointer next = null;
			// The next start is the following inline in the same paragraph, or else the first
			// inline of the next non-empty Paragraph. Walking stops at a block that is not a
			// Paragraph.
			if (null != startRun.NextInline)
			{
				next = startRun.NextInline.ContentStart;
			}
			else if (startRun.Parent is Paragraph)
			{
				Paragraph paragraph = (Paragraph)startRun.Parent;
				paragraph = paragraph.NextBlock as Paragraph;
				while (null != paragraph)
				{
					if (null != paragraph.Inlines && 0 < paragraph.Inlines.Count)
					{
						next = paragraph.Inlines.FirstInline.ContentStart;
						break;
					}
					paragraph = paragraph.NextBlock as Paragraph;
				}
			}
			// テキストは、文頭から選択範囲の外の部分を除いたもの
			string text2 = start.GetTextInRun(LogicalDirection.Forward);
			MyDebug.WriteLine(" text [{0}] next [{1}]", text2, (null == next) ? "(null)" : next.GetTextInRun(LogicalDirection.Forward));
			start.DeleteTextInRun(text2.Length);    // Run内のテキストを削除
			Run selectedRun2 = new Run(text2, start);
			selectedRun2.Foreground = brush;
			CopyRunFont(selectedRun2, startRun);
			return next;
		}

		/// <summary>
		/// Runが持っている見た目のパラメータをRun.Fontにコピーする
		/// </summary>
		private void CopyRunFont(Run to, Run from)
		{
			// Only size, style, weight and decorations are copied onto the new Run.
			to.FontSize = from.FontSize;
			to.FontStyle = from.FontStyle;
			to.FontWeight = from.FontWeight;
			to.TextDecorations = from.TextDecorations;
		}

		/// ドラッグ移動
		private void FormatPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			_isMouseDown = false;
			Mouse.Capture(null);
		}

		/// <summary>
		/// FormatPanelのドラッグ移動
		/// </summary>
		private void FormatPanel_MouseMove(object sender, MouseEventArgs e)
		{
			if (_isMouseDown)
			{
				// Example: the press was at (100,50) with the panel at (20,10). The mouse is now
				// at (130,45), so vec is (30,-5) and the panel moves to (50,5) before clamping.
				Point panelPos = e.GetPosition(this.Parent as IInputElement);
				Vector vec = panelPos - _downMousePoint;
				Point movedPos = _downPanelPoint + vec;
				SetPosition(movedPos);
			}
			// The event is marked handled even when not dragging, so moves over the panel never
			// bubble to its parent.
			e.Handled = true;
		}

		public void SetPosition(Point pt)
		{
			Canvas.SetLeft(this, pt.X);
			Canvas.SetTop(this, pt.Y);
			FitToBoard();
		}
		/// ドラッグ移動(押下)
		private void FormatPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (DisableDrag)
			{
				return;
			}

			this._downMousePoint = e.GetPosition(this.Parent as IInputElement);
			this._downPanelPoint = new Point(Canvas.GetLeft(this), Canvas.GetTop(this));

			this._isMouseDown = true;
			// Capturing the mouse keeps moves arriving while the pointer is outside the panel,
			// until the button is released.
			Mouse.Capture(this);

			SetTop();
		}

		public void Show(Canvas board)
		{
			_canvas = board;
			// v is the mouse position relative to the note's top-left corner. dx centres the panel
			// horizontally on the mouse.
			Vector v = _stickyNote.TranslatePoint(Mouse.GetPosition(_stickyNote), board) - _stickyNote.TranslatePoint(new Point(0, 0), board);
			double dx = v.X - this.ActualWidth / 2;

			// The panel goes above the note if it fits entirely. Otherwise it goes below the note,
			// and FitToBoard still clamps it.
			Point pt = _stickyNote.TranslatePoint(new Point(0, -(this.ActualHeight + SHOW_POINT_OFFSET)), board);
			if (IsPanelInsideBoard(pt))
			{
				Canvas.SetLeft(this, pt.X + dx);
				Canvas.SetTop(this, pt.Y);
			}
			else
			{
				pt = _stickyNote.TranslatePoint(new Point(0, _stickyNote.ActualHeight + SHOW_POINT_OFFSET), board);
				Canvas.SetLeft(this, pt.X + dx);
				Canvas.SetTop(this, pt.Y);
			}
			FitToBoard();
			SetTop();
			UpdateBackgroundColor();
		}
		public bool DisableDrag { get; set; }

		internal void SetTop()
		{
			try
			{
				// If the parent is not a Canvas, the exception is logged and the z-index is
				// unchanged.
				Canvas canvas = (Canvas)this.Parent;
				int top = 0;
				foreach (UIElement item in canvas.Children)
				{
					int zIndex = Panel.GetZIndex(item);
					// top ends one above the highest z-index of any child, the panel included. For
					// example, 0, 3 and 1 give 4, so each call raises the panel again.
					if (top <= zIndex) top = zIndex + 1;
				}
				Panel.SetZIndex(this, top);
			}
			catch (Exception ex)
			{
				MyDebug.WriteLine(ex);
			}
		}

		private Boolean IsPanelInsideBoard(Point pt)
		{
			Rect board = new Rect(0, 0, BoardSize.Width, BoardSize.Height);
			Rect panel = new Rect(pt.X, pt.Y, this.ActualWidth, this.ActualHeight);
			// The comparisons are strict, so a panel touching a board edge counts as outside.
			return
				board.Left < panel.Left &&
				board.Top < panel.Top &&
				panel.Right < board.Right &&
				panel.Bottom < board.Bottom;
		}
		/// <summary>
		/// 全体がボード内に収まるようにFormatPanelの位置を調整する
		/// </summary>
		private void FitToBoard()
		{
			Rect board = new Rect(0, 0, BoardSize.Width, BoardSize.Height);
			Rect panel = new Rect(Canvas.GetLeft(this), Canvas.GetTop(this), this.ActualWidth, this.ActualHeight);
			Double dx = 0;
			Double dy = 0;
			if (panel.Left < board.Left)
			{
				// 左端がボード外に出ている場合
				dx = board.Left - panel.Left;
			}
			if (panel.Top < board.Top)
			{
				// 上端がボード外に出ている場合
				dy = board.Top - panel.Top;
			}
			// Right and bottom are checked after left and top. For a panel larger than the board,
			// the right or bottom correction wins. Example: board width 300 and a panel at 250
			// with width 100 give dx = -50, so left becomes 200.
			if (board.Right < panel.Right)
			{
				// 右端がボード外に出ている場合
				dx = board.Right - panel.Right;
			}
			if (board.Bottom < panel.Bottom)
			{
				// 下端がボード外に出ている場合
				dy = board.Bottom - panel.Bottom;
			}
			if (0 != dx)
			{
				Canvas.SetLeft(this, Canvas.GetLeft(this) + dx);
				MyDebug.WriteLine("FitToPanel: dx [{0}]", dx);
			}
			if (0 != dy)
			{
				Canvas.SetTop(this, Canvas.GetTop(this) + dy);
				MyDebug.WriteLine("FitToPanel: dy [{0}]", dy);
			}
		}

		public Size BoardSize
		{
			// Until Show has stored the board, _canvas is null.
			get { return new Size(_canvas.ActualWidth, _canvas.ActualHeight); }
		}

		public void UpdateBackgroundColor()
		{
			// Show calls this so the swatch matches the note's current background.
			backgroundColorRect.Fill = _stickyNote.BackgroundBrush;
		}
	}
}
