/*
 * Reads and writes string values of the program's key: reads come from either hive, with the
 * caller's default for anything missing, and writes go only to the current user.
 */
using System.Reflection;
using Microsoft.Win32;

namespace BulletinBoard
{
    /// <summary>
    /// The program's registry values under SOFTWARE\SOLVIMEX\BulletinBoard: the installer's under
    /// HKLM (read only), the user's under HKCU.
    /// </summary>
    public static class RegistryHelper
    {
        const string BULLETINBOARD_KEY = @"SOFTWARE\SOLVIMEX\BulletinBoard";
        const string VERSION_VALUE = "Version";

        /// <summary>
        /// The installed version; the program's own version when the installer wrote none.
        /// </summary>
        public static string GetVersion()
        {
            string version = ReadLocalMachineBulletinBoardString(VERSION_VALUE, null);
            return version ?? Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static string ReadLocalMachineBulletinBoardString(string name, string defaultValue)
        {
            return ReadString(Registry.LocalMachine, name, defaultValue);
        }

        public static string ReadCullentUserBulletinBoardString(string name, string defaultValue)
        {
            return ReadString(Registry.CurrentUser, name, defaultValue);
        }

        public static void WritedBulletinBoardValue(string name, string value)
        {
            // CreateSubKey opens the key or creates it with its missing parents, so the first
            // write on a new profile succeeds.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(BULLETINBOARD_KEY))
            {
                key.SetValue(name, value);
            }
        }

        static string ReadString(RegistryKey root, string name, string defaultValue)
        {
            using (RegistryKey key = root.OpenSubKey(BULLETINBOARD_KEY))
            {
                // OpenSubKey gives null for a missing key, so the default is returned instead of
                // an exception.
                object value = key == null ? null : key.GetValue(name);
                // A DWORD comes back as its text, e.g. 1 as "1", which VegaSettings parses with
                // int.TryParse.
                return value == null ? defaultValue : value.ToString();
            }
        }
    }
}
