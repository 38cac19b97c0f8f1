/*
 * Turns an existing WPF window into a borderless dialog by moving the window's content into this
 * grid's second row, under a custom title bar and above a chosen set of footer buttons. The
 * constructor lets the title drag the window and makes each button set Result and close the
 * window. Initialize or InitializeNoTransparent must then be called with the window. Call
 * AddAdditionalButton and SetSearchWindowMode before that, because the extra buttons and the
 * content margin are applied during initialization. Once the native window exists, it is shifted
 * to lie inside the work area unless DisablePositionCheck is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using BulletinBoard.Gadget;
using System.Windows.Media;
using System.Windows;

namespace BulletinBoard
{
	public partial class BulletinBoardDialogModifier : Grid
	{
		private Grid root { get { return this; } }
		private Window Window { get; set; }
		private List<Button> _additionalButtons = new List<Button>();
		private const double ORIGINAL_CONTENT_MARGIN = 5.0;

		/// <summary>
		/// Applied to the moved content in InitializeInternal, and SetSearchWindowMode narrows it
		/// to 1 before that.
		/// </summary>
		private Thickness _originalContentMargin = new Thickness(5, 5, 5, 5);
		private bool disableDragMove = false;

		public BulletinBoardDialogModifier(ChildWindowButton buttons, bool isDialog)
		{
			InitializeComponent();
			InitializeButtons(buttons);

			// This default stays in place when the close button is used, because that handler
			// never changes Result.
			Result = ChildWindowResult.Cancel;

			this.borderTitle.MouseLeftButtonDown += (sender, e) =>
				{
					if (!disableDragMove)
					{
						Window.DragMove();
					}
				};
			this.textTitle.MouseLeftButtonDown += (sender, e) =>
				{
					if (!disableDragMove)
					{
						Window.DragMove();
					}
				};

			// WPF only allows DialogResult on a window shown with ShowDialog, so each handler sets
			// it only when isDialog is true.
			this.buttonClose.Click += (sender, e) =>
				{
					if (isDialog)
					{
						Window.DialogResult = false;
					}
					Window.Close();
				};
			this.buttonOk.Click += (sender, e) =>
				{
					this.Result = ChildWindowResult.OK;
					if (isDialog)
					{
						Window.DialogResult = true;
					}
					Window.Close();
				};
			this.buttonCancel.Click += (sender, e) =>
				{
					this.Result = ChildWindowResult.Cancel;
					if (isDialog)
					{
						Window.DialogResult = false;
					}
					Window.Close();
				};
			this.buttonYes.Click += (sender, e) =>
				{
					this.Result = ChildWindowResult.Yes;
					if (isDialog)
					{
						Window.DialogResult = true;
					}
					Window.Close();
				};
			this.buttonNo.Click += (sender, e) =>
				{
					this.Result = ChildWindowResult.No;
					if (isDialog)
					{
						Window.DialogResult = false;
					}
					Window.Close();
				};
		}

		public ChildWindowResult Result { get; private set; }

		private void InitializeButtons(ChildWindowButton button)
		{
			// YesNo also hides the close button so the user must pick an answer. YesNoCancel and
			// Cancel set no default button, and any other value leaves the XAML visibility as it
			// is.
			if (button == ChildWindowButton.None)
			{
				this.buttonOk.Visibility = Visibility.Collapsed;
				this.buttonCancel.Visibility = Visibility.Collapsed;
				this.buttonYes.Visibility = Visibility.Collapsed;
				this.buttonNo.Visibility = Visibility.Collapsed;
			}
			else if (button == ChildWindowButton.Ok)
			{
				this.buttonOk.Visibility = Visibility.Visible;
				this.buttonCancel.Visibility = Visibility.Collapsed;
				this.buttonYes.Visibility = Visibility.Collapsed;
				this.buttonNo.Visibility = Visibility.Collapsed;

				SetDefaultButton(buttonOk);
			}
			else if (button == ChildWindowButton.OkCancel)
			{
				this.buttonOk.Visibility = Visibility.Visible;
				this.buttonCancel.Visibility = Visibility.Visible;
				this.buttonYes.Visibility = Visibility.Collapsed;
				this.buttonNo.Visibility = Visibility.Collapsed;

				SetDefaultButton(buttonOk);
			}
			else if (button == ChildWindowButton.YesNo)
			{
				this.buttonOk.Visibility = Visibility.Collapsed;
				this.buttonCancel.Visibility = Visibility.Collapsed;
				this.buttonYes.Visibility = Visibility.Visible;
				this.buttonNo.Visibility = Visibility.Visible;
				this.gridCloseButton.Visibility = Visibility.Collapsed;

				SetDefaultButton(buttonYes);
			}
			else if (button == ChildWindowButton.YesNoCancel)
			{
				this.buttonOk.Visibility = Visibility.Collapsed;
				this.buttonCancel.Visibility = Visibility.Visible;
				this.buttonYes.Visibility = Visibility.Visible;
				this.buttonNo.Visibility = Visibility.Visible;
			}
			else if (button == ChildWindowButton.Cancel)
			{
				this.buttonOk.Visibility = Visibility.Collapsed;
				this.buttonCancel.Visibility = Visibility.Visible;
				this.buttonYes.Visibility = Visibility.Collapsed;
				this.buttonNo.Visibility = Visibility.Collapsed;
			}
		}

		private void SetDefaultButton(Button button)
		{
			// A default button is activated by the Enter key.
			button.IsDefault = true;
		}

		public void Initialize(Window window)
		{
			window.AllowsTransparency = true;
			window.Background = Brushes.Transparent;
			window.WindowStyle = WindowStyle.None;
			InitializeInternal(window);
		}

		public void InitializeNoTransparent(Window window)
		{
			// Unlike Initialize, this leaves AllowsTransparency and Background unchanged and
			// instead squares the corners of the three background shapes.
			window.WindowStyle = WindowStyle.None;

			// remove round
			this.bg.RadiusX = 0;
			this.bg.RadiusY = 0;
			this.bgMessageBox.RadiusX = 0;
			this.bgMessageBox.RadiusY = 0;
			this.line.RadiusX = 0;
			this.line.RadiusY = 0;

			InitializeInternal(window);
		}

		private void InitializeInternal(Window window)
		{
			FrameworkElement content = (FrameworkElement)window.Content;
			// The content must be detached from the window before it can become a child of this
			// grid, because a WPF element can have only one logical parent.
			window.Content = null;
			window.Content = this;

			SetFooterButtons(_additionalButtons);

			this.textTitle.Text = window.Title;
			content.Margin = _originalContentMargin;
			Grid.SetRow(content, 1);
			root.Children.Add(content);

			this.Window = window;
			// The close button's active look follows the window's activation state.
			this.Window.Activated += (sender, e) =>
				{
					this.buttonClose.IsActive = true;
				};
			this.Window.Deactivated += (sender, e) =>
				{
					this.buttonClose.IsActive = false;
				};
			this.Window.SourceInitialized += Window_SourceInitialized;
		}

		public void SetFooterButtons(List<Button> footerButtons)
		{
			// Each button is first taken from any Panel it sits in. Inserting at increasing
			// indexes puts the buttons ahead of the existing footer buttons, in list order.
			int i = 0;
			foreach (Button button in footerButtons)
			{
				Panel parent = button.Parent as Panel;
				if (parent != null)
				{
					parent.Children.Remove(button);
				}
				this.panelButtons.Children.Insert(i, button);
				i++;
			}
		}

		/// <summary>
		/// Runs once the native window exists. Each edge that lies outside the work area adds a
		/// correcting offset.
		/// </summary>
		private void Window_SourceInitialized(object sender, EventArgs e)
		{
			if (DisablePositionCheck)
			{
				return;
			}

			Rect workArea = ResizeBoard.GetWorkArea();
			Rect windosPos = new Rect(Window.Left, Window.Top, Window.ActualWidth, Window.ActualHeight);

			double offsetX = 0, offsetY = 0;
			// Example: with a work area from 0 to 1000 wide, a window at X = -50 with width 200
			// gets offsetX = 50 and moves to X = 0. If the window is wider than the work area, the
			// left and right corrections are added together.
			if (windosPos.X < workArea.X)
			{
				offsetX += workArea.X - windosPos.X;
			}
			if (windosPos.Y < workArea.Y)
			{
				offsetY += workArea.Y - windosPos.Y;
			}
			if (workArea.Right < windosPos.Right)
			{
				offsetX += workArea.Right - windosPos.Right;
			}
			if (workArea.Bottom < windosPos.Bottom)
			{
				offsetY += workArea.Bottom - windosPos.Bottom;
			}

			MyDebug.WriteLine("Point [{0}], workarea [{1}], offset {2}, {3}", windosPos, workArea, offsetX, offsetY);

			if (0 != offsetX)
			{
				Window.Left += offsetX;
			}
			if (0 != offsetY)
			{
				Window.Top += offsetY;
			}
		}

		public void AddAdditionalButton(Button button)
		{
			this._additionalButtons.Add(button);
		}

		public void SetSearchWindowMode()
		{
			// Hides the footer, fills the background with black and turns off dragging by the
			// title.
			gridButtons.Visibility = Visibility.Collapsed;

			bg.Fill = Brushes.Black;
			_originalContentMargin = new Thickness(1, 1, 1, 1);

			this.disableDragMove = true;
		}

		public bool DisablePositionCheck { get; set; }
	}
}
