using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using BulletinBoard.ApiAccessor;
using BulletinBoard.Gadget;

namespace BulletinBoard
{
	/// <summary>
	/// What the command line has the program do (CmdLine.GetCommands), at start-up and when a
	/// second instance hands its command line over by WM_COPYDATA.
	/// </summary>
	public partial class BulletinBoardMain
	{
		/// <summary>
		/// The folder under %TEMP% where UrlClipProc clips a URL dropped on an Evernote board.
		/// </summary>
		const string URL_CLIP_FOLDER = "UrlClip";
		const int FADE_MILLISECONDS = 300;

		EmbeddedBrowserHost _browserHost;

		/// <summary>
		/// WM_COPYDATA: the command line of a second instance, one argument per field. With none
		/// (the program started again) the window comes to the front.
		/// </summary>
		public void OnCopyData(IntPtr wParam, IntPtr lParam)
		{
			uint code;
			string[] fields = FormBrowserConnection.ReadCopyData(lParam, out code);
			if (code != App.CMDLINE_COPYDATA_CODE)
			{
				return;
			}
			string[] args = (fields.Length == 1 && fields[0].Length == 0) ? new string[0] : fields;
			MyDebug.WriteLine("OnCopyData [{0}]", CmdLine.GetArgs(args));
			List<CmdLineCommand> commands = CmdLine.GetCommands(args);
			if (commands.Count == 0)
			{
				if (!CmdLine.IsIncluded(args, CmdLine.CMDLINE_NO_LAUNCH))
				{
					ShowMainWindow(false);
				}
				return;
			}
			// The sender waits for this message: its commands run once it has returned.
			App.BeginInvokeUiThread(() => ExecuteCommands(commands));
		}

		internal void ExecuteCommands(List<CmdLineCommand> commands)
		{
			foreach (CmdLineCommand command in commands)
			{
				try
				{
					ExecuteCommand(command);
				}
				catch (Exception ex)
				{
					ErrorMessage.ShowErrorMessage("FATAL_ERROR", ErrorCode.Run, ex, command.ToString());
				}
			}
		}

		void ExecuteCommand(CmdLineCommand command)
		{
			MyDebug.WriteLine("ExecuteCommand [{0}]", command);
			switch (command.Action)
			{
				case CmdLineAction.Show:
				case CmdLineAction.ShowAnimation:
					ShowMainWindow(command.Action == CmdLineAction.ShowAnimation);
					break;
				case CmdLineAction.Hide:
				case CmdLineAction.HideAnimation:
					HideMainWindow(command.Action == CmdLineAction.HideAnimation);
					break;
				case CmdLineAction.Close:
				case CmdLineAction.Kill:
					LocalApp.CloseMainWindow();
					break;
				case CmdLineAction.NextBoard:
					SwitchToNextBoard();
					break;
				case CmdLineAction.PrevBoard:
					SwitchToPrevBoard();
					break;
				case CmdLineAction.HwButton:
					// Brings the program to the front; pressed again, it goes through the boards.
					if (LocalApp.GetMainWindow().IsVisible && LocalApp.IsActive() && !LocalApp.IsMinimized())
					{
						SwitchToNextBoard();
					}
					else
					{
						ShowMainWindow(false);
					}
					break;
				case CmdLineAction.AddFile:
				case CmdLineAction.SendTo:
					ShowMainWindow(false);
					AddFiles(command.Values);
					break;
				case CmdLineAction.DeleteFile:
					DeleteFileGadgets(command.Values[0]);
					break;
				case CmdLineAction.GarlaLin:
					ShowMainWindow(false);
					if (_currentBoard != null)
					{
						_currentBoard.ShowGarlaLin();
					}
					break;
				case CmdLineAction.WebClip:
					ImportWebClip(command.Values[0], command.Values[1]);
					break;
				case CmdLineAction.UrlDropFailed:
					// The drop is over: another URL may be dropped.
					_evernoteBoardMain.URLDropInfo = null;
					AppMessage.AppMessageBoxText(string.Format(App.GetResourceString("URL_DROP_FAILED"), command.Values[0]),
						MessageBoxButton.OK, MessageBoxImage.Warning);
					break;
				case CmdLineAction.Navigate:
					if (_browserHost == null)
					{
						_browserHost = new EmbeddedBrowserHost(LocalApp.GetMainWindow());
					}
					_browserHost.Navigate(command.Values[0]);
					break;
				case CmdLineAction.OpenShareFile:
					ShowMainWindow(false);
					_evernoteBoardMain.AddShareFile(command.Values[0]);
					break;
			}
		}

		/// <summary>
		/// Shows the window (faded in with animation) and brings it to the front.
		/// </summary>
		void ShowMainWindow(bool animation)
		{
			Window window = LocalApp.GetMainWindow();
			if (_previewMode != null)
			{
				RestoreFromPreviewMode();
			}
			if (!window.IsVisible)
			{
				window.Show();
			}
			if (animation)
			{
				window.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(FADE_MILLISECONDS)));
			}
			SetForegroundWindow();
		}

		/// <summary>
		/// Hides the window (faded out with animation); the program keeps running.
		/// </summary>
		void HideMainWindow(bool animation)
		{
			Window window = LocalApp.GetMainWindow();
			HideToolList();
			if (!animation || !window.IsVisible)
			{
				window.Hide();
				return;
			}
			DoubleAnimation fade = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(FADE_MILLISECONDS));
			fade.Completed += (sender, e) =>
			{
				window.Hide();
				// The animation no longer holds the opacity, so the next show starts visible.
				window.BeginAnimation(UIElement.OpacityProperty, null);
			};
			window.BeginAnimation(UIElement.OpacityProperty, fade);
		}

		/// <summary>
		/// Pins the files (/add, /sendto) on the current board, each a little beside the one
		/// before; a .url file becomes a link.
		/// </summary>
		void AddFiles(string[] files)
		{
			Board board = _currentBoard;
			if (board == null || !board.IsRunningEdittable())
			{
				return;
			}
			Point pt = board.GetRandomAddPoint();
			Vector offset = new Vector(Globals.MULTIPLE_FILE_DROP_OFFSET, Globals.MULTIPLE_FILE_DROP_OFFSET);
			foreach (string file in files)
			{
				if (!board.CheckAddGadget())
				{
					break;
				}
				GadgetBase added = null;
				if (Utility.IsUrlFile(file))
				{
					string url = ApiHelper.GetUrlFromUrlFile(file);
					if (!string.IsNullOrEmpty(url))
					{
						added = board.AddUrl(url, pt);
					}
				}
				if (added == null)
				{
					added = board.AddFile(new ShellFilePath(file), pt);
				}
				if (added == null)
				{
					ErrorMessage.ShowErrorMessage("FATAL_ERROR", ErrorCode.DropFile, null, file);
				}
				pt += offset;
			}
		}

		/// <summary>
		/// Unpins every gadget of the file (/delete) from the boards, with its folder.
		/// </summary>
		void DeleteFileGadgets(string file)
		{
			foreach (Board board in _boards)
			{
				foreach (GadgetBase gadgetBase in board.GadgetBases.Values.ToList())
				{
					IPreviewable previewable = gadgetBase.Gadget as IPreviewable;
					if (previewable == null)
					{
						continue;
					}
					PreviewParam param = previewable.GetPreviewParam();
					if (param != null && string.Equals(param.FilePath, file, StringComparison.OrdinalIgnoreCase))
					{
						board.RemoveGadget(gadgetBase.Gadget, true, true);
						board.GetStorage(gadgetBase.Guid).DeleteStorage();
					}
				}
			}
		}

		/// <summary>
		/// /webclip: the clip becomes a note (of the dropped URL's board, or of the Evernote board
		/// shown). The folder UrlClipProc made for it is not needed afterwards.
		/// </summary>
		void ImportWebClip(string file, string url)
		{
			ShowMainWindow(false);
			_evernoteBoardMain.ImportWebClip(file, url);
			try
			{
				string dir = Path.GetDirectoryName(Path.GetFullPath(file));
				string clipRoot = Path.Combine(Path.GetTempPath(), URL_CLIP_FOLDER);
				if (string.Equals(Path.GetDirectoryName(dir), clipRoot.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
				{
					Directory.Delete(dir, true);
				}
			}
			catch (Exception ex)
			{
				MyDebug.WriteLine(ex);
			}
		}
	}
}
