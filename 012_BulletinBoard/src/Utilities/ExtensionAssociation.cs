using Microsoft.Win32;

namespace Utilities
{
	/// <summary>
	/// Writes and reads file type associations under HKEY_CLASSES_ROOT; writing there normally
	/// needs administrator rights, otherwise CreateSubKey throws.
	/// </summary>
	class ExtensionAssociation
	{
		/// Create registry for MIME type and extension association
		public static void AddAssosiation(string ext, string fileType, string fileTypeDescription, string applicationPath, string icon)
		{
			// Register extension

			// Create a key for the extension under the node "HKEY_CLASSES_ROOT"
			using (var keyExt = Registry.ClassesRoot.CreateSubKey(ext))
			{
				// Create a mapping to the extension's mime type
				keyExt.SetValue("", fileType);
			}

			// Register mime type

			// Create a key for the string mime type under the node "HKEY_CLASSES_ROOT"
			using (var keyMimeType = Registry.ClassesRoot.CreateSubKey(fileType))
			{
				// Create subkey of mime type "shell"  shell will have a subkey called
				// open and that has a subkey called command.  command's value is the path
				// to the exe to process the document as such HKEY_CLASSES_ROOT/(mime)/shell/open/command
				using (var keyShell = keyMimeType.CreateSubKey("shell"))
				{
					using (var keyOpen = keyShell.CreateSubKey("open"))
					{
						using (var keyCommand = keyOpen.CreateSubKey("command"))
						{
							// Stored as given; quoting the path and adding a "%1" argument is up
							// to the caller.
							keyCommand.SetValue("", applicationPath);
						}
					}
				}

				// Icon
				using (var keyDefaultIcon = keyMimeType.CreateSubKey("DefaultIcon"))
				{
					keyDefaultIcon.SetValue("", icon);
				}

				// Set mime type description
				keyMimeType.SetValue("", fileTypeDescription);
			}
		}

		/// Check if extension is associated with mime type
		public static bool IsAssociated(string ext, string fileType)
		{
			// Any registry error, such as denied access, is reported as not associated.
			try
			{
				using (var keyExt = Registry.ClassesRoot.OpenSubKey(ext))
				{
					if (keyExt == null)
						return false;

					var mimeType = keyExt.GetValue("");
					if (mimeType == null)
						return false;

					// Only an exact, case-sensitive match on the file type name counts.
					if ((string)mimeType == fileType)
						return true;
				}
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// Opens the subkey read-only just to test that it exists, then disposes it.
		/// </summary>
		static bool HasSubkey(RegistryKey key, string name)
		{
			using (var subKey = key.OpenSubKey(name))
			{
				if (subKey != null)
					return true;
			}
			return false;
		}

		/// Remove extension-mimetype association if the extension was associated with the mimetype
		public static void RemoveAssosiation(string ext, string fileType)
		{
			if (IsAssociated(ext, fileType) == true)
			{
				Registry.ClassesRoot.DeleteSubKeyTree(ext);
			}

			if (HasSubkey(Registry.ClassesRoot, fileType) == true)
			{
				Registry.ClassesRoot.DeleteSubKeyTree(fileType);
			}
		}
	}
}
