/*
 * Keeps track of which of five overlapping labels is selected and brings the label under the mouse
 * to the front. After OnDisplay subscribes to a parent's mouse moves, each move hit-tests this
 * control; a hit inside a label other than the current one selects it and raises its z-index above
 * the others. GetSelectedNoteBrushName turns the selection into a resource key string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Label
{
	public partial class LabelSelection : UserControl
	{
		private FrameworkElement _selectedNote;
		private List<FrameworkElement> _notes = new List<FrameworkElement>();

		public LabelSelection()
		{
			InitializeComponent();
			// label0 starts selected, so the brush name is "label_color_0" until another label is
			// hovered.
			_selectedNote = label0;
			_notes.Add(label1);
			_notes.Add(label2);
			_notes.Add(label3);
			_notes.Add(label4);
			_notes.Add(label0);
		}

		public void OnDisplay(FrameworkElement parent)
		{
			// Removed first, so that showing the list again does not attach it twice.
			parent.MouseMove -= parent_MouseMove;
			parent.MouseMove += parent_MouseMove;
		}

		void parent_MouseMove(object sender, MouseEventArgs e)
		{
			HitTestResult ret = VisualTreeHelper.HitTest(this, e.GetPosition(this));
			if (null != ret)
			{
				foreach (var note in _notes)
				{
					// IsAncestorOf lets a hit on any visual inside a label count. Skipping the
					// current selection stops it being raised again on every move.
					if (note.IsAncestorOf(ret.VisualHit) && note != _selectedNote)
					{
						_selectedNote = note;
						SetTop(note);
					}
				}
			}
		}

		private void SetTop(UIElement element)
		{
			int top = Panel.GetZIndex(element);
			foreach (var note in _notes)
			{
				if (note != element)
				{
					// Example: the other labels have z-indices 0, 2 and 1, and this element has 1.
					// Then top is max(1, 1, 3, 2) = 3. An element that is already highest is left
					// unchanged, and none is ever lowered.
					top = Math.Max(top, Panel.GetZIndex(note) + 1);
				}
			}
			if (Panel.GetZIndex(element) < top)
			{
				Panel.SetZIndex(element, top);
			}
		}
		public string GetSelectedNoteBrushName()
		{
			if (label1 == _selectedNote) return "label_color_1";
			if (label2 == _selectedNote) return "label_color_2";
			if (label3 == _selectedNote) return "label_color_3";
			if (label4 == _selectedNote) return "label_color_4";
			if (label0 == _selectedNote) return "label_color_0";
			// Any selected element that is not one of the five labels gets label0's key.
			return "label_color_0";
		}

		private void FrontTo(object sender, MouseEventArgs e)
		{
			_selectedNote = (FrameworkElement)sender;
			// Unlike SetTop, this uses fixed z-indices (1 here, 0 in BackTo) and ignores the other
			// labels.
			Panel.SetZIndex(sender as UIElement, 1);
		}

		private void BackTo(object sender, MouseEventArgs e)
		{
			Panel.SetZIndex(sender as UIElement, 0);
		}
	}
}
