/*
 * Compares a version attribute on an XML element with the current version string. Both are read as
 * invariant-culture doubles. The result says whether the element's version is older than, equal
 * to, or newer than the current one. Unknown is returned when the attribute is missing or empty,
 * or when parsing fails.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace BulletinBoard.XmlSpec
{
    static class CheckVersion
    {
        internal enum CheckVersionResult
        {
            Unknown,
            Equal,
            Newer,
            Older
        }

        /// <summary>
        /// Versions are compared as decimal numbers. For example, an attribute of "1.2" against a
        /// current version of "1.5" gives Older, and "1.10" counts as 1.1.
        /// </summary>
        internal static CheckVersionResult Check(XElement element, string attributeName, string currentVersionString)
        {
            CheckVersionResult result = CheckVersionResult.Unknown;
            try
            {
                var version = XmlHelper.GetAttribute(element, attributeName);
                // A missing or empty attribute skips the comparison, and the result stays Unknown.
                if (!string.IsNullOrEmpty(version))
                {
                    // double.Parse uses the invariant culture, so a parse failure is caught below
                    // and the result stays Unknown.
                    var valVersion = double.Parse(version, CultureInfo.InvariantCulture);
                    var valCurrent = double.Parse(currentVersionString, CultureInfo.InvariantCulture);
                    if (valVersion < valCurrent)
                    {
                        result = CheckVersionResult.Older;
                    }
                    else if (valCurrent < valVersion)
                    {
                        result = CheckVersionResult.Newer;
                    }
                    else
                    {
                        result = CheckVersionResult.Equal;
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
            return result;
        }
    }

}
