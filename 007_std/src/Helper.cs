using System.Diagnostics;
using System.IO;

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
		string line = commandLine.Trim();
		if (line.StartsWith("\""))
		{
			int close = line.IndexOf('"', 1);
			return Process.Start(new ProcessStartInfo(line.Substring(1, close - 1), line.Substring(close + 1).Trim()) { UseShellExecute = false });
		}
		for (int space = line.IndexOf(' '); ; space = line.IndexOf(' ', space + 1))
		{
			string exe = space < 0 ? line : line.Substring(0, space);
			string args = space < 0 ? "" : line.Substring(space + 1);
			if (File.Exists(exe) || File.Exists(exe + ".exe") || space < 0)
			{
				return Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false });
			}
		}
	}
}
