using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Threading;
using System.Xml.Linq;
using BulletinBoard.Gadget;
using BulletinBoard.Share;
using BulletinBoard.XmlSpec;

namespace BulletinBoard
{
	/// <summary>
	/// Loading and saving the board's XML, its ink, its storage and the share state.
	/// </summary>
	public partial class Board
	{
		const string LOCAL_SHARE_SETTINGS_FILE_NAME = "LocalShareSettings.xml";
		const string SYNC_LOG_FILE_NAME = "synclog.txt";
		const int MANUAL_SYNC_RETRY_COUNT = 3;

		bool _isDeserializing;
		XDocument _delayedDocument;
		/// <summary>
		/// The raw XML of the gadgets that failed to load, written back on save until the user
		/// clears them.
		/// </summary>
		List<string> _deserializeFailedSettings = new List<string>();
		/// <summary>
		/// The time written on the parts changed by the last save of a shared board.
		/// </summary>
		long _lastSerializingTime;
		DispatcherTimer _autoSyncTimer;

		#region Load

		/// <summary>
		/// Reads the board XML (see BoardDeserialize). Null means it loaded without trouble.
		/// </summary>
		public DeserializeResult Deserialize(XDocument doc)
		{
			DeserializeResult result;
			_isDeserializing = true;
			try
			{
				result = new BoardDeserialize(this).Deserialize(doc);
			}
			finally
			{
				_isDeserializing = false;
			}
			IsCaptureChanged = true;
			IsPreviewChanged = true;
			return result;
		}

		/// <summary>
		/// Keeps the board XML to be read when the board is first needed (DeserializeDelayed).
		/// Until then the board shows its cache bitmap.
		/// </summary>
		public void DelayDeserialize(XDocument doc)
		{
			_delayedDocument = doc;
			BrushNameBeforeDeserializeDelayed = null;
		}

		public bool IsDeserializeDelaying
		{
			get { return _delayedDocument != null; }
		}

		/// <summary>
		/// Reads the XML kept by DelayDeserialize. A background set meanwhile wins over the one in
		/// the XML.
		/// </summary>
		public void DeserializeDelayed()
		{
			XDocument doc = _delayedDocument;
			if (doc == null)
			{
				return;
			}
			_delayedDocument = null;
			string brushName = BrushNameBeforeDeserializeDelayed;
			try
			{
				DeserializeResult result = Deserialize(doc);
				if (brushName != null)
				{
					SetBorderBackgroundResourceName(brushName, false);
				}
				BoardDeserialize.DefaultDeserializeResultHandler(this, result);
			}
			catch (Exception e)
			{
				ErrorMessage.ShowErrorMessage("READ_SETTING_ERROR", ErrorCode.DeserializeBoardDelayed, e, FileName);
			}
			BrushNameBeforeDeserializeDelayed = null;
		}

		public GadgetBase DeserializeGadget(XElement gadgetElm, Guid guid, bool canUndo, GadgetAddSource source)
		{
			return new BoardDeserialize(this).DeserializeGadget(gadgetElm, guid, canUndo, source);
		}

		/// <summary>
		/// Applies a saved layout to a gadget, pinning it first when it is not on the board yet.
		/// Returns true when the board changed.
		/// </summary>
		public bool DeserializeGadgetLayout(XElement layout, IGadget gadget, Guid guid, GadgetAddSource source)
		{
			if (layout == null || gadget == null)
			{
				return false;
			}
			GadgetBase gadgetBase = FindGadgetBase(gadget);
			Size size = (gadgetBase != null) ? gadgetBase.GetGadgetSize() : gadget.GetSize();
			if (size.Width == 0 || size.Height == 0)
			{
				size = DefaultGadgetSize;
			}
			Point position = (gadgetBase != null) ? gadgetBase.Position : new Point(0, 0);

			double x = layout.ReadElementDouble(BoardXml.GADGET_X_ATTRIBUTE, position.X);
			double y = layout.ReadElementDouble(BoardXml.GADGET_Y_ATTRIBUTE, position.Y);
			double width = layout.ReadElementDouble(BoardXml.GADGET_WIDTH_ELEMENT, size.Width);
			double height = layout.ReadElementDouble(BoardXml.GADGET_HEIGHT_ELEMENT, size.Height);
			double angle = layout.ReadElementDouble(BoardXml.GADGET_ANGLE_ELEMENT, gadgetBase != null ? gadgetBase.Angle : 0);
			double scale = layout.ReadElementDouble(BoardXml.GADGET_SCALE_ELEMENT, gadgetBase != null ? gadgetBase.Scale : 1.0);
			int z = layout.ReadElementInt(BoardXml.GADGET_Z_ELEMENT, gadgetBase != null ? Panel.GetZIndex(gadgetBase) : 0);

			if (gadgetBase == null)
			{
				AddGadgetParam param = new AddGadgetParam();
				param.Angle = angle;
				param.Scale = scale;
				param.ZIndex = z;
				gadgetBase = AddGadget(gadget, new Point(x, y), false, source, guid, param);
				if (gadgetBase == null)
				{
					return false;
				}
				gadgetBase.SetSize(new Size(width * scale, height * scale));
				return true;
			}

			bool changed = position != new Point(x, y) || size != new Size(width, height)
				|| gadgetBase.Angle != angle || gadgetBase.Scale != scale || Panel.GetZIndex(gadgetBase) != z;
			if (changed)
			{
				gadgetBase.Position = new Point(x, y);
				gadgetBase.Scale = scale;
				gadgetBase.SetSize(new Size(width * scale, height * scale));
				gadgetBase.Angle = angle;
				Panel.SetZIndex(gadgetBase, z);
				RaiseInkBoard();
				MarkChanged();
			}
			return changed;
		}

		public void AddDeserializeFailedSettings(string xml)
		{
			_deserializeFailedSettings.Add(xml);
		}

		public void ClearDeserializeFailedGadgetSettings()
		{
			_deserializeFailedSettings.Clear();
			MarkChanged();
		}

		#endregion

		#region Save

		/// <summary>
		/// Writes the board XML to its storage and returns it. A shared board marks the parts that
		/// changed since the last sync with this user and the time.
		/// </summary>
		public XDocument Serialize()
		{
			XDocument doc;
			if (IsDeserializeDelaying)
			{
				// Not read yet: the kept XML is still the board, but for its background.
				doc = _delayedDocument;
				XElement settingsElm = doc.SelectSingleNode(BoardXml.BOARD_ELEMENT).SelectSingleNode(BoardXml.BOARD_SETTINGS_ELEMENT);
				if (settingsElm != null)
				{
					settingsElm.WriteElement(BoardXml.BOARD_BACKGROUND_ELEMENT, BorderBackgroundResourceName ?? "");
				}
			}
			else
			{
				_lastSerializingTime = DateTime.Now.ToFileTimeUtc();
				doc = SerializeCore(IsSharedBoard() ? LastModifyInfo : null, true, _lastSerializingTime);
			}
			_main.SaveXml(LocalStorage, FileName, doc, true);
			SaveLocalShareSettings();
			return doc;
		}

		/// <summary>
		/// The XML of a sync: each part takes the user and time the merge gave it.
		/// </summary>
		internal XDocument Serialize(BoardModifyInfo newModifyInfo)
		{
			return SerializeCore(newModifyInfo, false, DateTime.Now.ToFileTimeUtc());
		}

		/// <summary>
		/// Builds the XML that BoardDeserialize reads. Without modifyInfo no part is marked. With
		/// it, compareContent marks a part with this user and time when its content differs from
		/// the one in modifyInfo and keeps the recorded user and time otherwise; without
		/// compareContent the recorded user and time are taken as they are, and only parts
		/// modifyInfo does not know get this user and time.
		/// </summary>
		XDocument SerializeCore(BoardModifyInfo modifyInfo, bool compareContent, long time)
		{
			// A board of the defaults (/edit) keeps no guid: each user's copy gets its own.
			if (Guid == Guid.Empty && !App.IsEditting)
			{
				Guid = Guid.NewGuid();
			}
			Size boardSize = GetBoardSize();

			XElement boardElm = new XElement(BoardXml.BOARD_ELEMENT);
			boardElm.SetAttribute(BoardXml.FILE_VERSION, BoardXml.CURRENT_VERSION);
			boardElm.SetAttribute(BoardXml.BOARD_GUID, Guid.ToString());
			boardElm.SetAttribute(BoardXml.BOARD_WIDTH, ((int)boardSize.Width).ToString());
			boardElm.SetAttribute(BoardXml.BOARD_HEIGHT, ((int)boardSize.Height).ToString());

			XElement settingsElm = new XElement(BoardXml.BOARD_SETTINGS_ELEMENT);
			settingsElm.WriteElement(BoardXml.BOARD_BACKGROUND_ELEMENT, BorderBackgroundResourceName ?? "");
			MarkModified(settingsElm, modifyInfo != null ? modifyInfo.BoardSettingsModifyInfo : null, modifyInfo != null, compareContent, time);
			boardElm.Add(settingsElm);

			XElement inkElm = new XElement(BoardXml.INK_ELEMENT, GetInk());
			MarkModified(inkElm, modifyInfo != null ? modifyInfo.InkModifyInfo : null, modifyInfo != null, compareContent, time);
			boardElm.Add(inkElm);

			XElement gadgetsElm = new XElement(BoardXml.GADGETS_ELEMENT);
			foreach (GadgetBase gadgetBase in GadgetBases.Values)
			{
				IGadget gadget = gadgetBase.Gadget;
				// The notes of an Evernote board are kept by its settings note: its board gadget
				// pins them again when it is read.
				if (!IsSavedGadget(gadget) || (IsEvernoteBoard() && gadget is EvernoteBoard.NoteGadget))
				{
					continue;
				}
				try
				{
					XElement gadgetElm = new XElement(BoardXml.GADGET_ELEMENT);
					gadgetElm.WriteElement(BoardXml.GADGET_CLASS_NAME_ELEMENT, gadget.GetGadgetClassName());
					gadgetElm.WriteElement(BoardXml.GADGET_GUID, gadgetBase.Guid.ToString());

					XElement layoutElm = new XElement(BoardXml.GADGET_LAYOUT_ELEMENT);
					SerializeGadgetLayout(layoutElm, gadgetBase);
					XElement gadgetSettingsElm = new XElement(BoardXml.GADGET_SETTINGS_ELEMENT);
					gadget.Serialize(gadgetSettingsElm, GetStorage(gadgetBase.Guid));

					if (modifyInfo != null)
					{
						GadgetModifyInfo gadgetModifyInfo;
						modifyInfo.GadgetModifyInfos.TryGetValue(gadgetBase.Guid, out gadgetModifyInfo);
						MarkModified(layoutElm, gadgetModifyInfo != null ? gadgetModifyInfo.LayoutModifyInfo : null, true, compareContent, time);
						MarkModified(gadgetSettingsElm, gadgetModifyInfo != null ? gadgetModifyInfo.SettingsModifyInfo : null, true, compareContent, time);
					}

					gadgetElm.Add(layoutElm);
					gadgetElm.Add(gadgetSettingsElm);
					gadgetsElm.Add(gadgetElm);
				}
				catch (Exception e)
				{
					ErrorMessage.WriteErrorLog("Serialize gadget", gadget.GetGadgetClassName(), e);
				}
			}
			foreach (string xml in _deserializeFailedSettings)
			{
				try
				{
					gadgetsElm.Add(XElement.Parse(xml));
				}
				catch (Exception e)
				{
					MyDebug.WriteLine(e);
				}
			}
			boardElm.Add(gadgetsElm);

			return new XDocument(boardElm);
		}

		/// <summary>
		/// Volatile notification gadgets, temporary ones and those that keep nothing are not saved;
		/// a TNC gadget that is not volatile (the LanteRix panel) is, as its factory reads it back.
		/// </summary>
		static bool IsSavedGadget(IGadget gadget)
		{
			if (HasGadgetProperty(gadget, GadgetProperties.Temporaly))
			{
				return false;
			}
			IGadgetTNC tnc = gadget as IGadgetTNC;
			if (tnc != null && tnc.IsTNC())
			{
				return !tnc.IsVolatile();
			}
			return gadget.IsSerializable();
		}

		void MarkModified(XElement element, ModifyInfo recorded, bool isMarked, bool compareContent, long time)
		{
			if (isMarked)
			{
				ModifyMark.Mark(element, recorded, compareContent, _main.UserGuid, time);
			}
		}

		/// <summary>
		/// The Layout element of a gadget: pin position, z order, its own size (before Scale, as
		/// the factory gets it back), angle and scale.
		/// </summary>
		public void SerializeGadgetLayout(XElement layout, GadgetBase gadget)
		{
			Size size = gadget.GetGadgetSize();
			layout.WriteElement(BoardXml.GADGET_X_ATTRIBUTE, gadget.Position.X);
			layout.WriteElement(BoardXml.GADGET_Y_ATTRIBUTE, gadget.Position.Y);
			layout.WriteElement(BoardXml.GADGET_Z_ELEMENT, Panel.GetZIndex(gadget));
			layout.WriteElement(BoardXml.GADGET_WIDTH_ELEMENT, size.Width);
			layout.WriteElement(BoardXml.GADGET_HEIGHT_ELEMENT, size.Height);
			layout.WriteElement(BoardXml.GADGET_ANGLE_ELEMENT, gadget.Angle);
			layout.WriteElement(BoardXml.GADGET_SCALE_ELEMENT, gadget.Scale);
		}

		public string GetBoardXmlPath()
		{
			return ((LocalStorage)LocalStorage).GetPath(FileName);
		}

		#endregion

		#region Ink

		/// <summary>
		/// The ink as Base64 ISF, the InkData format; empty without strokes.
		/// </summary>
		public string GetInk()
		{
			return InkBoard.EncodeIsf();
		}

		public void SetInk(string ink)
		{
			InkBoard.DecodeIsf(ink);
			OnInkChanged();
		}

		/// <summary>
		/// The settings note of an Evernote board keeps the ink in the same format.
		/// </summary>
		public void SetInkIsf(string isf)
		{
			SetInk(isf);
		}

		public void SetInkStrokes(StrokeCollection strokes)
		{
			InkBoard.Strokes = strokes;
			OnInkChanged();
		}

		public void OnInkChanged()
		{
			MarkChanged();
		}

		#endregion

		#region Storage and share

		/// <summary>
		/// The board's folder: its XML, gadget folders, cache bitmap and sync state.
		/// </summary>
		public IBoardStorage LocalStorage { get; private set; }

		/// <summary>
		/// Where a shared board is shared; null for a board of this user only.
		/// </summary>
		public IBoardStorage RemoteStorage { get; private set; }

		/// <summary>
		/// The same storage as LocalStorage.
		/// </summary>
		public IBoardStorage BoardLocalStorage { get { return LocalStorage; } }

		internal BoardModifyInfo LastModifyInfo { get; set; }
		internal BoardStorageInfo LocalStorageInfo { get; set; }
		internal BoardStorageInfo RemoteStorageInfo { get; set; }
		internal LocalCopy LocalCopy { get; private set; }

		public void SetStorage(IBoardStorage local, IBoardStorage remote)
		{
			LocalStorage = local;
			RemoteStorage = remote;
			UpdateAutoSyncTimer();
		}

		public bool IsSharedBoard()
		{
			return RemoteStorage != null;
		}

		/// <summary>
		/// The board was just copied to the remote storage: from now on it is shared there.
		/// </summary>
		public void OnBoardShared(IBoardStorage remote)
		{
			RemoteStorage = remote;
			InitializeShareLastModifyInfo();
			UpdateAutoSyncTimer();
			MarkChanged();
		}

		/// <summary>
		/// Takes the board as it is now in both storages as the state of the last sync, and saves
		/// that state beside the board.
		/// </summary>
		public void InitializeShareLastModifyInfo()
		{
			XDocument doc = _main.LoadXml(LocalStorage, FileName, true);
			LastModifyInfo = BoardSync.GetBoardModifyInfoFromXml(doc);
			LocalStorageInfo = BoardStorageInfo.FromStorage(LocalStorage);
			RemoteStorageInfo = BoardStorageInfo.FromStorage(RemoteStorage);
			SaveModifyInfo();
		}

		/// <summary>
		/// BoardSync calls this on the UI thread once a sync is through: its result becomes the
		/// state of the last sync.
		/// </summary>
		internal void AfterSync(bool isSynced, BoardModifyInfo lastModifyInfo, long changeLogTime, string log)
		{
			LastModifyInfo = lastModifyInfo;
			ChangeLogTime = changeLogTime;
			LocalStorageInfo = BoardStorageInfo.FromStorage(LocalStorage);
			RemoteStorageInfo = BoardStorageInfo.FromStorage(RemoteStorage);
			SaveModifyInfo();
			SaveLocalShareSettings();
			ErrorMessage.WriteLogFile(SYNC_LOG_FILE_NAME, log);

			if (isSynced)
			{
				UpdateLayout();
				OnBoardUpdated();
				if (_main.CurrentBoard == this && BorderBackground != null)
				{
					_main.SetBoardBackgroundBrush(BorderBackground);
				}
			}
		}

		void SaveModifyInfo()
		{
			using (MemoryStream s = new MemoryStream())
			{
				LastModifyInfo.Serialize(s);
				LocalStorage.Create(BoardXml.LAST_MODIFY_INFO_FILENAME, s);
			}
			using (MemoryStream s = new MemoryStream())
			{
				LocalStorageInfo.Serialize(s);
				LocalStorage.Create(BoardXml.LOCAL_STORAGE_INFO_FILENAME, s);
			}
			using (MemoryStream s = new MemoryStream())
			{
				RemoteStorageInfo.Serialize(s);
				LocalStorage.Create(BoardXml.REMOTE_STORAGE_INFO_FILENAME, s);
			}
		}

		/// <summary>
		/// The change log time of a shared board and the local copies of gadget files, which
		/// BoardDeserialize reads back.
		/// </summary>
		void SaveLocalShareSettings()
		{
			if (ChangeLogTime == 0 && !LocalStorage.FileExists(LOCAL_SHARE_SETTINGS_FILE_NAME) && !LocalCopy.Serialize().HasElements)
			{
				return;
			}
			XElement root = new XElement("LocalShareSettings");
			root.WriteElement("ChangelogTime", ChangeLogTime.ToString());
			root.Add(LocalCopy.Serialize());
			_main.SaveXml(LocalStorage, LOCAL_SHARE_SETTINGS_FILE_NAME, new XDocument(root), true);
		}

		/// <summary>
		/// Saves the board and brings the shared copy and this one together in the background.
		/// A board just opened from its share skips one round.
		/// </summary>
		public void AutoSync()
		{
			if (!IsSharedBoard() || IsDeserializeDelaying)
			{
				return;
			}
			if (IsSkipAutoSync)
			{
				IsSkipAutoSync = false;
				return;
			}
			Serialize();
			new BoardSync(this, _lastSerializingTime, LastModifyInfo, ChangeLogTime).AutoSync();
		}

		/// <summary>
		/// Like AutoSync, with the progress window, retrying while another user holds the lock.
		/// </summary>
		public void ManualSync()
		{
			if (!IsSharedBoard())
			{
				return;
			}
			if (IsDeserializeDelaying)
			{
				DeserializeDelayed();
			}
			Serialize();
			new BoardSync(this, _lastSerializingTime, LastModifyInfo, ChangeLogTime).ManualSync(MANUAL_SYNC_RETRY_COUNT);
		}

		/// <summary>
		/// A shared board of the board list syncs every Configuration.AutoSyncInterval (none when
		/// it is 0); the main window calls this as a board comes in or leaves the list.
		/// </summary>
		internal void UpdateAutoSyncTimer()
		{
			if (IsSharedBoard() && 0 < Configuration.AutoSyncInterval && !IsEvernoteGridLayoutDummyBoard && _main.Boards.Contains(this))
			{
				if (_autoSyncTimer == null)
				{
					_autoSyncTimer = new DispatcherTimer();
					_autoSyncTimer.Tick += (s, e) =>
					{
						try
						{
							AutoSync();
						}
						catch (Exception ex)
						{
							ErrorMessage.ShowErrorMessage("ERROR_SYNC_BOARD", ErrorCode.Sync, ex);
						}
					};
				}
				_autoSyncTimer.Interval = TimeSpan.FromMilliseconds(Configuration.AutoSyncInterval);
				_autoSyncTimer.Start();
			}
			else if (_autoSyncTimer != null)
			{
				_autoSyncTimer.Stop();
			}
		}

		public string GetLocalCopyPath(IGadgetStorage storage, string fileName)
		{
			return LocalCopy.GetLocalCopyPath(((GadgetStorage)storage).GadgetGuid, fileName);
		}

		/// <summary>
		/// A copy of a gadget file that the user may open and edit outside the board; edits are
		/// copied back before a sync.
		/// </summary>
		public string CreateLocalCopy(IGadgetStorage storage, string fileName)
		{
			string path = LocalCopy.CreateLocalCopy(((GadgetStorage)storage).GadgetGuid, fileName, _main.UserSettingsStorage);
			SaveLocalShareSettings();
			return path;
		}

		public void SetLocalCopyPath(IGadgetStorage storage, string fileName, string localCopyPath)
		{
			LocalCopy.SetLocalCopyPath(((GadgetStorage)storage).GadgetGuid, fileName, localCopyPath);
			SaveLocalShareSettings();
		}

		/// <summary>
		/// Deletes the board for good: its gadgets are released and its folder removed.
		/// </summary>
		public void Delete()
		{
			if (_autoSyncTimer != null)
			{
				_autoSyncTimer.Stop();
			}
			ClearUndoStack();
			foreach (GadgetBase gadgetBase in new List<GadgetBase>(GadgetBases.Values))
			{
				try
				{
					TakeOff(gadgetBase);
					gadgetBase.Gadget.OnDestroy();
				}
				catch (Exception e)
				{
					MyDebug.WriteLine(e);
				}
			}
			if (LocalStorage != null && LocalStorage.IsConnected())
			{
				LocalStorage.DeleteStorage();
			}
		}

		#endregion
	}
}
