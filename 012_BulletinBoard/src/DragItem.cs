using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using BulletinBoard.Input;

namespace BulletinBoard
{
	/// <summary>
	/// Drags boards and gadgets between the board, the boards list and the board previews.
	/// The caller hands on the pointer: the press on the element, the moves, then the release.
	/// Once the pointer has moved past the system drag size, DragStart captures it and a ghost of
	/// the dragged elements follows it on the adorner layer, clipped to the area. The elements
	/// themselves stay where they are: OnDragFinished gives the caller how far to move them.
	/// All points are in the coordinates of Parent.
	/// </summary>
	public class DragItem
	{
		const double GHOST_OPACITY = 0.6;

		private FrameworkElement _parent;
		private bool _isMouse;
		private FrameworkElement _area;
		private FrameworkElement _element;
		private Point _mouseDownPoint;
		private Point _currentPoint;
		private bool _isDragging;
		private bool _isCaptured;
		private AdornerLayer _layer;
		private DragAdorner _adorner;

		/// <param name="parent">The element whose coordinates the points are given in.</param>
		/// <param name="isMouse">False for a stylus or touch contact: the stylus is captured.</param>
		public DragItem(FrameworkElement parent, bool isMouse)
		{
			_parent = parent;
			_isMouse = isMouse;
		}

		/// <summary>
		/// True once the pointer is further from where it was pressed than the system drag size,
		/// on either axis.
		/// </summary>
		public static bool IsDragStarted(Point pos, Point mouseDown)
		{
			System.Drawing.Size dragSize = System.Windows.Forms.SystemInformation.DragSize;
			return dragSize.Width < Math.Abs(pos.X - mouseDown.X) || dragSize.Height < Math.Abs(pos.Y - mouseDown.Y);
		}

		public FrameworkElement Parent
		{
			get { return _parent; }
		}

		public bool IsDragging
		{
			get { return _isDragging; }
		}

		/// <summary>
		/// The area the ghost is shown in, and the drop target OnDragFinished reports.
		/// </summary>
		public void SetArea(FrameworkElement area)
		{
			_area = area;
		}

		/// <summary>
		/// Hides the ghost while an OLE drag and drop carries the items, and shows it again after.
		/// </summary>
		public void Show(bool show)
		{
			if (_adorner != null)
			{
				_adorner.Visibility = show ? Visibility.Visible : Visibility.Hidden;
			}
		}

		/// <summary>
		/// Drags the element pressed in OnMouseLeftButtonDownOnElement.
		/// </summary>
		public void DragStart(object sender)
		{
			DragStart(new List<FrameworkElement> { _element }, sender);
		}

		/// <summary>
		/// Starts the drag of the elements: the sender of the pointer events is captured, so that
		/// they keep coming wherever the pointer goes, and the ghost is shown.
		/// </summary>
		public void DragStart(List<FrameworkElement> elements, object sender)
		{
			_isDragging = true;
			IInputElement captureElement = sender as IInputElement;
			if (captureElement != null)
			{
				MouseStylusCapture.Capture(captureElement, _isMouse);
				_isCaptured = true;
			}

			_layer = AdornerLayer.GetAdornerLayer(_parent);
			if (_layer != null)
			{
				Rect? clip = null;
				if (_area != null)
				{
					clip = _area.TransformToVisual(_parent).TransformBounds(new Rect(_area.RenderSize));
				}
				_adorner = new DragAdorner(_parent, elements, clip);
				_adorner.SetOffset(_currentPoint - _mouseDownPoint);
				_layer.Add(_adorner);
			}
		}

		/// <summary>
		/// Ends the drag without a drop: the ghost goes away.
		/// </summary>
		public void CancelDrag()
		{
			_isDragging = false;
			if (_adorner != null)
			{
				_layer.Remove(_adorner);
				_adorner = null;
			}
		}

		public void ReleaseCapture()
		{
			MouseStylusCapture.ReleaseCapture(_isMouse);
			_isCaptured = false;
		}

		public void OnMouseLeftButtonDownOnElement(FrameworkElement element, Point pt)
		{
			_element = element;
			_mouseDownPoint = pt;
			_currentPoint = pt;
		}

		/// <summary>
		/// True when the move starts the drag; the caller then calls DragStart.
		/// </summary>
		public bool OnMouseMove_TestDragStart(object sender, Point pt)
		{
			_currentPoint = pt;
			return !_isDragging && IsDragStarted(pt, _mouseDownPoint);
		}

		public void OnMouseMove_Dragging(object sender, Point pt)
		{
			_currentPoint = pt;
			if (_adorner != null)
			{
				_adorner.SetOffset(pt - _mouseDownPoint);
			}
		}

		/// <summary>
		/// Ends the drag at the release. True when there was a drag; the caller then asks
		/// OnDragFinished where it ended. Without a drag, the release is left to the caller (a click).
		/// </summary>
		public bool OnMouseLeftButtonUp(object sender)
		{
			if (!_isDragging)
			{
				return false;
			}
			// Released before the caller's element sees the release, so that a button does not
			// take the end of a drag for a click.
			if (_isCaptured)
			{
				ReleaseCapture();
			}
			CancelDrag();
			return true;
		}

		/// <summary>
		/// Where the drag ended: the area when the pointer was let go on it (else null), and how
		/// far the pointer moved from the press, in Parent's coordinates.
		/// </summary>
		public void OnDragFinished(out FrameworkElement target, out Vector offset)
		{
			offset = _currentPoint - _mouseDownPoint;
			target = null;
			if (_area != null && _area.PointOnElement(_parent.TranslatePoint(_currentPoint, _area)))
			{
				target = _area;
			}
		}

		/// <summary>
		/// Draws the dragged elements, see-through, where they are on the parent, moved by the
		/// offset of the drag.
		/// </summary>
		class DragAdorner : Adorner
		{
			private List<FrameworkElement> _elements;
			private List<Transform> _transforms = new List<Transform>();
			private Rect? _clip;
			private TranslateTransform _offset = new TranslateTransform();

			public DragAdorner(FrameworkElement parent, List<FrameworkElement> elements, Rect? clip)
				: base(parent)
			{
				_elements = elements;
				_clip = clip;
				IsHitTestVisible = false;
				Opacity = GHOST_OPACITY;
				foreach (FrameworkElement element in elements)
				{
					_transforms.Add(element.TransformToVisual(parent) as Transform ?? Transform.Identity);
				}
			}

			public void SetOffset(Vector offset)
			{
				_offset.X = offset.X;
				_offset.Y = offset.Y;
			}

			protected override void OnRender(DrawingContext drawingContext)
			{
				if (_clip.HasValue)
				{
					drawingContext.PushClip(new RectangleGeometry(_clip.Value));
				}
				drawingContext.PushTransform(_offset);
				for (int i = 0; i < _elements.Count; i++)
				{
					Rect bounds = new Rect(_elements[i].RenderSize);
					VisualBrush brush = new VisualBrush(_elements[i]);
					brush.ViewboxUnits = BrushMappingMode.Absolute;
					brush.Viewbox = bounds;
					drawingContext.PushTransform(_transforms[i]);
					drawingContext.DrawRectangle(brush, null, bounds);
					drawingContext.Pop();
				}
				drawingContext.Pop();
				if (_clip.HasValue)
				{
					drawingContext.Pop();
				}
			}
		}
	}
}
