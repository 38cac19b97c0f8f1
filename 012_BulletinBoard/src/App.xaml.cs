using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace BulletinBoard
{
	/// <summary>
	/// The program: its entry, single instance, command line and resources (App.xaml holds every
	/// string, style, brush and image the code looks up).
	/// </summary>
	public partial class App : Application
	{
		/// <summary>
		/// dwData of the WM_COPYDATA by which a second instance hands its command line to the
		/// running one, one argument per field.
		/// </summary>
		public const uint CMDLINE_COPYDATA_CODE = 0x414C4243;

		/// <summary>
		/// The main window's title, by which a second instance finds it.
		/// </summary>
		const string MAIN_WINDOW_NAME = "AlbeLio";

		static readonly Stopwatch _startWatch = Stopwatch.StartNew();

		[STAThread]
		public static void Main()
		{
			string[] args = Environment.GetCommandLineArgs().Skip(1).ToArray();
			MyDebug.WriteLine("Main [{0}]", CmdLine.GetArgs(args));

			if (!SingleMutex.IsFirstInstance(Globals.MUTEX_NAME))
			{
				HandOverCommandLine(args);
				return;
			}
			try
			{
				List<CmdLineCommand> commands = CmdLine.GetCommands(args);
				// Nothing runs to be ended or closed.
				if (commands.Any(c => c.Action == CmdLineAction.Kill || c.Action == CmdLineAction.Close))
				{
					return;
				}

				DataStore.Profile = CmdLine.GetArgValue(args, CmdLine.CMDLINE_PROFILE);
				if (CmdLine.IsIncluded(args, CmdLine.CMDLINE_CLEAR_USER_DATA))
				{
					ClearUserData();
				}
				IsEditting = CmdLine.IsIncluded(args, CmdLine.CMDLINE_EDIT);
				EditLanguage = CmdLine.GetEditLanguage(args);
				IsLaunchForeground = !CmdLine.IsIncluded(args, CmdLine.CMDLINE_NO_LAUNCH);

				Configuration.Load(Path.Combine(Path.GetDirectoryName(ExePath), XmlSpec.ConfigurationXml.FILE_NAME));

				App app = new App();
				app.InitializeComponent();
				app.ShutdownMode = ShutdownMode.OnMainWindowClose;
				app.DispatcherUnhandledException += (sender, e) =>
				{
					ErrorMessage.ShowFatalErrorMessage(ErrorCode.UnhandledException, e.Exception);
					e.Handled = true;
				};

				RegisterShareKeyFileType();

				MainWindow window;
				try
				{
					window = new MainWindow();
				}
				catch (Exception ex)
				{
					// No window to show the program's own message box over.
					ErrorMessage.WriteErrorLog("Start-up failed: " + ErrorCode.Initialize, null, ex);
					MessageBox.Show(GetResourceString("FATAL_ERROR") + "\r\n\r\n" + ex.Message, MAIN_WINDOW_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
				app.MainWindow = window;
				// /hide at start: the window is made (a second instance's /show finds it) but not
				// shown.
				if (commands.Any(c => c.Action == CmdLineAction.Hide || c.Action == CmdLineAction.HideAnimation))
				{
					new WindowInteropHelper(window).EnsureHandle();
				}
				else
				{
					// /nolaunch: shown without taking the foreground.
					window.ShowActivated = IsLaunchForeground;
					window.Show();
				}
				// The other commands run once the boards are up.
				app.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
				{
					window.BulletinBoardMain.ExecuteCommands(commands.Where(c => c.Action != CmdLineAction.Show
						&& c.Action != CmdLineAction.Hide && c.Action != CmdLineAction.HideAnimation).ToList());
				}));
				app.Run();
			}
			finally
			{
				SingleMutex.Release();
			}
		}

		/// <summary>
		/// A second instance gives its arguments to the running one, which also comes to the front
		/// when there are none.
		/// </summary>
		static void HandOverCommandLine(string[] args)
		{
			IntPtr window = Interop.FindWindow(null, MAIN_WINDOW_NAME);
			MyDebug.WriteLine("HandOverCommandLine: window [{0}]", window);
			if (window != IntPtr.Zero)
			{
				Interop.SendCopyDataStrings(window, IntPtr.Zero, CMDLINE_COPYDATA_CODE, args);
			}
		}

		static void ClearUserData()
		{
			try
			{
				DataStore.ClearUserData();
			}
			catch (Exception ex)
			{
				MyDebug.WriteLine(ex);
			}
		}

		/// <summary>
		/// Evernote share keys (.tbs) open with this program, which then adds the shared board.
		/// Writing the association needs the rights of the installer, so a failure is only logged.
		/// </summary>
		static void RegisterShareKeyFileType()
		{
			try
			{
				if (!Utilities.ExtensionAssociation.IsAssociated(Globals.EVERNOTE_SHARE_KEY_EXT, Globals.EVERNOTE_SHARE_KEY_FILETYPE))
				{
					Utilities.ExtensionAssociation.AddAssosiation(Globals.EVERNOTE_SHARE_KEY_EXT, Globals.EVERNOTE_SHARE_KEY_FILETYPE,
						GetResourceString("SHARE_KEY_FILE_TYPE_NAME"), "\"" + ExePath + "\" \"%1\"", "\"" + ExePath + "\",0");
				}
			}
			catch (Exception ex)
			{
				MyDebug.WriteLine(ex);
			}
		}

		public static string MainWindowName { get { return MAIN_WINDOW_NAME; } }

		/// <summary>
		/// False with /nolaunch: the program starts without taking the foreground.
		/// </summary>
		public static bool IsLaunchForeground { get; private set; }

		/// <summary>
		/// /edit [&lt;lang&gt;]: the boards edited are the program's defaults of that language.
		/// </summary>
		public static bool IsEditting { get; private set; }
		public static string EditLanguage { get; private set; }

		public static string ExePath
		{
			get { return typeof(App).Assembly.Location; }
		}

		public static string GetResourceString(string resourceId)
		{
			return (string)Current.FindResource(resourceId);
		}

		/// <summary>
		/// Runs the action on the UI thread and returns when it has run.
		/// </summary>
		public static void InvokeUiThread(Action action)
		{
			if (Current.Dispatcher.CheckAccess())
			{
				action();
			}
			else
			{
				Current.Dispatcher.Invoke(action);
			}
		}

		public static void BeginInvokeUiThread(Action action)
		{
			Current.Dispatcher.BeginInvoke(action);
		}

		public static double GetMillisecondsAfterStart()
		{
			return _startWatch.Elapsed.TotalMilliseconds;
		}

		/// <summary>
		/// A file dialog filter for one kind of file: "label (*.ext)|*.ext".
		/// </summary>
		public static string GetOpenFileFilter(string labelResourceId, string pattern)
		{
			return string.Format("{0} ({1})|{1}", GetResourceString(labelResourceId), pattern);
		}

		public static string GetArchiveFileFilter()
		{
			return GetOpenFileFilter("ARCHIVE_FILTER_LABEL", Globals.ARCHIVE_FILTER);
		}

		public static Window GetMainWindow()
		{
			return LocalApp.GetMainWindow();
		}

		public static void CloseMainWindow()
		{
			LocalApp.CloseMainWindow();
		}
	}
}
