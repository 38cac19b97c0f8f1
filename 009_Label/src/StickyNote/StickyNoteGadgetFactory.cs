using System.Windows;
using System.Xml.Linq;
using BulletinBoard.Gadget;
using Label;

namespace StickyNote
{
	/// <summary>
	/// Loaded by the program from Gadgets/StickyNote/GadgetSettings.xml, and also wrapped for
	/// Evernote boards (TextNoteGadgetFactoryWrapper). Its image in the gadget list is the label
	/// picker; a new note takes the colour picked there.
	/// </summary>
	public class StickyNoteGadgetFactory : IGadgetFactory
	{
		private LabelSelection _labelSelection;

		public IGadget CreateGadget(double defaultWidth, double defaultHeight, IGadgetStorage storage, object parameter)
		{
			// The Evernote wrapper creates notes before any gadget list is shown.
			string brushName = (null != _labelSelection) ? _labelSelection.GetSelectedNoteBrushName() : StickyNoteGadget.DEFAULT_BRUSH_NAME;
			StickyNoteGadget gadget = new StickyNoteGadget(brushName);
			gadget.Width = defaultWidth;
			gadget.Height = defaultHeight;
			return gadget;
		}

		/// <summary>
		/// Settings with no color element get DEFAULT_BRUSH_NAME.
		/// </summary>
		public IGadget Deserialize(XElement xmlElement, IGadgetStorage storage, double width, double height)
		{
			XElement color = xmlElement.Element(StickyNoteGadget.COLOR_ELEMENT);
			StickyNoteGadget gadget = new StickyNoteGadget((null != color) ? color.Value : StickyNoteGadget.DEFAULT_BRUSH_NAME);
			gadget.Width = width;
			gadget.Height = height;
			gadget.LoadText(xmlElement);
			return gadget;
		}

		public string GetDisplayName()
		{
			// A note is built here only to read the string resource from its XAML.
			StickyNoteGadget gadget = new StickyNoteGadget(StickyNoteGadget.DEFAULT_BRUSH_NAME);
			return gadget.FindResource("displayname") as string;
		}

		public string GetGadgetClassName()
		{
			return typeof(StickyNoteGadget).FullName;
		}

		public FrameworkElement GetGadgetImage()
		{
			_labelSelection = new LabelSelection();
			return _labelSelection;
		}

		public void OnDisplay(IBulletinBoard board)
		{
			if (null != _labelSelection)
			{
				// The picker follows the mouse over the whole list item that holds it.
				FrameworkElement parent = board.GetParentOfFactoryImage(this);
				if (null != parent)
				{
					_labelSelection.OnDisplay(parent);
				}
			}
		}

		public bool IsAvailable()
		{
			return true;
		}
	}
}
