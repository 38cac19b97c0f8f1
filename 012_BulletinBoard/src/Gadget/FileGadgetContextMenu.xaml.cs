using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using BulletinBoard.ApiAccessor;
using Microsoft.Win32;

namespace BulletinBoard.Gadget
{
	/// <summary>
	/// The context menu of a file gadget (also shown by the note preview): open, open the
	/// location, open with one of the programs Windows lists for the file type.
	/// </summary>
	public partial class FileGadgetContextMenu : ContextMenu
	{
		const string USER_OPEN_WITH_KEY = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\{0}\OpenWithList";
		const string APP_PATHS_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";

		/// <summary>
		/// Asked when a program is chosen, so that a copy is made only when it is opened.
		/// </summary>
		Func<string> _getPath;

		public FileGadgetContextMenu()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Fills "Open with" with the programs registered for the extension (most recently used
		/// first); "Choose program..." opens the Windows dialog.
		/// </summary>
		public void UpdateOpenWith(string extension, Func<string> getPath)
		{
			_getPath = getPath;
			while (menuOpenWith.Items[0] != menuOpenWithSeparator)
			{
				menuOpenWith.Items.RemoveAt(0);
			}

			int index = 0;
			if (!string.IsNullOrEmpty(extension))
			{
				foreach (string program in GetOpenWithPrograms(extension))
				{
					var item = new MenuItem();
					item.Header = GetProgramName(program);
					item.Tag = program;
					item.Click += new RoutedEventHandler(programItem_Click);
					menuOpenWith.Items.Insert(index++, item);
				}
			}
			menuOpenWithSeparator.Visibility = (0 < index) ? Visibility.Visible : Visibility.Collapsed;
		}

		void programItem_Click(object sender, RoutedEventArgs e)
		{
			string program = (string)((MenuItem)sender).Tag;
			string path = null;
			try
			{
				path = _getPath();
				Process.Start(program, "\"" + path + "\"");
			}
			catch (Exception ex)
			{
				ErrorMessage.ShowErrorMessage("ERROR_OPEN_FILE", ErrorCode.Run, ex, program + " " + path);
			}
		}

		void menuChooseProgram_Click(object sender, RoutedEventArgs e)
		{
			string path = null;
			try
			{
				path = _getPath();
				ApiHelper.ShellExecuteFile(path, "openas");
			}
			catch (Exception ex)
			{
				ErrorMessage.ShowErrorMessage("ERROR_OPEN_FILE", ErrorCode.Run, ex, path);
			}
		}

		/// <summary>
		/// The full paths of the programs in the user's "open with" list of the extension, then the
		/// ones the file type registers; programs that cannot be found are left out.
		/// </summary>
		static List<string> GetOpenWithPrograms(string extension)
		{
			var names = new List<string>();
			try
			{
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(string.Format(USER_OPEN_WITH_KEY, extension)))
				{
					if (key != null)
					{
						string mruList = key.GetValue("MRUList") as string ?? "";
						foreach (char c in mruList)
						{
							var name = key.GetValue(c.ToString()) as string;
							if (!string.IsNullOrEmpty(name))
							{
								names.Add(name);
							}
						}
					}
				}
				using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension + @"\OpenWithList"))
				{
					if (key != null)
					{
						names.AddRange(key.GetSubKeyNames());
					}
				}
			}
			catch (Exception ex)
			{
				MyDebug.WriteLine(ex);
			}

			var programs = new List<string>();
			foreach (string name in names)
			{
				string program = FindProgram(name);
				if (program != null && !programs.Exists(p => Utility.IsEqualIgnoreCase(p, program)))
				{
					programs.Add(program);
				}
			}
			return programs;
		}

		/// <summary>
		/// The program file of an application name ("notepad.exe"): its open command, else its
		/// App Paths entry.
		/// </summary>
		static string FindProgram(string name)
		{
			try
			{
				using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"Applications\" + name + @"\shell\open\command"))
				{
					string command = (key != null) ? key.GetValue(null) as string : null;
					if (!string.IsNullOrEmpty(command))
					{
						string program = GetCommandProgram(Environment.ExpandEnvironmentVariables(command));
						if (File.Exists(program))
						{
							return program;
						}
					}
				}
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(APP_PATHS_KEY + name))
				{
					string program = (key != null) ? key.GetValue(null) as string : null;
					if (!string.IsNullOrEmpty(program))
					{
						program = Environment.ExpandEnvironmentVariables(program.Trim('"'));
						if (File.Exists(program))
						{
							return program;
						}
					}
				}
			}
			catch (Exception ex)
			{
				MyDebug.WriteLine(ex);
			}
			return null;
		}

		/// <summary>
		/// The program of a command line: the quoted first part, or what comes before the first
		/// space.
		/// </summary>
		static string GetCommandProgram(string command)
		{
			command = command.Trim();
			if (command.StartsWith("\""))
			{
				int end = command.IndexOf('"', 1);
				return (end < 0) ? command.Substring(1) : command.Substring(1, end - 1);
			}
			int space = command.IndexOf(' ');
			return (space < 0) ? command : command.Substring(0, space);
		}

		static string GetProgramName(string program)
		{
			try
			{
				string description = FileVersionInfo.GetVersionInfo(program).FileDescription;
				if (!string.IsNullOrEmpty(description))
				{
					return description;
				}
			}
			catch (Exception ex)
			{
				MyDebug.WriteLine(ex);
			}
			return Path.GetFileNameWithoutExtension(program);
		}
	}
}
