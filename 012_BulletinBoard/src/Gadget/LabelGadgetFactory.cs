/*
 * Produces label gadgets by asking a separate sticky-note factory for a note and wrapping it in
 * LabelGadget, for both new and deserialized gadgets. SetStickyNoteGadgetFactory must be called
 * before CreateGadget, Deserialize or OnDisplay, and OnDisplay must run before IsAvailable, which
 * offers a label only while the board has none.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace BulletinBoard.Gadget
{
	class LabelGadgetFactory : IGadgetFactory
	{
		private IGadgetFactory _stickyNoteFactory = null;
		private IBulletinBoard _board = null;

		public LabelGadgetFactory()
		{
			
		}

		public void SetStickyNoteGadgetFactory(IGadgetFactory stickyNoteFactory)
		{
			_stickyNoteFactory = stickyNoteFactory;
		}

		public IGadget CreateGadget(double defaultWidth, double defaultHeight, IGadgetStorage storage, object parameter)
		{
			// 内容が違う付箋なのでstickynoteFactoryのIGadgetを内部に持つ
			IGadget stickyNoteGadget = _stickyNoteFactory.CreateGadget(defaultWidth, defaultHeight, storage, parameter);
			LabelGadget gadget = new LabelGadget(stickyNoteGadget);
			return gadget;
		}

		public string GetDisplayName()
		{
			return Application.Current.FindResource("LABEL_GADGET_DISPLAY_NAME") as String;
		}

		public string GetGadgetClassName()
		{
			return typeof(LabelGadget).FullName;
		}

		public FrameworkElement GetGadgetImage()
		{
			BitmapImage bitmap = Application.Current.FindResource("labelsImage") as BitmapImage;
			Image image = new Image();
			image.Source = bitmap;
			return image;
		}

		public IGadget Deserialize(XElement xmlElement, IGadgetStorage storage, double width, double height)
		{
			// 中を移すときに付箋に変換後保存とかするのも嫌なのでそのまま
			IGadget stickyNoteGadget = _stickyNoteFactory.Deserialize(xmlElement, storage, width, height);
			LabelGadget gadget = new LabelGadget(stickyNoteGadget);
			// deserialize後に板のサイズが変更していた場合にデザイナ文字を参照してloadされている可能性があるので調整
			gadget.GetFrameworkElement().Width = width;
			gadget.GetFrameworkElement().Height = height;
			return gadget;
		}

		public void OnDisplay(IBulletinBoard board)
		{
			_stickyNoteFactory.OnDisplay(board);
			_board = board;
		}

		public bool IsAvailable()
		{
			return ! _board.HasLabel();
		}
	}
}
