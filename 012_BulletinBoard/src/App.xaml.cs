using System;
using System.Windows;

namespace BulletinBoard
{
	/// <summary>
	/// The program: its entry, single instance, command line and resources.
	/// SCAFFOLDING: declarations only, to be written for real (issue 6).
	/// </summary>
	public partial class App : Application
	{
		[STAThread]
		public static void Main() { throw new NotImplementedException("scaffold"); }
		public static string MainWindowName { get { throw new NotImplementedException("scaffold"); } }
		public static bool IsLaunchForeground { get { throw new NotImplementedException("scaffold"); } }
		public static bool IsEditting { get { throw new NotImplementedException("scaffold"); } }
		public static string ExePath { get { throw new NotImplementedException("scaffold"); } }
		public static string GetResourceString(string resourceId) { throw new NotImplementedException("scaffold"); }
		public static void InvokeUiThread(Action action) { throw new NotImplementedException("scaffold"); }
		public static void BeginInvokeUiThread(Action action) { throw new NotImplementedException("scaffold"); }
		public static double GetMillisecondsAfterStart() { throw new NotImplementedException("scaffold"); }
		public static string GetOpenFileFilter(string labelResourceId, string pattern) { throw new NotImplementedException("scaffold"); }
		public static string GetArchiveFileFilter() { throw new NotImplementedException("scaffold"); }
	}
}
