/*
 * Drives the horizontal swipe between boards. The constructor builds a temporary canvas with
 * snapshots of the current board and its left and right neighbours, separated by black margin
 * strips, and puts it on canvasBase under a clip. Drag-over events then slide that canvas via
 * SetLeft, which also records positions for a velocity estimate. StartAnimation uses the final
 * offset and velocity to animate either a switch to a neighbour or a return to the current board.
 * On completion, AnimationCompleted runs through the dispatcher, installs the chosen board,
 * removes the canvas, restores clip and background, and releases its references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
namespace BulletinBoard
{
	class BoardSwipeAnimation
	{
		/// <summary>
		/// Static, so it reflects a swipe running in any instance: set true when an animation
		/// begins and false in AnimationCompleted.
		/// </summary>
		public static bool IsAnimating { get; private set; }
		const long SLIDE_IN_DURATION_TICK = 500 * TimeSpan.TicksPerMillisecond;
		const long CANCEL_DURATION_TICK = 300 * TimeSpan.TicksPerMillisecond;
		const long MIN_CANCEL_DURATION_TICK = 50 * TimeSpan.TicksPerMillisecond;
		/// <summary>
		/// Share of canvasBase width used both as the gap between boards and as the drag distance
		/// needed before a switch is considered.
		/// </summary>
		const double BOUNCE_RATIO = 0.05;
		private BulletinBoardMain _main;
		private Board _currentBoard, _leftBoard, _rightBoard, _nextBoard;
		/// <summary>
		/// _direction is 1 for a switch to the left board and -1 for the right; _margin is
		/// BOUNCE_RATIO times canvasBase's width, e.g. 0.05 × 800 = 40.
		/// </summary>
		private double _direction, _margin;
		private Canvas _boardsCanvas;
		private bool _isAnimationStarted;
		private Point _mouseDownPosition;
		private PointsVelocity _velocity = new PointsVelocity(20);

		private double Width { get { return _main.BoardPreviewSize.Width; } }
		private double Height { get { return _main.BoardPreviewSize.Height; } }
		/// <summary>
		/// Current horizontal offset of the swipe canvas, read back from Canvas.Left, so it
		/// includes values set by a running animation.
		/// </summary>
		private double Left { get { return Canvas.GetLeft(_boardsCanvas); } }

		public BoardSwipeAnimation(BulletinBoardMain main, Board currentBoard, Board leftBoard, Board rightBoard, Point mouseDownPosition)
		{
			try
			{
				_main = main;
				_currentBoard = currentBoard;
				_leftBoard = leftBoard;
				_rightBoard = rightBoard;
				_mouseDownPosition = mouseDownPosition;

				_main.MoveBoardToDummyCanvas(_currentBoard, true);
				_margin = _main.canvasBase.ActualWidth * BOUNCE_RATIO;
				_boardsCanvas = new Canvas();

				_boardsCanvas.DragEnter += _boardsCanvas_DragEnter;
				_boardsCanvas.DragOver += _boardsCanvas_DragOver;
				_boardsCanvas.DragLeave += _boardsCanvas_DragLeave;

				_boardsCanvas.Width = Width;
				_boardsCanvas.Height = Height;
				// Four black strips of width _margin: left of the left board, between left and
				// current (-_margin to 0), between current and right (Width to Width+_margin), and
				// right of the right board.
				for (int i = 0; i < 4; i++)
				{
					Rectangle margin = new Rectangle();
					margin.Width = _margin;
					margin.Height = Height;
					margin.Fill = Brushes.Black;

					_boardsCanvas.Children.Add(margin);
					Canvas.SetTop(margin, 0);
					if (i == 0) Canvas.SetLeft(margin, -Width - _margin * 2);
					else if (i == 1) Canvas.SetLeft(margin, -_margin);
					else if (i == 2) Canvas.SetLeft(margin, Width);
					else if (i == 3) Canvas.SetLeft(margin, Width * 2 + _margin);
				}

				// Current board at 0 and neighbours at ±(Width + _margin), leaving the strips
				// visible in the gaps.
				AddBoardToBoardsCanvas(_currentBoard, 0);
				AddBoardToBoardsCanvas(_leftBoard, -Width - _margin);
				AddBoardToBoardsCanvas(_rightBoard, Width + _margin);

				_main.canvasBase.Children.Add(_boardsCanvas);
				Canvas.SetLeft(_boardsCanvas, 0);
				Canvas.SetTop(_boardsCanvas, 0);

				double radius = 4;
				if (Vega.VegaSettings.IsHome) radius = 10;
				// Union of a square-cornered top rectangle and a rounded rectangle starting 30
				// lower, giving a clip with square top corners and rounded bottom corners of the
				// chosen radius.
				RectangleGeometry rectTop = new RectangleGeometry(new Rect(0, 0, Width, Height - 30));
				RectangleGeometry rectBottom = new RectangleGeometry(new Rect(0, 30, Width, Height - 30), radius, radius);
				GeometryGroup gp = new GeometryGroup();
				gp.FillRule = FillRule.Nonzero;
				gp.Children.Add(rectTop);
				gp.Children.Add(rectBottom);
				_main.canvasBase.Clip = gp;

				_main.SetBoardBackgroundBrush(Brushes.Transparent);
			}
			catch (Exception ex)
			{
				// Setup failures are logged, not rethrown, so the caller still receives an
				// instance.
				MyDebug.WriteLine(ex);
			}
		}

		void _boardsCanvas_DragLeave(object sender, DragEventArgs e)
		{
			Point p = e.GetPosition(_main.canvasBase);

			// Drop effect None on enter, over and leave: the canvas follows the drag but never
			// accepts a drop.
			e.Effects = DragDropEffects.None;
			e.Handled = true;
			MyDebug.WriteLine("_boardsCanvas_DragLeave [{0}]", p);
		}
		void _boardsCanvas_DragEnter(object sender, DragEventArgs e)
		{
			Point p = e.GetPosition(_main.canvasBase);

			e.Effects = DragDropEffects.None;
			e.Handled = true;
			MyDebug.WriteLine("_boardsCanvas_DragEnter [{0}]", p);
		}

		void _boardsCanvas_DragOver(object sender, DragEventArgs e)
		{
			Point p = e.GetPosition(_main.canvasBase);
			// Offset equals the pointer's travel since mouse-down; e.g. down at X=300 and now at
			// 180 gives Left -120, revealing the right board.
			SetLeft(p.X - _mouseDownPosition.X);

			e.Effects = DragDropEffects.None;
			e.Handled = true;
		}

		public void SetLeft(double left)
		{
			Canvas.SetLeft(_boardsCanvas, left);
			// Each position goes into _velocity, which StartAnimation reads for the release speed.
			_velocity.Push(new Point(left, 0));
		}

		private void AddBoardToBoardsCanvas(Board board, double left)
		{
			// Background rectangle first, then the cached bitmap on top, both at the same left.
			Rectangle rect = new Rectangle();
			rect.Width = Width;
			rect.Height = Height;
			rect.Fill = board.BorderBackground;

			_boardsCanvas.Children.Add(rect);
			Canvas.SetLeft(rect, left);
			Canvas.SetTop(rect, 0);

			Image image = new Image();
			image.Width = Width;
			image.Height = Height;
			// Deselected before the bitmap is fetched, so the snapshot is taken with no item
			// selected.
			board.DeselectItem();
			image.Source = board.GetCacheBitmapSource();

			_boardsCanvas.Children.Add(image);
			Canvas.SetLeft(image, left);
			Canvas.SetTop(image, 0);
		}

		public void StartAnimation()
		{
			// A second call leaves the running animation alone; the flag is set at the end
			// whichever animation started.
			if (_isAnimationStarted)
			{
				MyDebug.WriteLine("BoardSwipeAnimation.StartAnimation: Animating");
				return;
			}
			double left = Canvas.GetLeft(_boardsCanvas);
			double velocity;
			velocity = _velocity.GetVelocity(200).X;
			MyDebug.WriteLine("BoardSwipeAnimation.StartAnimation [{0}], velocity [{1}] left [{2}] margin [{3}]", left, velocity, left, _margin);
			// Dragged right past the margin switches to the left board unless moving back left
			// faster than 10; the right side is symmetric; otherwise snap back. E.g. left 120,
			// margin 40, velocity 5 switches to the left board.
			if (_margin < left)
			{
				if (-10 < velocity)
				{
					StartSwitchAnimation(1, _leftBoard);
				}
				else
				{
					StartCancelAnimation();
				}
			}
			else if (left < -_margin)
			{
				if (velocity < 10)
				{
					StartSwitchAnimation(-1, _rightBoard);
				}
				else
				{
					StartCancelAnimation();
				}
			}
			else
			{
				StartCancelAnimation();
			}
			_isAnimationStarted = true;
		}

		public void StartSwitchAnimation(double direction, Board nextBoard)
		{
			MyDebug.WriteLine("StartSwitchAnimation [{0}] [{1}]", nextBoard, direction);
			_direction = direction;
			_nextBoard = nextBoard;

			const double CROSS = 0.6;
			// Example: Width 1000, Left 400 gives remainingRatio 0.6, crossRatio 0.24 and duration
			// 300×0.6+200 = 380 ms; the further the drag, the shorter the animation.
			double remainingRatio = Math.Max((Width - Math.Abs(Left)) / Width, 0);
			double crossRatio = CROSS * (1 - remainingRatio);
			long durationTick = (long)(300 * TimeSpan.TicksPerMillisecond * remainingRatio + 200 * TimeSpan.TicksPerMillisecond);
			double offsetLeft = _direction * (_main.canvasBase.ActualWidth + _margin);
			TimeSpan duration = new TimeSpan(durationTick);

			DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
			animation.KeyFrames.Add(new SplineDoubleKeyFrame(Left, KeyTime.FromPercent(0)));
			// Key frames reach the target, overshoot by one margin, then settle back; times are
			// rescaled by crossRatio, e.g. 0.36/0.76 ≈ 0.47 and 0.46/0.76 ≈ 0.61 for the example
			// above.
			animation.KeyFrames.Add(new SplineDoubleKeyFrame(offsetLeft, KeyTime.FromPercent((CROSS - crossRatio) / (1 - crossRatio))));
			animation.KeyFrames.Add(new SplineDoubleKeyFrame(offsetLeft + _direction * _margin, KeyTime.FromPercent((0.7 - crossRatio) / (1 - crossRatio))));
			animation.KeyFrames.Add(new SplineDoubleKeyFrame(offsetLeft, KeyTime.FromPercent(1)));
			animation.BeginTime = TimeSpan.FromTicks(0);
			animation.Duration = duration;
			animation.Completed += slideInAnimation_Completed;
			_boardsCanvas.BeginAnimation(Canvas.LeftProperty, animation);

			IsAnimating = true;
		}

		public void StartCancelAnimation()
		{
			MyDebug.WriteLine("StartCancelAnimation");
			// Completion treats this as a switch to the same board, so nothing is serialized.
			_nextBoard = _currentBoard;

			// Duration scales with distance, 300 ms for a full width, floored at 50 ms: Left 100
			// of Width 1000 gives 30 ms, raised to 50 ms.
			long durationTick = Math.Max((long)(300 * TimeSpan.TicksPerMillisecond * Math.Abs(Left) / Width), MIN_CANCEL_DURATION_TICK);
			TimeSpan duration = new TimeSpan(durationTick);

			DoubleAnimation animation = new DoubleAnimation();
			animation.From = Left;
			animation.To = 0;
			animation.BeginTime = TimeSpan.FromTicks(0);
			animation.Duration = new Duration(duration);
			animation.Completed += slideInAnimation_Completed;
			_boardsCanvas.BeginAnimation(Canvas.LeftProperty, animation);

			IsAnimating = true;
		}

		private void AnimationCompleted()
		{
			try
			{
				IsAnimating = false;

				// The chosen board becomes current before the swipe canvas is removed, then is
				// moved back and pinned at 0,0.
				_main.SetCurrentBoard(_nextBoard, AnimationDirection.None);
				_main.canvasBase.Children.Remove(_boardsCanvas);
				_main.MoveBoardToDummyCanvas(_nextBoard, false);
				Canvas.SetLeft(_nextBoard, 0);
				Canvas.SetTop(_nextBoard, 0);
				// Only a real switch serializes the board that was left.
				if (_currentBoard != _nextBoard)
				{
					MyDebug.WriteLine("Serialize prev board");
					_main.SerializeSingleBoard(_currentBoard, true);
				}

				_main.SetBoardBackgroundBrush(_nextBoard.BorderBackground);
				_main.canvasBase.Clip = null;

				// References are released once the swipe has finished.
				_main = null;
				_currentBoard = null;
				_nextBoard = null;
			}
			catch (Exception ex)
			{
				MyDebug.WriteLine(ex);
			}
		}

		void slideInAnimation_Completed(object sender, EventArgs e)
		{
			try
			{
				// Defers the cleanup to the dispatcher queue instead of running it inside the
				// animation's Completed callback.
				_main.Dispatcher.BeginInvoke(new Action(AnimationCompleted));
			}
			catch (Exception ex)
			{
				MyDebug.WriteLine(ex);
			}
		}
	}
}
