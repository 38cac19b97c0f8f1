/*
 * Turns absolute paths into portable strings by replacing the executable's folder and a few
 * well-known system folders with %Name% tokens, and turns them back. Encoding lowercases the whole
 * path, so a decoded path matches the original only without regard to case. IsSpecialFolder
 * reports whether encoding substituted anything.
 */
using System;
using System.IO;
using System.Reflection;

namespace BulletinBoard
{
    class StringUtility
    {
        #region ** IO path validation

        /// <summary>
        /// Replaced in this order, after the executable folder, over the already-rewritten string;
        /// a folder nested inside one earlier in the list no longer matches once that parent has
        /// become a token.
        /// </summary>
        private static readonly Environment.SpecialFolder[] SPECIAL_FOLDERS = new Environment.SpecialFolder[]
        {
            Environment.SpecialFolder.StartMenu,
            Environment.SpecialFolder.Programs,
            Environment.SpecialFolder.CommonApplicationData,
            Environment.SpecialFolder.ProgramFiles,
            Environment.SpecialFolder.System
        };

        private const string FOLODER_EXE = "ExecutableDir";
        private static string _executableDir;
        /// <summary>
        /// Computed once from the running assembly's location and cached in lower case, to match
        /// the lowercased input in EncodeSpecialFolder.
        /// </summary>
        private static string ExecutableDir
        {
            get
            {
                if (string.IsNullOrEmpty(_executableDir))
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    string location = assembly.Location;
                    _executableDir = Path.GetDirectoryName(location).ToLowerInvariant();
                }
                return _executableDir;
            }
        }

        private const string SPECIAL_FOLDER_PREFIX = "%";
        private const string SPECIAL_FOLDER_SUFIX = "%";

        public static bool IsSpecialFolder(string path)
        {
            string path2 = EncodeSpecialFolder(path);
            // Case-insensitive, because encoding lowercases. Example: "C:\Data\x.txt" with no
            // matching folder encodes to "c:\data\x.txt", which compares equal, so the result is
            // false.
            return !(0 == string.Compare(path, path2, true));
        }

        public static string EncodeSpecialFolder(string path)
        {
            string lowerPath = path.ToLowerInvariant();
            // Example: with the executable in C:\App, "C:\App\Board.xml" becomes
            // "%ExecutableDir%\board.xml"; the token keeps its case because it is inserted after
            // lowercasing.
            lowerPath = lowerPath.Replace(StringUtility.ExecutableDir, StringUtility.SPECIAL_FOLDER_PREFIX + FOLODER_EXE + StringUtility.SPECIAL_FOLDER_SUFIX);

            foreach (Environment.SpecialFolder special in StringUtility.SPECIAL_FOLDERS)
            {
                string folder = Environment.GetFolderPath(special).ToLowerInvariant();
                lowerPath = lowerPath.Replace(folder, StringUtility.SPECIAL_FOLDER_PREFIX + special.ToString() + StringUtility.SPECIAL_FOLDER_SUFIX);
            }

            MyDebug.WriteLine("EncodeSpecialFolder [{0}] -> [{1}]", path, lowerPath);
                        
            return lowerPath;
        }

        public static string DecodeSpecialFolder(string path)
        {
            // Token matching is case-sensitive, which fits strings from EncodeSpecialFolder since
            // their tokens keep their case; the rest of the path is not lowercased, and restored
            // folders come back in lower case.
            string lowerPath = path.Replace(StringUtility.SPECIAL_FOLDER_PREFIX + FOLODER_EXE + StringUtility.SPECIAL_FOLDER_SUFIX, StringUtility.ExecutableDir);

            foreach (Environment.SpecialFolder special in StringUtility.SPECIAL_FOLDERS)
            {
                string folder = Environment.GetFolderPath(special).ToLowerInvariant();
                lowerPath = lowerPath.Replace(StringUtility.SPECIAL_FOLDER_PREFIX + special.ToString() + StringUtility.SPECIAL_FOLDER_SUFIX, folder);

            }

            MyDebug.WriteLine("DecodeSpecialFolder [{0}] -> [{1}]", path, lowerPath);

            return lowerPath;
        }

        #endregion IO path validation
    }
}
