using System;
using System.Diagnostics;
using System.IO;
using System.Text;

/// <summary>
/// Holds no state; the constructor does nothing.
/// </summary>
public class Helper
{
	public Helper()
	{
	}

	/// <summary>
	/// Starts a command line whose program path may hold unquoted spaces: like CreateProcess,
	/// it tries each space-separated prefix in turn until one names an existing file.
	/// </summary>
	public static Process RunProcess(string commandLine)
	{
		return StartProcess(commandLine, false);
	}

	/// <summary>
	/// Starts a helper program (a process that serves this one, e.g. the web thumbnail renderer)
	/// from a command line read as RunProcess reads it, with no window of its own.
	/// </summary>
	public static Process RunHelperProcess(string commandLine)
	{
		return StartProcess(commandLine, true);
	}

	private static Process StartProcess(string commandLine, bool noWindow)
	{
		string line = commandLine.Trim();
		if (line.StartsWith("\""))
		{
			int close = line.IndexOf('"', 1);
			return Process.Start(new ProcessStartInfo(line.Substring(1, close - 1), line.Substring(close + 1).Trim()) { UseShellExecute = false, CreateNoWindow = noWindow });
		}
		for (int space = line.IndexOf(' '); ; space = line.IndexOf(' ', space + 1))
		{
			string exe = space < 0 ? line : line.Substring(0, space);
			string args = space < 0 ? "" : line.Substring(space + 1);
			if (File.Exists(exe) || File.Exists(exe + ".exe") || space < 0)
			{
				return Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, CreateNoWindow = noWindow });
			}
		}
	}

	/// <summary>
	/// Writes an Internet shortcut (a .url file) at linkPath that opens url; false when the file
	/// cannot be written.
	/// </summary>
	public static bool CreateShortcut(string linkPath, string url)
	{
		try
		{
			File.WriteAllText(linkPath, "[InternetShortcut]\r\nURL=" + url + "\r\n", Encoding.Default);
			return true;
		}
		catch (Exception ex)
		{
			MyDebug.WriteLine(ex);
			return false;
		}
	}
}
