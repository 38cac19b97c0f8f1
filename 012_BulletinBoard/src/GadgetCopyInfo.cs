using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using BulletinBoard.Gadget;
using BulletinBoard.Share;
using BulletinBoard.XmlSpec;

namespace BulletinBoard
{
	/// <summary>
	/// One copied or cut gadget on the gadget clipboard, enough to add it again to a board: its
	/// class, settings, layout and a copy of its files, taken when it is copied, so that a cut
	/// gadget can be pasted after its own files are gone.
	/// </summary>
	class GadgetCopyInfo
	{
		/// <summary>
		/// Folder, under the board's temporary folder, of the files of the copied gadgets.
		/// </summary>
		const string CLIPBOARD_DIR = "Clipboard";

		string _className;
		XElement _settings;
		GadgetBase.State _state;
		int _zIndex;
		bool _isLabel;
		GadgetStorage _files;

		public GadgetCopyInfo(Board board, GadgetBase gadgetBase)
		{
			IGadget gadget = gadgetBase.Gadget;
			_className = gadget.GetGadgetClassName();
			_state = gadgetBase.SaveState();
			_zIndex = Panel.GetZIndex(gadgetBase);
			_isLabel = gadgetBase.IsLabel;

			GadgetStorage storage = board.GetStorage(gadgetBase.Guid);
			_settings = new XElement(BoardXml.GADGET_SETTINGS_ELEMENT);
			gadget.Serialize(_settings, storage);

			Guid copyGuid = Guid.NewGuid();
			_files = new GadgetStorage(Path.Combine(board.GetTempDirectory(), CLIPBOARD_DIR, copyGuid.ToString()), copyGuid);
			StorageHelper.CopyStorage(storage, _files);
		}

		/// <summary>
		/// Adds a new gadget like the copied one (new guid, its own copy of the files) at the
		/// copied position, without an undo step: the caller records one. Null when it cannot be
		/// added, or when it is a label and the board has one.
		/// </summary>
		public GadgetBase PasteTo(Board board, GadgetAddSource source)
		{
			if (_isLabel && board.HasLabel())
			{
				MyDebug.WriteLine("GadgetCopyInfo: the board has a label");
				return null;
			}
			if (!board.CanAddGadget)
			{
				return null;
			}
			Guid guid = Guid.NewGuid();
			GadgetStorage storage = board.GetStorage(guid);
			StorageHelper.CopyStorage(_files, storage);

			IGadgetFactory factory = board.GadgetFacories[_className];
			IGadget gadget = factory.Deserialize(new XElement(_settings), storage, _state.size.Width, _state.size.Height);
			if (gadget == null)
			{
				storage.DeleteStorage();
				return null;
			}

			Board.AddGadgetParam param = new Board.AddGadgetParam();
			param.Angle = _state.angle;
			param.Scale = _state.scale;
			param.ZIndex = _zIndex;
			GadgetBase added = board.AddGadget(gadget, _state.position, false, source, guid, param);
			if (added == null)
			{
				storage.DeleteStorage();
				return null;
			}
			added.LoadState(_state);
			board.SetTop(added);
			return added;
		}
	}
}
