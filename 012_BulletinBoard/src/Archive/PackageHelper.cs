using System.Collections.Generic;

namespace BulletinBoard.Archive
{
    static class PackageHelper
    {
        /// <summary>
        /// Maps each character to its percent escape so it can appear in a package part URI path.
        /// </summary>
        static readonly Dictionary<string, string> _replaceChar;

        static PackageHelper()
        {
            _replaceChar = new Dictionary<string, string>();
            // The % entry must be applied before #. Otherwise the %23 written for # would become
            // %2523.
            _replaceChar.Add("%", "%25");
            _replaceChar.Add("#", "%23");
        }

        /// <summary>
        /// E.g. "a#b%c" becomes "a%23b%25c".
        /// </summary>
        internal static string PathToUriPath(string path)
        {
            string uriPath = path;
            foreach (var item in _replaceChar)
            {
                uriPath = uriPath.Replace(item.Key, item.Value);
            }
            if (uriPath != path)
            {
                MyDebug.WriteLine("Replace [{0}] to [{1}]", path, uriPath);
            }
            return uriPath;
        }

        /// <summary>
        /// The path a part was written under, from its part URI: every escape is undone at once,
        /// those of PathToUriPath and those .NET's packaging adds (Mono's keeps the name as
        /// given). E.g. "a%2523b" becomes "a%23b".
        /// </summary>
        internal static string UrlPathToPath(string uriPath)
        {
            string path = System.Uri.UnescapeDataString(uriPath);
            if (uriPath != path)
            {
                MyDebug.WriteLine("Restore [{0}] to [{1}]", uriPath, path); ;
            }
            return path;
        }
    }
}
